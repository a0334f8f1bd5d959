/*
 * Names the column, table, hierarchy, data property and reload commands of the data user actions.
 * They are sent as EnumMember strings through Json.NET's StringEnumConverter. Each string equals
 * its member name, so the text on the wire is the member name itself.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data
{
    [TypeScriptDto("Data/DataUserActions", "CommandId")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum DataUserActionsCommandId
    {
        /// <summary>
        /// Values are explicit and run from 0 to 20 with no gaps, so each number identifies one
        /// command whatever the declaration order.
        /// </summary>
        [EnumMember(Value="DeleteColumns")]
        DeleteColumns = 0,
        [EnumMember(Value = "HideColumns")]
        HideColumns = 1,
        /// <summary>
        /// HandleDeleteColumns has its own string and number, 2, separate from DeleteColumns at 0,
        /// so the converter never maps one onto the other.
        /// </summary>
        [EnumMember(Value = "HandleDeleteColumns")]
        HandleDeleteColumns = 2,
        [EnumMember(Value = "UnhideColumn")]
        UnhideColumn = 3,
        [EnumMember(Value = "AddCalculatedColumn")]
        AddCalculatedColumn = 4,
        [EnumMember(Value = "EditCalculatedColumn")]
        EditCalculatedColumn = 5,
        [EnumMember(Value = "SetSortOrder")]
        SetSortOrder = 6,
        [EnumMember(Value = "EditDisplayValuesSettings")]
        EditDisplayValuesSettings = 7,
        [EnumMember(Value = "EditColumnFormattingSettings")]
        EditColumnFormattingSettings = 8,
        [EnumMember(Value = "ShowFxTuningPopout")]
        ShowFxTuningPopout = 9,
        [EnumMember(Value = "AddHierarchy")]
        AddHierarchy = 10,
        [EnumMember(Value = "EditHierarchy")]
        EditHierarchy = 11,
        [EnumMember(Value = "AddDataProperty")]
        AddDataProperty = 12,
        [EnumMember(Value = "EditDataProperty")]
        EditDataProperty = 13,
        [EnumMember(Value = "EditColumnProperty")]
        EditColumnProperty = 14,
        [EnumMember(Value = "EditDataTableProperty")]
        EditDataTableProperty = 15,
        [EnumMember(Value = "EditDataFunctionInputs")]
        EditDataFunctionInputs = 16,
        [EnumMember(Value = "SelectPrimaryKey")]
        SelectPrimaryKey = 17,
        [EnumMember(Value = "ReloadAllData")]
        ReloadAllData = 18,
        [EnumMember(Value = "ReloadLinkedData")]
        ReloadLinkedData = 19,
        [EnumMember(Value = "ShowColumnFromMarked")]
        ShowColumnFromMarked = 20,
    }
}
