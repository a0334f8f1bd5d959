using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// This exception is thrown when an attempt is made to combine incompatible
    /// tuples, i.e.  those with different schemas.
    /// </summary>
    [Serializable]
    public class TupleNonMatchingSchemaException : TupleException
    {
        /// <summary>
        /// Raised when combining tuples whose schemas differ; it derives from TupleException.
        /// </summary>
        public TupleNonMatchingSchemaException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public TupleNonMatchingSchemaException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected TupleNonMatchingSchemaException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
