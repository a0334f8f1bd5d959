using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// This exception is thrown when a named field is not recognized as belonging
    /// to the schema of a given tuple.  Most often this will indicate either a
    /// misspelling or too great a degree of confidence that a field name is a
    /// member of a runtime schema.
    /// </summary>
    [Serializable]
    public class TupleBadFieldException : TupleException
    {
        /// <summary>
        /// A TupleException subclass, so handlers for TupleException also catch an unknown field
        /// name on a tuple.
        /// </summary>
        public TupleBadFieldException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public TupleBadFieldException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected TupleBadFieldException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
