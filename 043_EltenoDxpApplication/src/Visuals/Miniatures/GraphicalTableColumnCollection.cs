using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// Column family for the GraphicalTable.
	/// </summary>
	[Serializable, ApiVersion("4.0.0"), PersistenceVersion(9, 0)]
	public sealed class GraphicalTableColumnCollection : DocumentNode, IEnumerable<GraphicalTableColumn>
	{
		/// <summary>
		/// An undoable list, so adds, removes and moves become part of the document's undo history.
		/// </summary>
		private readonly UndoableList<GraphicalTableColumn> items;

		/// <summary>
		/// Represents the property names of the <see cref="GraphicalTableColumnCollection"/> class.
		/// </summary>
		[ApiVersion("4.0.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() { }

			[ApiVersion("4.0.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}

		[DoNotUseOutsideAssembly]
		internal GraphicalTableColumnCollection()
		{
			CreateProperty(PropertyNames.Items, out items);
		}

		private GraphicalTableColumnCollection(SerializationInfo info, StreamingContext context) 
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Gets the number of items in this collection
		/// </summary>
		[ApiVersion("4.0.0")]
		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Gets the Column at the specified index 
		/// </summary>
		/// <param name="index">Index</param>
		[ApiVersion("4.0.0")]
		public GraphicalTableColumn this[int index]
		{
			get { return items[index]; }
		}

		/// <summary>
		/// Gets the Column with the specified Visualization.
		/// </summary>
		/// <param name="miniatureVisualization">miniatureVisualization.</param>
		/// <returns>A Column.</returns>
		[ApiVersion("4.0.0")]
		public GraphicalTableColumn GetColumn(MiniatureVisualization miniatureVisualization)
		{
			// Returns null when no column holds the given chart; the match is by reference.
			return items.FirstOrDefault(column => column.Visualization == miniatureVisualization);
		}

		/// <summary>
		/// Creates a new Column
		/// The type must be registered in the extension manager as a instance which supports like.
		/// </summary>
		/// <param name="miniatureVisualization">Out parameter which provides the created Miniature visualization.</param>
		/// <typeparam name="T">Type of the MiniatureVisualization</typeparam>
		/// <returns>A new Column.</returns>
		[ApiVersion("4.0.0")]
		public GraphicalTableColumn AddNew<T>(out T miniatureVisualization)
			where T : MiniatureVisualization
		{
			// Fails early when no VisualRegistry is reachable from this node, for example while
			// detached.
			Robustness.ValidateServiceAvailable(typeof(VisualRegistry), Context.GetService<VisualRegistry>());
			VisualFactory factory = Context.GetService<VisualRegistry>().LookupFactory(typeof(T));
			if (factory == null)
				throw new ArgumentException(Localization.Format("The VisualFactory for the type \"{0}\" could not be found.", typeof(T).Name));

			T miniViz = default(T);
			GraphicalTableColumn graphicalTableColumn = null;

			// Creating the chart, adding the column, sizing it and adding the axis detail all run
			// in one transaction, so they undo as a single step.
			Transactions.ExecuteTransaction(delegate
			{
				miniViz = (T)factory.Create(this);
				graphicalTableColumn = new GraphicalTableColumn(miniViz);
				items.Add(graphicalTableColumn);
				// The width is set after the column is added to the list, so it is applied to a
				// column already in the document.
				graphicalTableColumn.Width = miniViz.GetDefaultGrapicalTableColumnSize();

				// Add the AxisDetail
				miniViz.GetDetails().Items.AddNamedItem(new AxisDetailItem(miniViz.RowAxis));
			});

			// The out value is assigned only after the transaction finishes; it stays null if
			// creation throws.
			miniatureVisualization = miniViz;
			return graphicalTableColumn;
		}

		/// <summary>
		/// Clears all items from the collection.
		/// </summary>
		[ApiVersion("4.0.0")]
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the <see cref="GraphicalTableColumnCollection"/>.
		/// </summary>
		/// <param name="item"><see cref="GraphicalTableColumn"/> to remove.</param>
		/// <returns><c>true</c> if the object was successfully removed; otherwise <c>false</c>.</returns>
		[ApiVersion("4.0.0")]
		public bool Remove(GraphicalTableColumn item)
		{
			return items.Remove(item);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An IEnumeratot</returns>
		[ApiVersion("4.0.0")]
		IEnumerator IEnumerable.GetEnumerator() 
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An IEnumerator</returns>
		[ApiVersion("4.0.0")]
		public IEnumerator<GraphicalTableColumn> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		/// <summary>
		/// Determines the index of a specific item in the collection.
		/// </summary>
		/// <param name="item">The <see cref="GraphicalTableColumn"/>to locate in the collection.</param>
		/// <returns>The index of item if found in the collection; otherwise, -1.</returns>
		[ApiVersion("4.0.0")]
		public int IndexOf(GraphicalTableColumn item) 
		{
			return items.IndexOf(item);
		}

		/// <summary>
		/// Removes the GraphicalTableColumn at the specified index.
		/// </summary>
		/// <param name="index">The index of the GraphicalTableColumn to remove.</param>
		[ApiVersion("4.0.0")]
		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}
        
        /// <summary>
        /// Duplicates the column and inserts the duplicate after the source column in this collection.
        /// </summary>
        /// <param name="column">The column to be duplicated. Must be a member of this collection.</param>
        /// <returns>The duplicated column.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="column"/> is <c>null</c>.</exception>
        /// <exception cref="NotAttachedException">The document node column is not attached to a document node tree.</exception>
        [ApiVersion("4.5.0")]
        public GraphicalTableColumn AddDuplicate(GraphicalTableColumn column)
        {
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("column", column);
            if (!column.IsAttached)
            {
                throw ExceptionHelper.Argument("The column must be attached to the document to be duplicated.");
            }

            GraphicalTableColumn duplicate = column.InternalDuplicate();
            
            // Appends at the end when the source column is attached but is not in this collection.
            int newColumnIndex = Count;
            int sourceIndex = items.IndexOf(column);
            if (sourceIndex >= 0)
            {
                newColumnIndex = sourceIndex + 1;
            }
            InternalTransaction(delegate
            {
                items.Insert(newColumnIndex, duplicate);
                // Renaming happens inside the same transaction as the insert, so undo removes the
                // column and the new name together.
                EnsureUniqueTitle(duplicate);
            });

            return duplicate;
        }

        private void EnsureUniqueTitle(GraphicalTableColumn column)
        {
            // The new column and blank titles are left out, so an empty title is compared only
            // with real names.
            string[] existingTitles = items
                .Where(c => c != column && !string.IsNullOrWhiteSpace(c.Title))
                .Select(c => c.Title)
                .ToArray();
            column.Title = NameString.CreateUniqueName(column.Title, existingTitles);
        }

		/// <summary>
		/// Moves a column from af fromIndex to a toIndex in this collection.
		/// </summary>
		/// <param name="fromIndex">The index of the GraphicalTableColumn to remove.</param>
		/// <param name="toIndex">The index to where it should be moved.</param>
		[ApiVersion("4.0.0")]
		public void Move(int fromIndex, int toIndex)
		{
		    items.Move(fromIndex, toIndex);
		}

		/// <summary>
		/// An out-of-range index is clamped, for example -3 becomes 0 and 9 becomes Count.
		/// </summary>
		internal GraphicalTableColumn InsertNew<T>(int index, out T miniatureVisualization) 
            where T : MiniatureVisualization
		{
			index = Math.Max(0, index);
			index = Math.Min(Count, index);

			GraphicalTableColumn column = null;
			T miniViz = default(T);
			Transactions.ExecuteTransaction(delegate
			{
				// AddNew always appends, so the new column is at Count - 1 and is then moved to
				// the requested index.
				column = AddNew(out miniViz);
				miniViz.AutoConfigure();
				Move(Count - 1, index);
			});

			miniatureVisualization = miniViz;
			return column;
		}

		internal void OnDropDataColumn<T>(DataColumn dataColumn) 
			where T : MiniatureVisualization
		{
            Transactions.ExecuteTransaction(delegate
            {
				T miniViz;
                // Count puts the new column last; the data column is applied only after
                // auto-configuration, inside one transaction.
                InsertNew(Count, out miniViz);
                miniViz.ApplyDataColumn(dataColumn);
            });
		}

		internal TVisualization SwitchVisualization<TVisualization>(GraphicalTableColumn column)
			where TVisualization : MiniatureVisualization
		{
			Robustness.ValidateArgumentNotNull("column", column);
			if (!column.IsAttached)
			{
				throw ExceptionHelper.Argument("The column must be attached to the document to be switched.");
			}

			int columnIndex = items.IndexOf(column);
			// Returns null without changing anything when the column belongs to another
			// collection.
			if (columnIndex < 0)
			{
				return null;
			}

			TVisualization miniVisualization = default(TVisualization);
			InternalTransaction(delegate
			{
				// Inserting at the old index shifts the old column one place right, and removing
				// it afterwards leaves the new column in its original position.
				GraphicalTableColumn newColumn = InsertNew<TVisualization>(columnIndex, out miniVisualization);
				// Copies settings from the old chart before the old column is removed, while that
				// column is still attached.
				miniVisualization.InitFrom(column.Visualization);
				newColumn.Width = column.Width;
				newColumn.ShowTitle = column.ShowTitle;
				// A title the user gave the column moves to the new column; the old chart type's own
				// name, which auto-configuration gives a column, is left for the new type's name.
				if (column.Title != column.Visualization.TypeId.DisplayName)
				{
					newColumn.Title = column.Title;
				}
				Remove(column);
			});
			return miniVisualization;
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
