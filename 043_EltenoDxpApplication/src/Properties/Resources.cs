/*
 * Exposes localized text as static read-only string properties, each of which fetches the entry
 * stored under one key through the shared ResourceManager, passing the shared resourceCulture. The
 * class keeps no state of its own and caches nothing, so every read performs a fresh lookup and
 * reflects whatever resourceCulture holds at that moment. In each getter the key literal is
 * spelled exactly like the property name, so the literal, not the identifier, is what ties a
 * property to its resource entry. Each getter returns the lookup result as is, with no fallback,
 * trimming or formatting.
 */
namespace Elteno.Dxp.Application.Properties {
    internal partial class Resources {
        
        /// <summary>
        /// The property name and the quoted key are separate texts; renaming the property through a
        /// refactoring tool leaves the literal untouched, which keeps the lookup working, while
        /// editing the literal without also renaming the resource entry breaks it.
        /// </summary>
        internal static string ExternalAction_Requires_Marking {
            get {
                // resourceCulture is read at call time rather than captured once, so assigning a
                // different culture between two reads of this property can yield two different
                // strings from the same code.
                return ResourceManager.GetString("ExternalAction_Requires_Marking", resourceCulture);
            }
        }
        
        /// <summary>
        /// Same shape as every other getter in the class: one GetString call whose result goes
        /// straight back to the caller with no null check, so callers see whatever the lookup
        /// yields for an absent key.
        /// </summary>
        internal static string ExternalAction_SelectionRemoved {
            get {
                return ResourceManager.GetString("ExternalAction_SelectionRemoved", resourceCulture);
            }
        }
        
        /// <summary>
        /// The getter hands back the stored text verbatim; if that text contains composite format
        /// items, the calling code must supply the arguments through string.Format or similar,
        /// because nothing here substitutes them.
        /// </summary>
        internal static string FeatureLayerPreferenceTitleFormat {
            get {
                return ResourceManager.GetString("FeatureLayerPreferenceTitleFormat", resourceCulture);
            }
        }
        
