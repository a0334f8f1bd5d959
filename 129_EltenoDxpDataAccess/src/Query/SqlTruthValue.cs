/*
 * Holds an SQL boolean literal that may be true, false or unknown, with unknown stored as a null
 * bool. Image prints "TRUE", "FALSE" or "UNKNOWN". CopyWith keeps the value and expected type and
 * swaps the external type. Ordering compares full type names first, then the shared constant
 * fields, and then places unknown below false and false below true.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Boolean literal.
    /// </summary>
    [DataAccessApi]
    public sealed class SqlTruthValue : SqlConstantValue
    {
        #region Constructors
        /// <summary>
        /// A null value is accepted here and means UNKNOWN, not a missing argument.
        /// </summary>
        internal SqlTruthValue(bool? value, DataValueType expectedType, ExternalTypeInfo expectedExternalType)
            : base(expectedType, expectedExternalType)
        {
            this.Value = value;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the truth value.
        /// </summary>
        public bool? Value { get; }

        /// <inheritdoc />
        public override object BoxedValue => this.Value;

        /// <inheritdoc />
        public override string Image
        {
            get
            {
                // Null is checked first because reading Value.Value on an empty nullable throws.
                if (!this.Value.HasValue)
                {
                    return "UNKNOWN";
                }

                return this.Value.Value ? "TRUE" : "FALSE";
            }
        }
        #endregion

        #region Methods
        /// <inheritdoc />
        public override SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType)
            => new SqlTruthValue(this.Value, this.ExpectedType, expectedExternalType);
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
            return lexicalOrder != 0 ? lexicalOrder : this.StructuralCompareToImpl((SqlTruthValue)right);
        }

        private int StructuralCompareToImpl(SqlTruthValue right)
        {
            int constantValueOrder = this.BaseStructuralCompareConstantValues(right);
            if (constantValueOrder != 0)
            {
                return constantValueOrder;
            }
            // Traced cases: true against null gives 1, null against false gives -1 and two nulls
            // give 0. Two set values use bool.CompareTo, where false sorts before true.
            if (this.Value.HasValue)
            {
                if (right.Value.HasValue == false)
                {
                    return 1;
                }

                // The cast is reached only after right was found to hold a value.
                return this.Value.Value.CompareTo((bool)right.Value);
            }

            if (right.Value.HasValue == false)
            {
                return 0;
            }

            return -1;
        }
        #endregion
        #endregion

    }
}
