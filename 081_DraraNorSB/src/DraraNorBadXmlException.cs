/*
 * Defines a serializable exception for XML input that can't be parsed, carrying only a message and
 * an optional cause.
 */
using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {
    /// <summary>
    /// Reports malformed XML input; it derives directly from DraraNorException.
    /// </summary>
    [Serializable]
    public class DraraNorBadXmlException : DraraNorException
    {
        /// <summary>
        /// Takes just the message text; InnerException stays null.
        /// </summary>
        public DraraNorBadXmlException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the underlying error as InnerException so its cause isn't lost.
        /// </summary>
        public DraraNorBadXmlException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        /// <summary>
        /// Restores a serialized instance; it simply chains to the base class.
        /// </summary>
        protected DraraNorBadXmlException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
