/*
 * Client-side API exception that can carry the server's WebResponse and reports its type as
 * Client.
 */
using System;
using System.Runtime.Serialization;

using Tibco.SplusServer.Api.Domain.Exceptions;
using System.Net;

namespace Tibco.SplusServer.Api.Domain.Exceptions
{
    [Serializable]
    public class ClientException : ApiException
    {
        /// <summary>
        /// Because the field is NonSerialized, the response is lost when the exception is
        /// serialized and read back. Only the message-and-response constructor sets it; every other
        /// constructor leaves it null.
        /// </summary>
        [NonSerialized]
        private WebResponse _response;

        /// <summary>
        /// Constructor for the exception.        
        /// </summary>
        /// <param name="message"></param>
        /// <param name="response"></param>
        public ClientException(string message, WebResponse response)
            : base(message)
        {
            _response = response;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ClientException()
        {
        }

        public ClientException(String message, System.Exception cause)
            : base(message, cause)
        {
        }

        public ClientException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Only the message is copied; the given exception is not kept as the inner cause. A null
        /// argument throws NullReferenceException.
        /// </summary>
        public ClientException(System.Exception exception)
            : base(exception.Message)
        {
        }
        

        /// <summary>
        /// Returns response from the server if any
        /// </summary>
        public WebResponse Response
        {
            get
            {
                return _response;
            }
        }

        protected ClientException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        /// <summary>
        /// Callers can branch on this value instead of testing the exception's runtime type.
        /// </summary>
        public override ExceptionType GetExceptionType()
        {
            return ExceptionType.Client;
        }
    }
}
