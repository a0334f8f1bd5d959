using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Determines how the keys of the Trellis (i.e. the indicators) are sorted.
	/// </summary>
	[PersistenceVersion(27, 0)]
	[EnumVersionMap(27, 0, "BestFirst", KpiSortMode.HighestFirst)]
	[EnumVersionMap(27, 0, "WorstFirst", KpiSortMode.LowestFirst)]
  [PersistenceCompatibilityTypeAdded(25, 0)]
  [ApiVersion("7.8.0")]
	public enum KpiSortMode
  {
    /// <summary>
    /// No sorting.
    /// </summary>
    [ApiVersion("7.8.0")]
		None,

    /// <summary>
    /// Ascending based on the indicator names.
    /// </summary>
    [ApiVersion("7.8.0")]
		Alphabetical,

    /// <summary>
    /// Descending based on the indicator names.
    /// </summary>
    [ApiVersion("7.8.0")]
		ReverseAlphabetical,

    /// <summary>
    /// The indicators will be sorted with the highest value first, based on the current values of Y1.
    /// </summary>
    [ApiVersion("7.8.0")]
		HighestFirst,

    /// <summary>
    /// The indicators will be sorted with the lowest value first, based on the current values of Y1.
    /// </summary>
    [ApiVersion("7.8.0")]
		LowestFirst
	}
}
