using System;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// An indexed property used for Transform Types for an Axis.
	/// </summary>
	[ApiVersion("2.1.0")]
	[Facade]
	public class IndexedAxisTransformType
	{
        /// <summary>
        /// The root lives under CategoryKey.Empty; lookups fall back from specific keys to it.
        /// </summary>
        private UndoableDictionary<CategoryKey, AxisTransformType> dictionary;

        internal IndexedAxisTransformType(UndoableDictionary<CategoryKey, AxisTransformType> dictionary)
        {
            this.dictionary = dictionary;
        }

		/// <summary>
		/// Returns the value of the indexed property fitted to all given keys.
		/// </summary>
		[ApiVersion("2.1.0")]
		public AxisTransformType this[params object[] keys] 
		{
			[ApiVersion("2.1.0")]
			get
			{
                // The cast makes sure the array itself is passed as the params argument and not
                // wrapped in another array.
                return IndexedProperty<AxisTransformType>.GetValue(dictionary, (object[])keys);
			}
			[ApiVersion("2.1.0")]
			set
			{
                // Values are stored as given; there is no null check here, unlike
                // IndexedFormatter<T>.
                IndexedProperty<AxisTransformType>.SetValue(value, dictionary, (object[])keys);
			}
		}

		/// <summary>
		/// Returns the value of the indexed property fitted to all given keys.
		/// </summary>
		[ApiVersion("2.1.0")]
		public AxisTransformType this[CategoryKey key]
		{
			[ApiVersion("2.1.0")]
			get
			{
				return IndexedProperty<AxisTransformType>.GetValue(dictionary, key);
			}
			[ApiVersion("2.1.0")]
			set
			{
				IndexedProperty<AxisTransformType>.SetValue(value, dictionary, key);
			}
		}

		/// <summary>
		/// Returns the value of the indexed property fitted to all given keys.
		/// </summary>
		internal AxisTransformType this[ICategoryKey key]
		{
			get
			{
				return IndexedProperty<AxisTransformType>.GetValue(dictionary, key);
			}
			set
			{
				IndexedProperty<AxisTransformType>.SetValue(value, dictionary, key);
			}
		}

		/// <summary>
		/// The root value for the property. When using categorized values, the root value is used as the default value when no specific category is found.
		/// </summary>
		[ApiVersion("2.1.0")]
		public AxisTransformType RootValue
		{
			[ApiVersion("2.1.0")]
			get
			{
                return IndexedProperty<AxisTransformType>.GetRootValue(dictionary);
			}
			[ApiVersion("2.1.0")]
			set
			{
				// A changed root replaces all category specific values; setting the same root
				// keeps them.
				IndexedProperty<AxisTransformType>.SetRootValue(value, dictionary);
			}
		}
		
		/// <summary>
		/// Clear all specific values of the property (this operation does not change the root value).
		/// </summary>
		[ApiVersion("2.1.0")]
		public void Clear()
		{
			IndexedProperty<AxisTransformType>.Clear(dictionary);
		}

		/// <summary>
		/// Returns true if the indexed property contains a given category
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool Contains(params object[] keys)
		{
			return IndexedProperty<AxisTransformType>.Contains(dictionary, keys);
		}


		/// <summary>
		/// Returns true if the indexed property contains a given category
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool Contains(CategoryKey key)
		{
			return IndexedProperty<AxisTransformType>.Contains(dictionary, key);
		}

		/// <summary>
		/// True when every stored value, the root included, equals the root, so the overrides
		/// change nothing in practice.
		/// </summary>
		internal bool ContainsSameValue()
		{
			var rootValue = IndexedProperty<AxisTransformType>.GetRootValue(dictionary);
			foreach (var formatter in dictionary.Values)
			{
				// Compared with != on AxisTransformType, not with Equals.
				if (rootValue != formatter)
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
			IndexedProperty<AxisTransformType>.ClearValue(dictionary, key);
		}
	}
}
