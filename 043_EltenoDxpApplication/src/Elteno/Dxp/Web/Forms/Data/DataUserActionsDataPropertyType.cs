/*
 * Says whether a data property belongs to a data table or a data column. It is sent as "DataTable"
 * or "DataColumn".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data
{
    [TypeScriptDto("Data/DataUserActions", "DataPropertyType")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum DataUserActionsDataPropertyType
    {
        [EnumMember(Value = "DataTable")]
        DataTable = 0,
        [EnumMember(Value = "DataColumn")]
        DataColumn = 1,
    }
}
