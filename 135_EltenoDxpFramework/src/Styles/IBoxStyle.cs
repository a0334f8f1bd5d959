/*
 * Read-only view of an element's box style: font, text alignment, line height, background, colors,
 * borders, margins, padding and stroke.
 */
namespace Elteno.Dxp.Framework.Styles
{
	internal interface IBoxStyle
	{
		string FontFamily { get; }
		float FontSize { get; }
		FontStyle FontStyle { get; }
		FontVariant FontVariant { get; }
		FontWeight FontWeight { get; }
		TextAlign TextAlign { get; }
		ColorInfo BackgroundColor { get; }
		BackgroundImage BackgroundImage { get; }
		BackgroundRepeat BackgroundRepeat { get; }
		BackgroundSize BackgroundSize { get; }
		LineHeight LineHeight { get; }
		ColorInfo Color { get; }
		ColorInfoPalette ColorPalette { get; }
		/// <summary>
		/// Besides the main color, a style carries a palette and a secondary color, so a renderer
		/// can use more than one color.
		/// </summary>
		ColorInfo SecondaryColor { get; }
		ColorInfo BorderTopColor { get; }
		ColorInfo BorderRightColor { get; }
		ColorInfo BorderBottomColor { get; }
		ColorInfo BorderLeftColor { get; }
		/// <summary>
		/// A single border style applies to all four sides, while colors, widths and corner radii
		/// are set per side.
		/// </summary>
		BorderStyle BorderStyle { get; }
		BorderRadius BorderTopLeftRadius { get; }
		BorderRadius BorderTopRightRadius { get; }
		BorderRadius BorderBottomRightRadius { get; }
		BorderRadius BorderBottomLeftRadius { get; }
		/// <summary>
		/// Margins, paddings and border widths are whole numbers.
		/// </summary>
		int MarginTop { get; }
		int MarginBottom { get; }
		int MarginLeft { get; }
		int MarginRight { get; }
		int BorderTopWidth { get; }
		/// <summary>
		/// Each border side exposes both a width and a raw width, so callers must choose which of
		/// the two they read.
		/// </summary>
		int BorderTopWidthRaw { get; }
		int BorderBottomWidth { get; }
		int BorderBottomWidthRaw { get; }
		int BorderLeftWidth { get; }
		int BorderLeftWidthRaw { get; }
		int BorderRightWidth { get; }
		int BorderRightWidthRaw { get; }
		int PaddingTop { get; }
		int PaddingBottom { get; }
		int PaddingLeft { get; }
		int PaddingRight { get; }
		Paint Stroke { get; }
	}
}
