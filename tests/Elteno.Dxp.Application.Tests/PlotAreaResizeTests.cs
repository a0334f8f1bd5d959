using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A plot area docked at a side of the plot is resized by dragging its handle: an area at the
	/// top or bottom takes the drag's height, one at the left or right its width.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class PlotAreaResizeTests
	{
		[Fact]
		public void DraggingTheBottomColumnScaleUp_GrowsItsSpan()
		{
			AnalysisHost.Run(application =>
			{
				// A parallel coordinate plot's column scale sits below the plot, 40 high.
				var scale = new ParallelCoordinatePlotColumnScale("Value");
				var handle = scale.GetResizeHandle(new RangeF(1, 200), 40);

				// Dragged 10 up and a little sideways: the height decides.
				handle.SetSize(new Size(3, -10));

				Assert.Equal(50, scale.Span);
			});
		}
	}
}
