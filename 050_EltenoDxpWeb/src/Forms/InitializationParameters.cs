/*
 * Builds the JSON initialization bundle that the web client receives for one analysis view. The
 * constructor captures values known to the caller. CreateBundle adds values read from the analysis
 * itself: ids, modal state, configuration, license flags, feature toggles, server and web-socket
 * connectivity, and customization flags. It then merges in the page URLs. The two static helpers
 * produce the typed license and toggle objects, which CreateBundle turns into nested bundles.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;
using Elteno.Dxp.Web.Controls;

namespace Elteno.Dxp.Web.Forms
{
    /// <summary>
    /// Holds the per-view inputs that are not available from IWebAnalysis and combines them with
    /// the analysis state when the bundle is built.
    /// </summary>
    internal sealed class InitializationParameters
    {
        readonly JsonBundle customHeaderBundle;
        readonly bool hideCancelButtonWhenLoading;
        readonly bool isMashupContext;
        readonly JsonBundle pageUrlsBundle;
        readonly int webAnalysisDocumentNumber;

        /// <summary>
        /// pageUrlsBundle may be null, because CreateBundle substitutes an empty bundle.
        /// customHeaderBundle is stored as given and later written under "CustomHeader" unchanged.
        /// </summary>
        public InitializationParameters(int webAnalysisDocumentNumber, bool isMashupContext, bool hideCancelButtonWhenLoading,
            JsonBundle pageUrlsBundle, JsonBundle customHeaderBundle)
        {
            this.webAnalysisDocumentNumber = webAnalysisDocumentNumber;
            this.isMashupContext = isMashupContext;
            this.hideCancelButtonWhenLoading = hideCancelButtonWhenLoading;
            this.pageUrlsBundle = pageUrlsBundle;
            this.customHeaderBundle = customHeaderBundle;
        }

        /// <summary>
        /// Asks the license manager about each feature and passes the answers as positional
        /// booleans. Their order must match the LicensedFeatures constructor parameters, because
        /// swapping two lines still compiles but assigns a flag to the wrong feature.
        /// </summary>
        public static LicensedFeatures CreateLicenseBundle(LicenseManager licenseManager)
        {
            return new LicensedFeatures(
                licenseManager.IsEnabled(Dxp.Framework.Licenses.Administrator.Functions.Administrate),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.SaveToLibrary),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.OpenInformationLinks),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.OpenFileData),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.ManageDataTables),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.ReplaceData),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.MergeData),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.UndoRedo),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.CreatePage),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.AdvancedVisualizationProperties),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.ShowDoD),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.BookmarkPanel),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.DataPanel),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.CreateAnnotations),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.ViewCollaborationConversations),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.Find),
                licenseManager.IsEnabled(Elteno.Dxp.Application.Extension.CustomLicense.Functions.ModsDevelopment),
                licenseManager.IsEnabled(Elteno.Dxp.Application.Extension.CustomLicense.Functions.ModsLocalFile),
                licenseManager.IsEnabled(Elteno.Dxp.Application.Extension.CustomLicense.Functions.ModsOpenFromLibrary),
                licenseManager.IsEnabled(Elteno.Dxp.Application.Extension.CustomLicense.Functions.ModsSaveToLibrary),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.PinDataFunctions),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.ExecuteDataFunctions),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.RegisterDataFunctions),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.ConfigureExternalActions),
                licenseManager.IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.UseExternalActions));
        }

        /// <summary>
        /// Only one toggle is passed, so the client sees only the ActionsWebUI state.
        /// </summary>
        public static FeatureToggles CreateFeatureTogglesBundle()
        {
            return new FeatureToggles(
                Elteno.Dxp.Internal.FeatureToggles.ActionsWebUI);
        }

        /// <summary>
        /// Fills a fresh bundle on each call, so repeated calls reflect the analysis state at that
        /// moment.
        /// </summary>
        public JsonBundle CreateBundle(IWebAnalysis webAnalysis)
        {
            JsonBundle initializationParametersBundle = new JsonBundle();

            initializationParametersBundle["WebAnalysisId"] = webAnalysis.Id;
            initializationParametersBundle["DocumentViewId"] = webAnalysis.ViewId;
            initializationParametersBundle["DocumentNumber"] = webAnalysisDocumentNumber;
            // The modal flag comes from the ApplicationThread service rather than from
            // configuration.
            initializationParametersBundle["Modal"] = webAnalysis.RequireService<ApplicationThread>().IsModal();
            initializationParametersBundle["CustomHeader"] = customHeaderBundle;
            initializationParametersBundle["NeedsRefreshInterval"] = webAnalysis.Configuration.NeedsRefreshInterval;
            initializationParametersBundle["ToolTipDelay"] = webAnalysis.Configuration.ToolTipDelay;
            initializationParametersBundle["ToolTipEnabled"] = webAnalysis.Configuration.ShowToolTip;
            initializationParametersBundle["HideCancelButtonWhenLoading"] = hideCancelButtonWhenLoading;
            initializationParametersBundle["AllowRelativeLinks"] = webAnalysis.Configuration.AllowRelativeLinks;
            initializationParametersBundle["IsMashupContext"] = isMashupContext;
            var licenseManager = webAnalysis.RequireService<LicenseManager>();
            // Serializing the typed object and deserializing the text stores a JsonBundle under
            // the key, rather than the LicensedFeatures object.
            var licenseBundle = CreateLicenseBundle(licenseManager).ToJson();
            initializationParametersBundle["LicensedFeatures"] = JsonBundle.Deserialize(licenseBundle);
            var featureTogglesBundle = CreateFeatureTogglesBundle().ToJson();
            initializationParametersBundle["FeatureToggles"] = JsonBundle.Deserialize(featureTogglesBundle);

            var connectivityService = webAnalysis.RequireService<LibraryManager>().InternalLibraryManager.ConnectivityService;
            // The "serverUri" key is written only while connected. Clients receive no such key
            // when offline, not a null value.
            if (connectivityService.IsOnline)
            {
                initializationParametersBundle["serverUri"] = connectivityService.ServerPublicUri.AbsoluteUri;
            }
            // "useWebSockets" is derived from the URI, and "webSocketUri" is written even when it
            // is null.
            initializationParametersBundle["useWebSockets"] = webAnalysis.WebSocketUri != null;
            initializationParametersBundle["webSocketUri"] = webAnalysis.WebSocketUri;
            // The null-conditional chain falls back to the default constant when there is no
            // server or no manifest.
            initializationParametersBundle["webSockedMaxMessageSize"] =  connectivityService.Server?.InnerManifest?.ClientWebSocketsMaxMessageSize ?? InnerManifest.DefaultWebSocketsMaxMessageSizePath;
            var customizationsBundle = new JsonBundle();
            initializationParametersBundle["Customization"] = customizationsBundle;
            // Copies each customization flag as a key with a boolean value.
            foreach (KeyValuePair<string, bool> entry in webAnalysis.Customization.ToStringMapping())
            {
                customizationsBundle.Add(entry.Key, entry.Value);
            }

            // Page URL entries are merged at top level beside the parameters, with an empty bundle
            // standing in for a missing one.
            return JsonBundle.Combine(
                initializationParametersBundle,
                pageUrlsBundle ?? new JsonBundle());
        }
    }
}
