/*
 * An ApiException subclass tagged ExceptionType.WrongNumber. The constructors pass a message,
 * cause or both to the base class. [Serializable] and the protected SerializationInfo constructor
 * let the runtime serializer recreate it.
 */
using System;
using System.Runtime.Serialization;

namespace Tibco.SplusServer.Api.Domain.Exceptions 
{
    [Serializable]
    public class WrongNumberException : ApiException 
    {
        public WrongNumberException() 
        {
        }

        public WrongNumberException(string message, Exception cause) : base(message, cause) 
        {
        }

        public WrongNumberException(string message) : base(message) 
        {
        }

        public WrongNumberException(Exception cause) : base(cause) 
        {
        }

        protected WrongNumberException(SerializationInfo info, StreamingContext context)
            : base(info, context) 
        {
        }

        /// <summary>
        /// Lets callers classify this exception by ExceptionType.
        /// </summary>
        public override ExceptionType GetExceptionType()
        {
            return ExceptionType.WrongNumber;
        }
    }
}
