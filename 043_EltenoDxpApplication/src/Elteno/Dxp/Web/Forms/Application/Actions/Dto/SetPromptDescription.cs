/*
 * Carries a name and a description as one JSON object under the keys name and description, and
 * turns it into JSON text and back through Newtonsoft.Json with default settings.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application.Actions.Dto;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Application/DataFunctionInputControl", "SetPromptDescription")]
internal class SetPromptDescription : IJsonable
{
    public SetPromptDescription(System.String name, System.String description) {
        Name = name;
        Description = description;
    }
    [JsonProperty("name")]
    public System.String Name {
        get; set;
    }
    [JsonProperty("description")]
    public System.String Description {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    /// <summary>
    /// Json.NET builds the object through the two-argument constructor, matching keys to parameter
    /// names without regard to case. A missing key passes null, and the text null yields a null
    /// result.
    /// </summary>
    public static SetPromptDescription FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<SetPromptDescription>(json);
    }
}
