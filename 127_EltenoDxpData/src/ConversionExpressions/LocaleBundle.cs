/*
 * Lists the specific cultures as JSON choices, each holding a culture name and a label that puts
 * the region first, then the language; FormatValueConversion uses the same label in its history
 * details.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	internal static class LocaleBundle
    {
		public static List<JsonBundle> GetLocales()
		{
			List<JsonBundle> locales = new List<JsonBundle>();
			HashSet<string> names = new HashSet<string>();
			foreach (CultureInfo ci in CultureFactory.GetSpecificCultures())
			{
				// HashSet.Add returns false for a name already seen, so each culture name is
				// listed once.
				if (names.Add(ci.Name))
				{
					locales.Add(new JsonBundle
					{
						{"value", ci.Name}, 
						{"text", GetLocaleDisplayNameWithCountryFirst(ci)}
					});
				}
			}

			// Ordinal, case-insensitive sort on the shown label, so the list is ordered by region
			// name.
			locales.Sort((l, r) => StringComparer.OrdinalIgnoreCase.Compare(l["text"], r["text"]));

			return locales;
		}

		public static string GetLocaleDisplayNameWithCountryFirst(CultureInfo ci)
		{
			RegionInfo ri = CultureFactory.GetRegionInfo(ci.Name);
			// The region name is stripped from the culture name in either " (Region)" or ",
			// Region" form, so "English (United States)" becomes "United States (English)".
			return Localization.FormatInvariant("{0} ({1})",
				ri.DisplayName,
				ci.DisplayName.ReplaceOrdinal(" (" + ri.DisplayName + ")", string.Empty).ReplaceOrdinal(", " + ri.DisplayName, string.Empty));
		}
	}
}
