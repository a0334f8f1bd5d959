using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Used to set BarLayout property.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/BarLayout", "BarLayoutSettings")]
    internal class BarLayoutSettings : IJsonable
    {
        /// <summary>
        /// Creates a new instance of BarLayoutSettings
        /// </summary>
        public BarLayoutSettings(Layout layout)
        {
            // Layout is not nullable and has no null handling, so "layout" is always written, even
            // at the enum's zero value.
            Layout = layout;
        }
        
        /// <summary>
        /// Layout of the bars in the visualization.
        /// </summary>
        [JsonProperty("layout")]
        public Layout Layout { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // The layout is written as an integer, since no StringEnumConverter is applied, for
            // example {"layout":0}.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static BarLayoutSettings FromJson(string json)
        {
            // A missing "layout" key gives the zero value of Layout through the constructor.
            return JsonConvert.DeserializeObject<BarLayoutSettings>(json);

        }
    }
}
