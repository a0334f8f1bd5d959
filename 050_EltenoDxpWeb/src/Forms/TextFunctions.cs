/*
 * Helpers for building text: EllipsisTrim shortens a string and marks the cut with " ...", and
 * Escape backslash-escapes a string so it can sit inside a quoted script literal. Both reject null
 * input through Robustness.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Forms
{
    [DoNotUseOutsideAssembly]
    internal static class TextFunctions
    {
        public static string EllipsisTrim(string str, int max)
        {
            Robustness.ValidateArgumentNotNull("str", str);

            // A string longer than max is cut to max characters and gets " ..." appended, so
            // "abcdef" with max 3 becomes "abc ..." and the result can be up to four characters
            // longer than max.
            if (str.Length > max)
            {
                str = str.Remove(max);
                str += " ...";
            }

            return str;
        }

        public static string Escape(string str)
        {
            Robustness.ValidateArgumentNotNull("str", str);

            // Backslashes are doubled first, so the backslashes added by the later replacements
            // are not doubled again; for example a'b becomes a\'b.
            str = str.Replace("\\", "\\\\");
            str = str.Replace("\"", "\\\"");
            str = str.Replace("'", "\\'");
            str = str.Replace("\n", "\\n");
            str = str.Replace("\r", "\\r");

            // Everything from the first NUL character onward is dropped.
            int index = str.IndexOf('\0');
            if (index != -1)
            {
                str = str.Substring(0, index);
            }

            return str;
        }
    }
}
