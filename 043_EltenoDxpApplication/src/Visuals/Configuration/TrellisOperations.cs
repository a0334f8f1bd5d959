/*
 * Two trellis operations, setting the trellis-by type or a plain set, carried in JSON by the
 * strings "SetTrellisByType" and "Set".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration {
    [TypeScriptDto("Visuals/Configuration/Properties/TrellisBy", "TrellisOperations")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum TrellisOperations {
        [EnumMember(Value = "SetTrellisByType")]
        SetTrellisByType,
        [EnumMember(Value = "Set")]
        Set
    }
}
