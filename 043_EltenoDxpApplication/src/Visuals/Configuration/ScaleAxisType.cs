/*
 * Identifies which scale axis a setting targets: the X and Y axes, or the three axes of a 3D plot.
 * Values run 0 to 4 in the listed order, and JSON uses the EnumMember strings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "ScaleAxisType")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ScaleAxisType
    {
        [EnumMember(Value = "ScaleAxisX")]
        ScaleAxisX,
        [EnumMember(Value = "ScaleAxisY")]
        ScaleAxisY,
        [EnumMember(Value = "ScaleAxis3DX")]
        ScaleAxis3DX,
        [EnumMember(Value = "ScaleAxis3DY")]
        ScaleAxis3DY,
        [EnumMember(Value = "ScaleAxis3DZ")]
        ScaleAxis3DZ,
    }
}
