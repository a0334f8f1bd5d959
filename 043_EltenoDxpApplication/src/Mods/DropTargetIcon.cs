/*
 * Maps each predefined drop-target kind to the relative path of its SVG icon. GetPath is the only
 * way in and does a plain dictionary lookup. The table is built once, when the class is first
 * used, and nothing here changes it afterwards.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Mods
{
    internal static class DropTargetIcon
    {
        /// <summary>
        /// Throws KeyNotFoundException for a value with no entry. All 25 enum members are mapped,
        /// so this happens only for a value cast from an int outside 0 to 24.
        /// </summary>
        public static string GetPath(Predefined icon) => map[icon];

        /// <summary>
        /// The collection initializer calls Add for each pair, so a key listed twice would throw
        /// while the type initializes. Every later use of the class would then fail with a
        /// TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<Predefined, string> map = new Dictionary<Predefined, string>
        {
            { Predefined.XAxis,                 "Images/DropTargets/1.XAxis-And--2.Columns-Parallel-Coordinates.svg" },
            { Predefined.YAxis,                 "Images/DropTargets/YAxis.svg" },
            { Predefined.XAxis3D,               "Images/DropTargets/3DXAxis.svg" },
            { Predefined.YAxis3D,               "Images/DropTargets/3DYAxis.svg" },
            { Predefined.ZAxis3D,               "Images/DropTargets/3DZAxis.svg" },
            { Predefined.SectorSize,            "Images/DropTargets/Sector-Size.svg" },
            { Predefined.MarkerSize,            "Images/DropTargets/SizeBy.svg" },
            { Predefined.Size,                  "Images/DropTargets/Treemap-Size.svg" },
            { Predefined.Color,                 "Images/DropTargets/ColorBy.svg" },
            { Predefined.Shape,                 "Images/DropTargets/ShapeBy.svg" },
            { Predefined.Line,                  "Images/DropTargets/LineBy.svg" },
            { Predefined.TrellisPanels,         "Images/DropTargets/Trellis-Pannels.svg" },
            { Predefined.TrellisHorizontally,   "Images/DropTargets/Trellis-Horizontal.svg" },
            { Predefined.TrellisVertically,     "Images/DropTargets/Trellis-Vertical.svg" },
            { Predefined.Column,                "Images/DropTargets/1.Add-Column-And--2.Summary-Table-Column.svg" },
            { Predefined.ColumnAxis,            "Images/DropTargets/1.CrossTable-Horizontal-And--2.HeatMap-Horizontal.svg" },
            { Predefined.RowAxis,               "Images/DropTargets/1.CrossTable-Vertical-And--2.HeatMap-Vertical.svg" },
            { Predefined.CellValues,            "Images/DropTargets/HeatMap-Measures.svg" },
            { Predefined.CellValuesSum,         "Images/DropTargets/CrossTable-Cells.svg" },
            { Predefined.Icon,                  "Images/DropTargets/IconAxis.svg" },
            { Predefined.Tile,                  "Images/DropTargets/KPI-Changes-column-On-Tile.svg" },
            { Predefined.Hierarchy,             "Images/DropTargets/Treemap-Hierarchy.svg" },
            { Predefined.Time,                  "Images/DropTargets/KPI-Time-Axis.svg" },
            { Predefined.Compare,               "Images/DropTargets/KPI-chart-Comparative-Value.svg" },
            { Predefined.TableCategories,       "Images/DropTargets/Summary-Table-Categorize.svg" },
        };

        /// <summary>
        /// A new member here needs a matching entry in map, or GetPath throws for it.
        /// </summary>
        public enum Predefined
        {
            /// <summary>
            /// Members take default values, from XAxis at 0 up to TableCategories at 24; lookups go
            /// by key, so reordering members changes no path.
            /// </summary>
            XAxis,
            YAxis,
            XAxis3D,
            YAxis3D,
            ZAxis3D,
            SectorSize,
            MarkerSize,
            Size,
            Color,
            Shape,
            Line,
            TrellisPanels,
            TrellisHorizontally,
            TrellisVertically,
            Column,
            ColumnAxis,
            RowAxis,
            CellValues,
            CellValuesSum,
            Icon,
            Tile,
            Hierarchy,
            Time,
            Compare,
            TableCategories,
        }
    }
}
