/*
 * Pairs a name with a label in a JSON object keyed name and label, written and read through
 * Newtonsoft.Json. It has the same shape as SetPromptDescription with a different second key.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application.Actions.Dto;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Application/DataFunctionInputControl", "SetPromptLabel")]
internal class SetPromptLabel : IJsonable
{
    public SetPromptLabel(System.String name, System.String label) {
        Name = name;
        Label = label;
    }
    [JsonProperty("name")]
    public System.String Name {
        get; set;
    }
    [JsonProperty("label")]
    public System.String Label {
        get; set;
    }
    /// <summary>
    /// Output is compact with keys in declaration order, e.g. new SetPromptLabel("a", "b") gives
    /// {"name":"a","label":"b"}.
    /// </summary>
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static SetPromptLabel FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<SetPromptLabel>(json);
    }
}
