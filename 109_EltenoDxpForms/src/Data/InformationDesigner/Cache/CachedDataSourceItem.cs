/*
 * Wraps one data source item (schema, catalog, table, alias, procedure or column) as a cache entry
 * and links it to its owning cached data source. The constructor looks up that data source by id
 * and listens for its renames, so that path changes are reported. DisposeCore removes that handler
 * again. Attributes and the parent entry are loaded lazily. A parent that is not cached yet is
 * created through the Create factory and added to the cache, so walking Parent can fill the cache.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Base for all data-source-side cache entries. Create is the only place that maps an item type
    /// to its concrete cache class.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class CachedDataSourceItem : CachedItem
    {
        /// <summary>
        /// Null until first requested unless supplied to the constructor; the Parent getter fills
        /// it in.
        /// </summary>
        private CachedItem parent;
        /// <summary>
        /// Replaced on load and refresh, so other members always read the latest copy rather than
        /// holding the original instance.
        /// </summary>
        private DataSourceItem item;
        /// <summary>
        /// Null when the owning data source could not be found or is not a CachedDataSource;
        /// DataSourceName falls back to a resource string in that case.
        /// </summary>
        private CachedDataSource dataSource;
        /// <summary>
        /// A new Guid per instance, so two cache entries for the same underlying item get different
        /// Ids.
        /// </summary>
        private readonly Guid id;

        protected CachedDataSourceItem(DataSourceItem item, CachedDataSourceItem parent, InformationModelCache cache, string typeDisplayName) :
            base(typeDisplayName, cache)
        {
            id = Guid.NewGuid();
            this.parent = parent;
            this.item = item;

            try
            {
                // Only the first returned element is used. An empty list or a different element
                // type leaves the entry without a data source instead of throwing.
                IList<CachedModelElement> elements = cache.GetCachedElements(new Guid[] { item.DataSourceId });

                if (elements.Count == 0 || !(elements[0] is CachedDataSource))
                {
                    dataSource = null;
                    return;
                }

                dataSource = (CachedDataSource)elements[0];
                // Renaming the data source changes this entry's display path, which is built from
                // the data source name.
                dataSource.NameChanged += dataSource_NameChanged;
            }
            catch (InformationModelException)
            {
                // A lookup failure in the information model still leaves a usable entry, just
                // without a data source.
                dataSource = null;
            }
        }

        private void dataSource_NameChanged(object sender, EventArgs e)
        {
            PathWasChanged();
        }

        protected override void RemoveFromCache()
        {
            Cache.Remove(this);
        }

        /// <summary>
        /// Detaching the handler stops the data source from keeping this disposed entry alive
        /// through its event.
        /// </summary>
        protected override void DisposeCore()
        {
            if (dataSource != null)
            {
                dataSource.NameChanged -= dataSource_NameChanged;
                dataSource = null;
            }
        }

        /// <summary>
        /// Once resolved, the parent is kept and not looked up again.
        /// </summary>
        public override CachedItem Parent
        {
            get
            {
                if (parent == null)
                {
                    parent = LoadParent();
                }

                return parent;
            }
        }

        public DataSourceItemType ItemType
        {
            get { return item.ElementType; }
        }

        /// <summary>
        /// Sealed so subclasses keep the base equality; together with GetHashCode it keeps the two
        /// consistent.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public sealed override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// A root item's parent is the data source itself, which may be null. Otherwise the parent
        /// item is rebuilt from the item's path. The cache is checked first, so an existing entry
        /// is reused instead of being duplicated.
        /// </summary>
        private CachedItem LoadParent()
        {
            if (item.IsRoot)
            {
                return dataSource;
            }

            DataSourceItem parentItem = DataSourceItem.Create(item.ToParentDataSourceElementPath());
            CachedDataSourceItem parent;

            if (!Cache.TryGetCachedDataSourceItem(parentItem, out parent))
            {
                parent = Create(parentItem, Cache);
                Cache.AddItem(parent);
            }

            return parent;
        }

        public CachedDataSource CachedDataSource
        {
            get { return dataSource; }
        }

        /// <summary>
        /// On failure the flag is set on the old item so later calls do not retry; the entry then
        /// keeps the attributes it had.
        /// </summary>
        protected void LoadIfNecessary()
        {
            if (!item.AttributesAreLoaded)
            {
                try
                {
                    item = Manager.LoadDataSourceItem(item);

                }
                catch (InformationModelException)
                {
                    //can fail if the item doesn't exist anymore
                    item.AttributesAreLoaded = true;
                }
            }
        }

        internal DataSourceItem Build()
        {
            return item;
        }

        /// <summary>
        /// The item is cast to the type its ElementType names, so an item whose runtime class does
        /// not match would throw InvalidCastException. Entries created here have no parent set.
        /// </summary>
        public static CachedDataSourceItem Create(DataSourceItem item, InformationModelCache cache)
        {
            switch (item.ElementType)
            {
                case DataSourceItemType.DataSourceSchema:
                    return new CachedDataSourceSchema(cache, (DataSourceSchema)item);

                case DataSourceItemType.DataSourceCatalog:
                    return new CachedDataSourceCatalog(cache, (DataSourceCatalog)item);

                case DataSourceItemType.DataSourceTable:
                    return new CachedDataSourceTable(cache, (DataSourceTable)item);

                case DataSourceItemType.DataSourceTableAlias:
                    return new CachedDataSourceTableAlias(cache, (DataSourceTableAlias)item);

                case DataSourceItemType.DataSourceProcedure:
                    return new CachedDataSourceProcedure(cache, (DataSourceProcedure)item);

                case DataSourceItemType.DataSourceColumn:
                    return new CachedDataSourceColumn(cache, (DataSourceColumn)item);

                case DataSourceItemType.DataSourceProcedureColumn:
                    return new CachedDataSourceProcedureColumn(cache, (DataSourceProcedureColumn)item);

                default:
                    throw ExceptionHelper.NotSupported("{0} is not a supported data source item type.", item.ElementType);
            }
        }

        internal DataSourceItem Item
        {
            get { return item; }
        }

        public sealed override Guid Id
        {
            get { return id; }
        }

        public sealed override string Name
        {
            get { return item.Name; }
        }

        public string DataSourceName
        {
            get
            {
                if (dataSource == null)
                {
                    return Elteno.Dxp.Forms.Properties.Resources.UnknownDataSourceName;
                }

                return dataSource.Name;
            }
        }

        public override bool CanHaveChildren
        {
            get { return true; }
        }

        /// <summary>
        /// Each call asks the manager for the current children, and the cache maps them to existing
        /// or new entries.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<CachedItem> GetChildren()
        {
            foreach (CachedDataSourceItem cachedElement in Cache.GetCachedItems(Manager.ListDataSourceItemChildren(item)))
            {
                yield return cachedElement;
            }
        }

        /// <summary>
        /// Unlike LoadIfNecessary, this lets exceptions from the manager propagate to the caller.
        /// </summary>
        protected sealed override void RefreshCore()
        {
            item = Manager.LoadDataSourceItem(item);
        }

        /// <summary>
        /// The path includes the data source name, which is why a data source rename triggers
        /// PathWasChanged.
        /// </summary>
        public sealed override string Path
        {
            get { return item.BuildDisplayPath(DataSourceName); }
        }

        public sealed override string SearchExpression
        {
            get { return item.SearchExpression; }
        }
    }
}
