using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// This exception is thrown to indicate that an operation has failed because a
    /// requested entity (module, container, etc.) was not found on the runtime in
    /// question.
    /// </summary>
    [Serializable]
    public class DraraNorNoSuchEntityException : DraraNorException
    {
        /// <summary>
        /// Raised when a requested module, container or other entity is not found on the server.
        /// </summary>
        public DraraNorNoSuchEntityException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the lower-level lookup failure as InnerException.
        /// </summary>
        public DraraNorNoSuchEntityException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected DraraNorNoSuchEntityException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
