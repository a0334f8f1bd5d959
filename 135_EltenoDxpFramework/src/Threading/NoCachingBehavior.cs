/*
 * Marker instance returned by CachingBehavior.None, which disables caching.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Threading
{
	[DoNotUseOutsideAssembly]
	internal class NoCachingBehavior : CachingBehavior
	{
	}
}
