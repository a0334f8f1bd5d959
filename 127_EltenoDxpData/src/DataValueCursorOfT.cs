using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// A cursor for getting values from a specific row.
    /// </summary>
    /// <remarks>
    /// A cursor is an object used to get values from a column or hierarchy.
    /// Cursors are created by using one of the Create methods in this class.
    /// Each cursor points to one particular row in the data table (defined by the current row index).
    /// To set the current row index, use the method SeekCurrentRowIndex that is defined in the concrete subclasses.
    /// </remarks>
    /// <typeparam name="T">The cursor type.</typeparam>    
    [ApiVersion("2.0")]
    public abstract class DataValueCursor<T> : DataValueCursor
    {
        /// <summary>
        /// Gets the value that is stored in the row/column defined by the current row index.
        /// </summary>
        /// <remarks>
        /// May throw an exception if the value is invalid. To avoid throwing an exception, use the <see cref="DataValueCursor.IsCurrentValueValid"/> property.
        /// </remarks>
        [ApiVersion("2.0")]
        public abstract T CurrentValue { get; }

        /// <exclude/>
        [DoNotUseOutsideAssembly, Protected]
        internal DataValueCursor()
        {
        }

        /// <summary>
        /// Tries to get the error value that is stored in the current position.
        /// </summary>
        /// <param name="error">The resulting error value that was retrieved from the cursor.</param>
        /// <returns>True if the cursor has an error value, otherwise false.</returns>
        [ApiVersion("2.0")]
        [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool TryGetError(out DataErrorValue error)
        {
            // Error values are obsolete, so every typed cursor reports no error and a null error.
            error = null;
            return false;
        }

    }
}
