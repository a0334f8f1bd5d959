/*
 * Kinds of data limitation: by marking, filter, expression or stream, serialized as the EnumMember
 * strings. The converter attribute is fully qualified because this file does not import
 * Newtonsoft.Json.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration {

    [TypeScriptDto("Visuals/Configuration/Properties/DataLimitations", "LimitationTypes")]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    enum LimitationTypes {
        [EnumMember(Value = "Marking")]
        Marking,        
        [EnumMember(Value = "Filter")]
        Filter,
        [EnumMember(Value = "Expression")]
        Expression,
        [EnumMember(Value = "Stream")]
        Stream
    }
}
