/*
 * Implements the add-data controller for the Windows Forms thick client. It answers the shared
 * add-data engine's requests with modal dialogs, local file handles and prompt-service calls. The
 * constructor resolves its services once and passes the supported import modes to the base
 * constructor; the on-demand mode depends on a license check. Browsing and pasting feed their
 * results back into the AddDataEngine, either by opening file handles or by starting a data-source
 * flow. Opening a document first lets FileUserActions save a dirty document, and errors are shown
 * through either ErrorDialogBase or the prompt service.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using System;
using System.Windows.Forms;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Data.Import;
using ImportMode = Elteno.Dxp.Data.DataRecommendations.AddDataInput.ImportMode;

namespace Elteno.Dxp.Forms.WebView
{
    internal class FormsAddDataController : AddDataController
    {
        private static readonly ImmutableSet<InternalLibraryItemType.KnownType> LibraryItemTypes;
        private readonly PromptService promptService;
        private readonly UserLevelPersistenceManager userLevelPersistenceManager;
        private readonly FileUserActions fileUserActions;
        private readonly AnalysisApplication analysisApplication;

        public FormsAddDataController(IServiceProvider serviceProvider)
            : base(GetSupportedImportModes(serviceProvider))
        {
            promptService = serviceProvider.RequireService<PromptService>();
            userLevelPersistenceManager = serviceProvider.RequireService<UserLevelPersistenceManager>();
            analysisApplication = serviceProvider.GetService<AnalysisApplication>();
            fileUserActions = new FileUserActions(serviceProvider);
        }

        /// <summary>
        /// Static because it runs as the base-constructor argument, before any instance field is
        /// set. Import and InDb are always offered, and OnDemand is added only when the license
        /// manager enables LoadDataOnDemand, so an unlicensed installation gets a two-mode set.
        /// </summary>
        private static ImmutableSet<ImportMode> GetSupportedImportModes(IServiceProvider serviceProvider)
        {
            var supportedImportModes = new ImmutableSetBuilder<ImportMode>();
            supportedImportModes.Add(ImportMode.Import);
            supportedImportModes.Add(ImportMode.InDb);

            if (serviceProvider.RequireService<LicenseManager>().IsEnabled(LicensedFeatures.LoadDataOnDemand))
            {
                supportedImportModes.Add(ImportMode.OnDemand);
            }

            return supportedImportModes.Build();
        }

        public override IEnumerable<InternalLibraryItemType.KnownType> SupportedLibraryTypes => LibraryItemTypes;

        /// <summary>
        /// Wraps each path in a LocalFileHandle, keeping the input order; an empty collection
        /// yields an empty list.
        /// </summary>
        public override IReadOnlyCollection<IFileHandle> GetFileHandlesFromFilePaths(IReadOnlyCollection<string> filePaths)
        {
            var result = new List<IFileHandle>();
            foreach (var filePath in filePaths)
            {
                result.Add(new LocalFileHandle(filePath));
            }

            return result;
        }

        /// <summary>
        /// Shows the on-demand settings dialog modally and reports whether the user accepted it.
        /// The current settings and the function definition's caching flag are captured first so
        /// that either outcome can restore them. The cast requires Implementation to be a
        /// DataFunctionImpl.
        /// </summary>
        public override bool EditOnDemandSettings(DataOnDemand dataOnDemand, DataManager dataManager, DataTableRefreshMode refreshMode, Action<DataTableRefreshMode> setRefreshMode, IDataOnDemandDistinctValuesLoader distinctValuesLoader, DataOnDemandMetadata metadata, out Action rollback)
        {
            // A no-op rollback is the default, so callers can invoke it safely even after a
            // cancel.
            rollback = () => { };
            var oldSettings = dataOnDemand.Settings;
            bool oldAllowCaching = ((DataFunctionImpl)dataOnDemand.Implementation).FunctionDefinition.AllowCaching;
            using (var dialog = new Data.OnDemand.OnDemandSettingsDialog(dataManager, dataOnDemand, metadata, null, distinctValuesLoader, refreshMode))
            {
                if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    setRefreshMode(dialog.RefreshMode);
                    // On OK the new refresh mode is pushed out immediately. The returned rollback
                    // restores the captured settings, the caching flag and the original refresh
                    // mode if the caller later undoes the change.
                    rollback = () =>
                    {
                        dataOnDemand.SetSettings(oldSettings, oldAllowCaching);
                        setRefreshMode(refreshMode);
                    };

                    return true;
                }

                // Cancelling reapplies the captured settings at once, undoing anything the dialog
                // applied to dataOnDemand.
                dataOnDemand.SetSettings(oldSettings, oldAllowCaching);
                return false;
            }
        }

        public override bool SupportsAuthoring(DataSourceFactory factory)
        {
            return true;
        }

        public override DataSourcePromptMode GetDataSourcePromptMode(DataSource dataSource)
        {
            return DataSourcePromptMode.All;
        }

        /// <summary>
        /// Prompts for each request the operation yields, in turn, and validates each result. The
        /// first exception from prompting or validation goes to onFinished and stops the remaining
        /// requests. If every request passes, onFinished gets null instead, so the loop reports
        /// exactly one outcome.
        /// </summary>
        public override void InvokePromptingOperation(string title, string description, AddDataPromptingOperation operation, Action<Exception> onFinished)
        {
            // Set once onFinished has received an exception, which prevents a second, successful
            // callback.
            bool failedOrRecovered = false;

            foreach (PromptRequest request in operation())
            {
                try
                {
                    request.PromptResult = promptService.Prompt(request.PromptModel);
                    request.ValidateAndThrowExceptionIfNecessary();
                }
                catch (Exception ex)
                {
                    onFinished(ex);
                    failedOrRecovered = true;
                    break;
                }
            }

            if (!failedOrRecovered)
            {
                onFinished(null);
            }
        }

        /// <summary>
        /// Opens a file dialog filtered to the file types supported in the current context and
        /// hands the chosen files to OpenFileHandles; cancelling does nothing.
        /// </summary>
        public override void BrowseLocalFiles(AddDataEngine addDataEngine)
        {
            var openFileDialog = new OpenFileDialog();
            // Multiple selection is allowed only when the current destination supports it;
            // otherwise FileNames holds a single path.
            var multiselect = AddDataCapabilities.SupportsMultiselect(addDataEngine.CurrentAddDataInfo.DataDestination);
            var extensionFilter = LoadFileHelper.GetFileExtensionFilter(addDataEngine.FileTypesSupportedInCurrentContext, true, userLevelPersistenceManager);
            openFileDialog.Filter = extensionFilter;
            openFileDialog.AddExtension = true;
            openFileDialog.CheckFileExists = true;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = multiselect;
            if (openFileDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
            {
                var filePaths = GetFileHandlesFromFilePaths(openFileDialog.FileNames);
                OpenFileHandles(addDataEngine, filePaths);
            }
        }

        public override void AddDataFromUploadedFiles(AddDataEngine addDataEngine, IReadOnlyCollection<string> fileUploadIds)
        {
            // Always throws, whatever the engine or ids passed.
            throw new NotSupportedException("This is not supported in the thick client.");
        }

        /// <summary>
        /// Returns true when the current document may be replaced. If closing is disabled, it
        /// returns true without closing anything. Otherwise a dirty document is saved and then
        /// closed; false means SaveFileIfDirty returned false and the document stays open.
        /// </summary>
        public override bool ConfirmCloseCurrentDocument()
        {
            if (fileUserActions.IsCloseDocumentEnabled())
            {
                if (fileUserActions.SaveFileIfDirty())
                {
                    analysisApplication.Close();
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Offers to save a dirty document, then opens the library entry under a progress
        /// indicator. Nothing is opened when SaveFileIfDirty returns false.
        /// </summary>
        public override void OpenNewDocumentFromLibraryEntry(LibraryEntry libraryEntry)
        {
            // Falls back to the unnamed description when the entry's display name is null or
            // empty.
            string description = Resources.ProgressDescription_OpeningDocumentFromLibrary;
            if (!string.IsNullOrEmpty(libraryEntry.DisplayName))
            {
                description = Localization.Format(Resources.ProgressDescription_OpeningNamedDocumentFromLibrary, libraryEntry.DisplayName);
            }

            if (fileUserActions.SaveFileIfDirty())
            {
                try
                {
                    analysisApplication.GetService<ProgressService>().ExecuteWithProgressOrSubtask(Resources.ProgressTitle_OpenLibrary, description, () =>
                        {
                            analysisApplication.Open(new LibraryItem(libraryEntry), new DocumentOpenSettings());
                        });
                }
                catch (CanceledException)
                {
                }
                catch (System.Reflection.TargetInvocationException ex)
                {
                    // A cancelled open is swallowed by the empty catch above, while load failures
                    // wrapped in TargetInvocationException are reported with the library path.
                    HandleLoadFileException(ex, libraryEntry.Path);
                }
            }
        }

        public override bool CanShowErrorDetails()
        {
            return true;
        }

        /// <summary>
        /// Opens the file as a new document, then disposes the handle. A TargetInvocationException
        /// is reported with the file name, and execution still reaches the Dispose call.
        /// </summary>
        protected override void OpenNewDocumentFromFile(IFileHandle fileHandle)
        {
            try
            {
                fileUserActions.OpenNewDocumentFromFile(fileHandle.FilePath);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                HandleLoadFileException(ex, fileHandle.FileName);
            }

            fileHandle.Dispose();
        }

        /// <summary>
        /// Reads the clipboard and routes by what it holds. A DataSource starts a new add-data
        /// flow, an IDocumentFile is opened as a local file, and anything else, including null,
        /// shows an informational nothing-to-paste message.
        /// </summary>
        public override void PasteData(AddDataEngine addDataEngine)
        {
            object dataSourceObject;
            try
            {
                dataSourceObject = ClipboardImportManager.GetClipboardObject(false, DocumentTypes.All, addDataEngine.ServiceProvider);
            }
            catch (Exception ex)
            {
                // Any failure while reading the clipboard is shown as a paste error and ends the
                // paste.
                HandleAddDataException(ex, Resources.OtherData_CouldNotPasteDataTitle, null, true);
                return;
            }

            var dataSource = dataSourceObject as DataSource;
            if (dataSource != null)
            {
                var flow = DataSourceAddDataFlow.FromDataSources(new[] { dataSource });
                addDataEngine.StartFlow(flow, null);
                return;
            }

            var documentFile = dataSourceObject as IDocumentFile;
            if (documentFile != null)
            {
                addDataEngine.OpenLocalFile(documentFile.FileHandle);
                return;
            }

            var model = new MessageBoxPromptModel(Resources.OtherData_NothingToPasteDescription, Resources.OtherData_CouldNotPasteDataTitle, MessageBoxPromptModel.MessageBoxButtons.OK, MessageBoxPromptModel.MessageBoxIcon.Information);
            promptService.Prompt(model);
        }

        /// <summary>
        /// Accepts any number of inputs, including zero.
        /// </summary>
        public override void ValidateNumberOfInputs(int inputCount)
        {
        }

        public override FileOpenSettings GetFileOpenSettings(AddDataEngine addDataEngine)
        {
            return new FileOpenSettings(userLevelPersistenceManager.GetFileExtensionFilter(addDataEngine.AllSupportedFileTypes), double.MaxValue);
        }

        /// <summary>
        /// This public overload shows the dialog through ErrorDialogBase directly, bypassing the
        /// prompt service.
        /// </summary>
        public override void ShowErrorDialog(string title, string message, string details, ErrorDialogPromptModel.Severity severity)
        {
            ErrorDialogBase.ShowErrorDialog(title, message, details, severity);
        }

        /// <summary>
        /// This overload routes through the prompt service instead of ErrorDialogBase.
        /// </summary>
        protected override void ShowErrorDialog(ErrorDialogPromptModel promptModel)
        {
            promptService.Prompt(promptModel);
        }
    }
}
