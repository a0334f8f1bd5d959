using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Service class which contains the code for the Most Recently Used list.
	/// </summary>
	internal abstract class MRUListService
	{
		private readonly object threadLock = new object();
		private readonly int maxNumberOfEntries;

		private List<MRUListItem> items;
		private MRUListBase settings;

		/// <summary>
		/// The Preferences for this instance
		/// </summary>
		protected class MRUListBase : PreferenceBase
		{
			private PreferenceProperty<List<MRUListItem>> recentlyUsedItems;

			/// <summary>
			/// Constructor
			/// </summary>
			protected MRUListBase(string name, PreferencePersistenceScope persistenceScope)
			{
				recentlyUsedItems = AddPreference(new PreferenceProperty<List<MRUListItem>>(name, "1.0", persistenceScope, PreferenceUsage.SingleUser, new List<MRUListItem>()));				
			}

			/// <summary>
			/// Gets the Preference Category
			/// </summary>
			public override string Category
			{
				get { return "AnalysisApplication"; }
			}

			/// <summary>
			/// Gets the Preference SubCategory
			/// </summary>
			public override string SubCategory
			{
				get { return "MRUSettings"; }
			}


			/// <summary>
			/// Contains the MRU items.
			/// </summary>
			/// <remarks>
			/// IMPORTANT: Don't change the type of this property to anything defined
			/// outside mscorlib, since it must be loadable even if the Core isn't loaded.
			/// In particular, don't use a <see cref="System.Collections.Generic.ReadOnlyCollection{T}" />,
			/// since it will fail to load outside the Core.</remarks>
			public List<MRUListItem> RecentlyUsed
			{
				get { return recentlyUsedItems.Value; }
				set
				{
					// Assigns a new list so the preference sees a changed value even when the
					// caller passes back the live list.
					var copy = new List<MRUListItem>();
					foreach (MRUListItem item in value)
					{
						copy.Add(item);
					}
					recentlyUsedItems.Value = copy;
				}
			}
		}

		/// <summary>
		/// Constructs a new MRU List with maxEntries = 100
		/// </summary>
		protected MRUListService()
			: this(100)
		{
		}

		/// <summary>
		/// Constructs a MRU List with maxEntries
		/// </summary>
		/// <param name="maxEntries">The max number of entries.</param>
		protected MRUListService(int maxEntries)
		{
			this.maxNumberOfEntries = maxEntries;
			this.items = new List<MRUListItem>();
		}

		internal void Initialize(PreferenceManager preferenceManager)
		{
			Robustness.ValidateArgumentNotNull("preferenceManager", preferenceManager);
			lock (this.threadLock)
			{
				this.settings = this.GetPreferenceCore(preferenceManager);

				bool itemWereRemoved = false;

				List<MRUListItem> recentlyUsed = this.settings.RecentlyUsed;
				// Old entries sit at the front of the list, so trimming drops the oldest first.
				// With a limit of 100 and 103 saved entries, the first three are removed.
				while (recentlyUsed.Count > maxNumberOfEntries)
				{
					itemWereRemoved = true;
					recentlyUsed.RemoveAt(0);
				}

				// The service shares this list with the settings and changes it in place from now
				// on.
				this.items = recentlyUsed;

				// Saved only when trimming changed the stored list.
				if (itemWereRemoved)
				{
					this.settings.RecentlyUsed = recentlyUsed;
					this.settings.Save();
				}
			}
		}

		/// <summary>
		/// Adds a item to the Most Recently Used list.
		/// The row is added last in the list.
		/// </summary>
		/// <param name="filePath">File path to the item to add.</param>
		public void AddFilePath(string filePath)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);

			AddEntry(new MRUListFileItem(filePath));
		}

		/// <summary>
		/// Flag if the MRUItems logging should be turned off. This can be used if multiple MRUItems need to be added too the log in the same operation, but only the final MRUItem should be stored.
		/// </summary>
		public bool IsBlocked
		{
			// No member shown here reads this flag, so adding entries still saves while it is set.
			get; private set;
		}

		/// <summary>
		/// Removes file path from list
		/// </summary>
		/// <param name="filePath">Path to file to remove</param>
		public void RemoveFilePath(string filePath)
		{
			RemoveEntry(new MRUListFileItem(filePath));
		}

		/// <summary>
		/// Adds a library entry to the Most Recently Used list.
		/// The row is added last in the list.
		/// </summary>
		/// <param name="libraryEntry">Library entry of the item to add.</param>
		public void AddLibraryEntry(LibraryEntry libraryEntry)
		{
			Robustness.ValidateArgumentNotNull("libraryEntry", libraryEntry);

			AddEntry(new MRUListLibraryItem(libraryEntry.Id, libraryEntry.Title, libraryEntry.ItemType.Type, libraryEntry.IsFavoriteField, libraryEntry.FavoriteCount));
		}

		/// <summary>
		/// Removes the specified entry from the list.
		/// </summary>
		/// <param name="entry">item to remove from</param>
		public virtual void RemoveEntry(MRUListItem entry)
		{
			lock (this.threadLock)
			{
				// Equality is by value, so a new item with the same path or Id removes the stored
				// one.
				if (items.Contains(entry))
				{
					items.Remove(entry);
					// Settings must be initialized first, or this throws a NullReferenceException.
					this.settings.RecentlyUsed = items;
					this.settings.Save();
				}
			}
		}

		/// <summary>
		/// Clears the most recently used list
		/// </summary>
		public void Clear()
		{
			lock (this.threadLock)
			{
				items.Clear();
				this.settings.RecentlyUsed = items;
				this.settings.Save();
			}
		}

		/// <summary>
		/// Gets the entries in the MRU list. Items are returned in reverse chronological order, most recent first.
		/// </summary>
		/// <remarks>
		/// IMPORTANT: Don't change the return type of this method to anything defined
		/// outside mscorlib, since it must be loadable even if the Core isn't loaded.
		/// </remarks>
		public IList<MRUListItem> GetEntries()
		{
			lock (this.threadLock)
			{
				List<MRUListItem> result = new List<MRUListItem>(items);
				result.Reverse();
				return result;
			}
		}

		/// <summary>
		/// Gets the entries in the MRU list. Items are returned in reverse chronological order, most recent first.
		/// </summary>
		/// <param name="limit">The maximum number of items to retrieve.</param>
		public IList<MRUListItem> GetEntries(int limit)
		{
			lock (this.threadLock)
			{
				// A limit of zero or less gives an empty result; a limit above the count returns
				// everything. With 10 items and a limit of 3, indexes 7 to 9 are returned, newest
				// first.
				int minIndex = Math.Max(items.Count - limit, 0);
				List<MRUListItem> result = new List<MRUListItem>();
				for(int i = minIndex; i < items.Count; i++)
				{
					result.Add(items[i]);
				}
				result.Reverse();
				return result;
			}
		}

		/// <summary>
		/// This method Adds an enrty to the MRU services list. 
		/// If the item is already in the list it is removed and added last in the list.
		/// </summary>
		/// <param name="entry">MRU item to add</param>
		/// <remarks>This method is intended for defining subclasses, not for general use.</remarks>
		public virtual void AddEntry(MRUListItem entry)
		{
			Robustness.ValidateArgumentNotNull("entry", entry);
			
			lock (this.threadLock)
			{
				if (items.Contains(entry))
				{
					// The stored equal item is removed and the new instance is added, so the
					// newest data, such as a display name, replaces the old.
					MRUListItem current = items.Find(e => e.Equals(entry));
					items.Remove(current);
				}
				items.Add(entry);
				// Only one entry can be over the limit here, because the list is trimmed at
				// Initialize and after every add.
				if (items.Count > this.maxNumberOfEntries)
				{
					items.RemoveAt(0);
				}
				
				this.settings.RecentlyUsed = items;
				this.settings.Save();
			}
		}

		/// <summary>
		/// Blocks all storage of items in the MRU log until the instance returned from this method is disposed.
		/// </summary>
		public IDisposable Block()
		{
			return new Blocker(this);
		}

		private class Blocker : IDisposable
		{
			private readonly MRUListService service;
			private readonly bool oldBlocked;
			public Blocker(MRUListService mruListService)
			{
				service = mruListService;
				// The previous value is saved so nested blocks restore correctly, if they are
				// disposed in reverse order.
				oldBlocked = mruListService.IsBlocked;
				service.IsBlocked = true;
			}
			public void Dispose()
			{
				service.IsBlocked = oldBlocked;
			}
		}

		/// <summary>
		/// Retrieve the preferences object
		/// </summary>
		protected abstract MRUListBase GetPreferenceCore(PreferenceManager manager);
	}
}
