using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// An exception associated with a <see cref="DataAdapterMethodError"/>.
    /// </summary>
    [Serializable]
    [DataAccessApi]
    public sealed class DataAdapterMethodException : DataAdapterException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterMethodException"/> class.
        /// </summary>
        public DataAdapterMethodException(DataAdapterMethodError error) : base(error)
        {
        }

        /// <summary>
        /// Gets the error that caused this exception.
        /// </summary>
        public new DataAdapterMethodError Error
        {
            get
            {
                // The constructor only accepts a method error, so this cast cannot fail for
                // instances made through it.
                return (DataAdapterMethodError) base.Error;
            }
        }
    }
}
