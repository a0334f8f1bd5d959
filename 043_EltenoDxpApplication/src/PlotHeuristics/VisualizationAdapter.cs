/*
 * Base adapter that exposes a Visualization, a data adapter and its minimum bin count for time
 * binning to the recommendation code.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal abstract class VisualizationAdapter : IVisualizationAdapter<Visualization>
	{
		private readonly Visualization visualization;

		protected VisualizationAdapter(Visualization visualization)
		{
			this.visualization = visualization;
		}

		public Visualization Visualization
		{
			get
			{
				return this.visualization;
			}
		}

		public IVisualizationDataAdapter Data
		{
			get
			{
				// Wraps the current data in a new VisualizationDataAdapter on every read.
				return new VisualizationDataAdapter(this.visualization.Data);
			}
		}

		public int MinNumberOfBinsWhenTimeBinning
		{
			get
			{
				return this.visualization.MinNumberOfBinsWhenTimeBinning;
			}
		}
	}
}
