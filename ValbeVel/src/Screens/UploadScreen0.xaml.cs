/*
 * Starts an upload flow for a game. It fills an upload request with the game's name, identifier,
 * serialized form and this installation's ID, and hooks tap handlers to the back and next
 * controls. Next hands the same client and request to UploadScreen1, and back pops this page.
 */
using Xamarin.Forms;

using ValbeVel.Entity;

using System;

using Xamarin.Forms.Xaml;

using ValbeVel.QuizExchange;

using ValbeVel.QuizExchange.Models;

namespace ValbeVel.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadScreen0 : ContentPage
    {
        QuizExchangeClient _quizExchange;

        /// <summary>
        /// Only builds the UI, so the client stays null and the request fields stay unset.
        /// </summary>
        public UploadScreen0()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Created by the initializer, so both constructors share it; the game constructor fills it
        /// in.
        /// </summary>
        private UploadPostBody _uploadRequest = new UploadPostBody();

        public UploadScreen0 (QuizExchangeClient QuizExchange, eGame Game)
		{
			InitializeComponent ();

            // With the navigation bar hidden, tapping BackButton is the page's own way to leave.
            NavigationPage.SetHasNavigationBar(this, false);

            _uploadRequest.GameName = Game.Name;
            _uploadRequest.Identifier = Game.Identifier.ToString();
            _uploadRequest.SerializedGame = Game.Serialize();
            _uploadRequest.UserIdentifier = aSettings.GetUniqueInstallationID();

            _quizExchange = QuizExchange;

            TapGestureRecognizer CancelTapRecognizer = new TapGestureRecognizer();
            CancelTapRecognizer.Tapped += CancelTapRecognizer_Tapped;
            this.BackButton.GestureRecognizers.Add(CancelTapRecognizer);

            TapGestureRecognizer NextTapRecognizer = new TapGestureRecognizer();
            NextTapRecognizer.Tapped += NextTapRecognizer_Tapped;
            this.NextButton.GestureRecognizers.Add(NextTapRecognizer);

        }

        private void NextTapRecognizer_Tapped(object sender, EventArgs e)
        {
            var nextScreen = new UploadScreen1(_quizExchange, _uploadRequest);
            // The push is not awaited, so the handler returns before navigation finishes.
            Navigation.PushAsync(nextScreen);
        }

        private async void CancelTapRecognizer_Tapped(object sender, EventArgs e)
        {
            // Pops with animation and returns to the page below.
            await Navigation.PopAsync(true);
        }
    }
}
