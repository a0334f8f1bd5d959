/*
 * Identifies a data table by one Guid under the key id. The reload and hierarchy arguments nest it
 * to name tables.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Data/DataUserActions", "IDataTable")]
internal class DataUserActionsDataTable : IJsonable
{
    public DataUserActionsDataTable(System.Guid id) {
        Id = id;
    }
    [JsonProperty("id")]
    public System.Guid Id {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static DataUserActionsDataTable FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DataUserActionsDataTable>(json);
    }
}
