/*
 * Declares a serializable exception for a tuple buffer that is too small, carrying only a message
 * and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace DraraNor.SB
{
    /// <summary>
    /// Derives from DraraNorException, not TupleException, so TupleException handlers miss it.
    /// </summary>
    [Serializable]
    public class TupleBufferTooSmallException : DraraNorException
    {
        public TupleBufferTooSmallException(string v) : base(v)
        {
        }


        /// <summary>
        /// Preserves the causing exception as InnerException.
        /// </summary>
        public TupleBufferTooSmallException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        /// <summary>
        /// Deserialization constructor that chains to DraraNorException.
        /// </summary>
        protected TupleBufferTooSmallException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
