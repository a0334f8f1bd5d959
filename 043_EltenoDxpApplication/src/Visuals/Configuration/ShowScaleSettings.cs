/*
 * Holds one optional visibility flag and converts it to and from JSON. ToJson writes it under
 * "isVisible" when it is true or false and omits the key when it is null. For example, new
 * ShowScaleSettings(true) gives {"isVisible":true}.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/ShowScale", "ShowScaleSettings")]
    internal class ShowScaleSettings : IJsonable
    {
        public ShowScaleSettings(
            bool? isVisible = default)
        {
            IsVisible = isVisible;
        }

        /// <summary>
        /// Only null is skipped, so an explicit false still reaches the output.
        /// </summary>
        [JsonProperty("isVisible", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IsVisible { get; set; }
        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of ShowScaleSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of ShowScaleSettings.</returns>
        public static ShowScaleSettings FromJson(string json)
        {
            // Json.NET binds "isVisible" to the constructor parameter of the same name, leaving it
            // null if the key is missing.
            return JsonConvert.DeserializeObject<ShowScaleSettings>(json);
        }
    }
}
