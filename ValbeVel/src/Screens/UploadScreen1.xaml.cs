using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValbeVel.QuizExchange;
using ValbeVel.QuizExchange.Models;
using ValbeVel.Translation;

namespace ValbeVel.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UploadScreen1 : ContentPage
	{
        QuizExchangeClient _quizExchange;
        Dictionary<long, string> _categoriesList;
        /// <summary>
        /// Stays -1 until a category is chosen; any value above -1 counts as a selection for the
        /// Next button.
        /// </summary>
        long _selectedCategoryId = -1;
        UploadPostBody _uploadRequest;

        public UploadScreen1 ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// The request must already carry a game name and serialized game, or construction throws
        /// before any handlers are attached or categories requested.
        /// </summary>
        public UploadScreen1(QuizExchangeClient QuizExchange, UploadPostBody uploadRequest)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            _uploadRequest = uploadRequest;
            if (String.IsNullOrEmpty(uploadRequest.GameName))
            {
                throw new Exception("Game Name has not been specified.");
            }
            if (String.IsNullOrEmpty(uploadRequest.SerializedGame))
            {
                throw new Exception("Game Serailization has not been specified.");
            }
            _quizExchange = QuizExchange;
            // Subscribes before calling RefreshCategories below, so the list update it triggers
            // can reach this page.
            _quizExchange.CategoriesUpdated += _quizExchange_CategoriesUpdated;
            TapGestureRecognizer cancelTapRecognizer = new TapGestureRecognizer();
            cancelTapRecognizer.Tapped += CancelTapRecognizer_Tapped;
            BackButton.GestureRecognizers.Add(cancelTapRecognizer);

            TapGestureRecognizer nextTapRecognizer = new TapGestureRecognizer();
            nextTapRecognizer.Tapped += NextTapRecognizer_Tapped;
            NextButton.GestureRecognizers.Add(nextTapRecognizer);

            GameTitle.Text = uploadRequest.GameName;

            // The stored language is read with the parsed Exchange_InitialLanguage value passed
            // in, and the result is written to the request before categories for that language are
            // requested.
            long currentLang = aSettings.GetLanguage(Int64.Parse(Strings.Exchange_InitialLanguage));
            _uploadRequest.Language = currentLang;
            _quizExchange.RefreshCategories(currentLang);

            // Disables Next at first, since no category has been selected yet.
            UpdateButtonAvailability();
        }

        /// <summary>
        /// A refreshed list invalidates any earlier choice, so the selection is reset to -1 and
        /// Next is re-evaluated.
        /// </summary>
        private void _quizExchange_CategoriesUpdated(Dictionary<long, string> UpdatedList)
        {
            _selectedCategoryId = -1;
            _categoriesList = UpdatedList;
            CategoriesList.ItemsSource = new List<string>(UpdatedList.Values);
            UpdateButtonAvailability();
        }

        /// <summary>
        /// Maps the chosen display text back to its id by scanning values. With duplicate names the
        /// first match wins, and with no match the previous id is kept.
        /// </summary>
        void CategoriesList_ItemSelected(string SelectedItem)
        {
            foreach (KeyValuePair<long, string> kvp in _categoriesList)
            {
                if (kvp.Value == SelectedItem)
                {
                    _selectedCategoryId = kvp.Key;
                    break;
                }
            }
            UpdateButtonAvailability();
        }

        void NextTapRecognizer_Tapped(object sender, EventArgs e)
        {
            // Copies the form state into the shared request, which the next screen receives
            // together with the same client.
            _uploadRequest.Category = _selectedCategoryId;
            _uploadRequest.Description = descriptionBox.Text;
            _uploadRequest.Tags = TagList.ToString();
            UploadScreen2 uploadScreen2 = new UploadScreen2(_quizExchange, _uploadRequest);
            Navigation.PushAsync(uploadScreen2);
        }

        async void CancelTapRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        
        /// <summary>
        /// Next is enabled only when a category is chosen and the description is non-empty.
        /// </summary>
        void UpdateButtonAvailability()
        {
            // enable/disable the next button
            if (_selectedCategoryId > -1 && descriptionBox.Text.Length>0 )
            {
                NextButton.IsEnabled = true;
                NextButton.TextColor = aPresentation.BUTTON_ENABLED;
            }
            else
            {
                NextButton.IsEnabled = false;
                NextButton.TextColor = aPresentation.BUTTON_DISABLED;
            }
        }

        void descriptionBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Editor)sender;

            // Replaces each newline with a space so the description stays on one line.
            entry.Text = entry.Text.Replace("\n", " ");

            UpdateButtonAvailability();
        }
    }
}
