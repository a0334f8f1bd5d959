// Part of the stand-in for Syncfusion.Pdf: character widths of the standard PDF font Helvetica
// (from its published font metrics, in 1/1000 of the font size), used to align text.
namespace Syncfusion.Pdf.Graphics
{
	internal static class HelveticaMetrics
	{
		/// <summary>Widths of the characters 32 (space) to 126 (~).</summary>
		private static readonly short[] Widths =
		{
			278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278,
			556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556,
			1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778,
			667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556,
			333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,
			556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584
		};

		/// <summary>The width of the character; bold text is taken as 5% wider, other characters as a digit.</summary>
		public static float CharWidth(char c, bool bold)
		{
			float width = c >= 32 && c <= 126 ? Widths[c - 32] : 556;
			return bold ? width * 1.05f : width;
		}
	}
}
