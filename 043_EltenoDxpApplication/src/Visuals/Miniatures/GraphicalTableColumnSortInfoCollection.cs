using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// Holds a collection of column sort info.
	/// </summary>
	[Serializable]
	[ApiVersion("4.0.0")]
	[PersistenceVersion(9, 0)]
	public sealed class GraphicalTableColumnSortInfoCollection : DocumentNode, IEnumerable<GraphicalTableColumnSortInfo>
	{
		private readonly UndoableList<GraphicalTableColumnSortInfo> items;

		[DoNotUseOutsideAssembly]
		internal GraphicalTableColumnSortInfoCollection()
		{
			CreateProperty(PropertyNames.Items, out items);
		}

		private GraphicalTableColumnSortInfoCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Adds a new item with the specified column to the collection.
		/// </summary>
		/// <param name="column">The column that will be added/toggled.</param>
		/// <returns>The new/existing sort info object or null if the specified column isn't sortable.</returns>
		[ApiVersion("4.0.0")]
		public GraphicalTableColumnSortInfo Add(GraphicalTableColumn column)
		{
			// A chart without sorting support yields null and adds nothing; a null column throws
			// on this dereference.
			if (!column.Visualization.SupportsSorting)
			{
				return null;
			}

			GraphicalTableColumnSortInfo sortInfo;
			// Adding a column that is already sorted returns its existing entry, so each column
			// has at most one entry.
			if (TryGetSortInfo(column, out sortInfo) == false)
			{
				sortInfo = new GraphicalTableColumnSortInfo(column);
				// The new entry is added at the end of the list.
				this.items.Add(sortInfo);
			}

			return sortInfo;
		}


		/// <summary>
		/// Clears the collection.
		/// </summary>
		[ApiVersion("4.0.0")]
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Removes a item from the collection.
		/// </summary>
		/// <param name="sortInfo">The info item to be removed.</param>
		[ApiVersion("4.0.0")]
		public void Remove(GraphicalTableColumnSortInfo sortInfo)
		{
			// Removing an entry that is not in the list does nothing.
			items.Remove(sortInfo);
		}

		/// <summary>
		/// Tries to find a sort info in the collection for a specified column.
		/// </summary>
		/// <param name="column">The column to be searched for.</param>
		/// <param name="sortInfo">The sort info object for the specified column or null if no such column is in the collection.</param>
		/// <returns>True is the requested column was found and false otherwise.</returns>
		[ApiVersion("4.0.0")]
		public bool TryGetSortInfo(GraphicalTableColumn column, out GraphicalTableColumnSortInfo sortInfo)
		{
			foreach (var info in this.items)
			{
				// Matching is by reference, and the first matching entry is returned.
				if (info.ColumnReference == column)
				{
					sortInfo = info;
					return true;
				}
			}
			sortInfo = null;
			return false;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An IEnumerator.</returns>
		IEnumerator IEnumerable.GetEnumerator() 
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A IEnumerator.</returns>
		[ApiVersion("4.0.0")]
		public IEnumerator<GraphicalTableColumnSortInfo> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		/// <summary>
		/// Represents the property names of the <see cref="GraphicalTableColumnSortInfoCollection"/> class.
		/// </summary>
		[ApiVersion("4.0.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{ }

			/// <summary>
			/// Specifies the name of the <see cref="Items"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}

		/// <summary>
		/// This member is for publish/internal use only.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, items);
		}
	}
}
