/*
 * Wraps one nullable flag and converts it to and from JSON with Json.NET. A set value, true or
 * false, appears as {"isEnabled":false} and similar. An unset value is omitted, producing {}.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/ShowCellBorders", "ShowCellBordersSettings")]
    internal class ShowCellBordersSettings : IJsonable
    {
        public ShowCellBordersSettings(
            bool? isEnabled = default)
        {
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Nullable on purpose: false must still be written, while null means the key is absent.
        /// </summary>
        [JsonProperty("isEnabled", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IsEnabled { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of ShowCellBordersSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of ShowCellBordersSettings.</returns>
        public static ShowCellBordersSettings FromJson(string json)
        {
            // Binding goes through the constructor's isEnabled parameter, and a missing key yields
            // null.
            return JsonConvert.DeserializeObject<ShowCellBordersSettings>(json);
        }
    }
}
