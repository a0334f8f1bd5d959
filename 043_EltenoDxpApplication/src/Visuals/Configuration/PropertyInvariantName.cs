/*
 * Keys that name each configurable property of a visualization apart from its display text. Each
 * member's EnumMember string equals its name, so the JSON carries names such as "BarLayout" while
 * code compares the enum values.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/PropertyInvariantName", "PropertyInvariantName")]
    [JsonConverter(typeof(StringEnumConverter))]
    enum PropertyInvariantName
    {
        /// <summary>
        /// None is the first member and holds 0, so a never-assigned field, or
        /// default(PropertyInvariantName), reads as None.
        /// </summary>
        [EnumMember(Value = "None")]
        None,
        [EnumMember(Value = "Data")]
        Data,
        [EnumMember(Value = "Axis")]
        Axis,
        /// <summary>
        /// Axis and TimeAxis are distinct keys, 2 and 3, and enum equality never treats one as the
        /// other.
        /// </summary>
        [EnumMember(Value = "TimeAxis")]
        TimeAxis,
        [EnumMember(Value = "CellValue")]
        CellValue,
        [EnumMember(Value = "Hierarchy")]
        Hierarchy,
        [EnumMember(Value = "SectorSizeBy")]
        SectorSizeBy,
        [EnumMember(Value = "MarkerBy")]
        MarkerBy,
        [EnumMember(Value = "LineBy")]
        LineBy,
        [EnumMember(Value = "RotateBy")]
        RotateBy,
        [EnumMember(Value = "DrawingOrder")]
        DrawingOrder,
        [EnumMember(Value = "ColorBy")]
        ColorBy,
        /// <summary>
        /// TrellisBy, Legend and StatisticalMeasures match the TypeScriptDto paths of
        /// TrellisOperations, LegendPosition and SortingOrder.
        /// </summary>
        [EnumMember(Value = "TrellisBy")]
        TrellisBy,
        [EnumMember(Value = "Description")]
        Description,
        [EnumMember(Value = "Legend")]
        Legend,
        [EnumMember(Value = "Marking")]
        Marking,
        [EnumMember(Value = "FrozenColumns")]
        FrozenColumns,
        [EnumMember(Value = "Jittering")]
        Jittering,
        [EnumMember(Value = "Gridlines")]
        Gridlines,
        [EnumMember(Value = "ZoomSliders")]
        ZoomSliders,
        [EnumMember(Value = "ShadowIndication")]
        ShadowIndication,
        [EnumMember(Value = "ShowDistribution")]
        ShowDistribution,
        [EnumMember(Value = "ConfidenceInterval")]
        ConfidenceInterval,
        [EnumMember(Value = "StatisticalMeasures")]
        StatisticalMeasures,
        [EnumMember(Value = "IncludeInBookmark")]
        IncludeInBookmark,
        [EnumMember(Value = "BreakLineEmptyVal")]
        BreakLineEmptyVal,
        /// <summary>
        /// Several keys share their name with the TypeScriptDto path of a value enum:
        /// LineStepByStep with LineByOption, BarLayout with Layout and BarOrientation with
        /// Orientation. Further on, CrossTableScroll matches ScrollBehaviour, Sparkline matches
        /// ScaleOption, WaterfallMode matches WaterfallModeType and Weight matches
        /// VisualizationType.
        /// </summary>
        [EnumMember(Value = "LineStepByStep")]
        LineStepByStep,
        [EnumMember(Value = "BarLayout")]
        BarLayout,
        [EnumMember(Value = "BarOrientation")]
        BarOrientation,
        [EnumMember(Value = "BarWidth")]
        BarWidth,
        [EnumMember(Value = "BoxWidth")]
        BoxWidth,
        [EnumMember(Value = "PieSize")]
        PieSize,
        [EnumMember(Value = "MarkerSize")]
        MarkerSize,
        [EnumMember(Value = "FixedColors")]
        FixedColors,
        [EnumMember(Value = "Transparency")]
        Transparency,
        /// <summary>
        /// ActionControl is 35 by position and matches the TypeScriptDto path of
        /// ActionControlOperation.
        /// </summary>
        [EnumMember(Value = "ActionControl")]
        ActionControl,
        [EnumMember(Value = "TableHeaderHeight")]
        TableHeaderHeight,
        [EnumMember(Value = "ShowCellBorders")]
        ShowCellBorders,
        [EnumMember(Value = "CrossTableScroll")]
        CrossTableScroll,
        [EnumMember(Value = "RowHeight")]
        RowHeight,
        [EnumMember(Value = "TileWidth")]
        TileWidth,
        [EnumMember(Value = "TileBy")]
        TileBy,
        [EnumMember(Value = "ShowScale")]
        ShowScale,
        [EnumMember(Value = "GraphicalTableHeader")]
        GraphicalTableHeader,
        [EnumMember(Value = "LineWidth")]
        LineWidth,
        [EnumMember(Value = "Zoom")]
        Zoom,
        [EnumMember(Value = "RowSpacing")]
        RowSpacing,
        [EnumMember(Value = "IconSize")]
        IconSize,
        [EnumMember(Value = "ShowLayersControl")]
        ShowLayersControl,
        [EnumMember(Value = "InteractionMode")]
        InteractionMode,
        [EnumMember(Value = "IconAlignment")]
        IconAlignment,
        [EnumMember(Value = "Shape")]
        Shape,
        [EnumMember(Value = "Sparkline")]
        Sparkline,
        [EnumMember(Value = "WaterfallMode")]
        WaterfallMode,
        [EnumMember(Value = "ShowSearchField")]
        ShowSearchField,
        [EnumMember(Value = "PolygonBorderColor")]
        PolygonBorderColor,
        [EnumMember(Value = "LineColor")]
        LineColor,
        [EnumMember(Value = "LineConnection")]
        LineConnection,
        [EnumMember(Value = "Weight")]
        Weight,
        [EnumMember(Value = "KpiYAxis")]
        KpiYAxis,
        /// <summary>
        /// Members have no explicit numbers: counting from None at 0, KpiComparativeAxis is 60.
        /// Inserting a member anywhere but the end shifts every later number, although the JSON
        /// strings stay the same.
        /// </summary>
        [EnumMember(Value = "KpiComparativeAxis")]
        KpiComparativeAxis
    }
}
