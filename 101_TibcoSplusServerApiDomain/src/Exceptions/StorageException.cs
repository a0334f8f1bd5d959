/*
 * An ApiException tagged ExceptionType.Storage. The public constructors pass a message, an inner
 * cause or both to the base class. The [Serializable] attribute and the protected
 * SerializationInfo constructor let the runtime serializer rebuild it.
 */
using System;
using System.Runtime.Serialization;

namespace Tibco.SplusServer.Api.Domain.Exceptions
{
    [Serializable]
    public class StorageException : ApiException
    {
        public StorageException()
        {
        }

        public StorageException(String message, Exception cause) : base(message, cause)
        {
        }

        public StorageException(String message) : base(message)
        {
        }

        public StorageException(Exception cause) : base(cause)
        {
        }

        protected StorageException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Lets callers branch on ExceptionType.Storage without checking the class.
        /// </summary>
        public override ExceptionType GetExceptionType()
        {
            return ExceptionType.Storage;
        }
    }
}
