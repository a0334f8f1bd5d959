using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Monitoring
{
	/// <summary>
	/// Serialized by EnumMember text. OpenedByUser is 1.
	/// </summary>
	enum OpenedReason
	{
		/// <summary>
		/// Scheduled updates caused the opening.
		/// </summary>
		[EnumMember(Value = "ScheduledUpdates")]
		ScheduledUpdates = 0,
		/// <summary>
		/// The user opened the document.
		/// </summary>
		[EnumMember(Value = "OpenedByUser")]
		OpenedByUser
	}
}
