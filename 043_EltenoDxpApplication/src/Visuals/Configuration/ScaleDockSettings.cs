/*
 * Lists which scales sit on the left and which on the right, each as an array of ScaleIdentifier,
 * for JSON exchange. A side left null is omitted from the output.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "ScaleDockSettings")]
    internal class ScaleDockSettings : IJsonable
    {
        public ScaleDockSettings(ScaleIdentifier[] scalePositionsLeft = null, ScaleIdentifier[] scalePositionsRight = null)
        {
            ScalePositionsLeft = scalePositionsLeft;
            ScalePositionsRight = scalePositionsRight;
        }

        /// <summary>
        /// Json.NET picks the contract from each element's runtime type, so a ConfiguredScale
        /// placed here writes all its fields. FromJson, however, rebuilds only plain
        /// ScaleIdentifier objects.
        /// </summary>
        [JsonProperty("scalePositionsLeft", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleIdentifier[] ScalePositionsLeft { get; set; }

        [JsonProperty("scalePositionsRight", NullValueHandling = NullValueHandling.Ignore)]
        public ScaleIdentifier[] ScalePositionsRight { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ScaleDockSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ScaleDockSettings>(json);
        }
    }
}
