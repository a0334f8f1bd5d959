/*
 * Carries an optional transparency value as JSON; the value is a double, and no range check is
 * made here.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Transparency", "TransparencySettings")]
    internal class TransparencySettings : IJsonable
    {
        public TransparencySettings(double? value = null)
        {
            Value = value;
        }

        /// <summary>
        /// Left out when null, so the default constructor yields "{}" and new
        /// TransparencySettings(0.5) yields {"value":0.5}.
        /// </summary>
        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public double? Value { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static TransparencySettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<TransparencySettings>(json);
        }
    }
}
