/*
 * Scopes a waterfall over all category and color axis values, per categorical color, or per value
 * on the category axis. JSON carries the long EnumMember strings exactly, and the first member is
 * the zero default.
 */
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration {

    [TypeScriptDto("Visuals/Configuration/Properties/WaterfallMode", "WaterfallModeType")]
    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    enum WaterfallModeType {
        [EnumMember(Value = "OverAllCategoryAndColorAxisValues")]
        OverAllCategoryAndColorAxisValues,
        [EnumMember(Value = "PerCategoricalColor")]
        PerCategoricalColor,
        [EnumMember(Value = "PerValueOnCategoryAxis")]
        PerValueOnCategoryAxis
    }
}
