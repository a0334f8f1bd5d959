using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// A failed call to one of the server's web services: the fault code and message the server
	/// sent (or the client made up), and the server's stack trace when it sent one.
	/// </summary>
	[Serializable]
	public class ServiceException : Exception
	{
		/// <summary>The fault code used when the server gave none.</summary>
		public const string UnknownFaultCode = "Client.Unknown";

		/// <summary>Creates a service exception with a fault code and a message.</summary>
		protected ServiceException(string faultCode, string message, string serverStackTrace, Exception innerException)
			: base(message, innerException)
		{
			this.FaultCode = faultCode;
			this.ServerStackTrace = serverStackTrace;
		}

		/// <summary>Wraps another service exception, keeping its fault data, in a more specific type.</summary>
		protected ServiceException(ServiceException serviceException)
			: this(serviceException.FaultCode, serviceException.Message, serviceException.ServerStackTrace, serviceException.InnerException ?? serviceException)
		{
		}

		/// <summary>Deserialization constructor.</summary>
		protected ServiceException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.FaultCode = info.GetString(nameof(FaultCode));
			this.ServerStackTrace = info.GetString(nameof(ServerStackTrace));
		}

		/// <summary>The fault code, such as "Server.UserDirectoryService.NoSuchPrincipalError".</summary>
		public string FaultCode { get; }

		/// <summary>Same as <see cref="FaultCode"/>.</summary>
		public string ErrorCode => this.FaultCode;

		/// <summary>The stack trace the server sent with the fault, or null.</summary>
		public string ServerStackTrace { get; }

		/// <inheritdoc />
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue(nameof(FaultCode), this.FaultCode);
			info.AddValue(nameof(ServerStackTrace), this.ServerStackTrace);
		}

		/// <summary>
		/// Turns a SOAP fault into a plain <see cref="ServiceException"/>; any other exception is
		/// returned as it is.
		/// </summary>
		public static Exception CreateStandardException(Exception exception)
		{
			return CreateCustomException(exception);
		}

		/// <summary>
		/// Turns a SOAP fault into a plain <see cref="ServiceException"/>; any other exception is
		/// returned as it is.
		/// </summary>
		public static Exception CreateCustomException(Exception exception)
		{
			return CreateCustomException<ServiceException, FaultInfo>(exception, serviceException => serviceException, null);
		}

		/// <summary>
		/// Turns a SOAP fault whose detail is <typeparamref name="TFault"/> (or any other fault)
		/// into <typeparamref name="T"/> through <paramref name="create"/>. Other exceptions go to
		/// <paramref name="otherException"/> when given, else they are returned as they are.
		/// </summary>
		public static Exception CreateCustomException<T, TFault>(Exception exception, Func<ServiceException, T> create, Func<Exception, Exception> otherException)
			where T : ServiceException
			where TFault : FaultInfo
		{
			if (exception == null)
			{
				throw new ArgumentNullException(nameof(exception));
			}

			if (exception is T)
			{
				return exception;
			}

			if (exception is ServiceException alreadyWrapped)
			{
				return create(alreadyWrapped);
			}

			if (exception is FaultException<TFault> typedFault)
			{
				TFault detail = typedFault.Detail;
				return create(new ServiceException(
					detail?.errorCode ?? typedFault.Code?.Name ?? UnknownFaultCode,
					detail?.message ?? typedFault.Message,
					detail?.stackTrace,
					exception));
			}

			if (exception is FaultException fault)
			{
				string code = fault.Code == null ? UnknownFaultCode : (fault.Code.SubCode?.Name ?? fault.Code.Name);
				return create(new ServiceException(code, fault.Message, null, exception));
			}

			return otherException != null ? otherException(exception) : exception;
		}

		/// <summary>Creates a service exception that the client makes itself, with a fault code and a message.</summary>
		public static ServiceException CreateSpecificServiceException(string faultCode, string message)
		{
			return new ServiceException(faultCode, message, null, null);
		}
	}
}
