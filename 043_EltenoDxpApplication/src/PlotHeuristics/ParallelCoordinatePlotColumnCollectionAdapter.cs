namespace Elteno.Dxp.Application.PlotHeuristics
{
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Adapter for the parallel coordinate plot column collection.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ParallelCoordinatePlotColumnCollectionAdapter : IParallelCoordinatePlotColumnCollectionAdapter
    {
        private readonly ParallelCoordinatePlotColumnCollection columns;

        /// <summary>
        /// Initializes a new instance of the ParallelCoordinatePlotColumnCollectionAdapter class that
        /// wraps a ParallelCoordinatePlotColumnCollection.
        /// </summary>
        /// <param name="columns">The ParallelCoordinatePlotColumnCollection to wrap.</param>
        public ParallelCoordinatePlotColumnCollectionAdapter(ParallelCoordinatePlotColumnCollection columns)
        {
            this.columns = columns;
        }

        /// <summary>
        /// Adds a column to the ParallelCoordinatePlotColumnCollection.
        /// </summary>
        /// <param name="column">The column to add.</param>
        public void Add(ParallelCoordinatePlotColumn column)
        {
            // Adds the column directly to the wrapped collection; the adapter keeps no copy of its
            // own.
            this.columns.Add(column);
        }
    }
}
