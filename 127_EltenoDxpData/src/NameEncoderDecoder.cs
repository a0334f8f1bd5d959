using System.Globalization;
using System.Text;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Encodes column names into plain identifiers (letters, digits and underscores, not starting
    /// with a digit) for engines that only take such names (name mangling of data functions and
    /// imports), and decodes them back. <see cref="Decode"/> is the inverse of <see cref="Encode"/>.
    /// </summary>
    internal static class NameEncoderDecoder
    {
        /// <summary>
        /// Keeps ASCII letters and digits; every other character, an underscore and a leading
        /// digit become "_" followed by four hexadecimal digits of the character. For example,
        /// "Unit price" becomes "Unit_0020price".
        /// </summary>
        public static string Encode(string name)
        {
            var builder = new StringBuilder(name.Length);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                bool plain = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9' && i > 0);
                if (plain)
                {
                    builder.Append(c);
                }
                else
                {
                    builder.Append('_').Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Turns each "_" followed by four hexadecimal digits back into its character; everything
        /// else is kept, so a name that was never encoded comes back unchanged.
        /// </summary>
        public static string Decode(string name)
        {
            var builder = new StringBuilder(name.Length);
            for (int i = 0; i < name.Length; i++)
            {
                int code;
                if (name[i] == '_' && i + 4 < name.Length && int.TryParse(name.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                {
                    builder.Append((char)code);
                    i += 4;
                }
                else
                {
                    builder.Append(name[i]);
                }
            }
            return builder.ToString();
        }
    }
}
