/*
 * Wraps a single data property type in a JSON object under the key propertyType, written and read
 * through Newtonsoft.Json. The attribute names the shape AddDataPropertyArgs, which is shorter
 * than the class name.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Data/DataUserActions", "AddDataPropertyArgs")]
internal class DataUserActionsAddDataPropertyArgs : IJsonable
{
    public DataUserActionsAddDataPropertyArgs(DataUserActionsDataPropertyType propertyType) {
        PropertyType = propertyType;
    }
    /// <summary>
    /// No converter is named here, so the value's JSON form comes from its type and the default
    /// settings.
    /// </summary>
    [JsonProperty("propertyType")]
    public DataUserActionsDataPropertyType PropertyType {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static DataUserActionsAddDataPropertyArgs FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DataUserActionsAddDataPropertyArgs>(json);
    }
}
