using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines which mode an axis is being displayed in (continous or categorical).
	/// </summary>
	[PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    public enum AxisMode
	{
		/// <summary>
		/// If an axis is set to Categorical it means that the axis will be divided into categories where each
		/// grid line represent a category. If the underlying axis expression is an expression that 
		/// evaluates as a continous expression it will be made discrete which means that the range will be 
		/// divided into pieces and each grid will represent one of the pieces.
		/// </summary>
        [ApiVersion("2.0")]
        Categorical = 0,
		
        /// <summary>
		/// If an axis is set to continuous it will expand to twice the distance between grid lines, that is
		/// marks will not in general be centered on the grid lines.
		/// </summary>
        [ApiVersion("2.0")]
        Continuous = 1,

		/// <summary>
		/// The axis has no expression, so it is neither categorical nor continuous.
		/// </summary>
		Empty = 2
	}
}
