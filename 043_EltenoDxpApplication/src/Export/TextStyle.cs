/*
 * Holds the font, solid brush, string format and line height used to draw one kind of text. The
 * height is either measured from the font or passed in, and Height rounds it up to an integer.
 * Dispose releases the brush and string format but leaves the font undisposed.
 */
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Application.Export
{
	internal sealed class TextStyle : IDisposable
	{
		private readonly SfSolidBrush brush;

		[SuppressMessage("Microsoft.Reliability", "CA2213:DisposableFieldsShouldBeDisposed",
						 Justification = "Object passed in as argument will be disposed later")]
		private readonly SfFont font;

		private readonly float height;
		private readonly SfStringFormat stringFormat;

		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
						 Justification = "Not supported to dispose color objects")]
		public TextStyle(SfFontFamily family, float fontEmSize, SfFontStyle fontStyle, System.Drawing.Color color,
			SfGraphics graphics)
		{
			// Here the font size is in points; the six-argument constructor takes the unit from
			// its caller instead.
			font = FontInfo.SafeCreateCachedFont(family, fontEmSize, fontStyle, SfGraphicsUnit.Point);

			brush = new SfSolidBrush(color);
			stringFormat = new SfStringFormat();

			// Without a graphics surface GetHeight will use a fallback
			height = graphics == null ? font.GetHeight() : font.GetHeight(graphics);
		}

		public TextStyle(SfFontFamily family, float fontEmSize, SfFontStyle fontStyle, System.Drawing.Color color)
			: this(family, fontEmSize, fontStyle, color, null)
		{
		}

		/// <summary>
		/// Uses the given unit and height as they are, without measuring the font.
		/// </summary>
		public TextStyle(SfFontFamily family, float fontEmSize, SfFontStyle fontStyle, SfGraphicsUnit graphicsUnit, System.Drawing.Color color, float height)
		{
			font = FontInfo.SafeCreateCachedFont(family, fontEmSize, fontStyle, graphicsUnit);
			brush = new SfSolidBrush(color);
			stringFormat = new SfStringFormat();
			this.height = height;
		}

		public SfSolidBrush Brush => brush;

		public SfFont Font => font;

		/// <summary>
		/// Rounds up, so a height of 13.2 becomes 14.
		/// </summary>
		public int Height => (int)Math.Ceiling(height);

		public SfStringFormat StringFormat => stringFormat;

		[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly",
						 Justification = "Since we do not have a finalizer, we don't need to call GC.SuppressFinalize.")]
		public void Dispose()
		{
			if (brush != null)
			{
				brush.Dispose();
			}
			if (stringFormat != null)
			{
				stringFormat.Dispose();
			}
		}
	}
}
