using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Configuration;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Used to set BarWidth property.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/BarWidth", "BarWidthSettings")]
    internal class BarWidthSettings : IJsonable
    {
        /// <summary>
        /// Creates a new instance of <see cref="BarWidthSettings"/>
        /// </summary>
        public BarWidthSettings(string visualizationType, double? value = null)
        {
            // VisualizationType is always written, even when it is null, because no null handling
            // is set on it.
            VisualizationType = visualizationType;
            // A null value means no width is set, and it is then left out of the JSON. Zero and
            // negative widths are not rejected.
            Value = value;
        }

        /// <summary>
        /// Width of the bars in the visualization.
        /// </summary>
        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public double? Value { get; set; }
        
        /// <summary>
        /// Type of visualization.
        /// </summary>
        [JsonProperty("visualizationType")]
        public string VisualizationType { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Keys come out in declaration order, value before visualizationType, for example
            // {"value":0.5,"visualizationType":"t"}.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static BarWidthSettings FromJson(string json)
        {
            // A missing "value" key gives null, while the string keeps whatever
            // "visualizationType" held, including null.
            return JsonConvert.DeserializeObject<BarWidthSettings>(json);
        }
    }
}
