/*
 * Loads three embedded Roboto font resources into a private font collection when the class is
 * first used, and indexes the loaded families by name. MatchFont resolves a family and style
 * against that map, replacing bold with a heavier family where one is defined.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal.Properties;
using Point = System.Drawing.Point;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Application font utilities
	/// </summary>
	[FriendVisible(true)]
	internal static class ApplicationFont
	{
		static Dictionary<string, FontFamily> CreateFontMap()
		{
			var fontFamilyMap = new Dictionary<string, FontFamily>();

			AddFont(Resources.Roboto_Regular, fontCollection);
			AddFont(Resources.Roboto_Light, fontCollection);
			AddFont(Resources.Roboto_Medium, fontCollection);

			foreach (var fontFamily in fontCollection.Families)
			{
				fontFamilyMap.Add(fontFamily.Name, fontFamily);
			}

			return fontFamilyMap;
		}

		/// <summary>
		/// Bold maps to the next heavier family: Roboto becomes Roboto Medium, and Roboto Light
		/// becomes Roboto.
		/// </summary>
		static bool TryGetBoldFamily(string fontFamilyName, out string boldFamilyName)
		{
			boldFamilyName = null;
			switch (fontFamilyName)
			{
				case "Roboto":
					boldFamilyName = "Roboto Medium";
					return true;
				case "Roboto Light":
					boldFamilyName = "Roboto";
					return true;
				default:
					return false;
			}
		}

		static bool TryGetApplicationFont(string fontFamilyName, out FontFamily family)
		{
			return fontFamilyMap.TryGetValue(fontFamilyName, out family);
		}

		/// <summary>
		/// Keep this before fontFamilyMap: static initializers run in textual order, and
		/// CreateFontMap adds fonts to this collection.
		/// </summary>
		static readonly PrivateFontCollection fontCollection = new PrivateFontCollection();
		static readonly Dictionary<string, FontFamily> fontFamilyMap = CreateFontMap();

		static void AddFont(byte[] fontBytes, PrivateFontCollection collection)
		{
			// AddMemoryFont takes a pointer, so the bytes are copied to unmanaged memory and freed
			// after the call.
			IntPtr fontMemPointer = Marshal.AllocCoTaskMem(fontBytes.Length);
			Marshal.Copy(fontBytes, 0, fontMemPointer, fontBytes.Length);
			collection.AddMemoryFont(fontMemPointer, fontBytes.Length);
			Marshal.FreeCoTaskMem(fontMemPointer);
		}

		/// <summary>
		/// Internal use only
		/// </summary>
		/// <param name="familyName"></param>
		/// <param name="size"></param>
		/// <param name="fontStyle"></param>
		/// <param name="unit"></param>
		/// <returns></returns>
		[FriendVisible(true)]
		internal static Font MatchFont(string familyName, float size, FontStyle fontStyle = FontStyle.Regular,
			GraphicsUnit unit = GraphicsUnit.Point)
		{

			var isBold = (fontStyle & FontStyle.Bold) == FontStyle.Bold;

			if (isBold)
			{
				// Roboto with Bold|Italic becomes Roboto Medium with Italic only, so the weight
				// comes from the family rather than the style flag.
				if (TryGetBoldFamily(familyName, out var boldFamilyName))
				{
					familyName = boldFamilyName;
					fontStyle &= ~FontStyle.Bold;
				}
			}

			if (TryGetApplicationFont(familyName, out FontFamily family))
			{
				return new Font(family, size, fontStyle, unit, 0);
			}

			// Families not in the map return null and do not fall back to a system font.
			return null;
		}
	}
}
