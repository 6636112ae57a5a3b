/*
 * Overlay that shows either a loading indicator or the Dots, and raises Dismissed when tapped, but
 * only while not loading.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{       
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Shroud : ContentView
	{
        public event DismissedEvent Dismissed;
        public delegate void DismissedEvent(Shroud sender);

        /// <summary>
        /// Read back from the indicator's visibility; setting it shows exactly one of the indicator
        /// or Dots.
        /// </summary>
        public bool Loading
        {
            get { return loadingIndicator.IsVisible; }
            set {
                loadingIndicator.IsVisible = value;
                Dots.IsVisible = !value;
            }
        }

		public Shroud ()
		{
			InitializeComponent ();

            //Tap gesture recognizer
            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.Tapped += TapRecognizer_Tapped;
            layout.GestureRecognizers.Add(tapRecognizer);
		}

        void TapRecognizer_Tapped(object sender, EventArgs e)
        {
            // Taps during loading are ignored, so the shroud cannot be dismissed mid-load.
            if (!Loading)
            {
                if (Dismissed != null)
                {
                    Dismissed(this);
                }
            }
        }
	}
}
