/*
 * Code-behind whose constructor only loads the overlay's XAML-defined content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValbeVel
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BusyIndicator : ContentView
	{
		public BusyIndicator ()
		{
			// Without this call the overlay shows no children.
			InitializeComponent ();
		}
	}
}
