/*
 * An accumulator that depends on other accumulators. For each argument index it names its
 * dependencies as strings, and Bind supplies for the same index an array of DataValues. Everything
 * else comes from IAccumulator.
 */
using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

using System.Collections.Generic;

namespace Elteno.Dxp.Data.Computations
{
	[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
	public interface IDependentAccumulator : IAccumulator
	{
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		IList<string> GetDependencies(int argumentIndex);
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		void Bind(int argumentIndex, DataValue[] accumulators);
	}
}
