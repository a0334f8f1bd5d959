using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// An exception thrown to indicate an illegal timestamp operation.
    /// </summary>
    [Serializable]
    public class TimestampException : DraraNorException
    {
        /// <summary>
        /// Raised for an illegal timestamp operation; it sits directly under DraraNorException, not
        /// under TupleException.
        /// </summary>
        public TimestampException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public TimestampException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected TimestampException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
