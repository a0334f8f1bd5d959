/*
 * Has the same fields as IModifyCallAddTagCollection, plus the previous collection name and an
 * array of Changes, so one payload carries both the resulting tag list and the per-item changes.
 * Each Changes element serializes under its own rules and drops oldValue when null. Every key of
 * this class is written even when its value is null.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Application/TagPanel/TagCollectionDialog", "IModifyCallEditTagCollection")]
internal class IModifyCallEditTagCollection : IJsonable
{
    public IModifyCallEditTagCollection(System.String collectionName, System.String oldCollectionName, System.String description, System.String[] tags, Changes[] changes, System.String tableName) {
        CollectionName = collectionName;
        OldCollectionName = oldCollectionName;
        Description = description;
        Tags = tags;
        Changes = changes;
        TableName = tableName;
    }
    [JsonProperty("CollectionName")]
    public System.String CollectionName {
        get; set;
    }
    [JsonProperty("OldCollectionName")]
    public System.String OldCollectionName {
        get; set;
    }
    [JsonProperty("Description")]
    public System.String Description {
        get; set;
    }
    [JsonProperty("Tags")]
    public System.String[] Tags {
        get; set;
    }
    /// <summary>
    /// Inside this class the name Changes denotes both this property and its element type, and C#
    /// tells them apart by context. Renaming either one needs care.
    /// </summary>
    [JsonProperty("Changes")]
    public Changes[] Changes {
        get; set;
    }
    [JsonProperty("TableName")]
    public System.String TableName {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static IModifyCallEditTagCollection FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<IModifyCallEditTagCollection>(json);
    }
}
