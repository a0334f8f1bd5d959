using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// This exception is thrown by tuples when attempting to extract a string field
    /// or create a tuple buffer whose length exceeds the maximum specified by the
    /// schema.
    /// </summary>
    [Serializable]
    public class TupleWrongHeaderSizeException : TupleException
    {
        /// <summary>
        /// Raised when a string field or tuple buffer would be longer than the schema's maximum.
        /// </summary>
        public TupleWrongHeaderSizeException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public TupleWrongHeaderSizeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected TupleWrongHeaderSizeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
