using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    /// <summary>
    /// Provides an adapter for the pie chart visualization.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PieChartAdapter : TrellisVisualizationAdapter,
        IPieChartAdapter<Elteno.Dxp.Application.Visuals.Visualization>,
        ITrellisVisualizationAdapter<Elteno.Dxp.Application.Visuals.Visualization>,
        IVisualizationAdapter<Elteno.Dxp.Application.Visuals.Visualization>
    {
        private readonly Elteno.Dxp.Application.Visuals.PieChart visual;

        /// <summary>
        /// Constructs a new adapter of a pie chart.
        /// </summary>
        /// <param name="visual">The pie chart to wrap in this adapter.</param>
        public PieChartAdapter(Elteno.Dxp.Application.Visuals.PieChart visual)
            : base(visual)
        {
            this.visual = visual;
        }

        /// <inheritdoc />
        public IAxisAdapter ColorAxis
        {
            // A new wrapper is made on every read, so setting PlotExpression on it writes through
            // to the visual's axis.
            get { return new AxisAdapter(visual.ColorAxis); }
        }

        /// <inheritdoc />
        public IAxisAdapter SectorSizeAxis
        {
            get { return new AxisAdapter(visual.SectorSizeAxis); }
        }
    }
}
