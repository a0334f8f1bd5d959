using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// Box plots, heat maps and treemaps test each item's rectangle against the same marking lasso
	/// with <see cref="PolygonCalculations"/>.
	/// </summary>
	public class PolygonCalculationsTests
	{
		[Fact]
		public void Intersects_RectangleLeavesTheLassoAsGiven()
		{
			// A triangle whose edges cross the rectangle, with no corner or vertex inside the other.
			var lasso = new List<PointF> { new PointF(0, 0), new PointF(10, 0), new PointF(5, 20) };

			Assert.True(PolygonCalculations.Intersects(new RectangleF(-5, 8, 20, 1), lasso));
			Assert.True(PolygonCalculations.Intersects(new RectangleF(-5, 8, 20, 1), lasso));
			Assert.Equal(3, lasso.Count);

			Assert.True(PolygonCalculations.Intersects(new RectangleF(-5, 8, 20, 1), lasso.ToArray()));
		}
	}
}
