namespace Elteno.Dxp.Application.Properties
{
    internal partial class Resources
    {
        internal static string DataPanelDimensionListBoxTitle => ResourceManager.GetString("DataPanelDimensionListBoxTitle", resourceCulture);

        internal static string DataPanelEmptySearchText => ResourceManager.GetString("DataPanelEmptySearchText", resourceCulture);

        internal static string DataPanelIdentifierDescription => ResourceManager.GetString("DataPanelIdentifierDescription", resourceCulture);

        internal static string DataPanelMeasureGroupListBoxTitle => ResourceManager.GetString("DataPanelMeasureGroupListBoxTitle", resourceCulture);

        internal static string DataPanelMenuText => ResourceManager.GetString("DataPanelMenuText", resourceCulture);

        internal static string DataPanelRelationalTableListBoxTitle => ResourceManager.GetString("DataPanelRelationalTableListBoxTitle", resourceCulture);

        internal static string DataPanelTableListBoxTitle => ResourceManager.GetString("DataPanelTableListBoxTitle", resourceCulture);

        internal static string DataPanelTitle => ResourceManager.GetString("DataPanelTitle", resourceCulture);

        internal static string DataRelationships_MenuItemText => ResourceManager.GetString("DataRelationships_MenuItemText", resourceCulture);

        internal static string DataRelationships_ProgressTitle => ResourceManager.GetString("DataRelationships_ProgressTitle", resourceCulture);

        internal static string DataRelationshipsDetailsPlotTitle => ResourceManager.GetString("DataRelationshipsDetailsPlotTitle", resourceCulture);

        internal static string DataRelationshipsDisplayName => ResourceManager.GetString("DataRelationshipsDisplayName", resourceCulture);

        internal static string DataRelationshipsProgressCreatingAnalysis => ResourceManager.GetString("DataRelationshipsProgressCreatingAnalysis", resourceCulture);

        internal static string DataRelationshipsProgressDescription => ResourceManager.GetString("DataRelationshipsProgressDescription", resourceCulture);

        internal static string DataTableDisplayNameImplicitPropertyDescription => ResourceManager.GetString("DataTableDisplayNameImplicitPropertyDescription", resourceCulture);

        internal static string DataTableHistory_DataRelationships_SourceDeleted => ResourceManager.GetString("DataTableHistory_DataRelationships_SourceDeleted", resourceCulture);

        internal static string DataTableHistory_DistanceMeasure => ResourceManager.GetString("DataTableHistory_DistanceMeasure", resourceCulture);

        internal static string DataTableHistory_KMeansMaxClusters => ResourceManager.GetString("DataTableHistory_KMeansMaxClusters", resourceCulture);

        internal static string DataTableHistory_LineSimilarityMasterMethod => ResourceManager.GetString("DataTableHistory_LineSimilarityMasterMethod", resourceCulture);

        internal static string DataTableHistory_OutputColumnTable => ResourceManager.GetString("DataTableHistory_OutputColumnTable", resourceCulture);

        internal static string DataTableHistory_PruneLevel => ResourceManager.GetString("DataTableHistory_PruneLevel", resourceCulture);

        internal static string DataTableHistory_RelationCalcComparison => ResourceManager.GetString("DataTableHistory_RelationCalcComparison", resourceCulture);

        internal static string DataTableHistory_RelationCalcSelectX => ResourceManager.GetString("DataTableHistory_RelationCalcSelectX", resourceCulture);

        internal static string DataTableHistory_RelationCalcSelectY => ResourceManager.GetString("DataTableHistory_RelationCalcSelectY", resourceCulture);

        internal static string DataTableHistory_RelationCalcSource => ResourceManager.GetString("DataTableHistory_RelationCalcSource", resourceCulture);

        internal static string DataTableHistory_ResultColumn => ResourceManager.GetString("DataTableHistory_ResultColumn", resourceCulture);

        internal static string DataTableHistory_ResultColumns => ResourceManager.GetString("DataTableHistory_ResultColumns", resourceCulture);

        internal static string DataTableTray_None => ResourceManager.GetString("DataTableTray_None", resourceCulture);

        internal static string DataViewInput_RowCountExceededsMaxItems => ResourceManager.GetString("DataViewInput_RowCountExceededsMaxItems", resourceCulture);

        internal static string DataViewInput_RowCountLessThanMinItems => ResourceManager.GetString("DataViewInput_RowCountLessThanMinItems", resourceCulture);

