using DraraNor.SB.Lite;
using System;

namespace DraraNor.SB.Client
{
    /// <summary>
    /// Simple wrapper class for DraraNor URI.
    /// </summary>
    [TruncatedClass]
    [ManualPort]
    public class DraraNorURI
    {
        /// <summary>
        /// The string representation of the cluster URI
        /// </summary>
        private String uri;

        /// <summary>
        /// Create a URI from the supplied cluster URI, which should be of the
        /// form draranor://host[:port]/uri.
        /// </summary>
        /// <param name="sburi">The URI</param>
        public DraraNorURI(string sburi)
        {
            // The text is stored unchanged, with no parsing or validation, and may be null.
            uri = sburi;
        }

        /// <summary>
        /// Return the canonical URI as an internal string.
        /// </summary>
        public override string ToString()
        {
            // Returns exactly what was passed in, including null.
            return uri;
        }
    }
    /// <summary>
    /// Indicates mal-formed DraraNor URI
    /// </summary>
    [Serializable]
    public class URIException : DraraNorException
    {
        public URIException(String v) : base(v)
        {
        }

        public URIException(String message, Exception innerException) : base(message, innerException)
        {
        }
        /// <summary>
        /// Serialization constructor, needed so the exception can be deserialized with its state.
        /// </summary>
        protected URIException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Set of errors regarding networkong and IO involved errors (such as IOException).
    /// network exceptions are derived from this class.
    /// </summary>
    [Serializable]
    public class DraraNorNetworkException : DraraNorException
    {
        public DraraNorNetworkException(String v) : base(v)
        {
        }

        public DraraNorNetworkException(string message, Exception innerException) : base(message, innerException)
        {
        }
        /// <summary>
        /// Serialization constructor, needed so the exception can be deserialized with its state.
        /// </summary>
        protected DraraNorNetworkException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
