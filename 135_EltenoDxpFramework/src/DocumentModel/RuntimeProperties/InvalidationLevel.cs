/*
 * Invalidation strength: not valid in live, or only when streaming is ignored.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	[DoNotUseOutsideAssembly]
	enum InvalidationLevel
	{
		NotValidInLiveIfStreamingIsIgnored = 0,
		NotValidInLive = 1,
	}
}
