/*
 * Converts GUIDs between their string and Guid forms for service calls. A null or empty string
 * maps to Guid.Empty, and Guid.Empty maps back to null. The array and sequence overloads apply the
 * single-value conversion to each element in order. The two regexes match the same GUID text: one
 * only when it is the whole input, the other anywhere inside it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services
{
	/// <summary>
	///     Utility functions for converting Guid's in regard to Services code.
	/// </summary>
	internal static class GuidConverter
	{
		/// <summary>
		/// Matches only the hyphenated 8-4-4-4-12 hex form, in either letter case, and captures it
		/// in the named group guid.
		/// </summary>
		private const string GuidPattern = @"(?<guid>[\da-f]{8}-[\da-f]{4}-[\da-f]{4}-[\da-f]{4}-[\da-f]{12})";

		public static readonly Regex GuidRegex = new Regex("^" + GuidPattern + "$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		public static readonly Regex GuidRegexNoStartEnd = new Regex(GuidPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Non-empty text that is not a valid GUID makes the Guid constructor throw a
		/// FormatException; only null or empty text gives Guid.Empty.
		/// </summary>
		public static Guid Convert(string id)
		{
			if (!string.IsNullOrEmpty(id))
			{
				return new Guid(id);
			}

			return Guid.Empty;
		}

		public static string Convert(Guid id)
		{
			if (id != Guid.Empty)
			{
				// Uses the default hyphenated lowercase format, for example
				// 00000000-0000-0000-0000-000000000001.
				return id.ToString();
			}

			return null;
		}

		public static Guid[] Convert(string[] ids)
		{
			Robustness.ValidateArgumentNotNull("id", ids);

			var convertedIds = new Guid[ids.Length];
			for (int i = 0; i < ids.Length; i++)
			{
				convertedIds[i] = Convert(ids[i]);
			}

			return convertedIds;
		}

		public static string[] Convert(Guid[] ids)
		{
			Robustness.ValidateArgumentNotNull("id", ids);

			var convertedIds = new string[ids.Length];
			for (int i = 0; i < ids.Length; i++)
			{
				convertedIds[i] = Convert(ids[i]);
			}

			return convertedIds;
		}

		public static string[] Convert(IEnumerable<Guid> ids)
		{
			List<string> list = new List<string>();
			foreach (Guid item in ids)
			{
				list.Add(Convert(item));
			}
			return list.ToArray();
		}

		public static List<Guid> Convert(IEnumerable<string> ids)
		{
			List<Guid> list = new List<Guid>();
			foreach (string item in ids)
			{
				list.Add(Convert(item));
			}

			return list;
		}

		/// <summary>
		/// Unlike Convert, this never throws on bad text; null, empty or unparsable input returns
		/// false with parsedGuid set to Guid.Empty.
		/// </summary>
		public static bool TryParseGuid(string input, out Guid parsedGuid)
		{
			if (!string.IsNullOrEmpty(input))
			{
				if (Guid.TryParse(input, out parsedGuid))
				{
					return true;
				}
			}

			parsedGuid = Guid.Empty;
			return false;
		}
	}
}
