/*
 * Selects how coloring is applied: fixed, continuous, categorical or segment. JSON carries each
 * EnumMember string, while the numeric values follow declaration order from 0 to 3.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Visuals.Configuration.ColorBy
{
    [TypeScriptDto("Visuals/Configuration/Properties/Coloring/ColorBy", "ColorMethod")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ColorMethod
    {
        [EnumMember(Value = "Fixed")]
        Fixed,
        [EnumMember(Value = "Continuous")]
        Continuous,
        [EnumMember(Value = "Categorical")]
        Categorical,
        [EnumMember(Value = "Segment")]
        Segment,
    }
}
