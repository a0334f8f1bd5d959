using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a collection of detail items
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	public sealed class DetailItemCollection : DocumentNode, IEnumerable<DetailItem>
	{
		/// <summary>
		/// List of property names for the <see cref="DetailItemCollection"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the PropertyNames class
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Gets the property name Items.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}

		/// <summary>
		/// An undoable list, so inserts, moves and removals take part in undo.
		/// </summary>
		private readonly UndoableList<DetailItem> items;

		internal DetailItemCollection()
		{
			CreateProperty(PropertyNames.Items, out items);
		}


		private DetailItemCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Gets the number of detail items in the collection.
		/// </summary>
		[ApiVersion("2.0")]
		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Gets a detail item with a specific index.
		/// </summary>
		[ApiVersion("2.0")]
		public DetailItem this[int index]
		{
			get { return items[index]; }
		}

		/// <summary>
		/// Adds a new expression to the detail items.
		/// </summary>
		/// <param name="expression">The expression to add.</param>
		[ApiVersion("2.0")]
		public ExpressionDetailItem AddExpression(string expression)
		{
			// Count as the index appends the item at the end.
			return InsertExpression(Count, expression);
		}

		/// <summary>
		/// Gets the index of the specified detail item.
		/// </summary>
		/// <param name="item">The item to get the index for.</param>
		[ApiVersion("2.0")]
		public int IndexOf(DetailItem item)
		{
			return items.IndexOf(item);
		}

		/// <summary>
		/// Inserts an expression at a certain index.
		/// </summary>
		/// <param name="index">The index where to add the expression.</param>
		/// <param name="expression">The expression to add.</param>
		[ApiVersion("2.0")]
		public ExpressionDetailItem InsertExpression(int index, string expression)
		{
			// A null expression throws before anything is inserted.
			Robustness.ValidateArgumentNotNull("expression", expression);

			ExpressionDetailItem column = new ExpressionDetailItem(expression);
			items.Insert(index, column);
			return column;
		}

		/// <summary>
		/// Moves an item from the index specified by oldIndex to the index specified by newIndex.
		/// </summary>
		/// <param name="oldIndex">The old index.</param>
		/// <param name="newIndex">The new index.</param>
		[ApiVersion("2.0")]
		public void Move(int oldIndex, int newIndex)
		{
			items.Move(oldIndex, newIndex);
		}

		/// <summary>
		/// Removes the specified detail item from the collection.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		[ApiVersion("2.0")]
		public bool Remove(DetailItem item)
		{
			// Named items can never be removed through the public API; the call returns false and
			// leaves the list unchanged.
			if (!CanRemove(item))
			{
				return false;
			}
			return items.Remove(item);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<DetailItem>)this).GetEnumerator();
		}

		/// <summary>
		/// Iterates the undoable list directly, so changing the collection while enumerating goes
		/// through that list's behaviour.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]	// We can't check the null reference since we have an iterator
		IEnumerator<DetailItem> IEnumerable<DetailItem>.GetEnumerator()
		{
			foreach (DetailItem item in items)
			{
				yield return item;
			}
		}

		/// <summary>
		/// Checks if a certain item can be removed from the detail items.
		/// </summary>
		internal static bool CanRemove(DetailItem item)
		{
			// Every item except a NamedDetailItem can be removed.
			return !(item is NamedDetailItem);
		}

		[DoNotUseOutsideAssembly]
		internal void AddNamedItem(NamedDetailItem item)
		{
			Robustness.ValidateArgumentNotNull("item", item);
			// Named items skip the expression path and are appended at the end.
			items.Add(item);
		}

		internal IEnumerable<ValueRendererSettings> ListRendererSettings()
		{
			// Only expression items contribute renderer settings, in list order.
			return this.OfType<ExpressionDetailItem>().Select(eItem => eItem.ValueRenderer);
		}

		/// <summary>
		/// Removes a specified detail item from the collection
		/// </summary>
		/// <param name="index">The index at which to remove the detail item</param>
		/// <param name="ignoreCanRemove">Determines if the canRemove check is to be ignored when removing an item</param>
		/// <returns>True if the removal was succesfull; otherwise false</returns>
		internal bool RemoveAt(int index, bool ignoreCanRemove = false)
		{
			// With ignoreCanRemove set the item is not even read, so a named item at that index is
			// removed too.
			if (!ignoreCanRemove)
			{
				DetailItem item = this[index];
				if (!CanRemove(item))
				{
					return false;
				}
			}
			items.RemoveAt(index);
			return true;
		}

		/// <summary>
		/// Populates a serialization information object with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The serialization information object to populate.</param>
		/// <param name="context">The streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, items);
		}
	}
}
