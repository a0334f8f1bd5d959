/*
 * Reports a session id the server did not find; SessionAdminResult raises it with the server's
 * error text. It is an ApiException whose GetExceptionType answers SessionDoesNotExist. Each
 * public constructor hands a message, a cause or both to the base class. The protected constructor
 * takes SerializationInfo and StreamingContext, the pattern used for runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Tibco.SplusServer.Api.Domain.Exceptions 
{
    public class SessionDoesNotExistException : ApiException 
    {
        public SessionDoesNotExistException() 
        {
        }

        public SessionDoesNotExistException(string message, Exception cause) : base(message, cause) 
        {
        }

        public SessionDoesNotExistException(string message) : base(message) 
        {
        }

        public SessionDoesNotExistException(Exception cause) : base(cause) 
        {
        }

        protected SessionDoesNotExistException(SerializationInfo info, StreamingContext context)
            : base(info, context) 
        {
        }

        /// <summary>
        /// Lets callers classify this exception by ExceptionType without testing its class.
        /// </summary>
        public override ExceptionType GetExceptionType()
        {
            return ExceptionType.SessionDoesNotExist;
        }
    }
}
