using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// A class that contains the properties needed to control the visibility
    /// of the layers control.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/ShowLayersControl", "ShowLayersControlSettings")]
    internal class ShowLayersControlSettings : IJsonable
    {
#pragma warning disable CS1591
        
        /// <summary>
        /// Deserialization uses this constructor; a missing "visible" key gives null, not false.
        /// </summary>
        public ShowLayersControlSettings(
            bool? visible = default)
        {
            Visible = visible;
        }

        /// <summary>
        /// A null Visible is left out of the JSON, so the panel sees no key.
        /// </summary>
        [JsonProperty("visible", NullValueHandling=NullValueHandling.Ignore)]
        public bool? Visible { get; set; }
        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of ShowLayersControlSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of ShowLayersControlSettings.</returns>
        public static ShowLayersControlSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ShowLayersControlSettings>(json);
        }
#pragma warning restore CS1591
    }
}
