/*
 * Turns a XAML text key into a string from the embedded Strings resources, in the culture that the
 * platform's ILocalize service reports. The resource manager is built once, on the first lookup,
 * and every instance shares it; an unknown key is shown as the key itself.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using System.Resources;

namespace ValbeVel.Translation
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo ci;
        const string ResourceId = "ValbeVel.Translation.Strings";
        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof (TranslateExtension).GetTypeInfo().Assembly));

        public TranslateExtension()
        {
            // On other platforms ci stays null, so GetString falls back to the thread's current UI
            // culture.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            var translation = ResMgr.Value.GetString(Text, ci);

            if (translation == null)
                translation = Text; // returns the key, which gets displayed to the user

            return translation;
        }
    }



}
