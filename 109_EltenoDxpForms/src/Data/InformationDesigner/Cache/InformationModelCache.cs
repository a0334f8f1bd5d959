/*
 * Keeps one in-memory object per information-model element, data source item and analysis file, so
 * that repeated lookups return the same cached instance instead of creating another. Elements and
 * files are keyed by Guid, and data source items are keyed by path and element type through
 * ItemComparer. The Get methods look up each key first and create and register a cached object
 * only on a miss, loading from the manager when only ids are given. The constructor loads data
 * source types and the root element from the manager and builds the prompt lists once, while
 * RefreshAll and RefreshDataSourceTypes reload later. Dispose releases every cached object and
 * leaves the cache unusable.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	internal sealed class InformationModelCache : IDisposable
	{
		private Dictionary<Guid, CachedModelElement> elements;
		/// <summary>
		/// Keyed through ItemComparer, so a different DataSourceItem instance with the same path
		/// and element type finds the same cached item.
		/// </summary>
		private Dictionary<DataSourceItem, CachedDataSourceItem> dataSourceItems;
		private Dictionary<Guid, CachedDxpFile> dxpFiles;
		private CachedRootElement root;
		private readonly Dictionary<string, DataSourceType> dataSourceTypes;
		/// <summary>
		/// Data sources are held both here and in elements; this list backs AllDataSources and
		/// keeps the order in which they were added.
		/// </summary>
		private List<CachedDataSource> dataSources;
		private readonly InternalInformationModelManager manager;
		private readonly IList<PromptDeviceFactoryBase> allPrompts;
		private readonly List<PromptDeviceFactoryBase> applicableFilters;
		private readonly List<ProcedurePromptType> procedurePromptTypes;

		public InformationModelCache(InternalInformationModelManager manager)
		{
			// The manager is set first because RefreshDataSourceTypes below reads the types from
			// it.
			this.manager = manager;
			elements = new Dictionary<Guid, CachedModelElement>();
			dataSourceItems = new Dictionary<DataSourceItem, CachedDataSourceItem>(new ItemComparer());
			dataSourceTypes = new Dictionary<string, DataSourceType>();
			RefreshDataSourceTypes();
			dxpFiles = new Dictionary<Guid, CachedDxpFile>();
			dataSources = new List<CachedDataSource>();
			// The root is registered through Add only after elements and dataSources exist, since
			// Add writes to both; the root element also receives this cache while it is built.
			root = Add(new CachedRootElement(this, this.manager.LoadRoot()));

			var promptRegistry = this.manager.GetService<InformationModelPromptDeviceRegistry>();
			allPrompts = promptRegistry.PromptDevices;
			applicableFilters = new List<PromptDeviceFactoryBase>();
			foreach (var promptDeviceFactoryBase in allPrompts)
			{
				if (promptDeviceFactoryBase.IsFilterPrompt)
				{
					// Only filter prompts whose PromptType is exactly ValuesFilter or RangeFilter,
					// compared case-sensitively, become applicable filters.
					if (promptDeviceFactoryBase.PromptType.Equals("ValuesFilter") ||
						promptDeviceFactoryBase.PromptType.Equals("RangeFilter"))
					{
						applicableFilters.Add(promptDeviceFactoryBase);
					}
				}
			}

			procedurePromptTypes = new List<ProcedurePromptType>();
			// The first entry stands for no prompt and has a null id, so a parameter with no
			// prompt type matches it; non-filter prompts follow in registry order.
			procedurePromptTypes.Add(new ProcedurePromptType(Properties.Resources.NoneItemForProcedureElementPrompting, null));
			foreach (var pdf in allPrompts)
			{
				if (!pdf.IsFilterPrompt)
				{
					procedurePromptTypes.Add(new ProcedurePromptType(pdf.PromptTypeTitle, pdf.PromptType));
				}
			}
		}

		/// <summary>
		/// Gets the manager used to create this cache.
		/// </summary>
		public InternalInformationModelManager Manager {
			get { return manager; }
		}

		public T Add<T>(T element) where T : CachedModelElement
		{
			// Throws if an element with this id is already cached; the Get methods here call
			// TryGetElement first to avoid that.
			elements.Add(element.Id, element);
			CachedDataSource cachedDataSource = element as CachedDataSource;
			if (cachedDataSource != null)
			{
				dataSources.Add(cachedDataSource);
				// DataSourceAdded is raised only after the data source is in both collections, so
				// handlers can already find it through the cache.
				if (DataSourceAdded != null)
				{
					DataSourceAdded(this, new CachedItemChangedEventArgs(cachedDataSource));
				}
			}
			return element;
		}

		public event EventHandler<CachedItemChangedEventArgs> DataSourceAdded;

		public void Remove(CachedModelElement element)
		{
			// The root can never be removed; removing an element that is not cached does nothing.
			if (ReferenceEquals(element, Root))
				throw ExceptionHelper.InvalidOperation("Can't delete root");

			if (elements.Remove(element.Id))
			{
				var dataSource = element as CachedDataSource;
				if(dataSource!=null)
					dataSources.Remove(dataSource);

				// References are told only when the element was actually removed, so a second
				// Remove call for the same element does not notify them again.
				element.InformReferencesOfDeletion();
				element.RemoveChildren();
			}
		}

		public void Remove(CachedDxpFile file)
		{
			if (dxpFiles.Remove(file.Id))
			{
				file.InformReferencesOfDeletion();
			}
		}

		public void Remove(CachedDataSourceItem item)
		{
			// Lookup uses ItemComparer, so any item with the same path and element type removes
			// the cached entry.
			if (dataSourceItems.Remove(item.Item) )
			{
				item.InformReferencesOfDeletion();
				item.RemoveChildren();
			}
		}

		/// <summary>
		/// Refreshes all items in the cache. Might fail.
		/// </summary>
		public void RefreshAll()
		{
			Root.Refresh();
			// Values are copied into a list first, so a refresh that adds or removes files does
			// not break the enumeration.
			foreach (var file in new List<CachedDxpFile>(dxpFiles.Values))
			{
				file.Refresh();
			}
		}

		public T AddItem<T>(T item) where T : CachedDataSourceItem
		{
			// Throws if an item with the same path and element type is already cached.
			dataSourceItems.Add(item.Item, item);
			return item;
		}

		public bool TryGetElement<T>(Guid id, out T element) where T : CachedModelElement
		{
			CachedModelElement cachedElement = null;
			bool result = elements.TryGetValue(id, out cachedElement);
			// The cast throws InvalidCastException when the cached element is not a T; on a miss
			// it casts null and yields null.
			element = (T) cachedElement;
			return result;
		}

		public bool TryGetCachedDataSourceItem<TItem, TCachedItem>(TItem item, out TCachedItem cachedItem)
			where TItem : DataSourceItem where TCachedItem : CachedDataSourceItem
		{
			CachedDataSourceItem cItem = null;
			var res = dataSourceItems.TryGetValue(item, out cItem);
			cachedItem = (TCachedItem) cItem;
			return res;
		}

		public bool TryGetCachedDataSourceItem(DataSourceItem item, out CachedDataSourceItem cachedItem)
		{
			return dataSourceItems.TryGetValue(item, out cachedItem);
		}

		public CachedRootElement Root
		{
			get { return root; }
		}

		public TCachedItem GetCachedItem<TCachedItem, TItem>(TItem item) where TCachedItem : CachedDataSourceItem where TItem : DataSourceItem
		{
			TCachedItem cachedItem = null;

			// On a miss the new cached item is created from the item and registered, so the next
			// call with an equal item returns this same instance.
			if (!TryGetCachedDataSourceItem(item, out cachedItem))
			{
				cachedItem = (TCachedItem) CachedDataSourceItem.Create(item, this);
				AddItem(cachedItem);
			}
			return cachedItem;
		}

		public IEnumerable<CachedDataSourceItem> GetCachedItems(IEnumerable<DataSourceItem> items)
		{
			List<CachedDataSourceItem> res = new List<CachedDataSourceItem>();
			foreach (var item in items)
			{
				CachedDataSourceItem cachedItem = null;
				if (!TryGetCachedDataSourceItem(item, out cachedItem))
				{
					cachedItem = CachedDataSourceItem.Create(item, this);
					AddItem(cachedItem);
				}
				res.Add(cachedItem);
			}
			return res;
		}

		public IEnumerable<TCachedItem> GetCachedItems<TCachedItem, TItem>(IEnumerable<TItem> items) where TCachedItem : CachedDataSourceItem where TItem : DataSourceItem
		{
			List<TCachedItem> result = null;
			GetCachedItems<TCachedItem, TItem>(items, out result);
			return result;
		}

		/// <summary>
		/// Every item goes through GetCachedItem, so missing entries are created and cached; the
		/// list keeps the input order.
		/// </summary>
		public void GetCachedItems<TCachedItem, TItem>(IEnumerable<TItem> items, out List<TCachedItem> cachedItems) where TCachedItem : CachedDataSourceItem where TItem : DataSourceItem
		{
			cachedItems = new List<TCachedItem>();
			foreach (var item in items)
			{
				cachedItems.Add(GetCachedItem<TCachedItem, TItem>(item));
			}
		}

		public void GetCachedItems<TCachedItem, TItem>(IEnumerable<TItem> items, out CachedItemCollection<TCachedItem> cachedItems) where TCachedItem : CachedDataSourceItem where TItem : DataSourceItem
		{
			cachedItems = new CachedItemCollection<TCachedItem>(GetCachedItems<TCachedItem, TItem>(items));
		}

		public bool TryGetDataSourceType(string typeName, out DataSourceType type)
		{
			return dataSourceTypes.TryGetValue(typeName, out type);
		}

		public IEnumerable<DataSourceType> DataSourceTypes {
			get {
				// Sorted by DisplayName ignoring case, so display names must be unique ignoring
				// case or SortedList.Add throws.
				SortedList<string, DataSourceType> sortedList = new SortedList<string, DataSourceType>(StringComparer.OrdinalIgnoreCase);
				foreach (var dataSourceType in dataSourceTypes.Values)
				{
					sortedList.Add(dataSourceType.DisplayName, dataSourceType);
				}
				return sortedList.Values;
			}
		}

		public void RefreshDataSourceTypes()
		{
			// Placeholder types made by AddInvalidDataSourceType are not on the server, so they
			// are kept across the reload unless the server now reports the same name; server types
			// are replaced by the fresh list.
			var toKeep = new List<DataSourceType>();
			foreach (var t in dataSourceTypes.Values)
			{
				if (!t.IsPresentOnTheServer)
					toKeep.Add(t);
			}
			dataSourceTypes.Clear();
			foreach (var t in manager.ListDataSourceTypes())
			{
				dataSourceTypes.Add(t.TypeName, t);
			}
			// If the server reports no types, this throws after the dictionary was cleared,
			// leaving it empty.
			if (dataSourceTypes.Count == 0)
				throw new InformationModelException(InformationModelExceptionFaultCode.InternalError,
					"There are no data source types on the server.");

			foreach (var t in toKeep)
			{
				if (!dataSourceTypes.ContainsKey(t.TypeName))
					dataSourceTypes.Add(t.TypeName, t);
			}
		}

		public DataSourceType AddInvalidDataSourceType(string typeName)
		{
			DataSourceType type = new DataSourceType(typeName);
			// Throws if a type with this name is already registered, whether or not it came from
			// the server.
			dataSourceTypes.Add(type.TypeName, type);
			return type;
		}

		public IEnumerable<CachedDataSource> AllDataSources { get { return dataSources; } }

		/// <summary>
		/// Analysis entries become cached files and all other entries become model elements. A
		/// first pass resolves or creates each one, and a second pass returns them in the order of
		/// libraryItems. Ids must be unique in the list because converted.Add throws on a repeated
		/// id.
		/// </summary>
		public IList<CachedItem> GetCachedItems(List<LibraryEntry> libraryItems)
		{
			List<CachedItem> result = new List<CachedItem>();
			Dictionary<Guid, CachedItem> converted = new Dictionary<Guid, CachedItem>();
			foreach (LibraryEntry entry in libraryItems)
			{
				if (entry.ItemType.Type == InternalLibraryItemType.KnownType.Analysis)
				{
					CachedDxpFile cachedElement;
					if (!TryGetFile(entry.Id, out cachedElement))
					{
						cachedElement = new CachedDxpFile(entry, this);
						AddFile(cachedElement);
					}
					converted.Add(cachedElement.Id, cachedElement);
				}
				else
				{
					CachedModelElement cachedElement;
					if (!TryGetElement(entry.Id, out cachedElement))
					{
						cachedElement = CachedModelElement.Create(this, entry);
						Add(cachedElement);
					}
					converted.Add(entry.Id, cachedElement);
				}
			}
			foreach (LibraryEntry entry in libraryItems)
			{
				result.Add(converted[entry.Id]);
			}
			return result;
		}

		/// <summary>
		/// Same two-pass scheme as the method above, but every entry becomes a model element,
		/// analysis entries included.
		/// </summary>
		public IList<CachedModelElement> GetCachedElements(List<LibraryEntry> libraryItems)
		{
			IList<CachedModelElement> res = new List<CachedModelElement>();
			CachedModelElement cachedElement = null;
			Dictionary<Guid, CachedModelElement> tmp = new Dictionary<Guid, CachedModelElement>();
			foreach (LibraryEntry entry in libraryItems)
			{
				if(TryGetElement(entry.Id, out cachedElement))
				{
					tmp.Add(entry.Id, cachedElement);
				}else
				{
					CachedModelElement cme = CachedModelElement.Create(this,entry);
					tmp.Add(entry.Id, cme);
					Add(cme);
				}
			}

			foreach (var entry in libraryItems)
			{
				res.Add(tmp[entry.Id]);
			}
			return res;
		}

		public IList<CachedModelElement> GetCachedElements(IEnumerable<Guid> ids)
		{
			IList<CachedModelElement> res = new List<CachedModelElement>();
			CachedModelElement cachedElement = null;
			List<Guid> tmp = new List<Guid>();
			Dictionary<Guid, CachedModelElement> converted = new Dictionary<Guid, CachedModelElement>();
			// Ids already cached are resolved directly; the rest are collected and loaded from the
			// manager in one call.
			foreach (Guid id in ids)
			{
				if (TryGetElement(id, out cachedElement))
				{
					converted.Add(id, cachedElement);
				}
				else
				{
					tmp.Add(id);
				}
			}

			// Ids the manager does not return are missing from converted and are left out of the
			// result, which can then be shorter than ids.
			var elements = manager.LoadElements(tmp);
			foreach (var element in elements)
			{
				// Checked again before creating, so an element already in the cache is reused and
				// Add does not throw on its id.
				if (!TryGetElement(element.Id,out cachedElement))
				{
					cachedElement = CachedModelElement.Create(this, element);
					Add(cachedElement);
				}

				converted.Add(cachedElement.Id, cachedElement);
			}

			// The result follows the order of ids, not the order in which the manager returned the
			// elements.
			foreach (var id in ids)
			{
				CachedModelElement cme;
				if (converted.TryGetValue(id, out cme))
				{
					res.Add(cme);
				}
			}
			return res;
		}

		public T GetCachedElement<T>(Guid id) where T : CachedModelElement
		{
			var res = GetCachedElements(new[] {id});
			// Returns null when the id was not found or the element is not a T, since as yields
			// null instead of throwing.
			return res.Count > 0 ? (res[0] as T) : default(T);
		}

		public bool TryGetFile(Guid id, out CachedDxpFile file)
		{
			return dxpFiles.TryGetValue(id, out file);
		}

		public CachedDxpFile AddFile(CachedDxpFile file)
		{
			dxpFiles.Add(file.Id,file);
			return file;
		}

		public IList<PromptDeviceFactoryBase> AllPromptDevices { get { return allPrompts; } }
		public IList<PromptDeviceFactoryBase> ApplicableFilters { get { return applicableFilters; } }
		public IList<ProcedurePromptType> ProcedurePromptTypes { get { return procedurePromptTypes; } }

		/// <summary>
		/// After this runs every collection field is null, so the cache cannot be used again.
		/// </summary>
		public void Dispose()
		{
			foreach (CachedModelElement cachedModelElement in elements.Values)
				((IDisposable)cachedModelElement).Dispose();
			elements.Clear();
			elements = null;
			foreach (CachedDataSourceItem cachedItem in dataSourceItems.Values)
				((IDisposable)cachedItem).Dispose();
			dataSourceItems.Clear();
			dataSourceItems = null;
			foreach (CachedDxpFile file in dxpFiles.Values)
				((IDisposable)file).Dispose();
			dxpFiles.Clear();
			dxpFiles = null;
			((IDisposable)root).Dispose();
			root = null;
			foreach (CachedDataSource cachedDataSource in dataSources)
				((IDisposable)cachedDataSource).Dispose();
			dataSources.Clear();
			dataSources = null;
		}

		/// <summary>
		/// Custom comparer that looks at type and path of a <see cref="DataSourceItem"/>, 
		/// but skips other values.
		/// It's just used as a lookup of a given instance, it does not compare modified copies.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal sealed class ItemComparer : IEqualityComparer<DataSourceItem>
		{
			public bool Equals(DataSourceItem x, DataSourceItem y)
			{
				if (x == null)
					return y == null;
				// Path is compared as strings with ordinal ==; other members of the item are
				// ignored.
				return (x.Path == y.Path) && x.ElementType == y.ElementType;
			}

			public int GetHashCode(DataSourceItem obj)
			{
				// Uses only Path and ElementType, like Equals, so equal items hash alike; with a
				// null path, for example, the hash is 23 times the element type's hash.
				return obj == null ? 0 : ((obj.Path == null ? 0 : 17 * obj.Path.GetHashCode()) + 23 * obj.ElementType.GetHashCode());
			}
		}

	}
}
