using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Configuration;
#pragma warning disable CS0108 // Disable warning for shadowing inherited members (needed for the factory components where it's not known if the TypeScriptDto attribute will be applied to the component)

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Used to set BarOrientation property.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/BarOrientation", "BarOrientationSettings")]
    internal class BarOrientationSettings : IJsonable
    {
        /// <summary>
        /// Creates a new instance of BarOrientationSettings
        /// </summary>
        public BarOrientationSettings(Orientation? orientation = null)
        {
            // A null orientation means not set, and it is then left out of the JSON.
            Orientation = orientation;
        }

        /// <summary>
        /// Orientation of the bars in the visualization.
        /// </summary>
        [JsonProperty("orientation", NullValueHandling = NullValueHandling.Ignore)]
        public Orientation? Orientation { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // When Orientation is null this gives {}. Otherwise it gives the enum's integer value,
            // for example {"orientation":1}.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static BarOrientationSettings FromJson(string json)
        {
            // A missing "orientation" key gives null, not the enum's zero value.
            return JsonConvert.DeserializeObject<BarOrientationSettings>(json);
        }
    }
}
