/*
 * Exposes a combination chart's per-category series types through the adapter interface. Reads and
 * writes go straight to the wrapped indexer by category key, so the adapter holds no copy and
 * changes land on the wrapped object at once.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class IndexedCombinationChartSeriesTypeAdapter : IIndexedCombinationChartSeriesTypeAdapter
    {
        private readonly IndexedCombinationChartSeriesType indexedCombinationChartSeriesType;

        public IndexedCombinationChartSeriesTypeAdapter(IndexedCombinationChartSeriesType indexedCombinationChartSeriesType)
        {
            this.indexedCombinationChartSeriesType = indexedCombinationChartSeriesType;
        }

        public CombinationChartSeriesType this[CategoryKey key]
        {
            get
            {
                return indexedCombinationChartSeriesType[key];
            }
            set
            {
                indexedCombinationChartSeriesType[key] = value;
            }
        }
    }
}
