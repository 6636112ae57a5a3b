/*
 * Renders every Xamarin.Forms Entry with NoExtractUi set on the native control, so landscape
 * typing stays in the page instead of a full-screen extract editor.
 */
using Android.Content;
using Android.Views.InputMethods;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(ValbeVel.Presentation.LoginLandscapeEntryRenderer))]

namespace ValbeVel.Presentation
{
    public class LoginLandscapeEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
                Control.ImeOptions = ImeAction.NoExtractUi;
        }
    }
}
