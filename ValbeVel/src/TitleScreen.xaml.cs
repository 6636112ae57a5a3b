using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Octane.Xamarin.Forms.VideoPlayer.Events;

using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleScreen : ContentPage
    {
        iSoundPlayer _sound;

        bool _exiting = false;
        bool _endingCued = false;

        public TitleScreen()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            this.SizeChanged += TitleScreen_SizeChanged;
        }

        /// <summary>
        /// Creates a new instance of the title screen.
        /// The game name, as passed in by the argument,
        /// is placed in the game title when the screen is
        /// set up.
        /// </summary>
        /// <param name="GameName">
        /// The name of the game selected.
        /// </param>
        public TitleScreen(string GameName)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.SizeChanged += TitleScreen_SizeChanged;

            // Set up the title.
            gameTitle.Text = GameName;

            // When the user taps the title screen,
            // the game is shown immediately.
            TapGestureRecognizer tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += TapRecognizer_Tapped;
            layout.GestureRecognizers.Add(tapRecognizer);

            // Automatically size the font
            aPresentation.RefreshFontSize(gameTitle);
            _sound = DependencyService.Get<iSoundPlayer>();
            

            _sound.PrepareSound("titleScreenEnding");
        }


        void TapRecognizer_Tapped(object sender, EventArgs e)
        {
            _sound.PlaySound("titleScreenEnding");

            // Show the game immediately.
            ShowGame(true);
        }

        void TitleScreen_SizeChanged(object sender, EventArgs e)
        {
            ValbeVel.aPresentation.RefreshFontSize(gameTitle);
        }

        void videoPlayer_PlayerStateChanged(object sender, VideoPlayerStateChangedEventArgs e)
        {
            switch(e.CurrentState)
            {
                case PlayerState.Completed:
                case PlayerState.Error:
                    ShowGame(false);
                    break;
                case PlayerState.Playing:
                    cover.IsVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Performs housekeeping and then shows the game.
        /// </summary>
        async void ShowGame(bool Tapped)
        {
            if (_exiting)
                return;
            _exiting = true;
            await Task.Delay(1);
            // Stop the video.
            videoPlayer.Pause();
            videoPlayer.Source = null;

            // Show the game...
            this.Navigation.PopAsync();
        }


        async void videoPlayer_TimeElapsed(object sender, VideoPlayerEventArgs e)
        {
            if(!_endingCued)
            {
                if(e.CurrentTime.TotalSeconds > 19)
                {
                    _endingCued = true;
                    await Task.Delay(Math.Max(0, (int)(e.Duration.TotalMilliseconds - e.CurrentTime.TotalMilliseconds) - 200));
                    if (!_exiting)
                        _sound.PlaySound("titleScreenEnding");
                }
            }
        }
    }

}
