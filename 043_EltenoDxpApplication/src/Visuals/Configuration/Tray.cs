using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

#pragma warning disable CS0108 // Disable warning for shadowing inherited members (needed for the factory components where it's not known if the TypeScriptDto attribute will be applied to the component)

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// This is a wrapper that carries the axis tray settings for one web view. AxisTraySettings is
    /// a string that has already been serialized, so it travels as a quoted JSON string, not as a
    /// nested object.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Components/AxisTray", "Tray")]
    internal class Tray : IJsonable
    {
        /// <summary>
        /// Creates a new instance of Tray
        /// </summary>
        /// <param name="webViewId"></param>
        /// <param name="axisTraySettings"></param>
        /// <param name="key"></param>
        public Tray(Guid webViewId, string axisTraySettings, AxisTrayKey key)
        {
            // This constructor is the one Newtonsoft uses on deserialization, so its parameter
            // names must keep matching the JSON keys.
            WebViewId = webViewId;
            // Neither a null nor an empty string is checked. A null value is written as
            // "axisTraySettings": null.
            AxisTraySettings = axisTraySettings;
            Key = key;
        }

        /// <summary>
        /// WebView Id.
        /// </summary>
        [JsonProperty("webViewId")]
        public Guid WebViewId { get; set; }

        /// <summary>
        /// Axis tray settings.
        /// </summary>
        [JsonProperty("axisTraySettings")]
        public string AxisTraySettings { get; set; }

        /// <summary>
        /// The key for the tray.
        /// </summary>
        [JsonProperty("key")]
        public AxisTrayKey Key { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // AxisTraySettings is escaped as a string value inside this JSON. The receiver has to
            // parse it a second time to get at its contents.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static Tray FromJson(string json)
        {
            // The inner settings string is returned exactly as it appears in the JSON and is not
            // parsed.
            return JsonConvert.DeserializeObject<Tray>(json);
        }
    }
}
