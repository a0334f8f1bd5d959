using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Tables;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A table's web view keeps its scroll position between renderings and places it in the
	/// current content with <see cref="TableScrollLayout.ClampScrollPosition"/>.
	/// </summary>
	public class TableScrollingTests
	{
		[Fact]
		public void StoredScrollPositionIsClampedWhenTheContentShrinks()
		{
			// 20 rows of 20 pixels, 300 pixels wide, in a 400 x 200 view: only the height scrolls,
			// by at most 200 pixels.
			var layout = new TableScrollLayout(new System.Drawing.Size(400, 200), 17, new PixelSize(300, 400), 20);
			Assert.Equal(200, layout.ScrollMax.Y);

			// A position inside the content stays as it is.
			PixelPoint inside = layout.ClampScrollPosition(new PixelPoint(0, 120));
			Assert.Equal(120, inside.Y);

			// Scrolled to 1000 pixels while the table had more rows, then filtered to these 20.
			PixelPoint clamped = layout.ClampScrollPosition(new PixelPoint(0, 1000));
			Assert.Equal(0, clamped.X);
			Assert.Equal(200, clamped.Y);
		}
	}
}
