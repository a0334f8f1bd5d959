/*
 * Wraps a native comparer handle and offers one comparison method per value type. Each forwards
 * both values to the matching native function and returns its integer result. Strings and byte
 * arrays go with their lengths, decimals in one-element DecimalStruct arrays, and date and time
 * values as Ticks. The static getters turn a comparer into a typed ComparerFunction delegate for
 * callers that work over a generic value type.
 */
using System;
using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
    internal sealed class CxxComparer
    {
        private readonly ComparerHandle handle;

        public CxxComparer(ComparerHandle handle)
        {
            this.handle = handle;
        }

        internal ComparerHandle Handle { get { return handle; } }

        /// <summary>
        /// Builds a comparer for the given data type from a native call that takes only the data
        /// type, with no session handle.
        /// </summary>
        public static CxxComparer CreateInlineComparer(CxxDataType dataType)
        {
            return new CxxComparer(NativeMethods.Instance.SessionCreateInlineComparer(dataType));
        }

        /// <summary>
        /// Both custom-order calls pass the handle unchanged; the exporter receives whatever the
        /// native side exports for it.
        /// </summary>
        public ulong GetCustomOrderComparerItemsCount()
        {
            return NativeMethods.Instance.ComparerGetCustomOrderComparerItemsCount(this.handle);
        }

        public void GetCustomOrderComparerItems(CustomOrderComparerExporter exporter)
        {
            NativeMethods.Instance.ComparerGetCustomOrderComparerItems(this.handle, exporter);
        }

        public int CompareBoolean(bool x, bool y)
        {
            return NativeMethods.Instance.ComparerCompareBoolean(this.handle, x, y);
        }

        /// <summary>
        /// Neither x nor y may be null, since their Length is read before the native call; the
        /// lengths are counts of UTF-16 chars.
        /// </summary>
        public int CompareString(string x, string y)
        {
            return NativeMethods.Instance.ComparerCompareString(this.handle, x, y, x.Length, y.Length);
        }

        public int CompareInteger(int x, int y)
        {
            return NativeMethods.Instance.ComparerCompareInteger(this.handle, x, y);
        }

        public int CompareLongInteger(long x, long y)
        {
            return NativeMethods.Instance.ComparerCompareLongInteger(this.handle, x, y);
        }

        public int CompareSingleReal(float x, float y)
        {
            return NativeMethods.Instance.ComparerCompareSingleReal(this.handle, x, y);
        }

        public int CompareReal(double x, double y)
        {
            return NativeMethods.Instance.ComparerCompareReal(this.handle, x, y);
        }

        /// <summary>
        /// Each decimal is stored in the Value of a one-element DecimalStruct array, and the native
        /// call takes those arrays in place of bare decimals.
        /// </summary>
        public int CompareCurrency(decimal x, decimal y)
        {
            DecimalStruct[] arrayX = new DecimalStruct[1];
            DecimalStruct[] arrayY = new DecimalStruct[1];
            arrayX[0].Value = x;
            arrayY[0].Value = y;
            return NativeMethods.Instance.ComparerCompareCurrency(this.handle, arrayX, arrayY);
        }

        /// <summary>
        /// Only Ticks (100 ns units since 0001-01-01) are passed, so DateTime.Kind plays no part.
        /// The date, time and date-time variants differ only in which native function gets the
        /// ticks.
        /// </summary>
        public int CompareDate(DateTime x, DateTime y)
        {
            return NativeMethods.Instance.ComparerCompareDate(this.handle, x.Ticks, y.Ticks);
        }

        public int CompareTime(DateTime x, DateTime y)
        {
            return NativeMethods.Instance.ComparerCompareTime(this.handle, x.Ticks, y.Ticks);
        }

        public int CompareDateTime(DateTime x, DateTime y)
        {
            return NativeMethods.Instance.ComparerCompareDateTime(this.handle, x.Ticks, y.Ticks);
        }

        /// <summary>
        /// A negative TimeSpan passes negative ticks, for example -1 second becomes -10,000,000.
        /// </summary>
        public int CompareTimeSpan(TimeSpan x, TimeSpan y)
        {
            return NativeMethods.Instance.ComparerCompareTimeSpan(this.handle, x.Ticks, y.Ticks);
        }

        /// <summary>
        /// Neither array may be null, since Length is read for both before the native call.
        /// </summary>
        public int CompareBinary(byte[] x, byte[] y)
        {
            return NativeMethods.Instance.ComparerCompareBinary(this.handle, x, y, x.Length, y.Length);
        }

        /// <summary>
        /// Each getter maps a CxxComparer to a delegate bound to that instance's method. There are
        /// three DateTime getters, differing only in whether they bind the date, time or date-time
        /// comparison.
        /// </summary>
        internal static readonly ComparerGetter<bool> BoolComparerGetter = new ComparerGetter<bool>((CxxComparer cmp) => new ComparerFunction<bool>(cmp.CompareBoolean));
        internal static readonly ComparerGetter<String> StringComparerGetter = new ComparerGetter<String>((CxxComparer cmp) => new ComparerFunction<String>(cmp.CompareString));
        internal static readonly ComparerGetter<int> IntegerComparerGetter = new ComparerGetter<int>((CxxComparer cmp) => new ComparerFunction<int>(cmp.CompareInteger));
        internal static readonly ComparerGetter<long> LongIntegerComparerGetter = new ComparerGetter<long>((CxxComparer cmp) => new ComparerFunction<long>(cmp.CompareLongInteger));
        internal static readonly ComparerGetter<float> SingleRealComparerGetter = new ComparerGetter<float>((CxxComparer cmp) => new ComparerFunction<float>(cmp.CompareSingleReal));
        internal static readonly ComparerGetter<double> RealComparerGetter = new ComparerGetter<double>((CxxComparer cmp) => new ComparerFunction<double>(cmp.CompareReal));
        internal static readonly ComparerGetter<decimal> CurrencyComparerGetter = new ComparerGetter<decimal>((CxxComparer cmp) => new ComparerFunction<decimal>(cmp.CompareCurrency));
        internal static readonly ComparerGetter<DateTime> DateComparerGetter = new ComparerGetter<DateTime>((CxxComparer cmp) => new ComparerFunction<DateTime>(cmp.CompareDate));
        internal static readonly ComparerGetter<DateTime> TimeComparerGetter = new ComparerGetter<DateTime>((CxxComparer cmp) => new ComparerFunction<DateTime>(cmp.CompareTime));
        internal static readonly ComparerGetter<DateTime> DateTimeComparerGetter = new ComparerGetter<DateTime>((CxxComparer cmp) => new ComparerFunction<DateTime>(cmp.CompareDateTime));
        internal static readonly ComparerGetter<TimeSpan> TimeSpanComparerGetter = new ComparerGetter<TimeSpan>((CxxComparer cmp) => new ComparerFunction<TimeSpan>(cmp.CompareTimeSpan));
    }
}
