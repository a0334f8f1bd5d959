/*
 * Turns a value of any supported source type into text by passing it to the source formatter, so
 * the string follows the formatting of the type the value came from and not that of the target.
 * Strings pass through unchanged and binary objects give null. None of the overloads reads the
 * target formatter or either DataType argument.
 */
using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data
{
    [DoNotUseOutsideAssembly]
    internal sealed class StringConverter : ConverterBase
    {
        /// <summary>
        /// The numeric and date overloads differ only in which Format overload they reach. The
        /// value keeps its original type until fromFormatter turns it into text.
        /// </summary>
        protected override object Convert(int value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return fromFormatter.Format(value);
        }

        protected override object Convert(double value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return fromFormatter.Format(value);
        }

        protected override object Convert(bool value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return fromFormatter.Format(value);
        }

        protected override object Convert(decimal value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return fromFormatter.Format(value);
        }

        protected override object Convert(DateTime value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return fromFormatter.Format(value);
        }

        /// <summary>
        /// An existing string is returned as it is, without reformatting, so this path needs no
        /// formatter.
        /// </summary>
        protected override object Convert(string value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return value;
        }

        /// <summary>
        /// Binary objects get no text form here, and null is returned for them.
        /// </summary>
        protected override object Convert(BinaryLargeObject value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return null;
        }

        protected override object Convert(long value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return fromFormatter.Format(value);
        }

        protected override object Convert(TimeSpan value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return fromFormatter.Format(value);
        }

        protected override object Convert(float value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return fromFormatter.Format(value);
        }
    }
}
