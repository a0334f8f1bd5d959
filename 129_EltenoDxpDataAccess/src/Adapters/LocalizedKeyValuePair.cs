using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A localized label and its value, as shown to the user in adapter display information
    /// and error details.
    /// </summary>
    [DataAccessApi]
    public struct LocalizedKeyValuePair
    {
        /// <summary>
        /// Creates a pair of the localized <paramref name="key"/> and its <paramref name="value"/>.
        /// </summary>
        public LocalizedKeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Gets the localized label.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Gets the value shown for the label.
        /// </summary>
        public string Value { get; }
    }
}
