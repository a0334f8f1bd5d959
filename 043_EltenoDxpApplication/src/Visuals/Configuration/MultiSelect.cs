/*
 * Json.NET DTOs for selecting several visuals at once: a click with its modifier keys, the outline
 * style of the active visual, and the settings that list the selected visuals. MultiSelectSettings
 * nests one ActiveVisualStyle and an array of ConfigurableNodeMetadata, the node description from
 * the visualization properties panel DTOs.
 */
using Elteno.Dxp.Internal;
using System;
using System.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	using Newtonsoft.Json;

	/// <summary>
	/// Typescript DTO Object MultiSelection.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/MultiSelect", "MultiSelection")]
	internal class MultiSelection : IJsonable
	{
		/// <summary>
		/// parentId is optional and is left out of the JSON when null, while id, ctrlKey and
		/// shiftKey are always written.
		/// </summary>
		public MultiSelection(Guid id, bool ctrlKey, bool shiftKey, Guid? parentId = null)
		{
			Id = id;
			CtrlKey = ctrlKey;
			ShiftKey = shiftKey;
			ParentId = parentId;
		}

		[JsonProperty("id")]
		public Guid Id { get; set; }

		[JsonProperty("parentId",
		NullValueHandling = NullValueHandling.Ignore)]
		public Guid? ParentId { get; set; }

		[JsonProperty("ctrlKey")]
		public bool CtrlKey { get; set; }

		[JsonProperty("shiftKey")]
		public bool ShiftKey { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static MultiSelection FromJson(string json) => JsonConvert.DeserializeObject<MultiSelection>(json);

	}

	/// <summary>
	/// Typescript DTO Object ActiveVisualStyle.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/MultiSelect", "ActiveVisualStyle")]
	internal class ActiveVisualStyle : IJsonable
	{
		/// <summary>
		/// The color is kept as a plain string and the width as an int, and both are always
		/// written.
		/// </summary>
		public ActiveVisualStyle(String outlineColor, int outlineWidth)
		{
			OutlineColor = outlineColor;
			OutlineWidth = outlineWidth;
		}

		[JsonProperty("outlineColor")]
		public String OutlineColor { get; set; }

		[JsonProperty("outlineWidth")]
		public int OutlineWidth { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static ActiveVisualStyle FromJson(string json) => JsonConvert.DeserializeObject<ActiveVisualStyle>(json);

	}

	/// <summary>
	/// Typescript DTO Object MultiSelectSettings.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/MultiSelect", "MultiSelectSettings")]
	internal class MultiSelectSettings : IJsonable
	{
		/// <summary>
		/// enabled is a non-nullable bool, so it is always written, false included, while a null
		/// selectedVisuals or activeVisualStyle is written as JSON null.
		/// </summary>
		public MultiSelectSettings(ConfigurableNodeMetadata[] selectedVisuals, ActiveVisualStyle activeVisualStyle, Boolean enabled)
		{
			SelectedVisuals = selectedVisuals;
			ActiveVisualStyle = activeVisualStyle;
			Enabled = enabled;
		}

		[JsonProperty("selectedVisuals")]
		public ConfigurableNodeMetadata[] SelectedVisuals { get; set; }

		[JsonProperty("activeVisualStyle")]
		public ActiveVisualStyle ActiveVisualStyle { get; set; }

		[JsonProperty("enabled")]
		public Boolean Enabled { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static MultiSelectSettings FromJson(string json) => JsonConvert.DeserializeObject<MultiSelectSettings>(json);

	}
}
