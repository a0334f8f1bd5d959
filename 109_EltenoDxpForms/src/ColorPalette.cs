/*
 * Exposes the framework drawing color palette inside this namespace: every property and method
 * forwards unchanged to the same-named member of Elteno.Dxp.Framework.Drawing.ColorPalette, so
 * callers here share its colors and rules.
 */
using Elteno.Dxp.Framework.Drawing;
using System.Collections.Generic;
using System.Drawing;

namespace Elteno.Dxp.Forms
{
	internal static class ColorPalette
	{
		public static Color[] MarkingPaletteColors => Elteno.Dxp.Framework.Drawing.ColorPalette.MarkingPaletteColors;

		public static Elteno.Dxp.Framework.Styles.ColorInfo NeutralMarkerColor => Elteno.Dxp.Framework.Drawing.ColorPalette.NeutralMarkerColor;

		public static Color[] PaletteColors => Elteno.Dxp.Framework.Drawing.ColorPalette.PaletteColors;

		public static Color[] TablePaletteColors => Elteno.Dxp.Framework.Drawing.ColorPalette.TablePaletteColors;

		public static bool ColorsAreEqual(Color color1, Color color2)
		{
			return Elteno.Dxp.Framework.Drawing.ColorPalette.ColorsAreEqual(color1, color2);
		}

		/// <summary>
		/// The framework method alone decides which palette color is picked, given the colors
		/// already used.
		/// </summary>
		public static Color SelectColor(IEnumerable<Color> paletteColors, IEnumerable<Color> usedColors)
		{
			return Elteno.Dxp.Framework.Drawing.ColorPalette.SelectColor(paletteColors, usedColors);
		}
	}
}
