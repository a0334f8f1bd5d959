/*
 * Reads single cells from an Excel workbook through Syncfusion XlsIO and turns them into DataValue
 * objects, and maps column type names to DataType through a case-insensitive alias table.
 * TryGetValue and TryGetTimeSpanValue look up the sheet named in the settings on every call, then
 * test the cell's state in a fixed order, where the first match wins. Cell errors are written to
 * the PartialDataLoadReport, but they come back with the same empty value as a blank cell. A false
 * result means the cell could not be read or its content did not match any handled case.
 */
using Syncfusion.XlsIO.Implementation;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
    internal static class Excel2Helper
    {
        /// <summary>
        /// Builds the alias table once, with OrdinalIgnoreCase, so "int", "Int" and "INT" all
        /// match. Two keys that are equal apart from case would make Add throw here, and the whole
        /// type would then fail to initialize.
        /// </summary>
        static Excel2Helper()
        {
            validColumnTypes = new Dictionary<string, DataType>(StringComparer.OrdinalIgnoreCase);
            validColumnTypes.Add("String", DataType.String);
            validColumnTypes.Add("Real", DataType.Real);
            validColumnTypes.Add("Integer", DataType.Integer);
            validColumnTypes.Add("Currency", DataType.Currency);
            validColumnTypes.Add("Date", DataType.Date);
            validColumnTypes.Add("Time", DataType.Time);
            validColumnTypes.Add("DateTime", DataType.DateTime);
            // Several names point to the same DataType. For example, "Decimal" gives Currency,
            // "MAPSTRING" gives Integer, and "FLOAT" gives SingleReal while "DOUBLE" gives Real.
            validColumnTypes.Add("Decimal", DataType.Currency);
            validColumnTypes.Add("Boolean", DataType.Boolean);
            validColumnTypes.Add("LongInteger", DataType.LongInteger);
            validColumnTypes.Add("SingleReal", DataType.SingleReal);
            validColumnTypes.Add("TimeSpan", DataType.TimeSpan);
            validColumnTypes.Add("TEXT", DataType.String);
            validColumnTypes.Add("STR", DataType.String);
            validColumnTypes.Add("SFSTRING", DataType.String);
            validColumnTypes.Add("INT", DataType.Integer);
            validColumnTypes.Add("MAPSTRING", DataType.Integer);
            validColumnTypes.Add("SFINT", DataType.Integer);
            validColumnTypes.Add("LONG", DataType.LongInteger);
            validColumnTypes.Add("LONGINT", DataType.LongInteger);
            validColumnTypes.Add("SFDATE", DataType.Date);
            validColumnTypes.Add("TIMESTAMP", DataType.DateTime);
            validColumnTypes.Add("TIMEDATE", DataType.DateTime);
            validColumnTypes.Add("SFTIMESTAMP", DataType.DateTime);
            validColumnTypes.Add("SFTIME", DataType.Time);
            validColumnTypes.Add("DOUBLE", DataType.Real);
            validColumnTypes.Add("REAL1", DataType.Real);
            validColumnTypes.Add("REAL2", DataType.Real);
            validColumnTypes.Add("REAL3", DataType.Real);
            validColumnTypes.Add("REAL4", DataType.Real);
            validColumnTypes.Add("REAL5", DataType.Real);
            validColumnTypes.Add("DBL", DataType.Real);
            validColumnTypes.Add("NUM", DataType.Real);
            validColumnTypes.Add("DREAL", DataType.Real);
            validColumnTypes.Add("DFLOAT", DataType.Real);
            validColumnTypes.Add("SFREAL", DataType.Real);
            validColumnTypes.Add("FLOAT", DataType.SingleReal);
            validColumnTypes.Add("SINGLE", DataType.SingleReal);
            validColumnTypes.Add("BOOL", DataType.Boolean);
        }
        /// <summary>
        /// Filled only by the static constructor and only read afterwards.
        /// </summary>
        private static Dictionary<string, DataType> validColumnTypes;

        /// <summary>
        /// Returns the names in the order of the workbook's Worksheets collection. A sheet whose
        /// used range is blank is skipped, so a workbook of only empty sheets gives an empty list.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static IList<string> GetWorksheetNames(IWorkbook workbook)
        {
            List<string> wsNames = new List<string>();
            foreach (IWorksheet worksheet in workbook.Worksheets)
            {
                if (!worksheet.UsedRange.IsBlank)
                {
                    wsNames.Add(worksheet.Name);
                }
            }
            return wsNames;
        }

        /// <summary>
        /// Case-insensitive membership test against the alias table, for example "sfdate" returns
        /// true.
        /// </summary>
        internal static bool IsValidTypeName(string typeName)
        {
            return validColumnTypes.ContainsKey(typeName);
        }

        internal static bool IsValidTypeName(string typeName, out DataType dataType)
        {
            dataType = DataType.Undefined;
            // On a hit, dataType is the mapped type, for example "TIMESTAMP" gives DateTime. On a
            // miss, the method returns false.
            return validColumnTypes.TryGetValue(typeName, out dataType);
        }

        /// <summary>
        /// The cell is tested in this order: error, blank, boolean, date/time, number, string, then
        /// the cached result of a formula. The order matters because a cell that reports a date
        /// never reaches the numeric test, so it comes back as a DateTime and not as a number.
        /// </summary>
        internal static bool TryGetValue(Excel2DataSourceSettings settings, int excelColumnIndex, int excelRowIndex, PartialDataLoadReport loadReport, string columnName, out DataValue value)
        {
            IWorkbook workbook = settings.Workbook;

            if (workbook == null)
            {
                value = null;
                return false;
            }
            // The worksheet is looked up by name on each call. A missing sheet or a negative index
            // returns false with a null value.
            IWorksheet worksheet = workbook.Worksheets[settings.WorksheetName];

            if (worksheet == null || excelColumnIndex < 0 || excelRowIndex < 0)
            {
                value = null;
                return false;
            }
            // The indexer takes the row first, while this method's parameters put the column
            // first.
            RangeImpl range = (RangeImpl)worksheet[excelRowIndex, excelColumnIndex];

            // The error is recorded against columnName in the load report. The value returned is
            // the same empty string value used for blanks, so only the report tells the two apart.
            if (range.IsError)
            {
                loadReport.AddErrorOncePerColumn(columnName, range.Error);
                value = DataValue.Create<string>(); /*Error value*/
                return true;
            }
            if (range.IsBlank)
            {
                value = DataValue.Create<string>(); /*BlankValue*/
                return true;
            }
            // A boolean is kept as its invariant string, "True" or "False", not as a Boolean
            // DataValue.
            if (range.IsBoolean)
            {
                value = DataValue.Create<string>(range.Boolean.ToString(Localization.InvariantCulture));
                return true;
            }
            if (range.HasDateTime)
            {
                DateTime dt = range.DateTime;
                // Any year-1899 date keeps only its time of day on 1 January of year 1. For
                // example, 1899-12-30 14:30 becomes 0001-01-01 14:30. Dates in other years pass
                // through unchanged.
                if (dt.Year == 1899)
                {
                    dt = new DateTime(1, 1, 1, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                }
                value = DataValue.Create<DateTime>(dt);
                return true;
            }
            // An int DataValue is made when TrueIntConverter accepts the double; otherwise the raw
            // double is kept.
            if (range.TibHasNumber)
            {
                double number = range.Number;

                int convertedNumber;
                if (TrueIntConverter.TryConvertDouble(number, out convertedNumber))
                {
                    value = DataValue.Create<int>(convertedNumber);
                    return true;
                }
                else
                {
                    value = DataValue.Create<double>(number);
                    return true;
                }
            }
            // Text is trimmed. A cell holding only whitespace is treated as blank, not as an empty
            // string.
            if (range.HasString)
            {
                string trimmedValue = range.Text.Trim();

                if (!String.IsNullOrEmpty(trimmedValue))
                {
                    value = DataValue.Create<string>(trimmedValue);
                    return true;
                }
                else
                {
                    value = DataValue.Create<string>(); /*BlankValue*/
                    return true;
                }
            }
            // Formula cells repeat the plain-cell order using their cached results: error,
            // boolean, date/time, string, then number.
            if (range.HasFormula)
            {
                if (range.HasFormulaErrorValue)
                {
                    loadReport.AddErrorOncePerColumn(columnName, range.FormulaErrorValue);
                    value = DataValue.Create<string>(); /*Error value*/
                    return true;
                }
                if (range.HasFormulaBoolValue)
                {
                    value = DataValue.Create<string>(range.FormulaBoolValue.ToString(Localization.InvariantCulture));
                    return true;
                }
                if (range.HasFormulaDateTime)
                {
                    DateTime dt = range.FormulaDateTime;
                    if (dt.Year == 1899)
                    {
                        dt = new DateTime(1, 1, 1, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                    }
                    value = DataValue.Create<DateTime>(dt);
                    return true;
                }
                // A null or empty cached string falls through to the numeric test. A string of
                // only whitespace gives a blank value.
                if (!String.IsNullOrEmpty(range.FormulaStringValue))
                {
                    string trimmedValue = range.FormulaStringValue.Trim();

                    if (!String.IsNullOrEmpty(trimmedValue))
                    {
                        value = DataValue.Create<string>(trimmedValue);
                        return true;
                    }
                    else
                    {
                        value = DataValue.Create<string>(); /*BlankValue*/
                        return true;
                    }
                }

                // NaN here means the formula has no numeric result. In that case nothing matched,
                // and the method falls through to return false.
                if (!Double.IsNaN(range.FormulaNumberValue))
                {
                    double number = range.FormulaNumberValue;

                    int convertedNumber;
                    if (TrueIntConverter.TryConvertDouble(number, out convertedNumber))
                    {
                        value = DataValue.Create<int>(convertedNumber);
                        return true;
                    }
                    else
                    {
                        value = DataValue.Create<double>(number);
                        return true;
                    }
                }
            }

            // Reached by cells that matched no branch above, for example a formula with no usable
            // cached result.
            value = null;
            return false;
        }

        /// <summary>
        /// The TimeSpan counterpart of TryGetValue. Errors and blanks give an empty TimeSpan value,
        /// and text is parsed with DataType.TimeSpan's invariant formatter. Numeric, boolean and
        /// date cells are not handled, so they return false.
        /// </summary>
        internal static bool TryGetTimeSpanValue(Excel2DataSourceSettings settings, int excelColumnIndex, int excelRowIndex, PartialDataLoadReport loadReport, string columnName, out DataValue value)
        {
            IWorkbook workbook = settings.Workbook;

            if (workbook == null)
            {
                value = null;
                return false;
            }
            IWorksheet worksheet = workbook.Worksheets[settings.WorksheetName];

            if (worksheet == null || excelColumnIndex < 0 || excelRowIndex < 0)
            {
                value = null;
                return false;
            }
            RangeImpl range = (RangeImpl)worksheet[excelRowIndex, excelColumnIndex];

            if (range.IsError)
            {
                loadReport.AddErrorOncePerColumn(columnName, range.Error);
                value = DataValue.Create<TimeSpan>(); /*Error value*/
                return true;
            }
            if (range.IsBlank)
            {
                value = DataValue.Create<TimeSpan>(); /*BlankValue*/
                return true;
            }
            if (range.HasString)
            {
                string trimmedValue = range.Text.Trim();

                // Whitespace-only text counts as blank rather than as a parse failure.
                if (String.IsNullOrEmpty(trimmedValue))
                {
                    value = DataValue.Create<TimeSpan>(); /*BlankValue*/
                    return true;
                }

                TimeSpan parsedValue;
                object parsedObject;
                if (DataType.TimeSpan.InvariantFormatter.TryParse(trimmedValue, out parsedObject))
                {
                    parsedValue = (TimeSpan)parsedObject;
                    // The value starts out empty and its ValidValue is then set to the parsed
                    // TimeSpan.
                    value = DataValue.Create<TimeSpan>();
                    value.ValidValue = parsedValue;
                    return true;
                }
            }
            // Reached when the text did not parse or the cell held no string. The value is null.
            value = null;
            return false;
        }
    }
}
