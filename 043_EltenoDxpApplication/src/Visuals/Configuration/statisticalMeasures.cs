using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using System.Diagnostics.CodeAnalysis;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Required = Newtonsoft.Json.Required;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Statistical measure settings: the measures to choose from, the visible ones, and their sort
    /// order.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/StatisticalMeasures", "StatisticalMeasuresSettings")]
    internal class StatisticalMeasuresSettings : IJsonable
    {
        /// <summary>
        /// Deserialization passes null for either array when its key is missing; the arrays are
        /// stored as given, not copied.
        /// </summary>
        public StatisticalMeasuresSettings(
            Measures[] availableMeasures,
            VisibleMeasures[] visibleMeasures,
            bool? hasMovedMeasure = default,
            SortingOrder? order = default,
            StatisticalMeasuresDropdownOption sortBy = null)
        {
            AvailableMeasures = availableMeasures;
            VisibleMeasures = visibleMeasures;
            // HasMovedMeasure, Order and SortBy are nullable and left out of the JSON when null.
            HasMovedMeasure = hasMovedMeasure;
            Order = order;
            SortBy = sortBy;
        }

        /// <summary>
        /// Both arrays are always written, appearing as null when unset.
        /// </summary>
        [JsonProperty("availableMeasures")]
        public Measures[] AvailableMeasures { get; set; }

        /// <summary>
        /// Elements are VisibleMeasures, so each one also writes "shouldSyncWhenItemMissing".
        /// </summary>
        [JsonProperty("visibleMeasures")]
        public VisibleMeasures[] VisibleMeasures { get; set; }

        [JsonProperty("hasMovedMeasure", NullValueHandling=NullValueHandling.Ignore)]
        public bool? HasMovedMeasure { get; set; }

        /// <summary>
        /// Written as a number by default, since no string enum converter is set.
        /// </summary>
        [JsonProperty("order", NullValueHandling=NullValueHandling.Ignore)]
        public SortingOrder? Order { get; set; }

        /// <summary>
        /// Nothing checks that SortBy matches one of the measures.
        /// </summary>
        [JsonProperty("sortBy", NullValueHandling=NullValueHandling.Ignore)]
        public StatisticalMeasuresDropdownOption SortBy { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of StatisticalMeasuresSettings.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of StatisticalMeasuresSettings.</returns>
        public static StatisticalMeasuresSettings FromJson(string json)
        {
            // Returns null for the JSON literal null.
            return JsonConvert.DeserializeObject<StatisticalMeasuresSettings>(json);
        }
    }

    /// <summary>
    /// Statistical measures details.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/StatisticalMeasures", "Measures")]
    internal class Measures : IJsonable
    {
        /// <summary>
        /// Only mergeKey is required. A null title or isVisible is left out of the JSON, while a
        /// null MergeKey is still written as null.
        /// </summary>
        public Measures(
            string mergeKey,
            string title = null,
            bool? isVisible = null)
        {
            MergeKey = mergeKey;
            Title = title;
            IsVisible = isVisible;
        }
        /// <summary>
        /// Gets or sets merge key.
        /// </summary>
        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        /// <summary>
        /// Gets or sets title.
        /// </summary>
        [JsonProperty("title", NullValueHandling=NullValueHandling.Ignore)]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether is visible.
        /// </summary>
        [JsonProperty("isVisible", NullValueHandling=NullValueHandling.Ignore)]
        public bool? IsVisible { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of Measures.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of Measures.</returns>
        public static Measures FromJson(string json)
        {
            // Returns null for the JSON literal null.
            return JsonConvert.DeserializeObject<Measures>(json);
        }
    }

    /// <summary>
    /// Visible measures details.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/StatisticalMeasures", "VisibleMeasures")]
    internal class VisibleMeasures : Measures, IJsonable
    {
        /// <summary>
        /// Passes all three values to Measures unchanged.
        /// </summary>
        public VisibleMeasures(
            string mergeKey,
            string title = null,
            bool? isVisible = default) : base(
            mergeKey,
            title,
            isVisible)
        {
        }

        /// <summary>
        /// Gets answer is always 'true'.
        /// </summary>
        [JsonProperty("shouldSyncWhenItemMissing")]
        public string ShouldSyncWhenItemMissing => "true";

        /// <inheritdoc/>
        public new string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Hides Measures.FromJson, so Measures.FromJson never returns this subtype. The read-only
        /// ShouldSyncWhenItemMissing is not read back; it is always the string "true", not a
        /// boolean.
        /// </summary>
        public static new VisibleMeasures FromJson(string json)
        {
            // Returns null for the JSON literal null.
            return JsonConvert.DeserializeObject<VisibleMeasures>(json);
        }
    }

    /// <summary>
    /// Dropdown option details.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/StatisticalMeasures", "StatisticalMeasuresDropdownOption")]
    internal class StatisticalMeasuresDropdownOption : IJsonable
    {
        /// <summary>
        /// Dropdown entry. Name and Value are always written, as null if unset; a null Disabled is
        /// left out.
        /// </summary>
        public StatisticalMeasuresDropdownOption(
            string name,
            string value,
            bool? disabled = default)
        {
            Name = name;
            Value = value;
            Disabled = disabled;
        }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets value.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether disabled.
        /// </summary>
        [JsonProperty("disabled", NullValueHandling=NullValueHandling.Ignore)]
        public bool? Disabled { get; set; }

        /// <inheritdoc/>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Converts the specified JSON to an instance of StatisticalMeasuresDropdownOption.
        /// </summary>
        /// <param name="json">The JSON string.</param>
        /// <returns>An instance of StatisticalMeasuresDropdownOption.</returns>
        public static StatisticalMeasuresDropdownOption FromJson(string json)
        {
            // Returns null for the JSON literal null.
            return JsonConvert.DeserializeObject<StatisticalMeasuresDropdownOption>(json);
        }
    }
}
