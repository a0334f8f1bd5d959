/*
 * Holds a tag collection's current name, its old name, its description, a list of items and a
 * mode. It nests IItemsList objects, so one ToJson call writes the whole list and FromJson
 * rebuilds it. ITagCollectionDialogSettings in turn nests this class.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Application/TagPanel/TagCollectionDialog", "IInitialState")]
internal class IInitialState : IJsonable
{
    public IInitialState(System.String tagCollectionName, System.String tagOldCollectionName, System.String tagCollectionDescription, IItemsList[] tagCollectionList, DialogMode mode) {
        TagCollectionName = tagCollectionName;
        TagOldCollectionName = tagOldCollectionName;
        TagCollectionDescription = tagCollectionDescription;
        TagCollectionList = tagCollectionList;
        Mode = mode;
    }
    [JsonProperty("tagCollectionName")]
    public System.String TagCollectionName {
        get; set;
    }
    [JsonProperty("tagOldCollectionName")]
    public System.String TagOldCollectionName {
        get; set;
    }
    [JsonProperty("tagCollectionDescription")]
    public System.String TagCollectionDescription {
        get; set;
    }
    /// <summary>
    /// Each element serializes through IItemsList's own property attributes. This property has no
    /// NullValueHandling setting, so a null array is written as null rather than left out.
    /// </summary>
    [JsonProperty("tagCollectionList")]
    public IItemsList[] TagCollectionList {
        get; set;
    }
    [JsonProperty("mode")]
    public DialogMode Mode {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static IInitialState FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<IInitialState>(json);
    }
}
