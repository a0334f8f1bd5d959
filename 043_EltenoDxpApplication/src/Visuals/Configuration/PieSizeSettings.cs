/*
 * Wraps a single optional numeric size for JSON exchange. A null Value is left out on write, so
 * the default instance serializes to {} while new PieSizeSettings(0.5) gives {"value":0.5}.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/PieSize", "PieSizeSettings")]
    internal class PieSizeSettings : IJsonable
    {
        public PieSizeSettings(
            double? value = default)
        {
            Value = value;
        }

        [JsonProperty("value", NullValueHandling=NullValueHandling.Ignore)]
        public double? Value { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of PieSizeSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of PieSizeSettings.</returns>
        public static PieSizeSettings FromJson(string json)
        {
            // Json.NET passes the "value" key into the constructor's value parameter. If the key
            // is missing, Value stays null and a later ToJson omits it again.
            return JsonConvert.DeserializeObject<PieSizeSettings>(json);
        }
    }
}
