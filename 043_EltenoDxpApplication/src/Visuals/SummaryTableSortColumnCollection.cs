using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using SortOrder = Elteno.Dxp.Data.SortOrder;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a collection of SummaryTableSortColumn. 
	/// </summary>
	[Serializable, ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class SummaryTableSortColumnCollection : DocumentNodeListBase<SummaryTableSortColumn>
	{
		/// <summary>
		/// Base class for all properties used by <see cref="SummaryTableSortColumnCollection"/> in event
		/// handlers, bindings and undo/redo descriptions.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNodeListBase<SummaryTableSortColumn>.PropertyNames
		{
			/// <summary>
			/// Base constructor for implicitly derived classes.
			/// </summary>
			protected PropertyNames()
			{
			}
		}


		internal SummaryTableSortColumnCollection()
		{
		}


		///<summary>
		/// This constructor is used during deserialization.
		///</summary>
		private SummaryTableSortColumnCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}


		/// <summary>
		/// Sets the specified column as sort column. Clears any previous sort columns.
		/// </summary>
		[ApiVersion("2.0")]
		public SummaryTableSortColumn Set(SummaryTableAggregationColumn colToSortBy, SortOrder sortOrder)
		{
			Robustness.ValidateArgumentNotNull("colToSortBy", colToSortBy);
			Robustness.ValidateEnum("sortOrder", typeof (SortOrder), sortOrder);
			// The column must sit under the same summary table as this collection, so a sort
			// column taken from another table is rejected before anything changes.
			if (!colToSortBy.Context.IsDescendantOf(Context.GetAncestor<SummaryTable>()))
			{
				throw new ArgumentException(Localization.Format("The column to sort by needs to be part of the same plot as the SortColumnCollection"));
			}
			// The node is built outside the transaction so it can be returned after the
			// transaction completes.
			var col = new SummaryTableSortColumn(colToSortBy, sortOrder);
			// Clear and add run as one transaction so an undo restores the previous sort column in
			// a single step and no listener sees an empty list in between.
			InternalTransaction(delegate
			                    	{
			                    		InternalClear();
			                    		InternalAdd(col);
			                    	});
			return col;
		}

		/// <summary>
		/// A method for the declaration of the event handlers in this class.
		/// </summary>
		/// <param name="eventManager">InternalEventManager used to maintain the event handlers.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// Fires when the SortColumn property of any sort column below this list changes,
			// including when its target goes away.
			Trigger sortColumnChangedTrigger = Trigger.CreateSubTreeTrigger(this, typeof (SummaryTableSortColumn), new PropertyName[] { SummaryTableSortColumn.PropertyNames.SortColumn });
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, SortColumnChanged, sortColumnChangedTrigger);
		}

		/// <summary>
		/// Called when objects are being constructed during serialization.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// A sort column whose target has become null is dropped, so the list only holds sort
		/// columns that still point at a column.
		/// </summary>
		private void SortColumnChanged(DocumentNode node, PropertyName propertyName)
		{
			var cell = node as SummaryTableSortColumn;
			if (cell != null && cell.SortColumn == null)
			{
				InternalRemove(cell);
			}
		}
	}
}
