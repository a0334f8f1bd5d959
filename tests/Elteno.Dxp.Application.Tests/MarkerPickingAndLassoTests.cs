using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The plots pick a marker under the pointer with <see cref="MarkerShape"/>.HitTest and mark
	/// the items a lasso or rectangle touches with <see cref="PolygonCalculations"/>.
	/// </summary>
	public class MarkerPickingAndLassoTests
	{
		[Fact]
		public void HitTest_PicksFilledShapesByAreaAndOutlinesByTheirLines()
		{
			var location = new PointF(100, 100);

			// A filled square of span 20 is hit anywhere inside; a miss gives the squared distance
			// to the marker centre, so callers can rank the nearest markers.
			var square = new MarkerShape(MarkerType.Square);
			Assert.Equal(0f, MarkerShape.HitTest(new PointF(108, 92), square, location, 20, 2));
			Assert.Equal(15f * 15f, MarkerShape.HitTest(new PointF(115, 100), square, location, 20, 2));

			// An outline square is hit only near its edge (within the snap distance), not at its centre.
			var outline = new MarkerShape(MarkerType.SquareOutline);
			Assert.Equal(0f, MarkerShape.HitTest(new PointF(111, 100), outline, location, 20, 2));
			Assert.Equal(1f, MarkerShape.HitTest(new PointF(101, 100), outline, location, 20, 2));

			// Circles are tested against the radius; the outline only in the band radius +- snap.
			Assert.Equal(0f, MarkerShape.HitTest(new PointF(100, 109), new MarkerShape(MarkerType.Circle), location, 20, 2));
			Assert.Equal(0f, MarkerShape.HitTest(new PointF(100, 111), new MarkerShape(MarkerType.CircleOutline), location, 20, 2));
			Assert.Equal(16f, MarkerShape.HitTest(new PointF(100, 104), new MarkerShape(MarkerType.CircleOutline), location, 20, 2));

			// A line marker (a horizontal dash) is hit along the dash only.
			var dash = new MarkerShape(MarkerType.HorizontalLine);
			Assert.Equal(0f, MarkerShape.HitTest(new PointF(108, 101), dash, location, 20, 2));
			Assert.NotEqual(0f, MarkerShape.HitTest(new PointF(100, 108), dash, location, 20, 2));
		}

		[Fact]
		public void Lasso_MarksPointsInsideAndItemsItTouches()
		{
			// An L-shaped (concave) lasso, given without repeating its first point.
			var lasso = new List<PointF>
			{
				new PointF(0, 0), new PointF(10, 0), new PointF(10, 4),
				new PointF(4, 4), new PointF(4, 10), new PointF(0, 10),
			};

			Assert.True(PolygonCalculations.Contains(new PointF(2, 8), lasso));
			Assert.True(PolygonCalculations.Contains(new PointF(8, 2), lasso));
			// The notch of the L is outside.
			Assert.False(PolygonCalculations.Contains(new PointF(8, 8), lasso));

			// A line segment is touched when it crosses an edge, not when it lies wholly inside.
			Assert.True(PolygonCalculations.Intersects(new PointF(2, 8), new PointF(8, 8), lasso));
			Assert.False(PolygonCalculations.Intersects(new PointF(1, 1), new PointF(3, 3), lasso));

			// Rectangles (bars, tiles, boxes) are touched by overlap, by containing the lasso and
			// by lying inside it; the one in the notch is not touched.
			Assert.True(PolygonCalculations.Intersects(new RectangleF(3, 3, 2, 2), new List<PointF>(lasso)));
			Assert.True(PolygonCalculations.Intersects(new RectangleF(-1, -1, 20, 20), new List<PointF>(lasso)));
			Assert.True(PolygonCalculations.Intersects(new RectangleF(1, 1, 1, 1), new List<PointF>(lasso)));
			Assert.False(PolygonCalculations.Intersects(new RectangleF(6, 6, 2, 2), new List<PointF>(lasso)));
		}
	}
}
