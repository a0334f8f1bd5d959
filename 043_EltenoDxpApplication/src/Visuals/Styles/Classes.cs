namespace Elteno.Dxp.Application.Visuals.Styles
{
    /// <summary>
    /// Class names which are added to elements 
    /// </summary>
    /// <remarks>This list should be somewhat synchronized with the list of client side CSS classes. However, unlike the client side CSS
    /// classes this list is expanded whenever a new component need to style HTML elements.
    /// </remarks>
    internal static class Classes
    {
        #region Constants

        /// <summary>
        /// Prefix shared by the class names below; the constants themselves are stored without it.
        /// </summary>
        public const string CssPrefix = "sfc-";

        // Buttons
        public const string AddButton = "add-button";


        // Filters:
        public const string FilterPanel = "filter-panel";

        // Charts:
        public const string BarChart = "bar-chart";
        /// <summary>
        /// Chart names become CSS class names on the rendered element, so renaming one breaks any
        /// stylesheet rule that matches it.
        /// </summary>
        public const string Mod = "mod";
        public const string KpiChart = "kpi-chart";
        public const string WaterfallChart = "waterfall-chart";
        public const string PieChart = "pie-chart";
        public const string LineChart = "line-chart";
        public const string HtmlTextArea = "text-area";

        // Tables:
        public const string TablePlot = "table";
        /// <summary>
        /// Table kinds get distinct classes so each can be styled apart from the plain table.
        /// </summary>
        public const string CrossTablePlot = "cross-table";
        public const string SummaryTablePlot = "summary-table";
        public const string GraphicalTablePlot = "graphical-table";

        /// <summary>
        /// Applied to a HTML element representing the headers of the first row, the one which contains either the axis labels of
        /// an aggregated cross table visualization or the title of a table visualization.
        /// If this element is present, <see cref="ColumnHeader"/> classes must NOT be applied anywhere.
        /// </summary>
        public const string TopLeftHeaders = "top-left-header";

        /// <summary>
        /// Must not be applied when TopLeftHeaders is present on the first row.
        /// </summary>
        public const string ColumnHeader = "column-header";
        public const string RowHeader = "row-header";
        public const string SubTotal = "sub-total";
        public const string GrandTotalColumn = "grand-total-column";

        /// <summary>
        /// Row and column grand totals use separate classes so either can be styled independently.
        /// </summary>
        public const string GrandTotalRow = "grand-total-row";
        public const string ValueCell = "value-cell";

        public const string ImageTableCell = "image-table-cell";


        // Various:
        public const string BoxPlot = "box-plot";
        public const string HeatMap = "heat-map";
        public const string Treemap = "tree-map";

        public const string CombinationChart = "combination-chart";
        public const string DetailsOnDemand = "details-on-demand";
        public const string DataPanel = "data-panel";
        public const string ScatterPlot = "scatter-plot";
        public const string ScatterPlot3D = "scatter-plot-3d";
        public const string MapChart = "map-chart";
        public const string ParallelCoordinatePlot = "parallel-coordinate-plot";
        public const string TrellisVisualization = "trellis-visualization";


        // Controls:
        public const string ActionControl = "action";
        /// <summary>
        /// Action controls are told apart by rendering: button or image.
        /// </summary>
        public const string ActionButton = "action-button";
        public const string ActionImage = "action-image";

        public const string PropertyControl = "property";
        public const string ListBox = "list-box";
        public const string TextBox = "text-box";
        public const string Slider = "slider";

        // States
        public const string Outer = "outer";

        /// <summary>
        /// Applied to the inner box in the almost invisible box model
        /// </summary>
        public const string Inner = "inner";

        /// <summary>
        /// Applied to the inner box in the dimmed almost invisible box model 
        /// </summary>
        public const string InnerDimmed = "inner-dimmed";

        /// <summary>
        /// Applied to an object representing a drop area.
        /// </summary>
        public const string DropArea = "drop-area";

        // Classes of visual elements on visualization layer
        public const string DropTargetDescription = "drop-target-description";
        /// <summary>
        /// Buttons shown on the visualization layer; each value must stay unique because styles and
        /// scripts select on it.
        /// </summary>
        public const string RefreshButton = "refresh-button";
        public const string CalculatorButton = "calculator-button";
        public const string ErrorButton = "error-button";
        public const string WarningButton = "warning-button";
        public const string InfoButton = "info-button";
        public const string CloseButton = "close-button";
        public const string LegendButton = "legend-button";
        public const string PropertiesButton = "properties-button";
        public const string FeaturesButton = "features-button";
        public const string EditButton = "edit-button";
        public const string WebPlayerEditButton = "web-player-edit-button";
        public const string EditHtmlButton = "edit-html-button";
        public const string MaximizeVisualButton = "maximize-visual-button";
        public const string InsightsForMarkingButton = "insights-for-marking-button";
        public const string ActionHeaderButton = "action-header-button";
        public const string CommentsButton = "comments-button";

        /// <summary>
        /// Axis tray states; the error and needs-attention classes are set per tray item.
        /// </summary>
        public const string AxisTrayWithBinSlider = "axis-tray-with-bin-slider";
        public const string AxisTrayItemNeedsAttention = "axis-tray-item-needs-attention";
        public const string AxisTrayItemError = "axis-tray-item-error";

        public const string Icon = "icon";

        public const string Menu = "menu";

        // Common styles
        public const string Accent3Color = "accent3-color";
        /// <summary>
        /// Color classes name theme roles rather than fixed colors.
        /// </summary>
        public const string PrimaryGrayColor = "primary-gray-color";
        public const string SecondaryGrayColor = "secondary-gray-color";
        /// <summary>
        /// Export sheet text boxes get one class per alignment and per position, so header, footer
        /// and left, center and right boxes style apart.
        /// </summary>
        public const string ExportSheetTextBox = "export-sheet-text-box";
        public const string ExportSheetLeftTextBox = "export-sheet-left-text-box";
        public const string ExportSheetCenterTextBox = "export-sheet-center-text-box";
        public const string ExportSheetRightTextBox = "export-sheet-right-text-box";
        public const string ExportSheetHeading = "export-sheet-heading";
        public const string ExportSheetHeaderTextBox = "export-sheet-header-text-box";
        public const string ExportSheetFooterTextBox = "export-sheet-footer-text-box";

        /// <summary>
        /// Orientation classes let one element style switch between horizontal and vertical
        /// layouts.
        /// </summary>
        public const string Horizontal = "horizontal";
        public const string Vertical = "vertical";
        public const string HighlightRoot = "highlight-root";

        #endregion
    }
}
