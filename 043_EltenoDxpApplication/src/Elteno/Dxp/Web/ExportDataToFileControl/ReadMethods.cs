/*
 * Names the read calls of the export-to-file control. Each goes over JSON as its EnumMember
 * string, and its number is not sent.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.ExportDataToFileControl
{
    [TypeScriptDto("ExportDataToFileControl", "ReadMethods")]
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ReadMethods
    {
        [EnumMember(Value = "GetDialogData")]
        GetDialogData = 0,
        [EnumMember(Value = "ChangeActiveTable")]
        ChangeActiveTable = 1,
    }
}
