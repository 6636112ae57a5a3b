/*
 * Adds a string-list extension that reports whether any entry equals an item, ignoring case.
 */
using EG = ValbeVel.Entity.eGame;

using Xamarin.Forms;
using ValbeVel.Entity;

namespace ValbeVel
{
    public static class aExtensionMethods
    {
        public static bool ContainsInsensitive(this System.Collections.Generic.List<string> List, string item)
        {
            foreach (var k in List)
            {
                // Upper-casing both sides makes "abc" match "ABC".
                if (item.ToUpper().Equals(k.ToUpper()))
                    return true;
            }
            // An empty list returns false.
            return false;
        }
    }
}
