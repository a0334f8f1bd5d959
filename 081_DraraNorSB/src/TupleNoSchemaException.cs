using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// An exception thrown to indicate that a tuple does not have an accompanying
    /// schema.
    /// </summary>
    [Serializable]
    public class TupleNoSchemaException : TupleException
    {
        /// <summary>
        /// Raised when a tuple has no schema; it is separate from TupleNoHeaderException, so each
        /// needs its own catch.
        /// </summary>
        public TupleNoSchemaException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public TupleNoSchemaException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected TupleNoSchemaException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
