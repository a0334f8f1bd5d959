/*
 * Builds a fixed lookup from internal axis keys to localized display names taken from the
 * resources. Callers may pass pairs that replace or extend those defaults. The result cannot
 * change after construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
    internal class AxisNameMap
    {
        /// <summary>
        /// Wraps the dictionary built in the constructor, so its contents stay fixed for the life
        /// of the instance.
        /// </summary>
        private readonly ReadOnlyDictionary<string, string> nameMap;

        public AxisNameMap(IEnumerable<KeyValuePair<string, string>> overrides = null)
        {
            // The defaults are filled first so that the override loop below can replace any of
            // them.
            var map = new Dictionary<string, string>();
            map["X"] = Resources.DisplayName_X;
            map["Y"] = Resources.DisplayName_Y;
            map["Z"] = Resources.DisplayName_Z;
            map["Color"] = Resources.DisplayName_Color;
            map["Size"] = Resources.DisplayName_Size;
            map["Columns"] = Resources.DisplayName_Columns;
            map["Rows"] = Resources.DisplayName_Rows;
            map["Panels"] = Resources.DisplayName_Panels;
            map["DrawingOrder"] = Resources.DisplayName_DrawingOrder;
            map["Order"] = Resources.DisplayName_Order;
            map["Line"] = Resources.DisplayName_Line;
            map["Marker"] = Resources.DisplayName_Marker;
            map["SectorSize"] = Resources.DisplayName_SectorSize;
            map["Series"] = Resources.DisplayName_Series;
            map["Shape"] = Resources.DisplayName_Shape;
            map["Value"] = Resources.DisplayName_Value;
            map["Identifier"] = Resources.DisplayName_Identifier;
            map["Icon"] = Resources.DisplayName_Icon;
            map["Hierarchy"] = Resources.DisplayName_Hierarchy;
            map["Geometry"] = Resources.DisplayName_Geometry;
            map["Pages"] = Resources.DisplayName_Pages;
            map["CategoryAxis"] = Resources.DisplayName_CategoryAxis;
            map["Comparative"] = Resources.DisplayName_ComparativeAxis;
            map["Tile"] = Resources.DisplayName_TileAxis;
            map["Rotation"] = Resources.DisplayName_MarkerRotation;
            map["SectorColor"] = Resources.DisplayName_SectorColor;
            // Both "ColorAxis" and "Color" map to the same resource text.
            map["ColorAxis"] = Resources.DisplayName_Color;

            if (overrides != null)
            {
                foreach (var kvp in overrides)
                {
                    // The indexer adds new keys and overwrites existing ones, so a duplicate key
                    // in the overrides keeps its last value. A null key throws
                    // ArgumentNullException.
                    map[kvp.Key] = kvp.Value;
                }
            }

            this.nameMap = new ReadOnlyDictionary<string, string>(map);
        }

        /// <summary>
        /// Returned as IDictionary, so Add or Remove calls compile but throw NotSupportedException
        /// at run time.
        /// </summary>
        public IDictionary<string, string> Map
        {
            get
            {
                return this.nameMap;
            }
        }
    }
}
