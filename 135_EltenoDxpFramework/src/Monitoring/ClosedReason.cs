using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Monitoring
{
	/// <summary>
	/// Each EnumMember string equals the member name, so serialized text survives renumbering.
	/// Members after the first are numbered by declaration order, so reordering changes the
	/// integers. Renaming a member still keeps the serialized text only while its EnumMember string
	/// is left unchanged.
	/// </summary>
	enum ClosedReason
	{
		/// <summary>
		/// The user logged out.
		/// </summary>
		[EnumMember(Value = "UserLoggedOut")]
		UserLoggedOut = 0,
		/// <summary>
		/// The document was closed as a result of an exception.
		/// </summary>
		[EnumMember(Value = "Exception")]
		Exception,
		/// <summary>
		/// The administrator closed the document.
		/// </summary>
		[EnumMember(Value = "ClosedByAdministrator")]
		ClosedByAdministrator,
		/// <summary>
		/// The user closed the document.
		/// </summary>
		[EnumMember(Value = "ClosedByUser")]
		ClosedByUser,
		/// <summary>
		/// The user canceled document opening by closing the browser.
		/// </summary>
		[EnumMember(Value = "CanceledByUser")]
		CanceledByUser,
		/// <summary>
		/// Scheduled updates caused the document to close.
		/// </summary>
		[EnumMember(Value = "ScheduledUpdates")]
		ScheduledUpdates,
		/// <summary>
		/// The user changed to a different server.
		/// </summary>
		[EnumMember(Value = "DifferentServer")]
		DifferentServer,
		/// <summary>
		/// The server was restarted.
		/// </summary>
		[EnumMember(Value = "Restart")]
		Restart,
		/// <summary>
		/// The document was idle and the user was not around.
		/// </summary>
		[EnumMember(Value = "Idle")]
		Idle,
		/// <summary>
		/// The document server for this document was stale.
		/// </summary>
		[EnumMember(Value = "Stale")]
		Stale,
		/// <summary>
		/// The reason for closing is unknown.
		/// </summary>
		[EnumMember(Value = "Unknown")]
		Unknown
	}
}
