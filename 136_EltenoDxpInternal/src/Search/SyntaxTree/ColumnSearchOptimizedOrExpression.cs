using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// Defines the ColumnSearchOptimizedOrExpression class.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Used in ANTLR generated code")]
    internal class ColumnSearchOptimizedOrExpression : IColumnSearchExpression
    {
        /// <summary>
        /// The property name
        /// </summary>
        private readonly string propertyName;

        /// <summary>
        /// True if the expression should match null
        /// </summary>
        private readonly bool matchNull;

        /// <summary>
        /// The collection of property values
        /// </summary>
        private readonly HashSet<string> propertyValues = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnSearchOptimizedOrExpression"/> class.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="matchNull">True if the expression should match null.</param>
        /// <param name="values">The collection of values.</param>
        public ColumnSearchOptimizedOrExpression(string propertyName, bool matchNull, IEnumerable<string> values)
        {
            this.propertyName = propertyName;
            this.matchNull = matchNull;
            // Duplicate values collapse into a single entry in the set.
            this.propertyValues.AddRange(values);
        }

        /// <summary>
        /// Gets a value indicating whether this instance matches null.
        /// </summary>
        public bool MatchNull
        {
            get
            {
                return this.matchNull;
            }
        }

        /// <summary>
        /// Gets the collection of property values
        /// </summary>
        public HashSet<string> PropertyValues
        {
            get
            {
                return this.propertyValues;
            }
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
            // Without a property lookup, nothing matches, not even when MatchNull is set.
            if (tryGetProperty == null)
            {
                return false;
            }

            object value = null;
            // An absent property, a null value, an empty sequence and empty text are all treated
            // as null.
            if (!tryGetProperty(item, this.propertyName, out value))
            {
                return this.MatchNull;
            }

            if (value == null)
            {
                return this.MatchNull;
            }

            // A sequence of strings matches if any element is in the set. Null elements are passed
            // to the set lookup as they are.
            var enumerableValue = value as IEnumerable<string>;
            if (enumerableValue != null)
            {
                if (!enumerableValue.Any())
                {
                    return this.MatchNull;
                }

                return enumerableValue.Any(this.Match);
            }

            // Any other value is matched by its ToString text.
            var propertyName = value.ToString();
            if (string.IsNullOrEmpty(propertyName))
            {
                return this.MatchNull;
            }

            return this.Match(propertyName);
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
        /// Matches the value against the collection of property values.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>True if a match is found.</returns>
        private bool Match(string name)
        {
            return this.propertyValues.Contains(name);
        }
    }
}
