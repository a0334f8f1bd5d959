/*
 * Identifies a column by the Guid of its table and the Guid of the column, written as two
 * hyphenated strings under tableId and columnId. The attribute gives the shape the name IColumn
 * rather than the class name.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Data/DataUserActions", "IColumn")]
internal class DataUserActionsDataColumn : IJsonable
{
    public DataUserActionsDataColumn(System.Guid tableId, System.Guid columnId) {
        TableId = tableId;
        ColumnId = columnId;
    }
    [JsonProperty("tableId")]
    public System.Guid TableId {
        get; set;
    }
    [JsonProperty("columnId")]
    public System.Guid ColumnId {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static DataUserActionsDataColumn FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DataUserActionsDataColumn>(json);
    }
}
