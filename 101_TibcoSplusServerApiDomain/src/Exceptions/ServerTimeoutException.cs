/*
 * Signals that the server did not answer in time. It reports itself as
 * ExceptionType.ServerNotResponding, so its GetXml id carries that type, and its constructors only
 * forward to ApiException.
 */
using System;
using System.Runtime.Serialization;

namespace Tibco.SplusServer.Api.Domain.Exceptions
{
    [Serializable]
    public class ServerTimeoutException : ApiException
    {

        public ServerTimeoutException()
        {
        }

        public ServerTimeoutException(string message, Exception cause) : base(message, cause)
        {
        }

        public ServerTimeoutException(string message) : base(message)
        {
        }

        public ServerTimeoutException(Exception cause) : base(cause)
        {
        }

        /// <summary>
        /// Serialization constructor, kept so the [Serializable] type can be deserialized.
        /// </summary>
        protected ServerTimeoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
                
        public override ExceptionType GetExceptionType()
        {
            return ExceptionType.ServerNotResponding;
        }
    }

}
