/*
 * An accumulator fed repeatedly, each Accumulate call passing an array of DataValues. Setup and
 * the result come from IAccumulator.
 */
using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
	public interface IIterativeAccumulator : IAccumulator
	{
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		void Accumulate(DataValue[] values);
	}
}
