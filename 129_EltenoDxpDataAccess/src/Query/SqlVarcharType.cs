/*
 * Marks the SQL VARCHAR data type: TypeName returns "VARCHAR", and visitors reach it through the
 * Visit overload for this exact class.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Represents an VARCHAR type.
    /// </summary>
    [DataAccessApi]
    public class SqlVarcharType : SqlDataType
    {

        #region Constructors
        /// <summary>
        /// The internal constructor holds no state, so two instances differ only by reference.
        /// </summary>
        internal SqlVarcharType()
        {
        }
        #endregion

        #region Properties
        /// <inheritdoc />
        public override string TypeName => "VARCHAR";
        #endregion

        #region Visitor methods
        /// <inheritdoc />
        protected override void AcceptCore(SqlQueryVisitor visitor) => visitor.Visit(this);
        /// <inheritdoc />
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor) => visitor.Visit(this);
        #endregion
    }
}
