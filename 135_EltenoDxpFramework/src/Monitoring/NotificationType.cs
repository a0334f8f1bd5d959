using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Monitoring
{
	/// <summary>
	/// Explicit numbers and EnumMember strings are both part of the serialized form, so keep both
	/// fixed.
	/// </summary>
	enum NotificationType
	{
		/// <summary>
		/// machine is running out of space in a temp folder (with limitations)
		/// </summary>
		[EnumMember(Value = "LowTempDisk")]
		LowTempDisk = 0,
		/// <summary>
		/// There are two ways this kicks in, a value of what the threshold is, typically 24 hours or higher, and the other is when a user requests it.
		/// 
		/// This refers to how long the service has been running for
		/// </summary>
		[EnumMember(Value = "LongUpTime")]
		LongUpTime = 1,
		/// <summary>
		/// Memory / CPU becomes the bottleneck.
		/// </summary>
		[EnumMember(Value = "ExcessivePaging")]
		ExcessivePaging = 2,
		/// <summary>
		/// This appears when there are a lot of error messages, often this is an indicator that something is not working / stable in the environment.
		/// </summary>
		[EnumMember(Value = "ManyErrors")]
		ManyErrors = 3,
		/// <summary>
		/// BlockedThreadPool also appears as a RecycleReason with the same number, 4.
		/// </summary>
		[EnumMember(Value = "BlockedThreadPool")]
		BlockedThreadPool = 4,
		[EnumMember(Value = "BlockedMemoryStatusUpdater")]
		BlockedMemoryStatusUpdater = 5,

		/// <summary>
		/// Initialization of the Chromium Embedded Framework.
		/// </summary>
		[EnumMember(Value = "CefInitialization")]
		CefInitialization = 6,
		/// <summary>
		/// StartStop has value 7.
		/// </summary>
		[EnumMember(Value = "StartStop")]
		StartStop = 7,
		[EnumMember(Value = "RecycleProcess")]
		RecycleProcess = 8
	}
}
