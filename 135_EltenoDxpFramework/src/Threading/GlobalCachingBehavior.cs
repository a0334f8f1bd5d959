/*
 * Marker instance returned by CachingBehavior.Global and compared by reference.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Threading
{
	[DoNotUseOutsideAssembly]
	internal class GlobalCachingBehavior : CachingBehavior
	{
	}
}
