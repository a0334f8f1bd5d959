/*
 * Adds trellis access to the base visualization adapter for visualizations that have a Trellis.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal abstract class TrellisVisualizationAdapter : VisualizationAdapter, ITrellisVisualizationAdapter<Visualization>
	{
		private readonly TrellisVisualization trellisVisualization;

		protected TrellisVisualizationAdapter(TrellisVisualization trellisVisualization)
			: base(trellisVisualization)
		{
			this.trellisVisualization = trellisVisualization;
		}

		public ITrellisAdapter Trellis
		{
			get
			{
				// Returns a new TrellisAdapter around the current Trellis on every read.
				return new TrellisAdapter(this.trellisVisualization.Trellis);
			}
		}
	}
}
