/*
 * Describes one list entry as a name, a numeric position and two optional flags. Null flags are
 * left out of the JSON, so an entry built with only a name and an index writes two keys.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Application/TagPanel/TagCollectionDialog", "IItemsList")]
internal class IItemsList : IJsonable
{
    public IItemsList(System.String name, System.Double index, System.Nullable<System.Boolean> selected = default(System.Nullable<System.Boolean>), System.Nullable<System.Boolean> error = default(System.Nullable<System.Boolean>)) {
        Name = name;
        Index = index;
        Selected = selected;
        Error = error;
    }
    [JsonProperty("name")]
    public System.String Name {
        get; set;
    }
    /// <summary>
    /// The keys Index and Selected start with a capital while name and error do not, and the output
    /// keeps these exact spellings. Index is a double, so new IItemsList("a", 3) writes
    /// {"name":"a","Index":3.0}.
    /// </summary>
    [JsonProperty("Index")]
    public System.Double Index {
        get; set;
    }
    [JsonProperty("Selected", NullValueHandling = NullValueHandling.Ignore)]
    public System.Nullable<System.Boolean> Selected {
        get; set;
    }
    [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
    public System.Nullable<System.Boolean> Error {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static IItemsList FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<IItemsList>(json);
    }
}
