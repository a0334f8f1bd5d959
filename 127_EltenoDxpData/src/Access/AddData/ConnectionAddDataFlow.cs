/*
 * Adds data from a new connection through a single configuration step that turns the connection's
 * virtual join views into add-data inputs, prompting where needed. The step's Init takes the
 * connection and any view selection from the previous step. The caller then enumerates
 * EnumerateModels, answering each yielded prompt before resuming, and the step builds the inputs.
 * Commit reads the finished step, stores the views it skipped and returns the inputs sorted by
 * display name. OnCompletedCore depends on Commit having run, since it reports the skipped views
 * stored there; subclasses supply earlier steps through IDataConnectionStep, ISelectViewsStep and
 * CredentialsStep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access.AddData
{
    /// <summary>
    /// Base class for adding data from new connections. Contains a single data configuration step.
    /// This step allows the user to select data views from the connection.
    /// Selected views are added with the default settings.
    /// </summary>
    internal abstract class ConnectionAddDataFlow : AddDataFlow
    {
        /// <summary>
        /// Keeps the results of its last enumeration in AddDataInputs and SkippedViews, which
        /// Commit reads after the caller has run EnumerateModels to the end.
        /// </summary>
        protected sealed class DataConnectionConfigurationStep : AddDataStep
        {
            private readonly ConnectionAddDataFlow flow;
            private readonly DataDestination destination;
            /// <summary>
            /// An empty list means no explicit selection, in which case every usable view is added.
            /// </summary>
            private List<Guid> selectedViewsIds = new List<Guid>();

            public DataConnectionConfigurationStep(ConnectionAddDataFlow flow, DataDestination destination, ManagedDataConnection dataConnection)
            {
                AddDataInputs = new List<AddDataInput>();
                SkippedViews = new List<VirtualJoinView>();
                this.flow = flow;
                this.destination = destination;
                ManagedDataConnection = dataConnection;
            }

            public List<AddDataInput> AddDataInputs { get; }

            public List<VirtualJoinView> SkippedViews { get; }

            public ManagedDataConnection ManagedDataConnection { get; private set; }

            /// <summary>
            /// This is an iterator: nothing runs until the caller enumerates it, and each yielded
            /// PromptRequest must be answered before the next MoveNext, because later code reads
            /// the prompt model's result. Both lists are cleared first so that a repeated
            /// enumeration starts from scratch.
            /// </summary>
            public override IEnumerable<PromptRequest> EnumerateModels(DataManager dataManager, AddDataFlowContext context)
            {
                AddDataInputs.Clear();
                SkippedViews.Clear();

                DataSchema extendedSchema = ManagedDataConnection.ManagedDataConnectionLink.ExtendedDataSchema;

                ImmutableList<VirtualJoinView> vjvs = ManagedDataConnection.ManagedDataConnectionLink.VirtualJoinViews;
                SupportedImportCapabilities supportedImportCapabilities = AddDataCapabilities.GetSupportedImportCapabilities(destination);

                // A view is usable when GetViewNotSupportedReason returns null, meaning the
                // destination's capabilities allow it and any required parameters can be handled
                // by on-demand import.
                List<VirtualJoinView> usableViews = vjvs.Where(vjv => !flow.GetViewNotSupportedReason(vjv, extendedSchema).HasValue).ToList();

                if (!usableViews.Any())
                {
                    throw ExceptionHelper.InvalidOperation("The add data flow should not have been started without any usable views.");
                }

                // Example: with usable views A, B and C and selection {B}, only B is added; an
                // empty selection adds all three. The query stays lazy and is evaluated again by
                // Count and by the loop.
                IEnumerable<VirtualJoinView> viewsToAdd = selectedViewsIds.Count > 0 ? usableViews.Where(vjv => selectedViewsIds.Contains(vjv.Id)) : usableViews;

                // A single-select destination facing more than one view must narrow to one.
                // Without a way to prompt, the first candidate is taken. Otherwise the user
                // chooses from all views, not only the usable ones, and the choice is then matched
                // against usableViews.
                if (!AddDataCapabilities.SupportsMultiselect(destination) && !vjvs.IsSingle)
                {
                    if (!context.PromptUserService.CanPrompt(typeof(SelectSingleVirtualJoinView)))
                    {
                        viewsToAdd = viewsToAdd.Take(1);
                    }
                    else
                    {
                        var model = new SelectSingleVirtualJoinView(vjvs, supportedImportCapabilities);
                        yield return new PromptRequest(model);

                        viewsToAdd = usableViews.Where(vjv => vjv.Id == model.SelectedView.Id).Take(1); // take 1 to keep multi capable adapters away from prompting as if they already listened to SelectSingleTable, which showed they were not able to do multi.
                    }
                }
                else
                {
                    // SkippedViews is filled only on this branch, with the views for which
                    // GetViewNotSupportedReason returned a reason; OnCompletedCore later posts a
                    // notification for each of them.
                    SkippedViews.AddRange(vjvs.Except(usableViews));
                }

                // This check runs before the connection is attached, so if it throws, the data
                // manager has not yet been changed.
                context.AddDataController.ValidateNumberOfInputs(viewsToAdd.Count());

                // Records whether this call attached the connection, so that cleanup removes it
                // only in that case and never detaches a connection that was already present.
                bool connectionAdded = ManagedDataConnection.AttachIfNeeded(dataManager);
                // Set only after every view has an input. The finally block also runs when the
                // caller disposes the iterator early, for example by abandoning a prompt, and in
                // that case it undoes the partial work.
                bool finished = false;
                try
                {
                    foreach (VirtualJoinView vjv in viewsToAdd)
                    {
                        // A fresh id per view ties the saved reuse settings, the linked-data
                        // prompts and the created input to the same prompt collection.
                        Guid promptCollectionId = Guid.NewGuid();

                        // save placeholder, needed to support using local cache to avoid prompt for phantom prompt bugs
                        ManagedDataConnection.SaveReuseSettingsWithoutPrompting(promptCollectionId, ManagedDataConnection.GetReuseSettingsWithoutPrompting(promptCollectionId));

                        DataLoadSettings dataLoadSettings = new DataLoadSettings(false, false, false, dataManager.GetService<IDocumentManager>(), context.PromptService, context.PromptUserService, false, new HashSet<Guid>(), true);

                        /////////////////////////////////////////
                        // Get prompt requests (if any) for linked data (cdp/ebd) & domain prompting
                        IEnumerable<PromptRequest> linkedDataPromptRequests;

                        // Passes the view's parameter values as they currently are; each resulting
                        // request is yielded in turn before the input is created.
                        linkedDataPromptRequests = ManagedDataConnection.GetAllPromptRequests(
                            dataLoadSettings,
                            promptCollectionId,
                            vjv.Name,
                            vjv.CreateSchema(ManagedDataConnection.ManagedDataConnectionLink.ExtendedDataSchema, true, true),
                            null,
                            vjv.NamedParameterValues); // use the current values while preparing

                        foreach (var request in linkedDataPromptRequests)
                        {
                            yield return request;
                        }

                        ////////////////////////////////////////////
                        // Ensure prompt validity & create input
                        AddDataInput input = CreateAddDataInput(vjv, promptCollectionId, dataManager, context);
                        AddDataInputs.Add(input);
                    }

                    finished = true;
                }
                finally
                {
                    // On failure or early disposal, the inputs created so far are cleaned up and
                    // dropped so Commit cannot return them, and the connection is removed again if
                    // this enumeration attached it.
                    if (!finished)
                    {
                        // Only dispose and remove temporary data if something went wrong.
                        AddDataInputs.ForEach(i =>
                        {
                            i.RemoveUnused();
                            i.Dispose();
                        });
                        AddDataInputs.Clear();
                        if (connectionAdded)
                        {
                            dataManager.ManagedDataAccessPlan.DataConnections.Remove(ManagedDataConnection);
                        }
                    }
                }
            }

            /// <summary>
            /// The two checks are independent, so one previous step may supply both the connection
            /// and the selection. If it supplies neither, the constructor's connection and an empty
            /// selection remain.
            /// </summary>
            public override void Init(AddDataStep previousStep)
            {
                if (previousStep is IDataConnectionStep dataConnectionStep)
                {
                    ManagedDataConnection = dataConnectionStep.GetDataConnection();
                }

                if (previousStep is ISelectViewsStep selectViewsStep)
                {
                    selectedViewsIds = selectViewsStep.GetSelectedViewsIds().ToList();
                }
            }

            /// <summary>
            /// Chooses the input type in priority order. Example: a view with required parameters,
            /// whose connection and schema allow InDb, Import and OnDemand, going to a destination
            /// that supports Import, gets an on-demand input with capabilities InDb|Import. Without
            /// required parameters, InDb support on both sides gives an in-database input; anything
            /// else falls back to an import input.
            /// </summary>
            private AddDataInput CreateAddDataInput(VirtualJoinView vjv, Guid promptCollectionId, DataManager dataManager, AddDataFlowContext context)
            {
                DataTableSchema tableSchema = vjv.CreateSchema(ManagedDataConnection.ManagedDataConnectionLink.ExtendedDataSchema, true, true);
                bool anyRequiredPrompts = vjv.HasRequiredParameters(ManagedDataConnection.ManagedDataConnectionLink.ExtendedDataSchema);
                SupportedImportCapabilities supportedCapabilities = AddDataCapabilities.GetSupportedImportCapabilities(destination);
                SupportedImportCapabilities importCapabilities = GetImportCapabilities(ManagedDataConnection.ConsolidatedCapabilities, tableSchema);
                string viewFullPath = ManagedDataConnection.GetDataSourceNode(vjv.Id, false).DisplayName;
                if (anyRequiredPrompts && importCapabilities.HasFlag(SupportedImportCapabilities.Import) && supportedCapabilities.HasFlag(SupportedImportCapabilities.Import))
                {
                    // Use import-on-demand since view would otherwise get stuck in prompt loop.
                    var withoutOnDemand = importCapabilities & ~SupportedImportCapabilities.OnDemand;
                    return ConnectorDataOnDemandInput.Create(ManagedDataConnection, vjv.Id, tableSchema, promptCollectionId, dataManager, dataManager.Context.GetService<CxxSession>(), dataManager.Context.GetService<Computations.GlobalMethodRegistry>(), viewFullPath, vjv.Name, withoutOnDemand);
                }

                if (importCapabilities.HasFlag(SupportedImportCapabilities.InDb) && supportedCapabilities.HasFlag(SupportedImportCapabilities.InDb))
                {
                    return new ConnectorInDbInput(vjv.Id, tableSchema, promptCollectionId, dataManager, dataManager.Context.GetService<CxxSession>(), dataManager.Context.GetService<Computations.GlobalMethodRegistry>(), viewFullPath, vjv.Name, ManagedDataConnection, importCapabilities);
                }

                return new ConnectorImportInput(vjv.Id, tableSchema, promptCollectionId, dataManager, viewFullPath, vjv.Name, ManagedDataConnection, context.CxxSession, context.GlobalMethodRegistry, importCapabilities);
            }

            /// <summary>
            /// Intersects the adapter's capabilities with the modes the table schema allows.
            /// Example: the adapter supports InDb, Import and OnDemand, and the schema allows only
            /// Import and supports on-demand, giving Import|OnDemand. OnDemand is only ever added
            /// together with Import, and a result with neither InDb nor Import throws.
            /// </summary>
            private static SupportedImportCapabilities GetImportCapabilities(DataAdapterCapabilities capabilities, DataTableSchema dataTableSchema)
            {
                var supportedCapabilites = SupportedImportCapabilities.None;
                if (capabilities.SupportsInDb && dataTableSchema.AllowedImportModes.HasFlag(AllowedImportModes.InDatabase))
                {
                    supportedCapabilites |= SupportedImportCapabilities.InDb;
                }

                if (capabilities.SupportsImport && dataTableSchema.AllowedImportModes.HasFlag(AllowedImportModes.Import))
                {
                    supportedCapabilites |= SupportedImportCapabilities.Import;
                    if (capabilities.SupportsOnDemand && dataTableSchema.SupportsOnDemand)
                    {
                        supportedCapabilites |= SupportedImportCapabilities.OnDemand;
                    }
                }

                if (!supportedCapabilites.HasFlag(SupportedImportCapabilities.InDb) && !supportedCapabilites.HasFlag(SupportedImportCapabilities.Import))
                {
                    throw ExceptionHelper.Argument("Data adapter must support at least in-db or import.");
                }

                return supportedCapabilites;
            }
        }

        /// <summary>
        /// Written by Commit and read by OnCompletedCore; it stays empty if Commit has not run.
        /// </summary>
        private IList<VirtualJoinView> skippedViews = new List<VirtualJoinView>();

        /// <summary>
        /// Takes the inputs built by the final configuration step. Any other step type, or null,
        /// throws, with the step's type name or null in the message. The returned sequence is
        /// ordered by DisplayName using NaturalStringNonDataComparer wrapped around a
        /// case-insensitive ordinal comparer.
        /// </summary>
        public override IEnumerable<AddDataInput> Commit(AddDataStep lastStep)
        {
            var dataConnectionStep = lastStep as DataConnectionConfigurationStep;
            if (dataConnectionStep == null)
            {
                throw ExceptionHelper.InvalidOperation("The last step in a connection add flow must be a DataConnectionConfigurationStep (was {0}).", lastStep?.GetType().Name);
            }

            skippedViews = dataConnectionStep.SkippedViews;
            return dataConnectionStep.AddDataInputs.OrderBy(inp => inp.DisplayName, new NaturalStringNonDataComparer(StringComparer.OrdinalIgnoreCase));
        }

        protected interface IDataConnectionStep
        {
            ManagedDataConnection GetDataConnection();
        }

        protected interface ISelectViewsStep
        {
            IEnumerable<Guid> GetSelectedViewsIds();
        }

        /// <summary>
        /// Throws only when every view has a reason, since reasons are gathered into a set and a
        /// null entry means at least one view is usable. The message depends on which reasons
        /// occur: both give the combined text, MissingCapabilities alone gives the import-required
        /// text, and otherwise the on-demand text is used. With no views at all, All holds over the
        /// empty set, so it throws with the on-demand message.
        /// </summary>
        protected void ValidateAnyViewSupported(IEnumerable<VirtualJoinView> vjvs, DataSchema extendedSchema)
        {
            HashSet<ViewNotSupportedReason?> unsupportedReasons = new HashSet<ViewNotSupportedReason?>();
            unsupportedReasons.AddRange(vjvs.Select(vjv => GetViewNotSupportedReason(vjv, extendedSchema)));
            if (unsupportedReasons.All(r => r.HasValue))
            {
                string userMessage;
                if (unsupportedReasons.Contains(ViewNotSupportedReason.MissingCapabilities) && unsupportedReasons.Contains(ViewNotSupportedReason.OnDemandRequired))
                {
                    userMessage = Elteno.Dxp.Data.Properties.Resources.DataConnection_NotSupportedImportOnDemandRequired;
                }
                else if (unsupportedReasons.Contains(ViewNotSupportedReason.MissingCapabilities))
                {
                    userMessage = Elteno.Dxp.Data.Properties.Resources.DataConnection_NotSupportedImportRequired;
                }
                else
                {
                    userMessage = Elteno.Dxp.Data.Properties.Resources.DataConnection_NotSupportedOnDemandRequired;
                }

                throw ExceptionHelper.SetUserMessage(new ImportException("The data connection does not contain any supported views."), userMessage);
            }
        }

        private enum ViewNotSupportedReason
        {
            MissingCapabilities,
            OnDemandRequired,
        }

        /// <summary>
        /// The capability check comes first, so a view that fails both tests reports
        /// MissingCapabilities. Required parameters are acceptable only when the controller allows
        /// on-demand import.
        /// </summary>
        private ViewNotSupportedReason? GetViewNotSupportedReason(VirtualJoinView view, DataSchema extendedSchema)
        {
            if (!view.IsAllowed(AddDataCapabilities.GetSupportedImportCapabilities(Info.DataDestination)))
            {
                return ViewNotSupportedReason.MissingCapabilities;
            }

            if (view.HasRequiredParameters(extendedSchema) && !Context.AddDataController.SupportedImportModes.Contains(AddDataInput.ImportMode.OnDemand))
            {
                return ViewNotSupportedReason.OnDemandRequired;
            }
            
            return null;
        }

        /// <summary>
        /// Builds its credentials prompt model in the constructor, passing whether the link
        /// currently wants to prompt for credentials as the retry-read flag.
        /// </summary>
        protected abstract class CredentialsStep : ViewModelAddDataStep<AdapterCredentialsPromptModelBase>
        {
            private readonly DataAdapterExecutionContext executionContext;
            private readonly DataAccessDataSourceLink dataSourceLink;

            protected CredentialsStep(DataAdapterExecutionContext executionContext, DataAccessDataSourceLink dataSourceLink, string name)
            {
                this.executionContext = executionContext;
                this.dataSourceLink = dataSourceLink;
                bool retryRead = dataSourceLink.NeedsToPromptForCredentials(executionContext, null).Consent;
                Model = dataSourceLink.CreateCredentialsPromptModel(executionContext, name, false, false, retryRead);
            }

            public override void Init(AddDataStep previousStep) { }

            public AdapterCredentials GetTransientCredentials()
            {
                // Fails validation when Model.Credentials is null; the credentials returned are
                // produced by the data source link from the model's value.
                Robustness.Validate(Model.Credentials != null, "Cannot get credentials before prompting.");
                return dataSourceLink.HandleCredentialsPromptResult(executionContext, Model.Credentials);
            }
        }

        /// <summary>
        /// Posts one information notification per view skipped by the committed step, naming that
        /// view.
        /// </summary>
        protected override void OnCompletedCore()
        {
            foreach (VirtualJoinView vjv in skippedViews)
            {
                string summary = Localization.Format(Elteno.Dxp.Data.Properties.Resources.DataManager_ViewWithRequiredParametersNotAddedSummary, vjv.Name);
                Context.NotificationService.AddInformationNotification(Elteno.Dxp.Data.Properties.Resources.DataManager_ViewWithRequiredParametersNotAddedTitle, summary);
            }
        }
    }
}
