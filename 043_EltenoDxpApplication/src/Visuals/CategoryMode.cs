using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defined the possible ways to show categories for a categorical axis.
	/// </summary>
	[PersistenceVersion(8, 0)]
    [ApiVersion("3.3.0")]
    public enum CategoryMode
	{
		/// <summary>
		/// Specifies that all categories are to be shown. In other words, all rows in the
		/// table will be used.
		/// </summary>
        [ApiVersion("3.3.0")]
        ShowAll = 0,

		/// <summary>
		/// Specifies that only the categories corresponding to filtered rows, i.e. those 
		/// rows that have passed all filters, should be shown.
		/// </summary>
        [ApiVersion("3.3.0")]
        ShowFiltered = 1,

		/// <summary>
		/// Specifies that only those categories that have corresponding rows in the current
		/// range should be displayed.
		/// </summary>
        [ApiVersion("3.3.0")]
        ShowFilteredRange = 2,
	}
}
