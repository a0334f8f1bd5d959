/*
 * Places the legend on the left or the right. The JSON carries "Left" or "Right", and
 * StringEnumConverter rejects any other string when deserializing.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Legend", "LegendPosition")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum LegendPosition
    {
        [EnumMember(Value = "Left")]
        Left,
        [EnumMember(Value = "Right")]
        Right
    }
}
