using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	/// <summary>
	/// The common base class for all cached items.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class CachedItem : IDisposable
	{
		private readonly Set<CachedItemReference> _crossReferencesToMe;

		private readonly string _typeDisplayName;

		private bool _disposed;
		private readonly InformationModelCache _cache;
		private CachedItemCollection<CachedItem> _children;

		/// <summary>
		/// Gets the id of the cached item.
		/// </summary>
		public abstract Guid Id
		{ get; }

		/// <summary>
		/// The name of the cached item.
		/// </summary>
		public abstract string Name
		{ get; }

		/// <summary>
		/// Gets the icon of the cached item.
		/// </summary>
		public abstract Bitmap Icon
		{ get; }

		/// <summary>
		/// Gets the parent cached item.
		/// </summary>
		public abstract CachedItem Parent
		{ get; }

		/// <summary>
		/// Gets a value indicating whether this object can have children.
		/// </summary>
		public abstract bool CanHaveChildren
		{ get; }

		/// <summary>
		/// Removes the element from the cache.
		/// </summary>
		protected abstract void RemoveFromCache();

		/// <summary>
		/// Refreshes the cached item from the model element.
		/// </summary>
		protected abstract void RefreshCore();

		/// <summary>
		/// Gets the path in the model tree.
		/// </summary>
		public abstract string Path
		{ get; }

		/// <summary>
		/// Gets the search expression for finding this item.
		/// </summary>
		public abstract string SearchExpression
		{ get; }

		protected abstract void DisposeCore();


		/// <summary>
		/// Initializes a new instance of the <see cref="CachedItem"/> class.
		/// </summary>
		protected CachedItem(string typeDisplayName, InformationModelCache cache)
		{
			Robustness.ValidateArgumentNotNull("cache", cache);
			_cache = cache;
			_crossReferencesToMe = new Set<CachedItemReference>();
			_typeDisplayName = typeDisplayName;
		}

		/// <summary>
		/// Gets the type display name.
		/// </summary>
		public string TypeDisplayName
		{
			get { return _typeDisplayName; }
		}

		/// <summary>
		/// Gets the icon key.
		/// </summary>
		public virtual string IconKey
		{
			get { return TypeDisplayName; }
		}

		protected InternalInformationModelManager Manager
		{
			get { return _cache.Manager; }
		}

		protected InformationModelCache Cache
		{
			get { return _cache; }
		}

		/// <summary>
		/// Occurs when the name of the item changes.
		/// </summary>
		public event EventHandler NameChanged;

		/// <summary>
		/// Occurs when the item is about to get refreshed from the model/live object. This event is cancellable.
		/// </summary>
		public event EventHandler<CancelEventArgs> Refreshing;

		/// <summary>
		/// Occurs when the item has been refreshed.
		/// </summary>
		public event EventHandler Refreshed;

		/// <summary>
		/// Determines if <paramref name="potentialChild"/>s are valid children to this object.
		/// </summary>
		public virtual bool IsApplicableParent(IEnumerable<CachedItem> potentialChild)
		{
			return false;
		}

		/// <summary>
		/// Determines if this element might have children.
		/// </summary>
		public bool PotentiallyHasChildren
		{
			get
			{
				if (!this.CanHaveChildren)
					return false;
				// Children are not loaded yet, so the item is assumed to have some until they are;
				// once loaded, only a non-empty collection counts.
				return _children == null || _children.Count > 0;
			}
		}

		/// <summary>
		/// Gets the children.
		/// </summary>
		public IEnumerable<CachedItem> Children
		{
			get
			{
				EnsureChildrenLoaded();
				return _children;
			}
		}

		private bool EnsureChildrenLoaded()
		{
			if (_children == null)
			{
				var items = new List<CachedItem>(GetChildren());
				SortChildren(items);
				_children = new CachedItemCollection<CachedItem>(items, RegisterChildTriggers, DeRegisterChildTriggers);
				_children.ItemsChanged += Children_ItemsChanged;
				return true;
			}
			return false;
		}

		private void Children_ItemsChanged(object sender, EventArgs e)
		{
			SignalRefreshed();
		}

		private void SignalRefreshed()
		{
			if (this.Refreshed != null)
				this.Refreshed(this, EventArgs.Empty);
		}

		protected void AddChild(CachedItem child)
		{
			// On first load GetChildren already supplies the new child, so adding it again would
			// duplicate it; it is added only when the collection already existed.
			if (!EnsureChildrenLoaded())
			{
				// Events stay suppressed across the add and the re-sort so listeners hear one
				// change instead of one per step.
				_children.SuppressEvents();
				_children.Add(child);
				this.SortChildren();
				_children.ReleaseEvents();
			}
		}

		protected void AddChildren(IEnumerable<CachedItem> newChildren)
		{
			// As with AddChild, a first load already returns the new children, so they are added
			// only to a collection that already existed.
			if (!EnsureChildrenLoaded())
			{
				_children.SuppressEvents();
				_children.AddRange(newChildren);
				this.SortChildren();
				_children.ReleaseEvents();
			}
		}

		protected void RemoveChild(CachedItem child)
		{
			// Requires the children to be loaded; calling this before they are loaded throws a
			// NullReferenceException.
			_children.Remove(new CachedItem[] { child });
		}

		protected void SortChildren()
		{
			var items = new List<CachedItem>(_children);
			// Replace is called only when a comparer exists, so unsorted children keep their
			// insertion order and raise no change.
			if (SortChildren(items))
			{
				_children.Replace(items);
			}
		}

		private bool SortChildren(IList<CachedItem> items)
		{
			IComparer<CachedItem> comparer;
			if (SupportsChildSorting(out comparer))
			{
				Sorter.Sort(items, 0, items.Count, comparer, SorterPolicy.Stable);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether this item's children can be sorted.
		/// </summary>
		/// <param name="childComparer">Returns the comparer to use while sorting the children.</param>
		/// <returns><c>true</c> if the children can be sorted; <c>false</c> otherwise.</returns>
		protected virtual bool SupportsChildSorting(out IComparer<CachedItem> childComparer)
		{
			childComparer = null;
			return false;
		}

		protected virtual void RegisterChildTriggers(CachedItem item, EventHandler eventHandler)
		{
			
		}

		protected virtual void DeRegisterChildTriggers(CachedItem item, EventHandler eventHandler)
		{

		}

		protected virtual IEnumerable<CachedItem> GetChildren()
		{
			yield break;
		}

		protected void RefreshChildren()
		{
			if (_children != null)
			{
				// Calculate changes
				var oldChildren = new Set<CachedItem>();
				oldChildren.AddRange(_children);
				var newChildren = new List<CachedItem>(GetChildren());
				SortChildren(newChildren);

				// Refresh items still in collection
				foreach (var newItem in newChildren)
				{
					if (oldChildren.Contains(newItem))
					{
						newItem.Refresh();
						oldChildren.Remove(newItem);
					}
				}
				// The collection is replaced before the removed items leave the cache, so
				// listeners never see a child that has already been dropped.
				_children.Replace(newChildren);

				// Remove rest from cache
				foreach (var itemToRemove in oldChildren)
					itemToRemove.RemoveFromCache();
			}
			else
				SignalRefreshed();
		}

		protected void ReplaceChildren()
		{
			// If this call loads the children for the first time, that load is already current, so
			// they are fetched only once.
			if (!EnsureChildrenLoaded())
			{
				var items = new List<CachedItem>(GetChildren());
				SortChildren(items);
				_children.Replace(items);
			}
		}

		internal void RemoveChildren()
		{
			if (_children != null)
			{
				var oldChildren = new List<CachedItem>(_children);
				// The handler is detached before disposing so tearing down the collection raises
				// no Refreshed on this item.
				_children.ItemsChanged -= Children_ItemsChanged;
				((IDisposable)_children).Dispose();
				_children = null;

				// Remove from cache
				foreach (var itemToRemove in oldChildren)
					itemToRemove.RemoveFromCache();
			}
		}

		/// <summary>
		/// Refreshes the item.
		/// </summary>
		public void Refresh()
		{
			// Any Refreshing handler can set Cancel to skip both this item's refresh and its
			// children's.
			if (Refreshing != null)
			{
				var refreshEventArgs = new CancelEventArgs();
				Refreshing(this, refreshEventArgs);
				if (refreshEventArgs.Cancel)
					return;
			}
			this.RefreshCore();
			this.RefreshChildren();
		}

		/// <summary>
		/// Occurs when the path of the element has changed.
		/// </summary>
		public event EventHandler PathChanged;

		protected void PathWasChanged()
		{
			if (this.PathChanged != null)
				this.PathChanged(this, EventArgs.Empty);
		}

		internal void AddCrossReference(CachedItemReference reference)
		{
			_crossReferencesToMe.Add(reference);
		}

		internal void RemoveCrossReference(CachedItemReference reference)
		{
			_crossReferencesToMe.Remove(reference);
		}

		internal void InformReferencesOfDeletion()
		{
			// Each reference sets itself to null, which makes any collection holding it drop this
			// item.
			foreach (var crossReference in _crossReferencesToMe)
				crossReference.ClearReference();
		}

		protected void NameWasChanged()
		{
			if (this.NameChanged != null)
				this.NameChanged(this, EventArgs.Empty);
		}

		public virtual void AddTableAlias(CachedDataSourceTableAlias alias)
		{
			throw new InvalidOperationException("Cannot create a Table Alias for anything but a table");
		}

		#region IDisposable Members

		void IDisposable.Dispose()
		{
			// Repeated Dispose calls do nothing.
			if (_disposed)
				return;
			if (_children != null)
			{
				_children.ItemsChanged -= Children_ItemsChanged;
				((IDisposable)_children).Dispose();
				_children = null;
			}
			_crossReferencesToMe.Clear();
			this.DisposeCore();
			_disposed = true;
		}

		#endregion
	}
}
