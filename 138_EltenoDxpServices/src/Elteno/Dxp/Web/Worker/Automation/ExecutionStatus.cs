using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Web.Worker.Automation
{
	/// <summary>
	/// An execution status document.
	/// </summary>
	[EltenoInternal]
	[DataContract(Namespace = "http://schemas.vendor.example/worker/Automation/ExecutionStatus/700")]
	public class ExecutionStatus
	{
		/// <summary>
		/// Creates a new instance of the <see cref="ExecutionStatus"/> class.
		/// </summary>
		internal ExecutionStatus(string jobId, ExecutionStatusCode statusCode, string message)
		{
			JobId = jobId;
			StatusCode = statusCode;
			Message = message;
		}

		/// <summary>
		/// Starting point for Create: every field holds a non-null value and NotSet until the
		/// matching JSON property is read, so a body missing a key still yields a usable object.
		/// </summary>
		private ExecutionStatus()
		{
			JobId = string.Empty;
			StatusCode = ExecutionStatusCode.NotSet;
			Message = string.Empty;        
		}

		/// <summary>
		/// Gets the status code of the execution result.
		/// </summary>
		[DataMember]
		public ExecutionStatusCode StatusCode { get; private set; }

		/// <summary>
		/// A message detailing the status of the Execution.
		/// </summary>
		[DataMember]
		public string Message { get; set; }

		/// <summary>
		/// Gets the job ID.
		/// </summary>
		[DataMember]
		public string JobId { get; private set; }

		/// <summary>
		/// Gets whether the execution has finished, that is, its status is neither in progress nor not set.
		/// </summary>
		public bool Finished => this.StatusCode != ExecutionStatusCode.InProgress && this.StatusCode != ExecutionStatusCode.NotSet;

		#region ToString
		/// <summary>
		/// Returns a string representation of this object.
		/// </summary>
		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{0}, {1}, '{2}'", JobId, StatusCode, Message);
		}
		#endregion

		/// <summary>
		/// Builds a status from the server's JSON body; throws when the body is null or empty,
		/// since there is nothing to parse.
		/// </summary>
		internal static ExecutionStatus Create(EltenoHttpResponse response)
		{
			string bodyAsString = response.GetBodyAsString();
			if (string.IsNullOrEmpty(bodyAsString))
			{
				throw new EltenoHttpClientException("Response contained no data.",
					WebExceptionStatus.ReceiveFailure,
					response.StatusCode,
					response.StatusDescription,
					response.Request.Uri,
					response.Request.Id,
					null,
					null,
					response.ResponseUri,
					null);
			}

			JavaScriptSerializer serializer = new JavaScriptSerializer();
			// The top-level JSON value must be an object; an array or scalar body fails this cast.
			var result = ((IDictionary<string, object>)serializer.DeserializeObject(bodyAsString));
			ExecutionStatus status = new ExecutionStatus();
			foreach (var v in result)
			{
				string valueAsString;
				// A JSON null becomes the empty string, so Message and JobId are never null after
				// parsing.
				if (v.Value != null)
				{
					valueAsString = v.Value.ToString();
				}
				else
				{
					valueAsString = string.Empty;
				}
	
				switch (v.Key)
				{
					case "StatusCode":
						// The enum name must match a member exactly; an empty or unknown value
						// makes Enum.Parse throw, and a numeric string is accepted as the
						// underlying value.
						status.StatusCode = (ExecutionStatusCode)Enum.Parse(typeof(ExecutionStatusCode), valueAsString);
						break;
					case "Message":
						status.Message = valueAsString;
						break;
					case "JobId":
						status.JobId = valueAsString;
						break;
					// Known property that is deliberately ignored; without this case it would fall
					// to the default and throw.
					case "ExecutionFinishTime":
						break;
					default:
						// Any other property name fails the whole parse, so a server adding a
						// field breaks this client until a case is added here.
						throw new SerializationException(string.Format(CultureInfo.InvariantCulture, "Unknown Execution result property from server '{0}', value '{1}'.", v.Key, v.Value));
				}
			}
			return status;
		}

	}
}
