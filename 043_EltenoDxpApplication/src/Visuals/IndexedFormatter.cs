using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A general purpose class for indexing a formatter by category keys.
	/// Usually the root value is used; the indexed property <strong>overrides</strong> the formatter for a specific category.
	/// If you want to clear the value for a specific category key, just assign null to that category key or use the Clear method.
	/// </summary>
	[ApiVersion("2.2.0")]
	[Facade]
	public sealed class IndexedFormatter<T> : IIndexedFormatter where T : DataFormatterBase
	{
		/// <summary>
		/// Holds the root value under CategoryKey.Empty plus one entry per overridden category key;
		/// every change goes through the undoable dictionary.
		/// </summary>
		private readonly UndoableDictionary<CategoryKey, T> dictionary;

		[DoNotUseOutsideAssembly]
		internal IndexedFormatter(UndoableDictionary<CategoryKey, T> dictionary)
		{
			this.dictionary = dictionary;
		}

		/// <summary>
		/// Indexer to get or set the value of the property based on the category values.
		/// </summary>
		/// <remarks>
		/// If the set property value is null then the value is cleared for the category and the RootValue is used. 
		/// The get property value is looked up for the category values, then for less specific category values. If none is found then the RootValue is returned.
		/// </remarks>
		[ApiVersion("2.2.0")]
		public T this[params object[] categories]
		{
			[ApiVersion("2.2.0")]
			get
			{
				return IndexedProperty<T>.GetValue(dictionary, categories);
			}
			[ApiVersion("2.2.0")]
			set
			{
				// Stored values are read-only copies, so a caller changing its own formatter
				// afterwards does not change what is stored here.
				if (value != null)
					IndexedProperty<T>.SetValue((T)value.AsReadOnly(), dictionary, categories);
				else
					IndexedProperty<T>.ClearValue(dictionary, categories);
			}
		}

		/// <summary>
		/// With keepSpecificValues false, an empty key goes through RootValue, and a changed root
		/// there drops every category specific value.
		/// </summary>
		internal void Set(CategoryKey key, T value, bool keepSpecificValues = false)
		{
			if (keepSpecificValues)
			{
				// An empty key with a null value stores default(T) as the root directly, so the
				// existing category specific values stay.
				if (key.IsEmpty && (value) == null)
				{
					IndexedProperty<T>.SetValue(default(T), dictionary, key);
				}
				else
				{
					// For a non-empty key a null value removes that override, so lookups fall back
					// to a less specific key or the root.
					this[key] = value;
				}
				return;
			}
			if (key.IsEmpty)
				RootValue = value;
			else
				this[key] = value;
		}
		/// <summary>
		/// Indexer to get or set the value of the property based on the category key.
		/// </summary>
		/// <remarks>
		/// If the set property value is null then the value is cleared for the category key and the RootValue is used. 
		/// The get property value is looked up for the category key, then for less specific keys. If none is found then the RootValue is returned.
		/// </remarks>
		[ApiVersion("2.2.0")]
		public T this[CategoryKey categories]
		{
			[ApiVersion("2.2.0")]
			get
			{
				return IndexedProperty<T>.GetValue(dictionary, categories);
			}
			[ApiVersion("2.2.0")]
			set
			{
				// Assigning null removes the entry instead of storing null, so the key no longer
				// shows up in Categories or Contains.
				if (value != null)
					IndexedProperty<T>.SetValue((T)value.AsReadOnly(), dictionary, categories);
				else
					IndexedProperty<T>.ClearValue(dictionary, categories);
			}
		}
		
		
		/// <summary>
		/// Get all categories that have categorized formatting, including empty.
		/// </summary>
		public IEnumerable<CategoryKey> Categories
		{
			// The keys include CategoryKey.Empty whenever a root value has been set.
			[ApiVersion("2.2.0")]
			get
			{
				return dictionary.Keys;
			}
		}

		/// <summary>
		/// Clears the indexed property.
		/// </summary>
		[ApiVersion("2.2.0")]
		public void Clear()
		{
			IndexedProperty<T>.Clear(dictionary);
		}


		/// <summary>
		/// Returns true if the indexed property contains a given category
		/// </summary>
		[ApiVersion("2.2.0")]
		public bool Contains(params object[] category)
		{
			return IndexedProperty<T>.Contains(dictionary, category);
		}


		/// <summary>
		/// Returns true if the indexed property contains a given category
		/// </summary>
		[ApiVersion("2.2.0")]
		public bool Contains(CategoryKey category)
		{
			return IndexedProperty<T>.Contains(dictionary, category);
		}

		/// <summary>
		/// The <see cref="Elteno.Dxp.Data.Formatters.IDataFormatter">Formatter</see> that is used for those members or axis cells that does not have a specific formatter for the given category combination.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal T RootValue
		{
			get
			{
				return IndexedProperty<T>.GetRootValue(dictionary);
			}
			set
			{
				if (value != null)
					IndexedProperty<T>.SetRootValue((T)value.AsReadOnly(), dictionary);
				else
					IndexedProperty<T>.SetRootValue(default(T), dictionary);
			}
		}

		/// <summary>
		/// Only non-null entries count, so a null root with no overrides makes the formatter empty.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool IsEmpty
		{
			get
			{
				foreach (var item in dictionary.Values)
				{
					if (item != null)
						return false;
				}
				return true;
			}
		}

		bool IIndexedFormatter.IsEmpty
		{
			get
			{
				return IsEmpty;
			}
		}

		bool IIndexedFormatter.IsEmptyCategory(CategoryKey category)
		{
			return IsEmptyCategory(category);
		}

		[DoNotUseOutsideAssembly]
		internal bool IsEmptyCategory(CategoryKey category)
		{
			T existingValue;
			// An absent key and a key stored with null are both treated as empty.
			if (!dictionary.TryGetValue(category, out existingValue))
				return true;
			if (existingValue == null)
				return true;
			return false;
		}

		/// <summary>
		/// Counts only non-null entries; a null root is not counted, unlike
		/// IndexedProperty&lt;T&gt;.Count, which counts every entry.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal int Count
		{
			get
			{
				var i = 0;
				foreach (var item in dictionary.Values)
				{
					if (item != null)
						i++;
				}

				return i;
			}
		}

		int IIndexedFormatter.Count
		{
			get
			{
				return Count;
			}
		}

		/// <summary>
		/// Goes through the fallback lookup, so a key with no override of its own still gets a
		/// formatter from a less specific key or the root.
		/// </summary>
		IDataFormatter IIndexedFormatter.GetFormatter(CategoryKey key)
		{
			return this[key];
		}
	}
}
