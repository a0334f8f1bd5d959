/*
 * Holds a time-of-day literal; the DateTime, the expected value type and the external type all go
 * to the shared time-related base. Image prints hours in 24-hour form with up to seven fractional
 * digits. The F specifiers drop trailing zeros, so 13:05:09.250 prints as "13:05:09.25". CopyWith
 * keeps the value and expected type and swaps only the external type. Ordering checks the full
 * type name, then the shared constant fields, then the ticks.
 */
using System;
using System.Globalization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Constant time value.
    /// </summary>
    [DataAccessApi]
    public sealed class SqlTimeValue : SqlTimeRelatedConstantValue
    {
        /// <summary>
        /// The internal constructor adds nothing of its own; all three arguments go straight to the
        /// base.
        /// </summary>
        internal SqlTimeValue(DateTime value, DataValueType expectedType, ExternalTypeInfo expectedExternalType)
            : base(value, expectedType, expectedExternalType)
        {
        }

        #region Properties

        /// <summary>
        /// Gets a value describing the value
        /// </summary>
        public override string Image => this.Value.ToString("HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
        #endregion

        /// <inheritdoc />
        public override object BoxedValue => this.Value;

        #region Methods

        /// <inheritdoc />
        public override SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType)
            => new SqlTimeValue(this.Value, this.ExpectedType, expectedExternalType);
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
            // The cast runs only once both full type names match, so right is then this same
            // class.
            return lexicalOrder != 0 ? lexicalOrder : this.StructuralCompareToImpl((SqlTimeValue)right);
        }

        private int StructuralCompareToImpl(SqlTimeValue right)
        {
            int constantValueOrder = this.BaseStructuralCompareConstantValues(right);
            if (constantValueOrder != 0)
            {
                return constantValueOrder;
            }

            // The ticks subtract to a signed gap, and only its sign is returned: an earlier value
            // gives -1, a later one 1 and an equal one 0.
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
