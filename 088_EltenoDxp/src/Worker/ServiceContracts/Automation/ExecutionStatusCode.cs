using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

// ReSharper disable CheckNamespace
namespace Elteno.Dxp.Worker.ServiceContracts.Automation
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Status codes for automation jobs.
    /// </summary>
	[EltenoInternal]
	[DataContract]
    public enum ExecutionStatusCode
    {
        /// <summary>
        /// Property has not been set yet. This is a state that a property might have if you just created the these settings, but not set the properties.
        /// </summary>
        [EnumMember(Value="NotSet")]
        NotSet = -1,
        /// <summary>
        /// The job is queued.
        /// </summary>
        [EnumMember(Value="Queued")]
	    Queued,
        /// <summary>
        /// The job is in progress.
        /// </summary>
        [EnumMember(Value="InProgress")]
	    InProgress,
        /// <summary>
        /// The job finished.
        /// </summary>
        [EnumMember(Value="Finished")]
	    Finished,
        /// <summary>
        /// The job failed.
        /// </summary>
        [EnumMember(Value="Failed")]
	    Failed,
        /// <summary>
        /// The job is missing.
        /// </summary>
        [EnumMember(Value="Missing")]
	    Missing,
        /// <summary>
        /// The job processor is busy.
        /// </summary>
        [EnumMember(Value="Busy")]
        Busy,
        /// <summary>
        /// The job was canceled.
        /// </summary>
        [EnumMember(Value="Canceled")]
        Canceled
    }
}
