using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Configuration;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Used to set BreakLineEmptyVal property.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/BreakLineEmptyVal", "BreakLineEmptyValSettings")]
    internal class BreakLineEmptyValSettings : IJsonable
    {
        /// <summary>
        /// Creates a new instance of BreakLineEmptyValSettings
        /// </summary>
        public BreakLineEmptyValSettings(BreakLineOption breakLineOption)
        {
            // This enum is not nullable and has no null handling, so "breakLineOption" is always
            // written.
            BreakLineOption = breakLineOption;
        }
        
        /// <summary>
        /// Specifies how empty values should be handled during visualization.
        /// </summary>
        [JsonProperty("breakLineOption")]
        public BreakLineOption BreakLineOption { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // The option is written as its integer value, since no StringEnumConverter is applied.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static BreakLineEmptyValSettings FromJson(string json)
        {
            // A missing "breakLineOption" key gives the zero value of BreakLineOption.
            return JsonConvert.DeserializeObject<BreakLineEmptyValSettings>(json);
        }
    }
}
