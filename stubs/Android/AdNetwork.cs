/*
 * Stand-in for the ad network's SDK, which needs Android and the network's servers: here it never
 * has a full-page ad to show.
 */
using System.Threading.Tasks;
using Android.Content;

namespace AdNetwork
{
    public static class FullPageAd
    {
        /// <summary>
        /// Loads and shows a full-page ad; answers whether one was shown.
        /// </summary>
        public static Task<bool> ShowAsync(Context context)
        {
            return Task.FromResult(false);
        }
    }
}
