/*
 * Turns a #rgb or #rrggbb literal into an opaque colour once, at construction, and hands that
 * colour out as a ColorInfo or wrapped in a Paint.
 */
using System.ComponentModel;
using System.Globalization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System.Web;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Styles
{
    [ImmutableObject(true)]
    internal sealed class HexColorExpression : StyleExpression
    {
        readonly ColorInfo? color;

        public HexColorExpression(string hexDigits)
        {
            color = null;

            // Text without the # prefix, or with other than three or six digits after it, leaves
            // color null, so TryGetValue returns false instead of throwing.
            if (!hexDigits.StartsWithOrdinal("#") || (hexDigits.Length != 4 && hexDigits.Length != 7))
            {
                return;
            }

            hexDigits = hexDigits.Substring(1);
            if (hexDigits.Length == 3)
            {
                // The short form doubles each digit, so f80 becomes ff8800.
                hexDigits = string.Empty + hexDigits[0] + hexDigits[0] + hexDigits[1] + hexDigits[1] + hexDigits[2] + hexDigits[2];
            }

            if (hexDigits.Length == 6 && uint.TryParse(hexDigits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var parsedDigits))
            {
                // The alpha byte is forced to FF, making the colour fully opaque; unchecked
                // permits casting the mask, which exceeds int.MaxValue.
                color = new ColorInfo((int)parsedDigits | unchecked((int)0xFF000000));
            }
        }

        public override bool TryGetValue<T>(StyleExpressionEnvironment environment, out object value)
        {
            if (typeof(T) == typeof(ColorInfo) && color != null)
            {
                value = color.Value;
                return true;
            }

            if (typeof(T) == typeof(Paint) && color != null)
            {
                value = new Paint(color.Value);
                return true;
            }

            value = null;
            return false;
        }
    }
}
