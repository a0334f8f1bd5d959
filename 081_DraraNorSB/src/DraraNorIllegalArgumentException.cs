/*
 * Declares a serializable exception for bad arguments that is separate from
 * IllegalArgumentException; neither derives from the other, so a handler for one misses the other.
 */
using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {
    [Serializable]
    public class DraraNorIllegalArgumentException : DraraNorException
    {
        /// <summary>
        /// Takes only the message text.
        /// </summary>
        public DraraNorIllegalArgumentException(string v) : base(v)
        {
        }


        public DraraNorIllegalArgumentException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        /// <summary>
        /// Deserialization hook that chains to DraraNorException.
        /// </summary>
        protected DraraNorIllegalArgumentException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
