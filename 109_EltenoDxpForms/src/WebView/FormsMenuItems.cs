/*
 * Builds the table that maps menu item identifiers to handlers for the Forms web view and holds
 * the actions those handlers run. Create makes one instance bound to the application and a
 * predicate set, and RegisterMenuItemHandlers fills a new dictionary; most entries pair an action
 * method with a predicate that decides whether the entry is enabled. The actions work on the
 * application's current document and show WinForms dialogs owned by MainForm.Current, and most
 * return quietly when no document, visual or table is active. Row copies all go through
 * ExportToClipboard, which writes the selected rows in two formats into one clipboard object under
 * a progress service. The instance keeps references to its modeless dialogs so a second click
 * brings the open window forward instead of opening another, and Closed handlers clear those
 * references.
 */
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Application.Visuals.Styles;
namespace Elteno.Dxp.Forms.WebView
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Application.AnalyticItems;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Export;
    using Elteno.Dxp.Data.Import;
    using Elteno.Dxp.Data.InformationModel;
    using Elteno.Dxp.Forms.Application;
    using Elteno.Dxp.Forms.Application.Administration;
    using Elteno.Dxp.Forms.Application.Library;
    using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
    using Elteno.Dxp.Forms.Application.UserPreferences;
    using Elteno.Dxp.Forms.Data;
    using Elteno.Dxp.Forms.Data.Access;
    using Elteno.Dxp.Forms.Data.DataTableProperties;
    using Elteno.Dxp.Forms.Data.Export;
    using Elteno.Dxp.Forms.Data.ExternalFunctions;
    using Elteno.Dxp.Forms.Data.Predictives;
    using Elteno.Dxp.Forms.Data.Transformations;
    using Elteno.Dxp.Forms.Framework;
    using Elteno.Dxp.Forms.Framework.Utilities;
    using Elteno.Dxp.Forms.Properties;
    using Elteno.Dxp.Forms.Visuals;
    using Elteno.Dxp.Forms.Visuals.Filters;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.Library;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Framework.Preferences;
    using Elteno.Dxp.Framework.Utilities;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Web;
    using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
    using Elteno.Dxp.Web.Menus;

    /// <summary>
    /// A collection of menu item handlers that are serving the Forms web view, tailored toward the Forms application context.
    /// They are provided in order to simplify the registration of menu item handlers.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class FormsMenuItems
    {
        /// <summary>
        /// Used both as enabled predicates in the registry and as a run-time guard inside
        /// MarkedRowsDelete.
        /// </summary>
        private readonly ApplicationPredicates applicationPredicates;
        private readonly LicensedDataWriterRegistry dataWriterRegistry;
        /// <summary>
        /// Supplies the save and close actions for the File menu, together with their enabled and
        /// licensing checks.
        /// </summary>
        private readonly FileUserActions fileActions;
        private readonly AnalysisApplication mainApplication;
        /// <summary>
        /// Modeless dialog shared by the data functions and expression functions entries; non-null
        /// while it is open, and set back to null by EditDataFunctionsPropertiesClosed.
        /// </summary>
        private DataFunctionsDialog dataFunctionsDialog;
        /// <summary>
        /// Non-null only while the modal data table properties dialog is showing, which lets
        /// EditDataTableProperties refuse to open a second one.
        /// </summary>
        private DataTablePropertiesDialog dataTablePropertiesDialog;
        /// <summary>
        /// Modeless form; when this is null or disposed, DoRegisterDataFunctions builds a new one,
        /// otherwise it reactivates this one.
        /// </summary>
        private FunctionRegisterForm functionRegisterForm;
        /// <summary>
        /// Read during registration to decide whether the optional community and developer entries
        /// are added.
        /// </summary>
        private readonly PreferenceManager preferenceManager;

        /// <summary>
        /// Private, so instances come only from Create. Both services are resolved once here rather
        /// than on every click.
        /// </summary>
        private FormsMenuItems(AnalysisApplication analysisApplication, ApplicationPredicates applicationPredicates)
        {
            this.mainApplication = analysisApplication;
            this.applicationPredicates = applicationPredicates;
            this.fileActions = new FileUserActions(analysisApplication);
            this.dataWriterRegistry = analysisApplication.RequireService<LicensedDataWriterRegistry>();
            this.preferenceManager = analysisApplication.RequireService<PreferenceManager>();
        }

        /// <summary>
        /// Returns a new dictionary on every call. The FormsMenuItems instance is kept alive only
        /// by the delegates captured in the handlers, and those delegates also keep its dialog
        /// fields alive. executeScriptCallback is passed only to the About entry.
        /// </summary>
        public static Dictionary<MenuItemIdentifier, MenuItemHandler> Create(
            AnalysisApplication analysisApplication,
            ApplicationPredicates applicationPredicates,
            Action<string> executeScriptCallback)
        {
            Dictionary<MenuItemIdentifier, MenuItemHandler> registry = new Dictionary<MenuItemIdentifier, MenuItemHandler>();

            FormsMenuItems formsMenuItems = new FormsMenuItems(analysisApplication, applicationPredicates);
            formsMenuItems.RegisterMenuItemHandlers(registry, executeScriptCallback);

            return registry;
        }

        /// <summary>
        /// Finds the PageCollection that owns the given page and removes every other page from it
        /// inside one transaction, so the removals form a single change.
        /// </summary>
        public static void DeleteAllPagesButThis(Page pageToKeep)
        {
            PageCollection pages = pageToKeep.Context.GetAncestor<PageCollection>();
            pages.Transactions.ExecuteTransaction(delegate
            {
                // The pages are copied into a list first, so the loop does not enumerate the
                // collection it is removing from.
                List<Page> pageList = new List<Page>(pages);
                foreach (Page page in pageList)
                {
                    if (page != pageToKeep)
                    {
                        pages.Remove(page);
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing when there is no BookmarkManager service, or when comments are not
        /// available for the current user and analysis. The AddNewComment registry entry has an
        /// empty action, so this method is the code that opens the comment at a screen position.
        /// </summary>
        internal static void AddNewComment(Point screenPosition)
        {
            BookmarkManager bookmarkManager = AnalysisServices.GetService<BookmarkManager>();
            if (bookmarkManager != null && bookmarkManager.IsCommentsAvailableForCurrentUserAndAnalysis())
            {
                MainForm.Current.AddNewComment(bookmarkManager, screenPosition);
            }
        }

        /// <summary>
        /// Forwards the screen position to the main form, which opens the insights view. The
        /// matching registry entry has an empty action.
        /// </summary>
        internal static void ShowInsightsForMarking(Point screenPosition)
        {
            MainForm.Current.ShowInsightsForMarking(screenPosition);
        }

        private static void FileExit()
        {
            MainForm.Current.Exit();
        }

        private static void OpenNewWindow()
        {
            MainForm.Current.OpenNewWindow(null);
        }

        /// <summary>
        /// errorMessage is a format string that gets the URL as its argument. Null or empty URLs,
        /// URLs that WebLink.Validate rejects, and malformed URLs all end in the same
        /// UriFormatException branch, so the user sees one localized error for each of these cases.
        /// </summary>
        private static void OpenUrl(string url, string errorMessage)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    throw new UriFormatException();
                }

                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    url = "http://" + url;
                }

                // The Uri constructor throws UriFormatException for input it cannot parse, and the
                // handler below catches it.
                Uri urlUri = new Uri(url);
                if (WebLink.Validate(urlUri))
                {
                    WebLink.Open(urlUri);
                }
                else
                {
                    throw new UriFormatException();
                }
            }
            catch (Win32Exception)
            {
                // Launching the link can raise a Win32Exception; it is shown with the same
                // message, and url is the value after the scheme was added.
                string finalErrorMessage = Localization.Format(errorMessage, url);
                MessageBoxUtilities.ShowLocalizedError(MainForm.Current, finalErrorMessage);
            }
            catch (UriFormatException)
            {
                string finalErrorMessage = Localization.Format(errorMessage, url);
                MessageBoxUtilities.ShowLocalizedError(MainForm.Current, finalErrorMessage);
            }
        }

        /// <summary>
        /// The success message is owned by the password dialog, which is still alive inside the
        /// using block. The message appears only when the dialog closes with OK.
        /// </summary>
        private static void ShowChangePasswordDialog()
        {
            using (ChangePasswordDialog changePasswordDialog = new ChangePasswordDialog())
            {
                if (changePasswordDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    MessageBoxUtilities.ShowMessage(changePasswordDialog, Resources.ChangePassword_PasswordChanged);
                }
            }
        }

        private static void ToolsBrowserReload()
        {
            // Does nothing when there is no current browser.
            MainForm.Current.GetCurrentBrowser()?.Reload();
        }

        private static void ToolsCopyBrowserUrl()
        {
            // The URL is copied only when a current browser exists.
            Elteno.Dxp.Application.WebView.IWebBrowser currentBrowser = MainForm.Current.GetCurrentBrowser();
            if (currentBrowser != null)
            {
                ClipboardHelper.TrySetText(currentBrowser.Url, true);
            }
        }

        private static void ToolsDeveloperTools()
        {
            // Does nothing when there is no current browser.
            MainForm.Current.GetCurrentBrowser()?.ShowDevTools();
        }

        /// <summary>
        /// Copies nothing unless a document, an active table and an active marking all exist. With
        /// no active visual, the rows of the active marking are exported as data. Otherwise the
        /// visualization type decides: a table plot copies its marked rows, a summary table copies
        /// the whole table, and any other visualization copies plot details.
        /// </summary>
        private void Copy()
        {
            Document document = this.mainApplication.Document;
            if (document == null || document.PageManager.ActiveTable == null || document.PageManager.ActiveMarking == null)
            {
                return;
            }
            Visual activeVisual = document.PageManager.ActiveVisual;
            if (activeVisual == null)
            {
                this.ExportToClipboard(document.PageManager.ActiveMarking);
                return;
            }

            // An active visual that is not a Visualization, for example a text area, copies
            // nothing.
            Visualization visualization = activeVisual.As<Visualization>();
            if (visualization == null)
            {
                return;
            }

            if (visualization is TablePlot tablePlot)
            {
                ClipboardDataWriter.WriteTablePlot(tablePlot, true);
                return;
            }

            if (visualization is SummaryTable)
            {
                ClipboardDataWriter.WriteCrossTableOrSummaryTable(visualization);
                return;
            }

            ClipboardDataWriter.WritePlotDetails(visualization);
        }

        private void CopySpecialActiveVisualization()
        {
            // Renders the active visual to a bitmap at the size it has on its page, so the image
            // matches what is shown on screen.
            Visual activeVisual = this.mainApplication.Document?.ActiveVisualReference;
            if (activeVisual == null)
            {
                return;
            }
            Page activePage = activeVisual.Context.GetAncestor<Page>();
            Size visualSize = activePage.GetVisualBounds(activeVisual).Size;
            // Rendering runs synchronously inside the progress service. The bitmap goes on the
            // clipboard only when the render result is valid.
            activeVisual.Context.GetService<ProgressService>().ExecuteWithProgress(Resources.MainFormExportImage, string.Empty, () =>
            {
                try
                {
                    RenderResultSettings renderSettings = new RenderResultSettings(visualSize)
                    {
                        Resolution = ImageResolution.Normal
                    };
                    VisualRenderSettings renderer = new VisualRenderSettings();
                    RenderResult result = activeVisual.RenderSync(renderSettings, renderer);
                    if (result.IsValid)
                    {
                        DataObject data = new DataObject();
                        data.SetData(DataFormats.Bitmap, result.AsImage());
                        ClipboardHelper.TrySetDataObject(data, true);
                    }
                }
                catch (ProgressCanceledException)
                {
                }
            });
        }

        /// <summary>
        /// Exports every row through the AllRows selection, but ExportToClipboard takes its columns
        /// from the active data table.
        /// </summary>
        private void CopySpecialAllRows()
        {
            Document document = this.mainApplication.Document;
            if (document == null)
            {
                return;
            }
            this.ExportToClipboard(document.Data.AllRows);
        }

        /// <summary>
        /// Unlike Copy, a table plot is written with false here, so it copies all items rather than
        /// only the marked ones. Summary tables and cross tables copy the whole table, and other
        /// visualization types copy nothing.
        /// </summary>
        private void CopySpecialDataForAllItems()
        {
            Visualization visualization = this.mainApplication.Document?.ActiveVisualReference?.As<Visualization>();
            if (visualization == null)
            {
                return;
            }

            if (visualization is TablePlot tablePlot)
            {
                ClipboardDataWriter.WriteTablePlot(tablePlot, false);
                return;
            }

            if (visualization is SummaryTable || visualization is CrossTablePlot)
            {
                ClipboardDataWriter.WriteCrossTableOrSummaryTable(visualization);
            }
        }

        /// <summary>
        /// Unlike Copy, this does not need an active table or marking. Summary tables are not
        /// special-cased here, so they go to WritePlotDetails.
        /// </summary>
        private void CopySpecialDataForMarkedItems()
        {
            Visualization visualization = this.mainApplication.Document?.ActiveVisualReference?.As<Visualization>();
            if (visualization == null)
            {
                return;
            }

            if (visualization is TablePlot tablePlot)
            {
                ClipboardDataWriter.WriteTablePlot(tablePlot, true);
                return;
            }

            ClipboardDataWriter.WritePlotDetails(visualization);
        }

        private void CopySpecialFilteredRows()
        {
            // Check if there is an active filtering selection reference. If not take the default filtering reference.
            DataSelection selection = this.mainApplication.Document?.ActiveFilteringSelectionReference;
            if (selection == null)
            {
                selection = this.mainApplication.Document?.Data.Filterings.DefaultFilteringReference;
            }
            // With no document both lookups give null, and ExportToClipboard returns at its own
            // document check.
            this.ExportToClipboard(selection);
        }

        private void CopySpecialMarkedRows()
        {
            // Check if there is an active marking selection reference. If not take the default marking reference.
            DataSelection selection = this.mainApplication.Document?.ActiveMarkingSelectionReference;
            if (selection == null)
            {
                // With no document the null-conditional gives null, and ExportToClipboard then
                // returns without copying.
                selection = this.mainApplication.Document?.Data.Markings.DefaultMarkingReference;
            }
            this.ExportToClipboard(selection);
        }

        /// <summary>
        /// Only administrators get the administration form; other users see an information message.
        /// The four exception types each show an error titled with the same label and write an
        /// entry to the log.
        /// </summary>
        private void DoAdministration()
        {
            try
            {
                // Not using SmartLib to get these values, since it has to be accurate
                AdministrationHandler administrationHandler = new AdministrationHandler(this.mainApplication);
                bool isUserAdministrator = administrationHandler.IsAdministrator;
                if (!isUserAdministrator)
                {
                    MessageBoxUtilities.ShowLocalizedInformation(MainForm.Current, Resources.AdminNotAdministrator);
                    return;
                }

                using (AdministrationForm administrationForm = new AdministrationForm(administrationHandler))
                {
                    administrationForm.ShowDialog(MainForm.Current);
                }
            }
            catch (Elteno.Dxp.Services.UserDirectory.UserDirectoryServiceException ex)
            {
                string label = Localization.Format(Resources.AdminFailedActionStartForm, Resources.AdminTitle);
                string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, label);
                MessageBoxUtilities.ShowLocalizedError(MainForm.Current, message);
                AdministrationHandler.Log.Error(message, ex);
            }
            catch (Elteno.Dxp.Services.ServiceException ex)
            {
                string label = Localization.Format(Resources.AdminFailedActionStartForm, Resources.AdminTitle);

                // Use full XML message from service exceptions
                string message = ex.Message;
                ErrorDialog.ShowDialog(label, message, ex);
                AdministrationHandler.Log.Error(message, ex);
            }
            catch (InvalidOperationException ex)
            {
                string label = Localization.Format(Resources.AdminFailedActionStartForm, Resources.AdminTitle);
                string message = ex.Message;
                ErrorDialog.ShowDialog(label, message, ex);
                AdministrationHandler.Log.Error(message, ex);
            }
            catch (LibraryException ex)
            {
                string label = Localization.Format(Resources.AdminFailedActionStartForm, Resources.AdminTitle);
                string message = ex.Message;

                // The offline fault is replaced by a localized offline message, and the raw
                // exception text is used for every other fault code.
                if (ex.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
                {
                    message = Resources.LibraryClientOfflineMessage;
                }

                ErrorDialog.ShowDialog(label, message, ex);
                AdministrationHandler.Log.Error(message, ex);
            }
        }

        private void DoLibraryAdministration()
        {
            // The dialog is built and shown inside ExecuteLibraryOperation, so the wrapper
            // controls how library failures during the operation are handled.
            LibraryUtilities.ExecuteLibraryOperation(delegate
            {
                LibraryAdminDialog dialog = new LibraryAdminDialog(new UserDirectoryHandler(this.mainApplication), this.mainApplication.GetService<InternalLibraryManager>(), this.mainApplication);
                dialog.ShowDialog(MainForm.Current);
            });
        }

        /// <summary>
        /// Keeps at most one register form at a time. When the form reports no executors, an error
        /// is shown and the field is reset to null, so the next click tries again instead of
        /// reusing an empty form.
        /// </summary>
        private void DoRegisterDataFunctions()
        {
            if (this.functionRegisterForm == null || this.functionRegisterForm.IsDisposed)
            {
                Control dialogOwner = MainForm.Current;
                this.functionRegisterForm = new FunctionRegisterForm(this.mainApplication);
                if (!this.functionRegisterForm.HasExecutors)
                {
                    MessageBoxUtilities.ShowLocalizedError(dialogOwner, Resources.DataFunctions_NoTypesRegistered);
                    this.functionRegisterForm = null;
                    return;
                }

                // This subscription is how the field gets cleared when the user closes the form.
                this.functionRegisterForm.Closed += this.FunctionRegisterFormClosed;
                this.functionRegisterForm.StartPosition = FormStartPosition.Manual;

                // Manual start position is set first, so this computed location is not overridden
                // when the form is shown.
                this.functionRegisterForm.Location = DataAdapterUtilities.GetLocationForNewDialog((Form)dialogOwner, this.functionRegisterForm.Size);

                this.functionRegisterForm.Show(dialogOwner);
            }
            else
            {
                // A minimized form is made visible and restored before Activate, so the user sees
                // it come forward.
                if (this.functionRegisterForm.WindowState == FormWindowState.Minimized)
                {
                    this.functionRegisterForm.Visible = true;
                    this.functionRegisterForm.WindowState = FormWindowState.Normal;
                }

                this.functionRegisterForm.Activate();
            }
        }

        /// <summary>
        /// Visuals whose content is a VisualStandIn are not duplicated. The action is logged before
        /// the duplicate is added; with no active page the log entry is still written, but nothing
        /// is added.
        /// </summary>
        private void DuplicateVisualization()
        {
            Document document = this.mainApplication.Document;
            Visual visual = document?.ActiveVisualReference;
            if (visual != null && !(visual.InternalContent is VisualStandIn))
            {
                AnalysisApplication.LogAction(action: AnalysisAction.DuplicateVisualization, success: true, arg1: visual.TypeId.Name, arg2: visual.Title);
                document.ActivePageReference?.Visuals.AddDuplicate(visual);
            }
        }

        private void EditApplyFilterOrganization()
        {
            // The filter panel is looked up from the current document and passed to the
            // apply-organization view.
            FilterPanelControl.ShowApplyOrganization(UserActions.GetFilterPanel(this.mainApplication.Document));
        }

        private void EditDataAccessConnectionsAndDataSources()
        {
            LibraryUtilities.ExecuteLibraryOperation(delegate
            {
                LibraryStoredDataAccess dialog = new LibraryStoredDataAccess(new UserDirectoryHandler(this.mainApplication), this.mainApplication.GetService<InternalLibraryManager>(), this.mainApplication);
                // Keeps the dialog's width but sets its height to 550.
                dialog.Size = new Size(dialog.Width, 550);

                dialog.ShowDialog(MainForm.Current);
            });
        }

        private void EditDataAdapterProperties()
        {
            Document document = this.mainApplication.Document;
            if (document == null)
            {
                return;
            }

            // Modal dialog; it is disposed when the user closes it.
            using (DataAdapterPropertiesDialog propertiesDialog = new DataAdapterPropertiesDialog(document.Data))
            {
                propertiesDialog.ShowDialog(MainForm.Current);
            }
        }

        /// <summary>
        /// Opens or reuses the shared dialog, then switches it to the data functions tab. When no
        /// document exists the dialog stays null, and the ?. skips the tab switch.
        /// </summary>
        private void OpenDataFunctions()
        {
            this.OpenDataFunctionsPropertiesDialog();

            this.dataFunctionsDialog?.SetDataFunctionsToActiveTab();
        }

        /// <summary>
        /// Same as OpenDataFunctions, but switches to the expression functions tab.
        /// </summary>
        private void OpenExpressionFunctions()
        {
            this.OpenDataFunctionsPropertiesDialog();

            this.dataFunctionsDialog?.SetExpressionFunctionsToActiveTab();
        }

        /// <summary>
        /// A new dialog is created only when none is open and a document exists. An existing one is
        /// focused, restored if minimized, and activated.
        /// </summary>
        private void OpenDataFunctionsPropertiesDialog()
        {
            if (this.dataFunctionsDialog == null)
            {
                Document document = this.mainApplication.Document;
                if (document == null)
                {
                    return;
                }

                this.dataFunctionsDialog = new DataFunctionsDialog(document)
                {
                    StartPosition = FormStartPosition.Manual
                };
                Control mainForm = MainForm.Current;
                // Centers the dialog over the main form. With Left 100, Width 1000 and a dialog
                // Width 400, X = 100 + 500 - 200 = 400, and Y is worked out the same way from Top
                // and Height.
                this.dataFunctionsDialog.Location = new Point(mainForm.Left + mainForm.Width / 2 - this.dataFunctionsDialog.Width / 2, mainForm.Top + mainForm.Height / 2 - this.dataFunctionsDialog.Height / 2);
                this.dataFunctionsDialog.Closed += this.EditDataFunctionsPropertiesClosed;
                this.dataFunctionsDialog.Show(mainForm);
            }
            else
            {
                this.dataFunctionsDialog.Focus();

                if (this.dataFunctionsDialog.WindowState == FormWindowState.Minimized)
                {
                    this.dataFunctionsDialog.Visible = true;
                    this.dataFunctionsDialog.WindowState = FormWindowState.Normal;
                }

                this.dataFunctionsDialog.Activate();
            }
        }

        /// <summary>
        /// Clearing the field means the next OpenDataFunctionsPropertiesDialog call creates a new
        /// dialog instead of touching the closed one.
        /// </summary>
        private void EditDataFunctionsPropertiesClosed(object sender, EventArgs e)
        {
            if (this.dataFunctionsDialog != null)
            {
                DialogResult result = this.dataFunctionsDialog.DialogResult;
            }

            this.dataFunctionsDialog = null;
        }

        /// <summary>
        /// Uses the active table, or the default table when none is active. The field is set only
        /// while ShowDialog blocks, and it is what makes a nested call return early.
        /// </summary>
        private void EditDataTableProperties()
        {
            Document document = this.mainApplication.Document;
            if (document == null || this.dataTablePropertiesDialog != null)
            {
                return;
            }

            DataManager dataManager = document.Data;
            DataTable dataTable = document.PageManager.ActiveTable ?? dataManager.Tables.DefaultTableReference;

            using (this.dataTablePropertiesDialog = new DataTablePropertiesDialog(dataManager, dataTable, true))
            {
                this.dataTablePropertiesDialog.ShowDialog(MainForm.Current);
            }

            // Reset after disposal, so the next call can open the dialog again.
            this.dataTablePropertiesDialog = null;
        }

        /// <summary>
        /// The document is passed without a null check; the registry enables this entry only
        /// through DocumentExists.
        /// </summary>
        private void EditDocumentProperties()
        {
            IWin32Window dialogOwner = MainForm.Current;
            using (DocumentPropertiesDialog dialog = new DocumentPropertiesDialog(this.mainApplication.Document))
            {
                dialog.ShowDialog(dialogOwner);
            }
        }

        private void EditFilterPanelOrganize()
        {
            FilterPanelControl.ShowOrganize(UserActions.GetFilterPanel(this.mainApplication.Document));
        }

        /// <summary>
        /// The property view is opened for the visual's internal content rather than for the Visual
        /// wrapper.
        /// </summary>
        private void EditVisualizationProperties()
        {
            Visual visual = this.mainApplication.Document?.ActiveVisualReference;
            if (visual == null)
            {
                return;
            }
            PropertyContext propertyContext = new PropertyContext();
            propertyContext.ShowProperties(visual.InternalContent);
        }

        /// <summary>
        /// Uses the application-level progress service, while the clipboard paths use the service
        /// from the table's or visual's context.
        /// </summary>
        private void ExecuteTopLevelProgressOperation(string operationTitle, string operationDescription, ProgressOperation operation)
        {
            this.mainApplication.GetService<ProgressService>().ExecuteWithProgress(operationTitle, operationDescription, operation);
        }

        /// <summary>
        /// Exports the rows of the given selection from the active data table. A table with no
        /// columns only clears the clipboard. Otherwise the rows are written once as spreadsheet
        /// text and once in a second format, both are placed into one DataObject, and that object
        /// replaces the clipboard contents.
        /// </summary>
        private void ExportToClipboard(DataSelection selection)
        {
            DataTable table = this.mainApplication.Document?.ActiveDataTableReference;
            if (table == null)
            {
                return;
            }

            ProgressService progressService = table.Context.GetService<ProgressService>();
            try
            {
                progressService.ExecuteWithProgress(Resources.ProgressTitle_CopyData, Resources.ProgressDescription_CopyData, delegate
                {
                    if (table.Columns.Count == 0)
                    {
                        Clipboard.Clear();
                        return;
                    }
                    DataTableDataSource dataSource = new DataTableDataSource(table, selection);
                    using (DataSourceConnection connection = dataSource.Connect(table, DataSourcePromptMode.None))
                    using (DataRowReader reader = connection.ExecuteQuery2())
                    {
                        DataObject data = new DataObject();

                        using (HybridStream stream = new HybridStream("hec"))
                        {
                            // The reader is reset before each writer, so both formats start from
                            // the first row rather than where the last pass ended.
                            reader.Reset();
                            SpreadsheetDataWriter dataWriter = new SpreadsheetDataWriter();
                            dataWriter.Write(stream, reader);
                            // Rewinds to the start so ReadToEnd returns what was just written
                            // instead of an empty string.
                            stream.Seek(0, SeekOrigin.Begin);
                            using (StreamReader streamReader = new StreamReader(stream))
                            {
                                data.SetText(streamReader.ReadToEnd(), TextDataFormat.UnicodeText);
                            }
                        }

                        // DataFormats.GetFormat registers this custom name if it is not known yet,
                        // so the second copy is placed under a fixed private format name.
                        DataFormats.Format format = DataFormats.GetFormat("Elteno.DataFormat.Text");

                        using (HybridStream stream = new HybridStream("hua"))
                        {
                            reader.Reset();
                            StdfDataWriter dataWriter = new StdfDataWriter();
                            dataWriter.Write(stream, reader);
                            stream.Seek(0, SeekOrigin.Begin);
                            using (StreamReader streamReader = new StreamReader(stream))
                            {
                                data.SetData(format.Name, streamReader.ReadToEnd());
                            }
                        }

                        // The clipboard is cleared only after both formats have been built, so a
                        // cancelled copy leaves the old contents in place.
                        Clipboard.Clear();
                        ClipboardHelper.TrySetDataObject(data, true);
                    }
                });
            }
            catch (ProgressCanceledException)
            {
                // Operation cancelled
            }
        }

        /// <summary>
        /// Clears the field, so the next register-functions click builds a new form.
        /// </summary>
        private void FunctionRegisterFormClosed(object sender, EventArgs e)
        {
            this.functionRegisterForm.FormClosed -= this.FunctionRegisterFormClosed;
            this.functionRegisterForm = null;
        }

        /// <summary>
        /// The file picker is limited to analysis document types, and the chosen file goes to
        /// ImportThemeFromFile.
        /// </summary>
        private void ImportStyleFromFile()
        {
            Document document = this.mainApplication.Document;
            if (document == null)
            {
                return;
            }

            string filter = LoadFileHelper.GetFileExtensionFilter(DocumentTypes.Analysis, true, document.Context.GetService<UserLevelPersistenceManager>());

            LoadFileHelper.LoadFile(Resources.ImportThemeFromEltenoAnalysisFile, filter, null, null, null, (paramteres) =>
              {
                  this.ImportThemeFromFile(paramteres.Filename);
              }, "999999", null);
        }

        /// <summary>
        /// Lets the user pick an analysis from the library, downloads it to a local file, imports
        /// the theme from it, and deletes the file afterwards. Library failures are shown as an
        /// error titled with the library label and are logged; an offline client gets the offline
        /// message.
        /// </summary>
        private void ImportStyleFromLibrary()
        {
            try
            {
                MainForm mainForm = MainForm.Current;
                Document document = this.mainApplication.Document;
                if (document == null)
                {
                    return;
                }

                List<InternalLibraryItemType> itemTypeFilter = new List<InternalLibraryItemType>();
                itemTypeFilter.Add(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.AnalysisDxp));

                InternalLibraryManager libraryManager = document.Context.GetService<InternalLibraryManager>();
                InternalInformationModelManager informationModelManager = document.Context.GetService<InternalInformationModelManager>();
                PreferenceManager preferenceManager = document.Context.GetService<PreferenceManager>();

                using (LibraryOpenDialog dialog = new LibraryOpenDialog(libraryManager, informationModelManager, preferenceManager, itemTypeFilter))
                {
                    try
                    {
                        if (dialog.ShowDialog(mainForm) != DialogResult.OK)
                        {
                            return;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // This can happen when focus is shifted between Easy Tab controls.
                        // In such cases, the dialog result does not return the correct value.
                        return;
                    }

                    // Only the first selected entry is used, and any entry that is not an analysis
                    // is ignored.
                    LibraryEntry entry = dialog.SelectedEntries[0];
                    if (entry.ItemType.Type != InternalLibraryItemType.KnownType.AnalysisDxp)
                    {
                        return;
                    }

                    string file = null;
                    try
                    {
                        // The file is deleted in the finally block, whether the import succeeds or
                        // throws, as long as loading returned a path.
                        file = libraryManager.LoadContent(entry);
                        this.ImportThemeFromFile(file);
                    }
                    finally
                    {
                        if (file != null)
                        {
                            InternalIOUtilities.TryDeleteFile(file);
                        }
                    }
                }
            }
            catch (LibraryException ex)
            {
                string label = Localization.Format(Resources.AdminFailedActionStartForm, Resources.LibraryTitle);
                string message = ex.Message;

                if (ex.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
                {
                    message = Resources.LibraryClientOfflineMessage;
                }

                ErrorDialog.ShowDialog(label, message, ex);
                AdministrationHandler.Log.Error(message, ex);
            }
        }

        /// <summary>
        /// Looks in the analysis file for the embedded resource CustomStyles.json and applies its
        /// contents as the document's custom styles. A missing resource and an empty resource both
        /// give the same "no themes" message.
        /// </summary>
        private void ImportThemeFromFile(string fileName)
        {
            MainForm mainForm = MainForm.Current;
            Document document = this.mainApplication.Document;
            if (document == null)
            {
                return;
            }

            Action<Stream> processCallback = stream =>
              {
                  using (StreamReader text = new StreamReader(stream))
                  {
                      string json = text.ReadToEnd();

                      if (string.IsNullOrEmpty(json))
                      {
                          MessageBoxUtilities.ShowLocalizedInformation(mainForm, Resources.TheSelectedFileDoesNotContainAnyThemes);

                          return;
                      }

                      bool clearDocumentFonts = false;
                      // When the document has fonts set explicitly, the user chooses: Cancel stops
                      // the import, Yes clears those fonts, and No keeps them.
                      if (FontPropertyName.SubtreeHasSetFontProperties(document))
                      {
                          DialogResult result = MessageBoxUtilities.ShowLocalizedQuestionYesNoCancel(mainForm, Resources.ResetDocumentFontsWhenApplyingTheme);
                          if (result == DialogResult.Cancel)
                          {
                              return;
                          }

                          clearDocumentFonts = result == DialogResult.Yes;
                      }

                      // Clearing fonts and setting the styles happen in one transaction, so they
                      // are undone together.
                      document.Transactions.ExecuteTransaction(() =>
                      {
                          if (clearDocumentFonts)
                          {
                              FontPropertyName.ClearFontPropertiesInSubtree(document);
                          }

                          // The JSON goes through TryUpdateBaseThemeWithSfxBaseTheme before it is
                          // stored, and custom styles are switched on at the same time.
                          document.CustomStylesJson = Document.TryUpdateBaseThemeWithSfxBaseTheme(json);
                          document.UseCustomStyles = true;
                      });
                  }
              };

            using (Stream file = File.OpenRead(fileName))
            {
                bool found = DxpDocumentFileReader.TryReadEmbeddedResourceByName("CustomStyles.json", file, processCallback);
                if (!found)
                {
                    MessageBoxUtilities.ShowLocalizedInformation(mainForm, Resources.TheSelectedFileDoesNotContainAnyThemes);
                }
            }
        }

        /// <summary>
        /// The same predicate decides whether the menu entry is enabled. Checking it again here
        /// means a call that arrives while deletion is not allowed does nothing, even before the
        /// confirmation prompt.
        /// </summary>
        private void MarkedRowsDelete()
        {
            if (!this.applicationPredicates.IsMarkedRowsDeleteEnabled())
            {
                // DO NOT REMOVE THIS CHECK
                return;
            }

            // A warning box with OK and Cancel; only OK goes on to delete.
            DialogResult dialogResult = MessageBox.Show(Elteno.Dxp.Web.WebControlResources.RemoveRowsQuestion, Elteno.Dxp.Web.WebControlResources.RemoveRowsTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (dialogResult != DialogResult.OK)
            {
                return;
            }

            // The deletion runs under the application-level progress service.
            this.ExecuteTopLevelProgressOperation(Elteno.Dxp.Web.WebControlResources.ProgressTitle_DeleteRows, Elteno.Dxp.Web.WebControlResources.ProgressDescription_DeletingRows, () => { UserActions.MarkedRowsDelete(this.mainApplication.Document); });
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each identifier can be registered only
        /// once. The preferences are read here, once, so changing them later does not add or remove
        /// the optional community and developer entries from this dictionary.
        /// </summary>
        private void RegisterMenuItemHandlers(Dictionary<MenuItemIdentifier, MenuItemHandler> registry, Action<string> executeScriptCallback)
        {
            registry.Add(MenuItemIdentifiers.EditCopy, MenuItemHandler.CreateConsumerHandler(this.Copy, this.applicationPredicates.IsCopyEnabled));
            registry.Add(MenuItemIdentifiers.EditCopySpecialDataForAllItems, MenuItemHandler.CreateConsumerHandler(this.CopySpecialDataForAllItems, this.applicationPredicates.IsCopySpecialDataForAllItems));
            registry.Add(MenuItemIdentifiers.EditCopySpecialDataForMarkedItems, MenuItemHandler.CreateConsumerHandler(this.CopySpecialDataForMarkedItems, this.applicationPredicates.IsCopySpecialDataForMarkedItemsEnabled));
            registry.Add(MenuItemIdentifiers.EditCopySpecialAllRows, MenuItemHandler.CreateConsumerHandler(this.CopySpecialAllRows, this.applicationPredicates.IsCopySpecialAllRowsEnabled));
            registry.Add(MenuItemIdentifiers.EditCopySpecialFilteredRows, MenuItemHandler.CreateConsumerHandler(this.CopySpecialFilteredRows, this.applicationPredicates.IsCopySpecialFilteredRowsEnabled));
            registry.Add(MenuItemIdentifiers.EditCopySpecialMarkedRows, MenuItemHandler.CreateConsumerHandler(this.CopySpecialMarkedRows, this.applicationPredicates.IsCopySpecialMarkedRowsEnabled));
            // Page and visualization bookmarks use the same class; the flag is false for the page
            // entry and true for the visualization entry.
            registry.Add(MenuItemIdentifiers.EditCopySpecialActivePageBookmark, new CopyPageBookmark(this.mainApplication, this.applicationPredicates, false).ToConsumerMenuItemHandler());
            registry.Add(MenuItemIdentifiers.EditCopySpecialActiveVisualizationBookmark, new CopyPageBookmark(this.mainApplication, this.applicationPredicates, true).ToConsumerMenuItemHandler());

            // Edit menu
            registry.Add(MenuItemIdentifiers.EditMarkedRowsDelete, MenuItemHandler.CreateAuthorHandler(this.MarkedRowsDelete, this.applicationPredicates.IsMarkedRowsDeleteEnabled));
            registry.Add(MenuItemIdentifiers.EditDataAdapterProperties, MenuItemHandler.CreateAuthorHandler(this.EditDataAdapterProperties, this.applicationPredicates.DocumentExists));
            registry.Add(MenuItemIdentifiers.EditDataTableProperties, MenuItemHandler.CreateAuthorHandler(this.EditDataTableProperties, this.applicationPredicates.IsEditDataTablePropertiesEnabled));
            registry.Add(MenuItemIdentifiers.EditDataProperties, new DataPropertiesUserAction(this.mainApplication).ToAuthorMenuItemHandler());
            registry.Add(MenuItemIdentifiers.EditDataFunctions, MenuItemHandler.CreateAuthorHandler(this.OpenDataFunctions, this.applicationPredicates.DocumentExists));
            registry.Add(MenuItemIdentifiers.EditExpressionFunctions, MenuItemHandler.CreateAuthorHandler(this.OpenExpressionFunctions, this.applicationPredicates.DocumentExists));

            // Insert menu
            registry.Add(MenuItemIdentifiers.InsertBinnedColumn, new CreateBinningUserActionHandler(this.mainApplication).ToAuthorMenuItemHandler());

            registry.Add(MenuItemIdentifiers.InsertPredictedColumns, new InsertPredictedColumnsUserActionHandler(this.mainApplication).ToAuthorMenuItemHandler());
            registry.Add(MenuItemIdentifiers.ToolsCreateInformationLink, new InformationDesignerUserActionHandler(this.mainApplication).ToConsumerMenuItemHandler());

            // Clipboard menu
            registry.Add(MenuItemIdentifiers.EditPaste, new PasteDataUserAction(this.mainApplication, Resources.Clipboard_Paste_Title).ToConsumerMenuItemHandler());

            registry.Add(MenuItemIdentifiers.InsertTransformations, new InsertTransformationsUserAction(this.mainApplication).ToAuthorMenuItemHandler());

            // File menu
            registry.Add(MenuItemIdentifiers.FileSave, MenuItemHandler.CreateConsumerHandler(this.fileActions.SaveDocument, this.fileActions.IsSaveDocumentEnabled, this.fileActions.IsSaveDocumentLicensed));
            registry.Add(MenuItemIdentifiers.FileSaveAsFile, MenuItemHandler.CreateConsumerHandler(this.fileActions.SaveAsFileDocument, this.fileActions.IsSaveAsFileDocumentEnabled));
            // Save Copy reuses the Save As enabled predicate.
            registry.Add(MenuItemIdentifiers.FileSaveCopyFile, MenuItemHandler.CreateConsumerHandler(this.fileActions.SaveCopyFileDocument, this.fileActions.IsSaveAsFileDocumentEnabled));
            registry.Add(MenuItemIdentifiers.FileClose, MenuItemHandler.CreateConsumerHandler(this.fileActions.CloseDocument, this.fileActions.IsCloseDocumentEnabled));
            // These two entries have empty actions, so only their enabled predicates take effect
            // through this registry.
            registry.Add(MenuItemIdentifiers.AddNewComment, MenuItemHandler.CreateAuthorHandler(() => { }, this.applicationPredicates.IsCommentsEnabled));
            // The predicate looks at the current active visualization each time it is checked, and
            // gets null when there is no document.
            registry.Add(MenuItemIdentifiers.AddShowInsightsForMarking, MenuItemHandler.CreateAuthorHandler(() => { }, () => this.applicationPredicates.IsInsightsForMarkingEnabled(this.mainApplication.Document?.ActiveVisualization)));

            registry.Add(MenuItemIdentifiers.ToolsAdministration, MenuItemHandler.CreateConsumerHandler(this.DoAdministration, this.applicationPredicates.IsOnline));
            registry.Add(MenuItemIdentifiers.ToolsLibraryAdministration, MenuItemHandler.CreateConsumerHandler(this.DoLibraryAdministration, this.applicationPredicates.IsOnline));
            registry.Add(MenuItemIdentifiers.ToolsOptions, MenuItemHandler.CreateConsumerHandler(this.ToolsOptions));
            registry.Add(MenuItemIdentifiers.ProfileChangePassword, MenuItemHandler.CreateConsumerHandler(ShowChangePasswordDialog, this.applicationPredicates.IsPasswordModificationSupported));
            registry.Add(MenuItemIdentifiers.ToolsRegisterDataFunctions, MenuItemHandler.CreateConsumerHandler(this.DoRegisterDataFunctions));
            registry.Add(MenuItemIdentifiers.ToolsEditDataAccessConnectionsAndDataSources, MenuItemHandler.CreateConsumerHandler(this.EditDataAccessConnectionsAndDataSources, this.applicationPredicates.IsOnline));

            // Help
            registry.Add(MenuItemIdentifiers.HelpEltenoDiagnostics, MenuItemHandler.CreateConsumerHandler(this.SupportDiagnostics));

            // The community entry exists only when the preference allows it.
            if (this.preferenceManager.GetPreference<ApplicationPreferences>().ShowCommunity)
            {
                registry.Add(MenuItemIdentifiers.HelpTibcoCommunity, MenuItemHandler.CreateConsumerHandler(this.Community));
            }

            registry.Add(MenuItemIdentifiers.HelpEltenoSupport, MenuItemHandler.CreateConsumerHandler(this.EltenoSupport));
            // The About entry gets the cobranding service and the script callback that Create
            // received.
            registry.Add(MenuItemIdentifiers.HelpAbout, new OpenAboutDropDownMenuItem(this.mainApplication.GetService<CobrandingService>(), executeScriptCallback).ToMenuItemHandler());

            // Client-handled entries register only an enabled predicate and no action.
            registry.Add(MenuItemIdentifiers.FileSaveAsLibrary, MenuItemHandler.CreateClientHandled(this.fileActions.IsSaveAsLibraryEnabled));
            registry.Add(MenuItemIdentifiers.FileSaveCopyLibrary, MenuItemHandler.CreateClientHandled(this.fileActions.IsSaveCopyLibraryEnabled));

            // Tools
            if (this.preferenceManager.GetPreference<ApplicationPreferences>().ShowDevelopmentMenu)
            {
                registry.Add(MenuItemIdentifiers.ToolsDeveloperTools, MenuItemHandler.CreateConsumerHandler(ToolsDeveloperTools));
                registry.Add(MenuItemIdentifiers.ToolsBrowserReload, MenuItemHandler.CreateConsumerHandler(ToolsBrowserReload));
                registry.Add(MenuItemIdentifiers.ToolsCopyBrowserUrl, MenuItemHandler.CreateConsumerHandler(ToolsCopyBrowserUrl));
            }

            // Other
            registry.Add(MenuItemIdentifiers.OpenNewWindow, MenuItemHandler.CreateConsumerHandler(OpenNewWindow));
            registry.Add(MenuItemIdentifiers.FileExit, MenuItemHandler.CreateConsumerHandler(FileExit));

            registry.Add(MenuItemIdentifiers.InsertDuplicateVisualization, MenuItemHandler.CreateAuthorHandler(this.DuplicateVisualization, this.applicationPredicates.IsDuplicateVisualizationEnabled));
            registry.Add(MenuItemIdentifiers.EditDocumentProperties, MenuItemHandler.CreateAuthorHandler(this.EditDocumentProperties, this.applicationPredicates.DocumentExists));
            registry.Add(MenuItemIdentifiers.EditFilterPanelProperties, MenuItemHandler.CreateAuthorHandler(this.EditFilterPanelOrganize, this.applicationPredicates.IsEditFilterPanelOrganizeEnabled));
            registry.Add(MenuItemIdentifiers.EditApplyFilterOrganization, MenuItemHandler.CreateAuthorHandler(this.EditApplyFilterOrganization, this.applicationPredicates.IsEditApplyFilterOrganizationEnabled));

            registry.Add(MenuItemIdentifiers.EditCopySpecialActiveVisualization, MenuItemHandler.CreateConsumerHandler(this.CopySpecialActiveVisualization, this.applicationPredicates.IsCopySpecialActiveVisualizationEnabled));
            registry.Add(MenuItemIdentifiers.ViewImportThemeFileEdit, MenuItemHandler.CreateAuthorHandler(this.ImportStyleFromFile, this.applicationPredicates.DocumentExists));
            // Importing a theme from the library needs both a document and an online connection.
            registry.Add(MenuItemIdentifiers.ViewImportThemeLibraryEdit, MenuItemHandler.CreateAuthorHandler(this.ImportStyleFromLibrary, () => { return this.applicationPredicates.DocumentExists() && this.applicationPredicates.IsOnline(); }));
            registry.Add(MenuItemIdentifiers.EditVisualizationProperties, MenuItemHandler.CreateAuthorHandler(this.EditVisualizationProperties, () => this.applicationPredicates.IsEditVisualizationPropertiesEnabled()));
        }

        private void EltenoSupport()
        {
            // The support URL comes from the cobranding service; a null or empty value ends in the
            // UrlNotFound error inside OpenUrl.
            OpenUrl(this.mainApplication.GetService<CobrandingService>().SupportUrl, Resources.UrlNotFound);
        }

        private void Community()
        {
            // Works the same as EltenoSupport, but uses the community URL.
            OpenUrl(this.mainApplication.GetService<CobrandingService>().CommunityUrl, Resources.UrlNotFound);
        }

        private void SupportDiagnostics()
        {
            // Modal diagnostics dialog, disposed when it closes.
            using (DiagnosticsDialog diagnosticsDialog = new DiagnosticsDialog(this.mainApplication))
            {
                diagnosticsDialog.ShowDialog(MainForm.Current);
            }
        }

        private void ToolsOptions()
        {
            // Opens the preference editor for the whole application.
            PreferenceDialog.EditPreferences(this.mainApplication);
        }
    }
}
