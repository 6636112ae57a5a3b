/*
 * Shows a preview of a quiz from the exchange and lets the user vote on it, flag it, or open it.
 * The constructor parses the serialized quiz XML into grouped question and answer pairs for the
 * list. It attaches tap handlers to the back and download views and sets the vote and flag state
 * passed in by the caller. Each vote or flag handler toggles its state, calls the exchange client
 * with the stored quiz key, and then redraws the button icons through UpdateVoteButtons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Acr.UserDialogs;
using ValbeVel.QuizExchange;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizPreviewScreen : ContentPage
    {
        /// <summary>
        /// These three flags hold the user's current vote and flag state for this quiz and choose
        /// the icons that UpdateVoteButtons shows.
        /// </summary>
        private bool _upvoted;
        private bool _downvoted;
        private bool _flagged;
        private QuizExchangeClient _quizExchange;
        private long _quizPK;
        /// <summary>
        /// The raw XML is kept after parsing so the download handler can pass it on unchanged.
        /// </summary>
        private string _serializedQuiz = "";

        /// <summary>
        /// Each group is keyed by a category name, and each item pairs a question's text with its
        /// answer.
        /// </summary>
        public ObservableCollection<Grouping<string, KeyValuePair<string, string>>> Questions { get; set; }

        public QuizPreviewScreen()
        {
            InitializeComponent();
        }

        public QuizPreviewScreen(long quizPK, string SerializedQuiz, bool userUpvoted, bool userDownvoted, bool userFlagged, QuizExchangeClient quizExchange)
        {
            InitializeComponent();
            // The navigation bar is hidden, so the BackButton tap is the way back.
            NavigationPage.SetHasNavigationBar(this, false);

            _quizExchange = quizExchange;
            _quizPK = quizPK;
            _serializedQuiz = SerializedQuiz;

            var CancelTapped = new TapGestureRecognizer();
            CancelTapped.Tapped += CancelTapRecognizer_Tapped;
            BackButton.GestureRecognizers.Add(CancelTapped);

            var DownloadTapped = new TapGestureRecognizer();
            DownloadTapped.Tapped += DownloadTapRecognizer_Tapped;
            DownloadButton.GestureRecognizers.Add(DownloadTapped);

            Questions = new ObservableCollection<Grouping<string, KeyValuePair<string, string>>>();
            // XDocument.Parse throws on malformed XML, and that exception escapes the constructor.
            ParseQuestions(SerializedQuiz, Questions);
            previewList.ItemsSource = Questions;

            _upvoted = userUpvoted;
            _downvoted = userDownvoted;
            _flagged = userFlagged;
            // This runs after the flags are assigned so the first icons match the state passed in.
            UpdateVoteButtons();
        }

        private void ParseQuestions(string QuizFile, ObservableCollection<Grouping<string, KeyValuePair<string, string>>> questions)
        {
            // Clearing first makes a re-parse replace the groups rather than append to them.
            questions.Clear();
            // Each category element in the game namespace, at any depth, becomes one group in
            // document order.
            var gameElements = XDocument.Parse(QuizFile).Descendants(XName.Get("category", "http://valbevel.velroza.example/serialization/game"));
            foreach (var element in gameElements)
            {
                // First() throws InvalidOperationException when a category has no name element,
                // and the text and answer lookups below behave the same way.
                string title = element.Descendants(XName.Get("name", "http://valbevel.velroza.example/serialization/game")).First().Value;
                var questionList = new List<KeyValuePair<string, string>>();
                foreach (var question in element.Descendants(XName.Get("question", "http://valbevel.velroza.example/serialization/game")))
                {
                    var q = question.Descendants(XName.Get("text", "http://valbevel.velroza.example/serialization/game")).First().Value;
                    // A question whose text starts with "image:" appears as "[image]", while its
                    // answer is shown unchanged.
                    if (q.StartsWith("image:"))
                    {
                        q = "[image]";
                    }
                    
                    questionList.Add(new KeyValuePair<string, string>(q, question.Descendants(XName.Get("answer", "http://valbevel.velroza.example/serialization/game")).First().Value));
                }
                var category = new Grouping<string, KeyValuePair<string, string>>(title, questionList);
                questions.Add(category);
            }
        }

        private async void DownloadTapRecognizer_Tapped(object sender, EventArgs e)
        {
            downloadingIndicator.IsVisible = true;
            try
            {
                // The quiz is opened in edit mode from the serialized XML kept by the constructor.
                var startUp = new aState(null, _serializedQuiz);
                startUp.EditMode = true;
                _quizExchange.IncrementDownloads(_quizPK);
                await Navigation.PushAsync(new Board(startUp, null, null, true));
            }
            catch (Exception) { }
            downloadingIndicator.IsVisible = false;
        }

        private async void CancelTapRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void btnUpVote_Clicked(object sender, EventArgs e)
        {
            // Example: with up false and down true, the down handler sends DownVote and sets down
            // to false, and then this handler sets up to true and sends UpVote, so the click makes
            // two calls.
            if (_downvoted)
                btnDownVote_Clicked(sender, e);

            _upvoted = !_upvoted;
            // The same UpVote call is sent whether this click sets or clears the up-vote.
            _quizExchange.UpVote(_quizPK);

            UpdateVoteButtons();
        }

        private void btnDownVote_Clicked(object sender, EventArgs e)
        {
            // This mirrors the up-vote handler: an existing up-vote is toggled off first.
            if (_upvoted)
                btnUpVote_Clicked(sender, e);

            _quizExchange.DownVote(_quizPK);
            _downvoted = !_downvoted;

            UpdateVoteButtons();
        }

        private async void btnFlag_Clicked(object sender, EventArgs e)
        {
            if (!_flagged)
            {
                var prompt = new PromptConfig
                {
                    OkText = Translation.Strings.Common_OK,
                    CancelText = Translation.Strings.Common_Cancel,
                    IsCancellable = true,
                    MaxLength = 100,
                    Title = Translation.Strings.Exchange_Flag_Title,
                    Message = Translation.Strings.Exchange_Flag_Description
                };
                var promptResult = await UserDialogs.Instance.PromptAsync(prompt);
                // Only OK with non-empty text flags the quiz; cancelling or leaving the text empty
                // changes nothing.
                if (promptResult.Ok && !string.IsNullOrEmpty(promptResult.Text))
                {
                    // Flagging first removes any up-vote through its own handler, which also sends
                    // UpVote.
                    if (_upvoted)
                        btnUpVote_Clicked(sender, e);

                    _quizExchange.Flag(_quizPK, promptResult.Text);
                    _flagged = true;
                }
            }
            else
            {
                _flagged = false;
                // Unflagging calls Flag again with an empty reason.
                _quizExchange.Flag(_quizPK, "");
            }
            
            UpdateVoteButtons();
        }

        private void UpdateVoteButtons()
        {
            // Each flag selects between two image files for its button.
            btnUpVote.Image = _upvoted ? "upvoted.png" : "upvote.png";
            btnDownVote.Image = _downvoted ? "downvoted.png" : "downvote.png";
            btnFlag.Image = _flagged ? "flagged.png" : "flag.png";
        }
    }
}
