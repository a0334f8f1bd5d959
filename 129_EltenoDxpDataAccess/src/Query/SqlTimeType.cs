/*
 * Marks the SQL TIME data type: TypeName returns "TIME", and visitors reach it through the Visit
 * overload for this exact class.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Time type
    /// </summary>
    [DataAccessApi]
    public class SqlTimeType : SqlDataType
    {

        #region Constructors

        /// <summary>
        /// The parameterless internal constructor holds no state, so every instance reads the same
        /// type name.
        /// </summary>
        internal SqlTimeType()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the sql-name of this type
        /// </summary>
        public override string TypeName => "TIME";
        #endregion

        #region Visitor methods
        /// <inheritdoc />
        protected override void AcceptCore(SqlQueryVisitor visitor) => visitor.Visit(this);
        /// <inheritdoc />
        protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor) => visitor.Visit(this);
        #endregion
    }
}
