/*
 * An accumulator that receives its values in one call as a sorted, non-generic IList, not array by
 * array.
 */
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
	public interface ISortedAccumulator : IAccumulator
	{
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		void Accumulate(IList sortedValues);
	}
}
