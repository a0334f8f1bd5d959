/*
 * Wraps a single optional addIndividualScaleId value for JSON exchange. With no argument the
 * property stays null and ToJson returns "{}".
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "IndividualScaleSettings")]
    internal class IndividualScaleSettings : IJsonable
    {
        public IndividualScaleSettings(IgnoreObject<string> addIndividualScaleId = null)
        {
            AddIndividualScaleId = addIndividualScaleId;
        }

        /// <summary>
        /// Only a null wrapper is dropped; a non-null IgnoreObject&lt;string&gt; is written as a
        /// nested value.
        /// </summary>
        [JsonProperty("addIndividualScaleId", NullValueHandling = NullValueHandling.Ignore)]
        public IgnoreObject<string> AddIndividualScaleId { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static IndividualScaleSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IndividualScaleSettings>(json);
        }
    }
}
