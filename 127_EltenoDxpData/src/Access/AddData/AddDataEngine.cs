/*
 * Runs the interactive process of adding data to a document. BeginAddData enters the modal state
 * and obtains an open-data handle. StartFlow wraps a flow in a CurrentFlow that holds an
 * aggregated transaction, then walks its steps with PerformNextStep and HandleStep, which pass
 * each step's view models to the view handler together with callbacks for next, back and error.
 * When a flow runs out of steps, its committed inputs become recommendations shown in a summary
 * step. Finish and End close the process: on success they commit, they raise Done, restore the
 * view, dispose the handle and reset currentInfo, currentFlow and IsInProgress.
 */
using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using DataManager = Elteno.Dxp.Data.DataManager;
using Elteno.Dxp.Data.Computations;


namespace Elteno.Dxp.Data.Access.AddData
{
	/// <summary>
	/// Defines a flow for configuring new data to be added.
	/// </summary>
	/// <threadsafety static="true" instance="false"/>
    internal sealed class AddDataEngine : IAddDataEngine
	{
        /// <summary>
        /// Shared by all instances; used only for debug tracing of flow starts, cancellations and
        /// endings.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(AddDataEngine));
        private readonly IAddDataViewHandler viewHandler;
        /// <summary>
        /// Null means no explicit info was supplied, in which case CurrentAddDataInfo substitutes a
        /// default AddData destination; End resets it to null.
        /// </summary>
        private AddDataInfo currentInfo;
        /// <summary>
        /// Created lazily in BeginAddData and disposed and nulled in End, so it exists only while
        /// IsInProgress is true; the DataManager property dereferences it without a check.
        /// </summary>
        private IOpenDataHandle currentOpenDataHandle;
        /// <summary>
        /// Invoked by BeginAddData only when no handle is held, so one handle serves the whole
        /// process.
        /// </summary>
        private readonly Func<IOpenDataHandle> openDataHandleCreator;
        /// <summary>
        /// Non-null exactly from StartFlow until CancelCurrentFlow or End, which is what
        /// HasStartedFlow reports; it also owns the flow's aggregated transaction and the caller's
        /// disposable.
        /// </summary>
        private CurrentFlow currentFlow;
        private readonly Func<bool> isDataCanvasVisible;
        /// <summary>
        /// Checked in Finish against the first added table; a true result suppresses the data
        /// panel.
        /// </summary>
        private Func<DataTable, bool> hasInitialVisualizationPredicate;
        /// <summary>
        /// Called by AddModVisualizationToActivePageUsingModFile with the file path and origin,
        /// before the optional file handle is disposed.
        /// </summary>
        private readonly Action<string, string> addModVisualizationToActivePageUsingModFile;

        /// <summary>
        /// Every service except the MRU list is obtained through RequireService, while the MRU list
        /// uses GetService and so may be null in the context. The controller is stored only inside
        /// the context, which is where AddDataController reads it.
        /// </summary>
        public AddDataEngine(IServiceProvider serviceProvider, Action<string, string> addModVisualizationToActivePageUsingModFile, Func<IOpenDataHandle> openDataHandleCreator, AddDataController controller, IAddDataViewHandler viewHandler, Func<bool> isDataCanvasVisiblePredicate, Func<DataTable, bool> hasInitialVisualizationPredicate)
        {
            ServiceProvider = serviceProvider;
            this.addModVisualizationToActivePageUsingModFile = addModVisualizationToActivePageUsingModFile;
            this.openDataHandleCreator = openDataHandleCreator;
            this.viewHandler = viewHandler;
            this.isDataCanvasVisible = isDataCanvasVisiblePredicate;
            this.hasInitialVisualizationPredicate = hasInitialVisualizationPredicate;
            // The context is built once here and shared by every flow this engine starts, so flows
            // see the same prompt, license and preference services.
            Context = new AddDataFlowContext(serviceProvider.RequireService<NotificationService>(),
                                             serviceProvider.RequireService<PromptService>(),
                                             serviceProvider.RequireService<IPromptUserService>(),
                                             serviceProvider.RequireService<CxxSession>(),
                                             serviceProvider.RequireService<GlobalMethodRegistry>(),
                                             controller,
                                             serviceProvider.RequireService<LicenseManager>(),
                                             serviceProvider.RequireService<PreferenceManager>(),
                                             serviceProvider.GetService<MRUListService>());
        }

        #region IAddDataEngine Members

        /// <summary>
        /// Gets the current add data info, representing what data to add and where to add it to. Calling <see cref="M:Elteno.Dxp.Data.Access.AddData.IAddDataEngine.Cancel" />
        /// or <see cref="M:Elteno.Dxp.Data.Access.AddData.IAddDataEngine.Finish(System.Collections.Generic.List{Elteno.Dxp.Data.DataRecommendations.AddDataOutputExecutionResult},Elteno.Dxp.Data.DataDestination)" /> resets the
        /// info to null. By default, the 'add data' DataDestination is used.
        /// </summary>
        public AddDataInfo CurrentAddDataInfo
        {
            get
            {
                // When no info is set, a new default object is built on every read, so changes
                // made to the returned instance are not kept between reads.
                return currentInfo ?? new AddDataInfo(DataDestination.AddData);
            }
        }

