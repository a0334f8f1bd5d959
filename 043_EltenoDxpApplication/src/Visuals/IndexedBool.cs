using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// An indexed property used for attributes with a bool value.
	/// </summary>
	[ApiVersion("2.1.0")]
	[Facade]
	public class IndexedBool
	{
		/// <summary>
		/// The root value lives under CategoryKey.Empty; every other key is an override of it.
		/// </summary>
		private readonly UndoableDictionary<CategoryKey, bool> dictionary;


		internal IndexedBool(UndoableDictionary<CategoryKey, bool> dictionary)
		{
			this.dictionary = dictionary;
		}

		/// <summary>
		/// Returns the value of the indexed property fitted to all given keys.
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool this[params object[] keys]
		{
			[ApiVersion("2.1.0")]
			get
			{
				// Throws KeyNotFoundException when nothing matches and there is no root entry.
				return IndexedProperty<bool>.GetValue(dictionary, keys);
			}
			[ApiVersion("2.1.0")]
			set
			{
				// Setting false still stores an override; it does not clear the key. Use
				// ClearValue for that.
				IndexedProperty<bool>.SetValue(value, dictionary, keys);
			}
		}

		/// <summary>
		/// Returns the value of the indexed property fitted to all given keys.
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool this[CategoryKey key]
		{
			[ApiVersion("2.1.0")]
			get
			{
				return IndexedProperty<bool>.GetValue(dictionary, key);
			}
			[ApiVersion("2.1.0")]
			set
			{
				IndexedProperty<bool>.SetValue(value, dictionary, key);
			}
		}

        /// <summary>
        /// Returns the value of the indexed property fitted to all given keys.
        /// </summary>
        internal bool this[ICategoryKey key]
        {
			get
			{
				return IndexedProperty<bool>.GetValue(dictionary, key);
            }
			set
			{
				IndexedProperty<bool>.SetValue(value, dictionary, key);
            }
        }

		/// <summary>
		/// The root value for the property. When using categorized values, the root value is used as the default value when no specific category is found.
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool RootValue
		{
			[ApiVersion("2.1.0")]
			get
			{
				return IndexedProperty<bool>.GetRootValue(dictionary);
			}
			[ApiVersion("2.1.0")]
			set
			{
				// Changing the root removes every override, in one internal transaction; an
				// unchanged root keeps them.
				IndexedProperty<bool>.SetRootValue(value, dictionary);
			}
		}

		/// <summary>
		/// Clear all specific values of the property (this operation does not change the root value).
		/// </summary>
		[ApiVersion("2.1.0")]
		public void Clear()
		{
			// The root value stays; only the overrides are removed, and nothing is recorded when
			// there are none.
			IndexedProperty<bool>.Clear(dictionary);
		}

		/// <summary>
		/// Returns true if the indexed property contains a given category
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool Contains(CategoryKey key)
		{
			return IndexedProperty<bool>.Contains(dictionary, key);
		}

		/// <summary>
		/// Returns true if the indexed property contains a given category
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool Contains(params object[] keys)
		{
			return IndexedProperty<bool>.Contains(dictionary, keys);
		}

        /// <summary>
        /// True when the root is the only entry, or when every override has the root's value.
        /// </summary>
        internal bool ContainsSameValue()
        {
            var rootValue = IndexedProperty<bool>.GetRootValue(dictionary);
            foreach (var t in dictionary.Values)
            {
                if (rootValue != t)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Removes only this exact key; lookups for it then fall back.
        /// </summary>
        internal void ClearValue(CategoryKey key)
        {
            IndexedProperty<bool>.ClearValue(dictionary, key);
        }
    }
}
