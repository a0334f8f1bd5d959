/*
 * Records one change as a status, a new value and an optional old value, serialized with
 * Newtonsoft.Json. The old value is dropped from the JSON when null, so an object built without it
 * writes only status and newValue.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Application/TagPanel/TagCollectionDialog", "Changes")]
internal class Changes : IJsonable
{
    public Changes(ChangesStatus status, System.String newValue, System.String oldValue = default(System.String)) {
        Status = status;
        NewValue = newValue;
        OldValue = oldValue;
    }
    [JsonProperty("status")]
    public ChangesStatus Status {
        get; set;
    }
    /// <summary>
    /// Declared before NewValue, so with both values set the keys come out as status, oldValue,
    /// newValue. A null value leaves the key out entirely, and reading it back gives null.
    /// </summary>
    [JsonProperty("oldValue", NullValueHandling = NullValueHandling.Ignore)]
    public System.String OldValue {
        get; set;
    }
    [JsonProperty("newValue")]
    public System.String NewValue {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static Changes FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<Changes>(json);
    }
}
