using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// Provides information about a column the in a table plot that is sorted.
	/// </summary>
	[Serializable]
	[ApiVersion("4.0.0")]
	[PersistenceVersion(9, 0)]
	public sealed class GraphicalTableColumnSortInfo : DocumentNode
	{
		/// <summary>
		/// A cross reference, so the entry keeps pointing at a column that lives elsewhere in the
		/// document rather than owning it.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<GraphicalTableColumn> columnReference;
		private readonly UndoableProperty<TablePlotColumnSortMode> sortMode;

		[DoNotUseOutsideAssembly]
		internal GraphicalTableColumnSortInfo(GraphicalTableColumn sortedColumn)
		{
			// A new sort entry starts in ascending mode.
			CreateProperty(PropertyNames.SortMode, out sortMode, TablePlotColumnSortMode.Ascending);
			CreateProperty(PropertyNames.ColumnReference, out columnReference, sortedColumn);
		}

		private GraphicalTableColumnSortInfo(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.SortMode, out sortMode);
			DeserializeProperty(info, context, PropertyNames.ColumnReference, out columnReference);
		}

		/// <summary>
		/// Gets the column reference that is being sorted
		/// </summary>
		[ApiVersion("4.0.0")]
		public GraphicalTableColumn ColumnReference
		{
			get { return columnReference.Value; }
		}

		/// <summary>
		/// Gets/sets the sort mode.
		/// </summary>
		[ApiVersion("4.0.0")]
		public TablePlotColumnSortMode SortMode
		{
			get { return sortMode.Value; }
			set { sortMode.Value = value; }
		}

		/// <summary>
		/// Represents the property names of the <see cref="GraphicalTableColumnSortInfo"/> class.
		/// </summary>
		[ApiVersion("4.0.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Specifies the name of the <see cref="ColumnReference"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ColumnReference = CreatePropertyName("ColumnReference");


			/// <summary>
			/// Specifies the name of the <see cref="SortMode"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName SortMode = CreatePropertyName("SortMode");
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// The trigger watches the column reference, so when the referenced column goes away
			// the entry can remove itself.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, ColumnReferenceChanged, Trigger.CreatePropertyTrigger(this, PropertyNames.ColumnReference));
		}

		/// <summary>
		/// This member is for publish/internal use only.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, sortMode);
			SerializeProperty(info, context, columnReference);
		}

		private void ColumnReferenceChanged(DocumentNode changednode, PropertyName propertyname)
		{
			// An entry whose column has gone is dropped from its parent collection, so no sort
			// entry points at nothing.
			if (this.ColumnReference == null)
				this.Context.GetAncestor<GraphicalTableColumnSortInfoCollection>().Remove(this);
		}
	}
}
