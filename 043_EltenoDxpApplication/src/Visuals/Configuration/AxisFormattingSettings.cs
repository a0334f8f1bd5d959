/*
 * Carries one axis's formatting choices as a JSON data object. The constructor fills four
 * properties, ToJson writes them with Json.NET, and FromJson reads them back, so a value
 * round-trips through text.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "AxisFormattingSettings")]
    internal class AxisFormattingSettings : IJsonable
    {
        public AxisFormattingSettings(FormattingItem[] items, bool settingsEnabled, bool? isDefault = null, string customSettings = null)
        {
            Items = items;
            SettingsEnabled = settingsEnabled;
            IsDefault = isDefault;
            CustomSettings = customSettings;
        }

        [JsonProperty("items")]
        public FormattingItem[] Items { get; set; }

        [JsonProperty("settingsEnabled")]
        public bool SettingsEnabled { get; set; }

        /// <summary>
        /// Dropped from the JSON when null, so a caller that never passes isDefault produces no
        /// isDefault key. items, by contrast, is written as "items":null when it is null.
        /// </summary>
        [JsonProperty("isDefault", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsDefault { get; set; }

        [JsonProperty("customSettings", NullValueHandling = NullValueHandling.Ignore)]
        public string CustomSettings { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static AxisFormattingSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<AxisFormattingSettings>(json);
        }
    }
}
