// A stand-in for Syncfusion.Pdf.Graphics' PdfUnitConvertor and PdfGraphicsUnit, written from their
// callers (Elteno.Dxp.Application's PDF export operations and SyncfusionHelper): converts between
// screen pixels (96 per inch) and other units.
using System;
using System.Drawing;

namespace Syncfusion.Pdf.Graphics
{
	/// <summary>Units of length.</summary>
	public enum PdfGraphicsUnit
	{
		Centimeter,
		Pica,
		Pixel,
		Point,
		Inch,
		Document,
		Millimeter
	}

	/// <summary>Converts sizes between pixels (96 per inch) and other units.</summary>
	public class PdfUnitConvertor
	{
		private const float PixelsPerInch = 96f;

		/// <summary>Converts a size in <paramref name="from"/> units to pixels.</summary>
		public SizeF ConvertToPixels(SizeF size, PdfGraphicsUnit from)
		{
			var factor = PixelsPerInch / UnitsPerInch(from);
			return new SizeF(size.Width * factor, size.Height * factor);
		}

		/// <summary>Converts a size in pixels to <paramref name="to"/> units.</summary>
		public SizeF ConvertFromPixels(SizeF size, PdfGraphicsUnit to)
		{
			var factor = UnitsPerInch(to) / PixelsPerInch;
			return new SizeF(size.Width * factor, size.Height * factor);
		}

		/// <summary>Converts a length in pixels to <paramref name="to"/> units.</summary>
		public float ConvertFromPixels(float value, PdfGraphicsUnit to) => value * UnitsPerInch(to) / PixelsPerInch;

		private static float UnitsPerInch(PdfGraphicsUnit unit)
		{
			switch (unit)
			{
				case PdfGraphicsUnit.Centimeter: return 2.54f;
				case PdfGraphicsUnit.Millimeter: return 25.4f;
				case PdfGraphicsUnit.Pica: return 6f;
				case PdfGraphicsUnit.Point: return 72f;
				case PdfGraphicsUnit.Inch: return 1f;
				case PdfGraphicsUnit.Pixel: return PixelsPerInch;
				case PdfGraphicsUnit.Document: return 300f;
				default: throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
			}
		}
	}
}
