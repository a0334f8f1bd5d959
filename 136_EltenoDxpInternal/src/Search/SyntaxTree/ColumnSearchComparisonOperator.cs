using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// Defines the ColumnSearchComparisonOperator class.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Used in ANTLR generated code")]
    internal class ColumnSearchComparisonOperator : IColumnSearchExpression
    {
        /// <summary>
        /// The operator
        /// </summary>
        private readonly ColumnSearchComparisonOperatorType op;

        /// <summary>
        /// The property in the operator
        /// </summary>
        private readonly string property;

        /// <summary>
        /// The property in the operator converted to lower case
        /// </summary>
        private readonly string propertyLowerInvariant;

        /// <summary>
        /// The value in the operator
        /// </summary>
        private readonly string value;

        /// <summary>
        /// The regex
        /// </summary>
        private readonly Regex regex;

        /// <summary>
        /// The regex string
        /// </summary>
        private readonly string regexString;

        /// <summary>
        /// A flag that indicates if the regex string is a valid regex string
        /// </summary>
        private readonly bool isValidRegex;

        /// <summary>
        /// A flag that indicates if the value is (ignoring case) the word "null"
        /// </summary>
        private readonly bool isValueNull;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnSearchComparisonOperator"/> class.
        /// </summary>
        /// <param name="op">The operator.</param>
        /// <param name="property">The property in the operator.</param>
        /// <param name="value">The value in the operator.</param>
        internal ColumnSearchComparisonOperator(string op, Pair<string, bool> property, Pair<string, bool> value)
        {
            // Starts true so that the flag holds unless the raw value turns out not to be "null";
            // it is cleared further down, after the regex is built.
            this.isValueNull = true;

            // An op string outside these four cases leaves the operator at the enum's default
            // value, and no exception is thrown.
            switch (op)
            {
                case ":":
                    this.op = ColumnSearchComparisonOperatorType.Contains;
                    break;

                case "::":
                    this.op = ColumnSearchComparisonOperatorType.ExactMatch;
                    break;

                case ":>":
                    this.op = ColumnSearchComparisonOperatorType.GreaterThanOrEqual;
                    break;

                case ":<":
                    this.op = ColumnSearchComparisonOperatorType.LessThanOrEqual;
                    break;
            }

            this.property = ColumnSearchExpressionParser.UnescapeQuotes(property.First);
            this.propertyLowerInvariant = this.property.ToLowerInvariant();
            this.value = ColumnSearchExpressionParser.UnescapeQuotes(value.First);
            try
            {
                // Only "::" gets an anchored, fully escaped pattern. ":" gets wildcard and
                // word-boundary handling. The ":>" and ":<" operators also get the wildcard form,
                // although they compare values rather than match them.
                this.regexString = ColumnSearchExpressionParser.CreateMatchingRegex(this.value, this.op == ColumnSearchComparisonOperatorType.ExactMatch, false);
                this.regex = new Regex(this.regexString, RegexOptions.IgnoreCase);
                this.isValidRegex = true;
            }
            catch (System.ArgumentException)
            {
                this.isValidRegex = false;
            }

            // The value stays the unescaped text that the regex above was built from. Value,
            // ToString and the numeric and ordinal comparisons all see this text.
            // The comparison ignores case, so "NULL", "Null" and "null" all set IsValueNull.
            if (!this.value.Equals("null", System.StringComparison.InvariantCultureIgnoreCase))
            {
                this.isValueNull = false;
            }
        }

        /// <summary>
        /// Gets the regex.
        /// </summary>
        public Regex Regex
        {
            get
            {
                return this.regex;
            }
        }

        /// <summary>
        /// Gets the regular expression string.
        /// </summary>
        public string RegexString
        {
            get
            {
                return this.regexString;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a valid regular expression.
        /// </summary>
        public bool IsValidRegex
        {
            get
            {
                return this.isValidRegex;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is the word "null". The word is assumed to be case insensitive.
        /// </summary>
        public bool IsValueNull
        {
            get
            {
                return this.isValueNull;
            }
        }

        /// <summary>
        /// Gets the operator.
        /// </summary>
        public ColumnSearchComparisonOperatorType Operator
        {
            get
            {
                return this.op;
            }
        }

        /// <summary>
        /// Gets the property in the operator.
        /// </summary>
        public string Property
        {
            get
            {
                return this.property;
            }
        }

        /// <summary>
        /// Gets the property in the operator converted to lower case.
        /// </summary>
        public string PropertyLowerInvariant
        {
            get
            {
                return this.propertyLowerInvariant;
            }
        }

        /// <summary>
        /// Gets the value in the operator.
        /// </summary>
        public string Value
        {
            get
            {
                return this.value;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return "(" + this.property.ToString() + ") " + this.op.ToString() + " (" + this.value.ToString() + ")";
        }

        /// <summary>
        /// Calls the supplied callback on the supplied item for every term in this expression to determine whether it matches the expression.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item">The item to match.</param>
        /// <param name="tryGetProperty">The callback to call to get the property.</param>
        /// <returns>
        /// <c>true</c> if the item matches the expression; otherwise, <c>false</c>.
        /// </returns>
        public bool Match<T>(T item, [InstantHandle] InternalTryGetProperty<T> tryGetProperty)
        {
            if (this.Operator.Equals(ColumnSearchComparisonOperatorType.Contains) || this.Operator.Equals(ColumnSearchComparisonOperatorType.ExactMatch))
            {
                return this.MatchPropertyEquals(item, tryGetProperty);
            }

            return this.MatchPropertyWithComparison(item, tryGetProperty);
        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public void Accept(IColumnSearchVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="visitor">The visitor.</param>
        public T Accept<T>(IColumnSearchVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Matches with objects that have the property being compared, and compares using relational operators.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item">The item to match.</param>
        /// <param name="tryGetProperty">The callback to call to get the property.</param>
        /// <returns>
        /// <c>true</c> if the item matches the expression; otherwise, <c>false</c>.
        /// </returns>
        private bool MatchPropertyWithComparison<T>(T item, InternalTryGetProperty<T> tryGetProperty)
        {
            // A relational comparison against the word "null" never matches, whatever the property
            // holds.
            if (IsValueNull)
            {
                return false;
            }

            if (tryGetProperty == null)
            {
                return false;
            }

            var key = PropertyLowerInvariant;
            object propertyValue = null;
            if (!tryGetProperty(item, key, out propertyValue))
            {
                return false;
            }

            if (propertyValue == null)
            {
                return false;
            }

            // The relational path only treats boxed int, long and double as numbers. Other numeric
            // types such as float or decimal fall through to the string comparison below.
            if (propertyValue is int || propertyValue is long || propertyValue is double)
            {
                return NumericalComparison(propertyValue);
            }
            else if (Operator.Equals(ColumnSearchComparisonOperatorType.GreaterThanOrEqual))
            {
                // Only the property text is lowered here. Value is compared as typed, so a search
                // value containing uppercase letters orders differently from its lowercase form.
                return string.Compare(propertyValue.ToString().ToLowerInvariant(), Value, System.StringComparison.InvariantCulture) >= 0;
            }
            else
            {
                return string.Compare(propertyValue.ToString().ToLowerInvariant(), Value, System.StringComparison.InvariantCulture) <= 0;
            }
        }

        /// <summary>
        /// Matches wiuth objects that have the property being compared, and compares exactly.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item">The item to match.</param>
        /// <param name="tryGetProperty">The callback to call to get the property.</param>
        /// <returns>
        /// <c>true</c> if the item matches the expression; otherwise, <c>false</c>.
        /// </returns>
        private bool MatchPropertyEquals<T>(T item, InternalTryGetProperty<T> tryGetProperty)
        {
            // When no property lookup exists, only a "null" value matches, meaning "the property
            // is absent".
            if (tryGetProperty == null)
            {
                return this.IsValueNull;
            }

            var key = PropertyLowerInvariant;
            object propertyValue = null;
            // A property the item does not have never matches, even for "null". Only a present
            // property whose value is null or an empty list matches "null".
            if (!tryGetProperty(item, key, out propertyValue))
            {
                return false;
            }

            if (!IsValidRegex)
            {
                return false;
            }

            var regex = this.Regex;

            // A list matches if any non-null element's text matches the regex. For example, "a:x"
            // matches a list holding "y" and "x".
            if (propertyValue is System.Collections.Generic.IList<object> list)
            {
                if (IsValueNull && list.Count == 0)
                {
                    return true;
                }

                foreach (var v in list)
                {
                    if (v == null)
                    {
                        continue;
                    }

                    if (regex.IsMatch(v.ToString()))
                    {
                        return true;
                    }
                }

                return false;
            }
            else if (propertyValue is int || propertyValue is long || propertyValue is double)
            {
                // Numbers are compared for equality even under ":" (contains). So "size:12"
                // matches 12 but not 123.
                return NumericalComparison(propertyValue);
            }
            else if (propertyValue == null)
            {
                return this.IsValueNull;
            }
            else
            {
                return regex.IsMatch(propertyValue.ToString());
            }
        }

        /// <summary>
        /// Determines whether the value in the operator is equal to the supplied property using relation operators.
        /// </summary>
        /// <param name="propertyValue">The property value.</param>
        /// <returns>
        /// <c>true</c> if the value in the operator is equal to the supplied property; otherwise, <c>false</c>.
        /// </returns>
        private bool NumericalComparison(object propertyValue)
        {
            // The value is tried as int, then long, then double, all with invariant culture. Each
            // parse still ends in a double comparison. A value that parses as none of these, such
            // as "abc", never matches a numeric property.
            if (int.TryParse(this.Value, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out var x))
            {
                return this.DoubleComparison(System.Convert.ToDouble(propertyValue, System.Globalization.NumberFormatInfo.InvariantInfo), x);
            }

            if (long.TryParse(this.Value, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out var y))
            {
                return this.DoubleComparison(System.Convert.ToDouble(propertyValue, System.Globalization.NumberFormatInfo.InvariantInfo), y);
            }

            return double.TryParse(this.Value, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out var z) && this.DoubleComparison(System.Convert.ToDouble(propertyValue, System.Globalization.NumberFormatInfo.InvariantInfo), z);
        }

        /// <summary>
        /// Determines whether the value in the operator is equal to the supplied property using relation operators.
        /// </summary>
        /// <param name="propertyValue">The property value.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// <c>true</c> if the value in the operator is equal to the supplied property; otherwise, <c>false</c>.
        /// </returns>
        private bool DoubleComparison(double propertyValue, double value)
        {
            if (this.Operator.Equals(ColumnSearchComparisonOperatorType.GreaterThanOrEqual))
            {
                return propertyValue >= value;
            }
            else if (this.Operator.Equals(ColumnSearchComparisonOperatorType.Contains) || this.Operator.Equals(ColumnSearchComparisonOperatorType.ExactMatch))
            {
                return propertyValue == value;
            }
            else
            {
                return propertyValue <= value;
            }
        }
    }
}
