/*
 * Json.NET data-transfer types for one configurable property of a web view and the companion web
 * views linked to it. Each class writes itself to JSON with ToJson and rebuilds itself from JSON
 * with its static FromJson, under the camelCase keys that JsonProperty sets. A
 * ConfigurableProperty holds a SettingsWithGeneration and an array of CompanionWebView objects,
 * and these are serialized as nested JSON.
 */
using Elteno.Dxp.Internal;
using System;
using System.Resources;
using static Elteno.Dxp.Application.Visuals.Configuration.ConfigurableProperty;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	using Newtonsoft.Json;

	/// <summary>
	/// Typescript DTO Object ConfigurableProperty.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/ConfigurableProperty", "ConfigurableProperty")]
	internal class ConfigurableProperty : IJsonable
	{
		/// <summary>
		/// trays and shared are optional; when they are left null, NullValueHandling.Ignore drops
		/// their keys from the JSON, but a null multiSelectId or companionWebViews is written as an
		/// explicit JSON null.
		/// </summary>
		public ConfigurableProperty(Guid webViewId, PropertyInvariantName invariantName, string multiSelectId, SettingsWithGeneration initialSettings, CompanionWebView[] companionWebViews, Tray[] trays = null, Boolean? shared = null)
		{
			WebViewId = webViewId;
			InvariantName = invariantName;
			MultiSelectId = multiSelectId;
			InitialSettings = initialSettings;
			CompanionWebViews = companionWebViews;
			Trays = trays;
			Shared = shared;
		}

		[JsonProperty("webViewId")]
		public Guid WebViewId { get; set; }

		[JsonProperty("invariantName")]
		public PropertyInvariantName InvariantName { get; set; }

		[JsonProperty("multiSelectId")]
		public string MultiSelectId { get; set; }

		[JsonProperty("initialSettings")]
		public SettingsWithGeneration InitialSettings { get; set; }

		[JsonProperty("trays",
		NullValueHandling = NullValueHandling.Ignore)]
		public Tray[] Trays { get; set; }

		[JsonProperty("shared",
		NullValueHandling = NullValueHandling.Ignore)]
		public Boolean? Shared { get; set; }

		[JsonProperty("companionWebViews")]
		public CompanionWebView[] CompanionWebViews { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		/// <summary>
		/// The class has no parameterless constructor, so Json.NET builds it through the public
		/// constructor and matches JSON keys to the parameter names.
		/// </summary>
		public static ConfigurableProperty FromJson(string json) => JsonConvert.DeserializeObject<ConfigurableProperty>(json);

	}

	/// <summary>
	/// Typescript DTO Object CompanionWebView.
	/// </summary>
	[TypeScriptDto("Visuals/Configuration/ConfigurableProperty", "CompanionWebView")]
	internal class CompanionWebView : IJsonable
	{
		/// <summary>
		/// All three keys are always written, and a type that was never set is sent as JSON null.
		/// </summary>
		public CompanionWebView(string type, Guid id, WebViewKey key)
		{
			Type = type;
			Id = id;
			Key = key;
		}

		[JsonProperty("type")]
		public string Type { get; set; }

		[JsonProperty("id")]
		public Guid Id { get; set; }

		[JsonProperty("key")]
		public WebViewKey Key { get; set; }

		public string ToJson() => JsonConvert.SerializeObject(this);

		public static CompanionWebView FromJson(string json) => JsonConvert.DeserializeObject<CompanionWebView>(json);

	}
}
