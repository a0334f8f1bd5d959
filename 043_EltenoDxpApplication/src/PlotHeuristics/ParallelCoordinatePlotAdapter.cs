namespace Elteno.Dxp.Application.PlotHeuristics
{
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Adapter for the ParallelCoordinatePlot.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ParallelCoordinatePlotAdapter : TrellisVisualizationAdapter, IParallelCoordinatePlotAdapter<Visualization>
    {
        private readonly ParallelCoordinatePlot visual;

        /// <summary>
        /// Initializes a new instance of the ParallelCoordinatePlotAdapter class that wraps a 
        /// ParallelCoordinatePlot.
        /// </summary>
        /// <param name="visual">The visualization to wrap.</param>
        public ParallelCoordinatePlotAdapter(ParallelCoordinatePlot visual)
            : base(visual)
        {
            this.visual = visual;
        }

        /// <summary>
        /// Gets the <see cref="IAxisAdapter"/> controlling the colors.
        /// </summary>
        public IAxisAdapter ColorAxis
        {
            get
            {
                // Each property read wraps the current axis in a new adapter, so the adapter
                // reflects later changes to the visual.
                return new AxisAdapter(this.visual.ColorAxis);
            }
        }

        /// <summary>
        /// Gets the <see cref="IAxisAdapter"/> controlling which categories are part of the same line.
        /// </summary>
        public IAxisAdapter LineByAxis
        {
            get
            {
                return new AxisAdapter(this.visual.LineByAxis);
            }
        }

        /// <summary>
        /// Gets the collection of columns.
        /// </summary>
        public IParallelCoordinatePlotColumnCollectionAdapter Columns
        {
            get
            {
                // A new wrapper over the live column collection is created each time, so columns
                // added through it go straight into the plot.
                return new ParallelCoordinatePlotColumnCollectionAdapter(this.visual.Columns);
            }
        }
    }
}
