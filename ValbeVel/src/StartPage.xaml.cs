/*
 * Start screen of the quiz app. It lists saved games and team groups from platform storage and
 * records which one of each is selected. The selection drives which buttons look enabled and what
 * the edit and play taps open. Each tap pushes another screen: the board, the team editor, the
 * purchase screen or the exchange screen. Every time the page reappears, both lists are reloaded
 * and the selections cleared. A saved state in storage is reopened on the board straight away.
 */
using ValbeVel.Control;
using ValbeVel.QuizExchange;
using ValbeVel.Screens;
using ValbeVel.Translation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentPage
    {
        #region Member variables

        private cSubscriptions _subscriptionController;
        private QuizExchangeClient _quizExchange;

        /// <summary>
        /// Set by the add-team and edit-team taps and cleared by a one-shot timer a second later,
        /// so repeated taps within that second push only one EditTeamScreen.
        /// </summary>
        private bool _preventTap = false;

        /// <summary>
        /// Names of the selected team group and game. Populate methods reset them to null rather
        /// than empty, and every check uses IsNullOrEmpty so both mean nothing is selected.
        /// </summary>
        private string _selectedTeam = "";
        private string _selectedGame = "";

        #endregion

        #region Constructors

        public StartPage()
        {
            Initialise();
        }

        /// <summary>
        /// Subscribes to SubscriptionsUpdated so the subscribe button's visibility follows later
        /// subscription changes as well as the check made in OnAppearing.
        /// </summary>
        public StartPage(cSubscriptions Subscriptions, QuizExchangeClient QuizExchangeClient)
        {
            _subscriptionController = Subscriptions;
            _subscriptionController.SubscriptionsUpdated += _Subscriptions_SubscriptionsUpdated;

            _quizExchange = QuizExchangeClient;

            Initialise();
        }

        /// <summary>
        /// Shared by both constructors. It wires list and tap events in code and prepares storage
        /// for the current language before OnAppearing reads the game and team lists from it.
        /// </summary>
        private void Initialise()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            TeamsList.ItemSelected += TeamsList_ItemSelected;
            TeamsList.ItemDeleted += TeamsList_ItemDeleted;
            GamesList.ItemSelected += GamesList_ItemSelected;
            GamesList.ItemDeleted += GamesList_ItemDeleted;

            TapGestureRecognizer editTeamTap = new TapGestureRecognizer();
            editTeamTap.Tapped += EditTeamTapRecognizer_Tapped;
            EditTeamButton.GestureRecognizers.Add(editTeamTap);

            TapGestureRecognizer addTeamTap = new TapGestureRecognizer();
            addTeamTap.Tapped += AddTeamTapRecognizer_Tapped;
            AddTeamButton.GestureRecognizers.Add(addTeamTap);

            TapGestureRecognizer editGameTap = new TapGestureRecognizer();
            editGameTap.Tapped += EditGameTapRecognizer_Tapped;
            EditGameButton.GestureRecognizers.Add(editGameTap);

            TapGestureRecognizer addGameTap = new TapGestureRecognizer();
            addGameTap.Tapped += AddGameTapRecognizer_Tapped;
            AddGameButton.GestureRecognizers.Add(addGameTap);

            TapGestureRecognizer playTap = new TapGestureRecognizer();
            playTap.Tapped += PlayTapRecognizer_Tapped;
            PlayButton.GestureRecognizers.Add(playTap);

            TapGestureRecognizer subscribeTap = new TapGestureRecognizer();
            subscribeTap.Tapped += SubscribeTapRecognizer_Tapped;
            SubscribeButton.GestureRecognizers.Add(subscribeTap);

            TapGestureRecognizer downloadTap = new TapGestureRecognizer();
            downloadTap.Tapped += DownloadTapRecognizer_Tapped;
            DownloadButton.GestureRecognizers.Add(downloadTap);

            // Make sure storage is initialised for the current language
            DependencyService.Get<iStorage>().EnsureInitialised(Strings.LanguageCode);
        }

        private void SubscribeTapRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PurchaseScreen(_subscriptionController));
        }


        private void _Subscriptions_SubscriptionsUpdated(cSubscriptions subscription)
        {
            CheckSubscription(subscription);
        }

        /// <summary>
        /// Waits two seconds, then shows the subscribe button only while the subscription is not
        /// active; the update is marshalled to the main thread because it touches a view.
        /// </summary>
        private void CheckSubscription(cSubscriptions subscription)
        {
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SubscribeButton.IsVisible = !subscription.IsSubscribed;
                });
                // Returning false stops the timer, so the check fires once per call.
                return false;
            });
        }

        #endregion

        #region Events Handlers

        private void EditGameTapRecognizer_Tapped(object sender, EventArgs e)
        {
            EditGame();
        }

        /// <summary>
        /// Does nothing without a selected game. Otherwise it loads that game with no team group
        /// and opens the board in edit mode behind the loading shroud.
        /// </summary>
        private async void EditGame()
        {
            if (!string.IsNullOrEmpty(_selectedGame))
            {
                shroud.IsVisible = true;
                shroud.Loading = true;

                // The short delay lets the shroud render before the synchronous storage load and
                // page construction run.
                await Task.Delay(100);

                Device.BeginInvokeOnMainThread(() =>
                {
                    EditGameButton.TextColor = aPresentation.BUTTON_DISABLED;
                });

                // Passing null for the team group loads the game without teams, which is enough
                // for editing.
                aState state = new aState(null, DependencyService.Get<iStorage>().LoadGame(_selectedGame));
                state.Game.Name = _selectedGame;
                state.EditMode = true;

                await Navigation.PushAsync(new Board(state, _subscriptionController, _quizExchange, false));

                // Necessary as some screens don't initialise until after they're loaded
                Device.BeginInvokeOnMainThread(() =>
                {
                    shroud.IsVisible = false;
                });
            }
        }

        /// <summary>
        /// Opens an empty state in edit mode. The shroud is left showing here; OnAppearing hides it
        /// when this page returns.
        /// </summary>
        private async void AddGameTapRecognizer_Tapped(object sender, EventArgs e)
        {
            shroud.IsVisible = true;
            shroud.Loading = true;

            await Task.Delay(100);

            aState state = new aState();
            state.EditMode = true;

            await Navigation.PushAsync(new Board(state, _subscriptionController, _quizExchange, false));
        }

        /// <summary>
        /// Repopulating after the delete also clears the game selection, since PopulateGamesList
        /// resets it.
        /// </summary>
        private void GamesList_ItemDeleted(string SelectedItem)
        {
            DependencyService.Get<iStorage>().DeleteGame(SelectedItem);

            PopulateGamesList();
        }

        /// <summary>
        /// Repopulating after the delete also clears the team selection, since PopulateTeamsList
        /// resets it.
        /// </summary>
        private void TeamsList_ItemDeleted(string SelectedItem)
        {
            DependencyService.Get<iStorage>().DeleteTeamGroup(SelectedItem);

            PopulateTeamsList();
        }

        private void EditTeamTapRecognizer_Tapped(object sender, EventArgs e)
        {
            if (_preventTap) return;

            _preventTap = true;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                _preventTap = false;
                return false;
            });

            // Edit team
            if (!string.IsNullOrEmpty(_selectedTeam))
            {
                Navigation.PushAsync(new EditTeamScreen(_selectedTeam), true);
            }
        }

        private void AddTeamTapRecognizer_Tapped(object sender, EventArgs e)
        {
            if (_preventTap) return;

            _preventTap = true;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                _preventTap = false;
                return false;
            });

            // Add team
            Navigation.PushAsync(new EditTeamScreen(""), true);
        }

        private void GamesList_ItemSelected(string NewItem)
        {
            _selectedGame = NewItem;
            UpdateButtonAvailability();
        }

        private void TeamsList_ItemSelected(string NewItem)
        {
            _selectedTeam = NewItem;
            UpdateButtonAvailability();
        }

        /// <summary>
        /// Both a game and a team group must be selected; otherwise the tap is ignored, matching
        /// the disabled colour set by UpdateButtonAvailability.
        /// </summary>
        private void PlayTapRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_selectedGame) &&
                !string.IsNullOrEmpty(_selectedTeam))
            {
                StartGame(_selectedGame, _selectedTeam);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on first display and again whenever a pushed screen is popped. The lists are
        /// rebuilt each time, so any selection from before navigation is lost.
        /// </summary>
        protected override async void OnAppearing()
        {
            shroud.IsVisible = false;

            PopulateGamesList();
            PopulateTeamsList();
            UpdateButtonAvailability();

            _subscriptionController.Initialize();
            CheckSubscription(_subscriptionController);

            // Check for crashed state
            aState crashState = aState.Deserialize(DependencyService.Get<iStorage>().LoadState());
            if (crashState != null)
            {
                shroud.IsVisible = true;
                shroud.Loading = true;

                await Task.Delay(100);

                await Navigation.PushAsync(new Board(crashState, _subscriptionController, null, false));

                shroud.IsVisible = false;
            }
        }

        /// <summary>
        /// Only recolours the buttons; the handlers check the selection themselves. For example,
        /// with game "Q1" selected and no team: Edit Game is enabled, Edit Team is disabled and
        /// Play is disabled.
        /// </summary>
        private void UpdateButtonAvailability()
        {
            EditGameButton.TextColor = string.IsNullOrEmpty(_selectedGame) ? aPresentation.BUTTON_DISABLED : aPresentation.BUTTON_ENABLED;
            EditTeamButton.TextColor = string.IsNullOrEmpty(_selectedTeam) ? aPresentation.BUTTON_DISABLED : aPresentation.BUTTON_ENABLED;
            PlayButton.TextColor = (string.IsNullOrEmpty(_selectedGame) || string.IsNullOrEmpty(_selectedTeam)) ? aPresentation.BUTTON_DISABLED : aPresentation.BUTTON_ENABLED;
        }

        /// <summary>
        /// Clears the selection because the old selected item may no longer exist in the new
        /// source; copying into a new List gives the view a fresh ItemsSource.
        /// </summary>
        public void PopulateGamesList()
        {
            _selectedGame = null;
            GamesList.ItemsSource = new List<string>(DependencyService.Get<iStorage>().GetGamesList());
        }

        public void PopulateTeamsList()
        {
            _selectedTeam = null;
            TeamsList.ItemsSource = new List<string>(DependencyService.Get<iStorage>().GetTeamGroupsList());
        }

        /// <summary>
        /// Loads the named team group and game into a new state. It records both names on the state
        /// and opens the board for play without the quiz exchange client.
        /// </summary>
        public async void StartGame(string GameName, string GroupName)
        {
            shroud.IsVisible = true;
            shroud.Loading = true;

            await Task.Delay(100);

            aState state = new aState(DependencyService.Get<iStorage>().LoadTeamGroup(GroupName),
                                      DependencyService.Get<iStorage>().LoadGame(GameName));
            state.GroupName = GroupName;
            state.Game.Name = GameName;

            // Awaiting the push keeps the shroud up until the board page has been pushed.
            await Navigation.PushAsync(new Board(state, _subscriptionController, null, false));

            // Necessary as some screens don't initialise until after they're loaded
            shroud.IsVisible = false;
        }

        /// <summary>
        /// Opens the exchange screen with the subscription controller and the exchange client
        /// passed to the constructor.
        /// </summary>
        private async void DownloadTapRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Screens.QuizExchange(_subscriptionController, _quizExchange));
        }
        #endregion
    }
}
