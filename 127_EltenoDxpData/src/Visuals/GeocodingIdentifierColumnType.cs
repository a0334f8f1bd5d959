/*
 * Describes a kind of geocoding identifier column by name, a numeric hierarchy level and a data
 * type, with three predefined String kinds. Continent uses level 100, while Country and
 * Iso31661Alpha2 share level 200.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Visuals
{
    [DoNotUseOutsideAssembly]
    internal class GeocodingIdentifierColumnType
    {

        /// <summary>
        /// Iso31661Alpha2 and Country share the same level, so the level alone cannot tell them
        /// apart.
        /// </summary>
        public static readonly GeocodingIdentifierColumnType Iso31661Alpha2 = new GeocodingIdentifierColumnType("Iso31661Alpha2", CountryHierarchyLevel, DataType.String);
        public static readonly GeocodingIdentifierColumnType Continent = new GeocodingIdentifierColumnType("Continent", ContinentHierarchyLevel, DataType.String);
        public static readonly GeocodingIdentifierColumnType Country = new GeocodingIdentifierColumnType("Country", CountryHierarchyLevel, DataType.String);

        private string name;
        private int hierarchyLevel;
        private DataType dataType;

        /// <summary>
        /// The constants are compile-time values, so the static fields above can use them even
        /// though they are declared later.
        /// </summary>
        private const int ContinentHierarchyLevel = 100;
        private const int CountryHierarchyLevel = 200;

        public GeocodingIdentifierColumnType(string name, int hierarchyLevel, DataType dataType)
        {
            this.name = name;
            this.hierarchyLevel = hierarchyLevel;
            this.dataType = dataType;
        }

        public DataType DataType => dataType;
        /// <summary>
        /// A fixed key string exposed for callers; nothing in this class reads it.
        /// </summary>
        public const string GeocodingIdentifierType = "Geocoding.IdentifierType";

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public int HierarchyLevel
        {
            get { return hierarchyLevel; }
        }
    }
}
