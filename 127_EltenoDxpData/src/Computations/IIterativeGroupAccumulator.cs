/*
 * Group accumulator whose Accumulate receives only a result index. The row-compatible cursors
 * given to SetCursor are the other input it has.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	[DoNotUseOutsideAssembly]
	internal interface IIterativeGroupAccumulator : IGroupAccumulator
	{
		void Accumulate(int resultIndex);
		void SetCursor(IList<IDataRowCompatibleCursor> cursors);
	}
}
