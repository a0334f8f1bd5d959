/*
 * Records which side a scale is docked to, or no side, as a JSON data object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "ScalePositionState")]
    internal class ScalePositionState : IJsonable
    {
        public ScalePositionState(ScaleDock? scaleDock = null)
        {
            ScaleDock = scaleDock;
        }

        /// <summary>
        /// The converter writes the dock as its member name. When the nullable value is null the
        /// key is dropped, so new ScalePositionState().ToJson() returns "{}".
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("scaleDock", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleDock? ScaleDock { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ScalePositionState FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ScalePositionState>(json);
        }
    }
}
