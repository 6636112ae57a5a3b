/*
 * A search page for one category's quizzes. The constructor hooks the client's events and asks it
 * for that category's topics and audiences. When each list arrives, the page shows its names, and
 * the user's picks are mapped back to ids. A search tap sends those ids and the typed text to the
 * client. The completion handler then opens a results page, or shows an alert when nothing
 * matched. The appear and disappear overrides re-attach and detach the client handlers.
 */
using Acr.UserDialogs;
using ValbeVel.QuizExchange;
using ValbeVel.QuizExchange.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchScreen : ContentPage
    {
        private Control.cSubscriptions _subscriptionController;
        private QuizExchangeClient _quizExchange;
        /// <summary>
        /// Maps id to display name. Stays null until the first TopicsUpdated call.
        /// </summary>
        private Dictionary<long, string> _topicsList;
        private Dictionary<long, string> _audiencesList;
        /// <summary>
        /// Ids matching the current picks, rebuilt on every selection change and emptied whenever
        /// the source list is replaced.
        /// </summary>
        private List<long> _selectedTopics = new List<long>();
        private List<long> _selectedAudiences = new List<long>();

        /// <summary>
        /// Builds only the XAML view and sets none of the fields.
        /// </summary>
        public SearchScreen()
        {
            InitializeComponent();
        }

        public SearchScreen(Control.cSubscriptions Subscriptions, QuizExchangeClient QuizExchangeClient, long CategoryId)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            _subscriptionController = Subscriptions;
            _quizExchange = QuizExchangeClient;
            // Handlers are attached before the refresh calls below, so they are in place for
            // whatever results those calls raise.
            _quizExchange.TopicsUpdated += quizExchange_TopicsUpdated;
            _quizExchange.AudiencesUpdated += quizExchange_AudiencesUpdated;
            _quizExchange.SearchComplete += _quizExchange_SearchComplete;

            TapGestureRecognizer cancelTapRecognizer = new TapGestureRecognizer();
            cancelTapRecognizer.Tapped += CancelTapRecognizer_Tapped;
            this.BackButton.GestureRecognizers.Add(cancelTapRecognizer);

            TapGestureRecognizer searchTapRecognizer = new TapGestureRecognizer();
            searchTapRecognizer.Tapped += SearchTapRecognizer_Tapped;
            this.SearchBn.GestureRecognizers.Add(searchTapRecognizer);

            _quizExchange.RefreshTopics(CategoryId);
            _quizExchange.RefreshAudiences(CategoryId);

            TopicList.SelectedItemsUpdated += TopicList_SelectedItemsUpdated;
            AudienceList.SelectedItemsUpdated += AudienceList_SelectedItemsUpdated;
        }

        private void TopicList_SelectedItemsUpdated(List<string> SelectedItems)
        {
            _selectedTopics.Clear();

            // Picks arrive as display names and are matched back by value. For example, with
            // {3:"Maths", 7:"Art"} and the pick ["Maths"], the list becomes [3]. Two ids sharing
            // one name would both be added.
            foreach (KeyValuePair<long, string> item in _topicsList)
            {
                if (SelectedItems.Contains(item.Value))
                {
                    _selectedTopics.Add(item.Key);
                }
            }
        }

        private void AudienceList_SelectedItemsUpdated(List<string> SelectedItems)
        {
            _selectedAudiences.Clear();

            foreach (KeyValuePair<long, string> item in _audiencesList)
            {
                if (SelectedItems.Contains(item.Value))
                {
                    _selectedAudiences.Add(item.Key);
                }
            }
        }

        private void quizExchange_TopicsUpdated(Dictionary<long, string> UpdatedList)
        {
            // Old picks are dropped because their ids may not exist in the new list.
            _selectedTopics.Clear();
            _topicsList = UpdatedList;

            // The list view gets only the names, while the dictionary keeps the ids for the
            // mapping above.
            TopicList.ItemsSource = new List<string>(UpdatedList.Values);
        }

        private void quizExchange_AudiencesUpdated(Dictionary<long, string> UpdatedList)
        {
            _selectedAudiences.Clear();
            _audiencesList = UpdatedList;

            AudienceList.ItemsSource = new List<string>(UpdatedList.Values);
        }

        private void SearchTapRecognizer_Tapped(object sender, EventArgs e)
        {
            // The indicator stays visible until the SearchComplete handler hides it.
            searchingIndicator.IsVisible = true;
            // The selection lists are passed by reference, not copied.
            _quizExchange.Search(_selectedTopics, _selectedAudiences, SearchTerms.Text);
        }
        
        private async void _quizExchange_SearchComplete(List<eQuizMetadata> UpdatedResults)
        {
            // A non-empty result opens the results page, and an empty one shows an alert. In both
            // cases the indicator is hidden only after the awaited call finishes.
            if (UpdatedResults.Count > 0)
            {
                SearchResultsScreen searchResultScreen = new SearchResultsScreen(_subscriptionController, _quizExchange, UpdatedResults);
                // Pushing this page fires OnDisappearing, which detaches the handlers, so searches
                // run from the results page do not reach this handler.
                await this.Navigation.PushAsync(searchResultScreen, true);
                searchingIndicator.IsVisible = false;
            }
            else
            {
                await DisplayAlert(Translation.Strings.Exchange_SearchNoResultsTitle, Translation.Strings.Exchange_SearchNoResultsDescription, Translation.Strings.Common_OK);
                searchingIndicator.IsVisible = false;
            }
        }

        // The client outlives this screen: its events reach the screen only while it shows.
        // The constructor has subscribed already, so each is taken off before it is added.
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _quizExchange.TopicsUpdated -= quizExchange_TopicsUpdated;
            _quizExchange.AudiencesUpdated -= quizExchange_AudiencesUpdated;
            _quizExchange.SearchComplete -= _quizExchange_SearchComplete;
            _quizExchange.TopicsUpdated += quizExchange_TopicsUpdated;
            _quizExchange.AudiencesUpdated += quizExchange_AudiencesUpdated;
            _quizExchange.SearchComplete += _quizExchange_SearchComplete;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching here also stops the client's references from reaching this page while it
            // is hidden or popped.
            _quizExchange.TopicsUpdated -= quizExchange_TopicsUpdated;
            _quizExchange.AudiencesUpdated -= quizExchange_AudiencesUpdated;
            _quizExchange.SearchComplete -= _quizExchange_SearchComplete;
        }

        private async void CancelTapRecognizer_Tapped(object sender, EventArgs e)
        {
            // The back control pops this page with animation.
            await this.Navigation.PopAsync(true);
        }
    }
}
