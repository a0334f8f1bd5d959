using Newtonsoft.Json;
using Elteno.Dxp.Internal;

#pragma warning disable CS0108 // Disable warning for shadowing inherited members (needed for the factory components where it's not known if the TypeScriptDto attribute will be applied to the component)

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Ued to identify the icon to be displayed for a visualization (used by Configurable Node Menu Item)
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Components/VisualizationIcon", "IconIdentifier")]
    internal class IconIdentifier : IJsonable
    {
        /// <summary>
        /// Creates a new instance of the <see cref="IconIdentifier"/> class.
        /// </summary>
        /// <param name="typeId"></param>
        /// <param name="modId"></param>
        public IconIdentifier(string typeId, string modId = null)
        {
            // TypeId is required by the signature but is not checked for null.
            TypeId = typeId;
            // A null modId, the default, means a built-in visualization. The key is then left out
            // of the JSON rather than written as null.
            ModId = modId;
        }

        /// <summary>
        /// Node type id.
        /// </summary>
        [JsonProperty("typeId")]
        public string TypeId { get; set; }
        
        /// <summary>
        /// Mod id of a custom visualization. The mod id must be same as the mod id for the mod files for the corresponding visualization, 
        /// e.g. the curved bars icon which corresponds to the {MELBENO}\Resources\Configuration\CurvedBarsViz\files\PackageManifest.xml
        /// </summary>
        [JsonProperty("modId", NullValueHandling = NullValueHandling.Ignore)]
        public string ModId { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Example: new IconIdentifier("x") gives {"typeId":"x"}, and new IconIdentifier("x",
            // "m") gives {"typeId":"x","modId":"m"}.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static IconIdentifier FromJson(string json)
        {
            // A missing "modId" key gives null through the constructor default, which matches the
            // serialized form of a null ModId.
            return JsonConvert.DeserializeObject<IconIdentifier>(json);
        }
    }
}
