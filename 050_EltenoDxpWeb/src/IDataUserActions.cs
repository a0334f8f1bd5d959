/*
 * Collects the data actions a user can start from a web view. These cover adding or editing
 * calculated columns, hierarchies and data properties; deleting or unhiding columns; setting sort
 * order, display values and formatting; working with data function inputs, outputs and tuning;
 * showing column information flow; choosing a primary key; and reloading all data or linked data
 * for tables.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;

namespace Elteno.Dxp.Web
{
    internal interface IDataUserActions
    {
        void AddCalculatedColumn();
        void AddCalculatedColumn(DataTable table);
        void AddHierarchy();
        void AddHierarchy(DataTable dataTable, string[] hierarchyParts = null);
        void EditHierarchy(DataColumn hierarchyColumn);
        void AddDataProperty(DataPropertyClass propertyClass);
        void EditDataProperty(DataProperty property, DataPropertyClass propertyClass);
        void DeleteColumns(IList<DataColumn> columns);
        void UnhideColumn(DataColumn column);
        /// <summary>
        /// initialSortChoice is nullable and onClose defaults to null, so a caller may pass only
        /// the column.
        /// </summary>
        void SetSortOrder(DataColumn column, Dxp.Data.SortOrderDialog.SortChoice? initialSortChoice, System.Action onClose = null);
        void EditDisplayValuesSettings(DataColumn column);
        /// <summary>
        /// Unlike SetSortOrder, this onClose has no default, so every caller must supply it
        /// explicitly.
        /// </summary>
        void EditColumnFormattingSettings(DataColumn column, Dxp.Data.FormattingControl.FormatterKey? initialFormatterType, System.Action onClose);
        void ShowFxTuningPopout(DataFunction dataFunction, Rectangle anchor);
        void EditDataFunctionInputs(DataFunction dataFunction);
        void EditDataFunctionOutput(DataFunction dataFunction, OutputParameter outputParameter);
        void ShowInformationFlow(ColumnOrigin columnOrigin);
        void SelectPrimaryKey(DataTable dataTable);
        void ReloadAllData(IEnumerable<DataTable> dataTables);
        void ReloadLinkedData(IEnumerable<DataTable> dataTables);
    }
}
