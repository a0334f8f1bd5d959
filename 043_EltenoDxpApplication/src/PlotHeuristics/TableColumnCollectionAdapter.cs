/*
 * Adapts a table plot's column collection to the heuristics' adapter interface. Adding columns
 * goes through the owning table plot when there is one, so those columns are configured, and
 * otherwise falls back to a direct internal add.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class TableColumnCollectionAdapter : ITableColumnCollectionAdapter
    {
        private readonly TableColumnCollection tableColumns;

        public TableColumnCollectionAdapter(TableColumnCollection tableColumns)
        {
            this.tableColumns = tableColumns;
        }


        /// <summary>
        /// Looks up the nearest TablePlotBase ancestor. When one exists, the columns are added
        /// through AddAndConfigureColumns, using the value-renderer registry and preference manager
        /// taken from that plot's context.
        /// </summary>
        public void AddRange(IList<DataColumn> dataColumns)
        {
            TablePlotBase tablePlot = this.tableColumns.Context.GetAncestor<TablePlotBase>();
            if (tablePlot != null)
            {
                var registry = tablePlot.Context.GetService<ValueRendererRegistry>();
                var preferenceManager = tablePlot.Context.GetService<PreferenceManager>();
                tablePlot.AddAndConfigureColumns(registry, preferenceManager, dataColumns, false);
            }
            else
            {
                // With no table plot ancestor, the columns are added without that configuration
                // step.
                this.tableColumns.AddRangeInternal(dataColumns);
            }
        }
    }
}
