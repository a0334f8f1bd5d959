using System;

namespace Elteno.Dxp.Data.Visuals {
	/// <summary>
	/// Well-known data source columns
	/// </summary>
	internal class MapDataSourceColumn {
		/// <summary>
		/// The name of a data column property holding the type ID
		/// </summary>
		public const string MapColumnTypeId = "MapChart.ColumnTypeId";
		/// <summary>
		/// MIME type for geometry content; the Geometry column below is Binary, consistent with
		/// well-known binary geometry bytes.
		/// </summary>
		public const string GeometryContentType = "application/x-wkb";

		/// <summary>
		/// The geometry data source column
		/// </summary>
		public static readonly MapDataSourceColumn Geometry = new MapDataSourceColumn("Geometry", Data.DataType.Binary);

		/// <summary>
		/// The minimum X axis value of the geometry data source column
		/// </summary>
		public static readonly MapDataSourceColumn XMin = new MapDataSourceColumn("XMin", Data.DataType.Real);
		
		/// <summary>
		/// The maximum X axis value of the geometry data source column
		/// </summary>
		public static readonly MapDataSourceColumn XMax = new MapDataSourceColumn("XMax", Data.DataType.Real);
		
		/// <summary>
		/// The minimum Y axis value of the geometry data source column
		/// </summary>
		public static readonly MapDataSourceColumn YMin = new MapDataSourceColumn("YMin", Data.DataType.Real);
		
		/// <summary>
		/// The maximum Y axis value of the geometry data source column
		/// </summary>
		public static readonly MapDataSourceColumn YMax = new MapDataSourceColumn("YMax", Data.DataType.Real);
		
		/// <summary>
		/// The center X axis value of the geometry data source column
		/// </summary>
		public static readonly MapDataSourceColumn XCenter = new MapDataSourceColumn("XCenter", Data.DataType.Real);
		
		/// <summary>
		/// The center Y axis value of the geometry data source column
		/// </summary>
		public static readonly MapDataSourceColumn YCenter = new MapDataSourceColumn("YCenter", Data.DataType.Real);
		
		private readonly string name;
		private readonly DataType dataType;

		/// <summary>
		/// Creates a data source column descriptor.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="dataType">Data type</param>
		public MapDataSourceColumn(string name, DataType dataType) {
			this.name = name;
			this.dataType = dataType;
		}

		/// <summary>
		/// The data type
		/// </summary>
		public DataType DataType {
			get { return dataType; }
		}

		/// <summary>
		/// The name
		/// </summary>
		public string Name {
			get { return name; }
		}

		/// <summary>
		/// Says whether a data column (e.g. in the Columns DXP object) matches this descriptor
		/// </summary>
		/// <param name="column">The data column</param>
		public bool Matches(DataColumn column) {
			// A column matches only if its data type equals this descriptor's and it carries the
			// type ID property; a column with the right property but another data type does not
			// match.
			if (column.DataType == dataType && column.Properties.HasPropertyValue(MapColumnTypeId)) {
				// A property value that is not a string is treated as no match rather than
				// converted.
				string val = column.Properties.GetProperty(MapColumnTypeId) as string;
				if (val == null) return false;

				// Name comparison ignores case, so a property value of "xmin" matches XMin.
				if (string.Equals(name, val, StringComparison.OrdinalIgnoreCase)) return true;
			}
			return false;
		}
	}
}
