using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines the sorting mode for a <see cref="TablePlot"/> column.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public enum TablePlotColumnSortMode
	{
		/// <summary>
		/// Use ascending order when sorting the column.
		/// </summary>
		[ApiVersion("2.0")]
		Ascending,

		/// <summary>
		/// Use descending order when sorting the column.
		/// </summary>
		[ApiVersion("2.0")]
		Descending
	}
}
