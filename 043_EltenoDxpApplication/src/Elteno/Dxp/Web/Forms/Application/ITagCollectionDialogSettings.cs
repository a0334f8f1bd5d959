/*
 * Bundles a table name, the collection names listed for that table and an optional IInitialState.
 * When no initial state is passed, the key initialState is left out of the JSON and FromJson
 * leaves InitialState null. When it is set, it is written with all its nested items.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Application/TagPanel/TagCollectionDialog", "ITagCollectionDialogSettings")]
internal class ITagCollectionDialogSettings : IJsonable
{
    /// <summary>
    /// The name list has no null handling, so a null list is written as
    /// "tagCollectionNameListFromTable":null.
    /// </summary>
    public ITagCollectionDialogSettings(System.String tableName, System.String[] tagCollectionNameListFromTable, IInitialState initialState = default(IInitialState)) {
        TableName = tableName;
        TagCollectionNameListFromTable = tagCollectionNameListFromTable;
        InitialState = initialState;
    }
    [JsonProperty("tableName")]
    public System.String TableName {
        get; set;
    }
    [JsonProperty("tagCollectionNameListFromTable")]
    public System.String[] TagCollectionNameListFromTable {
        get; set;
    }
    [JsonProperty("initialState", NullValueHandling = NullValueHandling.Ignore)]
    public IInitialState InitialState {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static ITagCollectionDialogSettings FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<ITagCollectionDialogSettings>(json);
    }
}
