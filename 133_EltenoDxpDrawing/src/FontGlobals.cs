/*
 * Names the fonts the drawing code uses by default. Each family property looks the family up in
 * the current thread's factory cache on every access, so the result follows the active backend.
 * DefaultFont is Roboto at size 8 in points, resolved through FontCache.
 */
namespace Elteno.Dxp.Drawing
{
	using Enums;

	internal static class FontGlobals
	{
		internal const string DefaultFontName = "Roboto";

		internal static SfFontFamily Arial => GraphicsFactory.Current.FontCache.GetFamily("Arial");

		internal static SfFontFamily DefaultFamily => Roboto;

		internal static SfFont DefaultFont => FontCache.GetFont(DefaultFamily, 8);

		internal static SfFontFamily Roboto => GraphicsFactory.Current.FontCache.GetFamily(DefaultFontName);

		internal static SfFontFamily RobotoLight => GraphicsFactory.Current.FontCache.GetFamily("Roboto Light");

		internal static SfFontFamily RobotoMedium => GraphicsFactory.Current.FontCache.GetFamily("Roboto Medium");

		internal static SfFontFamily TimesNewRoman => GraphicsFactory.Current.FontCache.GetFamily("Times New Roman");
	}
}
