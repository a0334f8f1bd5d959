using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines different modes for showing details
	/// </summary>
	[PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    public enum DetailsDisplayMode
	{
		/// <summary>
		/// Uses the names of the different values.
		/// </summary>
		[ApiVersion("2.0")]
        PropertyNames = 0,

		/// <summary>
		/// Uses the names of the columns that are displayed on the axes.
		/// </summary>
		[ApiVersion("2.0")]
        ColumnNames = 1
	}
}
