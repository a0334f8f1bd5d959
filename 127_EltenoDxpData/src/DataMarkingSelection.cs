/*
 * Tracks a data marking as an ordered list of explicit partial selections, each tied to one table
 * of a table group, and derives from it the selection every table currently shows. Two derived
 * maps carry that result: a translated list per table group, and a reference per table to that
 * table's translated selection, which reads like GetSelection2 consult. Invariant keepers
 * registered with the event manager rebuild the maps, the name mapper and the column-type snapshot
 * when groups, relations, columns or mapped names change. Readers must call EnsureInvariantHolds
 * for column types, where queries, relations and translations, in that order, before looking
 * anything up. Persistence writes all index sets to one embedded binary resource, and a
 * post-deserialization callback reads them back in the same order.
 */
using Elteno.Dxp.Framework.Persistence;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a selection based on a marking in the analysis.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(14, 0)]
	public sealed class DataMarkingSelection : DataSelection, IDocumentNodeState
	{
		/// <summary>
		/// Defines property names for properties in the <see cref="DataMarkingSelection"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DataSelection.PropertyNames
		{
			/// <summary>
			/// A list of all the partial selections that are possibly affecting the selection.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName PartialSelections = DocumentNode.PropertyNames.CreatePropertyName("PartialSelections");

			/// <summary>
			/// The color of the marking.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Color = DocumentNode.PropertyNames.CreatePropertyName("Color");

			/// <summary>
			/// The plot view index set marking that produced this marking, if any.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName PlotViewIndexSetMarking = DocumentNode.PropertyNames.CreatePropertyName("PlotViewIndexSetMarking");

			/// <summary>
			/// Name of the per-group translated list map. TableGroupsChanged also uses it as the
			/// key of its invariant, so EnsureInvariantHolds on it rebuilds the translations.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName TranslatedPartialSelections = DocumentNode.PropertyNames.CreatePropertyName("TranslatedPartialSelections");
		}

		/// <summary>
		/// Defines private property names for properties in the <see cref="DataMarkingSelection"/> class.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Per-group error state; a key present here means that group's marking failed and has
			/// no selections.
			/// </summary>
			public static readonly PropertyName ErrorInfo = DocumentNode.PropertyNames.CreatePropertyName("ErrorInfo");
			public static readonly PropertyName NameMapper = DocumentNode.PropertyNames.CreatePropertyName("NameMapper");
			/// <summary>
			/// Snapshot of column data types by escaped qualified name, taken from the name
			/// mapper's column references.
			/// </summary>
			public static readonly PropertyName ColumnTypes = DocumentNode.PropertyNames.CreatePropertyName("ColumnTypes");
			/// <summary>
			/// No property is created under this name; it serves only as the invariant key for
			/// WhereSelectionNameModified.
			/// </summary>
			public static readonly PropertyName WhereQueries = DocumentNode.PropertyNames.CreatePropertyName("WhereQueries");
		}

		/// <summary>
		/// Set only by the internal SetSelection overloads; nearly every other mutation resets it
		/// to null.
		/// </summary>
		private readonly UndoableProperty<PlotViewIndexSetMarking> plotViewIndexSetMarking;
		/// <summary>
		/// Source of truth: the order of this list is both the order translations are added in and
		/// the order index sets are persisted in.
		/// </summary>
		private readonly UndoableList<PartialExplicitSelection> partialSelections;
		/// <summary>
		/// Keyed by table group DocumentNodeId; each list combines the group's partial selections
		/// into per-table results.
		/// </summary>
		private readonly UndoableDictionary<Guid, TranslatedPartialSelectionsList> translatedPartialSelections;
		/// <summary>
		/// Keyed by table DocumentNodeId. AddTranslations updates an existing reference in place
		/// rather than replacing it.
		/// </summary>
		private readonly UndoableDictionary<Guid, PartialSelectionReference> tableToTranslatedSelection;
		private readonly UndoableProperty<Color> color;
		private readonly QualifiedNameMapper nameMapper;
		private readonly UndoableDictionary<Guid, string> errorInfo;
		/// <summary>
		/// Compared against live column types in ColumnsChangedHandler to spot columns whose data
		/// type changed.
		/// </summary>
		private readonly UndoableDictionary<string, DataType> columnTypes;

		/// <summary>
		/// Constructs a new DataMarkingSelection with the given name.
		/// </summary>
		[ApiVersion("2.0")]
		public DataMarkingSelection(string name)
			: base(name)
		{
			// Color defaults to black. The name mapper is read-only and is only cleared and
			// refilled, never replaced.
			CreateProperty(PropertyNames.PartialSelections, out partialSelections);
			CreateProperty(PropertyNames.Color, out color, Color.Black);
			CreateProperty(PropertyNames.PlotViewIndexSetMarking, out plotViewIndexSetMarking, null);
			CreateProperty(PrivatePropertyNames.ErrorInfo, out errorInfo);
			CreateProperty(PrivatePropertyNames.ColumnTypes, out columnTypes);
			CreateReadOnlyProperty(PrivatePropertyNames.NameMapper, new QualifiedNameMapper(), out nameMapper);
			CreateProperty(PropertyNames.TranslatedPartialSelections, out translatedPartialSelections);
			CreateProperty(PropertyNames.TableToTranslatedSelection, out tableToTranslatedSelection);
			// Must come after all properties exist, because SelectionTrigger reads nameMapper from
			// the node.
			InitRuntimeProperties();
		}

		private void InitRuntimeProperties()
		{
			// Raises Selection change events whenever the composite trigger below fires.
			CreateEventRelay(PropertyNames.Selection, SelectionTrigger, EventRelayMode.DoNotPropagateViewEvents);
		}

		private static readonly StatelessDependencyDeclarer SelectionTrigger = SelectionTrigger_;
		private static Trigger SelectionTrigger_(DocumentNode node)
		{
			// Fires when any PartialSelection beneath this node changes its table or selection.
			Trigger ps = Trigger.CreateSubTreeTrigger(node, typeof(PartialSelection),
				PartialSelection.PropertyNames.Table,
				PartialSelection.PropertyNames.Selection);
			Trigger ppn = Trigger.CreatePropertyTrigger(node,
				PropertyNames.Scope, PropertyNames.PartialSelections, PrivatePropertyNames.ErrorInfo);
			var n = (DataMarkingSelection)node;
			var m = n.Context.GetService<DataManager>();
			// Relation changes matter because they alter how a selection is translated across the
			// tables of a group.
			Trigger r = Trigger.CreatePropertyTrigger(m.Relations,
				DataRelationCollection.PropertyNames.Items);
			Trigger rpn = Trigger.CreateSubTreeTrigger(m.Relations, typeof(DataRelation),
				DataRelation.PropertyNames.Expression, DataRelation.PropertyNames.IsValid);
			// Name mapper reference changes can alter the meaning of where-query based selections.
			Trigger mpn = Trigger.CreateSubTreeTrigger(n.nameMapper, typeof(MapperReference),
				MapperReference.PropertyNames.Values, MapperReference.PropertyNames.Reference,
				MapperReference.PropertyNames.Properties);
			return Trigger.CreateCompositeTrigger(ppn, ps, r, rpn, mpn);
		}

		/// <summary>
		/// Restores persisted properties. The translated maps are recreated empty on the
		/// persistence path and copied directly on every other path.
		/// </summary>
		private DataMarkingSelection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			PersistenceVersionAttribute pv = GetPersistedVersion(info, context, typeof(DataMarkingSelection));

			DeserializeProperty(info, context, PropertyNames.PartialSelections, out partialSelections);
			DeserializeProperty(info, context, PropertyNames.Color, out color);
			DeserializeProperty(info, context, PrivatePropertyNames.ColumnTypes, out columnTypes);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, out nameMapper);
			DeserializeProperty(info, context, PrivatePropertyNames.ErrorInfo, out errorInfo);

			// In persistence mode the index sets are not in the serialization info; they sit in an
			// embedded resource holding EmbeddedSelectionsCount sets.
			if(context.IsPersistenceSerialization())
			{
				int embeddedSelectionsCount = info.GetInt32("EmbeddedSelectionsCount");
				var embeddedResource = (EmbeddedResource)info.GetValue("EmbeddedSelections", typeof(EmbeddedResource));
				if(embeddedResource != null)
				{
					//We have to live with the fact that prior to 14.0 stdf files may contain markings 
					//involving the primary key that we couldn't fix properly - so only fix this if we
					//do not see this flag (which will indicate that it is from 14.0 or above)
					bool preWhereSelectionIndexsetFix = pv.IsLessThan(14, 0) && !info.ContainsEntry("HasRepairedWhereSelectionIndexsetFix");

					// Deferred until deserialization completes. It reads every index set from one
					// stream, marks each read-only and queues them in write order.
					DeserializationContext.AddPostDeserializationCallback(context, () =>
															{
																Queue<IndexSet> restoredIndexSets = new Queue<IndexSet>(embeddedSelectionsCount);
																using(Stream binaryStream = embeddedResource.OpenAndClear())
																{
																	for(int i = 0; i < embeddedSelectionsCount; i++)
																	{
																		// Each set is read with a new reader over the same
																		// stream, continuing from where the previous set
																		// ended, which mirrors the back-to-back writes in
																		// GetObjectData.
																		var index = IndexSet.Read(new BinaryReader(binaryStream, Encoding.UTF8));
																		restoredIndexSets.Enqueue(index.SetReadOnly());
																	}
																}

																//Replace the index sets in the partial selections with
																//the deserialized index sets, one by one in the same order.
																bool hasBrokenSelections = false;
																// All visitors share one queue, so each partial
																// selection takes the next index sets in list order,
																// matching the order the collector visitor wrote
																// them.
																foreach(PartialExplicitSelection partialSelection in partialSelections)
																{
																	var visitor =
																		new PostDeserializationSelectionVisitor(restoredIndexSets, preWhereSelectionIndexsetFix);
																	partialSelection.Selection.Accept(visitor);
																	if(visitor.HasBrokenSelections)
																	{
																		hasBrokenSelections = true;
																		// A selection that cannot be restored is emptied
																		// rather than dropped, so the list keeps its length
																		// and order.
																		partialSelection.SetSelection(Elteno.Dxp.Data.Selections.Selection.CreateEmpty());
																		continue;
																	}
																	partialSelection.SetSelection(visitor.GetTransformedSelection());
																}

																if(hasBrokenSelections)
																{
																	// Records the loss as a compatibility item so later
																	// compatibility handling can react to it.
																	AddCompatibilityItem(context,
																						 "HasBrokenSelections", true);
																}
															});
				}

				// These maps are derived and not persisted; ResolveCompatibility and the invariant
				// keepers refill them.
				CreateProperty(PropertyNames.PlotViewIndexSetMarking, out plotViewIndexSetMarking, null);
				CreateProperty(PropertyNames.TranslatedPartialSelections, out translatedPartialSelections);
				CreateProperty(PropertyNames.TableToTranslatedSelection, out tableToTranslatedSelection);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.PlotViewIndexSetMarking, out plotViewIndexSetMarking);
				DeserializeProperty(info, context, PropertyNames.TranslatedPartialSelections, out translatedPartialSelections);
				DeserializeProperty(info, context, PropertyNames.TableToTranslatedSelection, out tableToTranslatedSelection);
			}
			InitRuntimeProperties();
		}

		/// <summary>
		/// <see cref="DocumentNode.ResolveCompatibility"/>.
		/// </summary>
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			// Gives every current table group an empty translated list, which AddTranslations
			// later relies on when it indexes by group id.
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			foreach(DataTableGroup tableGroup in Context.GetService<DataManager>().Tables.Groups)
				translatedPartialSelections.Add(tableGroup.DocumentNodeId, new TranslatedPartialSelectionsList());
		}

		/// <summary>
		/// Gets or sets the color of the marking.
		/// </summary>
		public Color Color
		{
			[ApiVersion("2.0")]
			get { return this.color.Value; }
			[ApiVersion("2.0")]
			set
			{
				// Rejects Color.Empty, for example a default(Color) value, so a marking always has
				// a drawable color.
				if(value.IsEmpty)
				{
					throw new ArgumentException("Color cannot be set to Color.Empty.", "value");
				}
				this.color.Value = value;
			}
		}

		/// <summary>
		/// Gets a bool indicating whether it is possible to alter the selection or not.
		/// </summary>
		public override bool IsReadOnly
		{
			// Markings can always be edited, unlike some other selection kinds.
			get { return false; }
		}

		internal override DataSelectionCategory Category
		{
			get { return DataSelectionCategory.Mark; }
		}

		/// <summary>
		/// Tracks the plot-level marking that produced this state; selection changes that do not
		/// come from a plot clear it.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PlotViewIndexSetMarking PlotViewIndexSetMarking
		{
			get { return plotViewIndexSetMarking.Value; }
			set { plotViewIndexSetMarking.Value = value; }
		}

		/// <summary>
		/// Sets the selection for the supplied data table, effectively overriding any previous marking of the table.
		/// </summary>
		/// <param name="rowMask">A row mask that determines which rows are to be selected and which are to be excluded</param>
		/// <param name="dataTable">The data table (on which this selection should have effect)</param>
		[ApiVersion("2.0")]
		public void SetSelection(RowSelection rowMask, DataTable dataTable)
		{
			SetSelection(rowMask, dataTable, DataSelectionOperation.Replace);
		}

		/// <summary>
		/// Sets the selection for the supplied data table.
		/// </summary>
		/// <param name="rowMask">A row mask that determines which rows are to be selected and which are to be excluded</param>
		/// <param name="dataTable">The data table (on which this selection should have effect)</param>
		/// <param name="dataSelectionOperation">The operation to carry out on this selection</param>
		[ApiVersion("2.0")]
		public void SetSelection(RowSelection rowMask, DataTable dataTable, DataSelectionOperation dataSelectionOperation)
		{
			// The whole check-clear-add sequence runs in one transaction, so a Replace appears as
			// a single change.
			InternalTransaction(delegate
			{
				//We require whoever calls this method to supply a row selection that has the same row structure as the
				//data table even if it is flat.
				if(rowMask.TotalRowCount != dataTable.RowCount)
					throw new ArgumentException("The row count of the row mask does not match the rowcount of the data table.");

				// Replace drops every existing partial selection of the table's group; any other
				// operation appends a new one that combines with them.
				if(dataSelectionOperation == DataSelectionOperation.Replace)
				{
					ClearSelectionsForGroup(dataTable.TableGroup);
				}
				errorInfo.Remove(dataTable.TableGroup.DocumentNodeId);
				// An empty mask adds nothing, so a Replace with an empty mask just clears the
				// group.
				if(!rowMask.IsEmpty)
				{
					Selection selection;
					//A selection set on a data view is translated to its base table
					DataTable dt = dataTable;
					if(!(dt is DataView))
					{
						selection = Selection.CreateFromIndexSet(rowMask.AsIndexSet(), dt);
					}
					else
					{
						IndexSet indexSet = rowMask.AsIndexSet();
						// Walks view chains down to the underlying table; a view over a view maps
						// the indexes through both BaseMaps, and the selection is stored against
						// the final base table.
						while (dt is DataView)
						{
							var dv = dt as DataView;
							indexSet = dv.BaseMap.GetBaseRowIndexes(indexSet);
							dt = dv.BaseTable;
						}
						selection = Selection.CreateFromIndexSet(indexSet, dt);
					}
					PlotViewIndexSetMarking = null;
					AddPartialSelection(new PartialExplicitSelection(dt, dataSelectionOperation, selection));
				}
			});
		}

		/// <summary>
		/// Answers whether a non-empty selection can exist without forcing lazy computation. It is
		/// false for error groups, and when the result is not yet evaluated it is false only if
		/// every partial selection of the group is already known to be empty.
		/// </summary>
		internal bool MayHaveValidSelection(DataTable table)
		{
			bool EvaluatedAndEmpty(PartialExplicitSelection pe)
			{
				return pe.TryGetSelection(out var idxset) && idxset.IsEmpty();
			}

			if(errorInfo.Keys.Contains(table.TableGroup.DocumentNodeId)) return false;
			Selection selection = TryGetSelection(table, out var evaluated);
			if (!evaluated)
			{
				//Determine if any of the partial selections for this group are evaluated to
				//empty. Then for sure this marking selection may not have any valid selection
				return !partialSelections.Where(pe => table.TableGroup == pe.TableGroup).All(EvaluatedAndEmpty);
			}
			else return selection != null && !selection.IsEmpty();
		}

		/// <summary>
		/// Unlike GetSelection2 it uses the indexer, so the table must already have a reference
		/// entry. A null translated selection counts as evaluated and yields the default selection.
		/// </summary>
		private Selection TryGetSelection(DataTable table, out bool evaluated)
		{
			// Order matters: column types may rewrite index sets, relations must be valid, and
			// only then are the translations rebuilt.
			EnsureInvariantHolds(PrivatePropertyNames.ColumnTypes);
			EnsureInvariantHolds(PrivatePropertyNames.WhereQueries);
			Context.GetService<DataManager>().Relations.EnsureValidity();
			EnsureInvariantHolds(PropertyNames.TranslatedPartialSelections);
			PartialSelection partial = tableToTranslatedSelection[table.DocumentNodeId].Selection;
			if (partial != null)
			{
				Selection selection;
				// Asks for a result valid in the live state without computing it; evaluated is
				// false when the value is still pending.
				evaluated = partial.TryGetSelectionValidInLive(out selection);
				return selection;
			}
			else
			{
				evaluated = true;
				return GetDefaultSelection();
			}
		}

		/// <summary>
		/// A Replace with an empty selection clears the table's group and adds nothing.
		/// </summary>
		internal void ClearMarking(DataTable dataTable)
		{
			SetSelection(Selection.CreateEmpty(),
				dataTable, DataSelectionOperation.Replace, null);
		}

		/// <summary>
		/// A null or invalid selection does not throw; it puts the group into the error state
		/// instead. Views are rejected because callers must pass base tables.
		/// </summary>
		internal void SetSelection(Selection selection, DataTable markable, DataSelectionOperation dataSelectionOperation, PlotViewIndexSetMarking plotViewIndexSetMarking = null)
		{
			if(selection == null || !selection.IsValid)
			{
				SetSelectionError(markable, Data.Properties.Resources.MarkingPlotIssueTooManyItems);
				return;
			}

			if (markable is DataView)
				throw new InvalidOperationException("Should only be used with data tables.");

			InternalTransaction(delegate
			{
				if(dataSelectionOperation == DataSelectionOperation.Replace)
					ClearSelectionsForGroup(markable.TableGroup);
				errorInfo.Remove(markable.TableGroup.DocumentNodeId);
				// Stored even when the selection is empty, so a plot can keep its marking state
				// after clearing.
				PlotViewIndexSetMarking = plotViewIndexSetMarking;
				if(!selection.IsEmpty())
				{
					AddPartialSelection(new PartialExplicitSelection(markable, dataSelectionOperation, selection));
				}
			});
		}

		/// <summary>
		/// The partial selection is always added, because its emptiness is unknown until the lazy
		/// computer runs.
		/// </summary>
		internal void SetSelection(LazyUndoableComputer<Selection> lazySelectionComputer, DataTable markable, DataSelectionOperation dataSelectionOperation, PlotViewIndexSetMarking plotViewIndexSetMarking = null)
		{
			if (markable is DataView)
				throw new InvalidOperationException("Should only be used with data tables.");

			InternalTransaction(delegate
			{
				if(dataSelectionOperation == DataSelectionOperation.Replace)
					ClearSelectionsForGroup(markable.TableGroup);
				errorInfo.Remove(markable.TableGroup.DocumentNodeId);
				PlotViewIndexSetMarking = plotViewIndexSetMarking;
				AddPartialSelection(new PartialExplicitSelection(markable, dataSelectionOperation, lazySelectionComputer));
			});
		}

		/// <summary>
		/// Clears the group's selections and records the message; IsSelectionValid and
		/// MayHaveValidSelection then report the failure until a SetSelection call removes the
		/// entry.
		/// </summary>
		internal void SetSelectionError(DataTable markable, string errorMessage)
		{
			if (markable == null)
				throw new ArgumentNullException("markable");

			InternalTransaction(delegate
			{
				ClearSelectionsForGroup(markable.TableGroup);
				errorInfo[markable.TableGroup.DocumentNodeId] = errorMessage;
			});
		}

		internal bool IsSelectionValid(DataTable dataTable, out string errorMessage)
		{
			return !errorInfo.TryGetValue(dataTable.TableGroup.DocumentNodeId, out errorMessage);
		}

		/// <summary>
		/// Empties all marking state, then recreates one empty translated list per group and one
		/// null reference per table so later indexer lookups find entries. The transaction is
		/// flagged for commit only after every step has run.
		/// </summary>
		internal void ResetSelections()
		{
			using(TransactionHandle transaction = BeginInternalTransaction())
			{
				partialSelections.Clear();
				translatedPartialSelections.Clear();
				tableToTranslatedSelection.Clear();
				PlotViewIndexSetMarking = null;
				nameMapper.Clear();
				foreach(DataTableGroup tableGroup in Context.GetService<DataManager>().Tables.Groups)
				{
					translatedPartialSelections.Add(tableGroup.DocumentNodeId, new TranslatedPartialSelectionsList());
					foreach (var dtable in tableGroup.Tables)
					{
						tableToTranslatedSelection.Add(dtable.DocumentNodeId, PartialSelectionReference.Create(null));
					}
				}
				transaction.FlagForCommit();
			}
		}

		internal void ResetSelection(DataTable table)
		{
			ResetSelections(table.TableGroup);
		}

		/// <summary>
		/// Keeps the group's partial selections in the list but empties their contents, whereas
		/// ClearSelectionsForGroup removes them entirely.
		/// </summary>
		internal void ResetSelections(DataTableGroup tableGroup)
		{
			PlotViewIndexSetMarking = null;
			foreach (PartialExplicitSelection selection in partialSelections)
			{
				if (selection.TableGroup == tableGroup)
					selection.SetSelection(Selection.CreateEmpty());
			}
			RebuildNameMapper();
		}

		/// <summary>
		/// The name mapper and column types are filled before the selection is listed. Translations
		/// are brought up to date first so the group's list exists for AddTranslations.
		/// </summary>
		private void AddPartialSelection(PartialExplicitSelection partialSelection)
		{
			partialSelection.PopulateNameMapper(nameMapper);
			PopulateColumnTypesDictionary();

			EnsureInvariantHolds(PropertyNames.TranslatedPartialSelections);

			partialSelections.Add(partialSelection);
			AddTranslations(partialSelection);
		}

		/// <summary>
		/// Appends the selection to its group's translated list, then refreshes every table of the
		/// group. Tables the list cannot translate to get a null reference, which readers turn into
		/// the default selection.
		/// </summary>
		private void AddTranslations(PartialExplicitSelection partialSelection)
		{
			DataTableGroup group = partialSelection.TableGroup;

			TranslatedPartialSelectionsList l = translatedPartialSelections[group.DocumentNodeId];
			l.Add(partialSelection);

			foreach (DataTable table in group.Tables)
			{
				PartialSelection translated;
				if(l.TryGetPartialSelection(table, out translated))
				{
					PartialSelectionReference reference;
					if (tableToTranslatedSelection.TryGetValue(table.DocumentNodeId, out reference))
					{
						reference.Selection = translated;
					}
					else
					{
						tableToTranslatedSelection.Add(table.DocumentNodeId, PartialSelectionReference.Create(translated));
					}
				}
				else
				{
					tableToTranslatedSelection[table.DocumentNodeId] = PartialSelectionReference.Create(null);
				}
			}
		}

		/// <inheritdoc cref="DataSelection.GetSelection(DataTable)"/>
		public override RowSelection GetSelection(DataTable dataTable)
		{
			var tbl = dataTable;
			// Views are resolved to their root table, and the root's selection is then projected
			// back onto the view's own rows.
			if(tbl is DataView dataview) tbl = dataview.RootTable;

			return new RowSelection(
			GetSelection2(tbl).GetIndexSet(dataTable).SetReadOnly());
		}

		/// <summary>
		/// Returns the translated selection for a base table, or the default selection when the
		/// table has no entry or nothing is translated for it.
		/// </summary>
		internal override Selection GetSelection2(DataTable dataTable)
		{
			if(dataTable is DataView)
				throw new InvalidOperationException("GetSelection2 should only be used with data tables.");

			EnsureInvariantHolds(PrivatePropertyNames.ColumnTypes);
			EnsureInvariantHolds(PrivatePropertyNames.WhereQueries);
			Context.GetService<DataManager>().Relations.EnsureValidity();
			EnsureInvariantHolds(PropertyNames.TranslatedPartialSelections);

			PartialSelectionReference selections;
			if(!tableToTranslatedSelection.TryGetValue(dataTable.DocumentNodeId, out selections))
			{
				return GetDefaultSelection();
			}
			return selections.Selection?.Selection ?? GetDefaultSelection();
		}

		internal override PartialSelectionReference GetTranslatedSelectionReference(DataTable targetTable)
		{
			Context.GetService<DataManager>().Relations.EnsureValidity();
			EnsureInvariantHolds(PropertyNames.TranslatedPartialSelections);
			return tableToTranslatedSelection[targetTable.DocumentNodeId];
		}

		internal override bool DependsOnStreamingData(DataTable targetTable)
		{
			List<PartialSelection> dependencies = new List<PartialSelection>();
			// A table with no translated selection collects no dependencies and therefore reports
			// false.
			GetTranslatedSelectionReference(targetTable).Selection?.GetDependencies(dependencies);
			return dependencies.Any(sel => sel.DependsOnStreamingData());
		}


		/// <summary>
		/// Repairs the marking after document changes. It drops selections on deleted tables,
		/// resets everything if any where query or index set is invalid, refreshes column types,
		/// and warns the user when anything was reset.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void EnsureConsistency()
		{
			bool markingChanged = false;
			//Checking for deleted tables here to ensure that we recreate the table group and marking structure.
			List<DataTableGroup> referencedGroups = partialSelections.Where(ps => ps.ReferringToDeletedTable()).Select(ps => ps.TableGroup).ToList();

			partialSelections.RemoveAll(ps => ps.ReferringToDeletedTable());
			foreach (DataTableGroup tableGroup in referencedGroups)
			{
				ResetSelections(tableGroup);
				markingChanged = true;
			}

			DataManager dataManager = Context.GetService<DataManager>();
			foreach (PartialExplicitSelection partialSelection in partialSelections)
			{
				if (partialSelection.ReferringToDeletedTable())
					partialSelection.SetSelection(Selection.CreateEmpty());
			}

			// A single invalid where query anywhere resets the whole marking, not just the
			// affected group.
			var invalidWhereQueryVisitor = new InvalidWhereQueryVisitor(dataManager);
			foreach (PartialExplicitSelection partialSelection in partialSelections)
			{
				partialSelection.Selection.Accept(invalidWhereQueryVisitor);
			}
			if (invalidWhereQueryVisitor.IsInvalid)
			{
				ResetSelections();
				markingChanged = true;
			}
			else
			{
				//Verify the index sets of the partial selections as well.
				foreach (PartialExplicitSelection partialSelection in GetPartialExplicitSelections())
				{
					var invalidIndexSetVisitor = new InvalidIndexSetVisitor(partialSelection.Table);
					partialSelection.Selection.Accept(invalidIndexSetVisitor);
					if (invalidIndexSetVisitor.IsInvalid)
					{
						ResetSelections();
						markingChanged = true;
						break;
					}
				}
			}
			PopulateColumnTypesDictionary();

			if(markingChanged)
			{
				RebuildNameMapper();

				string title = Data.Properties.Resources.DataMarkingSelectionMarkingIssues +
				(!string.IsNullOrEmpty(Name) ? " : " + Name : string.Empty);
				string desc = Data.Properties.Resources.DataMarkingSelectionMarkingIssuesSummary;
				string details = Data.Properties.Resources.DataMarkingSelectionMarkingIssuesDescription;
				// The notification service may be absent, in which case the warning is skipped.
				Context.GetService<NotificationService>()
				?.AddWarningNotification(title, desc, details);

			}
		}

		internal DataMarkingSelection Duplicate()
		{
			return this.DuplicateSubtree<DataMarkingSelection>();
		}

		/// <summary>
		/// Replaces this marking with copies of the other marking's partial selections in the same
		/// order, so the two share no nodes afterwards.
		/// </summary>
		internal void ApplyBookmark(DataMarkingSelection marking)
		{
			InternalTransaction(delegate
			{
				ResetSelections();
				foreach (PartialExplicitSelection selection in marking.GetPartialExplicitSelections())
				{
					AddPartialSelection((PartialExplicitSelection)selection.Duplicate());
				}
			});
		}

		/// <summary>
		/// Records the selection together with the primary key columns it was made under; an empty
		/// previous selection adds nothing.
		/// </summary>
		internal void SetSelection(IList<CxxDataColumn> previousPrimaryKey, Selection previousSelection, DataTable dataTable, DataSelectionOperation dataSelectionOperation)
		{
			InternalTransaction(delegate
			{
				if(dataSelectionOperation == DataSelectionOperation.Replace)
					ClearSelectionsForGroup(dataTable.TableGroup);
				errorInfo.Remove(dataTable.TableGroup.DocumentNodeId);
				if(!previousSelection.IsEmpty())
				{
					PlotViewIndexSetMarking = null;
					AddPartialSelection(new PartialExplicitSelection(dataTable, dataSelectionOperation, previousPrimaryKey, previousSelection));
				}
			});
		}

		/// <summary>
		/// Yields the live list lazily and in order, without copying it.
		/// </summary>
		internal IEnumerable<PartialExplicitSelection> GetPartialExplicitSelections()
		{
			foreach (PartialExplicitSelection partialSelection in partialSelections)
			{
				yield return partialSelection;
			}
		}

		/// <summary>
		/// Removes the group's partial selections and gives the group a fresh translated list.
		/// Per-table references are left untouched here and are updated by the next
		/// AddTranslations.
		/// </summary>
		private void ClearSelectionsForGroup(DataTableGroup dataTableGroup)
		{
			InternalTransaction(delegate
			{
				PlotViewIndexSetMarking = null;
				partialSelections.RemoveAll(ps => ps.TableGroup == dataTableGroup);
				translatedPartialSelections[dataTableGroup.DocumentNodeId] = new TranslatedPartialSelectionsList();
				RebuildNameMapper();
			});
		}

		/// <summary>
		/// The dynamic handle re-evaluates its subscriptions whenever the
		/// TranslatedPartialSelections property changes, for example after TableGroupsChanged
		/// replaces the lists.
		/// </summary>
		internal override StreamingSubscriptionHandle SubscribeToStreamingData(DataTable targetTable)
		{
			var tableHandle = new DocumentNodeHandle<DataTable>(targetTable);
			return new DynamicStreamingSubscriptionHandle<DataMarkingSelection, TranslatedPartialSelectionsList>(
				this,
				GetTranslatedPartialSelectionsListForTableHandle(tableHandle),
				GetSubscriptionForTranslatedPartialSelectionsList(tableHandle),
				Trigger.CreatePropertyTrigger(this, PropertyNames.TranslatedPartialSelections));
		}

		private static Func<TranslatedPartialSelectionsList, StreamingSubscriptionHandle> GetSubscriptionForTranslatedPartialSelectionsList(DocumentNodeHandle<DataTable> tableHandle)
		{
			return translatedSelectionsList => translatedSelectionsList.SubscribeToStreamingData(tableHandle.Node);
		}

		/// <summary>
		/// Resolves the table through a node handle on each call, returning nothing when the table
		/// is gone or detached or its group has no list.
		/// </summary>
		private static Func<DataMarkingSelection, IEnumerable<TranslatedPartialSelectionsList>> GetTranslatedPartialSelectionsListForTableHandle(DocumentNodeHandle<DataTable> tableHandle)
		{
			return thisNode =>
			{
				if (tableHandle.Node == null || !tableHandle.Node.IsAttached)
					return Array.Empty<TranslatedPartialSelectionsList>();

				TranslatedPartialSelectionsList list;
				return thisNode.translatedPartialSelections.TryGetValue(tableHandle.Node.TableGroup.DocumentNodeId, out list)
					? new[] { list }
					: Array.Empty<TranslatedPartialSelectionsList>();
			};
		}

		/// <summary>
		/// Refills the mapper from the current list in order, then refreshes the column-type
		/// snapshot to match it.
		/// </summary>
		private void RebuildNameMapper()
		{
			nameMapper.Clear();
			foreach (PartialExplicitSelection partialSelection in partialSelections)
			{
				partialSelection.PopulateNameMapper(nameMapper);
			}
			PopulateColumnTypesDictionary();
		}

		/// <summary>
		/// Registers the TablesChanged handler plus three invariant keepers, which run lazily when
		/// EnsureInvariantHolds is called on their keys.
		/// </summary>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			DataManager dataManager = Context.GetService<DataManager>();

			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, TablesChanged,
				 Trigger.CreatePropertyTrigger(dataManager.Tables, DataTableCollection.PropertyNames.Items));

			// Rebuilds the where queries and the name mapper when a mapped name changes.
			eventManager.AddInvariantKeeper(WhereSelectionNameModified, PrivatePropertyNames.WhereQueries,
				Trigger.CreateSubTreeTrigger(nameMapper, typeof(MapperReference), MapperReference.PropertyNames.Name));

			// A column being added, removed, retyped or given a new producer all invalidate the
			// column-type invariant.
			Trigger columnsTrigger = Trigger.CreateSubTreeTrigger(dataManager.Tables, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items);
			Trigger dataTypeTrigger = Trigger.CreateSubTreeTrigger(dataManager.Tables, typeof(DataColumn), DataColumn.PropertyNames.DataType);
			Trigger columnProducerTrigger = Trigger.CreateSubTreeTrigger(dataManager.Tables, typeof(DataTable), DataTable.PropertyNames.ColumnProducer);
			eventManager.AddInvariantKeeper(ColumnsChangedHandler, PrivatePropertyNames.ColumnTypes,
				Trigger.CreateCompositeTrigger(columnsTrigger, dataTypeTrigger, columnProducerTrigger));

			Trigger groupsTrigger = Trigger.CreatePropertyTrigger(dataManager.Tables.Groups, DataTableGroupCollection.PropertyNames.Groups);
			Trigger relationsTrigger = Trigger.CreateSubTreeTrigger(dataManager.Relations, typeof(DataRelation), DataRelation.PropertyNames.IsValid);
			eventManager.AddInvariantKeeper(TableGroupsChanged, PropertyNames.TranslatedPartialSelections, Trigger.CreateCompositeTrigger(groupsTrigger, relationsTrigger));
		}

		/// <summary>
		/// Rebuilds both translated maps from scratch, then re-adds every partial selection in list
		/// order. Column types are settled first because that step may rewrite index sets.
		/// </summary>
		private void TableGroupsChanged()
		{
			EnsureInvariantHolds(PrivatePropertyNames.ColumnTypes);
			InternalTransaction(() =>
				{
					translatedPartialSelections.Clear();
					tableToTranslatedSelection.Clear();
					PlotViewIndexSetMarking = null;
					foreach(DataTableGroup tableGroup in Context.GetService<DataManager>().Tables.Groups)
					{
						translatedPartialSelections.Add(tableGroup.DocumentNodeId, new TranslatedPartialSelectionsList());
						foreach (DataTable datatable in tableGroup.Tables)
						{
							tableToTranslatedSelection.Add(datatable.DocumentNodeId, PartialSelectionReference.Create(null));
						}
					}
					foreach(PartialExplicitSelection partialSel in partialSelections)
					{
						AddTranslations(partialSel);
					}
				});
		}

		/// <summary>
		/// Collects columns whose live type differs from the snapshot; for example, a column stored
		/// as integer that is now real gets listed. Columns missing from the snapshot are ignored,
		/// and each selection then updates itself for the listed columns.
		/// </summary>
		private void ColumnsChangedHandler()
		{
			DataTableCollection tables = Context.GetService<DataManager>().Tables;
			HashSet<QualifiedName> escapedColumnNames = new HashSet<QualifiedName>();

			foreach (DataTable table in tables)
			{
				foreach (DataColumn column in table.Columns)
				{
					string escapedColumnName = column.QualifiedName.PrettyPrint();
					if (columnTypes.TryGetValue(escapedColumnName, out DataType type))
					{
						if (type != column.DataType)
							escapedColumnNames.Add(column.QualifiedName);
					}
				}
			}

			bool hasChangedIndexsets = false;
			foreach (PartialExplicitSelection partialSelection in GetPartialExplicitSelections())
			{
				hasChangedIndexsets |= partialSelection.UpdateSelectionOnColumnsChanged(escapedColumnNames);
			}

			if (hasChangedIndexsets)
			{
				PlotViewIndexSetMarking = null;
			}
		}

		/// <summary>
		/// Where queries are rewritten with the current names first, and the mapper is then rebuilt
		/// from the updated selections.
		/// </summary>
		private void WhereSelectionNameModified()
		{
			foreach (PartialExplicitSelection partialSelection in GetPartialExplicitSelections())
			{
				partialSelection.UpdateWhereQueries(nameMapper);
			}
			RebuildNameMapper();
		}

		private void TablesChanged(DocumentNode node, PropertyName propertyName)
		{
			InternalTransaction(delegate
			{
				int i = partialSelections.Count;
				// Uses the count before and after to learn whether anything was removed; only then
				// are the broken group lists dropped and the plot marking cleared.
				partialSelections.RemoveAll(ps => ps.Table == null || ps.ReferringToDeletedTable());
				if(i != partialSelections.Count)
				{
					List<Guid> forDeletion = new List<Guid>();
					foreach (var pair in translatedPartialSelections)
					{
						if(pair.Value.IsBroken()) forDeletion.Add(pair.Key);
					}
					foreach (Guid id in forDeletion)
					{
						//Tables have changed, we cannot longer come with any guarantees about this marking.
						translatedPartialSelections.Remove(id);
					}
					PlotViewIndexSetMarking = null;
				}
				RebuildNameMapper();
			});
		}

		/// <summary>
		/// Persistence mode collects the index sets in list order and writes them lazily into an
		/// embedded resource, storing their count so the deserializing constructor can read them
		/// back in the same order. Other modes serialize the derived maps directly.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			if(context.State == StreamingContextStates.Persistence)
			{
				//Collect all indexsets
				var indexSetVisitor = new IndexSetCollectorSelectionVisitor();
				foreach (PartialExplicitSelection partialSelection in partialSelections)
				{
					partialSelection.Selection.Accept(indexSetVisitor);
				}
				List<IndexSet> indexes = indexSetVisitor.IndexSets;
				var embeddedResource = new EmbeddedResource(Name, delegate(Stream binaryStream)
				{
					foreach (IndexSet index in indexes)
					{
						var writer = new BinaryWriter(binaryStream, Encoding.UTF8);
						index.Write(writer);
						// Flushes after each set so its bytes reach the stream before the next
						// writer starts.
						writer.Flush();
					}
				}, DocumentNodeId.ToString());

				info.AddValue("EmbeddedSelections", embeddedResource, typeof(EmbeddedResource));
				info.AddValue("EmbeddedSelectionsCount", indexes.Count);
			}
			else
			{
				SerializeProperty(info, context, plotViewIndexSetMarking);
				SerializeProperty(info, context, translatedPartialSelections);
				SerializeProperty(info, context, tableToTranslatedSelection);
			}
			SerializeProperty(info, context, partialSelections);
			SerializeProperty(info, context, color);
			SerializeProperty(info, context, errorInfo);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, nameMapper);
			SerializeProperty(info, context, columnTypes);
		}

		/// <summary>
		/// Derived translation maps never enter document state. The partial selection list is left
		/// out when any row-index-based selection lacks a valid primary key, since its rows could
		/// not be matched again.
		/// </summary>
		bool IDocumentNodeState.IncludePropertyInState(UndoableNodeBase property)
		{
			if(ReferenceEquals(property, partialSelections))
			{
				foreach (PartialExplicitSelection partialSelection in partialSelections)
				{
					if (partialSelection.Selection.IsRowIndexBased() && !partialSelection.HasValidPrimaryKey)
						return false;
				}
			}

			if(ReferenceEquals(property, translatedPartialSelections) || ReferenceEquals(property, tableToTranslatedSelection))
				return false;

			return true;
		}

		/// <summary>
		/// After state is restored, consistency is repaired first and the translations are then
		/// rebuilt from the repaired list.
		/// </summary>
		void IDocumentNodeState.OnPropertyStateChanged(Set<UndoableNodeBase> properties, object additionalData)
		{
			EnsureConsistency();
			TableGroupsChanged();
		}

		object IDocumentNodeState.GetAdditionalStateData()
		{
			return null;
		}

		/// <summary>
		/// Rebuilds the snapshot from the mapper's column references, skipping entries whose
		/// reference is null.
		/// </summary>
		private void PopulateColumnTypesDictionary()
		{
			columnTypes.Clear();
			foreach (var mapperRef in nameMapper.GetColumnReferences())
			{
				var colRef = mapperRef.Reference;
				if (colRef != null)
				{
					columnTypes.Add(colRef.EscapedQualifiedName, colRef.DataType);
				}
			}
		}
	}
}
