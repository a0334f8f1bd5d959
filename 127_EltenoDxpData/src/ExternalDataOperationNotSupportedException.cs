using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// An exception thrown when trying to perform an operation on a table that doesn't support
    /// that operation but which does support the result of the operation.
    /// </summary>
    [Serializable]
    internal sealed class ExternalDataOperationNotSupportedException : NotSupportedException
    {
        /// <summary>
        /// Creates a new ExternalDataOperationNotSupportedException.
        /// </summary>
        public ExternalDataOperationNotSupportedException(string operationName, DataTable dataTable)
            : base(Localization.Format("Attempt to perform '{0}' on external data table '{1}'.", operationName, dataTable.Name))
        {
        }

        /// <summary>
        /// Needed so the exception can cross serialization boundaries; there is no extra state to
        /// restore.
        /// </summary>
        private ExternalDataOperationNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
