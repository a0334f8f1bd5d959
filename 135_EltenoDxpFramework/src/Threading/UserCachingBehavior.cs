/*
 * Marker instance returned by CachingBehavior.User and compared by reference.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Threading
{
	[DoNotUseOutsideAssembly]
	internal class UserCachingBehavior : CachingBehavior
	{
	}
}
