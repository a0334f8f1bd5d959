namespace Elteno.Dxp.Data.NameMappers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using Data;
    using Elteno.Dxp.Data.Columns;
    using Elteno.Dxp.Data.Collections;
    using Elteno.Dxp.Data.DataFunctions;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal.Utilities.Collections;

    /// <summary>
    /// A mapper reference that connects to a selection.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    sealed class SelectionMapperReference : MapperReference
    {
        /// <summary>
        /// Contains property name definitions.
        /// </summary>
        public abstract new class PropertyNames : MapperReference.PropertyNames
        {
            /// <summary>
            /// The name of the <see cref="UsesActiveFiltering"/> property.
            /// </summary>
            public static readonly PropertyName UsesActiveFiltering = CreatePropertyName("UsesActiveFiltering");

            /// <summary>
            /// The name of the <see cref="TableReference"/> property.
            /// </summary>
            public static readonly PropertyName TableReference = CreatePropertyName("TableReference");

            /// <summary>
            /// The name of the <see cref="PartialSelections"/> property.
            /// </summary>
            public static readonly PropertyName PartialSelections = CreatePropertyName("PartialSelections");

            /// <summary>
            /// The name of the <see cref="PartialSelectionReference"/> property.
            /// </summary>
            public static readonly PropertyName PartialSelectionReference = CreatePropertyName("PartialSelectionReference");

            /// <summary>
            /// The name of the <see cref="SelectionReferenceForTrigger"/> property.
            /// </summary>
            public static readonly PropertyName SelectionReferenceForTrigger = CreatePropertyName("SelectionReferenceForTrigger");

            /// <summary>
            /// Names the static properties cannot be referenced during initialization
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// A create for mapper references, used during de-serialization.
        /// </summary>
        /// <param name="info">The streaming info.</param>
        /// <param name="context">The streaming context.</param>
        SelectionMapperReference(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The selection is stored under the base class's Reference name, so the serialized key
            // must match what GetObjectData writes for the same field.
            DeserializeProperty(info, context, Data.Columns.MapperReference.PropertyNames.Reference, out selection);
            DeserializeProperty(info, context, PropertyNames.PartialSelections, out partialSelections);
            DeserializeProperty(info, context, PropertyNames.TableReference, out tableReference);
            DeserializeReadOnlyProperty(info, context, PropertyNames.UsesActiveFiltering,
                                        out usesActiveFiltering);

            // Persisted documents never carry the two runtime references; they are recreated empty
            // here and refilled when the node is configured, while other serialization contexts
            // restore them as written.
            if (context.IsPersistenceSerialization())
            {
                CreateProperty(PropertyNames.PartialSelectionReference, out partialSelectionReference, null);
                CreateProperty(PropertyNames.SelectionReferenceForTrigger, out selectionReferenceForTrigger, null);

            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.PartialSelectionReference, out partialSelectionReference);
                DeserializeProperty(info, context, PropertyNames.SelectionReferenceForTrigger, out selectionReferenceForTrigger);
            }

            
            // Event relays must exist on both construction paths, since neither path creates them
            // on its own.
            InitRuntimeNodes();
        }

        /// <summary>
        /// A constructor for mapper references.
        /// </summary>
        /// <param name="selection">The selection that the mapper reference refers to.</param>
        /// <param name="table">The table that the mapper reference refers to.</param>
        /// <param name="usesActiveFiltering">If active filtering should be used or not.</param>
        SelectionMapperReference(DataSelection selection, DataTable table, bool usesActiveFiltering)
        {
            // The selection may be null here; for active filtering it is filled later by
            // UpdateActiveFiltering during OnConfigure.
            CreateProperty(Data.Columns.MapperReference.PropertyNames.Reference, out this.selection, selection);
            CreateProperty(PropertyNames.PartialSelections, out partialSelections);
            CreateProperty(PropertyNames.TableReference, out tableReference, table);
            CreateReadOnlyProperty(PropertyNames.UsesActiveFiltering, usesActiveFiltering, out this.usesActiveFiltering);
            CreateProperty(PropertyNames.PartialSelectionReference, out partialSelectionReference, null);
            CreateProperty(PropertyNames.SelectionReferenceForTrigger, out selectionReferenceForTrigger, null);

            InitRuntimeNodes();
        }

        #region Properties

        /// <summary>
        /// Gets the selection referenced by this mapper reference.
        /// </summary>
        public DataSelection Selection
        {
            get
            {
                // Reading the selection first brings the partial selection reference up to date,
                // so callers never observe a selection whose derived reference is stale.
                EnsureInvariantHolds(PropertyNames.PartialSelectionReference);
                return selection.Value;
            }
        }

        /// <summary>
        /// If this mapper reference has a valid reference.
        /// </summary>
        public override bool HasReference
        {
            // This goes through Selection rather than the field so that the invariant on the
            // partial selection reference is enforced first.
            get { return Selection != null; }
        }


        /// <summary>
        /// Gets a string that fully describes the reference contained in the mapper reference.
        /// </summary>
        public override string Identifier
        {
            get
            {
                var sb = new StringBuilder();
                // With a table id "T" and selection name "S" the identifier is "TS"; either part
                // is skipped when null, so with neither set it is empty.
                if (tableReference.Value != null)
                {
                    sb.Append(tableReference.Value.Id.ToString());
                }

                if (Selection != null)
                {
                    sb.Append(Selection.Name);
                }

                return sb.ToString();
            }
        }

        #endregion


        #region Methods reminiscent to Selection

        /// <summary>
        /// Create a selection mapper reference.
        /// </summary>
        /// <param name="selection">The data selection to which the mapper should link.</param>
        /// <param name="table">The data table at the end of the mapper.</param>
        /// <returns>A mapper reference.</returns>
        public static SelectionMapperReference Create(DataSelection selection, DataTable table)
        {
            return new SelectionMapperReference(selection, table, false);
        }

        /// <summary>
        /// Creates a mapper reference that refers to the current active filtering.
        /// </summary>
        /// <param name="table">The table to which the mapper reference tries to map.</param>
        /// <returns>A selection mapper reference pointing to the current active filtering.</returns>
        public static SelectionMapperReference CreateActiveFilteringReference(DataTable table)
        {
            // No selection is passed because the active filtering selection is looked up from the
            // context service when the node is configured.
            return new SelectionMapperReference(null, table, true);
        }

        #endregion

        /// <summary>
        /// Computes the hash value of the mapper reference.
        /// </summary>
        /// <returns>The hash value.</returns>
        public override HashValue ComputeHashValue()
        {
            var builder = HashValueBuilder.CreateHashValueBuilder();
            // When partial selections exist, only they contribute to the hash, in list order; the
            // selection itself is then not hashed.
            if (partialSelections.Count > 0)
            {
                foreach (var reference in partialSelections)
                {
                    builder.Add(reference.ComputeHashValue());
                }
            }
            else
            {
                // A fresh Guid makes the hash differ on every call, so a reference without both
                // table and selection never compares equal to an earlier hash.
                if (tableReference.Value == null || Selection == null)
                {
                    // This occurs in the case when this is a Filtering selection and the guard against
                    // itself is switched off.
                    builder.Add(Guid.NewGuid().ToString());
                }
                else
                {
                    Selection.GetSelection2(tableReference.Value).AddToHashValue(builder, tableReference.Value);
                }
            }
            return builder.Build();
        }

        /// <summary>
        /// Returns the list of columns that the selection is dependent on.
        /// </summary>
        /// <returns>The list of columns that the selection is dependent on.</returns>
        public ICollection<DataColumn> GetColumnDependencies()
        {
            var dependencies = new HashSet<DataColumn>();

            // Duplicate columns shared by several partial selections collapse in the set; with no
            // partial selections the result is empty.
            foreach (PartialSelectionReference reference in partialSelections)
            {
                dependencies.AddRange(reference.GetColumnDependencies());
            }

            return dependencies;
        }

        /// <summary>
        /// Returns true if the <see cref="Selection"/> depends on streaming data
        /// for the referenced <see cref="DataTable"/>.
        /// </summary>
        internal bool DependsOnStreamingData()
        {
            // Returns false when either the table or the selection is missing.
            return tableReference.Value != null ? Selection?.DependsOnStreamingData(tableReference.Value) ?? false : false;
        }

        #region Overrides

        /// <summary>
        /// Invoked when the node has been configured.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();
            // Order matters: the active filtering selection must be resolved before partial
            // selections and the partial selection reference are derived from it.
            UpdateActiveFiltering();
            UpdatePartialSelections();
            UpdatePartialSelectionsList();
        }

        /// <summary>
        /// Declares all internal event handlers and their corresponding triggers.
        /// </summary>
        /// <param name="eventManager">The internal event manager where the triggers are to be registered.</param>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Runs in Pre mode so the selection is switched to the new active filtering before
            // dependents react; for non-filtering references the trigger never fires.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, ActiveFilteringReferenceChanged,
                                         GetActiveFilteringReferenceTrigger());
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, FilterConfigurationChanged,
                                         GetFilterTableConnectionChangedTrigger());

            // Keeps PartialSelectionReference in step with changes to the referenced selection or
            // its translated-selection table.
            eventManager.AddInvariantKeeper(UpdatePartialSelectionsList, PropertyNames.PartialSelectionReference,
                                            Trigger.CreateMutablePropertyTrigger<DataSelection>(this,
                                                                                 Data.Columns.MapperReference.PropertyNames
                                                                                                             .Reference,
                                                                                 DataSelection.PropertyNames
                                                                                              .TableToTranslatedSelection));

        }


        /// <summary>
        /// Updates the partial selections list.
        /// </summary>
        private void UpdatePartialSelectionsList()
        {
            if (selection.Value != null && tableReference.Value != null)
            {
                // While the selection is itself executing, its translated reference is not read;
                // the update is deferred to the end of the transaction, and only when a command
                // history exists to run the callback.
                if (selection.Value.InternalNodeState != InternalNodeState.Configuring)
                {
                    partialSelectionReference.Value =
                        selection.Value.GetTranslatedSelectionReference(tableReference.Value);

                    // Only one of the two references is set at a time: the translated reference
                    // when table and selection are both known, otherwise the raw selection, so
                    // ValuesTrigger always has something to watch.
                    selectionReferenceForTrigger.Value = null;
                }
                else
                {
                    if (CommandHistory != null)
                    {
                        AddTransactionCompletingCallback(UpdatePartialSelectionsList);
                    }
                }
            }
            else
            {
                partialSelectionReference.Value = null;
                selectionReferenceForTrigger.Value = selection.Value;
            }

        }


        /// <summary>
        /// Invoked when the node is being serialized.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, selection);
            SerializeProperty(info, context, partialSelections);
            SerializeProperty(info, context, tableReference);
            SerializeReadOnlyProperty(info, context, PropertyNames.UsesActiveFiltering, usesActiveFiltering);

            // Mirrors the deserializing constructor: runtime references are left out of persisted
            // documents and written only for other contexts.
            if (!context.IsPersistenceSerialization())
            {
                SerializeProperty(info, context, partialSelectionReference);
                SerializeProperty(info, context, selectionReferenceForTrigger);
            }

        }

        #endregion

        #region Trigger declarers

        // Names of selection mapping stores must be reported as changed if any of the reachable partial selections change,
        // to make sure that every function this mapping is a part of is considered stale.
        static readonly StatelessDependencyDeclarer ValuesTrigger = ValuesTrigger_;

        /// <summary>
        /// Fires on changes to the translated partial selection's values, or, when no table is
        /// known, to the raw selection's Selection property.
        /// </summary>
        static Trigger ValuesTrigger_(DocumentNode node)
        {
            var smr = (SelectionMapperReference)node;
            Trigger reference = Trigger.CreateMutablePropertyTrigger(smr, PropertyNames.PartialSelectionReference,
                                                                     TranslatedSelectionReferenceTrigger);
            Trigger selection = Trigger.CreateMutablePropertyTrigger(smr, PropertyNames.SelectionReferenceForTrigger,
                                                                     SelectionReferenceTrigger);

            return Trigger.CreateCompositeTrigger(reference, selection);
        }

        // Dependency for making sure that NameTrigger is reported when the mapper references
        // selection name is changed.
        private static Trigger SelectionReferenceTrigger_(DataSelection selection)
        {
            return Trigger.CreatePropertyTrigger(selection, DataSelection.PropertyNames.Selection);
        }

        static readonly ReferenceTriggerDeclarer<DataSelection> SelectionReferenceTrigger = SelectionReferenceTrigger_;

        // Dependency to make sure that mapper is reported changed when any of the partial selections change.
        private static Trigger TranslatedSelectionReferenceTrigger_(PartialSelectionReference reference)
        {
            return Trigger.CreatePropertyTrigger(reference, Data.Columns.MapperReference.PropertyNames.Values);
        }

        static readonly ReferenceTriggerDeclarer<PartialSelectionReference> TranslatedSelectionReferenceTrigger =
            TranslatedSelectionReferenceTrigger_;

        static readonly StatelessDependencyDeclarer NameTrigger = NameTrigger_;

        // Names of selection mapping stores must be reported as changed if the Name of the underlying
        // selection is changed, or if the entire Name property is changed due to document GC.
        private static Trigger NameTrigger_(DocumentNode node)
        {
            // Being a mutable property trigger, it also re-targets when the Reference itself is
            // replaced, not only when the referenced selection's Name changes.
            return Trigger.CreateMutablePropertyTrigger(node, Data.Columns.MapperReference.PropertyNames.Reference,
                                                        NameReferenceTrigger);
        }

        static readonly ReferenceTriggerDeclarer<DataSelection> NameReferenceTrigger = NameReferenceTrigger_;

        private static Trigger NameReferenceTrigger_(DataSelection selection)
        {
            return Trigger.CreatePropertyTrigger(selection, DataSelection.PropertyNames.Name);
        }

        // Selections using filtering selections as mapper reference need to be reported as changed if the
        // table connections configuration of a filtering selection reachable over all paths is changed.
        private static Trigger GetFilterTableConnectionChangedReferenceTrigger(DataSelection selection)
        {
            var fs = selection as DataFilteringSelection;

            // Only filtering selections have table connection configurations; other selections
            // never cause this trigger to fire.
            if (fs == null)
            {
                return Trigger.NeverTrigger;
            }
            Trigger relTrigger = Trigger.CreatePropertyTrigger(fs,
                                                               DataFilteringSelection.PropertyNames.FilterRelationConfigurations);
            Trigger subTreeTrigger
                = Trigger.CreateSubTreeTrigger(fs, typeof (FilterRelationConfiguration),
                                               FilterRelationConfiguration.PropertyNames.LeftIncludeNonMatching,
                                               FilterRelationConfiguration.PropertyNames.LeftPropagation,
                                               FilterRelationConfiguration.PropertyNames.Relation,
                                               FilterRelationConfiguration.PropertyNames.RelationValidity,
                                               FilterRelationConfiguration.PropertyNames.RightIncludeNonMatching,
                                               FilterRelationConfiguration.PropertyNames.RightPropagation);

            return Trigger.CreateCompositeTrigger(relTrigger, subTreeTrigger);
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Triggered when the active filtering reference has changed.
        /// </summary>
        /// <param name="node">The changed active filtering selection.</param>
        /// <param name="propertyName">The property name that triggered the event.</param>
        void ActiveFilteringReferenceChanged(DocumentNode node, PropertyName propertyName)
        {
            UpdateActiveFiltering();
            UpdatePartialSelections();
        }

        /// <summary>
        /// Event handler for filter related config changes. Updates the partial selections.
        /// </summary>
        /// <param name="node">The changed active filtering selection.</param>
        /// <param name="propertyName">The property name that triggered the event.</param>
        void FilterConfigurationChanged(DocumentNode node, PropertyName propertyName)
        {
            UpdatePartialSelections();
        }

        #endregion


        #region Triggers that can be supplied to the constructor call

        /// <summary>
        /// Returns a trigger for when the active filtering reference has changed.
        /// </summary>
        /// <returns>A trigger.</returns>
        Trigger GetActiveFilteringReferenceTrigger()
        {
            // Non-filtering references must not ask for the active filtering provider.
            if (!usesActiveFiltering)
            {
                return Trigger.NeverTrigger;
            }
            return Context.GetService<IActiveFilteringProvider>().GetActiveFilteringChangedTrigger();
        }

        Trigger GetFilterTableConnectionChangedTrigger()
        {
            return Trigger.CreateMutablePropertyTrigger<DataSelection>(this,
                                                        Data.Columns.MapperReference.PropertyNames.Reference,
                                                        GetFilterTableConnectionChangedReferenceTrigger);
        }

        #endregion

        /// <summary>
        /// Make sure the mapping properties are updated.
        /// </summary>
        void UpdateActiveFiltering()
        {
            if (usesActiveFiltering)
            {
                selection.Value =
                    Context.GetService<IActiveFilteringProvider>().ActiveFilteringSelectionReference;
            }
        }

        /// <summary>
        /// Updates the properties for partial selections. These properties need to be update for all kinds of mapping selections,
        /// but especially important for filtering selections.
        /// </summary>
        void UpdatePartialSelections()
        {
            // The clear and refill happen in one internal transaction so listeners see a single
            // change to the list.
            this.InternalTransaction(() =>
                {
                    var filteringSelection = Selection as DataFilteringSelection;
                    DataTable table = tableReference.Value;

                    // For non-filtering selections or a missing table the list is left untouched,
                    // not cleared, so any earlier content remains.
                    if (filteringSelection != null && table != null)
                    {
                        this.partialSelections.Clear();

                        IEnumerable<PartialExternalSelection> partialSelections
                            = filteringSelection.GetPartialSelectionsThatAffectFilteringForTable(table);

                        foreach (PartialExternalSelection partialSelection in partialSelections)
                        {
                            var reference = PartialSelectionReference.Create(partialSelection);
                            this.partialSelections.Add(reference);
                        }
                    }
                });
        }

        #region Overrides of MapperReference

        /// <summary>
        /// Initializes the runtime nodes for a mapper reference.
        /// </summary>
        private void InitRuntimeNodes()
        {
            // These relays make Values and Name report changes according to these triggers
            // rather than their own child input.
            CreateEventRelay(Data.Columns.MapperReference.PropertyNames.Values, ValuesTrigger,
                             EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.Name, NameTrigger, EventRelayMode.PropagateEventsInAffectedViews);
        }

        #endregion

        public SignableSelectionMapperReference CreateSignable()
        {
            // The snapshot holds only a signable copy of the selection reference; the table and
            // partial selections are not part of it.
            return new SignableSelectionMapperReference(selection.CreateSignable());
        }

        #region Fields
        readonly UndoableCrossReferenceProperty<DataSelection> selection;
        readonly UndoableList<PartialSelectionReference> partialSelections;
        readonly UndoableZombieCrossReferenceProperty<DataTable, RemovedDataTable> tableReference;

        readonly bool usesActiveFiltering;
        readonly UndoableCrossReferenceProperty<PartialSelectionReference> partialSelectionReference;
        readonly UndoableCrossReferenceProperty<DataSelection> selectionReferenceForTrigger;

        #endregion


    }
}
