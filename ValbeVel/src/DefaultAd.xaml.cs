/*
 * Shows a video page with no navigation bar, starting a language-specific soundtrack through a
 * platform sound service once the video is prepared and removing itself from the navigation stack
 * when playback pauses or completes.
 */
using Octane.Xamarin.Forms.VideoPlayer.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DefaultAd : ContentPage
	{
		private iSoundPlayer _sound;
		public DefaultAd()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			_sound = DependencyService.Get<iSoundPlayer>();
			// Subscribed in the constructor so no state change is missed.
			videoPlayer.PlayerStateChanged += VideoPlayer_PlayerStateChanged;
		}

		protected override void OnAppearing()
		{

		}

		void VideoPlayer_PlayerStateChanged(object sender, VideoPlayerStateChangedEventArgs e)
		{
			switch (e.CurrentState)
			{
				// A pause closes the page just as completion does.
				case Octane.Xamarin.Forms.VideoPlayer.Constants.PlayerState.Paused:
				case Octane.Xamarin.Forms.VideoPlayer.Constants.PlayerState.Completed:
					this.Navigation.PopAsync();
					break;
				case Octane.Xamarin.Forms.VideoPlayer.Constants.PlayerState.Prepared:
					// The soundtrack name appends the current language code to a fixed prefix.
					_sound.PlaySound("defaultadSoundtrack_"+ Translation.Strings.LanguageCode);
					break;
				case Octane.Xamarin.Forms.VideoPlayer.Constants.PlayerState.Error:
				case Octane.Xamarin.Forms.VideoPlayer.Constants.PlayerState.Playing:
				default:
					break;
			}
		}
	}
}
