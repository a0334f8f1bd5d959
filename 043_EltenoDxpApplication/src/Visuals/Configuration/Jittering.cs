/*
 * Models jittering as a JitteringSettings list of per-axis entries plus an optional lock flag.
 * Each JitteringAxis is identified by its JitteringAxisType merge key and may carry a numeric
 * amount. The whole tree round-trips through Newtonsoft.Json, with the axes array nested inline.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/Jittering", "JitteringSettings")]
    internal class JitteringSettings : Internal.IJsonable
    {
        public JitteringSettings(JitteringAxis[] axes, bool? lockValues = null)
        {
            this.Axes = axes;
            this.LockValues = lockValues;
        }

        /// <summary>
        /// Always written, so a null array appears as "axes":null and an empty one as [].
        /// </summary>
        [JsonProperty("axes")]
        public JitteringAxis[] Axes { get; set; }

        [JsonProperty("lockValues", NullValueHandling = NullValueHandling.Ignore)]
        public bool? LockValues { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static JitteringSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<JitteringSettings>(json);
        }
    }

    [Internal.TypeScriptDto("Visuals/Configuration/Properties/Jittering", "JitteringAxis")]
    internal class JitteringAxis : Internal.IJsonable
    {
        public JitteringAxis(JitteringAxisType mergeKey, double? value = null)
        {
            this.MergeKey = mergeKey;
            this.Value = value;
        }

        [JsonProperty("mergeKey")]
        public JitteringAxisType MergeKey { get; set; }

        /// <summary>
        /// Omitted when null, so an axis with no amount serializes to its mergeKey alone.
        /// </summary>
        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public double? Value { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static JitteringAxis FromJson(string json)
        {
            return JsonConvert.DeserializeObject<JitteringAxis>(json);
        }
    }
}
