/*
 * Contract between a select-columns view and the column list it edits. It lists the available and
 * selected DataTableItems and the data tables, and changes the selection by arrays of column
 * indices. It also exposes a Trigger that signals updates.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.SelectColumns
{
    internal interface ISelectColumns
    {
        bool IsAdditionalSettingsEnabled { get; }

        Trigger GetUpdateTrigger();

        IEnumerable<DataTableItem> GetAvailableColumns();

        IEnumerable<DataTableItem> GetSelectedColumns();

        /// <summary>
        /// Returns aggregation wrappers for the given selected indices, and also fills
        /// commonAggregationMethod, commonSelectedDataTable and autoBinSettings through out
        /// parameters.
        /// </summary>
        IEnumerable<SelectColumnsAdapter.AggregationMethodWrapper> GetAdditionalSettings(int[] selectedColumnIndices,
            out string commonAggregationMethod, out DataTable commonSelectedDataTable,
            out SelectColumnsAdapter.AutoBinSettings autoBinSettings);

        IEnumerable<DataTable> GetAvailableDataTables();

        void Add(IEnumerable<DataTableItem> columns);

        void Remove(int[] columnIndices);

        void RemoveAll();

        void MoveUp(int[] columnIndices);

        void MoveDown(int[] columnIndices);

        void SetAggregationMethod(int[] columnIndices, string aggregationMethod);

        void SetAutoBinning(bool autoBinning, int numberOfBins, int[] columnIndices);
    }
}
