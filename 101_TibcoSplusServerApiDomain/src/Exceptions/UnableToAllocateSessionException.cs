/*
 * Reports that the server could not allocate a session. SessionAdminResult creates it for a
 * NOT_ENOUGH_RESOURCES response, using a fixed message. GetExceptionType returns
 * UnableToAllocateSession. The other constructors forward a message and/or cause to ApiException,
 * and the protected one serves runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Tibco.SplusServer.Api.Domain.Exceptions 
{
    public class UnableToAllocateSessionException : ApiException 
    {
        public UnableToAllocateSessionException() 
        {
        }

        public UnableToAllocateSessionException(string message, Exception cause) : base(message, cause) 
        {
        }

        public UnableToAllocateSessionException(string message) : base(message) 
        {
        }

        public UnableToAllocateSessionException(Exception cause) : base(cause) 
        {
        }

        protected UnableToAllocateSessionException(SerializationInfo info, StreamingContext context)
            : base(info, context) 
        {
        }

        /// <summary>
        /// Lets handlers sort this failure by ExceptionType instead of by class.
        /// </summary>
        public override ExceptionType GetExceptionType()
        {
            return ExceptionType.UnableToAllocateSession;
        }
    }
}
