/*
 * Provides the shared command handling for a dialog web view that edits formatting or sort order
 * on a document node. When that node is a data column, it also lets the user pick another table
 * and column to copy settings from. Modify commands arrive as method names that are parsed into
 * Command values. They either finish the dialog with Ok or Cancel, or change the copy-from
 * selection and then call UpdateUI; any other name goes to InvokeModifyCore. Read commands page
 * and count the copyable tables and columns for dropdowns against the snapshot node. The nested
 * DataColumnSpecifics keeps the selected table and column names as the state shared between calls,
 * while derived classes supply the copyable-column rule, the sample text and the copy itself.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.SortFormatBase;

namespace Elteno.Dxp.Web.Forms.Data;

internal abstract class FormattingSortOrderBaseWebView<T> : DialogWebView<T> where T : DocumentNode
{
    /// <summary>
    /// Created only when the model is a DataColumn; otherwise it stays null, and GetCopySettings
    /// then returns null through its null-conditional call.
    /// </summary>
    private readonly DataColumnSpecifics dataColumnSpecifics;

    private readonly Action onClose;

    protected abstract string ProgressTitle { get; }

    protected abstract string ProgressDescription { get; }

    protected FormattingSortOrderBaseWebView(T model, Action onClose)
        : base(model)
    {
        this.onClose = onClose;
        if (model is DataColumn dataColumn)
        {
            // GetCopyableColumns is passed as a delegate, so every table and column list the
            // helper builds follows the derived class's rule.
            dataColumnSpecifics = new DataColumnSpecifics(dataColumn, GetCopyableColumns);
        }
    }

    protected override void InvokeModifyImpl(string method, string args)
    {
        // Only method names that parse as a Command are handled here; every other name is left to
        // the derived class.
        if (Enum.TryParse<Command>(method, out var result))
        {
            switch (result)
            {
                case Command.Ok:
                    // Ok runs OnOk under a progress indicator. A cancel from the progress
                    // dialog is swallowed, so the dialog still closes on that path.
                    ProgressService service = base.Model!.Context.GetService<ProgressService>();
                    try
                    {
                        service.ExecuteWithProgress(ProgressTitle, ProgressDescription, OnOk);
                    }
                    catch (CanceledException)
                    {
                    }

                    // The caller's onClose runs before the base close notification on both Ok
                    // and Cancel. Callers must not rely on the base close having already happened.
                    onClose?.Invoke();
                    base.OnDialogClosed();
                    break;
                case Command.Cancel:
                    // OnCancel runs first so a derived class can undo its changes before the close
                    // callbacks fire.
                    OnCancel();
                    onClose?.Invoke();
                    base.OnDialogClosed();
                    break;
                case Command.ApplyCopy:
                    {
                        // The column is resolved from the stored names against the current model.
                        // The derived ApplyCopy then does the copy, and UpdateUI pushes the
                        // result, because OnUpdateRequired never refreshes anything.
                        DataColumn column = dataColumnSpecifics.GetColumnToCopyFrom(AsDataColumn(base.Model!));
                        ApplyCopy(column);
                        UpdateUI(base.Model!);
                        break;
                    }
                case Command.SetTableToCopyFrom:
                    // Choosing a table also resets the column choice to that table's first
                    // copyable column, so the UI is refreshed to show both.
                    dataColumnSpecifics.SetTableToCopyFrom(SetToCopyFromArg.FromJson(args)!.Name, AsDataColumn(base.Model!));
                    UpdateUI(base.Model!);
                    break;
                case Command.SetColumnToCopyFrom:
                    // The name is stored without checking it against the selected table;
                    // GetCopySettings reports column index -1 if it matches nothing.
                    dataColumnSpecifics.SetColumnToCopyFrom(SetToCopyFromArg.FromJson(args)!.Name);
                    UpdateUI(base.Model!);
                    break;
                default:
                    throw new EnumNotImplementedException<Command>(result);
            }
        }
        else
        {
            InvokeModifyCore(method, args);
        }
    }

    protected abstract void InvokeModifyCore(string method, string args);

    /// <summary>
    /// Reads resolve tables and columns from snapshotNode rather than Model.
    /// </summary>
    protected sealed override IReadResult InvokeReadImpl(string method, string args, T snapshotNode, WebView<T>.ReadContext readContext)
    {
        if (Enum.TryParse<Command>(method, out var result))
        {
            switch (result)
            {
                case Command.GetVisibleCopyableTables:
                    {
                        RangeAndSearchExpressionArg tablesArg = RangeAndSearchExpressionArg.FromJson(args);
                        return dataColumnSpecifics.GetVisibleCopyableTables(AsDataColumn(snapshotNode), tablesArg!.Low, tablesArg.High, tablesArg.SearchExpression).AsReadResult();
                    }
                case Command.GetCopyableTableCount:
                    return dataColumnSpecifics.GetCopyableTableCount(AsDataColumn(snapshotNode), SearchExpressionArg.FromJson(args)!.SearchExpression).AsReadResult();
                case Command.GetVisibleCopyableColumns:
                    {
                        RangeAndSearchExpressionArg columnsArg = RangeAndSearchExpressionArg.FromJson(args);
                        return dataColumnSpecifics.GetVisibleCopyableColumns(AsDataColumn(snapshotNode), columnsArg!.Low, columnsArg.High, columnsArg.SearchExpression).AsReadResult();
                    }
                case Command.GetCopyableColumnCount:
                    return dataColumnSpecifics.GetCopyableColumnCount(AsDataColumn(snapshotNode), SearchExpressionArg.FromJson(args)!.SearchExpression).AsReadResult();
            }
            // Read commands not listed above, such as Ok or ApplyCopy, throw here instead of
            // reaching InvokeReadCore.
            throw new EnumNotImplementedException<Command>(result);
        }

        return InvokeReadCore(method, args, snapshotNode);
    }

    protected virtual IReadResult? InvokeReadCore(string method, string args, T snapshotNode)
    {
        // Returning null means the derived class handles no extra read methods.
        return null;
    }

    protected abstract void OnOk();

    protected virtual void OnCancel()
    {
    }

    protected abstract void ApplyCopy(DataColumn column);

    protected Elteno.Dxp.Data.SortFormatBase.CopySettings? GetCopySettings(T node)
    {
        // Returns null when the model is not a DataColumn, because no helper was created.
        return dataColumnSpecifics?.GetCopySettings(AsDataColumn(node), ComputeCopyFromSample, GetCopyDisabledTooltip);
    }

    protected abstract List<DataColumn> GetCopyableColumns(DataColumn activeColumn, DataTable tableToCopyFrom);

    protected abstract void UpdateUI(T model);

    protected virtual string? GetCopyDisabledTooltip(DataColumn columnToCopyFrom, DataColumn activeColumn)
    {
        return null;
    }

    protected abstract string? ComputeCopyFromSample(DataColumn column);

    /// <summary>
    /// Sealed and empty, so derived views cannot react to update notifications here; UI refreshes
    /// come only from the UpdateUI calls after modify commands.
    /// </summary>
    protected sealed override void OnUpdateRequired(bool isStreaming)
    {
    }

    private static DataColumn AsDataColumn(DocumentNode node)
    {
        Robustness.Validate(node is DataColumn, "Expected node to be of type DataColumn");
        // Robustness.Validate checks the node's type before this cast.
        return (DataColumn)node;
    }

    /// <summary>
    /// Stores the selected table and column by name rather than by reference, so each call resolves
    /// them again against the tables reachable from the column it is given.
    /// </summary>
    private class DataColumnSpecifics
    {
        private readonly Func<DataColumn, DataTable, List<DataColumn>> getCopyableColumns;

        /// <summary>
        /// Each name has its own lock, so reading or writing one name never waits on the other.
        /// </summary>
        private readonly object lockTableObject = new object();

        private readonly object lockColumnObject = new object();

        private string selectedTableName;

        private string selectedColumnName;

        private string? SelectedTableName
        {
            get
            {
                lock (lockTableObject)
                {
                    return selectedTableName;
                }
            }
            set
            {
                lock (lockTableObject)
                {
                    selectedTableName = value;
                }
            }
        }

        private string? SelectedColumnName
        {
            get
            {
                lock (lockColumnObject)
                {
                    return selectedColumnName;
                }
            }
            set
            {
                lock (lockColumnObject)
                {
                    selectedColumnName = value;
                }
            }
        }

        public DataColumnSpecifics(DataColumn column, Func<DataColumn, DataTable, List<DataColumn>> getCopyableColumns)
        {
            this.getCopyableColumns = getCopyableColumns;
            // Only tables with at least one copyable column are listed, so the [0] below always
            // has an element for any table taken from this list.
            List<DataTable> tables = GetAvailableTables(column).ToList();
            DataTable owningTable = ((DocumentNode)column).Context.GetAncestor<DataTable>();
            // The table that owns the column is preferred. If that table has no copyable columns,
            // the first available table is used instead, and if there is none, both names stay
            // null.
            DataTable? dataTable = tables.FirstOrDefault((t) => t.Name.Equals(owningTable.Name)) ?? tables.FirstOrDefault();
            if (dataTable != null)
            {
                SelectedTableName = dataTable.Name;
                SelectedColumnName = this.getCopyableColumns(column, dataTable)[0].Name;
            }
        }

        public DataColumn GetColumnToCopyFrom(DataColumn dataColumn)
        {
            string? name = SelectedColumnName;
            DataTable? selectedDataTable = GetSelectedDataTable(dataColumn);
            Robustness.ValidateNotNull(selectedDataTable);
            // The unfiltered list is used, so a search typed into the dropdown cannot hide the
            // selected column. First throws InvalidOperationException when no copyable column has
            // the stored name.
            FilterDataColumns(dataColumn, null, selectedDataTable, out var unfilteredDataColumns);
            return unfilteredDataColumns.First((c) => c.Name.Equals(name));
        }

        public void SetTableToCopyFrom(string tableName, DataColumn model)
        {
            SelectedTableName = tableName;
            DataTable? dataTable = GetSelectedDataTable(model);
            // If the name matches no available table, the column choice is cleared to null.
            SelectedColumnName = (dataTable != null) ? getCopyableColumns(model, dataTable).FirstOrDefault()?.Name : null;
        }

        public void SetColumnToCopyFrom(string columnName)
        {
            SelectedColumnName = columnName;
        }

        public IRemoteDropdownItem[] GetVisibleCopyableTables(DataColumn dataColumn, int low, int high, string? searchExpression)
        {
            List<DataTable> source = GetAvailableTables(dataColumn).ToList();
            // low and high are inclusive, so low=10 and high=19 take 10 matches starting from the
            // 11th. Each item's index is its position in the unfiltered list. For tables Orders,
            // Customers and Sales, a search for "ale" yields only Sales, with index 2.
            return FilterDataTables(source, searchExpression).Skip(low).Take(high - low + 1)
                .Select((DataTable t) => new IRemoteDropdownItem(t.Name, source.IndexOf(t)))
                .ToArray();
        }

        public int GetCopyableTableCount(DataColumn dataColumn, string? searchExpression)
        {
            return FilterDataTables(GetAvailableTables(dataColumn), searchExpression).Count();
        }

        private DataTable? GetSelectedDataTable(DataColumn dataColumn)
        {
            string? name = SelectedTableName;
            return GetAvailableTables(dataColumn).FirstOrDefault((DataTable t) => t.Name.Equals(name));
        }

        private static IEnumerable<DataTable> FilterDataTables(IEnumerable<DataTable> tables, string? searchExpression)
        {
            List<DataTable> list = new List<DataTable>();
            foreach (DataTable table in tables)
            {
                // Matching is a case-insensitive substring test on lowercased names. A null or
                // empty search keeps every table in its original order.
                if (string.IsNullOrEmpty(searchExpression) || table.Name.ToLower().ContainsOrdinal(searchExpression!.ToLower()))
                {
                    list.Add(table);
                }
            }

            return list;
        }

        private IEnumerable<DataTable> GetAvailableTables(DataColumn column)
        {
            // Every table of the ancestor DataManager is checked with an unsearched
            // GetColumnCount, so getCopyableColumns runs once per table on each call.
            DataTableCollection tables = ((DocumentNode)column).Context.GetAncestor<DataManager>().Tables;
            List<DataTable> list = new List<DataTable>();
            foreach (DataTable item in tables)
            {
                if (GetColumnCount(column, null, item) > 0)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        public IRemoteDropdownItem[] GetVisibleCopyableColumns(DataColumn dataColumn, int low, int high, string? searchExpression)
        {
            DataTable selectedDataTable = GetSelectedDataTable(dataColumn);
            if (selectedDataTable == null)
            {
                // An empty page is returned when the stored table name matches no available table.
                return Array.Empty<IRemoteDropdownItem>();
            }

            // Indices point into the unfiltered copyable-column list, matching how table items are
            // numbered.
            return FilterDataColumns(dataColumn, searchExpression, selectedDataTable, out var unfilteredDataColumns).Skip(low).Take(high - low + 1)
                .Select((DataColumn c) => new IRemoteDropdownItem(c.Name, unfilteredDataColumns.IndexOf(c)))
                .ToArray();
        }

        public int GetCopyableColumnCount(DataColumn dataColumn, string? searchExpression)
        {
            DataTable selectedDataTable = GetSelectedDataTable(dataColumn);
            if (selectedDataTable != null)
            {
                return GetColumnCount(dataColumn, searchExpression, selectedDataTable);
            }

            return 0;
        }

        private IEnumerable<DataColumn> FilterDataColumns(DataColumn snapshotNode, string? searchExpression, DataTable selectedTable, out List<DataColumn> unfilteredDataColumns)
        {
            // The out parameter always receives the full list from getCopyableColumns. The
            // returned sequence is that same list, or the SearchableCollection.FindAll result when
            // the search is not empty.
            List<DataColumn> list = (unfilteredDataColumns = getCopyableColumns(snapshotNode, selectedTable));
            IEnumerable<DataColumn> enumerable = unfilteredDataColumns;
            if (!string.IsNullOrEmpty(searchExpression))
            {
                enumerable = SearchableCollection.FindAll(searchExpression, list);
            }

            return enumerable;
        }

        private int GetColumnCount(DataColumn snapshotNode, string? searchExpression, DataTable selectedTable)
        {
            return FilterDataColumns(snapshotNode, searchExpression, selectedTable, out var _).Count();
        }

        /// <summary>
        /// Returns the first item matching the predicate with its position, or default and -1 when
        /// nothing matches.
        /// </summary>
        private static (TItem Item, int Index) GetSelected<TItem>(IList<TItem> items, Func<TItem, bool> predicate)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (predicate(items[i]))
                {
                    return (items[i], i);
                }
            }

            return (Item: default(TItem), Index: -1);
        }

        public Elteno.Dxp.Data.SortFormatBase.CopySettings GetCopySettings(DataColumn dataColumn, Func<DataColumn, string> computeSample, Func<DataColumn, DataColumn, string?> getCopyDisabledTooltip)
        {
            DataTable[] availableTables = GetAvailableTables(dataColumn).ToArray();
            // Both names are read once into locals, so the predicates below compare against a
            // single value each even if the selection changes meanwhile.
            string selectedTableName = SelectedTableName;
            string selectedColumnName = SelectedColumnName;
            var selected = GetSelected(availableTables, (DataTable t) => t.Name.Equals(selectedTableName));
            // When no available table matches, the column list is empty, which gives a column
            // count of 0 and a column index of -1.
            List<DataColumn> list = ((selected.Item == null) ? new List<DataColumn>() : getCopyableColumns(dataColumn, selected.Item));
            (DataColumn Item, int Index) tuple = GetSelected(list, (DataColumn c) => c.Name.Equals(selectedColumnName));
            // With no column selected, a fixed resource text explains why copying is off.
            // Otherwise the derived class's tooltip is used, and that is null unless overridden.
            string disabledSettingsTooltip = ((tuple.Item == null) ? WebControlResources.FormattingControl_CopySettingsTextWhenNoColumnSelected : getCopyDisabledTooltip(tuple.Item, dataColumn));
            // The first argument is true when the DataManager holds more than one table in total,
            // counting tables without copyable columns, unlike availableTables.Length. The sample
            // is computed only when a column is selected.
            return new Elteno.Dxp.Data.SortFormatBase.CopySettings(((DocumentNode)dataColumn).Context.GetAncestor<DataManager>().Tables.Count > 1, availableTables.Length, selected.Index, list.Count, tuple.Index, selected.Item?.Name, tuple.Item?.Name, (tuple.Item != null) ? computeSample(tuple.Item) : null, disabledSettingsTooltip);
        }
    }
}
