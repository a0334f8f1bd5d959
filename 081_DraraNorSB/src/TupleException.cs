/*
 * Defines the serializable base for tuple errors; eight exceptions here derive from it, while
 * TupleBufferTooSmallException and TupleStringParseException bypass it.
 */
using System;
using System.Runtime.Serialization;

namespace DraraNor.SB
{
    [Serializable]
    public class TupleException : DraraNorException
    {
        /// <summary>
        /// Takes only the message; subclasses chain to it.
        /// </summary>
        public TupleException(string v) : base(v)
        {
        }


        public TupleException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        /// <summary>
        /// Subclasses' deserialization constructors chain through here.
        /// </summary>
        protected TupleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
