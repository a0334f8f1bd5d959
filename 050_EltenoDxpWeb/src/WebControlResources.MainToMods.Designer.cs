namespace Elteno.Dxp.Web
{
    internal partial class WebControlResources
    {
        internal static string MainFormInsertNewVisualizationLineChart => ResourceManager.GetString("MainFormInsertNewVisualizationLineChart", resourceCulture);

        internal static string MainFormInsertNewVisualizationMapChart => ResourceManager.GetString("MainFormInsertNewVisualizationMapChart", resourceCulture);

        internal static string MainFormInsertNewVisualizationParallelCoordinatePlot => ResourceManager.GetString("MainFormInsertNewVisualizationParallelCoordinatePlot", resourceCulture);

        internal static string MainFormInsertNewVisualizationPieChart => ResourceManager.GetString("MainFormInsertNewVisualizationPieChart", resourceCulture);

        internal static string MainFormInsertNewVisualizationScatterPlot => ResourceManager.GetString("MainFormInsertNewVisualizationScatterPlot", resourceCulture);

        internal static string MainFormInsertNewVisualizationScatterPlot3d => ResourceManager.GetString("MainFormInsertNewVisualizationScatterPlot3d", resourceCulture);

        internal static string MainFormInsertNewVisualizationSummaryTable => ResourceManager.GetString("MainFormInsertNewVisualizationSummaryTable", resourceCulture);

        internal static string MainFormInsertNewVisualizationTable => ResourceManager.GetString("MainFormInsertNewVisualizationTable", resourceCulture);

        internal static string MainFormInsertNewVisualizationTextArea => ResourceManager.GetString("MainFormInsertNewVisualizationTextArea", resourceCulture);

        internal static string MainFormInsertNewVisualizationTreemap => ResourceManager.GetString("MainFormInsertNewVisualizationTreemap", resourceCulture);

        internal static string MainFormInsertNewVisualizationWaterfallChart => ResourceManager.GetString("MainFormInsertNewVisualizationWaterfallChart", resourceCulture);

        internal static string MainFormInsertRecommendedVisualization => ResourceManager.GetString("MainFormInsertRecommendedVisualization", resourceCulture);

        internal static string MainFormInvert => ResourceManager.GetString("MainFormInvert", resourceCulture);

        internal static string MainFormLibraryAdministration => ResourceManager.GetString("MainFormLibraryAdministration", resourceCulture);

        internal static string MainFormLibraryApp => ResourceManager.GetString("MainFormLibraryApp", resourceCulture);

        internal static string MainFormLogout => ResourceManager.GetString("MainFormLogout", resourceCulture);

        internal static string MainFormManageDataConnections => ResourceManager.GetString("MainFormManageDataConnections", resourceCulture);

        internal static string MainFormManageTrust => ResourceManager.GetString("MainFormManageTrust", resourceCulture);

        internal static string MainFormMarkedRows => ResourceManager.GetString("MainFormMarkedRows", resourceCulture);

        internal static string MainFormMarkedRowsFilterOut => ResourceManager.GetString("MainFormMarkedRowsFilterOut", resourceCulture);

        internal static string MainFormMarkFilteredRows => ResourceManager.GetString("MainFormMarkFilteredRows", resourceCulture);

        internal static string MainFormMarkings => ResourceManager.GetString("MainFormMarkings", resourceCulture);

        internal static string MainFormNewAnnotation => ResourceManager.GetString("MainFormNewAnnotation", resourceCulture);

        internal static string MainFormNewPage => ResourceManager.GetString("MainFormNewPage", resourceCulture);

        internal static string MainFormNewVisualizationMenu => ResourceManager.GetString("MainFormNewVisualizationMenu", resourceCulture);

        internal static string MainFormNewWindow => ResourceManager.GetString("MainFormNewWindow", resourceCulture);

        internal static string MainFormOpen => ResourceManager.GetString("MainFormOpen", resourceCulture);

        internal static string MainFormOpenButton => ResourceManager.GetString("MainFormOpenButton", resourceCulture);

        internal static string MainFormOpenFrom => ResourceManager.GetString("MainFormOpenFrom", resourceCulture);

        internal static string MainFormOpenFromLibrary => ResourceManager.GetString("MainFormOpenFromLibrary", resourceCulture);

        internal static string MainFormOptions => ResourceManager.GetString("MainFormOptions", resourceCulture);

        internal static string MainFormOrganizeFilters => ResourceManager.GetString("MainFormOrganizeFilters", resourceCulture);

        internal static string MainFormPaste => ResourceManager.GetString("MainFormPaste", resourceCulture);

        internal static string MainFormPredictedColumns => ResourceManager.GetString("MainFormPredictedColumns", resourceCulture);

        internal static string MainFormRedo => ResourceManager.GetString("MainFormRedo", resourceCulture);

        internal static string MainFormRegisterDataFunctions => ResourceManager.GetString("MainFormRegisterDataFunctions", resourceCulture);

        internal static string MainFormReloadAllData => ResourceManager.GetString("MainFormReloadAllData", resourceCulture);

        internal static string MainFormReloadLinkedData => ResourceManager.GetString("MainFormReloadLinkedData", resourceCulture);

        internal static string MainFormResetAllFilters => ResourceManager.GetString("MainFormResetAllFilters", resourceCulture);

        internal static string MainFormResetAllMarkings => ResourceManager.GetString("MainFormResetAllMarkings", resourceCulture);

        internal static string MainFormResetVisibleFilters => ResourceManager.GetString("MainFormResetVisibleFilters", resourceCulture);

        internal static string MainFormRevert => ResourceManager.GetString("MainFormRevert", resourceCulture);

        internal static string MainFormSave => ResourceManager.GetString("MainFormSave", resourceCulture);

        internal static string MainFormSaveAs => ResourceManager.GetString("MainFormSaveAs", resourceCulture);

        internal static string MainFormSaveAsFile => ResourceManager.GetString("MainFormSaveAsFile", resourceCulture);

        internal static string MainFormSaveAsLibrary => ResourceManager.GetString("MainFormSaveAsLibrary", resourceCulture);

        internal static string MainFormSaveCopyAs => ResourceManager.GetString("MainFormSaveCopyAs", resourceCulture);

        internal static string MainFormSaveCopyFile => ResourceManager.GetString("MainFormSaveCopyFile", resourceCulture);

        internal static string MainFormSaveCopyLibrary => ResourceManager.GetString("MainFormSaveCopyLibrary", resourceCulture);

        internal static string MainFormServerAdmin => ResourceManager.GetString("MainFormServerAdmin", resourceCulture);

        internal static string MainFormShare => ResourceManager.GetString("MainFormShare", resourceCulture);

        internal static string MainFormShareMenu => ResourceManager.GetString("MainFormShareMenu", resourceCulture);

        internal static string MainFormSubscriptions => ResourceManager.GetString("MainFormSubscriptions", resourceCulture);

        internal static string MainFormSupportDiagnostics => ResourceManager.GetString("MainFormSupportDiagnostics", resourceCulture);

        internal static string MainFormTeamMembers => ResourceManager.GetString("MainFormTeamMembers", resourceCulture);

        internal static string MainFormToolbarConfiguration => ResourceManager.GetString("MainFormToolbarConfiguration", resourceCulture);

        internal static string MainFormToolbars => ResourceManager.GetString("MainFormToolbars", resourceCulture);

        internal static string MainFormToolbarStandard => ResourceManager.GetString("MainFormToolbarStandard", resourceCulture);

        internal static string MainFormToolbarView => ResourceManager.GetString("MainFormToolbarView", resourceCulture);

        internal static string MainFormToolbarVisualization => ResourceManager.GetString("MainFormToolbarVisualization", resourceCulture);

        internal static string MainFormToolsMenu => ResourceManager.GetString("MainFormToolsMenu", resourceCulture);

        internal static string MainFormUndo => ResourceManager.GetString("MainFormUndo", resourceCulture);

        internal static string MainFormUnmark => ResourceManager.GetString("MainFormUnmark", resourceCulture);

        internal static string MainFormUserMenu => ResourceManager.GetString("MainFormUserMenu", resourceCulture);

        internal static string MainFormViewData => ResourceManager.GetString("MainFormViewData", resourceCulture);

        internal static string MainFormViewMenu => ResourceManager.GetString("MainFormViewMenu", resourceCulture);

        internal static string MainFormVisualizationProperties => ResourceManager.GetString("MainFormVisualizationProperties", resourceCulture);

        internal static string MainFormVisualizationsMenu => ResourceManager.GetString("MainFormVisualizationsMenu", resourceCulture);

        internal static string MainFormVisualTheme => ResourceManager.GetString("MainFormVisualTheme", resourceCulture);

        internal static string MainFormVisualThemeCustom => ResourceManager.GetString("MainFormVisualThemeCustom", resourceCulture);

        internal static string MainFormVisualThemeDark => ResourceManager.GetString("MainFormVisualThemeDark", resourceCulture);

        internal static string MainFormVisualThemeEdit => ResourceManager.GetString("MainFormVisualThemeEdit", resourceCulture);

        internal static string MainFormVisualThemeLight => ResourceManager.GetString("MainFormVisualThemeLight", resourceCulture);

        internal static string ManageTrustAction_Review => ResourceManager.GetString("ManageTrustAction_Review", resourceCulture);

        internal static string ManageTrustAction_RevokeTrust => ResourceManager.GetString("ManageTrustAction_RevokeTrust", resourceCulture);

        internal static string ManageTrustAction_TrustAll => ResourceManager.GetString("ManageTrustAction_TrustAll", resourceCulture);

        internal static string ManageTrustAction_TrustSigner => ResourceManager.GetString("ManageTrustAction_TrustSigner", resourceCulture);

        internal static string ManageTrustAuthor_Invalid => ResourceManager.GetString("ManageTrustAuthor_Invalid", resourceCulture);

        internal static string ManageTrustAuthor_Unknown => ResourceManager.GetString("ManageTrustAuthor_Unknown", resourceCulture);

        internal static string ManageTrustAuthor_Unsigned => ResourceManager.GetString("ManageTrustAuthor_Unsigned", resourceCulture);

        internal static string ManageTrustAuthorCouldNotBeTrusted_ExternalActions => ResourceManager.GetString("ManageTrustAuthorCouldNotBeTrusted_ExternalActions", resourceCulture);

        internal static string ManageTrustAuthorCouldNotBeTrusted_Mods => ResourceManager.GetString("ManageTrustAuthorCouldNotBeTrusted_Mods", resourceCulture);

        internal static string ManageTrustButton_ViewSignatures => ResourceManager.GetString("ManageTrustButton_ViewSignatures", resourceCulture);

        internal static string ManageTrustButton_ViewSignaturesTooltip => ResourceManager.GetString("ManageTrustButton_ViewSignaturesTooltip", resourceCulture);

        internal static string ManageTrustEmptyMessage => ResourceManager.GetString("ManageTrustEmptyMessage", resourceCulture);

        internal static string ManageTrustEmptyMessageLink => ResourceManager.GetString("ManageTrustEmptyMessageLink", resourceCulture);

        internal static string ManageTrustHeader => ResourceManager.GetString("ManageTrustHeader", resourceCulture);

        internal static string ManageTrustHideItem => ResourceManager.GetString("ManageTrustHideItem", resourceCulture);

        internal static string ManageTrustHideItems => ResourceManager.GetString("ManageTrustHideItems", resourceCulture);

        internal static string ManageTrustInvalidItems => ResourceManager.GetString("ManageTrustInvalidItems", resourceCulture);

        internal static string ManageTrustListContainsBlockedMods => ResourceManager.GetString("ManageTrustListContainsBlockedMods", resourceCulture);

        internal static string ManageTrustListContainsLocallyTrustedScripts => ResourceManager.GetString("ManageTrustListContainsLocallyTrustedScripts", resourceCulture);

        internal static string ManageTrustListContainsUntrustedScriptsInWP => ResourceManager.GetString("ManageTrustListContainsUntrustedScriptsInWP", resourceCulture);

        internal static string ManageTrustScriptsCanOnlyBeTrustedInProfessional => ResourceManager.GetString("ManageTrustScriptsCanOnlyBeTrustedInProfessional", resourceCulture);

        internal static string ManageTrustShowItem => ResourceManager.GetString("ManageTrustShowItem", resourceCulture);

        internal static string ManageTrustShowItems => ResourceManager.GetString("ManageTrustShowItems", resourceCulture);

        internal static string ManageTrustSignatureDetails => ResourceManager.GetString("ManageTrustSignatureDetails", resourceCulture);

        internal static string ManageTrustStatus_AllUnknownsTrusted => ResourceManager.GetString("ManageTrustStatus_AllUnknownsTrusted", resourceCulture);

        internal static string ManageTrustStatus_Trusted => ResourceManager.GetString("ManageTrustStatus_Trusted", resourceCulture);

        internal static string ManageTrustStatus_Untrusted => ResourceManager.GetString("ManageTrustStatus_Untrusted", resourceCulture);

        internal static string ManageTrustTitle => ResourceManager.GetString("ManageTrustTitle", resourceCulture);

        internal static string ManageTrustTrustablesHeader_Description => ResourceManager.GetString("ManageTrustTrustablesHeader_Description", resourceCulture);

        internal static string ManageTrustTrustablesHeader_Developer => ResourceManager.GetString("ManageTrustTrustablesHeader_Developer", resourceCulture);

        internal static string ManageTrustTrustablesHeader_Name => ResourceManager.GetString("ManageTrustTrustablesHeader_Name", resourceCulture);

        internal static string ManageTrustTrustablesHeader_Status => ResourceManager.GetString("ManageTrustTrustablesHeader_Status", resourceCulture);

        internal static string ManageTrustTrustablesHeader_Type => ResourceManager.GetString("ManageTrustTrustablesHeader_Type", resourceCulture);

        internal static string ManageTrustUnsignedItems => ResourceManager.GetString("ManageTrustUnsignedItems", resourceCulture);

        internal static string MapChartDropDownMenuItem_CopyLocationExplanationTooltip => ResourceManager.GetString("MapChartDropDownMenuItem_CopyLocationExplanationTooltip", resourceCulture);

        internal static string MapChartDropDownMenuItem_CopyLocationText => ResourceManager.GetString("MapChartDropDownMenuItem_CopyLocationText", resourceCulture);

        internal static string MapChartDropDownMenuItem_EditImageText => ResourceManager.GetString("MapChartDropDownMenuItem_EditImageText", resourceCulture);

        internal static string MapChartDropDownMenuItem_EditModeTooltip => ResourceManager.GetString("MapChartDropDownMenuItem_EditModeTooltip", resourceCulture);

        internal static string MapChartDropDownMenuItem_QuickAutoZoomText => ResourceManager.GetString("MapChartDropDownMenuItem_QuickAutoZoomText", resourceCulture);

        internal static string MapChartImageTooLarge => ResourceManager.GetString("MapChartImageTooLarge", resourceCulture);

        internal static string MapChartInvalidFile => ResourceManager.GetString("MapChartInvalidFile", resourceCulture);

        internal static string MapChartOpenImageWithNoProjectionDialogText => ResourceManager.GetString("MapChartOpenImageWithNoProjectionDialogText", resourceCulture);

        internal static string MapChartOpenImageWithNoProjectionDialogTitle => ResourceManager.GetString("MapChartOpenImageWithNoProjectionDialogTitle", resourceCulture);

        internal static string MapChartRemoveLayer => ResourceManager.GetString("MapChartRemoveLayer", resourceCulture);

        internal static string MapDialogTitle => ResourceManager.GetString("MapDialogTitle", resourceCulture);

        internal static string MarkedRows => ResourceManager.GetString("MarkedRows", resourceCulture);

        internal static string MarkedRowsDelete => ResourceManager.GetString("MarkedRowsDelete", resourceCulture);

        internal static string MarkedRowsFilterTo => ResourceManager.GetString("MarkedRowsFilterTo", resourceCulture);

        internal static string MarkedRowsInvert => ResourceManager.GetString("MarkedRowsInvert", resourceCulture);

        internal static string MarkedRowsRadioButton => ResourceManager.GetString("MarkedRowsRadioButton", resourceCulture);

        internal static string MarkedRowsUnmark => ResourceManager.GetString("MarkedRowsUnmark", resourceCulture);

        internal static string MarkingsPanel_Change_Marking => ResourceManager.GetString("MarkingsPanel_Change_Marking", resourceCulture);

        internal static string MarkingsPanel_Default_Marking => ResourceManager.GetString("MarkingsPanel_Default_Marking", resourceCulture);

        internal static string MarkingsPanel_Edit_Option => ResourceManager.GetString("MarkingsPanel_Edit_Option", resourceCulture);

        internal static string MarkingsPanel_Interactive_Marking => ResourceManager.GetString("MarkingsPanel_Interactive_Marking", resourceCulture);

        internal static string MarkingsPanel_Marking_Limitation => ResourceManager.GetString("MarkingsPanel_Marking_Limitation", resourceCulture);

        internal static string MarkingsPanel_New_Marking => ResourceManager.GetString("MarkingsPanel_New_Marking", resourceCulture);

        internal static string MarkingsPanel_Options => ResourceManager.GetString("MarkingsPanel_Options", resourceCulture);

        internal static string MarkingsPanel_Options_Tooltip => ResourceManager.GetString("MarkingsPanel_Options_Tooltip", resourceCulture);

        internal static string MarkingsPanel_Remove_Option => ResourceManager.GetString("MarkingsPanel_Remove_Option", resourceCulture);

        internal static string MarkingsPanel_Search_Placeholder => ResourceManager.GetString("MarkingsPanel_Search_Placeholder", resourceCulture);

        internal static string MarkingsPanel_Select_Marking => ResourceManager.GetString("MarkingsPanel_Select_Marking", resourceCulture);

        internal static string MarkingsPanel_Set_As_Default_Option => ResourceManager.GetString("MarkingsPanel_Set_As_Default_Option", resourceCulture);

        internal static string MarkingsPanel_Title => ResourceManager.GetString("MarkingsPanel_Title", resourceCulture);

        internal static string MarkingsPanel_Visualization_Menu_Tooltip => ResourceManager.GetString("MarkingsPanel_Visualization_Menu_Tooltip", resourceCulture);

        internal static string MarkingTitleBasic => ResourceManager.GetString("MarkingTitleBasic", resourceCulture);

        internal static string MaximizeCanvas => ResourceManager.GetString("MaximizeCanvas", resourceCulture);

        internal static string MaximizedVisualButtonNext => ResourceManager.GetString("MaximizedVisualButtonNext", resourceCulture);

        internal static string MaximizedVisualButtonPrevious => ResourceManager.GetString("MaximizedVisualButtonPrevious", resourceCulture);

        internal static string MaximizedVisualButtonRestore => ResourceManager.GetString("MaximizedVisualButtonRestore", resourceCulture);

        internal static string MaximizeMenuItemTitle => ResourceManager.GetString("MaximizeMenuItemTitle", resourceCulture);

        internal static string MenuItemCopyCellValue => ResourceManager.GetString("MenuItemCopyCellValue", resourceCulture);

        internal static string MenuItemReplaceValue => ResourceManager.GetString("MenuItemReplaceValue", resourceCulture);

        internal static string ModDevelopmentToolbarButtonTooltip => ResourceManager.GetString("ModDevelopmentToolbarButtonTooltip", resourceCulture);

        internal static string ModExportErrorDueToExternalResources => ResourceManager.GetString("ModExportErrorDueToExternalResources", resourceCulture);

        internal static string ModManagementWebView_ReplaceModWithConfirmationText => ResourceManager.GetString("ModManagementWebView_ReplaceModWithConfirmationText", resourceCulture);

        internal static string ModManagementWebView_ReplaceModWithConfirmationTitle => ResourceManager.GetString("ModManagementWebView_ReplaceModWithConfirmationTitle", resourceCulture);

        internal static string ModManagementWebView_ReplacePinnedModText => ResourceManager.GetString("ModManagementWebView_ReplacePinnedModText", resourceCulture);

        internal static string Mods_Card_AttributeLabel_Id => ResourceManager.GetString("Mods_Card_AttributeLabel_Id", resourceCulture);

        internal static string Mods_Card_AttributeLabel_Signature => ResourceManager.GetString("Mods_Card_AttributeLabel_Signature", resourceCulture);

        internal static string Mods_Card_AttributeLabel_Version => ResourceManager.GetString("Mods_Card_AttributeLabel_Version", resourceCulture);

        internal static string Mods_Card_AttributeText_Signature_IconTooltip => ResourceManager.GetString("Mods_Card_AttributeText_Signature_IconTooltip", resourceCulture);

        internal static string Mods_Connect => ResourceManager.GetString("Mods_Connect", resourceCulture);

        internal static string Mods_EmptyHeader => ResourceManager.GetString("Mods_EmptyHeader", resourceCulture);

        internal static string Mods_EmptyInstructions => ResourceManager.GetString("Mods_EmptyInstructions", resourceCulture);

        internal static string Mods_EmptyInstructions_GitHub => ResourceManager.GetString("Mods_EmptyInstructions_GitHub", resourceCulture);

        internal static string Mods_EmptyInstructions2 => ResourceManager.GetString("Mods_EmptyInstructions2", resourceCulture);

        internal static string Mods_EmptyInstructions3 => ResourceManager.GetString("Mods_EmptyInstructions3", resourceCulture);

        internal static string Mods_EmptySubheading => ResourceManager.GetString("Mods_EmptySubheading", resourceCulture);

        internal static string Mods_EmptySubheadingGettingStartedVariable => ResourceManager.GetString("Mods_EmptySubheadingGettingStartedVariable", resourceCulture);

        internal static string Mods_OverwriteLibraryEntryDialog_LeftCardTitle => ResourceManager.GetString("Mods_OverwriteLibraryEntryDialog_LeftCardTitle", resourceCulture);

        internal static string Mods_OverwriteLibraryEntryDialog_Message => ResourceManager.GetString("Mods_OverwriteLibraryEntryDialog_Message", resourceCulture);

        internal static string Mods_OverwriteLibraryEntryDialog_RightCardTitle => ResourceManager.GetString("Mods_OverwriteLibraryEntryDialog_RightCardTitle", resourceCulture);

        internal static string Mods_OverwriteLibraryEntryDialog_Title => ResourceManager.GetString("Mods_OverwriteLibraryEntryDialog_Title", resourceCulture);

        internal static string Mods_SignaturePopout_Header => ResourceManager.GetString("Mods_SignaturePopout_Header", resourceCulture);

        internal static string Mods_SignaturePopout_Header_Invalid => ResourceManager.GetString("Mods_SignaturePopout_Header_Invalid", resourceCulture);

        internal static string Mods_SignaturePopout_Label_CertificateIssuer => ResourceManager.GetString("Mods_SignaturePopout_Label_CertificateIssuer", resourceCulture);

        internal static string Mods_SignaturePopout_Label_DateSigned => ResourceManager.GetString("Mods_SignaturePopout_Label_DateSigned", resourceCulture);

        internal static string Mods_SignaturePopout_Label_DownloadCertificate => ResourceManager.GetString("Mods_SignaturePopout_Label_DownloadCertificate", resourceCulture);

        internal static string Mods_SignaturePopout_Label_Hash => ResourceManager.GetString("Mods_SignaturePopout_Label_Hash", resourceCulture);

        internal static string Mods_SignaturePopout_Label_SignedBy => ResourceManager.GetString("Mods_SignaturePopout_Label_SignedBy", resourceCulture);

        internal static string Mods_SignaturePopout_Label_VerifiedWith => ResourceManager.GetString("Mods_SignaturePopout_Label_VerifiedWith", resourceCulture);

        internal static string ModsDev_BrowseBtn => ResourceManager.GetString("ModsDev_BrowseBtn", resourceCulture);

        internal static string ModsDev_CancelBtn => ResourceManager.GetString("ModsDev_CancelBtn", resourceCulture);

        internal static string ModsDev_ConnectBtn => ResourceManager.GetString("ModsDev_ConnectBtn", resourceCulture);

        internal static string ModsDev_ConnectEdge => ResourceManager.GetString("ModsDev_ConnectEdge", resourceCulture);

        internal static string ModsDev_ConnectHelp1 => ResourceManager.GetString("ModsDev_ConnectHelp1", resourceCulture);

        internal static string ModsDev_ConnectHelp2 => ResourceManager.GetString("ModsDev_ConnectHelp2", resourceCulture);

        internal static string ModsDev_ConnectHelp3 => ResourceManager.GetString("ModsDev_ConnectHelp3", resourceCulture);

        internal static string ModsDev_ConnectHelpLabel => ResourceManager.GetString("ModsDev_ConnectHelpLabel", resourceCulture);

        internal static string ModsDev_ConnectLabel => ResourceManager.GetString("ModsDev_ConnectLabel", resourceCulture);

        internal static string ModsDev_DevSrvBtn => ResourceManager.GetString("ModsDev_DevSrvBtn", resourceCulture);

        internal static string ModsDev_DevSrvInstructions => ResourceManager.GetString("ModsDev_DevSrvInstructions", resourceCulture);

        internal static string ModsDev_DisconnectBtn => ResourceManager.GetString("ModsDev_DisconnectBtn", resourceCulture);

        internal static string ModsDev_InitialLabel => ResourceManager.GetString("ModsDev_InitialLabel", resourceCulture);

        internal static string ModsDev_LearnMore => ResourceManager.GetString("ModsDev_LearnMore", resourceCulture);

        internal static string ModsDev_LoadedDevSrvHelp => ResourceManager.GetString("ModsDev_LoadedDevSrvHelp", resourceCulture);

        internal static string ModsDev_LoadedDevSrvLabel => ResourceManager.GetString("ModsDev_LoadedDevSrvLabel", resourceCulture);

        internal static string ModsDev_LoadedHelp => ResourceManager.GetString("ModsDev_LoadedHelp", resourceCulture);

        internal static string ModsDev_LoadedLabel => ResourceManager.GetString("ModsDev_LoadedLabel", resourceCulture);

        internal static string ModsDev_NoMod => ResourceManager.GetString("ModsDev_NoMod", resourceCulture);
    }
}
