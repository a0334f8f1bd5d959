using System;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Library
{
	/// <summary>
	/// enum describing possible faults
	/// </summary>
	[ApiVersion("2.0")]
	public enum LibraryExceptionFaultCode
	{
		/// <summary>
		/// undefined fault code
		/// </summary>
		[ApiVersion("2.0")]
		Undefined = 0,

		/// <summary>
		/// entry title is not valid
		/// </summary>
		[ApiVersion("2.0")]
		EntryTitleInvalid = 1,

		/// <summary>
		/// entry already exist
		/// </summary>
		[ApiVersion("2.0")]
		EntryExist = 2,

		/// <summary>
		/// entry does not exist
		/// </summary>
		[ApiVersion("2.0")]
		EntryDoesNotExist = 3,

		/// <summary>
		/// invalid parent
		/// </summary>
		[ApiVersion("2.0")]
		InvalidParent = 4,

		/// <summary>
		/// entry has wrong type
		/// </summary>
		[ApiVersion("2.0")]
		EntryWrongType = 5,

		/// <summary>
		/// user directory fault
		/// </summary>
		[ApiVersion("2.0")]
		UserDirectoryException = 6,

		/// <summary>
		/// library is offline
		/// </summary>
		[ApiVersion("2.0")]
		ClientIsOffline = 7,

		/// <summary>
		/// user is unauthorized to perform this action.
		/// </summary>
		[ApiVersion("2.0")]
		UserUnauthorized = 8,

		/// <summary>
		/// got an unexpected result from the library server
		/// </summary>
		[ApiVersion("2.0")]
		UnexpectedResult = 9,

		/// <summary>
		/// file could not be attached
		/// </summary>
		[ApiVersion("2.0")]
		AttachmentFailure = 10,

		/// <summary>
		/// general exception occurred in the library service. Look there for details.
		/// </summary>
		[ApiVersion("2.0")]
		LibraryServiceException = 11,

		/// <summary>
		/// the library service is not running.
		/// </summary>
		[ApiVersion("2.0")]
		LibraryServiceNotRunning = 12,

		/// <summary>
		/// Exception from library service while performing ACL operations.
		/// </summary>
		[ApiVersion("3.0.0")]
		LibraryAccessControlServiceException = 13,

		/// <summary>
		/// Indicates that the user has insufficient permissions to perform a specific action.
		/// </summary>
		[ApiVersion("3.0.0")]
		InsufficientPermissions = 14,
	
		/// <summary>
		/// Indicates that the search expression is invalid.
		/// </summary>
		[ApiVersion("3.0.0")]
		InvalidSearchExpression = 15,
		/// <summary>
		/// Indicates that the query execution timed out.
		/// </summary>
		[ApiVersion("10.4.0")]
		QueryTimeout = 16,

		/// <summary>
		/// other fault code. This is not a specific error.
		/// </summary>
		[ApiVersion("2.0")]
		Other = 30,

		/// <summary>
		/// The analysis is locked by another operation.
		/// </summary>
		AnalysisLocked = 31
	}
}
