using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines sorting modes for <see cref="BoxPlot"/>'s.
	/// </summary>
	[PersistenceVersion(2, 10)]
    [ApiVersion("2.0")]
    [Serializable]
	public enum BoxPlotSortMode
	{
		/// <summary>
		/// Box plot's which are sorted in ascending order.
		/// </summary>
        [ApiVersion("2.0")]
        Ascending = 1,
		
        /// <summary>
		/// Box plot's which are sorted in descending order.
		/// </summary>
        [ApiVersion("2.0")]
        Descending = -1
	}
}
