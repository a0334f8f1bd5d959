/*
 * Commands of the column-from-marked control: get settings, close, update selected settings, save.
 * StringEnumConverter uses the EnumMember strings, so the JSON carries names, not numbers 0 to 3.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data
{
    [TypeScriptDto("ColumnFromMarked/ColumnFromMarkedControl", "CommandId")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum ColumnFromMarkedCommandId
    {
        [EnumMember(Value = "GetSettings")]
        GetSettings = 0,
        [EnumMember(Value = "Close")]
        Close = 1,
        [EnumMember(Value = "UpdateSelectedSettings")]
        UpdateSelectedSettings = 2,
        [EnumMember(Value = "Save")]
        Save = 3,
    }
}
