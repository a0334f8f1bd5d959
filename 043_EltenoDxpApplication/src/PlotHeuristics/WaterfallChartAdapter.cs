/*
 * Adapts a WaterfallChart to IWaterfallChartAdapter. The chart goes to the trellis base class and
 * is also kept here for the axis and total-bar members. Each axis property builds a new adapter
 * around the chart's axis on every read, so results are not cached. TotalBarLevel reads and writes
 * the chart directly, and AddDefaultReferenceLines leaves the chart unchanged.
 */
namespace Elteno.Dxp.Application.PlotHeuristics
{
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal class WaterfallChartAdapter : TrellisVisualizationAdapter, IWaterfallChartAdapter<Visualization>
    {
        private readonly WaterfallChart visual;

        public WaterfallChartAdapter(WaterfallChart visual)
            : base(visual)
        {
            this.visual = visual;
        }

        #region IWaterfallChartAdapter<Visualization> Members

        /// <inheritdoc/>
        public IAxisAdapter XAxis
        {
            get
            {
                // A fresh adapter is returned on each access, but it wraps the same underlying
                // axis, so changes made through any of them land on the chart.
                return new AxisAdapter(this.visual.XAxis);
            }
        }

        /// <inheritdoc/>
        public IScaleAxisAdapter YAxis
        {
            get
            {
                return new ScaleAxisAdapter(this.visual.YAxis);
            }
        }

        /// <inheritdoc/>
        public IColorAxisAdapter ColorAxis
        {
            get
            {
                return new ColorAxisAdapter(this.visual.ColorAxis);
            }
        }

        /// <inheritdoc/>
        public int TotalBarLevel
        {
            get
            {
                return this.visual.TotalBarLevel;
            }
            set
            {
                // The recommendations below set this to the number of category levels on the first
                // categorical expression minus one, when there is more than one level.
                this.visual.TotalBarLevel = value;
            }
        }

        /// <inheritdoc/>
        public void AddDefaultReferenceLines()
        {
            // do nothing, because adding reference lines for a waterfallchart does not seem to make sense
        }

        #endregion
    }
}
