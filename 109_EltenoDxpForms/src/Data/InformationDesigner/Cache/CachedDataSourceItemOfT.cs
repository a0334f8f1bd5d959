/*
 * Adds a typed view on top of the data source cache entry: a Build that returns the concrete item
 * type, and helpers that turn a set of cache entries into their items.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    [DoNotUseOutsideAssembly]
    internal abstract class CachedDataSourceItem<T> : CachedDataSourceItem where T : DataSourceItem
    {
        protected CachedDataSourceItem(InformationModelCache cache, T item, CachedDataSourceItem parent, string typeDisplayName) :
            base(item, parent, cache, typeDisplayName)
        {
        }

        protected CachedDataSourceItem(InformationModelCache cache, T item, string typeDisplayName) :
            this(cache, item, null, typeDisplayName)
        {
        }

        /// <summary>
        /// Hides the base Build with a cast; it throws InvalidCastException if the stored item is
        /// no longer a T.
        /// </summary>
        public new T Build()
        {
            return (T)base.Build();
        }

        /// <summary>
        /// Shorthand for the two-parameter overload with TItem equal to T.
        /// </summary>
        public static IEnumerable<T> GetItems<TCachedItem>(IEnumerable<TCachedItem> cachedItems) where TCachedItem : CachedDataSourceItem<T>
        {
            return GetItems<TCachedItem, T>(cachedItems);
        }

        /// <summary>
        /// Builds the whole list eagerly, so each entry's current item is captured at call time. An
        /// entry whose item is not a TItem makes the cast throw.
        /// </summary>
        public static IEnumerable<TItem> GetItems<TCachedItem, TItem>(IEnumerable<TCachedItem> cachedItems)
            where TCachedItem : CachedDataSourceItem where TItem : T
        {
            List<TItem> items = new List<TItem>();

            foreach (TCachedItem cachedItem in cachedItems)
            {
                CachedDataSourceItem ci = cachedItem;
                items.Add((TItem)ci.Build());
            }

            return items;
        }
    }
}
