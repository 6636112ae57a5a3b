using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ValbeVel.Presentation
{
    public class GenericButtonRenderer : ButtonRenderer
    {
        public GenericButtonRenderer()
        {

        }
    }
}
