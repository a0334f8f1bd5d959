/*
 * Holds a single three-state flag and moves it between C# and JSON through Json.NET. ToJson writes
 * true or false under "isEnabled" and skips the key when the flag is null, so the default instance
 * becomes {}.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/ShowDistribution", "ShowDistributionSettings")]
    internal class ShowDistributionSettings : IJsonable
    {
        public ShowDistributionSettings(
            bool? isEnabled = default)
        {
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Keeping the type nullable lets unset differ from false: only null is dropped on write.
        /// </summary>
        [JsonProperty("isEnabled", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IsEnabled { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of ShowDistributionSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of ShowDistributionSettings.</returns>
        public static ShowDistributionSettings FromJson(string json)
        {
            // The constructor's isEnabled parameter receives the "isEnabled" key, and an absent
            // key stays null.
            return JsonConvert.DeserializeObject<ShowDistributionSettings>(json);
        }
    }
}
