using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines the orientation, vertical or horizontal, of the axis in a 
	/// <see cref="BarChart"/>.
	/// </summary>
	[PersistenceVersion(8, 0)]
    [ApiVersion("3.3.0")]
    public enum BarChartOrientation
	{
		/// <summary>
		/// Vertical orientation, the X axis' label are shown at an angle and the length of the bars 
		/// are determined by the Y axis.
		/// </summary>
        [ApiVersion("3.3.0")]
        Vertical = 0,

		/// <summary>
		/// Horizontal orientation, the Y axis' labels are horizontal and the length of the bars is 
		/// determined by the X axis.
		/// </summary>
        [ApiVersion("3.3.0")]
        Horizontal = 1,
	}
}
