/*
 * A cache that exposes a lock object for callers to synchronize on and is told, by key, when an
 * object has been removed from it.
 */
using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Collections
{
	internal interface IDataCache
	{
		object SyncRoot
		{
			get;
		}

		void ObjectWasRemovedFromCache(object objectKey);
	}
}
