using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Specifies the marker class in a <see cref="ScatterPlot"/>.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(8, 0)]
	public enum MarkerClass
	{
		/// <summary>
		/// Use a Simple marker. Simple markers are predefined shapes that can be colored and resized using other plot properties.
		/// </summary>
		[ApiVersion("2.0")]
		Simple,

		/// <summary>
		/// Use a Chart marker.
		/// </summary>
		[ApiVersion("2.0")]
		Chart,

		/// <summary>
		/// Use a Tile marker. Tile markers are split into multiple segments, which in turn can 
		/// be colored by expression.
		/// </summary>
		[ApiVersion("3.3.0")]
		Tile,
	}
}
