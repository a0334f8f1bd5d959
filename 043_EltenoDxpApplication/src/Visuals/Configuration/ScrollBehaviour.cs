/*
 * Scroll setting for the cross table: always, never or automatic, serialized as the EnumMember
 * strings. Always is 0, so it is the default for an unassigned field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/CrossTableScroll", "ScrollBehaviour")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ScrollBehaviour
    {
        [EnumMember(Value = "Always")]
        Always,
        [EnumMember(Value = "Never")]
        Never,
        [EnumMember(Value = "Automatic")]
        Automatic
    }
}
