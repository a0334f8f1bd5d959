/*
 * Multiplexor override that can report whether it holds nothing.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	[DoNotUseOutsideAssembly]
	interface IRuntimePropertyMultiplexorOverride
	{
		bool IsEmpty();
	}
}
