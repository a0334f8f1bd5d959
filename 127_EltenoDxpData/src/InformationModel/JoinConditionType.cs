using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// This is an internal class
	/// </summary>
	internal enum JoinConditionType
	{
		/// <summary>
		/// FreehandJoin is a join whose condition is not one of the three standard kinds.
		/// </summary>
		InnerJoin,
		LeftOuterJoin,
		RightOuterJoin,
		FreehandJoin,
		/// <summary>A join without a condition: every row of one table with every row of the other.</summary>
		CrossJoin
	}
}
