/*
 * Holds one WHEN ... THEN pair: a condition expression and the result expression tied to it.
 * Ordering against another node compares full type names first and then the conditions. The
 * results are compared only when the conditions are equal.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// When ... then ...
    /// </summary>
    [DataAccessApi]
    public class SqlWhenClause : SqlTreeNode
    {

        #region Constructors
        /// <summary>
        /// Both expressions are stored as given, with no null check.
        /// </summary>
        internal SqlWhenClause(SqlExpression condition, SqlExpression result)
        {
            this.Condition = condition;
            this.Result = result;
        }
        #endregion

        #region Properties
        /// <summary>
        /// When ... [condition] ... 
        /// </summary>
        public SqlExpression Condition { get; }

        /// <summary>
        /// When ... then ... [result].
        /// </summary>
        public SqlExpression Result { get; }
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
            // Differing full type names settle the order before any cast is tried.
            int lexicalOrder = this.LexicalCompareTypeWith(right);
            return lexicalOrder != 0 ? lexicalOrder : this.StructuralCompareToImpl((SqlWhenClause)right);
        }

        private int StructuralCompareToImpl(SqlWhenClause right)
        {
            // The condition outranks the result. Two pairs with different conditions are ordered
            // by condition even if their results are equal or ordered the other way.
            int conditionOrder = this.Condition.StructuralCompareTo(right.Condition);
            return conditionOrder != 0 ? conditionOrder : this.Result.StructuralCompareTo(right.Result);
        }
        #endregion
        #endregion
    }
}
