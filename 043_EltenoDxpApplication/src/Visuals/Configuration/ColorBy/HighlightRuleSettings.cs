/*
 * JSON data objects for highlight-rule coloring. RuleType pairs a name with a merge key.
 * HighlightRuleSettings carries a rule's color, title and start value, a list of RuleType options
 * with a selected index, and an operation. Both types round-trip through Json.NET, where null
 * optional members are omitted but name and mergeKey are always written.
 */
using Newtonsoft.Json;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.ColorBy
{
	[TypeScriptDto("Visuals/Configuration/Properties/Coloring/HighlightRule", "RuleType")]
	internal class RuleType : IJsonable
	{
		public RuleType(string name, string mergeKey)
		{
			Name = name;
			MergeKey = mergeKey;
		}

		/// <summary>
		/// Neither RuleType property sets NullValueHandling, so null values appear explicitly in
		/// the output.
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("mergeKey")]
		public string MergeKey { get; set; }

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}
		/// <summary>
		/// Deserializes through the two-argument constructor, matching "name" and "mergeKey" to its
		/// parameters.
		/// </summary>
		public static RuleType FromJson(string json)
		{
			return JsonConvert.DeserializeObject<RuleType>(json);
		}
	}

	[TypeScriptDto("Visuals/Configuration/Properties/Coloring/HighlightRule", "HighlightRuleSettings")]
	internal class HighlightRuleSettings : IJsonable
	{
		/// <summary>
		/// Only mergeKey is required. Omitted arguments stay null and are dropped when serializing.
		/// </summary>
		public HighlightRuleSettings(
			string mergeKey,
			string color = null,
			string title = null,
			string startValue = null,
			RuleType[] availableTypes = null,
			int? selectedTypeIndex = null,
            ColorByOperation? operation = null
            )
		{
			MergeKey = mergeKey;
			Color = color;
			Title = title;
			StartValue = startValue;
			AvailableTypes = availableTypes;
			SelectedTypeIndex = selectedTypeIndex;
            Operation = operation;
		}

		[JsonProperty("color", NullValueHandling = NullValueHandling.Ignore)]
		public string Color { get; set; }

		[JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }

		[JsonProperty("startValue", NullValueHandling = NullValueHandling.Ignore)]
		public string StartValue { get; set; }

		/// <summary>
		/// Each element is serialized as a nested RuleType object. A null array is omitted
		/// entirely.
		/// </summary>
		[JsonProperty("availableTypes", NullValueHandling = NullValueHandling.Ignore)]
		public RuleType[] AvailableTypes { get; set; }

		[JsonProperty("selectedTypeIndex", NullValueHandling = NullValueHandling.Ignore)]
		public int? SelectedTypeIndex { get; set; }

		[JsonProperty("mergeKey")]
		public string MergeKey { get; set; }


        [JsonProperty("operation", NullValueHandling = NullValueHandling.Ignore)]
        public ColorByOperation? Operation { get; set; }

        public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}
		/// <summary>
		/// Rebuilds the object through its constructor, including the nested RuleType array, with
		/// missing keys left null.
		/// </summary>
		public static HighlightRuleSettings FromJson(string json)
		{
			return JsonConvert.DeserializeObject<HighlightRuleSettings>(json);
		}
	}
}
