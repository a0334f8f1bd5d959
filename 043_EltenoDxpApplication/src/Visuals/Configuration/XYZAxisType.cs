/*
 * Names an axis by letter, X, Y or Z, serialized as that single-letter string; X is 0 and so the
 * default for an unset value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "XYZAxisType")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum XYZAxisType
    {
        [EnumMember(Value = "X")]
        X,
        [EnumMember(Value = "Y")]
        Y,
        [EnumMember(Value = "Z")]
        Z
    }
}
