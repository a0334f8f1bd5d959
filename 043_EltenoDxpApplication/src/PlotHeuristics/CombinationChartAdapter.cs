using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    /// <summary>
    /// Provides generic access to the properties of a <see cref="CombinationChart" /> no matter which version of the Elteno Client API
    /// it is created with.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [SuppressMessage("Microsoft.Design", "CA1001", Justification = "Will be removed in future release.")]
    internal class CombinationChartAdapter : TrellisVisualizationAdapter, ICombinationChartAdapter<Visualization>
    {
        private readonly CombinationChart visual;

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="visual">Combination chart to adapt to</param>
        public CombinationChartAdapter(CombinationChart visual) : base(visual)
        {
            this.visual = visual;
        }

        #region ICombinationChartAdapter<CombinationChart> Members

        /// <summary>
        /// Gets the X axis.
        /// </summary>
        public IAxisAdapter XAxis
        {
            // A new adapter is made on every read, so settings go straight to the chart's axis and
            // the adapter holds no state of its own.
            get { return new AxisAdapter(visual.XAxis); }
        }

        /// <summary>
        /// Gets the Y axis.
        /// </summary>
        public IScaleAxisAdapter YAxis
        {
            get { return new ScaleAxisAdapter(visual.YAxis); }
        }

        /// <summary>
        /// Gets the series by axis.
        /// </summary>
        public IAxisAdapter SeriesByAxis
        {
            // The series-by axis is the chart's color axis.
            get { return new AxisAdapter(visual.ColorAxis); }
        }

        /// <summary>
        /// Sets the series as a line or a bar chart.
        /// </summary>
        public CombinationChartSeriesType SeriesType
        {
            // Write only; it sets the type for every series, while IndexedSeriesType overrides it
            // for single series.
            set { visual.SeriesType = value; }
        }

        /// <summary>
        /// Gets an adapter for the combination chart series type.
        /// </summary>
        public IIndexedCombinationChartSeriesTypeAdapter IndexedSeriesType
        {
            get { return new IndexedCombinationChartSeriesTypeAdapter(visual.IndexedSeriesType); }
        }

        /// <summary>
        /// Adds the default reference lines to the visual.
        /// </summary>
        public void AddDefaultReferenceLines()
        {
            visual.AddDefaultReferenceLines();
        }

        #endregion ICombinationChartAdapter<Visualization> Members
    }
}
