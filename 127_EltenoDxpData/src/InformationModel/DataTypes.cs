/*
 * Maps between three representations of a column's data type: the name strings defined here, the
 * ExternalDataType and ColumnElementDataType enums, and DataType objects. String inputs are
 * matched by whole-string, ordinal, case-insensitive equality, so "integer" and "INTEGER" both
 * resolve but partial or padded names do not. The string path to DataType checks the name with
 * ValidateDataType first, and the enum overloads of ToDataType reach it by converting the enum to
 * its name string. The string "Undefined" converts to ExternalDataType.Undefined but is rejected
 * by the string-to-ColumnElementDataType conversion, while ExternalDataType.Undefined converts to
 * ColumnElementDataType.String. Two formatter tables, one localized and one invariant, are built
 * once during static initialization and looked up by ExternalDataType.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// Contains static strings representing each data type and methods to validate them.
    /// </summary>
    internal sealed class DataTypes
    {
        /// <summary>
        /// String representing a boolean data type.
        /// </summary>
        public const string Boolean = "Boolean";

        /// <summary>
        /// String representing a integer data type.
        /// </summary>
        public const string Integer = "Integer";

        /// <summary>
        /// String representing a long integer data type.
        /// </summary>
        public const string LongInteger = "LongInteger";

        /// <summary>
        /// String representing a string data type.
        /// </summary>
        public const string String = "String";

        /// <summary>
        /// String representing a date data type.
        /// </summary>
        public const string Date = "Date";

        /// <summary>
        /// String representing a time data type.
        /// </summary>
        public const string Time = "Time";

        /// <summary>
        /// String representing a dateTime data type.
        /// </summary>
        public const string DateTime = "DateTime";

        /// <summary>
        /// String representing a double precision real number data type.
        /// </summary>
        public const string Real = "Real";

        /// <summary>
        /// String representing a single precision real number type.
        /// </summary>
        public const string SingleReal = "SingleReal";

        /// <summary>
        /// String representing a currency data type.
        /// </summary>
        public const string Currency = "Currency";

        /// <summary>
        /// String representing a blob data type.
        /// </summary>
        public const string Blob = "Blob";

        /// <summary>
        /// String representing a clob data type.
        /// </summary>
        public const string Clob = "Clob";

        /// <summary>
        /// String representing an unspecified data type.
        /// </summary>
        public const string Undefined = "Undefined";

        /// <summary>
        /// Returns DataType corresponding to supplied datatype string.
        /// </summary>
        /// <param name="dataType">string datatype.</param>
        /// <returns>DataType.</returns>
        public static DataType ToDataType(string dataType)
        {
            // Rejects any name that is not among the constants in this class with an
            // ArgumentException before the lookup. The lookup itself receives the caller's string
            // unchanged.
            ValidateDataType(dataType);
            var value = DataType.GetDataType(dataType);
            // When the DataType lookup yields Undefined, the two large-object names are folded
            // onto existing types. For example, "clob" becomes DataType.String and "BLOB" becomes
            // DataType.Binary, and any other name keeps Undefined.
            if (value == DataType.Undefined)
            {
                if (Clob.Equals(dataType, StringComparison.OrdinalIgnoreCase))
                {
                    value = DataType.String;
                }
                else if (Blob.Equals(dataType, StringComparison.OrdinalIgnoreCase))
                {
                    value = DataType.Binary;
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the display name for a <see cref="ColumnElementDataType"/>
        /// </summary>
        /// <param name="dataType">The data type</param>
        /// <returns>A display name</returns>
        public static string GetDisplayName(ColumnElementDataType dataType)
        {
            // Indexes a fixed table of twelve entries. A value without an entry makes the
            // Dictionary indexer throw KeyNotFoundException instead of returning a fallback name.
            return columnElementDataTypeDisplayName[dataType];
        }

        /// <summary>
        /// Returns the corresponding DataType for a supplied ExternalDataType.
        /// </summary>
        /// <param name="dataType">ExternalDataType</param>
        /// <returns>DataType</returns>
        public static DataType ToDataType(ExternalDataType dataType)
        {
            // Goes from enum to name string to DataType, so ExternalDataType.Clob is passed on as
            // "Clob" and ends in the Clob folding of the string overload. An enum value that
            // Convert does not handle throws there before any lookup.
            return ToDataType(Convert(dataType));
        }

        /// <summary>
        /// Returns the corresponding DataType for a supplied ColumnElementDataType.
        /// </summary>
        /// <param name="dataType">ColumnElementDataType</param>
        /// <returns>DataType</returns>
        public static DataType ToDataType(ColumnElementDataType dataType)
        {
            // Takes the same route through the ColumnElementDataType-to-string Convert, which has
            // no Undefined case, so only the twelve named column types reach the string overload.
            return ToDataType(Convert(dataType));
        }

        /// <summary>
        /// Converts a ColumnElementDataType to a DataSourceDataType
        /// </summary>
        /// <param name="type">ColumnElementDataType to convert</param>
        /// <returns>DataSourceDataType equivalent to type</returns>
        public static ExternalDataType ConvertToDataSourceDataType(ColumnElementDataType type)
        {
            // Maps the twelve column element types one-to-one onto the external types of the same
            // name, so ExternalDataType.Undefined is never produced here.
            switch (type)
            {
                case ColumnElementDataType.String:
                    return ExternalDataType.String;
                case ColumnElementDataType.Integer:
                    return ExternalDataType.Integer;
                case ColumnElementDataType.Real:
                    return ExternalDataType.Real;
                case ColumnElementDataType.Date:
                    return ExternalDataType.Date;
                case ColumnElementDataType.Time:
                    return ExternalDataType.Time;
                case ColumnElementDataType.DateTime:
                    return ExternalDataType.DateTime;
                case ColumnElementDataType.Clob:
                    return ExternalDataType.Clob;
                case ColumnElementDataType.Blob:
                    return ExternalDataType.Blob;
                case ColumnElementDataType.Boolean:
                    return ExternalDataType.Boolean;
                case ColumnElementDataType.LongInteger:
                    return ExternalDataType.LongInteger;
                case ColumnElementDataType.SingleReal:
                    return ExternalDataType.SingleReal;
                case ColumnElementDataType.Currency:
                    return ExternalDataType.Currency;
                // Any other enum value ends here, for instance an integer cast to the enum. Unlike
                // the other conversions in this class, this one uses ExternalHelper-style
                // InvalidOperation from ExceptionHelper.
                default:
                    throw ExceptionHelper.InvalidOperation("{0} is not a supported DataSourceDataType", type);
            }
        }

        /// <summary>
        /// Converts a string matching one of the DataTypes constants to a <see cref="ExternalDataType"/>
        /// </summary>
        /// <param name="type">The string to convert</param>
        /// <returns>DataSourceDataType equivalent to type</returns>
        public static ExternalDataType ConvertToDataSourceDataType(string type)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("type", type);
            // Each test is a whole-string equality, so the tests are mutually exclusive and their
            // order does not affect the result. For example, "datetime" matches only DateTime and
            // never Date.
            if (type.Equals(Blob, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Blob;
            }

            if (type.Equals(Clob, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Clob;
            }

            if (type.Equals(Date, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Date;
            }

            if (type.Equals(DateTime, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.DateTime;
            }

            if (type.Equals(Integer, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Integer;
            }

            if (type.Equals(Real, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Real;
            }

            if (type.Equals(String, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.String;
            }

            if (type.Equals(Time, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Time;
            }

            if (type.Equals(Boolean, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Boolean;
            }

            if (type.Equals(LongInteger, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.LongInteger;
            }

            if (type.Equals(SingleReal, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.SingleReal;
            }

            if (type.Equals(Currency, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Currency;
            }

            // Unlike the string-to-ColumnElementDataType conversion, this one accepts "Undefined"
            // and returns ExternalDataType.Undefined.
            if (type.Equals(Undefined, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Undefined;
            }

            // Other spellings, and names with surrounding spaces such as "Text" or " Integer",
            // fall through to this exception.
            throw ExceptionHelper.NotSupported("{0} is not a supported datatype", type);
        }

        /// <summary>
        /// Converts a ExternalDataType to a ColumnElementDataType
        /// </summary>
        /// <param name="type">ExternalDataType to convert</param>
        /// <returns>ColumnElementDataType equivalent to type</returns>
        public static ColumnElementDataType ConvertToColumnElementDataType(ExternalDataType type)
        {
            // Inverse of ConvertToDataSourceDataType for the twelve shared types; Undefined is the
            // one case that does not round-trip.
            switch (type)
            {
                case ExternalDataType.String:
                    return ColumnElementDataType.String;
                case ExternalDataType.Integer:
                    return ColumnElementDataType.Integer;
                case ExternalDataType.Real:
                    return ColumnElementDataType.Real;
                case ExternalDataType.Date:
                    return ColumnElementDataType.Date;
                case ExternalDataType.Time:
                    return ColumnElementDataType.Time;
                case ExternalDataType.DateTime:
                    return ColumnElementDataType.DateTime;
                case ExternalDataType.Clob:
                    return ColumnElementDataType.Clob;
                case ExternalDataType.Blob:
                    return ColumnElementDataType.Blob;
                // Undefined is widened to String, so converting ExternalDataType.Undefined to a
                // column type and back yields ExternalDataType.String.
                case ExternalDataType.Undefined:
                    return ColumnElementDataType.String;
                case ExternalDataType.Boolean:
                    return ColumnElementDataType.Boolean;
                case ExternalDataType.LongInteger:
                    return ColumnElementDataType.LongInteger;
                case ExternalDataType.SingleReal:
                    return ColumnElementDataType.SingleReal;
                case ExternalDataType.Currency:
                    return ColumnElementDataType.Currency;
                // Reached only by values outside the thirteen named cases above.
                default:
                    throw ExceptionHelper.NotSupported("{0} is not a supported column element data type", type);
            }
        }

        /// <summary>
        /// Converts a string matching one of the DataTypes constants to a <see cref="ColumnElementDataType"/>
        /// </summary>
        /// <param name="type">The string to convert</param>
        /// <returns>ColumnElementDataType equivalent to type</returns>
        public static ColumnElementDataType ConvertToColumnElementDataType(string type)
        {
            // Uses the same whole-string, case-insensitive matching as the external conversion but
            // has no Undefined branch. So "Undefined" throws here, even though
            // ExternalDataType.Undefined converts to String.
            Robustness.ValidateArgumentNotNullOrEmptyString("type", type);
            if (type.Equals(Blob, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.Blob;
            }

            if (type.Equals(Clob, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.Clob;
            }

            if (type.Equals(Date, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.Date;
            }

            if (type.Equals(DateTime, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.DateTime;
            }

            if (type.Equals(Integer, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.Integer;
            }

            if (type.Equals(Real, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.Real;
            }

            if (type.Equals(String, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.String;
            }

            if (type.Equals(Time, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.Time;
            }

            if (type.Equals(Boolean, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.Boolean;
            }

            if (type.Equals(LongInteger, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.LongInteger;
            }

            if (type.Equals(SingleReal, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.SingleReal;
            }

            if (type.Equals(Currency, StringComparison.OrdinalIgnoreCase))
            {
                return ColumnElementDataType.Currency;
            }

            throw ExceptionHelper.NotSupported("{0} is not a supported datatype", type);
        }

        /// <summary>
        /// Converts a ColumnElementDataType to a datatype constant
        /// </summary>
        /// <param name="type">ColumnElementDataType to convert</param>
        /// <returns>String representing type</returns>
        public static string Convert(ColumnElementDataType type)
        {
            // Maps each of the twelve column types to the constant of the same name. That
            // canonical spelling is what ToDataType(ColumnElementDataType) then hands to
            // ValidateDataType and the DataType lookup.
            switch (type)
            {
                case ColumnElementDataType.String:
                    return String;
                case ColumnElementDataType.Integer:
                    return Integer;
                case ColumnElementDataType.Real:
                    return Real;
                case ColumnElementDataType.Date:
                    return Date;
                case ColumnElementDataType.Time:
                    return Time;
                case ColumnElementDataType.DateTime:
                    return DateTime;
                case ColumnElementDataType.Clob:
                    return Clob;
                case ColumnElementDataType.Blob:
                    return Blob;
                case ColumnElementDataType.Boolean:
                    return Boolean;
                case ColumnElementDataType.LongInteger:
                    return LongInteger;
                case ColumnElementDataType.SingleReal:
                    return SingleReal;
                case ColumnElementDataType.Currency:
                    return Currency;
                default:
                    throw ExceptionHelper.NotSupported("{0} is not a supported type", type);
            }
        }

        /// <summary>
        /// Converts a datatype constant to a DataSourceDataType
        /// </summary>
        /// <param name="type">String to convert</param>
        /// <returns>DataSourceDataType representing type</returns>
        public static ExternalDataType Convert(string type)
        {
            // Gives the same result as ConvertToDataSourceDataType(string) for every accepted
            // name. Only the order of checks differs, and that cannot change the outcome because
            // each test is a whole-string equality.
            Robustness.ValidateArgumentNotNullOrEmptyString("type", type);
            if (type.Equals(Blob, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Blob;
            }

            if (type.Equals(Clob, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Clob;
            }

            if (type.Equals(Date, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Date;
            }

            if (type.Equals(DateTime, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.DateTime;
            }

            if (type.Equals(Integer, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Integer;
            }

            if (type.Equals(Real, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Real;
            }

            if (type.Equals(String, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.String;
            }

            if (type.Equals(Time, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Time;
            }

            if (type.Equals(Undefined, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Undefined;
            }

            if (type.Equals(Boolean, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Boolean;
            }

            if (type.Equals(LongInteger, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.LongInteger;
            }

            if (type.Equals(SingleReal, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.SingleReal;
            }

            if (type.Equals(Currency, StringComparison.OrdinalIgnoreCase))
            {
                return ExternalDataType.Currency;
            }

            throw ExceptionHelper.NotSupported("{0} is not a supported datatype", type);
        }

        /// <summary>
        /// Converts a DataSourceDataType to a datatype constant
        /// </summary>
        /// <param name="type">DataSourceDataType to convert</param>
        /// <returns>String representing type</returns>
        public static string Convert(ExternalDataType type)
        {
            // Reverse of Convert(string): each of the thirteen handled external values maps to its
            // constant, so a round trip through both returns the original value.
            switch (type)
            {
                case ExternalDataType.String:
                    return String;
                case ExternalDataType.Integer:
                    return Integer;
                case ExternalDataType.Real:
                    return Real;
                case ExternalDataType.Date:
                    return Date;
                case ExternalDataType.Time:
                    return Time;
                case ExternalDataType.DateTime:
                    return DateTime;
                case ExternalDataType.Clob:
                    return Clob;
                case ExternalDataType.Blob:
                    return Blob;
                // Undefined keeps its own name here, and ToDataType(string) accepts it because
                // ValidateDataType lists Undefined.
                case ExternalDataType.Undefined:
                    return Undefined;
                case ExternalDataType.Boolean:
                    return Boolean;
                case ExternalDataType.LongInteger:
                    return LongInteger;
                case ExternalDataType.SingleReal:
                    return SingleReal;
                case ExternalDataType.Currency:
                    return Currency;
                default:
                    throw ExceptionHelper.NotSupported("{0} is not a supported type", type);
            }
        }

        /// <summary>
        /// Gets the localized data formatter associated with an <see cref="ExternalDataType"/>
        /// </summary>
        /// <param name="dataType">The data type to get the localized data formatter for.</param>
        /// <returns>The formatter.</returns>
        public static IDataFormatter GetLocalizedFormatter(ExternalDataType dataType)
        {
            // Reads the table built by CreateLocalizedFormatters, which has an entry for each of
            // the thirteen values that Convert(ExternalDataType) handles. Any other value throws
            // KeyNotFoundException.
            return localizedFormatters[dataType];
        }

        /// <summary>
        /// Gets the invariant data formatter associated with an <see cref="ExternalDataType"/>
        /// </summary>
        /// <param name="dataType">The data type to get the internal formatter for.</param>
        /// <returns>The formatter.</returns>
        [DoNotUseOutsideAssembly]
        internal static IDataFormatter GetInternalFormatter(ExternalDataType dataType)
        {
            // Reads the invariant table built by CreateInternalFormatters, which covers the same
            // thirteen values as the localized table.
            return internalFormatters[dataType];
        }

        /// <summary>
        /// Returns the canonical constant for a case-insensitive match and throws ArgumentException
        /// otherwise; for example, "currency" gives "Currency". Unlike the enum conversions, it
        /// accepts Undefined as well as all twelve concrete names.
        /// </summary>
        internal static string ValidateDataType(string dataType)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("dataType", dataType);
            if (dataType.Equals(Blob, StringComparison.OrdinalIgnoreCase))
            {
                return Blob;
            }

            if (dataType.Equals(Clob, StringComparison.OrdinalIgnoreCase))
            {
                return Clob;
            }

            if (dataType.Equals(Date, StringComparison.OrdinalIgnoreCase))
            {
                return Date;
            }

            if (dataType.Equals(Time, StringComparison.OrdinalIgnoreCase))
            {
                return Time;
            }

            if (dataType.Equals(DateTime, StringComparison.OrdinalIgnoreCase))
            {
                return DateTime;
            }

            if (dataType.Equals(Integer, StringComparison.OrdinalIgnoreCase))
            {
                return Integer;
            }

            if (dataType.Equals(LongInteger, StringComparison.OrdinalIgnoreCase))
            {
                return LongInteger;
            }

            if (dataType.Equals(Real, StringComparison.OrdinalIgnoreCase))
            {
                return Real;
            }

            if (dataType.Equals(SingleReal, StringComparison.OrdinalIgnoreCase))
            {
                return SingleReal;
            }

            if (dataType.Equals(Currency, StringComparison.OrdinalIgnoreCase))
            {
                return Currency;
            }

            if (dataType.Equals(Boolean, StringComparison.OrdinalIgnoreCase))
            {
                return Boolean;
            }

            if (dataType.Equals(String, StringComparison.OrdinalIgnoreCase))
            {
                return String;
            }

            if (dataType.Equals(Undefined, StringComparison.OrdinalIgnoreCase))
            {
                return Undefined;
            }

            // The exception's message is the rejected name itself, and its parameter name is
            // dataType.
            throw new ArgumentException(dataType, "dataType");
        }

        /// <summary>
        /// Each display name equals the constant's name. Only the ColumnElementDataType values
        /// listed here can be passed to GetDisplayName without throwing.
        /// </summary>
        private static readonly Dictionary<ColumnElementDataType, string> columnElementDataTypeDisplayName = new Dictionary<ColumnElementDataType, string>
        {
            { ColumnElementDataType.Boolean, "Boolean" },
            { ColumnElementDataType.Clob, "Clob" },
            { ColumnElementDataType.Blob, "Blob" },
            { ColumnElementDataType.Currency, "Currency" },
            { ColumnElementDataType.Date, "Date" },
            { ColumnElementDataType.DateTime, "DateTime" },
            { ColumnElementDataType.Time, "Time" },
            { ColumnElementDataType.Integer, "Integer" },
            { ColumnElementDataType.LongInteger, "LongInteger" },
            { ColumnElementDataType.Real, "Real" },
            { ColumnElementDataType.SingleReal, "SingleReal" },
            { ColumnElementDataType.String, "String" }
        };

        /// <summary>
        /// Static initializers run in textual order, and neither table depends on the other. Both
        /// read DataType members, so a failure there surfaces as a TypeInitializationException on
        /// the first use of DataTypes.
        /// </summary>
        private static readonly Dictionary<ExternalDataType, IDataFormatter> localizedFormatters = CreateLocalizedFormatters();

        private static readonly Dictionary<ExternalDataType, IDataFormatter> internalFormatters = CreateInternalFormatters();

        private static Dictionary<ExternalDataType, IDataFormatter> CreateLocalizedFormatters()
        {
            // The five entries in the initializer reuse the DataType.*.Formatter properties, and
            // the remaining eight are added below.
            Dictionary<ExternalDataType, IDataFormatter> dict = new Dictionary<ExternalDataType, IDataFormatter>
            {
                { ExternalDataType.String, DataType.String.Formatter },
                { ExternalDataType.Date, DataType.Date.Formatter },
                { ExternalDataType.Time, DataType.Time.Formatter },
                { ExternalDataType.DateTime, DataType.DateTime.Formatter },
                { ExternalDataType.Integer, DataType.Integer.Formatter }
            };

            // Real is handled differently: its formatter comes from CreateLocalizedFormatter and
            // must be a NumberFormatter, or the cast throws InvalidCastException. Its Category is
            // set to General before it is stored.
            var realFormatter = (NumberFormatter)DataType.Real.CreateLocalizedFormatter();
            realFormatter.Category = NumberFormatCategory.General;
            dict.Add(ExternalDataType.Real, realFormatter);

            // Clob and Undefined values are formatted as plain strings, which matches ToDataType's
            // folding of Clob onto DataType.String.
            dict.Add(ExternalDataType.Clob, DataType.String.Formatter);
            // Blob is the only entry given a formatter instance constructed here rather than
            // obtained from a DataType.
            dict.Add(ExternalDataType.Blob, new ExternalBlobParameterFormatter());
            dict.Add(ExternalDataType.Undefined, DataType.String.Formatter);
            dict.Add(ExternalDataType.Boolean, DataType.Boolean.Formatter);
            dict.Add(ExternalDataType.LongInteger, DataType.LongInteger.Formatter);
            dict.Add(ExternalDataType.SingleReal, DataType.SingleReal.Formatter);
            dict.Add(ExternalDataType.Currency, DataType.Currency.Formatter);

            return dict;
        }

        private static Dictionary<ExternalDataType, IDataFormatter> CreateInternalFormatters()
        {
            Dictionary<ExternalDataType, IDataFormatter> dict = new Dictionary<ExternalDataType, IDataFormatter>();
            // One invariant string formatter instance is shared by the String, Clob and Undefined
            // entries.
            var stringFormatter = DataType.String.InvariantFormatter;
            dict.Add(ExternalDataType.String, stringFormatter);
            // Date, Integer, Real, SingleReal and Currency take their formatters from
            // StdfFormatterFactory. Time, DateTime, Blob and LongInteger use formatter classes
            // constructed directly.
            dict.Add(ExternalDataType.Date, Formatters.StdfFormatterFactory.CreateFormatter(DataType.Date));
            // InternalTimeFormatter writes HH:mm:ss and adds .fff only when the milliseconds are
            // non-zero, so 13:05:07.250 is written as "13:05:07.250" and 13:05:07 as "13:05:07".
            // It parses text back onto a fixed base date.
            dict.Add(ExternalDataType.Time, new InternalTimeFormatter());
            // InternalDateTimeFormatter follows the same millisecond rule with a yyyy-MM-dd date
            // part in front. Its parser chooses the format by whether the text contains a dot.
            dict.Add(ExternalDataType.DateTime, new InternalDateTimeFormatter());
            dict.Add(ExternalDataType.Integer, Formatters.StdfFormatterFactory.CreateFormatter(DataType.Integer));
            dict.Add(ExternalDataType.Real, Formatters.StdfFormatterFactory.CreateFormatter(DataType.Real));
            dict.Add(ExternalDataType.Clob, stringFormatter);
            dict.Add(ExternalDataType.Blob, new InternalBlobParameterFormatter());
            dict.Add(ExternalDataType.Undefined, stringFormatter);
            // Boolean is the only entry shared with the localized table, since both use
            // DataType.Boolean.Formatter.
            dict.Add(ExternalDataType.Boolean, DataType.Boolean.Formatter);
            dict.Add(ExternalDataType.LongInteger, new LongIntNumberFormatter());
            dict.Add(ExternalDataType.SingleReal, Formatters.StdfFormatterFactory.CreateFormatter(DataType.SingleReal));
            dict.Add(ExternalDataType.Currency, Formatters.StdfFormatterFactory.CreateFormatter(DataType.Currency));
            return dict;
        }

        /// <summary>
        /// Returns the corresponding ExternalDataType for a supplied CLR type. If the CLR does not have a corresponding Dxp type, ExternalDataType.Undefined is returned.
        /// </summary>
        /// <param name="type">CLR type</param>
        /// <returns>ExternalDataType</returns>
        [DoNotUseOutsideAssembly]
        internal static ExternalDataType ToDataTypeName(Type type)
        {
            // Compares exact Type identity, so nullable types do not match; for example,
            // typeof(int?) returns Undefined, not Integer.
            if (type == typeof(int))
            {
                return ExternalDataType.Integer;
            }

            if (type == typeof(long))
            {
                return ExternalDataType.LongInteger;
            }

            if (type == typeof(float))
            {
                return ExternalDataType.SingleReal;
            }

            if (type == typeof(double))
            {
                return ExternalDataType.Real;
            }

            if (type == typeof(bool))
            {
                return ExternalDataType.Boolean;
            }

            if (type == typeof(decimal))
            {
                return ExternalDataType.Currency;
            }

            // A DateTime maps to DateTime even when it holds only a date or only a time, because
            // only the type is examined.
            if (type == typeof(System.DateTime))
            {
                return ExternalDataType.DateTime;
            }

            if (type == typeof(string))
            {
                return ExternalDataType.String;
            }

            // Any other type, such as byte[] or short, yields Undefined rather than an error.
            return ExternalDataType.Undefined;
        }

        /// <summary>
        /// Blocks instances from outside the class; every member shown is static or const.
        /// </summary>
        private DataTypes()
        {
        }
    }
}
