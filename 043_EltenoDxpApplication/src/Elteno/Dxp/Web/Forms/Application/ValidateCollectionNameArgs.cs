/*
 * Pairs a collection name with a table name under the keys CollectionName and TableName, the same
 * spellings the add and edit payloads use. It moves them to and from JSON through Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Application;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Application/TagPanel/TagCollectionDialog", "ValidateCollectionNameArgs")]
internal class ValidateCollectionNameArgs : IJsonable
{
    /// <summary>
    /// Both values are stored as given and nothing here checks them, so empty or null names pass
    /// through to the JSON unchanged.
    /// </summary>
    public ValidateCollectionNameArgs(System.String collectionName, System.String tableName) {
        CollectionName = collectionName;
        TableName = tableName;
    }
    [JsonProperty("CollectionName")]
    public System.String CollectionName {
        get; set;
    }
    [JsonProperty("TableName")]
    public System.String TableName {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static ValidateCollectionNameArgs FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<ValidateCollectionNameArgs>(json);
    }
}
