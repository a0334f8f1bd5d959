/*
 * Comparison operators for rule conditions; their values follow declaration order, from Less = 0
 * to GreaterOrEqual = 5.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Enumeration of operators used in comparison boolean expressions.
	/// </summary>
	[PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
	public enum RuleComparisonOperator
	{
        /// <summary>
        /// Inserting or reordering members shifts every later number, so new operators belong at
        /// the end.
        /// </summary>
        [ApiVersion("3.1.0")]
		Less,
        [ApiVersion("3.1.0")]
		LessOrEqual,
        [ApiVersion("3.1.0")]
		Equal,
        [ApiVersion("3.1.0")]
		NotEqual,
        [ApiVersion("3.1.0")]
		Greater,
        [ApiVersion("3.1.0")]
		GreaterOrEqual
    }
}
