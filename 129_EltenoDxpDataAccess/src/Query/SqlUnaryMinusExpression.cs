using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Represents the unary minus operator used to invert the arithmetic sign of an expression.
    /// </summary>
    [DataAccessApi]
    public class SqlUnaryMinusExpression : SqlUnaryExpression
    {
    
        #region Constructors
        /// <summary>
        /// The sign inversion is given by the node type alone; all data and comparison come from
        /// SqlUnaryExpression.
        /// </summary>
        internal SqlUnaryMinusExpression(SqlExpression expression, DataValueType expectedType)
            : base(expression, expectedType)
        {
        }
        #endregion

        #region Visitor methods
        /// <inheritdoc />
        protected override void AcceptCore(SqlQueryVisitor visitor) => visitor.Visit(this);
        /// <inheritdoc />
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor) => visitor.Visit(this);
        #endregion
    }
}
