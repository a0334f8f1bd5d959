namespace Elteno.Dxp.Web
{
    using System;
    
    internal partial class WebControlResources
    {
        internal static string ExportPreviewCustomAspectRatioSliderHeader => ResourceManager.GetString("ExportPreviewCustomAspectRatioSliderHeader", resourceCulture);

        internal static string ExportPreviewCustomAspectRatioSliderLabelTall => ResourceManager.GetString("ExportPreviewCustomAspectRatioSliderLabelTall", resourceCulture);

        internal static string ExportPreviewCustomAspectRatioSliderLabelWide => ResourceManager.GetString("ExportPreviewCustomAspectRatioSliderLabelWide", resourceCulture);

        internal static string ExportPreviewCustomTextSliderHeader => ResourceManager.GetString("ExportPreviewCustomTextSliderHeader", resourceCulture);

        internal static string ExportPreviewDialogTitle => ResourceManager.GetString("ExportPreviewDialogTitle", resourceCulture);

        internal static string ExportPreviewIncludeOptionAnnotations => ResourceManager.GetString("ExportPreviewIncludeOptionAnnotations", resourceCulture);

        internal static string ExportPreviewIncludeOptionDate => ResourceManager.GetString("ExportPreviewIncludeOptionDate", resourceCulture);

        internal static string ExportPreviewIncludeOptionPageNumbers => ResourceManager.GetString("ExportPreviewIncludeOptionPageNumbers", resourceCulture);

        internal static string ExportPreviewIncludeOptionPageTitles => ResourceManager.GetString("ExportPreviewIncludeOptionPageTitles", resourceCulture);

        internal static string ExportPreviewLoadMore => ResourceManager.GetString("ExportPreviewLoadMore", resourceCulture);

        internal static string ExportPreviewOnePagePerVisualization => ResourceManager.GetString("ExportPreviewOnePagePerVisualization", resourceCulture);

        internal static string ExportPreviewOrientationLandscape => ResourceManager.GetString("ExportPreviewOrientationLandscape", resourceCulture);

        internal static string ExportPreviewOrientationPortrait => ResourceManager.GetString("ExportPreviewOrientationPortrait", resourceCulture);

        internal static string ExportPreviewPageCountLabel => ResourceManager.GetString("ExportPreviewPageCountLabel", resourceCulture);

        internal static string ExportPreviewPageXOfYTooltip => ResourceManager.GetString("ExportPreviewPageXOfYTooltip", resourceCulture);

        internal static string ExportPreviewPreparingPagesProgressMessageFormat => ResourceManager.GetString("ExportPreviewPreparingPagesProgressMessageFormat", resourceCulture);

        internal static string ExportPreviewPreparingPagesSubtaskTitle => ResourceManager.GetString("ExportPreviewPreparingPagesSubtaskTitle", resourceCulture);

        internal static string ExportPreviewProgressDescription => ResourceManager.GetString("ExportPreviewProgressDescription", resourceCulture);

        internal static string ExportPreviewProgressMessageFormat => ResourceManager.GetString("ExportPreviewProgressMessageFormat", resourceCulture);

        internal static string ExportPreviewProgressSubtaskTitle => ResourceManager.GetString("ExportPreviewProgressSubtaskTitle", resourceCulture);

        internal static string ExportPreviewSectionHeaderImageQuality => ResourceManager.GetString("ExportPreviewSectionHeaderImageQuality", resourceCulture);

        internal static string ExportPreviewSectionHeaderMargins => ResourceManager.GetString("ExportPreviewSectionHeaderMargins", resourceCulture);

        internal static string ExportPreviewSectionHeaderMoreSettings => ResourceManager.GetString("ExportPreviewSectionHeaderMoreSettings", resourceCulture);

        internal static string ExportPreviewSectionHeaderOrientation => ResourceManager.GetString("ExportPreviewSectionHeaderOrientation", resourceCulture);

        internal static string ExportPreviewSectionHeaderPaperSize => ResourceManager.GetString("ExportPreviewSectionHeaderPaperSize", resourceCulture);

        internal static string ExportPreviewSectionHeaderProportions => ResourceManager.GetString("ExportPreviewSectionHeaderProportions", resourceCulture);

        internal static string ExportPreviewSectionHeaderWhatToExport => ResourceManager.GetString("ExportPreviewSectionHeaderWhatToExport", resourceCulture);

        internal static string ExportPreviewSectionHeaderWhatToInclude => ResourceManager.GetString("ExportPreviewSectionHeaderWhatToInclude", resourceCulture);

        internal static string ExportPreviewSelectedPagesDescription => ResourceManager.GetString("ExportPreviewSelectedPagesDescription", resourceCulture);

        internal static string ExportPreviewShowAxisSelectors => ResourceManager.GetString("ExportPreviewShowAxisSelectors", resourceCulture);

        internal static string ExportPreviewShowLegend => ResourceManager.GetString("ExportPreviewShowLegend", resourceCulture);

        internal static string ExportPreviewShowVisualizationTitle => ResourceManager.GetString("ExportPreviewShowVisualizationTitle", resourceCulture);

        internal static string ExportPreviewUnfoldOptionColumnsThenRows => ResourceManager.GetString("ExportPreviewUnfoldOptionColumnsThenRows", resourceCulture);

        internal static string ExportPreviewUnfoldOptionExportEntireTable => ResourceManager.GetString("ExportPreviewUnfoldOptionExportEntireTable", resourceCulture);

        internal static string ExportPreviewUnfoldOptionExportTrellis => ResourceManager.GetString("ExportPreviewUnfoldOptionExportTrellis", resourceCulture);

        internal static string ExportPreviewUnfoldOptionPageBreakHierarchies => ResourceManager.GetString("ExportPreviewUnfoldOptionPageBreakHierarchies", resourceCulture);

        internal static string ExportPreviewUnfoldOptionRepeatColumnHeaders => ResourceManager.GetString("ExportPreviewUnfoldOptionRepeatColumnHeaders", resourceCulture);

        internal static string ExportPreviewUnfoldOptionRepeatFrozenColumns => ResourceManager.GetString("ExportPreviewUnfoldOptionRepeatFrozenColumns", resourceCulture);

        internal static string ExportPreviewUnfoldOptionRepeatRowHeaders => ResourceManager.GetString("ExportPreviewUnfoldOptionRepeatRowHeaders", resourceCulture);

        internal static string ExportPreviewWhatToExportActivePage => ResourceManager.GetString("ExportPreviewWhatToExportActivePage", resourceCulture);

        internal static string ExportPreviewWhatToExportActiveVisualization => ResourceManager.GetString("ExportPreviewWhatToExportActiveVisualization", resourceCulture);

        internal static string ExportPreviewWhatToExportDetailsOnDemand => ResourceManager.GetString("ExportPreviewWhatToExportDetailsOnDemand", resourceCulture);

        internal static string ExportPreviewWhatToExportPreparedReport => ResourceManager.GetString("ExportPreviewWhatToExportPreparedReport", resourceCulture);

        internal static string ExportPreviewWhatToExportSelectedPages => ResourceManager.GetString("ExportPreviewWhatToExportSelectedPages", resourceCulture);

        internal static string ExportPreviewWhatToExportWholeAnalysis => ResourceManager.GetString("ExportPreviewWhatToExportWholeAnalysis", resourceCulture);

        internal static string ExportPreviewZoomAuto => ResourceManager.GetString("ExportPreviewZoomAuto", resourceCulture);

        internal static string ExportRendererProgressMessageElapsedFormat => ResourceManager.GetString("ExportRendererProgressMessageElapsedFormat", resourceCulture);

        internal static string ExportRendererProgressMessageInitializingView => ResourceManager.GetString("ExportRendererProgressMessageInitializingView", resourceCulture);

        internal static string ExportRendererProgressMessageRendering => ResourceManager.GetString("ExportRendererProgressMessageRendering", resourceCulture);

        internal static string ExportSheetProgressDescription => ResourceManager.GetString("ExportSheetProgressDescription", resourceCulture);

        internal static string ExportSheetProgressTitle => ResourceManager.GetString("ExportSheetProgressTitle", resourceCulture);

        internal static string ExportTableDropDownMenuItem_OnClicked_ExportingDataProgressDescription => ResourceManager.GetString("ExportTableDropDownMenuItem_OnClicked_ExportingDataProgressDescription", resourceCulture);

        internal static string ExportTableDropDownMenuItem_OnClicked_ExportingDataProgressTitle => ResourceManager.GetString("ExportTableDropDownMenuItem_OnClicked_ExportingDataProgressTitle", resourceCulture);

        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] ExportToPDF {
            get {
                object obj = ResourceManager.GetObject("ExportToPDF", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static string ExpressionAliasNotAllowed => ResourceManager.GetString("ExpressionAliasNotAllowed", resourceCulture);

        internal static string ExtendedDataPanelDetailsTooltip => ResourceManager.GetString("ExtendedDataPanelDetailsTooltip", resourceCulture);

        internal static string ExtendedDataPanelRecommendationsTooltip => ResourceManager.GetString("ExtendedDataPanelRecommendationsTooltip", resourceCulture);

        internal static string ExternalAction_AlwaysAllowCheckboxText => ResourceManager.GetString("ExternalAction_AlwaysAllowCheckboxText", resourceCulture);

        internal static string ExternalAction_ApproveConfiguration => ResourceManager.GetString("ExternalAction_ApproveConfiguration", resourceCulture);

        internal static string ExternalAction_ApproveInvocation => ResourceManager.GetString("ExternalAction_ApproveInvocation", resourceCulture);

        internal static string ExternalAction_Card_CanSendData => ResourceManager.GetString("ExternalAction_Card_CanSendData", resourceCulture);

        internal static string ExternalAction_Card_Service => ResourceManager.GetString("ExternalAction_Card_Service", resourceCulture);

        internal static string ExternalAction_Card_ShowLess => ResourceManager.GetString("ExternalAction_Card_ShowLess", resourceCulture);

        internal static string ExternalAction_Card_ShowMore => ResourceManager.GetString("ExternalAction_Card_ShowMore", resourceCulture);

        internal static string ExternalAction_Card_SignedBy => ResourceManager.GetString("ExternalAction_Card_SignedBy", resourceCulture);

        internal static string ExternalAction_Card_ViewDataFlow => ResourceManager.GetString("ExternalAction_Card_ViewDataFlow", resourceCulture);

        internal static string ExternalAction_Card_ViewDataFlowTitle => ResourceManager.GetString("ExternalAction_Card_ViewDataFlowTitle", resourceCulture);

        internal static string ExternalAction_ChangeEndPoint => ResourceManager.GetString("ExternalAction_ChangeEndPoint", resourceCulture);

        internal static string ExternalAction_Close => ResourceManager.GetString("ExternalAction_Close", resourceCulture);

        internal static string ExternalAction_ConfigurationPageHeader => ResourceManager.GetString("ExternalAction_ConfigurationPageHeader", resourceCulture);

        internal static string ExternalAction_ConsentDialogTitle => ResourceManager.GetString("ExternalAction_ConsentDialogTitle", resourceCulture);

        internal static string ExternalAction_ConsentPageHeading => ResourceManager.GetString("ExternalAction_ConsentPageHeading", resourceCulture);

        internal static string ExternalAction_ConsentPageHeadingError => ResourceManager.GetString("ExternalAction_ConsentPageHeadingError", resourceCulture);

        internal static string ExternalAction_DataLeakMessage => ResourceManager.GetString("ExternalAction_DataLeakMessage", resourceCulture);

        internal static string ExternalAction_DataLeakPageHeading => ResourceManager.GetString("ExternalAction_DataLeakPageHeading", resourceCulture);

        internal static string ExternalAction_DescriptionPlaceholderText => ResourceManager.GetString("ExternalAction_DescriptionPlaceholderText", resourceCulture);

        internal static string ExternalAction_Done => ResourceManager.GetString("ExternalAction_Done", resourceCulture);

        internal static string ExternalAction_EndPointDescriptionLabel => ResourceManager.GetString("ExternalAction_EndPointDescriptionLabel", resourceCulture);

        internal static string ExternalAction_Inconsistent => ResourceManager.GetString("ExternalAction_Inconsistent", resourceCulture);

        internal static string ExternalAction_InstanceRenamerTooltip => ResourceManager.GetString("ExternalAction_InstanceRenamerTooltip", resourceCulture);

        internal static string ExternalAction_NoInputs => ResourceManager.GetString("ExternalAction_NoInputs", resourceCulture);

        internal static string ExternalAction_PromptInputCardPlaceholderTextNumeric => ResourceManager.GetString("ExternalAction_PromptInputCardPlaceholderTextNumeric", resourceCulture);

        internal static string ExternalAction_PromptInputCardPlaceholderTextString => ResourceManager.GetString("ExternalAction_PromptInputCardPlaceholderTextString", resourceCulture);

        internal static string ExternalAction_RunAction => ResourceManager.GetString("ExternalAction_RunAction", resourceCulture);

        internal static string ExternalAction_RunActionWithPreview => ResourceManager.GetString("ExternalAction_RunActionWithPreview", resourceCulture);

        internal static string ExternalAction_Send => ResourceManager.GetString("ExternalAction_Send", resourceCulture);

        internal static string ExternalAction_SerializationIssue => ResourceManager.GetString("ExternalAction_SerializationIssue", resourceCulture);

        internal static string ExternalAction_SerializationIssueHeader => ResourceManager.GetString("ExternalAction_SerializationIssueHeader", resourceCulture);

        internal static string ExternalAction_ShowAll => ResourceManager.GetString("ExternalAction_ShowAll", resourceCulture);

        internal static string ExternalAction_SummaryAppName => ResourceManager.GetString("ExternalAction_SummaryAppName", resourceCulture);

        internal static string ExternalAction_SummaryDataFlowCollapseColumns => ResourceManager.GetString("ExternalAction_SummaryDataFlowCollapseColumns", resourceCulture);

        internal static string ExternalAction_SummaryDataFlowCollapsedLeaves => ResourceManager.GetString("ExternalAction_SummaryDataFlowCollapsedLeaves", resourceCulture);

        internal static string ExternalAction_SummaryDataFlowEmbeddedText => ResourceManager.GetString("ExternalAction_SummaryDataFlowEmbeddedText", resourceCulture);

        internal static string ExternalAction_SummaryDataFlowEmpty => ResourceManager.GetString("ExternalAction_SummaryDataFlowEmpty", resourceCulture);

        internal static string ExternalAction_SummaryDataFlowExpandColumns => ResourceManager.GetString("ExternalAction_SummaryDataFlowExpandColumns", resourceCulture);

        internal static string ExternalAction_SummaryDataFlowHiddenColumns => ResourceManager.GetString("ExternalAction_SummaryDataFlowHiddenColumns", resourceCulture);

        internal static string ExternalAction_SummaryDataFlowShowMore => ResourceManager.GetString("ExternalAction_SummaryDataFlowShowMore", resourceCulture);

        internal static string ExternalAction_SummaryDataFlowShowMoreTooltip => ResourceManager.GetString("ExternalAction_SummaryDataFlowShowMoreTooltip", resourceCulture);

        internal static string ExternalAction_SummaryDataFlowText => ResourceManager.GetString("ExternalAction_SummaryDataFlowText", resourceCulture);

        internal static string ExternalAction_SummaryDescription => ResourceManager.GetString("ExternalAction_SummaryDescription", resourceCulture);

        internal static string ExternalAction_SummaryPageHeader => ResourceManager.GetString("ExternalAction_SummaryPageHeader", resourceCulture);

        internal static string ExternalAction_SummaryTitle => ResourceManager.GetString("ExternalAction_SummaryTitle", resourceCulture);

        internal static string Favorites => ResourceManager.GetString("Favorites", resourceCulture);

        internal static string Favorites_BillionAbbreviation => ResourceManager.GetString("Favorites_BillionAbbreviation", resourceCulture);

        internal static string Favorites_DisabledLibraryItemTooltip => ResourceManager.GetString("Favorites_DisabledLibraryItemTooltip", resourceCulture);

        internal static string Favorites_MillionAbbreviation => ResourceManager.GetString("Favorites_MillionAbbreviation", resourceCulture);

        internal static string Favorites_ThousandAbbreviation => ResourceManager.GetString("Favorites_ThousandAbbreviation", resourceCulture);

        internal static string FeaturesButtonTooltipText => ResourceManager.GetString("FeaturesButtonTooltipText", resourceCulture);

        internal static string FilterContextMenu_ShowAll => ResourceManager.GetString("FilterContextMenu_ShowAll", resourceCulture);

        internal static string FilterContextMenu_ShowNone_ => ResourceManager.GetString("FilterContextMenu_ShowNone_", resourceCulture);

        internal static string FilterCreationIssue_CubeMeasures => ResourceManager.GetString("FilterCreationIssue_CubeMeasures", resourceCulture);

        internal static string FilterCreationIssue_CubeNamedSets => ResourceManager.GetString("FilterCreationIssue_CubeNamedSets", resourceCulture);

        internal static string FilterCreationIssue_NonSimpleDataTypes => ResourceManager.GetString("FilterCreationIssue_NonSimpleDataTypes", resourceCulture);

        internal static string FilteredRowsRadioButtonWithRows => ResourceManager.GetString("FilteredRowsRadioButtonWithRows", resourceCulture);

        internal static string FilteringsPanel_Currently_Used_Filtering => ResourceManager.GetString("FilteringsPanel_Currently_Used_Filtering", resourceCulture);

        internal static string FilteringsPanel_Edit_Option => ResourceManager.GetString("FilteringsPanel_Edit_Option", resourceCulture);

        internal static string FilteringsPanel_Error_Name_Empty => ResourceManager.GetString("FilteringsPanel_Error_Name_Empty", resourceCulture);

        internal static string FilteringsPanel_Error_Name_Not_Unique => ResourceManager.GetString("FilteringsPanel_Error_Name_Not_Unique", resourceCulture);

        internal static string FilteringsPanel_New_Filter => ResourceManager.GetString("FilteringsPanel_New_Filter", resourceCulture);

        internal static string FilteringsPanel_Options => ResourceManager.GetString("FilteringsPanel_Options", resourceCulture);

        internal static string FilteringsPanel_Options_Tooltip => ResourceManager.GetString("FilteringsPanel_Options_Tooltip", resourceCulture);

        internal static string FilteringsPanel_Remove_Option => ResourceManager.GetString("FilteringsPanel_Remove_Option", resourceCulture);

        internal static string FilteringsPanel_Search_Placeholder => ResourceManager.GetString("FilteringsPanel_Search_Placeholder", resourceCulture);

        internal static string FilteringsPanel_Select_Filtering => ResourceManager.GetString("FilteringsPanel_Select_Filtering", resourceCulture);

        internal static string FilteringsPanel_Title => ResourceManager.GetString("FilteringsPanel_Title", resourceCulture);

        internal static string FilteringsPanel_ToggleFilteringSchemeMenuVisibleTooltip => ResourceManager.GetString("FilteringsPanel_ToggleFilteringSchemeMenuVisibleTooltip", resourceCulture);

        internal static string FilteringsPanel_Use_The_Current_Filtering_From_The_Page => ResourceManager.GetString("FilteringsPanel_Use_The_Current_Filtering_From_The_Page", resourceCulture);

        internal static string FilteringTitleBasic => ResourceManager.GetString("FilteringTitleBasic", resourceCulture);

        internal static string FilterOverview_1FilterChangedFormatString => ResourceManager.GetString("FilterOverview_1FilterChangedFormatString", resourceCulture);

        internal static string FilterOverview_CanNotResetFilter => ResourceManager.GetString("FilterOverview_CanNotResetFilter", resourceCulture);

        internal static string FilterOverview_CollapsedTooltip => ResourceManager.GetString("FilterOverview_CollapsedTooltip", resourceCulture);

        internal static string FilterOverview_ExpandTooltip => ResourceManager.GetString("FilterOverview_ExpandTooltip", resourceCulture);

        internal static string FilterOverview_FiltersChangedFormatString => ResourceManager.GetString("FilterOverview_FiltersChangedFormatString", resourceCulture);

        internal static string FilterOverview_ResetFilter => ResourceManager.GetString("FilterOverview_ResetFilter", resourceCulture);

        internal static string FilterOverview_ResetFilters => ResourceManager.GetString("FilterOverview_ResetFilters", resourceCulture);

        internal static string FilterPanel_ContextMenuTooltip => ResourceManager.GetString("FilterPanel_ContextMenuTooltip", resourceCulture);

        internal static string FilterPanel_ShowAll => ResourceManager.GetString("FilterPanel_ShowAll", resourceCulture);

        internal static string FilterPanel_SomeFiltersAreHidden => ResourceManager.GetString("FilterPanel_SomeFiltersAreHidden", resourceCulture);

        internal static string FilterPanelAddFilterDragDrop => ResourceManager.GetString("FilterPanelAddFilterDragDrop", resourceCulture);

        internal static string FilterPanelWebView_FilterTypeMenuItem => ResourceManager.GetString("FilterPanelWebView_FilterTypeMenuItem", resourceCulture);

        internal static string FilterPanelWebView_ResetFilterContextItem => ResourceManager.GetString("FilterPanelWebView_ResetFilterContextItem", resourceCulture);

        internal static string FinishButtonText => ResourceManager.GetString("FinishButtonText", resourceCulture);

        internal static string FixedSplitters_FixToBottom => ResourceManager.GetString("FixedSplitters_FixToBottom", resourceCulture);

        internal static string FixedSplitters_FixToLeft => ResourceManager.GetString("FixedSplitters_FixToLeft", resourceCulture);

        internal static string FixedSplitters_FixToRight => ResourceManager.GetString("FixedSplitters_FixToRight", resourceCulture);

        internal static string FixedSplitters_FixToTop => ResourceManager.GetString("FixedSplitters_FixToTop", resourceCulture);

        internal static string FixedSplitters_NotFixed => ResourceManager.GetString("FixedSplitters_NotFixed", resourceCulture);

        internal static string FlyoutButtonList_ContextMenuTooltip => ResourceManager.GetString("FlyoutButtonList_ContextMenuTooltip", resourceCulture);

        internal static string FormatPairWithColonSeparator => ResourceManager.GetString("FormatPairWithColonSeparator", resourceCulture);

        internal static string Formatting_MenuItem => ResourceManager.GetString("Formatting_MenuItem", resourceCulture);

        internal static string Formatting_ProgressDescription => ResourceManager.GetString("Formatting_ProgressDescription", resourceCulture);

        internal static string Formatting_ProgressTitle => ResourceManager.GetString("Formatting_ProgressTitle", resourceCulture);

        internal static string FormattingControl_Auto => ResourceManager.GetString("FormattingControl_Auto", resourceCulture);

        internal static string FormattingControl_CopySettingsButtonText => ResourceManager.GetString("FormattingControl_CopySettingsButtonText", resourceCulture);

        internal static string FormattingControl_CopySettingsColumn => ResourceManager.GetString("FormattingControl_CopySettingsColumn", resourceCulture);

        internal static string FormattingControl_CopySettingsDataTable => ResourceManager.GetString("FormattingControl_CopySettingsDataTable", resourceCulture);

        internal static string FormattingControl_CopySettingsExpandHeader => ResourceManager.GetString("FormattingControl_CopySettingsExpandHeader", resourceCulture);

        internal static string FormattingControl_CopySettingsNoColumnsAvailable => ResourceManager.GetString("FormattingControl_CopySettingsNoColumnsAvailable", resourceCulture);

        internal static string FormattingControl_CopySettingsNoDataTablesAvailable => ResourceManager.GetString("FormattingControl_CopySettingsNoDataTablesAvailable", resourceCulture);

        internal static string FormattingControl_CopySettingsNoSampleAvailable => ResourceManager.GetString("FormattingControl_CopySettingsNoSampleAvailable", resourceCulture);

        internal static string FormattingControl_CopySettingsSampleHeader => ResourceManager.GetString("FormattingControl_CopySettingsSampleHeader", resourceCulture);

        internal static string FormattingControl_CopySettingsSelectDataTable => ResourceManager.GetString("FormattingControl_CopySettingsSelectDataTable", resourceCulture);

        internal static string FormattingControl_CopySettingsTextWhenNoColumnSelected => ResourceManager.GetString("FormattingControl_CopySettingsTextWhenNoColumnSelected", resourceCulture);

        internal static string FormattingControl_Currency => ResourceManager.GetString("FormattingControl_Currency", resourceCulture);

        internal static string FormattingControl_Decimals => ResourceManager.GetString("FormattingControl_Decimals", resourceCulture);

        internal static string FormattingControl_DialogTitle => ResourceManager.GetString("FormattingControl_DialogTitle", resourceCulture);

        internal static string FormattingControl_DialogTitleWithColumn => ResourceManager.GetString("FormattingControl_DialogTitleWithColumn", resourceCulture);

        internal static string FormattingControl_FormatString => ResourceManager.GetString("FormattingControl_FormatString", resourceCulture);

        internal static string FormattingControl_InvalidFormat => ResourceManager.GetString("FormattingControl_InvalidFormat", resourceCulture);

        internal static string FormattingControl_NegativeNumbers => ResourceManager.GetString("FormattingControl_NegativeNumbers", resourceCulture);

        internal static string FormattingControl_NoSettings => ResourceManager.GetString("FormattingControl_NoSettings", resourceCulture);

        internal static string FormattingControl_Sample => ResourceManager.GetString("FormattingControl_Sample", resourceCulture);

        internal static string FormattingControl_ThousandsSep => ResourceManager.GetString("FormattingControl_ThousandsSep", resourceCulture);

        internal static string FormattingControl_Type => ResourceManager.GetString("FormattingControl_Type", resourceCulture);

        internal static string FormattingControl_UseSnf => ResourceManager.GetString("FormattingControl_UseSnf", resourceCulture);

        internal static string FormattingWebAdapter_NoSelectedFormatterText => ResourceManager.GetString("FormattingWebAdapter_NoSelectedFormatterText", resourceCulture);

        internal static string FormattingWebAdapter_ResetOption => ResourceManager.GetString("FormattingWebAdapter_ResetOption", resourceCulture);

        internal static string FxFlyout_CopyPreference => ResourceManager.GetString("FxFlyout_CopyPreference", resourceCulture);

        internal static string FxFlyout_Details_ExecuteFunction => ResourceManager.GetString("FxFlyout_Details_ExecuteFunction", resourceCulture);

        internal static string FxFlyout_Details_NoInputs => ResourceManager.GetString("FxFlyout_Details_NoInputs", resourceCulture);
    }
}
