/*
 * Serves as the abstract base for a data source that can be turned into a new table, appended
 * rows, joined columns, a replaced table or source, or property, calculated-column and update
 * outputs. Each public output method creates a DataLoadReportNotifier, calls a protected virtual
 * Core method and then reports; the table-based outputs also run inside EnsureNoForcedPrompting.
 * The table, rows, columns and replace Core methods hand a callback to the abstract
 * CreateProducer, which must call it with the built producer so the Core can attach it and capture
 * the result. The import mode is fixed per instance and checked against capability flags in the
 * constructor. Changing the mode builds a new instance through CreateWithNewImportMode, which
 * carries over the exception callback and replays the loading-view transformations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Operations;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Data.DataRecommendations
{
    // Internal type
    [OptOutDataHash]
    internal abstract class AddDataInput : IDisposable, IDependentComponent
    {
        /// <summary>
        /// Each value maps one-to-one to a SupportedImportCapabilities flag through
        /// ImportModeToImportCapability. GetAvailableImportModes lists modes in this declaration
        /// order, so reordering the members changes the order callers see.
        /// </summary>
        internal enum ImportMode
        {
            Import,
            OnDemand,
            InDb,
        }

        /// <summary>
        /// Taken from the constructor and exposed as CyclicBehavior; nothing in this class branches
        /// on it.
        /// </summary>
        internal enum CircularReferenceBehavior
        {
            Embed,
            ManualRefresh,
            NotApplicable
        }
        
        // Because a producer needs to know the view it builds but may not be a view result itself, this callback 
        // allows the producer to be passed to something that knows this.
        [ItemNotNull]
        protected delegate CxxViewResult ResultViewGetter(ProducerReadyResult inputResult);

        /// <summary>
        /// Fixed at construction, and the constructor checks that the current mode is among these
        /// flags. It decides which modes GetAvailableImportModes offers and whether CanBeCombined
        /// is true.
        /// </summary>
        private readonly SupportedImportCapabilities supportedImportCapabilities;
        private readonly DataManager dataManager;
        private readonly CxxSession session;
        private readonly GlobalMethodRegistry globalMethodRegistry;
        /// <summary>
        /// Kept so that it can be reattached to the loading view and copied onto inputs created for
        /// another import mode.
        /// </summary>
        private Action<AddDataInput> onExceptionCallback;

        /// <summary>
        /// A fresh Guid for each instance, so an input returned by CreateWithNewImportMode has a
        /// different Id from the one it came from.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public ImportMode CurrentImportMode { get; }

        /// <summary>
        /// Yields lazily. InDb is offered only for the AddData and ReplaceTable destinations, and
        /// every mode must also have its capability flag. Example: with capabilities Import|InDb
        /// and any other destination, only Import is yielded.
        /// </summary>
        public IEnumerable<ImportMode> GetAvailableImportModes(DataDestination dataDestination)
        {
            var allowInDb = dataDestination == DataDestination.AddData ||
                            dataDestination == DataDestination.ReplaceTable;
            // Enum.GetValues returns the members in declaration order, so Import is checked first,
            // then OnDemand, then InDb.
            foreach (var mode in Enum.GetValues(typeof(ImportMode)).Cast<ImportMode>().Where(mode => allowInDb || mode != ImportMode.InDb))
            {
                if (supportedImportCapabilities.HasFlag(ImportModeToImportCapability(mode)))
                {
                    yield return mode;
                }
            }
        }

        public abstract ICollection<IDependentComponent> GetHardDependencies();

        public abstract ICollection<IDependentComponent> GetSoftDependencies();

        /// <summary>
        /// Always true, so this input is always listed when a dependency cycle is described.
        /// </summary>
        bool IDependentComponent.ShouldBePresentInCycleDescriptions => true;

        public CircularReferenceBehavior CyclicBehavior { get; }

        public virtual bool UseAddRowsAutoMatch => false;

        string IDependentComponent.DisplayName => DisplayName;

        public abstract string DisplayName { get; }

        /// <summary>
        /// False only in InDb mode. CreateWithNewImportMode checks this before replaying
        /// transformations, so switching to InDb leaves them off the new input.
        /// </summary>
        public bool SupportsTransformations => CurrentImportMode != ImportMode.InDb;
        /// <summary>
        /// Depends on the capability flags, not on the current mode. An input currently in InDb
        /// mode that also has the Import flag still counts as combinable.
        /// </summary>
        public bool CanBeCombined => supportedImportCapabilities.HasFlag(SupportedImportCapabilities.Import) ||
                                     supportedImportCapabilities.HasFlag(SupportedImportCapabilities.OnDemand);

        /// <summary>
        /// Table always comes first. Rows and Columns follow only when CanBeCombined is true, and
        /// they ignore SupportedRecommendations. The five remaining types are added in a fixed
        /// order, each only if SupportedRecommendations contains it. Example: InDb-only
        /// capabilities with SupportedRecommendations {Replace, DocumentProperty} gives [Table,
        /// Replace, DocumentProperty].
        /// </summary>
        public List<AddDataOutputType> GetSortedAvailableOutputTypes()
        {
            var outputs = new List<AddDataOutputType> { AddDataOutputType.Table };
            if (CanBeCombined)
            {
                outputs.Add(AddDataOutputType.Rows);
                outputs.Add(AddDataOutputType.Columns);
            }

            if (SupportedRecommendations.Contains(AddDataOutputType.CalculatedColumns))
            {
                outputs.Add(AddDataOutputType.CalculatedColumns);
            }

            if (SupportedRecommendations.Contains(AddDataOutputType.Replace))
            {
                outputs.Add(AddDataOutputType.Replace);
            }

            if (SupportedRecommendations.Contains(AddDataOutputType.DocumentProperty))
            {
                outputs.Add(AddDataOutputType.DocumentProperty);
            }

            if (SupportedRecommendations.Contains(AddDataOutputType.DataTableProperty))
            {
                outputs.Add(AddDataOutputType.DataTableProperty);
            }

            if (SupportedRecommendations.Contains(AddDataOutputType.DataColumnProperty))
            {
                outputs.Add(AddDataOutputType.DataColumnProperty);
            }

            return outputs;
        }

        /// <summary>
        /// Throws if the mode is not available for the destination, or if it equals the current
        /// mode and isRestart is false. Example: from Import to Import, isRestart false throws,
        /// while isRestart true goes on to rebuild the input in the same mode.
        /// </summary>
        public AddDataInput CreateWithNewImportMode(
            ImportMode newImportMode,
            DataDestination dataDestination,
            bool isRestart)
        {
            if (!GetAvailableImportModes(dataDestination).Contains(newImportMode) || (newImportMode == CurrentImportMode && !isRestart))
            {
                throw ExceptionHelper.InvalidOperation("Attempt to switch {0} from {1} to {2}", this, CurrentImportMode, newImportMode);
            }

            // The subclass builds the new instance. The stored exception callback is then copied
            // so that loading failures on the new input reach the same handler.
            var newInput = CreateWithNewImportModeCore(newImportMode, isRestart);
            if (onExceptionCallback != null)
            {
                newInput.SetDataLoadingExceptionCallback(onExceptionCallback);
            }

            // The transformations come from this input's loading view, so the new input inherits
            // whatever shaping was applied to the old one.
            var loadingViewTransformations = GetLoadingView().GetTransformations();

            // The transformations are replayed only when the target mode supports them and there
            // is at least one. Otherwise the new input keeps the loading view its subclass built.
            if (newInput.SupportsTransformations && loadingViewTransformations.Any())
            {
                // Use a context that always uses the snapshot. This is because the input may contain globals and variables
                // from the snapshot. Ideally we should avoid looking at the document from within the input object but this
                // code is used before we can enforce that.
                var context = new SnapshotSafeImportContext(this.DataManager);
                var loadingView = newInput.GetLoadingView();

                // Each transformation is cloned and layered on top of the view produced by the
                // previous step, in the original order. The old input's transformation objects are
                // therefore never attached to the new view.
                foreach (var transformation in loadingViewTransformations)
                {
                    loadingView = transformation.Transformation.Clone().CreateLoadingView(
                        loadingView,
                        context
                    );
                }

                // Replaces the loading view that the new input built for itself with the fully
                // transformed one.
                newInput.SetLoadingView(loadingView);
            }

            return newInput;
        }

        /// <summary>
        /// Stores the callback and attaches it right away to the current loading view. Inputs
        /// created later by a mode switch receive it too.
        /// </summary>
        public void SetDataLoadingExceptionCallback(Action<AddDataInput> onExceptionCallback)
        {
            this.onExceptionCallback = onExceptionCallback;
            UpdateLoadingViewExceptionCallback();
        }

        /// <summary>
        /// The field is read once into a local, and the lambda passes this input, so the handler
        /// learns which input failed. When no callback is stored, the loading view is left
        /// untouched.
        /// </summary>
        protected void UpdateLoadingViewExceptionCallback()
        {
            var callback = onExceptionCallback;
            if (callback != null)
            {
                GetLoadingView().SetDataLoadingExceptionCallback(() => callback(this));
            }
        }

        /// <summary>
        /// Called only after CreateWithNewImportMode has checked that the mode is available and is
        /// either a change or a restart.
        /// </summary>
        protected abstract AddDataInput CreateWithNewImportModeCore(ImportMode newImportMode, bool isRestart);

        // DataRecommendationsDialog deals with this case, but the DF pane does not so we need a way to explictly specify this situation
        public AddDataInput CreateSuitableImportedInputFromInDb()
        {
            // Only valid while in InDb mode. Import is preferred when its flag is set; otherwise
            // OnDemand is requested without checking its flag, so CreateWithNewImportMode throws
            // if OnDemand is not supported either. AddData is used as the destination so that
            // neither mode is filtered out.
            if (CurrentImportMode != ImportMode.InDb)
            {
                throw new InvalidOperationException("Expected to switch from in-db");
            }
            if (supportedImportCapabilities.HasFlag(SupportedImportCapabilities.Import))
            {
                return CreateWithNewImportMode(ImportMode.Import, DataDestination.AddData, false);
            }
            return CreateWithNewImportMode(ImportMode.OnDemand, DataDestination.AddData, false);
        }

        /// <summary>
        /// The base never supplies a fixed recommendation: it returns false with a null result
        /// unless a subclass overrides it.
        /// </summary>
        internal virtual bool TryCreateFixedRecommendation(
            [NotNull] UniqueNameGenerator documentPropertyUniqueNameGenerator,
            [NotNull] Dictionary<AddDataOutputType, int> allowedTypesToMinConfidence,
            out MutableAddDataOutputConfiguration result)
        {
            result = null;
            return false;
        }

        /// <summary>
        /// By default there are no external capabilities: returns false with null.
        /// </summary>
        public virtual bool TryGetExternalCapabilities(out DataAdapterCapabilities capabilities)
        {
            capabilities = null;
            return false;
        }

        /// <summary>
        /// By default there is no warning: returns false with null.
        /// </summary>
        public virtual bool TryGetOnDemandWarning(out string warning)
        {
            warning = null;
            return false;
        }

        /// <summary>
        /// When there is no loading view, returns false with a null exception instead of calling
        /// into it.
        /// </summary>
        public bool TryGetDataLoadingException(out Exception exception)
        {
            var loadingView = GetLoadingView();
            if (loadingView == null)
            {
                exception = null;
                return false;
            }

            return loadingView.TryGetDataLoadingException(out exception);
        }

        public virtual string Description => null;

        /// <summary>
        /// Throws unless overridden, so only subclasses that implement it may be asked for these
        /// parameters.
        /// </summary>
        public virtual IList<InputParameter> GetDataFunctionInputParametersWithSelections()
        {
            throw new InvalidOperationException($"Unexpected call to {nameof(GetDataFunctionInputParametersWithSelections)}.");
        }

        /// <summary>
        /// The notifier is created before the Core call and reported after it, so it covers the
        /// load performed in between. An exception from the Core call skips the Report step.
        /// </summary>
        public DataTable AddDataTable(
            CxxViewResult inputView,
            DataManager dataManager,
            string tableName,
            bool autoCreateFilters, DataFunctionContextProvider dataFunctionContextProvider)
        {
            var dataLoadReport = new DataLoadReportNotifier(dataManager);
            var result = AddDataTableCore(inputView, dataManager, tableName, autoCreateFilters, dataFunctionContextProvider);
            dataLoadReport.Report();
            return result;
        }

        /// <summary>
        /// The table is created inside the attach callback, so result stays null unless
        /// CreateProducer invokes that callback before returning.
        /// </summary>
        protected virtual DataTable AddDataTableCore(
            CxxViewResult inputView,
            DataManager dataManager,
            string tableName,
            bool autoCreateFilters, DataFunctionContextProvider dataFunctionContextProvider)
        {
            DataTable result = null;
            // The producer is attached under the DataManager node, and dataManager.Tables.Add
            // registers it as a new table named tableName.
            CreateProducer(
                dataManager, 
                inputView,
                (p, _) => result = dataManager.Tables.Add(tableName, p, autoCreateFilters, true),
                dataFunctionContextProvider
            );
            return result;
        }

        /// <summary>
        /// The DataManager and DataTable are both found as ancestors of the target producer's
        /// context, and the Core call runs inside the table's EnsureNoForcedPrompting.
        /// </summary>
        public DataColumnProducer AddRows(
            DataColumnProducer target,
            CxxViewResult inputView,
            CxxViewResult addRowsView,
            AddRowsSettings settings, 
            DataFunctionContextProvider dataFunctionContextProvider)
        {
            DataColumnProducer result = null;
            var dataLoadReport = new DataLoadReportNotifier(target.Context.GetAncestor<DataManager>());
            var table = target.Context.GetAncestor<DataTable>();

            table.EnsureNoForcedPrompting(() =>
            {
                result = AddRowsCore(
                    table,
                    target,
                    inputView,
                    settings,
                    dataFunctionContextProvider,
                    inputResult =>
                    {
                        // This ResultViewGetter works out the view that the appended result will
                        // have. It runs AddRowsImplementation in Properties mode over the target's
                        // current view and the new input's view, with no row or value limit
                        // (int.MaxValue) and a throwaway PartialDataLoadReport.
                        var oldView = target.GetViewResult();
                        var inputCxxView = inputResult.GetView();

                        AddRowsImplementation.CalculateResult(
                            settings,
                            oldView,
                            inputCxxView,
                            new PartialDataLoadReport(),
                            Session,
                            GlobalMethodRegistry,
                            target.Context.GetService<DataPropertyRegistry>(),
                            false,
                            AddRowsImplementation.CalculationMode.Properties,
                            out _,
                            out _,
                            out var newProperties,
                            int.MaxValue,
                            int.MaxValue
                        );

                        // newProperties is a pair: First holds the result-level properties and
                        // Second holds the column properties, which are applied onto addRowsView's
                        // view.
                        var newResultProperties = newProperties.First;
                        var newColumnProperties = newProperties.Second;

                        // No join mapping column or origin is passed for appended rows, unlike
                        // AddColumns.
                        return new CxxViewResult(
                            addRowsView.View.WithNewProperties(newColumnProperties),
                            newResultProperties,
                            Session,
                            globalMethodRegistry,
                            false,
                            null,
                            null);
                    }
                );
            });
            dataLoadReport.Report();

            return result;
        }

        /// <summary>
        /// Inside the attach callback, the computed result view is cloned and stored in the data
        /// pool. Its key is passed to table.AddRows, and the producer that AddRows added becomes
        /// the result, which stays null if the callback never runs.
        /// </summary>
        protected virtual DataColumnProducer AddRowsCore(
            DataTable table,
            DataColumnProducer target,
            CxxViewResult inputView,
            AddRowsSettings settings,
            DataFunctionContextProvider dataFunctionContextProvider,
            ResultViewGetter getResultView)
        {
            DataColumnProducer result = null;
            CreateProducer(
                table,
                inputView,
                (p, inputResult) =>
                    result = table.AddRows(target, p, settings, true, AddViewToDataPool(getResultView(inputResult).CloneUnderlyingView()))
                        .AddedProducer,
                dataFunctionContextProvider
            );
            return result;
        }

        /// <summary>
        /// Mirrors AddRows: it uses the same ancestor lookups, EnsureNoForcedPrompting and notifier
        /// wrapping.
        /// </summary>
        public DataColumnProducer AddColumns(
            DataColumnProducer target,
            CxxViewResult inputView,
            CxxViewResult addColumnsView,
            AddColumnsSettings settings,
            DataFunctionContextProvider dataFunctionContextProvider)
        {
            DataColumnProducer result = null;
            var dataLoadReport = new DataLoadReportNotifier(target.Context.GetAncestor<DataManager>());
            var table = target.Context.GetAncestor<DataTable>();
            table.EnsureNoForcedPrompting(() =>
            {
                result = AddColumnsCore(
                    table,
                    target,
                    inputView,
                    settings,
                    dataFunctionContextProvider,
                    inputResult =>
                    {
                        var oldView = target.GetViewResult();
                        var inputCxxView = inputResult.GetView();

                        // Calculates only properties (Properties mode) with no limits. The false
                        // argument after the mode is a setting specific to adding columns that
                        // AddRows does not pass.
                        AddColumnsImplementation.CalculateResult(
                            settings,
                            oldView,
                            inputCxxView,
                            new PartialDataLoadReport(),
                            Session,
                            GlobalMethodRegistry,
                            target.Context.GetService<DataPropertyRegistry>(),
                            false,
                            AddColumnsImplementation.CalculationMode.Properties,
                            false,
                            out _,
                            out var newProperties,
                            int.MaxValue,
                            int.MaxValue
                        );

                        // Unlike rows, the join mapping column id and origin from addColumnsView
                        // carry over into the result view, so the join the caller set up is kept.
                        return new CxxViewResult(
                            addColumnsView.View.WithNewProperties(newProperties.ColumnProperties),
                            newProperties.ResultProperties,
                            Session,
                            globalMethodRegistry,
                            false,
                            addColumnsView.JoinMappingColumnId,
                            addColumnsView.JoinMappingOrigin);
                    }
                );
            });
            dataLoadReport.Report();

            return result;
        }

        /// <summary>
        /// The same flow as AddRowsCore, but through table.AddColumns. The result view stored in
        /// the data pool is the one computed with the join mapping.
        /// </summary>
        protected virtual DataColumnProducer AddColumnsCore(
            DataTable table,
            DataColumnProducer target,
            CxxViewResult inputView,
            AddColumnsSettings settings,
            DataFunctionContextProvider dataFunctionContextProvider,
            ResultViewGetter getResultView)
        {
            DataColumnProducer result = null;
            CreateProducer(
                table, 
                inputView,
                (p, inputResult) =>
                    result = table.AddColumns(target, p, settings, true, AddViewToDataPool(getResultView(inputResult).CloneUnderlyingView()))
                        .AddedProducer,
                dataFunctionContextProvider
            );
            return result;
        }

        /// <summary>
        /// Returns nothing. The target table's data is replaced in place inside
        /// EnsureNoForcedPrompting and then reported.
        /// </summary>
        public void ReplaceTable(
            DataTable target,
            CxxViewResult inputView,
            DataFunctionContextProvider dataFunctionContextProvider)
        {
            var dataLoadReport = new DataLoadReportNotifier(target.Context.GetAncestor<DataManager>());

            target.EnsureNoForcedPrompting(() =>
            {
                ReplaceTableCore(target, inputView, dataFunctionContextProvider);
            });
            dataLoadReport.Report();
        }

        protected virtual void ReplaceTableCore(
            DataTable target,
            CxxViewResult inputView,
            DataFunctionContextProvider dataFunctionContextProvider)
        {
            // The producer is attached under the target table itself, and ReplaceData swaps the
            // table's data for the new producer.
            CreateProducer(
                target,
                inputView, 
                (p, _) => target.ReplaceData(p, true),
                dataFunctionContextProvider
            );
        }

        /// <summary>
        /// Returns the producer that took the place of operationToReplace's producer, or null if
        /// CreateProducer never called back.
        /// </summary>
        public DataColumnProducer ReplaceDataSource(
            DataTable target,
            DataOperation operationToReplace,
            CxxViewResult inputView,
            DataFunctionContextProvider dataFunctionContextProvider)
        {
            DataColumnProducer newDataSource = null;
            var dataLoadReport = new DataLoadReportNotifier(target.Context.GetAncestor<DataManager>());

            target.EnsureNoForcedPrompting(() =>
            {
                newDataSource = ReplaceDataSourceCore(target, operationToReplace, inputView, dataFunctionContextProvider);
            });
            dataLoadReport.Report();

            return newDataSource;
        }

        protected virtual DataColumnProducer ReplaceDataSourceCore(
            DataTable target,
            DataOperation operationToReplace,
            CxxViewResult inputView,
            DataFunctionContextProvider dataFunctionContextProvider)
        {
            DataColumnProducer newDataSource = null;
            CreateProducer(
                target,
                inputView,
                (p, _) =>
                {
                    // The new producer is recorded before the swap so that the caller gets it
                    // back. ReplaceSourceProducer then puts it in place of the operation's
                    // existing producer.
                    newDataSource = p;
                    target.ReplaceSourceProducer(operationToReplace.Producer, p, true);
                },
                dataFunctionContextProvider
            );
            return newDataSource;
        }

        /// <summary>
        /// Like the other property outputs, the base Core throws InvalidOperationException, so this
        /// works only on subclasses that override SetDocumentPropertyCore.
        /// </summary>
        public void SetDocumentProperty(DataManager dataManager, string propertyName, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
        {
            var dataLoadReport = new DataLoadReportNotifier(dataManager);
            SetDocumentPropertyCore(propertyName, view, dataFunctionContextProvider);
            dataLoadReport.Report();
        }

        protected virtual void SetDocumentPropertyCore(string propertyName, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
        {
            throw new InvalidOperationException("Document property output only allowed for data functions");
        }

        /// <summary>
        /// Wrapped by the notifier like the other outputs. The base Core throws, so it needs a
        /// subclass override.
        /// </summary>
        public void SetDataTableProperty(DataManager dataManager, string propertyName, DataTable dataTable, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
        {
            var dataLoadReport = new DataLoadReportNotifier(dataManager);
            SetDataTablePropertyCore(propertyName, dataTable, view, dataFunctionContextProvider);
            dataLoadReport.Report();
        }

        protected virtual void SetDataTablePropertyCore(string propertyName, DataTable dataTable, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
        {
            throw new InvalidOperationException("DataTable property output only allowed for data functions");
        }

        /// <summary>
        /// Wrapped by the notifier like the other outputs. The base Core throws, so it needs a
        /// subclass override.
        /// </summary>
        public void SetDataColumnProperty(DataManager dataManager, string propertyName, DataColumn dataColumn, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
        {
            var dataLoadReport = new DataLoadReportNotifier(dataManager);
            SetDataColumnPropertyCore(propertyName, dataColumn, view, dataFunctionContextProvider);
            dataLoadReport.Report();
        }

        protected virtual void SetDataColumnPropertyCore(string propertyName, DataColumn dataColumn, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
        {
            throw new InvalidOperationException("DataColumn property output only allowed for data functions");
        }


        /// <summary>
        /// Returns the column produced by the Core. The base implementation throws, so only
        /// overriding subclasses return a column.
        /// </summary>
        public DataColumn AddCalculatedColumns(DataManager dataManager, DataTable dataTable, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
        {
            var dataLoadReport = new DataLoadReportNotifier(dataManager);
            var result = AddCalculatedColumnsCore(dataTable, view, dataFunctionContextProvider);
            dataLoadReport.Report();
            return result;
        }

        protected virtual DataColumn AddCalculatedColumnsCore(DataTable dataTable, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
        {
            throw new InvalidOperationException("Calculated columns output only allowed for data functions");
        }

        /// <summary>
        /// Reports around UpdateDataCore, which throws unless a subclass overrides it.
        /// </summary>
        public void UpdateData(DataManager dataManager, CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
        {
            var dataLoadReport = new DataLoadReportNotifier(dataManager);
            UpdateDataCore(view, dataFunctionContextProvider);
            dataLoadReport.Report();
        }

        protected virtual void UpdateDataCore(CxxViewResult view, DataFunctionContextProvider dataFunctionContextProvider)
        {
            throw new InvalidOperationException("Updating data only allowed for data functions");
        }

        /// <summary>
        /// Throws NotSupportedException unless overridden. onFinished is never assigned here.
        /// </summary>
        public virtual bool EditOnDemandSettings(AddDataController addDataController, out Action<bool> onFinished)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No-op by default. Subclasses may override it.
        /// </summary>
        public virtual void RemoveUnused()
        {
        }
        
        /// <summary>
        /// Throws by default, so it may only be called on subclasses that override it.
        /// </summary>
        public virtual string GetHashOfTrustable()
        {
            throw new InvalidOperationException("Attempt to get hash of non trustable item.");
        }

        /// <summary>
        /// By default there is no message: returns false with null.
        /// </summary>
        public virtual bool TryGetInfoMessage(out string message)
        {
            message = null;
            return false;
        }

        /// <summary>
        /// Runs DisposeCore through Dispose(true) and then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public abstract bool TryGetSuggestedPropertyName(out string name);

        public abstract LoadingView GetLoadingView();

        public abstract void SetLoadingView(LoadingView view);

        /// <summary>
        /// Contract for subclasses: build a producer for viewResult under attachedNode and pass it,
        /// with its ProducerReadyResult, to attachProducer. Every Core method here reads its result
        /// from variables that this callback sets.
        /// </summary>
        protected abstract void CreateProducer(
            DocumentNode attachedNode,
            CxxViewResult viewResult,
            Action<DataColumnProducer, ProducerReadyResult> attachProducer, DataFunctionContextProvider dataFunctionContextProvider);

        protected abstract void DisposeCore();

        /// <summary>
        /// DisposeCore runs only when disposing is true, and this class calls it only with true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeCore();
            }
        }

        /// <summary>
        /// Stores its arguments without copying them. Robustness.Validate with the message
        /// "Unsupported import" checks first that the chosen import mode has its capability flag
        /// set.
        /// </summary>
        protected AddDataInput(
            string suggestedTableName,
            HashSet<AddDataOutputType> supportedRecommendations,
            SupportedImportCapabilities supportedImportCapabilities,
            ImportMode importMode,
            DataManager dataManager,
            CxxSession session,
            GlobalMethodRegistry globalMethodRegistry,
            CircularReferenceBehavior circularReferenceBehavior)
        {
            // ImportModeToImportCapability throws EnumNotImplementedException for a value outside
            // the three declared modes, even before the flag check.
            Robustness.Validate(supportedImportCapabilities.HasFlag(ImportModeToImportCapability(importMode)),
                "Unsupported import");
            SuggestedTableName = suggestedTableName;
            SupportedRecommendations = supportedRecommendations;
            this.supportedImportCapabilities = supportedImportCapabilities;
            CurrentImportMode = importMode;
            this.dataManager = dataManager;
            this.session = session;
            this.globalMethodRegistry = globalMethodRegistry;
            CyclicBehavior = circularReferenceBehavior;
        }

        public string SuggestedTableName { get; }
        public HashSet<AddDataOutputType> SupportedRecommendations { get; }

        /// <summary>
        /// Protected read-only accessors give subclasses the values captured at construction.
        /// </summary>
        protected SupportedImportCapabilities SupportedImportCapabilities => supportedImportCapabilities;

        protected DataManager DataManager => dataManager;

        protected CxxSession Session => session;

        protected GlobalMethodRegistry GlobalMethodRegistry => globalMethodRegistry;

        /// <summary>
        /// Converts a mode to its single matching capability flag, which HasFlag then tests against
        /// the stored flags.
        /// </summary>
        private static SupportedImportCapabilities ImportModeToImportCapability(ImportMode mode)
        {
            return mode switch
            {
                ImportMode.Import => SupportedImportCapabilities.Import,
                ImportMode.OnDemand => SupportedImportCapabilities.OnDemand,
                ImportMode.InDb => SupportedImportCapabilities.InDb,
                _ => throw new EnumNotImplementedException<ImportMode>(mode),
            };
        }

        /// <summary>
        /// Wraps the view in a DataItem with a new UniqueProducerContext and pairs it with a fresh
        /// Guid string as the ProducerItem key. Every call therefore registers a separate pool
        /// entry, and the returned key is what table.AddRows and table.AddColumns receive.
        /// </summary>
        protected string AddViewToDataPool(CxxViewResult view)
        {
            var key = Guid.NewGuid().ToString();
            var dataKey = new DataItem(view, new UniqueProducerContext());
            var producerKey = new ProducerItem(key, dataKey);
            // Uses the DataManager captured at construction and restores the item into its
            // writable data section.
            dataManager.GetService<DataPool>().RestoreProducerItem(producerKey, dataManager.WritableDataSectionKey);

            return key;
        }
    }
}
