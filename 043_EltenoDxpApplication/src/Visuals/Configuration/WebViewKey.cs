/*
 * Keys that configuration actions use to name a web view: the data card, axis formatting, the left
 * and right scale position controls, adding an individual scale, and label rendering.
 * StringEnumConverter writes these as the EnumMember strings, so anything reading the JSON must
 * match them exactly.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Actions", "WebViewKey")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum WebViewKey
    {
        [EnumMember(Value = "DataCardWebView")]
        DataCardWebView,
        [EnumMember(Value = "AxisFormatting")]
        AxisFormatting,
        [EnumMember(Value = "ScalePositionControlLeft")]
        ScalePositionControlLeft,
        [EnumMember(Value = "ScalePositionControlRight")]
        ScalePositionControlRight,
        [EnumMember(Value = "AddIndividualScaleControl")]
        AddIndividualScaleControl,
        [EnumMember(Value = "LabelRendering")]
        LabelRendering
    }
}
