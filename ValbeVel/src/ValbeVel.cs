/*
 * Declares the contracts that the shared code relies on and that each platform project implements:
 * advertisement display, storage, sound playback, the app store and locale access, plus the
 * delegate used for purchase failures. Implementations are resolved at run time through
 * DependencyService, as cSubscriptions does for cAppStore and iStorage. Storage methods exchange
 * strings, the form that eGame and eTeamGroup serialize to and parse from. The store contract
 * pairs a dictionary of eSubscription objects keyed by product id with events that report purchase
 * outcomes, which cSubscriptions re-raises to its own subscribers.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValbeVel.Screens;
using Newtonsoft.Json;
using System.Resources;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ValbeVel.Entity;
using System.Linq;
using Octane.Xamarin.Forms.VideoPlayer;
using ValbeVel.Control;
using ValbeVel.Presentation;
using ValbeVel.Utilities;
using Newtonsoft.Json.Serialization;
using ValbeVel.Association;

namespace ValbeVel
{
    /// <summary>
    /// The delegate to update the UI when a purchase failed
    /// </summary>
    public delegate void PurchaseFailedEvent(string ErrorMessage);

    /// <summary>
    /// Provides the list of Advertisement id features available for all applications
    /// </summary>
    public interface iAdvertisement
    {
        /// <summary>
        /// Shows the full page advertisement
        /// </summary>
        System.Threading.Tasks.Task<bool> Show();
    }

    /// <summary>
    /// Provides the dependency interface for the Plaform specific implementation of the iStorage interface
    /// </summary>
    public interface iStorage
    {
        /// <summary>
        /// List of all Game names, which are persisted
        /// </summary>
        /// <returns>list of game names</returns>
        List<string> GetGamesList();

        /// <summary>
        /// List of all Class names, which are persisted
        /// </summary>
        /// <returns>list of class names</returns>
        List<string> GetTeamGroupsList();

        /// <summary>
        /// Provides the game based on its name at this stage
        /// </summary>
        /// <param name="gameName">Game name as string</param>
        /// <returns>The serialized game representation within this string.
        /// Hence, the game must be serialized and saved from this point on</returns>
        string LoadGame(string gameName);

        /// <summary>
        /// Provides the class based on its name at this stage
        /// </summary>
        /// <param name="teamGroupName">Class name as string</param>
        /// <returns>The serialized teamGroup representation within this string.
        /// Hence, the game must be serialized and saved from this point on</returns>
        string LoadTeamGroup(string teamGroupName);

        /// <summary>
        /// Saves the serialized game internally
        /// </summary>
        /// <param name="gameName">Name of the game to be saved</param>
        /// <param name="SerializedGame">The serialized representation of the game to be saved</param>
        void SaveGame(string gameName, string SerializedGame);

        /// <summary>
        /// Saves the serialized teamGroup internally
        /// </summary>
        /// <param name="teamGroupName">Name of the teamGroup to be saved</param>
        /// <param name="SerialisedClass">The serialized representation of the teamGroup to be saved</param>
        void SaveTeamGroup(string teamGroupName, string SerialisedClass);

        /// <summary>
        /// Deletes the game with the given name
        /// </summary>
        /// <param name="gameName">The name of the game to be deleted</param>
        void DeleteGame(string gameName);

        /// <summary>
        /// Deletes the teamGroup with the given name
        /// </summary>
        /// <param name="teamGroupName">The name of the teamGroup to be deleted</param>
        void DeleteTeamGroup(string teamGroupName);

        /// <summary>
        /// Loads the state
        /// </summary>
        string LoadState();

        /// <summary>
        /// Saves the state
        /// </summary>
        void SaveState(aState State);

        /// <summary>
        /// Removes the save state
        /// </summary>
        void DeleteState();

        /// <summary>
        /// Loads the full setting dictionary
        /// </summary>
        /// <returns>Dictionary of settings</returns>
        List<string> LoadSettings();

        /// <summary>
        /// Saves the full setting dictionary
        /// </summary>
        /// <param name="Settings">Dictionary of settings to save</param>
        void SaveSettings(List<string> settings);

        /// <summary>
        /// Loads a Dictionary defined by its ListName
        /// </summary>
        /// <param name="ListName">Dictionary name</param>
        /// <returns>list which has just been loaded</returns>
        Dictionary<long, string> LoadList(string ListName);

        /// <summary>
        /// Saves a Dictionary defined by its List's Name
        /// </summary>
        /// <param name="ListName">List's name to be saved</param>
        /// <param name="list">List to be saved defined by ListName</param>
        void SaveList(string ListName, Dictionary<long, string> settings);

        /// <summary>
        /// Checks if the installation is answering true to whether a game
        /// has been purchased from version 1 of the app.
        /// Variable is to be used when the new version is rolled out to mitigate the transition phase
        /// </summary>
        /// <returns>True if a version 1 game has been purchased by the user</returns>
        bool HasVersion1Games();

        /// <summary>
        /// When loading from XAML the constructor is not called and hence not initialising the Strings.Culture.-
        /// This has to happen explicitly, hence can be called within the constructor happening every first run or
        /// within an XAML each upon creating such an element.
        /// </summary>
        /// <param name="LanguageId">Language id identifying the language into which the object shall be translated</param>
        void EnsureInitialised(string LanguageId);
    }

    /// <summary>
    /// Provides the sound features for all applications
    /// </summary>
    public interface iSoundPlayer
    {
        /// <summary>
        /// Prepares a sound to be played later in time, when PlaySound is called. Sound Name is
        /// to be found in the SoundRessources class.
        /// </summary>
        /// <param name="soundName">Name of the sound to be pepared for playing later on</param>
        void PrepareSound(string soundName);

        /// <summary>
        /// Plays a specific, prepared sound. Sound Name is
        /// to be found in the SoundRessources class.
        /// </summary>
        /// <param name="soundName">Sound to be played</param>
        void PlaySound(string soundName);

        /// <summary>
        /// Stops a specific sound form playing. When playing the question sounds,
        /// the question is repeated itself. However, the user might not need it anymore.
        /// </summary>
        /// <param name="soundName">Name of the sound to be stopped</param>
        void StopSound(string soundName);

        /// <summary>
        /// Stops all sounds
        /// </summary>
        void StopAllSounds();
    }

    /// <summary>
    /// AppStore representation
    /// </summary>
    public interface cAppStore
    {
        /// <summary>
        /// cSubscriptions listens to this and re-raises its own SubscriptionsUpdated with itself as
        /// the argument, so readers of IsSubscribed see the refreshed dictionary.
        /// </summary>
        event EventHandler SubscriptionsUpdated;
        /// <summary>
        /// Uses the shared PurchaseFailedEvent delegate, so handlers receive only the error message
        /// and no sender; cSubscriptions forwards it unchanged.
        /// </summary>
        event PurchaseFailedEvent PurchaseFailed;
        /// <summary>
        /// Raised with EventHandler arguments that cSubscriptions ignores; it re-raises the event
        /// passing itself instead.
        /// </summary>
        event EventHandler PurchaseCancelled;
        /// <summary>
        /// Forwarded by cSubscriptions in the same way as cancellation, as an outcome separate from
        /// failure and cancellation.
        /// </summary>
        event EventHandler PurchaseAwaitingParentalApproval;
        /// <summary>
        /// Reported as its own event rather than as a purchase failure; cSubscriptions forwards it
        /// with itself as the argument.
        /// </summary>
        event EventHandler NoInternetConnection;

        /// <summary>
        /// Keyed by product id. cSubscriptions reads the entry for its single yearly product, using
        /// ExpiryDate for IsSubscribed and Price, Title and Description for display, and treats an
        /// empty dictionary as no data yet.
        /// </summary>
        Dictionary<string, eSubscription> Subscriptions { get; set; }
        /// <summary>
        /// Called through cSubscriptions.Restore, which adds no checks of its own.
        /// </summary>
        void Restore();
        /// <summary>
        /// cSubscriptions calls this at most once, passing a one-element list with its product id
        /// and the key from aEncryption.GetKey.
        /// </summary>
        void Initialise(List<string> productIDs, string Key);
        /// <summary>
        /// Called by cSubscriptions.Refresh, which passes no arguments.
        /// </summary>
        void Refresh();
        /// <summary>
        /// Receives a dictionary whose keys are the Strings resource names for the buy, cancel, ok,
        /// disconnected and restore-prompt texts, filled in the cSubscriptions constructor before
        /// Initialise.
        /// </summary>
        void Localize(Dictionary<string, string> Localization);
        /// <summary>
        /// cSubscriptions always passes its yearly product id here, the same id it gives to
        /// Initialise.
        /// </summary>
        void PurchaseSubscription(string ProductId);
    }
}

namespace ValbeVel.Translation
{
    /// <summary>
    /// Provides the default locale for the platform
    /// </summary>
    public interface ILocalize
    {
        /// <summary>
        /// Returns a System.Globalization.CultureInfo, so callers can pass the result straight to
        /// SetLocale or to resource lookups.
        /// </summary>
        System.Globalization.CultureInfo GetCurrentCultureInfo();
        /// <summary>
        /// Takes the same CultureInfo type that GetCurrentCultureInfo returns.
        /// </summary>
        void SetLocale(System.Globalization.CultureInfo ci);
    }
}
