/*
 * Stand-in for the Plugin.CurrentActivity package, which is not served here: it keeps the activity
 * that MainActivity hands it.
 */
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivity Current { get; } = new CurrentActivity();
    }

    public class CurrentActivity
    {
        public Activity Activity { get; set; }

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }
}
