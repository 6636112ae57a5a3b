/*
 * Launcher activity: it initialises the current-activity plugin and Xamarin.Forms with the saved
 * bundle before it loads the shared App, and it passes every activity result on to subscribers of
 * ActivityResult.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;

namespace ValbeVel.Droid
{
    [Activity(Label = "ValbeVel", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Raised with the result of an activity started for one, such as the store's purchase screen.
        /// </summary>
        public event EventHandler<ActivityResultEventArgs> ActivityResult;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            CrossCurrentActivity.Current.Init(this, bundle);
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A result that arrives when no one is subscribed is dropped after the base class has
            // handled it.
            if (ActivityResult != null)
                ActivityResult(this, new ActivityResultEventArgs { RequestCode = requestCode, ResultCode = resultCode, Data = data });
        }
    }
}
