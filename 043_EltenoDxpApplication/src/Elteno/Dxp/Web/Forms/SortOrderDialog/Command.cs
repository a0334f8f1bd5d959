/*
 * Lists the sort order dialog commands for fetching sample values and their count, setting a sort
 * order and loading values. Each command is sent as its EnumMember string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.SortOrderDialog
{
    [TypeScriptDto("Data/SortOrderDialog", "Command")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum Command
    {
        [EnumMember(Value = "GetSampleValues")]
        GetSampleValues,

        [EnumMember(Value = "GetSampleValuesCount")]
        GetSampleValuesCount,

        [EnumMember(Value = "SetSortOrder")]
        SetSortOrder,

        [EnumMember(Value = "LoadValues")]
        LoadValues
    }
}
