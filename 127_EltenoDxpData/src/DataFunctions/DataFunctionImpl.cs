/*
 * Keeps a data function in the document (its definition, input and output mappings, update
 * behavior and the context of its last applied run) and runs it off the application thread.
 * Execute, the automatic worker-model handler and ExecuteSynchronously all drive a
 * DataFunctionWorkItemState. Its Execute builds a DataFunctionContext and stops when that equals
 * the stored one. Otherwise it reads a cached result, or it builds an invocation from the inputs,
 * runs it through the executor service and turns each output reader into a view. Result handlers
 * then run on the application thread: UpdateDocument stores the new context and pushes each view
 * into its output, and failures become notifications. NeedsRefresh is recomputed the same way, by
 * comparing a freshly built context with the stored one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.DataFunctions {
    // Document node for one data function. When persisting to versions below 44.0, GetObjectData
    // still writes four empty per-aspect contexts under the field names listed here, so older
    // readers find the fields they expect.
    [Serializable]
    [PersistenceVersion(44, 0)]
    [PersistenceCompatibilityFieldRemoved(44, 0, "DefinitionContext", typeof(DataFunctionContext))]
    [PersistenceCompatibilityFieldRemoved(44, 0, "TransformationsContext", typeof(DataFunctionContext))]
    [PersistenceCompatibilityFieldRemoved(44, 0, "SelectionContext", typeof(DataFunctionContext))]
    [PersistenceCompatibilityFieldRemoved(44, 0, "ValueContext", typeof(DataFunctionContext))]
#pragma warning disable CS0618 // Type or member is obsolete
    internal class DataFunctionImpl : DocumentNode, IManagedScript, IExternalColumnProducerUpdater, IDependentComponent, IDocumentNodeState {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DataFunctionImpl));

        /// <summary>
        /// Runtime-only cache from a run's full context to the views it produced. CacheComputer_
        /// creates it empty and CacheTrigger_ never fires, so the same cache instance lives for as
        /// long as the node does. It is filled by ExecuteFunction and
        /// UpdateContextAndAddToCacheIfApplicable, and only when the definition allows caching.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ImmutableObjectCache<DataFunctionContext, DataFunctionCacheEntry>> cache;

        /// <summary>
        /// Context of the last run whose results were applied. It starts as a
        /// UniqueProducerContext, is replaced by UpdateContext after each applied run and by
        /// ClearContext, and is left out of the node state through IncludePropertyInState.
        /// </summary>
        private readonly UndoableProperty<ColumnProducerContext> context;

        private readonly UndoableProperty<DataFunctionDefinition> functionDefinition;

        /// <summary>
        /// Input mappings keyed by parameter. Any change in them raises AnyInputChanged, which
        /// feeds the NeedsRefresh, settings and worker-model triggers.
        /// </summary>
        private readonly DataFunctionInputCollectionImpl inputs;

        /// <summary>
        /// Runtime-only flag computed by NeedsRefreshComputer_ whenever NeedsRefreshTrigger_ fires.
        /// It is published to listeners through the NeedsRefresh event relay.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> needsRefresh;

        /// <summary>
        /// Output mappings keyed by parameter or producer. Their transformations and selection
        /// sources take part in the transformation context and in the triggers.
        /// </summary>
        private readonly DataFunctionOutputCollectionImpl outputs;

        /// <summary>
        /// Defaults to Manual in the constructor. Automatic makes WorkerModelChangedHandler_ start
        /// a job whenever the worker-model trigger fires.
        /// </summary>
        private readonly UndoableProperty<DataFunctionUpdateBehavior> updateBehavior;

        private readonly UndoableProperty<Boolean> visible;

        /// <summary>
        /// Free-form key/value settings. BuildFunctionInvocation copies them into every invocation.
        /// </summary>
        private readonly UndoableProperty<ImmutableDictionary<string, string>> additionalSettings;

        /// <summary>
        /// Creates a node for a new function. Inputs and outputs start empty, update behavior is
        /// Manual, Visible is true and the stored context is a fresh UniqueProducerContext.
        /// </summary>
        public DataFunctionImpl(DataFunctionDefinition functionDefinition) {
            Robustness.ValidateArgumentNotNull("functionDefinition", functionDefinition);

            if (log.IsDebugEnabled) {
                log.DebugFormat("Creating DataFunction with definition '{0}'.", functionDefinition);
            }

            CreateProperty(PropertyNames.FunctionDefinition, out this.functionDefinition, functionDefinition);

            CreateReadOnlyProperty(PrivatePropertyNames.Inputs, new DataFunctionInputCollectionImpl(), out inputs);

            CreateReadOnlyProperty(
                PrivatePropertyNames.Outputs, new DataFunctionOutputCollectionImpl(), out outputs);

            CreateProperty(PropertyNames.UpdateBehavior, out updateBehavior, DataFunctionUpdateBehavior.Manual);

            CreateProperty(PropertyNames.Context, out this.context, (ColumnProducerContext)new UniqueProducerContext());

            CreateProperty(PropertyNames.Visible, out visible, true);

            CreateProperty(
                PropertyNames.AdditionalSettings, out additionalSettings, new ImmutableDictionary<string, string>());

            // Runtime properties are not serialized, so both constructors must create them last,
            // after the properties their triggers read.
            InitializeRuntimeProperties(out needsRefresh, out cache);
        }

        /// <summary>
        /// Deserialization constructor. It reads the same properties that GetObjectData writes, and
        /// in the same order. Visible and AdditionalSettings exist only from persisted version
        /// 14.0, so older documents get the constructor defaults (true and an empty dictionary).
        /// </summary>
        protected DataFunctionImpl(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            DeserializeProperty(info, context, PropertyNames.FunctionDefinition, out functionDefinition);

            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Inputs, out inputs);

            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Outputs, out outputs);

            DeserializeProperty(info, context, PropertyNames.UpdateBehavior, out updateBehavior);

            DeserializeProperty(info, context, PropertyNames.Context, out this.context);

            if (GetPersistedVersion(info, context, typeof(DataFunctionImpl)).IsLessThan(14, 0)) {
                CreateProperty(PropertyNames.Visible, out visible, true);
                CreateProperty(
                    PropertyNames.AdditionalSettings, out additionalSettings, new ImmutableDictionary<string, string>());
            } else {
                DeserializeProperty(info, context, PropertyNames.Visible, out visible);
                DeserializeProperty(info, context, PropertyNames.AdditionalSettings, out additionalSettings);
            }

            InitializeRuntimeProperties(out needsRefresh, out cache);
        }

        public DataFunctionDefinition FunctionDefinition => functionDefinition.Value;

        public virtual DataPoolReferenceType DataPoolReferenceType => DataPoolReferenceType.DataFunction;

        public Boolean Visible {
            get => visible.Value;
            set => visible.Value = value;
        }

        public ImmutableDictionary<string, string> AdditionalSettings {
            get => additionalSettings.Value;
            set => additionalSettings.Value = value;
        }

        public bool NeedsRefresh => needsRefresh.Value;

        public DataFunctionUpdateBehavior UpdateBehavior {
            get => updateBehavior.Value;
            // Goes through SetUpdateBehavior with autoExecute set to true, so switching to
            // Automatic through this setter also starts a run. SetUpdateBehaviorWithoutExecution
            // avoids that run.
            set => SetUpdateBehavior(value, true);
        }

        ColumnProducerContext IExternalColumnProducerUpdater.Context => context.Value;

        bool IExternalColumnProducerUpdater.IsEditable => IsEditable;

        /// <summary>
        /// Only manually updated functions can be refreshed on demand. Automatic ones are run by
        /// WorkerModelChangedHandler_ instead.
        /// </summary>
        bool IExternalColumnProducerUpdater.IsRefreshableByNeed =>
            UpdateBehavior == DataFunctionUpdateBehavior.Manual;

        bool IExternalColumnProducerUpdater.NeedsRefresh => NeedsRefresh;

        bool IExternalColumnProducerUpdater.IsValid => true;

        bool IExternalColumnProducerUpdater.RemoveOutputWhenUpdaterIsRemoved => false;

        bool IExternalColumnProducerUpdater.HasImmutableTransformations => true;

        bool IExternalColumnProducerUpdater.CanUpdate => true;

        /// <summary>
        /// When the producer's columns change, the consuming table renames and reorders its columns
        /// to match, as the combined flags ask.
        /// </summary>
        ColumnsChangedBehavior IExternalColumnProducerUpdater.ColumnsChangedBehavior =>
            ColumnsChangedBehavior.RenameColumnsToMatchProducer |
            ColumnsChangedBehavior.ReorderColumnsToMatchProducer;

        bool IDependentComponent.ShouldBePresentInCycleDescriptions => true;

        string IDependentComponent.DisplayName => DependentComponentDisplayName;

        /// <summary>
        /// True when the executor service's name handling for this definition's service type is
        /// EscapeNonAlphanumericCharacters. The value is passed both to input reading and to the
        /// invocation builder, so column names are handled the same way in both directions.
        /// </summary>
        internal bool MangleColumnNames =>
            Context.GetService<DataFunctionExecutorService>().GetNameHandlingSettings(
                FunctionDefinition.ServiceType) ==
                DataFunctionNameHandling.EscapeNonAlphanumericCharacters;

        private ImmutableObjectCache<DataFunctionContext, DataFunctionCacheEntry> Cache =>
            cache.Value;

        private ColumnProducerContext DataFunctionContext => context.Value;

        /// <summary>
        /// Looked up from DataFunctionManager on each access. The dispatcher itself is created per
        /// function by CreateWorkDispatcher.
        /// </summary>
        private WorkDispatcher<DataFunctionWorkItem> WorkDispatcher =>
            Context.GetService<DataFunctionManager>().GetWorkDispatcher(this);

        internal DataFunctionInputCollectionImpl InputsImpl => inputs;

        internal DataFunctionOutputCollectionImpl OutputsImpl => outputs;

        /// <summary>
        /// Returns a new list holding the transformations of the output bound to the given
        /// producer. A producer that is no longer one of this function's outputs gets an empty list
        /// rather than an error.
        /// </summary>
        ImmutableList<DataTransformation> IExternalColumnProducerUpdater.GetImmutableTransformations(
            ExternalColumnProducer outputProducer) {
            if (OutputsImpl.TryGetValue(outputProducer, out var output)) {
                return new ImmutableList<DataTransformation>(output.Transformations);
            }

            return new ImmutableList<DataTransformation>(Array.Empty<DataTransformation>());
        }

        /// <summary>
        /// Returns the output's own notification dictionary. A producer that is not one of the
        /// outputs gets a new empty dictionary, so writes to it go nowhere.
        /// </summary>
        IDictionary<Guid, DataExecutionInfo> IExternalColumnProducerUpdater.GetTransformationNotifications(
            ExternalColumnProducer outputProducer) {
            if (OutputsImpl.TryGetValue(outputProducer, out var output)) {
                return output.TransformationNotifications;
            }

            return new Dictionary<Guid, DataExecutionInfo>();
        }

        /// <summary>
        /// Unlike the two getters above, a producer that is not one of the outputs is an error
        /// here, because there is no output to receive the transformations.
        /// </summary>
        void IExternalColumnProducerUpdater.ReplaceTransformations(
            ExternalColumnProducer outputProducer,
            IEnumerable<DataTransformation> transformations,
            bool copyNotifications) {
            if (!OutputsImpl.TryGetValue(outputProducer, out var output)) {
                throw new InvalidOperationException("Output reference was lost, cannot replace.");
            }

            output.ReplaceTransformations(transformations, copyNotifications);
        }

        public void AddAdditionalApprovalForCurrentUser() => AddOrRemoveAdditionalApprovalForCurrentUser(true);

        public void RemoveAdditionalApprovalForCurrentUser() => AddOrRemoveAdditionalApprovalForCurrentUser(false);

        /// <summary>
        /// Changes the definition only when the current user's approval would actually change.
        /// Repeated add or remove calls are therefore no-ops and leave no extra entries in the undo
        /// history. Each real change swaps in a new immutable definition through
        /// SetFunctionDefinition.
        /// </summary>
        internal void AddOrRemoveAdditionalApprovalForCurrentUser(bool add) {
            if (add && !FunctionDefinition.IsApprovedByCurrentUser()) {
                SetFunctionDefinition(FunctionDefinition.CreateWithAdditionalApprovalForCurrentUser());
            } else if (!add && FunctionDefinition.IsApprovedByCurrentUser()) {
                SetFunctionDefinition(FunctionDefinition.CreateWithRevokedApprovalForCurrentUser());
            }
        }

        #region IManagedScript Members

        string IManagedScript.DisplayName => FunctionDefinition.DisplayName;

        public string Description => FunctionDefinition.Description;

        public TypeIdentifier ServiceType => FunctionDefinition.ServiceType;

        /// <summary>
        /// Empty when the definition holds no script, so callers never see null.
        /// </summary>
        public string ScriptCode => FunctionDefinition.TryGetScript(out var script) ? script : String.Empty;

        public ScriptTrustApproval TrustApproval => FunctionDefinition.TrustApproval;

        /// <summary>
        /// The function node itself is the only location reported for the script.
        /// </summary>
        public IEnumerable<DocumentNode> GetLocations() {
            yield return this;
        }

        public IApprovedScriptTrustIdentity Identity => FunctionDefinition;

        #endregion

        /// <summary>
        /// Null when the node is not under a DataFunction. Messages built from it then show an
        /// empty name, and GetOutputResults falls back to "DataFunction" when naming columns.
        /// </summary>
        internal virtual string Name => Context.GetAncestor<DataFunction>()?.Name;

        /// <summary>
        /// Maximum age applied to each cache entry that ExecuteFunction stores. Subclasses may
        /// override it.
        /// </summary>
        internal virtual TimeSpan MaxCacheTime => Settings.Default.DataCacheStorage_MaxAgeForObjects;

        protected virtual bool IsEditable => true;

        /// <summary>
        /// The message properties below are virtual so that subclasses can substitute their own
        /// wording. The static handlers read them from the live function or from the state, never
        /// from a fixed type.
        /// </summary>
        protected virtual string DependentComponentDisplayName =>
            Localization.Format(Resources.DependentComponentDisplayNameDataFunction, Name);

        internal virtual string FailedToExecuteMessage =>
            Resources.FailedToExecuteFunctionCall.Printf(Name);

        protected virtual string CyclicDependencyMessage => Resources.DataFunctionCyclicDependency;

        protected virtual string StreamingDependencyMessage => Resources.StreamingDataSwitchingToManualUpdateForDataFunction;

        protected virtual string SwitchingToManualUpdate =>
            Localization.Format(Resources.SwitchingToManualUpdateForDataFunction, Name);

        protected virtual string ProgressTitle =>
            Localization.Format(Resources.DataFunction_ExecutingDataFunctionProgress, Name);

        /// <summary>
        /// The cache is built once, empty, and never rebuilt, because its trigger is
        /// Trigger.NeverTrigger.
        /// </summary>
        private static readonly StatelessPropertyComputer<ImmutableObjectCache<DataFunctionContext, DataFunctionCacheEntry>> CacheComputer =
            CacheComputer_;

        private static readonly StatelessDependencyDeclarer CacheTrigger =
            CacheTrigger_;

        private static ImmutableObjectCache<DataFunctionContext, DataFunctionCacheEntry> CacheComputer_(DocumentNode node) {
            return new ImmutableObjectCache<DataFunctionContext, DataFunctionCacheEntry>(false);
        }

        private static Trigger CacheTrigger_(DocumentNode node) {
            return Trigger.NeverTrigger;
        }

        /// <summary>
        /// Runs after an invocation or a result handler has failed. The reset action runs first, so
        /// the outputs' refreshing flags are cleared even when the method returns early because the
        /// model is gone or there is no exception. Cancellation is never reported as an error. With
        /// throwOnException set, ImportException and CanceledException are rethrown as they are and
        /// anything else is wrapped: for example, an IOException becomes an ImportException("Failed
        /// to execute") whose inner exception is the IOException.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification="Legacy code that is needed for data functions")]
        private static void HandleExceptionDuringInvocation(
            DataFunctionWorkItemState workItemState,
            bool throwOnException,
            bool notifyException) {
            var exception = workItemState.Exception.Unwrap();
            // Peels off executor wrappers so that the notification and the rethrown exception show
            // the underlying cause.
            exception = DataFunctionImpl.UnwrapDataFunctionExecutorException(exception);

            if (workItemState.ResetAction != null) {
                workItemState.InvokeOnApplicationThreadButWaitIfModalOperation(
                    () => workItemState.ResetAction());
            }

            if (workItemState.Model == null) {
                return;
            }

            if (exception == null) {
                return;
            }

            var isCanceled = exception is CanceledException;

            if (!isCanceled) {
                if (notifyException) {
                    workItemState.Model.Context.GetService<NotificationService>()?.AddErrorNotification(
                        workItemState.FailedToExecuteMessage, exception);
                }
            }

            if (throwOnException) {
                throw (exception is ImportException) | isCanceled ? exception : new ImportException("Failed to execute", exception);
            }
        }

        /// <summary>
        /// Called on the application thread when building the inputs produced an invalid status. If
        /// the live function is gone or detached it only resets and logs. Otherwise it resets and
        /// raises a notification whose severity and user message come from the execution status.
        /// </summary>
        private static void HandleInvalidExecution(DataFunctionWorkItemState workItemState) {
            var model = workItemState.LiveModel;

            if (model == null || !model.IsAttached) {
                if (log.IsWarnEnabled) {
                    log.WarnFormat("Invalid execution with null live model '{0}'.", workItemState.ModelName);
                }

                workItemState.ResetAction?.Invoke();
                return;
            }

            if (log.IsDebugEnabled) {
                log.DebugFormat("Invalid execution of model '{0}' due to {1}.", workItemState.ModelName,
                    workItemState.ExecutionStatus.Message);
            }

            workItemState.ResetAction?.Invoke();

            var notificationService = workItemState.Model.Context.GetService<NotificationService>();

            notificationService?.AddNotification(workItemState.ExecutionStatus.Severity,
                workItemState.FailedToExecuteMessage,
                Localization.Format(Resources.CouldNotCalculateInputs, model.FunctionDefinition.DisplayName),
                workItemState.ExecutionStatus.UserMessage);
        }

        /// <summary>
        /// Default result handler pushed onto every work item by CreateWorkItem.
        /// </summary>
        private static readonly WorkItemHandler<DataFunctionWorkItem> ResultHandler = ResultHandler_;

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
        private static void ResultHandler_(DataFunctionWorkItem workItem) {
            try {
                var workItemState = workItem.State;
                var isCanceled = workItem.IsCanceled;

                HandleResults(workItem, workItemState, isCanceled, false, true);
            } finally {
                workItem.ReturnItem();
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification="Legacy code that is needed for data functions")]
        private static void HandleResults(
            DataFunctionWorkItem workItem,
            DataFunctionWorkItemState state,
            bool isCanceled,
            bool throwOnException,
            bool notifyException) {
            // Failures during Execute are caught and stored on the state, so they surface here
            // rather than on the worker thread.
            if (state.Exception != null) {
                HandleExceptionDuringInvocation(state, throwOnException, notifyException);
                return;
            }

            try {
                if (state.ExecutionStatus != null &&
                    !state.ExecutionStatus.IsValid) {
                    ApplicationInvocation onAppThread = () => HandleInvalidExecution(state);
                    state.InvokeOnApplicationThreadButWaitIfModalOperation(onAppThread);
                } else if (isCanceled) {
                    if (log.IsDebugEnabled) {
                        log.DebugFormat("Canceled result handler called for function '{0}'.", state.ModelName);
                    }

                    if (state.Model == null) {
                        return;
                    }

                    if (state.ResetAction != null) {
                        state.InvokeOnApplicationThreadButWaitIfModalOperation(
                            () => state.ResetAction());
                    }
                } else {
                    // No reset is needed here: Execute returns before SetRefreshingFlag in this
                    // case, so no refreshing flags were set.
                    if (state.IsOldResultStillValid) {
                        if (log.IsDebugEnabled) {
                            log.DebugFormat("Old result was still valid for function '{0}'.", state.ModelName);
                        }
                    } else {
                        // Cancellation is checked again inside the application-thread call,
                        // because the item can be canceled between the worker finishing and this
                        // delegate running. In that case only the flags are reset. Otherwise the
                        // document is updated, inside the live default view when a
                        // DocumentViewManager exists, and then the flags are reset.
                        ApplicationInvocation onAppThread = () => {
                            if (workItem != null && workItem.IsCanceled) {
                                if (state.ResetAction != null) {
                                    state.ResetAction();
                                }

                                return;
                            }

                            var documentViewManager = state.Model.Context.GetService<DocumentViewManager>();
                            using (documentViewManager != null
                                ? DocumentView.BeginUse(documentViewManager.GetLiveDocumentViewCurrentDefaultOrFirst())
                                : null) {
                                UpdateDocument(state);
                            }

                            if (state.ResetAction != null) {
                                state.ResetAction();
                            }
                        };

                        state.InvokeOnApplicationThreadButWaitIfModalOperation(onAppThread);
                    }
                }
            } catch (Exception ex) {
                state.Exception = ex;
                HandleExceptionDuringInvocation(state, throwOnException, notifyException);
            }
        }

        private static readonly StatelessPropertyComputer<bool> NeedsRefreshComputer =
            NeedsRefreshComputer_;

        private static readonly StatelessDependencyDeclarer NeedsRefreshTrigger =
            NeedsRefreshTrigger_;

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Legacy code that is needed for data functions")]
        private static bool NeedsRefreshComputer_(DocumentNode node) {
            var function = (DataFunctionImpl)node;
            var valueContext = function.CreateValueContext();
            var selectionContext = function.CreateSelectionContext();
            var definitionContext = function.CreateDefinitionContext();
            var transformationsContext = function.CreateTransformationContext();
            var dataConnectionContext = function.CreateDataConnectionContext();
            var newContext = new DataFunctionContext(valueContext, selectionContext, definitionContext,
                transformationsContext, dataConnectionContext);

            return !function.IsAwaitingStreamingData() && !newContext.Equals(function.DataFunctionContext);
        }

        /// <summary>
        /// Recomputes NeedsRefresh on a settings change, a change to the stored context (after each
        /// applied run), any input change, or streaming data arriving on an input.
        /// </summary>
        private static Trigger NeedsRefreshTrigger_(DocumentNode node) {
            var function = (DataFunctionImpl)node;

            Trigger inputsModifiedTrigger = Trigger.CreatePropertyTrigger(function.InputsImpl,
                DataFunctionInputCollectionImpl.PropertyNames.AnyInputChanged);

            Trigger contextTrigger = Trigger.CreatePropertyTrigger(node, PropertyNames.Context);
            return Trigger.CreateCompositeTrigger(function.GetSettingsTrigger(), contextTrigger,
                inputsModifiedTrigger, function.GetStreamingDataTrigger());
        }

        /// <summary>
        /// Covers everything the user configures: update behavior, definition, inputs, the set of
        /// outputs, and each output's selection source and transformations.
        /// </summary>
        public Trigger GetSettingsTrigger() {
            Trigger updateBehaviorTrigger =
                Trigger.CreatePropertyTrigger(this, PropertyNames.UpdateBehavior);
            Trigger inputsTrigger =
                Trigger.CreatePropertyTrigger(InputsImpl,
                    DataFunctionInputCollectionImpl.PropertyNames.AnyInputChanged);
            Trigger outputsTrigger =
                Trigger.CreatePropertyTrigger(outputs, DataFunctionOutputCollectionImpl.PropertyNames.Outputs);
            Trigger outputsContentTrigger =
                Trigger.CreateSubTreeTrigger(outputs, typeof(DataFunctionOutputImpl),
                    DataFunctionOutputImpl.PropertyNames.InputToTakeSelectionsFrom,
                    DataFunctionOutputImpl.PropertyNames.Transformations);
            Trigger definitionTrigger =
                Trigger.CreatePropertyTrigger(this, PropertyNames.FunctionDefinition);

            return Trigger.CreateCompositeTrigger(
                updateBehaviorTrigger, definitionTrigger, inputsTrigger, outputsTrigger, outputsContentTrigger);
        }

        /// <summary>
        /// Asks the executor service for the prompts that this definition needs before it runs,
        /// such as credentials.
        /// </summary>
        public IEnumerable<PromptRequest> GetPromptRequests() {
            var importContext = Context.GetService<ImportContext>();
            var promptRequests = Context.GetService<DataFunctionExecutorService>()
                .GetPromptRequests(importContext, FunctionDefinition);
            return promptRequests;
        }

        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", Justification="Breaking change if strings were changed to URIs.")]
        public StreamingSubscriptionHandle SubscribeToStreamingData() {
            return new DynamicStreamingSubscriptionHandle<DataFunctionImpl, DataFunctionInputImpl>(this,
                df => df.InputsImpl, input => input.SubscribeToStreamingData(), Trigger
                    .CreatePropertyTrigger(InputsImpl, DataFunctionInputCollectionImpl.PropertyNames.Inputs));
        }

        public Elteno.Dxp.Framework.DocumentModel.Trigger GetStreamingDataTrigger() {
            return Elteno.Dxp.Framework.DocumentModel.Trigger.CreateSubTreeTrigger(InputsImpl,
                typeof(DataFunctionInputImpl),
                DataFunctionInputImpl.PropertyNames.StreamingData);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Legacy code that is needed for data functions")]
        public bool IsAwaitingStreamingData() {
            return InputsImpl.Any(i => i.IsAwaitingStreamingData);
        }

        public override string ToString() {
            return Localization.FormatInvariant("DataFunction Name = '{0}', Definition = '{1}' ", Name, FunctionDefinition);
        }

        /// <summary>
        /// Returns this node as a managed script only when the definition is flagged
        /// IsDaldatroScript, and null otherwise.
        /// </summary>
        public IManagedScript AsDaldatroScript() {
            if (!FunctionDefinition.IsDaldatroScript) {
                return null;
            }

            return this;
        }

        /// <summary>
        /// Adapts the inputs and outputs to a new definition in one internal transaction, then
        /// stores the definition. Names are collected first and removed afterwards, so the
        /// collections are not changed while they are being enumerated. Removal goes through the
        /// ancestor DataFunction's collections with the log context. Duplicate parameter names in
        /// the new definition make ToDictionary throw before anything is removed.
        /// </summary>
        public void SynchronizeWithNewFunctionDefinition(
            DataFunctionDefinition newDefinition,
            DataFunctionActionLogContext logContext) {
            var dataFunction = Context.GetAncestor<DataFunction>();

            if (log.IsDebugEnabled) {
                log.DebugFormat("Synchronizing data function: '{0}'.", this);
            }

            InternalTransaction(() => {
                var newInputs = newDefinition.InputParameters.ToDictionary(input => input.Name);
                var inputsToRemove = new HashSet<string>();
                foreach (var inputPair in InputsImpl.GetAsKeyValuePairs()) {
                    if (!newInputs.TryGetValue(inputPair.Key, out var inputParameter)) {
                        inputsToRemove.Add(inputPair.Key);
                        if (log.IsDebugEnabled) {
                            log.DebugFormat("Removing input '{0}' that no longer exists in the datafunctiondefinition.",
                                inputPair.Key);
                        }
                    } else {
                        // The input is read only to check that it is still valid against the new
                        // parameter; the reader it returns is disposed straight away.
                        var inputStatus = inputPair.Value.GetInput(inputParameter, MangleColumnNames,
                            GetExecutionStatus, false, false, out DataRowReader dataRowReader);
                        if (!inputStatus.IsValid) {
                            inputsToRemove.Add(inputPair.Key);
                            if (log.IsDebugEnabled) {
                                log.DebugFormat("Removing input '{0}'. Reason: {1}", inputPair.Key,
                                    inputStatus.Message ?? "unknown");
                            }
                        }

                        dataRowReader?.Dispose();
                    }
                }

                foreach (var inputName in inputsToRemove) {
                    dataFunction.Inputs.Remove(inputName, logContext);
                }

                var newOutputs = newDefinition.OutputParameters.ToDictionary(output => output.Name);
                var outputsToRemove = new HashSet<string>();
                foreach (var outputPair in OutputsImpl.GetKeyValuePairs()) {
                    if (!newOutputs.TryGetValue(outputPair.Key, out var outputParameter)) {
                        outputsToRemove.Add(outputPair.Key);
                        if (log.IsDebugEnabled) {
                            log.DebugFormat("Removing output '{0}' that no longer exists in the datafunctiondefinition.",
                                outputPair.Key);
                        }
                    } else if (outputPair.Value is PropertyOutputImpl &&
                        outputParameter.ParameterType != ParameterType.Value) {
                        outputsToRemove.Add(outputPair.Key);
                        if (log.IsDebugEnabled) {
                            log.DebugFormat("Removing property output '{0}'; new ParameterType = {1}", outputPair.Key,
                                outputParameter.ParameterType.ToString());
                        }
                    }
                }

                foreach (var outputName in outputsToRemove) {
                    dataFunction.Outputs.Remove(outputName, logContext);
                }

                // The definition is set last, after inputs and outputs that no longer fit it have
                // been removed.
                SetFunctionDefinition(newDefinition);
            });
        }

        /// <summary>
        /// Reloads the definition from the library entry that the current definition points to and
        /// synchronizes with it. It returns false, logging the reason, when there is no library
        /// identifier, no library manager, no entry, an entry that is not a data function, or a
        /// load failure (LibraryException). It returns true only after synchronizing.
        /// </summary>
        public bool SynchronizeWithLibrary(DataFunctionActionLogContext logContext) {
            if (!FunctionDefinition.HasLibraryIdentifier) {
                if (log.IsDebugEnabled) {
                    log.DebugFormat("Trying to synchronize data function with no library identifier: '{0}'.", this);
                }

                return false;
            }

            if (log.IsDebugEnabled) {
                log.DebugFormat("Synchronizing data function with library: '{0}'.", this);
            }

            var libraryManager = Context.GetService<LibraryManager>();
            if (libraryManager == null) {
                if (log.IsWarnEnabled) {
                    log.Warn("Could not retrieve library manager.");
                }

                return false;
            }

            var libraryEntry = libraryManager.InternalLibraryManager.TryGetEntry(
                FunctionDefinition.LibraryIdentifier, LibraryEntry.Fields.Default);
            if (libraryEntry == null) {
                if (log.IsWarnEnabled) {
                    log.WarnFormat("Could not retrieve library entry '{0}'.", FunctionDefinition.LibraryIdentifier);
                }

                return false;
            }

            if (libraryEntry.ItemType.Type != InternalLibraryItemType.KnownType.DataFunction) {
                if (log.IsWarnEnabled) {
                    log.WarnFormat("Expected library entry to be of type DataFunction but was '{0}'.",
                        libraryEntry.ItemType.DisplayName);
                }

                return false;
            }

            DataFunctionDefinition newDefinition;
            try {
                newDefinition = DataFunctionDefinition.Load(new LibraryItem(libraryEntry), libraryManager);
            } catch (LibraryException ex) {
                if (log.IsWarnEnabled) {
                    log.WarnFormat("Failed to load datafunction from library. Message: {0}. FaultCode: {1}. Stacktrace {2}",
                        ex.Message, ex.FaultCode, ex.StackTrace);
                }

                return false;
            }

            SynchronizeWithNewFunctionDefinition(newDefinition, logContext);
            return true;
        }

        bool IExternalColumnProducerUpdater.Edit() {
            return Edit();
        }

        DataSourceNode IExternalColumnProducerUpdater.GetDataOverviewDataSourceNode() {
            return GetDataSourceNodeCore();
        }

        /// <summary>
        /// Because the body contains yield break, nothing runs until the caller enumerates the
        /// result. Enumerating starts the run and yields nothing. When the run completes, the
        /// callback goes to the application thread, where the continuation's prompt requests are
        /// answered one by one. If prompting is not allowed, a PromptCanceledException is thrown.
        /// The callback does nothing once the node is detached.
        /// </summary>
        IEnumerable<PromptRequest> IExternalColumnProducerUpdater.Execute(
            Func<IEnumerable<PromptRequest>> continuation) {
            ApplicationThread applicationThread = Context.GetService<ApplicationThread>();
            PromptService promptService = Context.GetService<PromptService>();

            Execute(delegate (bool hasUpdatedDocument) {
                applicationThread.Invoke(() => {
                    if (!IsAttached)
                        return;

                    foreach (PromptRequest promptRequest in continuation()) {
                        if (!promptService.IsPromptingAllowed) {
                            throw new PromptCanceledException();
                        }

                        promptRequest.PromptResult = promptService.Prompt(promptRequest.PromptModel);
                    }
                });
            });

            yield break;
        }

        /// <summary>
        /// Only selection references from the generic name mappers count; mapper references that
        /// have no selection are skipped. The same selection can appear more than once if several
        /// inputs use it.
        /// </summary>
        IList<DataSelection> IExternalColumnProducerUpdater.GetUsedSelections() {
            var usedSelections = new List<DataSelection>();
            foreach (var input in InputsImpl) {
                foreach (var genericReference in input.GenericNameMapper.Values) {
                    if (genericReference is SelectionMapperReference selectionReference &&
                        selectionReference.Selection != null) {
                        usedSelections.Add(selectionReference.Selection);
                    }
                }
            }

            return usedSelections;
        }

        Trigger IExternalColumnProducerUpdater.GetIsRefreshableByNeedTrigger() {
            return Trigger.CreatePropertyTrigger(this, PropertyNames.UpdateBehavior);
        }

        /// <summary>
        /// By default there are no data connection prompts. Being an iterator, it yields an empty
        /// sequence.
        /// </summary>
        public virtual IEnumerable<PromptRequest> GetAllDataConnectionPromptRequests(
            string tableName, Guid? tableId, DataLoadSettings loadSettings) {
            yield break;
        }

        Trigger IExternalColumnProducerUpdater.GetNeedsRefreshTrigger() {
            return Trigger.CreatePropertyTrigger(this, PropertyNames.NeedsRefresh);
        }

        DataHistoryBuilder IExternalColumnProducerUpdater.GenerateDataHistory() {
            return GenerateDataHistoryCore();
        }

        ICollection<IDependentComponent> IDependentComponent.GetHardDependencies() {
            return new List<IDependentComponent>();
        }

        /// <summary>
        /// Collects what the inputs read: referenced columns, managed data properties, and the
        /// columns behind selection references. Dangling column and property references are
        /// skipped. The set collapses duplicates, so a column used by two inputs appears once.
        /// </summary>
        ICollection<IDependentComponent> IDependentComponent.GetSoftDependencies() {
            var dependencies = new HashSet<IDependentComponent>();
            foreach (var input in InputsImpl) {
                foreach (var reference in input.MapperReferences.Concat<MapperReference>(input.GenericNameMapper.Values)) {
                    if (reference is DataColumnReference columnReference) {
                        if (columnReference.Reference != null) {
                            dependencies.Add((IDependentComponent)columnReference.Reference);
                        }
                    } else if (reference is PropertyReference propertyReference) {
                        if (propertyReference.ManagedDataProperty != null) {
                            dependencies.Add((IDependentComponent)propertyReference.ManagedDataProperty);
                        }
                    } else if (reference is SelectionMapperReference selectionReference) {
                        foreach (DataColumn column in selectionReference.GetColumnDependencies()) {
                            dependencies.Add(column);
                        }
                    }
                }
            }

            return dependencies;
        }

        /// <summary>
        /// Keeps the last-run context out of the node's state, so a new context after a run does
        /// not count as a state change.
        /// </summary>
        bool IDocumentNodeState.IncludePropertyInState(UndoableNodeBase property) {
            return !ReferenceEquals(property, context);
        }

        void IDocumentNodeState.OnPropertyStateChanged(Set<UndoableNodeBase> properties, object additionalData) {
        }

        object IDocumentNodeState.GetAdditionalStateData() {
            return null;
        }

        /// <summary>
        /// Walks down nested DataFunctionExecutorException wrappers. For example, an executor
        /// exception around another executor exception around an IOException gives the IOException.
        /// An executor exception with no inner exception is returned unchanged.
        /// </summary>
        internal static Exception UnwrapDataFunctionExecutorException(Exception exception) {
            while (exception is DataFunctionExecutorException && exception.InnerException != null) {
                exception = ExceptionHelper.Unwrap(exception.InnerException);
            }

            return exception;
        }

        /// <summary>
        /// By default the function offers no most-recently-used entry.
        /// </summary>
        internal virtual bool TryGetMruListItem(out MRUListItem mruListItem) {
            mruListItem = null;
            return false;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId="System.String.Format(System.IFormatProvider,System.String,System.Object)", Justification="Needed services are not available in .NET Core")]
        private static void UpdateDocument(DataFunctionWorkItemState workItemState) {
            var function = workItemState.LiveModel;

            if (function == null || !function.IsAttached) {
                if (log.IsWarnEnabled) {
                    log.Warn("Result handler called when live model was removed.");
                }

                return;
            }

            if (workItemState.OutputResults == null) {
                return;
            }

            if (function.UpdateBehavior == DataFunctionUpdateBehavior.Automatic) {
                if (function.IsCyclic(out var cycleMessage)) {
                    var notificationService =
                        workItemState.Model.Context.GetService<NotificationService>();

                    if (notificationService != null) {
                        var message = new StringBuilder();

                        message.AppendLine(function.CyclicDependencyMessage);
                        message.AppendLine(cycleMessage);

                        notificationService.AddErrorNotification(function.SwitchingToManualUpdate,
                            message.ToString());
                    }

                    function.UpdateBehavior = DataFunctionUpdateBehavior.Manual;
                } else if (function.InputsImpl.Any(i => i.DependsOnStreamingData())) {
                    var notificationService =
                        workItemState.Model.Context.GetService<NotificationService>();

                    if (notificationService != null) {
                        notificationService.AddWarningNotification(function.SwitchingToManualUpdate,
                            function.StreamingDependencyMessage);
                    }

                    function.UpdateBehavior = DataFunctionUpdateBehavior.Manual;
                }
            }

            // Table names are collected in a set, so a table with several failing outputs is named
            // once.
            var failedOutputNames = new HashSet<string>();

            foreach (var outputAndMapper in function.OutputsImpl) {
                if (outputAndMapper.Reference is ExternalProducerReference reference &&
                    reference.HasReference) {
                    if (!reference.Producer.CanBeUpdated()) {
                        var dataTable = reference.Producer.Context.GetAncestor<DataTable>();
                        failedOutputNames.Add(dataTable.Name);
                    }
                }
            }

            if (failedOutputNames.Count > 0) {
                var notificationService = function.Context.GetService<NotificationService>();
                if (notificationService != null) {
                    var tableList = new StringBuilder();
                    var separator = string.Empty;
                    foreach (var name in failedOutputNames) {
                        // Names are joined with the quote-comma-quote separator. For example,
                        // tables A and B give the text A', 'B.
                        tableList.Append(separator + name);
                        separator = "', '";
                    }

                    notificationService.AddErrorNotification(workItemState.FailedToExecuteMessage,
                        Localization.Format(Resources.DataFunctionTablesCouldNotBeUpdatedBecausePartsWereEmbedded,
                            tableList), null);
                }
            }

            // Context, information link and outputs change together in one transaction, so
            // NeedsRefresh never sees the new context with old outputs.
            function.InternalTransaction(() => {
                function.UpdateContext(workItemState);
                function.SetExecutedInformationLink(workItemState.ExecutedInformationLink);

                var propertyRegistry = function.Context.GetService<DataManager>().Properties;
                foreach (var kvPair in workItemState.OutputResults) {
                    var outputEntry = kvPair.Value;
                    var outputResultName = kvPair.Key;
                    UpdateOutputResult(function, outputEntry, outputResultName, propertyRegistry);
                }
            });

            // Read by the completion callback and by ExecuteSynchronously to learn whether the run
            // changed the document.
            workItemState.HasUpdatedDocument = true;
        }

        internal void UpdateContext(DataFunctionWorkItemState workItemState) {
            context.Value = workItemState.Context;
        }

        /// <summary>
        /// Stores the given context as the last-run context. When the definition allows caching, it
        /// also caches the results under that context. The cache entry's constructor clones every
        /// view, so the caller keeps ownership of the dictionary it passed in.
        /// </summary>
        internal void UpdateContextAndAddToCacheIfApplicable(
            DataFunctionContext context,
            Dictionary<string, DataFunctionOutputEntry> outputNameToResult) {
            if (FunctionDefinition.AllowCaching) {
                var globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
                Cache.ObjectCache.Set(context,
                    new DataFunctionCacheEntry(outputNameToResult, globalMethodRegistry));
            }

            this.context.Value = context;
        }

        /// <summary>
        /// Builds a copy of the result with its properties passed through the registry.
        /// Result-level properties are converted and registered. Each column gets a fresh set of
        /// standard properties, filled from the column's own properties and kept in column order.
        /// The new properties are attached through WithNewProperties.
        /// </summary>
        private static CxxViewResult AddPropertiesIfNeeded(CxxViewResult outputEntry, DataPropertyRegistry propertyRegistry) {
            var resultProperties = new ResultProperties(outputEntry.ResultProperties, false);
            propertyRegistry.ConvertValuesAndRegisterResultPropertiesIfNecessary(resultProperties, true, true, null);

            var columnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>(outputEntry.Columns.Count);

            foreach (var column in outputEntry.Columns) {
                var properties = propertyRegistry.GetStandardProperties();
                propertyRegistry.AssignPropertiesFromDataRowReader(true, column.Properties, properties, null);
                columnProperties.Add(new ImmutableDataColumnProperties(properties));
            }

            return outputEntry.WithNewProperties(columnProperties.Build(), resultProperties);
        }

        /// <summary>
        /// A result whose name has no output mapping is skipped, so outputs removed since the run
        /// started are simply left alone. Notifications are set before UpdateResult so the output
        /// holds both from the same run.
        /// </summary>
        private static void UpdateOutputResult(DataFunctionImpl function, DataFunctionOutputEntry outputEntry,
            string outputResultName, DataPropertyRegistry propertyRegistry) {
            if (log.IsDebugEnabled) {
                log.DebugFormat("Handling output result '{0}' from function '{1}'.", outputResultName, function);
            }

            if (!function.OutputsImpl.TryGetValue(outputResultName, out var output)) {
                if (log.IsDebugEnabled) {
                    log.DebugFormat("No output mapping defined for result '{0}'.", outputResultName);
                }

                return;
            }

            var producerResult = AddPropertiesIfNeeded(outputEntry.ProducerResult, propertyRegistry);
            output.TransformationNotifications = outputEntry.TransformationNotifications;
            output.UpdateResult(producerResult, function);
        }

        /// <summary>
        /// Hook that lets a subclass keep an Automatic function from running when its worker model
        /// changes.
        /// </summary>
        protected virtual bool CanAutoUpdate() {
            return true;
        }

        private static readonly WorkerModelChangedHandler<DataFunctionWorkItem> WorkerModelChangedHandler = WorkerModelChangedHandler_;

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1803:AvoidCallsThatBreakRelatedAssemblies", MessageId="Elteno.Dxp.Framework.Threading.WorkDispatcher`1.System.Threading.SemaphoreSlim.Wait(System.TimeSpan)", Justification="Interaction with third party assemblies.")]
        private static void WorkerModelChangedHandler_(WorkDispatcher<DataFunctionWorkItem> workDispatcher, DocumentNode workerModel) {
            if (workerModel == null) {
                if (log.IsErrorEnabled) {
                    log.Error("Worker model is null for data function.");
                }
            } else {
                if (!workerModel.CommandHistory.IsOnDemandLoadingAllowed) {
                    return;
                }

                var nodeHandle = new DocumentNodeHandle<DocumentNode>(workerModel);

                if (nodeHandle.LiveNode == null) {
                    return;
                }

                // Manual Execute calls and an earlier run of this handler set the flag to false,
                // so the same transaction does not queue a second automatic job.
                if (TransactionContext.TryGetInfo(nodeHandle.LiveNode, "ShouldExecuteAutomatically",
                    out bool shouldExecute)) {
                    if (!shouldExecute) {
                        return;
                    }
                }

                var dataFunction = (DataFunctionImpl)workerModel;
                if (dataFunction.UpdateBehavior == DataFunctionUpdateBehavior.Automatic) {
                    if (dataFunction.CanAutoUpdate()) {
                        if (log.IsDebugEnabled) {
                            log.DebugFormat(
                                "WorkerModelChangedHandler called for function '{0}' with Automatic update. Starting job.",
                                dataFunction);
                        }

                        // The flag is set before StartJob, so further trigger firings in this
                        // transaction are ignored.
                        TransactionContext.SetInfo(nodeHandle.LiveNode, "ShouldExecuteAutomatically", false);
                        dataFunction.StartJob(true);
                    } else {
                        log.DebugFormat(
                            "WorkerModelChangedHandler called for function '{0}' with Automatic update but automatic execution is disabled.",
                            dataFunction);
                    }
                } else {
                    if (TraceLogger.IsTraceEnabled(log)) {
                        TraceLogger.TraceFormat(log,
                            "WorkerModelChangedHandler called for function '{0}' with Manual update.", dataFunction);
                    }
                }
            }
        }

        /// <summary>
        /// Cached result of one run, keyed by its context. The constructor clones each output's
        /// underlying view into a new CxxViewResult, so the entry owns views that are independent
        /// of the ones the run hands to the document. Dispose releases those views when the cache
        /// drops the entry. Execute copies an entry again on a cache hit.
        /// </summary>
        internal sealed class DataFunctionCacheEntry : IDisposableDataCacheValueType {
            private readonly Dictionary<string, DataFunctionOutputEntry> outputNameToResult;
            private readonly DateTime timestamp;

            public DataFunctionCacheEntry(
                Dictionary<string, DataFunctionOutputEntry> outputNameToResult,
                GlobalMethodRegistry globalMethodRegistry) {
                Robustness.ValidateArgumentNotNull("outputNameToResult", outputNameToResult);

                var outputNameRemScript = new Dictionary<string, DataFunctionOutputEntry>();

                foreach (var outputData in outputNameToResult) {
                    var outputName = outputData.Key;

                    var outputEntry = outputData.Value;
                    var producerResult = outputEntry.ProducerResult;

                    var originalResult = producerResult.CloneUnderlyingView().View;
                    var newResult = new CxxViewResult(originalResult, producerResult.ResultProperties, producerResult.Session, globalMethodRegistry, false, null, null);
                    outputNameRemScript.Add(outputName,
                        new DataFunctionOutputEntry(newResult, outputEntry.TransformationNotifications));
                }

                this.outputNameToResult = outputNameRemScript;
                // Local time at which the entry was built.
                timestamp = DateTime.Now;
            }

            public Dictionary<string, DataFunctionOutputEntry> OutputResults => outputNameToResult;

            public DateTime TimeStamp => timestamp;

            int IDataCacheValueType.ByteSize => 4;

            bool IDataCacheValueType.Immutable => true;

            int IDataCacheValueType.SizeWithChildren => 400;

            /// <summary>
            /// Releases every cloned view this entry owns.
            /// </summary>
            void IDisposableDataCacheValueType.Dispose() {
                foreach (var entry in outputNameToResult.Values) {
                    entry.ProducerResult.Dispose();
                }
            }
        }

        /// <summary>
        /// Public property names. The NeedsRefresh event relay and the triggers on Context,
        /// FunctionDefinition and UpdateBehavior rely on these exact names.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification="This name cannot be changed without breaking compatibility.")]
        public abstract class PropertyNames : DocumentNode.PropertyNames {
            protected PropertyNames() {
            }

            public static readonly PropertyName Context =
                DocumentNode.PropertyNames.CreatePropertyName("Context");

            public static readonly PropertyName FunctionDefinition =
                DocumentNode.PropertyNames.CreatePropertyName("FunctionDefinition");

            public static readonly PropertyName NeedsRefresh =
                DocumentNode.PropertyNames.CreatePropertyName("NeedsRefresh");

            public static readonly PropertyName UpdateBehavior =
                DocumentNode.PropertyNames.CreatePropertyName("UpdateBehavior");

            public static readonly PropertyName Visible =
                DocumentNode.PropertyNames.CreatePropertyName("Visible");

            public static readonly PropertyName AdditionalSettings =
                DocumentNode.PropertyNames.CreatePropertyName("AdditionalSettings");
        }

        /// <summary>
        /// Names for the private properties: the two runtime properties, the read-only input and
        /// output collections, and the invariant keeper declared in DeclareInternalEventHandlers.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification="This name cannot be changed without breaking compatibility.")]
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
            protected PrivatePropertyNames() {
            }

            public static readonly PropertyName Cache =
                DocumentNode.PropertyNames.CreatePropertyName("Cache");

            public static readonly PropertyName Inputs =
                DocumentNode.PropertyNames.CreatePropertyName("Inputs");

            public static readonly PropertyName NeedsRefreshImpl =
                DocumentNode.PropertyNames.CreatePropertyName("NeedsRefreshImpl");

            public static readonly PropertyName Outputs =
                DocumentNode.PropertyNames.CreatePropertyName("Outputs");

            public static readonly PropertyName UpdateTypeIdentifiers =
                DocumentNode.PropertyNames.CreatePropertyName("UpdateTypeIdentifiers");
        }

        /// <summary>
        /// Runs one work item on the dispatcher's worker. The state's Execute runs under
        /// asynchronous progress titled with the function's ProgressTitle. A null model stores an
        /// exception on the state instead of throwing, so the result handlers report it.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Legacy code that is needed for data functions")]
        internal sealed class DataFunctionWorker :
            Worker<DataFunctionImpl, DataFunctionWorkItem> {
            private static readonly log4net.ILog log =
                log4net.LogManager.GetLogger(typeof(DataFunctionWorker));

            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
            protected override void DoWorkCore(DataFunctionImpl model, DataFunctionWorkItem workItem) {
                var state = workItem.State;

                if (model == null) {
                    if (log.IsWarnEnabled) {
                        log.WarnFormat("Model is null for model: {0}.", workItem.State.ModelName);
                    }

                    workItem.State.Exception =
                        ExceptionHelper.InvalidOperation("Null model in worker.");
                    return;
                }

                model.Context.GetService<ProgressService>().ExecuteWithAsynchronousProgress(
                    model.ProgressTitle, string.Empty, workItem, state.Execute);
            }
        }

        /// <summary>
        /// Configures the function's dispatcher. Work runs in the current view, nothing is cached,
        /// threading is reentrant, and the worker model fires on the triggers from
        /// GetWorkerModelTrigger.
        /// </summary>
        internal sealed class DataFunctionWorkerFactory :
            WorkerFactory<DataFunctionWorker, DataFunctionImpl> {

            internal override bool DoWorkInCurrentView => true;

            protected override DataFunctionWorker CreateCore() {
                return new DataFunctionWorker();
            }

            protected override CachingBehavior GetCachingBehaviorCore() {
                return CachingBehavior.None;
            }

            protected override ThreadingModel GetThreadingModelCore() {
                return ThreadingModel.CreateReentrantThreadingModel();
            }

            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Legacy code that is needed for data functions")]
            protected override Trigger GetWorkerModelTriggerCore(DataFunctionImpl workerModel) {
                return workerModel.GetWorkerModelTrigger();
            }
        }


        /// <summary>
        /// Work item that carries a single run's state. Disposal removes the background job that
        /// StartJob registered and releases the state's result views.
        /// </summary>
        internal sealed class DataFunctionWorkItem : WorkItem {
            private readonly DataFunctionWorkItemState state;

            public DataFunctionWorkItem(DataFunctionWorkItemState state) {
                Robustness.ValidateArgumentNotNull("state", state);

                this.state = state;
            }

            public DataFunctionWorkItemState State => state;

            protected sealed override void Dispose(Boolean disposing) {
                base.Dispose(disposing);
                state.BackgroundJobTrackerService.RemoveJob();
                state.Dispose();
            }
        }

        /// <summary>
        /// All state for one execution. Execute fills the context, status, results, exception and
        /// reset action on the worker thread, and HandleResults and UpdateDocument read them later
        /// on the application thread. Dispose releases the result views unless they were handed
        /// over.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", MessageId="DataFunction.DataFunctionImpl.DataFunctionWorkItemState.disposed", Justification="Elteno Legacy code that is needed for data functions")]
        internal sealed class DataFunctionWorkItemState : IDisposable {
            private static readonly log4net.ILog log =
                log4net.LogManager.GetLogger(typeof(DataFunctionWorkItemState));

            /// <summary>
            /// Model resolves the node the handle was created for; LiveModel is used wherever the
            /// function must still be attached before the document is changed.
            /// </summary>
            private readonly DocumentNodeHandle<DataFunctionImpl> functionHandle;
            private readonly ApplicationThread applicationThread;
            private readonly string modelName;
            private readonly string failedToExecuteMessage;
            private readonly BackgroundJobTrackerService backgroundJobTrackerService;

            /// <summary>
            /// Set for runs that feed a loading view. Such runs skip the old-result check and the
            /// refreshing flag, leave transformations out of the context and skip output
            /// transformations, prompt from the background thread, and query streaming data as a
            /// snapshot.
            /// </summary>
            private readonly bool isLoadingViewExecution;
            private Exception exception;
            private DataFunctionContext context;
            private ExecutionStatus executionStatus;
            private bool oldResultIsStillValid;
            private Dictionary<string, DataFunctionOutputEntry> outputNameToResult;
            private Action resetAction;
            private bool disposed;
            private InformationLinkElement executedInformationLink;

            public DataFunctionWorkItemState(DataFunctionImpl dataFunction) : this(dataFunction, false) { }

            /// <summary>
            /// Started in Execute and stopped in AuditLogExecutionToServer. Its elapsed
            /// milliseconds go into the audit entry.
            /// </summary>
            private readonly Stopwatch startedExecuting = new Stopwatch();

            /// <summary>
            /// Services, name and failure message are captured here, at creation, so the handlers
            /// can still use them even if the function node goes away during the run.
            /// </summary>
            public DataFunctionWorkItemState(DataFunctionImpl dataFunction, bool forLoadingView) {
                Robustness.ValidateArgumentNotNull("dataFunction", dataFunction);

                applicationThread = dataFunction.Context.GetService<ApplicationThread>();
                backgroundJobTrackerService =
                    dataFunction.Context.GetService<BackgroundJobTrackerService>();

                functionHandle = new DocumentNodeHandle<DataFunctionImpl>(dataFunction);
                modelName = dataFunction.Name;
                failedToExecuteMessage = dataFunction.FailedToExecuteMessage;
                isLoadingViewExecution = forLoadingView;
                executedInformationLink = null;
            }

            public ExecutionStatus ExecutionStatus => executionStatus;

            public BackgroundJobTrackerService BackgroundJobTrackerService => backgroundJobTrackerService;

            public DataFunctionImpl LiveModel => functionHandle.LiveNode;

            public DataFunctionImpl Model => functionHandle.Node;

            public bool IsOldResultStillValid => oldResultIsStillValid;

            /// <summary>
            /// When set, the new context is compared with the stored one even if the definition
            /// does not allow caching. WorkerModelChangedHandler_ sets it for automatic runs.
            /// </summary>
            public bool ForceCheckContext { get; set; }

            public Exception Exception {
                get => exception;
                set => exception = value;
            }

            public DataFunctionContext Context => context;

            public Action ResetAction => resetAction;

            public string ModelName => modelName;

            public string FailedToExecuteMessage => failedToExecuteMessage;

            public Dictionary<string, DataFunctionOutputEntry> OutputResults =>
                outputNameToResult;

            /// <summary>
            /// Set by UpdateDocument after results have been applied.
            /// </summary>
            public bool HasUpdatedDocument { get; set; }

            private ApplicationThread ApplicationThread => applicationThread;

            public InformationLinkElement ExecutedInformationLink => executedInformationLink;

            /// <summary>
            /// Runs inline when already on the application thread, which avoids a thread waiting on
            /// itself. Otherwise it hands the call to the application thread, which waits if a
            /// modal operation is running.
            /// </summary>
            public void InvokeOnApplicationThreadButWaitIfModalOperation(ApplicationInvocation invocation) {
                if (log.IsDebugEnabled) {
                    log.DebugFormat("Invoking (but wait) on application thread for model '{0}'.", ModelName);
                }

                if (ApplicationThread.IsCurrentThreadApplicationThread) {
                    log.Debug("Executing invocation on current thread as it is the application thread.");
                    invocation();
                } else {
                    ApplicationThread.InvokeButWaitIfModalOperationIsRunning(invocation);
                }
            }

            [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification="Legacy code that is needed for data functions")]
            internal void ThrowIfExceptionOrInvalid() {
                if (Exception != null) {
                    if (Exception is DataFunctionExecutorException && Exception.InnerException != null) {
                        throw Exception.InnerException;
                    }

                    throw Exception;
                }

                if (!ExecutionStatus.IsValid) {
                    throw new ImportException(ExecutionStatus.Message)
                        .SetUserMessage(ExecutionStatus.UserMessage);
                }
            }

            public void Execute() {
                Execute(null);
            }

            /// <summary>
            /// Only single-output definitions are accepted here, since the one manager is keyed to
            /// OutputParameters[0].
            /// </summary>
            public void ExecuteWithPendingViewRequestsManager(PendingViewRequestsManager pendingViewRequestsManager) {
                Robustness.Validate(isLoadingViewExecution,
                    "PendingViewRequestsManager should only be used when executing for loading view.");
                Robustness.Validate(Model.FunctionDefinition.OutputParameters.Count == 1,
                    "Only one output is supported when executing with pending view requests manager.");

                var pendingViewRequestsManagers = new Dictionary<OutputParameter, PendingViewRequestsManager>();
                pendingViewRequestsManagers.Add(Model.FunctionDefinition.OutputParameters[0], pendingViewRequestsManager);
                Execute(pendingViewRequestsManagers);
            }

            public void ExecuteWithPendingViewRequestsManagers(
                Dictionary<OutputParameter, PendingViewRequestsManager> pendingViewRequestsManagers) {
                Robustness.Validate(isLoadingViewExecution,
                    "PendingViewRequestsManager should only be used when executing for loading view.");
                Execute(pendingViewRequestsManagers);
            }

            [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="functionInvocation", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
            private void Execute(Dictionary<OutputParameter, PendingViewRequestsManager> pendingViewRequestsManagers) {
                startedExecuting.Start();

                try {
                    CalculateContext();

                    if (!isLoadingViewExecution) {
                        if (IsOldResultStillValid) {
                            executionStatus = ExecutionStatus.ValidInput();
                            return;
                        }

                        SetRefreshingFlag();
                    }

                    // The cache is consulted only when the definition allows caching, so a
                    // function without it always runs.
                    if (Model.FunctionDefinition.AllowCaching &&
                        Model.Cache.ObjectCache.TryGetValue(Context, out var result)) {
                        CorePerformanceCounters.Data.IncrementDataFunctionCacheHitCount();

                        // Create a copy of the entry to get fresh DataRowReaders and additional ref counts.
                        var cachedResult = new DataFunctionCacheEntry(result.OutputResults, Model.Context.GetService<GlobalMethodRegistry>());
                        outputNameToResult = cachedResult.OutputResults;
                        executionStatus = ExecutionStatus.ValidInput();

                        if (isLoadingViewExecution && pendingViewRequestsManagers != null) {
                            // Load the rest of the data for views that wanted it
                            foreach (var pendingViewRequest in pendingViewRequestsManagers) {
                                var outputParameter = pendingViewRequest.Key;
                                var pendingViewRequestsManager = pendingViewRequest.Value;
                                var fullView = outputNameToResult[outputParameter.Name].ProducerResult;

                                // Cached views are already complete, so each pending view request
                                // is run with no row limit (ulong.MaxValue), against a clone of
                                // the cached table's columns.
                                pendingViewRequestsManager.RunPotentialViewRequests(
                                    ulong.MaxValue, () => {
                                        var session = Model.Context.GetService<CxxSession>();
                                        var tableTemplate = new CxxTable(fullView.TableId,
                                            from c in fullView.Columns select c.Id);
                                        return session.ColumnManager.CloneTable(tableTemplate);
                                    }, fullView, null);
                            }
                        }
                    } else {
                        DataFunctionInvocation functionInvocation;

                        // The invocation is disposed when execution finishes or stops because of
                        // invalid inputs. Its status comes from BuildFunctionInvocation, which
                        // still builds an invocation when an input is invalid.
                        using (functionInvocation = BuildFunctionInvocation()) {
                            if (!ExecutionStatus.IsValid) {
                                return;
                            }

                            ExecuteFunction(functionInvocation, pendingViewRequestsManagers);
                        }
                    }
                } catch (Exception ex) {
                    exception = ex;
                }
            }

            /// <summary>
            /// Flags the outputs as refreshing in an invisible transaction on the application
            /// thread and keeps the returned reset action. The reset runs later, in whichever
            /// handler finishes the run. A detached function gets no flag and no reset action.
            /// </summary>
            private void SetRefreshingFlag() {
                log.Debug("Setting the refreshing flag.");
                InvokeOnApplicationThreadButWaitIfModalOperation(() => {
                    if (LiveModel != null && LiveModel.IsAttached) {
                        LiveModel.Transactions.ExecuteInvisibleTransaction(() =>
                            resetAction = LiveModel.SetRefreshing());
                    }
                });
                log.Debug("Finished setting the refreshing flag.");
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="parameter", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
            private void ExecuteFunction(
                DataFunctionInvocation functionInvocation,
                Dictionary<OutputParameter, PendingViewRequestsManager> pendingViewRequestsManagers) {
                WebLogger.OperationStatus operationStatus = WebLogger.OperationStatus.Success;
                var sw = new Stopwatch();
                sw.Start();

                try {
                    if (log.IsDebugEnabled) {
                        log.DebugFormat("Executing function for model '{0}'.", ModelName);
                    }

                    var functionExecutor = Model.Context.GetService<DataFunctionExecutorService>();

                    var globalMethodRegistry = Model.Context.GetService<GlobalMethodRegistry>();

                    ProgressService.CurrentProgress
                        .ExecuteSubtask(Resources.DataFunctions_ExecutingFunction, () => {
                            log.Debug("Executing function on executor.");
                            foreach (var promptRequest in
                                functionExecutor.ExecuteFunction(functionInvocation, pendingViewRequestsManagers)) {
                                log.Debug("Handling prompt request from executor.");
                                if (promptRequest.PromptModel is DataFunctionExecutorCredentialsPromptModel
                                    credentialsPromptModel) {
                                    credentialsPromptModel.Initialize(
                                        Model.Context.GetService<CredentialsService>());
                                    if (credentialsPromptModel.HasCredentials) {
                                        promptRequest.PromptResult = PromptResult.Ok;
                                        continue;
                                    }
                                }

                                if (isLoadingViewExecution) {
                                    promptRequest.PromptResult =
                                        Model.Context.GetService<PromptService>().PromptFromBackgroundThread(
                                            promptRequest.PromptModel);
                                } else {
                                    ApplicationInvocation onAppThread = () => promptRequest.PromptResult =
                                        Model.Context.GetService<PromptService>().Prompt(promptRequest.PromptModel);
                                    InvokeOnApplicationThreadButWaitIfModalOperation(onAppThread);
                                }

                                log.Debug("Finished handling prompt request from executor.");
                            }

                            log.Debug("Finished executing function on executor.");
                        });

                    if (log.IsDebugEnabled) {
                        log.DebugFormat("Creating output data for model '{0}'.", ModelName);
                    }

                    ProgressService.CurrentProgress
                        .ExecuteSubtask(Resources.DataFunctions_CreatingOutputData, () => {
                            outputNameToResult = GetOutputResults(functionInvocation, pendingViewRequestsManagers);
                            executedInformationLink = functionInvocation.ExecutedInformationLinkElement;
                        });

                    if (Model.FunctionDefinition.AllowCaching) {
                        log.Debug("Updating cache.");
                        Model.Cache.ObjectCache.Set(Context,
                            new DataFunctionCacheEntry(outputNameToResult, globalMethodRegistry));
                        Model.Cache.ObjectCache.SetMaxAge(Context, Model.MaxCacheTime);
                    }

                    AuditLogExecutionToServer(true);
                } catch (Exception exception) {
                    AuditLogExecutionToServer(false);
                    operationStatus = WebLogger.OperationStatus.Failed;
                    this.exception = exception;
                    return;
                }

                // Reached only after success, because the catch block returns before this point.
                if (WebLogger.WebTimingLog.IsInfoEnabled) {
                    sw.Stop();
                    WebLogger.WebTimingLog.LogToTimingLog(new WebLogger.TimingLogEventData(WebLogger.TimingOperations.DataFunctionOpen,
                        log4net.Core.Level.Debug, sw.ElapsedMilliseconds, null, null,
                        operationStatus, ModelName, null));
                }
            }

            /// <summary>
            /// Stops the execution stopwatch before logging. When a server logger exists, it audits
            /// the run with the function name, its data history as text, and the elapsed
            /// milliseconds in invariant format.
            /// </summary>
            private void AuditLogExecutionToServer(bool wasSuccess) {
                startedExecuting.Stop();

                ServerLoggerManager serverLoggerManager = Model.Context.GetService<ServerLoggerManager>();
                if (serverLoggerManager != null) {
                    string historyText = DataHistoryTextGenerator.GenerateHistoryText(
                        Model.GenerateDataHistoryCore().BuildDataHistoryTree());
                    serverLoggerManager.AuditLog(ServerLoggerManager.AuditAction.DataFunctionOpen, wasSuccess, null, ModelName,
                        new string[] { ModelName, historyText, startedExecuting.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture) },
                        true, false);
                }
            }


            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="model", Justification="Elteno Legacy code that is needed for data functions")]
            internal static DataFunctionContext CalculateContextForFutureOutputs(DataFunctionImpl model, Dictionary<OutputParameter, List<DataTransformation>> outputToTransformations) {
                DataFunctionContext context = null;

                ProgressService.CurrentProgress.ExecuteSubtask(
                    Resources.DataFunctions_CalculatingContext, () => {
                        var valueContext = model.CreateValueContext();
                        var selectionContext = model.CreateSelectionContext();
                        var definitionContext = model.CreateDefinitionContext();
                        var transformationsContext =
                            new DataFunctionContext(outputToTransformations);
                        var dataConnectionContext = model.CreateDataConnectionContext();
                        context = new DataFunctionContext(valueContext, selectionContext,
                            definitionContext, transformationsContext, dataConnectionContext);
                    });

                return context;
            }

            /// <summary>
            /// For a loading view the transformation part is an empty context, since those runs
            /// skip output transformations. The old result counts as valid only when
            /// ForceCheckContext is set or caching is allowed, and the new context equals the
            /// stored one. Without both, it is always false, so a non-caching function triggered
            /// manually always re-runs.
            /// </summary>
            internal void CalculateContext() {
                if (log.IsDebugEnabled) {
                    log.DebugFormat("Calculating context for model '{0}'.", ModelName);
                }

                ProgressService.CurrentProgress
                    .ExecuteSubtask(Resources.DataFunctions_CalculatingContext, () => {
                        var valueContext = Model.CreateValueContext();
                        var selectionContext = Model.CreateSelectionContext();
                        var definitionContext = Model.CreateDefinitionContext();
                        var dataConnectionContext = Model.CreateDataConnectionContext();
                        var transformationsContext = isLoadingViewExecution
                            ? new DataFunctionContext(Array.Empty<DataFunctionContext>()) // Don't do the context if loading from view
                            : Model.CreateTransformationContext();

                        context = new DataFunctionContext(valueContext, selectionContext, definitionContext,
                            transformationsContext, dataConnectionContext);

                        if (ForceCheckContext || Model.FunctionDefinition.AllowCaching) {
                            oldResultIsStillValid = context.Equals(Model.DataFunctionContext);
                        } else {
                            oldResultIsStillValid = false;
                        }

                        if (log.IsDebugEnabled) {
                            log.DebugFormat(oldResultIsStillValid
                                ? "Old result was still valid for model '{0}'."
                                : "Old result was not valid for model '{0}'.", ModelName);
                        }
                    });
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="model", Justification="Elteno Legacy code that is needed for data functions")]
            private DataFunctionInvocation BuildFunctionInvocation() {
                if (log.IsDebugEnabled) {
                    log.DebugFormat("Building function invocation for model '{0}'.", ModelName);
                }

                DataFunctionInvocation functionInvocation = null;
                ProgressService.CurrentProgress
                    .ExecuteSubtask(Resources.DataFunctions_RetrievingArguments, () => {
                        var executeStreamingDataSnapshotQuery = isLoadingViewExecution;
                        functionInvocation = Model.BuildFunctionInvocation(
                            new ImportContext(new NodeHandleServiceProvider(Model)),
                            executeStreamingDataSnapshotQuery, out executionStatus);
                    });

                return functionInvocation;
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="functionInvocation", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="parameter", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", MessageId="Elteno.Dxp.Data.Cxx.CxxScopedId.CxxCreateDataColumn.CxxCore.get")]
            [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification="Legacy code that is needed for data functions")]
            private Dictionary<string, DataFunctionOutputEntry> GetOutputResults(
                DataFunctionInvocation functionInvocation,
                Dictionary<OutputParameter, PendingViewRequestsManager> pendingViewRequestsManagers) {
                // Builds an InvalidOperation exception with the output name in both the invariant
                // and the localized message, and attaches an UnexpectedDimensionality error that
                // records the count and whether columns or rows were counted.
                void ThrowUnexpectedDimensionality(string outputResultName, string invariantMessage,
                    string localizedMessage, int count, bool isColumns) {
                    var dimensionalityException = ExceptionHelper.InvalidOperation(invariantMessage, outputResultName);
                    var userMessage = Localization.Format(localizedMessage, outputResultName);
                    ExceptionHelper.SetUserMessage(dimensionalityException, userMessage, true);
                    ExceptionHelper.SetContextualData<DataFunctionExecutionError>(dimensionalityException,
                        DataFunctionExecutionError.UnexpectedDimensionality(functionInvocation, userMessage, count, isColumns));
                    throw dimensionalityException;
                }

                // Outputs that the executor did not return are logged and left out, so the result
                // may hold fewer outputs than the definition has.
                var localOutputParameterDataRows = new Dictionary<OutputParameter, DataRowReader>();
                var allLocalDataRows = new List<DataRowReader>();
                foreach (var outputParameter in functionInvocation.DataFunctionDefinition.OutputParameters) {
                    if (!functionInvocation.TryGetOutput(outputParameter.Name,
                        out var outputResultReader)) {
                        if (log.IsWarnEnabled) {
                            log.WarnFormat("Could not find output result for function '{0}' and output '{1}'.",
                                ModelName, outputParameter.Name);
                        }
                    } else {
                        if (log.IsDebugEnabled) {
                            log.DebugFormat("Adding output result reader for function '{0}' and output '{1}'.",
                                ModelName, outputParameter.Name);
                        }

                        localOutputParameterDataRows.Add(outputParameter, outputResultReader);
                        allLocalDataRows.Add(outputResultReader);
                    }
                }

                var modelImpl = this.Model;
                var dataManager = modelImpl.Context.GetService<DataManager>();

                var outputNameToResult = new Dictionary<string, DataFunctionOutputEntry>();
                try {
                    foreach (var outputParameterToRows in localOutputParameterDataRows) {
                        var transformationNotifications = new Dictionary<Guid, DataExecutionInfo>();
                        var appliedTransformations = new List<DataTransformation>();

                        // One reader can back several output parameters, and allLocalDataRows
                        // holds it once per parameter. It is disposed only with its last use. For
                        // example, if A and B share reader R, the list starts as [R, R]: A removes
                        // one R, finds another and keeps R open; B removes the last R and adds it
                        // to cleanup.
                        using (var cleanup = new DisposableCollection()) {
                            DataRowReader dataRowReader = outputParameterToRows.Value;
                            allLocalDataRows.Remove(dataRowReader);
                            if (!allLocalDataRows.Contains(dataRowReader)) {
                                cleanup.Add(dataRowReader);
                            }

                            // Rewinds the reader, since a shared reader may already have been read
                            // for an earlier output.
                            dataRowReader.Reset();

                            // Check if the number of columns returned does match the expected
                            var parameter = outputParameterToRows.Key;
                            var parameterName = outputParameterToRows.Key.Name;
                            // Table outputs may have any number of columns; only column and value
                            // outputs are held to exactly one.
                            if (parameter.ParameterType == ParameterType.Column ||
                                parameter.ParameterType == ParameterType.Value) {
                                if (dataRowReader.Columns.Count < 1) {
                                    if (parameter.ParameterType == ParameterType.Column) {
                                        ThrowUnexpectedDimensionality(parameterName,
                                            "No value was returned for the column output '{0}'.",
                                            Resources
                                                .DataFunctions_NoValueForVector,
                                            dataRowReader.Columns.Count, true);
                                    } else {
                                        ThrowUnexpectedDimensionality(parameterName,
                                            "No value was returned for the value output '{0}'.",
                                            Resources.DataFunctions_NoValueForScalar,
                                            dataRowReader.Columns.Count, true);
                                    }
                                }

                                if (dataRowReader.Columns.Count > 1) {
                                    if (parameter.ParameterType == ParameterType.Column) {
                                        ThrowUnexpectedDimensionality(parameterName,
                                            "Multiple columns were returned when the output '{0}', expected a single column.",
                                            Resources.DataFunctions_MultipleColumnsForVector,
                                            dataRowReader.Columns.Count, true);
                                    } else {
                                        ThrowUnexpectedDimensionality(parameterName,
                                            "Multiple columns were returned when the output '{0}' expected a single value.",
                                            Resources.DataFunctions_MultipleColumnsForScalar,
                                            dataRowReader.Columns.Count, true);
                                    }
                                }
                            }

                            // Loading-view runs keep the raw reader. In other runs, an output with
                            // no mapping is skipped; continue leaves the using block, so its
                            // reader is still cleaned up.
                            if (!isLoadingViewExecution) {
                                if (!modelImpl.OutputsImpl.TryGetValue(
                                    outputParameterToRows.Key,
                                    out var output)) {
                                    if (log.IsWarnEnabled) {
                                        log.WarnFormat("No output mapping defined for result '{0}'.",
                                            parameterName);
                                    }

                                    continue;
                                }

                                if (output.InternalTransformations.Count > 0) {
                                    if (log.IsDebugEnabled) {
                                        log.DebugFormat("Transforming output for function '{0}'",
                                            modelImpl);
                                    }

                                    var context = new ImportContext(Model);
                                    // Each transformation reads the previous reader: with T1 and
                                    // T2, R becomes R1 and then R2. Every connected transformation
                                    // and intermediate reader is added to cleanup, so all of them
                                    // are disposed once the view is built.
                                    foreach (var transformation in output.InternalTransformations) {
                                        var connectedTransformation =
                                            transformation.Connect(context, dataRowReader);
                                        cleanup.Add(connectedTransformation);

                                        // note: don´t remove old dataRowReader, since only references are removed

                                        dataRowReader = connectedTransformation.ExecuteTransformation();
                                        cleanup.Add(dataRowReader);
                                        appliedTransformations.Add(transformation);
                                    }

                                    if (log.IsDebugEnabled) {
                                        log.DebugFormat("Finished transforming output for function '{0}'.",
                                            modelImpl);
                                    }
                                }
                            }

                            // From here the reader is consumed once to create the columns, so it
                            // may no longer be reset.
                            dataRowReader.DisableReset();

                            // Create the result view of the transformed data
                            if (pendingViewRequestsManagers == null ||
                                !pendingViewRequestsManagers.TryGetValue(parameter,
                                    out var pendingViewRequestsManager)) {
                                pendingViewRequestsManager = null;
                            }

                            var cxxSession = dataManager.Context.GetService<CxxSession>();
                            var globalMethodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();

                            var resultView = ColumnFactory.CreateColumns(dataRowReader,
                                ModelName ?? "DataFunction", dataManager.Properties.GetStandardProperties(),
                                dataManager.Properties, globalMethodRegistry, cxxSession, false,
                                new PartialDataLoadReport(), dataRowReader.ResultProperties.Clone(),
                                pendingViewRequestsManager, functionInvocation.MangleColumnNames);

                            // Row counts are only known after the columns exist. For value outputs
                            // the view must hold exactly one row, and a rejected view is disposed
                            // before the exception propagates.
                            try {
                                foreach (var transformation in appliedTransformations) {
                                    transformationNotifications[transformation.Id] =
                                        DataExecutionInfo.Create(transformation.LoadReport);
                                }

                                if (parameter.ParameterType == ParameterType.Value) {
                                    if (resultView.Columns[0].RowValues.Count < 1) {
                                        ThrowUnexpectedDimensionality(parameterName,
                                            "No value was returned for the value output '{0}'.",
                                            Resources.DataFunctions_NoValueForScalar,
                                            resultView.Columns[0].RowValues.Count, false);
                                    }

                                    if (resultView.Columns[0].RowValues.Count > 1) {
                                        ThrowUnexpectedDimensionality(parameterName,
                                            "Multiple rows were returned when the output '{0}' expected a single value.",
                                            Resources.DataFunctions_MultipleRowsForScalar,
                                            resultView.Columns[0].RowValues.Count, false);
                                    }
                                }
                            } catch {
                                resultView.Dispose();
                                throw;
                            }

                            var subResult = new DataFunctionOutputEntry(resultView,
                                transformationNotifications);
                            outputNameToResult.Add(parameterName, subResult);
                        }
                    }
                } catch {
                    foreach (var dataRow in allLocalDataRows) {
                        dataRow.Dispose();
                    }

                    foreach (var subResult in outputNameToResult) {
                        subResult.Value.ProducerResult.Dispose();
                    }
                    throw;
                }

                return outputNameToResult;
            }

            [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
            [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", MessageId="DataFunction.DataFunctionImpl.DataFunctionWorkItemState.disposed", Justification="Elteno Legacy code that is needed for data functions")]
            public void Dispose() {
                if (disposed) {
                    return;
                }

                if (OutputResults != null) {
                    foreach (var outputEntry in OutputResults) {
                        outputEntry.Value.ProducerResult.Dispose();
                    }
                }

                disposed = true;
            }

            /// <summary>
            /// Resolves services through a handle, so lookups follow the handle's Node and return
            /// null when it has none.
            /// </summary>
            private sealed class NodeHandleServiceProvider : IServiceProvider {
                private readonly DocumentNodeHandle<DataFunctionImpl> handle;

                public NodeHandleServiceProvider(DataFunctionImpl model) {
                    this.handle = new DocumentNodeHandle<DataFunctionImpl>(model);
                }

                public object GetService(Type serviceType) {
                    return handle.Node?.GetService(serviceType);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="0", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId="System.String.Format(System.IFormatProvider,System.String,System.Object)", Justification="Needed services are not available in .NET Core")]
        private ExecutionStatus AddInputArgument(
            DataFunctionInvocationBuilder functionInvocationBuilder,
            InputParameter inputArgument,
            bool executeStreamingDataSnapshotQuery) {
            if (!InputsImpl.TryGetValue(inputArgument, out var functionInput)) {
                if (!inputArgument.IsOptional) {
                    if (log.IsWarnEnabled) {
                        log.WarnFormat("Missing non-optional input argument '{0}'.", inputArgument.Name);
                    }

                    var invariantMessage = "Missing non - optional input argument '" + inputArgument.Name + "'";
                    var localizedMessage = Localization.Format(Resources.DataFunctions_MissingNonOptionalInputArgument, inputArgument.Name);
                    return ExecutionStatus.InvalidInput(NotificationType.Error, invariantMessage, localizedMessage);
                }

                if (log.IsDebugEnabled) {
                    log.DebugFormat("Missing optional input argument '{0}'.", inputArgument.Name);
                }

                return ExecutionStatus.ValidInput();
            }

            ExecutionStatus executionStatus =
                functionInput.GetInput(inputArgument, functionInvocationBuilder.MangleColumnNames, GetExecutionStatus, executeStreamingDataSnapshotQuery, false, out DataRowReader dataRowReader);

            if (executionStatus.IsValid) {
                functionInvocationBuilder.AddInput(inputArgument.Name, dataRowReader);
            }

            return executionStatus;
        }

        /// <summary>
        /// Maps a status code to a pair of messages in which {0} still stands for the parameter
        /// name; both are formatted with the name at the end. Some codes take extra lines from
        /// args: for ArgumentReturnedAnInvalidDataType, args[0] is the returned type and args from
        /// index 1 are the allowed types, one per line. OverExpressionsNotAllowed and unknown codes
        /// throw.
        /// </summary>
        internal virtual  ExecutionStatus GetExecutionStatus(
            InputParameter inputParameter, ExecutionStatusCode statusCode, Exception ex, object[] args) {
            string invariantMessage;
            string localizedMessage;
            switch (statusCode) {
                case ExecutionStatusCode.ArgumentHasReferencesToMultipleTables:
                    invariantMessage = AppendLines("The argument '{0}' should only refer to one table but found tables:", args);
                    localizedMessage = AppendLines(Resources.ArgumentHasReferencesToMultipleTables, args);
                    break;

                case ExecutionStatusCode.ArgumentCouldNotBeParsedCorrectly:
                    invariantMessage = AppendLines("The argument '{0}' could not be parsed correctly. Details:", new object[] { ex.Message });
                    localizedMessage = AppendLines(Resources.ArgumentCouldNotBeParsedCorrectly, new object[] { ex.GetUserMessageOrMessage() });
                    break;

                case ExecutionStatusCode.ExpectedSingleValueButGotMultiple:
                    invariantMessage = "Argument '{0}' returned multiple values but expected a single value.";
                    localizedMessage = Resources.ExpectedSingleValueButGotMultiple;
                    break;

                case ExecutionStatusCode.CouldNotFindMarkingOrFiltering:
                    invariantMessage = "Argument '{0}' referenced a marking or filtering that could not be found.";
                    localizedMessage = Resources.CouldNotFindMarkingOrFiltering;
                    break;

                case ExecutionStatusCode.ArgumentCouldNotBeTypeChecked:
                    invariantMessage = AppendLines("Argument '{0}' could not be type checked. Details:", new object[] { ex.Message });
                    localizedMessage = AppendLines(Resources.ArgumentCouldNotBeTypeChecked, new object[] { ex.GetUserMessageOrMessage() });
                    break;

                case ExecutionStatusCode.ArgumentReturnedAnInvalidDataType:
                    invariantMessage = AppendLines("Argument '{0}' is of data type " + args[0] + " which is not automatically castable to any of the allowed datatypes:", args, 1);
                    localizedMessage = AppendLines(Localization.Format(Resources.ArgumentReturnedAnInvalidDataType, "{0}", args[0]), args, 1);
                    break;

                case ExecutionStatusCode.RowCountLimitExceededForArgument:
                    invariantMessage = "Row count limit exceeded for argument '{0}'.";
                    localizedMessage = Resources.RowCountLimitExceededForArgument;
                    break;

                case ExecutionStatusCode.ExpectedOneExpression:
                    // "{0}" is passed in as the first format argument so that the placeholder
                    // survives this formatting step. With args[0] = 3, the text reads "The
                    // argument '{0}' is of <type> type ... Found 3 expressions instead." The final
                    // FormatInvariant then puts the parameter name in place of {0}.
                    invariantMessage = Localization.FormatInvariant("The argument '{0}' is of {1} type that only accepts one expression. Found {2} expressions instead.", "{0}", inputParameter.ParameterType, args[0]);
                    localizedMessage = Localization.Format(Resources.ArgumentExpectedOnlyOneExpression, "{0}", inputParameter.ParameterType, args[0]);
                    break;

                case ExecutionStatusCode.CouldNotFindProperty:
                    invariantMessage = "Argument '{0}' referenced a property that could not be found.";
                    localizedMessage = Resources.CouldNotFindProperty;
                    break;

                case ExecutionStatusCode.EmptyExpressionProbablyDueToNoMatchingCSearchColumns:
                    invariantMessage =
                        "Argument '{0}' evaluated to an empty expression - probably due to not finding any matching columns";
                    localizedMessage = Resources.ArgumentEmptyExpressionPossiblyDueToColumnSearch;
                    break;

                case ExecutionStatusCode.GroupingWithoutColumns:
                    invariantMessage = "Grouping expression for argument '{0}' contains no columns.";
                    localizedMessage = Resources.GroupingWithoutColumns;
                    break;

                case ExecutionStatusCode.NonAggregatedExpressionWithGrouping:
                    invariantMessage = "Expression for argument '{0}' is not aggregated.";
                    localizedMessage = Resources.NonAggregatedExpressionWithGrouping;
                    break;

                case ExecutionStatusCode.DataTablePropertyWithoutTableReference:
                    invariantMessage = "Argument '{0}' contains a data table property function call which cannot be used since the expression doesn't contain any reference to a data table.";
                    localizedMessage = Resources.DataTablePropertyWithoutTableReference;
                    break;

                case ExecutionStatusCode.FilterCannotBeApplied:
                    invariantMessage = "Filtering cannot be applied for argument '{0}'.";
                    localizedMessage = Resources.FilteringCannotBeApplied;
                    break;

                case ExecutionStatusCode.OverExpressionsNotAllowed:
                    throw ExceptionHelper.NotImplemented($"Datafunctions unexpectedly stopped supporting over expressions");

                default:
                    throw new EnumNotImplementedException<ExecutionStatusCode>(statusCode);
            }

            return ExecutionStatus.InvalidInput(NotificationType.Error, Localization.FormatInvariant(invariantMessage, inputParameter.Name),
                    Localization.Format(localizedMessage, inputParameter.Name));
        }

        /// <summary>
        /// Writes the title and then each element of lines from startIndex, each on its own line.
        /// For example, title T, lines [int, a, b] and startIndex 1 give T, a and b on three lines,
        /// each followed by a newline. Every element is cast to string.
        /// </summary>
        internal static string AppendLines(string title, object[] lines, int startIndex=0) {
            var sb = new StringBuilder();
            sb.AppendLine(title);
            for (int i = startIndex; i < lines.Length; i++) {
                sb.AppendLine((string)lines[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds every input argument even after one fails and combines their statuses, so the
        /// status reports all invalid inputs at once. The invocation is built even when the status
        /// is invalid; the caller checks the status and disposes the invocation. If an exception is
        /// thrown, the builder is cleaned up and the exception rethrown.
        /// </summary>
        private DataFunctionInvocation BuildFunctionInvocation(
            ImportContext importContext, bool executeStreamingDataSnapshotQuery,
            out ExecutionStatus executionStatus) {
            if (log.IsDebugEnabled) {
                log.DebugFormat("Building function invocation for function '{0}'.", this);
            }

            var functionInvocationBuilder = new DataFunctionInvocationBuilder(
                FunctionDefinition,
                importContext, Name);

            try {
                functionInvocationBuilder.MangleColumnNames = MangleColumnNames;
                var builder = new ImmutableDictionaryBuilder<string, string>(AdditionalSettings);
                functionInvocationBuilder.AdditionalSettings = builder.Build();

                ExecutionStatus currentStatus = ExecutionStatus.ValidInput();
                foreach (var inputArgument in FunctionDefinition.InputParameters)
                {
                    ExecutionStatus argumentStatus = AddInputArgument(functionInvocationBuilder, inputArgument, executeStreamingDataSnapshotQuery);
                    currentStatus = ExecutionStatus.Combine(currentStatus, argumentStatus);
                }

                executionStatus = currentStatus;
            } catch {
                functionInvocationBuilder.Cleanup();
                throw;
            }

            return functionInvocationBuilder.Build();
        }

        /// <summary>
        /// Invariant keeper: when the executor registry knows a newer identifier for the
        /// definition's service type, the definition is rebuilt with that identifier.
        /// </summary>
        private void UpdateTypeIdentifiers() {
            var functionExecutorRegistry = Context.GetService<FunctionExecutorRegistry>();
            var serviceType = FunctionDefinition.ServiceType;
            if (functionExecutorRegistry.TryGetUpdatedTypeIdentifier(serviceType,
                out var updatedTypeIdentifier)) {
                var builder = new DataFunctionDefinitionBuilder(FunctionDefinition);
                builder.ServiceType = updatedTypeIdentifier;
                functionDefinition.Value = builder.Build();
            }
        }

        /// <summary>
        /// Setting the current value does nothing. Otherwise the change happens in a transaction,
        /// together with an Execute when the new value is Automatic and autoExecute is set.
        /// </summary>
        private void SetUpdateBehavior(DataFunctionUpdateBehavior dataFunctionUpdateBehavior, bool autoExecute) {
            if (updateBehavior.Value == dataFunctionUpdateBehavior) {
                return;
            }

            Transactions.ExecuteTransaction(() => {
                updateBehavior.Value = dataFunctionUpdateBehavior;
                if (updateBehavior.Value == DataFunctionUpdateBehavior.Automatic &
                    autoExecute) {
                    Execute();
                }
            });
        }

        internal void SetUpdateBehaviorWithoutExecution(DataFunctionUpdateBehavior dataFunctionUpdateBehavior) {
            SetUpdateBehavior(dataFunctionUpdateBehavior, false);
        }

        /// <summary>
        /// The five Create*Context methods each build one part of the context that CalculateContext
        /// and NeedsRefreshComputer_ compare: definition with inputs, selections, input values,
        /// output transformations, and data connection.
        /// </summary>
        private DataFunctionContext CreateDefinitionContext() {
            return new DataFunctionContext(FunctionDefinition, InputsImpl.GetAsKeyValuePairs());
        }

        private DataFunctionContext CreateSelectionContext() {
            return new DataFunctionContext(GetSelectionReferences());
        }

        private DataFunctionContext CreateValueContext() {
            return new DataFunctionContext(GetInputValuesReferences());
        }

        private DataFunctionContext CreateTransformationContext() {
            return new DataFunctionContext(OutputsImpl);
        }

        internal bool IsCustom() {
            var executor = Context.GetService<DataFunctionExecutorService>().
                GetFunctionExecutor(FunctionDefinition.ServiceType);
            return executor.IsCustom;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="members", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="libraryDependencies", Justification="Legacy code that is needed for data functions")]
        [DoNotUseOutsideAssembly]
        internal HashSet<Guid> GetLibraryDependencies() {
            var libraryDependencies = new HashSet<Guid>();

            if (FunctionDefinition.HasLibraryIdentifier) {
                libraryDependencies.Add(FunctionDefinition.LibraryIdentifier);
            }

            foreach (var outputEntry in OutputsImpl) {
                foreach (var transformation in outputEntry.Transformations) {
                    libraryDependencies.AddRange(transformation.GetLibraryDependencies());
                }
            }

            libraryDependencies.AddRange(GetLibraryDependenciesCore());

            return libraryDependencies;
        }

        [DoNotUseOutsideAssembly]
        internal void ClearContext() {
            context.Value = new UniqueProducerContext();
        }

        [DoNotUseOutsideAssembly]
        internal HashSet<DataTable> GetOutputTables() {
            var outputTables = new HashSet<DataTable>(ReferenceEqualityComparer<DataTable>.Default);
            foreach (var output in OutputsImpl) {
                if (output.Reference is ExternalProducerReference reference && reference.HasReference) {
                    outputTables.Add(reference.Producer.Context.GetAncestor<DataTable>());
                }
            }

            return outputTables;
        }

        internal HashSet<DataColumnProducer> GetOutputProducers() {
            var outputProducers = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default);
            foreach (var output in OutputsImpl) {
                if (output.Reference is ExternalProducerReference reference && reference.HasReference) {
                    outputProducers.Add((DataColumnProducer)reference.Producer);
                }
            }

            return outputProducers;
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="cycleMessage")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="collection", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="dependency", Justification="Legacy code that is needed for data functions")]
        internal bool IsCyclic(out string cycleMessage) {
            var directDependencies =
                new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);
            var indirectDependencies =
                new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default);

            foreach (var outputEntry in OutputsImpl) {
                outputEntry.ProvideDependencies(directDependencies, indirectDependencies);
            }

            var allDependencies = new HashSet<IDependentComponent>();
            allDependencies.AddRange(directDependencies);
            allDependencies.AddRange(indirectDependencies);

            return DataManager.IsCyclic(this, allDependencies, true, out cycleMessage);
        }

        /// <summary>
        /// A queue size of 1 limits how many pending runs the dispatcher holds. The worker-model
        /// handler is what starts automatic runs.
        /// </summary>
        internal WorkDispatcher<DataFunctionWorkItem> CreateWorkDispatcher() {
            if (log.IsDebugEnabled) {
                log.DebugFormat("Creating work dispatcher for function '{0}'.", this);
            }

            var workManager = Context.GetService<WorkManager>();
            var workDispatcherFactory = new DataFunctionWorkerFactory();
            workManager.CreateDispatcher(workDispatcherFactory, this,
                out WorkDispatcher<DataFunctionWorkItem> workDispatcher);
            workDispatcher.MaxQueueSize = 1;
            workDispatcher.AddWorkerModelChangedHandler(WorkerModelChangedHandler);
            return workDispatcher;
        }

        /// <summary>
        /// Marks the transaction so that the automatic handler does not also queue a run. The job
        /// then starts once the command history is idle, on a worker-thread executor, and only if
        /// the node is still attached by then. The callback is invoked when the run has been
        /// handled.
        /// </summary>
        internal void Execute(DataFunctionCompletionCallback callback) {
            if (log.IsDebugEnabled) {
                log.DebugFormat("Manually executing function with callback '{0}'.", this);
            }

            TransactionContext.SetInfo(this, "ShouldExecuteAutomatically", false);
            CommandHistory.ExecuteWhenIdle(
                new WorkerThreadExecutor(
                    () => {
                        if (IsAttached) {
                            StartJob(callback, false);
                        }
                    }));
        }

        /// <summary>
        /// Shows the prompt for the ancestor DataFunction and reports whether the user confirmed
        /// with Ok. It throws if there is no DataFunction ancestor.
        /// </summary>
        internal virtual bool Edit() {
            var dataFunction = Context.GetAncestor<DataFunction>();
            if (dataFunction == null) {
                throw ExceptionHelper.InvalidOperation("Could not find DataFunction for function '{0}'.", this);
            }

            return Context.GetService<PromptService>().Prompt(dataFunction) == PromptResult.Ok;
        }

        /// <summary>
        /// Iterator that yields the definition's prompt requests, then schedules a run once the
        /// caller has enumerated them all. MoveNext runs inside a try with a catch because C# does
        /// not allow yield return inside such a block. A DataFunctionExecutorException at any step
        /// becomes an error notification and ends enumeration without scheduling a run.
        /// </summary>
        internal IEnumerable<PromptRequest> ExecuteDuringLoad() {
            var notificationService = Context.GetService<NotificationService>();
            IEnumerator<PromptRequest> promptRequests;
            try {
                promptRequests = GetPromptRequests().GetEnumerator();
            } catch (DataFunctionExecutorException ex) {
                notificationService.AddErrorNotification(FailedToExecuteMessage, ex.InnerException);
                yield break;
            }

            using (promptRequests) {
                while (true) {
                    PromptRequest promptRequest;
                    try {
                        if (!promptRequests.MoveNext()) {
                            break;
                        }

                        promptRequest = promptRequests.Current;
                    } catch (DataFunctionExecutorException ex) {
                        notificationService.AddErrorNotification(FailedToExecuteMessage, ex.InnerException);
                        yield break;
                    }

                    yield return promptRequest;
                }
            }

            if (log.IsDebugEnabled) {
                log.DebugFormat("Manually executing function '{0}'.", this);
            }

            TransactionContext.SetInfo(this, "ShouldExecuteAutomatically", false);
            // The stored context is discarded before the run is scheduled.
            ClearContext();
            CommandHistory.ExecuteWhenIdle(
                new WorkerThreadExecutor(
                () => {
                    if (IsAttached) {
                        StartJob(false);
                    }
                }));
        }

        /// <summary>
        /// Manual run: no context check is forced, and the job is deferred until the command
        /// history is idle and skipped if the node has been detached.
        /// </summary>
        public void Execute() {
            if (log.IsDebugEnabled) {
                log.DebugFormat("Manually executing function '{0}'.", this);
            }

            TransactionContext.SetInfo(this, "ShouldExecuteAutomatically", false);
            CommandHistory.ExecuteWhenIdle(
                new WorkerThreadExecutor(
                () => {
                    if (IsAttached) {
                        StartJob(false);
                    }
                }));
        }

        /// <summary>
        /// Runs the function on the calling thread inside an internal transaction. The transaction
        /// is committed only if execution and result handling did not throw. Errors are either
        /// rethrown or, when throwOnException is false, reported as notifications and swallowed. It
        /// returns whether the document was updated, and false after a swallowed failure.
        /// </summary>
        public bool ExecuteSynchronously(bool throwOnException) {
            if (log.IsDebugEnabled) {
                log.DebugFormat("Synchronously executing function '{0}'.", this);
            }

            bool hasUpdatedDocument = false;
            try {
                using (var transaction = BeginInternalTransaction(true, false)) {
                    using (var workItemState = new DataFunctionWorkItemState(this)) {
                        workItemState.Execute();
                        HandleResults(null, workItemState, false, true, !throwOnException);
                        hasUpdatedDocument = workItemState.HasUpdatedDocument;
                    }
                    transaction.FlagForCommit();
                }
            }
            catch {
                if (throwOnException) {
                    throw;
                }
            }
            return hasUpdatedDocument;
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="isCanceled", Justification="Legacy code that is needed for data functions")]
        internal virtual void SetExecutedInformationLink(InformationLinkElement informationLink) {
        }

        /// <summary>
        /// Builds the work item for StartJob. The optional completion callback reads
        /// HasUpdatedDocument and returns the item in a finally block. ResultHandler is pushed on
        /// every item.
        /// </summary>
        private DataFunctionWorkItem CreateWorkItem(DataFunctionCompletionCallback callback,
            bool forceCheckContext) {
            var workItem = new DataFunctionWorkItem(new DataFunctionWorkItemState(this){ ForceCheckContext = forceCheckContext });

            if (callback != null) {
                WorkItemHandler<DataFunctionWorkItem> callbackHandler = (handlerWorkItem) => {
                    // Retrieve the state before anything can destroy it.
                    var state = handlerWorkItem.State;

                    var hasUpdatedDocument = state.HasUpdatedDocument;
                    try {
                        callback(hasUpdatedDocument);
                    } finally {
                        handlerWorkItem.ReturnItem();
                    }
                };

                workItem.PushResultHandler(callbackHandler);
            }

            workItem.PushResultHandler(ResultHandler);
            return workItem;
        }

        /// <summary>
        /// Together with GetSelectionReferences, this splits every input's references into two
        /// disjoint groups: all mapper references plus the non-selection generic ones here, and the
        /// selection ones there. Each group feeds its own part of the context.
        /// </summary>
        private IEnumerable<MapperReference> GetInputValuesReferences() {
            foreach (var input in InputsImpl) {
                foreach (var nameMapperReference in input.MapperReferences) {
                    yield return nameMapperReference;
                }

                foreach (var genericReference in input.GenericNameMapper.Values) {
                    if (!(genericReference is SelectionMapperReference)) {
                        yield return genericReference;
                    }
                }
            }
        }

        private IEnumerable<MapperReference> GetSelectionReferences() {
            foreach (var input in InputsImpl) {
                foreach (var genericReference in input.GenericNameMapper.Values) {
                    if (genericReference is SelectionMapperReference) {
                        yield return genericReference;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike GetSettingsTrigger, this one leaves out update behavior and transformation
        /// changes, so switching Manual/Automatic or editing transformations does not by itself
        /// fire the automatic handler. It includes streaming data arrival.
        /// </summary>
        private Trigger GetWorkerModelTrigger() {
            var outputsTrigger =
                Trigger.CreatePropertyTrigger(outputs, DataFunctionOutputCollectionImpl.PropertyNames.Outputs);
            var outputsContentTrigger = Trigger.CreateSubTreeTrigger(outputs, typeof(DataFunctionOutputImpl),
                DataFunctionOutputImpl.PropertyNames.InputToTakeSelectionsFrom);
            var definitionTrigger =
                Trigger.CreatePropertyTrigger(this, PropertyNames.FunctionDefinition);
            var inputsTrigger =
                Trigger.CreatePropertyTrigger(inputs,
                    DataFunctionInputCollectionImpl.PropertyNames.AnyInputChanged);

            return Trigger.CreateCompositeTrigger(definitionTrigger, inputsTrigger, outputsContentTrigger,
                outputsTrigger, GetStreamingDataTrigger());
        }

        /// <summary>
        /// NeedsRefresh is exposed as an event relay under the public name, driven by the same
        /// trigger as the private runtime property that holds the value.
        /// </summary>
        private void InitializeRuntimeProperties(
            out RuntimeProperty<bool> needsRefresh,
            out RuntimeProperty<ImmutableObjectCache<DataFunctionContext, DataFunctionCacheEntry>> cache) {
            CreateEventRelay(PropertyNames.NeedsRefresh, NeedsRefreshTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateRuntimeProperty(PrivatePropertyNames.NeedsRefreshImpl, out needsRefresh, NeedsRefreshTrigger,
                NeedsRefreshComputer);
            CreateRuntimeProperty(PrivatePropertyNames.Cache, out cache, CacheTrigger, CacheComputer);
        }

        /// <summary>
        /// Flags every output as refreshing and returns one action that undoes all of them, in the
        /// same output order.
        /// </summary>
        private Action SetRefreshing() {
            var resetActions = new List<Action>();
            foreach (var output in OutputsImpl) {
                resetActions.Add(output.SetRefreshing());
            }

            return () => {
                foreach (var resetAction in resetActions) {
                    resetAction();
                }
            };
        }

        private void StartJob(bool forceCheckContext) {
            StartJob(null, forceCheckContext);
        }

        /// <summary>
        /// Registers a background job (removed when the work item is disposed), lets the dispatcher
        /// auto-cancel queued work only for Automatic functions, and puts the item at the front of
        /// the queue for the current view.
        /// </summary>
        private void StartJob(DataFunctionCompletionCallback callback, bool forceCheckContext) {
            if (log.IsDebugEnabled) {
                log.DebugFormat("Adding job for function '{0}'.", this);
            }

            var workItem = CreateWorkItem(callback, forceCheckContext);
            workItem.State.BackgroundJobTrackerService.AddJob();
            var workDispatcher = WorkDispatcher;
            workDispatcher.AutoCancel = UpdateBehavior == DataFunctionUpdateBehavior.Automatic;
            workDispatcher.AddFirst(workItem, DocumentView.Current);
        }

        /// <summary>
        /// Picks the data overview icon: the category's relative icon path first, then a custom
        /// icon, then the built-in data function image. All three use the function's name.
        /// </summary>
        protected virtual DataSourceNode GetDataSourceNodeCore() {
            if (FunctionDefinition?.Category.IconPathRelative != null) {
                return DataSourceNode.CreateFullPath(FunctionDefinition?.Category.IconPathRelative, Name);
            }

            if (FunctionDefinition?.CustomIcon != null) {
                return DataSourceNode.CreateCustom(FunctionDefinition?.CustomIcon, Name);
            }

            return DataSourceNode.Create("DataFunction.svg", Name);
        }

        /// <summary>
        /// By default there is no data connection part, so that slot of the context is null.
        /// </summary>
        protected virtual DataFunctionContext CreateDataConnectionContext() {
            return null;
        }

        /// <summary>
        /// The keeper's trigger is Trigger.NeverTrigger, so UpdateTypeIdentifiers does not run in
        /// response to a property change.
        /// </summary>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
            base.DeclareInternalEventHandlers(eventManager);

            Trigger typeIdentifierTrigger = Trigger.NeverTrigger;

            // Check if type identifier have been updated and change it for the function.
            eventManager.AddInvariantKeeper(
                UpdateTypeIdentifiers,
                PrivatePropertyNames.UpdateTypeIdentifiers,
                typeIdentifierTrigger);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="1", Justification="Legacy code that is needed for data functions")]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, functionDefinition);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Inputs, inputs);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Outputs, outputs);
            SerializeProperty(info, context, updateBehavior);
            SerializeProperty(info, context, visible);
            SerializeProperty(info, context, additionalSettings);

            if (context.GetPersistingVersion().IsLessThan(44, 0)) {
                info.AddValue("ValueContext", new DataFunctionContext());
                info.AddValue("SelectionContext", new DataFunctionContext());
                info.AddValue("DefinitionContext", new DataFunctionContext());
                info.AddValue("TransformationsContext", new DataFunctionContext());
            }

            if (context.State == StreamingContextStates.Persistence) {
                SerializeContext(info, context);
            } else {
                SerializeProperty(info, context, this.context);
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="context", Justification="Implemented for overriding.")]
        protected virtual void SerializeContext(SerializationInfo info, StreamingContext context) {
            SerializeProperty(info, context, this.context);
        }

        protected virtual HashSet<Guid> GetLibraryDependenciesCore() {
            return new HashSet<Guid>();
        }

        /// <summary>
        /// Replacing the definition goes through the undoable property, so it fires the definition
        /// triggers and can be undone.
        /// </summary>
        protected void SetFunctionDefinition(DataFunctionDefinition functionDefinition) {
            this.functionDefinition.Value = functionDefinition;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Legacy code that is needed for data functions")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId="outputMapping", Justification="Legacy code that is needed for data functions")]
        protected virtual DataHistoryBuilder GenerateDataHistoryCore() {
            var dataHistory =
                DataHistoryBuilder.CreateSelectMenuPath(UIPath.Data.AddContent);

            FunctionDefinition.GenerateDataHistory(dataHistory, true);

            dataHistory.AddDetail(Resources.DataTableHistory_UpdateBehavior,
                UpdateBehavior == DataFunctionUpdateBehavior.Automatic
                    ? Resources.DataTableHistory_Automatic
                    : Resources.DataTableHistory_Manual);

            var inputDataFunction = Context.GetAncestor<DataFunction>();

            var inputsBuilder = dataHistory.AddDetailGroup(Resources.DataTableHistory_Inputs);
            foreach (var parameter in inputDataFunction.DataFunctionDefinition.InputParameters) {
                if (inputDataFunction.Inputs.TryGetValue(parameter, out var input)) {
                    var inputBuilder = inputsBuilder.AddUnnamedItem();
                    inputBuilder.AddDetail(Resources.DataTableHistory_Name, parameter.Name);
                    input.AddDataHistory(inputBuilder);
                }
            }

            var outputsBuilder = dataHistory.AddDetailGroup(Resources.DataTableHistory_Outputs);
            foreach (var parameter in inputDataFunction.DataFunctionDefinition.OutputParameters) {
                if (inputDataFunction.Outputs.TryGetValue(parameter, out var output)) {
                    var outputBuilder = outputsBuilder.AddUnnamedItem();
                    outputBuilder.AddDetail(Resources.DataTableHistory_Name, parameter.Name);
                    output.OutputMappingImpl.AddDataHistory(outputBuilder);
                }
            }

            return dataHistory;
        }
    }
#pragma warning restore CS0618 // Type or member is obsolete
}
