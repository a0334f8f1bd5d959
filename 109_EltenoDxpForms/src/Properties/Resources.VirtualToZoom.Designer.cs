namespace Elteno.Dxp.Forms.Properties {
    internal partial class Resources {
        
        internal static global::System.Drawing.Bitmap VirtualJoinViewTable {
            get {
                object obj = ResourceManager.GetObject("VirtualJoinViewTable", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap VirtualJoinViewTableRelated {
            get {
                object obj = ResourceManager.GetObject("VirtualJoinViewTableRelated", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string VisualizationDescriptionFontSettingsName {
            get {
                return ResourceManager.GetString("VisualizationDescriptionFontSettingsName", resourceCulture);
            }
        }
        
        internal static string VisualizationIdClipboardConfirmation {
            get {
                return ResourceManager.GetString("VisualizationIdClipboardConfirmation", resourceCulture);
            }
        }
        
        internal static string VisualizationIdToolbarClipboardConfirmation {
            get {
                return ResourceManager.GetString("VisualizationIdToolbarClipboardConfirmation", resourceCulture);
            }
        }
        
        internal static string VisualizationLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("VisualizationLabelsFontSettingsName", resourceCulture);
            }
        }
        
        internal static string VisualizationPreferenceDialogTitle {
            get {
                return ResourceManager.GetString("VisualizationPreferenceDialogTitle", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap VisualizationProperties {
            get {
                object obj = ResourceManager.GetObject("VisualizationProperties", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string VisualizationSubset_AddFilteringSchemeTitleText {
            get {
                return ResourceManager.GetString("VisualizationSubset_AddFilteringSchemeTitleText", resourceCulture);
            }
        }
        
        internal static string VisualizationSubset_AddMarkingTitleText {
            get {
                return ResourceManager.GetString("VisualizationSubset_AddMarkingTitleText", resourceCulture);
            }
        }
        
        internal static string VisualizationSubset_EditFilteringSchemeTitleText {
            get {
                return ResourceManager.GetString("VisualizationSubset_EditFilteringSchemeTitleText", resourceCulture);
            }
        }
        
        internal static string VisualizationSubset_EditMarkingTitleText {
            get {
                return ResourceManager.GetString("VisualizationSubset_EditMarkingTitleText", resourceCulture);
            }
        }
        
        internal static string VisualizationSubset_FilteringSchemeLabelText {
            get {
                return ResourceManager.GetString("VisualizationSubset_FilteringSchemeLabelText", resourceCulture);
            }
        }
        
        internal static string VisualizationSubset_MarkingLabelText {
            get {
                return ResourceManager.GetString("VisualizationSubset_MarkingLabelText", resourceCulture);
            }
        }
        
        internal static string VisualNotAvailable {
            get {
                return ResourceManager.GetString("VisualNotAvailable", resourceCulture);
            }
        }
        
        internal static string VjvColumnChangeDataTypeNotSupported {
            get {
                return ResourceManager.GetString("VjvColumnChangeDataTypeNotSupported", resourceCulture);
            }
        }
        
        internal static string VjvColumnChangeDataTypesNotSupported {
            get {
                return ResourceManager.GetString("VjvColumnChangeDataTypesNotSupported", resourceCulture);
            }
        }
        
        internal static string VjvColumnToolTipDataType {
            get {
                return ResourceManager.GetString("VjvColumnToolTipDataType", resourceCulture);
            }
        }
        
        internal static string VjvColumnToolTipDataTypeInDatabase {
            get {
                return ResourceManager.GetString("VjvColumnToolTipDataTypeInDatabase", resourceCulture);
            }
        }
        
        internal static string VjvColumnToolTipDefaultDataType {
            get {
                return ResourceManager.GetString("VjvColumnToolTipDefaultDataType", resourceCulture);
            }
        }
        
        internal static string VjvColumnToolTipNameInDatabase {
            get {
                return ResourceManager.GetString("VjvColumnToolTipNameInDatabase", resourceCulture);
            }
        }
        
        internal static string VjvColumnToolTipRelationPath {
            get {
                return ResourceManager.GetString("VjvColumnToolTipRelationPath", resourceCulture);
            }
        }
        
        internal static string VjvDefaultDataType {
            get {
                return ResourceManager.GetString("VjvDefaultDataType", resourceCulture);
            }
        }
        
        internal static string VjvDefaultDataTypeWithName {
            get {
                return ResourceManager.GetString("VjvDefaultDataTypeWithName", resourceCulture);
            }
        }
        
        internal static string VjvEditorDimensionTableColumnTooltip {
            get {
                return ResourceManager.GetString("VjvEditorDimensionTableColumnTooltip", resourceCulture);
            }
        }
        
        internal static string VjvEditorFactTableColumnTooltip {
            get {
                return ResourceManager.GetString("VjvEditorFactTableColumnTooltip", resourceCulture);
            }
        }
        
        internal static string WarningAboveRange {
            get {
                return ResourceManager.GetString("WarningAboveRange", resourceCulture);
            }
        }
        
        internal static string WarningBelowRange {
            get {
                return ResourceManager.GetString("WarningBelowRange", resourceCulture);
            }
        }
        
        internal static string WarningCircularTrellis {
            get {
                return ResourceManager.GetString("WarningCircularTrellis", resourceCulture);
            }
        }
        
        internal static string WarningCircularTrellisText {
            get {
                return ResourceManager.GetString("WarningCircularTrellisText", resourceCulture);
            }
        }
        
        internal static string WarningInvalidFormat {
            get {
                return ResourceManager.GetString("WarningInvalidFormat", resourceCulture);
            }
        }
        
        internal static string WarningMinLarger {
            get {
                return ResourceManager.GetString("WarningMinLarger", resourceCulture);
            }
        }
        
        internal static string WarningOutputColumnExsists {
            get {
                return ResourceManager.GetString("WarningOutputColumnExsists", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap WaterfallChart {
            get {
                object obj = ResourceManager.GetObject("WaterfallChart", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string WaterfallChartTotalBarDialogTitle {
            get {
                return ResourceManager.GetString("WaterfallChartTotalBarDialogTitle", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap WaterfallHorizontal {
            get {
                object obj = ResourceManager.GetObject("WaterfallHorizontal", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string WaterfallLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("WaterfallLabelsFontSettingsName", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap WaterfallOverAllCat {
            get {
                object obj = ResourceManager.GetObject("WaterfallOverAllCat", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap WaterfallPerCatColor {
            get {
                object obj = ResourceManager.GetObject("WaterfallPerCatColor", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap WaterfallPerValue {
            get {
                object obj = ResourceManager.GetObject("WaterfallPerValue", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string WaterfallSortReverseBlockOrderContextMenuItem {
            get {
                return ResourceManager.GetString("WaterfallSortReverseBlockOrderContextMenuItem", resourceCulture);
            }
        }
        
        internal static string WaterfallTotalBarsContextMenuItem {
            get {
                return ResourceManager.GetString("WaterfallTotalBarsContextMenuItem", resourceCulture);
            }
        }
        
        internal static string WaterfallTotalBarsContextMenuItem_None {
            get {
                return ResourceManager.GetString("WaterfallTotalBarsContextMenuItem_None", resourceCulture);
            }
        }
        
        internal static string WaterfallTotalBarsContextMenuItem_Total {
            get {
                return ResourceManager.GetString("WaterfallTotalBarsContextMenuItem_Total", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap WaterfallVertical {
            get {
                object obj = ResourceManager.GetObject("WaterfallVertical", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string WebFeatureLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("WebFeatureLabelsFontSettingsName", resourceCulture);
            }
        }
        
        internal static string WebMapChartViewLayerContextMenuItemsLayerDoneEditing {
            get {
                return ResourceManager.GetString("WebMapChartViewLayerContextMenuItemsLayerDoneEditing", resourceCulture);
            }
        }
        
        internal static string WebMapChartViewLayerContextMenuItemsLayerEditMode {
            get {
                return ResourceManager.GetString("WebMapChartViewLayerContextMenuItemsLayerEditMode", resourceCulture);
            }
        }
        
        internal static string WebMapChartViewLayerContextMenuItemsLayerEditModeTooltip {
            get {
                return ResourceManager.GetString("WebMapChartViewLayerContextMenuItemsLayerEditModeTooltip", resourceCulture);
            }
        }
        
        internal static string WebMapChartViewLayerContextMenuItemsLayerProperties {
            get {
                return ResourceManager.GetString("WebMapChartViewLayerContextMenuItemsLayerProperties", resourceCulture);
            }
        }
        
        internal static string WebMarkerLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("WebMarkerLabelsFontSettingsName", resourceCulture);
            }
        }
        
        internal static string WhenClauseExpression_ColumnsNotSupported {
            get {
                return ResourceManager.GetString("WhenClauseExpression_ColumnsNotSupported", resourceCulture);
            }
        }
        
        internal static string WhenClauseExpression_UnsupportedDataType {
            get {
                return ResourceManager.GetString("WhenClauseExpression_UnsupportedDataType", resourceCulture);
            }
        }
        
        internal static string WhenClauseRangeDialog_EditEndExpressionButtonText {
            get {
                return ResourceManager.GetString("WhenClauseRangeDialog_EditEndExpressionButtonText", resourceCulture);
            }
        }
        
        internal static string WindowsReportingConfigFileError {
            get {
                return ResourceManager.GetString("WindowsReportingConfigFileError", resourceCulture);
            }
        }
        
        internal static string WmsLayerPropertyPageSearchPlaceholder {
            get {
                return ResourceManager.GetString("WmsLayerPropertyPageSearchPlaceholder", resourceCulture);
            }
        }
        
        internal static string WmsLayerPropertyPageStylesUseDefault {
            get {
                return ResourceManager.GetString("WmsLayerPropertyPageStylesUseDefault", resourceCulture);
            }
        }
        
        internal static string WmsLayerPropertyPageUpdatingDisplayText {
            get {
                return ResourceManager.GetString("WmsLayerPropertyPageUpdatingDisplayText", resourceCulture);
            }
        }
        
        internal static string WmsLayerRenderingPropertyPageTitle {
            get {
                return ResourceManager.GetString("WmsLayerRenderingPropertyPageTitle", resourceCulture);
            }
        }
        
        internal static string XAxisLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("XAxisLabelsFontSettingsName", resourceCulture);
            }
        }
        
        internal static string XAxisLabelsFontSettingsNameBarChart {
            get {
                return ResourceManager.GetString("XAxisLabelsFontSettingsNameBarChart", resourceCulture);
            }
        }
        
        internal static string XAxisPropertyDialogTitle {
            get {
                return ResourceManager.GetString("XAxisPropertyDialogTitle", resourceCulture);
            }
        }
        
        internal static string XAxisPropertyPageLabel {
            get {
                return ResourceManager.GetString("XAxisPropertyPageLabel", resourceCulture);
            }
        }
        
        internal static string XAxisTitleFontSettingsName {
            get {
                return ResourceManager.GetString("XAxisTitleFontSettingsName", resourceCulture);
            }
        }
        
        internal static string XAxisTitlePrintFontSettingsName {
            get {
                return ResourceManager.GetString("XAxisTitlePrintFontSettingsName", resourceCulture);
            }
        }
        
        internal static string XAxisTitlePrintFontSettingsNameBarChart {
            get {
                return ResourceManager.GetString("XAxisTitlePrintFontSettingsNameBarChart", resourceCulture);
            }
        }
        
        internal static string YAxisAllScalesText {
            get {
                return ResourceManager.GetString("YAxisAllScalesText", resourceCulture);
            }
        }
        
        internal static string YAxisLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("YAxisLabelsFontSettingsName", resourceCulture);
            }
        }
        
        internal static string YAxisLabelsFontSettingsNameBarChart {
            get {
                return ResourceManager.GetString("YAxisLabelsFontSettingsNameBarChart", resourceCulture);
            }
        }
        
        internal static string YAxisPercentageScale {
            get {
                return ResourceManager.GetString("YAxisPercentageScale", resourceCulture);
            }
        }
        
        internal static string YAxisPropertiesRangeGroupBoxText {
            get {
                return ResourceManager.GetString("YAxisPropertiesRangeGroupBoxText", resourceCulture);
            }
        }
        
        internal static string YAxisPropertiesZoomGroupBoxText {
            get {
                return ResourceManager.GetString("YAxisPropertiesZoomGroupBoxText", resourceCulture);
            }
        }
        
        internal static string YAxisPropertyDialogTitle {
            get {
                return ResourceManager.GetString("YAxisPropertyDialogTitle", resourceCulture);
            }
        }
        
        internal static string YAxisPropertyPage_MultipleScalesRadioButton_One_scale_per_trellis_panel {
            get {
                return ResourceManager.GetString("YAxisPropertyPage_MultipleScalesRadioButton_One_scale_per_trellis_panel", resourceCulture);
            }
        }
        
        internal static string YAxisPropertyPageLabel {
            get {
                return ResourceManager.GetString("YAxisPropertyPageLabel", resourceCulture);
            }
        }
        
        internal static string YAxisTitleFontSettingsName {
            get {
                return ResourceManager.GetString("YAxisTitleFontSettingsName", resourceCulture);
            }
        }
        
        internal static string YAxisTitlePrintFontSettingsName {
            get {
                return ResourceManager.GetString("YAxisTitlePrintFontSettingsName", resourceCulture);
            }
        }
        
        internal static string YAxisTitlePrintFontSettingsNameBarChart {
            get {
                return ResourceManager.GetString("YAxisTitlePrintFontSettingsNameBarChart", resourceCulture);
            }
        }
        
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        internal static string ZAxisLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("ZAxisLabelsFontSettingsName", resourceCulture);
            }
        }
        
        internal static string ZAxisPropertyDialogTitle {
            get {
                return ResourceManager.GetString("ZAxisPropertyDialogTitle", resourceCulture);
            }
        }
        
        internal static string ZAxisPropertyPageLabel {
            get {
                return ResourceManager.GetString("ZAxisPropertyPageLabel", resourceCulture);
            }
        }
        
        internal static string ZAxisTitleFontSettingsName {
            get {
                return ResourceManager.GetString("ZAxisTitleFontSettingsName", resourceCulture);
            }
        }
        
        internal static string ZoomLevelsPropertyPageTitle {
            get {
                return ResourceManager.GetString("ZoomLevelsPropertyPageTitle", resourceCulture);
            }
        }
    }
}
