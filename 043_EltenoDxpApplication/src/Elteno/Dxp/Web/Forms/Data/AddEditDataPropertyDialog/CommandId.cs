/*
 * Commands of the add/edit data property dialog, numbered 0 to 5. Json.NET writes and reads them
 * as their EnumMember strings, so a received "OK" maps to OK (4). Any other string fails to
 * convert rather than falling back to Initialize.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data.AddEditDataPropertyDialog
{
    [TypeScriptDto("DataCanvas/AddEditDataPropertyDialog", "CommandId")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum CommandId
    {
        [EnumMember(Value = "Initialize")]
        Initialize = 0,
        [EnumMember(Value = "PropertyNameChanged")]
        PropertyNameChanged = 1,
        [EnumMember(Value = "DescriptionChanged")]
        DescriptionChanged = 2,
        [EnumMember(Value = "DataTypeChanged")]
        DataTypeChanged = 3,
        [EnumMember(Value = "OK")]
        OK = 4,
        [EnumMember(Value = "Close")]
        Close = 5,
    }
}