        internal static string DataViewInput_RowCountLimitExceeded => ResourceManager.GetString("DataViewInput_RowCountLimitExceeded", resourceCulture);

        internal static string DataViewInput_RowCountLimitExceededFromLegacyPreference => ResourceManager.GetString("DataViewInput_RowCountLimitExceededFromLegacyPreference", resourceCulture);

        internal static string DataViewInputColumn_ExpressionError_NotBoolean => ResourceManager.GetString("DataViewInputColumn_ExpressionError_NotBoolean", resourceCulture);

        internal static string DataViewInputColumn_ExpressionError_NotInteger => ResourceManager.GetString("DataViewInputColumn_ExpressionError_NotInteger", resourceCulture);

        internal static string DataViewInputColumn_ExpressionError_NotNumeric => ResourceManager.GetString("DataViewInputColumn_ExpressionError_NotNumeric", resourceCulture);

        internal static string DataViewInputColumn_ExpressionError_NotString => ResourceManager.GetString("DataViewInputColumn_ExpressionError_NotString", resourceCulture);

        internal static string Dated_ImportModelDialog => ResourceManager.GetString("Dated_ImportModelDialog", resourceCulture);

        internal static string Default => ResourceManager.GetString("Default", resourceCulture);

        internal static string DefaultCategoricalSchemeName => ResourceManager.GetString("DefaultCategoricalSchemeName", resourceCulture);

        internal static string DefaultLimitingMarkingsEmptyMessage => ResourceManager.GetString("DefaultLimitingMarkingsEmptyMessage", resourceCulture);

        internal static string DefaultNewListName => ResourceManager.GetString("DefaultNewListName", resourceCulture);

        internal static string DefaultRendererDisplayName => ResourceManager.GetString("DefaultRendererDisplayName", resourceCulture);

        internal static string DefaultSchemeName => ResourceManager.GetString("DefaultSchemeName", resourceCulture);

        internal static string DeleteSelectedItemsCaption => ResourceManager.GetString("DeleteSelectedItemsCaption", resourceCulture);

        internal static string DeleteSelectedItemsMessage => ResourceManager.GetString("DeleteSelectedItemsMessage", resourceCulture);

        internal static string DeleteSelectedListsCaption => ResourceManager.GetString("DeleteSelectedListsCaption", resourceCulture);

        internal static string DeleteSelectedListsMessage => ResourceManager.GetString("DeleteSelectedListsMessage", resourceCulture);

        internal static string DendrogramAreaUpdateText => ResourceManager.GetString("DendrogramAreaUpdateText", resourceCulture);

        internal static string DendrogramCalculatingProgress => ResourceManager.GetString("DendrogramCalculatingProgress", resourceCulture);

        internal static string DendrogramClusteringProgress => ResourceManager.GetString("DendrogramClusteringProgress", resourceCulture);

        internal static string DendrogramClusteringProgressColumnIds => ResourceManager.GetString("DendrogramClusteringProgressColumnIds", resourceCulture);

        internal static string DendrogramClusteringProgressColumnIndexMap => ResourceManager.GetString("DendrogramClusteringProgressColumnIndexMap", resourceCulture);

        internal static string DendrogramClusteringProgressColumnProperties => ResourceManager.GetString("DendrogramClusteringProgressColumnProperties", resourceCulture);

        internal static string DendrogramClusteringProgressDone => ResourceManager.GetString("DendrogramClusteringProgressDone", resourceCulture);

        internal static string DendrogramClusteringProgressRowIds => ResourceManager.GetString("DendrogramClusteringProgressRowIds", resourceCulture);

        internal static string DendrogramClusteringProgressRowIndexMap => ResourceManager.GetString("DendrogramClusteringProgressRowIndexMap", resourceCulture);

        internal static string DendrogramClusteringProgressRowProperties => ResourceManager.GetString("DendrogramClusteringProgressRowProperties", resourceCulture);

        internal static string DendrogramExportDescriptionColumnDendrogram => ResourceManager.GetString("DendrogramExportDescriptionColumnDendrogram", resourceCulture);

        internal static string DendrogramExportDescriptionColumnDendrogramWithoutVisualization => ResourceManager.GetString("DendrogramExportDescriptionColumnDendrogramWithoutVisualization", resourceCulture);

        internal static string DendrogramExportDescriptionRowDendrogram => ResourceManager.GetString("DendrogramExportDescriptionRowDendrogram", resourceCulture);

        internal static string DendrogramExportDescriptionRowDendrogramWithoutVisualization => ResourceManager.GetString("DendrogramExportDescriptionRowDendrogramWithoutVisualization", resourceCulture);

