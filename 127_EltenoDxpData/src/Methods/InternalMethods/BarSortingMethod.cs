/*
 * Declares a non-row-based internal method "_InternalBarSorting" that takes Real, String and
 * Integer columns and returns Integer. Its query operator name is its registered name.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Methods.InternalMethods
{
	[DoNotUseOutsideAssembly]
	internal class BarSortingMethod : NcfeMethodBase
	{
		public BarSortingMethod()
			: base("_InternalBarSorting", DataType.Integer, CalculationType.Columns(DataType.Real, DataType.String, DataType.Integer))
		{
		}

		public override bool RowBased => false;
		internal override string QueryOperatorName => Name;
	}
}
