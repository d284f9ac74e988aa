// Stand-in for the branding and licensing library. Branding answers the strings the page asks
// for. No licence exists here: Licensing always answers lite, and nothing passes that check.
using System.Collections.Generic;

namespace LsapiDotnet
{
    public static class BrandingLsapi
    {
        private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
        {
            { 4, "Security Console" },  // product name (dialog captions)
            { 6, "secconsole" },        // extra-short name (pipe name)
            { 8, "9" },                 // major version
            { 9, "0" },                 // minor version
            { 27, "Security Console" }, // product name in "learn about" texts
            { 30, "full edition" },     // edition in "learn about" texts
        };

        public static string LoadBrandingString(int stringId)
        {
            string value;
            return strings.TryGetValue(stringId, out value) ? value : "";
        }
    }

    public static class Licensing
    {
        public static void IsLiteFlagOn(ref bool bLite)
        {
            bLite = true;
        }
    }
}
