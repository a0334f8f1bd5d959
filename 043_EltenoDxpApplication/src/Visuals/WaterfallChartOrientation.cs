using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Orientation of the bars in waterfall chart, vertical or horizontal
	/// </summary>
	[PersistenceVersion(24, 0)]
    [PersistenceCompatibilityTypeAdded(24, 0)]
    [ApiVersion("7.6.0")]
    public enum WaterfallChartOrientation
	{
        /// <summary>
        /// Vertical
        /// </summary>
        [ApiVersion("7.6.0")]
        Vertical = 0,
        /// <summary>
        /// Horizontal
        /// </summary>
        [ApiVersion("7.6.0")]
        Horizontal = 1
	}
}
