using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A value which represents the possible chart types inside a combination chart.
	/// </summary>
	[PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
    public enum CombinationChartSeriesType
	{
		/// <summary>
		/// A value which represents the chart type bar chart.
		/// </summary>
		[ApiVersion("3.1.0")]
        Bar = 0,

		/// <summary>
		/// A value which represents the chart type line chart.
		/// </summary>
        [ApiVersion("3.1.0")]
        Line = 1
	}
}
