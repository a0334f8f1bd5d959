/*
 * Computes row values from one enumerator per argument and returns an enumerator of results, so
 * the values can be produced lazily.
 */
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	internal interface IRowMethod
	{
		IEnumerator<DataValue> CalculateRowValues(IEnumerator<DataValue>[] arguments);
	}
}
