/*
 * Turns Android's default Java locale into a .NET CultureInfo, and applies a given culture to the
 * calling thread's formatting and resource lookups.
 */
using System.Globalization;
using System.Threading;
using ValbeVel.Translation;
using Xamarin.Forms;

[assembly: Dependency(typeof(ValbeVel.Droid.Localize))]

namespace ValbeVel.Droid
{
    /// <summary>
    /// The device's culture, from Android's default locale (en_GB becomes en-GB).
    /// </summary>
    class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var locale = Java.Util.Locale.Default;
            try
            {
                return new CultureInfo(locale.ToString().Replace("_", "-"));
            }
            catch (CultureNotFoundException)
            {
                // When .NET has no culture for the language-region pair, only the language code is
                // tried; if that fails too, the exception propagates.
                return new CultureInfo(locale.Language);
            }
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
