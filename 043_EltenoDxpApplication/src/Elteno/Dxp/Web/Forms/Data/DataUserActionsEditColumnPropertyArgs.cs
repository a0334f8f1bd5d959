/*
 * Points at one property of one column, given by a table Guid, the column's name and the property
 * name. The column is named by a string, unlike DataUserActionsDataColumn, which uses a column
 * Guid.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Data/DataUserActions", "EditColumnPropertyArgs")]
internal class DataUserActionsEditColumnPropertyArgs : IJsonable
{
    /// <summary>
    /// Nothing is validated here, and null strings are written as null.
    /// </summary>
    public DataUserActionsEditColumnPropertyArgs(System.Guid dataTableId, System.String columnName, System.String propertyName) {
        DataTableId = dataTableId;
        ColumnName = columnName;
        PropertyName = propertyName;
    }
    [JsonProperty("dataTableId")]
    public System.Guid DataTableId {
        get; set;
    }
    [JsonProperty("columnName")]
    public System.String ColumnName {
        get; set;
    }
    [JsonProperty("propertyName")]
    public System.String PropertyName {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static DataUserActionsEditColumnPropertyArgs FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DataUserActionsEditColumnPropertyArgs>(json);
    }
}
