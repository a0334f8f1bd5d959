using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// Thrown when attempting to unpack non-null contents from a field that has a
    /// null value.
    /// </summary>
    [Serializable]
    public class NullValueException : DraraNorException
    {
        /// <summary>
        /// Raised on unpacking a field whose value is null; callers should test for null first.
        /// </summary>
        public NullValueException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException along with the message.
        /// </summary>
        public NullValueException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected NullValueException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
