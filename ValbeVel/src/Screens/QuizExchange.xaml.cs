/*
 * Shows the quiz exchange categories for one language and opens a search screen for the one the
 * player picks. The constructor subscribes to the client's category updates and then requests
 * categories for the saved language. Each update replaces the id-to-name dictionary and shows only
 * the names. A picked name is mapped back to its id. Picking a language saves it, refreshes the
 * categories through the same update path and pops the language list.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValbeVel.QuizExchange;

namespace ValbeVel.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuizExchange : ContentPage
	{
		Control.cSubscriptions _subscriptionController;
		QuizExchangeClient _quizExchange;

		//dictionary of category ids against their names
		Dictionary<Int64, string> _categoriesList;

		public QuizExchange ()
		{
			InitializeComponent ();
		}

		public QuizExchange (Control.cSubscriptions Subscriptions, QuizExchangeClient QuizExchangeClient)
		{
			InitializeComponent ();
			NavigationPage.SetHasNavigationBar (this, false);

			_subscriptionController = Subscriptions;
			_quizExchange = QuizExchangeClient;
			// Subscribed before RefreshCategories is called, so the first list the client delivers
			// reaches this page.
			_quizExchange.CategoriesUpdated += _quizExchange_CategoriesUpdated;

			var cancelTapRecognizer = new TapGestureRecognizer ();
			cancelTapRecognizer.Tapped += CancelTapRecognizer_Tapped;
			this.BackButton.GestureRecognizers.Add (cancelTapRecognizer);

			// Int64.Parse throws if the translated initial-language string is not numeric.
			Int64 LanguageId = aSettings.GetLanguage ( Int64.Parse( Translation.Strings.Exchange_InitialLanguage ) );
			_quizExchange.RefreshCategories(LanguageId);

			CategoriesList.ItemSelected += CategoriesList_ItemSelected;
		}


		protected override void OnAppearing ()
		{
			CategoriesList.Deselect ();
		}


		/*
		 * Category item was selected, display the search screen
		 */
		void CategoriesList_ItemSelected (string SelectedItem)
		{
			// -1 means no match. Names are matched by value, so if two categories share a name,
			// the first one enumerated wins.
			Int64 CategoryId = -1;

			foreach (KeyValuePair<Int64, string> Item in _categoriesList)
			{
				if (Item.Value == SelectedItem)
				{
					CategoryId = Item.Key;
					break;
				}
			}

			if (CategoryId > -1)
			{
				var searchScreen = new SearchScreen (_subscriptionController, _quizExchange, CategoryId);
				this.Navigation.PushAsync (searchScreen, true);
			}
		}


		void LanguagesTapRecogniser_Tapped (object sender, System.EventArgs e)
		{
			var languagesScreen = new ListScreen (ListScreen.Lists.Languages,
				Translation.Strings.Exchange_LanguageTitle,
				0,
				_quizExchange);
			languagesScreen.ItemSelected += LanguageSelected;
			this.Navigation.PushAsync (languagesScreen);
		}


		void LanguageSelected (Int64 ItemValue, string ItemText)
		{
			aSettings.SetLanguage(ItemValue);
			_quizExchange.RefreshCategories(ItemValue);
			// Pops the language list that was pushed for this choice.
			this.Navigation.PopAsync (true);
		}


		void _quizExchange_CategoriesUpdated (Dictionary<Int64, string> UpdatedList)
		{
			// The dictionary is kept so that a selected name can later be turned back into its
			// category id.
			_categoriesList = UpdatedList;
			this.CategoriesList.ItemsSource = new List<string>( UpdatedList.Values );
		}


		async void CancelTapRecognizer_Tapped (object sender, System.EventArgs e)
		{
			await Navigation.PopAsync(true);
		}
	}
}
