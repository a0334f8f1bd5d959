using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// The context a tool gets when it is started from a map chart's context menu: the map
	/// coordinates of the point that was right-clicked.
	/// </summary>
	public sealed class MapChartCoordinatesContext
	{
		/// <summary>
		/// Creates the context for the given map coordinates (X is longitude, Y is latitude).
		/// </summary>
		public MapChartCoordinatesContext(PointF coordinates)
		{
			Coordinates = coordinates;
		}

		/// <summary>
		/// The map coordinates of the clicked point.
		/// </summary>
		public PointF Coordinates { get; }
	}
}
