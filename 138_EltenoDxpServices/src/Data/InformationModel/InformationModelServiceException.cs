using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Services.Data.InformationModel
{
	/// <summary>
	/// A fault of the information model service, with the detail the service sent: the validation
	/// results, the names of the data sources involved and their statuses.
	/// </summary>
	[Serializable]
	public class InformationModelServiceException : ServiceException
	{
		[NonSerialized]
		private readonly IMFaultInfo detail;

		private InformationModelServiceException(ServiceException serviceException)
			: base(serviceException)
		{
			FaultException<IMFaultInfo> fault = serviceException.InnerException as FaultException<IMFaultInfo>;
			this.detail = fault?.Detail;
		}

		/// <summary>Deserializes the exception; the fault detail is not kept.</summary>
		protected InformationModelServiceException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>The validation results of the fault, or null when the service sent none.</summary>
		public ValidationResult[] ValidationResults => this.detail?.validationResults;

		/// <summary>The fault code of the first validation result, or null when there is none.</summary>
		public string ValidationFaultCode
		{
			get
			{
				ValidationResult[] results = this.ValidationResults;
				return results == null || results.Length == 0 ? null : results[0].faultCode;
			}
		}

		/// <summary>The statuses of the data sources involved, or null when the service sent none.</summary>
		public DataSourceStatus[] DataSourceStatus => this.detail?.dataSourceStatuses;

		/// <summary>The names of the data sources involved, or null when the service sent none.</summary>
		public string[] DataSources => this.detail?.dataSources;

		/// <summary>The names of the data sources involved; empty when the service sent none.</summary>
		public IList<string> GetDataSourceNames()
		{
			return this.detail?.dataSources ?? new string[0];
		}

		/// <summary>
		/// Wraps a fault of the information model service (or a service exception) in an
		/// <see cref="InformationModelServiceException"/>; other exceptions are returned as they are.
		/// </summary>
		public static new Exception CreateCustomException(Exception exception)
		{
			return ServiceException.CreateCustomException<InformationModelServiceException, IMFaultInfo>(
				exception,
				(serviceException) => new InformationModelServiceException(serviceException),
				null);
		}
	}
}
