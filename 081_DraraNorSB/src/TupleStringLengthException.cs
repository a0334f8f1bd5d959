using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// This exception is thrown by tuples when attempting to then place a string
    /// field into a tuple with a string whose length exceeds the maximum specified
    /// by the schema.
    /// </summary>
    [Serializable]
    public class TupleStringLengthException : TupleException
    {
        /// <summary>
        /// Raised when a string is longer than the maximum length the schema allows for that field.
        /// </summary>
        public TupleStringLengthException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public TupleStringLengthException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected TupleStringLengthException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
