using Newtonsoft.Json;
using Elteno.Dxp.Internal;

#pragma warning disable CS0108 // Disable warning for shadowing inherited members (needed for the factory components where it's not known if the TypeScriptDto attribute will be applied to the component)

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Used to configure the confidence interval.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/ConfidenceInterval", "ConfidenceIntervalSettings")]
    internal class ConfidenceIntervalSettings : IJsonable
    {
        /// <summary>
        /// Creates a new instance of <see cref="ConfidenceIntervalSettings"/>
        /// </summary>
        public ConfidenceIntervalSettings(bool? isEnabled = null)
        {
            // Null means unset, which is kept apart from an explicit false. Only true and false
            // are written, and null is left out.
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// If the confidence interval should be enabled.
        /// </summary>
        [JsonProperty("isEnabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsEnabled { get; set; }
        
        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Example outputs are {}, {"isEnabled":true} and {"isEnabled":false}.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ConfidenceIntervalSettings FromJson(string json)
        {
            // A missing "isEnabled" key gives null, not false.
            return JsonConvert.DeserializeObject<ConfidenceIntervalSettings>(json);
        }
    }
}
