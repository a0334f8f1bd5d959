using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// Defines the ColumnSearchNotExpression class.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Used in ANTLR generated code")]
    internal class ColumnSearchNotExpression : IColumnSearchExpression
    {
        /// <summary>
        /// The expression inside "NOT"
        /// </summary>
        private readonly IColumnSearchExpression expression;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnSearchNotExpression"/> class.
        /// </summary>
        /// <param name="expression">The expression inside "NOT".</param>
        internal ColumnSearchNotExpression(IColumnSearchExpression expression)
        {
            this.expression = expression;
        }

        /// <summary>
        /// Gets the expression inside "NOT".
        /// </summary>
        public IColumnSearchExpression Expression
        {
            get
            {
                return this.expression;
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
            return "NOT (" + this.expression.ToString() + ")";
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
            // This is plain negation. Any case where the inner expression returns false, including
            // a missing property or an invalid regex, becomes a match.
            var result = this.Expression.Match(item, tryGetProperty);
            return !result;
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
    }
}
