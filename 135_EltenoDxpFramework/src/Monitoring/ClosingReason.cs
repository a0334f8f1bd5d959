using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Monitoring
{
	/// <summary>
	/// Serialized by EnumMember text. ClosingByUser is 1.
	/// </summary>
	enum ClosingReason
	{
		/// <summary>
		/// Scheduled updates caused the closing.
		/// </summary>
		[EnumMember(Value = "ScheduledUpdates")]
		ScheduledUpdates = 0,
		/// <summary>
		/// The user is closing the document.
		/// </summary>
		[EnumMember(Value = "ClosingByUser")]
		ClosingByUser
	}
}
