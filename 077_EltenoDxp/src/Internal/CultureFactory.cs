using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Elteno.Dxp.Internal
{
    internal static class CultureFactory
    {
        /// <summary>
        /// Built once per process from the installed cultures; the invariant culture is left out
        /// because its name is empty, so TryGetCulture rejects "".
        /// </summary>
        private static readonly HashSet<string> validCultureNames = new HashSet<string>((from ci in CultureInfo.GetCultures(CultureTypes.NeutralCultures | CultureTypes.SpecificCultures)
                                                                                         where !string.IsNullOrEmpty(ci.Name)
                                                                                         select ci.Name), StringComparer.Ordinal);

        /// <summary>
        /// Creates a culture from the specified language and region 
        /// </summary>
        /// <param name="name">Language and Region Specifier</param>
        /// <returns>CultureInfo</returns>
        public static CultureInfo CreateCulture(string name)
        {
            // Unlike TryGetCulture, this throws CultureNotFoundException for an unknown name and
            // returns a cached read-only instance.
            return CultureInfo.GetCultureInfo(name);
        }

        /// <summary>
        /// Returns the culture for the name specified, if the culture is valid and installed
        /// </summary>
        public static bool TryGetCulture(string name, out CultureInfo culture)
        {
            // Names are matched case-sensitively, so "en-us" fails even if "en-US" exists.
            if (validCultureNames.Contains(name))
            {
                culture = CultureInfo.GetCultureInfo(name);
                return true;
            }

            culture = null;
            return false;
        }

        public static bool TryGetSpecificCulture(string name, out CultureInfo culture)
        {
            if (validCultureNames.Contains(name))
            {
                // A neutral name such as "de" yields its default specific culture; wrapping as
                // read-only stops callers altering shared formats.
                culture = CultureInfo.ReadOnly(CultureInfo.CreateSpecificCulture(name));
                return true;
            }

            culture = null;
            return false;
        }

        public static string[] GetDateTimePatterns(CultureInfo culture)
        {
            return culture.DateTimeFormat.GetAllDateTimePatterns();
        }

        /// <summary>
        /// Culture info will only return as sorted list in framework 4.0
        /// </summary>
        public static IEnumerable<CultureInfo> GetSpecificCultures()
        {
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures);
        }

        public static RegionInfo GetRegionInfo(string name)
        {
            // Throws ArgumentException for a neutral or unknown name.
            return new RegionInfo(name);
        }
    }
}
