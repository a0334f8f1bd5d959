using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {
    /// <summary>
    /// Derives from DraraNorException, not TupleException, so TupleException handlers miss it.
    /// </summary>
    [Serializable]
    public class TupleStringParseException : DraraNorException
    {
        public TupleStringParseException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public TupleStringParseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        protected TupleStringParseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
