namespace Elteno.Dxp.Application.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class Resources {
        
        internal static string MapChartCustomProjectionListNodeName {
            get {
                return ResourceManager.GetString("MapChartCustomProjectionListNodeName", resourceCulture);
            }
        }
        internal static string MapChartDatumShiftWarningsMessage {
            get {
                return ResourceManager.GetString("MapChartDatumShiftWarningsMessage", resourceCulture);
            }
        }
        internal static string MapChartDatumShiftWarningsTitle {
            get {
                return ResourceManager.GetString("MapChartDatumShiftWarningsTitle", resourceCulture);
            }
        }
        internal static string MapChartFeatureLayerDefaultTitle {
            get {
                return ResourceManager.GetString("MapChartFeatureLayerDefaultTitle", resourceCulture);
            }
        }
        internal static string MapChartFeatureLayerDescription {
            get {
                return ResourceManager.GetString("MapChartFeatureLayerDescription", resourceCulture);
            }
        }
        internal static string MapChartFeatureLayerName {
            get {
                return ResourceManager.GetString("MapChartFeatureLayerName", resourceCulture);
            }
        }
        internal static string MapChartFileGeneratedCustomProjectionId {
            get {
                return ResourceManager.GetString("MapChartFileGeneratedCustomProjectionId", resourceCulture);
            }
        }
        internal static string MapChartFileGeneratedCustomProjectionName {
            get {
                return ResourceManager.GetString("MapChartFileGeneratedCustomProjectionName", resourceCulture);
            }
        }
        internal static string MapChartGeometryColumnDescription {
            get {
                return ResourceManager.GetString("MapChartGeometryColumnDescription", resourceCulture);
            }
        }
        internal static string MapChartImageLayerDefaultTitle {
            get {
                return ResourceManager.GetString("MapChartImageLayerDefaultTitle", resourceCulture);
            }
        }
        internal static string MapChartImageLayerDescription {
            get {
                return ResourceManager.GetString("MapChartImageLayerDescription", resourceCulture);
            }
        }
        internal static string MapChartImageLayerName {
            get {
                return ResourceManager.GetString("MapChartImageLayerName", resourceCulture);
            }
        }
        internal static string MapChartInconsistentTypesForMarkerLayerVisualizationXaxes {
            get {
                return ResourceManager.GetString("MapChartInconsistentTypesForMarkerLayerVisualizationXaxes", resourceCulture);
            }
        }
        internal static string MapChartInconsistentTypesForMarkerLayerVisualizationYaxes {
            get {
                return ResourceManager.GetString("MapChartInconsistentTypesForMarkerLayerVisualizationYaxes", resourceCulture);
            }
        }
        internal static string MapChartJsonErrorDefaultGrsServiceNotFound {
            get {
                return ResourceManager.GetString("MapChartJsonErrorDefaultGrsServiceNotFound", resourceCulture);
            }
        }
        internal static string MapChartJsonErrorDownloadingDefaultService {
            get {
                return ResourceManager.GetString("MapChartJsonErrorDownloadingDefaultService", resourceCulture);
            }
        }
        internal static string MapChartJsonErrorDownloadingService {
            get {
                return ResourceManager.GetString("MapChartJsonErrorDownloadingService", resourceCulture);
            }
        }
        internal static string MapChartJsonErrorDownloadingServiceList {
            get {
                return ResourceManager.GetString("MapChartJsonErrorDownloadingServiceList", resourceCulture);
            }
        }
        internal static string MapChartJsonErrorGrsServiceNotFound {
            get {
                return ResourceManager.GetString("MapChartJsonErrorGrsServiceNotFound", resourceCulture);
            }
        }
        internal static string MapChartJsonErrorNoSupportedVersion {
            get {
                return ResourceManager.GetString("MapChartJsonErrorNoSupportedVersion", resourceCulture);
            }
        }
        internal static string MapChartJsonErrorTileWidthHeightUnsupported {
            get {
                return ResourceManager.GetString("MapChartJsonErrorTileWidthHeightUnsupported", resourceCulture);
            }
        }
        internal static string MapChartJsonErrorUnsupportedServiceVersion {
            get {
                return ResourceManager.GetString("MapChartJsonErrorUnsupportedServiceVersion", resourceCulture);
            }
        }
        internal static string MapChartLayer_FixMissingProjectionDefinition_Failed_Summary {
            get {
                return ResourceManager.GetString("MapChartLayer_FixMissingProjectionDefinition_Failed_Summary", resourceCulture);
            }
        }
        internal static string MapChartLayer_FixMissingProjectionDefinition_Failed_Title {
            get {
                return ResourceManager.GetString("MapChartLayer_FixMissingProjectionDefinition_Failed_Title", resourceCulture);
            }
        }
        internal static string MapChartLayer_FixMissingProjectionDefinition_Success_Details {
            get {
                return ResourceManager.GetString("MapChartLayer_FixMissingProjectionDefinition_Success_Details", resourceCulture);
            }
        }
        internal static string MapChartLayer_FixMissingProjectionDefinition_Success_Summary {
            get {
                return ResourceManager.GetString("MapChartLayer_FixMissingProjectionDefinition_Success_Summary", resourceCulture);
            }
        }
        internal static string MapChartLayer_FixMissingProjectionDefinition_Success_Title {
            get {
                return ResourceManager.GetString("MapChartLayer_FixMissingProjectionDefinition_Success_Title", resourceCulture);
            }
        }
        internal static string MapChartMarkerLayerDefaultTitle {
            get {
                return ResourceManager.GetString("MapChartMarkerLayerDefaultTitle", resourceCulture);
            }
        }
        internal static string MapChartMarkerLayerDescription {
            get {
                return ResourceManager.GetString("MapChartMarkerLayerDescription", resourceCulture);
            }
        }
        internal static string MapChartMarkerLayerName {
            get {
                return ResourceManager.GetString("MapChartMarkerLayerName", resourceCulture);
            }
        }
        internal static string MapChartMissingColumnsMessage {
            get {
                return ResourceManager.GetString("MapChartMissingColumnsMessage", resourceCulture);
            }
        }
        internal static string MapChartMissingColumnsSeparator {
            get {
                return ResourceManager.GetString("MapChartMissingColumnsSeparator", resourceCulture);
            }
        }
        internal static string MapChartObsoleteWarningMessage {
            get {
                return ResourceManager.GetString("MapChartObsoleteWarningMessage", resourceCulture);
            }
        }
        internal static string MapChartObsoleteWarningTitle {
            get {
                return ResourceManager.GetString("MapChartObsoleteWarningTitle", resourceCulture);
            }
        }
        internal static string MapChartOneToOneMissingWarningMessage {
            get {
                return ResourceManager.GetString("MapChartOneToOneMissingWarningMessage", resourceCulture);
            }
        }
        internal static string MapChartOneToOneMissingWarningTitle {
            get {
                return ResourceManager.GetString("MapChartOneToOneMissingWarningTitle", resourceCulture);
            }
        }
        internal static string MapChartScrollOverlayMac {
            get {
                return ResourceManager.GetString("MapChartScrollOverlayMac", resourceCulture);
            }
        }
        internal static string MapChartScrollOverlayWin {
            get {
                return ResourceManager.GetString("MapChartScrollOverlayWin", resourceCulture);
            }
        }
        internal static string MapChartSetProjectionProgressDescription {
            get {
                return ResourceManager.GetString("MapChartSetProjectionProgressDescription", resourceCulture);
            }
        }
        internal static string MapChartSetProjectionProgressTitle {
            get {
                return ResourceManager.GetString("MapChartSetProjectionProgressTitle", resourceCulture);
            }
        }
        internal static string MapChartStandardTileLayerDefaultTitle {
            get {
                return ResourceManager.GetString("MapChartStandardTileLayerDefaultTitle", resourceCulture);
            }
        }
        internal static string MapChartStandardTileLayerDescription {
            get {
                return ResourceManager.GetString("MapChartStandardTileLayerDescription", resourceCulture);
            }
        }
        internal static string MapChartStandardTileLayerName {
            get {
                return ResourceManager.GetString("MapChartStandardTileLayerName", resourceCulture);
            }
        }
        internal static string MapChartTmsLayerCopyrightLinkError {
            get {
                return ResourceManager.GetString("MapChartTmsLayerCopyrightLinkError", resourceCulture);
            }
        }
        internal static string MapChartTmsLayerDefaultTitle {
            get {
                return ResourceManager.GetString("MapChartTmsLayerDefaultTitle", resourceCulture);
            }
        }
        internal static string MapChartTmsLayerDescription {
            get {
                return ResourceManager.GetString("MapChartTmsLayerDescription", resourceCulture);
            }
        }
        internal static string MapChartTMSLayerName {
            get {
                return ResourceManager.GetString("MapChartTMSLayerName", resourceCulture);
            }
        }
        internal static string MapChartTrellisMismatchWarningMessage {
            get {
                return ResourceManager.GetString("MapChartTrellisMismatchWarningMessage", resourceCulture);
            }
        }
        internal static string MapChartTrellisMismatchWarningTitle {
            get {
                return ResourceManager.GetString("MapChartTrellisMismatchWarningTitle", resourceCulture);
            }
        }
        internal static string MapChartTrellisMultipleLayersConfigurationError_InvalidExpression {
            get {
                return ResourceManager.GetString("MapChartTrellisMultipleLayersConfigurationError_InvalidExpression", resourceCulture);
            }
        }
        internal static string MapChartTrellisMultipleLayersConfigurationError_SubsetsOrColumnNames {
            get {
                return ResourceManager.GetString("MapChartTrellisMultipleLayersConfigurationError_SubsetsOrColumnNames", resourceCulture);
            }
        }
        internal static string MapChartTrellisOnMultipleLayersNotSupported {
            get {
                return ResourceManager.GetString("MapChartTrellisOnMultipleLayersNotSupported", resourceCulture);
            }
        }
        internal static string MapChartTrellisSuggestSecondaryTrellisingLink {
            get {
                return ResourceManager.GetString("MapChartTrellisSuggestSecondaryTrellisingLink", resourceCulture);
            }
        }
        internal static string MapChartTrellisSuggestSecondaryTrellisingMessage {
            get {
                return ResourceManager.GetString("MapChartTrellisSuggestSecondaryTrellisingMessage", resourceCulture);
            }
        }
        internal static string MapChartTrellisSuggestSecondaryTrellisingTitle {
            get {
                return ResourceManager.GetString("MapChartTrellisSuggestSecondaryTrellisingTitle", resourceCulture);
            }
        }
        internal static string MapChartWebMapServiceGetMapIssue {
            get {
                return ResourceManager.GetString("MapChartWebMapServiceGetMapIssue", resourceCulture);
            }
        }
        internal static string MapChartWebMapServiceLayerLegendStyleDescription {
            get {
                return ResourceManager.GetString("MapChartWebMapServiceLayerLegendStyleDescription", resourceCulture);
            }
        }
        internal static string MapChartWmsLayerDescription {
            get {
                return ResourceManager.GetString("MapChartWmsLayerDescription", resourceCulture);
            }
        }
        internal static string MapChartWMSLayerName {
            get {
                return ResourceManager.GetString("MapChartWMSLayerName", resourceCulture);
            }
        }
        internal static string MapChartXCenterColumnDescription {
            get {
                return ResourceManager.GetString("MapChartXCenterColumnDescription", resourceCulture);
            }
        }
        internal static string MapChartXMaxColumnDescription {
            get {
                return ResourceManager.GetString("MapChartXMaxColumnDescription", resourceCulture);
            }
        }
        internal static string MapChartXMinColumnDescription {
            get {
                return ResourceManager.GetString("MapChartXMinColumnDescription", resourceCulture);
            }
        }
        internal static string MapChartYCenterColumnDescription {
            get {
                return ResourceManager.GetString("MapChartYCenterColumnDescription", resourceCulture);
            }
        }
        internal static string MapChartYMaxColumnDescription {
            get {
                return ResourceManager.GetString("MapChartYMaxColumnDescription", resourceCulture);
            }
        }
        internal static string MapChartYMinColumnDescription {
            get {
                return ResourceManager.GetString("MapChartYMinColumnDescription", resourceCulture);
            }
        }
        internal static string MapLayerWmsLayerDefaultTitle {
            get {
                return ResourceManager.GetString("MapLayerWmsLayerDefaultTitle", resourceCulture);
            }
        }
        internal static string MapPlotDefaultTitle {
            get {
                return ResourceManager.GetString("MapPlotDefaultTitle", resourceCulture);
            }
        }
        internal static string MapPlotHelpText {
            get {
                return ResourceManager.GetString("MapPlotHelpText", resourceCulture);
            }
        }
        internal static string MapScaleFootUnit {
            get {
                return ResourceManager.GetString("MapScaleFootUnit", resourceCulture);
            }
        }
        internal static string MapScaleKilometerUnit {
            get {
                return ResourceManager.GetString("MapScaleKilometerUnit", resourceCulture);
            }
        }
        internal static string MapScaleMeterUnit {
            get {
                return ResourceManager.GetString("MapScaleMeterUnit", resourceCulture);
            }
        }
        internal static string MapScaleMileUnit {
            get {
                return ResourceManager.GetString("MapScaleMileUnit", resourceCulture);
            }
        }
        internal static string MapScaleNauticalMilesUnit {
            get {
                return ResourceManager.GetString("MapScaleNauticalMilesUnit", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextBookmarkRepeater {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextBookmarkRepeater", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextDate {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextDate", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextDefaultFooter {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextDefaultFooter", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextEmpty {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextEmpty", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextFilterRepeater {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextFilterRepeater", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextFilterSettings {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextFilterSettings", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextPageNumber {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextPageNumber", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextPageNumberOfTotal {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextPageNumberOfTotal", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextPageTitle {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextPageTitle", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextReportTitle {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextReportTitle", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextTime {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextTime", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValueDisplayTextUser {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValueDisplayTextUser", resourceCulture);
            }
        }
        internal static string MarginTextDecorationAreaPredefinedValuePageNumberOfTotal {
            get {
                return ResourceManager.GetString("MarginTextDecorationAreaPredefinedValuePageNumberOfTotal", resourceCulture);
            }
        }
        internal static string MarkedAt {
            get {
                return ResourceManager.GetString("MarkedAt", resourceCulture);
            }
        }
        internal static string MarkerLayerVisualizationDefaultTitle {
            get {
                return ResourceManager.GetString("MarkerLayerVisualizationDefaultTitle", resourceCulture);
            }
        }
        internal static string MarkerMapChartGeocodeRecommendation_CreateVisualCore_Title {
            get {
                return ResourceManager.GetString("MarkerMapChartGeocodeRecommendation_CreateVisualCore_Title", resourceCulture);
            }
        }
        internal static string MarkerMapChartGeocodeRecommendation_CreateVisualCore_View__0__per__1__ {
            get {
                return ResourceManager.GetString("MarkerMapChartGeocodeRecommendation_CreateVisualCore_View__0__per__1__", resourceCulture);
            }
        }
        internal static string MarkerMapChartGeocodeRecommendation_CreateVisualCore_View__0__per__1__and__2__ {
            get {
                return ResourceManager.GetString("MarkerMapChartGeocodeRecommendation_CreateVisualCore_View__0__per__1__and__2__", resourceCulture);
            }
        }
        internal static string MarkerMapChartLongLatRecommendation_CreateVisualCore_Title {
            get {
                return ResourceManager.GetString("MarkerMapChartLongLatRecommendation_CreateVisualCore_Title", resourceCulture);
            }
        }
        internal static string MarkerMapChartLongLatRecommendation_CreateVisualCore_View__0__ {
            get {
                return ResourceManager.GetString("MarkerMapChartLongLatRecommendation_CreateVisualCore_View__0__", resourceCulture);
            }
        }
        internal static string MarkerMapChartLongLatRecommendation_CreateVisualCore_View__0__over__1__ {
            get {
                return ResourceManager.GetString("MarkerMapChartLongLatRecommendation_CreateVisualCore_View__0__over__1__", resourceCulture);
            }
        }
        internal static string MarkerMapChartLongLatRecommendation_CreateVisualCore_View__0__over__1__and__2__ {
            get {
                return ResourceManager.GetString("MarkerMapChartLongLatRecommendation_CreateVisualCore_View__0__over__1__and__2__", resourceCulture);
            }
        }
        internal static string MarkingPlotIssueFloatingPointCategoriesInExternalData {
            get {
                return ResourceManager.GetString("MarkingPlotIssueFloatingPointCategoriesInExternalData", resourceCulture);
            }
        }
        internal static string MarkingPlotIssueNoPrimaryKey {
            get {
                return ResourceManager.GetString("MarkingPlotIssueNoPrimaryKey", resourceCulture);
            }
        }
        internal static string MarkingPlotIssueTitle {
            get {
                return ResourceManager.GetString("MarkingPlotIssueTitle", resourceCulture);
            }
        }
        internal static string MarkingsPanel_Picker_tooltip {
            get {
                return ResourceManager.GetString("MarkingsPanel_Picker_tooltip", resourceCulture);
            }
        }
        internal static string MarkingTitleBasic {
            get {
                return ResourceManager.GetString("MarkingTitleBasic", resourceCulture);
            }
        }
        internal static string MenuItemText_Tools_ClassificationModeling {
            get {
                return ResourceManager.GetString("MenuItemText_Tools_ClassificationModeling", resourceCulture);
            }
        }
        internal static string MenuItemText_Tools_RegressionModeling {
            get {
                return ResourceManager.GetString("MenuItemText_Tools_RegressionModeling", resourceCulture);
            }
        }
        internal static string MeshActionEndPoint_Invoke___Could_not_acquire_the_authentication_token_ {
            get {
                return ResourceManager.GetString("MeshActionEndPoint_Invoke___Could_not_acquire_the_authentication_token_", resourceCulture);
            }
        }
        internal static string MeshActionEndPoint_Invoke___Internal_error_ {
            get {
                return ResourceManager.GetString("MeshActionEndPoint_Invoke___Internal_error_", resourceCulture);
            }
        }
        internal static string MeshActionEndPoint_Invoke___The_External_Action_returned_an_error_message___0__ {
            get {
                return ResourceManager.GetString("MeshActionEndPoint_Invoke___The_External_Action_returned_an_error_message___0__", resourceCulture);
            }
        }
        internal static string MiniatureVisualizationSeparateDataLimitingOnlyForRowsEvaluatedOnAllData {
            get {
                return ResourceManager.GetString("MiniatureVisualizationSeparateDataLimitingOnlyForRowsEvaluatedOnAllData", resourceCulture);
            }
        }
        internal static string MiniatureVisualizationSubsetsRequireInheritedFiltering {
            get {
                return ResourceManager.GetString("MiniatureVisualizationSubsetsRequireInheritedFiltering", resourceCulture);
            }
        }
        internal static string ModDefinition_GetAuthorDisplayName___Invalid_signature {
            get {
                return ResourceManager.GetString("ModDefinition_GetAuthorDisplayName___Invalid_signature", resourceCulture);
            }
        }
        internal static string ModDefinition_GetAuthorDisplayName___Unknown_user {
            get {
                return ResourceManager.GetString("ModDefinition_GetAuthorDisplayName___Unknown_user", resourceCulture);
            }
        }
        internal static string ModDefinition_GetAuthorDisplayName___Unsigned {
            get {
                return ResourceManager.GetString("ModDefinition_GetAuthorDisplayName___Unsigned", resourceCulture);
            }
        }
        internal static string ModDefinition_TryRead___ModFileNotValid_MissingFile {
            get {
                return ResourceManager.GetString("ModDefinition_TryRead___ModFileNotValid_MissingFile", resourceCulture);
            }
        }
        internal static string ModDefinition_TryRead___ModFileNotValid_NoManifest {
            get {
                return ResourceManager.GetString("ModDefinition_TryRead___ModFileNotValid_NoManifest", resourceCulture);
            }
        }
        internal static string ModManagementWebView_SelectVersionDialog_ExistingVersion {
            get {
                return ResourceManager.GetString("ModManagementWebView_SelectVersionDialog_ExistingVersion", resourceCulture);
            }
        }
        internal static string ModManagementWebView_SelectVersionDialog_LibraryPath {
            get {
                return ResourceManager.GetString("ModManagementWebView_SelectVersionDialog_LibraryPath", resourceCulture);
            }
        }
        internal static string ModManagementWebView_SelectVersionDialog_NewVersion {
            get {
                return ResourceManager.GetString("ModManagementWebView_SelectVersionDialog_NewVersion", resourceCulture);
            }
        }
        internal static string ModManagementWebView_SelectVersionDialog_NotSavedInLibrary {
            get {
                return ResourceManager.GetString("ModManagementWebView_SelectVersionDialog_NotSavedInLibrary", resourceCulture);
            }
        }
        internal static string ModManagementWebView_SelectVersionDialog_Title {
            get {
                return ResourceManager.GetString("ModManagementWebView_SelectVersionDialog_Title", resourceCulture);
            }
        }
        internal static string ModManager_AddWithConfirmation_SelectVersionDialogMessage {
            get {
                return ResourceManager.GetString("ModManager_AddWithConfirmation_SelectVersionDialogMessage", resourceCulture);
            }
        }
        internal static string ModManager_AddWithConfirmation_Untrusted_NotificationSummary {
            get {
                return ResourceManager.GetString("ModManager_AddWithConfirmation_Untrusted_NotificationSummary", resourceCulture);
            }
        }
        internal static string ModManager_AddWithConfirmation_Untrusted_NotificationTitle {
            get {
                return ResourceManager.GetString("ModManager_AddWithConfirmation_Untrusted_NotificationTitle", resourceCulture);
            }
        }
        internal static string ModManagerUpdateNotTrustedNotificationSummary {
            get {
                return ResourceManager.GetString("ModManagerUpdateNotTrustedNotificationSummary", resourceCulture);
            }
        }
        internal static string ModManagerUpdateNotTrustedNotificationTitle {
            get {
                return ResourceManager.GetString("ModManagerUpdateNotTrustedNotificationTitle", resourceCulture);
            }
        }
        internal static string ModManifest_TryParse_InvalidJson {
            get {
                return ResourceManager.GetString("ModManifest_TryParse_InvalidJson", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___An_axis_lacks_a_mode {
            get {
                return ResourceManager.GetString("ModManifest_Verify___An_axis_lacks_a_mode", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___An_axis_with_name_lacks_a_mode {
            get {
                return ResourceManager.GetString("ModManifest_Verify___An_axis_with_name_lacks_a_mode", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___ApiFeatureNotSupported {
            get {
                return ResourceManager.GetString("ModManifest_Verify___ApiFeatureNotSupported", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___ApiVersionNotSupported {
            get {
                return ResourceManager.GetString("ModManifest_Verify___ApiVersionNotSupported", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___Axis_name_is_invalid {
            get {
                return ResourceManager.GetString("ModManifest_Verify___Axis_name_is_invalid", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___Axis_name_not_unique {
            get {
                return ResourceManager.GetString("ModManifest_Verify___Axis_name_not_unique", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___Axis_property___0___is_not_allowed {
            get {
                return ResourceManager.GetString("ModManifest_Verify___Axis_property___0___is_not_allowed", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___Invalid_drop_target_icon {
            get {
                return ResourceManager.GetString("ModManifest_Verify___Invalid_drop_target_icon", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___Manifest_not_part_of_files {
            get {
                return ResourceManager.GetString("ModManifest_Verify___Manifest_not_part_of_files", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___ManifestIsMissingRequiredProperty {
            get {
                return ResourceManager.GetString("ModManifest_Verify___ManifestIsMissingRequiredProperty", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___ManifestPropertyInvalidVersion {
            get {
                return ResourceManager.GetString("ModManifest_Verify___ManifestPropertyInvalidVersion", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___NoLeadingOrTrailingWhitespace {
            get {
                return ResourceManager.GetString("ModManifest_Verify___NoLeadingOrTrailingWhitespace", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___OnlyAllowedCharacters {
            get {
                return ResourceManager.GetString("ModManifest_Verify___OnlyAllowedCharacters", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___Property___0___is_not_allowed {
            get {
                return ResourceManager.GetString("ModManifest_Verify___Property___0___is_not_allowed", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___PropertyControlTitle_not_unique {
            get {
                return ResourceManager.GetString("ModManifest_Verify___PropertyControlTitle_not_unique", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___PropertyEntryLacksRequiredField {
            get {
                return ResourceManager.GetString("ModManifest_Verify___PropertyEntryLacksRequiredField", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___PropertyTypeIsNotSupported {
            get {
                return ResourceManager.GetString("ModManifest_Verify___PropertyTypeIsNotSupported", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___SectionIsMissingRequiredProperty {
            get {
                return ResourceManager.GetString("ModManifest_Verify___SectionIsMissingRequiredProperty", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___The_axis_lacks_a_name {
            get {
                return ResourceManager.GetString("ModManifest_Verify___The_axis_lacks_a_name", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___The_file__index_html__is_missing {
            get {
                return ResourceManager.GetString("ModManifest_Verify___The_file__index_html__is_missing", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___The_filepath___0___must_be_relative_ {
            get {
                return ResourceManager.GetString("ModManifest_Verify___The_filepath___0___must_be_relative_", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___The_filepath___0___must_not_start_with__elteno___ {
            get {
                return ResourceManager.GetString("ModManifest_Verify___The_filepath___0___must_not_start_with__elteno___", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___The_filepath_contains_invalid_chars {
            get {
                return ResourceManager.GetString("ModManifest_Verify___The_filepath_contains_invalid_chars", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___There_are_no_files {
            get {
                return ResourceManager.GetString("ModManifest_Verify___There_are_no_files", resourceCulture);
            }
        }
        internal static string ModManifest_Verify___Top_level_key___0___not_allowed {
            get {
                return ResourceManager.GetString("ModManifest_Verify___Top_level_key___0___not_allowed", resourceCulture);
            }
        }
        internal static string ModManifest_Verify_External_resource___0___is_not_a_valid_URI_ {
            get {
                return ResourceManager.GetString("ModManifest_Verify_External_resource___0___is_not_a_valid_URI_", resourceCulture);
            }
        }
        internal static string ModManifest_Verify_It_is_not_allowed_to_declare_an_empty_string_as_an_external_resource {
            get {
                return ResourceManager.GetString("ModManifest_Verify_It_is_not_allowed_to_declare_an_empty_string_as_an_external_resource", resourceCulture);
            }
        }
        internal static string ModManifest_VerifyAxisAutoConfiguration_PropertyNotAllowed {
            get {
                return ResourceManager.GetString("ModManifest_VerifyAxisAutoConfiguration_PropertyNotAllowed", resourceCulture);
            }
        }
        internal static string ModManifest_VerifyAxisDataTypes_DataTypesOnCategoricalAxis {
            get {
                return ResourceManager.GetString("ModManifest_VerifyAxisDataTypes_DataTypesOnCategoricalAxis", resourceCulture);
            }
        }
        internal static string ModManifest_VerifyAxisDataTypes_PropertyNotAllowed {
            get {
                return ResourceManager.GetString("ModManifest_VerifyAxisDataTypes_PropertyNotAllowed", resourceCulture);
            }
        }
        internal static string ModManifest_VerifyAxisLegendItem_PropertyNotAllowed {
            get {
                return ResourceManager.GetString("ModManifest_VerifyAxisLegendItem_PropertyNotAllowed", resourceCulture);
            }
        }
        internal static string ModManifest_VerifyAxisPropertyControl_PropertyNotAllowed {
            get {
                return ResourceManager.GetString("ModManifest_VerifyAxisPropertyControl_PropertyNotAllowed", resourceCulture);
            }
        }
        internal static string ModManifest_VerifyDataViewDefinition_PropertyNotAllowed {
            get {
                return ResourceManager.GetString("ModManifest_VerifyDataViewDefinition_PropertyNotAllowed", resourceCulture);
            }
        }
        internal static string ModManifest_VerifyEnumValue_UnsupportedValueForProperty {
            get {
                return ResourceManager.GetString("ModManifest_VerifyEnumValue_UnsupportedValueForProperty", resourceCulture);
            }
        }
    }
}
