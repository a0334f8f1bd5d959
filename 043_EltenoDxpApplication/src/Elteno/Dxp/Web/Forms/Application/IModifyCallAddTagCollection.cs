/*
 * Gathers a collection name, a description, the tag names and a table name, all under capitalised
 * JSON keys. No key is omitted on null, so a null Tags array is written as "Tags":null rather than
 * dropped.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Application/TagPanel/TagCollectionDialog", "IModifyCallAddTagCollection")]
internal class IModifyCallAddTagCollection : IJsonable
{
    public IModifyCallAddTagCollection(System.String collectionName, System.String description, System.String[] tags, System.String tableName) {
        CollectionName = collectionName;
        Description = description;
        Tags = tags;
        TableName = tableName;
    }
    [JsonProperty("CollectionName")]
    public System.String CollectionName {
        get; set;
    }
    [JsonProperty("Description")]
    public System.String Description {
        get; set;
    }
    /// <summary>
    /// The JSON keeps the array order, so tags are read back in the order they were given. An empty
    /// array is written as [].
    /// </summary>
    [JsonProperty("Tags")]
    public System.String[] Tags {
        get; set;
    }
    [JsonProperty("TableName")]
    public System.String TableName {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static IModifyCallAddTagCollection FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<IModifyCallAddTagCollection>(json);
    }
}
