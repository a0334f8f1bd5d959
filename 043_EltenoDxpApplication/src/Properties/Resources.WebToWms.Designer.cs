namespace Elteno.Dxp.Application.Properties {
    
    
    internal partial class Resources {
        
        internal static string WebMapChart_PlotIssues_CanApplyAutoGeocoding_Action {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_CanApplyAutoGeocoding_Action", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_CanApplyAutoGeocoding_Message {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_CanApplyAutoGeocoding_Message", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_CanApplyAutoGeocoding_TitleFormat {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_CanApplyAutoGeocoding_TitleFormat", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_ClickHereToConfigureGeocodingLink {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_ClickHereToConfigureGeocodingLink", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_EditMode_MessageFormat {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_EditMode_MessageFormat", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_ExtentInverted_MessageFormat {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_ExtentInverted_MessageFormat", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_ExtentLimit_MessageFormat {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_ExtentLimit_MessageFormat", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_GeocodingTableIssue_MessageFormat {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_GeocodingTableIssue_MessageFormat", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_GeocodingTableIssue_Title {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_GeocodingTableIssue_Title", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_GeoTiffIssue_MessageFormat {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_GeoTiffIssue_MessageFormat", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_ImageLayerReprojectIssue_MessageFormat {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_ImageLayerReprojectIssue_MessageFormat", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_NullGeocoding_MessageFormat {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_NullGeocoding_MessageFormat", resourceCulture);
            }
        }
        
        internal static string WebMapChart_PlotIssues_NullGeocoding_Title {
            get {
                return ResourceManager.GetString("WebMapChart_PlotIssues_NullGeocoding_Title", resourceCulture);
            }
        }
        
        internal static string WebMapChart_WebMapChartCouldNotDisplayMapLayerInCrs {
            get {
                return ResourceManager.GetString("WebMapChart_WebMapChartCouldNotDisplayMapLayerInCrs", resourceCulture);
            }
        }
        
        internal static string WebMapChartCouldNotProjectCrsDescription {
            get {
                return ResourceManager.GetString("WebMapChartCouldNotProjectCrsDescription", resourceCulture);
            }
        }
        
        internal static string WebMapChartDataLayer_AutoConfigureGeocoding_ProgressDescription {
            get {
                return ResourceManager.GetString("WebMapChartDataLayer_AutoConfigureGeocoding_ProgressDescription", resourceCulture);
            }
        }
        
        internal static string WebMapChartDataLayer_AutoConfigureGeocoding_ProgressTitle {
            get {
                return ResourceManager.GetString("WebMapChartDataLayer_AutoConfigureGeocoding_ProgressTitle", resourceCulture);
            }
        }
        
        internal static string WebMapChartGeometryReadError {
            get {
                return ResourceManager.GetString("WebMapChartGeometryReadError", resourceCulture);
            }
        }
        
        internal static string WebMapChartGeometryReadErrorTitle {
            get {
                return ResourceManager.GetString("WebMapChartGeometryReadErrorTitle", resourceCulture);
            }
        }
        
        internal static string WebMapChartIncorrectCrsTitle {
            get {
                return ResourceManager.GetString("WebMapChartIncorrectCrsTitle", resourceCulture);
            }
        }
        
        internal static string WebMapChartIncorrectFeatureColoringDescription {
            get {
                return ResourceManager.GetString("WebMapChartIncorrectFeatureColoringDescription", resourceCulture);
            }
        }
        
        internal static string WebMapChartIncorrectFeatureColoringTitle {
            get {
                return ResourceManager.GetString("WebMapChartIncorrectFeatureColoringTitle", resourceCulture);
            }
        }
        
        internal static string WebMapChartLayerHandlerChangeInteractiveLayerAltText {
            get {
                return ResourceManager.GetString("WebMapChartLayerHandlerChangeInteractiveLayerAltText", resourceCulture);
            }
        }
        
        internal static string WebMapChartLayerHandlerChangeVisibilityAltText {
            get {
                return ResourceManager.GetString("WebMapChartLayerHandlerChangeVisibilityAltText", resourceCulture);
            }
        }
        
        internal static string WebMapChartPlotIssuesLinkTextChangeCrs {
            get {
                return ResourceManager.GetString("WebMapChartPlotIssuesLinkTextChangeCrs", resourceCulture);
            }
        }
        
        internal static string WebMapChartPlotIssuesLinkTextChangeProjectionReferenceSystem {
            get {
                return ResourceManager.GetString("WebMapChartPlotIssuesLinkTextChangeProjectionReferenceSystem", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewClearSearch {
            get {
                return ResourceManager.GetString("WebMapChartWebViewClearSearch", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewHideSearch {
            get {
                return ResourceManager.GetString("WebMapChartWebViewHideSearch", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewLayersDisplayName {
            get {
                return ResourceManager.GetString("WebMapChartWebViewLayersDisplayName", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewLayersHandlerHideLayers {
            get {
                return ResourceManager.GetString("WebMapChartWebViewLayersHandlerHideLayers", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewLayersHandlerShowLayers {
            get {
                return ResourceManager.GetString("WebMapChartWebViewLayersHandlerShowLayers", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewMarkingCircle {
            get {
                return ResourceManager.GetString("WebMapChartWebViewMarkingCircle", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewMarkingLasso {
            get {
                return ResourceManager.GetString("WebMapChartWebViewMarkingLasso", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewMarkingMode {
            get {
                return ResourceManager.GetString("WebMapChartWebViewMarkingMode", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewMarkingRectangle {
            get {
                return ResourceManager.GetString("WebMapChartWebViewMarkingRectangle", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewPanningMode {
            get {
                return ResourceManager.GetString("WebMapChartWebViewPanningMode", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewReset {
            get {
                return ResourceManager.GetString("WebMapChartWebViewReset", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewSearchFeatureAirport {
            get {
                return ResourceManager.GetString("WebMapChartWebViewSearchFeatureAirport", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewSearchFeatureBusiness {
            get {
                return ResourceManager.GetString("WebMapChartWebViewSearchFeatureBusiness", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewSearchFeatureCity {
            get {
                return ResourceManager.GetString("WebMapChartWebViewSearchFeatureCity", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewSearchFeatureCountry {
            get {
                return ResourceManager.GetString("WebMapChartWebViewSearchFeatureCountry", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewSearchFeatureMonument {
            get {
                return ResourceManager.GetString("WebMapChartWebViewSearchFeatureMonument", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewSearchFeatureNeighborhood {
            get {
                return ResourceManager.GetString("WebMapChartWebViewSearchFeatureNeighborhood", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewSearchFeatureRegion {
            get {
                return ResourceManager.GetString("WebMapChartWebViewSearchFeatureRegion", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewSearchFeatureStation {
            get {
                return ResourceManager.GetString("WebMapChartWebViewSearchFeatureStation", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewSearchNoResult {
            get {
                return ResourceManager.GetString("WebMapChartWebViewSearchNoResult", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewSearchPrompt {
            get {
                return ResourceManager.GetString("WebMapChartWebViewSearchPrompt", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewSearchServerError {
            get {
                return ResourceManager.GetString("WebMapChartWebViewSearchServerError", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewShow {
            get {
                return ResourceManager.GetString("WebMapChartWebViewShow", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewShowSearch {
            get {
                return ResourceManager.GetString("WebMapChartWebViewShowSearch", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewZoomIn {
            get {
                return ResourceManager.GetString("WebMapChartWebViewZoomIn", resourceCulture);
            }
        }
        
        internal static string WebMapChartWebViewZoomOut {
            get {
                return ResourceManager.GetString("WebMapChartWebViewZoomOut", resourceCulture);
            }
        }
        
        internal static string WebMapServiceLayerGetServiceDataError {
            get {
                return ResourceManager.GetString("WebMapServiceLayerGetServiceDataError", resourceCulture);
            }
        }
        
        internal static string WebMapServiceLayerGetServiceDataIncorrectUsernameAndPassword {
            get {
                return ResourceManager.GetString("WebMapServiceLayerGetServiceDataIncorrectUsernameAndPassword", resourceCulture);
            }
        }
        
        internal static string WebMapServiceLayerGetServiceDataNoUsernameAndPassword {
            get {
                return ResourceManager.GetString("WebMapServiceLayerGetServiceDataNoUsernameAndPassword", resourceCulture);
            }
        }
        
        internal static string WebMapServiceLayerGetServiceDataSecurityError {
            get {
                return ResourceManager.GetString("WebMapServiceLayerGetServiceDataSecurityError", resourceCulture);
            }
        }
        
        internal static string WebMapServiceLayerGetServiceDataUrlErrorDescription {
            get {
                return ResourceManager.GetString("WebMapServiceLayerGetServiceDataUrlErrorDescription", resourceCulture);
            }
        }
        
        internal static string WebMapServiceLayerGetServiceDataUrlErrorTitle {
            get {
                return ResourceManager.GetString("WebMapServiceLayerGetServiceDataUrlErrorTitle", resourceCulture);
            }
        }
        
        internal static string WebMapServiceLayerLayerIsRemoved {
            get {
                return ResourceManager.GetString("WebMapServiceLayerLayerIsRemoved", resourceCulture);
            }
        }
        
        internal static string WebMapServiceLayerPlotIssuesSublayerNotSupportedByCrs {
            get {
                return ResourceManager.GetString("WebMapServiceLayerPlotIssuesSublayerNotSupportedByCrs", resourceCulture);
            }
        }
        
        internal static string WebMapServiceLayerTimeoutError {
            get {
                return ResourceManager.GetString("WebMapServiceLayerTimeoutError", resourceCulture);
            }
        }
        
        internal static string WebMapTmsLayerUrlErrorDescription {
            get {
                return ResourceManager.GetString("WebMapTmsLayerUrlErrorDescription", resourceCulture);
            }
        }
        
        internal static string WebMarkerLayerConfigureMarkerPosition {
            get {
                return ResourceManager.GetString("WebMarkerLayerConfigureMarkerPosition", resourceCulture);
            }
        }
        
        internal static string WebMarkerLayerIncorrectConfigurationTitle {
            get {
                return ResourceManager.GetString("WebMarkerLayerIncorrectConfigurationTitle", resourceCulture);
            }
        }
        
        internal static string WebMarkerLayerMarkerPositionHasNotBeenConfigured {
            get {
                return ResourceManager.GetString("WebMarkerLayerMarkerPositionHasNotBeenConfigured", resourceCulture);
            }
        }
        
        internal static string WebMarkerLayerTiledMarkersInIncorrectCrs {
            get {
                return ResourceManager.GetString("WebMarkerLayerTiledMarkersInIncorrectCrs", resourceCulture);
            }
        }
        
        internal static string WebPagePanelConfigure {
            get {
                return ResourceManager.GetString("WebPagePanelConfigure", resourceCulture);
            }
        }
        
        internal static string WebPagePanelDisplayName {
            get {
                return ResourceManager.GetString("WebPagePanelDisplayName", resourceCulture);
            }
        }
        
        internal static string WebPagePanelIdentifierDescription {
            get {
                return ResourceManager.GetString("WebPagePanelIdentifierDescription", resourceCulture);
            }
        }
        
        internal static string WebPagePanelMenuText {
            get {
                return ResourceManager.GetString("WebPagePanelMenuText", resourceCulture);
            }
        }
        
        internal static string WebServer_InitializationErrorDevConsole {
            get {
                return ResourceManager.GetString("WebServer_InitializationErrorDevConsole", resourceCulture);
            }
        }
        
        internal static string WebServer_InitializationErrorMessage {
            get {
                return ResourceManager.GetString("WebServer_InitializationErrorMessage", resourceCulture);
            }
        }
        
        internal static string WebServer_InitializationErrorReloadButton {
            get {
                return ResourceManager.GetString("WebServer_InitializationErrorReloadButton", resourceCulture);
            }
        }
        
        internal static byte[] WebServerErrorHandling {
            get {
                object obj = ResourceManager.GetObject("WebServerErrorHandling", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static string WebTileMapServiceLayerGetServiceDataUrlErrorDescription {
            get {
                return ResourceManager.GetString("WebTileMapServiceLayerGetServiceDataUrlErrorDescription", resourceCulture);
            }
        }
        
        internal static string WhenClause_Details {
            get {
                return ResourceManager.GetString("WhenClause_Details", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeXCenterMethod_Description {
            get {
                return ResourceManager.GetString("WKBEnvelopeXCenterMethod_Description", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeXCenterMethod_DisplayName {
            get {
                return ResourceManager.GetString("WKBEnvelopeXCenterMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeXMaxMethod_Description {
            get {
                return ResourceManager.GetString("WKBEnvelopeXMaxMethod_Description", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeXMaxMethod_DisplayName {
            get {
                return ResourceManager.GetString("WKBEnvelopeXMaxMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeXMinMethod_Description {
            get {
                return ResourceManager.GetString("WKBEnvelopeXMinMethod_Description", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeXMinMethod_DisplayName {
            get {
                return ResourceManager.GetString("WKBEnvelopeXMinMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeYCenterMethod_Description {
            get {
                return ResourceManager.GetString("WKBEnvelopeYCenterMethod_Description", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeYCenterMethod_DisplayName {
            get {
                return ResourceManager.GetString("WKBEnvelopeYCenterMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeYMaxMethod_Description {
            get {
                return ResourceManager.GetString("WKBEnvelopeYMaxMethod_Description", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeYMaxMethod_DisplayName {
            get {
                return ResourceManager.GetString("WKBEnvelopeYMaxMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeYMinMethod_Description {
            get {
                return ResourceManager.GetString("WKBEnvelopeYMinMethod_Description", resourceCulture);
            }
        }
        
        internal static string WKBEnvelopeYMinMethod_DisplayName {
            get {
                return ResourceManager.GetString("WKBEnvelopeYMinMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string WmsLayerReportGetMapIssues_TilesCouldNotBeLoaded {
            get {
                return ResourceManager.GetString("WmsLayerReportGetMapIssues_TilesCouldNotBeLoaded", resourceCulture);
            }
        }
    }
}
