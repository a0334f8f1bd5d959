namespace Elteno.Dxp.Web {
    internal partial class WebControlResources {
        
        internal static string SortOrderDialog_CopyDisabledTooltip {
            get {
                return ResourceManager.GetString("SortOrderDialog_CopyDisabledTooltip", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_CopySettingsExpandHeader {
            get {
                return ResourceManager.GetString("SortOrderDialog_CopySettingsExpandHeader", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_CopySettingsSampleHeader {
            get {
                return ResourceManager.GetString("SortOrderDialog_CopySettingsSampleHeader", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_CustomButton {
            get {
                return ResourceManager.GetString("SortOrderDialog_CustomButton", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_CustomButtonDisabled {
            get {
                return ResourceManager.GetString("SortOrderDialog_CustomButtonDisabled", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_LoadValuesButton {
            get {
                return ResourceManager.GetString("SortOrderDialog_LoadValuesButton", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_NaturalButton {
            get {
                return ResourceManager.GetString("SortOrderDialog_NaturalButton", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_NaturalButtonDisabled {
            get {
                return ResourceManager.GetString("SortOrderDialog_NaturalButtonDisabled", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_OkButtonDisabledTooltip {
            get {
                return ResourceManager.GetString("SortOrderDialog_OkButtonDisabledTooltip", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_StandardButton {
            get {
                return ResourceManager.GetString("SortOrderDialog_StandardButton", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_StandardButtonDisabled {
            get {
                return ResourceManager.GetString("SortOrderDialog_StandardButtonDisabled", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_Title {
            get {
                return ResourceManager.GetString("SortOrderDialog_Title", resourceCulture);
            }
        }
        
        internal static string SortOrderDialog_WaitingForData {
            get {
                return ResourceManager.GetString("SortOrderDialog_WaitingForData", resourceCulture);
            }
        }
        
        internal static string Split_ColumnNamePattern {
            get {
                return ResourceManager.GetString("Split_ColumnNamePattern", resourceCulture);
            }
        }
        
        internal static string SplitColumn_ButtonLabel {
            get {
                return ResourceManager.GetString("SplitColumn_ButtonLabel", resourceCulture);
            }
        }
        
        internal static string SplitColumn_ButtonTooltip {
            get {
                return ResourceManager.GetString("SplitColumn_ButtonTooltip", resourceCulture);
            }
        }
        
        internal static string SplitColumn_DialogTitle {
            get {
                return ResourceManager.GetString("SplitColumn_DialogTitle", resourceCulture);
            }
        }
        
        internal static string SplitColumn_Error_ColumnCount {
            get {
                return ResourceManager.GetString("SplitColumn_Error_ColumnCount", resourceCulture);
            }
        }
        
        internal static string SplitColumn_Error_EmptySeparator {
            get {
                return ResourceManager.GetString("SplitColumn_Error_EmptySeparator", resourceCulture);
            }
        }
        
        internal static string SplitColumn_Error_NegativeTrim {
            get {
                return ResourceManager.GetString("SplitColumn_Error_NegativeTrim", resourceCulture);
            }
        }
        
        internal static string SplitColumn_FirstN {
            get {
                return ResourceManager.GetString("SplitColumn_FirstN", resourceCulture);
            }
        }
        
        internal static string SplitColumn_LastN {
            get {
                return ResourceManager.GetString("SplitColumn_LastN", resourceCulture);
            }
        }
        
        internal static string SplitColumn_NumColumns {
            get {
                return ResourceManager.GetString("SplitColumn_NumColumns", resourceCulture);
            }
        }
        
        internal static string SplitColumn_Preview {
            get {
                return ResourceManager.GetString("SplitColumn_Preview", resourceCulture);
            }
        }
        
        internal static string SplitColumn_Separator {
            get {
                return ResourceManager.GetString("SplitColumn_Separator", resourceCulture);
            }
        }
        
        internal static string SplitColumn_TrimDescription {
            get {
                return ResourceManager.GetString("SplitColumn_TrimDescription", resourceCulture);
            }
        }
        
        internal static string SplitColumn_TrimLeft {
            get {
                return ResourceManager.GetString("SplitColumn_TrimLeft", resourceCulture);
            }
        }
        
        internal static string SplitColumn_TrimRight {
            get {
                return ResourceManager.GetString("SplitColumn_TrimRight", resourceCulture);
            }
        }
        
        internal static string StandardTileLayerPropertiesButton_ThemeDefault {
            get {
                return ResourceManager.GetString("StandardTileLayerPropertiesButton_ThemeDefault", resourceCulture);
            }
        }
        
        internal static string StatusBarColumns {
            get {
                return ResourceManager.GetString("StatusBarColumns", resourceCulture);
            }
        }
        
        internal static string StatusBarExternalDataTable {
            get {
                return ResourceManager.GetString("StatusBarExternalDataTable", resourceCulture);
            }
        }
        
        internal static string StatusBarFilteredRowsOfMultipleRows {
            get {
                return ResourceManager.GetString("StatusBarFilteredRowsOfMultipleRows", resourceCulture);
            }
        }
        
        internal static string StatusBarFilteredRowsOfSingleRow {
            get {
                return ResourceManager.GetString("StatusBarFilteredRowsOfSingleRow", resourceCulture);
            }
        }
        
        internal static string StatusBarMarked {
            get {
                return ResourceManager.GetString("StatusBarMarked", resourceCulture);
            }
        }
        
        internal static string StatusBarNoActiveVisualization {
            get {
                return ResourceManager.GetString("StatusBarNoActiveVisualization", resourceCulture);
            }
        }
        
        internal static string StatusBarStreamingDataTable {
            get {
                return ResourceManager.GetString("StatusBarStreamingDataTable", resourceCulture);
            }
        }
        
        internal static string StatusOnTop {
            get {
                return ResourceManager.GetString("StatusOnTop", resourceCulture);
            }
        }
        
        internal static string StatusTextTooltipDataTable {
            get {
                return ResourceManager.GetString("StatusTextTooltipDataTable", resourceCulture);
            }
        }
        
        internal static string StatusTextTooltipMarkedNumberOfRow {
            get {
                return ResourceManager.GetString("StatusTextTooltipMarkedNumberOfRow", resourceCulture);
            }
        }
        
        internal static string StatusTextTooltipNumberOfColumns {
            get {
                return ResourceManager.GetString("StatusTextTooltipNumberOfColumns", resourceCulture);
            }
        }
        
        internal static string StatusTextTooltipNumberOfRows {
            get {
                return ResourceManager.GetString("StatusTextTooltipNumberOfRows", resourceCulture);
            }
        }
        
        internal static string StepTabControlBackLabel {
            get {
                return ResourceManager.GetString("StepTabControlBackLabel", resourceCulture);
            }
        }
        
        internal static string StepTabControlNextLabel {
            get {
                return ResourceManager.GetString("StepTabControlNextLabel", resourceCulture);
            }
        }
        
        internal static string StreamingDataLimitation_Custom {
            get {
                return ResourceManager.GetString("StreamingDataLimitation_Custom", resourceCulture);
            }
        }
        
        internal static string StyleEditor_AccentColor {
            get {
                return ResourceManager.GetString("StyleEditor_AccentColor", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ActivePageTabBackgroundColor {
            get {
                return ResourceManager.GetString("StyleEditor_ActivePageTabBackgroundColor", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ActiveVisualizationBorderColor {
            get {
                return ResourceManager.GetString("StyleEditor_ActiveVisualizationBorderColor", resourceCulture);
            }
        }
        
        internal static string StyleEditor_AllCorners {
            get {
                return ResourceManager.GetString("StyleEditor_AllCorners", resourceCulture);
            }
        }
        
        internal static string StyleEditor_AllFontHeader {
            get {
                return ResourceManager.GetString("StyleEditor_AllFontHeader", resourceCulture);
            }
        }
        
        internal static string StyleEditor_AllSides {
            get {
                return ResourceManager.GetString("StyleEditor_AllSides", resourceCulture);
            }
        }
        
        internal static string StyleEditor_Background {
            get {
                return ResourceManager.GetString("StyleEditor_Background", resourceCulture);
            }
        }
        
        internal static string StyleEditor_BackgroundNone {
            get {
                return ResourceManager.GetString("StyleEditor_BackgroundNone", resourceCulture);
            }
        }
        
        internal static string StyleEditor_BackgroundSolid {
            get {
                return ResourceManager.GetString("StyleEditor_BackgroundSolid", resourceCulture);
            }
        }
        
        internal static string StyleEditor_BaseColor {
            get {
                return ResourceManager.GetString("StyleEditor_BaseColor", resourceCulture);
            }
        }
        
        internal static string StyleEditor_BaseThemeOn {
            get {
                return ResourceManager.GetString("StyleEditor_BaseThemeOn", resourceCulture);
            }
        }
        
        internal static string StyleEditor_BorderColor {
            get {
                return ResourceManager.GetString("StyleEditor_BorderColor", resourceCulture);
            }
        }
        
        internal static string StyleEditor_BorderNone {
            get {
                return ResourceManager.GetString("StyleEditor_BorderNone", resourceCulture);
            }
        }
        
        internal static string StyleEditor_Borders {
            get {
                return ResourceManager.GetString("StyleEditor_Borders", resourceCulture);
            }
        }
        
        internal static string StyleEditor_BorderSolid {
            get {
                return ResourceManager.GetString("StyleEditor_BorderSolid", resourceCulture);
            }
        }
        
        internal static string StyleEditor_BorderWidth {
            get {
                return ResourceManager.GetString("StyleEditor_BorderWidth", resourceCulture);
            }
        }
        
        internal static string StyleEditor_Bottom {
            get {
                return ResourceManager.GetString("StyleEditor_Bottom", resourceCulture);
            }
        }
        
        internal static string StyleEditor_BottomLeft {
            get {
                return ResourceManager.GetString("StyleEditor_BottomLeft", resourceCulture);
            }
        }
        
        internal static string StyleEditor_BottomRight {
            get {
                return ResourceManager.GetString("StyleEditor_BottomRight", resourceCulture);
            }
        }
        
        internal static string StyleEditor_Color {
            get {
                return ResourceManager.GetString("StyleEditor_Color", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ContainmentNodeAnnotations {
            get {
                return ResourceManager.GetString("StyleEditor_ContainmentNodeAnnotations", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ContainmentNodeAxisTrayItem {
            get {
                return ResourceManager.GetString("StyleEditor_ContainmentNodeAxisTrayItem", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ContainmentNodeDocument {
            get {
                return ResourceManager.GetString("StyleEditor_ContainmentNodeDocument", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ContainmentNodeLegend {
            get {
                return ResourceManager.GetString("StyleEditor_ContainmentNodeLegend", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ContainmentNodePageNavigationBar {
            get {
                return ResourceManager.GetString("StyleEditor_ContainmentNodePageNavigationBar", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ContainmentNodeScaleArea {
            get {
                return ResourceManager.GetString("StyleEditor_ContainmentNodeScaleArea", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ContainmentNodeVisual {
            get {
                return ResourceManager.GetString("StyleEditor_ContainmentNodeVisual", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ContainmentNodeVisualizationArea {
            get {
                return ResourceManager.GetString("StyleEditor_ContainmentNodeVisualizationArea", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ContainmentNodeVisualTitle {
            get {
                return ResourceManager.GetString("StyleEditor_ContainmentNodeVisualTitle", resourceCulture);
            }
        }
        
        internal static string StyleEditor_CornerRadius {
            get {
                return ResourceManager.GetString("StyleEditor_CornerRadius", resourceCulture);
            }
        }
        
        internal static string StyleEditor_DarkTheme {
            get {
                return ResourceManager.GetString("StyleEditor_DarkTheme", resourceCulture);
            }
        }
        
        internal static string StyleEditor_DarkTheme_Legacy {
            get {
                return ResourceManager.GetString("StyleEditor_DarkTheme_Legacy", resourceCulture);
            }
        }
        
        internal static string StyleEditor_DetailsPageTitle {
            get {
                return ResourceManager.GetString("StyleEditor_DetailsPageTitle", resourceCulture);
            }
        }
        
        internal static string StyleEditor_DialogTitle {
            get {
                return ResourceManager.GetString("StyleEditor_DialogTitle", resourceCulture);
            }
        }
        
        internal static string StyleEditor_DistanceBetweenVisualizations {
            get {
                return ResourceManager.GetString("StyleEditor_DistanceBetweenVisualizations", resourceCulture);
            }
        }
        
        internal static string StyleEditor_FontFamily {
            get {
                return ResourceManager.GetString("StyleEditor_FontFamily", resourceCulture);
            }
        }
        
        internal static string StyleEditor_FontSize {
            get {
                return ResourceManager.GetString("StyleEditor_FontSize", resourceCulture);
            }
        }
        
        internal static string StyleEditor_ForegroundColor {
            get {
                return ResourceManager.GetString("StyleEditor_ForegroundColor", resourceCulture);
            }
        }
        
        internal static string StyleEditor_GeneralPageTitle {
            get {
                return ResourceManager.GetString("StyleEditor_GeneralPageTitle", resourceCulture);
            }
        }
        
        internal static string StyleEditor_Left {
            get {
                return ResourceManager.GetString("StyleEditor_Left", resourceCulture);
            }
        }
        
        internal static string StyleEditor_LightTheme {
            get {
                return ResourceManager.GetString("StyleEditor_LightTheme", resourceCulture);
            }
        }
        
        internal static string StyleEditor_LightTheme_Legacy {
            get {
                return ResourceManager.GetString("StyleEditor_LightTheme_Legacy", resourceCulture);
            }
        }
        
        internal static string StyleEditor_LineColor {
            get {
                return ResourceManager.GetString("StyleEditor_LineColor", resourceCulture);
            }
        }
        
        internal static string StyleEditor_Margin {
            get {
                return ResourceManager.GetString("StyleEditor_Margin", resourceCulture);
            }
        }
        
        internal static string StyleEditor_MissingFont {
            get {
                return ResourceManager.GetString("StyleEditor_MissingFont", resourceCulture);
            }
        }
        
        internal static string StyleEditor_Padding {
            get {
                return ResourceManager.GetString("StyleEditor_Padding", resourceCulture);
            }
        }
        
        internal static string StyleEditor_PreferredFontHeader {
            get {
                return ResourceManager.GetString("StyleEditor_PreferredFontHeader", resourceCulture);
            }
        }
        
        internal static string StyleEditor_Reset {
            get {
                return ResourceManager.GetString("StyleEditor_Reset", resourceCulture);
            }
        }
        
        internal static string StyleEditor_Right {
            get {
                return ResourceManager.GetString("StyleEditor_Right", resourceCulture);
            }
        }
        
        internal static string StyleEditor_StrokeColor {
            get {
                return ResourceManager.GetString("StyleEditor_StrokeColor", resourceCulture);
            }
        }
        
        internal static string StyleEditor_StrokeNone {
            get {
                return ResourceManager.GetString("StyleEditor_StrokeNone", resourceCulture);
            }
        }
        
        internal static string StyleEditor_StrokeTitle {
            get {
                return ResourceManager.GetString("StyleEditor_StrokeTitle", resourceCulture);
            }
        }
        
        internal static string StyleEditor_TickColor {
            get {
                return ResourceManager.GetString("StyleEditor_TickColor", resourceCulture);
            }
        }
        
        internal static string StyleEditor_Top {
            get {
                return ResourceManager.GetString("StyleEditor_Top", resourceCulture);
            }
        }
        
        internal static string StyleEditor_TopLeft {
            get {
                return ResourceManager.GetString("StyleEditor_TopLeft", resourceCulture);
            }
        }
        
        internal static string StyleEditor_TopRight {
            get {
                return ResourceManager.GetString("StyleEditor_TopRight", resourceCulture);
            }
        }
        
        internal static string StyleEditor_UsedFontHeader {
            get {
                return ResourceManager.GetString("StyleEditor_UsedFontHeader", resourceCulture);
            }
        }
        
        internal static string StylingEditor_BackgroundColorOddTableCells {
            get {
                return ResourceManager.GetString("StylingEditor_BackgroundColorOddTableCells", resourceCulture);
            }
        }
        
        internal static string StylingEditor_VisAreaPaddingTitle {
            get {
                return ResourceManager.GetString("StylingEditor_VisAreaPaddingTitle", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionAddRowsColumnsDisabledDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionAddRowsColumnsDisabledDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionCalculatedColumns {
            get {
                return ResourceManager.GetString("SummaryView_ActionCalculatedColumns", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionCalculatedColumnsDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionCalculatedColumnsDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionCalculatedColumnsDisabledDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionCalculatedColumnsDisabledDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionCalculatedColumnsTooltip {
            get {
                return ResourceManager.GetString("SummaryView_ActionCalculatedColumnsTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionColumns {
            get {
                return ResourceManager.GetString("SummaryView_ActionColumns", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionColumnsDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionColumnsDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionColumnsEditButtonText {
            get {
                return ResourceManager.GetString("SummaryView_ActionColumnsEditButtonText", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionColumnsTooltip {
            get {
                return ResourceManager.GetString("SummaryView_ActionColumnsTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionDataColumnProperty {
            get {
                return ResourceManager.GetString("SummaryView_ActionDataColumnProperty", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionDataColumnPropertyDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionDataColumnPropertyDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionDataColumnPropertyDisabledDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionDataColumnPropertyDisabledDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionDataColumnPropertyTooltip {
            get {
                return ResourceManager.GetString("SummaryView_ActionDataColumnPropertyTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionDataTableProperty {
            get {
                return ResourceManager.GetString("SummaryView_ActionDataTableProperty", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionDataTablePropertyDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionDataTablePropertyDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionDataTablePropertyDisabledDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionDataTablePropertyDisabledDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionDataTablePropertyTooltip {
            get {
                return ResourceManager.GetString("SummaryView_ActionDataTablePropertyTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionDocumentProperty {
            get {
                return ResourceManager.GetString("SummaryView_ActionDocumentProperty", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionDocumentPropertyDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionDocumentPropertyDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionDocumentPropertyTooltip {
            get {
                return ResourceManager.GetString("SummaryView_ActionDocumentPropertyTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionReplace {
            get {
                return ResourceManager.GetString("SummaryView_ActionReplace", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionReplaceDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionReplaceDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionReplaceDisabledDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionReplaceDisabledDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionReplaceTooltip {
            get {
                return ResourceManager.GetString("SummaryView_ActionReplaceTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionRows {
            get {
                return ResourceManager.GetString("SummaryView_ActionRows", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionRowsDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionRowsDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionRowsEditButtonText {
            get {
                return ResourceManager.GetString("SummaryView_ActionRowsEditButtonText", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionRowsTooltip {
            get {
                return ResourceManager.GetString("SummaryView_ActionRowsTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionSelectTableExistingDataTables {
            get {
                return ResourceManager.GetString("SummaryView_ActionSelectTableExistingDataTables", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionSelectTableNewDataTables {
            get {
                return ResourceManager.GetString("SummaryView_ActionSelectTableNewDataTables", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionSelectTableSelectTarget {
            get {
                return ResourceManager.GetString("SummaryView_ActionSelectTableSelectTarget", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionTable {
            get {
                return ResourceManager.GetString("SummaryView_ActionTable", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionTableDescription {
            get {
                return ResourceManager.GetString("SummaryView_ActionTableDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ActionTableTooltip {
            get {
                return ResourceManager.GetString("SummaryView_ActionTableTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_AddTransformations {
            get {
                return ResourceManager.GetString("SummaryView_AddTransformations", resourceCulture);
            }
        }
        
        internal static string SummaryView_AllInputsExcluded {
            get {
                return ResourceManager.GetString("SummaryView_AllInputsExcluded", resourceCulture);
            }
        }
        
        internal static string SummaryView_ArrowCollapsedTooltip {
            get {
                return ResourceManager.GetString("SummaryView_ArrowCollapsedTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_ArrowExpandedTooltip {
            get {
                return ResourceManager.GetString("SummaryView_ArrowExpandedTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_AsColumnsNeedsImport {
            get {
                return ResourceManager.GetString("SummaryView_AsColumnsNeedsImport", resourceCulture);
            }
        }
        
        internal static string SummaryView_AsRowsNeedsImport {
            get {
                return ResourceManager.GetString("SummaryView_AsRowsNeedsImport", resourceCulture);
            }
        }
        
        internal static string SummaryView_AvailableProperties {
            get {
                return ResourceManager.GetString("SummaryView_AvailableProperties", resourceCulture);
            }
        }
        
        internal static string SummaryView_ClearTransformationsConfirmationForCalculatedColumns {
            get {
                return ResourceManager.GetString("SummaryView_ClearTransformationsConfirmationForCalculatedColumns", resourceCulture);
            }
        }
        
        internal static string SummaryView_ClearTransformationsConfirmationForProperties {
            get {
                return ResourceManager.GetString("SummaryView_ClearTransformationsConfirmationForProperties", resourceCulture);
            }
        }
        
        internal static string SummaryView_ClearTransformationsConfirmationTitle {
            get {
                return ResourceManager.GetString("SummaryView_ClearTransformationsConfirmationTitle", resourceCulture);
            }
        }
        
        internal static string SummaryView_ConfigureOnDemand {
            get {
                return ResourceManager.GetString("SummaryView_ConfigureOnDemand", resourceCulture);
            }
        }
        
        internal static string SummaryView_CreateNewProperty {
            get {
                return ResourceManager.GetString("SummaryView_CreateNewProperty", resourceCulture);
            }
        }
        
        internal static string SummaryView_DetailsLinkText {
            get {
                return ResourceManager.GetString("SummaryView_DetailsLinkText", resourceCulture);
            }
        }
        
        internal static string SummaryView_DisabledDueToDataLoadingError {
            get {
                return ResourceManager.GetString("SummaryView_DisabledDueToDataLoadingError", resourceCulture);
            }
        }
        
        internal static string SummaryView_EditTransformations {
            get {
                return ResourceManager.GetString("SummaryView_EditTransformations", resourceCulture);
            }
        }
        
        internal static string SummaryView_ExcludeButtonText {
            get {
                return ResourceManager.GetString("SummaryView_ExcludeButtonText", resourceCulture);
            }
        }
        
        internal static string SummaryView_ExcludeButtonTooltip {
            get {
                return ResourceManager.GetString("SummaryView_ExcludeButtonTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_ExcludedDataIncludeButtonText {
            get {
                return ResourceManager.GetString("SummaryView_ExcludedDataIncludeButtonText", resourceCulture);
            }
        }
        
        internal static string SummaryView_ExcludedDataTitle {
            get {
                return ResourceManager.GetString("SummaryView_ExcludedDataTitle", resourceCulture);
            }
        }
        
        internal static string SummaryView_HasErrors {
            get {
                return ResourceManager.GetString("SummaryView_HasErrors", resourceCulture);
            }
        }
        
        internal static string SummaryView_ImportModeImport {
            get {
                return ResourceManager.GetString("SummaryView_ImportModeImport", resourceCulture);
            }
        }
        
        internal static string SummaryView_ImportModeImportDescription {
            get {
                return ResourceManager.GetString("SummaryView_ImportModeImportDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ImportModeInDb {
            get {
                return ResourceManager.GetString("SummaryView_ImportModeInDb", resourceCulture);
            }
        }
        
        internal static string SummaryView_ImportModeInDbDescription {
            get {
                return ResourceManager.GetString("SummaryView_ImportModeInDbDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_ImportModeInDbDisabledDueToCombinedData {
            get {
                return ResourceManager.GetString("SummaryView_ImportModeInDbDisabledDueToCombinedData", resourceCulture);
            }
        }
        
        internal static string SummaryView_ImportModeOnDemand {
            get {
                return ResourceManager.GetString("SummaryView_ImportModeOnDemand", resourceCulture);
            }
        }
        
        internal static string SummaryView_ImportModeOnDemandDescription {
            get {
                return ResourceManager.GetString("SummaryView_ImportModeOnDemandDescription", resourceCulture);
            }
        }
        
        internal static string SummaryView_IssuesInItemTooltip {
            get {
                return ResourceManager.GetString("SummaryView_IssuesInItemTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_MainHeaderTitle_Add {
            get {
                return ResourceManager.GetString("SummaryView_MainHeaderTitle_Add", resourceCulture);
            }
        }
        
        internal static string SummaryView_MainHeaderTitle_Replace {
            get {
                return ResourceManager.GetString("SummaryView_MainHeaderTitle_Replace", resourceCulture);
            }
        }
        
        internal static string SummaryView_MapToInputRows {
            get {
                return ResourceManager.GetString("SummaryView_MapToInputRows", resourceCulture);
            }
        }
        
        internal static string SummaryView_MapToInputRowsItemHeader {
            get {
                return ResourceManager.GetString("SummaryView_MapToInputRowsItemHeader", resourceCulture);
            }
        }
        
        internal static string SummaryView_MissingTableOutput {
            get {
                return ResourceManager.GetString("SummaryView_MissingTableOutput", resourceCulture);
            }
        }
        
        internal static string SummaryView_NumberOfTransformationsAdded {
            get {
                return ResourceManager.GetString("SummaryView_NumberOfTransformationsAdded", resourceCulture);
            }
        }
        
        internal static string SummaryView_OptOutAllRecommendationsText {
            get {
                return ResourceManager.GetString("SummaryView_OptOutAllRecommendationsText", resourceCulture);
            }
        }
        
        internal static string SummaryView_OptOutAllRecommendationsTooltip {
            get {
                return ResourceManager.GetString("SummaryView_OptOutAllRecommendationsTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_OptOutSingleRecommendationText {
            get {
                return ResourceManager.GetString("SummaryView_OptOutSingleRecommendationText", resourceCulture);
            }
        }
        
        internal static string SummaryView_OptOutSingleRecommendationTooltip {
            get {
                return ResourceManager.GetString("SummaryView_OptOutSingleRecommendationTooltip", resourceCulture);
            }
        }
        
        internal static string SummaryView_OutputExistingTable_Add {
            get {
                return ResourceManager.GetString("SummaryView_OutputExistingTable_Add", resourceCulture);
            }
        }
        
        internal static string SummaryView_OutputExistingTable_Replace {
            get {
                return ResourceManager.GetString("SummaryView_OutputExistingTable_Replace", resourceCulture);
            }
        }
        
        internal static string SummaryView_OutputHeaderCalculatedColumns {
            get {
                return ResourceManager.GetString("SummaryView_OutputHeaderCalculatedColumns", resourceCulture);
            }
        }
        
        internal static string SummaryView_OutputHeaderDataColumnProperty {
            get {
                return ResourceManager.GetString("SummaryView_OutputHeaderDataColumnProperty", resourceCulture);
            }
        }
        
        internal static string SummaryView_OutputHeaderDataTableProperty {
            get {
                return ResourceManager.GetString("SummaryView_OutputHeaderDataTableProperty", resourceCulture);
            }
        }
        
        internal static string SummaryView_OutputHeaderDocumentProperty {
            get {
                return ResourceManager.GetString("SummaryView_OutputHeaderDocumentProperty", resourceCulture);
            }
        }
        
        internal static string SummaryView_OutputNewTable {
            get {
                return ResourceManager.GetString("SummaryView_OutputNewTable", resourceCulture);
            }
        }
        
        internal static string SummaryView_OutputNewTableCombined {
            get {
                return ResourceManager.GetString("SummaryView_OutputNewTableCombined", resourceCulture);
            }
        }
        
        internal static string SummaryView_RecommendationAddRowsCombineNewTooltip {
            get {
                return ResourceManager.GetString("SummaryView_RecommendationAddRowsCombineNewTooltip", resourceCulture);
            }
        }
    }
}
