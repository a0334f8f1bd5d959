using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Represents a where clause in a SQL select expression.
    /// </summary>
    [DataAccessApi]
    public sealed class SqlWhereClause : SqlTreeNode
    {

        #region Constructors
        internal SqlWhereClause(SqlExpression expression)
        {
            this.Expression = expression;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the boolean expression for this where clause.
        /// </summary>
        public SqlExpression Expression { get; }
        #endregion

        #region Visitor methods
        /// <inheritdoc />
        protected override void AcceptCore(SqlQueryVisitor visitor) => visitor.Visit(this);
        /// <inheritdoc />
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor) => visitor.Visit(this);
        #endregion

        #region Helper methods
        #region SerializationCompare helper methods
        /// <summary>
        ///  Compares content to another object
        /// </summary>
        /// <param name="right">Object to compare to</param>
        /// <returns>Serialization-order</returns>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            // Type names are compared first, so the cast below only runs for two where clauses.
            int lexicalOrder = this.LexicalCompareTypeWith(right);
            return lexicalOrder != 0 ? lexicalOrder : this.StructuralCompareToImpl((SqlWhereClause)right);
        }

        /// <summary>
        /// The order of two where clauses is that of their filter expressions.
        /// </summary>
        private int StructuralCompareToImpl(SqlWhereClause right) => this.Expression.StructuralCompareTo(right.Expression);
        #endregion
        #endregion
    }
}
