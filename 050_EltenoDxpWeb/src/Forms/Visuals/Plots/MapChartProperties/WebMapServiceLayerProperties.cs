/*
 * Backs the properties dialog for a WMS map layer. CreateSettingsCore serializes the layer
 * settings and, when a raw URI is set, fetches capabilities to build the sublayer tree, the
 * selected-sublayer list and an error message. ApplyActionCore applies client callbacks to the
 * layer. Connection changes clear the capabilities cache, refetch, prune stored sublayers and call
 * HandleUpdates. Callbacks set the capabilities field and the one-shot flags, and the next
 * serialization consumes and clears them. The selected list is sent in reverse collection order,
 * so index callbacks convert client indexes back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.MapChartProperties
{
	/// <summary>
	/// Handles the logic for the map chart propeties dialog for the web maps service layer.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class WebMapServiceLayerProperties : LayerPropertiesBase<WmsLayer>
	{
		private readonly WmsLayer wmsLayer;
		/// <summary>
		/// Holds the most recently fetched capabilities; it is null until a fetch and is set to
		/// null when the URI is blank.
		/// </summary>
		private WmsCapabilities capabilities;
		/// <summary>
		/// Sent as invalidUri; it becomes empty once a fetch reports no issues.
		/// </summary>
		private string uriErrorMessage;
		/// <summary>
		/// One-shot flag set by connection callbacks and cleared by the next CreateSettingsCore.
		/// </summary>
		private bool expandMap;
		/// <summary>
		/// Starts true so the first serialization sends the sublayer tree. After that the tree goes
		/// out only when a callback sets this flag again; otherwise SubLayers is sent as null.
		/// </summary>
		private bool shouldRefreshLayers;

        /// <summary>
        /// Initializes an instance of the <see cref="WebMapServiceLayerProperties"/> class.
        /// </summary>
        public WebMapServiceLayerProperties(WmsLayer layer) : base(layer)
        {
            this.wmsLayer = layer;
            this.shouldRefreshLayers = true;
        }

		internal override string TypeIdName
		{
			get
			{
				return MapChartLayerTypeIdentifiers.WebMapServiceLayer.Name;
			}
		}

		internal override Legend Legend
		{
			get
			{
				return this.Content.Legend;
			}
		}

		/// <summary>
		/// Serializes data to a JSON friendly format
		/// </summary>
		protected override void CreateSettingsCore(JsonBundle bundle)
		{
			Uri wmsLayerBaseUri = this.wmsLayer.ServiceBaseUri;

			// Sends the raw URI string, not the parsed ServiceBaseUri.
			bundle["Uri"] = this.wmsLayer.ServiceBaseRawUri;
			bundle["UseTileRendering"] = this.wmsLayer.TiledRendering;
			bundle["CacheImagesFromWMS"] = this.wmsLayer.CacheImages;
			bundle["ShowWarnings"] = this.wmsLayer.ShowWarnings;
			bundle["useCredentials"] = this.wmsLayer.UseCredentials;
			bundle["storeCredentials"] = this.wmsLayer.StoreCredentials;
			bundle["authUserName"] = this.wmsLayer.ServiceUsername;
			bundle["authPassword"] = this.wmsLayer.ServicePassword;
			// Empty-array defaults, replaced below only when capabilities exist.
			bundle["SubLayers"] = new List<string>().ToArray();
			bundle["SelectedSublayers"] = new List<string>().ToArray();
            if (AnalysisServices.GetService<PreferenceManager>().GetPreference<DataImportSettingsPreferences>().AllowSavingCredentialsForWmsLayers)
            {
				bundle["AllowSavingCredentialsForWmsLayers"] = true;
			}
            else
			{
				bundle["AllowSavingCredentialsForWmsLayers"] = false;
			}

			// Refetches on every serialization while a raw URI is set, which also refreshes
			// uriErrorMessage. With an empty URI, the earlier capabilities and message are kept.
			if (!string.IsNullOrEmpty(this.wmsLayer.ServiceBaseRawUri))
			{
				VisualizationIssueCollection issues = new VisualizationIssueCollection();
				this.capabilities = this.wmsLayer.GetWmsCapabilities(issues);
				this.CreateWmsUriErrorMessage(issues);
			}

			if (this.capabilities != null)
			{
				bundle["SubLayers"] = this.shouldRefreshLayers ? GetSublayers(this.capabilities.Capability.Layer.Sublayers) : null;
				bundle["SelectedSublayers"] = this.GetSelectedSublayers(this.wmsLayer.Sublayers, this.capabilities.Capability.Layer.Sublayers);
				// True only when the flag is set and the root layer has at least one sublayer.
				bundle["expandMap"] = expandMap && this.capabilities.Capability.Layer.Sublayers.Length != 0;
			}

			// Sends the generic title resource when the parsed URI exists but prints as an empty
			// string. Otherwise it sends the last error message, which is still null if no fetch
			// has happened.
			bundle["invalidUri"] = wmsLayerBaseUri != null && string.IsNullOrEmpty(wmsLayerBaseUri.ToString())
								? Elteno.Dxp.Application.Properties.Resources.WebMapServiceLayerGetServiceDataUrlErrorTitle
								: this.uriErrorMessage;

			// Cleared after use, so a later serialization with no new callback sends SubLayers as
			// null and expandMap as false.
			this.shouldRefreshLayers = false;
			this.expandMap = false;

            base.CreateSettingsCore(bundle);
		}

		/// <summary>
		/// Recursively turns layer descriptions into tree nodes with the title as label and the
		/// name as value. A node is checked when a stored sublayer has the same name. Every node is
		/// expanded, and leaves get an empty children list.
		/// </summary>
		private List<object> GetSublayers(WebMapServiceLayerDescription[] layerDescriptions)
		{
			var sublayers = new List<object>();

			foreach (WebMapServiceLayerDescription layerDescription in layerDescriptions)
			{
				JsonBundle sublayerItem = new JsonBundle
				{
					["label"] = layerDescription.Title,
					["isChecked"] = this.wmsLayer.Sublayers.Any(delegate(WmsSublayer sublayer) { return sublayer.Name == layerDescription.Name; }),
					["value"] = layerDescription.Name,
					["expanded"] = true,
					["children"] = new List<object>()
				};

				if (layerDescription.Sublayers.Length != 0)
				{
					sublayerItem["children"] = GetSublayers(layerDescription.Sublayers);
				}

				sublayers.Add(sublayerItem);
			}

			return sublayers;
		}

		/// <summary>
		/// Pairs each stored sublayer's name with the title of any same-named description in the
		/// tree, falling back to the name itself. The list is reversed, so a collection [a, b, c]
		/// is sent as [c, b, a].
		/// </summary>
		private object[] GetSelectedSublayers(WmsSublayerCollection sublayers, WebMapServiceLayerDescription[] sublayerDescriptions)
		{
			List<object> wmsSublayers = new List<object>();

			foreach (WmsSublayer sublayer in sublayers) {
				WebMapServiceLayerDescription sublayerDescription = this.GetSubLayerDescription(sublayer, sublayerDescriptions);
				string sublayerTitle = sublayer.Name;
				if (sublayerDescription != null) {
					sublayerTitle = sublayerDescription.Title;
				}

				JsonBundle wmsSublayer = new JsonBundle() {
					["Data"] = sublayer.Name,
					["Text"] = sublayerTitle
				};

				wmsSublayers.Add(wmsSublayer);
			}

			wmsSublayers.Reverse();
			return wmsSublayers.ToArray();
		}

		/// <summary>
		/// Depth-first search by name that checks each description before its children and returns
		/// the first match, or null when nothing matches.
		/// </summary>
		private WebMapServiceLayerDescription GetSubLayerDescription(WmsSublayer sublayer, WebMapServiceLayerDescription[] sublayerDescriptions)
		{
			foreach (WebMapServiceLayerDescription sublayerDescription in sublayerDescriptions)
			{
				if (sublayer.Name == sublayerDescription.Name)
				{
					return sublayerDescription;
				}

				if (sublayerDescription.Sublayers.Length != 0)
				{
					var description = GetSubLayerDescription(sublayer, sublayerDescription.Sublayers);
					if (description != null)
					{
						return description;
					}
				}
			}

			return null;
		}

		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
            // Clears the cache and refetches at once so the error message and pruning reflect the
            // new address.
            if ("Uri".Equals(callbackIdentifier, System.StringComparison.Ordinal))
			{
				this.wmsLayer.ServiceBaseRawUri = Convert.ToString(arguments, CultureInfo.InvariantCulture);
				this.wmsLayer.ClearCapabilitiesCache();

				VisualizationIssueCollection issues = new VisualizationIssueCollection();
				this.capabilities = this.wmsLayer.GetWmsCapabilities(issues);
				this.CreateWmsUriErrorMessage(issues);

				// Prunes only when the URI is non-empty, sublayers exist and capabilities were
				// obtained; otherwise stored sublayers are left as they are.
				if (!string.IsNullOrEmpty(this.wmsLayer.ServiceBaseRawUri) && wmsLayer.Sublayers.Count > 0 && this.capabilities != null)
				{
					RemoveObsoleteSublayers(this.wmsLayer.Sublayers, this.capabilities.Capability.Layer.Sublayers);
				}

				// A blank or whitespace-only URI discards whatever the fetch returned.
				if (string.IsNullOrWhiteSpace(this.wmsLayer.ServiceBaseRawUri))
				{
					this.capabilities = null;
				}

				expandMap = true;
				this.shouldRefreshLayers = true;
				this.HandleUpdates();
				return true;
			}

            // UserName, Password and Login run the same clear, refetch, message and prune sequence
            // as Uri after applying their change; Login changes no setting first.
            if ("UserName".Equals(callbackIdentifier, System.StringComparison.Ordinal))
			{
				this.wmsLayer.SetServiceUserName(Convert.ToString(arguments, CultureInfo.InvariantCulture));
				this.wmsLayer.ClearCapabilitiesCache();

				VisualizationIssueCollection issues = new VisualizationIssueCollection();
				this.capabilities = this.wmsLayer.GetWmsCapabilities(issues);
				this.CreateWmsUriErrorMessage(issues);

				if (!string.IsNullOrEmpty(this.wmsLayer.ServiceBaseRawUri) && wmsLayer.Sublayers.Count > 0 && this.capabilities != null)
				{
					RemoveObsoleteSublayers(this.wmsLayer.Sublayers, this.capabilities.Capability.Layer.Sublayers);
				}

				expandMap = true;
				this.shouldRefreshLayers = true;
				this.HandleUpdates();
				return true;
			}

            if ("Password".Equals(callbackIdentifier, System.StringComparison.Ordinal))
			{
				this.wmsLayer.SetServicePassword(Convert.ToString(arguments, CultureInfo.InvariantCulture));
				this.wmsLayer.ClearCapabilitiesCache();

				VisualizationIssueCollection issues = new VisualizationIssueCollection();
				this.capabilities = this.wmsLayer.GetWmsCapabilities(issues);
				this.CreateWmsUriErrorMessage(issues);

				if (!string.IsNullOrEmpty(this.wmsLayer.ServiceBaseRawUri) && this.wmsLayer.Sublayers.Count > 0 && this.capabilities != null)
				{
					RemoveObsoleteSublayers(this.wmsLayer.Sublayers, this.capabilities.Capability.Layer.Sublayers);
				}

				expandMap = true;
				this.shouldRefreshLayers = true;
				this.HandleUpdates();
				return true;
			}

            // Turning credentials off empties the username and password before the refetch. Unlike
            // the other branches, missing capabilities here clear all stored sublayers, and
            // expandMap is left unset.
            if ("UseCredentials".Equals(callbackIdentifier, System.StringComparison.Ordinal))
			{
				this.wmsLayer.UseCredentials = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				this.wmsLayer.ClearCapabilitiesCache();

				if (!this.wmsLayer.UseCredentials)
				{
					this.wmsLayer.SetServiceUserName(String.Empty);
					this.wmsLayer.SetServicePassword(String.Empty);
				}

				VisualizationIssueCollection issues = new VisualizationIssueCollection();
				this.capabilities = this.wmsLayer.GetWmsCapabilities(issues);
				this.CreateWmsUriErrorMessage(issues);

				if (!string.IsNullOrEmpty(this.wmsLayer.ServiceBaseRawUri) && !string.IsNullOrEmpty(this.wmsLayer.ServiceBaseRawUri) && this.wmsLayer.Sublayers.Count > 0)
				{
					if (this.capabilities != null)
					{
						RemoveObsoleteSublayers(this.wmsLayer.Sublayers, this.capabilities.Capability.Layer.Sublayers);
					}
					else
					{
						this.wmsLayer.Sublayers.Clear();
					}
				}

				this.shouldRefreshLayers = true;
				this.HandleUpdates();
				return true;
			}

			// The boolean toggles only store their value, and of them only UseTileRendering calls
			// HandleUpdates. An argument that is not a boolean string makes Convert.ToBoolean
			// throw.
			switch (callbackIdentifier)
			{
				case "Login":

				this.wmsLayer.ClearCapabilitiesCache();

				VisualizationIssueCollection issues = new VisualizationIssueCollection();
				this.capabilities = this.wmsLayer.GetWmsCapabilities(issues);
				this.CreateWmsUriErrorMessage(issues);

				if (!string.IsNullOrEmpty(this.wmsLayer.ServiceBaseRawUri) && this.wmsLayer.Sublayers.Count > 0 && this.capabilities != null)
				{
					RemoveObsoleteSublayers(this.wmsLayer.Sublayers, this.capabilities.Capability.Layer.Sublayers);
				}

				expandMap = true;
				this.shouldRefreshLayers = true;
				this.HandleUpdates();
				return true;

				case "StoreCredentials":

				this.wmsLayer.StoreCredentials = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;

				case "ShowWarnings":

				this.wmsLayer.ShowWarnings = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;

				case "UseTileRendering":

				this.wmsLayer.TiledRendering = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				this.HandleUpdates();
				return true;

				case "CacheImagesFromWMS":

				this.wmsLayer.CacheImages = Convert.ToBoolean(arguments, CultureInfo.InvariantCulture);
				return true;
			}

			switch (callbackIdentifier) {
				case "Sublayer":

				// The JSON carries "operation" and, for the index operations, a "sublayerIndex"
				// counted in the client's reversed order.
				JsonBundle sublayerArguments = JsonBundle.Deserialize(arguments);

				switch (Convert.ToString(sublayerArguments["operation"], CultureInfo.InvariantCulture)) {
					case "Add":

					this.wmsLayer.Sublayers.AddNew(Convert.ToString(sublayerArguments["sublayer"], CultureInfo.InvariantCulture), string.Empty);
					break;

					case "Remove":

					int sublayerToRemoveIndex = Convert.ToInt32(sublayerArguments["sublayerIndex"], CultureInfo.InvariantCulture);
					// Maps the client index back to collection order; with 4 sublayers, client
					// index 0 becomes 3, the last item.
					sublayerToRemoveIndex = this.wmsLayer.Sublayers.Count - 1 - sublayerToRemoveIndex;
					this.RemoveSublayer(sublayerToRemoveIndex);
					break;

					case "MoveForward":

					int sublayerToMoveForwardIndex = Convert.ToInt32(sublayerArguments["sublayerIndex"], CultureInfo.InvariantCulture);
					sublayerToMoveForwardIndex = this.wmsLayer.Sublayers.Count - 1 - sublayerToMoveForwardIndex;
					// MoveForward moves by +1 and MoveBackward by -1 in collection order. An
					// unknown operation returns false without calling HandleUpdates.
					this.MoveSublayer(sublayerToMoveForwardIndex, 1);
					break;

					case "MoveBackward":

					int sublayerToMoveBackwardIndex = Convert.ToInt32(sublayerArguments["sublayerIndex"], CultureInfo.InvariantCulture);
					sublayerToMoveBackwardIndex = this.wmsLayer.Sublayers.Count - 1 - sublayerToMoveBackwardIndex;
					this.MoveSublayer(sublayerToMoveBackwardIndex, -1);
					break;

					default:

					return false;
				}
				this.HandleUpdates();
				return true;
			}

			return base.ApplyActionCore(callbackIdentifier, arguments);
		}

		private static void RemoveObsoleteSublayers(WmsSublayerCollection wmsSublayerCollection, WebMapServiceLayerDescription[] webMapServiceLayerDescription)
		{
			foreach (var sublayer in wmsSublayerCollection)
			{
				if (!webMapServiceLayerDescription.Any(delegate(WebMapServiceLayerDescription l) { return l.Name == sublayer.Name; }))
				{
					wmsSublayerCollection.Remove(sublayer);
				}
			}
		}

		/// <summary>
		/// Any issue whose uppercased message contains "UNAUTHORIZED" gives a credentials message.
		/// That is the missing-credentials text when the username or password is empty, and the
		/// incorrect-credentials text otherwise. Other issues give text built from the issue
		/// messages, and no issues give an empty string.
		/// </summary>
		private void CreateWmsUriErrorMessage(VisualizationIssueCollection issues)
		{
			if (issues.Any())
			{
				if (issues.Any(delegate(VisualizationIssue i) { return i.Message.ToUpperInvariant().ContainsOrdinal("UNAUTHORIZED"); }))
				{
					if (string.IsNullOrEmpty(this.wmsLayer.ServiceUsername) || string.IsNullOrEmpty(this.wmsLayer.ServicePassword))
					{
						this.uriErrorMessage = Elteno.Dxp.Application.Properties.Resources.WebMapServiceLayerGetServiceDataNoUsernameAndPassword;
					}
					else
					{
						this.uriErrorMessage = Elteno.Dxp.Application.Properties.Resources.WebMapServiceLayerGetServiceDataIncorrectUsernameAndPassword;
					}
				}
				else
				{
					this.uriErrorMessage = issues.Select(delegate(VisualizationIssue i) { return string.Format(CultureInfo.InvariantCulture, @"{0}", i.Message); })
												 .Aggregate(delegate(string s1, string s2) { return string.Format(CultureInfo.InvariantCulture, "{0}", s1); });
				}
			}
			else
			{
				this.uriErrorMessage = string.Empty;
			}
		}

		private void MoveSublayer(int index, int offset)
		{
			// Indexes past the last sublayer are ignored and nothing moves.
			if (index > this.wmsLayer.Sublayers.Count - 1)
			{
				return;
			}

			// The move itself is done by the layer's MoveSublayer, given the item rather than the
			// index.
			this.wmsLayer.MoveSublayer(this.wmsLayer.Sublayers[index], offset);
		}

		private void RemoveSublayer(int index)
		{
			if (index > this.wmsLayer.Sublayers.Count - 1)
			{
				return;
			}

			// Same upper-bound guard as MoveSublayer; the item at the mapped index is removed.
			this.wmsLayer.Sublayers.RemoveAt(index);
		}
	}
}
