using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace ValbeVel.Utilities
{
    /// <summary>
    /// Compresses images on real and virtual devices
    /// </summary>
    public interface iImageCompression
    {
        /// <summary>
        /// Compression in a different way for both. While a real device
        /// compresses upon taking a photo, a virtual device has to be compressed
        /// after retrieving it.
        /// </summary>
        /// <returns>The compressed image.</returns>
        /// <param name="OriginalImage">Original image from the camera.</param>
        System.IO.Stream CompressImage(ImageSource OriginalImage);
    }
}
