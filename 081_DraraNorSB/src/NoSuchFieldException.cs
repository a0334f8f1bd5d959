using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// Thrown when a field name argument is not valid.
    /// Indicates that an application has attempted to reference an unknown field
    /// by name in a schema or its tuples.
    /// </summary>
    [Serializable]
    public class NoSuchFieldException : DraraNorException
    {
        /// <summary>
        /// Raised for an unknown field name. Being a DraraNorException, it is caught by handlers
        /// for the base type.
        /// </summary>
        public NoSuchFieldException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException so the lookup error is preserved.
        /// </summary>
        public NoSuchFieldException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected NoSuchFieldException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