        internal static string DendrogramNoDescriptionAvailable => ResourceManager.GetString("DendrogramNoDescriptionAvailable", resourceCulture);

        internal static string DendrogramPruningColumn_EmbeddedColumnNamePattern => ResourceManager.GetString("DendrogramPruningColumn_EmbeddedColumnNamePattern", resourceCulture);

        internal static string DendrogramTooltipDistance => ResourceManager.GetString("DendrogramTooltipDistance", resourceCulture);

        internal static string DendrogramTooltipLeafID => ResourceManager.GetString("DendrogramTooltipLeafID", resourceCulture);

        internal static string DendrogramTooltipLeafNodes => ResourceManager.GetString("DendrogramTooltipLeafNodes", resourceCulture);

        internal static string DendrogramTooltipRows => ResourceManager.GetString("DendrogramTooltipRows", resourceCulture);

        internal static string DendrogramTooltipSimilarity => ResourceManager.GetString("DendrogramTooltipSimilarity", resourceCulture);

        internal static string DendrogramUsingTableRequiresExternalTable => ResourceManager.GetString("DendrogramUsingTableRequiresExternalTable", resourceCulture);

        internal static string DensityScatterPlotRecommendation_CreateVisualCore_Title => ResourceManager.GetString("DensityScatterPlotRecommendation_CreateVisualCore_Title", resourceCulture);

        internal static string DensityScatterPlotRecommendation_CreateVisualCore_View_distribution_of__0__per__1__ => ResourceManager.GetString("DensityScatterPlotRecommendation_CreateVisualCore_View_distribution_of__0__per__1__", resourceCulture);

        internal static string DependentComponentDisplayNameDendrogramPruning => ResourceManager.GetString("DependentComponentDisplayNameDendrogramPruning", resourceCulture);

        internal static string DependentComponentDisplayNameDendrogramPurningHeatmapRemoved => ResourceManager.GetString("DependentComponentDisplayNameDendrogramPurningHeatmapRemoved", resourceCulture);

        internal static string Description => ResourceManager.GetString("Description", resourceCulture);

        internal static string DetachedColumnExpressionAdapterMultipleExpressions => ResourceManager.GetString("DetachedColumnExpressionAdapterMultipleExpressions", resourceCulture);

        internal static string DetailConfigError => ResourceManager.GetString("DetailConfigError", resourceCulture);

        internal static string DetailConfigErrorPlotIssueText => ResourceManager.GetString("DetailConfigErrorPlotIssueText", resourceCulture);

        internal static string DetailConfigErrorPlotIssueTitle => ResourceManager.GetString("DetailConfigErrorPlotIssueTitle", resourceCulture);

        internal static string DetailConfigErrorPropertyPageLinkMessage => ResourceManager.GetString("DetailConfigErrorPropertyPageLinkMessage", resourceCulture);

        internal static string DetailsOnDemandDefaultTitle => ResourceManager.GetString("DetailsOnDemandDefaultTitle", resourceCulture);

        internal static string DetailsOnDemandMenuText => ResourceManager.GetString("DetailsOnDemandMenuText", resourceCulture);

        internal static string DetailsOnDemandNameColumnHeader => ResourceManager.GetString("DetailsOnDemandNameColumnHeader", resourceCulture);

        internal static string DetailsOnDemandTitle => ResourceManager.GetString("DetailsOnDemandTitle", resourceCulture);

        internal static string DetailsOnDemandValueColumnHeader => ResourceManager.GetString("DetailsOnDemandValueColumnHeader", resourceCulture);

        internal static string DetailsToolTipBoxPlotCount => ResourceManager.GetString("DetailsToolTipBoxPlotCount", resourceCulture);

        internal static string DetailsToolTipPieRatio => ResourceManager.GetString("DetailsToolTipPieRatio", resourceCulture);

        internal static string DetailsToolTipStatisticalMeasures => ResourceManager.GetString("DetailsToolTipStatisticalMeasures", resourceCulture);

        internal static string DiagnosticsDialog_FinishedCreatingPerformanceLoggerFile => ResourceManager.GetString("DiagnosticsDialog_FinishedCreatingPerformanceLoggerFile", resourceCulture);

        internal static string DiagnosticsDialog_FinishedRunningGarbageCollection => ResourceManager.GetString("DiagnosticsDialog_FinishedRunningGarbageCollection", resourceCulture);

        internal static string DiagnosticsDialog_StartPerformanceLogger => ResourceManager.GetString("DiagnosticsDialog_StartPerformanceLogger", resourceCulture);

