/*
 * Defines the serializable root exception of the DraraNor.SB namespace; every other exception here
 * derives from it, directly or through TupleException, so one handler for it catches them all.
 */
using System;
using System.Runtime.Serialization;

namespace DraraNor.SB {

    /// <summary>
    /// A base class for the other DraraNor.SB Exceptions.
    /// </summary>
    [Serializable]
    public class DraraNorException : Exception
    {
        /// <summary>
        /// The message-only form, which the subclasses' single-argument constructors chain to.
        /// </summary>
        public DraraNorException(string message) : base(message)
        {
        }


        /// <summary>
        /// Wraps a lower-level exception as InnerException.
        /// </summary>
        public DraraNorException(string message, Exception innerException) : base(message, innerException)
        {
        }


        /// <summary>
        /// Settable only from within this class, like the three properties below it.
        /// </summary>
        public string File { get; private set; }

        public int Line { get; private set; }

        public string Function { get; private set; }

        public string UnmanagedCallStack { get; private set; }

    
        /// <summary>
        /// The deserialization constructor that subclasses chain to through their own protected
        /// versions.
        /// </summary>
        protected DraraNorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
