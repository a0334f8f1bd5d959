/*
 * Describes one scale-type entry keyed by merge key, with optional active and supported flags, for
 * JSON exchange; ScaleTypesList groups these entries.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "ScaleTypeItem")]
    internal class ScaleTypeItem : IJsonable
    {
        /// <summary>
        /// Only isActive and isSupported may be null; a flag that is not given is omitted rather
        /// than written as false.
        /// </summary>
        public ScaleTypeItem(string mergeKey, ScaleType scaleType, bool? isActive = null, bool? isSupported = null)
        {
            MergeKey = mergeKey;
            ScaleType = scaleType;
            IsActive = isActive;
            IsSupported = isSupported;
        }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        [JsonProperty("isActive", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsActive { get; set; }

        [JsonProperty("isSupported", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsSupported { get; set; }

        /// <summary>
        /// No StringEnumConverter is applied here, so scaleType is written in Json.NET's default
        /// form for its type.
        /// </summary>
        [JsonProperty("scaleType")]
        public ScaleType ScaleType { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ScaleTypeItem FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ScaleTypeItem>(json);
        }
    }
}
