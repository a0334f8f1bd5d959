using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals.Maps {
    /// <summary>
    /// Represents a collection of WmsSublayers.
    /// </summary>
	[Serializable]
	[ApiVersion("6.5.0")]
	[PersistenceVersion(14, 0)]
	public sealed class WmsSublayerCollection : DocumentNode, IEnumerable<WmsSublayer>
	{
		private readonly UndoableList<WmsSublayer> items;

		/// <summary>
		/// Creates a new WmsSublayerCollection instance.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal WmsSublayerCollection()
		{
			// Items is an undoable list, so adds, removes, moves and clears go through the
			// document's undo tracking.
			CreateProperty(PropertyNames.Items, out items);
		}

		private WmsSublayerCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Gets the number of WmsSublayers in the collection.
		/// </summary>
		public int Count
		{
			[ApiVersion("6.5.0")]
			get { return items.Count; }
		}

		/// <summary>
		/// Gets the node at the specified index.
		/// </summary>
		/// <param name="index">The index to look for.</param>
		public WmsSublayer this[int index]
		{
			[ApiVersion("6.5.0")]
			get { return items[index]; }
		}

		/// <summary>
		/// Adds a new WmsSublayer to this WmsSublayerCollection.
		/// </summary>
		/// <param name="name">The name of the WmsSublayer.</param>
		/// <param name="styleName">The styleName of the WmsSublayer.</param>
		[ApiVersion("6.5.0")]
		public WmsSublayer AddNew(string name, string styleName)
		{
		    // Null names are rejected here; empty strings are allowed and match the sublayer
		    // defaults.
		    Robustness.ValidateArgumentNotNull("name", name);
            Robustness.ValidateArgumentNotNull("styleName", styleName);
			// The sublayer is fully set up before it is added, so the list never holds an unnamed
			// item.
			WmsSublayer item = new WmsSublayer 
			{
				Name = name,
				StyleName = styleName
			};
			items.Add(item);
            return item;
		}
		
		/// <summary>
		/// Removes all WmsSublayers from this collection.
		/// </summary>
		[ApiVersion("6.5.0")]
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Determines the index of a specific WmsSublayer in this collection.
		/// </summary>
		/// <param name="item">The node to locate.</param>
		[ApiVersion("6.5.0")]
		public int IndexOf(WmsSublayer item)
		{
			// Returns -1 when the item is not in the collection, as list IndexOf does.
			return items.IndexOf(item);
		}
		
		/// <summary>
		/// Reorders the contents of the collection by moving an WmsSublayer from one place to another.
		/// </summary>
		/// <param name="fromIndex">The zero-based index into the collection, of the node to move.</param>
		/// <param name="toIndex">The destination zero-based index to move the node to.</param>
		/// <exception cref="IndexOutOfRangeException">
		/// When <paramref name="fromIndex"/> and/or <paramref name="toIndex"/> are less than zero or greater than or equal to
		/// the number of items in the collection.
		/// </exception>
		[ApiVersion("6.5.0")]
		public void Move(int fromIndex, int toIndex)
		{
			items.Move(fromIndex, toIndex);
		}
		
		/// <summary>
		/// Removes the specified WmsSublayer from this collection.
		/// </summary>
		/// <param name="item">The node to remove.</param>
		[ApiVersion("6.5.0")]
		public bool Remove(WmsSublayer item)
		{
			Robustness.ValidateArgumentNotNull("item", item);
			// Removing an item that is not present throws instead of returning false, so the bool
			// result is true in practice.
			Robustness.ValidateArgumentSatisfiesCondition(
				this.Contains(item), "item", "The specified item is not contained in this collection.");
			return items.Remove(item);
		}

		/// <summary>
		/// Removes the WmsSublayer in the specified index location from this collection. 
		/// </summary>
		/// <param name="index">The zero based index of the WmsSublayer to remove.</param>
		[ApiVersion("6.5.0")]
		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>Returns an enumerator that iterates through the collection.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>Returns an enumerator that iterates through the collection.</returns>
		[ApiVersion("6.5.0")]
		public IEnumerator<WmsSublayer> GetEnumerator()
		{
		    // Enumerates the live list; changing the collection while enumerating it is not
		    // supported.
		    return items.GetEnumerator();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Only Items is written; the deserializing constructor reads it back under the same
			// property name.
			SerializeProperty(info, context, items);
		}

		#region Property names

		/// <summary>
		/// Lists the names of the properties in the WmsSublayerCollection class.
		/// </summary>
		[ApiVersion("6.5.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The WmsSublayers in the collection.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}

		#endregion
	}
}
