using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// This exception indicates that a tuple and a schema are workably typed for an
    /// intended operation, but not well typed enough for the operation at hand.
    /// </summary>
    [Serializable]
    public class TupleFieldTypingException : TupleException
    {
        /// <summary>
        /// Raised when the types are compatible in general but not strict enough for this
        /// particular operation.
        /// </summary>
        public TupleFieldTypingException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public TupleFieldTypingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected TupleFieldTypingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
