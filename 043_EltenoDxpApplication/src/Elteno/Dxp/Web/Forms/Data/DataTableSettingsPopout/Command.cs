/*
 * Names the settings the data table settings popout can change, one command per setting, each
 * serialized as its EnumMember string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.Data.DataTableSettingsPopout
{
    [TypeScriptDto("Data/DataTableSettingsPopout", "Command")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum Command
    {
        [EnumMember(Value = "LinkedBehavior")]
        LinkedBehavior,

        [EnumMember(Value = "FilterBehavior")]
        FilterBehavior,

        [EnumMember(Value = "ShowInUserInterface")]
        ShowInUserInterface,

        [EnumMember(Value = "CacheCalculatedColumns")]
        CacheCalculatedColumns,

        /// <summary>
        /// A new setting needs both a new member and an EnumMember value here, matching the string
        /// sent in the JSON.
        /// </summary>
        [EnumMember(Value = "ShowPromptForColumnMismatches")]
        ShowPromptForColumnMismatches
    }
}
