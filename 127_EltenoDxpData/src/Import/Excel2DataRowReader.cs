using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Reads the rows of one worksheet of an Excel workbook, as the <see cref="Excel2DataSourceSettings"/>
    /// describe it: name rows, type row, excluded rows and columns, user-given names and types.
    /// Header detection runs when the reader is built and its result is kept in <see cref="HeaderInfo"/>.
    /// </summary>
    internal sealed class Excel2DataRowReader : DataRowReader
    {
        /// <summary>
        /// The number of data rows looked at to choose a column's type when the whole sheet is
        /// not scanned.
        /// </summary>
        private const int TypeSampleRowCount = 100;

        private const int MaxExcelRows = 1048576;
        private const int MaxExcelColumns = 16384;

        private readonly Excel2DataSourceSettings settings;
        private readonly PartialDataLoadReport loadReport;
        private Action<string, string> reportError;
        private readonly ExcelHeaderInfo headerInfo = new ExcelHeaderInfo();
        private readonly List<DataRowReaderColumn> columns = new List<DataRowReaderColumn>();
        private readonly List<int> columnExcelIndexes = new List<int>();
        private IWorksheet worksheet;
        private int currentRow;

        /// <summary>
        /// Builds a reader that reports cell errors to the given load report.
        /// </summary>
        public Excel2DataRowReader(Excel2DataSourceSettings settings, PartialDataLoadReport loadReport, DataOrigin dataOrigin, bool outOfProcess)
            : this(settings, true, loadReport, null, dataOrigin, outOfProcess)
        {
        }

        /// <summary>
        /// Builds a reader that reports cell errors to the given load report.
        /// </summary>
        /// <param name="scanAllRowsForTypes">When false, only the first rows are looked at to choose the column types.</param>
        public Excel2DataRowReader(Excel2DataSourceSettings settings, bool scanAllRowsForTypes, PartialDataLoadReport loadReport, DataOrigin dataOrigin, bool outOfProcess)
            : this(settings, scanAllRowsForTypes, loadReport, null, dataOrigin, outOfProcess)
        {
        }

        /// <summary>
        /// Builds a reader that hands cell errors (column name, error text) to the given action; a
        /// null action drops them.
        /// </summary>
        /// <param name="scanAllRowsForTypes">When false, only the first rows are looked at to choose the column types.</param>
        public Excel2DataRowReader(Excel2DataSourceSettings settings, bool scanAllRowsForTypes, Action<string, string> reportError, DataOrigin dataOrigin, bool outOfProcess)
            : this(settings, scanAllRowsForTypes, null, reportError, dataOrigin, outOfProcess)
        {
        }

        private Excel2DataRowReader(Excel2DataSourceSettings settings, bool scanAllRowsForTypes, PartialDataLoadReport loadReport, Action<string, string> reportError, DataOrigin dataOrigin, bool outOfProcess)
        {
            Robustness.ValidateArgumentNotNull("settings", settings);
            this.settings = settings;
            this.loadReport = loadReport ?? new PartialDataLoadReport();
            this.reportError = reportError;

            // The reader cannot answer prompts, so opening the workbook runs to its end here.
            foreach (object unused in settings.UpdateExcelReferences<object>(outOfProcess))
            {
            }

            IWorkbook workbook = settings.Workbook;
            this.worksheet = workbook == null || settings.WorksheetName == null ? null : workbook.Worksheets[settings.WorksheetName];
            if (this.worksheet != null && !this.worksheet.UsedRange.IsBlank)
            {
                this.DetectHeader();
                this.CreateColumns(scanAllRowsForTypes, dataOrigin);
            }
            this.ResetCore();
        }

        /// <summary>
        /// Gets the header layout found for the worksheet. Rows are Excel's 1-based rows; -1 means
        /// no such row.
        /// </summary>
        public ExcelHeaderInfo HeaderInfo
        {
            get { return this.headerInfo; }
        }

        /// <summary>
        /// Gets or sets the action that gets each cell error (column name, error text) as the rows
        /// are read; while it is null, errors go to the load report once per column.
        /// </summary>
        public Action<string, string> ErrorReporter
        {
            get { return this.reportError; }
            set { this.reportError = value; }
        }

        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return this.columns;
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return new ResultProperties();
        }

        protected override bool MoveNextCore()
        {
            if (this.columns.Count == 0)
            {
                return false;
            }
            while (++this.currentRow <= this.headerInfo.ExcelLastRow)
            {
                if (!this.IsDataRow(this.currentRow))
                {
                    continue;
                }
                for (int i = 0; i < this.columns.Count; i++)
                {
                    DataRowReaderColumn column = this.columns[i];
                    DataValue target = column.Cursor.CurrentDataValue;
                    DataValue cell;
                    this.ReportCellError(column.Name, this.columnExcelIndexes[i], this.currentRow);
                    if (!this.TryReadCell(column.DataType, this.columnExcelIndexes[i], this.currentRow, column.Name, out cell) || !cell.HasValidValue)
                    {
                        target.IsValid = false;
                        continue;
                    }
                    object converted;
                    if (column.DataType.TryConvertValue(cell.ValidValue, out converted) && converted != null)
                    {
                        target.ValidValue = converted;
                    }
                    else
                    {
                        target.IsValid = false;
                        this.ReportError(column.Name, Convert.ToString(cell.ValidValue, CultureInfo.InvariantCulture));
                    }
                }
                return true;
            }
            return false;
        }

        protected override void ResetCore()
        {
            this.currentRow = this.headerInfo.StartDataRow - 1;
        }

        protected override void Dispose(bool disposing)
        {
            // Closing the reader lets the next read open the workbook again.
            if (disposing)
            {
                this.settings.UnloadWorkbook();
                this.worksheet = null;
            }
            base.Dispose(disposing);
        }

        private void ReportError(string columnName, string error)
        {
            if (this.reportError != null)
            {
                this.reportError(columnName, error);
            }
            else
            {
                this.loadReport.AddErrorOncePerColumn(columnName, error);
            }
        }

        /// <summary>
        /// Hands an error cell's error to <see cref="ErrorReporter"/>; the load report gets it from
        /// <see cref="Excel2Helper"/> when no reporter is set.
        /// </summary>
        private void ReportCellError(string columnName, int excelColumn, int excelRow)
        {
            if (this.reportError == null)
            {
                return;
            }
            RangeImpl range = (RangeImpl)this.worksheet[excelRow, excelColumn];
            if (range.IsError)
            {
                this.reportError(columnName, range.Error);
            }
            else if (range.HasFormula && range.HasFormulaErrorValue)
            {
                this.reportError(columnName, range.FormulaErrorValue);
            }
        }

        private bool TryReadCell(DataType dataType, int excelColumn, int excelRow, string columnName, out DataValue value)
        {
            // Excel2Helper takes 1-based rows and columns, as the worksheet does.
            if (dataType == DataType.TimeSpan)
            {
                return Excel2Helper.TryGetTimeSpanValue(this.settings, excelColumn, excelRow, this.loadReport, columnName, out value);
            }
            return Excel2Helper.TryGetValue(this.settings, excelColumn, excelRow, this.loadReport, columnName, out value);
        }

        private string GetCellText(int excelRow, int excelColumn)
        {
            IRange cell = this.worksheet[excelRow, excelColumn];
            return cell.IsBlank ? null : (cell.Text ?? string.Empty).Trim();
        }

        private bool IsRowBlank(int excelRow)
        {
            return this.worksheet.Range[excelRow, 1, excelRow, MaxExcelColumns].IsBlank;
        }

        /// <summary>
        /// A data row lies after the header rows, is not excluded (excluded rows are 0-based) and,
        /// when empty rows are ignored, holds a value.
        /// </summary>
        private bool IsDataRow(int excelRow)
        {
            if (excelRow < this.headerInfo.StartDataRow || this.settings.ExcludedRowIndexes.Contains(excelRow - 1))
            {
                return false;
            }
            return !this.settings.IgnoreEmptyRows || !this.IsRowBlank(excelRow);
        }

        /// <summary>
        /// Finds the used rows and columns and the name and type rows: the ones the settings give,
        /// else a first row of text followed by other rows is the name row, and a row of known type
        /// names right after it is the type row.
        /// </summary>
        private void DetectHeader()
        {
            IRange all = this.worksheet.Range;
            int firstRow = FindFirst(n => all[1, 1, n, MaxExcelColumns].IsBlank, MaxExcelRows);
            int lastRow = FindFirst(n => !all[n, 1, MaxExcelRows, MaxExcelColumns].IsBlank, MaxExcelRows + 1) - 1;
            int firstColumn = FindFirst(n => all[1, 1, MaxExcelRows, n].IsBlank, MaxExcelColumns);
            int lastColumn = FindFirst(n => !all[1, n, MaxExcelRows, MaxExcelColumns].IsBlank, MaxExcelColumns + 1) - 1;
            this.headerInfo.ExcelFirstRow = firstRow;
            this.headerInfo.ExcelLastRow = lastRow;
            this.firstColumn = firstColumn;
            this.lastColumn = lastColumn;

            int lastHeaderRow = 0;
            if (this.settings.NameRows.Count > 0)
            {
                // Name rows are 0-based in the settings.
                this.nameRows = new List<int>();
                foreach (int nameRow in this.settings.NameRows)
                {
                    this.nameRows.Add(nameRow + 1);
                    lastHeaderRow = Math.Max(lastHeaderRow, nameRow + 1);
                }
            }
            else if (lastRow > firstRow && this.IsTextRow(firstRow))
            {
                this.nameRows = new List<int> { firstRow };
                lastHeaderRow = firstRow;
            }
            if (this.nameRows.Count > 0)
            {
                this.headerInfo.ColumnNameRowStart = this.nameRows[0];
                this.headerInfo.ColumnNameRowEnd = lastHeaderRow;
            }

            if (this.settings.TypeRowIndex > 0)
            {
                // The settings keep the type row 1-based.
                this.headerInfo.TypeRow = this.settings.TypeRowIndex;
            }
            else
            {
                int candidate = Math.Max(lastHeaderRow + 1, firstRow);
                if (candidate < lastRow && this.IsTypeRow(candidate))
                {
                    this.headerInfo.TypeRow = candidate;
                }
            }
            lastHeaderRow = Math.Max(lastHeaderRow, this.headerInfo.TypeRow);

            this.headerInfo.StartDataRow = Math.Max(firstRow, lastHeaderRow + 1);
            int rowCount = 0;
            for (int row = this.headerInfo.StartDataRow; row <= lastRow; row++)
            {
                if (this.IsDataRow(row))
                {
                    rowCount++;
                }
            }
            this.headerInfo.RowCount = rowCount;
        }

        private List<int> nameRows = new List<int>();
        private int firstColumn;
        private int lastColumn;

        private bool IsTextRow(int excelRow)
        {
            bool any = false;
            for (int column = this.firstColumn; column <= this.lastColumn; column++)
            {
                DataValue value;
                if (Excel2Helper.TryGetValue(this.settings, column, excelRow, new PartialDataLoadReport(), string.Empty, out value) && value.HasValidValue)
                {
                    if (!(value.ValidValue is string))
                    {
                        return false;
                    }
                    any = true;
                }
            }
            return any;
        }

        private bool IsTypeRow(int excelRow)
        {
            bool any = false;
            for (int column = this.firstColumn; column <= this.lastColumn; column++)
            {
                string text = this.GetCellText(excelRow, column);
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }
                if (!Excel2Helper.IsValidTypeName(text))
                {
                    return false;
                }
                any = true;
            }
            return any;
        }

        /// <summary>
        /// The smallest n in 1..limit for which the predicate is false (it turns from true to false
        /// once); limit when there is none.
        /// </summary>
        private static int FindFirst(Func<int, bool> isBlankUpTo, int limit)
        {
            int low = 1;
            int high = limit;
            while (low < high)
            {
                int middle = low + (high - low) / 2;
                if (middle >= limit || !isBlankUpTo(middle))
                {
                    high = middle;
                }
                else
                {
                    low = middle + 1;
                }
            }
            return low;
        }

        private void CreateColumns(bool scanAllRowsForTypes, DataOrigin dataOrigin)
        {
            UniqueNameGenerator names = new UniqueNameGenerator();
            for (int excelColumn = this.firstColumn; excelColumn <= this.lastColumn; excelColumn++)
            {
                // Column indexes in the settings are 0-based.
                int columnIndex = excelColumn - 1;
                if (this.settings.ExcludedColumnIndices.Contains(columnIndex))
                {
                    continue;
                }

                string name;
                if (!this.settings.UserDefinedColumnNames.TryGetValue(columnIndex, out name) || string.IsNullOrEmpty(name))
                {
                    List<string> parts = new List<string>();
                    foreach (int nameRow in this.nameRows)
                    {
                        string part = this.GetCellText(nameRow, excelColumn);
                        if (!string.IsNullOrEmpty(part))
                        {
                            parts.Add(part);
                        }
                    }
                    name = parts.Count > 0 ? string.Join(" ", parts) : Localization.Format(Resources.DefaultColumnName, columnIndex + 1);
                }
                name = names.CreateUniqueName(name);

                DataType dataType;
                if (!this.settings.UserDefinedColumnDataTypes.TryGetValue(columnIndex, out dataType))
                {
                    string typeName = this.headerInfo.HasTypeRow ? this.GetCellText(this.headerInfo.TypeRow, excelColumn) : null;
                    if (string.IsNullOrEmpty(typeName) || !Excel2Helper.IsValidTypeName(typeName, out dataType))
                    {
                        dataType = this.GuessDataType(excelColumn, scanAllRowsForTypes);
                    }
                }

                DataColumnProperties properties = new DataColumnProperties();
                if (this.settings.IncludeColumnIndexProperty)
                {
                    properties.SetProperty("ExcelDataSource.ColumnIndex", columnIndex);
                }
                DataValueCursor cursor = DataValueCursor.CreateMutableCursor(dataType);
                ColumnOrigin origin = ColumnOrigin.SourceColumn(name, columnIndex.ToString(CultureInfo.InvariantCulture), dataOrigin);
                this.columns.Add(new DataRowReaderColumn(name, dataType, properties, cursor, origin));
                this.columnExcelIndexes.Add(excelColumn);
            }
        }

        /// <summary>
        /// Whole numbers give Integer, other numbers Real, dates DateTime; a mix of kinds, or any
        /// text, gives String. A column without values is String.
        /// </summary>
        private DataType GuessDataType(int excelColumn, bool scanAllRows)
        {
            DataType result = null;
            int seen = 0;
            for (int row = this.headerInfo.StartDataRow; row <= this.headerInfo.ExcelLastRow; row++)
            {
                if (!scanAllRows && seen >= TypeSampleRowCount)
                {
                    break;
                }
                if (!this.IsDataRow(row))
                {
                    continue;
                }
                seen++;
                DataValue value;
                if (!Excel2Helper.TryGetValue(this.settings, excelColumn, row, new PartialDataLoadReport(), string.Empty, out value) || !value.HasValidValue)
                {
                    continue;
                }
                DataType cellType = value.ValidValue is int ? DataType.Integer
                    : value.ValidValue is double ? DataType.Real
                    : value.ValidValue is DateTime ? DataType.DateTime
                    : DataType.String;
                if (result == null || (result == DataType.Integer && cellType == DataType.Real))
                {
                    result = cellType;
                }
                else if (result != cellType && !(result == DataType.Real && cellType == DataType.Integer))
                {
                    return DataType.String;
                }
            }
            return result ?? DataType.String;
        }
    }
}
