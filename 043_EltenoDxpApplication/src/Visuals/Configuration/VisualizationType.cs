/*
 * Geometry kind, polygon, point or line, placed under the Weight property path. It uses a fully
 * qualified converter attribute because Newtonsoft.Json is not imported here.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Weight", "VisualizationType")]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    enum VisualizationType
    {
        [EnumMember(Value = "Polygon")]
        Polygon,
        [EnumMember(Value = "Point")]
        Point,
        [EnumMember(Value = "Line")]
        Line
    }
}
