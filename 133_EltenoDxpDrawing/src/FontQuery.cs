/*
 * Immutable key of font name, size, style and unit, used to ask the factory's font cache for
 * metrics. Implicit conversions let a System.Drawing Font or an SfFont be passed directly. A null
 * font becomes a null query, which FontHeightCache treats as the default font.
 */
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.SystemDrawing;

namespace Elteno.Dxp.Drawing
{
	using System.Drawing;

	internal readonly struct FontQuery
	{
		public FontQuery(string name, float size, SfFontStyle style = SfFontStyle.Regular, SfGraphicsUnit unit = SfGraphicsUnit.Point)
		{
			Name = name;
			Size = size;
			Style = style;
			Unit = unit;
		}

		public string Name { get; }

		public float Size { get; }

		public SfFontStyle Style { get; }

		public SfGraphicsUnit Unit { get; }

		public static implicit operator FontQuery?(Font? font) =>
			font is null ? null : new FontQuery(
				font.Name,
				font.Size,
				font.Style.ToSfFontStyle(),
				font.Unit.ToSfGraphicsUnit());

		public static implicit operator FontQuery?(SfFont? font) =>
			font is null ? null : new FontQuery(font.Name, font.Size, font.Style, font.Unit);
	}
}
