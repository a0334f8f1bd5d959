using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// An indexed property used for Axis Range for an Axis.
	/// </summary>
	[ApiVersion("2.1.0")]
	[Facade]
	public class IndexedAxisRange
	{
		/// <summary>
		/// The root value lives under CategoryKey.Empty; every other key is an override of it.
		/// </summary>
		private UndoableDictionary<CategoryKey, AxisRange> dictionary;

		internal IndexedAxisRange(UndoableDictionary<CategoryKey, AxisRange> dictionary)
        {
            this.dictionary = dictionary;
        }

		/// <summary>
		/// Returns the value of the indexed property fitted to all given keys.
		/// </summary>
		[ApiVersion("2.1.0")]
		public AxisRange this[params object[] keys]
		{
			[ApiVersion("2.1.0")]
			get
			{
                // The cast passes the caller's array through unchanged as the params argument.
                return IndexedProperty<AxisRange>.GetValue(dictionary, (object[])keys);
			}
			[ApiVersion("2.1.0")]
			set
			{
				// The given range is stored as it is for this key.
				IndexedProperty<AxisRange>.SetValue(value, dictionary, (object[])keys);
			}
		}

		/// <summary>
		/// Returns the value of the indexed property fitted to all given keys.
		/// </summary>
		[ApiVersion("2.1.0")]
		public AxisRange this[CategoryKey key]
		{
			[ApiVersion("2.1.0")]
			get
			{
				return IndexedProperty<AxisRange>.GetValue(dictionary, key);
			}
			[ApiVersion("2.1.0")]
			set
			{
				IndexedProperty<AxisRange>.SetValue(value, dictionary, key);
			}
		}

		/// <summary>
		/// Returns the value of the indexed property fitted to all given keys.
		/// </summary>
		internal AxisRange this[ICategoryKey key]
		{
			get
			{
				return IndexedProperty<AxisRange>.GetValue(dictionary, key);
			}
			set
			{
				IndexedProperty<AxisRange>.SetValue(value, dictionary, key);
			}
		}

		/// <summary>
		/// The root value for the property. When using categorized values, the root value is used as the default value when no specific category is found.
		/// </summary>
		[ApiVersion("2.1.0")]
		public AxisRange RootValue
		{
			[ApiVersion("2.1.0")]
			get
			{
                return IndexedProperty<AxisRange>.GetRootValue(dictionary);
			}
			[ApiVersion("2.1.0")]
			set
			{
				// A changed root replaces all category specific ranges in one internal
				// transaction; setting an equal root changes nothing.
				IndexedProperty<AxisRange>.SetRootValue(value, dictionary);
			}
		}
		
		/// <summary>
		/// Clear all specific values of the property (this operation does not change the root value).
		/// </summary>
		[ApiVersion("2.1.0")]
		public void Clear()
		{
			IndexedProperty<AxisRange>.Clear(dictionary);
		}

		/// <summary>
		/// Returns true if the indexed property contains a given category
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool Contains(params object[] keys)
		{
			return IndexedProperty<AxisRange>.Contains(dictionary, keys);
		}

		/// <summary>
		/// Returns true if the indexed property contains a given category
		/// </summary>
		[ApiVersion("2.1.0")]
		public bool Contains(CategoryKey key)
		{
			// Exact key match only, with no fallback.
			return IndexedProperty<AxisRange>.Contains(dictionary, key);
		}

		/// <summary>
		/// Removes only this exact key; lookups for it then fall back.
		/// </summary>
		internal void ClearValue(CategoryKey key)
		{
			IndexedProperty<AxisRange>.ClearValue(dictionary, key);
		}
	}
}
