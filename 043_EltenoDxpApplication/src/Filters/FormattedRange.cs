/*
 * An immutable pair of formatted low and high strings. The range is valid only when both strings
 * are non-null, and empty strings still count as valid. For example, new FormattedRange("1", null)
 * prints as "FormattedRange [(Invalid)]".
 */
using System.ComponentModel;

namespace Elteno.Dxp.Application.Filters
{
    [ImmutableObject(true)]
    internal struct FormattedRange
    {
        private readonly string high;
        private readonly string low;

        public FormattedRange(string low, string high)
        {
            this.low = low;
            this.high = high;
        }
        public string High
        {
            get { return high; }
        }

        public bool IsValidRange
        {
            get { return low != null && high != null; }
        }

        public string Low
        {
            get { return low; }
        }

        public override string ToString()
        {
            return "FormattedRange [" + (IsValidRange ? ("Low=" + low + ", High=" + high + "]") : "(Invalid)]");
        }
    }
}
