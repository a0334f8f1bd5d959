using Newtonsoft.Json;
using Elteno.Dxp.Internal;

#pragma warning disable CS0108 // Disable warning for shadowing inherited members (needed for the factory components where it's not known if the TypeScriptDto attribute will be applied to the component)

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Usage log for help tooltips.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Components/HelpTooltip", "HelpActionLog")]
    internal class HelpActionLog : IJsonable
    {
        /// <summary>
        /// Creates a new instance of <see cref="HelpActionLog"/>
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="eventType"></param>
        public HelpActionLog(LogIdentifier identifier, HelpLogType eventType)
        {
            // Identifier is written as a nested object, and "null" if it is null, because no null
            // handling is set.
            Identifier = identifier;
            // EventType has no StringEnumConverter, so it travels as its integer value. Changing
            // the numbering of HelpLogType changes the log entries.
            EventType = eventType;
        }
        
        /// <summary>
        /// Identifier for help tooltip.
        /// </summary>
        [JsonProperty("identifier")]
        public LogIdentifier Identifier { get; set; }
        
        /// <summary>
        /// Open or Close logging.
        /// </summary>
        [JsonProperty("eventType")]
        public HelpLogType EventType { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // The output nests the LogIdentifier fields under "identifier".
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static HelpActionLog FromJson(string json)
        {
            // An absent "identifier" key leaves Identifier null, because the constructor receives
            // the default value.
            return JsonConvert.DeserializeObject<HelpActionLog>(json);
        }
    }
    
    /// <summary>
    /// Identifier of a help tooltip.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Components/HelpTooltip", "LogIdentifier")]
    internal class LogIdentifier : IJsonable
    {
        /// <summary>
        /// Creates a new instance of <see cref="LogIdentifier"/>
        /// </summary>
        /// <param name="nodeTypeIds"></param>
        /// <param name="invariantName"></param>
        /// <param name="tooltipId"></param>
        public LogIdentifier(string[] nodeTypeIds, PropertyInvariantName invariantName, string tooltipId)
        {
            // The array is stored as given. A null array is written as "nodeTypeIds": null, and an
            // empty one as [].
            NodeTypeIds = nodeTypeIds;
            // InvariantName is written with Newtonsoft's default handling for that type, because
            // no converter is set on this property.
            InvariantName = invariantName;
            // TooltipId is not checked, so null is written as "tooltipId": null.
            TooltipId = tooltipId;
        }
        
        /// <summary>
        /// The node types used on the data canvas.
        /// </summary>
        [JsonProperty("nodeTypeIds")]
        public string[] NodeTypeIds { get; set; }
        
        /// <summary>
        /// Property name of the <see cref="NodeProperties"/> used when the help tip was triggered.
        /// </summary>
        [JsonProperty("invariantName")]
        public PropertyInvariantName InvariantName { get; set; }

        /// <summary>
        /// The id of the triggered help tip. Only one tooltip can be triggered at a time in the UI.
        /// </summary>
        [JsonProperty("tooltipId")]
        public string TooltipId { get; set; }
        
        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // All three keys are always present in the output, since none of them uses
            // NullValueHandling.Ignore.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static LogIdentifier FromJson(string json)
        {
            // Deserialization goes through the constructor, so the parameter names must go on
            // matching nodeTypeIds, invariantName and tooltipId.
            return JsonConvert.DeserializeObject<LogIdentifier>(json);
        }
    }
}
