/*
 * Declares the row-based internal method "_InternalBigOr". It takes two Boolean arguments plus any
 * number of further Boolean arguments and returns Boolean.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Methods.InternalMethods
{
	[DoNotUseOutsideAssembly]
	internal class BigOrMethod: NcfeMethodBase
	{
		public BigOrMethod()
			:base("_InternalBigOr", DataType.Boolean, new ImmutableList<CalculationType>(DataType.Boolean.CalculationType, DataType.Boolean.CalculationType, DataType.Boolean.MultipleArgumentsCalculationType))
		{
		}

		public override bool RowBased => true;
		/// <summary>
		/// The query operator name differs from the registered name "_InternalBigOr".
		/// </summary>
		internal override string QueryOperatorName => "$BigOr";
	}
}
