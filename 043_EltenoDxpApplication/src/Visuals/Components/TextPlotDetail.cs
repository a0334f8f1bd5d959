using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Plot detail that represents text
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class TextPlotDetail : IPlotDetail
    {
        private readonly string name;
        private readonly string value;
        private readonly int maxStringLength;

        /// <summary>
        /// The default maximum character length of a column's value being displayed.
        /// </summary>
        public const int DefaultMaxStringLength = 100;

        /// <summary>
        /// The maximum character length of an InfoTip's names and values.
        /// </summary>
        public const int LongMaxStringLength = 300;
        
        /// <summary>
        /// Creates a new <see cref="TextPlotDetail"/> with the supplied name and value.
        /// </summary>
        /// <param name="name">The text to display as the name</param>
        /// <param name="value">The text to display as the value</param>
        /// <param name="maxStringLength">The maximum length to use.</param>
        public TextPlotDetail(string name, string value, int maxStringLength = DefaultMaxStringLength)
        {
            // A zero limit is accepted; then every non-empty text becomes just "...".
            Robustness.ValidateArgumentNotNegative("maxStringLength", maxStringLength);
            this.name = name;
            this.value = value;
            this.maxStringLength = maxStringLength;
        }

        /// <summary>
        /// Creates a new <see cref="TextPlotDetail"/> with the supplied text.
        /// </summary>
        /// <param name="value">The text to display as the value</param>
        /// <param name="maxStringLength">The maximum length to use.</param>
        public TextPlotDetail(string value, int maxStringLength = DefaultMaxStringLength)
            : this(string.Empty, value, maxStringLength)
        {
        }

        /// <summary>
        /// The text to display as the name (or null)
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// The text to display as the value
        /// </summary>
        public string Value { get { return value; } }

        /// <summary>
        /// The maximum length for names and values in this instance.
        /// </summary>
        public int MaxStringLength { get { return maxStringLength; } }

        /// <summary>
        /// Formats the name/value pair for display
        /// </summary>
        public string FormatForDisplay()
        {
            // With no name only the value is shown, so there is no dangling separator.
            if (string.IsNullOrEmpty(Name))
            {
                return Localization.Format("{0}", TruncateString(Value));
            }

            return Localization.Format(Resources.FormatPairWithColonSeparator, TruncateString(Name), TruncateString(Value));
        }

        private string TruncateString(string text)
        {
            return TruncateString(text, maxStringLength);
        }

        /// <summary>
        /// A text shorter than the limit is returned unchanged. One exactly at the limit still gets
        /// "..." appended: with a limit of 3, "abc" becomes "abc...". A null text throws here.
        /// </summary>
        internal static string TruncateString(string text, int maxNumberOfCharacters = 100)
        {
            if (text.Length < maxNumberOfCharacters)
            {
                return text;
            }

            return text.Substring(0, maxNumberOfCharacters) + "...";
        }

        /// <summary>
        /// Returns true if the object is a detail instance with equal values
        /// </summary>
        public override bool Equals(object obj)
        {
            TextPlotDetail detail = obj as TextPlotDetail;
            return detail != null
                && this.Name == detail.Name 
                && this.Value == detail.Value
                && this.MaxStringLength == detail.MaxStringLength;
        }

        /// <summary>
        /// Represent this detail as a hash code
        /// </summary>
        public override int GetHashCode()
        {
            // Only value feeds the hash. That agrees with Equals, which also compares value, but a
            // null value throws here.
            return value.GetHashCode();
        }
    }
}
