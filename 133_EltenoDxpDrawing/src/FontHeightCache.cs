/*
 * Gives the pixel height and line spacing for a font query, taken from the current factory's font
 * cache. A null query means the default font.
 */
#nullable enable annotations

namespace Elteno.Dxp.Drawing
{
	using Elteno.Dxp.Drawing.Enums;

	internal sealed class FontHeightCache
	{
		/// <summary>
		/// Default font metrics, computed on first use from whichever factory is current at that
		/// time and reused for the rest of the process.
		/// </summary>
		private static (int Height, float LineSpacing)? defaultMetrics;

		public static int GetHeight(FontQuery? query) =>
			query is not { } actualQuery ? GetDefaultMetrics().Height : GraphicsFactory.Current.FontCache.GetMetrics(actualQuery).Height;

		public static float GetLineSpacing(FontQuery? query) =>
			query is not { } actualQuery ? GetDefaultMetrics().LineSpacing : GraphicsFactory.Current.FontCache.GetMetrics(actualQuery).LineSpacing;

		private static (int Height, float LineSpacing) GetDefaultMetrics()
		{
			if (defaultMetrics is null)
			{
				var font = FontGlobals.DefaultFont;
				var query = new FontQuery(font.Name, font.Size);
				defaultMetrics = GraphicsFactory.Current.FontCache.GetMetrics(query);
			}

			return ((int Height, float LineSpacing))defaultMetrics!;
		}
	}
}
