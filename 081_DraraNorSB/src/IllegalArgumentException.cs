using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// Thrown when a function recevies a null argument when a non-null one is
    /// expected, when an invalid argument value is detected, etc.
    /// </summary>
    [Serializable]
    public class IllegalArgumentException : DraraNorException
    {
        /// <summary>
        /// Thrown by CompleteDataType.ForSimpleType when it is given a non-simple DataType.
        /// </summary>
        public IllegalArgumentException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the underlying exception as InnerException, so the original cause and its stack
        /// trace are preserved.
        /// </summary>
        public IllegalArgumentException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected IllegalArgumentException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
