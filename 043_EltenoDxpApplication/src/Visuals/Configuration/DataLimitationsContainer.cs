using System;
using Elteno.Dxp.Data;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Serializable DataLimitationsContainer class
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/DataLimitations", "DataLimitationsContainer")]
    internal class DataLimitationsContainer : IJsonable
    {
        /// <summary>
        /// Creates an instance of DataLimitationsContainer
        /// </summary>
        /// <param name="mergeKey"></param>
        /// <param name="items"></param>
        public DataLimitationsContainer(string mergeKey, DataLimitationItem[] items)
        {
            // The merge key is not checked for null or uniqueness. It is written as given, and
            // null is written as null.
            MergeKey = mergeKey;
            // The items array is stored by reference. A null array is written as "items": null.
            Items = items;
        }

        /// <summary>
        /// A unique string identifier
        /// </summary>
        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        /// <summary>
        /// Items in the DataLimitationsContainer
        /// </summary>
        [JsonProperty("items")]
        public DataLimitationItem[] Items { get; set; }
        
        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Each DataLimitationItem is written following its own serialization rules.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static DataLimitationsContainer FromJson(string json)
        {
            // Deserialization goes through the constructor, so the parameter names must keep
            // matching "mergeKey" and "items".
            return JsonConvert.DeserializeObject<DataLimitationsContainer>(json);
        }
    }
}
