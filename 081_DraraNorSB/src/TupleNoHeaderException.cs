using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// An exception thrown to indicate that a tuple does not have an accompanying
    /// schema.
    /// </summary>
    [Serializable]
    public class TupleNoHeaderException : TupleException
    {
        /// <summary>
        /// Raised when a tuple lacks a schema; it is a separate type from TupleNoSchemaException,
        /// so each needs its own catch.
        /// </summary>
        public TupleNoHeaderException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public TupleNoHeaderException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected TupleNoHeaderException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
