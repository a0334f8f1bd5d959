/*
 * Turns failures reported by the information model service or by the library into one exception
 * that carries an InformationModelExceptionFaultCode. Constructors taking a service or library
 * exception derive the code through the matching GetFaultCode overload and keep the source as
 * InnerException. Service failures also bring a server stack trace, converted validation results
 * and data source names. BuildValidationMessage joins the validation results into display text.
 * Serialization stores only the fault code and server stack trace beyond the base state, so a
 * deserialized instance reports an empty ValidationResults and a null DataSources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using log4net;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.Data.InformationModel;
using ZalviniaValidationResult = Elteno.Dxp.Services.ZalviniaSoapServices.ValidationResult;

namespace Elteno.Dxp.Data.Exceptions
{
	using ValidationResult = Elteno.Dxp.Data.InformationModel.ValidationResult;

	/// <summary>
	/// Exception that declares that something went wrong in a communication with the Information model service. 
	/// </summary>
	[Serializable]
	[ApiVersion("3.3.0")]
	public sealed class InformationModelException : Exception
	{
		/// <summary>
		/// Used only when a library fault code has no explicit mapping, to log a warning before
		/// falling back to InternalError.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(InformationModelException));

		private readonly string[] dataSources;
		private readonly InformationModelExceptionFaultCode faultCode;
		private readonly string serverStackTrace;
		/// <summary>
		/// Stays null unless the service exception supplied results; the ValidationResults property
		/// substitutes an empty array.
		/// </summary>
		private readonly ValidationResult[] validationResults;

		/// <summary>
		/// Has no inner exception, so ValidationFaultCode returns null and GetDataSourceNames
		/// returns an empty list for such instances.
		/// </summary>
		internal InformationModelException(InformationModelExceptionFaultCode faultCode, string message)
			: this(faultCode, message, null)
		{
		}

		internal InformationModelException(InformationModelExceptionFaultCode faultCode, string message, Exception innerException)
			: base(message, innerException)
		{
			this.faultCode = faultCode;
		}

		/// <summary>
		/// The message and fault code come from the library exception. Server stack trace,
		/// validation results and data sources stay null on this path.
		/// </summary>
		internal InformationModelException(LibraryException libraryException)
			: this(GetFaultCode(libraryException), libraryException.Message, libraryException)
		{
		}

		[DoNotUseOutsideAssembly]
		internal InformationModelException(InformationModelServiceException serviceException)
			: this(GetFaultCode(serviceException), serviceException.Message, serviceException)
		{
			// The chained constructor has already set faultCode and InnerException.
			// ValidationFaultCode and GetDataSourceNames later find the service exception through
			// InnerException rather than through these fields.
			serverStackTrace = serviceException.ServerStackTrace;
			if(serviceException.ValidationResults != null)
			{
				// Each service-side result is wrapped in the data-layer ValidationResult in the
				// same order. When the service list is null, the field is left null.
				var temp = new List<ValidationResult>();
				foreach(ZalviniaValidationResult validationResult in serviceException.ValidationResults)
				{
					temp.Add(new ValidationResult(validationResult));
				}
				validationResults = temp.ToArray();
			}
			dataSources = serviceException.DataSources;
		}

		private InformationModelException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Only these two values are read back. Validation results and data sources are not
			// part of the serialized state.
			faultCode = (InformationModelExceptionFaultCode)info.GetValue("faultCode", typeof(InformationModelExceptionFaultCode));
			serverStackTrace = info.GetString("serverStackTrace");
		}
		
		internal string[] DataSources
		{
			get { return dataSources; }
		}

		internal InformationModelExceptionFaultCode FaultCode
		{
			get { return faultCode; }
		}

		internal string ServerStackTrace
		{
			get { return serverStackTrace; }
		}

		internal string ValidationFaultCode
		{
			get
			{
				// Read live from the inner exception. It is null for library-based instances and
				// for those built from a fault code alone.
				InformationModelServiceException serviceException = InnerException as InformationModelServiceException;
				return serviceException == null ? null : serviceException.ValidationFaultCode;
			}
		}

		internal ValidationResult[] ValidationResults
		{
			// Never returns null. Callers such as BuildValidationMessage and the ImportException
			// constructor can test Length or iterate without a null check.
			get { return validationResults ?? new ValidationResult[0]; }
		}

		#region ISerializable Members

		/// <summary>
		/// Sets the <see cref="SerializationInfo"/> with information about the exception.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		/// <exception cref="System.ArgumentNullException">The <paramref name="info"/> parameter is a null reference.
		///   </exception><PermissionSet><IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1"
		///     Flags="SerializationFormatter"/>
		///   </PermissionSet>
		[ApiVersion("3.3.0")]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("faultCode", faultCode);
			info.AddValue("serverStackTrace", serverStackTrace);
		}

		#endregion


		internal string BuildValidationMessage()
		{
			return BuildValidationMessage(null);
		}

		/// <summary>
		/// A non-empty intro line is followed by two blank lines, then one line per result
		/// description. For example, "Import failed" with two results gives the intro, two empty
		/// lines, then the two descriptions. With no intro and no results, the output is an empty
		/// string.
		/// </summary>
		internal string BuildValidationMessage(string introLine)
		{
			var message = new StringBuilder();
			if (!String.IsNullOrEmpty(introLine))
			{
				message.AppendLine(introLine);
				message.AppendLine();
				message.AppendLine();
			}
			foreach (var validationResult in ValidationResults)
			{
				message.AppendLine(validationResult.LocalizedDescription);
			}
			return message.ToString();
		}

		internal IList<string> GetDataSourceNames()
		{
			// Names come from the inner service exception, not from the dataSources field. Any
			// other cause gives an empty array.
			var serviceException = InnerException as InformationModelServiceException;
			return serviceException == null ? new string[0] : serviceException.GetDataSourceNames();
		}

		/// <summary>
		/// Matches the service's fault string exactly and case-sensitively. Some distinct strings
		/// share a code: DomainNotEmptyError maps to FileNotFound, and both internal-error strings
		/// map to InternalError. A null or unlisted string falls to the default branch, which
		/// returns InternalError.
		/// </summary>
		private static InformationModelExceptionFaultCode GetFaultCode(InformationModelServiceException exception)
		{
			switch (exception.FaultCode)
			{
				case "Client.Offline":
					{
						return InformationModelExceptionFaultCode.ClientOffline;
					}
				case "Server.InformationModelService.ConflictingNameError":
					{
						return InformationModelExceptionFaultCode.ConflictingName;
					}
				case "Server.InformationModelService.DataSourceError":
					{
						return InformationModelExceptionFaultCode.DataSourceError;
					}
				case "Server.InformationModelService.FileNotFoundError":
				case "Server.InformationModelService.DomainNotEmptyError":
					{
						return InformationModelExceptionFaultCode.FileNotFound;
					}
				case "Server.InformationModelService.IncompleteJoinPath":
					{
						return InformationModelExceptionFaultCode.IncompleteJoinPath;
					}
				case "Server.InternalServerError":
				case "Server.InformationModelService.InternalError":
					{
						return InformationModelExceptionFaultCode.InternalError;
					}
				case "Server.InformationModelService.InvalidArgumentError":
					{
						return InformationModelExceptionFaultCode.InvalidArgument;
					}
				case "Server.InformationModelService.InvalidDataSourceIdError":
					{
						return InformationModelExceptionFaultCode.InvalidDataSourceId;
					}
				case "Server.InformationModelService.InvalidDataSourceItemError":
					{
						return InformationModelExceptionFaultCode.InvalidDataSourceItem;
					}
				case "Server.InformationModelService.InvalidDataSourceNameError":
					{
						return InformationModelExceptionFaultCode.InvalidDataSourceName;
					}
				case "Server.InformationModelService.InvalidElementIdError":
					{
						return InformationModelExceptionFaultCode.InvalidElementId;
					}
				case "Server.InformationModelService.InvalidElementTypeError":
					{
						return InformationModelExceptionFaultCode.InvalidElementType;
					}
				case "Server.InformationModelService.InvalidExpressionError":
					{
						return InformationModelExceptionFaultCode.InvalidExpression;
					}
				case "Server.InformationModelService.InvalidJobIdError":
					{
						return InformationModelExceptionFaultCode.InvalidJobId;
					}
				case "Server.InformationModelService.NoDataSourceCredentialsError":
					{
						return InformationModelExceptionFaultCode.NoDataSourceCredentials;
					}
				case "Server.InformationModelService.NoSuchPrincipalError":
					{
						return InformationModelExceptionFaultCode.NoSuchPrincipal;
					}
				case "Server.InformationModelService.NoWritableDataSourceError":
					{
						return InformationModelExceptionFaultCode.NoWritableDataSource;
					}
				case "Server.InformationModelService.NullArgumentError":
					{
						return InformationModelExceptionFaultCode.NullArgument;
					}
				case "Server.InformationModelService.ServerBusy":
					{
						return InformationModelExceptionFaultCode.ServerBusy;
					}
				case "Server.InformationModelService.UnauthorizedError":
					{
						return InformationModelExceptionFaultCode.Unauthorized;
					}
				case "Server.InformationModelService.ValidationError":
					{
						return InformationModelExceptionFaultCode.ValidationError;
					}
				case "Server.InformationModelService.DataSourceBusy":
					{
						return InformationModelExceptionFaultCode.DataSourceBusy;
					}
				default:
					{
						return InformationModelExceptionFaultCode.InternalError;
					}
			}
		}

		/// <summary>
		/// EntryWrongType and LibraryServiceException map to InternalError without logging. Only
		/// values absent from this switch reach the default branch, which logs a warning.
		/// </summary>
		private static InformationModelExceptionFaultCode GetFaultCode(LibraryException libraryException)
		{
			switch(libraryException.FaultCode)
			{
				case LibraryExceptionFaultCode.EntryDoesNotExist:
					{
						return InformationModelExceptionFaultCode.InvalidElementId;
					}
				case LibraryExceptionFaultCode.UserUnauthorized:
					{
						return InformationModelExceptionFaultCode.Unauthorized;
					}
				case LibraryExceptionFaultCode.InvalidSearchExpression:
					{
						return InformationModelExceptionFaultCode.InvalidSearchExpression;
					}
				case LibraryExceptionFaultCode.ClientIsOffline:
					{
						return InformationModelExceptionFaultCode.ClientOffline;
					}
				case LibraryExceptionFaultCode.EntryWrongType:
					{
						return InformationModelExceptionFaultCode.InternalError;
					}
				case LibraryExceptionFaultCode.LibraryServiceException:
					{
						return InformationModelExceptionFaultCode.InternalError;
					}
				default:
					{
						// The warning is the only trace of the original library code, since the
						// result collapses to InternalError.
						Log.WarnFormat("Unknown library exception {0}", libraryException.FaultCode);
						return InformationModelExceptionFaultCode.InternalError;
					}
			}
		}
	}
}
