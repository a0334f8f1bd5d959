namespace Elteno.Dxp.Web {
    internal partial class WebControlResources {

        internal static string PropertiesPopout_Max_number_of_columns {
            get {
                return ResourceManager.GetString("PropertiesPopout_Max_number_of_columns", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Max_number_of_rows {
            get {
                return ResourceManager.GetString("PropertiesPopout_Max_number_of_rows", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MaxNumberOfLabels {
            get {
                return ResourceManager.GetString("PropertiesPopout_MaxNumberOfLabels", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MinimalTileWidth {
            get {
                return ResourceManager.GetString("PropertiesPopout_MinimalTileWidth", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MinTilesPerRow {
            get {
                return ResourceManager.GetString("PropertiesPopout_MinTilesPerRow", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_MinVisibleTiles {
            get {
                return ResourceManager.GetString("PropertiesPopout_MinVisibleTiles", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Name {
            get {
                return ResourceManager.GetString("PropertiesPopout_Name", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_NewRow {
            get {
                return ResourceManager.GetString("PropertiesPopout_NewRow", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_NoFormattingOptions {
            get {
                return ResourceManager.GetString("PropertiesPopout_NoFormattingOptions", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_None {
            get {
                return ResourceManager.GetString("PropertiesPopout_None", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_NoSubtotals {
            get {
                return ResourceManager.GetString("PropertiesPopout_NoSubtotals", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_NotApplicable {
            get {
                return ResourceManager.GetString("PropertiesPopout_NotApplicable", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_OneScaleForAllKpiSparklines {
            get {
                return ResourceManager.GetString("PropertiesPopout_OneScaleForAllKpiSparklines", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_OneScalePerKpiSparkline {
            get {
                return ResourceManager.GetString("PropertiesPopout_OneScalePerKpiSparkline", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Order_each_line_line_by {
            get {
                return ResourceManager.GetString("PropertiesPopout_Order_each_line_line_by", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_OutsidePie {
            get {
                return ResourceManager.GetString("PropertiesPopout_OutsidePie", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_page_Formatting {
            get {
                return ResourceManager.GetString("PropertiesPopout_page_Formatting", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_page_Size {
            get {
                return ResourceManager.GetString("PropertiesPopout_page_Size", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Pages {
            get {
                return ResourceManager.GetString("PropertiesPopout_Pages", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Panels {
            get {
                return ResourceManager.GetString("PropertiesPopout_Panels", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_PCPFormatingListTile {
            get {
                return ResourceManager.GetString("PropertiesPopout_PCPFormatingListTile", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Pies {
            get {
                return ResourceManager.GetString("PropertiesPopout_Pies", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_PieSize {
            get {
                return ResourceManager.GetString("PropertiesPopout_PieSize", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_PieSizeBy {
            get {
                return ResourceManager.GetString("PropertiesPopout_PieSizeBy", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_PlaceInBackground {
            get {
                return ResourceManager.GetString("PropertiesPopout_PlaceInBackground", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Position {
            get {
                return ResourceManager.GetString("PropertiesPopout_Position", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_PositioningRadioCoordinates {
            get {
                return ResourceManager.GetString("PropertiesPopout_PositioningRadioCoordinates", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_PositioningRadioGeocoding {
            get {
                return ResourceManager.GetString("PropertiesPopout_PositioningRadioGeocoding", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_PreserveSharpEdgesExplanation {
            get {
                return ResourceManager.GetString("PropertiesPopout_PreserveSharpEdgesExplanation", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Reset_Colors {
            get {
                return ResourceManager.GetString("PropertiesPopout_Reset_Colors", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ReverseBarSegmentOrder {
            get {
                return ResourceManager.GetString("PropertiesPopout_ReverseBarSegmentOrder", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Right {
            get {
                return ResourceManager.GetString("PropertiesPopout_Right", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Rotation {
            get {
                return ResourceManager.GetString("PropertiesPopout_Rotation", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_RotationBy {
            get {
                return ResourceManager.GetString("PropertiesPopout_RotationBy", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_RotationClockwise {
            get {
                return ResourceManager.GetString("PropertiesPopout_RotationClockwise", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_RotationCounterClockwise {
            get {
                return ResourceManager.GetString("PropertiesPopout_RotationCounterClockwise", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Rows {
            get {
                return ResourceManager.GetString("PropertiesPopout_Rows", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Rows_and_Columns {
            get {
                return ResourceManager.GetString("PropertiesPopout_Rows_and_Columns", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Same_as_marker {
            get {
                return ResourceManager.GetString("PropertiesPopout_Same_as_marker", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Sector_size_by {
            get {
                return ResourceManager.GetString("PropertiesPopout_Sector_size_by", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SectorCategory {
            get {
                return ResourceManager.GetString("PropertiesPopout_SectorCategory", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SectorPercentage {
            get {
                return ResourceManager.GetString("PropertiesPopout_SectorPercentage", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SectorPercentageDecimals {
            get {
                return ResourceManager.GetString("PropertiesPopout_SectorPercentageDecimals", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SectorPercentageThreshold {
            get {
                return ResourceManager.GetString("PropertiesPopout_SectorPercentageThreshold", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SectorValue {
            get {
                return ResourceManager.GetString("PropertiesPopout_SectorValue", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Select_subsets_to_compare {
            get {
                return ResourceManager.GetString("PropertiesPopout_Select_subsets_to_compare", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SelectColumnsButton {
            get {
                return ResourceManager.GetString("PropertiesPopout_SelectColumnsButton", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Series {
            get {
                return ResourceManager.GetString("PropertiesPopout_Series", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SeriesBoxes {
            get {
                return ResourceManager.GetString("PropertiesPopout_SeriesBoxes", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SetColorScheme {
            get {
                return ResourceManager.GetString("PropertiesPopout_SetColorScheme", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Settings {
            get {
                return ResourceManager.GetString("PropertiesPopout_Settings", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Shape {
            get {
                return ResourceManager.GetString("PropertiesPopout_Shape", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Shape_by_column_values {
            get {
                return ResourceManager.GetString("PropertiesPopout_Shape_by_column_values", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Show_arrows_to_indicate_order {
            get {
                return ResourceManager.GetString("PropertiesPopout_Show_arrows_to_indicate_order", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Show_axis_selector {
            get {
                return ResourceManager.GetString("PropertiesPopout_Show_axis_selector", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Show_empty_labels {
            get {
                return ResourceManager.GetString("PropertiesPopout_Show_empty_labels", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Show_end_caps {
            get {
                return ResourceManager.GetString("PropertiesPopout_Show_end_caps", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Show_in_labels {
            get {
                return ResourceManager.GetString("PropertiesPopout_Show_in_labels", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Show_labels_for {
            get {
                return ResourceManager.GetString("PropertiesPopout_Show_labels_for", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Show_legend {
            get {
                return ResourceManager.GetString("PropertiesPopout_Show_legend", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Show_markers {
            get {
                return ResourceManager.GetString("PropertiesPopout_Show_markers", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Show_title {
            get {
                return ResourceManager.GetString("PropertiesPopout_Show_title", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ShowDescription {
            get {
                return ResourceManager.GetString("PropertiesPopout_ShowDescription", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ShowInLabels {
            get {
                return ResourceManager.GetString("PropertiesPopout_ShowInLabels", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ShowSparkline {
            get {
                return ResourceManager.GetString("PropertiesPopout_ShowSparkline", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ShowSparklineScale {
            get {
                return ResourceManager.GetString("PropertiesPopout_ShowSparklineScale", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ShowTimeLabelInTile {
            get {
                return ResourceManager.GetString("PropertiesPopout_ShowTimeLabelInTile", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ShowTitles {
            get {
                return ResourceManager.GetString("PropertiesPopout_ShowTitles", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Sort_bars_by_value {
            get {
                return ResourceManager.GetString("PropertiesPopout_Sort_bars_by_value", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Sort_sectors_by_size {
            get {
                return ResourceManager.GetString("PropertiesPopout_Sort_sectors_by_size", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SortBarSegmentsByValue {
            get {
                return ResourceManager.GetString("PropertiesPopout_SortBarSegmentsByValue", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SortingSectionTitle {
            get {
                return ResourceManager.GetString("PropertiesPopout_SortingSectionTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SortTilesBy {
            get {
                return ResourceManager.GetString("PropertiesPopout_SortTilesBy", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_SortTilesByExplanation {
            get {
                return ResourceManager.GetString("PropertiesPopout_SortTilesByExplanation", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Spacing {
            get {
                return ResourceManager.GetString("PropertiesPopout_Spacing", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Sparkline {
            get {
                return ResourceManager.GetString("PropertiesPopout_Sparkline", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Split_by {
            get {
                return ResourceManager.GetString("PropertiesPopout_Split_by", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_TileByAxis {
            get {
                return ResourceManager.GetString("PropertiesPopout_TileByAxis", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Tiled_markers {
            get {
                return ResourceManager.GetString("PropertiesPopout_Tiled_markers", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_TileWidth {
            get {
                return ResourceManager.GetString("PropertiesPopout_TileWidth", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Time_series {
            get {
                return ResourceManager.GetString("PropertiesPopout_Time_series", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_TimeAxis {
            get {
                return ResourceManager.GetString("PropertiesPopout_TimeAxis", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_TitleSectionTitle {
            get {
                return ResourceManager.GetString("PropertiesPopout_TitleSectionTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Upper_error {
            get {
                return ResourceManager.GetString("PropertiesPopout_Upper_error", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Use_marker_color {
            get {
                return ResourceManager.GetString("PropertiesPopout_Use_marker_color", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_ValueAxis {
            get {
                return ResourceManager.GetString("PropertiesPopout_ValueAxis", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Values {
            get {
                return ResourceManager.GetString("PropertiesPopout_Values", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_VisibleErrorBars {
            get {
                return ResourceManager.GetString("PropertiesPopout_VisibleErrorBars", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallBlocks {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallBlocks", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallConnectingLines {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallConnectingLines", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallContinueOverTrellis {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallContinueOverTrellis", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallDefaultColor {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallDefaultColor", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallLayoutTitle {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallLayoutTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallManualColor {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallManualColor", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallOverColor {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallOverColor", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallOverColorAndX {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallOverColorAndX", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallOverHeader {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallOverHeader", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallOverX {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallOverX", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallRunningTotals {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallRunningTotals", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallShowConntectingLines {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallShowConntectingLines", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallShowTotal {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallShowTotal", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallSorting {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallSorting", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallSortingBlocksByValue {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallSortingBlocksByValue", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallSortingReverseBlockOrder {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallSortingReverseBlockOrder", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallSubtotalsEnabled {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallSubtotalsEnabled", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallTotalEnabled {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallTotalEnabled", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallTotalName {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallTotalName", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_WaterfallTotalsTitle {
            get {
                return ResourceManager.GetString("PropertiesPopout_WaterfallTotalsTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Width {
            get {
                return ResourceManager.GetString("PropertiesPopout_Width", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_X_axis {
            get {
                return ResourceManager.GetString("PropertiesPopout_X_axis", resourceCulture);
            }
        }
        
        internal static string PropertiesPopout_Y_axis {
            get {
                return ResourceManager.GetString("PropertiesPopout_Y_axis", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutAddNewKpi {
            get {
                return ResourceManager.GetString("PropertiesPopoutAddNewKpi", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutAddNewLayer {
            get {
                return ResourceManager.GetString("PropertiesPopoutAddNewLayer", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutAfter {
            get {
                return ResourceManager.GetString("PropertiesPopoutAfter", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutAppearance {
            get {
                return ResourceManager.GetString("PropertiesPopoutAppearance", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutAxes {
            get {
                return ResourceManager.GetString("PropertiesPopoutAxes", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutBar_segments {
            get {
                return ResourceManager.GetString("PropertiesPopoutBar_segments", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutBefore {
            get {
                return ResourceManager.GetString("PropertiesPopoutBefore", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutBrowseImage {
            get {
                return ResourceManager.GetString("PropertiesPopoutBrowseImage", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutCalculateTotals {
            get {
                return ResourceManager.GetString("PropertiesPopoutCalculateTotals", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutCalculationsOfTotals {
            get {
                return ResourceManager.GetString("PropertiesPopoutCalculationsOfTotals", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutCategory_Axis {
            get {
                return ResourceManager.GetString("PropertiesPopoutCategory_Axis", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutCell_values {
            get {
                return ResourceManager.GetString("PropertiesPopoutCell_values", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutColor_by {
            get {
                return ResourceManager.GetString("PropertiesPopoutColor_by", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutDisplayTotals {
            get {
                return ResourceManager.GetString("PropertiesPopoutDisplayTotals", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutDuplicateExistingLayer {
            get {
                return ResourceManager.GetString("PropertiesPopoutDuplicateExistingLayer", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutDuplicateLayer {
            get {
                return ResourceManager.GetString("PropertiesPopoutDuplicateLayer", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutDuplicateSelectedLayer {
            get {
                return ResourceManager.GetString("PropertiesPopoutDuplicateSelectedLayer", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutHierarchy {
            get {
                return ResourceManager.GetString("PropertiesPopoutHierarchy", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutHorizontal {
            get {
                return ResourceManager.GetString("PropertiesPopoutHorizontal", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutHorizontal_Bars {
            get {
                return ResourceManager.GetString("PropertiesPopoutHorizontal_Bars", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutImage {
            get {
                return ResourceManager.GetString("PropertiesPopoutImage", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutImageFile {
            get {
                return ResourceManager.GetString("PropertiesPopoutImageFile", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutImageLayerIncludeInAutoZoom {
            get {
                return ResourceManager.GetString("PropertiesPopoutImageLayerIncludeInAutoZoom", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutImageLayerIncludeInResetViewExtent {
            get {
                return ResourceManager.GetString("PropertiesPopoutImageLayerIncludeInResetViewExtent", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutImageLayerPreserveSharpEdges {
            get {
                return ResourceManager.GetString("PropertiesPopoutImageLayerPreserveSharpEdges", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutImageLayerSupportedFiles {
            get {
                return ResourceManager.GetString("PropertiesPopoutImageLayerSupportedFiles", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutLabel_orientation {
            get {
                return ResourceManager.GetString("PropertiesPopoutLabel_orientation", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutLabels {
            get {
                return ResourceManager.GetString("PropertiesPopoutLabels", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutLayerName {
            get {
                return ResourceManager.GetString("PropertiesPopoutLayerName", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutLayout {
            get {
                return ResourceManager.GetString("PropertiesPopoutLayout", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutLineWeight {
            get {
                return ResourceManager.GetString("PropertiesPopoutLineWeight", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutMapStyle {
            get {
                return ResourceManager.GetString("PropertiesPopoutMapStyle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutMapType {
            get {
                return ResourceManager.GetString("PropertiesPopoutMapType", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutMax_number_of_labels_on_complete_bars {
            get {
                return ResourceManager.GetString("PropertiesPopoutMax_number_of_labels_on_complete_bars", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutOrientation {
            get {
                return ResourceManager.GetString("PropertiesPopoutOrientation", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPassword {
            get {
                return ResourceManager.GetString("PropertiesPopoutPassword", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPercentage {
            get {
                return ResourceManager.GetString("PropertiesPopoutPercentage", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPointWeight {
            get {
                return ResourceManager.GetString("PropertiesPopoutPointWeight", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPolygonBorderColor {
            get {
                return ResourceManager.GetString("PropertiesPopoutPolygonBorderColor", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPolygonBorderWeight {
            get {
                return ResourceManager.GetString("PropertiesPopoutPolygonBorderWeight", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPositioning {
            get {
                return ResourceManager.GetString("PropertiesPopoutPositioning", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPositioningPositionSettings {
            get {
                return ResourceManager.GetString("PropertiesPopoutPositioningPositionSettings", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPositioningResetExtentButton {
            get {
                return ResourceManager.GetString("PropertiesPopoutPositioningResetExtentButton", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPositioningXHighLabel {
            get {
                return ResourceManager.GetString("PropertiesPopoutPositioningXHighLabel", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPositioningXLowLabel {
            get {
                return ResourceManager.GetString("PropertiesPopoutPositioningXLowLabel", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPositioningYHighLabel {
            get {
                return ResourceManager.GetString("PropertiesPopoutPositioningYHighLabel", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPositioningYLowLabel {
            get {
                return ResourceManager.GetString("PropertiesPopoutPositioningYLowLabel", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutPositionSubtotals {
            get {
                return ResourceManager.GetString("PropertiesPopoutPositionSubtotals", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutRemoveKpi {
            get {
                return ResourceManager.GetString("PropertiesPopoutRemoveKpi", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutRemoveLayerProgressDescription {
            get {
                return ResourceManager.GetString("PropertiesPopoutRemoveLayerProgressDescription", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutRemoveLayerProgressTitle {
            get {
                return ResourceManager.GetString("PropertiesPopoutRemoveLayerProgressTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutSeries_by {
            get {
                return ResourceManager.GetString("PropertiesPopoutSeries_by", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutShow_hierarchy_headers {
            get {
                return ResourceManager.GetString("PropertiesPopoutShow_hierarchy_headers", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutShow_labels {
            get {
                return ResourceManager.GetString("PropertiesPopoutShow_labels", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutShow_zoom_slider {
            get {
                return ResourceManager.GetString("PropertiesPopoutShow_zoom_slider", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutShowTitleBar {
            get {
                return ResourceManager.GetString("PropertiesPopoutShowTitleBar", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutSide_by_side_bars {
            get {
                return ResourceManager.GetString("PropertiesPopoutSide_by_side_bars", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutSize_by {
            get {
                return ResourceManager.GetString("PropertiesPopoutSize_by", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutSorting {
            get {
                return ResourceManager.GetString("PropertiesPopoutSorting", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutStacked_bars {
            get {
                return ResourceManager.GetString("PropertiesPopoutStacked_bars", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutStandardLayerMapType {
            get {
                return ResourceManager.GetString("PropertiesPopoutStandardLayerMapType", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutSubtotalFor {
            get {
                return ResourceManager.GetString("PropertiesPopoutSubtotalFor", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutSumOfCellValues {
            get {
                return ResourceManager.GetString("PropertiesPopoutSumOfCellValues", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutTitle {
            get {
                return ResourceManager.GetString("PropertiesPopoutTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutTMSLayerCopyright {
            get {
                return ResourceManager.GetString("PropertiesPopoutTMSLayerCopyright", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutTMSLayerCopyrightLink {
            get {
                return ResourceManager.GetString("PropertiesPopoutTMSLayerCopyrightLink", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutTMSLayerCopyrightText {
            get {
                return ResourceManager.GetString("PropertiesPopoutTMSLayerCopyrightText", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutTMSLayerURL {
            get {
                return ResourceManager.GetString("PropertiesPopoutTMSLayerURL", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutTotals {
            get {
                return ResourceManager.GetString("PropertiesPopoutTotals", resourceCulture);
            }
        }
        
        internal static string PropertiesPopoutTransparency {
            get {
                return ResourceManager.GetString("PropertiesPopoutTransparency", resourceCulture);
            }
        }
    }
}
