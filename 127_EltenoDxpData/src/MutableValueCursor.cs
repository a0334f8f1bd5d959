using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using System.ComponentModel;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Concrete implementation of cursor; used when creating a cursor that will be used to add or change values.
    /// </summary>
    /// <typeparam name="T">The type of values to be read by the cursor.</typeparam>
    [ApiVersion("2.1.0")]
    public sealed class MutableValueCursor<T> : DataValueCursor<T>, IMutableValueCursor<T>
    {
        /// <summary>
        /// The one value this cursor exposes; CurrentValue, CurrentDataValue and MutableDataValue
        /// all return it, so writes through MutableDataValue show up in the other two at once.
        /// </summary>
        private readonly DataValue<T> currentValue;
        private readonly DataType dataType;

        internal MutableValueCursor(DataType dataType)
        {
            // For object the holder is built directly instead of through DataValue.Create, since
            // object has no single fixed data type.
            if (typeof(T) == typeof(object))
            {
                currentValue = new DataValue<T>();
            }
            else
            {
                currentValue = DataValue.Create<T>();
            }
            this.dataType = dataType;
        }

        /// <summary>
        /// Gets the value that is stored in the row/column defined by the current row index.
        /// </summary>
        /// <remarks>
        /// May throw an exception if the value is faulty. To avoid throwing an exception, use the <see cref="DataValueCursor.IsCurrentValueValid"/> method.
        /// This is the method that should be used to read the value.
        /// </remarks>
        public override T CurrentValue
        {
            get
            {
                // Reading an invalid value may throw; check IsCurrentValueValid first.
                return currentValue.ValidValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the value defined by the current row index is valid.
        /// </summary>
        public override bool IsCurrentValueValid
        {
            get
            {
                return currentValue.HasValidValue;
            }
        }

        /// <summary>
        /// Gets the mutable value associated with this cursor.
        /// </summary>
        [ApiVersion("2.1.0")]
        public DataValue<T> MutableDataValue
        {
            get
            {
                return currentValue;
            }
        }

        /// <summary>
        /// Gets the value (validity and replacement value) that is stored in the row/column defined by the current row index.
        /// </summary>
        public override DataValue CurrentDataValue
        {
            get
            {
                return currentValue;
            }
        }

        internal override DataType DataType
        {
            get
            {
                return dataType;
            }
        }

        /// <summary>
        /// Tries to get the error value that is stored in the current position.
        /// </summary>
        /// <param name="error">The resulting error value that was retrieved from the cursor.</param>
        /// <returns>True if the cursor has an error value, otherwise false.</returns>
        [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool TryGetError(out DataErrorValue error)
        {
            // Same behaviour as the base override: error values are never reported.
            error = null;
            return false;
        }
    }
}
