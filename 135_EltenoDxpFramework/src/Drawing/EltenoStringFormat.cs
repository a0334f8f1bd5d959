/*
 * Sets up single-line string formats: wrapping is turned off and trimming is set to word, and
 * CreateEltenoEllipsedText returns a new format with these settings.
 */
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;

namespace Elteno.Dxp.Framework.Drawing
{
    internal static class EltenoStringFormat
    {
        public static void SetEltenoEllipsedFlags(this SfStringFormat stringFormat)
        {
            // Plain assignment replaces any flags already on the format rather than adding to
            // them.
            stringFormat.FormatFlags = SfStringFormatFlags.NoWrap;
            stringFormat.Trimming = SfStringTrimming.Word;
        }

        public static SfStringFormat CreateEltenoEllipsedText()
        {
            SfStringFormat result = new SfStringFormat();
            SetEltenoEllipsedFlags(result);
            return result;
        }
    }
}