        internal static string DiagnosticsDialog_StopPerformanceLogger => ResourceManager.GetString("DiagnosticsDialog_StopPerformanceLogger", resourceCulture);

        internal static string Direct3DInitializationError => ResourceManager.GetString("Direct3DInitializationError", resourceCulture);

        internal static string DisabledCellTipText => ResourceManager.GetString("DisabledCellTipText", resourceCulture);

        internal static string DisplayName_CategoryAxis => ResourceManager.GetString("DisplayName_CategoryAxis", resourceCulture);

        internal static string DisplayName_Color => ResourceManager.GetString("DisplayName_Color", resourceCulture);

        internal static string DisplayName_Color_Tables => ResourceManager.GetString("DisplayName_Color_Tables", resourceCulture);

        internal static string DisplayName_Columns => ResourceManager.GetString("DisplayName_Columns", resourceCulture);

        internal static string DisplayName_ComparativeAxis => ResourceManager.GetString("DisplayName_ComparativeAxis", resourceCulture);

        internal static string DisplayName_DrawingOrder => ResourceManager.GetString("DisplayName_DrawingOrder", resourceCulture);

        internal static string DisplayName_Geometry => ResourceManager.GetString("DisplayName_Geometry", resourceCulture);

        internal static string DisplayName_Hierarchy => ResourceManager.GetString("DisplayName_Hierarchy", resourceCulture);

        internal static string DisplayName_Icon => ResourceManager.GetString("DisplayName_Icon", resourceCulture);

        internal static string DisplayName_Identifier => ResourceManager.GetString("DisplayName_Identifier", resourceCulture);

        internal static string DisplayName_Line => ResourceManager.GetString("DisplayName_Line", resourceCulture);

        internal static string DisplayName_Marker => ResourceManager.GetString("DisplayName_Marker", resourceCulture);

        internal static string DisplayName_MarkerRotation => ResourceManager.GetString("DisplayName_MarkerRotation", resourceCulture);

        internal static string DisplayName_Order => ResourceManager.GetString("DisplayName_Order", resourceCulture);

        internal static string DisplayName_Pages => ResourceManager.GetString("DisplayName_Pages", resourceCulture);

        internal static string DisplayName_Panels => ResourceManager.GetString("DisplayName_Panels", resourceCulture);

        internal static string DisplayName_Rows => ResourceManager.GetString("DisplayName_Rows", resourceCulture);

        internal static string DisplayName_SectorColor => ResourceManager.GetString("DisplayName_SectorColor", resourceCulture);

        internal static string DisplayName_SectorSize => ResourceManager.GetString("DisplayName_SectorSize", resourceCulture);

        internal static string DisplayName_Series => ResourceManager.GetString("DisplayName_Series", resourceCulture);

        internal static string DisplayName_Shape => ResourceManager.GetString("DisplayName_Shape", resourceCulture);

        internal static string DisplayName_Size => ResourceManager.GetString("DisplayName_Size", resourceCulture);

        internal static string DisplayName_TileAxis => ResourceManager.GetString("DisplayName_TileAxis", resourceCulture);

        internal static string DisplayName_Value => ResourceManager.GetString("DisplayName_Value", resourceCulture);

        internal static string DisplayName_X => ResourceManager.GetString("DisplayName_X", resourceCulture);

        internal static string DisplayName_X_BarChart => ResourceManager.GetString("DisplayName_X_BarChart", resourceCulture);

        internal static string DisplayName_X_KpiVisualization => ResourceManager.GetString("DisplayName_X_KpiVisualization", resourceCulture);

        internal static string DisplayName_Y => ResourceManager.GetString("DisplayName_Y", resourceCulture);

        internal static string DisplayName_Y_BarChart => ResourceManager.GetString("DisplayName_Y_BarChart", resourceCulture);

        internal static string DisplayName_Y_KpiVisualization => ResourceManager.GetString("DisplayName_Y_KpiVisualization", resourceCulture);

        internal static string DisplayName_Z => ResourceManager.GetString("DisplayName_Z", resourceCulture);

        internal static string DisplayValues_NotValid_ContinuousAxis => ResourceManager.GetString("DisplayValues_NotValid_ContinuousAxis", resourceCulture);

        internal static string DisplayValues_NotValid_Title => ResourceManager.GetString("DisplayValues_NotValid_Title", resourceCulture);

