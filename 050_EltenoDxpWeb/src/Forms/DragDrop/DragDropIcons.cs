/*
 * Holds the relative paths of the SVG images shown on drag-and-drop targets, all under one shared
 * folder prefix. Every public member is a const string made from the private IconPath prefix plus
 * a file name. The values are fixed at compile time and copied into the code that references them,
 * so no code runs here and callers only read the constants.
 */
namespace Elteno.Dxp.Web.Forms.DragDrop
{
    internal static class DragDropIcons
    {
        /// <summary>
        /// The prefix ends in a slash so each constant can append a bare file name. For example,
        /// prefix plus "Tag.svg" gives "Images/DropTargets/Tag.svg". Changing the prefix moves
        /// every icon path at once.
        /// </summary>
        private const string IconPath = "Images/DropTargets/";
        public const string AddFilter = IconPath + "AddFilter.svg";
        public const string AllVisNotTab = IconPath + "All-Visualizations-except-the-table.svg";
        public const string BulletGraphAddNew = IconPath + "BulletGraph-AddNew.svg";
        public const string BulletGraphCompMeasureAxis = IconPath + "BulletGraph-Comparative-MeasureAxis.svg";
        public const string BulletGraphMeasureAxis = IconPath + "BulletGraph-MeasureAxis.svg";
        public const string CalcVal = IconPath + "Calculate-ValueAxis.svg";
        public const string CalcValAddNew = IconPath + "Calculate-Value-Add-New.svg";
        public const string ColorBy = IconPath + "ColorBy.svg";
        /// <summary>
        /// This file name, like those behind Horizontal, Vertical and XAxis, holds two numbered
        /// parts joined by "-And--". The constant keeps the full name as written, so the stored
        /// image file must carry exactly this name.
        /// </summary>
        public const string Column = IconPath + "1.Add-Column-And--2.Summary-Table-Column.svg";
        public const string CrossTableCells = IconPath + "CrossTable-Cells.svg";
        public const string HeatMapMeasures = IconPath + "HeatMap-Measures.svg";
        /// <summary>
        /// Unlike HeatMapMeasures, this file name begins with a lowercase "heatMap". The string is
        /// used as written, so where paths are case-sensitive the image name must match it
        /// character for character.
        /// </summary>
        public const string HeatMapMeasuresAdd = IconPath + "heatMap-MeasuresAdd.svg";
        public const string Horizontal = IconPath + "1.CrossTable-Horizontal-And--2.HeatMap-Horizontal.svg";
        public const string Icon = IconPath + "IconAxis.svg";
        public const string IconAddNew = IconPath + "Icon-AddNew.svg";
        public const string KpiAddNewChart = IconPath + "AddNew-KPI-chart.svg";
        public const string KpiChangesColumnOnTile = IconPath + "KPI-Changes-column-On-Tile.svg";
        public const string KpiChartCompVal = IconPath + "KPI-chart-Comparative-Value.svg";
        public const string KpiTimeAxis = IconPath + "KPI-Time-Axis.svg";
        public const string KpiValAxisChangePrimaryVal = IconPath + "KPI-Value-Axis-Change-PrimaryValue.svg";
        public const string LineBy = IconPath + "LineBy.svg";
        public const string MapChartFeatLayerAddNew = IconPath + "MapChart-FeatureLayer-AddNew.svg";
        public const string MapChartMarkerLayerAddNew = IconPath + "MapChart-Marker-LayerAddNew.svg";
        public const string RemoveColumnFromAxis = IconPath + "Remove-Column-From-Axis.svg";
        public const string SectorSize = IconPath + "Sector-Size.svg";
        public const string ShapeBy = IconPath + "ShapeBy.svg";
        public const string SizeBy = IconPath + "SizeBy.svg";
        public const string SparklineAddNew = IconPath + "Sparkline-AddNew.svg";
        public const string SparklineXAxis = IconPath + "Sparkline-XAxis.svg";
        public const string SparklineYAxis = IconPath + "Sparkline-YAxis.svg";
        public const string SummaryTableAddCat = IconPath + "Summary-TableAdd-Category.svg";
        public const string SummaryTableCat = IconPath + "Summary-Table-Categorize.svg";
        public const string TableAddColumn = IconPath + "AddTable-Column.svg";
        public const string Tag = IconPath + "Tag.svg";
        public const string TreemapHierarchy = IconPath + "Treemap-Hierarchy.svg";
        public const string TreemapSize = IconPath + "Treemap-Size.svg";
        public const string TrellisHoriz = IconPath + "Trellis-Horizontal.svg";
        public const string TrellisPannel = IconPath + "Trellis-Pannels.svg";
        public const string TrellisVert = IconPath + "Trellis-Vertical.svg";
        public const string Vertical = IconPath + "1.CrossTable-Vertical-And--2.HeatMap-Vertical.svg";
        public const string XAxis = IconPath + "1.XAxis-And--2.Columns-Parallel-Coordinates.svg";
        public const string XAxis3D = IconPath + "3DXAxis.svg";
        public const string YAxis = IconPath + "YAxis.svg";
        public const string YAxis3D = IconPath + "3DYAxis.svg";
        public const string ZAxis3D = IconPath + "3DZAxis.svg";
    }
}
