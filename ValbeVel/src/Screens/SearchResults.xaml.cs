/*
 * Shows a list of quiz search results and lets a subscribed user open one. A tap starts a download
 * through the shared exchange client, and when the client raises its downloaded event the screen
 * pushes a preview of that quiz. Users without a subscription are sent to the purchase screen
 * instead, and a tap on the back control pops this screen.
 */
using System;
using System.Collections.Generic;
using ValbeVel.QuizExchange.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchResultsScreen : ContentPage
    {
        ValbeVel.QuizExchange.QuizExchangeClient _quizExchange;
        Control.cSubscriptions _subscriptionController;
        /// <summary>
        /// Starts empty, then the constructor swaps in the caller's list, the same instance the
        /// list view is bound to.
        /// </summary>
        List<eQuizMetadata> _searchResults = new List<eQuizMetadata>();

        /// <summary>
        /// Builds only the XAML layout; the client and subscription fields stay null, yet the tap
        /// handler and OnAppearing both use them.
        /// </summary>
        public SearchResultsScreen()
        {
            InitializeComponent();
        }

        public SearchResultsScreen(ValbeVel.Control.cSubscriptions subscriptionController, 
                                   ValbeVel.QuizExchange.QuizExchangeClient QuizExchangeClient,
                                   List<eQuizMetadata> QuizSearchResults)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _subscriptionController = subscriptionController;
            _quizExchange = QuizExchangeClient;
            _quizExchange.QuizDownloaded += _quizExchange_QuizDownloaded;
            _searchResults = QuizSearchResults;
            resultsList.ItemsSource = QuizSearchResults;
            resultsList.ItemTapped += ResultsList_ItemTapped;

            TapGestureRecognizer CancelTapRecognizer = new TapGestureRecognizer();
            CancelTapRecognizer.Tapped += CancelTapRecognizer_Tapped;
            this.BackButton.GestureRecognizers.Add(CancelTapRecognizer);
        }

        private void ResultsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The indicator stays visible until the downloaded event arrives, and the handler
            // hides it on both its branches.
            if (_subscriptionController.IsSubscribed)
            {
                this.searchingIndicator.IsVisible = true;
                // The tapped item is cast directly because the list view's items are the
                // eQuizMetadata list bound in the constructor.
                this._quizExchange.DownloadQuiz(((eQuizMetadata)e.Item).Id);
            }
            else
            {
                Navigation.PushAsync(new PurchaseScreen(_subscriptionController));
            }
        }

        private async void _quizExchange_QuizDownloaded(long quizPK, string SerializedQuiz, bool userUpvoted, bool userDownvoted, bool userFlagged)
        {
            // A null or empty quiz string opens no preview; the indicator is simply hidden.
            if (!String.IsNullOrEmpty(SerializedQuiz))
            {
                QuizPreviewScreen PreviewScreen = new QuizPreviewScreen(quizPK, SerializedQuiz, userUpvoted, userDownvoted, userFlagged,_quizExchange);
                await Navigation.PushAsync(PreviewScreen, true);
                // Hidden only after the push completes, so the indicator stays up during the page
                // transition.
                this.searchingIndicator.IsVisible = false;
            }
            else
                this.searchingIndicator.IsVisible = false;
        }

        // The client outlives this screen: downloads reach the screen only while it shows.
        // The constructor has subscribed already, so the handler is taken off before it is added.
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _quizExchange.QuizDownloaded -= _quizExchange_QuizDownloaded;
            _quizExchange.QuizDownloaded += _quizExchange_QuizDownloaded;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _quizExchange.QuizDownloaded -= _quizExchange_QuizDownloaded;
        }

        async void CancelTapRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Popping the page runs OnDisappearing, which detaches the download handler.
            await Navigation.PopAsync(true);
        }
    }
}
