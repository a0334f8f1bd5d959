/*
 * Exception whose GetExceptionType reports ExceptionType.NoRows; note that the enum member name
 * differs from the class name. The constructors pass their message, cause or serialization data to
 * ApiException.
 */
using System;
using System.Runtime.Serialization;

namespace Tibco.SplusServer.Api.Domain.Exceptions
{
	[Serializable]
	public class NoRowException : ApiException
	{
		public NoRowException()
		{
		}

		public NoRowException(String message, Exception cause) : base(message, cause)
		{
		}

		public NoRowException(string message) : base(message)
		{
		}

		public NoRowException(Exception cause)
			: base(cause)
		{
		}

		protected NoRowException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override ExceptionType GetExceptionType()
		{
			return ExceptionType.NoRows;
		}
	}
}
