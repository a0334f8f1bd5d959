using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// An exception thrown to indicate that a method timed out.
    /// </summary>
    [Serializable]
    public class DraraNorTimeoutException : DraraNorException
    {
        /// <summary>
        /// Raised when a method times out. Being a DraraNorException, it is caught by handlers for
        /// the base type.
        /// </summary>
        public DraraNorTimeoutException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the lower-level timeout, if any, as InnerException.
        /// </summary>
        public DraraNorTimeoutException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected DraraNorTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