        /// <summary>
        /// Gets or sets a boolean that represents whether the add data process is in progress or not.
        /// The add data process is considered to be in progress between 
        /// <see cref="M:Elteno.Dxp.Data.Access.AddData.IAddDataEngine.StartFlow(Elteno.Dxp.Data.Access.AddData.AddDataFlow,Elteno.Dxp.Framework.DocumentModel.AggregatedTransactionHandle)" /> and
        /// <see cref="M:Elteno.Dxp.Data.Access.AddData.IAddDataEngine.OpenLocalFiles(System.Collections.Generic.IReadOnlyCollection{System.String})" /> and <see cref="M:Elteno.Dxp.Data.Access.AddData.IAddDataEngine.Finish(System.Collections.Generic.List{Elteno.Dxp.Data.DataRecommendations.AddDataOutputExecutionResult},Elteno.Dxp.Data.DataDestination)" />.
        /// </summary>
        public bool IsInProgress { get; private set; }

        /// <summary>
        /// Gets a boolean indicating whether a flow has been started (and has not yet finished).
        /// </summary>
        public bool HasStartedFlow
        {
            get
            {
                return currentFlow != null;
            }
        }

        /// <summary>
        /// Gets the flow context for this instance.
        /// </summary>
        public AddDataFlowContext Context { get; }

        /// <summary>
        /// Gets the DataManager, to which the data will be added to. If there is no current DataManager (because no flow is in progress), calling this will throw an exception.
        /// </summary>
        public DataManager DataManager
        {
            get
            {
                // Outside a running process currentOpenDataHandle is null, so reading this before
                // BeginAddData or after End throws a NullReferenceException.
                return currentOpenDataHandle.DataManager;
            }
        }

        /// <summary>
        /// Gets the services that are avaliable to select mechanisms, such as File System Handling mechanisms.
        /// </summary>
        public IServiceProvider ServiceProvider { get; }

        #endregion

        /// <summary>
        /// True when the FileOpen flag is false and an IDocumentManager service is registered; it
        /// does not inspect the tables themselves.
        /// </summary>
        public bool TablesExist => !FileOpen && ServiceProvider.GetService<IDocumentManager>() != null;

        /// <summary>
        /// Raised by Finish for a successful result and by End for an unsuccessful one, so each
        /// ended process notifies once; End then clears all subscribers, so handlers must be
        /// re-attached for the next process.
        /// </summary>
        public event EventHandler<EventArgs<AddDataResult>> Done;

        /// <summary>
        /// Gets the controller for this instance.
        /// </summary>
	    private AddDataController AddDataController => Context.AddDataController;

        /// <summary>
        /// Gets a boolean indicating whether the user has a license for the Add Data capability (<see cref="Elteno.Dxp.Framework.Licenses.LicensedFeatures.ManageDataTables"/>).
        /// </summary>
        public bool HasAddDataLicense => LicensedFeatures.ManageDataTables.IsEnabled(Context.LicenseManager);

	    /// <summary>
        /// Gets the previous step
        /// </summary>
        private AddDataStep PreviousStep => (currentFlow?.CurrentStep is AddDataSummaryStep) ? currentFlow.AddDataFlow.Steps.LastOrDefault() : currentFlow?.AddDataFlow.GetPreviousStep(currentFlow.CurrentStep);

        /// <summary>
        /// Gets the types of documents that can be "browsed" using <see cref="M:Elteno.Dxp.Data.Access.AddData.IAddDataEngine.BrowseLocalFiles" />
        /// </summary>
        public DocumentTypes AllSupportedFileTypes => GetSupportedDocumentTypes();

        /// <summary>
        /// Gets the types of document that can be "browsed" using <see cref="M:Elteno.Dxp.Data.Access.AddData.IAddDataEngine.BrowseLocalFiles" />
        /// given the current context. I.e. whether the current target has a 1 on n relationship with the selected output.
        /// </summary>
        public DocumentTypes FileTypesSupportedInCurrentContext
        {
            get
            {
                // Intersects the license-based types with the types the destination supports, then
                // removes more based on state. Example: if the intersection is Analysis, Json and
                // Ddf, and a flow is running while the process is in progress, only Json remains.
                var types = GetSupportedDocumentTypes() & AddDataCapabilities.GetSupportedDocumentTypes(
                    CurrentAddDataInfo.DataDestination);

                // Once a flow has started, Ddf files are no longer offered, even when the license
                // and the destination would allow them.
                if (HasStartedFlow)
                {
                    types &= ~DocumentTypes.Ddf;
                }

                if (IsInProgress)
                {
                    // can not open dxp while other stuff is in progress
                    types &= ~DocumentTypes.Analysis;
                }

                return types;
            }
        }

        /// <summary>
        /// Sets whether the document had a file open prior to the DataManager changing.
        /// </summary>

        public bool FileOpen { get; set; }

