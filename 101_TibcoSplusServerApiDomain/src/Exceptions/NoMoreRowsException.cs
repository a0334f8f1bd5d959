/*
 * Exception whose GetExceptionType reports ExceptionType.NoMoreRows. Each constructor passes its
 * message, cause or serialization data to ApiException. The serialization constructor is needed so
 * the [Serializable] type can be restored after serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Tibco.SplusServer.Api.Domain.Exceptions
{
	[Serializable]
	public class NoMoreRowsException : ApiException
	{
		public NoMoreRowsException()
		{
		}

		public NoMoreRowsException(String message, Exception cause) : base(message, cause)
		{
		}

		public NoMoreRowsException(string message) : base(message)
		{
		}

		public NoMoreRowsException(Exception cause) : base (cause)
		{
		}

		protected NoMoreRowsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override ExceptionType GetExceptionType()
		{
			return ExceptionType.NoMoreRows;
		}
	}
}
