using Elteno.Dxp.Application.Visuals.Configuration.ActionControl;
using Elteno.Dxp.Internal;
using Newtonsoft.Json;

#pragma warning disable CS0108 // Disable warning for shadowing inherited members (needed for the factory components where it's not known if the TypeScriptDto attribute will be applied to the component)

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Settings for the ActionControl
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/ActionControl", "ActionControlSettings")]
    internal class ActionControlSettings : IJsonable
    {
        /// <summary>
        /// Creates a new instance of ActionControlSettings
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="instances"></param>
        public ActionControlSettings(ActionControlOperation? operation = null, ActionControlInstanceSettings[] instances = null)
        {
            // Both parameters default to null, and null values are left out of the JSON, so new
            // ActionControlSettings() serializes to {}.
            Operation = operation;
            // The instances array is stored by reference and not copied.
            Instances = instances;
        }

        /// <summary>
        /// Gets or sets the <see cref="Operation"/> specifying what to do when leaving on click on an instance.
        /// </summary>
        [JsonProperty("operation", NullValueHandling = NullValueHandling.Ignore)]
        public ActionControlOperation? Operation { get; set; }

        /// <summary>
        /// Gets or sets a collection of available instances.
        /// </summary>
        [JsonProperty("instances", NullValueHandling = NullValueHandling.Ignore)]
        public ActionControlInstanceSettings[] Instances { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Operation, when it is set, is written as the integer value of
            // ActionControlOperation, since no StringEnumConverter is applied.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ActionControlSettings FromJson(string json)
        {
            // Keys left out of the JSON come back as null, not as an enum default or an empty
            // array.
            return JsonConvert.DeserializeObject<ActionControlSettings>(json);
        }
    }
}
