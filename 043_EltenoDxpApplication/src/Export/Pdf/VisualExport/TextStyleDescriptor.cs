/*
 * Holds a font built from family, em size in points and style, together with its cached height,
 * for laying out export text.
 */
using System;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.VisualExport
{
	[DoNotUseOutsideAssembly]
	internal class TextStyleDescriptor
	{
		private readonly float height;
		private readonly SfFont font;

		public TextStyleDescriptor(SfFontFamily family, float fontEmSize, SfFontStyle fontStyle)
		{
			font = FontInfo.SafeCreateCachedFont(family, fontEmSize, fontStyle, SfGraphicsUnit.Point);
			// Height is measured once here; the Height property only rounds this stored value.
			height = FontHeightCache.GetHeight(font);
		}

		public SfFont Font
		{
			get { return font; }	
		}

		public int Height
		{
			// Rounds up so the text is never clipped; a measured 13.2 becomes 14.
			get { return (int)Math.Ceiling(height); }
		}
	}
}
