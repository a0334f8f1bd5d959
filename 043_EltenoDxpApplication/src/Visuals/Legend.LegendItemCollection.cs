namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	public sealed partial class Legend
	{
		/// <summary>
		/// Holds legend items.
		/// </summary>
		[ApiVersion("2.0")]
		[Serializable]
		[PersistenceVersion(2, 0)]
		public sealed class LegendItemCollection : DocumentNode, IEnumerable<LegendItem>
		{
			/// <summary>
			/// Encapsulates metadata about a LegendItemCollection properties.
			/// </summary>
			[ApiVersion("2.0")]
			public new abstract class PropertyNames : DocumentNode.PropertyNames
			{
				/// <summary>
				/// The internal protected constructor because this class should not be instantiated.
				/// </summary>
				protected PropertyNames()
				{
				}

				/// <summary>
				/// The name of the property that keeps track of the items in the collection.
				/// </summary>
				[ApiVersion("2.0")]
				public static readonly PropertyName Items = DocumentNode.PropertyNames.CreatePropertyName("Items");
			}

			/// <summary>
			/// Holds wrappers, not the items, so the collection stores cross references to items
			/// owned elsewhere.
			/// </summary>
			private readonly UndoableList<LegendItemReference> items;

			[DoNotUseOutsideAssembly]
			internal LegendItemCollection()
			{
				CreateProperty(PropertyNames.Items, out this.items);
			}

			/// <summary>
			/// Gets the number of legend items in the collection.
			/// </summary>
			[ApiVersion("2.0")]
			public int Count
			{
				get
				{
					return this.items.Count;
				}
			}

			/// <summary>
			/// Gets the legend item at the specified index in the collection.
			/// </summary>
			[ApiVersion("2.0")]
			public LegendItem this[int index]
			{
				get
				{
					// Can return null when the referenced item is gone, while the enumerator skips
					// such entries.
					return this.items[index].Item;
				}
			}

			/// <summary>
			/// Adds a legend item to the Items collection. This is an
			/// internal operation that is used when the visualization
			/// automatically sets up the legend.
			/// </summary>
			/// <param name="item">The item.</param>
			[DoNotUseOutsideAssembly]
			internal void AddItem(LegendItem item)
			{
				// Null items are ignored rather than rejected.
				if (item == null)
				{
					return;
				}

				this.items.Add(new LegendItemReference(item));
			}

			/// <summary>
			/// Removes the specified legend item from the collection.
			/// </summary>
			/// <param name="item">The item.</param>
			[DoNotUseOutsideAssembly]
			internal void RemoveItem(LegendItem item)
			{
				if (item == null)
				{
					return;
				}

				// Removes only the first matching entry; duplicates after it stay.
				for (int i = 0; i < this.items.Count; i++)
				{
					if (item.Equals(this.items[i].Item))
					{
						this.items.RemoveAt(i);
						return;
					}
				}
			}

			/// <summary>
			/// Sets the items of the legend item list.
			/// </summary>
			/// <param name="newItems">New list of legend items.</param>
			[DoNotUseOutsideAssembly]
			internal void SetItems(IEnumerable<LegendItem> newItems)
			{
				// Clears first, so the new list replaces the old one completely, in the given
				// order.
				this.items.Clear();

				// Update with the new list (capture Visible state should be discarded)
				foreach (LegendItem legendItem in newItems)
				{
					this.AddItem(legendItem);
				}
			}

			/// <summary>
			/// Deserializing constructor. For internal use only.
			/// </summary>
			/// <param name="info">The serialization info.</param>
			/// <param name="context">The streaming context.</param>
			private LegendItemCollection(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				this.DeserializeProperty<LegendItemReference>(info, context, PropertyNames.Items, out this.items);
			}

			/// <inheritdoc />
			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				this.SerializeProperty(info, context, this.items);
			}

			#region IEnumerable<LegendItem> Members

			/// <inheritdoc />
			IEnumerator<LegendItem> IEnumerable<LegendItem>.GetEnumerator()
			{
				foreach (LegendItemReference reference in this.items)
				{
					// Skips references whose item is null, so enumeration can give fewer items
					// than Count.
					if (reference.Item != null)
					{
						yield return reference.Item;
					}
				}
			}

			#endregion

			#region IEnumerable Members

			/// <inheritdoc />
			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable<LegendItem>)this).GetEnumerator();
			}

			#endregion
		}
	}
}
