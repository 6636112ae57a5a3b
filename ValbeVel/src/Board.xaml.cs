/*
 * Runs a quiz board page in one of two modes, picked by the state's EditMode flag. In play mode,
 * category columns sit beside team placards. A question opened from a column is shown full screen,
 * and the display's Correct, Incorrect and Forfeited events change the current team's score and
 * close the question. Saved state is then stored, or deleted and a win screen shown once the game
 * is over. In edit mode, categories are added or deleted, and the game is checked, saved to
 * storage, or uploaded to and deleted from the quiz exchange. The category grid is rebuilt from
 * the game's category list after each change, and UpdateButtonAvailability recomputes save and
 * exchange availability after each edit.
 */
using ValbeVel.Control;
using ValbeVel.Entity;
using ValbeVel.QuizExchange;
using ValbeVel.Screens;
using ValbeVel.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
    public partial class Board : ContentPage
    {
        /// <summary>
        /// Set only in edit mode when a client is passed in; while null, the exchange buttons stay
        /// hidden and the appearing and disappearing handlers do nothing.
        /// </summary>
        private QuizExchangeClient _quizExchange;
        private cSubscriptions _subscriptionController;
        /// <summary>
        /// When true, the upload and delete buttons are hidden, and saving under the game's own
        /// name still asks before overwriting.
        /// </summary>
        private Boolean _downloaded;
        private aState _state;
        private iSoundPlayer _sound;
        private AdBreak _adBreak;

        /// <summary>
        /// Set by tapping a placard; QuestionClosed resets the team number to -1 but leaves this
        /// reference as it was.
        /// </summary>
        public TeamPlacard _currentlySelectedTeamPlacard { get; private set; }
        public int _currentlySelectedTeamNumber { get; private set; }
        /// <summary>
        /// Makes shroud_Dismissed act only once, so repeated dismissals cannot push the title
        /// screen twice.
        /// </summary>
        private bool _alreadyDismissed;

        #region " Initialisation "

        /// <summary>
        /// Recomputed by UpdateButtonAvailability; SaveGame_Async refuses to write while it is
        /// false.
        /// </summary>
        private Boolean _canSave = true;

        /// <summary>
        /// Category views in column order, rebuilt by SetUpCategories.
        /// </summary>
        private List<Category> _categories = new List<Category>();
        /// <summary>
        /// SetUpTeams adds placards in team order, so a team number doubles as an index here and
        /// into the state's TeamScores.
        /// </summary>
        private List<TeamPlacard> _placards = new List<TeamPlacard>();


        public Board()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The mode setup runs before SetUpCategories because edit mode may first add three
        /// categories to an empty game, and the grid must show them.
        /// </summary>
        public Board(aState State, cSubscriptions SubscriptionController, QuizExchangeClient QuizExchange, Boolean downloaded)
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            _state = State;
            if (!State.EditMode)
                InitialiseGameMode(SubscriptionController);
            else
                InitialiseEditMode(SubscriptionController, QuizExchange, downloaded);

            SetUpCategories(_state.Game.Categories);

            this.SizeChanged += Board_SizeChanged;
        }

        private void InitialiseGameMode(cSubscriptions SubscriptionController)
        {
            _alreadyDismissed = false;
            shroud.IsVisible = true;
            editGameHeader.IsVisible = false;
            // Collapses the edit header row so the board takes the full height.
            editLayout.RowDefinitions[0].Height = 0;
            
            btnAddCategory.IsVisible = false;
            
            btnQuizExchangeUpload.IsVisible = false;
            btnQuizExchangeDelete.IsVisible = false;


            SetUpTeams(_state);

            QuestionDisplay.Forfeited += QuestionDisplay_Forfeited;
            QuestionDisplay.NoTeamSelected += ShimmerTeams;
            QuestionDisplay.Correct += QuestionDisplay_Correct;
            QuestionDisplay.Incorrect += QuestionDisplay_Incorrect;

            PinchGestureRecognizer pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += GamePinchRecognizer_PinchUpdated;
            gameBoardLayout.GestureRecognizers.Add(pinch);

            _sound = DependencyService.Get<iSoundPlayer>();
            _adBreak = new AdBreak(Navigation, _state, SubscriptionController);

            // Hide shroud if any question has already been answered
            Boolean questionAnswered = false;
            // Scans for the first false entry in any category's availability list and stops both
            // loops there; a resumed game with one question already answered skips the shroud.
            foreach (eCategory c in _state.Game.Categories)
            {
                foreach (Boolean question in c._questionsAvailable)
                {
                    if (!question)
                    {
                        questionAnswered = true;
                        break;
                    }
                }
                if (questionAnswered)
                    break;
            }
            shroud.IsVisible = !questionAnswered;
        }

        /// <summary>
        /// Tracks the smallest scale seen since the gesture started; an update that finds it
        /// already below 0.91 asks whether to quit. With scales 0.95, 0.90 and 0.88, the prompt
        /// comes on the 0.88 update, because the check uses the minimum from earlier updates.
        /// </summary>
        private async void GamePinchRecognizer_PinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch(e.Status)
            {
                case GestureStatus.Started:
                case GestureStatus.Canceled:
                    smallestPinch = 1;
                    break;
                case GestureStatus.Running:
                case GestureStatus.Completed:
                    if (smallestPinch < 0.91)
                    {
                        // Running updates keep arriving while the alert is open, so this flag
                        // stops a second dialog from stacking on the first.
                        if (_pinchBusy)
                            return;
                        _pinchBusy = true;
                        if (await DisplayAlert(Strings.Game_Quit_Title, Strings.Game_Quit_Warning, Strings.Game_Quit_Confirm, Strings.Game_Quit_Cancel))
                        {
                            // The saved state is deleted before leaving, so the abandoned game
                            // cannot be resumed.
                            DependencyService.Get<iStorage>().DeleteState();
                            await Navigation.PopToRootAsync();
                        }
                        // After a cancel, smallestPinch stays low, so a further update in the same
                        // gesture prompts again.
                        _pinchBusy = false;
                    }
                    if (e.Scale < smallestPinch)
                        smallestPinch = e.Scale;
                    break;
            }
        }

        /// <summary>
        /// Adds the question's points to the current team's score in the state and on its placard,
        /// then closes the question.
        /// </summary>
        private void QuestionDisplay_Correct(QuestionView question)
        {
            _sound.PlaySound("questionCorrect");
            _state.TeamScores[_state.CurrentTeam] += question.Points;
            _placards[_state.CurrentTeam].AddPoints(question.Points);
            QuestionClosed(question);
        }

        /// <summary>
        /// Subtracts the points, so scores can go negative: a 200-point miss takes a team at 100
        /// down to -100.
        /// </summary>
        private void QuestionDisplay_Incorrect(QuestionView question)
        {
            _sound.PlaySound("questionWrong");
            _state.TeamScores[_state.CurrentTeam] -= question.Points;
            _placards[_state.CurrentTeam].AddPoints(-1 * question.Points);
            QuestionClosed(question);
        }

        /// <summary>
        /// A forfeit changes no score but still closes the question and saves state.
        /// </summary>
        private void QuestionDisplay_Forfeited(QuestionView question)
        {
            QuestionClosed(question);
        }

        // The exchange client outlives this board: a delete result reaches only the board showing.
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing before adding keeps exactly one subscription, even though
            // InitialiseEditMode has already subscribed and the page may appear more than once.
            if (_quizExchange != null)
            {
                _quizExchange.QuizDeleteResult -= _quizExchange_QuizDeleteResult;
                _quizExchange.QuizDeleteResult += _quizExchange_QuizDeleteResult;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_quizExchange != null)
                _quizExchange.QuizDeleteResult -= _quizExchange_QuizDeleteResult;
        }

        /// <summary>
        /// On every size change, each category view's TopmostParent is set again to the grid.
        /// </summary>
        void Board_SizeChanged(object sender, EventArgs e)
        {
            foreach (Category c in _categories)
                c.TopmostParent = layoutGrid;
        }

        #endregion

        #region " Edit Mode "

        /// <summary>
        /// Sets up the name header, the save and cancel taps, and the exchange subscription, and
        /// makes sure a new game has categories to edit.
        /// </summary>
        private void InitialiseEditMode(cSubscriptions SubscriptionController, QuizExchangeClient QuizExchange, Boolean downloaded)
        {
            editGameHeader.IsVisible = true;
            // An empty name shows the placeholder text, which UpdateButtonAvailability treats as
            // unnamed and which therefore blocks saving.
            txtGameName.Text = String.IsNullOrEmpty(_state.Game.Name) ? Strings.EditGame_GameNamePlaceholder : _state.Game.Name;
            _downloaded = downloaded;
            _subscriptionController = SubscriptionController;

            TapGestureRecognizer saveTap = new TapGestureRecognizer();
            saveTap.Tapped += SaveTapRecognizer_Tapped;
            SaveButton.GestureRecognizers.Add(saveTap);

            TapGestureRecognizer cancelTap = new TapGestureRecognizer();
            cancelTap.Tapped += CancelTapRecognizer_Tapped;
            CancelButton.GestureRecognizers.Add(cancelTap);

            shroud.IsVisible = false;

            if (QuizExchange != null)
            {
                _quizExchange = QuizExchange;
                _quizExchange.QuizDeleteResult += _quizExchange_QuizDeleteResult;
            }

            // A new game starts with three empty categories
            if (_state.Game.Categories.Count == 0)
            {
                _state.Game.AddCategory();
                _state.Game.AddCategory();
                _state.Game.AddCategory();
            }

            UpdateButtonAvailability();
        }

        /// <summary>
        /// The short await yields so the busy overlay can be drawn before the grid is rebuilt.
        /// </summary>
        private async void btnAddCategory_Clicked(object sender, EventArgs e)
        {
            busy.IsVisible = true;
            await Task.Delay(100);
            _state.Game.AddCategory();
            SetUpCategories(_state.Game.Categories);
            busy.IsVisible = false;
            UpdateButtonAvailability();
        }

        /// <summary>
        /// Removes the category from the game, rebuilds every column from the remaining list and
        /// then rechecks whether saving is allowed.
        /// </summary>
        private async void NewCategory_CategoryDeleted(eCategory category)
        {
            busy.IsVisible = true;
            await Task.Delay(100);
            _state.Game.DeleteCategory(category);
            SetUpCategories(_state.Game.Categories);
            busy.IsVisible = false;
            UpdateButtonAvailability();
        }

        private async void SaveTapRecognizer_Tapped(object sender, EventArgs e)
        {
            if (await SaveGame_Async(sender, e))
                await Navigation.PopToRootAsync(true);
        }

        /// <summary>
        /// Returns true only when the game was written to storage; an incomplete game, _canSave
        /// being false, or a declined overwrite returns false. The sender and e arguments are not
        /// read.
        /// </summary>
        private async Task<Boolean> SaveGame_Async(object sender, EventArgs e)
        {
            // Every question, answer and category title must be filled in
            Boolean allQuestionsComplete = true;
            foreach (eCategory c in _state.Game.Categories)
            {
                foreach (String question in c.Questions)
                    allQuestionsComplete = allQuestionsComplete && !String.IsNullOrEmpty(question);

                foreach (String answer in c.Answers)
                    allQuestionsComplete = allQuestionsComplete && !String.IsNullOrEmpty(answer);

                // A category title that is empty or still the default counts as incomplete.
                allQuestionsComplete = allQuestionsComplete && !String.IsNullOrEmpty(c.Title) && c.Title != Strings.EditGame_DefaultCategoryTitle;

                // Stops at the first incomplete category, since one is enough to refuse the save.
                if (!allQuestionsComplete)
                    break;
            }

            if (!allQuestionsComplete)
                await DisplayAlert(String.Format(Strings.EditGame_IncompleteSave_Title, txtGameName.Text), String.Format(Strings.EditGame_IncompleteSave_Warning, txtGameName.Text), Strings.EditGame_IncompleteSave_Button);

            if (_canSave && allQuestionsComplete)
            {
                Boolean save = true;
                // A saved game with the trimmed name already exists.
                if (DependencyService.Get<iStorage>().GetGamesList().Contains(txtGameName.Text.Trim()))
                {
                    // Overwrites without asking only when the name is unchanged from the loaded
                    // game and the game was not downloaded; any other clash asks the user.
                    Boolean overwrite = txtGameName.Text.Equals(_state.Game.Name) && !_downloaded;
                    if (!overwrite)
                        overwrite = await DisplayAlert(String.Format(Strings.EditGame_Overwrite_Title, txtGameName.Text), String.Format(Strings.EditGame_Overwrite_Warning, txtGameName.Text), Strings.EditGame_Overwrite_Confirm, Strings.EditGame_Overwrite_Cancel);
                    save = overwrite;
                }
                else
                    _state.Game.OriginalCreator = aSettings.GetOriginalCreator();

                if (save)
                {
                    DependencyService.Get<iStorage>().SaveGame(txtGameName.Text.Trim(), _state.Game.Serialize());
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// UploadDate is set before saving so the stored copy carries it; if the save is refused,
        /// the new date stays on the in-memory game.
        /// </summary>
        private async void btnQuizExchangeUpload_Clicked(object sender, EventArgs e)
        {
            _state.Game.UploadDate = DateTime.UtcNow;
            if (await SaveGame_Async(sender, e))
            {
                UploadScreen0 upload = new UploadScreen0(_quizExchange, _state.Game);
                await Navigation.PushAsync(upload, true);
                // Runs once the push completes, not when the upload screen is left.
                UpdateButtonAvailability();
            }
        }

        /// <summary>
        /// The delete button is disabled while the request runs; the outcome arrives later through
        /// QuizDeleteResult.
        /// </summary>
        private async void btnQuizExchangeDelete_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert(Strings.Exchange_Delete_Title, Strings.Exchange_Delete_Confirmation, Strings.Exchange_Delete_OK, Strings.Common_Cancel))
            {
                btnQuizExchangeDelete.IsEnabled = false;
                _quizExchange.DeleteQuiz(_state.Game);
            }
            else
                UpdateButtonAvailability();
        }

        /// <summary>
        /// On success, UploadDate goes back to MinValue, which hides the delete button. The cleared
        /// date is saved at once only when the game has no other unsaved changes; otherwise it
        /// waits for the user's own save.
        /// </summary>
        private async void _quizExchange_QuizDeleteResult(Boolean Success)
        {
            if (Success)
            {
                _state.Game.UploadDate = DateTime.MinValue;
                if (!_state.Game.ChangesMade)
                    await SaveGame_Async(null, null);
                await DisplayAlert(Strings.Exchange_Delete_Title, Strings.Exchange_Delete_Deleted, Strings.Common_OK);
            }
            else
                await DisplayAlert(Strings.Exchange_Delete_Title, Strings.Exchange_Delete_Fail, Strings.Common_OK);

            UpdateButtonAvailability();
        }

        /// <summary>
        /// Leaves without asking when nothing has changed; otherwise it leaves only if the user
        /// confirms.
        /// </summary>
        private async void CancelTapRecognizer_Tapped(object sender, EventArgs e)
        {
            Boolean leave = !_state.Game.ChangesMade;
            if (!leave)
                leave = await DisplayAlert(String.Format(Strings.EditGame_Cancel_Title, txtGameName.Text), String.Format(Strings.EditGame_Cancel_Warning, txtGameName.Text), Strings.EditGame_Cancel_Confirm, Strings.EditGame_Cancel_Cancel);

            if (leave)
                await Navigation.PopAsync(true);
        }

        /// <summary>
        /// Clears the placeholder so the user types into an empty box.
        /// </summary>
        private void txtGameName_Focused(object sender, FocusEventArgs e)
        {
            if (txtGameName.Text == Strings.EditGame_GameNamePlaceholder)
                txtGameName.Text = "";
        }

        /// <summary>
        /// An emptied name goes back to the placeholder, which then disables saving.
        /// </summary>
        private void txtGameName_Completed(object sender, EventArgs e)
        {
            if (txtGameName.Text.Length == 0)
                txtGameName.Text = Strings.EditGame_GameNamePlaceholder;
            UpdateButtonAvailability();
        }

        /// <summary>
        /// Saving needs a real name and at least one category. Upload also needs a client, a game
        /// that was not downloaded, this user as original creator and an active subscription.
        /// Delete needs all of those plus a nonzero upload date.
        /// </summary>
        private void UpdateButtonAvailability()
        {
            _canSave = true;
            _canSave = _canSave && txtGameName.Text != Strings.EditGame_GameNamePlaceholder;
            _canSave = _canSave && _state.Game.Categories.Count > 0;
            SaveButton.TextColor = _canSave ? aPresentation.BUTTON_ENABLED : aPresentation.BUTTON_DISABLED;

            btnQuizExchangeUpload.IsVisible = _quizExchange != null && !_downloaded && aSettings.IsOriginalCreator(_state.Game.OriginalCreator) && _subscriptionController.IsSubscribed;
            btnQuizExchangeDelete.IsVisible = _quizExchange != null && !_downloaded && _state.Game.UploadDate > DateTime.MinValue && aSettings.IsOriginalCreator(_state.Game.OriginalCreator) && _subscriptionController.IsSubscribed;
            btnQuizExchangeDelete.IsEnabled = btnQuizExchangeDelete.IsVisible;
        }

        #endregion

        #region " Categories "

        /// <summary>
        /// Rebuilds the grid from scratch: children, columns and the view list are cleared, then
        /// each category gets its own equal-width star column in list order.
        /// </summary>
        private void SetUpCategories(List<eCategory> Categories)
        {
            layoutGrid.Children.Clear();
            layoutGrid.ColumnDefinitions.Clear();
            _categories.Clear();
            int colNum = 0;

            // Create columns, 1 per category
            foreach (eCategory c in Categories)
            {
                Category newCategory = new Category(c, _state);
                newCategory.QuestionOpened += QuestionOpened;
                layoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                layoutGrid.Children.Add(newCategory, colNum, 0);
                // Edit handlers are attached only in edit mode; play mode listens just for opened
                // questions.
                if (_state.EditMode)
                {
                    newCategory.CategoryDeleted += NewCategory_CategoryDeleted;
                    newCategory.QuestionEdited += NewCategory_QuestionEdited;
                    newCategory.CategoryTitleEdited += NewCategory_CategoryTitleEdited;
                }
                _categories.Add(newCategory);
                colNum++;
            }
        }

        /// <summary>
        /// A renamed title may complete or uncomplete the game, so availability is recomputed.
        /// </summary>
        private void NewCategory_CategoryTitleEdited(Category category)
        {
            UpdateButtonAvailability();
        }

        private void NewCategory_QuestionEdited(QuestionView question)
        {
            UpdateButtonAvailability();
        }

        /// <summary>
        /// Sweeps a highlight down the placards, one step every 10 ms, to prompt for a team. The
        /// loop runs to Count inclusive, so its last step matches no team and clears every
        /// highlight; three teams take four steps. The current team is then set to -1.
        /// </summary>
        private async void ShimmerTeams()
        {
            for (int i = 0; i < _placards.Count + 1; i++)
            {
                foreach (TeamPlacard p in _placards)
                {
                    if (p.TeamNumber == i)
                        p.Selected();
                    else
                        p.ResetBackground();
                }

                await Task.Delay(10);
            }

            Placard_TeamSelected(-1);
        }

        /// <summary>
        /// Checks for an ad break before copying the tapped question into the full-screen display
        /// and hiding the grid.
        /// </summary>
        private void QuestionOpened(QuestionView question)
        {
            _adBreak.ShowAdIfRequired(_state);

            QuestionDisplay.IsVisible = true;
            QuestionDisplay.Copy(question);
            QuestionDisplay.ShowQuestion();
            layoutGrid.IsVisible = false;
        }

        /// <summary>
        /// Marks the question closed in its category, found by CategoryIndex rather than list
        /// position, and then either ends the game or saves state.
        /// </summary>
        private void QuestionClosed(QuestionView question)
        {
            QuestionDisplay.Reset();
            layoutGrid.IsVisible = true;

            // Game is no longer in a state where a question is being asked
            _state.QuestionState = aState.QuestionStates.Closed;

            // Mark the question as answered
            foreach (eCategory c in _state.Game.Categories)
            {
                if (c.CategoryIndex == question.CategoryIndex)
                {
                    c.CloseQuestion(question.QuestionIndex);
                    break;
                }
            }

            // When the game is over, saved state is deleted so it cannot be resumed, and the win
            // screen is pushed without awaiting.
            if (_state.Game.IsGameOver())
            {
                DependencyService.Get<iStorage>().DeleteState();
                Navigation.PushAsync(new WinScreen(_state));
            }
            else
                DependencyService.Get<iStorage>().SaveState(_state);

            // Clears the selection so no team carries over into the next question.
            _currentlySelectedTeamNumber = -1;
            Placard_TeamSelected(-1);
        }

        #endregion

        #region " Teams "
        /// <summary>
        /// Adds one tappable placard per team name, each 12% of the side panel's height and 115% of
        /// its width, and stores them in team order.
        /// </summary>
        private void SetUpTeams(aState state)
        {
            List<String> teamNames = state.TeamNames;
            for (int teamNumber = 0; teamNumber < teamNames.Count; teamNumber++)
            {
                TeamPlacard placard = new TeamPlacard
                {
                    TeamName = teamNames[teamNumber],
                    TeamNumber = teamNumber,
                    Score = state.TeamScores[teamNumber]
                };

                // Spreads placards over Count+1 evenly spaced lines and centres each on its line.
                // With a height of 600 and three teams, team 0's top is 600/4×1 − 72/2 = 114.
                Constraint vertical = Constraint.RelativeToParent((RelativeLayout parent) => { return ((parent.Height / (teamNames.Count + 1)) * (placard.TeamNumber + 1)) - ((parent.Height * 0.12) / 2); });
                // Exactly eight teams are instead stacked top to bottom in equal slots; with a
                // height of 600 each slot is 75, just over the 72-high placard.
                Constraint verticalStacked = Constraint.RelativeToParent((RelativeLayout parent) => { return (parent.Height/(teamNames.Count) * (placard.TeamNumber)); });


                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += Placard_Tapped;
                placard.GestureRecognizers.Add(tap);

                side.Children.Add(
                    placard,
                    Constraint.Constant(0),
                    teamNames.Count == 8 ? verticalStacked : vertical,
                    Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Width * 1.15; }),
                    Constraint.RelativeToParent((RelativeLayout parent) => { return parent.Height * 0.12; })
                );

                _placards.Add(placard);
            }
        }

        /// <summary>
        /// Sets the state's current team and highlights only the matching placard; -1 matches none
        /// and clears them all.
        /// </summary>
        private void Placard_TeamSelected(int TeamNumber)
        {
            _state.CurrentTeam = TeamNumber;
            foreach (TeamPlacard p in _placards)
            {
                if (p.TeamNumber == TeamNumber)
                    p.Selected();
                else
                    p.ResetBackground();
            }
        }

        /// <summary>
        /// The sender is the tapped placard, because each tap recognizer is attached to its own
        /// placard.
        /// </summary>
        private void Placard_Tapped(object sender, EventArgs e)
        {
            _currentlySelectedTeamPlacard = (TeamPlacard)sender;
            _currentlySelectedTeamNumber = _currentlySelectedTeamPlacard.TeamNumber;

            Placard_TeamSelected(_currentlySelectedTeamNumber);
        }
        #endregion
        /// <summary>
        /// Reset to 1 when a pinch starts or is cancelled, so a fresh gesture begins with no shrink
        /// recorded.
        /// </summary>
        double smallestPinch = 0.5;
        bool _pinchBusy;

        /// <summary>
        /// The first dismissal pushes the title screen without animation and hides the shroud once
        /// the push returns.
        /// </summary>
        private async void shroud_Dismissed(Shroud sender)
        {
            if (_alreadyDismissed)
                return;

            _alreadyDismissed = true;
            await Navigation.PushAsync(new TitleScreen(_state.Game.Name), false);
            sender.IsVisible = false;
        }

    }
}
