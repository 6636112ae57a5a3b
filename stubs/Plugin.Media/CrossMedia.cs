/*
 * Stand-in for the Xam.Plugin.Media package, which is not served here, and for the device's photo
 * library: picking a photo asks on the device's screen, through a prompt on the current page,
 * which picture file to pick. An existing file comes back as the MediaFile, as it is; an empty
 * answer, a missing file or cancel gives null.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    class MediaImplementation : IMedia
    {
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            Page page = Application.Current.MainPage;
            if (page is NavigationPage navigation) page = navigation.CurrentPage;
            string path = await page.DisplayPromptAsync("Photos", "Picture file to pick");
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path.Trim())) return null;
            return new MediaFile(path.Trim());
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public enum PhotoSize
    {
        Full,
        MaxWidthHeight
    }

    public class PickMediaOptions
    {
        public int? MaxWidthHeight { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile : IDisposable
    {
        readonly string _path;

        public MediaFile(string path)
        {
            _path = path;
        }

        public Stream GetStream()
        {
            return File.OpenRead(_path);
        }

        public void Dispose()
        {
        }
    }
}
