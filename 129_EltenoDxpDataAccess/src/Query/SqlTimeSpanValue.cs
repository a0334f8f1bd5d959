/*
 * Holds a TimeSpan literal in the SQL tree; its expected value type and external type go to the
 * base. Image writes the value in the invariant "c" format, so one day and two hours reads
 * "1.02:00:00". CopyWith rebuilds the node with the same value and expected type but a new
 * external type. Ordering checks the full type name, then the shared constant fields, then the
 * ticks.
 */
using System;
using System.Globalization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Represents a constant time span value.
    /// </summary>
    [DataAccessApi]
    public sealed class SqlTimeSpanValue : SqlConstantValue
    {
        #region Constructors
        /// <summary>
        /// The internal constructor stores the value as given, with no range or sign check.
        /// </summary>
        internal SqlTimeSpanValue(TimeSpan value, DataValueType expectedType, ExternalTypeInfo expectedExternalType)
            : base(expectedType, expectedExternalType)
        {
            this.Value = value;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the time span value.
        /// </summary>
        public TimeSpan Value { get; }

        /// <inheritdoc />
        public override object BoxedValue => this.Value;

        /// <inheritdoc />
        public override string Image => this.Value.ToString("c", CultureInfo.InvariantCulture);
        #endregion

        #region Methods
        /// <inheritdoc />
        public override SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType)
            => new SqlTimeSpanValue(this.Value, this.ExpectedType, expectedExternalType);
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
            // A nonzero result means the other node is a different class, and the ordinal order of
            // the two full type names decides.
            int lexicalOrder = this.LexicalCompareTypeWith(right);
            return lexicalOrder != 0 ? lexicalOrder : this.StructuralCompareToImpl((SqlTimeSpanValue)right);
        }

        private int StructuralCompareToImpl(SqlTimeSpanValue right)
        {
            int constantValueOrder = this.BaseStructuralCompareConstantValues(right);
            if (constantValueOrder != 0)
            {
                return constantValueOrder;
            }

            // Only the sign of the tick gap is kept. For example, 10 ticks against 25 gives -15,
            // so the method returns -1.
            long delta = this.Value.Ticks - right.Value.Ticks;

            if (delta != 0)
            {
                return (delta < 0) ? -1 : 1;
            }

            return 0;
        }
        #endregion
        #endregion
    }
}
