using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Shape settings: the list of shapes to choose from, and the current choice.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Shape", "ShapeSettings")]
    internal class ShapeSettings : IJsonable
    {
        /// <summary>
        /// Deserialization passes null for availableShapes when the JSON has no "availableShapes"
        /// key; the array is stored by reference, not copied.
        /// </summary>
        public ShapeSettings(
            ShapeItem[] availableShapes,
            IgnoreObject<string> visualizationType,
            bool? isVisible = default,
            ShapeItem currentShape = null)
        {
            AvailableShapes = availableShapes;
            VisualizationType = visualizationType;
            IsVisible = isVisible;
            CurrentShape = currentShape;
        }

        [JsonProperty("isVisible", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IsVisible { get; set; }

        /// <summary>
        /// A null CurrentShape is left out of the JSON; nothing checks that it is one of
        /// AvailableShapes.
        /// </summary>
        [JsonProperty("currentShape", NullValueHandling=NullValueHandling.Ignore)]
        public ShapeItem CurrentShape { get; set; }

        /// <summary>
        /// Always written, and appears as null when no array was given.
        /// </summary>
        [JsonProperty("availableShapes")]
        public ShapeItem[] AvailableShapes { get; set; }

        /// <summary>
        /// Serialized as whatever Newtonsoft.Json produces for IgnoreObject&lt;string&gt;.
        /// </summary>
        [JsonProperty("visualizationType")]
        public IgnoreObject<string> VisualizationType { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of ShapeSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of ShapeSettings.</returns>
        public static ShapeSettings FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ShapeSettings>(json);
        }
    }

    /// <summary>
    /// Shape details.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Shape", "ShapeItem")]
    internal class ShapeItem : IJsonable
    {
        /// <summary>
        /// MergeKey and Title are required by the constructor, but the JSON may still supply null
        /// for them.
        /// </summary>
        public ShapeItem(
            string mergeKey,
            string title,
            bool? isChecked = default)
        {
            MergeKey = mergeKey;
            Title = title;
            IsChecked = isChecked;
        }
        /// <summary>
        /// Gets or sets merge key.
        /// </summary>
        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        /// <summary>
        /// Gets or sets title.
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is checked.
        /// </summary>
        [JsonProperty("isChecked", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IsChecked { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of ShapeItem.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of ShapeItem.</returns>
        public static ShapeItem FromJson(string json)
        {
            // Returns null for the JSON literal null.
            return JsonConvert.DeserializeObject<ShapeItem>(json);
        }
    }
}
