using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Settings for the marking used by a visual, plus request flags from the panel.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Marking", "MarkingSettings")]
    internal class MarkingSettings : IJsonable
    {
        /// <summary>
        /// Deserialization calls this constructor, so currentMarking becomes null when the JSON has
        /// no "currentMarking" key.
        /// </summary>
        public MarkingSettings(
            IMarking currentMarking,
            bool? useSeparateColor = default,
            bool? resetMarking = default,
            bool? setToDefault = default)
        {
            CurrentMarking = currentMarking;
            UseSeparateColor = useSeparateColor;
            ResetMarking = resetMarking;
            SetToDefault = setToDefault;
        }

        [JsonProperty("useSeparateColor", NullValueHandling=NullValueHandling.Ignore)]
        public bool? UseSeparateColor { get; set; }

        /// <summary>
        /// Always written, even when null, so the panel can tell that no marking is set.
        /// </summary>
        [JsonProperty("currentMarking")]
        public IMarking CurrentMarking { get; set; }

        /// <summary>
        /// ResetMarking and SetToDefault are nullable so an absent flag stays distinct from false.
        /// </summary>
        [JsonProperty("resetMarking", NullValueHandling=NullValueHandling.Ignore)]
        public bool? ResetMarking { get; set; }

        [JsonProperty("setToDefault", NullValueHandling=NullValueHandling.Ignore)]
        public bool? SetToDefault { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of MarkingSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of MarkingSettings.</returns>
        public static MarkingSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<MarkingSettings>(json);
        }
    }

    /// <summary>
    /// Marking details.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Marking", "IMarking")]
    internal class IMarking : IJsonable
    {
        /// <summary>
        /// Every parameter is optional, so deserializing {} gives a marking with every field null.
        /// </summary>
        public IMarking(
            string name = null,
            string color = null,
            Guid? id = null,
            bool? isNone = null)
        {
            Name = name;
            Color = color;
            // Id is nullable, and a null Id is left out of the JSON instead of being written as an
            // empty Guid.
            Id = id;
            IsNone = isNone;
        }
        /// <summary>
        /// Gets or sets the name of the marking.
        /// </summary>
        [JsonProperty("name", NullValueHandling=NullValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the color of the marking.
        /// </summary>
        [JsonProperty("color", NullValueHandling=NullValueHandling.Ignore)]
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets the id of the marking.
        /// </summary>
        [JsonProperty("id", NullValueHandling=NullValueHandling.Ignore)]
        public Guid? Id { get; set; }

        /// <summary>
        /// Gets or sets a flag denoting whether this marking is the "None" marking or not.
        /// </summary>
        [JsonProperty("isNone", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IsNone { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of IMarking.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of IMarking.</returns>
        public static IMarking FromJson(string json)
        {
            // The id must be text that parses as a Guid, otherwise Newtonsoft.Json throws during
            // deserialization.
            return JsonConvert.DeserializeObject<IMarking>(json);
        }
    }
}
