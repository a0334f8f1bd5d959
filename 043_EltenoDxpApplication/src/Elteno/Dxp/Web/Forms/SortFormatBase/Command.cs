/*
 * Lists the SortFormatBase dialog commands: closing with Ok or Cancel, picking a table or column
 * to copy from, querying the copyable candidates, and applying the copy. Each command is sent as
 * its EnumMember string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Web.Forms.SortFormatBase
{
    [TypeScriptDto("Data/SortFormatBase", "Command")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum Command
    {
        [EnumMember(Value = "Cancel")]
        Cancel,

        [EnumMember(Value = "Ok")]
        Ok,

        [EnumMember(Value = "ApplyCopy")]
        ApplyCopy,

        /// <summary>
        /// The copy commands come in groups: a visible-list query and a count query for tables, the
        /// same pair for columns, Set commands to pick a source, and ApplyCopy.
        /// </summary>
        [EnumMember(Value = "GetVisibleCopyableTables")]
        GetVisibleCopyableTables,

        [EnumMember(Value = "GetCopyableTableCount")]
        GetCopyableTableCount,

        [EnumMember(Value = "GetVisibleCopyableColumns")]
        GetVisibleCopyableColumns,

        [EnumMember(Value = "GetCopyableColumnCount")]
        GetCopyableColumnCount,

        [EnumMember(Value = "SetTableToCopyFrom")]
        SetTableToCopyFrom,

        [EnumMember(Value = "SetColumnToCopyFrom")]
        SetColumnToCopyFrom

    }
}
