/*
 * Converts values to int only when nothing is lost, returning null for fractional or out-of-range
 * input instead of truncating or clamping. Doubles and floats share the TryConvertDouble check,
 * and decimals use the same approach of a range check followed by a comparison. Longs and the
 * ticks of dates and time spans rely on Convert.ToInt32 throwing on overflow.
 */
using System;
using Elteno.Dxp.Data.Formatters;


namespace Elteno.Dxp.Data
{
    internal sealed class TrueIntConverter : ConverterBase
    {
        internal static bool TryConvertDouble(double value, out int convertedValue)
        {
            // The range check comes first because casting an out-of-range double to int gives no
            // meaningful value. The out value is then int.MaxValue, which callers must ignore
            // because false is returned.
            if (value > int.MaxValue || value < int.MinValue)
            {
                convertedValue = int.MaxValue;
                return false;
            }
            // The cast truncates toward zero, and comparing the result with the original reveals
            // any fractional part: 3.0 gives 3 and true, while 3.7 gives 3 but false. NaN passes
            // the range check but fails the comparison.
            convertedValue = (int)value;
            return value.Equals(convertedValue);
        }

        protected override object Convert(int value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return value;
        }

        protected override object Convert(double value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            int result;
            return TryConvertDouble(value, out result) ? result : (object)null;
        }

        protected override object Convert(bool value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return value ? 1 : 0;
        }

        protected override object Convert(decimal value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            if(value > int.MaxValue || value < int.MinValue)
            {
                return null;
            }
            // As with doubles, 4.0m converts to 4, while 4.5m truncates to 4, compares unequal and
            // gives null.
            int convertedValue = (int)value;

            return value.Equals(convertedValue) ? convertedValue : (object)null;
        }

        protected override object Convert(DateTime value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            try
            {
                // A date converts only if its tick count fits in an int, so any date more than
                // about 214 seconds after DateTime.MinValue overflows and gives null.
                return System.Convert.ToInt32(value.Ticks);
            }
            catch (InvalidCastException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        protected override object Convert(BinaryLargeObject value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            return null;
        }

        protected override object Convert(long value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            try
            {
                // Longs inside the int range convert exactly, and all others overflow and give
                // null.
                return System.Convert.ToInt32(value);
            }
            catch (InvalidCastException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        protected override object Convert(TimeSpan value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            try
            {
                return System.Convert.ToInt32(value.Ticks);
            }
            catch (InvalidCastException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        protected override object Convert(float value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            int result;
            // Widening a float to double is exact, so the same whole-number check applies: 2.0f
            // gives 2 and 2.5f gives null.
            return TryConvertDouble(System.Convert.ToDouble(value), out result) ? result : (object)null;
        }
    }
}
