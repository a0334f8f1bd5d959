/*
 * Group version of the sorted accumulator, where each call passes one result index and a list of
 * values.
 */
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	[DoNotUseOutsideAssembly]
	internal interface ISortedGroupAccumulator : IGroupAccumulator
	{
		void Accumulate(int resultIndex, IList values);
	}
}
