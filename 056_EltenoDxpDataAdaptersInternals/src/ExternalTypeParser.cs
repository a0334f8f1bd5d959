using System.Globalization;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    /// <summary>
    /// Parses a type string into a tuple of base type, precision and scale.
    /// </summary>
    /// <example>
    /// Some valid external types are:
    /// <code>
    /// TIMESTAMP WITH TIME ZONE // no meta data
    /// NCHAR(2)                 // precision only
    /// Real (19, 18)            // both precision and scale
    /// </code>
    /// </example>
    internal static class ExternalTypeParser
    {
        #region Methods

        public static (string, int?, int?) Parse(string str)
        {
            // Accepts a name of word characters and spaces, optionally followed by "(precision)"
            // or "(precision, scale)".
            Match match = System.Text.RegularExpressions.Regex.Match(str, @"(?<name>[\w ]+)(\((?<precision>\d+)(,[ ]*(?<scale>\d+))?\))?");

            // Anything that does not match across the whole string is returned unchanged with no
            // precision or scale.
            if (!match.Success || match.Captures[0].Length != str.Length)
            {
                return (str, null, null);
            }

            string name = match.Groups["name"].Value.TrimEnd(' ');
            int? precision = null;
            int? scale = null;
            Group precisionMatch = match.Groups["precision"];
            if (precisionMatch.Success)
            {
                // An all-digit value too large for int makes int.Parse throw an OverflowException.
                precision = int.Parse(precisionMatch.Value, CultureInfo.InvariantCulture);
            }

            Group scaleMatch = match.Groups["scale"];
            if (scaleMatch.Success)
            {
                scale = int.Parse(scaleMatch.Value, CultureInfo.InvariantCulture);
            }

            return (name, precision, scale);
        }
        #endregion
    }
}
