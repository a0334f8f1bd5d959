/*
 * Signals that a requested column does not exist. It offers the usual exception constructors and
 * reports ExceptionType.ColumnDoesNotExist from GetExceptionType, so callers can tell it apart
 * from other ApiException kinds by value.
 */
using System;
using System.Runtime.Serialization;

namespace Tibco.SplusServer.Api.Domain.Exceptions
{
    [Serializable]
    public class ColumnDoesNotExistException : ApiException
    {
        public ColumnDoesNotExistException()
            : base()
        {
        }

        public ColumnDoesNotExistException(string message, Exception cause)
            : base(message, cause)
        {
        }

        public ColumnDoesNotExistException(string message)
            : base(message)
        {
        }

        public ColumnDoesNotExistException(Exception cause)
            : base(cause)
        {
        }

        /// <summary>
        /// Serialization constructor that [Serializable] exceptions use to be rebuilt from
        /// serialized data.
        /// </summary>
        protected ColumnDoesNotExistException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override ExceptionType GetExceptionType()
        {
            return ExceptionType.ColumnDoesNotExist;
        }
    }
}
