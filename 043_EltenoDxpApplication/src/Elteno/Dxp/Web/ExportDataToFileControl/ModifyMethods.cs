/*
 * Names the modifying calls of the export-to-file control. Json.NET writes and reads them as their
 * EnumMember strings, CloseDialog and SaveData.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.ExportDataToFileControl
{
    [TypeScriptDto("ExportDataToFileControl", "ModifyMethods")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ModifyMethods
    {
        [EnumMember(Value = "CloseDialog")]
        CloseDialog = 0,
        [EnumMember(Value = "SaveData")]
        SaveData = 1,
    }
}
