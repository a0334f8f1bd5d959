using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Converts a binary value to another value.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class BinaryConverter : ConverterBase
    {
        /// <inheritdoc/>
        protected override object Convert(BinaryLargeObject value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            // Binary values are returned unchanged, as the same object with no formatting. Every
            // other overload in this converter returns null, so converting an int, double, bool,
            // decimal, DateTime, string, long, TimeSpan or float value through this converter
            // always yields null and never a string or a binary form of the value. The formatter
            // and type arguments are ignored in every case. Callers that need a real value from
            // non-binary input must use a different converter.
            return value;
        }

        /// <inheritdoc/>
        protected override object Convert(int value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            // Value can not be parsed.
            return null;
        }

        /// <inheritdoc/>
        protected override object Convert(double value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            // Value can not be parsed.
            return null;
        }

        /// <inheritdoc/>
        protected override object Convert(bool value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            // Value can not be parsed.
            return null;
        }

        /// <inheritdoc/>
        protected override object Convert(decimal value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            // Value can not be parsed.
            return null;
        }

        /// <inheritdoc/>
        protected override object Convert(DateTime value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            // Value can not be parsed.
            return null;
        }

        /// <inheritdoc/>
        protected override object Convert(string value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            // Value can not be parsed.
            return null;
        }

        /// <inheritdoc/>
        protected override object Convert(long value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            // Value can not be parsed.
            return null;
        }

        /// <inheritdoc/>
        protected override object Convert(TimeSpan value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            // Value can not be parsed.
            return null;
        }

        /// <inheritdoc/>
        protected override object Convert(float value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            // Value can not be parsed.
            return null;
        }
    }
}
