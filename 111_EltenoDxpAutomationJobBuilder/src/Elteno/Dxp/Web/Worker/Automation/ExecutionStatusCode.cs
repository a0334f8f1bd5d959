/*
 * Lists the states an automation execution can report; data contract serialization writes each
 * member as its EnumMember string, not its number.
 */
namespace Elteno.Dxp.Web.Worker.Automation {
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// Defines the possible status codes for an execution.
    /// </summary>
    [Elteno.Dxp.Internal.EltenoInternalAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute()]
    public enum ExecutionStatusCode {
        
        /// <summary>
        /// Because NotSet is -1, the enum's default zero value is Queued, so an unassigned field
        /// reads as Queued.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute(Value = "NotSet")]
        NotSet = -1,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute(Value = "Queued")]
        Queued = 0,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute(Value = "InProgress")]
        InProgress = 1,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute(Value = "Finished")]
        Finished = 2,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute(Value = "Failed")]
        Failed = 3,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute(Value = "Missing")]
        Missing = 4,
        
        [global::System.Runtime.Serialization.EnumMemberAttribute(Value = "Busy")]
        Busy = 5,
        
        /// <summary>
        /// Changing an EnumMember Value changes the serialized text even if the number stays the
        /// same.
        /// </summary>
        [global::System.Runtime.Serialization.EnumMemberAttribute(Value = "Canceled")]
        Canceled = 6,
    }
}
