/*
 * Groups a required marking-mode object with two optional flags for a visual's interaction setup
 * and serializes them with Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [Internal.TypeScriptDto("Visuals/Configuration/Properties/InteractionMode", "InteractionModeSettings")]
    internal class InteractionModeSettings : Internal.IJsonable
    {
        /// <summary>
        /// markingMode is the only required argument and is always written, as null if null was
        /// passed. interactionMode and uiElement appear in the JSON only when given, so new
        /// InteractionModeSettings(mode).ToJson() holds just the markingMode key.
        /// </summary>
        public InteractionModeSettings(InteractionMarkingModeSettings markingMode, bool? interactionMode = null, bool? uiElement = null)
        {
            this.MarkingMode = markingMode;
            this.InteractionMode = interactionMode;
            this.UiElement = uiElement;
        }

        [JsonProperty("interactionMode", NullValueHandling = NullValueHandling.Ignore)]
        public bool? InteractionMode { get; set; }

        [JsonProperty("markingMode")]
        public InteractionMarkingModeSettings MarkingMode { get; set; }

        [JsonProperty("uiElement", NullValueHandling = NullValueHandling.Ignore)]
        public bool? UiElement { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static InteractionModeSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<InteractionModeSettings>(json);
        }
    }
}
