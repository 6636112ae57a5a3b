/*
 * Declares a platform service contract whose only member returns the installation's unique
 * identifier as a string.
 */
using ValbeVel.Entity;
using System.Dynamic;
using Xamarin.Forms;
using Plugin.Media;

namespace ValbeVel.Association
{
    /// <summary>
    /// Platform specific functionality to offer a depenedency service
    /// </summary>
    public interface aPlatformSpecific
    {
        string GetUniqueInstallationID();
    }
}
