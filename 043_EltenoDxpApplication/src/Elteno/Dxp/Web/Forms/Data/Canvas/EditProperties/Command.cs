/*
 * Names the commands that the edit-properties part of the data canvas exchanges as JSON.
 * StringEnumConverter reads and writes each member as the string in its EnumMember attribute, so
 * the wire text stays fixed even if a member is renamed. An unknown string fails deserialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.Data.Canvas.EditProperties
{
    [TypeScriptDto("DataCanvas/EditProperties", "Command")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum Command
    {
        [EnumMember(Value = "SetEditModeEnabled")]
        SetEditModeEnabled,

        [EnumMember(Value = "SetColumnSearchString")]
        SetColumnSearchString,

        [EnumMember(Value = "SetColumnPropertySearchString")]
        SetColumnPropertySearchString,

        [EnumMember(Value = "SetTablePropertySearchString")]
        SetTablePropertySearchString,

        [EnumMember(Value = "NavigateToFinalTable")]
        NavigateToFinalTable,

        [EnumMember(Value = "SetSelection")]
        SetSelection,

        [EnumMember(Value = "SetSortOrder")]
        SetSortOrder,

        [EnumMember(Value = "ClearSortOrder")]
        ClearSortOrder,

        /// <summary>
        /// This is the last member, so its default integer value is 8.
        /// </summary>
        [EnumMember(Value = "SetEditColumnTarget")]
        SetEditColumnTarget
    }
}
