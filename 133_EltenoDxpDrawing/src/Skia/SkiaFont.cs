using System;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// A Skia font of a family, size, style and unit. Bold and italic pick the matching face of
	/// the family through the font cache; underline and strikeout are drawn by the text layout.
	/// Sizes are turned into pixels at 96 dots per inch, as GDI+ does for the screen.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaFont : IFontImpl, IImplOwner<SKFont>
	{
		private const float ScreenDpi = 96f;

		private readonly SKFont impl;

		public SkiaFont(SfFontFamily family, float size, SfFontStyle fontStyle, SfGraphicsUnit unit)
		{
			FontFamily = family;
			Size = size;
			Style = fontStyle;
			Unit = unit;

			var typeface = family.CastToSkia();
			var bold = fontStyle.HasFlag(SfFontStyle.Bold);
			var italic = fontStyle.HasFlag(SfFontStyle.Italic);
			if (bold || italic)
			{
				var weight = bold ? Math.Max((int)SKFontStyleWeight.Bold, typeface.FontWeight) : typeface.FontWeight;
				var slant = italic ? SKFontStyleSlant.Italic : typeface.FontSlant;
				typeface = SkiaFontCache.Instance.GetFamily(family.Name, weight, typeface.FontWidth, slant).CastToSkia();
			}

			impl = new SKFont(typeface, ToPixel(unit, size))
			{
				Embolden = bold && typeface.FontWeight < (int)SKFontStyleWeight.SemiBold,
				SkewX = italic && typeface.FontSlant == SKFontStyleSlant.Upright ? -0.25f : 0f,
			};
		}

		public bool Bold => Style.HasFlag(SfFontStyle.Bold);

		public SfFontFamily FontFamily { get; }

		/// <summary>
		/// The line spacing in whole pixels, rounded up.
		/// </summary>
		public int Height => (int)Math.Ceiling(GetHeight());

		public bool Italic => Style.HasFlag(SfFontStyle.Italic);

		public float Size { get; }

		public float SizeInPoints => ToPixel(Unit, Size) * 72f / ScreenDpi;

		public bool Strikeout => Style.HasFlag(SfFontStyle.Strikeout);

		public SfFontStyle Style { get; }

		public bool Underline => Style.HasFlag(SfFontStyle.Underline);

		public SfGraphicsUnit Unit { get; }

		SKFont IImplOwner<SKFont>.Impl => impl;

		/// <summary>
		/// A size in the given unit as pixels at 96 dots per inch: 12 points are 16 pixels. World
		/// and Display count as pixels.
		/// </summary>
		public static float ToPixel(SfGraphicsUnit unit, float size)
		{
			return unit switch
			{
				SfGraphicsUnit.Point => size * ScreenDpi / 72f,
				SfGraphicsUnit.Inch => size * ScreenDpi,
				SfGraphicsUnit.Document => size * ScreenDpi / 300f,
				SfGraphicsUnit.Millimeter => size * ScreenDpi / 25.4f,
				_ => size,
			};
		}

		public void Dispose()
		{
			impl.Dispose();
		}

		public override bool Equals(object obj)
		{
			return obj is SkiaFont other && other.FontFamily.Name == FontFamily.Name && other.Size == Size && other.Style == Style && other.Unit == Unit;
		}

		public override int GetHashCode()
		{
			return (FontFamily.Name, Size, Style, Unit).GetHashCode();
		}

		/// <summary>
		/// The line spacing in pixels on the screen: the family's line spacing scaled from its em
		/// to the font's pixel size.
		/// </summary>
		public float GetHeight()
		{
			return GetHeight(ScreenDpi);
		}

		public float GetHeight(SfGraphics graphics)
		{
			return GetHeight(graphics.DpiY);
		}

		public override string ToString()
		{
			return $"[Font: Name={FontFamily.Name}, Size={Size}, Units={(int)Unit}, GdiCharSet=1, GdiVerticalFont=False]";
		}

		private float GetHeight(float dpi)
		{
			var emHeight = FontFamily.GetEmHeight(Style);
			if (emHeight <= 0)
			{
				return impl.Spacing * dpi / ScreenDpi;
			}

			return FontFamily.GetLineSpacing(Style) * ToPixel(Unit, Size) / emHeight * dpi / ScreenDpi;
		}
	}
}
