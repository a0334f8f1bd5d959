/*
 * Immutable holder for a raster's geographic bounds, given as west, south, east and north edge
 * values, plus the Proj4 definition and CRS code that describe their coordinate system. Every
 * value is set once in the constructor and never changes.
 */
namespace Elteno.Dxp.Application.Visuals.MapComponents.GeoTiff
{
	/// <summary>
	/// Geotiff extent data.
	/// </summary>
	internal class GeoTiffExtentData
	{
		public GeoTiffExtentData(double west, double south, double east, double north, string proj4Definition,
			string crsCode)
		{
			this.West = west;
			this.South = south;
			this.East = east;
			this.North = north;
			this.Proj4Definition = proj4Definition;
			this.CrsCode = crsCode;
		}

		#region Properties
		public double West { get; }
		public double South { get; }
		public double East { get; }
		public double North { get; }
		public string Proj4Definition { get; }
		public string CrsCode { get; }
		#endregion
	}
}
