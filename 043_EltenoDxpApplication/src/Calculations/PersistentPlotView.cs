/*
 * Captures a visual's filtering and marking selections when constructed, so they can be stored in
 * the document and later put back on a line chart. The constructor duplicates each marking
 * selection into the markings list. For a filtering selection, it snapshots the matching filtering
 * scheme into filterCopy, keeps a duplicate of the filtering with its providers cleared, and
 * inserts a placeholder marking at index 0. InitFilterSelections later prunes that snapshot to the
 * chart's relevant tables and turns it into a fixed selection at index 0. It then replaces the
 * chart's filterings with the markings list. The serialization members translate the markings
 * field and a dropped views field for older persisted versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Application.Calculations
{
#pragma warning disable CS0618
	/// <summary>
	/// At persisted version 38.1 the stored markings moved from "Markings", which holds only
	/// marking selections, to "Markings2", which holds any data selection. The deserialization
	/// constructor and GetObjectData below handle both forms.
	/// </summary>
	[Serializable, PersistenceVersion(59, 0)]
	[DoNotUseOutsideAssembly]
	[PersistenceCompatibilityFieldRemoved(38, 1, "Markings", typeof(DataMarkingSelection[]))]
	[PersistenceCompatibilityFieldAdded(38, 1, "Markings2", typeof(DataSelection[]))]
	internal class PersistentPlotView : DocumentNode
	{
		#region Private types.
		/// <summary>
		/// Property names of this class
		/// </summary>
		new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The filter copy (PropertyName)
			/// </summary>
			public static readonly PropertyName FilterCopy = CreatePropertyName("FilterCopy");
			/// <summary>
			/// The filter selection (PropertyName)
			/// </summary>
			public static readonly PropertyName FilterSelection = CreatePropertyName("FilterSelection");
			/// <summary>
			/// The filter snapshot (PropertyName)
			/// </summary>
			public static readonly PropertyName FilterSnapshot = CreatePropertyName("FilterSnapshot");
			/// <summary>
			/// The filter markings properties (PropertyName)
			/// </summary>
			public static readonly PropertyName Markings = CreatePropertyName("Markings2");
		}
		#endregion

		#region Private fields.

		/// <summary>
		/// Snapshot of the filtering scheme taken in the constructor; InitFilterSelections removes
		/// irrelevant table snapshots from it in place.
		/// </summary>
		private readonly UndoableNodeCopy<FilteringSchemeSnapshot> filterCopy;
		/// <summary>
		/// Duplicate of the visual's filtering with its selection providers cleared;
		/// InitFilterSelections attaches providers only long enough to compute one selection, then
		/// clears them again.
		/// </summary>
		private readonly UndoableProperty<DataFilteringSelection> filterSelection;
		/// <summary>
		/// Holds filterCopy's value only while InitFilterSelections runs and is reset to null
		/// before it returns.
		/// </summary>
		private readonly UndoableProperty<FilteringSchemeSnapshot> filterSnapshot;
		/// <summary>
		/// Selections to reapply to the chart; when a filtering was captured, index 0 is the slot
		/// InitFilterSelections overwrites.
		/// </summary>
		private readonly UndoableList<DataSelection> markings;
		#endregion

		#region Construction & Initialization.

		public PersistentPlotView(Visual visual, Document document)
		{
			Robustness.ValidateArgumentNotNull("visual", visual);
			Visualization linechart = visual.As<Visualization>();
			CreateProperty(PrivatePropertyNames.Markings, out this.markings);
			CreateProperty(PrivatePropertyNames.FilterSnapshot, out this.filterSnapshot, null);
			CreateProperty(PrivatePropertyNames.FilterSelection, out this.filterSelection, null);
			CreateProperty(PrivatePropertyNames.FilterCopy, out this.filterCopy);

			// Starts from the visual's own filterings and adds the document's active filtering
			// selection only when the visual uses the active filtering and one exists.
			var selections = new Set<DataSelection>(linechart.Data.Filterings);
			if (linechart.Data.UseActiveFiltering && !ReferenceEquals(document.ActiveFilteringSelectionReference, null))
			{
				selections.Add(document.ActiveFilteringSelectionReference);
			}

			foreach (var selection in selections)
			{
				var markingSelection = selection as DataMarkingSelection;
				if (markingSelection != null)
				{
					// The stored entry is a duplicate, not the visual's own marking instance.
					this.markings.Add(markingSelection.Duplicate());
				}
				else
				{
					var filtering = selection as DataFilteringSelection;
					if (filtering != null)
					{
						// The filtering's scheme is snapshotted now, so later edits to the live
						// scheme do not change what this view restores. Each filtering found
						// overwrites filterCopy and FilterSelection and inserts another entry at
						// index 0.
						var filteringScheme = document.FilteringSchemes[filtering];
						this.filterCopy.Value = filteringScheme.TakeSnapshot();
						this.FilterSelection = filtering.Duplicate();
						FilterSelection.ClearSelectionProviders();
						// Placeholder marking named after the filtering; InitFilterSelections
						// replaces markings[0] with the computed selection.
						this.markings.Insert(0, new DataMarkingSelection(((DataSelection)filtering).Name));
					}
				}
			}
		}

		#endregion

		#region Serialization.

		protected PersistentPlotView(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.FilterSnapshot, out this.filterSnapshot);
			DeserializeProperty(info, context, PrivatePropertyNames.FilterCopy, out this.filterCopy);
			DeserializeProperty(info, context, PrivatePropertyNames.FilterSelection, out this.filterSelection);


			// Before 38.1 the markings were an array of marking selections under "Markings". They
			// are read as-is, and the list is filled in a post-deserialization callback, once the
			// rest of the object graph has been read.
			if (context.GetPersistedVersion(info, typeof(PersistentPlotView)).IsLessThan(38, 1))
			{
				var list = info.GetValue<DataMarkingSelection[]>("Markings");
				CreateProperty(PrivatePropertyNames.Markings, out this.markings);

				DeserializationContext.AddPostDeserializationCallback(context, () => markings.ReplaceAll(list));
			}
			else
			{
				DeserializeProperty(info, context, PrivatePropertyNames.Markings, out this.markings);
			}
		}
		/// <summary>
		/// A filter-category data selection that wraps a fixed Selection and takes a new GUID
		/// string as its name. Under persistence serialization an empty selection is written in
		/// place of the real one, so a reloaded document gets an empty selection. Other
		/// serialization contexts keep the actual selection.
		/// </summary>
		[Serializable]
		[PersistenceVersion(38, 1)]
		[PersistenceCompatibilityTypeAdded(38, 1)]
		class PlotViewDataSelection : DataSelection
		{
			public PlotViewDataSelection(Selection selection) : base(Guid.NewGuid().ToString())
			{
				CreateReadOnlyProperty(PrivatePropertyNames.Selection, selection, out this.selection);

			}

			public PlotViewDataSelection(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Selection, out this.selection);
				if (context.IsPersistenceSerialization())
				{
					// Overwrites the value just deserialized, so under persistence this property
					// always ends up as an empty selection.
					CreateReadOnlyProperty(PrivatePropertyNames.Selection, Selection.CreateEmpty(),
						out this.selection);
				}
			}
			new class PrivatePropertyNames : DocumentNode.PropertyNames
			{
				public static readonly PropertyName Selection = CreatePropertyName("Selection");
			}

			public override bool IsReadOnly => false;

			internal override DataSelectionCategory Category => DataSelectionCategory.Filter;

			public override RowSelection GetSelection(DataTable dataTable)
			{
				// Converts the wrapped selection to the index set for the given table and marks it
				// read-only before wrapping it as rows.
				return new RowSelection((GetSelection2(dataTable)?.GetIndexSet(dataTable)).SetReadOnly());
			}

			internal override Selection GetSelection2(DataTable dataTable)
			{
				return selection;
			}

			private readonly Selection selection;

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				if (context.IsPersistenceSerialization())
				{
					SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Selection, Selection.CreateEmpty());
				}
				else
				{
					SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Selection, selection);
				}
			}

		}
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			var persistingVersion = context.GetPersistingVersion();

			// Writers targeting a format before 59.0 get an empty "Views" array, so the field that
			// format expects is present even though no views are kept.
			if (persistingVersion.IsLessThan(59, 0))
			{
				info.AddValue("Views", new PersistentInternalView[0], typeof(PersistentInternalView[]));
			}
			SerializeProperty(info, context, this.filterSnapshot);
			SerializeProperty(info, context, this.filterCopy);
			SerializeProperty(info, context, this.filterSelection);

			// When writing the pre-38.1 format, markings go under the old name and type, the same
			// shape the deserialization constructor reads back.
			if (persistingVersion.IsLessThan(38, 1))
			{
				info.AddValue("Markings", markings.Cast<DataMarkingSelection>().ToArray(), typeof(DataMarkingSelection[]));
			}
			else
			{
				SerializeProperty(info, context, markings);
			}
		}
		#endregion

		#region Internal and for testing purposes.

		/// <summary>
		/// PersistentInternalView class needed for saving the results in the storage
		/// This class needs to be compatible.
		/// </summary>
		[Serializable]
		[PersistenceVersion(10, 10)]
		[DoNotUseOutsideAssembly]
		internal class PersistentInternalView : DocumentNode
		{
			/// <summary>
			/// Names of Properties.
			/// </summary>
			public abstract class PropertyNames : DocumentNode.PropertyNames
			{
				/// <summary>
				/// Initializes a new instance of the <see cref="PropertyNames"/> class.
				/// </summary>
				protected PropertyNames() { }
				/// <summary>
				/// The base table (PropertyName)
				/// </summary>
				public static readonly PropertyName BaseTable = CreatePropertyName("BaseTable");
				/// <summary>
				/// The expression (PropertyName)
				/// </summary>
				public static readonly PropertyName Expression = CreatePropertyName("Expression");
				/// <summary>
				/// The gap filler definition
				/// </summary>
				public static readonly PropertyName GapFillerDefinition = CreatePropertyName("GapFillerDefinition");
				/// <summary>
				/// The mapper
				/// </summary>
				public static readonly PropertyName Mapper = CreatePropertyName("Mapper");

				/// <summary>
				/// Internal used for hierarchies
				/// </summary>
				public static readonly PropertyName PrivateHierarchyExpressions =
					CreatePropertyName("PrivateHierarchyExpressions");
			}

			#region Private fields.

			private readonly UndoableCrossReferenceProperty<DataTable> baseTable;
			private readonly UndoableProperty<string> expression;
			private readonly UndoableProperty<Elteno.Dxp.Data.Producers.GapFillerDefinition> gapFillerDefinition;
			private readonly NameMapper mapper;
			private readonly UndoableProperty<List<string>> privateHierarchyExpressions;

			#endregion

			#region Serialization.

			protected PersistentInternalView(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.Expression, out this.expression);

				
				DeserializeProperty(info, context, PropertyNames.PrivateHierarchyExpressions, out this.privateHierarchyExpressions);
				
				DeserializeProperty(info, context, PropertyNames.BaseTable, out this.baseTable);
				// In fragment serialization the mapper is not read; a new empty NameMapper is
				// created in its place.
				if (context.IsFragmentSerialization())
				{
					CreateReadOnlyProperty(PropertyNames.Mapper, new NameMapper(), out this.mapper);
				}
				else
				{
					DeserializeReadOnlyProperty(info, context, PropertyNames.Mapper, out this.mapper);
				}

				DeserializeProperty(info, context, PropertyNames.GapFillerDefinition, out gapFillerDefinition);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);

				SerializeProperty(info, context, this.expression);
				
				SerializeProperty(info, context, this.privateHierarchyExpressions);
				
				SerializeProperty(info, context, this.baseTable);
				SerializeReadOnlyProperty(info, context, PropertyNames.Mapper, this.mapper);
				SerializeProperty(info, context, gapFillerDefinition);
			}

			#endregion
		}
		#endregion

		/// <summary>
		/// Returns the DataMarkingSelections and the DataFilteringSelections that are in the visual
		/// </summary>
		public IList<DataSelection> Marking => markings;


		/// <summary>
		/// Collects the distinct columns referenced by filters in the captured snapshot. Only
		/// filters on the chart's table, or on tables that affect its filtering, count. With no
		/// snapshot, or a chart with no table, the result is empty. Example: snapshot tables A
		/// (filters on X and Y) and B (filter on Z), with the chart on A and B unrelated, returns
		/// [X, Y].
		/// </summary>
		public IList<DataColumn> GetColumnDependencies(LineChart lineChart)
		{
			var columns = new List<DataColumn>();
			if (filterCopy.Value != null)
			{
				List<DataTable> tables = new List<DataTable>();
				if (lineChart.Data.DataTableReference != null)
				{
					tables.Add(lineChart.Data.DataTableReference);
					var filtering = FilterSelection;
					if (filtering != null)
					{
						tables.AddRange(filtering.GetTablesThatAffectFilteringForTable(lineChart.Data.DataTableReference));
					}
				}
				foreach (TableFilterSetSnapshot filterSnapshot in filterCopy.Value.TableFilterSetSnapshots)
				{
					if (filterSnapshot.DataTableReference != null && tables.Contains(filterSnapshot.DataTableReference))
					{
						foreach (FilterBase filter in filterSnapshot.Filters)
						{
							DataColumn column = (DataColumn)((IColumnFilter)filter).DataColumnReference;
							// The Contains check keeps each column once even when several filters
							// use it.
							if (column != null && !columns.Contains(column))
							{
								columns.Add(column);
							}
						}
					}
				}
			}
			return columns;
		}
		/// <summary>
		/// Returns the DataFilteringSelection 
		/// </summary>
		public DataFilteringSelection FilterSelection
		{
			get { return filterSelection.Value; } private set { filterSelection.Value = value; }
		}

		/// <summary>
		/// Rebuilds the chart's filterings from the stored state. First, table snapshots outside
		/// the chart's table and the tables affecting it are removed. Next, filters without a
		/// column are dropped, and each remaining table's selection provider is attached to
		/// FilterSelection. The combined selection is then frozen into markings[0]. Without a
		/// captured snapshot, the markings are applied unchanged.
		/// </summary>
		public void InitFilterSelections(LineChart lineChart)
		{
			if (filterCopy.Value != null)
			{
				var relevantTables = new HashSet<DataTable>();
				if (lineChart.Data.DataTableReference != null)
				{
					relevantTables.Add(lineChart.Data.DataTableReference);
					DataFilteringSelection filtering = FilterSelection;
					if (filtering != null)
					{
						relevantTables.AddRange(filtering.GetTablesThatAffectFilteringForTable(lineChart.Data.DataTableReference));
					}
				}
				// Snapshots to drop are collected first and removed afterwards, because removing
				// from TableFilterSetSnapshots while enumerating it would break the enumeration.
				var toRemove = new HashSet<TableFilterSetSnapshot>();
				var snapshot = filterCopy.Value;
				foreach (TableFilterSetSnapshot filterSnapshot in snapshot.TableFilterSetSnapshots)
				{
					// A snapshot with no table reference is always dropped, even when
					// relevantTables is empty because the chart has no table.
					if (filterSnapshot.DataTableReference == null || !(relevantTables.Contains(filterSnapshot.DataTableReference)))
					{
						toRemove.Add(filterSnapshot);
					}
				}
				if (toRemove.Count > 0)
				{
					foreach (var table in toRemove)
					{
						snapshot.TableFilterSetSnapshots.Remove(table);
					}
					filterCopy.Value = snapshot;
				}
				filterSnapshot.Value = filterCopy.Value;
				foreach (TableFilterSetSnapshot tableFilterSetSnapshot in filterSnapshot.Value.TableFilterSetSnapshots)
				{
					if (tableFilterSetSnapshot.DataTableReference != null)
					{
						var toRem = new List<FilterBase>();
						foreach (var filter in tableFilterSetSnapshot.Filters)
						{
							// Only column and hierarchy filters supply a column; any other filter
							// type, or one whose column reference is null, ends up in toRem.
							DataColumn column = null;
							ColumnFilter columnFilter = filter as ColumnFilter;
							if (columnFilter != null)
								column = columnFilter.DataColumnReference;

							HierarchyFilter hierarchyFilter = filter as HierarchyFilter;
							if (hierarchyFilter != null)
								column = hierarchyFilter.DataColumnReference;

							if (column == null)
							{
								toRem.Add(filter);
							}
						}
						foreach (var f in toRem)
						{
							tableFilterSetSnapshot.Filters.Remove(f);
						}
						// Attaching every kept table's provider lets the next call compute one
						// selection that combines all relevant filters for the chart's table.
						FilterSelection.AddSelectionProvider(tableFilterSetSnapshot.SelectionProvider, tableFilterSetSnapshot.DataTableReference);
					}
				}
				var oldSelection = FilterSelection.GetSelection2(lineChart.Data.DataTableReference);
				// Overwrites the placeholder inserted by the constructor with a fixed selection.
				// Clearing providers afterwards leaves FilterSelection provider-free, as it was
				// after construction.
				markings[0] = new PlotViewDataSelection(oldSelection);
				FilterSelection.ClearSelectionProviders();
				filterSnapshot.Value = null;
			}
			// Runs even without a snapshot, so the chart's filterings always end up exactly equal
			// to the markings list.
			lineChart.Data.Filterings.ReplaceAll(markings);
		}
	}
#pragma warning restore CS0618
}
