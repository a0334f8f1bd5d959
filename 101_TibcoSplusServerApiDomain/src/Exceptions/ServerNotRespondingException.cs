/*
 * Exception whose GetExceptionType reports ExceptionType.ServerNotResponding. The constructors
 * pass their message, cause or serialization data to the ApiException base class. The protected
 * serialization constructor allows the [Serializable] exception to be rebuilt after serialization.
 */
using System;
using System.Runtime.Serialization;


namespace Tibco.SplusServer.Api.Domain.Exceptions
{
	[Serializable]
	public class ServerNotRespondingException : ApiException
	{
		public ServerNotRespondingException()
		{
		}

		public ServerNotRespondingException(String message, Exception cause) : base(message, cause)
		{
		}

		public ServerNotRespondingException(string message) : base(message)
		{
		}

		public ServerNotRespondingException(Exception cause) : base (cause)
		{
		}

		protected ServerNotRespondingException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override ExceptionType GetExceptionType()
		{
			return ExceptionType.ServerNotResponding;
		}
	}
}
