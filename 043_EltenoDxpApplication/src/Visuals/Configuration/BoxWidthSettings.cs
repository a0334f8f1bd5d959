using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Used to BoxWidth property.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/BoxWidth", "BoxWidthSettings")]
    internal class BoxWidthSettings : IJsonable
    {
        /// <summary>
        /// Creates a new instance of BoxWidthSettings
        /// </summary>
        public BoxWidthSettings(double? value = null)
        {
            // No range check is made on the value. Null means no width is set, and the key is then
            // left out of the JSON.
            Value = value;
        }

        /// <summary>
        /// Width of the boxes in the visualization.
        /// </summary>
        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public double? Value { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // A null Value gives {}, and 0.5 gives {"value":0.5}.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static BoxWidthSettings FromJson(string json)
        {
            // A missing "value" key leaves Value null through the constructor default.
            return JsonConvert.DeserializeObject<BoxWidthSettings>(json);
        }
    }
}
