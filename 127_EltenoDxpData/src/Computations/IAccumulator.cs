/*
 * Base contract for the public accumulators. It holds the shared Initialize, Result and Terminate
 * members, and derived interfaces add their own Accumulate methods. Result returns the computed
 * DataValue.
 */
using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
	public interface IAccumulator
	{
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		void Initialize();
		DataValue Result { [ApiVersion("2.0", Status = ScriptApiStatus.Released)] get; }
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		void Terminate();
	}
}
