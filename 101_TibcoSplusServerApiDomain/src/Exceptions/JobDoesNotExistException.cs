/*
 * Exception for a job that cannot be found; GetExceptionType reports
 * ExceptionType.JobDoesNotExist. JobAdminResult creates it with its error message, and the
 * remaining constructors pass their arguments to ApiException.
 */
using System;
using System.Runtime.Serialization;

namespace Tibco.SplusServer.Api.Domain.Exceptions
{
	[Serializable]
	public class JobDoesNotExistException : ApiException
	{
		public JobDoesNotExistException()
		{
		}

		public JobDoesNotExistException(String message, Exception cause) : base(message, cause)
		{
		}

		public JobDoesNotExistException(string message) : base(message)
		{
		}

		public JobDoesNotExistException(Exception cause) : base (cause)
		{
		}

		protected JobDoesNotExistException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override ExceptionType GetExceptionType()
		{
			return ExceptionType.JobDoesNotExist;
		}
	}
}
