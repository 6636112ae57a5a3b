/*
 * Lets XAML name an embedded video resource, as content or through the Resource attribute, and
 * turns it into a VideoSource; an unset name yields null.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Octane.Xamarin.Forms.VideoPlayer;

namespace ValbeVel.Presentation.MarkupExtensions
{
    [ContentProperty("Resource")]
    public class VideoResourceExtension : IMarkupExtension
    {
        public string Resource { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Resource == null) return null;
            return VideoSource.FromResource(Resource);
        }
    }
}
