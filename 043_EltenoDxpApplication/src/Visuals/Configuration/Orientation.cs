/*
 * Bar orientation, vertical or horizontal, serialized as "Vertical" and "Horizontal". Vertical is
 * 0, so an unassigned field reads as vertical.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/BarOrientation", "Orientation")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum Orientation
    {
        [EnumMember(Value = "Vertical")]
        Vertical,
        [EnumMember(Value = "Horizontal")]
        Horizontal
    }
}
