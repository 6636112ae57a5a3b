using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ValbeVel
{
    public static class aSettings
    {
        private const int LANGUAGE = 0;
        private const int AUTHOR = 1;
        private const int TOTAL_NUMBER_OF_SETTINGS = 2;

        /// <summary>
        /// Returns the learning languge id.
        /// </summary>
        public static long GetLanguage(long defaultLanguage)
        {            
            // Grab the raw settings for processing.            
            var settings = InitialiseSettings();
            if (string.IsNullOrEmpty(settings[LANGUAGE]))
            {
                settings[LANGUAGE] = defaultLanguage.ToString();
                DependencyService.Get<iStorage>().SaveSettings(settings);
            }
            return Int64.Parse(settings[LANGUAGE]);
        }

        /// <summary>
        /// Sets the learning language id to the one supplied.
        /// </summary>
        /// 
        /// <param name="NewLanguage"></param>
        public static void SetLanguage(long NewLanguage)
        {
            var raw = InitialiseSettings();
            raw[LANGUAGE] = NewLanguage.ToString();
            DependencyService.Get<iStorage>().SaveSettings(raw);
        }

        /// <summary>
        /// Returns the author.
        /// </summary>
        public static string GetAuthor()
        {
            return InitialiseSettings()[AUTHOR];
        }

        /// <summary>
        /// Sets the current user author to the name supplied.
        /// </summary>
        /// 
        /// <param name="NewAuthor"></param>
        public static void SetAuthor(string NewAuthor)
        {
            var raw = InitialiseSettings();
            raw[AUTHOR] = NewAuthor;
            DependencyService.Get<iStorage>().SaveSettings(raw);
        }

        /// <summary>
        /// Pads out settings to ensure we have all the ones we need.
        /// </summary>
        private static List<string> InitialiseSettings()
        {
            // Initialise the settings so we have default values
            var raw = DependencyService.Get<iStorage>().LoadSettings();
            if (raw.Count < TOTAL_NUMBER_OF_SETTINGS)
            {
                raw.Clear();
                raw.Add("");
                raw.Add("");
                DependencyService.Get<iStorage>().SaveSettings(raw);
            }

            return raw;
        }

        /// <summary>
        /// Returns the timestamp of when the creator
        /// instance was created.
        /// </summary>
        public static string GetOriginalCreator()
        {
            // IMPORTANT! Any changes in the format of this date
            // will cause the original name settings to be lost.
            // ie. Any default edits made with the original value
            // will NOT be recognised as by the original author.
            var original = new DateTime(1981, 2, 2, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            return ValbeVel.Association.aEncryption.EncryptString(original.ToString("yyyy-MMM-dd HH:mm:ss"), GetUniqueInstallationID());
        }

        /// <summary>
        /// Returns true if the timestamp applies to the original creator.
        /// </summary>
        public static bool IsOriginalCreator(string creatorStamp)
        {
            // Try it - if it croaks then creatorstamp wasn't created by us! Phew!
            try
            {
                var original = DateTime.Parse(ValbeVel.Association.aEncryption.DecryptString(creatorStamp, GetUniqueInstallationID()));
                return (original.Year == 1981 && original.Month == 2 && original.Day == 2);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the ID of the current installation.
        /// </summary>
        public static string GetUniqueInstallationID()
        {
            return DependencyService.Get<ValbeVel.Association.aPlatformSpecific>().GetUniqueInstallationID();
        }
    }
}
