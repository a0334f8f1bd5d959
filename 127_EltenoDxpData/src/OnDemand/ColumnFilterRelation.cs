using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.OnDemand
{
	/// <summary>
	/// Definition of all the different types of filters that can be used by an on-demand list box filter connector.
	/// Used by the internal helper method CreateSetMembershipFilterExpression in the InCollectionProcedure class.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal enum ColumnFilterRelation
	{
		/// <summary>
		/// Checks if a value is equal to some value in the set.
		/// </summary>
		SetElement,
		/// <summary>
		/// Checks if a value is less than or equal to the expression corresponding to this filter.
		/// </summary>
		LessThanOrEqualToExpression,
		/// <summary>
		/// Checks if a value is greater than or equal to the expression corresponding to this filter.
		/// </summary>
		GreaterThanOrEqualToExpression,
		/// <summary>
		/// Checks if a value is equal to the expression corresponding to this filter.
		/// </summary>
		SetSingleElement
	}
}
