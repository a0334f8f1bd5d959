/*
 * Bar layout choices: stacked, side by side, or stacked to 100 percent. StringEnumConverter writes
 * the EnumMember strings, so any reader of the JSON must use exactly "StackedBars100Percent" and
 * the others.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/BarLayout", "Layout")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum Layout
    {
        [EnumMember(Value = "Stacked")]
        Stacked,
        [EnumMember(Value = "SideBySide")]
        SideBySide,
        [EnumMember(Value = "StackedBars100Percent")]
        StackedBars100Percent
    }
}
