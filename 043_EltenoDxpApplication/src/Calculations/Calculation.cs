using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Table = Elteno.Dxp.Data.DataTable;

namespace Elteno.Dxp.Application.Calculations
{
    /// <summary>
    /// Calculation performing a certain data-modifying task. This is the main class
    /// that provides the execution functionality as well as the ability to display results
    /// to the user.
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 10)]
    [ExtensionBase(typeof(CalculationStandIn))]
    public abstract class Calculation<TSettings, TResults> : Data.Calculation
        where TSettings : CalculationSettings
        where TResults : CalculationResults
    {
        private readonly UndoableProperty<TSettings> settings;
        private readonly UndoableProperty<TResults> calculationResults;
        private readonly UndoableProperty<string> uniqueName;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(Calculation<TSettings, TResults>));

        #region Properties

        /// <summary>
        /// A list of properties in this class, in their local name form. Useful for referring to
        /// properties in scripting languages and the like.
        /// </summary>
        [ApiVersion("2.1.0")]
        [ApiExtendable]
        public abstract class PropertyNames : Data.Calculation.PropertyNames
        {
            /// <summary>
            /// Internal constructor
            /// </summary>
            protected PropertyNames()
            { }
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Internal constructor
            /// </summary>           
            protected PrivatePropertyNames()
            { }

            /// <summary>
            /// The settings of the calculation
            /// </summary>
            public static readonly PropertyName CalculationSettings = CreatePropertyName("CalculationSettings");

            /// <summary>
            /// The results of the calculation
            /// </summary>
            public static readonly PropertyName CalculationResults = CreatePropertyName("CalculationResults");            
        }

        #endregion

        #region Constructors
        internal Calculation(TSettings settings, TResults results)
        {
            Robustness.ValidateArgumentNotNull("settings", settings);
            Robustness.ValidateArgumentNotNull("results", results);
            CreateProperty(PrivatePropertyNames.CalculationSettings, out this.settings, settings);
            CreateProperty(PrivatePropertyNames.CalculationResults, out calculationResults, results);
            // The name starts empty and gets its unique value in OnConfigure.
            CreateProperty(PropertyNames.UniqueName, out uniqueName, String.Empty);
        }

        /// <summary>
        /// When the Calculation has been created. Sets the name and resolves the type identifier.
        /// </summary>
        [ApiVersion("2.0")]
        protected override void OnConfigure()
        {
            // The name is set after base configuration, so the document ancestor used by SetName
            // is available; the unique name may get a suffix.
            base.OnConfigure();
            // The returned name is not per definition the same as the uniqueName property.
            SetName(FactoryDisplayName);
            ResolveTypeId();
        }

        /// <summary>
        /// Declares internal event handlers.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
        }

        /// <summary>
        /// Declares internal event handlers.
        /// </summary>
        internal override void InternalDeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.InternalDeclareInternalEventHandlers(eventManager);
            // The type id is resolved again as each transaction completes, so a type id loaded
            // before its factory was registered can still be resolved.
            AddTransactionCompletingCallback(ResolveTypeId);
        }

        internal override IList<DataSelection> GetUsedSelections()
        {
            return CalculationSettings.GetUsedSelections();
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// The name of the Calculation.
        /// </summary>
        public sealed override string Name
        {
            [ApiVersion("2.0")]
            get { return uniqueName.Value; }
        }

        /// <summary>
        /// The settings used for the calculation. 
        /// </summary>
        public TSettings CalculationSettings
        {
            [ApiVersion("2.0")]
            get { return settings.Value; }
        }

        /// <summary>
        ///  Gets a read only object that contains the results of the calculation.
        /// </summary>
        public TResults CalculationResults
        {
            [ApiVersion("2.0")]
            get { return calculationResults.Value; }
        }

        /// <summary>
        /// The type of the settings object for the calculation.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal sealed override Type SettingsType
        {
            get { return typeof(TSettings); }                
        }


        /// <summary>
        /// Gets a copy of all result columns produced by the calculation.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal sealed override HashSet<DataColumn> GetAllResultColumns()
        {
            return CalculationResults.GetAllResultColumns();
        }

        #endregion


        #region Public Methods

        private bool CalculatePrivate(CalculationExecutionPromptMode promptMode)
        {
            using (Timing.BeginBlock("Calculation.CalculatePrivate(CalculationExecutionPromptMode"))
            {
                bool successfullyExecuted = false;
                try
                {
                    ProgressService progressService = Context.GetService<ProgressService>();
                    PromptService promptService = Context.GetService<PromptService>();

                    // Runs without prompting when either the caller or the prompt service asks for
                    // suppression. Stale settings then end the transaction without running, so the
                    // call returns false.
                    if (promptMode == CalculationExecutionPromptMode.Never || promptService.PromptMode == PromptMode.NotAllowed)
                    {
                        Transactions.ExecuteTransaction(() =>
                        {
                            if (CalculationSettings.NeedsUpdating)
                            {
                                successfullyExecuted = false;
                                return;
                            }
                            CalculateWithSettingsValidation();
                            // A successful run leaves settings that match the document, so the
                            // flag is cleared inside the same transaction.
                            CalculationSettings.NeedsUpdating = false; // Reset needs updating flag since after successful execution settings must not need updating.
                            successfullyExecuted = true;
                        });
                    }
                    else
                    {
                        // Inside an existing progress operation the calculation runs as a subtask,
                        // so it does not open a second progress dialog.
                        if (progressService.InProgress)
                            ProgressService.CurrentProgress.ExecuteSubtask(
                                Localization.Format(Resources.CalculationProgressDescription, FactoryDisplayName),
                                delegate
                                {
                                    successfullyExecuted = CalculateWithPromptInAggregatedTransaction();
                                });
                        else
                        {
                            progressService.ExecuteWithProgress(
                                Resources.CalculationProgressTitle,
                                Localization.Format(Resources.CalculationProgressDescription, FactoryDisplayName),
                                delegate
                                {
                                    successfullyExecuted = CalculateWithPromptInAggregatedTransaction();
                                });
                        }
                        //Ensure that the NeedsUpdating flag is reset after successful execution, since it could have been reset since previous check.
                        if (CalculationSettings.NeedsUpdating)
                        {
                            CalculationSettings.NeedsUpdating = !successfullyExecuted;
                        }
                    }
                }
                catch (ProgressCanceledException)
                {
                    successfullyExecuted = false;
                }

                return successfullyExecuted;
            }
        }

        private bool CalculateWithPromptInAggregatedTransaction()
        {
            bool transactionWasSuccessful = false;
            // Every path commits or rolls back this handle. A declined prompt or a cancel rolls
            // back all changes, including edits made in the prompt.
            AggregatedTransactionHandle transaction = BeginAggregatedTransaction("Calculate");
            if (CalculationSettings.Context.GetService<PromptService>().Prompt(CalculationSettings) == PromptResult.Ok)
            {
                try
                {
                    CalculateWithSettingsValidation();
                    transactionWasSuccessful = true;
                }
                catch (ProgressCanceledException)
                {
                    transactionWasSuccessful = false;
                }
            }
            if (transactionWasSuccessful)
            {
                transaction.Commit();
            }
            else
            {
                transaction.Rollback();
            }
            return transactionWasSuccessful;
        }
        
        private void CalculateWithSettingsValidation()
        {
            using (Timing.BeginBlock("Calculation.CalculatePrivate"))
            {
                CalculationSettingsValidationResult validationResult = CalculationSettings.ValidateSettings();
                if (validationResult.IsValid)
                    CalculateCore(refreshDependentPartsOfTable: true);
                else
                    CalculationResults.Invalidate(refreshDependentPartsOfTable: true);
            }
        }

        private void CalculateCore(bool refreshDependentPartsOfTable)
        {
            InternalTransaction(() =>
            {
                using (ResultAccumulator resultAccumulator = new ResultAccumulator())
                {
                    // If the calculation fails or gets canceled, data tables that have trackers
                    // in the result accumulator must be prevented to use the results
                    TransactionContext.SetInfo(this, "accumulator", resultAccumulator);

                    using (Timing.BeginBlock("Calculation.CalculateCore"))
                    {
                        CorePerformanceCounters.Data.IncrementCalculationExecutionCount();
                        CalculateCore(resultAccumulator);
                    }

                    // Results are committed only after the derived CalculateCore returns; if it
                    // throws, this line is skipped and the accumulator is disposed.
                    CalculationResults.Commit(resultAccumulator, refreshDependentPartsOfTable);
                }
                // Setting IsValid is what NeedsRefreshCompute watches through its trigger, so this
                // clears the need to refresh.
                CalculationSettings.IsValid = true;
            });
        }


        /// <summary>
        /// Performs the calculation defined in the Calculation class
        /// using the settings defined using the UI (if any).
        /// If new columns are produced they will be added to the DataTable in the result.
        /// </summary>
        /// <returns>True if execution was performed or false if aborted.</returns>
        [ApiVersion("2.0")]
        public override bool Execute()
        {
            using (Timing.BeginBlock("Calculation.Execute"))
            {
                return Execute(CalculationExecutionPromptMode.Always);
            }
        }


        /// <summary>
        /// Performs the calculation defined in the Calculation class
        /// using the settings defined using the UI (if any). If new
        /// columns are produced they will be added to the DataTable in the result.
        /// </summary>
        /// <param name="promptMode"> Determines whether or not to prompt for user input.</param>
        /// <returns>True if execution was performed or false if aborted.</returns>
        [ApiVersion("2.0")]
        public override bool Execute(CalculationExecutionPromptMode promptMode)
        {
            Robustness.ValidateEnum("promptMode", typeof(CalculationExecutionPromptMode), promptMode);

            bool executionWasSuccessful;

            try
            {
                // IsExecuting is reset in the finally block even if the run throws, so Update does
                // not stay blocked by a failed run.
                IsExecuting = true;
                executionWasSuccessful = CalculatePrivate(promptMode);
                // Set only when CalculatePrivate returns; an exception leaves HasBeenExecuted
                // unchanged.
                HasBeenExecuted = executionWasSuccessful;
            }
            finally
            {
                IsExecuting = false;
            }

            return executionWasSuccessful;
        }


        /// <summary>
        /// Sets the name of this Calculation. This method ensures the name is unique.
        /// </summary>
        /// <param name="suggestedName">The suggested name to use.</param>
        /// <returns>The name of the Calculation. This name may or may not be the same as suggestedName.</returns>
        [ApiVersion("2.0")]
        public override string SetName(string suggestedName)
        {
            return SetName(suggestedName, new List<string>());
        }

        /// <summary>
        /// Sets the name of this Calculation. This method ensures the name is unique.
        /// </summary>
        /// <param name="suggestedName">The suggested name to use.</param>
        /// <param name="forbiddenNames">Additional names that must not be used</param>
        /// <returns>The name of the Calculation. This name may or may not be the same as suggestedName.</returns>
        internal override string SetName(string suggestedName, IEnumerable<string> forbiddenNames)
        {
            // Renaming to the current name is a no-op, so a calculation does not see its own name
            // as taken and get a suffix.
            if (suggestedName != uniqueName.Value)
            {
                // Only calculations of the same runtime type compete for names; this instance is
                // removed so it never conflicts with itself.
                List<Data.Calculation> alreadyExistingCalculations = new List<Data.Calculation>(Context.GetAncestor<Document>().Calculations.FindCalculations(GetType()));
                alreadyExistingCalculations.Remove(this);

                List<string> existingNames = new List<string>(alreadyExistingCalculations.Count);
                foreach (var calculation in alreadyExistingCalculations)
                {
                    existingNames.Add(calculation.Name);
                }
                existingNames.AddRange(forbiddenNames);

                uniqueName.Value = NameString.CreateUniqueName(suggestedName, existingNames);
            }

            return Name;
        }
        #endregion Public Methods

        #region Internal Methods

        internal override void ClearResults()
        {
            CalculationResults.ClearResults();
        }

        internal override void Invalidate()
        {
            CalculationSettings.IsValid = false;
        }

        internal sealed override void Update(bool refreshDependentPartsOfTable)
        {
            // Updates are skipped while an Execute or another Update is running on this instance,
            // which prevents re-entrant recalculation.
            if(!IsExecuting)
            {
                InternalTransaction(() =>
                {                    
                    IsExecuting = true;
                    // Each StartsRefreshing is paired with EndsRefreshing in the finally block,
                    // even when recalculation throws.
                    CalculationResults.StartsRefreshing();

                    try
                    {
                        // Check that there are no property conflicts before recalculation
                        if (CalculationSettings.NeedsUpdating)
                        {
                            CalculationResults.Invalidate(refreshDependentPartsOfTable);
                        }
                        else
                        {
                            CalculationSettingsValidationResult validationResult = CalculationSettings.ValidateSettings();
                            if (validationResult.IsValid)
                                CalculateCore(refreshDependentPartsOfTable);
                            else
                                CalculationResults.Invalidate(refreshDependentPartsOfTable);
                        }
                        // This is set even when results were only invalidated, unlike Execute,
                        // which sets it only on success.
                        HasBeenExecuted = true;
                    }
                    finally
                    {
                        CalculationResults.EndsRefreshing();
                        IsExecuting = false;
                    }
                });
               
            }
        }

        [DoNotUseOutsideAssembly]
        internal override bool Edit()
        {
            // Editing reruns with prompting so the user can change the settings.
            return Execute();
        }
        #endregion Internal Methods

        #region Protected Methods



        /// <summary>
        /// Override this method to perform the calculation. Takes an accumulator as argument
        /// which keeps track of created columns among other things.
        /// </summary>
        /// <param name="resultAccumulator">Gets and stores information about the calculation execution</param>
        [ApiVersion("2.0")]
        protected abstract void CalculateCore(ResultAccumulator resultAccumulator);

        /// <summary>
        /// Gets a column builder for a particular column, to be used when
        /// calculating new columns inside the CalculateCore method. Note that
        /// it is not valid to call GetColumnBuilder when executing a calculation
        /// from a script.
        /// </summary>
        /// <typeparam name="TDataValue">The type of the data values to be stored in the new column</typeparam>
        /// <param name="columnName">The name of the column in the result table</param>
        /// <returns>A ColumnBuilder which can be used to store new data into the target column</returns>
        [ApiVersion("2.0")]
        protected ColumnBuilder<TDataValue> GetColumnBuilder<TDataValue>(string columnName)
        {
            ResultAccumulator resultAccumulator;
            DisposableCollection tempResultAccumulatorDisposer;

            // Outside a running CalculateCore, for example from a script, no accumulator exists.
            // The builder then gets a separate DisposableCollection, and its resources are not
            // tracked by the calculation.
            if (TransactionContext.TryGetInfo(this, "accumulator", out resultAccumulator) && resultAccumulator != null)
            {
                tempResultAccumulatorDisposer = resultAccumulator.DisposableCollection;
            }
            else
            {
                Logger.Error("Failed to retrieve accumulator when creating column builder for calculation.");
                tempResultAccumulatorDisposer = new DisposableCollection();
            }


            // This value is not used by the builder.
            string calculationName = Context.GetService<CalculationRegistry>().Lookup(GetType()).TypeIdentifier.Name;
            GlobalMethodRegistry registry = Context.GetService<GlobalMethodRegistry>();

            return new ColumnBuilder<TDataValue>
                       (   Context.GetService<CxxSession>(),
                           registry,
                           columnName,
                           Context.GetService<DataManager>().Properties,
                           ColumnOrigin.SourceColumn(columnName, String.Empty, DataOrigin.CustomCalculation(TypeIdentifier)),
                           tempResultAccumulatorDisposer);
            
        }
        #endregion Protected Methods

        #region Private Methods

        private TypeIdentifier TypeIdentifier
        {
            get { return Context.GetService<CalculationRegistry>().Lookup(GetType()).TypeIdentifier; }
        }

        private string FactoryDisplayName
        {
            get { return TypeIdentifier.DisplayName; }
        }

        internal sealed override Trigger NeedsRefreshTrigger(DocumentNode node)
        {
            // Changes to the settings' IsValid drive NeedsRefreshCompute.
            return Trigger.CreatePropertyTrigger(CalculationSettings, Elteno.Dxp.Application.Calculations.CalculationSettings.PropertyNames.IsValid);
        }

        internal sealed override bool NeedsRefreshCompute()
        {
            return !CalculationSettings.IsValid;
        }

        internal sealed override bool IsValidCompute()
        {
            return !CalculationSettings.NeedsUpdating;
        }

        internal sealed override Trigger IsValidTrigger(DocumentNode node)
        {
            // Changes to NeedsUpdating drive IsValidCompute; stale settings make the calculation
            // invalid.
            return Trigger.CreatePropertyTrigger(CalculationSettings, Elteno.Dxp.Application.Calculations.CalculationSettings.PropertyNames.NeedsUpdating);
        }

        internal sealed override Trigger UpdateBehaviorTrigger(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(CalculationSettings, Elteno.Dxp.Application.Calculations.CalculationSettings.PropertyNames.UpdateBehavior);
        }

        internal sealed override CalculationUpdateBehavior UpdateBehaviorCompute()
        {
            return CalculationSettings.UpdateBehavior;
        }

        internal sealed override ICollection<Table> DependsOnTablesCompute()
        {
            List<Table> tableDependencies = CalculationSettings.TableDependencies;
            // Tables are compared by reference, so different table objects stay separate even if
            // they compare as equal.
            HashSet<Table> result = new HashSet<Table>(ReferenceEqualityComparer<Table>.Default);

            IEnumerable<DataFilteringSelection> dependencies = CalculationSettings.GetDependencies<DataFilteringSelection>();
            foreach (DataFilteringSelection filteringSelection in dependencies)
            {
                foreach (Table table in tableDependencies)
                {
                    // Collects only tables that affect filtering of the settings' dependent
                    // tables; with no filtering selections the result is empty.
                    result.AddRange(filteringSelection.GetTablesThatAffectFilteringForTable(table));
                }
            }

            return result;
        }

        internal override bool TryComputeDependenciesThroughRelations(ICollection<DataColumn> directColumnDependencies, out ICollection<DataColumn> dependentColumns)
        {
            if (!CalculationSettings.IncludeDependenciesThroughRelations())
            {
                // Without relation dependencies the input collection is returned as is, with no
                // cycle check.
                dependentColumns = directColumnDependencies;
                return true;
            }

            // startColumns grows while the loop runs and becomes the result; dependencies mirrors
            // it as a reference-based set so a column is never added twice.
            List<DataColumn> startColumns = new List<DataColumn>(directColumnDependencies);
            HashSet<DataColumn> dependencies = new HashSet<DataColumn>(startColumns, ReferenceEqualityComparer<DataColumn>.Default);
            HashSet<Table> tables = new HashSet<Table>(ReferenceEqualityComparer<Table>.Default);
            foreach(DataColumn column in startColumns)
            {
                tables.Add(column.Context.GetAncestor<Table>());
            }

            DataManager dataManager = Context.GetService<DataManager>();
            HashSet<DataRelation> visitedRelations = new HashSet<DataRelation>(ReferenceEqualityComparer<DataRelation>.Default);

            bool foundNewRelation;
            // Repeats full passes over all relations until a pass reaches no new table, because a
            // relation skipped earlier may become reachable once a later relation adds its table.
            // Each relation is visited at most once, so the loop ends.
            do
            {
                foundNewRelation = false;

                foreach (DataRelation dataRelation in dataManager.Relations)
                {
                    if (!visitedRelations.Contains(dataRelation))
                    {
                        bool leftTableRefesh = tables.Contains(dataRelation.LeftTable);
                        bool rightTableRefesh = tables.Contains(dataRelation.RightTable);

                        if (leftTableRefesh || rightTableRefesh)
                        {
                            // Marks a new reachable table only when exactly one side was already
                            // known; a relation between two known tables adds columns but cannot
                            // pull in another table, so it does not force another pass.
                            foundNewRelation |= (leftTableRefesh ^ rightTableRefesh);

                            foreach (QualifiedName qualifiedName in dataRelation.ParsedExpression.GetColumnNames(dataRelation.LeftTableName))
                            {
                                DataColumn dependency;
                                if (dataRelation.LeftTable.Columns.TryGetValue(qualifiedName.Name, out dependency) && !dependencies.Contains(dependency))
                                {
                                    startColumns.Add(dependency);
                                    dependencies.Add(dependency);
                                }
                            }
                            foreach (QualifiedName qualifiedName in dataRelation.ParsedExpression.GetColumnNames(dataRelation.RightTableName))
                            {
                                DataColumn dependency;
                                if (dataRelation.RightTable.Columns.TryGetValue(qualifiedName.Name, out dependency) && !dependencies.Contains(dependency))
                                {
                                    startColumns.Add(dependency);
                                    dependencies.Add(dependency);
                                }
                            }

                            tables.Add(dataRelation.LeftTable);
                            tables.Add(dataRelation.RightTable);
                            visitedRelations.Add(dataRelation);
                        }
                    }
                }
            }while(foundNewRelation);

            // The calculation itself stands for the root node, so its dependencies are the
            // collected columns; a cycle back to this calculation rejects the relation-extended
            // set.
            List<IDependentComponent> inputs = new List<IDependentComponent>(startColumns);
            if (TopologicalSort.CircularReferenceExists(inputs, dc => ((dc == this) ? inputs : dc.GetHardDependencies())))
            {
                // On false the caller falls back to the direct column dependencies.
                dependentColumns = null;
                return false;
            }

            dependentColumns = startColumns;
            return true;
        }

        internal sealed override ICollection<DataColumn> DependsOnColumnsCompute()
        {
            List<DataColumn> initialColumnDependencies = new List<DataColumn>(CalculationSettings.GetDependencies<DataColumn>());
            ICollection<DataColumn> comprehensiveDependencyList;
            // Falls back to the direct dependencies when the relation-extended set contains a
            // cycle.
            if(TryComputeDependenciesThroughRelations(initialColumnDependencies, out comprehensiveDependencyList)) return comprehensiveDependencyList;
            return initialColumnDependencies;
        }

        internal sealed override void ForceCheckNeedsUpdating()
        {
            CalculationSettings.ForceCheckNeedsUpdating();
        }

        #endregion Private Methods

        #region Saving/loading

        private void ResolveTypeId()
        {
            CalculationRegistry registry = Context.GetService<CalculationRegistry>();
            if (registry != null)
            {
                // If we have a protected (deserialized) type id we will try to resolve it, as a non existing type overrides
                // the type (and internal so we know it came from somewhere else).  If we don't have a protected id we don't 
                // want to change the type id because it will cause the analysis to be marked dirty when executed just after
                // it has been loaded and we didn't change any property.  In normal use this is also a safe thing to do as the
                // type id can't change during the object lifetime anyway.
                CalculationFactory factory;
                // A deserialized id takes precedence over the runtime type, so a saved id that
                // cannot be resolved is kept rather than replaced.
                if (InternalProtectedTypeId != null)
                {
                    factory = registry.Lookup(InternalProtectedTypeId);
                }
                else
                {
                    factory = registry.Lookup(GetType());
                }

                // If no factory is found, the existing id is left unchanged.
                if (factory != null)
                {
                    InternalProtectedTypeId = factory.TypeIdentifier;
                }
            }
        }

        /// <summary>
        /// Constructor needed for the serialization API.
        /// </summary>        
        protected Calculation(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Fields are read in the same order and with the same property names that
            // GetObjectData writes.
            DeserializeProperty(info, context, PrivatePropertyNames.CalculationSettings, out settings);
            DeserializeProperty(info, context, PrivatePropertyNames.CalculationResults, out calculationResults);
            DeserializeProperty(info, context, PropertyNames.UniqueName, out uniqueName);
        }

        /// <summary>
        /// Saves the data object to the provided serialization info object.
        /// Called by the serialization framework.
        /// </summary>       
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The order must match the deserializing constructor; changing property names breaks
            // loading of saved documents.
            SerializeProperty(info, context, settings);
            SerializeProperty(info, context, calculationResults);
            SerializeProperty(info, context, uniqueName);
        }
        #endregion
    }
}
