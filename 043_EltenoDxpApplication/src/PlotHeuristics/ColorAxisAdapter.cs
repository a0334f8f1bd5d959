/*
 * Adapts a ColorAxis for the plot heuristics, adding its Coloring through IColorAxisAdapter on top
 * of what the AxisAdapter base provides.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal class ColorAxisAdapter : AxisAdapter, IColorAxisAdapter
	{
		private readonly ColorAxis colorAxis;

		public ColorAxisAdapter(ColorAxis colorAxis): base(colorAxis)
		{
			this.colorAxis = colorAxis;
		}

		public Coloring Coloring
		{
			get { return colorAxis.Coloring; }
		}
	}
}
