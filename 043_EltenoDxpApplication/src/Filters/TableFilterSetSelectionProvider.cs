/*
 * Exposes a filter collection's combined row selection as a data selection provider. The query,
 * the live-valid query and the streaming subscription are each passed on to the referenced
 * FilterCollection, which is read through Parent. The selection trigger combines the mutable
 * FilterCollection reference with that collection's FilteredRows property, so dependents
 * re-evaluate when either one changes. Both references are undoable document properties, created
 * by the constructor or restored by the serialization constructor under the same names
 * GetObjectData writes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
	[Serializable]
	[PersistenceVersion(2, 0)]
	[DoNotUseOutsideAssembly]
	internal class TableFilterSetSelectionProvider : DataSelectionProvider
	{
		/// <summary>
		/// A static declarer built from the static factory method below; it maps whichever
		/// FilterCollection is currently referenced to a trigger on its FilteredRows.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<FilterCollection> SelectionReferenceTrigger = new ReferenceTriggerDeclarer<FilterCollection>(SelectionReferenceTrigger_);
		private readonly UndoableCrossReferenceProperty<DataTable> dataTable;
		private readonly UndoableCrossReferenceProperty<FilterCollection> filterCollection;

		#region Constructor

		public TableFilterSetSelectionProvider(DataTable table, FilterCollection parent)
		{
			CreateProperty(PrivatePropertyNames.DataTable, out this.dataTable, table);
			CreateProperty(PrivatePropertyNames.FilterCollection, out this.filterCollection, parent);
		}

		#endregion Constructor

		#region Protected [Comparison/Cloning/InitializationOrSerialization/EventHandlingOrInitialization/TriggerGeneration]

		protected override Trigger SelectionTrigger(DocumentNode node)
		{
			// Combines changes to this node's FilterCollection reference with the trigger that
			// SelectionReferenceTrigger yields for the referenced collection.
			return Trigger.CreateMutablePropertyTrigger<FilterCollection>(node, PrivatePropertyNames.FilterCollection, SelectionReferenceTrigger);
		}

		/// <summary>
		/// It is called from static constructor, so it has to be static!
		/// </summary>
		private static Trigger SelectionReferenceTrigger_(FilterCollection filterCollection)
		{
			return Trigger.CreatePropertyTrigger(filterCollection, FilterCollection.PropertyNames.FilteredRows);
		}

		#endregion Protected [Comparison/Cloning/InitializationOrSerialization/EventHandlingOrInitialization/TriggerGeneration]

		#region Public [Methods/Properties/Indexers]

		public override Selection GetQuery()
		{
			return Parent.FilterSelection;
		}

		public override bool TryGetQueryValidInLive(out Selection selection)
		{
			// The parent's result and out value are passed through unchanged, so a false return
			// carries whatever selection the parent set.
			return Parent.TryGetFilterSelectionValidInLive(out selection);
		}

		public override StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			return Parent.SubscribeToStreamingData();
		}

		public override IList<DataColumn> CurrentModifiedFilterColumns
		{
			get
			{
				// A new list is built on each read, so callers can change it freely. A column used
				// by two modified filters is added twice, because nothing removes duplicates.
				List<DataColumn> columns = new List<DataColumn>();
				foreach (Filter filter in Parent)
				{
					// Only filters with ModifiedSymbols set contribute. A filter that is neither a
					// ColumnFilter nor a HierarchyFilter, or that has no column reference, is
					// skipped.
					if (filter.ModifiedSymbols)
					{
						ColumnFilter cf = filter.FilterBase as ColumnFilter;
						if (cf != null && cf.DataColumnReference != null)
							columns.Add(cf.DataColumnReference);
						else
						{
							// This test also runs for a ColumnFilter whose reference is null; the
							// cast to HierarchyFilter then yields null, so nothing is added.
							HierarchyFilter hf = filter.FilterBase as HierarchyFilter;
							if (hf != null && hf.DataColumnReference != null)
								columns.Add(hf.DataColumnReference);
						}
					}
				}
				return columns;
			}
		}

		#endregion Public [Methods/Properties/Indexers]

		#region Protected and Private [Constructor/Initialize/Methods/Properties/Indexers]

		#region Serialization

		protected TableFilterSetSelectionProvider(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			// Reads the two references in the same order and under the same names that
			// GetObjectData writes them.
			DeserializeProperty(info, context, PrivatePropertyNames.DataTable, out this.dataTable);
			DeserializeProperty(info, context, PrivatePropertyNames.FilterCollection, out this.filterCollection);
		}

#pragma warning disable 61042
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
#pragma warning restore 61042
		{
			base.GetObjectData(info, context);
			SerializeProperty<DataTable>(info, context, this.dataTable);
			SerializeProperty<FilterCollection>(info, context, this.filterCollection);
		}

		#endregion Serialization

		/// <summary>
		/// Every delegating member reads the filter collection through this property; if the
		/// reference holds null, those members fail when they dereference it.
		/// </summary>
		private FilterCollection Parent
		{
			get { return filterCollection.Value; }
		}

		/// <summary>
		/// PrivatePropertyNames class
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }
			public static readonly PropertyName DataTable = CreatePropertyName("DataTable");
			public static readonly PropertyName FilterCollection = CreatePropertyName("FilterCollection");
		}

		#endregion Protected and Private [Constructor/Initialize/Methods/Properties/Indexers]
	}
}
