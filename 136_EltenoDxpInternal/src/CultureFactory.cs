using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// This class is used to create predefined cultures. It exists so that we don't have to specify NLSONLY for using
	/// cultures which are created through the culture factory.
	/// </summary>
	internal static class CultureFactory
	{
		/// <summary>
		/// Built once from the cultures this machine knows; the empty invariant name is left out,
		/// so TryGetCulture("") returns false.
		/// </summary>
		private static readonly HashSet<string> validCultureNames = new HashSet<string>(
			CultureInfo
				.GetCultures(CultureTypes.SpecificCultures | CultureTypes.NeutralCultures)
				.Where(ci => !string.IsNullOrEmpty(ci.Name))
				.Select(ci => ci.Name),
			System.StringComparer.Ordinal);

		/// <summary>
		/// Creates a culture with the specified name. cultureName can be either a specific, or a neutral culture.
		/// Use try get culture for validation.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static CultureInfo CreateCulture(string name)
		{
			// Returns a cached read-only culture and throws CultureNotFoundException for unknown
			// names; callers that must not throw use TryGetCulture.
			return CultureInfo.GetCultureInfo(name);
		}

		/// <summary>
		/// Tries to create a culture with the specified name.
		/// </summary>
		/// <param name="name">The culture name. This can be either a specific, or a neutral culture.</param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public static bool TryGetCulture(string name, out CultureInfo culture)
		{
			// Ordinal lookup, so a name differing only in letter case from the listed form is
			// rejected here; a null name makes Contains throw.
			if (validCultureNames.Contains(name))
			{
				culture = CreateCulture(name);
				return true;
			}

			culture = null;
			return false;
		}

		/// <summary>
		/// Tries to create a specific culture with the specified name.
		/// </summary>
		/// <param name="name">The culture name. This can be either a specific, or a neutral culture.</param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public static bool TryGetSpecificCulture(string name, out CultureInfo culture)
		{
			if (validCultureNames.Contains(name))
			{
				// CreateSpecificCulture turns a neutral name into a specific one, so "en" yields a
				// specific culture; the result is made read-only so shared instances cannot be
				// changed.
				culture = CultureInfo.ReadOnly(CultureInfo.CreateSpecificCulture(name));
				return true;
			}

			culture = null;
			return false;
		}

		/// <summary>
		/// Specialized method for returning the available DateTimePatterns for a specified culture. Useful for finding
		/// some specific cultures for locales.
		/// </summary>
		/// <param name="culture"></param>
		/// <returns></returns>
		public static string[] GetDateTimePatterns(CultureInfo culture)
		{
			return culture.DateTimeFormat.GetAllDateTimePatterns();
		}

		/// <summary>
		/// Used to generate a list of specific cultures for this os
		/// </summary>
		/// <returns></returns>
		public static IEnumerable<CultureInfo> GetSpecificCultures()
		{
			return CultureInfo.GetCultures(CultureTypes.SpecificCultures);
		}

		/// <summary>
		/// Get the RegionInfo class with the specified name
		/// </summary>
		/// <returns></returns>
		public static RegionInfo GetRegionInfo(string name)
		{
			// Throws ArgumentException for an unknown region name.
			return new RegionInfo(name);
		}
	}
}
