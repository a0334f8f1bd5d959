/*
 * Lists data tables as an array of table objects under the key tables, each written as an object
 * holding its id. The array is written in the given order. A null array is written as null and an
 * empty one as [].
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Data/DataUserActions", "ReloadDataArg")]
internal class DataUserActionsReloadDataArg : IJsonable
{
    public DataUserActionsReloadDataArg(DataUserActionsDataTable[] tables) {
        Tables = tables;
    }
    [JsonProperty("tables")]
    public DataUserActionsDataTable[] Tables {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static DataUserActionsReloadDataArg FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DataUserActionsReloadDataArg>(json);
    }
}
