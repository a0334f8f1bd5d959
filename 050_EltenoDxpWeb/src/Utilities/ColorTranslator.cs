using System.Drawing;
using System.Text;
using System.Web;

namespace Elteno.Dxp.Web.Utilities
{
    /// <summary>
    /// Utility class for color string conversions.
    /// </summary>
    internal static class ColorTranslator
    {
        private static readonly char[] HexDigits = new char[]
        {
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
        };

        /// <summary>
        /// Converts a color to a string that can be used in JavaScript.
        /// </summary>
        /// <remarks>
        /// This method does not handle alpha.
        /// </remarks>
        /// <param name="color">The color to convert into a JavaScript compatible color string.</param>
        public static string ConvertToJavaScriptColor(Color color)
        {
            // Produces "#RRGGBB" in uppercase; for example R=255, G=128, B=0 gives "#FF8000".
            // Alpha is dropped.
            StringBuilder sb = new StringBuilder();
            sb.Append('#');

            byte[] byteColor = new byte[3] { color.R, color.G, color.B };
            char[] convertedColor = new char[byteColor.Length * 2];
            for (int i = 0; i < byteColor.Length; i++)
            {
                int b = byteColor[i];
                // The high nibble comes first; each byte maps to exactly two characters.
                convertedColor[i * 2] = HexDigits[b >> 4];
                convertedColor[(i * 2) + 1] = HexDigits[b & 0xF];
            }
            sb.Append(new string(convertedColor));

            return sb.ToString();
        }
    }
}
