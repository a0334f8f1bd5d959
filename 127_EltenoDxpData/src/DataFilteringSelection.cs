using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data {
	/// <summary>
	/// The selection type that is used for actual filtering on tables.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Serializable]
	public sealed class DataFilteringSelection : DataSelection, IDocumentNodeState {
		#region PropertyNames

		/// <summary>
		/// Property names for the <see cref="DataFilteringSelection"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : DataSelection.PropertyNames {
			[DoNotUseOutsideAssembly]
			internal PropertyNames() { }

			internal static readonly PropertyName FilterRelationConfigurations = CreatePropertyName("FilterRelationConfigurations");
			internal static readonly PropertyName PartialSelections = CreatePropertyName("PartialSelections");
			internal static readonly PropertyName TranslatedPartialSelections = CreatePropertyName("TranslatedPartialSelections");
			/// <summary>
			/// Only affected by UpdateRelated and does not affect the DataSelection.Selection.
			/// </summary>
			internal static readonly PropertyName StorageOnly = CreatePropertyName("StorageOnly");
		}

		#endregion

		private static readonly StatelessDependencyDeclarer SelectionTrigger = SelectionTrigger_;

		readonly UndoableList<FilterRelationConfiguration> filterRelationConfigurations;
		readonly UndoableList<PartialExternalSelection> partialSelections;
		readonly UndoableList<PartialSelection> translatedPartialSelections;
		readonly UndoableList<PartialSelection> storageOnlySelections;
		readonly UndoableDictionary<Guid, PartialSelectionReference> tableToTranslatedSelection;

		[DoNotUseOutsideAssembly]
		internal DataFilteringSelection(string name)
			: base(name) {
			CreateProperty(PropertyNames.PartialSelections, out this.partialSelections);
			CreateProperty(PropertyNames.FilterRelationConfigurations, out this.filterRelationConfigurations);
			CreateProperty(PropertyNames.TranslatedPartialSelections, out this.translatedPartialSelections);
			CreateProperty(DataSelection.PropertyNames.TableToTranslatedSelection, out this.tableToTranslatedSelection);
			CreateProperty(PropertyNames.StorageOnly, out this.storageOnlySelections);
			this.InitRuntimeProperties();
		}

		DataFilteringSelection(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			DeserializeProperty(info, context, PropertyNames.PartialSelections, out this.partialSelections);
			DeserializeProperty(info, context, PropertyNames.FilterRelationConfigurations, out this.filterRelationConfigurations);

			// Translated selections, the table map and storage-only selections are never
			// persisted; on loading from storage they start empty and are rebuilt by the invariant
			// keeper. Other serialization (copy, undo) carries them over.
			if (context.IsPersistenceSerialization()) {
				CreateProperty(PropertyNames.TranslatedPartialSelections, out this.translatedPartialSelections);
				CreateProperty(DataSelection.PropertyNames.TableToTranslatedSelection, out this.tableToTranslatedSelection);
				CreateProperty(PropertyNames.StorageOnly, out this.storageOnlySelections);
			}
			else {
				DeserializeProperty(info, context, PropertyNames.TranslatedPartialSelections, out this.translatedPartialSelections);
				DeserializeProperty(info, context, DataSelection.PropertyNames.TableToTranslatedSelection, out this.tableToTranslatedSelection);
				DeserializeProperty(info, context, PropertyNames.StorageOnly, out this.storageOnlySelections);
			}

			this.InitRuntimeProperties();
		}

		/// <summary>
		/// Gets a value indicating whether the selection is read only.
		/// </summary>
		/// <value>A value indicating if the selection is read only.</value>
		/// <remarks>Always returns false since the filtering selection is never read only.</remarks>
		public override bool IsReadOnly {
			get { return false; }
		}

		internal override DataSelectionCategory Category {
			get { return DataSelectionCategory.Filter; }
		}

		private UndoableList<PartialExternalSelection> PartialSelections {
			get {
				// Reading through this property first runs the invariant keeper that drops partial
				// selections whose table no longer exists.
				this.EnsureInvariantHolds(PropertyNames.PartialSelections);
				return this.partialSelections;
			}
		}

		IList<FilterRelationConfiguration> FilterRelationConfigurations {
			get { return this.filterRelationConfigurations; }
		}

		/// <summary>
		/// Gets a value specifying whether a child table should receive filtering from a parent.
		/// </summary>
		/// <param name="toTable">The target table</param>
		/// <param name="fromTable">The from table</param>
		/// <returns>A value indicating if the tables are filtered by each other.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="toTable"/> or <paramref name="fromTable"/> is a null reference.</exception>
		/// <exception cref="System.InvalidOperationException">No relation exists between the provided tables.</exception>
		[ApiVersion("2.0")]
		public RelatedRowsPropagation GetRelationPropagationBehaviour(DataTable toTable, DataTable fromTable) {
			Robustness.ValidateArgumentNotNull("toTable", toTable);
			Robustness.ValidateArgumentNotNull("fromTable", fromTable);

			DataManager dataManager = this.Context.GetService<DataManager>();

			DataRelation relation = dataManager.Relations.FindRelation(toTable, fromTable);

			if (relation == null)
				throw ExceptionHelper.InvalidOperation("The tables are not related.");

			// A streaming source table never propagates filtering, whatever configuration is
			// stored; SetRelationPropagationBehavior refuses any non-Ignore value for such tables.
			if (fromTable.IsContinuousStreaming)
				return RelatedRowsPropagation.Ignore;

			FilterRelationConfiguration filterRelationConfiguration = this.FindRelationConfiguration(relation);

			if (filterRelationConfiguration == null) {
				return RelatedRowsPropagation.Ignore;
			}

			// Despite the name, this holds whether non-matching rows are included in toTable.
			bool toTableIncludesMatchingRows = filterRelationConfiguration.ShouldIncludeNonMatching(toTable);
			bool filtersAreAccepted = filterRelationConfiguration.ShouldPropagateToTable(toTable);

			// Ignore is stored as no propagation plus include non-matching, so no propagation
			// combined with exclude non-matching cannot come from SetRelationPropagationBehavior.
			if (!filtersAreAccepted && !toTableIncludesMatchingRows)
				throw ExceptionHelper.InvalidOperation("This is not a valid configuration for a relation configuration.");

			if (!filtersAreAccepted)
				return RelatedRowsPropagation.Ignore;
			if (toTableIncludesMatchingRows)
				return RelatedRowsPropagation.IncludeNonMatching;
			return RelatedRowsPropagation.OnlyMatching;
		}

		/// <summary>
		/// Returns a <see cref="RowSelection"/> for a certain data table.
		/// This applies only in cases where the other end of the relation has a different precision than the DataTable specified when
		/// setting the selection. In situations where transformations are required, the returned selection is a result
		/// of the translating the actual contents of this selection, not necessarily the contents of the selection
		/// that was specified from the table with lower precisions.
		/// </summary>
		/// <param name="dataTable">The table that the selection should be for. For the current data type, this can be a <see cref="DataTable"/> or <see cref="DataView"/>.</param>
		/// <returns>The selection.</returns>
		public override RowSelection GetSelection(DataTable dataTable) {
			DataTable dataTable2 = dataTable;

			// A view resolves its translated selection through its root table, but the index set
			// is taken for the view itself.
			DataView dataView = dataTable2 as DataView;

			if (dataView != null) {
				dataTable2 = dataView.RootTable;
			}

			return new RowSelection(this.GetSelection2(dataTable2).GetIndexSet(dataTable).SetReadOnly());
		}

		/// <summary>
		/// Specifies that relations in which <paramref name="fromTable"/> is the parent should be used for filtering, and whether non-matching rows in another relation's child table should be included.
		/// </summary>
		/// <param name="toTable">The table to use for filtering.</param>
		/// <param name="fromTable">The filtering table.</param>
		/// <param name="relationPropagationBehavior">The relation propagation behavior to use.</param>
		/// <remarks>
		/// <para>
		/// Note that each relation can be invalid and inactive (which happens when a relation has cycles or both tables have
		/// more than one associated data table). The setting that is saved for an inactive relation will be used when the relation
		/// becomes active.
		/// </para>
		/// <para>
		/// When combining selections the resulting selection will only contain the values that match for all the selections.
		/// For example, if there are three tables Table1, Table2 and Table3, the following remarks can be made:
		/// <list type="bullet">
		/// <item>Filtering from Table1 to Table2 gives you the values in the <see cref="Selections.Selection"/> of <see cref="DataFilteringSelection"/>
		/// in Table2 for which there exists values in Table1 that matches. Ignoring cascading rows cannot get more rows than matching in this way.</item>
		/// <item>Allowing to filter from Table1 to Table2 and from Table3 to Table2. If you want all the values from Table1 to Table2 independent on
		/// if there are values in Table3 to combine there are three options. First, you can set the <paramref name="relationPropagationBehavior"/> parameter
		/// to <see cref="RelatedRowsPropagation.IncludeNonMatching"/> on the relation between Table3 and Table2. Second, you can create a <see cref="DataTableGroup"/>
		/// with both Table1 and Table2 and set it as the filtering table group. Then there will be a selection for which Table2 affect filtering for both. Third, you could
		/// create a new filtering selection with only the relation between Table1 and Table2 and set that return the selection in Table2 when applied on the Table2.</item>
		/// </list>
		/// </para>
		/// <para>
		/// The above assumes that all cascading relations has <paramref name="relationPropagationBehavior"/> set to <see cref="RelatedRowsPropagation.OnlyMatching"/>.
		/// A case when the case it is different is if somewhere there is a relation path of the kind
		/// Table1 -- [Include non-matching] --> Table2 --[Match] --> Table3 -- [Match] --> Table1, then filtering from Table3 to Table1.
		/// This implies the following sequence of attempted learning selection transformations:
		/// <list type="number">
		/// <item>To translate a selection in Table3 to Table1, it is transformed to a selection in Table2 that is the same as which rows
		/// in Table2 that match. Since Table3 to Table2 uses matching the missing rows of Table2 to Table3 are filled in with <see langword="false"/> values.</item>
		/// <item>To translate this transformed selection on Table2 to Table1, the current translated selection contents of Table2 is used
		/// for the transformation instead. Since the current selection in Table2 only mentions the values that are matching the values in Table2 gained
		/// from the filtering in Table3, the current contents contains no more rows than which values should be included in Table1 according to
		/// the Table3-Table2 relation.
		/// Combining this selection with the result from Table1 to Table2 gives no changes.</item></list>.
		/// </para>
		/// </remarks>
		/// <exception cref="System.ArgumentNullException"><paramref name="toTable"/> or <paramref name="fromTable"/> is a null reference.</exception>
		/// <exception cref="System.InvalidOperationException">No relation exists between the provided tables.</exception>
		[ApiVersion("2.0")]
		public void SetRelationPropagationBehavior(DataTable toTable, DataTable fromTable, RelatedRowsPropagation relationPropagationBehavior) {
			Robustness.ValidateArgumentNotNull("toTable", toTable);
			Robustness.ValidateArgumentNotNull("fromTable", fromTable);

			Transactions.ExecuteTransaction(new Executor(delegate {
				// The check runs inside the transaction so a thrown exception leaves nothing
				// half-applied.
				if (relationPropagationBehavior != RelatedRowsPropagation.Ignore && fromTable.IsContinuousStreaming)
					throw ExceptionHelper.InvalidOperation("Filtering cannot be propagated from streaming tables.");

				DataManager dataManager = this.Context.GetService<DataManager>();

				DataRelation relation = dataManager.Relations.FindRelation(toTable, fromTable);

				if (relation == null)
					throw ExceptionHelper.InvalidOperation("The tables are not related.");

				FilterRelationConfiguration filterRelationConfiguration = this.FindRelationConfiguration(relation);

				// A relation gets its configuration lazily on first setting; relations without one
				// are treated as Ignore.
				if (filterRelationConfiguration == null) {
					filterRelationConfiguration = new FilterRelationConfiguration(relation);
					this.filterRelationConfigurations.Add(filterRelationConfiguration);
				}

				switch (relationPropagationBehavior) {
					case RelatedRowsPropagation.OnlyMatching:
						filterRelationConfiguration.SetPropagationBehaviour(toTable, true);
						filterRelationConfiguration.SetIncludeNonMatching(toTable, false);
						return;
					case RelatedRowsPropagation.IncludeNonMatching:
						filterRelationConfiguration.SetPropagationBehaviour(toTable, true);
						filterRelationConfiguration.SetIncludeNonMatching(toTable, true);
						return;
					case RelatedRowsPropagation.Ignore:
						filterRelationConfiguration.SetPropagationBehaviour(toTable, false);
						// Ignore still sets include non-matching, so tables further along the
						// route are not restricted by rows this table does not receive.
						filterRelationConfiguration.SetIncludeNonMatching(toTable, true); //Include non-matching values is inherited to next tables.
						return;
					default:
						throw ExceptionHelper.InvalidOperation("Unknown propagation behavior.");
				}
			}));
		}

		/// <summary>
		/// Intented to be used with the RelatedRows library. <paramref name="dataTable"/> must be a <see cref="DataTable"/> instance.
		/// </summary>
		internal override Selection GetSelection2(DataTable dataTable) {
			// Translated selections are keyed by table id only for real tables; callers with a
			// view go through GetSelection.
			if (dataTable is DataView) {
				throw new InvalidOperationException("GetSelection2 should only be used with data tables.");
			}

			EnsureInvariantHolds(PropertyNames.TranslatedPartialSelections);
			PartialSelectionReference reference = tableToTranslatedSelection[dataTable.DocumentNodeId];
			// A table whose entry holds no leaf, or whose leaf yields null, is not filtered beyond
			// the default selection.
			return reference.Selection?.Selection ?? this.GetDefaultSelection();
		}


		internal override PartialSelectionReference GetTranslatedSelectionReference(DataTable targetTable) {
			EnsureInvariantHolds(PropertyNames.TranslatedPartialSelections);
			return tableToTranslatedSelection[targetTable.DocumentNodeId];
		}


		internal void AddSelectionProvider(DataSelectionProvider provider, DataTable dataTable) {
			Robustness.ValidateArgumentNotNull("provider", provider);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);

			// A table keeps at most one provider: any earlier selection for the same table is
			// replaced.
			var idSource = PartialSelections;
			// Remove all partial selections referencing table
			idSource.RemoveAll(partialExternalSelection => partialExternalSelection.Table == dataTable);
			idSource.Add(new PartialExternalSelection(dataTable, provider));
		}


		internal void ApplySettingsFromSelection(DataFilteringSelection filteringSelection) {
			this.Transactions.ExecuteTransaction(new Executor(delegate {
				// Configurations are copied, not shared; an existing configuration for the same
				// relation is replaced, and configurations whose relation is gone are skipped.
				foreach (FilterRelationConfiguration filterRelationConfiguration in filteringSelection.FilterRelationConfigurations) {
					DataRelation relation = filterRelationConfiguration.Relation;
					if (relation != null) {
						FilterRelationConfiguration existing = this.FindRelationConfiguration(relation);
						if (existing != null)
							this.FilterRelationConfigurations.Remove(existing);
						this.FilterRelationConfigurations.Add(filterRelationConfiguration.Duplicate());
					}
				}
			}));
		}


		internal void ClearSelectionProviders() {
			this.partialSelections.Clear();
			// Clearing through the field bypasses the invariant check, so the translation is
			// rebuilt explicitly here.
			this.RebuildTranslation();
		}

		internal DataFilteringSelection Duplicate() {
			return this.DuplicateSubtree<DataFilteringSelection>();
		}

		internal override FilterRelationConfiguration FindRelationConfiguration(DataRelation relation) {
			foreach (var filterRelationConfiguration in this.filterRelationConfigurations)
				if (filterRelationConfiguration.Relation == relation)
					return filterRelationConfiguration;
			return null;
		}

		internal override StreamingSubscriptionHandle SubscribeToStreamingData(DataTable targetTable) {
			// A handle is held instead of the table so that a removed table yields no providers
			// rather than a stale reference.
			DocumentNodeHandle<DataTable> tableHandle = new DocumentNodeHandle<DataTable>(targetTable);
			return new DynamicStreamingSubscriptionHandle<DataFilteringSelection, DataSelectionProvider>(
				this,
				dfs => {
					DataTable t = tableHandle.Node;
					if (t == null || !t.IsAttached)
						return Array.Empty<DataSelectionProvider>();
					return dfs.GetPartialSelectionsThatAffectFilteringForTable(t).Select(pes => pes.SelectionProvider);
				},
				sp => sp.SubscribeToStreamingData(),
				Trigger.CreatePropertyTrigger(this, PropertyNames.PartialSelections)
			);
		}

		/// <summary>
		/// Returns the <see cref="PartialExternalSelection"/> instances that affect the filtering for the supplied table.
		/// This means both the selections that apply the filtering to that table, as well as those that are transitively applied to it.
		/// </summary>
		/// <param name="table">The table to get partial selections for.</param>
		/// <returns>The partial selections.</returns>
		internal IList<PartialExternalSelection> GetPartialSelectionsThatAffectFilteringForTable(DataTable table) {
			List<PartialExternalSelection> ret = new List<PartialExternalSelection>();
			// Tables are compared by reference; the start table is included so its own selections
			// count too.
			HashSet<DataTable> tables = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default);
			tables.Add(table);
			tables.AddRange(this.GetTablesThatAffectFilteringForTable(table));
			foreach (PartialExternalSelection partialSelection in this.PartialSelections) {
				if (tables.Contains(partialSelection.Table)) {
					ret.Add(partialSelection);
				}
			}
			return ret;
		}

		internal Selection GetSelectedByOthers(DataTable dataTable) {
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);

			DataTableGroup group = dataTable.TableGroup;
			Selection ret = this.GetDefaultSelection();
			foreach (PartialExternalSelection partialSelection in this.PartialSelections) {
				if (partialSelection.Table != dataTable && group == partialSelection.TableGroup) {
					Selection transformedSelection = GetTransformedFilteringSelection(this, dataTable, partialSelection);

					// A null translation on any edge makes the whole result empty rather than
					// skipping that selection.
					if (transformedSelection == null)
						return Selection.CreateEmpty();

					// Only selections from other tables of the same group are combined, so a
					// table's own filter does not restrict its own choices.
					ret = CombineSelections(ret, transformedSelection, partialSelection.SelectionOperation);
				}
			}
			return ret;
		}

		internal IEnumerable<DataTable> GetTablesThatAffectFilteringForTable(DataTable table) {
			DataManager dataManager = this.Context.GetService<DataManager>();
			HashSet<DataTable> shouldBeFilteredByTable = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default);
			List<DataTable> informationChanged = new List<DataTable>();
			informationChanged.Add(table);
			// Breadth-first walk over configured relations: each round visits only tables newly
			// reached in the previous round, so each table is expanded at most once and cycles
			// end. The start table is never added to the result.
			while (informationChanged.Count > 0) {
				List<DataTable> oldInformationChanged = new List<DataTable>(informationChanged);
				informationChanged.Clear();
				foreach (DataRelation relation in dataManager.Relations) {
					FilterRelationConfiguration config = this.FindRelationConfiguration(relation); // No need to allow new generation as it just determines filtering.
					if (config != null) {
						foreach (DataTable dataTable in oldInformationChanged) {
							// Propagation is taken toward the table being walked from, as
							// ShouldPropagateToTable is stored per end of the relation.
							if (relation.ConnectsTable(dataTable) && config.ShouldPropagateToTable(dataTable)) {
								DataTable otherTable = relation.GetRelatedTable(dataTable);
								if (otherTable != table && !shouldBeFilteredByTable.Contains(otherTable)) {
									shouldBeFilteredByTable.Add(otherTable);
									informationChanged.Add(otherTable);
								}
							}
						}
					}
				}
			}
			return shouldBeFilteredByTable;
		}

		internal void RemoveSelectionProvider(DataSelectionProvider provider) {
			Robustness.ValidateArgumentNotNull("provider", provider);

			this.PartialSelections.RemoveAll(ps => ps.SelectionProvider == provider);
		}


		internal bool TryGetSelectionValidInLive(DataTable dataTable, out Selection selection) {
			this.EnsureInvariantHolds(PropertyNames.TranslatedPartialSelections);

			PartialSelection partialSelection = this.tableToTranslatedSelection[dataTable.DocumentNodeId].Selection;
			if (partialSelection != null) {
				return partialSelection.TryGetSelectionValidInLive(out selection);
			}
			else {
				selection = null;
				return false;
			}
		}

		/// <inheritdoc />
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);

			DataManager data = this.Context.GetService<DataManager>();

			eventManager.AddInvariantKeeper(new Executor(delegate {
				// Runs whenever the table list changes: selections left without a table are
				// dropped before anything reads PartialSelections.
				this.partialSelections.RemoveAll(partialExternalSelection => partialExternalSelection.Table == null);
			}), PropertyNames.PartialSelections, Trigger.CreatePropertyTrigger(data.Tables, DataTableCollection.PropertyNames.Items));
			// Runs before invariants so configurations for removed relations are gone before the
			// translation is rebuilt from them.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, this.RelationsChanged, Trigger.CreatePropertyTrigger(data.Relations, DataRelationCollection.PropertyNames.Items));

			// The translation is rebuilt when groups, relation validity, partial selections or any
			// propagation setting changes.
			Trigger invariantTrigger = Trigger.CreateCompositeTrigger(new[] {
				Trigger.CreatePropertyTrigger(data.Tables.Groups, DataTableGroupCollection.PropertyNames.Groups),
				Trigger.CreateSubTreeTrigger(data.Relations, typeof(DataRelation), DataRelation.PropertyNames.IsValid, DataRelation.PropertyNames.IsValidImpl),
				Trigger.CreatePropertyTrigger(this, PropertyNames.PartialSelections),
				Trigger.CreateSubTreeTrigger(this, typeof(FilterRelationConfiguration), FilterRelationConfiguration.PropertyNames.LeftIncludeNonMatching, FilterRelationConfiguration.PropertyNames.LeftPropagation, FilterRelationConfiguration.PropertyNames.Relation, FilterRelationConfiguration.PropertyNames.RightIncludeNonMatching, FilterRelationConfiguration.PropertyNames.RightPropagation),
			});
			eventManager.AddInvariantKeeper(new Executor(this.RebuildTranslation), PropertyNames.TranslatedPartialSelections, invariantTrigger);
		}

		void RebuildTranslation() {
			InternalTransaction(new Executor(delegate {
				// All three derived collections are cleared together and rebuilt from scratch;
				// they hold no state that is not recomputed from partial selections, relation
				// configurations and relations.
				this.tableToTranslatedSelection.Clear();
				this.translatedPartialSelections.Clear();
				this.storageOnlySelections.Clear();

				DataManager dataManager = this.Context.GetService<DataManager>();

				Dictionary<DataRelation, FilterRelationConfiguration> relationConfigurationMap = DataTableCollection.BuildRelationConfigurationsMap(dataManager, this);
				List<DataTableCollection.Edge> relationEdges = DataTableCollection.GetRelationEdges(dataManager, this, relationConfigurationMap);
				Dictionary<DataTable, HashSet<DataTable>> nodeToNeighbours = DataTableCollection.CreateNodeToNeighbours(relationEdges, out var nodeToNeighboursToLabeledEdges);

				var tableGroupToSelections = new Dictionary<DataTableGroup, List<PartialSelection>>();

				Selection defaultSelection = this.GetDefaultSelection();
				// The rebuild only supports intersection against a full default: combining
				// intersect-only leaves in TreeSelection starts from the first leaf, which is only
				// correct when the neutral selection is full.
				if (defaultSelection != FullSelection.Instance) {
					throw ExceptionHelper.NotSupported("Expected full selection as default for DataFilteringSelection. Instead found: " + defaultSelection);
				}

				bool checkDataViews = false;
				foreach (PartialExternalSelection pes in PartialSelections) {
					if (pes.SelectionOperation != DataSelectionOperation.Intersect) {
						throw ExceptionHelper.NotSupported("Expected partial selections to have DataSelectionOperation.Intersection. Instead found: " + pes.SelectionOperation);
					}

					if (!tableGroupToSelections.TryGetValue(pes.TableGroup, out List<PartialSelection> selectionList)) {
						selectionList = new List<PartialSelection>();
						tableGroupToSelections.Add(pes.TableGroup, selectionList);
					}

					selectionList.Add(pes);

					if (pes.Table is DataView) {
						checkDataViews = true;
					}
				}

				// The per-selection graph pruning is only done when some table is a DataView,
				// either one carrying a selection or any in the document; otherwise the shared
				// graph is reused for every pair.
				if (!checkDataViews) {
					checkDataViews = HasAnyDataViews(ref dataManager);
				}

				foreach (DataTableGroup group in dataManager.Tables.Groups) {
					if (!tableGroupToSelections.TryGetValue(group, out List<PartialSelection> selections)) {
						selections = new List<PartialSelection>();
					}

					foreach (DataTable table in group.Tables) {
						List<PartialSelection> translatedSelections = new List<PartialSelection>();
						List<bool> isStorageOnlySelection = new List<bool>();
						// For each selection in the group, find a relation route from the table
						// the selection was made on to this table; selections with no route add
						// nothing here.
						foreach (PartialSelection origSelection in selections) {
							// We try to limit the graph modified on each use case. While this can produce graphs with extra
							// edges on the mm * nn cases by hiding alternative paths, it produces simpler graphs on the nm and mn cases.
							// We don't limit the graph for 1:1 cases to keep them as simple as they used to be.
							Dictionary<DataTable, Dictionary<DataTable, HashSet<DataTableCollection.Edge>>> nodeToNeighboursToLabeledEdgesCleanedUp = nodeToNeighboursToLabeledEdges;
							Dictionary<DataTable, HashSet<DataTable>> nodeToNeighboursCleanedUp = nodeToNeighbours;
							// The graph is rebuilt per target table and source table, so each
							// route search sees only the edges relevant to that pair.
							if (checkDataViews) {
								nodeToNeighboursCleanedUp = DataTableCollection.CreateNodeToNeighbours(relationEdges, table, origSelection.Table, out nodeToNeighboursToLabeledEdgesCleanedUp);
							}
							if (dataManager.Tables.GetRoute(origSelection.Table, table, nodeToNeighboursCleanedUp, nodeToNeighboursToLabeledEdgesCleanedUp, out IList<DataTableCollection.Edge> relationsBeingCrossed)) {
								// An empty route means the selection was made on this very table,
								// so it is used as is and marked storage-only (it is not added to
								// the translated list, since it is already owned as a partial
								// selection).
								if (relationsBeingCrossed.Count == 0) {
									translatedSelections.Add(origSelection);
									isStorageOnlySelection.Add(true);
								}
								else {
									// Each crossed relation wraps the previous selection, so a
									// route of 3 relations builds 3 nested translations; the first
									// 2 are intermediate and kept in storageOnlySelections so they
									// stay owned by this node, the last becomes the table's entry.
									PartialSelection currentSelection = origSelection;
									int selectionIndex = 1;
									foreach (DataTableCollection.EdgeTableToTable relationBeingCrossed in relationsBeingCrossed.Cast<DataTableCollection.EdgeTableToTable>()) {
										currentSelection = TranslatedPartialSelection.Create(currentSelection, relationBeingCrossed.Relation);

										if (selectionIndex < relationsBeingCrossed.Count)
											storageOnlySelections.Add(currentSelection);

										selectionIndex++;
									}

									translatedSelections.Add(currentSelection);
									isStorageOnlySelection.Add(false);
								}
							}
						}

						// The group has selections but none could reach this table; a
						// NoRouteSelection (full selection) marks that case so the table still
						// gets a non-null leaf.
						if (selections.Count > 0 && translatedSelections.Count == 0) {
							translatedSelections.Add(new NoRouteSelection(table));
							isStorageOnlySelection.Add(false);
						}

						PartialSelection leafSelection = null;

						// With a single entry, the selection itself is the leaf; an untranslated
						// one is not added again because it already lives in PartialSelections.
						if (isStorageOnlySelection.Count == 1) {
							leafSelection = translatedSelections[0];
							if (!isStorageOnlySelection[0]) {
								translatedPartialSelections.Add(leafSelection);
							}
						}
						else if (selections.Count > 0) {
							for (int index = 0; index < translatedSelections.Count; index++) {
								if (isStorageOnlySelection[index]) {
									translatedSelections[index] = new WrapperSelection(translatedSelections[index]);
								}
							}

							leafSelection = new TreeSelection(translatedSelections);
							translatedPartialSelections.Add(leafSelection);
						}

						// Every table of every group gets an entry, even when the leaf is null, so
						// lookups by DocumentNodeId in GetSelection2 and
						// TryGetSelectionValidInLive do not miss; a null leaf there falls back to
						// the default selection.
						this.tableToTranslatedSelection.Add(table.DocumentNodeId, PartialSelectionReference.Create(leafSelection));
					}
				}
			}));
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.partialSelections);
			SerializeProperty(info, context, this.filterRelationConfigurations);

			// Must mirror the deserialization constructor: the derived collections are written
			// only for non-persistence serialization.
			if (!context.IsPersistenceSerialization()) {
				SerializeProperty(info, context, this.translatedPartialSelections);
				SerializeProperty(info, context, this.tableToTranslatedSelection);
				SerializeProperty(info, context, this.storageOnlySelections);
			}
		}

		private static Selection GetTransformedFilteringSelection(DataSelection dataSelectionBase, DataTable dataTable, PartialExternalSelection selection) {
			DataTable partialSelectionTable = selection.Table;
			if (dataSelectionBase.Context.GetService<DataManager>().Tables.GetRoute(partialSelectionTable, dataTable, dataSelectionBase, out IList<DataTableCollection.Edge> edges)) {
				Selection ret = selection.Selection;

				foreach (var edge in edges) {
					ret = edge.Translate(ret, dataSelectionBase);
					if (ret == null) {
						return null;
					}
				}

				return ret;
			}
			else {
				// With no route the selection has no effect on this table, so the default
				// selection is returned.
				return dataSelectionBase.GetDefaultSelection();
			}
		}

		private static Trigger SelectionTrigger_(DocumentNode node) {
			DataManager dataManager = node.Context.GetService<DataManager>();
			// Selection change events are relayed whenever anything that feeds the translation
			// changes, including the table-to-selection map itself.
			Trigger propertyTrigger = Trigger.CreatePropertyTrigger(node, PropertyNames.FilterRelationConfigurations, DataSelection.PropertyNames.Scope, PropertyNames.PartialSelections);
			Trigger relationsTrigger = Trigger.CreatePropertyTrigger(dataManager.Relations, DataRelationCollection.PropertyNames.Items);
			Trigger subTrigger = Trigger.CreateSubTreeTrigger(dataManager.Relations, typeof(DataRelation), DataRelation.PropertyNames.IsValid, DataRelation.PropertyNames.RightTable, DataRelation.PropertyNames.LeftTable);
			Trigger relationConfigurationTrigger = Trigger.CreateSubTreeTrigger(node, typeof(FilterRelationConfiguration), FilterRelationConfiguration.PropertyNames.LeftIncludeNonMatching, FilterRelationConfiguration.PropertyNames.LeftPropagation, FilterRelationConfiguration.PropertyNames.Relation, FilterRelationConfiguration.PropertyNames.RightIncludeNonMatching, FilterRelationConfiguration.PropertyNames.RightPropagation);
			Trigger partialTrigger = Trigger.CreateSubTreeTrigger(node, typeof(PartialSelection), PartialSelection.PropertyNames.Table, PartialSelection.PropertyNames.Selection);
			Trigger translateTrigger = Trigger.CreatePropertyTrigger(node, DataSelection.PropertyNames.TableToTranslatedSelection);
			return Trigger.CreateCompositeTrigger(propertyTrigger, relationsTrigger, subTrigger, relationConfigurationTrigger, partialTrigger, translateTrigger);
		}

		private void InitRuntimeProperties() {
			this.CreateEventRelay(PropertyNames.Selection, SelectionTrigger);
		}

		/// <summary>
		/// Only configurations whose relation has become null are removed; configurations for
		/// inactive relations are kept for when they become valid again.
		/// </summary>
		private void RelationsChanged(DocumentNode node, PropertyName propertyName) {
			this.filterRelationConfigurations.RemoveAll(filterRelationConfiguration => filterRelationConfiguration.Relation == null);
		}


		#region PartialSelections

		/// <summary>
		/// Holds a cross reference to a selection owned elsewhere, so it can sit in a
		/// TreeSelection's list without taking that selection over.
		/// </summary>
		[Serializable]
		[NotPersisted]
		private sealed class WrapperSelection : PartialSelection {
			#region PropertyNames

			/// <summary>
			/// Property names for the <see cref="WrapperSelection"/>.
			/// </summary>
			/// <seealso cref="PartialSelection.PropertyNames"/>
			public abstract new class PropertyNames : PartialSelection.PropertyNames {
				protected PropertyNames() {
				}

				public static readonly PropertyName PartialSelection = CreatePropertyName("PartialSelection");
			}

			#endregion

			readonly UndoableCrossReferenceProperty<PartialSelection> partialSelection;

			public WrapperSelection(PartialSelection selection)
				: base(selection.Table, selection.SelectionOperation) {
				CreateProperty(PropertyNames.PartialSelection, out this.partialSelection, selection);
				InitRuntimeNodes();
			}

			public WrapperSelection(SerializationInfo info, StreamingContext context)
				: base(info, context) {
				DeserializeProperty(info, context, PropertyNames.PartialSelection, out this.partialSelection);
				InitRuntimeNodes();
			}

			/// <summary>
			/// Null when the referenced selection has been removed.
			/// </summary>
			public override Selection Selection {
				get {
					return this.partialSelection.Value?.Selection;
				}
			}

			public override bool TryGetSelectionValidInLive(out Selection selection) {
				if (this.partialSelection.Value == null) {
					selection = null;
					return false;
				} else {
					return this.partialSelection.Value.TryGetSelectionValidInLive(out selection);
				}
			}

			static Trigger SelectionTrigger_(DocumentNode node) {
				return Trigger.CreateMutablePropertyTrigger<PartialSelection>(node, PropertyNames.PartialSelection, PartialSelection.PropertyNames.Selection);
			}

			private void InitRuntimeNodes() {
				CreateEventRelay(PartialSelection.PropertyNames.Selection, SelectionTrigger_);
			}

			/// <inheritdoc/>
			protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
				base.GetObjectData(info, context);

				SerializeProperty(info, context, this.partialSelection);
			}

			internal override bool IsBroken() {
				return this.partialSelection.Value == null || this.partialSelection.Value.IsBroken();
			}

			/// <inheritdoc/>
			public override void SubscribeToStreamingData(IList<StreamingSubscriptionHandle> handles) {
				base.SubscribeToStreamingData(handles);
				if (this.partialSelection.Value != null) {
					this.partialSelection.Value.SubscribeToStreamingData(handles);
				}
			}

			/// <inheritdoc/>
			[DoNotUseOutsideAssembly]
			internal override void GetDependencies(ICollection<PartialSelection> dependencies) {
				base.GetDependencies(dependencies);
				if (this.partialSelection.Value != null) {
					this.partialSelection.Value.GetDependencies(dependencies);
				}
			}
		}

		/// <summary>
		/// Stands for a table that has selections in its group but no route to any of them; it
		/// yields a full selection and is always valid in live.
		/// </summary>
		[Serializable]
		[NotPersisted]
		private sealed class NoRouteSelection : PartialSelection {

			public NoRouteSelection(DataTable table)
				: base(table, DataSelectionOperation.Intersect) {
			}

			public NoRouteSelection(SerializationInfo info, StreamingContext context)
				: base(info, context) {
			}

			public override Data.Selections.Selection Selection {
				get { return Data.Selections.Selection.CreateFull(); }
			}

			public override bool TryGetSelectionValidInLive(out Selection selection) {
				selection = this.Selection;
				return true;
			}

			/// <inheritdoc/>
			protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
				base.GetObjectData(info, context);
			}

			internal override bool IsBroken() {
				return base.IsBroken();
			}

			/// <inheritdoc/>
			public override void SubscribeToStreamingData(IList<StreamingSubscriptionHandle> handles) {
				base.SubscribeToStreamingData(handles);
			}

			/// <inheritdoc/>
			[DoNotUseOutsideAssembly]
			internal override void GetDependencies(ICollection<PartialSelection> dependencies) {
				base.GetDependencies(dependencies);
			}
		}

		/// <summary>
		/// Combines several selections for one table in list order; all leaves must share the same
		/// table, and the list must not be empty.
		/// </summary>
		[Serializable]
		[NotPersisted]
		private sealed class TreeSelection : PartialSelection {
			#region PropertyNames

			/// <summary>
			/// Property names for the <see cref="TreeSelection"/>.
			/// </summary>
			/// <seealso cref="PartialSelection.PropertyNames"/>
			public abstract new class PropertyNames : PartialSelection.PropertyNames {
				protected PropertyNames() {
				}

				public static readonly PropertyName OrderedLeafs = CreatePropertyName("OrderedLeafs");
			}

			#endregion

			readonly UndoableProperty<WrapperNode> orderedLeafs;


			public TreeSelection(List<PartialSelection> orderedLeafs)
				: base(orderedLeafs[orderedLeafs.Count - 1].Table, orderedLeafs[orderedLeafs.Count - 1].SelectionOperation) {
				DataTable table = orderedLeafs[0].Table;
				for (int index = 1; index < orderedLeafs.Count; index++) {
					if (table != orderedLeafs[index].Table) {
						throw ExceptionHelper.Argument("All selections must be for the same table");
					}
				}

				this.CreateProperty(PropertyNames.OrderedLeafs, out this.orderedLeafs, new WrapperNode(orderedLeafs));
				InitRuntimeNodes();
			}

			TreeSelection(SerializationInfo info, StreamingContext context)
				: base(info, context) {
				DeserializeProperty(info, context, PropertyNames.OrderedLeafs, out this.orderedLeafs);
				InitRuntimeNodes();
			}

			private UndoableList<PartialSelection> OrderedLeafs {
				get { return this.orderedLeafs.Value.OrderedLeafs; }
			}

			public override Selection Selection {
				get {
					// The first leaf's operation is not applied; every later leaf is combined into
					// the running result with its own operation.
					Selection ret = this.OrderedLeafs[0].Selection;
					for (int index = 1; index < this.OrderedLeafs.Count; index++) {
						ret = CombineSelections(ret, this.OrderedLeafs[index].Selection, this.OrderedLeafs[index].SelectionOperation);
					}
					return ret;
				}
			}

			public override bool TryGetSelectionValidInLive(out Selection selection) {
				foreach (PartialSelection pes in this.OrderedLeafs) {
					// Valid in live only when every leaf is; one invalid leaf makes the whole tree
					// invalid.
					if (!pes.TryGetSelectionValidInLive(out _)) {
						selection = null;
						return false;
					}
				}
				selection = this.Selection;
				return true;
			}

			static Trigger SelectionTrigger_(DocumentNode node) {
				return Trigger.CreateSubTreeTrigger(((TreeSelection)node).orderedLeafs.Value, typeof(PartialSelection), PartialSelection.PropertyNames.Selection);
			}

			private void InitRuntimeNodes() {
				CreateEventRelay(PartialSelection.PropertyNames.Selection, SelectionTrigger_);
			}

			/// <inheritdoc/>
			protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
				base.GetObjectData(info, context);
				SerializeProperty(info, context, this.orderedLeafs);
			}

			internal override bool IsBroken() {
				if (base.IsBroken()) {
					return true;
				}

				foreach (PartialSelection pes in this.OrderedLeafs) {
					if (pes.IsBroken()) {
						return true;
					}
				}
				return false;
			}

			/// <inheritdoc/>
			public override void SubscribeToStreamingData(IList<StreamingSubscriptionHandle> handles) {
				base.SubscribeToStreamingData(handles);
				foreach (PartialSelection pes in this.OrderedLeafs) {
					pes.SubscribeToStreamingData(handles);
				}
			}

			/// <inheritdoc/>
			[DoNotUseOutsideAssembly]
			internal override void GetDependencies(ICollection<PartialSelection> dependencies) {
				base.GetDependencies(dependencies);
				foreach (PartialSelection pes in this.OrderedLeafs) {
					pes.GetDependencies(dependencies);
				}
			}

			[Serializable]
			[NotPersisted]
			private sealed class WrapperNode : DocumentNode {
				#region PropertyNames
				public abstract new class PropertyNames : PartialSelection.PropertyNames {
					protected PropertyNames() {
					}

					public static readonly PropertyName List = CreatePropertyName("List");
				}
				#endregion

				readonly UndoableList<PartialSelection> orderedLeafs;
				public WrapperNode(List<PartialSelection> orderedLeafs) {
					this.CreateProperty(PropertyNames.List, out this.orderedLeafs);
					this.orderedLeafs.AddRange(orderedLeafs);
				}

				WrapperNode(SerializationInfo info, StreamingContext context)
					: base(info, context) {
					DeserializeProperty(info, context, PropertyNames.List, out this.orderedLeafs);
				}

				public UndoableList<PartialSelection> OrderedLeafs {
					get {
						return this.orderedLeafs;
					}
				}

				/// <inheritdoc/>
				protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
					base.GetObjectData(info, context);
					SerializeProperty(info, context, this.orderedLeafs);
				}
			}
		}

		#endregion

		bool IDocumentNodeState.IncludePropertyInState(UndoableNodeBase property) {
			//In case of a paste or undo/redo we need to rebuild these as they are not part of the state
			//For "roundtrip" safety we ignore changes to them in the dataselection undo and paste operations
			if (property == this.translatedPartialSelections || property == this.tableToTranslatedSelection || property == this.storageOnlySelections)
				return false;

			return true;
		}

		void IDocumentNodeState.OnPropertyStateChanged(Set<UndoableNodeBase> properties, object additionalData) {
			this.RebuildTranslation();
		}

		object IDocumentNodeState.GetAdditionalStateData() {
			return null;
		}

		/// <summary>
		/// Scans every table of every group; true at the first DataView found.
		/// </summary>
		static bool HasAnyDataViews(ref DataManager data) {
			foreach (DataTableGroup group in data.Tables.Groups) {
				foreach (DataTable table in group.Tables) {
					if (table is DataView) {
						return true;
					}
				}
			}

			return false;
		}
	}
}