        /// <summary>
        /// Starts the data flow specified. When the flow is finished, the remaining parameters for the <see cref="M:Elteno.Dxp.Data.Access.AddData.IAddDataEngine.Finish(System.Collections.Generic.List{Elteno.Dxp.Data.DataRecommendations.AddDataOutputExecutionResult},Elteno.Dxp.Data.DataDestination)" /> method can be found.
        /// </summary>
        /// <param name="flow">The add data flow to start.</param>
        /// <param name="disposable">An AggregatedTransaction to be disposed when the add data process is finished</param>
        public void StartFlow(AddDataFlow flow, IDisposable disposable = null)
        {
            // Starting a flow over an open file needs the user to confirm closing it; declining
            // releases the caller's disposable and starts nothing.
            if (FileOpen && !AddDataController.ConfirmCloseCurrentDocument())
            {
                // The caller's disposable is released here because no CurrentFlow was created to
                // take ownership of it.
                disposable?.Dispose();
                return;
            }

            // A second start while a flow is running is ignored with only a debug log, and the new
            // flow is never started.
            if (HasStartedFlow)
            {
                Log.DebugFormat("Attempt to start a '{0}' flow when a '{1}' flow has already been started (and not finished).", flow.GetType().Name, currentFlow?.GetType().Name);
                disposable?.Dispose();
                return;
            }
            
            // A flow may be started without an earlier BeginAddData call; in that case the process
            // begins with null info, so CurrentAddDataInfo falls back to the AddData destination
            // and a later CancelCurrentFlow ends the whole process.
            if (!IsInProgress)
            {
                BeginAddData(null);
            }

            // Must follow BeginAddData because the CurrentFlow constructor opens an aggregated
            // transaction on the handle's DataManager; from here on the CurrentFlow owns the
            // disposable.
            currentFlow = new CurrentFlow(currentOpenDataHandle.DataManager, flow, disposable);

            try
            {
                viewHandler.OnAddDataFlowStarted();
                // The view stays disabled while the flow runs; CancelCurrentFlow and End are what
                // enable it again.
                viewHandler.SetEnabled(false);
                // The flow starts and its first step is shown inside this progress operation;
                // PerformNextStep checks ProgressService.InProgress and runs the step directly
                // when progress is already active, instead of opening another one.
                ServiceProvider.RequireService<ProgressService>().ExecuteWithProgressOrSubtask(Resources.AddDataProgressTitle, Resources.PrepareAddDataProgressDescription, () =>
                {
                    Log.DebugFormat("Starting add data flow: {0}", flow);
                    flow.Start(DataManager, Context, CurrentAddDataInfo);
                    PerformNextStep();
                });
            }
            catch (CanceledException)
            {
                Log.DebugFormat("CanceledException performing flow : {0}", flow);
                // A user cancellation drops only the flow; depending on currentInfo,
                // CancelCurrentFlow may also end the whole process.
                CancelCurrentFlow();
            }
            catch (TargetInvocationException ex)
            {
                Log.DebugFormat("TargetInvocationException performing flow : {0}", flow);
                // The real cause may arrive wrapped in a TargetInvocationException. A wrapped
                // cancellation is dropped silently, any other error is reported in the add-data
                // error dialog, and in both cases the flow is cancelled. Other exception types are
                // not caught here.
                var exception = ExceptionHelper.Unwrap(ex);
                if (!(exception is CanceledException))
                {
                    Context.AddDataController.HandleAddDataException(exception, Resources.AddData_ErrorDialogTitle, null, true);
                }
                CancelCurrentFlow();
            }
        }

        public void BeginAddData(AddDataInfo addDataInfo)
        {
            // Overwrites any earlier info, and null is allowed; CurrentAddDataInfo then supplies
            // the default destination.
            currentInfo = addDataInfo;
            // Paired with ExitModalState in End, which also decides whether the data panel is
            // shown.
            viewHandler.EnterModalState();

            // An existing handle is kept, so calling this again while a process is in progress (as
            // StartFlow avoids by checking IsInProgress) does not replace the DataManager a
            // running flow uses.
            if (currentOpenDataHandle == null)
            {
                currentOpenDataHandle = openDataHandleCreator.Invoke();
            }

            IsInProgress = true;
            // Passes CurrentAddDataInfo rather than the argument, so the view never receives null
            // here.
            viewHandler.OnAddDataStarted(CurrentAddDataInfo);
        }

        /// <summary>
        /// Cancels the entire flow, with no data being added.
        /// </summary>
        public void Cancel()
        {
            // When a view is shown, cancellation is left to the view handler; only when nothing is
            // shown does the process end here at once with an unsuccessful result and no data
            // panel.
            if (viewHandler.HasCurrentView)
            {
                viewHandler.CancelCurrentView();
            }
            else
            {
                End(AddDataResult.UnsuccessfulResult(), false);
            }
        }

        /// <summary>
        /// Cancels the running flow but keeps the process. If the process began without explicit
        /// info, as when StartFlow called BeginAddData(null), nothing is left to return to, so the
        /// whole process ends with an unsuccessful result.
        /// </summary>
        private void CancelCurrentFlow()
        {
            if (currentInfo == null)
            {
                End(AddDataResult.UnsuccessfulResult(), false);
                return;
            }
            Log.DebugFormat("Continue add data, but cancelling current flow: {0}", currentFlow);
            // Read before Dispose clears currentFlow, so the view learns whether a flyout view was
            // shown for this flow.
            var hasShownFlyoutView = currentFlow?.HasShownFlyoutView ?? false;
            // Disposes the caller's disposable and the aggregated transaction handle without
            // committing it; IsInProgress and the open-data handle stay, so another flow can be
            // started in the same process.
            currentFlow?.Dispose();
            currentFlow = null;
            viewHandler.OnAddDataFlowEnded(hasShownFlyoutView);
            viewHandler.SetEnabled(true);
        }

