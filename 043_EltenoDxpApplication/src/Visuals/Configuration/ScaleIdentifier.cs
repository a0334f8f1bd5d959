/*
 * Identifies a scale by merge key and display name, with an optional color and indeterminate flag.
 * It is the base that ConfiguredScale extends, so these properties also appear in every
 * ConfiguredScale JSON.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "ScaleIdentifier")]
    internal class ScaleIdentifier : IJsonable
    {
        /// <summary>
        /// color and isIndeterminate default to null and are then left out, so new
        /// ScaleIdentifier("k", "Name").ToJson() gives {"mergeKey":"k","displayName":"Name"}.
        /// </summary>
        public ScaleIdentifier(string mergeKey, string displayName, string color = null, bool? isIndeterminate = null)
        {
            MergeKey = mergeKey;
            DisplayName = displayName;
            Color = color;
            IsIndeterminate = isIndeterminate;
        }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
        public string Color { get; set; }

        [JsonProperty("isIndeterminate", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsIndeterminate { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ScaleIdentifier FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ScaleIdentifier>(json);
        }
    }
}
