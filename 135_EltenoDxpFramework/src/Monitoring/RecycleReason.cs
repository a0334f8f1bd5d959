using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Monitoring
{
	/// <summary>
	/// Explicit values from 0 to 7. Unknown is last at 7, so a new reason needs a new number.
	/// </summary>
	enum RecycleReason : int
	{
		/// <summary>
		/// idle period exceeds the threshold, that period is typically used to do memory cleaning operations, for instance, defragging memory
		/// </summary>
		[EnumMember(Value = "Idle")]
		Idle = 0,
		/// <summary>
		/// Service long uptime: exceeds the uptime threshold
		/// </summary>
		[EnumMember(Value = "LongUptime")]
		LongUptime = 1,
		/// <summary>
		/// Users logged in: 0 active users exceeds recycleWhenNoActiveUsers threshold.
		/// </summary>
		[EnumMember(Value = "UsersLoggedIn")]
		UsersLoggedIn = 2,
		/// <summary>
		/// Out of disk: indicates the disk that service was running on ran out of storage space or went below 10 megabytes.
		/// </summary>
		[EnumMember(Value = "OutOfDisk")]
		OutOfDisk = 3,
		/// <summary>
		/// Blocked thread pool: Occurs when number of concurrent service calls blocks the service for more than two minutes.
		/// </summary>
		[EnumMember(Value = "BlockedThreadPool")]
		BlockedThreadPool = 4,
		/// <summary>
		/// Automation Services jobs running: occurs when a job / job execution is active whiel the Automation Services is immediately triggered.
		/// </summary>
		[EnumMember(Value = "AutomationServicesJobsRunning")]
		AutomationServicesJobsRunning = 5,
		/// <summary>
		/// Recycle too early: indicates detection of a possible build-up of a Distributed Garbage Collection issue.
		/// </summary>
		[EnumMember(Value = "TooEarly")]
		TooEarly = 6,
		/// <summary>
		/// Indicates an unknown reason.
		/// </summary>
		[EnumMember(Value = "Unknown")]
		Unknown = 7
	}
}
