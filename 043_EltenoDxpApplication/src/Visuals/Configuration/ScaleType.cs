/*
 * Ways an axis can be scaled: a single scale, a dual scale, or multiple scales keyed to color,
 * trellis or line. JSON carries the EnumMember strings, not the numbers 0 to 4.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "ScaleType")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ScaleType
    {
        [EnumMember(Value = "SingleScale")]
        SingleScale,
        [EnumMember(Value = "DualScale")]
        DualScale,
        [EnumMember(Value = "MultipleColor")]
        MultipleColor,
        [EnumMember(Value = "MultipleTrellis")]
        MultipleTrellis,
        [EnumMember(Value = "MultipleLine")]
        MultipleLine,
    }
}
