/*
 * Groups preference objects by class name: a class holds an argument type and a list of entries,
 * and each entry pairs an identifier with a value and a default flag. Lookups first find the class
 * by ClassName, then the entry within it by Name, both by linear search. PreferenceClassCacheDiff
 * wraps one cache and adds entries to it, creating a class on first use. SetAsDefault clears the
 * flag on every entry of the class before setting it on one.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Preferences
{
	[Serializable]
	[PersistenceVersion(1, 0)]
	[DoNotUseOutsideAssembly]
	internal class PreferenceClassCacheClass
	{
		internal Type argumentType;
		internal string name;
		internal List<PreferenceClassCacheEntry> entries;

		public PreferenceClassCacheClass(string name, Type argumentType)
		{
			this.name = name;
			this.argumentType = argumentType;
			this.entries = new List<PreferenceClassCacheEntry>();
		}
	}

	[Serializable]
	[PersistenceVersion(1, 0)]
	[DoNotUseOutsideAssembly]
	internal class PreferenceClassCache
	{
		internal List<PreferenceClassCacheClass> classes;

		public PreferenceClassCache()
		{
			this.classes = new List<PreferenceClassCacheClass>();
		}

		public void Clear()
		{
			classes.Clear();
		}

		/// <summary>
		/// Returns a new list, so callers can change it without touching the cache.
		/// </summary>
		internal IList<string> GetAllClasses()
		{
			List<string> ret = new List<string>();
			foreach (PreferenceClassCacheClass klass in classes)
				ret.Add(klass.name);

			return ret;
		}

		internal void ClearDefault(string prefClass)
		{
			PreferenceClassCacheClass klass = classes.Find(cc => cc.name == prefClass);
			if (klass == null)
				return;

			// An unknown class name is a no-op.
			klass.entries.ForEach(entry => entry.isDefault = false);
		}

		internal void SetAsDefault(PreferenceObjectIdentifier id)
		{
			// If no entry matches, the class's existing defaults stay as they are.
			PreferenceClassCacheEntry entry = GetEntryFromObjectId(id);
			if (entry == null)
				return;

			ClearDefault(id.ClassName);
			entry.isDefault = true;
		}

		internal PreferenceClassCacheClass GetClassFromObjectId(PreferenceObjectIdentifier id)
		{
			int index = classes.FindIndex(cc => cc.name == id.ClassName);
			if (index > -1)
				return classes[index];
			else
				return null;
		}

		internal PreferenceClassCacheEntry GetEntryFromObjectId(PreferenceObjectIdentifier id)
		{
			PreferenceClassCacheClass klass = GetClassFromObjectId(id);
			if (klass == null)
				return null;

			return klass.entries.Find(ce => ce.id.Name == id.Name);
		}
	}

	[Serializable]
	[PersistenceVersion(1, 0)]
	[DoNotUseOutsideAssembly]
	internal class PreferenceClassCacheDiff
	{
		public void Add(PreferenceClassCacheEntry entry, Type valueType)
		{
			// An entry with the same class and name is removed first, then the new one is
			// appended, so a replaced entry moves to the end of the list.
			PreferenceClassCacheClass klass = items.GetClassFromObjectId(entry.id);

			PreferenceClassCacheEntry e = null;
			if (klass != null)
				e = items.GetEntryFromObjectId(entry.id);

			if (e != null)
				klass.entries.Remove(e);

			if (klass != null)
			{
				// The class's argument type is set only while it is still null, so a later,
				// different valueType does not overwrite it.
				if (klass.argumentType == null && valueType != null)
					klass.argumentType = valueType;

				klass.entries.Add(entry);
			}
			else
			{
				klass = new PreferenceClassCacheClass(entry.id.ClassName, valueType);
				klass.entries.Add(entry);
				items.classes.Add(klass);
			}
		}

		internal void Add(PreferenceObjectIdentifier id, object value, Type valueType, bool isDefault)
		{
			// When an entry with this id exists, that same entry is passed on and the given value
			// and isDefault are not applied to it.
			PreferenceClassCacheEntry entry = items.GetEntryFromObjectId(id);
			if (entry == null)
				entry = new PreferenceClassCacheEntry(id, value, isDefault);

			Add(entry, valueType);
		}

		private PreferenceClassCache items = new PreferenceClassCache();
		/// <summary>
		/// Returns the wrapped cache itself, so callers can change the diff's contents through it.
		/// </summary>
		public PreferenceClassCache Items
		{
			get { return items; }
		}

		internal void Clear()
		{
			items.Clear();
		}


	}

	[Serializable]
	[PersistenceVersion(1, 0)]
	[DoNotUseOutsideAssembly]
	internal class PreferenceClassCacheEntry
	{
		internal PreferenceObjectIdentifier id;
		internal object value;
		internal bool isDefault;

		public PreferenceClassCacheEntry(PreferenceObjectIdentifier id, object value, bool isDefault)
		{
			this.id = id;
			this.value = value;
			this.isDefault = isDefault;
		}
	}
}
