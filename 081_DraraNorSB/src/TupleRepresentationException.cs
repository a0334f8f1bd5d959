using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// An exception thrown to indicate a problem in the binary representation of a
    /// tuple.
    /// </summary>
    [Serializable]
    public class TupleRepresentationException : TupleException
    {
        /// <summary>
        /// Raised for a problem in a tuple's binary layout, not for a wrong value type.
        /// </summary>
        public TupleRepresentationException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public TupleRepresentationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected TupleRepresentationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
