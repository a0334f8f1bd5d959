/*
 * Operations on an action control as a whole; its only member is written to JSON as the string
 * "AddTrigger".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.ActionControl
{
    [TypeScriptDto("Visuals/Configuration/Properties/ActionControl", "ActionControlOperation")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ActionControlOperation
    {
        [EnumMember(Value = "AddTrigger")]
        AddTrigger
    }
}
