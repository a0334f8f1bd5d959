/*
 * Ascending or descending order, placed with statistical measures by its TypeScriptDto path; JSON
 * uses the names, and Ascending is the zero default.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/StatisticalMeasures", "SortingOrder")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum SortingOrder
    {
        [EnumMember(Value = "Ascending")]
        Ascending,
        [EnumMember(Value = "Descending")]
        Descending
    }
}
