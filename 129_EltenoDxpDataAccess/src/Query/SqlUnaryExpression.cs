using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Provides a base implementation of an SQL expression that takes one child expression.
    /// </summary>
    [DataAccessApi]
    public abstract class SqlUnaryExpression : SqlExpression
    {
        #region Constructors

        /// <summary>
        /// Creates an instance of this class using
        /// <paramref name="expression"/>
        /// as a child expression.
        /// </summary>
        /// <param name="expression">Child expression</param>
        /// <param name="expectedType">Expected type of the expression</param>
        protected SqlUnaryExpression(SqlExpression expression, DataValueType expectedType)
            : base(expectedType)
        {
            // The child is stored as given; this constructor does not check it for null.
            this.Expression = expression;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the child expression of this unary expression.
        /// </summary>
        public SqlExpression Expression { get; }
        #endregion

        #region SerializationCompare helper methods
        /// <summary>
        ///  Compares content to another object
        /// </summary>
        /// <param name="right">Object to compare to</param>
        /// <returns>Serialization-order</returns>
        protected override int StructuralCompareToCore(SqlTreeNode right)
        {
            // Comparing type names first keeps different unary operators apart even when they wrap
            // the same child expression.
            int lexicalOrder = this.LexicalCompareTypeWith(right);
            return lexicalOrder != 0 ? lexicalOrder : this.StructuralCompareToImpl((SqlUnaryExpression)right);
        }

        private int StructuralCompareToImpl(SqlUnaryExpression right)
        {
            // Base expression properties are compared before the child, so the child is only
            // walked on a tie.
            int expressionOrder = this.BaseStructuralCompareExpressions(right);
            return expressionOrder != 0 ? expressionOrder : this.Expression.StructuralCompareTo(right.Expression);
        }
        #endregion
    }
}
