/*
 * Base for a cache provider that CacheHandle.Create uses for global caching.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Threading
{
	internal abstract class CacheProviderOnGlobalLevel : CacheProvider
	{
		protected CacheProviderOnGlobalLevel(bool clearCacheWhenNoClients) : base(clearCacheWhenNoClients)
		{
		}
	}
}
