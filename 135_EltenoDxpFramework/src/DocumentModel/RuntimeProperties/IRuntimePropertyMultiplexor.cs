/*
 * Lets callers restore a multiplexor's state, reading in live or not.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	[DoNotUseOutsideAssembly]
	interface IRuntimePropertyMultiplexor
	{
		void RestoreState(bool readInLive);
	}
}
