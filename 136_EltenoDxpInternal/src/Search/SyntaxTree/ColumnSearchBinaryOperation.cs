/*
 * A node of the column search syntax tree that joins two subexpressions with AND or OR. Match
 * evaluates the two subexpressions against an item and stops early once the result is known,
 * ToString prints the node with both operands in parentheses, and the Accept overloads hand the
 * node to a visitor.
 */
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// Two search expressions joined by AND or OR.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Used in ANTLR generated code")]
    internal class ColumnSearchBinaryOperation : IColumnSearchExpression
    {
        /// <summary>
        /// Set once in the constructor from the parser's text and never changed afterwards.
        /// </summary>
        private readonly ColumnSearchBinaryOperationType op;

        private readonly IColumnSearchExpression first;

        private readonly IColumnSearchExpression second;

        /// <summary>
        /// The tree parsers pass "OR" or "AND" as <paramref name="op"/>.
        /// </summary>
        internal ColumnSearchBinaryOperation(string op, IColumnSearchExpression first, IColumnSearchExpression second)
        {
            // Only "OR", in any letter case, gives Or; "AND", null or any other text gives And.
            this.op = "OR".Equals(op, System.StringComparison.OrdinalIgnoreCase) ? ColumnSearchBinaryOperationType.Or : ColumnSearchBinaryOperationType.And;
            this.first = first;
            this.second = second;
        }

        public ColumnSearchBinaryOperationType Operator
        {
            get
            {
                return this.op;
            }
        }

        public IColumnSearchExpression First
        {
            get
            {
                return this.first;
            }
        }

        public IColumnSearchExpression Second
        {
            get
            {
                return this.second;
            }
        }

        public override string ToString()
        {
            // Both operands are always wrapped, so nested operations print unambiguously: an Or of
            // a and b gives "(a) OR (b)".
            return "(" + this.first.ToString() + ") " + this.op.ToString().ToUpperInvariant() + " (" + this.second.ToString() + ")";
        }

        public bool Match<T>(T item, InternalTryGetProperty<T> tryGetProperty)
        {
            // The second operand is evaluated only when the first has not already decided the
            // result.
            if (this.op == ColumnSearchBinaryOperationType.Or)
            {
                return this.first.Match(item, tryGetProperty) || this.second.Match(item, tryGetProperty);
            }

            return this.first.Match(item, tryGetProperty) && this.second.Match(item, tryGetProperty);
        }

        public void Accept(IColumnSearchVisitor visitor)
        {
            // Overload resolution picks the visitor's Visit for this node type, and the generic
            // overload below does the same.
            visitor.Visit(this);
        }

        public T Accept<T>(IColumnSearchVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
