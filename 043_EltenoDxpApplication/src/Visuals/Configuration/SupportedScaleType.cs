/*
 * Pairs a merge key string with a ScaleType as a JSON object, written and read back through
 * Newtonsoft.Json defaults.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/ScaleTypeDropdown", "SupportedScaleType")]
    internal class SupportedScaleType : IJsonable
    {
        /// <summary>
        /// Both values are always written, so a null mergeKey appears as "mergeKey":null; FromJson
        /// passes the JSON values into this constructor.
        /// </summary>
        public SupportedScaleType(string mergeKey, ScaleType scaleType)
        {
            MergeKey = mergeKey;
            ScaleType = scaleType;
        }

        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        [JsonProperty("scaleType")]
        public ScaleType ScaleType { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static SupportedScaleType FromJson(string json)
        {
            return JsonConvert.DeserializeObject<SupportedScaleType>(json);
        }
    }

}
