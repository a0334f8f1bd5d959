/*
 * Defines a serializable exception for JSON input that can't be parsed, with the same three
 * constructors as its sibling exceptions.
 */
using System;
using System.Runtime.Serialization;

namespace DraraNor.SB
{
    /// <summary>
    /// Reports malformed JSON input; it derives directly from DraraNorException.
    /// </summary>
    [Serializable]
    public class DraraNorJSONException : DraraNorException
    {
        public DraraNorJSONException(string v) : base(v)
        {
        }


        /// <summary>
        /// Keeps the underlying error as InnerException so the parse cause isn't lost.
        /// </summary>
        public DraraNorJSONException(string message, Exception innerException) : base(message, innerException)
        {
        }
    
        /// <summary>
        /// Lets a serialized instance be restored by chaining straight to the base class.
        /// </summary>
        protected DraraNorJSONException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
