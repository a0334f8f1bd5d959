namespace Elteno.Dxp.Web.Worker.Automation
{
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Security.Cryptography;
    using System.Xml.Serialization;

    /// <summary>
    /// Serialized as member names via EnumMember, so renaming a member changes the wire value.
    /// NotSet is -1, which makes Queued 0 and the rest count up from it; inserting a member shifts
    /// their numbers.
    /// </summary>
    [Elteno.Dxp.Internal.EltenoInternal]
    [DataContract]
    public enum ExecutionStatusCode
    {
        /// <summary>The call could either be never set, or set without status code.</summary>
        [EnumMember(Value = "NotSet")]
        NotSet = -1,
        /// <summary>Job has been accepted and queued for execution.</summary>
        [EnumMember(Value = "Queued")]
        Queued,
        /// <summary>Job is being executed.</summary>
        [EnumMember(Value = "InProgress")]
        InProgress,
        /// <summary>Job execution has finished successfully.</summary>
        [EnumMember(Value = "Finished")]
        Finished,
        /// <summary>Job execution has failed.</summary>
        [EnumMember(Value = "Failed")]
        Failed,
        /// <summary>Execution status can not be provided, for example if the status expired or if the server is shutting down while the job was in progress.</summary>
        [EnumMember(Value = "Missing")]
        Missing,
        /// <summary>Job could not be accepted for queuing.</summary>
        [EnumMember(Value = "Busy")]
        Busy,
        /// <summary>Job was canceled.</summary>
        [EnumMember(Value = "Canceled")]
        Canceled
    }
}
