/*
 * Wraps one optional show flag for JSON exchange through Json.NET. ToJson writes it under the key
 * "show" unless it is null, so new ShowSearchFieldSettings(false) gives {"show":false} and the
 * default instance gives {}.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/ShowSearchField", "ShowSearchFieldSettings")]
    internal class ShowSearchFieldSettings : IJsonable
    {
        public ShowSearchFieldSettings(
            bool? show = default)
        {
            Show = show;
        }

        /// <summary>
        /// Nullable so that an explicit false is written, while unset is left out.
        /// </summary>
        [JsonProperty("show", NullValueHandling=NullValueHandling.Ignore)]
        public bool? Show { get; set; }
        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of ShowSearchFieldSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of ShowSearchFieldSettings.</returns>
        public static ShowSearchFieldSettings FromJson(string json)
        {
            // Json.NET passes the "show" key to the constructor's show parameter. When the key is
            // absent, Show is null.
            return JsonConvert.DeserializeObject<ShowSearchFieldSettings>(json);
        }
    }
}
