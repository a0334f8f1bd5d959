using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// Defines the ColumnSearchName class.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Used in ANTLR generated code")]
    internal class ColumnSearchName : IColumnSearchExpression
    {
        /// <summary>
        /// The name within the name object
        /// </summary>
        private readonly string name;

        /// <summary>
        /// The regular expression
        /// </summary>
        private readonly Regex regex;

        /// <summary>
        /// The regular expression string
        /// </summary>
        private readonly string regexString;

        /// <summary>
        /// A flag that indicates if the regex string is a valid regex string
        /// </summary>
        private readonly bool isValidRegex;

        /// <summary>
        /// A flag that indicates if the name is a quoted string
        /// </summary>
        private readonly bool isQuoted;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnSearchName"/> class.
        /// </summary>
        /// <param name="nameInfo">The name.</param>
        internal ColumnSearchName(Pair<string, bool> nameInfo)
        {
            this.name = ColumnSearchExpressionParser.UnescapeQuotes(nameInfo.First);
            // Only the quoted flag changes the pattern. A quoted name matches whole words, and an
            // unquoted name matches word prefixes.
            this.isQuoted = nameInfo.Second;

            try
            {
                this.regexString = ColumnSearchExpressionParser.CreateMatchingRegex(this.name, false, this.isQuoted);
                this.regex = new Regex(this.regexString, RegexOptions.IgnoreCase);
                this.isValidRegex = true;
            }
            catch (System.ArgumentException)
            {
                this.isValidRegex = false;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets the regular expression.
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
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return this.name;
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
        public bool Match<T>(T item, InternalTryGetProperty<T> tryGetProperty)
        {
            string value = null;
            if (tryGetProperty == null)
            {
                // With no property lookup, the item itself must be the column name string. Any
                // non-string item never matches.
                value = item as string;
                if (value == null)
                {
                    return false;
                }

                return this.MatchColumnName(value);
            }
            else
            {
                object columnNameObject;
                // The lookup key is "Name" with a capital N. ColumnSearchComparisonOperator, by
                // contrast, passes lowercased keys.
                if (!tryGetProperty(item, "Name", out columnNameObject))
                {
                    return false;
                }

                value = columnNameObject as string;
                if (value == null)
                {
                    return false;
                }

                return this.MatchColumnName(value);
            }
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
        /// Matches the column name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>True if the name matches.</returns>
        private bool MatchColumnName(string name)
        {
            // A name whose pattern failed to compile matches nothing.
            if (!this.IsValidRegex)
            {
                return false;
            }

            return this.Regex.IsMatch(name);
        }
    }
}
