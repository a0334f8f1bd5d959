using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    /// <summary>
    /// Provides generic access to the properties of a <see cref="CrossTablePlot" /> no matter which version of the Elteno Client API
    /// it is created with.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class CrossTablePlotAdapter : VisualizationAdapter, ICrossTablePlotAdapter<Visualization>
    {
        private readonly CrossTablePlot visual;

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="visual">CrossTablePlot to adapt to</param>
        public CrossTablePlotAdapter(CrossTablePlot visual) : base(visual)
        {
            this.visual = visual;
        }

        #region ICrossTablePlotAdapter<CrossTablePlot> Members

        /// <summary>
        /// Gets the column axis.
        /// </summary>
        public IAxisAdapter ColumnAxis
        {
            // Each read wraps the plot's axis in a new adapter; settings go straight to the plot,
            // and the adapter holds no state of its own.
            get { return new AxisAdapter(visual.ColumnAxis); }
        }

        /// <summary>
        /// Gets the row axis.
        /// </summary>
        public IAxisAdapter RowAxis
        {
            get { return new AxisAdapter(visual.RowAxis); }
        }

        /// <summary>
        /// Gets the measure axis.
        /// </summary>
        public IAxisAdapter MeasureAxis
        {
            get { return new AxisAdapter(visual.MeasureAxis); }
        }

        #endregion ICrossTablePlotAdapter<CrossTablePlot> Members
    }
}
