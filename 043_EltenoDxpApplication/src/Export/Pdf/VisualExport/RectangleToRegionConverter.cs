/*
 * Builds a drawing region from a rectangle that is one pixel wider and taller than the input, so
 * the row and column at Right and Bottom are included. For example, (10, 20, 100, 50) becomes (10,
 * 20, 101, 51).
 */
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.VisualExport
{
	[DoNotUseOutsideAssembly]
	internal static class RectangleToRegionConverter
	{
		public static SfRegion GetRegionFromRectangle(Rectangle rectangle)
		{
			return new SfRegion(new Rectangle(rectangle.Left, rectangle.Top, rectangle.Width + 1, rectangle.Height + 1));
		}
	}
}
