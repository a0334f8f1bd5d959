/*
 * Pairs an optional expression with an optional time-label flag and converts both to and from
 * JSON. Either can be set alone, since each is dropped when null. For example, new
 * TimeAxisSettings(showTimeLabel: true).ToJson() gives {"showTimeLabel":true}.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/TimeAxis", "TimeAxisSettings")]
    internal class TimeAxisSettings : IJsonable
    {
        public TimeAxisSettings(
            string expression = null,
            bool? showTimeLabel = default)
        {
            Expression = expression;
            ShowTimeLabel = showTimeLabel;
        }

        [JsonProperty("expression", NullValueHandling=NullValueHandling.Ignore)]
        public string Expression { get; set; }

        /// <summary>
        /// Nullable, so an explicit false is written while an unset value is left out.
        /// </summary>
        [JsonProperty("showTimeLabel", NullValueHandling=NullValueHandling.Ignore)]
        public bool? ShowTimeLabel { get; set; }


        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of TimeAxisSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of TimeAxisSettings.</returns>
        public static TimeAxisSettings FromJson(string json)
        {
            // Both keys bind to the constructor parameters of the same names, and missing keys
            // stay null.
            return JsonConvert.DeserializeObject<TimeAxisSettings>(json);
        }
    }
}
