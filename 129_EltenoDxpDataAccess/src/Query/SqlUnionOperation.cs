using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Represents a set union operation.
    /// </summary>
    [DataAccessApi]
    public class SqlUnionOperation : SqlBinaryTableReference
    {

        #region Constructors

        /// <summary>
        /// The corresponding specification may be null, and the comparison below allows for that.
        /// </summary>
        internal SqlUnionOperation(SqlTableReference left, SqlTableReference right, bool distinct, SqlCorrespondingOnSpecification correspondingSpec)
            : base(left, right)
        {
            this.Distinct = distinct;
            this.CorrespondingSpecification = correspondingSpec;
        }
        
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating if the result should only contain distinct rows.
        /// </summary>
        public bool Distinct { get; }

        /// <summary>
        /// Specifies a set of columns that should be used to determine the overlap between the two tables. The result will be built only from these columns.
        /// </summary>
        public SqlCorrespondingOnSpecification CorrespondingSpecification { get; }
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
            int lexicalOrder = this.LexicalCompareTypeWith(right);
            return lexicalOrder != 0 ? lexicalOrder : this.StructuralCompareToImpl((SqlUnionOperation)right);
        }

        private int StructuralCompareToImpl(SqlUnionOperation right)
        {
            // Distinct is compared first; false sorts before true.
            int distinctCompare = this.Distinct.CompareTo(right.Distinct);
            if (distinctCompare != 0)
            {
                return distinctCompare;
            }

            // A missing corresponding specification sorts before a present one; when both are
            // missing, comparison falls through to the operands.
            if (this.CorrespondingSpecification == null)
            {
                if (right.CorrespondingSpecification != null)
                {
                    return -1;
                }
            }
            else
            {
                if (right.CorrespondingSpecification == null)
                {
                    return 1;
                }
                
                // Only when both sides have a specification is it compared structurally.
                int correspondingSpecCompare = this.CorrespondingSpecification.StructuralCompareTo(right.CorrespondingSpecification);

                if (correspondingSpecCompare != 0)
                {
                    return correspondingSpecCompare;
                }
            }

            // Operands are compared left before right, so the right operand only matters when the
            // left ones are equal.
            int leftCompare = this.Left.StructuralCompareTo(right.Left);
            return leftCompare != 0 ? leftCompare : this.Right.StructuralCompareTo(right.Right);
        }
        #endregion
        #endregion
    }
}
