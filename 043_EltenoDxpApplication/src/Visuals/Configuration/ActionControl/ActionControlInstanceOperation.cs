/*
 * Operations on one action control instance: attach or detach an action, delete the trigger, or
 * move it up or down.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.ActionControl
{
    [TypeScriptDto("Visuals/Configuration/Properties/ActionControlInstance", "ActionControlInstanceOperation")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum ActionControlInstanceOperation
    {
        /// <summary>
        /// StringEnumConverter reads and writes the EnumMember string, so editing that string
        /// changes the JSON but renaming the member alone does not.
        /// </summary>
        [EnumMember(Value = "AttachAction")]
        AttachAction,
        [EnumMember(Value = "DetachAction")]
        DetachAction,
        [EnumMember(Value = "DeleteTrigger")]
        DeleteTrigger,
        [EnumMember(Value = "MoveUp")]
        MoveUp,
        [EnumMember(Value = "MoveDown")]
        MoveDown
    }
}
