using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using SortOrder = Elteno.Dxp.Data.SortOrder;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The measure a <see cref="SummaryTable"/> is sorted by, and in which direction.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class SummaryTableSortColumn : DocumentNode
	{
		/// <summary>
		/// Base class for all properties used by <see cref="SummaryTableSortColumn"/> in event
		/// handlers, bindings and undo/redo descriptions.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The measure to sort by. It becomes null when the measure is removed.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName SortColumn = CreatePropertyName("SortColumn");

			/// <summary>
			/// The sort direction.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName SortOrder = CreatePropertyName("SortOrder");

			/// <summary>
			/// Base constructor for implicitly derived classes.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		private readonly UndoableCrossReferenceProperty<SummaryTableAggregationColumn> sortColumn;
		private readonly UndoableProperty<SortOrder> sortOrder;

		internal SummaryTableSortColumn(SummaryTableAggregationColumn sortColumn, SortOrder sortOrder)
		{
			CreateProperty(PropertyNames.SortColumn, out this.sortColumn, sortColumn);
			CreateProperty(PropertyNames.SortOrder, out this.sortOrder, sortOrder);
		}

		/// <summary>
		/// This constructor is used during deserialization.
		/// </summary>
		private SummaryTableSortColumn(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.SortColumn, out this.sortColumn);
			DeserializeProperty(info, context, PropertyNames.SortOrder, out this.sortOrder);
		}

		/// <summary>
		/// Gets the measure to sort by, or null when it has been removed.
		/// </summary>
		public SummaryTableAggregationColumn SortColumn
		{
			[ApiVersion("2.0")]
			get { return this.sortColumn.Value; }
		}

		/// <summary>
		/// Gets the sort direction.
		/// </summary>
		public SortOrder SortOrder
		{
			[ApiVersion("2.0")]
			get { return this.sortOrder.Value; }
		}

		/// <summary>
		/// Called when objects are being constructed during serialization.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.sortColumn);
			SerializeProperty(info, context, this.sortOrder);
		}
	}
}
