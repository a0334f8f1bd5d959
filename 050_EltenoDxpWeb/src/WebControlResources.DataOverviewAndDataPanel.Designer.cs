namespace Elteno.Dxp.Web {
    using System;
    
    
    internal partial class WebControlResources {
        
        /// <summary>
        ///   Returns the value of the Display values placeholder text.
        /// </summary>
        internal static string DataOverview_DisplayValues {
            get {
                return ResourceManager.GetString("DataOverview_DisplayValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Display values help tooltip.
        /// </summary>
        internal static string DataOverview_DisplayValuesHelp {
            get {
                return ResourceManager.GetString("DataOverview_DisplayValuesHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Edit binned column tooltip.
        /// </summary>
        internal static string DataOverview_EditBinnedColumnTooltip {
            get {
                return ResourceManager.GetString("DataOverview_EditBinnedColumnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Edit calculated column tooltip.
        /// </summary>
        internal static string DataOverview_EditCalculatedColumnTooltip {
            get {
                return ResourceManager.GetString("DataOverview_EditCalculatedColumnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Edit data source settings.
        /// </summary>
        internal static string DataOverview_EditDataSourceSettings {
            get {
                return ResourceManager.GetString("DataOverview_EditDataSourceSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Edit data table mode.
        /// </summary>
        internal static string DataOverview_EditDataTableMode {
            get {
                return ResourceManager.GetString("DataOverview_EditDataTableMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Edit expression placeholder.
        /// </summary>
        internal static string DataOverview_EditExpression {
            get {
                return ResourceManager.GetString("DataOverview_EditExpression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Edit expression button text.
        /// </summary>
        internal static string DataOverview_EditExpressionButton {
            get {
                return ResourceManager.GetString("DataOverview_EditExpressionButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Edit on demand settings.
        /// </summary>
        internal static string DataOverview_EditOnDemandSettings {
            get {
                return ResourceManager.GetString("DataOverview_EditOnDemandSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Edit on demand settings.
        /// </summary>
        internal static string DataOverview_EditOnDemandSettingsTooltip {
            get {
                return ResourceManager.GetString("DataOverview_EditOnDemandSettingsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Edit settings tooltip.
        /// </summary>
        internal static string DataOverview_EditSettingsTooltip {
            get {
                return ResourceManager.GetString("DataOverview_EditSettingsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Edit transformations header.
        /// </summary>
        internal static string DataOverview_EditTransformations {
            get {
                return ResourceManager.GetString("DataOverview_EditTransformations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Edit transformations tooltip.
        /// </summary>
        internal static string DataOverview_EditTransformationsTooltip {
            get {
                return ResourceManager.GetString("DataOverview_EditTransformationsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Embedded table change to linked description.
        /// </summary>
        internal static string DataOverview_EmbeddedTableChangeToLinkedDescription {
            get {
                return ResourceManager.GetString("DataOverview_EmbeddedTableChangeToLinkedDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Embedded table description.
        /// </summary>
        internal static string DataOverview_EmbeddedTableDescription {
            get {
                return ResourceManager.GetString("DataOverview_EmbeddedTableDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Embedded table header text.
        /// </summary>
        internal static string DataOverview_EmbeddedTableHeader {
            get {
                return ResourceManager.GetString("DataOverview_EmbeddedTableHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Embedded table tooltip description.
        /// </summary>
        internal static string DataOverview_EmbeddedTableTooltip {
            get {
                return ResourceManager.GetString("DataOverview_EmbeddedTableTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Empty replacement method (EmptyImputation).
        /// </summary>
        internal static string DataOverview_EmptyReplacementMethodLabel {
            get {
                return ResourceManager.GetString("DataOverview_EmptyReplacementMethodLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Empty value count (The number of empty values in a column).
        /// </summary>
        internal static string DataOverview_EmptyValueCount {
            get {
                return ResourceManager.GetString("DataOverview_EmptyValueCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Empty values header text.
        /// </summary>
        internal static string DataOverview_EmptyValuesHeader {
            get {
                return ResourceManager.GetString("DataOverview_EmptyValuesHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Expression header text.
        /// </summary>
        internal static string DataOverview_ExpressionHeader {
            get {
                return ResourceManager.GetString("DataOverview_ExpressionHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Final data table description.
        /// </summary>
        internal static string DataOverview_FinalDataTableDescription {
            get {
                return ResourceManager.GetString("DataOverview_FinalDataTableDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Column formatting header.
        /// </summary>
        internal static string DataOverview_FormattingHeader {
            get {
                return ResourceManager.GetString("DataOverview_FormattingHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Frozen column description.
        /// </summary>
        internal static string DataOverview_FrozenColumnDescription {
            get {
                return ResourceManager.GetString("DataOverview_FrozenColumnDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Frozen column tooltip.
        /// </summary>
        internal static string DataOverview_FrozenColumnTooltip {
            get {
                return ResourceManager.GetString("DataOverview_FrozenColumnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Geocoding header text.
        /// </summary>
        internal static string DataOverview_Geocoding {
            get {
                return ResourceManager.GetString("DataOverview_Geocoding", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Geocoding help tooltip text.
        /// </summary>
        internal static string DataOverview_GeocodingHelp {
            get {
                return ResourceManager.GetString("DataOverview_GeocodingHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Geocoding help link title text.
        /// </summary>
        internal static string DataOverview_GeocodingHelpLinkTitle {
            get {
                return ResourceManager.GetString("DataOverview_GeocodingHelpLinkTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Geocoding hierarchy name.
        /// </summary>
        internal static string DataOverview_GeocodingHierarchyName {
            get {
                return ResourceManager.GetString("DataOverview_GeocodingHierarchyName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Geocoding inconsistent state.
        /// </summary>
        internal static string DataOverview_GeocodingInconsistentState {
            get {
                return ResourceManager.GetString("DataOverview_GeocodingInconsistentState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Geocoding not configured.
        /// </summary>
        internal static string DataOverview_GeocodingNotConfigured {
            get {
                return ResourceManager.GetString("DataOverview_GeocodingNotConfigured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Geocoding representation text.
        /// </summary>
        internal static string DataOverview_GeocodingRepresentation {
            get {
                return ResourceManager.GetString("DataOverview_GeocodingRepresentation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Geocoding type text.
        /// </summary>
        internal static string DataOverview_GeocodingType {
            get {
                return ResourceManager.GetString("DataOverview_GeocodingType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Identifiers row count (Row 1, {0} rows).
        /// </summary>
        internal static string DataOverview_IdentifiersRowCount {
            get {
                return ResourceManager.GetString("DataOverview_IdentifiersRowCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Identifiers unique count (Row -1, {0} distinct rows).
        /// </summary>
        internal static string DataOverview_IdentifiersUniqueCount {
            get {
                return ResourceManager.GetString("DataOverview_IdentifiersUniqueCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Info button tooltip.
        /// </summary>
        internal static string DataOverview_InfoButtonTooltip {
            get {
                return ResourceManager.GetString("DataOverview_InfoButtonTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Information header text.
        /// </summary>
        internal static string DataOverview_Information {
            get {
                return ResourceManager.GetString("DataOverview_Information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Insert new node next button text.
        /// </summary>
        internal static string DataOverview_InsertNodeButtonTooltip {
            get {
                return ResourceManager.GetString("DataOverview_InsertNodeButtonTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Columns insert new node next header text.
        /// </summary>
        internal static string DataOverview_InsertNodeColumns {
            get {
                return ResourceManager.GetString("DataOverview_InsertNodeColumns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Columns insert new node next tooltip text.
        /// </summary>
        internal static string DataOverview_InsertNodeColumnsTooltip {
            get {
                return ResourceManager.GetString("DataOverview_InsertNodeColumnsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Rows insert new node next header text.
        /// </summary>
        internal static string DataOverview_InsertNodeRows {
            get {
                return ResourceManager.GetString("DataOverview_InsertNodeRows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Rows insert new node next tooltip text.
        /// </summary>
        internal static string DataOverview_InsertNodeRowsTooltip {
            get {
                return ResourceManager.GetString("DataOverview_InsertNodeRowsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Transformations insert new node next header text.
        /// </summary>
        internal static string DataOverview_InsertNodeTransformations {
            get {
                return ResourceManager.GetString("DataOverview_InsertNodeTransformations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Transformations insert new node next tooltip text.
        /// </summary>
        internal static string DataOverview_InsertNodeTransformationsTooltip {
            get {
                return ResourceManager.GetString("DataOverview_InsertNodeTransformationsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Transformations header text.
        /// </summary>
        internal static string DataOverview_InsertTransformations {
            get {
                return ResourceManager.GetString("DataOverview_InsertTransformations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Insert transformations tooltip.
        /// </summary>
        internal static string DataOverview_InsertTransformationsTooltip {
            get {
                return ResourceManager.GetString("DataOverview_InsertTransformationsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Least common label.
        /// </summary>
        internal static string DataOverview_LeastCommon {
            get {
                return ResourceManager.GetString("DataOverview_LeastCommon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Most common label.
        /// </summary>
        internal static string DataOverview_MostCommon {
            get {
                return ResourceManager.GetString("DataOverview_MostCommon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Multiple options tooltip.
        /// </summary>
        internal static string DataOverview_MultipleOptionsTooltip {
            get {
                return ResourceManager.GetString("DataOverview_MultipleOptionsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the There are no values (MultiSelection).
        /// </summary>
        internal static string DataOverview_MultiselectEmptyState {
            get {
                return ResourceManager.GetString("DataOverview_MultiselectEmptyState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Navigate to table button text.
        /// </summary>
        internal static string DataOverview_NavigateToTable {
            get {
                return ResourceManager.GetString("DataOverview_NavigateToTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the No additional operations performed empty state text.
        /// </summary>
        internal static string DataOverview_NoAdditionalOperationsPerformed {
            get {
                return ResourceManager.GetString("DataOverview_NoAdditionalOperationsPerformed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the No hierachy title.
        /// </summary>
        internal static string DataOverview_NoHierachyTitle {
            get {
                return ResourceManager.GetString("DataOverview_NoHierachyTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the No statistics tooltip.
        /// </summary>
        internal static string DataOverview_NoStatisticsAvailable {
            get {
                return ResourceManager.GetString("DataOverview_NoStatisticsAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Statistics unavailable (Statistics exception button  title).
        /// </summary>
        internal static string DataOverview_NoStatisticsErrorTitle {
            get {
                return ResourceManager.GetString("DataOverview_NoStatisticsErrorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the No statistics limit exceeded dialog title.
        /// </summary>
        internal static string DataOverview_NoStatisticsLimitExceededDialogMessage {
            get {
                return ResourceManager.GetString("DataOverview_NoStatisticsLimitExceededDialogMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the No statistics limit exceeded tooltip.
        /// </summary>
        internal static string DataOverview_NoStatisticsLimitExceededMessage {
            get {
                return ResourceManager.GetString("DataOverview_NoStatisticsLimitExceededMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Unique values limit exceeded tooltip.
        /// </summary>
        internal static string DataOverview_NoStatisticsLimitExceededTitle {
            get {
                return ResourceManager.GetString("DataOverview_NoStatisticsLimitExceededTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Open data overview tooltip.
        /// </summary>
        internal static string DataOverview_OpenDataOverviewButtonTooltip {
            get {
                return ResourceManager.GetString("DataOverview_OpenDataOverviewButtonTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Original data type text.
        /// </summary>
        internal static string DataOverview_OriginalDataType {
            get {
                return ResourceManager.GetString("DataOverview_OriginalDataType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Preferred aggregation method tooltip.
        /// </summary>
        internal static string DataOverview_PreferredAggregationMethod_ButtonTooltip {
            get {
                return ResourceManager.GetString("DataOverview_PreferredAggregationMethod_ButtonTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the UseDefaultHeuristics text .
        /// </summary>
        internal static string DataOverview_PreferredAggregationMethod_DefaultHeuristicsMethod {
            get {
                return ResourceManager.GetString("DataOverview_PreferredAggregationMethod_DefaultHeuristicsMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Preferred aggregation method title.
        /// </summary>
        internal static string DataOverview_PreferredAggregationMethod_Title {
            get {
                return ResourceManager.GetString("DataOverview_PreferredAggregationMethod_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Use Default Heuristics text.
        /// </summary>
        internal static string DataOverview_PreferredAggregationMethod_UseDefaultHeuristics {
            get {
                return ResourceManager.GetString("DataOverview_PreferredAggregationMethod_UseDefaultHeuristics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Reload data button text.
        /// </summary>
        internal static string DataOverview_ReloadData {
            get {
                return ResourceManager.GetString("DataOverview_ReloadData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Remove the transformation history from all transformable columns.
        /// </summary>
        internal static string DataOverview_RemoveAllTransformations {
            get {
                return ResourceManager.GetString("DataOverview_RemoveAllTransformations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Remove the transformation history from all transformable columns.
        /// </summary>
        internal static string DataOverview_RemoveAllTransformationsTooltip {
            get {
                return ResourceManager.GetString("DataOverview_RemoveAllTransformationsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Remove producer for column text.
        /// </summary>
        internal static string DataOverview_RemoveProducerTooltip {
            get {
                return ResourceManager.GetString("DataOverview_RemoveProducerTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Column rename tooltip.
        /// </summary>
        internal static string DataOverview_RenameColumnTooltip {
            get {
                return ResourceManager.GetString("DataOverview_RenameColumnTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Table rename tooltip.
        /// </summary>
        internal static string DataOverview_RenameTableTooltip {
            get {
                return ResourceManager.GetString("DataOverview_RenameTableTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Replace data source button text.
        /// </summary>
        internal static string DataOverview_ReplaceDataSource {
            get {
                return ResourceManager.GetString("DataOverview_ReplaceDataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Replace data source tooltip.
        /// </summary>
        internal static string DataOverview_ReplaceDataSourceTooltip {
            get {
                return ResourceManager.GetString("DataOverview_ReplaceDataSourceTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Replace data table.
        /// </summary>
        internal static string DataOverview_ReplaceDataTable {
            get {
                return ResourceManager.GetString("DataOverview_ReplaceDataTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Reload data section: Label text for reading data per computer.
        /// </summary>
        internal static string DataOverview_ScheduledUpdatesReloadForEachUser_CheckboxText {
            get {
                return ResourceManager.GetString("DataOverview_ScheduledUpdatesReloadForEachUser_CheckboxText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Reload data section: Tooltip for checkbox for reading data per computer.
        /// </summary>
        internal static string DataOverview_ScheduledUpdatesReloadForEachUser_CheckboxText_Tooltip {
            get {
                return ResourceManager.GetString("DataOverview_ScheduledUpdatesReloadForEachUser_CheckboxText_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Reload data section: Title for reading data per computer.
        /// </summary>
        internal static string DataOverview_ScheduledUpdatesReloadForEachUser_DisplayName {
            get {
                return ResourceManager.GetString("DataOverview_ScheduledUpdatesReloadForEachUser_DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Reload data section: Descriptive text for reading data per computer.
        /// </summary>
        internal static string DataOverview_ScheduledUpdatesReloadForEachUser_Info {
            get {
                return ResourceManager.GetString("DataOverview_ScheduledUpdatesReloadForEachUser_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Select node big button text.
        /// </summary>
        internal static string DataOverview_SelectNode {
            get {
                return ResourceManager.GetString("DataOverview_SelectNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Settings tooltip.
        /// </summary>
        internal static string DataOverview_SettingsTooltip {
            get {
                return ResourceManager.GetString("DataOverview_SettingsTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Show all tooltip.
        /// </summary>
        internal static string DataOverview_ShowAllValuesTooltip {
            get {
                return ResourceManager.GetString("DataOverview_ShowAllValuesTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Show unique tooltip.
        /// </summary>
        internal static string DataOverview_ShowUniqueValuesTooltip {
            get {
                return ResourceManager.GetString("DataOverview_ShowUniqueValuesTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Sort data panel tooltip text.
        /// </summary>
        internal static string DataOverview_SortDataPanelTooltip {
            get {
                return ResourceManager.GetString("DataOverview_SortDataPanelTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Store data button text.
        /// </summary>
        internal static string DataOverview_StoreData {
            get {
                return ResourceManager.GetString("DataOverview_StoreData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Unique count label.
        /// </summary>
        internal static string DataOverview_UniqueCount {
            get {
                return ResourceManager.GetString("DataOverview_UniqueCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Unique values selector title text.
        /// </summary>
        internal static string DataOverview_UniqueValuesSelector {
            get {
                return ResourceManager.GetString("DataOverview_UniqueValuesSelector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the View data table tooltip info.
        /// </summary>
        internal static string DataOverview_ViewDataTableMode {
            get {
                return ResourceManager.GetString("DataOverview_ViewDataTableMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Cyclic Dependency valueError.
        /// </summary>
        internal static string DataOverviewWebView_CyclicExpressionError {
            get {
                return ResourceManager.GetString("DataOverviewWebView_CyclicExpressionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the The data overview is not available for multi tables embedded data panel.
        /// </summary>
        internal static string DataOverviewWebView_DisabledForAllMode {
            get {
                return ResourceManager.GetString("DataOverviewWebView_DisabledForAllMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the The data overview is not available for cube data sources.
        /// </summary>
        internal static string DataOverviewWebView_DisabledForCubes {
            get {
                return ResourceManager.GetString("DataOverviewWebView_DisabledForCubes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the The data overview is not available for embedded data panel without data table.
        /// </summary>
        internal static string DataOverviewWebView_DisabledForNoDataTable {
            get {
                return ResourceManager.GetString("DataOverviewWebView_DisabledForNoDataTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the The data overview is not available for streaming data sources.
        /// </summary>
        internal static string DataOverviewWebView_DisabledForStreaming {
            get {
                return ResourceManager.GetString("DataOverviewWebView_DisabledForStreaming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip for the clear search button in the data panel..
        /// </summary>
        internal static string DataPanel_ClearSearchButton_Tooltip {
            get {
                return ResourceManager.GetString("DataPanel_ClearSearchButton_Tooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Clear Selections.
        /// </summary>
        internal static string DataPanel_ClearSelections {
            get {
                return ResourceManager.GetString("DataPanel_ClearSelections", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Ascending option.
        /// </summary>
        internal static string DataPanel_ContextMenu_Ascending {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Ascending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Categorized option.
        /// </summary>
        internal static string DataPanel_ContextMenu_Categorized {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Categorized", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Change categorization engine option.
        /// </summary>
        internal static string DataPanel_ContextMenu_ChangeCategorization {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_ChangeCategorization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Descending option.
        /// </summary>
        internal static string DataPanel_ContextMenu_Descending {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Descending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the None categorization option.
        /// </summary>
        internal static string DataPanel_ContextMenu_None {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Reset to default column order.
        /// </summary>
        internal static string DataPanel_ContextMenu_ResetToDefault {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_ResetToDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Structure options context menu.
        /// </summary>
        internal static string DataPanel_ContextMenu_Structure {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Structure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the DataOverview is disabled reason for external list.
        /// </summary>
        internal static string DataPanel_DataOverviewDisabledReason {
            get {
                return ResourceManager.GetString("DataPanel_DataOverviewDisabledReason", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Delete one column message.
        /// </summary>
        internal static string DataPanel_DeleteDialog_ColumnFormatString {
            get {
                return ResourceManager.GetString("DataPanel_DeleteDialog_ColumnFormatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Delete multiple columns message.
        /// </summary>
        internal static string DataPanel_DeleteDialog_ColumnsFormatString {
            get {
                return ResourceManager.GetString("DataPanel_DeleteDialog_ColumnsFormatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Delete.
        /// </summary>
        internal static string DataPanel_DeleteDialog_Delete {
            get {
                return ResourceManager.GetString("DataPanel_DeleteDialog_Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Hide.
        /// </summary>
        internal static string DataPanel_DeleteDialog_Hide {
            get {
                return ResourceManager.GetString("DataPanel_DeleteDialog_Hide", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Select if you want to hide or delete.
        /// </summary>
        internal static string DataPanel_DeleteDialog_HideOrDelete {
            get {
                return ResourceManager.GetString("DataPanel_DeleteDialog_HideOrDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Delete one table message.
        /// </summary>
        internal static string DataPanel_DeleteDialog_TableFormatString {
            get {
                return ResourceManager.GetString("DataPanel_DeleteDialog_TableFormatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the title for the hide/delete confirmation dialog.
        /// </summary>
        internal static string DataPanel_DeleteDialog_Title {
            get {
                return ResourceManager.GetString("DataPanel_DeleteDialog_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Structure single column multiple selection.
        /// </summary>
        internal static string DataPanel_MultipleColumnsFormatString {
            get {
                return ResourceManager.GetString("DataPanel_MultipleColumnsFormatString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Name.
        /// </summary>
        internal static string DataPanel_RenameDialog_NameLabel {
            get {
                return ResourceManager.GetString("DataPanel_RenameDialog_NameLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Title for the data panel rename dialog.
        /// </summary>
        internal static string DataPanel_RenameDialog_Title {
            get {
                return ResourceManager.GetString("DataPanel_RenameDialog_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Show filter button tooltip.
        /// </summary>
        internal static string DataPanel_ShowFilterTooltip {
            get {
                return ResourceManager.GetString("DataPanel_ShowFilterTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Sort Order Title.
        /// </summary>
        internal static string DataPanel_SortOrder {
            get {
                return ResourceManager.GetString("DataPanel_SortOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the All measure tables selected option message.
        /// </summary>
        internal static string DataPanelAllMeasureGroupsSelectedOption {
            get {
                return ResourceManager.GetString("DataPanelAllMeasureGroupsSelectedOption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the All as option value collapsed panel.
        /// </summary>
        internal static string DataPanelCollapsedListAllSelected {
            get {
                return ResourceManager.GetString("DataPanelCollapsedListAllSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Multiple options selected option message.
        /// </summary>
        internal static string DataPanelCollapsedListMultiSelection {
            get {
                return ResourceManager.GetString("DataPanelCollapsedListMultiSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Single option selected option message.
        /// </summary>
        internal static string DataPanelCollapsedListSingleSelection {
            get {
                return ResourceManager.GetString("DataPanelCollapsedListSingleSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the All option selected option message.
        /// </summary>
        internal static string DataPanelCollapsedRelationalTablesAllSelectedTooltip {
            get {
                return ResourceManager.GetString("DataPanelCollapsedRelationalTablesAllSelectedTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Single option selected option message.
        /// </summary>
        internal static string DataPanelCollapsedRelationalTablesSelectionTooltip {
            get {
                return ResourceManager.GetString("DataPanelCollapsedRelationalTablesSelectionTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Text describing one column tooltip.
        /// </summary>
        internal static string DataPanelColumnTooltipFormat {
            get {
                return ResourceManager.GetString("DataPanelColumnTooltipFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Text describing one column tooltip for descriptions.
        /// </summary>
        internal static string DataPanelColumnTooltipFormatDescription {
            get {
                return ResourceManager.GetString("DataPanelColumnTooltipFormatDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Text describing one column tooltip for external.
        /// </summary>
        internal static string DataPanelColumnTooltipFormatExternal {
            get {
                return ResourceManager.GetString("DataPanelColumnTooltipFormatExternal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Text describing one-column tooltip with type hierarchy.
        /// </summary>
        internal static string DataPanelHierarchyColumnTooltipFormat {
            get {
                return ResourceManager.GetString("DataPanelHierarchyColumnTooltipFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip Dimension.
        /// </summary>
        internal static string DataPanelHierarchyToolTipDimension {
            get {
                return ResourceManager.GetString("DataPanelHierarchyToolTipDimension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip Hierarchy.
        /// </summary>
        internal static string DataPanelHierarchyToolTipHierarchy {
            get {
                return ResourceManager.GetString("DataPanelHierarchyToolTipHierarchy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip Measure group.
        /// </summary>
        internal static string DataPanelHierarchyToolTipMeasureGroup {
            get {
                return ResourceManager.GetString("DataPanelHierarchyToolTipMeasureGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip Measure groups.
        /// </summary>
        internal static string DataPanelHierarchyToolTipMeasureGroups {
            get {
                return ResourceManager.GetString("DataPanelHierarchyToolTipMeasureGroups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip Name.
        /// </summary>
        internal static string DataPanelHierarchyToolTipName {
            get {
                return ResourceManager.GetString("DataPanelHierarchyToolTipName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip Parent.
        /// </summary>
        internal static string DataPanelHierarchyToolTipParent {
            get {
                return ResourceManager.GetString("DataPanelHierarchyToolTipParent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Text describing one drill-down table tooltip.
        /// </summary>
        internal static string DataPanelRelationalTableTooltip {
            get {
                return ResourceManager.GetString("DataPanelRelationalTableTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip for the Column header when the panels is expanded, i.e. taking up the entire control..
        /// </summary>
        internal static string DataPanelToggleExpandedPanelTooltipCollapse {
            get {
                return ResourceManager.GetString("DataPanelToggleExpandedPanelTooltipCollapse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip for the Column header when the panel is NOT expanded, i.e. only occupying its natural position and size..
        /// </summary>
        internal static string DataPanelToggleExpandedPanelTooltipExpand {
            get {
                return ResourceManager.GetString("DataPanelToggleExpandedPanelTooltipExpand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Create filter.
        /// </summary>
        internal static string DataPanelWebView_ContextMenu_Create_filter {
            get {
                return ResourceManager.GetString("DataPanelWebView_ContextMenu_Create_filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Delete.
        /// </summary>
        internal static string DataPanelWebView_ContextMenu_Delete {
            get {
                return ResourceManager.GetString("DataPanelWebView_ContextMenu_Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Rename.
        /// </summary>
        internal static string DataPanelWebView_ContextMenu_Rename {
            get {
                return ResourceManager.GetString("DataPanelWebView_ContextMenu_Rename", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Name is not set error message.
        /// </summary>
        internal static string DataSelectionNamingNameIsEmpty {
            get {
                return ResourceManager.GetString("DataSelectionNamingNameIsEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Name not unique error message.
        /// </summary>
        internal static string DataSelectionNamingNameNotUnique {
            get {
                return ResourceManager.GetString("DataSelectionNamingNameNotUnique", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the RadioButton label: {0} table.
        /// </summary>
        internal static string DataTableLabel {
            get {
                return ResourceManager.GetString("DataTableLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Confirmation dialog text before deleting data properties.
        /// </summary>
        internal static string DataTableOverview_DeleteDataPropertiesConfirmationDialogText {
            get {
                return ResourceManager.GetString("DataTableOverview_DeleteDataPropertiesConfirmationDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Confirmation dialog title before deleting data properties.
        /// </summary>
        internal static string DataTableOverview_DeleteDataPropertiesConfirmationDialogTitle {
            get {
                return ResourceManager.GetString("DataTableOverview_DeleteDataPropertiesConfirmationDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Used for disabled Delete data properties button tooltip.
        /// </summary>
        internal static string DataTableOverview_DeleteDataPropertiesDisabledTooltip {
            get {
                return ResourceManager.GetString("DataTableOverview_DeleteDataPropertiesDisabledTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip of title of the Delete data properties button.
        /// </summary>
        internal static string DataTableOverview_DeleteDataPropertiesTooltip {
            get {
                return ResourceManager.GetString("DataTableOverview_DeleteDataPropertiesTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Confirmation dialog text before deleting data tables.
        /// </summary>
        internal static string DataTableOverview_DeleteDataTablesConfirmationDialogText {
            get {
                return ResourceManager.GetString("DataTableOverview_DeleteDataTablesConfirmationDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Confirmation dialog title before deleting data tables.
        /// </summary>
        internal static string DataTableOverview_DeleteDataTablesConfirmationDialogTitle {
            get {
                return ResourceManager.GetString("DataTableOverview_DeleteDataTablesConfirmationDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Used for disabled Delete data tables button tooltip.
        /// </summary>
        internal static string DataTableOverview_DeleteDataTablesDisabledTooltip {
            get {
                return ResourceManager.GetString("DataTableOverview_DeleteDataTablesDisabledTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip of title of the Delete data tables button.
        /// </summary>
        internal static string DataTableOverview_DeleteDataTablesTooltip {
            get {
                return ResourceManager.GetString("DataTableOverview_DeleteDataTablesTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip of title of the edit data properties button.
        /// </summary>
        internal static string DataTableOverview_EditDataProperty {
            get {
                return ResourceManager.GetString("DataTableOverview_EditDataProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Used for disabled edit data properties for IXTEVIO versions before 7.6 button tooltip.
        /// </summary>
        internal static string DataTableOverview_EditDataPropertyDisabledTooltip1 {
            get {
                return ResourceManager.GetString("DataTableOverview_EditDataPropertyDisabledTooltip1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Used for disabled edit data properties when all tables are selected button tooltip.
        /// </summary>
        internal static string DataTableOverview_EditDataPropertyDisabledTooltip2 {
            get {
                return ResourceManager.GetString("DataTableOverview_EditDataPropertyDisabledTooltip2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Tooltip of title of the edit data properties button.
        /// </summary>
        internal static string DataTableOverview_EditDataPropertyTooltip {
            get {
                return ResourceManager.GetString("DataTableOverview_EditDataPropertyTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Big button text to navigate to the data table used by a column.
        /// </summary>
        internal static string DataTableOverview_NavigateToDataTable {
            get {
                return ResourceManager.GetString("DataTableOverview_NavigateToDataTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Button text for reloading all data.
        /// </summary>
        internal static string DataTableOverview_ReloadAllData {
            get {
                return ResourceManager.GetString("DataTableOverview_ReloadAllData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Used for disabled reload all data button tooltip.
        /// </summary>
        internal static string DataTableOverview_ReloadAllDataDisabledTooltip {
            get {
                return ResourceManager.GetString("DataTableOverview_ReloadAllDataDisabledTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Description of the reload all data button.
        /// </summary>
        internal static string DataTableOverview_ReloadAllDataTooltip {
            get {
                return ResourceManager.GetString("DataTableOverview_ReloadAllDataTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Confirmation text dialog before reloading linked data.
        /// </summary>
        internal static string DataTableOverview_ReloadLinkedData {
            get {
                return ResourceManager.GetString("DataTableOverview_ReloadLinkedData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Used for disabled reload linked data for IXTEVIO before 7.9 button tooltip.
        /// </summary>
        internal static string DataTableOverview_ReloadLinkedDataDisabledTooltip {
            get {
                return ResourceManager.GetString("DataTableOverview_ReloadLinkedDataDisabledTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Button text for reloading linked data.
        /// </summary>
        internal static string DataTableOverview_ReloadLinkedDataTooltip {
            get {
                return ResourceManager.GetString("DataTableOverview_ReloadLinkedDataTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Number of rows.
        /// </summary>
        internal static string DataTableOverview_RowCountForExternalTables {
            get {
                return ResourceManager.GetString("DataTableOverview_RowCountForExternalTables", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the dataTablePreviewWorksheetSelectorTitle.
        /// </summary>
        internal static string dataTablePreviewWorksheetSelectorTitle {
            get {
                return ResourceManager.GetString("dataTablePreviewWorksheetSelectorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the RadioButton label: Column set {0}.
        /// </summary>
        internal static string DataTableRadioButtonLabel {
            get {
                return ResourceManager.GetString("DataTableRadioButtonLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Additional filters are set for the data table.
        /// </summary>
        internal static string DataTableSettingsPopout_FiltersInfoExternalTable {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_FiltersInfoExternalTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Additional filters text label.
        /// </summary>
        internal static string DataTableSettingsPopout_FiltersLabel {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_FiltersLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Additional filters text label tooltip.
        /// </summary>
        internal static string DataTableSettingsPopout_FiltersLabelTooltip {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_FiltersLabelTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Automatic radio button text.
        /// </summary>
        internal static string DataTableSettingsPopout_FiltersRadioButtonAutomatic {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_FiltersRadioButtonAutomatic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Automatic radio button tooltip.
        /// </summary>
        internal static string DataTableSettingsPopout_FiltersRadioButtonAutomaticTooltip {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_FiltersRadioButtonAutomaticTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Manual radio button text.
        /// </summary>
        internal static string DataTableSettingsPopout_FiltersRadioButtonManual {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_FiltersRadioButtonManual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Manual radio button tooltip (. The {0} will be replaced by the maximum number of filters per table.).
        /// </summary>
        internal static string DataTableSettingsPopout_FiltersRadioButtonManualTooltip {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_FiltersRadioButtonManualTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Cache data checkbox text.
        /// </summary>
        internal static string DataTableSettingsPopout_MiscCheckboxCacheCalculated {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_MiscCheckboxCacheCalculated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Show cache calculated checkbox tooltip.
        /// </summary>
        internal static string DataTableSettingsPopout_MiscCheckboxCacheCalculatedTooltip {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_MiscCheckboxCacheCalculatedTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Show in user interface checkbox text.
        /// </summary>
        internal static string DataTableSettingsPopout_MiscCheckboxShowInUi {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_MiscCheckboxShowInUi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the value of the Show in user interface checkbox tooltip.
        /// </summary>
        internal static string DataTableSettingsPopout_MiscCheckboxShowInUiTooltip {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_MiscCheckboxShowInUiTooltip", resourceCulture);
            }
        }
    }
}
