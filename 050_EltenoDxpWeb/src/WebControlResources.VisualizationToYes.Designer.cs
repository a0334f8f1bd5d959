namespace Elteno.Dxp.Web {
    internal partial class WebControlResources {
        
        /// <summary>
        ///   Returns the tooltip for the web client URL in the visualization flyout.
        /// </summary>
        internal static string VisualizationFlyout_WebClientUrlTooltip {
            get {
                return ResourceManager.GetString("VisualizationFlyout_WebClientUrlTooltip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for bar chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutBarChartHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutBarChartHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for bar chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutBarChartSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutBarChartSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for box plot flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutBoxPlotHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutBoxPlotHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for box plot flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutBoxPlotSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutBoxPlotSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for combination chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutCombinationChartHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutCombinationChartHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for combination chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutCombinationChartSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutCombinationChartSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for cross table flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutCrossTableHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutCrossTableHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for cross table flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutCrossTableSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutCrossTableSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for graphical table flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutGraphicalTableHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutGraphicalTableHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for graphical table flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutGraphicalTableSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutGraphicalTableSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for heat map flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutHeatMapHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutHeatMapHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for heat map flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutHeatMapSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutHeatMapSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for key performance indicator chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutKpiChartHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutKpiChartHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for key performance indicator chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutKpiChartSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutKpiChartSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for line chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutLineChartHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutLineChartHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for line chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutLineChartSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutLineChartSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for map chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutMapChartHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutMapChartHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for map chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutMapChartSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutMapChartSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for parallel coordinates plot flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutPcpHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutPcpHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for parallel coordinates plot flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutPcpSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutPcpSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for pie chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutPieChartHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutPieChartHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for pie chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutPieChartSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutPieChartSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for 3D scatter plot flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutScatterPlot3DHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutScatterPlot3DHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for 3D scatter plot flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutScatterPlot3DSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutScatterPlot3DSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for scatter plot flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutScatterPlotHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutScatterPlotHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for scatter plot flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutScatterPlotSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutScatterPlotSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for summary table flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutSummaryTableHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutSummaryTableHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for summary table flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutSummaryTableSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutSummaryTableSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for table plot flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutTablePlotHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutTablePlotHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for table plot flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutTablePlotSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutTablePlotSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for text area flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutTextAreaHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutTextAreaHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for text area flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutTextAreaSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutTextAreaSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for treemap flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutTreemapHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutTreemapHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for treemap flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutTreemapSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutTreemapSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the header for waterfall chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutWaterfallChartHeader {
            get {
                return ResourceManager.GetString("VisualizationFlyoutWaterfallChartHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for waterfall chart flyout visualization.
        /// </summary>
        internal static string VisualizationFlyoutWaterfallChartSummary {
            get {
                return ResourceManager.GetString("VisualizationFlyoutWaterfallChartSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the label for configuration radio button in marked items flyout visualization.
        /// </summary>
        internal static string VisualizationMarkedItemsRadioButtonLabel {
            get {
                return ResourceManager.GetString("VisualizationMarkedItemsRadioButtonLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the label for configuration radio button in flyout visualization.
        /// </summary>
        internal static string VisualizationRadioButtonLabel {
            get {
                return ResourceManager.GetString("VisualizationRadioButtonLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the error message when not able to read from local mod file.
        /// </summary>
        internal static string VisualizationsWebViewController_BrowseLocalModFailed {
            get {
                return ResourceManager.GetString("VisualizationsWebViewController_BrowseLocalModFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the string asking user to chose a hierarchy level for sub total bars.
        /// </summary>
        internal static string WaterfallChartPropertiesButton_NoHierarchyLevelChosenForSubTotalBars {
            get {
                return ResourceManager.GetString("WaterfallChartPropertiesButton_NoHierarchyLevelChosenForSubTotalBars", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the string telling the user the description of loading library geocoding file progress.
        /// </summary>
        internal static string WebMapChart_LoadLibraryGeocodingFile_ProgressDescription {
            get {
                return ResourceManager.GetString("WebMapChart_LoadLibraryGeocodingFile_ProgressDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the string telling the user the title of loading library geocoding file progress.
        /// </summary>
        internal static string WebMapChart_LoadLibraryGeocodingFile_ProgressTitle {
            get {
                return ResourceManager.GetString("WebMapChart_LoadLibraryGeocodingFile_ProgressTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the data section header for welcome page.
        /// </summary>
        internal static string WelcomePage_DataSectionHeader {
            get {
                return ResourceManager.GetString("WelcomePage_DataSectionHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the string that provides one data type that is allowed when dragging and dropping expressions.
        /// </summary>
        internal static string WrongExpressionTypeOneTypeAllowed {
            get {
                return ResourceManager.GetString("WrongExpressionTypeOneTypeAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the string Yes.
        /// </summary>
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Returns the text for the Yes button.
        /// </summary>
        internal static string YesButtonText {
            get {
                return ResourceManager.GetString("YesButtonText", resourceCulture);
            }
        }
    }
}
