/*
 * Json.NET DTOs for the visualization properties panel: the nodes that can be configured, the
 * nodes that are selected, the configurable properties on show and a search over them.
 * VisPropPanelSettings extends UpdateMetadataEvent, so a full panel update carries both node lists
 * plus web view ids, ConfigurableProperty items and a VisPropPanelSearch.
 * VisPropPanelUpdateSettings carries only an array of web view ids. ConfigurableNodeMetadata
 * describes one node and is used both here and by MultiSelectSettings.
 */
using Elteno.Dxp.Internal;
using System;
using System.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	using Newtonsoft.Json;

	/// <summary>
	/// Typescript DTO Object VisPropPanelUpdateSettings.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/VisualizationPropertiesPanel", "VisPropPanelUpdateSettings")]
	internal class VisPropPanelUpdateSettings : IJsonable
	{
		/// <summary>
		/// A null array serializes as JSON null and an empty array as [].
		/// </summary>
		public VisPropPanelUpdateSettings(Guid[] configurablePropertyWebViewIds)
		{
			ConfigurablePropertyWebViewIds = configurablePropertyWebViewIds;
		}

		[JsonProperty("configurablePropertyWebViewIds")]
		public Guid[] ConfigurablePropertyWebViewIds { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static VisPropPanelUpdateSettings FromJson(string json) => JsonConvert.DeserializeObject<VisPropPanelUpdateSettings>(json);

	}

	/// <summary>
	/// Typescript DTO Object ConfigurableNodeMetadata.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/VisualizationPropertiesPanel", "ConfigurableNodeMetadata")]
	internal class ConfigurableNodeMetadata : IJsonable
	{
		/// <summary>
		/// parentId, isNested and isParent are optional and dropped from the JSON when null, so a
		/// top-level node needs only an id, the two names and an icon.
		/// </summary>
		public ConfigurableNodeMetadata(Guid id, String displayName, String titleExpression, IconIdentifier iconIdentifier, Guid? parentId = null, bool? isNested = null, bool? isParent = null)
		{
			Id = id;
			DisplayName = displayName;
			TitleExpression = titleExpression;
			IconIdentifier = iconIdentifier;
			ParentId = parentId;
			IsNested = isNested;
			IsParent = isParent;
		}

		[JsonProperty("id")]
		public Guid Id { get; set; }

		[JsonProperty("parentId",
		NullValueHandling = NullValueHandling.Ignore)]
		public Guid? ParentId { get; set; }

		[JsonProperty("displayName")]
		public String DisplayName { get; set; }

		[JsonProperty("titleExpression")]
		public String TitleExpression { get; set; }

		[JsonProperty("isNested",
		NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsNested { get; set; }

		[JsonProperty("isParent",
		NullValueHandling = NullValueHandling.Ignore)]
		public bool? IsParent { get; set; }

		[JsonProperty("iconIdentifier")]
		public IconIdentifier IconIdentifier { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static ConfigurableNodeMetadata FromJson(string json) => JsonConvert.DeserializeObject<ConfigurableNodeMetadata>(json);

	}

	/// <summary>
	/// Typescript DTO Object UpdateMetadataEvent.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/VisualizationPropertiesPanel", "UpdateMetadataEvent")]
	internal class UpdateMetadataEvent : IJsonable
	{
		/// <summary>
		/// allAvailableNodes holds ConfigurableNodeSettings, while selectedNodes holds
		/// ConfigurableNodeMetadata, so the two arrays have different element types.
		/// </summary>
		public UpdateMetadataEvent(ConfigurableNodeSettings[] allAvailableNodes, ConfigurableNodeMetadata[] selectedNodes)
		{
			AllAvailableNodes = allAvailableNodes;
			SelectedNodes = selectedNodes;
		}

		[JsonProperty("allAvailableNodes")]
		public ConfigurableNodeSettings[] AllAvailableNodes { get; set; }

		[JsonProperty("selectedNodes")]
		public ConfigurableNodeMetadata[] SelectedNodes { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static UpdateMetadataEvent FromJson(string json) => JsonConvert.DeserializeObject<UpdateMetadataEvent>(json);

	}

	/// <summary>
	/// Typescript DTO Object VisPropPanelSettings.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/VisualizationPropertiesPanel", "VisPropPanelSettings")]
	internal class VisPropPanelSettings : UpdateMetadataEvent, IJsonable
	{
		/// <summary>
		/// allAvailableNodes and selectedNodes go to the base constructor, so the JSON holds the
		/// two base keys together with webViewId, configurableNodesMultiSelectWebViewId, properties
		/// and searchResults.
		/// </summary>
		public VisPropPanelSettings(Guid webViewId, Guid configurableNodesMultiSelectWebViewId, ConfigurableProperty[] properties, VisPropPanelSearch searchResults, ConfigurableNodeSettings[] allAvailableNodes, ConfigurableNodeMetadata[] selectedNodes)
			:
			base(allAvailableNodes, selectedNodes)
		{
			WebViewId = webViewId;
			ConfigurableNodesMultiSelectWebViewId = configurableNodesMultiSelectWebViewId;
			Properties = properties;
			SearchResults = searchResults;
		}

		[JsonProperty("webViewId")]
		public Guid WebViewId { get; set; }

		[JsonProperty("configurableNodesMultiSelectWebViewId")]
		public Guid ConfigurableNodesMultiSelectWebViewId { get; set; }

		[JsonProperty("properties")]
		public ConfigurableProperty[] Properties { get; set; }

		[JsonProperty("searchResults")]
		public VisPropPanelSearch SearchResults { get; set; }

		/// <summary>
		/// new hides the base methods; the base FromJson, run on this JSON, would return an
		/// UpdateMetadataEvent without the panel fields.
		/// </summary>
		new public string ToJson() => JsonConvert.SerializeObject(this);

		new public static VisPropPanelSettings FromJson(string json) => JsonConvert.DeserializeObject<VisPropPanelSettings>(json);

	}

	/// <summary>
	/// Typescript DTO Object VisPropPanelSearch.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/VisualizationPropertiesPanel", "VisPropPanelSearch")]
	internal class VisPropPanelSearch : IJsonable
	{
		/// <summary>
		/// matchingMultiSelectIds are strings, the same type as ConfigurableProperty.MultiSelectId,
		/// and both fields are always written, null included.
		/// </summary>
		public VisPropPanelSearch(String expression, String[] matchingMultiSelectIds)
		{
			Expression = expression;
			MatchingMultiSelectIds = matchingMultiSelectIds;
		}

		[JsonProperty("expression")]
		public String Expression { get; set; }

		[JsonProperty("matchingMultiSelectIds")]
		public String[] MatchingMultiSelectIds { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static VisPropPanelSearch FromJson(string json) => JsonConvert.DeserializeObject<VisPropPanelSearch>(json);

	}
}
