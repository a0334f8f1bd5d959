/*
 * Signals that a connection could not be made. It offers the usual exception constructors and
 * returns ExceptionType.UnableToConnect from GetExceptionType, so handlers can branch on the kind
 * by value.
 */
using System;
using System.Runtime.Serialization;

namespace Tibco.SplusServer.Api.Domain.Exceptions
{
    [Serializable]
    public class UnableToConnectException : ApiException
    {
        public UnableToConnectException()
            : base()
        {
        }

        public UnableToConnectException(string message, Exception cause)
            : base(message, cause)
        {
        }

        public UnableToConnectException(string message)
            : base(message)
        {
        }

        public UnableToConnectException(Exception cause)
            : base(cause)
        {
        }

        /// <summary>
        /// Serialization constructor used when the exception is rebuilt from serialized data.
        /// </summary>
        protected UnableToConnectException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override ExceptionType GetExceptionType()
        {
            return ExceptionType.UnableToConnect;
        }
    }
}
