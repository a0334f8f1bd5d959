/*
 * Wraps a native formatter handle and turns numbers into strings through it. The overload follows
 * the argument's static type: Format(3) uses the int function, Format(3L) the long one,
 * Format(3.0) the double one and Format(3f) the float one.
 */
using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
    internal sealed class CxxFormatter
    {
        private readonly FormatterHandle formatterHandle;

        public CxxFormatter(FormatterHandle formatterHandle)
        {
            this.formatterHandle = formatterHandle;
        }

        internal FormatterHandle Handle { get { return this.formatterHandle; } }

        internal string Format(int value)
        {
            return NativeMethods.Instance.FormatterFormatInt(this.Handle, value);
        }

        internal string Format(long value)
        {
            return NativeMethods.Instance.FormatterFormatLong(this.Handle, value);
        }

        internal string Format(double value)
        {
            return NativeMethods.Instance.FormatterFormatDouble(this.Handle, value);
        }

        internal string Format(float value)
        {
            return NativeMethods.Instance.FormatterFormatFloat(this.Handle, value);
        }
    }
}
