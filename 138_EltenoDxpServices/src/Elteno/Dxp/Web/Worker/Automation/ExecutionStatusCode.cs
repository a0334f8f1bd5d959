using System.Reflection;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Worker.Automation
{
	/// <summary>
	/// Specifies the execution status code.
	/// </summary>
	[EltenoInternal]
	[DataContract]
	public enum ExecutionStatusCode
	{
		/// <summary>
		/// Not set
		/// </summary>
		[EnumMember(Value = "NotSet")]
		NotSet = -1,
		/// <summary>
		/// Action or script was queued.
		/// </summary>
		[EnumMember(Value = "Queued")]
		Queued = 0,
		/// <summary>
		/// Action or script is in progress.
		/// </summary>
		[EnumMember(Value = "InProgress")]
		InProgress = 1,
		/// <summary>
		/// Action or script was completed.
		/// </summary>
		[EnumMember(Value = "Finished")]
		Finished = 2,
		/// <summary>
		/// Action or script failed.
		/// </summary>
		[EnumMember(Value = "Failed")]
		Failed = 3,
		/// <summary>
		/// Action or script wasn't found in database.
		/// </summary>
		[EnumMember(Value = "Missing")]
		Missing = 4,
		/// <summary>
		/// An action or script was busy. 
		/// The automation source was busy processing too many concurrent requests. 
		/// The same request can successfully processed at a later point in time.
		/// </summary>
		[EnumMember(Value = "Busy")]
		Busy = 5,
		/// <summary>
		/// Action or script was canceled.
		/// </summary>
		[EnumMember(Value = "Canceled")]
		Canceled = 6
	}
}
