/*
 * Keeps the output configurations of an add-data session as an immutable collection and applies
 * each user edit copy-on-write. Every edit clones the collection into a mutable one, runs the
 * change on the clone, then disposes the previous immutable collection and stores a fresh
 * immutable clone. If the change throws, the clone is disposed and the stored collection is left
 * as it was; the error is either handled by the add-data controller or rethrown wrapped. The
 * target-index queries decide which moves the Try methods allow. Finish materializes the active
 * outputs, attaches them to the document inside one transaction, and then notifies the engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Data.Access.AddData
{
    /// <summary>
    /// Owns the current immutable configuration collection and the optional prompt service handler,
    /// so it must be disposed when the session ends.
    /// </summary>
    internal sealed class AddDataSummary : IDisposable
    {
        private readonly DataManager dataManager;
        private readonly DataDestination dataDestination;
        /// <summary>
        /// Read once in the constructor and passed to every output in Finish, so changes to the
        /// setting made after construction have no effect on this session.
        /// </summary>
        private readonly bool autoCreateFilters;
        /// <summary>
        /// May be null, because the shorter constructor passes null; Dispose uses a
        /// null-conditional call for that reason.
        /// </summary>
        private readonly IDisposable promptServiceHandler;

        /// <summary>
        /// Never edited in place. Each edit builds a replacement, and the previous instance is
        /// disposed before the new one is stored, so callers must not hold on to an older instance.
        /// </summary>
        private AddDataOutputConfigurationCollection outputConfigurations;

        /// <summary>
        /// Same as the main constructor, but with no prompt service handler to dispose later.
        /// </summary>
        public AddDataSummary(ImmutableList<MutableAddDataOutputConfiguration> initialOutputConfigurations, IAddDataEngine engine, DataManager dataManager, DataDestination dataDestination) : this(null, initialOutputConfigurations, engine, dataManager, dataDestination)
        {
        }

        /// <summary>
        /// Builds the starting configuration list. The list depends on the destination: either the
        /// given configurations plus placeholders for document tables, or exactly one
        /// configuration, which gets extra work for ReplaceSource.
        /// </summary>
        public AddDataSummary(IDisposable promptServiceHandler, ImmutableList<MutableAddDataOutputConfiguration> initialOutputConfigurations, IAddDataEngine engine, DataManager dataManager, DataDestination dataDestination)
        {
            this.promptServiceHandler = promptServiceHandler;
            this.dataManager = dataManager;
            this.AddDataEngine = engine;
            this.dataDestination = dataDestination;
            autoCreateFilters = dataManager.Context.GetService<DataImportSettings>().AutoCreateFilters;

            // Tables already targeted by an incoming existing-table configuration, so that no
            // second, empty placeholder is made for them.
            var existingTables = new HashSet<DataTable>();

            // The mutable collection is disposed when this block ends; only the immutable clone
            // made at the end survives.
            using (MutableAddDataOutputConfigurationCollection configs = new MutableAddDataOutputConfigurationCollection())
            {
                // For these three destinations, the summary lists every given configuration and
                // then one empty placeholder for each document table not yet targeted, so the user
                // can pick any table as a target.
                if (this.dataDestination == DataDestination.Unspecified || this.dataDestination == DataDestination.AddImportedTables || this.dataDestination == DataDestination.EditDataFunctionOutput)
                {
                    foreach (MutableAddDataOutputConfiguration config in initialOutputConfigurations)
                    {
                        MutableExistingTableOutputConfiguration existingTableConfig = config as MutableExistingTableOutputConfiguration;
                        if (existingTableConfig != null)
                        {
                            existingTables.Add(existingTableConfig.DataTable);
                        }
                        configs.Add(config);
                    }

                    // Placeholders follow the order of dataManager.Tables. For example, with
                    // tables A, B, C and one incoming configuration targeting B, the result is
                    // [incoming B, empty A, empty C].
                    foreach (DataTable table in this.dataManager.Tables)
                    {
                        // External tables get no placeholder only when the destination is
                        // AddImportedTables; for Unspecified and EditDataFunctionOutput they are
                        // still listed.
                        if (table.IsExternal && this.dataDestination == DataDestination.AddImportedTables)
                        {
                            continue;
                        }
                        if (!existingTables.Contains(table))
                        {
                            configs.Add(MutableExistingTableOutputConfiguration.CreateEmpty(table));
                        }
                    }
                }
                else
                { 
                    // Every other destination works on exactly one configuration; any other count
                    // fails validation here.
                    Robustness.Validate(initialOutputConfigurations.Count == 1, "We should only have one output configuration");
                    configs.Add(initialOutputConfigurations[0]);

                    // When replacing a source, the transformations already stored in the table's
                    // import operation are layered onto the new input. This way the replacement
                    // keeps the same transformation chain.
                    if (this.dataDestination == DataDestination.ReplaceSource)
                    {
                        var existingTableConfig = configs[0] as MutableExistingTableOutputConfiguration;
                        Robustness.Validate(existingTableConfig != null, "Expected an existing output");

                        var configItems = existingTableConfig.ConfigurationItems;

                        Robustness.Validate(configItems.Count == 1, "Expected one configuration item.");

                        // The source view's operation for the target producer is examined; if it
                        // does not implement IHasTransformations, the cast yields null and the
                        // input is left untouched.
                        IHasTransformations importOperation = existingTableConfig.DataTable.GenerateSourceView().Internals.GetOperation(existingTableConfig.TargetProducer) as IHasTransformations;
                        if (importOperation != null && importOperation.GetTransformations().Count > 0)
                        {
                            AddDataInput input = configItems[0].Input;
                            Robustness.Validate(input.SupportsTransformations, "Expected input that supports transformations.");

                            var transformations = importOperation.GetTransformations();
                            LoadingView loadingView = input.GetLoadingView();
                            // Each transformation wraps the view built so far, so the stored order
                            // is kept: with T1 then T2, the final view is T2 over T1 over the
                            // input's own view.
                            foreach (DataTransformation transformation in transformations)
                            {
                                loadingView = transformation.CreateLoadingView(loadingView, new SnapshotSafeImportContext(dataManager));
                            }

                            input.SetLoadingView(loadingView);
                            // Runs after the transformed view is set on the input, so the item's
                            // reset works on the transformed view.
                            configItems[0].InitialResetLoadingViewForReplaceDataSourceWithTransformations(dataManager);
                        }
                    }
                }
                // Only this immutable clone is kept; the mutable collection it came from is
                // disposed by the enclosing using.
                this.outputConfigurations = configs.CreateImmutableClone();
            }
        }

        public DataDestination DataDestination { get { return dataDestination; } }

        public DataManager DataManager { get { return dataManager; } }

        /// <summary>
        /// Wraps the current collection in a new ImmutableList on every read. A caller that indexes
        /// it repeatedly creates a new list each time, and a list read earlier keeps the collection
        /// as it was before any later edit.
        /// </summary>
        public ImmutableList<AddDataOutputConfiguration> OutputConfigurations => new ImmutableList<AddDataOutputConfiguration>(outputConfigurations);

        public IAddDataEngine AddDataEngine { get; }

        /// <summary>
        /// Runs an edit on a mutable clone and swaps it in only if the executor returns normally.
        /// Returns true on success. Returns false if the exception was handled by the add-data
        /// controller. Any unhandled exception is rethrown wrapped in TargetInvocationException. On
        /// any exception the clone is disposed by the using and outputConfigurations keeps its
        /// previous value, which is what makes the rollback.
        /// </summary>
        internal bool ExecuteWithRollbackOnException(bool showProgress, string progressTitle, string progressDescription, [InstantHandle] Action<MutableAddDataOutputConfigurationCollection> executor)
        {
            try
            {
                Action execution = () =>
                {
                    ProgressService.CurrentProgress.ForceTextLayout();
                    using (MutableAddDataOutputConfigurationCollection mutable = outputConfigurations.CreateMutableClone())
                    {
                        executor(mutable);

                        // The old collection is disposed only after the executor has finished
                        // without throwing; until then it remains the state that a rollback
                        // returns to.
                        outputConfigurations.Dispose();
                        outputConfigurations = mutable.CreateImmutableClone();
                    }
                };
                if (showProgress)
                {
                    // With showProgress the same work runs inside the progress service; without
                    // it, the work runs directly on the calling thread of control.
                    DataManager.Context.GetService<ProgressService>().ExecuteWithProgress(progressTitle, progressDescription, () => execution());
                }    
                else
                {
                    execution();
                }
                return true;
            }
            catch (Exception ex)
            {
                // HandleException decides whether the error was dealt with, for example shown to
                // the user; in that case the edit is reported as failed rather than thrown.
                if (!MutableAddDataOutputConfiguration.HandleException(AddDataEngine.Context.AddDataController, ex))
                {
                    // The original exception becomes the inner exception, so callers must unwrap
                    // it to see the real cause.
                    throw new System.Reflection.TargetInvocationException(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// The result arrives through a callback, so this method manages its clone by hand instead
        /// of using ExecuteWithRollbackOnException. If the action is not editable, onCompleted runs
        /// at once and nothing changes.
        /// </summary>
        public void EditAction(int outputConfigurationIndex, int inputIndex, Action onCompleted)
        {
            if (!outputConfigurations[outputConfigurationIndex].ConfigurationItems[inputIndex].OutputAction.IsEditable)
            {
                onCompleted();
                return;
            }
            // The clone lives until the callback runs, and the callback disposes it on both the
            // error path and the success path.
            MutableAddDataOutputConfigurationCollection mutable = outputConfigurations.CreateMutableClone();
            mutable[outputConfigurationIndex].EditAction(inputIndex, AddDataEngine.Context, DataManager, ex =>
            {
                // On error, the clone is dropped and the stored collection stays as it was. If the
                // controller does not handle the exception, it is thrown from inside the callback
                // and onCompleted is not reached.
                if (ex != null)
                {
                    mutable.Dispose();
                    if (!MutableAddDataOutputConfiguration.HandleException(AddDataEngine.Context.AddDataController, ex))
                    {
                        throw new System.Reflection.TargetInvocationException(ex);
                    }
                }
                else
                {
                    // On success, the swap follows the same order as in
                    // ExecuteWithRollbackOnException. The clone is disposed after its immutable
                    // copy has been made.
                    outputConfigurations.Dispose();
                    outputConfigurations = mutable.CreateImmutableClone();
                    mutable.Dispose();
                }
                // Runs after a successful swap or a handled error, so the caller sees the final
                // state.
                onCompleted();
            });
        }

        /// <summary>
        /// Runs without progress UI. The success flag is ignored; a handled failure leaves the
        /// configurations unchanged.
        /// </summary>
        public void EditOnDemandSettings(int outputConfigurationIndex, int inputIndex)
        {
            ExecuteWithRollbackOnException(false, string.Empty, string.Empty, (mutable) =>
            {
                mutable[outputConfigurationIndex].EditOnDemandSettings(inputIndex, AddDataEngine.Context.AddDataController, DataManager);
            });
        }

        /// <summary>
        /// Same pattern as EditOnDemandSettings, but passes the full engine context rather than
        /// only the controller.
        /// </summary>
        public void EditTransformations(int outputConfigurationIndex, int inputIndex)
        {
            ExecuteWithRollbackOnException(false, string.Empty, string.Empty, (mutable) =>
            {
                mutable[outputConfigurationIndex].EditTransformations(inputIndex, AddDataEngine.Context, DataManager);
            });
        }

        /// <summary>
        /// Moves one input into another configuration as added rows. The move is allowed only if
        /// that configuration is listed by GetAddRowsColumnsTargetIndexes. On success, the out
        /// value is the target's index after any reordering; otherwise it stays -1.
        /// </summary>
        public bool TryChangeActionToAddRowsToOtherOutput(int outputConfigurationIndex, int inputIndex, int outputConfigurationIndexToChangeTo, out int newOutputConfigurationIndex)
        {
            // A local copy is needed because C# does not allow an out parameter to be captured in
            // a lambda. The out value is assigned from it after the edit runs.
            int newIndex = newOutputConfigurationIndex = -1;
            AddDataOutputConfiguration conf = OutputConfigurations[outputConfigurationIndex];
            if (!GetAddRowsColumnsTargetIndexes(conf, inputIndex, dataManager).Contains(outputConfigurationIndexToChangeTo))
            {
                return false;
            }

            bool success = ExecuteWithRollbackOnException(true, Resources.SummaryView_ChangeActionProgressTitle, Resources.SummaryView_ChangeActionProgressDescription, (mutable) =>
            {
                // Order is important!
                MutableAddDataOutputConfiguration oldOutputConfig = mutable[outputConfigurationIndex];
                // Both configurations are held by reference so that
                // AfterChangeActionToDifferentOutputConfiguration can find them with IndexOf after
                // the change, instead of trusting the original indexes.
                MutableAddDataOutputConfiguration targetConfig = mutable[outputConfigurationIndexToChangeTo];

                // The name callback makes names unique against the document's tables and against
                // every non-excluded configuration in this clone except the one passed back.
                oldOutputConfig.ChangeActionToAddRowsToOtherOutput(mutable, inputIndex, mutable[outputConfigurationIndexToChangeTo], AddDataEngine, (manager, excludeConfig, suggestedName) => CreateUniqueName(manager, mutable, excludeConfig, suggestedName));
                // Passes false because the target already exists in the collection; the index
                // returned is where the target ends up.
                newIndex = AfterChangeActionToDifferentOutputConfiguration(mutable, oldOutputConfig, targetConfig, false, outputConfigurationIndexToChangeTo);
            });
            // If the edit failed, newIndex was never set and the caller receives -1.
            newOutputConfigurationIndex = newIndex;
            return success;
        }

        /// <summary>
        /// Changes the action within the same configuration. Passing its own index to the target
        /// check succeeds only if the item is already Rows or Columns, or can switch to them.
        /// </summary>
        public bool TrySwitchActionToAddRows(int outputConfigurationIndex, int inputIndex)
        {
            AddDataOutputConfiguration conf = OutputConfigurations[outputConfigurationIndex];
            if (!GetAddRowsColumnsTargetIndexes(conf, inputIndex, dataManager).Contains(outputConfigurationIndex))
            {
                return false;
            }

            // Returns false both when the edit is rejected by the controller and when the target
            // check above fails.
            return ExecuteWithRollbackOnException(true, Resources.SummaryView_ChangeActionProgressTitle, Resources.SummaryView_ChangeActionProgressDescription, (mutable) =>
            {
                mutable[outputConfigurationIndex].ChangeActionToAddRows(inputIndex, AddDataEngine);
            });
        }

        /// <summary>
        /// Same flow as the AddRows move, but the moved input is added as columns to the target
        /// configuration.
        /// </summary>
        public bool TryChangeActionToAddColumnsToOtherOutput(int outputConfigurationIndex, int inputIndex, int outputConfigurationIndexToChangeTo, out int newOutputConfigurationIndex)
        {
            int newIndex = newOutputConfigurationIndex = -1;
            AddDataOutputConfiguration conf = OutputConfigurations[outputConfigurationIndex];
            if (!GetAddRowsColumnsTargetIndexes(conf, inputIndex, dataManager).Contains(outputConfigurationIndexToChangeTo))
            {
                return false;
            }

            bool success = ExecuteWithRollbackOnException(true, Resources.SummaryView_ChangeActionProgressTitle, Resources.SummaryView_ChangeActionProgressDescription, (mutable) =>
            {
                // Order is important!
                MutableAddDataOutputConfiguration oldOutputConfig = mutable[outputConfigurationIndex];
                MutableAddDataOutputConfiguration targetConfig = mutable[outputConfigurationIndexToChangeTo];

                // The change itself is done by the old configuration, which receives the whole
                // clone so it can alter the target configuration as well.
                oldOutputConfig.ChangeActionToAddColumnsToOtherOutput(mutable, inputIndex, mutable[outputConfigurationIndexToChangeTo], AddDataEngine, (manager, excludeConfig, suggestedName) => CreateUniqueName(manager, mutable, excludeConfig, suggestedName));
                newIndex = AfterChangeActionToDifferentOutputConfiguration(mutable, oldOutputConfig, targetConfig, false, outputConfigurationIndexToChangeTo);
            });
            newOutputConfigurationIndex = newIndex;
            return success;
        }

        /// <summary>
        /// Switches the item to AddColumns in place, using the same self-target check as
        /// TrySwitchActionToAddRows.
        /// </summary>
        public bool TrySwitchActionToAddColumns(int outputConfigurationIndex, int inputIndex)
        {
            AddDataOutputConfiguration conf = OutputConfigurations[outputConfigurationIndex];
            if (!GetAddRowsColumnsTargetIndexes(conf, inputIndex, dataManager).Contains(outputConfigurationIndex))
            {
                return false;
            }

            return ExecuteWithRollbackOnException(true, Resources.SummaryView_ChangeActionProgressTitle, Resources.SummaryView_ChangeActionProgressDescription, (mutable) =>
            {
                mutable[outputConfigurationIndex].ChangeActionToAddColumns(inputIndex, AddDataEngine);
            });
        }

        /// <summary>
        /// Makes the input replace the table of another existing-table configuration. Only targets
        /// listed by GetReplaceTargetIndexes are allowed, which means an empty, non-excluded
        /// existing-table configuration, or this configuration itself.
        /// </summary>
        public bool TryChangeActionToReplaceTableOfOtherOutput(int outputConfigurationIndex, int inputIndex, int outputConfigurationIndexToChangeTo, out int newOutputConfigurationIndex)
        {
            int newIndex = newOutputConfigurationIndex = -1;
            AddDataOutputConfiguration conf = OutputConfigurations[outputConfigurationIndex];
            if (!GetReplaceTargetIndexes(conf, inputIndex, DataManager).Contains(outputConfigurationIndexToChangeTo))
            {
                return false;
            }

            bool success = ExecuteWithRollbackOnException(true, Resources.SummaryView_ChangeActionProgressTitle, Resources.SummaryView_ChangeActionProgressDescription, (mutable) =>
            {
                // Order is important!
                MutableAddDataOutputConfiguration oldOutputConfig = mutable[outputConfigurationIndex];
                MutableAddDataOutputConfiguration targetConfig = mutable[outputConfigurationIndexToChangeTo];

                // The target configuration is found by index inside the clone, so it is the
                // clone's copy that changes, not the stored one.
                oldOutputConfig.ChangeActionToReplaceDataTableOfOtherOutput(mutable, inputIndex, mutable[outputConfigurationIndexToChangeTo], AddDataEngine, (manager, excludeConfig, suggestedName) => CreateUniqueName(manager, mutable, excludeConfig, suggestedName));
                newIndex = AfterChangeActionToDifferentOutputConfiguration(mutable, oldOutputConfig, targetConfig, false, outputConfigurationIndexToChangeTo);
            });
            newOutputConfigurationIndex = newIndex;
            return success;
        }

        /// <summary>
        /// Switches the item to Replace inside its own configuration; allowed only if it is already
        /// Replace or CanSwitchToReplace says yes.
        /// </summary>
        public bool TrySwitchActionToReplaceTable(int outputConfigurationIndex, int inputIndex)
        {
            AddDataOutputConfiguration conf = OutputConfigurations[outputConfigurationIndex];
            if (!GetReplaceTargetIndexes(conf, inputIndex, DataManager).Contains(outputConfigurationIndex))
            {
                return false;
            }

            return ExecuteWithRollbackOnException(true, Resources.SummaryView_ChangeActionProgressTitle, Resources.SummaryView_ChangeActionProgressDescription, (mutable) =>
            {
                mutable[outputConfigurationIndex].ChangeActionToReplaceDataTable(inputIndex, AddDataEngine);
            });
        }

        /// <summary>
        /// Tidies the collection after an input has left oldOutput and returns the index of
        /// changedOutput. If oldOutput is now empty, the new or single-item target takes its place,
        /// and oldOutput is removed if flagged. If oldOutput still has items, a new configuration
        /// is appended. Example: for [X, Y, Z], moving X's only input to a new table N gives [N, X,
        /// Y, Z], then [N, Y, Z] if X should be removed, and the method returns 0.
        /// </summary>
        private static int AfterChangeActionToDifferentOutputConfiguration(MutableAddDataOutputConfigurationCollection outputConfigurations, MutableAddDataOutputConfiguration oldOutput, MutableAddDataOutputConfiguration changedOutput, bool isNewOutputConfiguration, int indexOfChangedConfiguration)
        {
            // Taken before any insert or move, so it refers to the position oldOutput had when the
            // change finished.
            int oldOutputIndex = outputConfigurations.IndexOf(oldOutput);

            if (oldOutput.IsEmpty)
            {
                if (isNewOutputConfiguration)
                {
                    // Inserting at that index pushes oldOutput one place to the right, and the new
                    // configuration takes its slot.
                    outputConfigurations.Insert(oldOutputIndex, changedOutput);
                } 
                // If the newly targeted configuration is empty and the old one was not "ok", move the new output
                // to the position of the old output. We don't need to check opccs[indexOfReplacedTargetOpcc].IsEmpty
                // since AddRows and AddColumns are not available for empty configurations.
                else if (changedOutput.ConfigurationItems.Count == 1)
                {
                    outputConfigurations.Move(indexOfChangedConfiguration, oldOutputIndex);
                }

                // An empty config that was invalid should be removed
                if (oldOutput.ShouldBeRemovedIfEmpty)
                {
                    outputConfigurations.Remove(oldOutput);
                }
            }
            else if (isNewOutputConfiguration)
            {
                // If the old configuration still has items, the new configuration goes to the end
                // of the list.
                outputConfigurations.Add(changedOutput);
            }

            // Read after all moves, inserts and removals, so the caller gets the final position.
            return outputConfigurations.IndexOf(changedOutput);
        }

        /// <summary>
        /// The given configuration is excluded when checking for duplicates, so renaming a table to
        /// its own current name keeps it unchanged. The name becomes user-defined and the
        /// configuration stops being recommended.
        /// </summary>
        public void RenameTable(int outputConfigurationIndex, string suggestedNewName)
        {
            ExecuteWithRollbackOnException(false, string.Empty, string.Empty, (mutable) =>
            {
                MutableAddDataOutputConfiguration output = mutable[outputConfigurationIndex];
                // Excluded configurations do not reserve names; only document tables and active
                // configurations count.
                output.UniqueTableName = MakeUniqueTableName(dataManager, mutable.Where(o => o != output && !o.IsExcluded), suggestedNewName);
                output.HasUserDefinedName = true;
                output.IsRecommended = false;
            });
        }

        /// <summary>
        /// A data function can feed inputs in several configurations. Restarting one of them
        /// therefore re-runs the function once and gives every input from that function a fresh
        /// loading view. Other inputs restart only their own configuration.
        /// </summary>
        public void RestartDataLoading(int outputConfigurationIndex, int inputIndex)
        {
            if (OutputConfigurations[outputConfigurationIndex].ConfigurationItems[inputIndex].Input is DataFunctionAddDataInput)
            {
                ExecuteWithRollbackOnException(true, Resources.SummaryView_RestartDataLoadingProgressTitle, Resources.SummaryView_RestartDataLoadingProgressDescription, (mutable) =>
                {
                    // Keyed by output parameter. If two inputs in the clone share the same
                    // parameter, Dictionary.Add throws and the edit is rolled back.
                    Dictionary<OutputParameter, DataFunctionAddDataInput> inputParametersToInputsOnAllOpCs = new Dictionary<OutputParameter, DataFunctionAddDataInput>();
                    // For each configuration index, the first item that uses the function. Only
                    // that item is used to invalidate the configuration, so Invalidate runs once
                    // per configuration.
                    Dictionary<int, int> indicesToTriggerRestartDataLoadingFor = new Dictionary<int, int>();

                    DataFunction function = ((DataFunctionAddDataInput)mutable[outputConfigurationIndex].ConfigurationItems[inputIndex].Input).DataFunction;

                    for (int configIndex = 0; configIndex < mutable.Count; configIndex++)
                    {
                        MutableAddDataOutputConfiguration config = mutable[configIndex];
                        for (int itemIndex = 0; itemIndex < config.ConfigurationItems.Count; itemIndex++)
                        {
                            DataFunctionAddDataInput input = config.ConfigurationItems[itemIndex].Input as DataFunctionAddDataInput;
                            if (input != null && input.DataFunction == function)
                            {
                                inputParametersToInputsOnAllOpCs.Add(input.OutputParameter, input);
                                if (!indicesToTriggerRestartDataLoadingFor.ContainsKey(configIndex))
                                {
                                    indicesToTriggerRestartDataLoadingFor.Add(configIndex, itemIndex);
                                }
                            }
                        }
                    }

                    // We reset the DataFunctionAddDataInputs first, before we call RestartDataLoading on any of the
                    // affected OutputConfigurations. This is to ensure that data loading is restarted on the all inputs with the
                    // function. If invalidating throws an exception, all affected inputs are reset to their old loading views.
                    // The old loading views are disposed at the end of this method.
                    ImmutableDictionary<OutputParameter, DataFunctionOutputLoadingView> newLoadingViews = DataFunctionLoader.CreateLoadingViewsAndExecuteFunction(function);
                    // Each input's loading view from before the restart, kept so it can be put
                    // back on failure or disposed on success.
                    Dictionary<AddDataInput, LoadingView> oldInputs = new Dictionary<AddDataInput, LoadingView>();
                    // The views now set on the inputs, collected so they can be disposed if the
                    // restart fails.
                    List<LoadingView> oldLoadingViews = new List<LoadingView>();
                    foreach (KeyValuePair<OutputParameter, DataFunctionAddDataInput> keyPair in inputParametersToInputsOnAllOpCs)
                    {
                        OutputParameter outParameter = keyPair.Key;
                        DataFunctionAddDataInput input = keyPair.Value;
                        // The indexer assumes the function produced a view for every output
                        // parameter found above; a missing one throws before any input has been
                        // invalidated.
                        DataFunctionOutputLoadingView newLoadingView = newLoadingViews[outParameter];

                        oldInputs.Add(input, input.GetLoadingView());
                        input.SetNewSourceLoadingView(newLoadingView);
                        // This is read after SetNewSourceLoadingView, so it records the view the
                        // input now uses, not the one stored in oldInputs.
                        oldLoadingViews.Add(input.GetLoadingView());
                    }

                    try
                    {
                        foreach (KeyValuePair<int, int> configIdxInputIdx in indicesToTriggerRestartDataLoadingFor)
                        {
                            int configIndex = configIdxInputIdx.Key;
                            int itemIndex = configIdxInputIdx.Value;

                            MutableAddDataOutputConfiguration config = mutable[configIndex];
                            MutableAddDataOutputConfiguration.MutableConfigurationItem mutableConfigItem = config.ConfigurationItems[itemIndex];
                            AddDataInput input = mutableConfigItem.Input;
                            // Invalidate may change the recommended flag, so the flag is saved
                            // here and written back afterwards.
                            bool isRecommended = config.IsRecommended;
                            // Read before ClearInputMetadata, while the input still describes its
                            // current view.
                            bool inputIsTransform = input.GetLoadingView().IsTransformation;
                            mutableConfigItem.ClearInputMetadata();
                            config.Invalidate(itemIndex, DataManager, inputIsTransform);
                            config.IsRecommended = isRecommended;
                        }
                    }
                    catch
                    {
                        // Every input is restored to its previous view, the new views are
                        // disposed, and the exception goes on to ExecuteWithRollbackOnException,
                        // which also drops the clone.
                        foreach (KeyValuePair<AddDataInput, LoadingView> input in oldInputs)
                        {
                            input.Key.SetLoadingView(input.Value);
                        }
                        foreach (LoadingView loadingView in oldLoadingViews)
                        {
                            loadingView.DisposeAllLoadingViews();
                        }
                        throw;
                    }

                    // Disposed only after every invalidation has succeeded, since until then they
                    // are needed for a restore.
                    foreach (KeyValuePair<AddDataInput, LoadingView> input in oldInputs)
                    {
                        input.Value.DisposeAllLoadingViews();
                    }
                });
            }
            else
            {
                ExecuteWithRollbackOnException(true, Resources.SummaryView_RestartDataLoadingProgressTitle, Resources.SummaryView_RestartDataLoadingProgressDescription, (mutable) =>
                {
                    // A non-function input restarts through its own configuration, which is also
                    // given the destination and the engine.
                    mutable[outputConfigurationIndex].RestartDataLoading(inputIndex, DataDestination, AddDataEngine);
                });
            }
        }

        /// <summary>
        /// Used as the naming callback by the change-action methods. Names are unique against
        /// document tables and all non-excluded configurations in the clone except
        /// excludeConfiguration.
        /// </summary>
        private static string CreateUniqueName(DataManager dataManager, MutableAddDataOutputConfigurationCollection outputConfigurations, MutableAddDataOutputConfiguration excludeConfiguration, string suggestedName)
        {
            return MakeUniqueTableName(dataManager, outputConfigurations.Where(o => !o.IsExcluded && o != excludeConfiguration), suggestedName);
        }

        /// <summary>
        /// Public helper that combines document table names and the other configurations' names
        /// into one case-insensitive set, then lets NameString choose a name outside that set.
        /// </summary>
        public static string MakeUniqueTableName(DataManager dataManager, IEnumerable<MutableAddDataOutputConfiguration> otherConfigurations,
            string suggestedName)
        {
            // CurrentCultureIgnoreCase means "Sales" and "sales" count as the same name, so either
            // one blocks the other.
            ImmutableSetBuilder<string> namesBuilder = new ImmutableSetBuilder<string>(StringComparer.CurrentCultureIgnoreCase);

            namesBuilder.AddRange(dataManager.Tables.Select(t => t.Name));
            namesBuilder.AddRange(otherConfigurations.Select(o => o.UniqueTableName));
            
            return NameString.CreateUniqueNameUsingSet(suggestedName, namesBuilder.Build());
        }

        /// <summary>
        /// Pairs each existing-table configuration with its index in OutputConfigurations, then
        /// orders the pairs by the position of their table in dataManager.Tables. This way target
        /// lists follow document order while the indexes stay valid for the collection.
        /// </summary>
        private List<Pair<ExistingTableOutputConfiguration, int>> GetSortedExistingTableOutputConfigurations(DataManager dataManager)
        {
            List<Pair<ExistingTableOutputConfiguration, int>> sortedConfigs = new List<Pair<ExistingTableOutputConfiguration, int>>();
            for (int i = 0; i < OutputConfigurations.Count; i++)
            {
                ExistingTableOutputConfiguration config = OutputConfigurations[i] as ExistingTableOutputConfiguration;
                if (config != null)
                {
                    sortedConfigs.Add(new Pair<ExistingTableOutputConfiguration, int>(config, i));
                }
            }
            // List.Sort is not stable, so two configurations for the same table may end up in
            // either order.
            sortedConfigs.Sort((c1, c2) => CollectionUtilities.IndexOf(dataManager.Tables, c1.First.DataTable).CompareTo(CollectionUtilities.IndexOf(dataManager.Tables, c2.First.DataTable)));

            return sortedConfigs;
        }

        /// <summary>
        /// New-table configurations keep their collection order; they have no document table to
        /// sort by.
        /// </summary>
        private List<Pair<NewTableOutputConfiguration, int>> GetSortedNewTableOutputConfigurations()
        {
            List<Pair<NewTableOutputConfiguration, int>> sortedConfigs = new List<Pair<NewTableOutputConfiguration, int>>();
            for (int i = 0; i < OutputConfigurations.Count; i++)
            {
                NewTableOutputConfiguration config = OutputConfigurations[i] as NewTableOutputConfiguration;
                if (config != null)
                {
                    sortedConfigs.Add(new Pair<NewTableOutputConfiguration, int>(config, i));
                }
            }
            return sortedConfigs;
        }

        /// <summary>
        /// Lists the OutputConfigurations indexes where this item may replace a table. The list is
        /// empty if the input does not support Replace. Otherwise it includes existing-table
        /// configurations in document table order, skipping excluded ones. The item's own
        /// configuration is included if the item is or can become Replace; any other configuration
        /// is included only if it is empty.
        /// </summary>
        public List<int> GetReplaceTargetIndexes(AddDataOutputConfiguration conf, int itemIndex,
            DataManager dataManager)
        {
            AddDataOutputConfiguration.ConfigurationItem item = conf.ConfigurationItems[itemIndex];

            List<int> replaceTargets = new List<int>();
            if (!item.Input.SupportedRecommendations.Contains(AddDataOutputType.Replace))
            {
                return replaceTargets;
            }

            var sortedExistingTableOutputConfigurations = GetSortedExistingTableOutputConfigurations(dataManager);
            foreach (Pair<ExistingTableOutputConfiguration, int> pair in sortedExistingTableOutputConfigurations)
            {
                ExistingTableOutputConfiguration possibleTargetConf = pair.First;
                int index = pair.Second;
                if (possibleTargetConf.IsExcluded)
                {
                    continue;
                }

                // The item's own configuration is a valid target only for a switch in place;
                // moving to it is never an option.
                if (possibleTargetConf == conf)
                {
                    if (item.OutputAction.AddDataOutputType == AddDataOutputType.Replace
                        || conf.CanSwitchToReplace(itemIndex))
                    {
                        replaceTargets.Add(index);
                    }
                }
                else if (possibleTargetConf.IsEmpty)
                {
                    replaceTargets.Add(index);
                }
            }

            return replaceTargets;
        }

        /// <summary>
        /// Lists the indexes where this item may be added as rows or columns. Existing-table
        /// targets come first in document table order, then new-table targets in collection order.
        /// A configuration other than the item's own must accept another input.
        /// </summary>
        public List<int> GetAddRowsColumnsTargetIndexes(AddDataOutputConfiguration conf, int itemIndex,
            DataManager dataManager)
        {
            AddDataOutputConfiguration.ConfigurationItem item = conf.ConfigurationItems[itemIndex];
            List<int> addRowsTargets = new List<int>();

            void AddTargetIfApplicable(AddDataOutputConfiguration possibleTargetConf, int possibleTargetIndex)
            {
                if (possibleTargetConf.IsExcluded)
                {
                    return;
                }

                // The own configuration counts if the item already adds rows or columns, or can
                // switch to doing so.
                if (possibleTargetConf == conf)
                {
                    if (item.OutputAction.AddDataOutputType == AddDataOutputType.Rows || item.OutputAction.AddDataOutputType == AddDataOutputType.Columns
                        || possibleTargetConf.CanSwitchToAddRowsOrColumns(itemIndex))
                    {
                        addRowsTargets.Add(possibleTargetIndex);
                    }
                }
                else if (possibleTargetConf.CanAddInput)
                {
                    addRowsTargets.Add(possibleTargetIndex);
                }
            }

            // If the input offers neither Rows nor Columns, there are no targets, even when other
            // configurations could accept inputs.
            if (!item.Input.GetSortedAvailableOutputTypes().Contains(AddDataOutputType.Rows) && !item.Input.GetSortedAvailableOutputTypes().Contains(AddDataOutputType.Columns))
            {
                return addRowsTargets;
            }

            var sortedExistingTableOutputConfigurations = GetSortedExistingTableOutputConfigurations(dataManager);
            foreach (Pair<ExistingTableOutputConfiguration, int> pair in sortedExistingTableOutputConfigurations)
            {
                AddTargetIfApplicable(pair.First, pair.Second);
            }

            var sortedNewTableOutputConfigurations = GetSortedNewTableOutputConfigurations();
            foreach (Pair<NewTableOutputConfiguration, int> pair in sortedNewTableOutputConfigurations)
            {
                AddTargetIfApplicable(pair.First, pair.Second);
            }

            return addRowsTargets;
        }

        /// <summary>
        /// Both excluding and including move the input into its own new-table configuration; only
        /// the exclude flag and the progress texts differ.
        /// </summary>
        public bool TryExcludeOrInclude(int outputConfigurationIndex, int inputIndex, bool exclude, out int newOutputConfigurationIndex)
        {
            string progressTitle = exclude ? Resources.SummaryView_ExcludeProgressTitle : Resources.SummaryView_IncludeProgressTitle;
            string progressDescription = exclude ? Resources.SummaryView_ExcludeProgressDescription : Resources.SummaryView_IncludeProgressDescription;
            return TryChangeActionToNewTable(outputConfigurationIndex, inputIndex, exclude, progressTitle, progressDescription, out newOutputConfigurationIndex);
        }

        /// <summary>
        /// Moves the input into a new table of its own, without excluding it.
        /// </summary>
        public bool TryChangeActionToNewTable(int outputConfigurationIndex, int inputIndex, out int newOutputConfigurationIndex)
        {
            return TryChangeActionToNewTable(outputConfigurationIndex, inputIndex, false, Resources.SummaryView_ChangeActionProgressTitle, Resources.SummaryView_ChangeActionProgressDescription, out newOutputConfigurationIndex);
        }

        /// <summary>
        /// The new configuration does not exist before the change, so
        /// AfterChangeActionToDifferentOutputConfiguration is called with isNew set to true and no
        /// target index.
        /// </summary>
        private bool TryChangeActionToNewTable(int outputConfigurationIndex, int inputIndex, bool exclude, string progressTitle, string progressDescription, out int newOutputConfigurationIndex)
        {
            int newIndex = -1;
            bool success = ExecuteWithRollbackOnException(true, progressTitle, progressDescription, (mutable) =>
            {
                MutableAddDataOutputConfiguration currentOutputConfig = mutable[outputConfigurationIndex];
                MutableNewTableOutputConfiguration newOutputConfiguration =
                    currentOutputConfig.ChangeActionToNewTable(mutable, inputIndex, AddDataEngine, (manager, excludeConfig, suggestedName) => CreateUniqueName(manager, mutable, excludeConfig, suggestedName), exclude);
                
                newIndex = AfterChangeActionToDifferentOutputConfiguration(mutable, currentOutputConfig, newOutputConfiguration, true, -1);
            });
            newOutputConfigurationIndex = newIndex;
            return success;
        }

        /// <summary>
        /// Splits one recommended configuration into one new-table configuration per item. Returns
        /// false without any change if the configuration is not recommended. The out list receives
        /// the indexes of the created configurations.
        /// </summary>
        internal bool TryRemoveRecommendation(int outputConfigurationIndex, out List<int> newConfigurationIndices)
        {
            newConfigurationIndices = new List<int>();
            if (!outputConfigurations[outputConfigurationIndex].IsRecommended)
            {
                return false;
            }

            // A separate local is captured by the lambda, since out parameters cannot be used
            // there. It is the same list object the caller receives.
            List<int> localNewConfigurationIndices = new List<int>();
            newConfigurationIndices = localNewConfigurationIndices;

            return ExecuteWithRollbackOnException(true, Resources.SummaryView_OptOutRecommendationsProgressTitle, Resources.SummaryView_OptOutRecommendationsProgressDescription, (mutable) =>
            {
                RemoveRecommendation(mutable, outputConfigurationIndex, localNewConfigurationIndices);
            });
        }

        /// <summary>
        /// Removes every recommendation, one configuration at a time, and collects all the new
        /// indexes into one list.
        /// </summary>
        internal bool TryRemoveAllRecommendations(out List<int> newConfigurationIndices)
        {
            newConfigurationIndices = new List<int>();
            if (!outputConfigurations.Any(o => o.IsRecommended))
            {
                return false;
            }

            List<int> localNewConfigurationIndices = new List<int>();
            newConfigurationIndices = localNewConfigurationIndices;

            return ExecuteWithRollbackOnException(true, Resources.SummaryView_OptOutRecommendationsProgressTitle, Resources.SummaryView_OptOutRecommendationsProgressDescription, (mutable) =>
            {
                // The index is looked up again on each pass, because every removal inserts and may
                // remove configurations, which shifts later indexes. The loop ends only when no
                // configuration is recommended.
                while (true)
                {
                    // Get first index that is recommended.
                    int firstIndex = mutable.FindIndex(o => o.IsRecommended);
                    if (firstIndex == -1)
                    {
                        return;
                    }
                    RemoveRecommendation(mutable, firstIndex, localNewConfigurationIndices);
                }
            });
        }

        /// <summary>
        /// Moves each item of the configuration into its own new-table configuration and inserts
        /// these starting at the configuration's old index. Example: a recommended configuration at
        /// index 2 with items a, b, c becomes A, B, C at indexes 2, 3, 4. The numbers 2, 3 and 4
        /// are appended to newConfigurationIndices.
        /// </summary>
        private void RemoveRecommendation(MutableAddDataOutputConfigurationCollection mutable, int outputConfigurationIndex, List<int> newConfigurationIndices)
        {
            MutableAddDataOutputConfiguration outputConfig = mutable[outputConfigurationIndex];
            int itemCount = outputConfig.ConfigurationItems.Count;
            List<MutableNewTableOutputConfiguration> newTableConfigurations = new List<MutableNewTableOutputConfiguration>();

            try
            {
                // Iterate backwards so inputs added due to AddColumns appear in same order as on recommendation tab
                for (int i = itemCount - 1; i >= 0; i--)
                {
                    // The temporary GUID names avoid name clashes while items are moved; real
                    // names are chosen when each configuration is inserted below.
                    MutableNewTableOutputConfiguration newTableConf =
                    outputConfig.ChangeActionToNewTable(mutable, i, AddDataEngine, MakeUnique, false);
                    newTableConfigurations.Add(newTableConf);
                }
            }
            catch
            {
                // New configurations created before the failure are not yet in the collection, so
                // they are disposed here before the exception goes on to the rollback.
                newTableConfigurations.ForEach(t => t.Dispose());
                throw;
            }

            // Local function used as the naming callback; each call returns a new GUID string.
            string MakeUnique(DataManager manager, MutableAddDataOutputConfiguration config, string name)
            {
                return Guid.NewGuid().ToString();
            }
   
            // A configuration that only creates a new table has no purpose once emptied, so it is
            // removed. An emptied existing-table configuration stays in place as a placeholder.
            if (outputConfig.CreatesNewTable)
            {
                mutable.Remove(outputConfigurationIndex);
            }

            // Add in reverse order to preserve order from recommendation tab
            newTableConfigurations.Reverse();

            // After the removal, this index is where the recommendation stood, so the split
            // configurations take its place in order.
            int insertIndex = outputConfigurationIndex;
            foreach (MutableNewTableOutputConfiguration newTableConf in newTableConfigurations)
            {
                // Each name is checked against the clone as it stands, including the
                // configurations inserted on earlier passes, so the new tables get distinct names
                // from one another.
                newTableConf.UniqueTableName = MakeUniqueTableName(AddDataEngine.DataManager, mutable, newTableConf.ConfigurationItems[0].Input.SuggestedTableName);
                newConfigurationIndices.Add(insertIndex);
                mutable.Insert(insertIndex++, newTableConf);
            }
        }

        /// <summary>
        /// Changes how the input is imported; the configuration receives the destination and engine
        /// for the change.
        /// </summary>
        public void ChangeImportMode(int outputConfigurationIndex, int inputIndex, AddDataInput.ImportMode importMode)
        {
            ExecuteWithRollbackOnException(true, Resources.SummaryView_ChangeDataLoadingProgressTitle, Resources.SummaryView_ChangeDataLoadingProgressDescription, (mutable) =>
            {
                mutable[outputConfigurationIndex].ChangeImportMode(inputIndex, importMode, DataDestination, AddDataEngine);
            });
        }

        /// <summary>
        /// Remove transformations from input loading view before performing an action that otherwise would throw an
        /// exception. If the action fails, the original loading view is restored.
        /// </summary>
        private static void WithRemoveTransformations(MutableAddDataOutputConfigurationCollection mutable, int outputConfigurationIndex, int inputIndex, Action<MutableAddDataOutputConfiguration> action)
        {
            MutableAddDataOutputConfiguration oldOutput = mutable[outputConfigurationIndex];
            MutableAddDataOutputConfiguration.MutableConfigurationItem item = oldOutput.ConfigurationItems[inputIndex];
            AddDataInput input = item.Input;
            // Kept so the input can be restored if the action fails, and so its transformations
            // can be disposed if the action succeeds.
            LoadingView originalLoadingView = input.GetLoadingView();
            if (originalLoadingView.IsTransformation)
            {
                try
                {
                    // The view beneath the transformation becomes the input's view, so the action
                    // sees the untransformed data.
                    LoadingView loadingViewAfterRemovingTransformations = (LoadingView) originalLoadingView.SourceLoadingView;
                    input.SetLoadingView(loadingViewAfterRemovingTransformations);
                    // Metadata is cleared because it described the transformed view that has just
                    // been removed.
                    item.ClearInputMetadata();
                    action(oldOutput);
                }
                catch
                {
                    input.SetLoadingView(originalLoadingView);
                    throw;
                }

                // We don't dispose recursively (i.e., including all formats etc), because we might have reused some of those
                // in the new action. The action needs to say themselves what they want to reuse.
                originalLoadingView.DisposeTransformations();
            }
            else
            {
                action(oldOutput);
            }
        }

        /// <summary>
        /// Turns the input into a document property output. Allowed only if the input supports that
        /// recommendation. Transformations are removed first, and the new configuration's index is
        /// returned.
        /// </summary>
        public bool TryChangeActionToDocumentProperty(int outputConfigurationIndex, int inputIndex, string propertyName, out int newOutputConfigurationIndex)
        {
            int newIndex = newOutputConfigurationIndex = -1;
            AddDataOutputConfiguration outputConfiguration = OutputConfigurations[outputConfigurationIndex];
            AddDataOutputConfiguration.ConfigurationItem item = outputConfiguration.ConfigurationItems[inputIndex];
            if (!item.Input.SupportedRecommendations.Contains(AddDataOutputType.DocumentProperty))
            {
                return false;
            }

            bool success = ExecuteWithRollbackOnException(true, Resources.SummaryView_ChangeActionProgressTitle, Resources.SummaryView_ChangeActionProgressDescription, (mutable) =>
            {
                WithRemoveTransformations(mutable, outputConfigurationIndex, inputIndex, (oldOutput) =>
                {
                    // The old configuration creates the property configuration; it is added to the
                    // clone by the placement step that follows.
                    MutableDataFunctionSpecificOutputConfiguration newOutputConfig = oldOutput.ChangeActionToDocumentProperty(mutable, inputIndex, propertyName, AddDataEngine, (dm, ec, sn) => CreateUniqueName(dm, mutable, ec, sn));
                    newIndex = AfterChangeActionToDifferentOutputConfiguration(mutable, oldOutput, newOutputConfig, true, -1);
                });
            });
            newOutputConfigurationIndex = newIndex;
            return success;
        }

        /// <summary>
        /// Same flow as the document property case, but the property is set on the given data
        /// table.
        /// </summary>
        public bool TryChangeActionToDataTableProperty(int outputConfigurationIndex, int inputIndex, string propertyName,
            DataTable dataTable, out int newOutputConfigurationIndex)
        {
            int newIndex = newOutputConfigurationIndex = -1;
            AddDataOutputConfiguration outputConfiguration = OutputConfigurations[outputConfigurationIndex];
            AddDataOutputConfiguration.ConfigurationItem item = outputConfiguration.ConfigurationItems[inputIndex];
            if (!item.Input.SupportedRecommendations.Contains(AddDataOutputType.DataTableProperty))
            {
                return false;
            }

            bool success = ExecuteWithRollbackOnException(true, Resources.SummaryView_ChangeActionProgressTitle, Resources.SummaryView_ChangeActionProgressDescription, (mutable) =>
            {
                WithRemoveTransformations(mutable, outputConfigurationIndex, inputIndex, (oldOutput) =>
                {
                    MutableDataFunctionSpecificOutputConfiguration newOutputConfig = oldOutput.ChangeActionToDataTableProperty(mutable, inputIndex, propertyName, dataTable, AddDataEngine, (dm, ec, sn) => CreateUniqueName(dm, mutable, ec, sn));
                    newIndex = AfterChangeActionToDifferentOutputConfiguration(mutable, oldOutput, newOutputConfig, true, -1);
                });
            });
            newOutputConfigurationIndex = newIndex;
            return success;
        }

        /// <summary>
        /// Same flow as the document property case, but the property is set on the given data
        /// column.
        /// </summary>
        public bool TryChangeActionToDataColumnProperty(int outputConfigurationIndex, int inputIndex, string propertyName,
            DataColumn dataColumn, out int newOutputConfigurationIndex)
        {
            int newIndex = newOutputConfigurationIndex = -1;
            AddDataOutputConfiguration outputConfiguration = OutputConfigurations[outputConfigurationIndex];
            AddDataOutputConfiguration.ConfigurationItem item = outputConfiguration.ConfigurationItems[inputIndex];
            if (!item.Input.SupportedRecommendations.Contains(AddDataOutputType.DataColumnProperty))
            {
                return false;
            }

            bool success = ExecuteWithRollbackOnException(true, Resources.SummaryView_ChangeActionProgressTitle, Resources.SummaryView_ChangeActionProgressDescription, (mutable) =>
            {
                WithRemoveTransformations(mutable, outputConfigurationIndex, inputIndex, (oldOutput) =>
                {
                    MutableDataFunctionSpecificOutputConfiguration newOutputConfig = oldOutput.ChangeActionToDataColumnProperty(mutable, inputIndex, propertyName, dataColumn, AddDataEngine, (dm, ec, sn) => CreateUniqueName(dm, mutable, ec, sn));
                    newIndex = AfterChangeActionToDifferentOutputConfiguration(mutable, oldOutput, newOutputConfig, true, -1);
                });
            });
            newOutputConfigurationIndex = newIndex;
            return success;
        }

        /// <summary>
        /// Makes the input produce calculated columns in the given table.
        /// inputToAdaptSelectionsFrom is passed through unchanged to the old configuration's change
        /// method.
        /// </summary>
        public bool TryChangeActionToCalculatedColumns(int outputConfigurationIndex, int inputIndex, DataTable dataTable, int inputToAdaptSelectionsFrom, out int newOutputConfigurationIndex)
        {
            int newIndex = newOutputConfigurationIndex = -1;
            AddDataOutputConfiguration outputConfiguration = OutputConfigurations[outputConfigurationIndex];
            AddDataOutputConfiguration.ConfigurationItem item = outputConfiguration.ConfigurationItems[inputIndex];
            if (!item.Input.SupportedRecommendations.Contains(AddDataOutputType.CalculatedColumns))
            {
                return false;
            }

            bool success = ExecuteWithRollbackOnException(true, Resources.SummaryView_ChangeActionProgressTitle, Resources.SummaryView_ChangeActionProgressDescription, (mutable) =>
            {
                WithRemoveTransformations(mutable, outputConfigurationIndex, inputIndex, (oldOutput) =>
                {
                    MutableDataFunctionSpecificOutputConfiguration newOutputConfig = oldOutput.ChangeActionToCalculatedColumns(mutable, inputIndex, dataTable, inputToAdaptSelectionsFrom, AddDataEngine, (dm, ec, sn) => CreateUniqueName(dm, mutable, ec, sn));
                    newIndex = AfterChangeActionToDifferentOutputConfiguration(mutable, oldOutput, newOutputConfig, true, -1);
                });
            });
            newOutputConfigurationIndex = newIndex;
            return success;
        }

        /// <summary>
        /// Merges the validation of every non-excluded configuration, including empty ones;
        /// excluded configurations are not checked.
        /// </summary>
        public AddDataValidation Validate()
        {
            AddDataValidation validation = new AddDataValidation();

            foreach (var output in OutputConfigurations.Where(o => !o.IsExcluded))
            {
                validation.Merge(output.Validate(DataManager));
            }

            return validation;
        }

        /// <summary>
        /// Adds all active outputs to the document. It materializes their full views, attaches each
        /// output inside one transaction, marks the used items and notifies the engine. Returns
        /// false if the error was handled by the controller, and rethrows otherwise.
        /// </summary>
        public bool Finish()
        {
            var affectedTables = new List<AddDataOutputExecutionResult>();
            ProgressService progressService = DataManager.Context.GetService<ProgressService>();
            try
            {
                string progressDescription = Resources.AddDataProgressDescription;
                {
                    AddDataOutputConfiguration filteredConfig = null;

                    // Count the number of non-empty configs
                    int count = 0;
                    // Counting stops at two, since only a count of exactly one matters. For
                    // example, with three non-empty configurations the loop ends when the count
                    // reaches 2.
                    foreach (var config in outputConfigurations.Where(o => !o.IsEmpty))
                    {
                        filteredConfig = config;
                        if (++count > 1)
                        {
                            break;
                        }
                    }

                    // The progress text names the input only when exactly one non-empty
                    // configuration with exactly one item will be added.
                    if (count == 1 && filteredConfig.ConfigurationItems.Count == 1)
                    {
                        progressDescription = Localization.Format(Resources.AddDataWithNameProgressDescription, filteredConfig.ConfigurationItems[0].Input.DisplayName);
                    }
                }

                progressService.ExecuteWithProgress(Resources.AddDataProgressTitle, progressDescription, () =>
                {
                    // Text layout is forced only for specific destinations, other than
                    // EditDataFunctionOutput.
                    if (DataDestination != DataDestination.Unspecified && dataDestination != DataDestination.EditDataFunctionOutput)
                    {
                        ProgressService.CurrentProgress.ForceTextLayout();
                    }

                    // We need to create all ELV before configuring the document, if any of the output configs have a graphics output.
                    // This is required due to creating a plot view can unintentionally call PrepareRendering of the erroneous past data table
                    Progress configureDocumentProgress = null;

                    // Snapshot of the non-excluded, non-empty outputs. The same list drives both
                    // materializing and attaching, so both phases handle the same outputs.
                    var outputsToExecute = new List<AddDataOutputConfiguration>(outputConfigurations.Where(o => !o.IsExcluded && !o.IsEmpty));
                    AsyncExecutor.Execute(AddDataEngine.Context.PromptService, asyncTree =>
                    {
                        foreach (var output in outputsToExecute)
                        {
                            // Each output materializes its full views as a named sub-operation of
                            // the async tree.
                            asyncTree.ExecuteAsyncSubOperation(output.ProgressName, currentSubTree => output.MaterializeFullViews((AsyncTree)currentSubTree));
                        }
                        // Created inside the async work, after every materializing sub-operation
                        // has been queued.
                        configureDocumentProgress = AsyncTree.CreateSubProgress(Resources.AddDataSummary_ConfigureDocument_ProgressTitle);
                    });

                    using (TaskExtensionMethods.SetCurrentProgress(configureDocumentProgress))
                    {
                        // Ensure that progress for future parts are created prior to calling starting the progress, otherwise the progress title will be reset
                        configureDocumentProgress.Start(() =>
                        {
                            // FlagForCommit is reached only after every output has been attached
                            // and the context provider has finished; an exception before that
                            // leaves the handle unflagged when it is disposed.
                            using (TransactionHandle handle = (DataManager.BeginTransaction()))
                            {
                                // Excluded configurations are read from the current collection and
                                // given to the context provider separately from the outputs being
                                // executed.
                                List<AddDataOutputConfiguration> configs = new List<AddDataOutputConfiguration>(OutputConfigurations.Where(o => o.IsExcluded));
                                using (DataFunctionContextProvider contextProvider = DataFunctionContextProvider.Create(outputsToExecute, configs))
                                {

                                    foreach (var output in outputsToExecute)
                                    {
                                        // Results are collected for the engine, which receives
                                        // them only after the whole progress run has succeeded.
                                        affectedTables.Add(output.CreateAndAttachToDocument(autoCreateFilters, contextProvider));
                                    }

                                    // Called only after every output has been attached, while the
                                    // provider is still inside the transaction.
                                    contextProvider.Finish();
                                }

                                handle.FlagForCommit();
                            }
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                // A handled failure returns false before any item is marked as used and before the
                // engine is told to finish.
                if (!MutableAddDataOutputConfiguration.HandleException(AddDataEngine.Context.AddDataController, ex))
                {
                    throw;
                }
                return false;
            }

            // Runs only after a successful run; excluded configurations are left unmarked.
            foreach (var output in outputConfigurations.Where(o => !o.IsExcluded))
            {
                foreach (var configurationItem in output.ConfigurationItems)
                {
                    configurationItem.MarkAsUsed();
                }
            }

            // The engine receives the results in the order the outputs were executed, together
            // with the destination.
            AddDataEngine.Finish(affectedTables, DataDestination);

            return true;
        }

        /// <summary>
        /// Releases the prompt service handler, if one was given, and the current configuration
        /// collection.
        /// </summary>
        public void Dispose()
        {
            promptServiceHandler?.Dispose();
            outputConfigurations.Dispose();
        }
    }
}
