/*
 * Exception whose GetExceptionType reports ExceptionType.NotAuthenticated. Every constructor
 * passes its message, cause or serialization data to ApiException. The protected constructor takes
 * SerializationInfo so that the [Serializable] exception can be restored after serialization.
 */
using System;
using System.Runtime.Serialization;


namespace Tibco.SplusServer.Api.Domain.Exceptions
{
	[Serializable]
	public class NotAuthenticatedException : ApiException
	{
		public NotAuthenticatedException()
		{
		}

		public NotAuthenticatedException(String message, Exception cause) : base(message, cause)
		{
		}

		public NotAuthenticatedException(string message) : base(message)
		{
		}

		public NotAuthenticatedException(Exception cause) : base (cause)
		{
		}

		protected NotAuthenticatedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override ExceptionType GetExceptionType()
		{
			return ExceptionType.NotAuthenticated;
		}
	}
}
