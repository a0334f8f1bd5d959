/*
 * Resolves fonts through the current thread's factory cache. Bold requests on Roboto families are
 * swapped for a heavier family in regular style. A debug message is logged when the factory
 * returns a different family from the one asked for.
 */
using Elteno.Dxp.Drawing.Enums;

namespace Elteno.Dxp.Drawing
{
	using System;

	internal static class FontCache
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(FontCache));

		internal static SfFont GetFont(SfFontFamily family, float size, SfFontStyle fontStyle = SfFontStyle.Regular, SfGraphicsUnit unit = SfGraphicsUnit.Point)
		{
			// Example: Roboto bold becomes Roboto Medium regular, and Roboto Light bold becomes
			// Roboto regular; other families keep the Bold flag. The name is read after the swap,
			// so only substitution by the factory is logged.
			if ((fontStyle & SfFontStyle.Bold) == SfFontStyle.Bold && TryGetBoldFamily(family, out var boldFamily))
			{
				family = boldFamily;
				fontStyle &= ~SfFontStyle.Bold;
			}

			var originalName = family.Name;
			var result = GraphicsFactory.Current.FontCache.GetFont(family, size, fontStyle, unit);

			if (log.IsDebugEnabled && !result.Name.Equals(originalName, StringComparison.InvariantCulture))
			{
				log.DebugFormat(Elteno.Dxp.Internal.Utilities.Localization.InvariantCulture, "Font family {0} replaced with {1}.", originalName, result.Name);
			}

			return result;
		}

		/// <summary>
		/// Returns true if there is a suitable bold family for the passed family.
		/// </summary>
		private static bool TryGetBoldFamily(SfFontFamily fontFamily, out SfFontFamily boldFamily)
		{
			boldFamily = null;

			switch (fontFamily.Name)
			{
				case "Roboto":
					boldFamily = FontGlobals.RobotoMedium;
					return true;

				case "Roboto Light":
					boldFamily = FontGlobals.Roboto;
					return true;
			}

			return false;
		}
	}
}
