/*
 * Group form of a dependent accumulator. Dependencies are listed per argument index, and Bind
 * receives the group accumulators themselves instead of their values.
 */
using Elteno.Dxp.Internal;

using System.Collections.Generic;

namespace Elteno.Dxp.Data.Computations
{
	[DoNotUseOutsideAssembly]
	internal interface IDependentGroupAccumulator : IGroupAccumulator
	{
		IList<string> GetDependencies(int argumentIndex);
		void Bind(int argumentIndex, IGroupAccumulator[] accumulators);
	}
}
