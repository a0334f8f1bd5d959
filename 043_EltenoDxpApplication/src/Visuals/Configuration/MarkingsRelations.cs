/*
 * Logical relation between markings, AND or OR, serialized as those uppercase strings; AND is 0
 * and so the default.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration {

    [TypeScriptDto("Visuals/Configuration/Properties/DataLimitations", "MarkingsRelations")]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    enum MarkingsRelations {
        [EnumMember(Value = "AND")]
        AND,
        [EnumMember(Value = "OR")]
        OR
    }
}
