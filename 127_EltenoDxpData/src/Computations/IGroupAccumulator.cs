/*
 * Accumulator over many results at once. Initialize takes the number of results, and GetResults
 * yields them as DataValues.
 */
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	[DoNotUseOutsideAssembly]
	internal interface IGroupAccumulator
	{
		void Initialize(int resultCount);
		void Terminate();
		IEnumerable<DataValue> GetResults();
	}
}
