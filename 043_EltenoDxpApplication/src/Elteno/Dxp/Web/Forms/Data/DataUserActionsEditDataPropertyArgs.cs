/*
 * Names a data property by its type and its name under the keys propertyType and propertyName. It
 * adds the name to the single field that DataUserActionsAddDataPropertyArgs carries.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Data/DataUserActions", "EditDataPropertyArgs")]
internal class DataUserActionsEditDataPropertyArgs : IJsonable
{
    /// <summary>
    /// Both arguments are required, and a null name is still written, as "propertyName":null.
    /// </summary>
    public DataUserActionsEditDataPropertyArgs(DataUserActionsDataPropertyType propertyType, System.String propertyName) {
        PropertyType = propertyType;
        PropertyName = propertyName;
    }
    [JsonProperty("propertyType")]
    public DataUserActionsDataPropertyType PropertyType {
        get; set;
    }
    [JsonProperty("propertyName")]
    public System.String PropertyName {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static DataUserActionsEditDataPropertyArgs FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<DataUserActionsEditDataPropertyArgs>(json);
    }
}
