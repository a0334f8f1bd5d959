using System.Drawing;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The map keeps labels and symbols apart with <see cref="QuadTreeCulling"/>.
	/// </summary>
	public class MapLabelCullingTests
	{
		[Fact]
		public void TryToPlace_ReservesRoomAndRejectsOverlaps()
		{
			var culling = new QuadTreeCulling(new RectangleF(0, 0, 200, 100));

			Assert.True(culling.TryToPlace(new RectangleF(10, 10, 20, 10)));
			// Overlapping the first label.
			Assert.False(culling.TryToPlace(new RectangleF(15, 12, 20, 10)));
			// Touching it: each label keeps a margin of 3 on every side.
			Assert.False(culling.TryToPlace(new RectangleF(33, 10, 20, 10)));
			// Clear of the first label's margin.
			Assert.True(culling.TryToPlace(new RectangleF(40, 10, 20, 10)));
		}

		[Fact]
		public void TryToPlace_RejectsLabelsCrossingTheViewEdge()
		{
			var culling = new QuadTreeCulling(new RectangleF(0, 0, 100, 100));

			Assert.False(culling.TryToPlace(new RectangleF(90, 10, 20, 10)));
			Assert.False(culling.TryToPlace(new RectangleF(200, 200, 10, 10)));
			Assert.True(culling.TryToPlace(new RectangleF(70, 10, 20, 10)));
		}

		[Fact]
		public void TryToPlace_StillSeesEarlierLabelsAfterTheTreeSplits()
		{
			// A split limit of 2 splits the root into quadrants on the third label.
			var culling = new QuadTreeCulling(new RectangleF(0, 0, 100, 100), 2);
			Assert.True(culling.TryToPlace(new RectangleF(5, 5, 10, 10)));
			Assert.True(culling.TryToPlace(new RectangleF(80, 5, 10, 10)));
			Assert.True(culling.TryToPlace(new RectangleF(45, 45, 10, 10)));   // straddles all four quadrants

			Assert.False(culling.TryToPlace(new RectangleF(8, 8, 4, 4)));
			Assert.False(culling.TryToPlace(new RectangleF(82, 8, 4, 4)));
			Assert.False(culling.TryToPlace(new RectangleF(55, 55, 4, 4)));    // lower right part of the straddling label
			Assert.True(culling.TryToPlace(new RectangleF(10, 80, 10, 10)));
		}

		[Fact]
		public void AllocateArea_ReservesRoomInAViewAwayFromTheOrigin()
		{
			var culling = new QuadTreeCulling(new RectangleF(100, 50, 200, 100));
			culling.AllocateArea(new RectangleF(150, 80, 20, 10));

			Assert.True(culling.IsAreaAllocated(new RectangleF(150, 80, 20, 10)));
			Assert.False(culling.IsAreaAllocated(new RectangleF(250, 80, 20, 10)));
			Assert.False(culling.TryToPlace(new RectangleF(155, 82, 20, 10)));
		}
	}
}
