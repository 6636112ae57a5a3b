/*
 * Renders every Xamarin.Forms Editor with its native control's IME option set to NoExtractUi, so
 * the keyboard never opens a full-screen editing view in landscape.
 */
using Android.Content;
using Android.Views.InputMethods;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(ValbeVel.Presentation.LoginLandscapeEditorRenderer))]

namespace ValbeVel.Presentation
{
    public class LoginLandscapeEditorRenderer : EditorRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
                Control.ImeOptions = ImeAction.NoExtractUi;
        }
    }
}
