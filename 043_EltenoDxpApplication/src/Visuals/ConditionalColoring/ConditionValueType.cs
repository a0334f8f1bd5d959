using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Enumeration of possible conditions that can be used when evaluating a condition coloring rule.
	/// </summary>
	[PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
	public enum ConditionValueType
	{
		/// <summary>
		/// Lowest value found in the context where the rule result will be used.
		/// </summary>
        [ApiVersion("3.1.0")]
		MinValue = 0,
		/// <summary>
		/// Highest value found in the context where the rule result will be used.
		/// </summary>
        [ApiVersion("3.1.0")]
		MaxValue = 1,
		/// <summary>
		/// Average value found in the context where the rule result will be used.
		/// </summary>
        [ApiVersion("3.1.0")]
		AverageValue = 2,
		/// <summary>
		/// Median value found in the context where the rule result will be used.
		/// </summary>
        [ApiVersion("3.1.0")]
		MedianValue = 3,
		/// <summary>
		/// A specified literal value.
		/// </summary>
        [ApiVersion("3.1.0")]
		Literal = 4,
		/// <summary>
		/// A specified percentage value (0-100) represented with a double.
		/// </summary>
        [ApiVersion("3.1.0")]
		Percent = 5,
		/// <summary>
		/// A specified percentile value (0-100) represented with an integer.
		/// </summary>
        [ApiVersion("3.1.0")]
		Percentile = 6,
		/// <summary>
		/// A custom expression. 
		/// </summary>
        [ApiVersion("3.1.0")]
		Expression = 7,
	}
}
