/*
 * Exception whose GetExceptionType reports ExceptionType.Generic. Its constructors pass the
 * message, the cause or the serialization data to ApiException. The protected serialization
 * constructor lets the [Serializable] type be rebuilt after serialization.
 */
using System;
using System.Runtime.Serialization;


namespace Tibco.SplusServer.Api.Domain.Exceptions
{
	[Serializable]
	public class GenericException : ApiException
	{
		public GenericException()
		{
		}

		public GenericException(String message, Exception cause) : base(message, cause)
		{
		}

		public GenericException(string message) : base(message)
		{
		}

		public GenericException(Exception cause) : base (cause)
		{
		}

		protected GenericException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override ExceptionType GetExceptionType()
		{
			return ExceptionType.Generic;
		}
	}
}