        internal static string DisplayValues_SortDisabledBecauseOfNavigation => ResourceManager.GetString("DisplayValues_SortDisabledBecauseOfNavigation", resourceCulture);

        internal static string DockPanel => ResourceManager.GetString("DockPanel", resourceCulture);

        internal static string DuplicateElementName => ResourceManager.GetString("DuplicateElementName", resourceCulture);

        internal static string EmptySelectedOptionText => ResourceManager.GetString("EmptySelectedOptionText", resourceCulture);

        internal static string ErrorAppliesTo => ResourceManager.GetString("ErrorAppliesTo", resourceCulture);

        internal static string ErrorBarsAxisTrayNumeric => ResourceManager.GetString("ErrorBarsAxisTrayNumeric", resourceCulture);

        internal static string ErrorBarsAxisTrayTimeSpan => ResourceManager.GetString("ErrorBarsAxisTrayTimeSpan", resourceCulture);

        internal static string ErrorBarsConfigurationErrorHundredPercentBars => ResourceManager.GetString("ErrorBarsConfigurationErrorHundredPercentBars", resourceCulture);

        internal static string ErrorBarsConfigurationErrorIndividualLine => ResourceManager.GetString("ErrorBarsConfigurationErrorIndividualLine", resourceCulture);

        internal static string ErrorBarsConfigurationErrorStackedBars => ResourceManager.GetString("ErrorBarsConfigurationErrorStackedBars", resourceCulture);

        internal static string ErrorBarsConfigurationErrorTitleBarChart => ResourceManager.GetString("ErrorBarsConfigurationErrorTitleBarChart", resourceCulture);

        internal static string ErrorBarsConfigurationErrorTitleLineChart => ResourceManager.GetString("ErrorBarsConfigurationErrorTitleLineChart", resourceCulture);

        internal static string ErrorBarsLegendLowerExpression => ResourceManager.GetString("ErrorBarsLegendLowerExpression", resourceCulture);

        internal static string ErrorBarsLegendText => ResourceManager.GetString("ErrorBarsLegendText", resourceCulture);

        internal static string ErrorBarsLegendTextHorizontal => ResourceManager.GetString("ErrorBarsLegendTextHorizontal", resourceCulture);

        internal static string ErrorBarsLegendTextVertical => ResourceManager.GetString("ErrorBarsLegendTextVertical", resourceCulture);

        internal static string ErrorBarsLegendUpperExpression => ResourceManager.GetString("ErrorBarsLegendUpperExpression", resourceCulture);

        internal static string ErrorBarsOnPostAggretatingAxisExpressionNotSupported => ResourceManager.GetString("ErrorBarsOnPostAggretatingAxisExpressionNotSupported", resourceCulture);

        internal static string ErrorBarsPresentation => ResourceManager.GetString("ErrorBarsPresentation", resourceCulture);

        internal static string ErrorMessage_InvalidData => ResourceManager.GetString("ErrorMessage_InvalidData", resourceCulture);

        internal static string ErrorMessage_ModelTypeUnsupported => ResourceManager.GetString("ErrorMessage_ModelTypeUnsupported", resourceCulture);

        internal static string ExcelExport_DefaultSheetTitle => ResourceManager.GetString("ExcelExport_DefaultSheetTitle", resourceCulture);

        internal static string ExcelExportReport_BooleanFormatting => ResourceManager.GetString("ExcelExportReport_BooleanFormatting", resourceCulture);

        internal static string ExcelExportReport_FormatStringEraError => ResourceManager.GetString("ExcelExportReport_FormatStringEraError", resourceCulture);

        internal static string ExcelExportReport_FormatStringFractionsError => ResourceManager.GetString("ExcelExportReport_FormatStringFractionsError", resourceCulture);

        internal static string ExcelExportReport_FormatStringUtcError => ResourceManager.GetString("ExcelExportReport_FormatStringUtcError", resourceCulture);

        internal static string ExcelExportReport_NegativeTimeSpansNotSupported => ResourceManager.GetString("ExcelExportReport_NegativeTimeSpansNotSupported", resourceCulture);

        internal static string ExcelExportReport_NotificationSummary => ResourceManager.GetString("ExcelExportReport_NotificationSummary", resourceCulture);

        internal static string ExcelExportReport_NotificationTitle => ResourceManager.GetString("ExcelExportReport_NotificationTitle", resourceCulture);

        internal static string ExcelExportReport_NumberFormatCustomError => ResourceManager.GetString("ExcelExportReport_NumberFormatCustomError", resourceCulture);

