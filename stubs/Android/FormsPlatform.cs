/*
 * Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android), which needs
 * Android: Forms.Init hands Xamarin.Forms this device's platform services, and LoadApplication puts
 * the app on the device's screen. Renderers and platform effects are registered from their export
 * attributes, but no renderer draws here, so none is created and no effect attaches.
 */
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(System.Type handler, System.Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            AndroidDevice.Current.InitForms();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Application application)
        {
            AndroidDevice.Current.LoadApplication(application);
        }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }

    public class ElementChangedEventArgs<TElement> : System.EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; private set; }
        public TElement NewElement { get; private set; }
    }

    public class ViewRenderer<TView, TNativeView> where TView : View where TNativeView : global::Android.Views.View
    {
        public TView Element { get; private set; }
        public TNativeView Control { get; protected set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.TextView>
    {
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
    }
}
