namespace Elteno.Dxp.Forms.Properties
{
using System.CodeDom.Compiler;
using System.Resources;
using System.Runtime.CompilerServices;

/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
internal partial class Resources
{
    internal static string MainFormInsertNewVisualizationLineChart
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertNewVisualizationLineChart", resourceCulture);
        }
    }

    internal static string MainFormInsertNewVisualizationMapChart
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertNewVisualizationMapChart", resourceCulture);
        }
    }

    internal static string MainFormInsertNewVisualizationParallelCoordinatePlot
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertNewVisualizationParallelCoordinatePlot", resourceCulture);
        }
    }

    internal static string MainFormInsertNewVisualizationPieChart
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertNewVisualizationPieChart", resourceCulture);
        }
    }

    internal static string MainFormInsertNewVisualizationScatterPlot
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertNewVisualizationScatterPlot", resourceCulture);
        }
    }

    internal static string MainFormInsertNewVisualizationScatterPlot3d
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertNewVisualizationScatterPlot3d", resourceCulture);
        }
    }

    internal static string MainFormInsertNewVisualizationSummaryTable
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertNewVisualizationSummaryTable", resourceCulture);
        }
    }

    internal static string MainFormInsertNewVisualizationTable
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertNewVisualizationTable", resourceCulture);
        }
    }

    internal static string MainFormInsertNewVisualizationTextArea
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertNewVisualizationTextArea", resourceCulture);
        }
    }

    internal static string MainFormInsertNewVisualizationTreemap
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertNewVisualizationTreemap", resourceCulture);
        }
    }

    internal static string MainFormInsertNewVisualizationWaterfallChart
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertNewVisualizationWaterfallChart", resourceCulture);
        }
    }

    internal static string MainFormInsertRecommendedVisualization
    {
        get
        {
            return ResourceManager.GetString("MainFormInsertRecommendedVisualization", resourceCulture);
        }
    }

    internal static string MainFormInvert
    {
        get
        {
            return ResourceManager.GetString("MainFormInvert", resourceCulture);
        }
    }

    internal static string MainFormLibrary
    {
        get
        {
            return ResourceManager.GetString("MainFormLibrary", resourceCulture);
        }
    }

    internal static string MainFormLibraryAdministration
    {
        get
        {
            return ResourceManager.GetString("MainFormLibraryAdministration", resourceCulture);
        }
    }

    internal static string MainFormManageDataConnections
    {
        get
        {
            return ResourceManager.GetString("MainFormManageDataConnections", resourceCulture);
        }
    }

    internal static string MainFormMarkFilteredRows
    {
        get
        {
            return ResourceManager.GetString("MainFormMarkFilteredRows", resourceCulture);
        }
    }

    internal static string MainFormNewPage
    {
        get
        {
            return ResourceManager.GetString("MainFormNewPage", resourceCulture);
        }
    }

    internal static string MainFormNewVisualizationMenu
    {
        get
        {
            return ResourceManager.GetString("MainFormNewVisualizationMenu", resourceCulture);
        }
    }

    internal static string MainFormNewWindow
    {
        get
        {
            return ResourceManager.GetString("MainFormNewWindow", resourceCulture);
        }
    }

    internal static string MainFormOpen
    {
        get
        {
            return ResourceManager.GetString("MainFormOpen", resourceCulture);
        }
    }

    internal static string MainFormOpenButton
    {
        get
        {
            return ResourceManager.GetString("MainFormOpenButton", resourceCulture);
        }
    }

    internal static string MainFormOpenFrom
    {
        get
        {
            return ResourceManager.GetString("MainFormOpenFrom", resourceCulture);
        }
    }

    internal static string MainFormOrganizeFilters
    {
        get
        {
            return ResourceManager.GetString("MainFormOrganizeFilters", resourceCulture);
        }
    }

    internal static string MainFormPaste
    {
        get
        {
            return ResourceManager.GetString("MainFormPaste", resourceCulture);
        }
    }

    internal static string MainFormPredictedColumns
    {
        get
        {
            return ResourceManager.GetString("MainFormPredictedColumns", resourceCulture);
        }
    }

    internal static string MainFormRedo
    {
        get
        {
            return ResourceManager.GetString("MainFormRedo", resourceCulture);
        }
    }

    internal static string MainFormRegisterDataFunctions
    {
        get
        {
            return ResourceManager.GetString("MainFormRegisterDataFunctions", resourceCulture);
        }
    }

    internal static string MainFormReloadData
    {
        get
        {
            return ResourceManager.GetString("MainFormReloadData", resourceCulture);
        }
    }

    internal static string MainFormReplaceDataTable
    {
        get
        {
            return ResourceManager.GetString("MainFormReplaceDataTable", resourceCulture);
        }
    }

    internal static string MainFormResetAllFilters
    {
        get
        {
            return ResourceManager.GetString("MainFormResetAllFilters", resourceCulture);
        }
    }

    internal static string MainFormResetAllMarkings
    {
        get
        {
            return ResourceManager.GetString("MainFormResetAllMarkings", resourceCulture);
        }
    }

    internal static string MainFormSave
    {
        get
        {
            return ResourceManager.GetString("MainFormSave", resourceCulture);
        }
    }

    internal static string MainFormSaveAs
    {
        get
        {
            return ResourceManager.GetString("MainFormSaveAs", resourceCulture);
        }
    }

    internal static string MainFormSaveAsFile
    {
        get
        {
            return ResourceManager.GetString("MainFormSaveAsFile", resourceCulture);
        }
    }

    internal static string MainFormSaveAsLibrary
    {
        get
        {
            return ResourceManager.GetString("MainFormSaveAsLibrary", resourceCulture);
        }
    }

    internal static string MainFormSaveCopyAs
    {
        get
        {
            return ResourceManager.GetString("MainFormSaveCopyAs", resourceCulture);
        }
    }

    internal static string MainFormSaveCopyFile
    {
        get
        {
            return ResourceManager.GetString("MainFormSaveCopyFile", resourceCulture);
        }
    }

    internal static string MainFormSaveCopyLibrary
    {
        get
        {
            return ResourceManager.GetString("MainFormSaveCopyLibrary", resourceCulture);
        }
    }

    internal static string MainFormShareMenu
    {
        get
        {
            return ResourceManager.GetString("MainFormShareMenu", resourceCulture);
        }
    }

    internal static string MainFormSupportDiagnostics
    {
        get
        {
            return ResourceManager.GetString("MainFormSupportDiagnostics", resourceCulture);
        }
    }

    internal static string MainFormToolbarConfiguration
    {
        get
        {
            return ResourceManager.GetString("MainFormToolbarConfiguration", resourceCulture);
        }
    }

    internal static string MainFormToolbars
    {
        get
        {
            return ResourceManager.GetString("MainFormToolbars", resourceCulture);
        }
    }

    internal static string MainFormToolbarStandard
    {
        get
        {
            return ResourceManager.GetString("MainFormToolbarStandard", resourceCulture);
        }
    }

    internal static string MainFormToolbarView
    {
        get
        {
            return ResourceManager.GetString("MainFormToolbarView", resourceCulture);
        }
    }

    internal static string MainFormToolbarVisualization
    {
        get
        {
            return ResourceManager.GetString("MainFormToolbarVisualization", resourceCulture);
        }
    }

    internal static string MainFormUndo
    {
        get
        {
            return ResourceManager.GetString("MainFormUndo", resourceCulture);
        }
    }

    internal static string MainFormUnmark
    {
        get
        {
            return ResourceManager.GetString("MainFormUnmark", resourceCulture);
        }
    }

    internal static string MainFormVisualTheme
    {
        get
        {
            return ResourceManager.GetString("MainFormVisualTheme", resourceCulture);
        }
    }

    internal static string MainFormVisualThemeCustom
    {
        get
        {
            return ResourceManager.GetString("MainFormVisualThemeCustom", resourceCulture);
        }
    }

    internal static string MainFormVisualThemeDark
    {
        get
        {
            return ResourceManager.GetString("MainFormVisualThemeDark", resourceCulture);
        }
    }

    internal static string MainFormVisualThemeEdit
    {
        get
        {
            return ResourceManager.GetString("MainFormVisualThemeEdit", resourceCulture);
        }
    }

    internal static string MainFormVisualThemeLight
    {
        get
        {
            return ResourceManager.GetString("MainFormVisualThemeLight", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap Make_local
    {
        get
        {
            object obj = ResourceManager.GetObject("Make_local", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }


    internal static string ManageRelations
    {
        get
        {
            return ResourceManager.GetString("ManageRelations", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MapChart
    {
        get
        {
            object obj = ResourceManager.GetObject("MapChart", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MapChartContextMenuEditLabelPositions
    {
        get
        {
            return ResourceManager.GetString("MapChartContextMenuEditLabelPositions", resourceCulture);
        }
    }

    internal static string MapChartContextMenuQuickAutoZoom
    {
        get
        {
            return ResourceManager.GetString("MapChartContextMenuQuickAutoZoom", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MapChartCopyLocation
    {
        get
        {
            object obj = ResourceManager.GetObject("MapChartCopyLocation", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MapChartDropDownMenuItem_CopyLocationExplanationTooltip
    {
        get
        {
            return ResourceManager.GetString("MapChartDropDownMenuItem_CopyLocationExplanationTooltip", resourceCulture);
        }
    }

    internal static string MapChartDropDownMenuItem_CopyLocationText
    {
        get
        {
            return ResourceManager.GetString("MapChartDropDownMenuItem_CopyLocationText", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MapChartFeatureLayer
    {
        get
        {
            object obj = ResourceManager.GetObject("MapChartFeatureLayer", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MapChartFeatureLayerLabelsFontSettingsName
    {
        get
        {
            return ResourceManager.GetString("MapChartFeatureLayerLabelsFontSettingsName", resourceCulture);
        }
    }

    internal static string MapChartFileIsNotAnImageFile
    {
        get
        {
            return ResourceManager.GetString("MapChartFileIsNotAnImageFile", resourceCulture);
        }
    }

    internal static string MapChartFileNotFound
    {
        get
        {
            return ResourceManager.GetString("MapChartFileNotFound", resourceCulture);
        }
    }

    internal static string MapChartGedsDisclaimer
    {
        get
        {
            return ResourceManager.GetString("MapChartGedsDisclaimer", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MapChartImageLayer
    {
        get
        {
            object obj = ResourceManager.GetObject("MapChartImageLayer", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MapChartImageLayerPositionSettingsInformation
    {
        get
        {
            return ResourceManager.GetString("MapChartImageLayerPositionSettingsInformation", resourceCulture);
        }
    }


    internal static string MapChartImageTooLarge
    {
        get
        {
            return ResourceManager.GetString("MapChartImageTooLarge", resourceCulture);
        }
    }

    internal static string MapChartInvalidFile
    {
        get
        {
            return ResourceManager.GetString("MapChartInvalidFile", resourceCulture);
        }
    }

    internal static string MapChartLayersContextMenu
    {
        get
        {
            return ResourceManager.GetString("MapChartLayersContextMenu", resourceCulture);
        }
    }

    internal static string MapChartLayersPropertyPage_AddCopyMenuItemText
    {
        get
        {
            return ResourceManager.GetString("MapChartLayersPropertyPage_AddCopyMenuItemText", resourceCulture);
        }
    }

    internal static string MapChartLayersPropertyPage_DuplicateMenuItemText
    {
        get
        {
            return ResourceManager.GetString("MapChartLayersPropertyPage_DuplicateMenuItemText", resourceCulture);
        }
    }

    internal static string MapChartLegendPropertyPage_LayerNodeTextFormat
    {
        get
        {
            return ResourceManager.GetString("MapChartLegendPropertyPage_LayerNodeTextFormat", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MapChartMarkerLayer
    {
        get
        {
            object obj = ResourceManager.GetObject("MapChartMarkerLayer", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MapChartMarkerLayerLabelsFontSettingsName
    {
        get
        {
            return ResourceManager.GetString("MapChartMarkerLayerLabelsFontSettingsName", resourceCulture);
        }
    }

    internal static string MapChartOpenImageWithNoProjectionDialogText
    {
        get
        {
            return ResourceManager.GetString("MapChartOpenImageWithNoProjectionDialogText", resourceCulture);
        }
    }

    internal static string MapChartOpenImageWithNoProjectionDialogTitle
    {
        get
        {
            return ResourceManager.GetString("MapChartOpenImageWithNoProjectionDialogTitle", resourceCulture);
        }
    }

    internal static string MapChartSetProjectionProgressDescription
    {
        get
        {
            return ResourceManager.GetString("MapChartSetProjectionProgressDescription", resourceCulture);
        }
    }

    internal static string MapChartSetProjectionProgressTitle
    {
        get
        {
            return ResourceManager.GetString("MapChartSetProjectionProgressTitle", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MapChartStandardLayer
    {
        get
        {
            object obj = ResourceManager.GetObject("MapChartStandardLayer", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MapChartTmsLayer
    {
        get
        {
            object obj = ResourceManager.GetObject("MapChartTmsLayer", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MapChartTrellisGridView_CanTrellisLayerTooltip
    {
        get
        {
            return ResourceManager.GetString("MapChartTrellisGridView_CanTrellisLayerTooltip", resourceCulture);
        }
    }

    internal static string MapChartTrellisGridView_ColumnMatchLink
    {
        get
        {
            return ResourceManager.GetString("MapChartTrellisGridView_ColumnMatchLink", resourceCulture);
        }
    }

    internal static string MapChartTrellisGridView_ColumnMismatchTooltip
    {
        get
        {
            return ResourceManager.GetString("MapChartTrellisGridView_ColumnMismatchTooltip", resourceCulture);
        }
    }

    internal static string MapChartUnauthorizedAccess
    {
        get
        {
            return ResourceManager.GetString("MapChartUnauthorizedAccess", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MapChartWMSLayer
    {
        get
        {
            object obj = ResourceManager.GetObject("MapChartWMSLayer", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MapChartWmsLayerAdd
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerAdd", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerAvailableSublayers
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerAvailableSublayers", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerBackward
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerBackward", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerDisclaimerTextAllowSavingCredentials
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerDisclaimerTextAllowSavingCredentials", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerDisclaimerTextNotAllowSavingCredentials
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerDisclaimerTextNotAllowSavingCredentials", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerForward
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerForward", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerIncorrectUsernameAndPassword
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerIncorrectUsernameAndPassword", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerNoUsernameAndPassword
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerNoUsernameAndPassword", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerPassword
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerPassword", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerRemove
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerRemove", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerRemoveAll
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerRemoveAll", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerSelectedSublayers
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerSelectedSublayers", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerSublayerStyle
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerSublayerStyle", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerUpdate
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerUpdate", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerURL
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerURL", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerUseCredentials
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerUseCredentials", resourceCulture);
        }
    }

    internal static string MapChartWmsLayerUserName
    {
        get
        {
            return ResourceManager.GetString("MapChartWmsLayerUserName", resourceCulture);
        }
    }

    internal static string MapDialogTitle
    {
        get
        {
            return ResourceManager.GetString("MapDialogTitle", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MapImageBackground
    {
        get
        {
            object obj = ResourceManager.GetObject("MapImageBackground", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MapImageExtentBackground
    {
        get
        {
            object obj = ResourceManager.GetObject("MapImageExtentBackground", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MapLayerPositionPropertyPageUpdateGeocodingTablesMissingColumnMetaData
    {
        get
        {
            return ResourceManager.GetString("MapLayerPositionPropertyPageUpdateGeocodingTablesMissingColumnMetaData", resourceCulture);
        }
    }

    internal static string MapScaleFontSettingsName
    {
        get
        {
            return ResourceManager.GetString("MapScaleFontSettingsName", resourceCulture);
        }
    }

    internal static string MapServicePropertyPageTitle
    {
        get
        {
            return ResourceManager.GetString("MapServicePropertyPageTitle", resourceCulture);
        }
    }

    internal static string MapTrellisHeaderFontSettingsName
    {
        get
        {
            return ResourceManager.GetString("MapTrellisHeaderFontSettingsName", resourceCulture);
        }
    }


    internal static string MarkerByPropertyPageTitle
    {
        get
        {
            return ResourceManager.GetString("MarkerByPropertyPageTitle", resourceCulture);
        }
    }

    internal static string MarkerLabelsFontSettingsName
    {
        get
        {
            return ResourceManager.GetString("MarkerLabelsFontSettingsName", resourceCulture);
        }
    }

    internal static string MarkerRotationPropertyPageTitle
    {
        get
        {
            return ResourceManager.GetString("MarkerRotationPropertyPageTitle", resourceCulture);
        }
    }

    internal static string MarkersGroupByLabel
    {
        get
        {
            return ResourceManager.GetString("MarkersGroupByLabel", resourceCulture);
        }
    }

    internal static string MarkingDialogTitleAdd
    {
        get
        {
            return ResourceManager.GetString("MarkingDialogTitleAdd", resourceCulture);
        }
    }

    internal static string MarkingDialogTitleEditFormat
    {
        get
        {
            return ResourceManager.GetString("MarkingDialogTitleEditFormat", resourceCulture);
        }
    }

    internal static string MarkingTrayControlContextNewMarking
    {
        get
        {
            return ResourceManager.GetString("MarkingTrayControlContextNewMarking", resourceCulture);
        }
    }

    internal static string MarkRowsWithoutTags
    {
        get
        {
            return ResourceManager.GetString("MarkRowsWithoutTags", resourceCulture);
        }
    }

    internal static string MarkTaggedRowsInVisualization
    {
        get
        {
            return ResourceManager.GetString("MarkTaggedRowsInVisualization", resourceCulture);
        }
    }

    internal static string MasterDetailsDialogAddScheme
    {
        get
        {
            return ResourceManager.GetString("MasterDetailsDialogAddScheme", resourceCulture);
        }
    }

    internal static string MasterDetailsDialogEditScheme
    {
        get
        {
            return ResourceManager.GetString("MasterDetailsDialogEditScheme", resourceCulture);
        }
    }

    internal static string MatchColumnsDialog_Title
    {
        get
        {
            return ResourceManager.GetString("MatchColumnsDialog_Title", resourceCulture);
        }
    }

    internal static string MatchingAlreadyExist
    {
        get
        {
            return ResourceManager.GetString("MatchingAlreadyExist", resourceCulture);
        }
    }

    internal static string MatchingExpressionListConfigureButton
    {
        get
        {
            return ResourceManager.GetString("MatchingExpressionListConfigureButton", resourceCulture);
        }
    }

    internal static string MatchingExpressionListSelectMatchButton
    {
        get
        {
            return ResourceManager.GetString("MatchingExpressionListSelectMatchButton", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap Maximize
    {
        get
        {
            object obj = ResourceManager.GetObject("Maximize", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MaximizeVisualization
    {
        get
        {
            return ResourceManager.GetString("MaximizeVisualization", resourceCulture);
        }
    }

    internal static string MaximizeVisualizationRestore
    {
        get
        {
            return ResourceManager.GetString("MaximizeVisualizationRestore", resourceCulture);
        }
    }

    internal static string MeasureAxisTitlePrintFontSettingsName
    {
        get
        {
            return ResourceManager.GetString("MeasureAxisTitlePrintFontSettingsName", resourceCulture);
        }
    }

    internal static string MeasuresPropertyDialogTitle
    {
        get
        {
            return ResourceManager.GetString("MeasuresPropertyDialogTitle", resourceCulture);
        }
    }

    internal static string MenuPathSeparator
    {
        get
        {
            return ResourceManager.GetString("MenuPathSeparator", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MenuStripBackground
    {
        get
        {
            object obj = ResourceManager.GetObject("MenuStripBackground", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MiniatureVisualizationGenerapPropertyPageShowTitleLabel
    {
        get
        {
            return ResourceManager.GetString("MiniatureVisualizationGenerapPropertyPageShowTitleLabel", resourceCulture);
        }
    }

    internal static string MiniatureVisualizationGenerapPropertyPageTitleLabel
    {
        get
        {
            return ResourceManager.GetString("MiniatureVisualizationGenerapPropertyPageTitleLabel", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap Minus
    {
        get
        {
            object obj = ResourceManager.GetObject("Minus", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MissingFileDialog_BrowseAllFiles
    {
        get
        {
            return ResourceManager.GetString("MissingFileDialog_BrowseAllFiles", resourceCulture);
        }
    }

    internal static string MissingFileDialog_BrowseDialogTitle
    {
        get
        {
            return ResourceManager.GetString("MissingFileDialog_BrowseDialogTitle", resourceCulture);
        }
    }

    internal static string MissingFileDialog_SkipDataTable
    {
        get
        {
            return ResourceManager.GetString("MissingFileDialog_SkipDataTable", resourceCulture);
        }
    }

    internal static string MissingFileDialog_UseCachedData
    {
        get
        {
            return ResourceManager.GetString("MissingFileDialog_UseCachedData", resourceCulture);
        }
    }

    internal static string MissingFileSearchDialog_SearchCompleted
    {
        get
        {
            return ResourceManager.GetString("MissingFileSearchDialog_SearchCompleted", resourceCulture);
        }
    }

    internal static string MissingFileSearchDialog_Searching
    {
        get
        {
            return ResourceManager.GetString("MissingFileSearchDialog_Searching", resourceCulture);
        }
    }

    internal static string MissingLibrarySourceSkipDataTable
    {
        get
        {
            return ResourceManager.GetString("MissingLibrarySourceSkipDataTable", resourceCulture);
        }
    }

    internal static string MissingLibrarySourceUseCachedData
    {
        get
        {
            return ResourceManager.GetString("MissingLibrarySourceUseCachedData", resourceCulture);
        }
    }

    internal static string ModAxis_PropertyPageUniqueNameWrapper
    {
        get
        {
            return ResourceManager.GetString("ModAxis_PropertyPageUniqueNameWrapper", resourceCulture);
        }
    }

    internal static string ModelCommentForm_NoCommentFound
    {
        get
        {
            return ResourceManager.GetString("ModelCommentForm_NoCommentFound", resourceCulture);
        }
    }

    internal static string ModifyPermissionsHeader
    {
        get
        {
            return ResourceManager.GetString("ModifyPermissionsHeader", resourceCulture);
        }
    }

    internal static string ModManifestOpenDialogFilter
    {
        get
        {
            return ResourceManager.GetString("ModManifestOpenDialogFilter", resourceCulture);
        }
    }

    internal static string ModsFileDialogFilter
    {
        get
        {
            return ResourceManager.GetString("ModsFileDialogFilter", resourceCulture);
        }
    }

    internal static string ModsPinnedClipboardConfirmation
    {
        get
        {
            return ResourceManager.GetString("ModsPinnedClipboardConfirmation", resourceCulture);
        }
    }

    internal static string MoveNavToTop
    {
        get
        {
            return ResourceManager.GetString("MoveNavToTop", resourceCulture);
        }
    }

    internal static string MoveStatusToTop
    {
        get
        {
            return ResourceManager.GetString("MoveStatusToTop", resourceCulture);
        }
    }

    internal static string MruFileOpenTooltip
    {
        get
        {
            return ResourceManager.GetString("MruFileOpenTooltip", resourceCulture);
        }
    }

    internal static string MruLibraryOpenTooltip
    {
        get
        {
            return ResourceManager.GetString("MruLibraryOpenTooltip", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap MultipleScales
    {
        get
        {
            object obj = ResourceManager.GetObject("MultipleScales", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string MultipleTablesCantBeMatched
    {
        get
        {
            return ResourceManager.GetString("MultipleTablesCantBeMatched", resourceCulture);
        }
    }

    internal static string NameColumn
    {
        get
        {
            return ResourceManager.GetString("NameColumn", resourceCulture);
        }
    }

    internal static string NameIsNotUnique
    {
        get
        {
            return ResourceManager.GetString("NameIsNotUnique", resourceCulture);
        }
    }

    internal static string NameRow
    {
        get
        {
            return ResourceManager.GetString("NameRow", resourceCulture);
        }
    }

    internal static string NameRowCaption
    {
        get
        {
            return ResourceManager.GetString("NameRowCaption", resourceCulture);
        }
    }

    internal static string NameSymbolSetErrorMessage
    {
        get
        {
            return ResourceManager.GetString("NameSymbolSetErrorMessage", resourceCulture);
        }
    }

    internal static string NcfeCreateCaption
    {
        get
        {
            return ResourceManager.GetString("NcfeCreateCaption", resourceCulture);
        }
    }

    internal static string NcfeEditCaption
    {
        get
        {
            return ResourceManager.GetString("NcfeEditCaption", resourceCulture);
        }
    }

    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap Nest
    {
        get
        {
            object obj = ResourceManager.GetObject("Nest", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string NestedPropertyPageTitleFormat
    {
        get
        {
            return ResourceManager.GetString("NestedPropertyPageTitleFormat", resourceCulture);
        }
    }

    internal static string NewBookmarkFolderName
    {
        get
        {
            return ResourceManager.GetString("NewBookmarkFolderName", resourceCulture);
        }
    }

    internal static string NewCustomVisual
    {
        get
        {
            return ResourceManager.GetString("NewCustomVisual", resourceCulture);
        }
    }

    internal static string NewFilterNameValidationText
    {
        get
        {
            return ResourceManager.GetString("NewFilterNameValidationText", resourceCulture);
        }
    }

    internal static string NewFolderName
    {
        get
        {
            return ResourceManager.GetString("NewFolderName", resourceCulture);
        }
    }

    internal static string NewFolderWithNumber
    {
        get
        {
            return ResourceManager.GetString("NewFolderWithNumber", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap NewFunction
    {
        get
        {
            object obj = ResourceManager.GetObject("NewFunction", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string NewGroupExistsText
    {
        get
        {
            return ResourceManager.GetString("NewGroupExistsText", resourceCulture);
        }
    }

    internal static string NewGroupValidationText
    {
        get
        {
            return ResourceManager.GetString("NewGroupValidationText", resourceCulture);
        }
    }

    internal static string NewParameterDialog_Title
    {
        get
        {
            return ResourceManager.GetString("NewParameterDialog_Title", resourceCulture);
        }
    }

    internal static string NewPropertyTitle
    {
        get
        {
            return ResourceManager.GetString("NewPropertyTitle", resourceCulture);
        }
    }

    internal static string NewResultColumnDialog_Title
    {
        get
        {
            return ResourceManager.GetString("NewResultColumnDialog_Title", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap NewWindow
    {
        get
        {
            object obj = ResourceManager.GetObject("NewWindow", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string No
    {
        get
        {
            return ResourceManager.GetString("No", resourceCulture);
        }
    }

    internal static string NoChangedElements
    {
        get
        {
            return ResourceManager.GetString("NoChangedElements", resourceCulture);
        }
    }


    /// <summary>
    ///   Looks up a localized resource of type System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap NoIcon
    {
        get
        {
            object obj = ResourceManager.GetObject("NoIcon", resourceCulture);
            return ((global::System.Drawing.Bitmap)(obj));
        }
    }

    internal static string NoImplicitCast
    {
        get
        {
            return ResourceManager.GetString("NoImplicitCast", resourceCulture);
        }
    }

    internal static string NoMatchInDataTable
    {
        get
        {
            return ResourceManager.GetString("NoMatchInDataTable", resourceCulture);
        }
    }

    internal static string NoneItemForProcedureElementPrompting
    {
        get
        {
            return ResourceManager.GetString("NoneItemForProcedureElementPrompting", resourceCulture);
        }
    }

    internal static string NoneString
    {
        get
        {
            return ResourceManager.GetString("NoneString", resourceCulture);
        }
    }

    internal static string Normalization_ColumnName_Add_Word_Before_Name
    {
        get
        {
            return ResourceManager.GetString("Normalization_ColumnName_Add_Word_Before_Name", resourceCulture);
        }
    }

    internal static string Normalization_ColumnName_Keep_Old_Name
    {
        get
        {
            return ResourceManager.GetString("Normalization_ColumnName_Keep_Old_Name", resourceCulture);
        }
    }

    internal static string Normalization_ColumnName_Use_Expression
    {
        get
        {
            return ResourceManager.GetString("Normalization_ColumnName_Use_Expression", resourceCulture);
        }
    }

    internal static string Normalization_Percentage_ParseError
    {
        get
        {
            return ResourceManager.GetString("Normalization_Percentage_ParseError", resourceCulture);
        }
    }

    internal static string Normalization_Word
    {
        get
        {
            return ResourceManager.GetString("Normalization_Word", resourceCulture);
        }
    }

    internal static string NoTableInformation
    {
        get
        {
            return ResourceManager.GetString("NoTableInformation", resourceCulture);
        }
    }

    internal static string NotApplicable
    {
        get
        {
            return ResourceManager.GetString("NotApplicable", resourceCulture);
        }
    }

    internal static string NotificationButtonEdit
    {
        get
        {
            return ResourceManager.GetString("NotificationButtonEdit", resourceCulture);
        }
    }
  }
}
