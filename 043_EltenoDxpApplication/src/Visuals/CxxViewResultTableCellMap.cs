/*
 * Exposes a CxxViewResult as a grid of header and value cells for a preview table, in one of three
 * layouts chosen at construction: the view's row values, the result's table properties as
 * name/value rows, or one row per view column with its column properties across. The constructor
 * fixes the grid dimensions and the property name lists once, and for property layouts it also
 * adds tooltip styling. GetCells then yields header cells for any requested header rows and
 * dispatches on the layout for the body. In the values layout, a query is run against the view's
 * session for just the requested rectangle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
    // One type can have a lot of members, so maintainability is low, but the code is not complex, so don't have to fix the maintainability.
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
        Justification = "Maintainability is low, but the code is not complex.")]
    internal sealed class CxxViewResultTableCellMap : ITableCellMap
    {
        private readonly CxxViewResult view;
        private readonly TableCellMapStyling styling;
        /// <summary>
        /// Only read by the values layout, where it drops the second header row so that data starts
        /// at row 1 instead of 2.
        /// </summary>
        private readonly bool disableDataTypeHeader;
        private readonly PreviewType type;

        private readonly int columnCount;
        private readonly int rowCount;
        /// <summary>
        /// Number of leading grid rows that hold headers; grid row r maps to data row r -
        /// rowHeaderCount.
        /// </summary>
        private readonly int rowHeaderCount;
        private readonly int frozenColumnCount;

        /// <summary>
        /// Each list is filled only for its own layout and stays null otherwise, so only that
        /// layout's code paths may read it.
        /// </summary>
        private readonly ImmutableList<string> columnPropertyNames;
        private readonly ImmutableList<string> tablePropertyNames;

        internal const int ColumnNameHeaderRowIndex = 0;
        internal const int DataTypeHeaderRowIndex = 1;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Maintainability is low, but the code is not complex.")]
        private CxxViewResultTableCellMap(CxxViewResult view, TableCellMapStyling styling, bool disableDataTypeHeader, PreviewType type, IDataPropertyRegistry propertyRegistry)
        {
            this.view = view;
            this.styling = styling;
            this.disableDataTypeHeader = disableDataTypeHeader;
            this.type = type;

            switch (this.type)
            {
            case PreviewType.Values:
                columnCount = this.view.Columns.Count;
                // With no columns there are no header rows at all, so the grid is zero by zero.
                rowHeaderCount = columnCount > 0 ? (this.disableDataTypeHeader ? 1 : 2) : 0;
                frozenColumnCount = 0;
                // Row count comes from the first column, so every column is taken to have that
                // many rows. For example, 3 columns of 100 rows with the data type header give 2 +
                // 100 = 102 rows.
                rowCount = columnCount > 0 ? this.view.Columns[0].RowCount + rowHeaderCount : 0;
                break;
            case PreviewType.ResultProperties:
                tablePropertyNames = GetOrderedPropertyNames(DataPropertyClass.Table, view.ResultProperties.PropertyNames, propertyRegistry);
                rowHeaderCount = 1;
                frozenColumnCount = 0;
                // Fixed layout: column 0 holds the property name and column 1 its value, with one
                // row per property below the header.
                columnCount = 2;
                rowCount = tablePropertyNames.Count + rowHeaderCount;
                AddPropertiesStyling(propertyRegistry, tablePropertyNames, DataPropertyClass.Table);

                break;
            case PreviewType.ColumnProperties:
                // Property names are merged from all columns, so a column lacking a property shows
                // an empty cell for it.
                columnPropertyNames = GetOrderedPropertyNames(DataPropertyClass.Column, this.view.Columns.SelectMany(column => column.Properties.PropertyNames), propertyRegistry);
                rowHeaderCount = 1;
                frozenColumnCount = 1;
                rowCount = this.view.Columns.Count + rowHeaderCount;
                // Transposed layout: each view column becomes a grid row, and each property
                // becomes a grid column.
                columnCount = columnPropertyNames.Count;
                AddPropertiesStyling(propertyRegistry, columnPropertyNames, DataPropertyClass.Column);

                break;
            default:
                throw new EnumNotImplementedException<PreviewType>(this.type);
            }
        }

        /// <summary>
        /// Builds each property's header text, adding the registry description after a blank line
        /// when it has one, and stores it in the styling.
        /// </summary>
        private void AddPropertiesStyling(IDataPropertyRegistry propertyRegistry, IList<string> propertyNames, DataPropertyClass propertyClass)
        {
            for (int index = 0; index < propertyNames.Count; index++)
            {
                string propertyHeader = propertyNames[index];
                IDataProperty dataProperty;
                if (propertyRegistry.TryGetProperty(propertyClass, propertyNames[index], out dataProperty) && !string.IsNullOrWhiteSpace(dataProperty.Description))
                    propertyHeader += "\n\n" + dataProperty.Description;

                // Table properties sit one per row below the single header row, so the text goes
                // to position 0 with range index + 1; column properties sit one per column, so it
                // goes to index with header row 0.
                if (propertyClass == DataPropertyClass.Table)
                {
                    styling.AddHeaderStyling(ColumnNameHeaderRowIndex, new Range<int>(index + 1, index + 1), null, null, propertyHeader);
                }
                else
                {
                    styling.AddHeaderStyling(index, new Range<int>(ColumnNameHeaderRowIndex, ColumnNameHeaderRowIndex), null, null, propertyHeader);
                }
            }
        }

        /// <summary>
        /// Returns the distinct names in display order: registered names in registry order, then
        /// unregistered names alphabetically.
        /// </summary>
        private static ImmutableList<string> GetOrderedPropertyNames(DataPropertyClass propertyClass, IEnumerable<string> incomingProperties, IDataPropertyRegistry propertyRegistry)
        {
            SortedSet<string> properties = new SortedSet<string>(new PropertyNameComparer(propertyRegistry, propertyClass));
            // Duplicates are dropped ignoring case before the registry lookup, so "Name" and
            // "name" from two columns count once.
            HashSet<string> addedProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string property in incomingProperties)
            {
                if (!addedProperties.Add(property))
                    continue;

                IDataProperty dataProperty;
                if (propertyRegistry.TryGetProperty(propertyClass, property, out dataProperty))
                {
                    // A registered but hidden property is left out, and the registry's spelling of
                    // the name replaces the incoming casing.
                    if (dataProperty.IsUserVisible)
                        properties.Add(dataProperty.Name);
                }
                else
                {
                    // Unknown names are kept as given and sort after all registered ones.
                    properties.Add(property);
                }
            }
            return new ImmutableList<string>(properties);
        }

        /// <summary>
        /// The values layout needs no property registry and writes into the caller's styling; the
        /// property layouts each get a fresh styling object.
        /// </summary>
        public static CxxViewResultTableCellMap CreateValues(CxxViewResult view, TableCellMapStyling styling, bool disableDataTypeHeader = false)
        {
            return new CxxViewResultTableCellMap(view, styling, disableDataTypeHeader, PreviewType.Values, null);
        }

        public static CxxViewResultTableCellMap CreateResultProperties(CxxViewResult view, IDataPropertyRegistry propertyRegistry)
        {
            return new CxxViewResultTableCellMap(view, new TableCellMapStyling(), false, PreviewType.ResultProperties, propertyRegistry);
        }

        public static CxxViewResultTableCellMap CreateColumnProperties(CxxViewResult view, IDataPropertyRegistry propertyRegistry)
        {
            return new CxxViewResultTableCellMap(view, new TableCellMapStyling(), false, PreviewType.ColumnProperties, propertyRegistry);
        }

        public TableCellMapStyling Styling { get { return styling; } }

        public int ColumnCount { get { return columnCount; } }

        public int RowHeaderCount { get { return rowHeaderCount; } }

        public int FrozenColumnCount { get { return frozenColumnCount; } }

        public int RowCount { get { return rowCount; } }

        public CxxViewResult View { get { return view; } }

        /// <summary>
        /// Only called for rows below RowHeaderCount; anything not matched by a case returns an
        /// empty string.
        /// </summary>
        private string GetRowHeaderValue(int col, int row)
        {
            switch (type)
            {
            case PreviewType.Values:
                if (row == ColumnNameHeaderRowIndex)
                    return view.Columns[col].Properties.Name;
                if (row == DataTypeHeaderRowIndex)
                    return view.Columns[col].Properties.DataType.Name;
                break;

            case PreviewType.ResultProperties:
                if (col == 0)
                    return Resources.ResultPropertiesPropertyHeader;
                if (col == 1)
                    return Resources.ResultPropertiesValueHeader;
                break;

            case PreviewType.ColumnProperties:
                // The transposed layout has a single header row, so the property name depends only
                // on the column.
                return columnPropertyNames[col];

            default:
                throw new EnumNotImplementedException<PreviewType>(type);
            }

            return string.Empty;
        }

        // One type can have a lot of members, so maintainability is low, but the code is not complex, so don't have to fix the maintainability.
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Maintainability is low, but the code is not complex.")]
        public IEnumerable<Tuple<int, int, ReaderPreviewTableCell>> GetCells(CellRange range)
        {
            // Row headers - always shown since not scrollable
            int rowIndex = range.FirstRowIndex;
            // Header rows are emitted before any body rows; afterwards rowIndex is the first body
            // row of the range. For example, with 2 headers and rows 0..5 it is 2, and with rows
            // 4..5 it stays 4.
            for (; rowIndex < RowHeaderCount && rowIndex <= range.LastRowIndex; rowIndex++)
            {
                for (int col = range.FirstColumnIndex; col <= range.LastColumnIndex; col++)
                {
                    yield return new Tuple<int, int, ReaderPreviewTableCell>(col, rowIndex, new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.HeaderCol, GetRowHeaderValue(col, rowIndex), false));
                }
            }

            // A range that ends inside the header rows needs no body query.
            if (rowIndex > range.LastRowIndex)
                yield break;

            switch (type)
            {
            case PreviewType.Values:
                foreach (var result in GetValuesCells(range, rowIndex))
                {
                    yield return result;
                }
                break;

            case PreviewType.ResultProperties:
                // Columns outside 0 and 1 are ignored, and each of the two columns is emitted only
                // when the range covers it.
                bool includeNameColumn = range.ContainsColumn(0);
                bool includeValueColumn = range.ContainsColumn(1);
                // effectiveRowIndex indexes tablePropertyNames, and adding RowHeaderCount back
                // gives the grid row.
                for (int effectiveRowIndex = rowIndex - RowHeaderCount; effectiveRowIndex <= range.LastRowIndex - RowHeaderCount; effectiveRowIndex++)
                {
                    string propertyName = tablePropertyNames[effectiveRowIndex];
                    if (includeNameColumn)
                        yield return new Tuple<int, int, ReaderPreviewTableCell>(0, effectiveRowIndex + RowHeaderCount, new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.HeaderCol, propertyName, false));
                    if (includeValueColumn)
                    {
                        var propertyValue = view.ResultProperties.GetProperty(propertyName);
                        // List values are joined with ", " and null items skipped, so [1, null, 3]
                        // shows as "1, 3". Any other value uses ToString, and null shows as empty.
                        var collection = propertyValue as IList;
                        string valueString;
                        if (collection != null)
                        {
                            var valueStringBuilder = new StringBuilder();
                            var first = true;
                            foreach (var valueItem in collection)
                            {
                                if (valueItem == null)
                                    continue;
                                if (first)
                                    first = false;
                                else
                                    valueStringBuilder.Append(", ");
                                valueStringBuilder.Append(valueItem);
                            }
                            valueString = valueStringBuilder.ToString();
                        }
                        else
                        {
                            valueString = propertyValue == null ? string.Empty : propertyValue.ToString();
                        }
                        yield return new Tuple<int, int, ReaderPreviewTableCell>(1, effectiveRowIndex + RowHeaderCount, new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.ValueCell, valueString, false));
                    }
                }
                break;

            case PreviewType.ColumnProperties:
                // Every requested column is emitted, including column 0, which is frozen but still
                // read from columnPropertyNames like the others.
                for (int effectiveRowIndex = rowIndex - RowHeaderCount; effectiveRowIndex <= range.LastRowIndex - RowHeaderCount; effectiveRowIndex++)
                {
                    for (int currentColumnIndex = range.FirstColumnIndex; currentColumnIndex <= range.LastColumnIndex; currentColumnIndex++)
                    {
                        string propertyName = columnPropertyNames[currentColumnIndex];

                        // The grid row selects the view column whose properties are shown.
                        ImmutableDataColumnProperties properties = view.Columns[effectiveRowIndex].Properties;
                        string valueString = string.Empty;
                        // A column without this property gets an empty cell.
                        if (properties.PropertyExists(propertyName))
                        {
                            var propertyValue = properties.GetProperty(propertyName);
                            valueString = propertyValue == null ? string.Empty : propertyValue.ToString();
                        }

                        yield return new Tuple<int, int, ReaderPreviewTableCell>(currentColumnIndex, effectiveRowIndex + RowHeaderCount, new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.ValueCell, valueString, false));
                    }
                }
                break;

            default:
                throw new EnumNotImplementedException<PreviewType>(type);
            }
        }

        /// <summary>
        /// Orders names by their position in the registry for one property class. Registered names
        /// come before unregistered ones, and unregistered names are ordered by lowercased ordinal
        /// comparison.
        /// </summary>
        private class PropertyNameComparer : IComparer<string>
        {
            private readonly Dictionary<string, int> order = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            internal PropertyNameComparer(IDataPropertyRegistry registry, DataPropertyClass propertyClass)
            {
                int index = 0;
                // Dictionary.Add throws on a repeated key, so registry names must be unique when
                // compared ignoring case.
                foreach (IDataProperty property in registry.GetProperties(propertyClass))
                    order.Add(property.Name, index++);
            }

            public int Compare(string x, string y)
            {
                int xOrder;
                if (order.TryGetValue(x, out xOrder))
                {
                    int yOrder;
                    if (order.TryGetValue(y, out yOrder))
                        return xOrder.CompareTo(yOrder);
                    // x is registered and y is not, so x sorts first.
                    return -1;
                }

                int unused;
                if (order.TryGetValue(y, out unused))
                    return 1;

                // For example, with registry order [Name, DataType], the input {"zeta",
                // "DataType", "alpha"} sorts to DataType, alpha, zeta.
                return x.ToLower().CompareToOrdinal(y.ToLower());
            }
        }

        /// <summary>
        /// Fetches the requested rectangle in a single query over the session of the first column.
        /// The execution context is disposed when enumeration finishes or the enumerator is
        /// disposed.
        /// </summary>
        private IEnumerable<Tuple<int, int, ReaderPreviewTableCell>> GetValuesCells(CellRange range, int rowIndex)
        {
            using (CxxQueryExecutionContext context = new CxxQueryExecutionContext(this.view.Columns[0].CxxSession))
            {
                // Converts grid rows to inclusive data row bounds: rows 5..9 with 2 headers become
                // data rows 3..7.
                int bottomRow = rowIndex - RowHeaderCount;
                int topRow = range.LastRowIndex - RowHeaderCount;
                foreach (var row in CxxQueryExecutorUtilities.CalculateMultipleRowsMultipleColumns(this.view.Columns[0].CxxSession, GetQuery(range.FirstColumnIndex, range.LastColumnIndex, bottomRow, topRow), context))
                {
                    // Values in each result row map to consecutive grid columns starting at
                    // FirstColumnIndex, in the query's select order.
                    var colIndex = range.FirstColumnIndex;
                    foreach (var value in row)
                    {
                        var formatter = view.Columns[colIndex].Properties.Formatter;
                        // A missing value shows as empty; the last argument is true for numeric
                        // data types.
                        yield return new Tuple<int, int, ReaderPreviewTableCell>(colIndex, rowIndex, new ReaderPreviewTableCell(ReaderPreviewTableCell.Type.ValueCell, value.HasValidValue ? formatter.Format(value.ValidValue) : string.Empty, view.Columns[colIndex].DataType.IsNumeric));
                        colIndex++;
                    }
                    // Grid rows are assigned by counting result rows, so the query must return one
                    // row per index in ascending order.
                    rowIndex++;
                }
            }
        }

        /// <summary>
        /// Selects the expressions of columns firstColumnIndex..lastColumnIndex inclusive, filtered
        /// to _InternalRowIndex between the two bounds inclusive.
        /// </summary>
        private CxxSelectStatement GetQuery(int firstColumnIndex, int lastColumnIndex, int firstRowIndex, int lastRowIndex)
        {
            // Doubled braces in the format string are literal braces of the filter syntax; only
            // {0} and {1} are replaced by the row bounds, formatted invariantly.
            var filter = Localization.FormatInvariant("And{{Boolean}}{{}}([>=$Integer]{{Boolean}}{{}}([_InternalRowIndex]{{Integer}}{{}}(), %{{Integer}}{0}),[<=$Integer]{{Boolean}}{{}}([_InternalRowIndex]{{Integer}}{{}}(), %{{Integer}}{1}))", firstRowIndex, lastRowIndex);
            return new CxxSelectStatement(Localization.FormatInvariant("SELECT {0} FROM [{1}] WHERE {2}", string.Join(", ", view.Columns.Where((c, i) => i >= firstColumnIndex && i <= lastColumnIndex).Select(c => c.Expression)), view.TableId.LowLevelRepresentation, filter));
        }
    }
}
