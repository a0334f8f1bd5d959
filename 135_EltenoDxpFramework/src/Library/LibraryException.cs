/*
 * Turns failures from the library and user directory services, from reflection calls, or from
 * local checks into one exception type that carries a LibraryExceptionFaultCode. Service fault
 * strings are turned into fault codes by GetFaultCode, which falls back to a default chosen by
 * each constructor. GetDefaultMessage later turns the stored code into a localized resource
 * string. The three private fields are assigned only in constructors and are read through getters.
 */
namespace Elteno.Dxp.Framework.Library
{
	using System;
	using System.Reflection;

	using Elteno.Dxp.Framework;
	using Elteno.Dxp.Services;
	using Elteno.Dxp.Services.Library;
	using Elteno.Dxp.Services.UserDirectory;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents errors that occur in the Elteno client Library system. 
	/// </summary>
	/// <remarks>Use the FaultCode property to determine the cause of the exception.</remarks>
	[ApiVersion("2.0")]
	public class LibraryException : Exception
	{
		/// <summary>
		/// Constructors that do not assign this field leave it at the enum's zero value.
		/// </summary>
		private LibraryExceptionFaultCode faultCode;
		/// <summary>
		/// Holds the raw service fault code string; it is set only when wrapping a
		/// LibraryServiceException and is null otherwise.
		/// </summary>
		private string faultString;
		private string serverStackTrace;

		internal LibraryException(string message) : base(message)
		{
		}

		internal LibraryException() : base() { }

		internal LibraryException(string nonLocalizedMessage, Exception innerException) : base(nonLocalizedMessage, innerException) { }

		/// <summary>
		/// A fault code that GetFaultCode does not recognize maps to UserDirectoryException. The
		/// raw string and server stack trace are not kept here.
		/// </summary>
		internal LibraryException(UserDirectoryServiceException serviceException) : base(serviceException.Message, serviceException)
		{
			this.faultCode = GetFaultCode(serviceException.FaultCode, LibraryExceptionFaultCode.UserDirectoryException);
		}

		internal LibraryException(LibraryServiceException serviceException) : base(serviceException.Message, serviceException)
		{
			this.faultCode = GetFaultCode(serviceException.FaultCode, LibraryExceptionFaultCode.LibraryServiceException);
			// The raw code is kept even when it was mapped. For example,
			// "Client.LibraryService.QueryTimeout" gives FaultCode QueryTimeout while FaultString
			// still holds the full service text.
			this.faultString = serviceException.FaultCode;
			this.serverStackTrace = serviceException.ServerStackTrace;
		}

		/// <summary>
		/// The inner exception passed to the base is the target's InnerException, so one reflection
		/// wrapper is dropped. The outer exception's message is still used, and the fault code is
		/// always Other.
		/// </summary>
		internal LibraryException(TargetInvocationException targetInvocationException) : base(targetInvocationException.Message, targetInvocationException.InnerException)
		{
			this.faultCode = LibraryExceptionFaultCode.Other;
		}

		/// <summary>
		/// No message is passed, so Message is the base Exception default; GetDefaultMessage can
		/// supply text for the code.
		/// </summary>
		internal LibraryException(LibraryExceptionFaultCode faultCode)
		{
			this.faultCode = faultCode;
		}

		internal LibraryException(LibraryExceptionFaultCode faultCode, string message) : base(message)
		{
			this.faultCode = faultCode;
		}

		/// <summary>
		/// Matching is exact and case-sensitive. A null error falls through to the default, because
		/// a string switch with no null case sends null there. For example, "Client.Offline" gives
		/// ClientIsOffline, while "client.offline" returns defaultFaultCode.
		/// </summary>
		private static LibraryExceptionFaultCode GetFaultCode(string error, LibraryExceptionFaultCode defaultFaultCode)
		{
			switch (error)
			{
				case "Client.LibraryService.ItemDoesNotExist":
					return LibraryExceptionFaultCode.EntryDoesNotExist;
				case "Client.LibraryService.ItemAlreadyExists":
					return LibraryExceptionFaultCode.EntryExist;
				case "Client.LibraryService.InsufficientAccess":
					return LibraryExceptionFaultCode.InsufficientPermissions;
				case "Client.LibraryService.InvalidSearchExpression":
					return LibraryExceptionFaultCode.InvalidSearchExpression;
				case "Client.LibraryService.QueryTimeout":
					return LibraryExceptionFaultCode.QueryTimeout;
				case "Client.Offline":
					return LibraryExceptionFaultCode.ClientIsOffline;
				// This case matches a full server message, not a short code, so any change in its
				// wording falls to the default.
				case "com.elteno.ws.library.LibraryException: The library isn't running":
					return LibraryExceptionFaultCode.LibraryServiceNotRunning;
				default:
					return defaultFaultCode;
			}
		}

		/// <summary>
		/// Gets the fault code of the exception.
		/// </summary>
		public LibraryExceptionFaultCode FaultCode
		{
			[ApiVersion("2.0")]
			get { return this.faultCode; }
		}

		internal string FaultString
		{
			get { return this.faultString; }
		}

		internal string ServerStackTrace
		{
			get { return this.serverStackTrace; }
		}		

		/// <summary>
		/// Chooses a localized resource string by FaultCode. A code with no case here, including a
		/// value outside the listed members, yields an empty string rather than null.
		/// </summary>
		internal string GetDefaultMessage()
		{
			switch (FaultCode)
			{
				case LibraryExceptionFaultCode.Undefined:
				    return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionUndefinedMessage;
				case LibraryExceptionFaultCode.EntryTitleInvalid:
				    return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionEntryTitleInvalidMessage;
				case LibraryExceptionFaultCode.EntryExist:
				    return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionEntryExistMessage;
				case LibraryExceptionFaultCode.EntryDoesNotExist:
				    return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionEntryDoesNotExistMessage;
				case LibraryExceptionFaultCode.InvalidParent:
				    return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionInvalidParentMessage;
				case LibraryExceptionFaultCode.EntryWrongType:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionEntryWrongTypeMessage;
				case LibraryExceptionFaultCode.UserDirectoryException:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionUserDirectoryExceptionMessage;
				case LibraryExceptionFaultCode.ClientIsOffline:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionClientIsOfflineMessage;
				case LibraryExceptionFaultCode.UserUnauthorized:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionUserUnauthorizedMessage;
				case LibraryExceptionFaultCode.UnexpectedResult:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionUnexpectedResultMessage;
				case LibraryExceptionFaultCode.AttachmentFailure:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionAttachmentFailureMessage;
				case LibraryExceptionFaultCode.LibraryServiceException:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionLibraryServiceExceptionMessage;
				case LibraryExceptionFaultCode.LibraryServiceNotRunning:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionLibraryServiceNotRunningMessage;
				case LibraryExceptionFaultCode.LibraryAccessControlServiceException:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionLibraryAccessControlServiceExceptionMessage;
				case LibraryExceptionFaultCode.InsufficientPermissions:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionInsufficientPermissionsMessage;
				case LibraryExceptionFaultCode.InvalidSearchExpression:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionInvalidSearchExpressionMessage;
				case LibraryExceptionFaultCode.QueryTimeout:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionQueryTimeoutMessage;
				case LibraryExceptionFaultCode.Other:
					return global::Elteno.Dxp.Framework.Properties.Resources.LibraryExceptionOtherMessage;
				default:
					return string.Empty;
			}
		}
	}
}
