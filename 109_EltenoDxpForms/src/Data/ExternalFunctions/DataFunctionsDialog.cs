/*
 * Manages a document's data functions and expression functions in a two-tab dialog. The first tab
 * rebuilds a sortable grid of visible data functions from the data manager, tags each row with its
 * DocumentNodeId, and maps the selected row back through dataFunctionCollection for every button
 * action: refresh, sync with the library, delete, clone, edit script or parameters, insert from
 * the library, and save to the library or a file. The second tab lists expression functions and
 * edits them through ExpressionFunctionDialog. Event-manager triggers repopulate both views when
 * the document's collections change. UpdateButtonState derives enabling from the license,
 * connectivity, the selection and the nonSyncable set. Child forms are kept as single modeless
 * instances, and the dialog closes itself when the application's document closes or changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using SortOrder = System.Windows.Forms.SortOrder;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// The DataFunctionsDialog is used to manage Data Functions.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	internal sealed partial class DataFunctionsDialog : Form
	{
		/// <summary>
		/// Visible data functions in the order they were added during the last population.
		/// GetSelectedDataFunction searches this list by DocumentNodeId, so it must always be
		/// refilled together with the grid rows.
		/// </summary>
		private readonly List<DataFunction> dataFunctionCollection = new List<DataFunction>();
		/// <summary>
		/// Only the document constructor sets these service fields; the parameterless constructor
		/// leaves them null, and most methods below dereference them.
		/// </summary>
		private readonly DataManager dataManager;
		private readonly Document document;
		private readonly AnalysisApplication mainApplication;
		private readonly ConnectivityService connectivityService;
		/// <summary>
		/// Created with this.components as its container, so the components.Dispose call in Dispose
		/// also releases the trigger handlers registered in the constructor.
		/// </summary>
		private readonly ExternalEventManager eventManager;

		/// <summary>
		/// Holds, by reference identity, the functions whose library identifier resolved to no path
		/// during the last population; Sync stays disabled for them. It is cleared at the start of
		/// each population and when the dialog is closed.
		/// </summary>
		private readonly HashSet<DataFunction> nonSyncable = new HashSet<DataFunction>(ReferenceEqualityComparer<DataFunction>.Default);

		/// <summary>
		/// The single modeless script editor, or null. It is reset by its close handler, and also
		/// when the function it shows is deleted.
		/// </summary>
		private DataFunctionEditDefinition dataFunctionEditDefinitionForm;

		/// <summary>
		/// Modeless registration forms: this one for a new function and copyFunctionRegisterForm
		/// for a clone. Each is null while no window is open, so a button click either creates the
		/// form or brings the existing one to the front.
		/// </summary>
		private FunctionRegisterForm functionRegisterForm;
		private FunctionRegisterForm copyFunctionRegisterForm;

		/// <summary>
		/// Sort column and direction recorded from user sorts and reapplied after each
		/// repopulation. A null column falls back to the name column.
		/// </summary>
		private DataGridViewColumn sortByColumn;
		private ListSortDirection sortDirection;
		/// <summary>
		/// Access keys computed once on Load and reused each time the selected tab changes.
		/// </summary>
		private Set<char> accessKeys;

		/// <summary>
		/// Default constructor
		/// </summary>
		public DataFunctionsDialog() => this.InitializeComponent();

		/// <summary>
		/// Constructor that supplies the Document. This is needed to be able to edit a
		/// Data Function correctly.
		/// </summary>
		/// <param name="document">The current document.</param>
		public DataFunctionsDialog(Document document) : this()
		{
			// The document is captured once; the close handlers below shut the dialog when the
			// application's document closes or changes, so it never outlives this document.
			this.document = document;
			this.eventManager = new ExternalEventManager(this.components);
			this.dataManager = this.document.Data;
			this.mainApplication = this.document.Context.GetService<AnalysisApplication>();
			this.connectivityService = this.document.Context.GetService<ConnectivityService>();
			// The handle does not exist yet, so the UpdateButtonState call at the end of this
			// population returns early; OnHandleCreated computes the button state later.
			this.PopulateAvailableFunctionsGridView();

			// Setup event manager
			this.eventManager.AddEventHandler(() => this.PopulateAvailableFunctionsGridView(), new[]
            {
              Trigger.CreateSubTreeTrigger(this.document.Data.DataFunctions, typeof(DataFunction), DataFunction.PropertyNames.Visible, DataFunction.PropertyNames.DataFunctionDefinition),
              Trigger.CreatePropertyTrigger(this.document.Data.DataFunctions, DataFunctionCollection.PropertyNames.Items)
            });

			// The new and delete expression-function handlers change only the collection, not the
			// list box, so their changes reach the list through this trigger.
			this.eventManager.AddEventHandler(this.PopulateExpressionFunctions, new[]
            {
              Trigger.CreatePropertyTrigger(this.dataManager.ExpressionFunctions, DataFunctionExpressionFunctionCollection.PropertyNames.Items)
            });

			this.PopulateExpressionFunctions();

			// These subscriptions are removed in Dispose; each handler closes the dialog or
			// refreshes button state.
			this.mainApplication.DocumentClosing += this.MainApplicationOnDocumentClosing;
			this.mainApplication.DocumentChanged += this.MainApplicationOnDocumentChanged;
			this.connectivityService.ServerAvailabilityChanged += this.ConnectivityServiceOnServerAvailabilityChanged;
		}

		/// <summary>
		/// Set active tab to data functions
		/// </summary>
		public void SetDataFunctionsToActiveTab() => this.tabControl1.SelectedTab = this.tabPage1;

		/// <summary>
		/// Set active tab to expression functions
		/// </summary>
		public void SetExpressionFunctionsToActiveTab() => this.tabControl1.SelectedTab = this.tabPage2;

		/// <summary>
		/// When the underlying handle is created we need to setup the UI.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			// Runs UpdateButtonState once the handle exists, because every earlier call returned
			// early at its IsHandleCreated check.
			base.OnHandleCreated(e);
			this.UpdateButtonState();
		}

		/// <summary>
		/// Clean-up the resources used.
		/// </summary>
		/// <param name="disposing">True if the object is being disposed.</param>
		protected override void Dispose(bool disposing)
		{
			// Unsubscribing happens only on the disposing path. The null checks cover an instance
			// built by the parameterless constructor, which never subscribed.
			if (disposing && this.components != null)
			{
				if (this.mainApplication != null)
				{
					this.mainApplication.DocumentClosing -= this.MainApplicationOnDocumentClosing;
					this.mainApplication.DocumentChanged -= this.MainApplicationOnDocumentChanged;
				}

				if (this.connectivityService != null)
				{
					this.connectivityService.ServerAvailabilityChanged -= this.ConnectivityServiceOnServerAvailabilityChanged;
				}

				// Releases the tooltip, the error provider and the event manager, all of which
				// were created with this container.
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void DataFunctionsDialog_Load(object sender, EventArgs e)
		{
			// First resolves access-key conflicts across the form's controls, then across the tab
			// pages, using the returned key set.
			this.accessKeys = AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
			AccessKeyHelper.HandleDuplicateAndMissingAccessKeysForTabControl(this, this.accessKeys, this.tabControl1);
		}

		private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Each tab switch recomputes access keys for the page now shown. It also swaps the
			// form's help keyword, which HelpButton_Click reads through GetHelpKeyword, so help
			// follows the active tab.
			AccessKeyHelper.HandleDuplicateAndMissingAccessKeysForTabControl(this, this.accessKeys, this.tabControl1);

			if (this.tabControl1.SelectedTab == this.tabPage1)
			{
				this.helpProvider.SetHelpKeyword(this, "206005");
			}
			else if (this.tabControl1.SelectedTab == this.tabPage2)
			{
				this.helpProvider.SetHelpKeyword(this, "206008");
			}
		}

		private void EditScriptButton_Click(object sender, EventArgs e) => this.EditScriptFunction();

		private void EditParametersButton_Click(object sender, EventArgs e) => this.EditParametersFunction();

		/// <summary>
		/// Refresh executes the function in place. The action log context ties the run to the
		/// current session and analysis instance under the label passed here.
		/// </summary>
		private void RefreshButton_Click(object sender, EventArgs e)
		{
			var dataFunction = this.GetSelectedDataFunction();
			if (dataFunction == null) return;

			// A function can be run only when an executor is registered for its service type;
			// otherwise the user is told which type has no executor.
			if (dataFunction.Context.GetService<DataFunctionExecutorService>().HasFunctionExecutor(dataFunction.DataFunctionDefinition.ServiceType))
			{
				var applicationThread = dataFunction.Context.GetService<ApplicationThread>();
				var context = new DataFunctionActionLogContext(dataFunction.Context.GetService<ServerLoggerManager>(),
				    "Data function properties - Refresh", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
				dataFunction.Execute(context);
			}
			else
			{
				MessageBox.Show(this, Resources.RefreshDataFunctionNoExecutorDescription.Format(dataFunction.DataFunctionDefinition.ServiceType.DisplayName),
				Resources.RefreshDataFunctionNoExecutorTitle, MessageBoxButtons.OK);
			}
		}

		private void SyncButton_Click(object sender, EventArgs e)
		{
			var dataFunction = this.GetSelectedDataFunction();
			if (dataFunction == null) return;

			// The sync runs inside the progress service. The lambda reports its outcome through
			// the captured hasError and exception variables, which are checked after it returns.
			var progressService = this.document.Context.GetService<ProgressService>();

			Exception exception = null;
			var hasError = false;
			// hasError becomes true when SynchronizeWithLibrary returns false or throws
			// LibraryException; the exception variable tells the two cases apart. A
			// CanceledException is swallowed, so a cancelled sync shows a message only if a
			// failure was already recorded.
			try
			{
				progressService.ExecuteWithProgress(Resources.Synchronizing_Title, Resources.Synchronizing_Description, () =>
				{
					try
					{
						var applicationThread = this.document.Context.GetService<ApplicationThread>();
						var context = new DataFunctionActionLogContext(this.document.Context.GetService<ServerLoggerManager>(),
						    "Data function properties - Sync from library", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
						if (!dataFunction.SynchronizeWithLibrary(context))
						{
							hasError = true;
						}
					}
					catch (LibraryException ex)
					{
						exception = ex;
						hasError = true;
					}
				});
			}
			catch (CanceledException)
			{
			}

			// A plain false result shows a simple localized error, while a captured
			// LibraryException opens the error dialog with the exception details.
			if (hasError)
			{
				if (exception == null)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.FailedToSynchronize_Error);
				}
				else
				{

					ErrorDialog.ShowDialog(Resources.Synchronizing_Title, Resources.FailedToSynchronize_Error, exception);
				}
			}
		}

		private void DeleteButton_Click(object sender, EventArgs e)
		{
			var dataFunction = this.GetSelectedDataFunction();
			if (dataFunction == null) return;

			var question = Resources.DeleteDataFunction.Format(dataFunction.Name);
			var title = Resources.DeleteDataFunctionTitle;
			// Removal happens only after a Yes confirmation and is logged with the session and
			// analysis ids of the application's current document.
			if (MessageBox.Show(question, title, MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				var applicationThread = this.mainApplication.Document.Context.GetService<ApplicationThread>();
				var context = new DataFunctionActionLogContext(this.mainApplication.Document.Context.GetService<ServerLoggerManager>(),
				    "Data function properties - Delete", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
				this.dataManager.DataFunctions.Remove(dataFunction, context);

				// If the open script editor shows the deleted function, the editor is closed and
				// the field cleared, so it cannot keep editing a function that has been removed.
				if (this.dataFunctionEditDefinitionForm != null)
				{
					if (this.dataFunctionEditDefinitionForm.IsEditingSpecifiedDataFunction(dataFunction))
					{
						this.dataFunctionEditDefinitionForm.Close();
						this.dataFunctionEditDefinitionForm = null;
					}
				}

				// Repopulates with no function to select, so the first row of the sorted grid
				// becomes selected.
				this.PopulateAvailableFunctionsGridView();
			}
		}

		private void RegisterNewScriptButton_Click(object sender, EventArgs e) => this.RegisterDataFunction();

		/// <summary>
		/// Insert goes through mainApplication.Open, whose callback receives the target document
		/// and whether it is new. For a new document, the library search gets the
		/// CanBeUsedWithoutDocumentLibrarySearch filter. The callback returns false when the
		/// library dialog is cancelled and true after repopulating the grid on OK.
		/// </summary>
		private void InsertButton_Click(object sender, EventArgs e) => this.mainApplication.Open((document1, isNewDocument) =>
                                                                                                {
                                                                                                  var libraryEntryTypes = new List<InternalLibraryItemType>() { InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFunction) };
                                                                                                  using (var dialog = new LibraryOpenByKeywordDialog(new LibraryOpenByKeyWordPromptModel(this.mainApplication, libraryEntryTypes, this.OnDataFunctionSelected,
                                                                                                                                                                                         Resources.DataFunctionsLibraryDialogTitle, "314004", Elteno.Dxp.Data.Properties.Resources.AvailableDataFunctions,
                                                                                                                                                                                         isNewDocument ? DataFunctionDefinition.CanBeUsedWithoutDocumentLibrarySearch : string.Empty)))
                                                                                                  {
                                                                                                    if (dialog.ShowDialog(this) != DialogResult.OK)
                                                                                                    {
                                                                                                      return false;
                                                                                                    }
                                                                                                  }

                                                                                                  this.PopulateAvailableFunctionsGridView();
                                                                                                  return true;
                                                                                                });

		/// <summary>
		/// Clone prefills a registration form with a copy of the selected function's definition.
		/// While that form is open, further clicks only restore and activate it, so selecting
		/// another row and clicking Clone again does not change the prefill.
		/// </summary>
		private void CloneButton_Click(object sender, EventArgs e)
		{
			var dataFunction = this.GetSelectedDataFunction();
			if (dataFunction == null) return;

			if (this.copyFunctionRegisterForm == null)
			{
				this.copyFunctionRegisterForm = new FunctionRegisterForm(this.mainApplication);
				// HasExecutors being false means no function types are registered. The form is
				// dropped without being shown, so the next click tries again.
				if (!this.copyFunctionRegisterForm.HasExecutors)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.DataFunctions_NoTypesRegistered);
					this.copyFunctionRegisterForm = null;
					return;
				}

				this.copyFunctionRegisterForm.PrefillCopy(dataFunction.DataFunctionDefinition);
				this.copyFunctionRegisterForm.Closed += this.CopyFunctionRegisterFormClosed;
				this.copyFunctionRegisterForm.StartPosition = FormStartPosition.Manual;
				// The child window is placed by DataAdapterUtilities relative to this dialog,
				// using the child's own size.
				this.copyFunctionRegisterForm.Location = DataAdapterUtilities.GetLocationForNewDialog(this, this.copyFunctionRegisterForm.Size);

				this.copyFunctionRegisterForm.Show(this);
			}
			else
			{
				// A minimized window is made visible and returned to the normal state before
				// Activate, so the click visibly brings it back.
				if (this.copyFunctionRegisterForm.WindowState == FormWindowState.Minimized)
				{
					this.copyFunctionRegisterForm.Visible = true;
					this.copyFunctionRegisterForm.WindowState = FormWindowState.Normal;
				}

				this.copyFunctionRegisterForm.Activate();
			}
		}

		private void SaveToLibraryButton_Click(object sender, EventArgs e)
		{
			var dataFunction = this.GetSelectedDataFunction();
			if (dataFunction == null) return;

			this.SaveDataFunctionToLibrary(dataFunction);
		}

		private void SaveToFileButton_Click(object sender, EventArgs e)
		{
			var dataFunction = this.GetSelectedDataFunction();
			if (dataFunction == null) return;

			this.SaveDataFunctionToFile(dataFunction);
		}

		private void AvailableFunctionsDataGridView_SelectionChanged(object sender, EventArgs e) => this.UpdateButtonState();

		/// <summary>
		/// Wired to both Sorted and ColumnSortModeChanged. Any SortOrder other than Ascending is
		/// stored as Descending, and PopulateAvailableFunctionsGridView reapplies the stored pair.
		/// </summary>
		private void AvailableFunctionsDataGridView_SortChanged(object sender, EventArgs e)
		{
			this.sortByColumn = this.AvailableFunctionsDataGridView.SortedColumn;
			this.sortDirection = this.AvailableFunctionsDataGridView.SortOrder == SortOrder.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
		}

		/// <summary>
		/// Unhooks the handler and clears the field, so the next Register click builds a fresh
		/// form. It then repopulates so a newly registered function shows up in the grid.
		/// </summary>
		private void FunctionRegisterFormClosed(object sender, EventArgs e)
		{
			this.functionRegisterForm.FormClosed -= this.FunctionRegisterFormClosed;
			this.functionRegisterForm = null;
			this.PopulateAvailableFunctionsGridView();
		}

		private void CopyFunctionRegisterFormClosed(object sender, EventArgs e)
		{
			this.copyFunctionRegisterForm.FormClosed -= this.CopyFunctionRegisterFormClosed;
			this.copyFunctionRegisterForm = null;
			this.PopulateAvailableFunctionsGridView();
		}

		/// <summary>
		/// Captures the current selection before clearing the editor reference, so the repopulated
		/// grid keeps the same function selected.
		/// </summary>
		private void DataFunctionEditDefinitionFormClosed(object sender, EventArgs e)
		{
			this.dataFunctionEditDefinitionForm.FormClosed -= this.DataFunctionEditDefinitionFormClosed;
			this.dataFunctionEditDefinitionForm = null;
			var dataFunction = this.GetSelectedDataFunction();
			this.PopulateAvailableFunctionsGridView(dataFunction);
		}

		private void HelpButton_Click(object sender, EventArgs e) => Help.ShowHelp(this, this.helpProvider.HelpNamespace, HelpNavigator.TopicId, this.helpProvider.GetHelpKeyword(this));

		/// <summary>
		/// Clears the nonSyncable set before closing; the OK result matches the DialogResult set on
		/// closeButton in the designer.
		/// </summary>
		private void CloseButton_Click(object sender, EventArgs e)
		{
			this.nonSyncable.Clear();
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Follows the same single-instance pattern as CloneButton_Click, but opens an empty
		/// registration form with no prefill.
		/// </summary>
		private void RegisterDataFunction()
		{
			// Open the data function registration form
			if (this.functionRegisterForm == null)
			{
				this.functionRegisterForm = new FunctionRegisterForm(this.mainApplication);
				if (!this.functionRegisterForm.HasExecutors)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.DataFunctions_NoTypesRegistered);
					this.functionRegisterForm = null;
					return;
				}

				this.functionRegisterForm.Closed += this.FunctionRegisterFormClosed;
				this.functionRegisterForm.StartPosition = FormStartPosition.Manual;
				this.functionRegisterForm.Location = DataAdapterUtilities.GetLocationForNewDialog(this, this.functionRegisterForm.Size);

				this.functionRegisterForm.Show(this);
			}
			else
			{
				if (this.functionRegisterForm.WindowState == FormWindowState.Minimized)
				{
					this.functionRegisterForm.Visible = true;
					this.functionRegisterForm.WindowState = FormWindowState.Normal;
				}

				this.functionRegisterForm.Activate();
			}
		}

		/// <summary>
		/// Called by the library dialog when an entry is picked. For example, with a document that
		/// has zero tables and a definition whose CanBeUsedWithoutDocument is false, the user gets
		/// an information prompt and false is returned. Otherwise the parameters dialog opens
		/// modally over MainForm.Current, and the result is true only when that dialog returns OK.
		/// </summary>
		private bool OnDataFunctionSelected(LibraryManager libraryManager, LibraryEntry libraryEntry)
		{
			var definition = DataFunctionDefinition.Load(new LibraryItem(libraryEntry), libraryManager);

			if (this.mainApplication.Document.Data.Tables.Count == 0 && !definition.CanBeUsedWithoutDocument)
			{
				var mbpm = new MessageBoxPromptModel(Resources.FunctionDefinitionNotUsableWithoutDocument, Resources.DataFunctionsLibraryDialogTitle, MessageBoxPromptModel.MessageBoxButtons.OK,
				    MessageBoxPromptModel.MessageBoxIcon.Information);
				this.mainApplication.GetService<PromptService>().Prompt(mbpm);
				return false;
			}

			var applicationThread = this.mainApplication.Document.Context.GetService<ApplicationThread>();
			var context = new DataFunctionActionLogContext(this.mainApplication.Document.Context.GetService<ServerLoggerManager>(),
			    "Data function properties - Insert", applicationThread.SessionId, applicationThread.AnalysisInstanceId);

			using (var dataFunctionParametersDlg = new ExecuteFunctionParametersDialog(this.mainApplication.Document, definition, context))
			{
				return dataFunctionParametersDlg.ShowDialog(MainForm.Current) == DialogResult.OK;
			}
		}

		/// <summary>
		/// Returns silently before a handle exists or after disposal. A call from a thread other
		/// than the UI thread reruns itself through Invoke, which waits until the UI thread has
		/// applied the state.
		/// </summary>
		private void UpdateButtonState()
		{
			// Dispatch to UI Thread.
			if (this.IsDisposed || !this.IsHandleCreated)
			{
				return;
			}

			if (this.InvokeRequired)
			{
				this.Invoke(new Action(this.UpdateButtonState));
				return;
			}

			// On the expression tab, New needs the RegisterDataFunctions license, and Edit and
			// Delete also need a selected list item.
			var itemSelectedInList = this.ExpressionFunctionsListBox.SelectedIndices.Count > 0;
			var licenseManager = this.document.Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>();

			this.NewExpressionFunctionButton.Enabled = licenseManager.IsEnabled(LicensedFeatures.RegisterDataFunctions);
			this.EditExpressionFunctionButton.Enabled = itemSelectedInList && licenseManager.IsEnabled(LicensedFeatures.RegisterDataFunctions);
			this.DeleteExpressionFunctionButton.Enabled = itemSelectedInList && licenseManager.IsEnabled(LicensedFeatures.RegisterDataFunctions);

			// Inserting, syncing and saving to the library are not available when serverless
			if (this.connectivityService.Serverless)
			{
				this.InsertButton.Visible = false;
				this.SyncButton.Visible = false;
				this.SaveToLibraryButton.Visible = false;
			}

			// Insert does not depend on a grid selection: it needs only the ExecuteDataFunctions
			// license and an online connection.
			var isOnline = this.connectivityService.IsOnline;
			var executeFunctionsEnabled = licenseManager.IsEnabled(LicensedFeatures.ExecuteDataFunctions);
			this.InsertButton.Enabled = executeFunctionsEnabled && isOnline;

			// With no selected function, every selection-dependent data-function button is
			// disabled and the rest of the method is skipped.
			var dataFunction = this.GetSelectedDataFunction();
			if (dataFunction == null)
			{
				this.CloneButton.Enabled = false;
				this.EditScriptButton.Enabled = false;
				this.EditParametersButton.Enabled = false;
				this.DeleteButton.Enabled = false;
				this.RefreshButton.Enabled = false;
				this.SyncButton.Enabled = false;
				this.SaveToLibraryButton.Enabled = false;
				this.SaveToFileButton.Enabled = false;
				return;
			}

			// Clone and Edit Script also need a definition model for the function's service type.
			// Sync needs a library identifier, an online connection, the function's absence from
			// nonSyncable, and the execute license. For example, a function whose library path
			// lookup returned null during the last population keeps Sync disabled even while
			// online.
			var hasFunctionDefinitionModel = this.HasFunctionDefinitionModel(dataFunction);
			var isSyncableToLibrary = dataFunction.DataFunctionDefinition.HasLibraryIdentifier && isOnline && !this.nonSyncable.Contains(dataFunction);

			this.CloneButton.Enabled = executeFunctionsEnabled && hasFunctionDefinitionModel;
			this.EditScriptButton.Enabled = executeFunctionsEnabled && hasFunctionDefinitionModel;
			this.EditParametersButton.Enabled = executeFunctionsEnabled;
			this.DeleteButton.Enabled = executeFunctionsEnabled;
			this.RefreshButton.Enabled = true;
			this.SyncButton.Enabled = isSyncableToLibrary && executeFunctionsEnabled;
			this.SaveToLibraryButton.Enabled = isOnline;
			this.SaveToFileButton.Enabled = dataFunction.DataFunctionDefinition.CanExportScript;
		}

		/// <summary>
		/// Only the success flag matters here; the model created with a null import context is
		/// discarded.
		/// </summary>
		private bool HasFunctionDefinitionModel(DataFunction dataFunction)
		{
			return this.document.Context.GetService<FunctionExecutorRegistry>().TryCreateFunctionDefinitionModel(dataFunction.DataFunctionDefinition.ServiceType, null, out _);
		}

		/// <summary>
		/// The selection and sort handlers are detached while the grid is rebuilt, so Clear, Add,
		/// Sort and SetSelectedItem do not rerun UpdateButtonState or overwrite the stored sort.
		/// They are reattached at the end, followed by a single UpdateButtonState call.
		/// </summary>
		private void PopulateAvailableFunctionsGridView(DataFunction selectedDataFunction = null)
		{
			this.AvailableFunctionsDataGridView.Rows.Clear();
			this.AvailableFunctionsDataGridView.SelectionChanged -= this.AvailableFunctionsDataGridView_SelectionChanged;
			this.AvailableFunctionsDataGridView.Sorted -= this.AvailableFunctionsDataGridView_SortChanged;
			this.AvailableFunctionsDataGridView.ColumnSortModeChanged -= this.AvailableFunctionsDataGridView_SortChanged;

			// A local copy of the online flag: it can be lowered to false inside the loop, so the
			// remaining rows show the offline label without further library lookups.
			var isOnline = this.connectivityService.IsOnline;
			this.nonSyncable.Clear();
			this.dataFunctionCollection.Clear();
			foreach (var dataFunction in this.dataManager.DataFunctions)
			{
				// Hidden functions are added neither to the grid nor to dataFunctionCollection, so
				// they can never be selected or acted on here.
				if (!dataFunction.Visible)
				{
					continue;
				}

				this.dataFunctionCollection.Add(dataFunction);
				// Functions without a library identifier keep this embedded-text label in the path
				// column.
				var dataFunctionPath = Resources.DataFunctionLibraryPathEmbeddedText ?? string.Empty;
				if (dataFunction.DataFunctionDefinition.HasLibraryIdentifier && isOnline)
				{
					// A null path means the library identifier resolved to nothing. The row then
					// shows the not-found text and the function is marked as not syncable.
					var libraryManager = AnalysisServices.GetService<LibraryManager>().InternalLibraryManager;
					try
					{
						var llidToPath = libraryManager.IdToPath(dataFunction.DataFunctionDefinition.LibraryIdentifier);
						if (llidToPath == null)
						{
							this.nonSyncable.Add(dataFunction);
						}
						dataFunctionPath = llidToPath ?? Resources.DataFunctionLibraryPathNotFoundText;
					}
					catch (LibraryException litleEx)
					{
						// Only the offline fault code is absorbed: this row and every later row
						// show the offline label. Any other library error propagates out of the
						// population.
						if (litleEx.FaultCode == LibraryExceptionFaultCode.ClientIsOffline)
						{
							isOnline = false;
							dataFunctionPath = Resources.OfflineStatusLabel;
						}
						else
						{
 							throw;
						}
					}
				}
				else if (dataFunction.DataFunctionDefinition.HasLibraryIdentifier && isOnline == false)
				{
					dataFunctionPath = Resources.OfflineStatusLabel;
				}

				var dataFunctionRunLocation = string.Empty;
				// A run location is shown only for the two script executor types; other types
				// leave the column empty. The setting "forcelocalengine" maps to the force-local
				// text and "forceserverengine" to the force-server text, compared ordinally and
				// case-sensitively. Any other value, or a missing setting, maps to the default
				// text.
				var isScriptService = dataFunction.DataFunctionDefinition.ServiceType == DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor
					|| dataFunction.DataFunctionDefinition.ServiceType == DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor;
				if (isScriptService)
				{
					if (dataFunction.ImplementationFunction.AdditionalSettings.TryGetValue("runlocation", out dataFunctionRunLocation))
					{
						dataFunctionRunLocation = string.Equals(dataFunctionRunLocation, "forcelocalengine") ? Resources.DataFunctionRunLocationForceLocalText
							: string.Equals(dataFunctionRunLocation, "forceserverengine") ? Resources.DataFunctionRunLocationForceServerText
							: Resources.DataFunctionRunLocationDefaultText;
					}
					else
					{
						dataFunctionRunLocation = Resources.DataFunctionRunLocationDefaultText;
					}
				}

				// The service type display name from a creatable definition model takes precedence
				// over the one on the definition.
				var dataFunctionServiceTypeString = dataFunction.DataFunctionDefinition.ServiceType.DisplayName;

				if (this.document.Context.GetService<FunctionExecutorRegistry>().TryCreateFunctionDefinitionModel(dataFunction.DataFunctionDefinition.ServiceType, null, out var functionDefinitionModel))
				{
					dataFunctionServiceTypeString = functionDefinitionModel.ServiceType.DisplayName;
				}

				// When the instance name differs from the definition's display name, both are
				// shown. For example, a function named "Clean" with the definition "Cleaner" is
				// listed as "Clean (Cleaner)".
				var dataFunctionDisplayedName = dataFunction.Name;
				if (dataFunctionDisplayedName != dataFunction.DataFunctionDefinition.DisplayName)
				{
					dataFunctionDisplayedName = Localization.Format("{0} ({1})", dataFunction.Name, dataFunction.DataFunctionDefinition.DisplayName);
				}

				// The value order must match the designer's column order: name, path, service
				// type, run location. The Tag holds the DocumentNodeId that SetSelectedItem and
				// GetSelectedDataFunction match on.
				var rowIndex = this.AvailableFunctionsDataGridView.Rows.Add(dataFunctionDisplayedName, dataFunctionPath, dataFunctionServiceTypeString,
				        dataFunctionRunLocation);
				this.AvailableFunctionsDataGridView.Rows[rowIndex].Tag = dataFunction.DocumentNodeId;
			}

			// The first population sorts by the name column; the direction defaults to Ascending,
			// because that is the enum's default value.
			if (this.sortByColumn == null)
			{
				this.sortByColumn = this.dataFunctionName;
			}

			// Maps any value other than Descending to Ascending before sorting.
			this.sortDirection = this.sortDirection == ListSortDirection.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending;
			this.AvailableFunctionsDataGridView.Sort(this.sortByColumn, this.sortDirection);
			// Selection is set after sorting because sorting reorders rows and would move a row
			// selected earlier.
			this.SetSelectedItem(selectedDataFunction);
			this.AvailableFunctionsDataGridView.SelectionChanged += this.AvailableFunctionsDataGridView_SelectionChanged;
			this.AvailableFunctionsDataGridView.Sorted += this.AvailableFunctionsDataGridView_SortChanged;
			this.AvailableFunctionsDataGridView.ColumnSortModeChanged += this.AvailableFunctionsDataGridView_SortChanged;
			this.UpdateButtonState();
		}

		/// <summary>
		/// With a null argument the first row is selected. With a function argument, the row whose
		/// Tag equals its DocumentNodeId is selected; if no row matches, for example because the
		/// function is hidden or deleted, nothing is selected. An empty grid leaves nothing
		/// selected.
		/// </summary>
		private void SetSelectedItem(DataFunction dataFunction)
		{
			this.AvailableFunctionsDataGridView.ClearSelection();
			if (this.AvailableFunctionsDataGridView.Rows.Count > 0)
			{
				if (dataFunction != null)
				{
					foreach (DataGridViewRow row in this.AvailableFunctionsDataGridView.Rows)
					{
						if (dataFunction.DocumentNodeId.Equals(row.Tag))
						{
							this.AvailableFunctionsDataGridView.Rows[row.Index].Selected = true;
							break;
						}
					}
				}
				else
				{
					this.AvailableFunctionsDataGridView.Rows[0].Selected = true;
				}
			}
		}

		/// <summary>
		/// MultiSelect is off and full-row selection is on, so only the first selected row is
		/// inspected. Null is returned when nothing is selected or when no collected function has
		/// the row's Tag.
		/// </summary>
		private DataFunction GetSelectedDataFunction()
		{
			if (this.AvailableFunctionsDataGridView.SelectedRows.Count > 0 && this.AvailableFunctionsDataGridView.SelectedRows[0] != null)
			{
				foreach (var dataFunction in this.dataFunctionCollection)
				{
					if (dataFunction.DocumentNodeId.Equals(this.AvailableFunctionsDataGridView.SelectedRows[0].Tag))
					{
						return dataFunction;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Opens or reuses the single script editor for the selected function. If the editor is
		/// busy with a different function, it is asked to close first.
		/// </summary>
		private void EditScriptFunction()
		{
			var dataFunction = this.GetSelectedDataFunction();
			if (dataFunction == null) return;

			if (this.dataFunctionEditDefinitionForm != null)
			{
				if (this.dataFunctionEditDefinitionForm.IsEditingDataFunction() && !this.dataFunctionEditDefinitionForm.IsEditingSpecifiedDataFunction(dataFunction))
				{
					this.dataFunctionEditDefinitionForm.Close();
					// Close may run the Closed handler, which nulls the field, so the reference is
					// checked again. If the editor is still editing, the close was declined and
					// the method stops without switching functions.
					if (this.dataFunctionEditDefinitionForm != null)
					{
						if (this.dataFunctionEditDefinitionForm.IsEditingDataFunction())
						{
							return;
						}

						this.dataFunctionEditDefinitionForm = null;
					}
				}
			}
			// Here the field is null either because no editor existed or because the previous one
			// closed; otherwise the existing editor is only restored and activated.
			if (this.dataFunctionEditDefinitionForm == null)
			{
				var applicationThread = this.document.Context.GetService<ApplicationThread>();
				var context = new DataFunctionActionLogContext(this.document.Context.GetService<ServerLoggerManager>(),
				    "Data function properties - Edit script", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
				this.dataFunctionEditDefinitionForm = new DataFunctionEditDefinition(this.mainApplication, context);
				// Without registered executors, the new editor is dropped unshown and an error
				// appears.
				if (!this.dataFunctionEditDefinitionForm.HasExecutors)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.DataFunctions_NoTypesRegistered);
					this.dataFunctionEditDefinitionForm = null;
					return;
				}

				this.dataFunctionEditDefinitionForm.OpenFunctionDefinition(dataFunction);
				this.dataFunctionEditDefinitionForm.Closed += this.DataFunctionEditDefinitionFormClosed;
				this.dataFunctionEditDefinitionForm.StartPosition = FormStartPosition.Manual;
				this.dataFunctionEditDefinitionForm.Location = DataAdapterUtilities.GetLocationForNewDialog(this, this.dataFunctionEditDefinitionForm.Size);

				this.dataFunctionEditDefinitionForm.Show(this);
			}
			else
			{
				if (this.dataFunctionEditDefinitionForm.WindowState == FormWindowState.Minimized)
				{
					this.dataFunctionEditDefinitionForm.Visible = true;
					this.dataFunctionEditDefinitionForm.WindowState = FormWindowState.Normal;
				}

				this.dataFunctionEditDefinitionForm.Activate();
			}
		}

		/// <summary>
		/// The parameters dialog is modal over MainForm.Current. Only an OK result repopulates the
		/// grid, and it keeps the current selection.
		/// </summary>
		private void EditParametersFunction()
		{
			var dataFunction = this.GetSelectedDataFunction();
			if (dataFunction == null)
			{
				return;
			}
			var applicationThread = this.mainApplication.Document.Context.GetService<ApplicationThread>();
			var context = new DataFunctionActionLogContext(this.mainApplication.Document.Context.GetService<ServerLoggerManager>(),
			    "Data function properties - Edit parameters", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
			using (var dataFunctionParametersDialog = new ExecuteFunctionParametersDialog(dataFunction, context))
			{
				if (dataFunctionParametersDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
				{
					var selectedFunction = this.GetSelectedDataFunction();
					this.PopulateAvailableFunctionsGridView(selectedFunction);
				}
			}
		}

		/// <summary>
		/// File export is refused up front when the definition does not support saving as a file.
		/// The suggested file name is the function name plus the dialog's default extension.
		/// </summary>
		private void SaveDataFunctionToFile(DataFunction dataFunction)
		{
			if (!dataFunction.DataFunctionDefinition.IsSavingAsFileSupported())
			{
				MessageBoxUtilities.ShowLocalizedError(this, Resources.FunctionRegisterForm_FailedToExportScript, Elteno.Dxp.Data.Properties.Resources.DataFunction_ScriptTypeNotSupported);
				return;
			}

			using (var dialog = new SaveFileDialog())
			{
				dialog.DefaultExt = "sfd".Format();
				dialog.FileName = dataFunction.Name + "." + dialog.DefaultExt;
				dialog.Filter = Resources.DataFunctionSaveFileTypeFilterDisplayName.Format();

				if (dialog.ShowDialog(MainForm.Current) != DialogResult.OK)
				{
					return;
				}

				// Only these five exception types become an export error message; any other
				// exception propagates to the caller.
				try
				{
					using (var stream = dialog.OpenFile())
					{
						dataFunction.DataFunctionDefinition.SaveScriptFile(stream);
					}
				}
				catch (UnauthorizedAccessException ex)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.FunctionRegisterForm_FailedToExportScript, ex.Message);
				}
				catch (System.Security.SecurityException ex)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.FunctionRegisterForm_FailedToExportScript, ex.Message);
				}
				catch (IOException ex)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.FunctionRegisterForm_FailedToExportScript, ex.Message);
				}
				catch (InvalidOperationException ex)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.FunctionRegisterForm_FailedToExportScript, ex.Message);
				}
				catch (ArgumentException ex)
				{
					MessageBoxUtilities.ShowLocalizedError(this, Resources.FunctionRegisterForm_FailedToExportScript, ex.Message);
				}
			}
		}

		/// <summary>
		/// Does nothing while offline. When a definition model can be built with the application's
		/// import context, the definition is opened in it and its parameters are checked against
		/// the script; declining the warning aborts the save. The code below treats a null fdm as
		/// the case where no model is available.
		/// </summary>
		private void SaveDataFunctionToLibrary(DataFunction dataFunction)
		{
			if (!this.connectivityService.IsOnline)
			{
				return;
			}

			if (this.document.Context.GetService<FunctionExecutorRegistry>().TryCreateFunctionDefinitionModel(dataFunction.DataFunctionDefinition.ServiceType, this.mainApplication.ImportContext, out var fdm))
			{
				fdm.Open(dataFunction.DataFunctionDefinition);

				if (!ValidateParametersInScript(this, fdm, Resources.DataFunctions_ParametersNotReferedToInScriptQuestionYesNo))
				{
					return;
				}
			}

			using (var dialog = new SaveLibraryEntryDialog(this.document.Context.GetService<AnalysisApplication>(), InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFunction), string.Empty))
			{
				// The save dialog is prefilled with the function name and, when a model exists,
				// with its keywords.
				dialog.LibraryEntryTitle = dataFunction.Name;
				if (fdm != null)
				{
					dialog.Keywords = LibraryPropertyCollection.MakeKeywordString(fdm.KeyWords);
				}

				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}

				// Cancelling the dialog or getting no selected entry aborts the save before
				// anything is changed.
				var le = dialog.SelectedLibraryEntry;

				if (le == null)
				{
					return;
				}

				var applicationThread = this.document.Context.GetService<ApplicationThread>();
				var context = new DataFunctionActionLogContext(this.document.Context.GetService<ServerLoggerManager>(),
				    "Data function properties - Save to library", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
				// The definition is renamed to the entry title first, through the model's build
				// when a model exists and through a builder otherwise, and the result is set on
				// the function with the log context.
				if (fdm != null)
				{
					fdm.DisplayName = le.Title;
					dataFunction.Set(fdm.Build(), context);
				}
				else
				{
					var builder = new DataFunctionDefinitionBuilder(dataFunction.DataFunctionDefinition);
					builder.DisplayName = le.Title;
					dataFunction.Set(builder.Build(), context);
				}

				// Save DataFunction as to library.
				var libraryManager = this.document.Context.GetService<LibraryManager>();
				// An entry with an empty Guid is replaced by the entry with its ParentId, fetched
				// with no extra fields, as the target of SaveAs.
				if (le.Id == Guid.Empty)
				{
					le = libraryManager.InternalLibraryManager.GetEntry(le.ParentId, LibraryEntry.Fields.None);
				}

				// SaveAs returns the saved definition through savedAs, and that definition is set
				// on the function, so the function holds what the library stored.
				dataFunction.DataFunctionDefinition.SaveAs(new LibraryItem(le), LibraryPropertyCollection.MakeKeywordList(dialog.Keywords), libraryManager, out var savedAs);
				dataFunction.Set(savedAs, context);
			}

			// Repopulates with this function kept selected, which also recomputes its path column.
			this.PopulateAvailableFunctionsGridView(dataFunction);
		}

		/// <summary>
		/// Returns true when saving may proceed. A null model returns false, and a missing or empty
		/// "script" setting returns true. Each input and output parameter name is looked for as an
		/// ordinal substring of the script. For example, with inputs x and y, output result, and
		/// the script "result = x * 2", only y is missing and is listed in the question. Answering
		/// No returns false.
		/// </summary>
		internal static bool ValidateParametersInScript(Control control, FunctionDefinitionModel functionDefinitionModel, string question)
		{
			if (functionDefinitionModel == null)
			{
				return false;
			}

			// Check if script references parameters
			if (functionDefinitionModel.Settings.TryGetValue("script", out var script) && !string.IsNullOrEmpty(script))
			{
				// A set, so a name used for both an input and an output parameter is listed only
				// once; names are joined with ", ".
				var unaddressedNames = new Set<string>();
				foreach (var parameter in functionDefinitionModel.InputParameters)
				{
					if (!script.ContainsOrdinal(parameter.Name))
					{
						unaddressedNames.Add(parameter.Name);
					}
				}

				foreach (var parameter in functionDefinitionModel.OutputParameters)
				{
					if (!script.ContainsOrdinal(parameter.Name))
					{
						unaddressedNames.Add(parameter.Name);
					}
				}

				if (unaddressedNames.Count > 0)
				{
					var stringSep = string.Empty;
					var unaddressedParametersText = new System.Text.StringBuilder();
					foreach (var name in unaddressedNames)
					{
						unaddressedParametersText.Append(stringSep);
						stringSep = ", ";
						unaddressedParametersText.Append(name);
					}
					if (DialogResult.No == MessageBoxUtilities.ShowLocalizedQuestionYesNo(control, question.Format(unaddressedParametersText)))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// A change in the list selection enables or disables Edit and Delete.
		/// </summary>
		private void ExpressionFunctionsListBox_SelectedIndexChanged(object sender, EventArgs e) => this.UpdateButtonState();

		/// <summary>
		/// Rebuilds the list from the collection and selects the first item when there is one. The
		/// final UpdateButtonState call also covers the empty list, where no selection change
		/// fires.
		/// </summary>
		private void PopulateExpressionFunctions()
		{
			this.ExpressionFunctionsListBox.Items.Clear();
			this.ExpressionFunctionsListBox.DisplayMember = nameof(DataFunctionExpressionFunction.Name);

			foreach (var item in this.dataManager.ExpressionFunctions)
			{
				this.ExpressionFunctionsListBox.Items.Add(item);
			}

			if (this.ExpressionFunctionsListBox.Items.Count > 0)
			{
				this.ExpressionFunctionsListBox.SelectedIndex = 0;
			}

			this.UpdateButtonState();
		}

		/// <summary>
		/// The dialog receives the names of the other expression functions as a case-insensitive
		/// set. The current name is excluded by an ordinal, case-sensitive comparison.
		/// </summary>
		private void EditExpressionFunctionButton_Click(object sender, EventArgs e)
		{
			if (!(this.ExpressionFunctionsListBox.SelectedItem is DataFunctionExpressionFunction expressionFunction))
			{
				return;
			}

			var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var item in this.dataManager.ExpressionFunctions)
			{
				if (!string.Equals(item.Name, expressionFunction.Name))
				{
					names.Add(item.Name);
				}
			}

			using (var dialog = new ExpressionFunctionDialog(expressionFunction, names))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					var newexpressionFunction = DataFunctionExpressionFunction.CreateDALDATROExpressionFunction(dialog.Script, dialog.FunctionName, dialog.Description, dialog.Section,
					    dialog.ResultType, dialog.Aggregation);
					// The change runs as one transaction. An unchanged name updates in place; a
					// changed name, for example from "Foo" to "Bar", removes Foo and adds Bar. The
					// list entry at the selected index is then replaced, after a bounds check.
					this.dataManager.Transactions.ExecuteTransaction(() =>
                                                                                                {
                                                                                                  if (expressionFunction.Name == newexpressionFunction.Name)
                                                                                                  {
                                                                                                    this.dataManager.ExpressionFunctions.Update(newexpressionFunction);
                                                                                                  }
                                                                                                  else
                                                                                                  {
                                                                                                    this.dataManager.ExpressionFunctions.Remove(expressionFunction);
                                                                                                    this.dataManager.ExpressionFunctions.Add(newexpressionFunction);
                                                                                                  }
                                                                                                  if (this.ExpressionFunctionsListBox.SelectedIndex >= 0 && this.ExpressionFunctionsListBox.Items.Count > this.ExpressionFunctionsListBox.SelectedIndex)
                                                                                                  {
                                                                                                    this.ExpressionFunctionsListBox.Items[this.ExpressionFunctionsListBox.SelectedIndex] = newexpressionFunction;
                                                                                                  }
                                                                                                });
				}
			}
		}

		/// <summary>
		/// After an OK confirmation, only the collection is changed; the list is refreshed by the
		/// Items trigger registered in the constructor.
		/// </summary>
		private void DeleteExpressionFunctionButton_Click(object sender, EventArgs e)
		{
			if (!(this.ExpressionFunctionsListBox.SelectedItem is DataFunctionExpressionFunction expressionFunction))
			{
				return;
			}

			if (MessageBoxUtilities.ShowLocalizedQuestionOkCancel(this, Resources.DeleteExpressionFunctionQuestion, expressionFunction.Name) == DialogResult.OK)
			{
				this.dataManager.ExpressionFunctions.Remove(expressionFunction);
			}
		}

		/// <summary>
		/// Every existing name, compared case-insensitively, is passed to the dialog before a new
		/// function is created.
		/// </summary>
		private void NewExpressionFunctionButton_Click(object sender, EventArgs e)
		{
			var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var item in this.dataManager.ExpressionFunctions)
			{
				names.Add(item.Name);
			}

			using (var dialog = new ExpressionFunctionDialog(names))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					var newExpressionFunction = DataFunctionExpressionFunction.CreateDALDATROExpressionFunction(dialog.Script, dialog.FunctionName, dialog.Description, dialog.Section,
					    dialog.ResultType, dialog.Aggregation);
					this.dataManager.ExpressionFunctions.Add(newExpressionFunction);
				}
			}
		}

		/// <summary>
		/// The dialog is bound to the document captured at construction, so it closes when that
		/// document closes or is replaced.
		/// </summary>
		private void MainApplicationOnDocumentClosing(object sender, ClosingEventArgs<Document> documentChangedEventArgs)
		{
			this.Close();
		}

		private void MainApplicationOnDocumentChanged(object sender, DocumentChangedEventArgs documentChangedEventArgs)
		{
			this.Close();
		}

		/// <summary>
		/// Only button state is recomputed here; the path column keeps its online or offline text
		/// until the next population.
		/// </summary>
		private void ConnectivityServiceOnServerAvailabilityChanged(object sender, EventArgs eventArgs)
		{
			this.UpdateButtonState();
		}

		/// <summary>
		/// Goes through the button instead of calling EditScriptFunction directly, so a
		/// double-click does nothing while Edit Script is disabled.
		/// </summary>
		private void AvailableFunctionsDataGridView_DoubleClick(object sender, EventArgs e)
		{
			this.EditScriptButton.PerformClick();
		}
	}
}
