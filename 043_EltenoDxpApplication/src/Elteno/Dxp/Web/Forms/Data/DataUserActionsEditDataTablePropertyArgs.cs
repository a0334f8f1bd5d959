/*
 * Points at a named property of one data table, given by the table's Guid and the property name,
 * and moves the pair to and from JSON. It matches DataUserActionsEditColumnPropertyArgs without
 * the column name.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Data/DataUserActions", "EditDataTablePropertyArgs")]
internal class DataUserActionsEditDataTablePropertyArgs : IJsonable
{
    public DataUserActionsEditDataTablePropertyArgs(System.Guid dataTableId, System.String propertyName) {
        DataTableId = dataTableId;
        PropertyName = propertyName;
    }
    [JsonProperty("dataTableId")]
    public System.Guid DataTableId {
        get; set;
    }
    [JsonProperty("propertyName")]
    public System.String PropertyName {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static DataUserActionsEditDataTablePropertyArgs FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DataUserActionsEditDataTablePropertyArgs>(json);
    }
}
