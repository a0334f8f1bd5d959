/*
 * Handles the data canvas web view's producer, transformation and data function actions inside the
 * Windows Forms application. Most handlers wrap a base-class operation (refresh, edit, remove
 * producer, remove all transformations) whose returned PromptRequest sequence is answered one
 * request at a time through the PromptService, with each answer validated before the next request
 * is taken. A CanceledException, whether thrown directly or found inside a
 * TargetInvocationException, ends the action silently. Any other TargetInvocationException, and
 * any ImportException, is shown in an ErrorDialog owned by the form that contains the host control
 * captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Producers.Visitors;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Forms.Data.ExternalFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.DataFunctions;

namespace Elteno.Dxp.Forms
{
    internal sealed class FormsDataCanvasWebViewImpl : DataCanvasWebViewImpl
    {
        /// <summary>
        /// Owner for every message box, error dialog and data function dialog this class shows.
        /// </summary>
        private readonly Control host;
        private readonly PromptService promptService;

        public FormsDataCanvasWebViewImpl(DataManager dataManager, IDataUserActions dataUserActions)
            : base(dataManager, dataUserActions)
        {
            // Read once here, so this instance keeps using whatever main form was current when it
            // was created.
            host = MainForm.Current;
            // This may be null when the document context has no prompt service. Only the reload
            // and edit paths check for that; the other handlers dereference it directly.
            promptService = ((DocumentNode)dataManager).Context.GetService<PromptService>();
        }

        /// <summary>
        /// The handler passed in is not stored; each handler below reports its own failures through
        /// ErrorDialog instead.
        /// </summary>
        public override void AssignErrorHandler(Action<Exception, string, string> errorHandler)
        { }

        public override void HandleRefreshProducer(DataTable table, DataColumnProducer producer)
        {
            try
            {
                // The refresh runs under a progress indicator, and its prompt requests are
                // answered from inside that progress callback.
                ProgressService.ExecuteWithProgress(
                    WebControlResources.ReloadProducerProgressTitle,
                    WebControlResources.ReloadProducerProgressDescription,
                    () =>
                    {
                        foreach (PromptRequest promptRequest in RefreshProducer(table, producer))
                        {
                            // When there is no prompt service or prompting is not allowed, the
                            // request is skipped: no result is set and no validation runs, and the
                            // loop goes on to the next request.
                            if (promptService != null && promptService.IsPromptingAllowed)
                            {
                                promptRequest.PromptResult = promptService.Prompt((object)promptRequest.PromptModel);
                                // If validation throws, the loop stops there and the exception
                                // reaches the catch blocks below.
                                promptRequest.ValidateAndThrowExceptionIfNecessary();
                            }
                        }
                    });
            }
            catch (CanceledException)
            {
            }
            catch (TargetInvocationException invocationException)
            {
                // A cancellation that arrives inside the invocation exception counts as a normal
                // user cancel, so no error dialog is shown.
                if (ExceptionHelper.IsOfType(typeof(CanceledException), invocationException, true))
                {
                    return;
                }
                ErrorDialog.ShowDialog(host.FindForm(),
                    WebControlResources.ReloadProducerErrorDialogTitle,
                    WebControlResources.ReloadProducerErrorDialogMessage,
                    invocationException);
            }
            catch (ImportException exception)
            {
                ErrorDialog.ShowDialog(host.FindForm(),
                    WebControlResources.ReloadProducerErrorDialogTitle,
                    WebControlResources.ReloadProducerErrorDialogMessage,
                    exception);
            }
        }

        public override void HandleEditProducer(DataTable table, DataColumnProducer producer, StructuralOverviewEditType editType, Guid previousGroupId)
        {
            try
            {
                using (promptService?.WithAsyncPromptServiceHandler((Action)null))
                {
                    // Unlike refresh, this runs without a progress indicator and passes true as
                    // its last argument.
                    var promptRequests = EditProducer(table, producer, editType, previousGroupId, true);
                    foreach (PromptRequest promptRequest in promptRequests)
                    {
                        // Unlike refresh, this does not check IsPromptingAllowed; a non-null
                        // prompt service is enough to prompt.
                        if (promptService != null)
                        {
                            promptRequest.PromptResult = promptService.Prompt((object)promptRequest.PromptModel);
                            promptRequest.ValidateAndThrowExceptionIfNecessary();
                        }
                    }
                }
            }
            catch (CanceledException)
            {
            }
            catch (TargetInvocationException invocationException)
            {
                if (ExceptionHelper.IsOfType(typeof(CanceledException), invocationException, true))
                {
                    return;
                }
                ErrorDialog.ShowDialog(host.FindForm(),
                    WebControlResources.EditProducerErrorDialogTitle,
                    WebControlResources.EditProducerErrorDialogMessage,
                    invocationException);
            }
            catch (ImportException exception)
            {
                ErrorDialog.ShowDialog(host.FindForm(),
                    WebControlResources.EditProducerErrorDialogTitle,
                    WebControlResources.EditProducerErrorDialogMessage,
                    exception);
            }
        }

        public override void HandleRemoveAllTransformations(DataTable table, DataColumnProducer producer)
        {
            // Returns before showing the confirmation box while another progress operation is
            // running, so two such operations never overlap.
            if (ProgressService.InProgress)
            {
                return;
            }
            // Only OK continues; Cancel or closing the box leaves the transformations untouched.
            // Button1 is OK, so pressing Enter confirms.
            if (MessageBox.Show(host, WebControlResources.RemoveAllTransformationsDialogMessage, WebControlResources.RemoveAllTransformationsDialogTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(host)) != DialogResult.OK)
            {
                return;
            }
            try
            {
                ProgressService.ExecuteWithProgress(
                    WebControlResources.RemoveAllTransformationsProgressTitle,
                    WebControlResources.RemoveAllTransformationsProgressDescription,
                    () => RemoveAllTransformations(table, producer));
            }
            catch (CanceledException)
            {
            }
            catch (TargetInvocationException invocationException)
            {
                if (ExceptionHelper.IsOfType(typeof(CanceledException), invocationException, true))
                {
                    return;
                }
                // The progress title doubles as the error dialog title here.
                ErrorDialog.ShowDialog(host.FindForm(),
                    WebControlResources.RemoveAllTransformationsProgressTitle,
                    WebControlResources.RemoveAllTransformationsErrorDialogMessage,
                    invocationException);
            }
            catch (ImportException exception)
            {
                ErrorDialog.ShowDialog(host.FindForm(),
                    WebControlResources.RemoveAllTransformationsProgressTitle,
                    WebControlResources.RemoveAllTransformationsErrorDialogMessage,
                    exception);
            }
        }

        public override void HandleInsertTransformationsProducer(DataTable table, DataColumnProducer producer)
        {
            // The model is built before the try block so the finally clause can always release its
            // loading views; a failure while building it is not caught by this method.
            var model = EditTransformationsModel.Create(ExistingViewLoadingView.CreateFromProducerWithAutomaticStart(producer), new SnapshotSafeImportContext(producer), false);
            try
            {
                using (promptService.WithAsyncPromptServiceHandler((Action)null))
                {
                    // The user edits the transformations in a single prompt; if validation throws,
                    // the insertion action below never runs.
                    var promptRequest = new PromptRequest(model);
                    promptRequest.PromptResult = promptService.Prompt((object)promptRequest.PromptModel);
                    promptRequest.ValidateAndThrowExceptionIfNecessary();
                    // Runs under the progress indicator below: it resolves the producer's
                    // operation, loads the full view, then inserts the transformations next to
                    // that operation.
                    Action action = () =>
                    {
                        ProgressService.CurrentProgress.ForceTextLayout();
                        SourceView sourceView = table.GenerateSourceView();
                        // The list of operations is taken before the insertion and later handed to
                        // SelectAddedGroup together with the producer's operation.
                        IReadOnlyList<DataOperation> operations = table.GenerateSourceView().GetAllOperations<DataOperation>();
                        DataOperation dataOperation = sourceView.Internals.GetOperation(producer);
                        // Blocks until the loading view has produced its full view, which the next
                        // line reads through FullView.
                        AsyncExecutor.Execute<CxxViewResult>(promptService,
                            (Func<AsyncTree, AsyncTree.AsyncResult<CxxViewResult>>)(a => model.LoadingView.GetFullView(a)));
                        // Wraps the loaded full view and its loading view, with the data manager,
                        // into the result that the insertion consumes.
                        ProducerReadyResult producerReadyResult = ProducerReadyResult.CreateWithRegisteredProperties(model.LoadingView.FullView, model.LoadingView, this.DataManager);
                        sourceView.Internals.InsertDataTransformationsOperation(dataOperation,
                            producerReadyResult);
                        this.SelectAddedGroup(operations, dataOperation, table);
                    };
                    ProgressService.ExecuteWithProgress(
                        Properties.Resources.ProgressTitle_InsertTransformations,
                        Properties.Resources.ProgressDescription_InsertingTransformations,
                        () => action());
                }
            }
            catch (CanceledException)
            {
                return;
            }
            catch (TargetInvocationException invocationException)
            {
                if (ExceptionHelper.IsOfType(typeof(CanceledException), invocationException, true))
                {
                    return;
                }
                ErrorDialog.ShowDialog(host.FindForm(),
                    Properties.Resources.InsertTransformations_DialogTitle,
                    Properties.Resources.InsertTransformations_CouldNotInsertTransformations,
                    invocationException);
            }
            catch (ImportException exception)
            {
                ErrorDialog.ShowDialog(host.FindForm(),
                    Properties.Resources.InsertTransformations_DialogTitle,
                    Properties.Resources.InsertTransformations_CouldNotInsertTransformations,
                    exception);
            }
            finally
            {
                // Runs on success, cancel and error alike; the null-conditional covers a model
                // without a loading view.
                model.LoadingView?.DisposeAllLoadingViews();
            }
        }

        public override void HandleRemoveProducer(DataTable table, DataColumnProducer producer, Guid previousGroupId)
        {
            if (ProgressService.InProgress)
            {
                return;
            }

            // A visitor on the producer supplies the producer-specific confirmation message,
            // progress description and error message used below.
            StructuralOverviewRemoveProducerResourcesFinder.ProducerResources producerResources =
                producer.Accept<StructuralOverviewRemoveProducerResourcesFinder.ProducerResources>(new StructuralOverviewRemoveProducerResourcesFinder());
            if (MessageBox.Show(host, producerResources.DeleteDialogMessage, WebControlResources.RemoveProducerDialogTitle,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(host)) !=
                DialogResult.OK)
            {
                return;
            }

            try
            {
                ProgressService.ExecuteWithProgress(WebControlResources.RemoveProducerDialogTitle, producerResources.ProgressDescription, () =>
                {
                    foreach (PromptRequest promptRequest in RemoveProducer(table, producer, previousGroupId))
                    {
                        // Neither a null check nor IsPromptingAllowed guards the prompt here,
                        // unlike the refresh path.
                        promptRequest.PromptResult = promptService.Prompt((object)promptRequest.PromptModel);
                        promptRequest.ValidateAndThrowExceptionIfNecessary();
                    }
                });
            }
            catch (CanceledException)
            {
            }
            catch (TargetInvocationException invocationException)
            {
                if (ExceptionHelper.IsOfType(typeof(CanceledException), invocationException, true))
                {
                    return;
                }
                // The error message comes from the same producer-specific resources as the
                // confirmation text.
                ErrorDialog.ShowDialog(host.FindForm(), WebControlResources.RemoveProducerDialogTitle, producerResources.ErrorDialogMessage,
                    invocationException);
            }
            catch (ImportException exception)
            {
                ErrorDialog.ShowDialog(host.FindForm(), WebControlResources.RemoveProducerDialogTitle, producerResources.ErrorDialogMessage, exception);
            }
        }

        /// <summary>
        /// Edit data function definition in an external dialog.
        /// </summary>
        /// <param name="dataFunction"></param>
        public override void OpenEditDataFunctionDefinition(DataFunction dataFunction)
        {
            EditScriptFunction(dataFunction);
        }

        /// <summary>
        /// Temporary workaround for supporting script browser from data canvas
        /// </summary>
        /// <param name="dataFunction"></param>
        private void EditScriptFunction(DataFunction dataFunction)
        {
            // A null data function ends the call quietly, without any message.
            if (null == dataFunction)
            {
                return;
            }
            AnalysisApplication application = Document.Context.GetService<AnalysisApplication>();
            var appThread = Document.Context.GetService<ApplicationThread>();
            // Actions taken in the dialog are logged under a fixed label, tagged with the current
            // session and analysis instance ids.
            var actionLogContext = new DataFunctionActionLogContext(Document.Context.GetService<Elteno.Dxp.Framework.Utilities.ServerLoggerManager>(), "Data canvas data function view - Edit script", appThread.SessionId, appThread.AnalysisInstanceId);

            // The edit definition is disposed once the dialog closes or the error message has been
            // shown.
            using (DataFunctionEditDefinition editDefinition = new DataFunctionEditDefinition(application, actionLogContext))
            {
                // Without registered executors no dialog opens; a localized error is shown
                // instead.
                if (editDefinition.HasExecutors)
                {
                    editDefinition.OpenFunctionDefinition(dataFunction);
                    // Modal, owned by the captured host.
                    editDefinition.ShowDialog(host);
                }
                else
                {
                    MessageBoxUtilities.ShowLocalizedError(host, Forms.Properties.Resources.DataFunctions_NoTypesRegistered);
                }
            }
        }
    }
}
