/*
 * A numeric literal with an optional unit that evaluates as double, float, int or long, scaling em
 * values by the em size the environment supplies.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Styles
{
    [ImmutableObject(true)]
    internal sealed class NumberExpression : StyleExpression
    {
        readonly string unit;
        readonly double literalValue;

        public NumberExpression(string numberText, string unit)
        {
            this.unit = unit;
            // Parsed with the invariant culture and NumberStyles.Number, so the decimal separator
            // is always a dot and exponent notation such as 1e3 is rejected with a
            // FormatException.
            this.literalValue = Double.Parse(numberText, NumberStyles.Number, Localization.InvariantCulture);
        }

        public NumberExpression(double value)
        {
            this.unit = string.Empty;
            this.literalValue = value;
        }

        public bool IsEmUnit
        {
            // The unit comparison ignores case, so em and EM both count.
            get { return unit.ToUpperInvariant().EqualsOrdinal("EM"); }
        }
        
        public override bool TryGetValue<T>(StyleExpressionEnvironment environment, out object value)
        {
            value = null;

            double medium = literalValue;
            if (IsEmUnit)
            {
                // Example: 1.5em with an em length of 16 pixels gives 24.
                medium *= environment.LengthOfEmInPixels;
            }

            if (typeof(T) == typeof(double))
            {
                value = medium;
            }
            else if (typeof(T) == typeof(float))
            {
                value = (float)medium;
            }
            else if (typeof(T) == typeof(int))
            {
                // Integer casts truncate toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
                value = (int)medium;
            }
            else if (typeof(T) == typeof(long))
            {
                value = (long)medium;
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
