/*
 * Carries a single optional on/off flag to and from JSON. The flag has three states: true and
 * false are both written under "isEnabled", while null drops the key so that ToJson returns {}.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/ShadowIndication", "ShadowIndicationSettings")]
    internal class ShadowIndicationSettings : IJsonable
    {
        public ShadowIndicationSettings(
            bool? isEnabled = default)
        {
            IsEnabled = isEnabled;
        }

        [JsonProperty("isEnabled", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IsEnabled { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of ShadowIndicationSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of ShadowIndicationSettings.</returns>
        public static ShadowIndicationSettings FromJson(string json)
        {
            // Json.NET feeds "isEnabled" into the constructor's isEnabled parameter.
            // {"isEnabled":true} gives IsEnabled true, and {} leaves it null rather than false.
            return JsonConvert.DeserializeObject<ShadowIndicationSettings>(json);
        }
    }
}
