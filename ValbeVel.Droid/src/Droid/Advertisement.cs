using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(ValbeVel.Droid.Advertisement))]

namespace ValbeVel.Droid
{
    /// <summary>
    /// Asks the ad network for a full page ad; answers whether one was shown.
    /// </summary>
    class Advertisement : iAdvertisement
    {
        public Task<bool> Show()
        {
            return AdNetwork.FullPageAd.ShowAsync(Android.App.Application.Context);
        }
    }
}
