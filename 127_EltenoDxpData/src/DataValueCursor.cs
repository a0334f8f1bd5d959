using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// A cursor for getting values from a specific row.
    /// </summary>
    /// <remarks>
    /// A cursor is an object used to get values from a column or hierarchy.
    /// Cursors are created by using one of the Create methods in this class.
    /// Each cursor points to one particular row in the data table (defined by the current row index).
    /// To set the current row index, use the method SeekCurrentRowIndex that is defined in the concrete subclasses.
    /// </remarks>
    [ApiVersion("2.0")]
    public abstract class DataValueCursor
    {
        /// <summary>
        /// Gets the value (validity and replacement value) that is stored in the row/column defined by the current row index.
        /// </summary>
        public abstract DataValue CurrentDataValue
        {
            [ApiVersion("2.0")]
            get;
        }

        /// <summary>
        /// Gets a value indicating if the current value is valid.
        /// </summary>
        public abstract bool IsCurrentValueValid
        {
            [ApiVersion("3.1.0")]
            get;
        }

        internal abstract DataType DataType
        {
            get;
        }

        /// <summary>
        /// Tries to get the error value that is stored in the current position.
        /// </summary>
        /// <param name="error">The resulting error value that was retrieved from the cursor.</param>
        /// <returns>True if the cursor has an error value, otherwise false.</returns>
        [ApiVersion("3.1.0")]
        [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool TryGetError(out DataErrorValue error);

        internal DataValueCursor()
        {
        }

        /// <summary>
        /// Creates a cursor that reads the values of a column as <see cref="double"/> values.
        /// </summary>
        /// <param name="column">The column to be read by the cursor.</param>
        /// <returns>A cursor that returns the data as numeric values.</returns>
        [ApiVersion("2.0")]
        public static DataValueCursor<double> CreateNumeric(IDataColumn column)
        {
            return CreateNumeric(column, true);
        }

        /// <summary>
        /// Creates a cursor that reads the values of a column as <see cref="double"/> values.
        /// </summary>
        /// <param name="column">The column to be read by the cursor.</param>
        /// <param name="checkValidity">
        /// Determines if the cursor should check the validity of the result. If set to false, invalid entries might be returned.
        /// </param>
        /// <returns>A cursor that returns the data as numeric values.</returns>
        [ApiVersion("2.0")]
        public static DataValueCursor<double> CreateNumeric(IDataColumn column, bool checkValidity)
        {
            // A null implementation column means the input is a hierarchy, which has no numeric
            // form, so it is rejected here rather than failing inside the cursor.
            var odc = DataColumn.GetImplementationColumn(column);
            if (odc == null)
            {
                throw ExceptionHelper.InvalidOperation("A numeric cursor cannot be created on a hierarchy.");
            }
            // The checkValidity argument is not passed on: replacement is off and the replacement
            // value 0 is unused, so invalid rows are left to the caller to detect through
            // IsCurrentValueValid.
            return DataColumnValueCursor<double>.CreateNumeric(odc, false, 0d, false, ApiCompatibilityDataRowCursorContext.Create(odc));
        }

        /// <summary>
        /// Creates a cursor that reads the values of a column as <see cref="double"/> values and replaces empty values with the provided replacement value.
        /// </summary>
        /// <param name="column">The column to be read by the cursor.</param>
        /// <param name="emptyValueReplacement">A value to be used when a value is empty (null).</param>
        /// <param name="errorValueReplacement">A value to be used when a value has an error.</param>
        /// <returns>A cursor that returns the data as numeric values.</returns>
        [ApiVersion("2.0")]
        [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static DataValueCursor<double> CreateNumeric(IDataColumn column, double emptyValueReplacement, double errorValueReplacement)
        {
            var odc = DataColumn.GetImplementationColumn(column);
            if (odc == null)
            {
                throw ExceptionHelper.InvalidOperation("A numeric cursor cannot be created on a hierarchy.");
            }
            // Only the empty replacement is used; errorValueReplacement is not passed on, because
            // the engine only tells valid from invalid.
            return DataColumnValueCursor<double>.CreateNumeric(odc, true, emptyValueReplacement, false, ApiCompatibilityDataRowCursorContext.Create(odc));
        }

        /// <summary>
        /// Creates a cursor that reads the values of a Date, Time or DateTime column as <see cref="DateTime"/> values.
        /// </summary>
        /// <param name="column">The column to be read by the cursor.</param>
        /// <returns>A cursor that returns the data as time values.</returns>
        [ApiVersion("7.0.0")]
        public static DataValueCursor<DateTime> CreateTime(IDataColumn column)
        {
            // The data type is checked before the hierarchy test, so a non-time hierarchy fails
            // this validation and not the hierarchy error below.
            Robustness.Validate(column.Properties.DataType.IsTime, "The column must be a Date, Time or DateTime column");
            var odc = DataColumn.GetImplementationColumn(column);
            if (odc == null)
            {
                throw ExceptionHelper.InvalidOperation("A time cursor cannot be created on a hierarchy.");
            }
            return DataColumnValueCursor<DateTime>.CreateTime(odc, ApiCompatibilityDataRowCursorContext.Create(odc));
        }

        /// <summary>
        /// Creates a cursor that can convert any value to a <see cref="string"/> representation according to a formatter.
        /// </summary>
        /// <example>
        /// <code language="c#">
        /// var series = doc.Data.Columns.Add<string>("series");
        /// var data = new[] { "999,990", "1e6", "1e5,5" };
        /// series.Data.UpdateValues(data, 0, data.Length);
        /// var formatter = new NumericFormatter
        /// {
        ///     DecimalSeparator = ",",
        ///     DigitGroupingSize = 3,
        ///     DigitGroupingSeparator = " "
        /// };
        /// var cursor = DataValueCursor.CreateFormatted(doc.Data.Columns["series"], formatter);
        /// while (cursor.MoveNext())
        ///     Console.WriteLine(cursor.CurrentValue);
        /// </code>
        /// Produces the following result:
        /// <code>
        /// 999 990
        /// 1 000 000
        /// 100 000,5
        /// </code>
        /// </example>
        /// <param name="column">
        /// The column to be read by the cursor.
        /// </param>
        /// <returns>A cursor that returns the formatted data.</returns>
        [ApiVersion("2.0")]
        public static DataValueCursor<string> CreateFormatted(IDataColumn column)
        {
            return CreateFormatted(column, column.Properties.Formatter);
        }

        /// <summary>
        /// Creates a cursor that can convert any value to a <see cref="string"/> representation according to a formatter.
        /// </summary>
        /// <example>
        /// <code language="c#">
        /// var series = doc.Data.Columns.Add<double>("series");
        /// var data = new[] { 999990.0, 1e6, 1e5 };
        /// series.Data.UpdateValues(data, 0, data.Length);
        /// var formatter = new NumericFormatter
        /// {
        ///     DigitGroupingSize = 3,
        ///     DigitGroupingSeparator = " "
        /// };
        /// var cursor = DataValueCursor.CreateFormatted(doc.Data.Columns["series"].Table.Columns["series"], formatter);
        /// while (cursor.MoveNext())
        ///     Console.WriteLine(cursor.CurrentValue);
        /// </code>
        /// Produces the following result:
        /// <code>
        /// 999 990
        /// 1 000 000
        /// 100 000
        /// </code>
        /// </example>
        /// <param name="column">
        /// The column to be read by the cursor. Can be either a column or a hierarchy.
        /// </param>
        /// <param name="formatter">The formatter to use to format values.</param>
        /// <returns>A cursor that returns the formatted data.</returns>
        [ApiVersion("2.0")]
        public static DataValueCursor<string> CreateFormatted(IDataColumn column, IDataFormatter formatter)
        {
            var odc = DataColumn.GetImplementationColumn(column);
            if (odc != null)
            {
                // When the requested formatter equals the column's own, the column's native
                // formatted cursor can be used; any other formatter goes through the API formatted
                // cursor.
                if (formatter.Equals(odc.Properties.Formatter))
                {
                    // A string column with no invalid rows needs no formatting at all, so the
                    // plain typed cursor is returned and the cast to string cursor holds because
                    // its type argument is string.
                    if (odc.Properties.DataType == DataType.String && odc.InternalRowValues.HasNoInvalidRows)
                    {
                        return (DataValueCursor<string>)Create(odc);
                    }
                    return DataColumnValueCursor<string>.CreateFormatted(odc, ApiCompatibilityDataRowCursorContext.Create(odc));
                }
                return ApiFormattedCursor<int>.CreateApiFormatted(odc, formatter);
            }
            var hadc = DataColumn.GetImplementationHierarchy(column);
            // Hierarchies ignore the formatter and join level values as "[a].[b]", which is also
            // how Create(CxxDataHierarchy) shows them.
            return DataColumnValueCursor<string>.FormattedConcatenatedHierarchyValues(hadc, "[", "].[", "]", ApiCompatibilityDataRowCursorContext.Create(hadc));
        }

        /// <summary>
        /// Creates a cursor that can convert any value to the requested data type.
        /// </summary>
        /// <typeparam name="T">The type of value to read with the cursor.</typeparam>
        /// <param name="column">The column to be read by the cursor.</param>
        /// <returns>A cursor that returns the data in the specified type.</returns>
        [ApiVersion("2.0")]
        public static DataValueCursor<T> Create<T>(IDataColumn column)
        {
            return Create<T>(column, true);
        }

        /// <summary>
        /// Creates a cursor used to change and add values.
        /// </summary>
        /// <param name="dataType">Data type information about the column which will be used to create cursor.</param>
        /// <returns>A cursor that can be used to change or add values, but not to read them.</returns>
        [ApiVersion("2.1.0")]
        public static DataValueCursor CreateMutableCursor(DataType dataType)
        {
            // Each data type maps to its representation type; every time type (Date, Time,
            // DateTime) shares DateTime. Any type not listed throws.
            if (dataType == DataType.Integer)
            {
                return new MutableValueCursor<int>(dataType);
            }
            if (dataType == DataType.Real)
            {
                return new MutableValueCursor<double>(dataType);
            }
            if (dataType == DataType.String)
            {
                return new MutableValueCursor<string>(dataType);
            }
            if (dataType == DataType.Currency)
            {
                return new MutableValueCursor<decimal>(dataType);
            }
            if (dataType.IsTime)
            {
                return new MutableValueCursor<DateTime>(dataType);
            }
            if (dataType == DataType.Binary)
            {
                return new MutableValueCursor<BinaryLargeObject>(dataType);
            }
            if (dataType == DataType.Boolean)
            {
                return new MutableValueCursor<bool>(dataType);
            }
            if (dataType == DataType.LongInteger)
            {
                return new MutableValueCursor<long>(dataType);
            }
            if (dataType == DataType.TimeSpan)
            {
                return new MutableValueCursor<TimeSpan>(dataType);
            }
            if (dataType == DataType.SingleReal)
            {
                return new MutableValueCursor<float>(dataType);
            }
            if (dataType == DataType.Undefined)
            {
                // Undefined gets an object holder; the constructor special-cases object because
                // DataValue.Create is not used for it.
                return new MutableValueCursor<object>(dataType);
            }
            throw new ArgumentException(Localization.FormatInvariant("Unsupported data type : {0}", dataType));
        }

        /// <summary>
        /// Creates a cursor that can convert any value to the requested data type.
        /// </summary>
        /// <typeparam name="T">The type of value to read with the cursor.</typeparam>
        /// <param name="column">The column to be read by the cursor.</param>
        /// <param name="checkValidity">
        /// Determines if the cursor should check the validity of the result. If set to false, invalid entries might be returned.
        /// </param>
        /// <returns>A cursor that returns the data in the specified type.</returns>
        [ApiVersion("2.0")]
        public static DataValueCursor<T> Create<T>(IDataColumn column, bool checkValidity)
        {
            // No conversion is done despite the summary: T must equal the column's representation
            // type exactly, or this throws. For a hierarchy the result is a string cursor, so only
            // T of string passes the cast.
            if (typeof(T) != column.Properties.DataType.RepresentationType)
            {
                throw new ArgumentException("Unsupported type conversion");
            }
            // checkValidity is not used; the cursor is the same as from Create(IDataColumn).
            return (DataValueCursor<T>)Create(column);
        }

        /// <summary>
        /// Creates a cursor that can convert any value to the requested data type and replace faulty values with the provided replacement values.
        /// Throws an exception if it's not possible to convert the column to the specified data type.
        /// </summary>
        /// <typeparam name="T">The type of value to read with the cursor.</typeparam>
        /// <param name="column">The column to be read by the cursor.</param>
        /// <param name="emptyValueReplacement">A value to be used when a value is empty (null).</param>
        /// <param name="errorValueReplacement">A value to be used when a value has an error.</param>
        /// <returns>A cursor that returns the data in the specified type.</returns>
        [ApiVersion("2.0")]
        [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static DataValueCursor<T> Create<T>(IDataColumn column, T emptyValueReplacement, T errorValueReplacement)
        {
            if (typeof(T) != column.Properties.DataType.RepresentationType)
            {
                throw new ArgumentException("Unsupported type conversion");
            }
            var odc = DataColumn.GetImplementationColumn(column);
            if (odc != null)
            {
                // The empty replacement is turned on; errorValueReplacement is not used.
                return DataColumnValueCursor<T>.Create(odc, true, emptyValueReplacement, ApiCompatibilityDataRowCursorContext.Create(odc));
            }
            var hadc = DataColumn.GetImplementationHierarchy(column);
            // The double cast through object is needed because the compiler cannot prove a string
            // cursor converts to DataValueCursor<T>; it fails at run time unless T is string.
            return (DataValueCursor<T>)(object)Create(hadc);
        }

        /// <summary>
        /// Creates a cursor that returns values transformed by a transformation. Only supported on columns, i.e.
        /// does not support hierarchies.
        /// </summary>
        /// <typeparam name="TOutput">The data type of values to be read by the cursor.</typeparam>
        /// <typeparam name="TInput">The input type to the transform.</typeparam>
        /// <param name="column">The column to be read by the cursor.</param>
        /// <param name="transform">The transformation.</param>
        /// <returns>A cursor that returns the transformed data.</returns>
        [ApiVersion("2.1.0")]
        public static DataValueCursor<TOutput> CreateTransformed<TOutput, TInput>(IDataColumn column, DataValueTransform<TInput, TOutput> transform)
        {
            var odc = DataColumn.GetImplementationColumn(column);
            if (odc == null)
            {
                throw ExceptionHelper.InvalidOperation("Transformed cursors do not support hierarchies or null columns");
            }
            // The output data type is derived from TOutput, so TOutput must be a type
            // DataType.FromImportType accepts.
            return new ObsoleteTransformColumnCursor<TInput, TOutput>(odc, transform, DataType.FromImportType(typeof(TOutput)));
        }

        /// <summary>
        /// Creates a cursor that returns values transformed by a transformation. 
        /// </summary>
        /// <typeparam name="T">The data type of values to be read by the cursor.</typeparam>
        /// <typeparam name="U">The input type to the transform.</typeparam>
        /// <param name="column">The column to be read by the cursor.</param>
        /// <param name="transform">The transformation.</param>
        /// <returns>A cursor that returns the transformed data.</returns>
        [ApiVersion("2.0")]
        [Obsolete("This method is not implemented. Use the DataValueCursor<TOutput> Create<TOutput, TInput>(IDataColumn column, DataValueTransform<TInput, TOutput> transform) method.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static DataValueCursor<T> Create<T, U>(IDataColumn column, DataValueTransform<T, U> transform)
        {
            // This overload always returns null; callers must use CreateTransformed.
            return null;
        }

        /// <summary>
        /// Creates a cursor that reads the values of a column or a hierarchy.
        /// </summary>
        /// <param name="column">The column to be read by the cursor.</param>
        /// <returns>A cursor that returns the data of the column.</returns>
        [ApiVersion("5.5.0")]
        public static DataValueCursor Create(DataColumn column)
        {
            var odc = DataColumn.GetImplementationColumn(column);
            if (odc == null)
            {
                // A DataColumn that is not a plain column is read through its hierarchy
                // implementation, so this cast expects the hierarchy to be a CxxDataHierarchy.
                var hadc = (CxxDataHierarchy)column.AsHierarchyColumnImpl().CxxDataHierarchyImpl;
                return Create(hadc);
            }
            return Create(odc);
        }

        internal static DataValueCursor Create(IDataColumn column)
        {
            var odc = DataColumn.GetImplementationColumn(column);
            if (odc == null)
            {
                var hadc = DataColumn.GetImplementationHierarchy(column);
                return Create(hadc);
            }
            return Create(odc);
        }

        internal static DataValueCursor Create(IDataColumn column, Type type)
        {
            var odc = DataColumn.GetImplementationColumn(column);
            if (odc == null)
            {
                var hadc = DataColumn.GetImplementationHierarchy(column);
                return Create(hadc);
            }
            // The requested type only matters for binary columns, where it selects a BlobGetter
            // cursor; hierarchies ignore it.
            return Create(odc, type);
        }

        private static DataValueCursor<string> Create(CxxDataHierarchy hierarchy)
        {
            return DataColumnValueCursor<string>.FormattedConcatenatedHierarchyValues(hierarchy, "[", "].[", "]", ApiCompatibilityDataRowCursorContext.Create(hierarchy));
        }

        internal static DataValueCursor Create(CxxDataColumn column)
        {
            // Dispatch on the column's data type picks the matching generic cursor; an undefined
            // type throws.
            return column.Properties.DataType.Accept(new CursorCreator(column, null));
        }

        internal static DataValueCursor Create(CxxDataColumn column, Type type)
        {
            return column.Properties.DataType.Accept(new CursorCreator(column, type));
        }

        internal static DataValueCursor<T> Create<T>(CxxDataColumn column)
        {
            // Replacement is off, so default(T) is never substituted for invalid values.
            return DataColumnValueCursor<T>.Create(column, false, default(T), ApiCompatibilityDataRowCursorContext.Create(column));
        }

        internal static DataValueCursor CreateConversionCursor(DataType resultDataType, DataValueCursor inputCursor)
        {
            var sourceDataType = inputCursor.DataType;

            // Same type returns the input cursor itself, not a wrapper, so callers may receive the
            // same instance they passed in.
            if (sourceDataType == resultDataType)
            {
                return inputCursor;
            }
            if (resultDataType == DataType.String)
            {
                return new ConversionCursorFromColumn<string>(sourceDataType, resultDataType, inputCursor);
            }
            if (resultDataType == DataType.Integer)
            {
                return new ConversionCursorFromColumn<int>(sourceDataType, resultDataType, inputCursor);
            }
            if (resultDataType == DataType.Real)
            {
                return new ConversionCursorFromColumn<double>(sourceDataType, resultDataType, inputCursor);
            }
            // Date, Time and DateTime all produce DateTime values; the target data type passed
            // along keeps them apart.
            if (resultDataType == DataType.DateTime)
            {
                return new ConversionCursorFromColumn<DateTime>(sourceDataType, resultDataType, inputCursor);
            }
            if (resultDataType == DataType.Date)
            {
                return new ConversionCursorFromColumn<DateTime>(sourceDataType, resultDataType, inputCursor);
            }
            if (resultDataType == DataType.Time)
            {
                return new ConversionCursorFromColumn<DateTime>(sourceDataType, resultDataType, inputCursor);
            }
            if (resultDataType == DataType.Currency)
            {
                return new ConversionCursorFromColumn<decimal>(sourceDataType, resultDataType, inputCursor);
            }
            if (resultDataType == DataType.Boolean)
            {
                return new ConversionCursorFromColumn<bool>(sourceDataType, resultDataType, inputCursor);
            }
            if (resultDataType == DataType.Binary)
            {
                return new ConversionCursorFromColumn<BinaryLargeObject>(sourceDataType, resultDataType, inputCursor);
            }
            if (resultDataType == DataType.LongInteger)
            {
                return new ConversionCursorFromColumn<long>(sourceDataType, resultDataType, inputCursor);
            }
            if (resultDataType == DataType.TimeSpan)
            {
                return new ConversionCursorFromColumn<TimeSpan>(sourceDataType, resultDataType, inputCursor);
            }
            if (resultDataType == DataType.SingleReal)
            {
                return new ConversionCursorFromColumn<float>(sourceDataType, resultDataType, inputCursor);
            }
            
            // Undefined has no branch here, so asking for it throws unless the source is already
            // Undefined and the input was returned above.
            throw new ArgumentException(
                "Wrong input: The factory method was called with a value of [ResultDataType] that is not supported");

        }

        /// <summary>
        /// A type visitor for creating appropriate data value cursors.
        /// </summary>
        private sealed class CursorCreator : IDataTypeVisitor<DataValueCursor>
        {
            /// <summary>
            /// Holds the column for every visit; the type is only consulted by VisitBinary.
            /// </summary>
            private CxxDataColumn odc;
            readonly Type type;
            public CursorCreator(CxxDataColumn odc, Type type)
            {
                this.odc = odc;
                this.type = type;
            }

            public DataValueCursor VisitUndefined()
            {
                throw ExceptionHelper.InvalidOperation("Cannot create cursor on columns with undefined datatype");
            }

            public DataValueCursor VisitString()
            {
                return Create<string>();
            }

            public DataValueCursor VisitInteger()
            {
                return Create<int>();
            }

            public DataValueCursor VisitReal()
            {
                return Create<double>();
            }

            public DataValueCursor VisitDate()
            {
                return Create<DateTime>();
            }

            public DataValueCursor VisitDateTime()
            {
                return Create<DateTime>();
            }

            public DataValueCursor VisitTime()
            {
                return Create<DateTime>();
            }

            public DataValueCursor VisitCurrency()
            {
                return Create<decimal>();
            }

            public DataValueCursor VisitBinary()
            {
                // Binary columns are read as BinaryLargeObject unless BlobGetter was requested
                // explicitly; a null type gives the default.
                if (typeof(BlobGetter).Equals(this.type))
                {
                    return Create<BlobGetter>();
                }
                return Create<BinaryLargeObject>();
            }

            public DataValueCursor VisitBoolean()
            {
                return Create<bool>();
            }

            public DataValueCursor VisitLongInteger()
            {
                return Create<long>();
            }

            public DataValueCursor VisitTimeSpan()
            {
                return Create<TimeSpan>();
            }

            public DataValueCursor VisitSingleReal()
            {
                return Create<float>();
            }

            private DataValueCursor Create<T>()
            {
                return DataColumnValueCursor<T>.Create(this.odc, false, default(T),
                               ApiCompatibilityDataRowCursorContext.Create(this.odc));
            }
        }
    }
}
