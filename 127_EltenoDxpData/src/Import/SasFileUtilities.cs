/*
 * Converts between SAS, ADO and .NET types for the SAS import. GetSasDataType classifies a bare
 * SAS format name, and both SasFormatToType and ConvertToDateTime build on that classification.
 * AdoTypeToNetType maps provider column types to .NET types, and IsNull treats null and DBNull
 * alike. All members are static and keep no state.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Interop.ADO;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Utility class for working with SAS files.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class SasFileUtilities
    {
        /// <summary>
        /// Attempts converting the value according to the SAS format string.
        /// A coulpe of assumptions are made, based upon formats given at
        /// http://support.sas.com/application/programming/apg001/text5m.htm:
        /// MMDDYY = xxDATE
        /// TIME = xxTIME
        /// everything else = xxDATETIME
        /// </summary>
        /// <param name="value"></param>
        /// <param name="sasFormatting"></param>
        /// <returns></returns>
        internal static DateTime ConvertToDateTime(object value, string sasFormatting)
        {
            DateTime returnValue;

            // The format decides how the number is read; an unrecognised format gives
            // DateTime.MinValue whatever the value.
            SasDataType dataType = GetSasDataType(sasFormatting);

            switch (dataType)
            {
                case SasDataType.Date:
                    // value must be a boxed double, because unboxing any other type throws
                    // InvalidCastException. Dates count days from 1960-01-01, so 366 gives
                    // 1961-01-01 because 1960 is a leap year.
                    double dateTimeValue = (double)value;
                    returnValue = new DateTime(1960, 1, 1).AddDays(dateTimeValue);
                    break;
                case SasDataType.DateTime:
                    double dateTimeVal = (double)value;
                    // Datetimes count seconds from the same starting day, so 86400 gives
                    // 1960-01-02 00:00.
                    returnValue = new DateTime(1960, 1, 1).AddSeconds(dateTimeVal);
                    break;
                case SasDataType.Time:
                    double timeVal = (double)value;
                    // Only the time of day is kept, moved onto DateTime.MinValue. So 3600 gives
                    // 01:00, 90000 wraps to 01:00 as well, and -3600 gives 23:00 because it lands
                    // on the previous day.
                    returnValue = new DateTime(1960, 1, 1).AddSeconds(timeVal);
                    returnValue = DateTime.MinValue.AddSeconds(returnValue.TimeOfDay.TotalSeconds);
                    break;
                default:
                    returnValue = DateTime.MinValue;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns type that resulting from conversion to SAS format. Conversion does not make sense for all ado types.
        /// </summary>
        /// <param name="AdoType"></param>
        /// <returns></returns>
        internal static Type AdoTypeToNetType(DataTypeEnum AdoType)
        {
            // Returns null for adUserDefined, adChapter, adVarNumeric and every type not listed.
            // adError maps to the ExternalException type.
            switch (AdoType)
            {
                case DataTypeEnum.adBoolean:
                    return typeof(bool);

                case DataTypeEnum.adTinyInt:
                case DataTypeEnum.adUnsignedTinyInt:
                    return typeof(byte);

                case DataTypeEnum.adBinary:
                    return typeof(byte[]);

                case DataTypeEnum.adDate:
                case DataTypeEnum.adDBDate:
                case DataTypeEnum.adDBTime:
                case DataTypeEnum.adDBTimeStamp:
                case DataTypeEnum.adFileTime:
                    return typeof(DateTime);

                case DataTypeEnum.adCurrency:
                case DataTypeEnum.adDecimal:
                case DataTypeEnum.adNumeric:
                    return typeof(Decimal);

                case DataTypeEnum.adDouble:
                    return typeof(double);

                case DataTypeEnum.adError:
                    return typeof(ExternalException);

                case DataTypeEnum.adSingle:
                    return typeof(float);

                case DataTypeEnum.adGUID:
                    return typeof(Guid);

                case DataTypeEnum.adInteger:
                    return typeof(int);

                case DataTypeEnum.adBigInt:
                    return typeof(Int64);

                case DataTypeEnum.adIDispatch:
                case DataTypeEnum.adIUnknown:
                case DataTypeEnum.adVariant:
                case DataTypeEnum.adPropVariant:
                    return typeof(object);

                case DataTypeEnum.adSmallInt:
                    return typeof(Int16);

                case DataTypeEnum.adBSTR:
                case DataTypeEnum.adChar:
                case DataTypeEnum.adVarChar:
                case DataTypeEnum.adWChar:
                case DataTypeEnum.adVarWChar:
                    return typeof(string);

                case DataTypeEnum.adUnsignedInt:
                    return typeof(UInt32);

                case DataTypeEnum.adUnsignedBigInt:
                    return typeof(UInt64);

                case DataTypeEnum.adUnsignedSmallInt:
                    return typeof(UInt16);

                case DataTypeEnum.adUserDefined:
                case DataTypeEnum.adChapter:
                case DataTypeEnum.adVarNumeric:
                    return null;

                default:
                    return null;
            }

        }
        /// <summary>
        /// Determine SAS data type provided SAS format string.
        /// </summary>
        /// <param name="sasFormat">SAS format string</param>
        /// <returns>enum representing data type</returns>
        internal static SasDataType GetSasDataType(string sasFormat)
        {
            // Matches the whole name ignoring case, so "mmddyy" counts as a date, but a name that
            // carries a width, such as "MMDDYY10", gives None. A null format throws
            // NullReferenceException.
            switch (sasFormat.ToUpperInvariant())
            {
                case "DATE":
                case "MMYY":
                case "YYMM":
                case "DDMMYY":
                case "YYMMDD":
                case "MMDDYY":
                case "MONYY":
                case "YYMMN":
                case "YYMON":
                case "WEEKDATE":
                case "WEEKDATX":
                case "WORDDATE":
                case "WORDDATX":
                case "XYYMMDD":
                    return SasDataType.Date;

                case "DTDATE":
                case "DTYYQC":
                case "DATEAMPM":
                case "DATETIME":
                case "DTMONYY":
                    return SasDataType.DateTime;

                case "TOD":
                case "TIME":
                    return SasDataType.Time;

                case "HOUR":
                case "YEAR":
                case "DTYEAR":
                case "MONTH":
                case "WEEKDAY":
                case "DAY":
                case "QTR":
                    // These formats yield whole numbers. GetFormatString puts these and the string
                    // formats into the provider's format list.
                    return SasDataType.SasFormatInteger;

                case "QTRR":
                case "YYQR":
                case "JULIAN":
                case "OCTAL":
                case "TIMEAMPM":
                case "DOWNAME":
                case "MONNAME":
                case "YYQ":
                    return SasDataType.SasFormatString;

                default:
                    return SasDataType.None;
            }
        }

        /// <summary>
        /// SAS format names and appropriate types. Note that lots of SAS formats are implicitly identified
        /// as string.
        /// </summary>
        /// <param name="sasFormat"></param>
        /// <returns></returns>
        internal static Type SasFormatToType(string sasFormat)
        {
            // None maps to null, which SasFileDataColumn.Create treats as having no usable format,
            // so it falls back to the ADO type.
            SasDataType sasDataType = GetSasDataType(sasFormat);
            switch (sasDataType)
            {
                case SasDataType.Date:
                case SasDataType.DateTime:
                case SasDataType.Time:
                    return typeof(DateTime);

                case SasDataType.SasFormatInteger:
                    return typeof(int);

                case SasDataType.SasFormatString:
                    return typeof(string);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Helper function since simply calling IsDBNull(object) does not work on all column types.
        /// </summary>
        /// <param name="databaseObject"></param>
        /// <returns></returns>
        internal static bool IsNull(object databaseObject)
        {
            // DBNull.Value.Equals is true only for DBNull itself, so empty strings and zero are
            // not null here.
            return ((databaseObject == null) || DBNull.Value.Equals(databaseObject));
        }
    }
}
