/*
 * Converts numeric, boolean and date values into a TimeSpan by treating the number as a count of
 * ticks. It returns null where the value cannot be represented. No overload uses the formatters or
 * DataType arguments. Each conversion that goes through System.Convert.ToInt64 catches overflow
 * and invalid-cast exceptions and turns them into null instead of letting them propagate.
 */
using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data
{
    [DoNotUseOutsideAssembly]
    internal sealed class TimeSpanConverter : ConverterBase
    {
        /// <summary>
        /// Any int fits in a long, so the result is that many ticks; for example, 10000 becomes one
        /// millisecond.
        /// </summary>
        protected override object Convert(int value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            try
            {
                return new TimeSpan(System.Convert.ToInt64(value));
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

        /// <summary>
        /// Convert.ToInt64 rounds to the nearest whole tick, with halves going to the even
        /// neighbour, so 2.5 gives 2 ticks and 3.5 gives 4. NaN, infinities and values outside the
        /// long range throw OverflowException and give null.
        /// </summary>
        protected override object Convert(double value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            try
            {
                return new TimeSpan(System.Convert.ToInt64(value));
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

        protected override object Convert(bool value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            // True becomes a single tick and false becomes a zero-length span.
            return value ? new TimeSpan(1L) : new TimeSpan(0L);
        }

        /// <summary>
        /// Decimal input is rounded to whole ticks the same way as a double, and values outside the
        /// long range give null.
        /// </summary>
        protected override object Convert(decimal value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            try
            {
                return new TimeSpan(System.Convert.ToInt64(value));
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

        protected override object Convert(DateTime value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            try
            {
                // The date's tick count becomes the length of the span, so the result measures the
                // time elapsed since DateTime.MinValue.
                return new TimeSpan(value.Ticks);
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
                return new TimeSpan(value);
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
            return value;
        }

        protected override object Convert(float value, IDataFormatter fromFormatter, IDataFormatter toFormatter, DataType fromType, DataType toType)
        {
            try
            {
                // The float is rounded to whole ticks through the same Convert.ToInt64 path as a
                // double.
                return new TimeSpan(System.Convert.ToInt64(value));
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
    }
}
