using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// Stuff for handling font names with modifiers like:  Arial Black Bold (weight, style or width)
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class DirectWriteFontModifiers
	{
		/// <summary>
		/// Trim any trailing DW modifiers like weight or width off of a DW font name
		/// </summary>
		public static (string Name, int? Weight, int? Width) FromNameWithSuffix(string dwFontName)
		{
			int? width = null;
			int? weight = null;

			// Splits on single spaces only, so doubled spaces leave empty parts that match no
			// suffix and stay in the rebuilt name.
			Span<string> nameParts = dwFontName.Split(' ');

			// Width is trimmed before weight because width words come last, as in "Arial Bold
			// Condensed" giving weight 700 and width 3.
			if (nameParts.Length > 1)
			{
				nameParts = TrimWidth(nameParts, out width);
			}

			// Each trim is skipped at one part so a family called only "Bold" or "Condensed" keeps
			// its name.
			if (nameParts.Length > 1)
			{
				nameParts = TrimWeight(nameParts, out weight);
			}

			var name = string.Join(" ", nameParts.ToArray());
			return (name, weight, width);
		}

		/// <summary>
		/// Combine a DW font name, with weight and width, into a single DW font name with DW weight and width appended
		/// </summary>
		public static string ToFontNameWithModifiers(string fontName, int weight, int width)
		{
			var sb = new StringBuilder(fontName);
			// 400 and 700 are left off because they map to "Regular" and "Bold", which are treated
			// as style rather than name suffixes.
			if (weightToSuffix.TryGetValue(weight, out var weightSuffix) && weight != 400 && weight != 700)
			{
				sb.Append(' ').Append(weightSuffix);
			}
			if (widthToSuffix.TryGetValue(width, out var widthSuffix))
			{
				sb.Append(' ').Append(widthSuffix);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Trim any trailing DW modifiers like weight or width off of a font name with known weight and width
		/// </summary>
		public static (int? Weight, int? Width) TrimWeightWidth(Span<string> nameParts)
		{
			// Unlike FromNameWithSuffix, this trims even a single-part name down to nothing.
			nameParts = TrimWidth(nameParts, out var width);
			TrimWeight(nameParts, out var weight);
			return (weight, width);
		}

		/// <summary>
		/// Take the (string based) lookup dict and create an (int based) reverse lookup dict
		///
		/// ignore lookup table entries with more than 1 key
		/// </summary>
		static Dictionary<int, string> Reverse2DDict(Dictionary<string, Dictionary<string, int>> dict)
		{
			var dict2 = new Dictionary<int, string>();
			// Only the unqualified table is reversed, so each number maps back to a one-word
			// suffix.
			foreach (var subdict in dict)
			{
				//ignore lookup table entries with more than 1 key
				if (string.IsNullOrEmpty(subdict.Key)) // weight entries (="")
				{
					foreach (var k1n1 in subdict.Value)
					{
						// Later entries overwrite earlier ones with the same number: 900 ends as
						// "Black", 600 as "DemiBold", 200 as "UltraLight", 3 as "Narrow".
						dict2[k1n1.Value] = k1n1.Key;
					}
				}
			}
			return dict2;
		}

		static readonly Dictionary<string, Dictionary<string, int>> suffixToWeight = new(StringComparer.OrdinalIgnoreCase)
		{
			[""] = new(StringComparer.OrdinalIgnoreCase) // early versions of dwrite stored weight without qualifier - this needs to be the top default so it will be used for canonical style
			{
				// canonical weight
				["Thin"] = 100,

				["Light"] = 300,
				["Regular"] = 400,
				["Medium"] = 500,
				["Demi"] = 600,
				["Bold"] = 700,
				["Heavy"] = 900,
				["Black"] = 900,

				// extra
				["ExtraLight"] = 200,
				["ExtraBold"] = 800,
				["ExtraBlack"] = 1000,

				// ultra
				["UltraLight"] = 200,
				["UltraBold"] = 800,

				// semi
				["SemiLight"] = 350,
				["SemiBold"] = 600,

				// demi
				["DemiBold"] = 600,
			},
			["Extra"] = new(StringComparer.OrdinalIgnoreCase)
			{
				["Light"] = 200,
				["Bold"] = 800,
				["Black"] = 1000,
			},
			["Ultra"] = new(StringComparer.OrdinalIgnoreCase)
			{
				["Light"] = 200,
				["Bold"] = 800,
			},
			["Semi"] = new(StringComparer.OrdinalIgnoreCase)
			{
				["Light"] = 350,
				["Bold"] = 600,
			},
			["Demi"] = new(StringComparer.OrdinalIgnoreCase)
			{
				["Bold"] = 600,
			},
		};

		static readonly Dictionary<string, Dictionary<string, int>> suffixToWidth = new(StringComparer.OrdinalIgnoreCase)
		{
			[""] = new(StringComparer.OrdinalIgnoreCase) // early versions of dwrite stored width without qualifier - this needs to be the top default so it will be used for canonical style
			{
				// canonical width
				["Cond"] = 3,        // short for condensed
				["Condensed"] = 3,
				["Narrow"] = 3,
				["Expanded"] = 7,
				["UltraCondensed"] = 1,
				["UltraExpanded"] = 9,
				["ExtraCondensed"] = 2,
				["ExtraExpanded"] = 8,
				["SemiCondensed"] = 4,
				["SemiExpanded"] = 6,
			},
			["Ultra"] = new(StringComparer.OrdinalIgnoreCase)
			{
				["Condensed"] = 1,
				["Expanded"] = 9,
			},
			["Extra"] = new(StringComparer.OrdinalIgnoreCase)
			{
				["Condensed"] = 2,
				["Expanded"] = 8,
			},
			["Semi"] = new(StringComparer.OrdinalIgnoreCase)
			{
				["Condensed"] = 4,
				["Expanded"] = 6,
			},
		};

		//precomputed reverse lookups
		static readonly Dictionary<int, string> widthToSuffix = Reverse2DDict(suffixToWidth);

		static readonly Dictionary<int, string> weightToSuffix = Reverse2DDict(suffixToWeight);

		/// <summary>
		/// Trim a trailing modifier (one or two words) from font name parts using the given lookup dict
		/// </summary>
		private static Span<string> TrimUsingDict(Dictionary<string, Dictionary<string, int>> dict, Span<string> nameParts, out int? result)
		{
			// Null means no suffix matched and the parts come back unchanged.
			result = default;
			if (nameParts.Length == 0)
			{
				return nameParts;
			}

			//since font style was canonicalized on input we know last word must be weight or style
			var lastWord = nameParts[^1];
			// The two-word form is tried first so "Extra Bold" gives 800 rather than dropping only
			// "Bold" as 700.
			if (nameParts.Length > 1)
			{
				//handle the 2-word case
				var firstWord = nameParts[^2];
				if (dict.TryGetValue(firstWord, out var nameLut2) && nameLut2.TryGetValue(lastWord, out var val))
				{
					result = val;
					return nameParts[..^2]; // drop 2
				}
			}
			//handle the 1-word case

			if (dict[string.Empty].TryGetValue(lastWord, out var _value))
			{
				result = _value;
				return nameParts[..^1]; // drop 1
			}

			return nameParts;
		}

		private static Span<string> TrimWeight(Span<string> nameParts, out int? weight)
		{
			return TrimUsingDict(suffixToWeight, nameParts, out weight);
		}

		private static Span<string> TrimWidth(Span<string> nameParts, out int? width)
		{
			return TrimUsingDict(suffixToWidth, nameParts, out width);
		}
	}
}
