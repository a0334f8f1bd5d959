/*
 * Admin result that lists the ids of the jobs an operation affected. The error constructor passes
 * a message and a response code to AdminResult. When the base class asks for an id-not-found
 * exception, this class supplies a JobDoesNotExistException that carries the error message.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Tibco.SplusServer.Api.Domain.Exceptions;

namespace Tibco.SplusServer.Api.Domain
{
	[XmlRoot]
	public class JobAdminResult : AdminResult
	{
		public List<JobId> JobIdsAffected
		{
			get; set;
		}

		public JobAdminResult()
		{
		}

		public JobAdminResult(List<JobId> jobIdsAffected)
		{
			JobIdsAffected = jobIdsAffected;
		}

		public JobAdminResult(String errorMessage, ResponseCode responseCode)
			: base(errorMessage, responseCode)
		{
		}
		protected override Exception GetIdNotFoundException()
		{
			return new JobDoesNotExistException(ErrorMessage);
		}
	}
}
