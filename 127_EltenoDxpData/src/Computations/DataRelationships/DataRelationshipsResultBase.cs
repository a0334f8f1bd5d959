/*
 * Contract for one result row: two names, numeric values and integer values, in column order.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.DataRelationships
{
	[DoNotUseOutsideAssembly]
	internal abstract class DataRelationshipsResultBase
	{
		public abstract double?[] GetNumericResults();
		public abstract int?[] GetIntegerResults();
		public abstract string[] GetNames();
	}
}
