/*
 * Base for a cache provider that CacheHandle.Create uses for user-level caching.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Threading
{
	internal abstract class CacheProviderOnUserLevel : CacheProvider
	{
		protected CacheProviderOnUserLevel(bool clearCacheWhenNoClients) : base(clearCacheWhenNoClients)
		{
		}
	}
}
