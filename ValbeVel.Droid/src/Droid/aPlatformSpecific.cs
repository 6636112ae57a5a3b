/*
 * Gives the Android implementation of Association.aPlatformSpecific to the Xamarin.Forms
 * DependencyService, using the device's Settings.Secure ANDROID_ID as the installation ID.
 */
using Android.Provider;
using Environment = System.Environment;
using Object = Java.Lang.Object;
using String = Java.Lang.String;
using Android.Content;
using Android.Text;
using System;

using Android.Runtime;

[assembly: Xamarin.Forms.Dependency(typeof(ValbeVel.Droid.aPlatformSpecific))]

namespace ValbeVel.Droid 
{
    class aPlatformSpecific : Association.aPlatformSpecific
    {
        public string GetUniqueInstallationID()
        {
            return (Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId));
        }
    }
}
