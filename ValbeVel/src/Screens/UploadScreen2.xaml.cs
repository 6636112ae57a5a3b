/*
 * Second step of uploading a quiz to the exchange. The page takes a partly filled UploadPostBody,
 * asks QuizExchangeClient for the existing topics and audiences of the quiz's category, and lets
 * the user tick entries or type in new names. Server entries are tracked by id, typed-in ones by
 * name, and both appear in one list with the typed-in names first. Upload copies the author, the
 * selected ids and the typed-in names that are still ticked into the request and sends it. The
 * client's result callback then reports the outcome and returns to the root page on success.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValbeVel.QuizExchange.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using Acr.UserDialogs;
using Octane.Xamarin.Forms.VideoPlayer;
using ValbeVel.Entity;
using ValbeVel.Association;
using Newtonsoft.Json;
using ValbeVel.Utilities;

namespace ValbeVel.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UploadScreen2 : ContentPage
	{
		/// <summary>
		/// Assigned only by the two-argument constructor, which also subscribes this page to the
		/// client's events.
		/// </summary>
		ValbeVel.QuizExchange.QuizExchangeClient _quizExchange;

		/// <summary>
		/// Server id to display name. It is replaced as a whole on each update from the client; the
		/// audiences map works the same way.
		/// </summary>
		Dictionary<long, string> _topicsList = new Dictionary<long, string>();
		Dictionary<long, string> _audiencesList = new Dictionary<long, string>();
		/// <summary>
		/// Names the user typed in. They are kept across server refreshes and sent only if they are
		/// still ticked when Upload is tapped.
		/// </summary>
		List<string> _newTopics = new List<string>();
		List<string> _newAudiences = new List<string>();

		/// <summary>
		/// Ids of ticked server entries. They are rebuilt from the ticked names on each selection
		/// change and cleared on each refresh.
		/// </summary>
		List<long> _selectedTopics = new List<long>();
		List<long> _selectedAudiences = new List<long>();

		/// <summary>
		/// Every ticked row text as the list reports it, server and typed-in alike. This is used to
		/// tell which typed-in names are still ticked.
		/// </summary>
		List<string> _selectedTopicNames = new List<string>();
		List<string> _selectedAudienceNames = new List<string>();

		UploadPostBody _uploadRequest = new UploadPostBody();

		// DEFAULT
		public UploadScreen2()
		{
            InitializeComponent();
        }

		public UploadScreen2(ValbeVel.QuizExchange.QuizExchangeClient QuizExchangeClient, UploadPostBody uploadRequest)
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			_quizExchange = QuizExchangeClient;
			// The handlers are subscribed before the Refresh calls below, so no answer to those
			// requests is missed.
			_quizExchange.TopicsUpdated += quizExchange_TopicsUpdated;
			_quizExchange.AudiencesUpdated += quizExchange_AudiencesUpdated;

			_quizExchange.QuizUploadResult += _quizExchange_QuizUploadResult;

			// Add event handlers
            var cancelTapRecognizer = new TapGestureRecognizer();
            cancelTapRecognizer.Tapped += CancelTapRecognizer_Tapped;
            BackButton.GestureRecognizers.Add(cancelTapRecognizer);

			var uploadTapRecognizer = new TapGestureRecognizer();
			uploadTapRecognizer.Tapped += UploadTapRecognizer_Tapped;
			UploadButton.GestureRecognizers.Add(uploadTapRecognizer);

            var addTopicRecognizer = new TapGestureRecognizer();
            addTopicRecognizer.Tapped += AddTopicButton_Clicked;
            AddTopicButton.GestureRecognizers.Add(addTopicRecognizer);

			var addAudienceRecognizer = new TapGestureRecognizer();
			addAudienceRecognizer.Tapped += AddAudienceButton_Clicked;
			AddAudienceButton.GestureRecognizers.Add(addAudienceRecognizer);

			// Preset the defaults
			_uploadRequest = uploadRequest;

			GameTitle.Text = uploadRequest.GameName;

			_quizExchange.RefreshTopics(uploadRequest.Category);
			_quizExchange.RefreshAudiences(uploadRequest.Category);

			TopicList.SelectedItemsUpdated += TopicList_SelectedItemsUpdated;
			AudienceList.SelectedItemsUpdated += AudienceList_SelectedItemsUpdated;

			// The box is prefilled with the last saved author, and UploadTapRecognizer_Tapped
			// saves it again on every upload.
			authorBox.Text = aSettings.GetAuthor();
        }

		async void _quizExchange_QuizUploadResult(bool Success, string Result)
		{
			// The alert is awaited, so navigation and hiding the busy indicator wait until the
			// user dismisses it.
			await DisplayAlert(Translation.Strings.Exchange_UploadButton, Result, Translation.Strings.Common_OK);

			if (Success)
			{
				try
				{
					// A navigation error is caught here so that the line below still hides the
					// busy indicator.
					await Navigation.PopToRootAsync(true);
				}
				catch (Exception)
				{
				}
			}

			// The indicator is hidden on failure too, so the user can change the selection and try
			// again.
			busyIndicator.IsVisible = false;

		}

		void UploadTapRecognizer_Tapped(object sender, EventArgs e)
		{
			// The indicator stays up until the client's QuizUploadResult handler hides it.
			busyIndicator.IsVisible = true;

			aSettings.SetAuthor(authorBox.Text);

			_uploadRequest.Author = authorBox.Text;
			// Server entries are sent by id. Typed-in names that were added but later unticked are
			// left out by the loops below.
			_uploadRequest.SelectedTopics = _selectedTopics.ToArray();
			_uploadRequest.SelectedAudiences = _selectedAudiences.ToArray();

			List<string> uploadNewTopics = new List<string>();
			// For example, typed-in topics [Rivers, Lakes] with only Rivers ticked give NewTopics
			// = [Rivers].
			foreach (string item in _newTopics)
			{
				if (_selectedTopicNames.Contains(item))
				{
					uploadNewTopics.Add(item);
				}
			}

			_uploadRequest.NewTopics = uploadNewTopics.ToArray();

			List<string> uploadNewAudiences = new List<string>();
			foreach (string item in _newAudiences)
			{
				if (_selectedAudienceNames.Contains(item))
				{
					uploadNewAudiences.Add(item);
				}
			}

			_uploadRequest.NewAudiences = uploadNewAudiences.ToArray();

			_quizExchange.UploadQuiz(_uploadRequest);
		}

		/// <summary>
		/// The refreshed server map replaces the old one. _selectedTopicNames is kept, so typed-in
		/// names that are still ticked continue to count for the upload button.
		/// </summary>
		void quizExchange_TopicsUpdated(Dictionary<long, string> UpdatedList)
		{
			// Clear any selected items, because we can't guarantee IDs will be the same
			_selectedTopics.Clear();

			_topicsList = UpdatedList;

			// Update our ListView
			var newList = new List<string>(_newTopics);
			// Typed-in names come first, followed by the server names in the dictionary's order.
			newList.AddRange(_topicsList.Values);

			TopicList.ItemsSource = newList;

			UpdateButtonAvailability();
		}

		void AddTopicButton_Clicked(object sender, EventArgs e)
		{
			// Null is treated as empty and surrounding spaces are trimmed, so a blank entry adds
			// nothing but the box is still cleared.
			var newTopic = (newTopicBox.Text ?? "").Trim();

			// Duplicates are checked only against earlier typed-in names, not against server
			// names.
			if (!String.IsNullOrEmpty(newTopic) && !_newTopics.Contains(newTopic))
			{
				// Add our new topic to the list
				_newTopics.Add(newTopic);

				// Update our ListView
				var newList = new List<string>(_newTopics);
				newList.AddRange(_topicsList.Values);

				TopicList.ItemsSource = newList;

				// Automatically mark the current selections as selected
				List<string> topics = new List<string>();
				// Every typed-in name is included, the one just added too, along with the names of
				// the server ids still selected.
				topics.AddRange(_newTopics);

				foreach (long id in _selectedTopics)
				{
					// Each id in _selectedTopics was taken from the current _topicsList, because a
					// refresh clears the ids, so this lookup finds the matching name.
					topics.Add(_topicsList[id]);
				}

				// Each of these rows is toggled once; whether it ends up ticked depends on
				// ToggleItemSelected and on the list's state after the new ItemsSource.
				foreach (string item in topics)
				{
					TopicList.ToggleItemSelected(item);
				}
			}

			// Clear it
			newTopicBox.Text = "";

			UpdateButtonAvailability();
		}

		/// <summary>
		/// Mirrors quizExchange_TopicsUpdated for audiences.
		/// </summary>
		void quizExchange_AudiencesUpdated(Dictionary<long, string> UpdatedList)
		{
			// Clear any selected items, because we can't guarantee IDs will be the same
			_selectedAudiences.Clear();

			_audiencesList = UpdatedList;

			// Update our ListView
			var newList = new List<string>(_newAudiences);
			newList.AddRange(_audiencesList.Values);

			AudienceList.ItemsSource = newList;

            UpdateButtonAvailability();
		}

		/// <summary>
		/// Mirrors AddTopicButton_Clicked for audiences.
		/// </summary>
		void AddAudienceButton_Clicked(object sender, EventArgs e)
		{
			var newAudience = (newAudienceBox.Text ?? "").Trim();

			if (!String.IsNullOrEmpty(newAudience) && !_newAudiences.Contains(newAudience))
			{
				// Add our new Audience to the list
				_newAudiences.Add(newAudience);

				// Update our ListView
				var newList = new List<string>(_newAudiences);
				newList.AddRange(_audiencesList.Values);

				AudienceList.ItemsSource = newList;

				// Automatically mark the current selections as selected
				List<string> audiences = new List<string>();
				audiences.AddRange(_newAudiences);

				foreach (long id in _selectedAudiences)
				{
					audiences.Add(_audiencesList[id]);
				}

				foreach (string item in audiences)
				{
					AudienceList.ToggleItemSelected(item);
				}
			}

			// Clear it
			newAudienceBox.Text = "";

			UpdateButtonAvailability();
		}

		/// <summary>
		/// SelectedItems is the list's whole current selection by text. Each server entry whose
		/// name appears in it adds its id. For example, {5: Maths, 9: Art} with [Art, Rivers]
		/// ticked gives ids [9], and Rivers counts only as a typed-in name.
		/// </summary>
		void TopicList_SelectedItemsUpdated(List<string> SelectedItems)
		{
			_selectedTopicNames = SelectedItems;
			_selectedTopics.Clear();

			// Two server entries that share a name would both be counted as selected.
			foreach (var item in _topicsList)
			{
				if (SelectedItems.Contains(item.Value))
				{
					_selectedTopics.Add(item.Key);
				}
			}

			UpdateButtonAvailability();
		}

		/// <summary>
		/// Same mapping as TopicList_SelectedItemsUpdated, for audiences.
		/// </summary>
		void AudienceList_SelectedItemsUpdated(List<string> SelectedItems)
		{
			_selectedAudienceNames = SelectedItems;
			_selectedAudiences.Clear();

			foreach (var item in _audiencesList)
			{
				if (SelectedItems.Contains(item.Value))
				{
					_selectedAudiences.Add(item.Key);
				}
			}

			UpdateButtonAvailability();
		}

		async void CancelTapRecognizer_Tapped(object sender, EventArgs e)
		{
			// Go back
			await Navigation.PopAsync(true);
		}

		/// <summary>
		/// A side counts when a server entry is selected or a typed-in name is still ticked. For
		/// example, a ticked typed-in topic, audience id 3 and a non-empty author enable the
		/// button. An author made only of spaces also passes, because only null or empty text is
		/// refused.
		/// </summary>
		private void UpdateButtonAvailability()
		{
			// Only if we have selected at least 1 topic and 1 audience...
			if ((_selectedAudiences.Count > 0 || _newAudiences.Any(_selectedAudienceNames.Contains)) &&
				(_selectedTopics.Count > 0 || _newTopics.Any(_selectedTopicNames.Contains)) &&
			    !String.IsNullOrEmpty(authorBox.Text))
			{
				UploadButton.IsEnabled = true;
				UploadButton.TextColor = aPresentation.BUTTON_ENABLED;
			}
			else
			{
				UploadButton.IsEnabled = false;
				UploadButton.TextColor = aPresentation.BUTTON_DISABLED;
			}
		}

		/// <summary>
		/// The author is one of the upload conditions, so each change to the box re-evaluates the
		/// button.
		/// </summary>
		void authorBox_TextChanged(object sender, TextChangedEventArgs e)
		{
            UpdateButtonAvailability();
		}
	}
}