        /// <summary>
        /// Finishes the add data flow with the supplied list of resulting tables.
        /// </summary>
        /// <param name="affectedTables">Tables that were affected when adding tables.</param>
        /// <param name="dataDestination">Destination for the data added.</param>
        public void Finish(List<AddDataOutputExecutionResult> affectedTables, DataDestination dataDestination)
        {
            // Only newly created tables count as added. Example: one new table and one existing
            // table that received columns give AddedTables with the new table alone.
            var addDataResult = new AddDataResult(affectedTables.Where(res => res.IsNewlyCreatedTable).Select(res => res.DataTable));
            // Subscribers are notified before End disposes the handle, so they can still read the
            // DataManager; End does not raise Done again for a successful result.
            Done?.Invoke(this, new EventArgs<AddDataResult>(addDataResult));

            // Every destination other than AddImportedTables and EditDataFunctionOutput counts as
            // merging into the current document.
            var isMergeDestination = dataDestination != DataDestination.AddImportedTables && dataDestination != DataDestination.EditDataFunctionOutput;
            // The data panel is wanted only when all four conditions hold: the document is not
            // new, the destination merges, the data canvas is hidden, and the first added table
            // has no initial visualization. An empty AddedTables list makes the last condition
            // true.
            var showDataPanel = !currentOpenDataHandle.NewDocument
                                                              && isMergeDestination
                                                              && !isDataCanvasVisible()
                                                              && !(addDataResult.AddedTables.Count > 0 && hasInitialVisualizationPredicate(addDataResult.AddedTables[0]))
                ;

            if (isMergeDestination)
            {
                // Always select a producer if any is modified. This prevents wrong behavior when switching
                // e.g. from a data load that produced a table to a data load that added columns to an existing table.
                // Most notably incorrect selection of any previous input table when adding columns after addings tables (used to work after the collapsing producer removal)
                var selectedTable = affectedTables.OrderBy(res => res.IsNewlyCreatedTable ? 0 : 1).FirstOrDefault(res => res.DataTable?.IncludeInAxisControls == true);
                if (selectedTable != null)
                {
                    DataManager.Canvas.ActiveTable = selectedTable.DataTable;
                    // If we src destination is a replace table an already existing producer will be selected later.
                    var producer = selectedTable.LastAddedProducer;
                    // For a newly created table, only the active table changes; node selection
                    // applies only to an existing table that was modified.
                    if (!selectedTable.IsNewlyCreatedTable)
                    {
                        // For an existing table, the last added producer's node is selected unless
                        // the destination is ReplaceTable; otherwise, and when no producer is set,
                        // the last added column is selected instead.
                        if (producer != null && dataDestination != DataDestination.ReplaceTable)
                        {
                            DataManager.Canvas.DataTables.SetSelectedDataTableNode(selectedTable.DataTable, producer.DocumentNodeId, producer.DocumentNodeId);
                        }
                        else if (selectedTable.LastAddedColumn != null)
                        {
                            DataManager.Canvas.DataTables.SetSelectedDataTableNode(selectedTable.DataTable, selectedTable.DataTable.Id, selectedTable.LastAddedColumn.Id);
                        }
                    }
                }
                else
                {
                    // With no table eligible for axis controls, nothing is selected and the data
                    // panel is not shown.
                    showDataPanel = false;
                }
            }

            // Dereferences currentFlow without a check, so Finish must be called while a flow is
            // running; End then commits the transactions and closes the process.
            currentFlow.AddDataFlow.OnCompleted();
            End(addDataResult, showDataPanel);
        }

        /// <summary>
        /// Starts the browse local files mechanism.
        /// </summary>
        public void BrowseLocalFiles()
        {
            // The controller runs the browse and receives this engine, so any files chosen are
            // opened through it.
            AddDataController.BrowseLocalFiles(this);
        }

        public void AddModVisualizationToActivePageUsingModFile(string modFilePath, string origin, IDisposable fileHandle = null)
        {
            // The handle is disposed only after the visualization has been added, so the file
            // stays open while the callback reads it.
            addModVisualizationToActivePageUsingModFile(modFilePath, origin);
            fileHandle?.Dispose();
        }

        /// <summary>
        /// Opens the local files using this instance.
        /// </summary>
        /// <param name="filePaths">The file paths.</param>
        public void OpenLocalFiles(IReadOnlyCollection<string> filePaths)
        {
            // Paths are first turned into file handles by the controller; both steps receive this
            // engine so the opened files join the current process.
            var fileHandles = AddDataController.GetFileHandlesFromFilePaths(filePaths);
            AddDataController.OpenFileHandles(this, fileHandles);
        }

        /// <summary>
        /// Opens a local file using this instance.
        /// </summary>
        /// <param name="fileHandle">The local file.</param>
        public void OpenLocalFile(IFileHandle fileHandle)
        {
            AddDataController.OpenFileHandles(this, new[] { fileHandle });
        }

        /// <summary>
        /// Opens the uploaded files using this instance.
        /// </summary>
        /// <param name="fileHandles">The file handles for the uploaded files.</param>
        public void OpenUploadedFiles(IReadOnlyCollection<IFileHandle> fileHandles)
        {
            AddDataController.OpenFileHandles(this, fileHandles);
        }

        public void AddDataFromUploadedFiles(IReadOnlyCollection<string> fileUploadIds)
        {
            AddDataController.AddDataFromUploadedFiles(this, fileUploadIds);
        }

