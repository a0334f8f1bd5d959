/*
 * Stores a frozen-column value and a table column count as optional numbers and converts them to
 * and from JSON via Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/FrozenColumns", "FrozenColumnsSettings")]
    internal class FrozenColumnsSettings : Internal.IJsonable
    {
        public FrozenColumnsSettings(double? value = null, double? tableNumOfColumns = null)
        {
            this.Value = value;
            this.TableNumOfColumns = tableNumOfColumns;
        }

        /// <summary>
        /// Typed as double, so a whole count such as 2 is written by Newtonsoft.Json as 2.0, and
        /// reading accepts 2 or 2.0 alike; null leaves the key out.
        /// </summary>
        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public double? Value { get; set; }

        [JsonProperty("tableNumOfColumns", NullValueHandling = NullValueHandling.Ignore)]
        public double? TableNumOfColumns { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static FrozenColumnsSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<FrozenColumnsSettings>(json);
        }
    }
}
