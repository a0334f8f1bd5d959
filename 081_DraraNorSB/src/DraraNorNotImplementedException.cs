using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// This exception is thrown by classes that do not implement the specification
    /// for a given method
    /// </summary>
    [Serializable]
    public class DraraNorNotImplementedException : DraraNorException
    {
        /// <summary>
        /// Distinct from System.NotImplementedException; handlers for one do not catch the other.
        /// </summary>
        public DraraNorNotImplementedException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public DraraNorNotImplementedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected DraraNorNotImplementedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
