/*
 * Registers this ButtonRenderer subclass for every Xamarin.Forms Button; it adds nothing to the
 * base renderer.
 */
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Button), typeof(ValbeVel.Presentation.GenericButtonRenderer))]

namespace ValbeVel.Presentation
{
    public class GenericButtonRenderer : ButtonRenderer
    {
        public GenericButtonRenderer()
        {

        }
    }
}