        /// <summary>
        /// Initializes add data flow from entry in library.
        /// </summary>
        public void OpenLibraryEntry(LibraryEntry libraryEntry, string actionLogOrigin)
        {
            // Dispatches on the entry's item type. Data functions are validated first and start
            // nothing when they are unusable. Web and area connections start a new-connection
            // flow, IronPython scripts and data sources start a data-source flow, and every other
            // type opens as a new document instead of starting a flow.
            switch (libraryEntry.ItemType.Type)
            {
                case InternalLibraryItemType.KnownType.DataFunction:
                    var libraryManager = ServiceProvider.RequireService<InternalLibraryManager>();
                    var definition = DataFunctionDefinition.Load(new LibraryItem(libraryEntry), libraryManager);
                    // IsValid has already shown the reason to the user when it returns false.
                    if (!IsValid(definition))
                    {
                        return;
                    }

                    var applicationThread = ServiceProvider.RequireService<ApplicationThread>();
                    // Carries the session and analysis ids from the application thread so the data
                    // function flow can record where it was started.
                    var context = new DataFunctionActionLogContext(ServiceProvider.RequireService<ServerLoggerManager>(),
                                                                   actionLogOrigin, applicationThread.SessionId, applicationThread.AnalysisInstanceId);
                    StartFlow(new DataFunctionAddDataFlow(definition, libraryEntry, context));
                    break;
                case InternalLibraryItemType.KnownType.WebDataConnection:
                case InternalLibraryItemType.KnownType.AreaDataConnection:
                    StartFlow(NewConnectionAddDataFlow.FromLibraryEntry(ServiceProvider, libraryEntry));
                    break;
                case InternalLibraryItemType.KnownType.IronPythonScript:
                case InternalLibraryItemType.KnownType.DataSource:
                    var dataSourceFlow = DataSourceAddDataFlow.FromLibraryEntry(ServiceProvider, libraryEntry);
                    StartFlow(dataSourceFlow);
                    break;
                default:
                    // The progress delay is suppressed only while the controller opens the new
                    // document.
                    using (ServiceProvider.RequireService<ProgressService>().WithoutProgressDelay())
                    {
                        AddDataController.OpenNewDocumentFromLibraryEntry(libraryEntry);
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks whether a data function can load data here, and when it cannot, prompts the user
        /// with the reason and returns false. The executor check comes first; otherwise the
        /// definition judges itself from whether non-external tables exist, whether the destination
        /// is single-select, and whether any data exists.
        /// </summary>
        public bool IsValid(DataFunctionDefinition definition)
        {
            var df = ServiceProvider.GetService<DataFunctionExecutorService>();
            MessageBoxPromptModel promptModel = null;
            var dataExists = false;
            var tablesExists = false;
            var dataManager = ServiceProvider.GetService<DataManager>();
            // Data counts as existing only when the FileOpen flag is false and a DataManager
            // service is present. Example: with only external tables, dataExists is true and
            // tablesExists is false.
            if (!FileOpen && dataManager != null)
            {
                dataExists = true;
                tablesExists = dataManager.Tables.Any(t => !t.IsExternal);
            }

            if (!df.HasFunctionExecutor(definition.ServiceType))
            {
                promptModel = new MessageBoxPromptModel(Resources.DataFunction_ScriptTypeNotSupported, Resources.DataFunctionUnusableInContext);
            }
            else if (!definition.IsUsableForLoad(tablesExists, !AddDataCapabilities.SupportsMultiselect(CurrentAddDataInfo.DataDestination), dataExists, out var errorMessage))
            {
                promptModel = new MessageBoxPromptModel(errorMessage, Resources.DataFunctionUnusableInContext);
            }

            if (promptModel != null)
            {
                // The callback rethrows any error except a prompt cancellation, so the user
                // closing the prompt is not treated as an error.
                AddDataController.InvokePromptingOperation(Resources.DataFunctionUnusableInContext, string.Empty, 
                    () => new[] { new PromptRequest(promptModel) },
                    e =>
                    {
                        if (e != null && !ExceptionHelper.IsOfType(typeof(PromptCanceledException), e, true))
                        {
                            throw e;
                        }
                    });
                // Returns false whatever the user answers in the prompt, since the prompt only
                // informs.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ends the current flow, with the given result and if we should attempt showing the Data Panel.
        /// </summary>
        /// <param name="addDataResult">The result of add data.</param>
        /// <param name="showDataPanel">If showing the Data Panel is desired.</param>
        private void End(AddDataResult addDataResult, bool showDataPanel = false)
        {
            // Ends the process. On success it commits the flow's transaction and then the
            // open-data handle; on failure it raises Done. In both cases it disposes the flow,
            // notifies the view, leaves the modal state, disposes the handle and resets the
            // engine's state.
            Log.DebugFormat("Ending add data flow: '{0}', commit = {1}", currentFlow, addDataResult.Success);

            // Makes a repeated End have no effect. For example, a Cancel arriving after Finish has
            // already ended the process only logs.
            if (!IsInProgress)
            {
                Log.Debug("Nothing in progress.");
                return;
            }

            IsInProgress = false;

            if (addDataResult.Success)
            {
                // The flow's aggregated transaction is committed before the open-data handle, and
                // both commits happen before either is disposed below.
                currentFlow?.Commit();
                currentOpenDataHandle.Commit();
            }
            else
            {
                // Successful results were already raised by Finish, so only failures are raised
                // here.
                Done?.Invoke(this, new EventArgs<AddDataResult>(addDataResult));
            }

            currentFlow?.Dispose();
            currentFlow = null;
            // Passes false in case a flow is still running when Finish is called.
            viewHandler.OnAddDataFlowEnded(false); // in case a flow is still ongoing when calling finish.
            // NewDocument is read here, before the handle is disposed a few lines below;
            // reordering these calls would read a disposed handle.
            viewHandler.OnAddDataEnded(this, new EventArgs<Tuple<AddDataResult, bool>>(new Tuple<AddDataResult, bool>(addDataResult, currentOpenDataHandle.NewDocument)));
            viewHandler.ExitModalState(showDataPanel);
            viewHandler.SetEnabled(true);
            currentOpenDataHandle.Dispose();
            currentOpenDataHandle = null;
            currentInfo = null;
            // Clears every Done subscriber, so handlers attached for this process are not called
            // by later processes.
            Done = null;
        }

        private void PerformNextStep()
        {
            // With no running flow there is nothing to advance. Otherwise the step runs directly
            // when progress is already active, or inside a new progress operation when it is not.
            var addDataFlow = currentFlow?.AddDataFlow;
            if (addDataFlow != null)
            {
                var progressService = ServiceProvider.RequireService<ProgressService>();
                if (progressService.InProgress)
                {
                    addDataFlowPerformNextStep();
                }
                else
                {
                    progressService.ExecuteWithProgress(Resources.AddDataProgressTitle, Resources.PrepareAddDataProgressDescription, addDataFlowPerformNextStep);
                }
                
            }

            // Asks the flow for the step after the current one. When none remains, the flow's
            // inputs are committed and turned into recommendations, which are shown as a
            // synthesized summary step that is not part of the flow's own steps.
            void addDataFlowPerformNextStep()
            {
                var step = addDataFlow.GetNextStep(currentFlow.CurrentStep);
                if (step == null)
                {
                    // No more steps, finish:
                    var info = CurrentAddDataInfo;
                    // The async prompt handler handle is owned by the AddDataSummary once the
                    // summary is built; on the empty-input path and on any exception it is
                    // disposed here instead.
                    var handle = Context.PromptService.WithAsyncPromptServiceHandler();
                    try
                    {
                        var inputs = new ImmutableList<AddDataInput>(addDataFlow.Commit(currentFlow.CurrentStep));
                        // No inputs ends either way. A flow that expects none finishes with an
                        // empty result list, which still commits through End; any other flow is
                        // only cancelled.
                        if (inputs.IsEmpty)
                        {
                            handle.Dispose();
                            if (addDataFlow.ExpectsNoInputs)
                            {
                                Finish(new List<AddDataOutputExecutionResult>(), info.DataDestination);
                            }
                            else
                            {
                                CancelCurrentFlow();
                            }
                            return;
                        }

                        ProgressService.CurrentProgress.ForceTextLayout();
                        // Recommendations depend on the current destination; see
                        // CreateRecommendations.
                        var configurations = CreateRecommendations(inputs);
                        step = new AddDataSummaryStep(new AddDataSummary(handle, configurations, this, DataManager, info.DataDestination));
                    }
                    catch
                    {
                        handle.Dispose();
                        throw;
                    }
                }
                // The step may be a normal flow step or the summary step built above; both are
                // shown the same way.
                HandleStep(step);
            }
        }

        private void Restart()
        {
            // Kept before End resets currentInfo to null, so the same info can start a fresh
            // process.
            var info = currentInfo;
            End(AddDataResult.UnsuccessfulResult(), false);
            // A fresh process begins only when explicit info existed. The view handler is told the
            // process started either way, so with explicit info it is told twice and without it
            // the notification carries null.
            if (info != null)
            {
                BeginAddData(info);
            }
            viewHandler.OnAddDataStarted(info);
        }

        private void GoBack()
        {
            // PreviousStep is the last of the flow's steps when the summary step is current, since
            // the summary is not in the flow's list; otherwise the flow decides. With no earlier
            // step, the whole process restarts.
            var step = PreviousStep;
            if (step == null)
            {
                Restart();
                return;
            }

            HandleStep(step);
        }

        /// <summary>
        /// Shows a step's models one at a time through view-handler callbacks. Each model's view
        /// calls handleNextStep to advance, showNonExistingFlyoutView to go back, or
        /// handleException to abort. When the models run out, PerformNextStep moves the flow on to
        /// its next step.
        /// </summary>
        private void HandleStep(AddDataStep step)
        {
            // Must be set before PreviousStep is read on the next lines, because the previous step
            // is computed relative to the current one.
            currentFlow.CurrentStep = step;
            // Models are produced lazily as MoveNext is called; every exit path disposes this
            // enumerator.
            var enumerator = step.EnumerateModels(DataManager, Context).GetEnumerator();
            var previousStep = PreviousStep;
            // A null exception means the view was cancelled without an error, which cancels the
            // whole process through Cancel. A real exception is reported, and only the flow is
            // cancelled.
            void handleException(Exception ex)
            {
                Log.DebugFormat("HandleException: {0}", ex);
                enumerator.Dispose();
                if (ex != null)
                {
                    Context.AddDataController.HandleAddDataException(ex, Resources.AddData_ErrorDialogTitle, null, true);
                }
                if (ex != null)
                {
                    CancelCurrentFlow();
                }
                else
                {
                    Cancel();
                }
            }
            // Disposes the enumerator and goes back one step, or restarts the process when there
            // is no earlier step.
            void showNonExistingFlyoutView()
            {
                enumerator.Dispose();
                GoBack();
            }
            // Used as the continuation handed to the view, so each model is shown only after the
            // previous view calls back; nesting follows the user's progress, not a loop.
            void handleNextStep()
            {
                try
                {
                    if (enumerator.MoveNext())
                    {
                        void selectDataInFlyoutView()
                        {
                            // Marks the flow so CancelCurrentFlow can tell the view that a flyout
                            // view was shown.
                            currentFlow.SetHasShownFlyoutView();
                        }

                        viewHandler.ShowView(enumerator.Current, previousStep, handleNextStep, showNonExistingFlyoutView, handleException, selectDataInFlyoutView);
                    }
                    else
                    {
                        enumerator.Dispose();
                        PerformNextStep();
                    }
                }
                catch (Exception ex)
                {
                    // Errors from MoveNext and from ShowView are handled the same way as errors
                    // the view reports itself.
                    handleException(ex);
                }
            }

            handleNextStep();
        }

        private DocumentTypes GetSupportedDocumentTypes()
        {
            // Ddf files need both the ManageDataTables and the OpenFileData licenses; the other
            // types are always offered. Example: with ManageDataTables but without OpenFileData,
            // Analysis, Stdf, Json, Cxd and Mod remain.
            var manager = Context.LicenseManager;
            var types = DocumentTypes.Analysis | DocumentTypes.Stdf | DocumentTypes.Json | DocumentTypes.Cxd | DocumentTypes.Mod | DocumentTypes.Ddf;
            if (!LicensedFeatures.ManageDataTables.IsEnabled(manager) || !LicensedFeatures.OpenFileData.IsEnabled(manager))
            {
                types &= ~DocumentTypes.Ddf;
            }
            return types;
        }

        /// <summary>
        /// The input's UseAddRowsAutoMatch flag chooses between automatic column matching and
        /// heuristic recommendations.
        /// </summary>
        public AddDataOutputAction CreateAddRowsAction(Func<bool, AddDataTarget> targetCreator, AddDataInput input, DataManager dataManager, NotificationService notificationService)
        {
            if (input.UseAddRowsAutoMatch)
            {
                return CreateAddRowsActionWithAutomaticMatch(targetCreator, dataManager);
            }

            return CreateAddRowsActionWithRecommendedSettings(targetCreator, input, dataManager, notificationService);
        }

        public static AddDataOutputAction CreateAddRowsActionWithRecommendedSettings(Func<bool, AddDataTarget> targetCreator, AddDataInput input, DataManager dataManager, NotificationService notificationService)
        {
            // The recommended path calls the target creator with true, and the heuristic is built
            // with true as well.
            return CreateRecommendedSettings(new AddRowsRecommendationHeuristic(dataManager, true), targetCreator(true), input, notificationService, dataManager.Context.GetService<PromptService>());
        }

        public static AddDataOutputAction CreateAddRowsActionWithAutomaticMatch(Func<bool, AddDataTarget> targetCreator, DataManager dataManager)
        {
            // The target creator is called with false for its effect only, and its result is
            // discarded; the rows action starts with an empty column mapping, an empty column list
            // and matching enabled, and its settings callback does nothing.
            targetCreator(false);
            return new AddRowsAction(new AddRowsSettings(new Dictionary<DataColumnSignature, DataColumnSignature>(), new List<DataColumnSignature>(), true), (ushort)100, (settings, producer) => { },
                                     dataManager.Context.GetService<CxxSession>(), dataManager.Context.GetService<GlobalMethodRegistry>());
        }

        public static AddDataOutputAction CreateAddColumnsActionWithRecommendedSettings(AddDataTarget target, AddDataInput input, DataManager dataManager, NotificationService notificationService)
        {
            // Same path as the add-rows recommendation, but the target is passed in directly and
            // an add-columns heuristic scores the match.
            return CreateRecommendedSettings(new AddColumnsRecommendationHeuristic(dataManager), target, input, notificationService, dataManager.Context.GetService<PromptService>());
        }

        private static AddDataOutputAction CreateRecommendedSettings(DataRecommendationHeuristic heuristic, AddDataTarget target, AddDataInput input, NotificationService notificationService, PromptService promptService)
        {
            // Metadata for the input and the target are fetched inside one AsyncExecutor.Execute
            // call, and their results are captured into the two locals that the heuristic then
            // receives alongside the loading views.
            var targetLoadingView = target.GetLoadingView();
            CxxViewResult inputView = null; CxxViewResult targetView = null;
            AsyncExecutor.Execute(promptService, tree =>
            {
                var inputMetadata = input.GetLoadingView().GetMetadata(tree);
                var targetMetadata = targetLoadingView.GetMetadata(tree);
                inputView = inputMetadata.Result;
                targetView = targetMetadata.Result;
            });

            return heuristic.CreateRecommendation(targetLoadingView, targetView, input, inputView,
                notificationService, -1, new Dictionary<LoadingView, CxxViewResult>(), 2500);
        }

        #region Append, Replace and Edit data functions
        /// <summary>
        /// Builds output configurations for the committed inputs according to the destination.
        /// Replace and edit destinations build their configurations directly. The others configure
        /// a DataRecommendationEngine with preferred output types and a predicate saying which
        /// tables still exist after the addition.
        /// </summary>
        private ImmutableList<MutableAddDataOutputConfiguration> CreateRecommendations(ImmutableList<AddDataInput> newData)
        {
            var info = CurrentAddDataInfo;

            DataTable targetTable;
            DataColumnProducer producer = null;
            // A target producer is looked up only when the target table resolves and the info
            // names a producer; otherwise the producer stays null.
            if (info.TryGetTargetTable(DataManager, out targetTable)
                && info.TargetProducerId != Guid.Empty)
            {
                producer = targetTable.Producers.FirstOrDefault(p => p.DocumentNodeId == info.TargetProducerId);
            }

            Predicate<DataTable> tablesExistAfterAddition;
            Dictionary<AddDataOutputType, int> preferedTypes;
            switch (info.DataDestination)
            {
                case DataDestination.AddData:
                    preferedTypes = new Dictionary<AddDataOutputType, int>
                                    {
                                        {AddDataOutputType.Table, -1},
                                        {AddDataOutputType.DocumentProperty, -1},
                                        {AddDataOutputType.CalculatedColumns, -1}
                                    };
                    // Rows become an allowed output type only when the MergeData license is
                    // enabled and the AllowAddDataRecommendations preference is on.
                    if (Context.LicenseManager.IsEnabled(LicensedFeatures.MergeData) && Context.PreferenceManager.GetPreference<DataImportSettingsPreferences>().AllowAddDataRecommendations)
                    {
                        preferedTypes.Add(AddDataOutputType.Rows, 75);
                    }
                    // For plain adds, every table shown in axis controls counts as existing after
                    // the addition; imported tables count none, and the add-rows and add-columns
                    // destinations count only the target table.
                    tablesExistAfterAddition = dt => dt.IncludeInAxisControls;
                    break;
                case DataDestination.AddImportedTables:
                    preferedTypes = new Dictionary<AddDataOutputType, int>{{AddDataOutputType.Table, -1}};
                    tablesExistAfterAddition = dt => false;
                    break;
                case DataDestination.AddRows:
                    preferedTypes = new Dictionary<AddDataOutputType, int>{{AddDataOutputType.Rows, -1}};
                    tablesExistAfterAddition = dt => dt == targetTable;
                    break;
                case DataDestination.AddColumns:
                    preferedTypes = new Dictionary<AddDataOutputType, int>{{AddDataOutputType.Columns, -1}};
                    tablesExistAfterAddition = dt => dt == targetTable;
                    break;
                case DataDestination.ReplaceSource:
                    // Replacing a source requires the producer found above and exactly one input.
                    // Example: two inputs throw an InvalidOperation.
                    Robustness.Validate(producer != null, "Expected a target producer");
                    if (newData.Count != 1)
                    {
                        throw ExceptionHelper.InvalidOperation("Expected to replace a single table");
                    }
                    return new ImmutableListBuilder<MutableAddDataOutputConfiguration>
                           {
                               MutableExistingTableOutputConfiguration.CreateForReplaceDataSource(targetTable, producer, newData[0])
                           }.Build();
                case DataDestination.ReplaceTable:
                    if (newData.Count != 1)
                    {
                        throw ExceptionHelper.InvalidOperation("Expected to replace a single table");
                    }
                    return new ImmutableListBuilder<MutableAddDataOutputConfiguration>
                           {
                               MutableExistingTableOutputConfiguration.CreateForReplaceDataTable(targetTable, newData[0])
                           }.Build();
                case DataDestination.EditDataFunctionOutput:
                    // Every input here is cast to DataFunctionAddDataInput, so this destination
                    // requires data-function inputs only.
                    return CreateEditDataFunctionOutputConfigurations(DataManager, newData.Cast<DataFunctionAddDataInput>());
                default:
                    throw new EnumNotImplementedException<DataDestination>(info.DataDestination);
            }

            // Reached only by the four destinations that set preferences and a predicate; the
            // others have already returned or thrown.
            var engine = new DataRecommendationEngine(DataManager, preferedTypes, tablesExistAfterAddition, producer);
            return engine.GenerateRecommendations(newData);
        }

        /// <summary>
        /// Turns each input that updates data into an update configuration and each other input
        /// into a new-table configuration with a unique name. Exactly one input may create a new
        /// table. Example: [update, new] is accepted; [update, update] and [new, new] throw an
        /// InvalidOperation.
        /// </summary>
        internal static ImmutableList<MutableAddDataOutputConfiguration> CreateEditDataFunctionOutputConfigurations(DataManager dataManager, IEnumerable<DataFunctionAddDataInput> inputs)
        {
            var builder = new ImmutableListBuilder<MutableAddDataOutputConfiguration>();
            var newCounter = 0;
            foreach (var input in inputs)
            {
                if (input.IsUpdatingData)
                {
                    builder.Add(MutableDataFunctionSpecificOutputConfiguration.CreateUpdateData(input, dataManager));
                }
                else
                {
                    newCounter++;
                    builder.Add(MutableNewTableOutputConfiguration.Create(input, dataManager, dataManager.Tables.CreateUniqueName));
                }
            }

            if (newCounter != 1)
            {
                throw ExceptionHelper.InvalidOperation("Expected to edit a single data function output");
            }

            return builder.Build();
        }
        #endregion

        /// <summary>
        /// True during the modal state before any flow has started, the window in which new data
        /// input is taken.
        /// </summary>
        internal bool AcceptsDataInputInModalState()
        {
            return IsInProgress && !HasStartedFlow;
        }

        /// <summary>
        /// Holds the running flow, its current step and the flyout flag, and owns two resources:
        /// the caller's disposable and an aggregated transaction opened on construction. Commit
        /// commits only the transaction; Dispose releases both and nulls them, so a second Dispose
        /// does nothing.
        /// </summary>
        private class CurrentFlow : IDisposable
        {
            private IDisposable toDispose;
            private AggregatedTransactionHandle transactionHandle;

            internal CurrentFlow(DataManager dataManager, AddDataFlow addDataFlow, IDisposable toDispose)
            {
                AddDataFlow = addDataFlow;
                this.toDispose = toDispose;
                transactionHandle = dataManager.BeginAggregatedTransaction("OpenDataInProgress");
            }

            internal AddDataFlow AddDataFlow { get; }

            internal AddDataStep CurrentStep { get; set; }

            internal bool HasShownFlyoutView { get; private set; }

            internal void SetHasShownFlyoutView()
            {
                HasShownFlyoutView = true;
            }

            public void Commit()
            {
                transactionHandle?.Commit();
            }

            public void Dispose()
            {
                toDispose?.Dispose();
                toDispose = null;
                transactionHandle?.Dispose();
                transactionHandle = null;
            }
        }

        /// <summary>
        /// A successful result always has an AddedTables list, which may be empty.
        /// UnsuccessfulResult leaves AddedTables null, so only successful results may have their
        /// tables read.
        /// </summary>
        internal sealed class AddDataResult
        {
            private AddDataResult(bool success, IEnumerable<DataTable> addedTables = null)
            {
                Success = success;
                if (addedTables != null)
                {
                    AddedTables = new ImmutableList<DataTable>(addedTables);
                }
            }

            public AddDataResult(IEnumerable<DataTable> addedTables) : this(true, addedTables)
            {
            }

            public static AddDataResult UnsuccessfulResult()
            {
                return new AddDataResult(false, null);
            }

            public bool Success { get; }

            public IReadOnlyList<DataTable> AddedTables { get; }
        }
	}
}
