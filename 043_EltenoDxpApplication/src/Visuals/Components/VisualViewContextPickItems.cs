using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Items drawn in last pass to pick buffer
	/// </summary>
	[DoNotUseOutsideAssembly()]
	internal sealed class VisualViewContextPickItems
	{

		/// <summary>
		/// Null when no line was drawn in the last pick pass.
		/// </summary>
		public int? CurrentLineIndex { get; set; }
		public int? CurrentRowIndex { get; set; }
		public BarChartLayer.BarSegment CurrentBar { get; set; }
		public BoxPlot.PickedItem CurrentPickedItem { get; set; }
	}
}