        internal static string FeatureLayerVisualizationDefaultTitle {
            get {
                return ResourceManager.GetString("FeatureLayerVisualizationDefaultTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key literal keeps the doubled underscores of the identifier, so the resource entry
        /// must carry exactly the same run of underscores; collapsing them in either place alone
        /// makes the lookup miss.
        /// </summary>
        internal static string FeatureMapChartRecommendation_CreateVisualCore_Description_Show__0__per__1__and__2__ {
            get {
                // The long key is matched as one exact string; no part of it is parsed, so the
                // number of arguments the stored text expects is set by the resource entry, not by
                // anything in this getter.
                return ResourceManager.GetString("FeatureMapChartRecommendation_CreateVisualCore_Description_Show__0__per__1__and__2__", resourceCulture);
            }
        }
        
        /// <summary>
        /// A separate key from the one above even though both share a long common prefix; each is
        /// looked up independently and may change independently.
        /// </summary>
        internal static string FeatureMapChartRecommendation_CreateVisualCore_Description_View__0__per__1__ {
            get {
                return ResourceManager.GetString("FeatureMapChartRecommendation_CreateVisualCore_Description_View__0__per__1__", resourceCulture);
            }
        }
        
        /// <summary>
        /// The shared prefix FeatureMapChartRecommendation_CreateVisualCore_ is only part of the
        /// key text; the manager does no grouping or prefix matching, so all three entries must
        /// exist under their full names.
        /// </summary>
        internal static string FeatureMapChartRecommendation_CreateVisualCore_Title {
            get {
                return ResourceManager.GetString("FeatureMapChartRecommendation_CreateVisualCore_Title", resourceCulture);
            }
        }
        
        /// <summary>
        /// Each of these keys is fetched on its own call; reading three of them costs three
        /// lookups, since no result is stored between calls.
        /// </summary>
        internal static string FileTypeDescription_Custom {
            get {
                return ResourceManager.GetString("FileTypeDescription_Custom", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_ESRIShapeFiles {
            get {
                return ResourceManager.GetString("FileTypeDescription_ESRIShapeFiles", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_GeoJsonFiles {
            get {
                return ResourceManager.GetString("FileTypeDescription_GeoJsonFiles", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returned without a fallback, so a caller that needs non-null text must guard the result
        /// itself.
        /// </summary>
        internal static string FileUntitledText {
            get {
                return ResourceManager.GetString("FileUntitledText", resourceCulture);
            }
        }
        
        internal static string FilterContextMenu_CanNotBeReset {
            get {
                return ResourceManager.GetString("FilterContextMenu_CanNotBeReset", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key keeps the spelling Inlcude exactly as the identifier does; the literal and the
        /// resource entry must agree letter for letter, so a rename has to change both together and
        /// also the matching entry used by the next property.
        /// </summary>
        internal static string FilterContextMenu_InlcudeAllDescription {
            get {
                return ResourceManager.GetString("FilterContextMenu_InlcudeAllDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Pairs with the key above under the same Inlcude prefix; both literals must stay in step
        /// with their resource entries.
        /// </summary>
        internal static string FilterContextMenu_InlcudeNoneDescription {
            get {
                return ResourceManager.GetString("FilterContextMenu_InlcudeNoneDescription", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every getter here, this one has no parameters and does no work beyond the lookup,
        /// so any text that varies per call must come from format items filled in by the caller.
        /// </summary>
        internal static string FilterControlRemovedFilterMessage {
            get {
                return ResourceManager.GetString("FilterControlRemovedFilterMessage", resourceCulture);
            }
        }
        
        internal static string FilterError_LimitExceededErrorTitle {
            get {
                return ResourceManager.GetString("FilterError_LimitExceededErrorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Title, short description and short message live under distinct keys and are fetched
        /// separately, so a caller showing all of them performs one lookup per piece.
        /// </summary>
        internal static string FilterError_ShortDescription {
            get {
                return ResourceManager.GetString("FilterError_ShortDescription", resourceCulture);
            }
        }
        
        internal static string FilterError_ShortMessage {
            get {
                return ResourceManager.GetString("FilterError_ShortMessage", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is used exactly as written, including the wording NoSupported; the resource
        /// entry has to carry the same name for the lookup to find it.
        /// </summary>
        internal static string FilterError_StreamingNoSupported {
            get {
                return ResourceManager.GetString("FilterError_StreamingNoSupported", resourceCulture);
            }
        }
        
        internal static string FilterError_Title {
            get {
                return ResourceManager.GetString("FilterError_Title", resourceCulture);
            }
        }
        
        internal static string FilterGroupDisplayName {
            get {
                return ResourceManager.GetString("FilterGroupDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        /// The Description and Title entries under the FilterNotifyResetIgnored_ prefix are
        /// independent keys; removing one from the resources does not affect the other's lookup.
        /// </summary>
        internal static string FilterNotifyResetIgnored_Description {
            get {
                return ResourceManager.GetString("FilterNotifyResetIgnored_Description", resourceCulture);
            }
        }
        
        internal static string FilterNotifyResetIgnored_Title {
            get {
                return ResourceManager.GetString("FilterNotifyResetIgnored_Title", resourceCulture);
            }
        }
        
        internal static string FilterPanelMenuText {
            get {
                return ResourceManager.GetString("FilterPanelMenuText", resourceCulture);
            }
        }
        
        internal static string FilterPanelReset {
            get {
                return ResourceManager.GetString("FilterPanelReset", resourceCulture);
            }
        }
        
        internal static string FilterPanelTitle {
            get {
                return ResourceManager.GetString("FilterPanelTitle", resourceCulture);
            }
        }
        
        internal static string FilterPanelTypeToSearch {
            get {
                return ResourceManager.GetString("FilterPanelTypeToSearch", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key keeps the spelling Referes as the identifier does, and the next property uses
        /// the same spelling; each literal must match its resource entry exactly.
        /// </summary>
        internal static string FilterReferesToDeletedColumn {
            get {
                return ResourceManager.GetString("FilterReferesToDeletedColumn", resourceCulture);
            }
        }
        
        internal static string FilterReferesToDeletedDatatable {
            get {
                return ResourceManager.GetString("FilterReferesToDeletedDatatable", resourceCulture);
            }
        }
        
        internal static string FilterRuleConfigError {
            get {
                return ResourceManager.GetString("FilterRuleConfigError", resourceCulture);
            }
        }
        
        /// <summary>
        /// The literal ends in Messge just as the identifier does; the lookup matches the resource
        /// entry only if that entry is spelled identically.
        /// </summary>
        internal static string FilterRuleConfigErrorPropertyPageLinkMessge {
            get {
                return ResourceManager.GetString("FilterRuleConfigErrorPropertyPageLinkMessge", resourceCulture);
            }
        }
        
        internal static string FilterRuleHide {
            get {
                return ResourceManager.GetString("FilterRuleHide", resourceCulture);
            }
        }
        
        internal static string FilterRuleLegendTitle {
            get {
                return ResourceManager.GetString("FilterRuleLegendTitle", resourceCulture);
            }
        }
        
        internal static string FilterRuleShow {
            get {
                return ResourceManager.GetString("FilterRuleShow", resourceCulture);
            }
        }
        
        internal static string FilterSettings {
            get {
                return ResourceManager.GetString("FilterSettings", resourceCulture);
            }
        }
        
        /// <summary>
        /// ProgressDescription and ProgressTitle are fetched through separate calls; callers that
        /// show both read two entries, which can differ by culture independently.
        /// </summary>
        internal static string FilterToggleShowAll_ProgressDescription {
            get {
                return ResourceManager.GetString("FilterToggleShowAll_ProgressDescription", resourceCulture);
            }
        }
        
        internal static string FilterToggleShowAll_ProgressTitle {
            get {
                return ResourceManager.GetString("FilterToggleShowAll_ProgressTitle", resourceCulture);
            }
        }
        
        internal static string FilterToMarkedRows {
            get {
                return ResourceManager.GetString("FilterToMarkedRows", resourceCulture);
            }
        }
        
        internal static string FilterToString {
            get {
                return ResourceManager.GetString("FilterToString", resourceCulture);
            }
        }
        
        internal static string FilterToUnmarkedRows {
            get {
                return ResourceManager.GetString("FilterToUnmarkedRows", resourceCulture);
            }
        }
        
        internal static string FittingModelLegendItem {
            get {
                return ResourceManager.GetString("FittingModelLegendItem", resourceCulture);
            }
        }
        
        internal static string FittingModelMissing {
            get {
                return ResourceManager.GetString("FittingModelMissing", resourceCulture);
            }
        }
        
        /// <summary>
        /// The text is returned unprocessed; whatever separator it carries is applied only where
        /// the caller formats with it.
        /// </summary>
        internal static string FormatPairWithColonSeparator {
            get {
                return ResourceManager.GetString("FormatPairWithColonSeparator", resourceCulture);
            }
        }
        
        /// <summary>
        /// The four FormatterSettings_ keys are separate entries that differ only in their final
        /// segment; each must exist in the resources under its full name.
        /// </summary>
        internal static string FormatterSettings_BooleanCategory {
            get {
                return ResourceManager.GetString("FormatterSettings_BooleanCategory", resourceCulture);
            }
        }
        
        internal static string FormatterSettings_DateCategory {
            get {
                return ResourceManager.GetString("FormatterSettings_DateCategory", resourceCulture);
            }
        }
        
        internal static string FormatterSettings_TextCategory {
            get {
                return ResourceManager.GetString("FormatterSettings_TextCategory", resourceCulture);
            }
        }
        
        internal static string FormatterSettings_TimeSpanCategory {
            get {
                return ResourceManager.GetString("FormatterSettings_TimeSpanCategory", resourceCulture);
            }
        }
        
        /// <summary>
        /// The FormattingWebAdapter_ group follows the same single-lookup pattern; adding a new
        /// option means adding both a getter here and a resource entry whose name matches the
        /// literal exactly.
        /// </summary>
        internal static string FormattingWebAdapter_Boolean {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_Boolean", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_Custom {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_Custom", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_Date {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_Date", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_DatePart {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_DatePart", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_DateTime {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_DateTime", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_NoSelectedFormatterText {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_NoSelectedFormatterText", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_ResetOption {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_ResetOption", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_Time {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_Time", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_TimeSpan {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_TimeSpan", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like the rest, this lookup has no culture of its own and depends on the shared
        /// resourceCulture passed to GetString.
        /// </summary>
        internal static string FormattingWebControl_NonStandardFormat {
            get {
                return ResourceManager.GetString("FormattingWebControl_NonStandardFormat", resourceCulture);
            }
        }
        
        internal static string GaussianCurveName {
            get {
                return ResourceManager.GetString("GaussianCurveName", resourceCulture);
            }
        }
        
        internal static string GaussianFitErrorMessage {
            get {
                return ResourceManager.GetString("GaussianFitErrorMessage", resourceCulture);
            }
        }
        
        internal static string GaussianFittingModelContextMenuTitle {
            get {
                return ResourceManager.GetString("GaussianFittingModelContextMenuTitle", resourceCulture);
            }
        }
        
        internal static string GaussianFittingModelTitle {
            get {
                return ResourceManager.GetString("GaussianFittingModelTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// The literals in this property and the next keep the Gecoding spelling, while the
        /// property after them uses Geocoding; the two prefixes are different key texts, and each
        /// getter finds only the entry spelled like its own literal.
        /// </summary>
        internal static string GecodingContextMenu_ExampleData {
            get {
                return ResourceManager.GetString("GecodingContextMenu_ExampleData", resourceCulture);
            }
        }
        
        internal static string GecodingContextMenu_Geocode {
            get {
                return ResourceManager.GetString("GecodingContextMenu_Geocode", resourceCulture);
            }
        }
        
        /// <summary>
        /// Spelled Geocoding, unlike the two keys above, so this entry lives under a different
        /// prefix in the resources even though the three read as one group.
        /// </summary>
        internal static string GeocodingContextMenu_Geocode_Failed {
            get {
                return ResourceManager.GetString("GeocodingContextMenu_Geocode_Failed", resourceCulture);
            }
        }
        
        /// <summary>
        /// The GeocodingIssue_ keys each end in _Description and are looked up one by one; no
        /// getter builds a key from parts, so every issue needs its own property.
        /// </summary>
        internal static string GeocodingIssue_EmptyAxisExpression_Description {
            get {
                return ResourceManager.GetString("GeocodingIssue_EmptyAxisExpression_Description", resourceCulture);
            }
        }
        
        internal static string GeocodingIssue_ExternalTable_Description {
            get {
                return ResourceManager.GetString("GeocodingIssue_ExternalTable_Description", resourceCulture);
            }
        }
        
        internal static string GeocodingIssue_InvalidAxisExpression_Description {
            get {
                return ResourceManager.GetString("GeocodingIssue_InvalidAxisExpression_Description", resourceCulture);
            }
        }
        
        internal static string GeocodingIssue_InvalidGeocodingTable_Description {
            get {
                return ResourceManager.GetString("GeocodingIssue_InvalidGeocodingTable_Description", resourceCulture);
            }
        }
        
        internal static string GeocodingIssue_ManyToOne_Description {
            get {
                return ResourceManager.GetString("GeocodingIssue_ManyToOne_Description", resourceCulture);
            }
        }
        
        internal static string GeocodingIssue_MissingAxisExpressionRelation_Description {
            get {
                return ResourceManager.GetString("GeocodingIssue_MissingAxisExpressionRelation_Description", resourceCulture);
            }
        }
        
        internal static string GeocodingIssue_NoDataTable_Description {
            get {
                return ResourceManager.GetString("GeocodingIssue_NoDataTable_Description", resourceCulture);
            }
        }
        
        internal static string GeometryRendererDisplayName {
            get {
                return ResourceManager.GetString("GeometryRendererDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Header and prefix texts come from separate entries, so changing one in the resources
        /// leaves the other as it was.
        /// </summary>
        internal static string GrandTotalHeaderText {
            get {
                return ResourceManager.GetString("GrandTotalHeaderText", resourceCulture);
            }
        }
        
        internal static string GrandTotalPrefixText {
            get {
                return ResourceManager.GetString("GrandTotalPrefixText", resourceCulture);
            }
        }
        
        internal static string GraphicalTableDefaultDynamicTitle {
            get {
                return ResourceManager.GetString("GraphicalTableDefaultDynamicTitle", resourceCulture);
            }
        }
        
        internal static string GraphicalTableDefaultTitle {
            get {
                return ResourceManager.GetString("GraphicalTableDefaultTitle", resourceCulture);
            }
        }
        
        internal static string GraphicalTableInvalidConfigurationOfColumn {
            get {
                return ResourceManager.GetString("GraphicalTableInvalidConfigurationOfColumn", resourceCulture);
            }
        }
        
        internal static string GreatCircleDistanceMethod_Description {
            get {
                return ResourceManager.GetString("GreatCircleDistanceMethod_Description", resourceCulture);
            }
        }
        
        internal static string GreatCircleDistanceMethod_DisplayName {
            get {
                return ResourceManager.GetString("GreatCircleDistanceMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string GroupMarkedTool_GroupedColumnNameFormatString {
            get {
                return ResourceManager.GetString("GroupMarkedTool_GroupedColumnNameFormatString", resourceCulture);
            }
        }
        
        internal static string GroupMarkedTool_MenuText {
            get {
                return ResourceManager.GetString("GroupMarkedTool_MenuText", resourceCulture);
            }
        }
        
        internal static string GroupMarkedTool_MenuTextWeb {
            get {
                return ResourceManager.GetString("GroupMarkedTool_MenuTextWeb", resourceCulture);
            }
        }
        
        /// <summary>
        /// Three distinct keys, for X, Y and XandY; the lookups do not combine results, so each
        /// stored text stands alone.
        /// </summary>
        internal static string HeatMapAutoTitleX {
            get {
                return ResourceManager.GetString("HeatMapAutoTitleX", resourceCulture);
            }
        }
        
        internal static string HeatMapAutoTitleXandY {
            get {
                return ResourceManager.GetString("HeatMapAutoTitleXandY", resourceCulture);
            }
        }
        
        internal static string HeatMapAutoTitleY {
            get {
                return ResourceManager.GetString("HeatMapAutoTitleY", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringClusterColumnHistoryDescription {
            get {
                return ResourceManager.GetString("HeatMapClusteringClusterColumnHistoryDescription", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringErrorNoMeasures {
            get {
                return ResourceManager.GetString("HeatMapClusteringErrorNoMeasures", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringErrorNormalizationError {
            get {
                return ResourceManager.GetString("HeatMapClusteringErrorNormalizationError", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringErrorNoRows {
            get {
                return ResourceManager.GetString("HeatMapClusteringErrorNoRows", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringExportColumnTableName {
            get {
                return ResourceManager.GetString("HeatMapClusteringExportColumnTableName", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringExportRowTableName {
            get {
                return ResourceManager.GetString("HeatMapClusteringExportRowTableName", resourceCulture);
            }
        }
        
        /// <summary>
        /// Message and title for the circular dependency case are stored under different prefixes,
        /// HeatMapClustering and HeatMapColumnClustering or HeatMapRowClustering, so each must be
        /// found by its own exact key.
        /// </summary>
        internal static string HeatMapClusteringIssueCircularDependencyMessage {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueCircularDependencyMessage", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringIssueDendrogramDataTableMismatch {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueDendrogramDataTableMismatch", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringIssueDendrogramNoAssociatedRows {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueDendrogramNoAssociatedRows", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringIssueDuplicateLeafKeysForDendrogram {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueDuplicateLeafKeysForDendrogram", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringIssueInfiniteDistance {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueInfiniteDistance", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringIssueNotComputed {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueNotComputed", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringIssueNotEnoughFreeMemory {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueNotEnoughFreeMemory", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringIssueProgressCancel {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueProgressCancel", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringIssueTooFewRows {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueTooFewRows", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringIssueWebPlayerMaximumElementCountLimitExceeded {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueWebPlayerMaximumElementCountLimitExceeded", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringIssueWebPlayerUserElementCountLimitExceeded {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueWebPlayerUserElementCountLimitExceeded", resourceCulture);
            }
        }
        
        internal static string HeatMapColumnClusteringIssueCircularDependencyTitle {
            get {
                return ResourceManager.GetString("HeatMapColumnClusteringIssueCircularDependencyTitle", resourceCulture);
            }
        }
        
        internal static string HeatMapColumnClusteringNeedsTwoColumns {
            get {
                return ResourceManager.GetString("HeatMapColumnClusteringNeedsTwoColumns", resourceCulture);
            }
        }
        
        internal static string HeatMapColumnClustersColumnName {
            get {
                return ResourceManager.GetString("HeatMapColumnClustersColumnName", resourceCulture);
            }
        }
        
        internal static string HeatMapColumnDendrogram {
            get {
                return ResourceManager.GetString("HeatMapColumnDendrogram", resourceCulture);
            }
        }
        
        /// <summary>
        /// The HeatMapDataSource_ progress keys are fetched individually; a caller that updates
        /// progress text repeatedly performs a fresh lookup on every read.
        /// </summary>
        internal static string HeatMapDataSource_AllocatingCells_Title {
            get {
                return ResourceManager.GetString("HeatMapDataSource_AllocatingCells_Title", resourceCulture);
            }
        }
        
        internal static string HeatMapDataSource_PackingCells_Title {
            get {
                return ResourceManager.GetString("HeatMapDataSource_PackingCells_Title", resourceCulture);
            }
        }
        
        internal static string HeatMapDataSource_ProgressDescription {
            get {
                return ResourceManager.GetString("HeatMapDataSource_ProgressDescription", resourceCulture);
            }
        }
        
        internal static string HeatMapDataSource_TooManyCells {
            get {
                return ResourceManager.GetString("HeatMapDataSource_TooManyCells", resourceCulture);
            }
        }
        
        internal static string HeatMapDataSource_UnpackingCells_Title {
            get {
                return ResourceManager.GetString("HeatMapDataSource_UnpackingCells_Title", resourceCulture);
            }
        }
        
        internal static string HeatMapDataSourceExternalTableRequiresEmptyXAxis {
            get {
                return ResourceManager.GetString("HeatMapDataSourceExternalTableRequiresEmptyXAxis", resourceCulture);
            }
        }
        
        internal static string HeatMapDefaultTitle {
            get {
                return ResourceManager.GetString("HeatMapDefaultTitle", resourceCulture);
            }
        }
        
        internal static string HeatMapEmptyValueReplacementColumnAverage_DisplayName {
            get {
                return ResourceManager.GetString("HeatMapEmptyValueReplacementColumnAverage_DisplayName", resourceCulture);
            }
        }
        
        internal static string HeatMapEmptyValueReplacementConstant_DisplayName {
            get {
                return ResourceManager.GetString("HeatMapEmptyValueReplacementConstant_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        /// A separate entry from the DisplayName key above; the WithValue text is returned as
        /// stored, and any value it is meant to show must be inserted by the caller.
        /// </summary>
        internal static string HeatMapEmptyValueReplacementConstant_DisplayNameWithValue {
            get {
                return ResourceManager.GetString("HeatMapEmptyValueReplacementConstant_DisplayNameWithValue", resourceCulture);
            }
        }
        
        internal static string HeatMapEmptyValueReplacementRowAverage_DisplayName {
            get {
                return ResourceManager.GetString("HeatMapEmptyValueReplacementRowAverage_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        /// The literal keeps Interapolation exactly as the identifier does; the resource entry has
        /// to share that spelling for the lookup to succeed.
        /// </summary>
        internal static string HeatMapEmptyValueReplacementRowInterapolation_DisplayName {
            get {
                return ResourceManager.GetString("HeatMapEmptyValueReplacementRowInterapolation_DisplayName", resourceCulture);
            }
        }
        
        internal static string HeatMapEmptyValueReplacementTitle {
            get {
                return ResourceManager.GetString("HeatMapEmptyValueReplacementTitle", resourceCulture);
            }
        }
        
        internal static string HeatMapLegendClusteringMethod {
            get {
                return ResourceManager.GetString("HeatMapLegendClusteringMethod", resourceCulture);
            }
        }
        
        internal static string HeatMapLegendLogScale {
            get {
                return ResourceManager.GetString("HeatMapLegendLogScale", resourceCulture);
            }
        }
        
        internal static string HeatMapLegendOrderingWeight {
            get {
                return ResourceManager.GetString("HeatMapLegendOrderingWeight", resourceCulture);
            }
        }
        
        internal static string HeatMapLegendSimilarityDistanceMeasure {
            get {
                return ResourceManager.GetString("HeatMapLegendSimilarityDistanceMeasure", resourceCulture);
            }
        }
        
        internal static string HeatMapNormalizationNoNormalization {
            get {
                return ResourceManager.GetString("HeatMapNormalizationNoNormalization", resourceCulture);
            }
        }
        
        internal static string HeatMapNormalizationTitle {
            get {
                return ResourceManager.GetString("HeatMapNormalizationTitle", resourceCulture);
            }
        }
        
        internal static string HeatMapPerformingColumnClustering {
            get {
                return ResourceManager.GetString("HeatMapPerformingColumnClustering", resourceCulture);
            }
        }
        
        internal static string HeatMapPerformingRowClustering {
            get {
                return ResourceManager.GetString("HeatMapPerformingRowClustering", resourceCulture);
            }
        }
        
        internal static string HeatMapRowClusteringIssueCircularDependencyTitle {
            get {
                return ResourceManager.GetString("HeatMapRowClusteringIssueCircularDependencyTitle", resourceCulture);
            }
        }
        
        internal static string HeatMapRowClustersColumnName {
            get {
                return ResourceManager.GetString("HeatMapRowClustersColumnName", resourceCulture);
            }
        }
        
        internal static string HeatMapRowDendrogram {
            get {
                return ResourceManager.GetString("HeatMapRowDendrogram", resourceCulture);
            }
        }
        
        internal static string HeatMapTooltipShowingNofTotalRows {
            get {
                return ResourceManager.GetString("HeatMapTooltipShowingNofTotalRows", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key starts with Hierachy, while the later keys in this group start with Hierarchy;
        /// each getter finds only the entry spelled exactly like its own literal.
        /// </summary>
        internal static string HierachyFilterSearchLevelAll {
            get {
                return ResourceManager.GetString("HierachyFilterSearchLevelAll", resourceCulture);
            }
        }
        
        /// <summary>
        /// The HierarchicalClusteringMethod_ keys differ only in their last segment; every one must
        /// be present as a full entry, because the manager does no prefix or partial matching.
        /// </summary>
        internal static string HierarchicalClusteringMethod_CompleteLinkage {
            get {
                return ResourceManager.GetString("HierarchicalClusteringMethod_CompleteLinkage", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringMethod_SingleLinkage {
            get {
                return ResourceManager.GetString("HierarchicalClusteringMethod_SingleLinkage", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringMethod_UPGMA {
            get {
                return ResourceManager.GetString("HierarchicalClusteringMethod_UPGMA", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringMethod_WardsMethod {
            get {
                return ResourceManager.GetString("HierarchicalClusteringMethod_WardsMethod", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringMethod_WPGMA {
            get {
                return ResourceManager.GetString("HierarchicalClusteringMethod_WPGMA", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringOrderingWeight_AverageValue {
            get {
                return ResourceManager.GetString("HierarchicalClusteringOrderingWeight_AverageValue", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringOrderingWeight_InputAverageRank {
            get {
                return ResourceManager.GetString("HierarchicalClusteringOrderingWeight_InputAverageRank", resourceCulture);
            }
        }
        
        /// <summary>
        /// The distance-measure entries follow the same one-key-per-getter rule; adding a measure
        /// means adding both a getter and a resource entry with a matching name.
        /// </summary>
        internal static string HierarchicalClusteringSimilarityDistanceMeasure_CityBlock {
            get {
                return ResourceManager.GetString("HierarchicalClusteringSimilarityDistanceMeasure_CityBlock", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringSimilarityDistanceMeasure_Correlation {
            get {
                return ResourceManager.GetString("HierarchicalClusteringSimilarityDistanceMeasure_Correlation", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringSimilarityDistanceMeasure_CosineCorrelation {
            get {
                return ResourceManager.GetString("HierarchicalClusteringSimilarityDistanceMeasure_CosineCorrelation", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringSimilarityDistanceMeasure_Euclidean {
            get {
                return ResourceManager.GetString("HierarchicalClusteringSimilarityDistanceMeasure_Euclidean", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringSimilarityDistanceMeasure_HalfSquareEuclidean {
            get {
                return ResourceManager.GetString("HierarchicalClusteringSimilarityDistanceMeasure_HalfSquareEuclidean", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringSimilarityDistanceMeasure_SquareEuclidean {
            get {
                return ResourceManager.GetString("HierarchicalClusteringSimilarityDistanceMeasure_SquareEuclidean", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringSimilarityDistanceMeasure_Tanimoto {
            get {
                return ResourceManager.GetString("HierarchicalClusteringSimilarityDistanceMeasure_Tanimoto", resourceCulture);
            }
        }
        
        internal static string HierarchicalClusteringSimilarityDistanceMeasure_UnsignedCorrelation {
            get {
                return ResourceManager.GetString("HierarchicalClusteringSimilarityDistanceMeasure_UnsignedCorrelation", resourceCulture);
            }
        }
        
        internal static string HierarchyFilterContextMenuName {
            get {
                return ResourceManager.GetString("HierarchyFilterContextMenuName", resourceCulture);
            }
        }
        
        internal static string HierarchyFilterDisplayName {
            get {
                return ResourceManager.GetString("HierarchyFilterDisplayName", resourceCulture);
            }
        }
        
        internal static string HierarchyFilterNoNodes {
            get {
                return ResourceManager.GetString("HierarchyFilterNoNodes", resourceCulture);
            }
        }
        
        /// <summary>
        /// The eight HierarchyFilterSearch progress keys come in Title and Description pairs for
        /// four cases; every one of the eight is a separate lookup.
        /// </summary>
        internal static string HierarchyFilterSearchDeselectOtherValueProgressDescription {
            get {
                return ResourceManager.GetString("HierarchyFilterSearchDeselectOtherValueProgressDescription", resourceCulture);
            }
        }
        
        internal static string HierarchyFilterSearchDeselectOtherValueProgressTitle {
            get {
                return ResourceManager.GetString("HierarchyFilterSearchDeselectOtherValueProgressTitle", resourceCulture);
            }
        }
        
        internal static string HierarchyFilterSearchDeselectProgressDescription {
            get {
                return ResourceManager.GetString("HierarchyFilterSearchDeselectProgressDescription", resourceCulture);
            }
        }
        
        internal static string HierarchyFilterSearchDeselectProgressTitle {
            get {
                return ResourceManager.GetString("HierarchyFilterSearchDeselectProgressTitle", resourceCulture);
            }
        }
        
        internal static string HierarchyFilterSearchSelectOtherValueProgressDescription {
            get {
                return ResourceManager.GetString("HierarchyFilterSearchSelectOtherValueProgressDescription", resourceCulture);
            }
        }
        
        internal static string HierarchyFilterSearchSelectOtherValueProgressTitle {
            get {
                return ResourceManager.GetString("HierarchyFilterSearchSelectOtherValueProgressTitle", resourceCulture);
            }
        }
        
        internal static string HierarchyFilterSearchSelectProgressDescription {
            get {
                return ResourceManager.GetString("HierarchyFilterSearchSelectProgressDescription", resourceCulture);
            }
        }
        
        internal static string HierarchyFilterSearchSelectProgressTitle {
            get {
                return ResourceManager.GetString("HierarchyFilterSearchSelectProgressTitle", resourceCulture);
            }
        }
        
        /// <summary>
        /// The HoltWintersFittingModel_ keys run to the end of the class; each getter is
        /// independent, so entries can be added or removed one at a time without touching the
        /// others.
        /// </summary>
        internal static string HoltWintersFittingModel_AutomaticFrequencyNeedsTimeHierarchy {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_AutomaticFrequencyNeedsTimeHierarchy", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_ConfidenceCurveName {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ConfidenceCurveName", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_EmptyValueInData {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_EmptyValueInData", resourceCulture);
            }
        }
        
        /// <summary>
        /// Returned unchanged like every other entry; whatever the stored text says, this getter
        /// adds nothing to it.
        /// </summary>
        internal static string HoltWintersFittingModel_Fit_TSSSAuthenticationError {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_Fit_TSSSAuthenticationError", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_FittedCurveName {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_FittedCurveName", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_ForecastCurveName {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ForecastCurveName", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_FrequencyNotPositive {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_FrequencyNotPositive", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_InputAutomatic {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_InputAutomatic", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_InputDisabled {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_InputDisabled", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_MultipleEmptyValuesInSuccession {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_MultipleEmptyValuesInSuccession", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_MultipleValuesPerCategory {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_MultipleValuesPerCategory", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_NonEquispacedData {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_NonEquispacedData", resourceCulture);
            }
        }
        
        internal static string HoltWintersFittingModel_RequiresTimeOrContinuous {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_RequiresTimeOrContinuous", resourceCulture);
            }
        }
        
        /// <summary>
        /// ResultName_Ahead and ResultName_Confidence are distinct keys, each looked up on its own
        /// call with the shared resourceCulture.
        /// </summary>
        internal static string HoltWintersFittingModel_ResultName_Ahead {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ResultName_Ahead", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last getter in the class; like all the others, it returns the result of a single
        /// GetString call with the key spelled exactly as the property name.
        /// </summary>
        internal static string HoltWintersFittingModel_ResultName_Confidence {
            get {
                return ResourceManager.GetString("HoltWintersFittingModel_ResultName_Confidence", resourceCulture);
            }
        }
    }
}
