/*
 * Declares a serializable exception for type inconsistencies; it sits directly under
 * DraraNorException, so TupleException handlers don't see it.
 */
using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// An exception defining an inconsistency in a type.
    /// </summary>
    [Serializable]
    public class DraraNorTypingException : DraraNorException
    {
        public DraraNorTypingException(string v) : base(v)
        {
        }


        /// <summary>
        /// Wraps the error that exposed the inconsistency.
        /// </summary>
        public DraraNorTypingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        /// <summary>
        /// Deserialization constructor that chains to the base.
        /// </summary>
        protected DraraNorTypingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