        internal static string ExcelExportReport_NumberFormatShortNumberError => ResourceManager.GetString("ExcelExportReport_NumberFormatShortNumberError", resourceCulture);

        internal static string ExcelExportReport_NumberFormatTimeSpanFractionsError => ResourceManager.GetString("ExcelExportReport_NumberFormatTimeSpanFractionsError", resourceCulture);

        internal static string ExcelExportReport_TimeSpansWithMoreThan31DaysNotSupported => ResourceManager.GetString("ExcelExportReport_TimeSpansWithMoreThan31DaysNotSupported", resourceCulture);

        internal static string ExcelExportToolProgressColumnsMessage => ResourceManager.GetString("ExcelExportToolProgressColumnsMessage", resourceCulture);

        internal static string ExcelExportToolProgressColumnsTitle => ResourceManager.GetString("ExcelExportToolProgressColumnsTitle", resourceCulture);

        internal static string ExcelExportToolProgressRowsMessage => ResourceManager.GetString("ExcelExportToolProgressRowsMessage", resourceCulture);

        internal static string ExcelExportToolProgressRowsTitle => ResourceManager.GetString("ExcelExportToolProgressRowsTitle", resourceCulture);

        internal static string ExecutableModDefinition_TryCreateFromManifestFile_CouldNotReadFileSpecifiedInManifest => ResourceManager.GetString("ExecutableModDefinition_TryCreateFromManifestFile_CouldNotReadFileSpecifiedInManifest", resourceCulture);

        internal static string ExecuteDocumentOperationErrorReferencedBookmarkDeleted => ResourceManager.GetString("ExecuteDocumentOperationErrorReferencedBookmarkDeleted", resourceCulture);

        internal static string ExponentialFitErrorMessage => ResourceManager.GetString("ExponentialFitErrorMessage", resourceCulture);

        internal static string ExponentialFittingModelContextMenuTitle => ResourceManager.GetString("ExponentialFittingModelContextMenuTitle", resourceCulture);

        internal static string ExponentialFittingModelTitle => ResourceManager.GetString("ExponentialFittingModelTitle", resourceCulture);

        internal static string ExportScopeActivePage => ResourceManager.GetString("ExportScopeActivePage", resourceCulture);

        internal static string ExportScopeActiveVisualization => ResourceManager.GetString("ExportScopeActiveVisualization", resourceCulture);

        internal static string ExportScopeAllPages => ResourceManager.GetString("ExportScopeAllPages", resourceCulture);

        internal static string ExportScopeAllVisualizationsActivePage => ResourceManager.GetString("ExportScopeAllVisualizationsActivePage", resourceCulture);

        internal static string ExportScopeAllVisualizationsAllPages => ResourceManager.GetString("ExportScopeAllVisualizationsAllPages", resourceCulture);

        internal static string ExportScopeDetailsOnDemand => ResourceManager.GetString("ExportScopeDetailsOnDemand", resourceCulture);

        internal static string ExportToHTML => ResourceManager.GetString("ExportToHTML", resourceCulture);

        internal static string ExportToMicrosoftPowerPoint => ResourceManager.GetString("ExportToMicrosoftPowerPoint", resourceCulture);

        internal static string ExportToPDF => ResourceManager.GetString("ExportToPDF", resourceCulture);

        internal static string ExpressionErrorNonNumeric => ResourceManager.GetString("ExpressionErrorNonNumeric", resourceCulture);

        internal static string ExpressionErrorUnknownMethod => ResourceManager.GetString("ExpressionErrorUnknownMethod", resourceCulture);

        internal static string ExpressionErrorUnknownVariable => ResourceManager.GetString("ExpressionErrorUnknownVariable", resourceCulture);

        internal static string ExpressionValueSource_ExpressionHasNoValue => ResourceManager.GetString("ExpressionValueSource_ExpressionHasNoValue", resourceCulture);

        internal static string ExpressionValueSource_FormattedPreview_Expression => ResourceManager.GetString("ExpressionValueSource_FormattedPreview_Expression", resourceCulture);

        internal static string ExpressionValueSource_FormattedPreview_Property => ResourceManager.GetString("ExpressionValueSource_FormattedPreview_Property", resourceCulture);

        internal static string ExpressionValueSource_FormattedPreview_Value => ResourceManager.GetString("ExpressionValueSource_FormattedPreview_Value", resourceCulture);

        internal static string ExternalAction_InformationFlowVerification_IssueHeader => ResourceManager.GetString("ExternalAction_InformationFlowVerification_IssueHeader", resourceCulture);
    }
}
