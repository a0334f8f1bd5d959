using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Configuration;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// The settings for the CrossTable ScrollBar.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/CrossTableScroll", "CrossTableScrollSettings")]
    internal class CrossTableScrollSettings : IJsonable
    {
        /// <summary>
        /// Creates an instance of CrossTableScroll
        /// </summary>
        /// <param name="behaviour"></param>
        public CrossTableScrollSettings(ScrollBehaviour? behaviour = null)
        {
            // A null behaviour means not set, and the key is then left out of the JSON.
            Behaviour = behaviour;
        }

        /// <summary>
        /// Behaviour for the scroll bar
        /// </summary>
        [JsonProperty("behaviour", NullValueHandling = NullValueHandling.Ignore)]
        public ScrollBehaviour? Behaviour { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // When it is set, the behaviour is written as the integer value of ScrollBehaviour.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static CrossTableScrollSettings FromJson(string json)
        {
            // A missing "behaviour" key gives null, not the enum's zero value.
            return JsonConvert.DeserializeObject<CrossTableScrollSettings>(json);
        }
    }
}
