/*
 * Wraps a TablePlot for the heuristics' adapter interface and exposes its column collection
 * through TableColumnCollectionAdapter.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class TablePlotAdapter : VisualizationAdapter, ITablePlotAdapter<Visualization>
    {
        private readonly TablePlot visual;

        #region Constructors

        public TablePlotAdapter(TablePlot visual) : base(visual)
        {
            this.visual = visual;
        }
        #endregion

        #region Properties

        public ITableColumnCollectionAdapter TableColumns
        {
            get
            {
                // Each read builds a new adapter over the plot's live column collection, so the
                // returned adapter holds no state of its own.
                return new TableColumnCollectionAdapter(this.visual.TableColumns);
            }
        }
        #endregion
    }
}
