/*
 * Names a data table and an optional list of hierarchy parts. The table nests as an object holding
 * an id, and the parts array is dropped from the JSON when null.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Data/DataUserActions", "AddHierarchyArg")]
internal class DataUserActionsAddHierarchyArg : IJsonable
{
    /// <summary>
    /// A call with only a table leaves HierarchyParts null, so only the table key is written. An
    /// empty array is kept as [].
    /// </summary>
    public DataUserActionsAddHierarchyArg(DataUserActionsDataTable table, System.String[] hierarchyParts = default(System.String[])) {
        Table = table;
        HierarchyParts = hierarchyParts;
    }
    [JsonProperty("table")]
    public DataUserActionsDataTable Table {
        get; set;
    }
    [JsonProperty("hierarchyParts", NullValueHandling = NullValueHandling.Ignore)]
    public System.String[] HierarchyParts {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static DataUserActionsAddHierarchyArg FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DataUserActionsAddHierarchyArg>(json);
    }
}
