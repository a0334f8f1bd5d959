/*
 * Shows the data connections of a DataManager's access plan in a modal dialog, lists the tables
 * that depend on the selected connection, and lets the user rename, delete, reload, synchronize or
 * re-edit a connection. The constructor opens one aggregated transaction, and every model edit is
 * routed into it through IncludeTransaction. OkButtonClick commits, and the FormClosing handler
 * calls rollback on every close, after the commit when OK was pressed. Model triggers call
 * ModelChanged, which rebuilds both lists unless a progress operation is running. The isUpdating
 * flag stops the selection handler from re-entering while the lists are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using L10N = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.Data.Access
{
	// Dialog form that holds its own aggregated transaction and event subscriptions for its whole
	// lifetime; it must be built with the DataManager constructor to be usable.
	[DoNotUseOutsideAssemblyAttribute]
#pragma warning disable 618
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Pre-existing")]
	internal sealed class DataAdapterPropertiesDialog : SnapshotableForm
	{
		/// <summary>
		/// List item wrapping one connection; its ToString text is both drawn and measured for the
		/// list's horizontal extent.
		/// </summary>
		private class AdapterListBoxEntry
		{
			private readonly ManagedDataConnection managedDataConnection;

			public AdapterListBoxEntry(ManagedDataConnection managedDataConnection)
			{
				this.managedDataConnection = managedDataConnection;
			}

			public ManagedDataConnection ManagedDataConnection => managedDataConnection;

			/// <summary>
			/// Evaluated on every paint. Library sync status is checked only while the connectivity
			/// service reports online, so offline an out-of-sync item doesn't mark the entry
			/// broken. An unavailable source link or a pending credential prompt marks it broken in
			/// any state.
			/// </summary>
			public bool IsBroken
			{
				get
				{
					DataAccessLibraryItem dataConnectionLibraryItem = managedDataConnection.LibraryItem;
					DataAccessLibraryItem dataSourceLibraryItem = managedDataConnection.ManagedDataConnectionLink.ManagedDataSource.LibraryItem;
					ConnectivityService connectivityService = managedDataConnection.Context.GetService<ConnectivityService>();
					if (connectivityService is { IsOnline: true })
					{
						// A null library item fails the property pattern, so a connection that
						// isn't in the library never counts as broken here.
						if (dataConnectionLibraryItem is { SynchronizationStatus: not SynchronizationStatus.Ok })
						{
							return true;
						}
						if (dataSourceLibraryItem is { SynchronizationStatus: not SynchronizationStatus.Ok })
						{
							return true;
						}
					}
					if (!managedDataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.IsAvailable)
					{
						return true;
					}
					return managedDataConnection.NeedsToPromptForCredentials();
				}
			}

			/// <summary>
			/// Formats as name followed by state in parentheses, e.g. connection "Sales" with state
			/// text S gives "Sales (S)".
			/// </summary>
			public override string ToString()
			{
				return Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("{0} ({1})", managedDataConnection.Name, ComputeState());
			}

			/// <summary>
			/// A non-null LibraryItem selects the shared-in-library text; otherwise the local text.
			/// </summary>
			private string ComputeState()
			{
				if (managedDataConnection.LibraryItem != null)
				{
					return L10N.DataConnectionStateSharedInLibrary;
				}
				return L10N.DataConnectionStateLocal;
			}
		}

		private readonly DataManager dataManager;
		/// <summary>
		/// Opened in the constructor and used for every edit the dialog makes; committed on OK and
		/// rolled back on close.
		/// </summary>
		private readonly AggregatedTransactionHandle aggregatedTransaction;
		/// <summary>
		/// Owns the model trigger subscriptions; Dispose releases it and nulls the field so a
		/// second Dispose skips it.
		/// </summary>
		private ExternalEventManager externalEventManager;
		/// <summary>
		/// Set while the lists are rebuilt so SelectedIndexChanged, raised by Items.Clear and
		/// SelectedItem assignments, doesn't redo the detail update.
		/// </summary>
		private bool isUpdating;
		/// <summary>
		/// Set while an operation runs under the progress service; ModelChanged and the table
		/// painter skip their work then, because the model is mid-change.
		/// </summary>
		private bool isProgressRunning;
		private System.ComponentModel.IContainer components;
		private ToolTipListBox connectionsListBox;
		private Label connectionsLabel;
		private Button deleteButton;
		private Button refreshDataButton;
		private Button renameButton;
		private Button okButton;
		private Button helpButton;
		private DxpHelpProvider helpProvider;
		private Label dataTablesLabel;
		private ToolTipListBox dataTablesListBox;
		private MultilineTextbox connectionDescriptionTextBox;
		private Button cancelButton;
		private Label connectionDescriptionLabel;
		private Button settingsButton;
		private Button syncButton;

		/// <summary>
		/// InitializeComponent must run first since the following lines use the list boxes. Both
		/// lists are OwnerDrawFixed, so ItemHeight is set to the height of one line of their font.
		/// </summary>
		public DataAdapterPropertiesDialog(DataManager dataManager)
		{
			this.InitializeComponent();
			this.connectionsListBox.ItemHeight = TextRenderer.MeasureText(" ", this.connectionsListBox.Font).Height;
			this.dataTablesListBox.ItemHeight = TextRenderer.MeasureText(" ", this.dataTablesListBox.Font).Height;

			this.dataTablesListBox.DisplayMember = "Name";

			this.dataManager = dataManager;
			// The transaction is named after the form's caption.
			this.aggregatedTransaction = this.dataManager.BeginAggregatedTransaction(this.Text);
			this.externalEventManager = new ExternalEventManager();
			// Three triggers feed ModelChanged: changes to the table list, to the connection list,
			// and to the Name of any connection under the connection list.
			Trigger tablesTrigger = Trigger.CreatePropertyTrigger(dataManager.Tables, DataTableCollection.PropertyNames.Items);
			Trigger conectionsTrigger = Trigger.CreatePropertyTrigger(dataManager.ManagedDataAccessPlan.DataConnections, DocumentNodeListBase<ManagedDataConnection>.PropertyNames.Items);
			Trigger renameTrigger = Trigger.CreateSubTreeTrigger(dataManager.ManagedDataAccessPlan.DataConnections, typeof(ManagedDataConnection), ManagedDataConnection.PropertyNames.Name);
			this.externalEventManager.AddEventHandler(this.ModelChanged, tablesTrigger, conectionsTrigger, renameTrigger);
			// Fills both lists once before the dialog is shown.
			this.UpdateControl();
		}

		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.ComponentModel.ComponentResourceManager.#ctor", Justification = "Code was generated by Winforms designer.")]
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		private DataAdapterPropertiesDialog()
		{
			InitializeComponent();
		}

		[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Code was generated by Winforms designer.")]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();
				if (this.externalEventManager != null)
				{
					this.externalEventManager.Dispose();
					this.externalEventManager = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Runs an operation under the progress service, inside the aggregated transaction. Each
		/// PromptRequest the operation yields is shown to the user, and the answer is validated
		/// before the enumeration continues. Because the operations are iterators, their work runs
		/// lazily inside the transaction. A cancel only calls onException. A
		/// TargetInvocationException that wraps a cancel also only calls it. Other wrapped
		/// errors and ImportException show an error dialog first and then call onException. Any
		/// other exception propagates.
		/// </summary>
		private void IncludeTransactionWithProgress(string title, string description, Func<IEnumerable<PromptRequest>> operation, Action onException = null)
		{
			ProgressService progressService = this.dataManager.Context.GetService<ProgressService>();
			PromptService promptService = this.dataManager.Context.GetService<PromptService>();
			// Cleared in finally, so a propagating exception still re-enables refreshes. Callers
			// call UpdateControl afterwards, because the changes made meanwhile were not shown.
			this.isProgressRunning = true;
			try
			{
				ProgressOperation progressOperation = new ProgressOperation(() =>
				{
					this.IncludeTransaction(new Executor(() =>
					{
						// The operation is an iterator, so its body first runs here, inside the
						// progress callback and the included transaction.
						foreach (PromptRequest promptRequest in operation())
						{
							// The answer is stored on the request before validation; a validation
							// exception leaves the loop and reaches the catch blocks below through
							// the transaction and progress calls.
							promptRequest.PromptResult = promptService.Prompt(promptRequest.PromptModel);
							promptRequest.ValidateAndThrowExceptionIfNecessary();
						}
					}));
				});
				progressService.ExecuteWithProgress(title, description, progressOperation);
			}
			catch (CanceledException)
			{
				onException?.Invoke();
			}
			catch (TargetInvocationException ex)
			{
				// A cancel wrapped inside the invocation exception is treated like a direct
				// cancel: no error dialog.
				if (ExceptionHelper.IsOfType(typeof(CanceledException), ex, true))
				{
					onException?.Invoke();
					return;
				}

				// Falls back to the outer exception when unwrapping yields null.
				Exception innerException = ExceptionHelper.Unwrap(ex) ?? ex;
				ErrorDialog.ShowDialog(this.Text, innerException.Message, innerException);
				onException?.Invoke();
			}
			catch (ImportException ex)
			{
				ErrorDialog.ShowDialog(this.Text, ex.Message, ex);
				onException?.Invoke();
			}
			finally
			{
				this.isProgressRunning = false;
			}
		}

		private void ModelChanged()
		{
			if (this.isProgressRunning)
			{
				return;
			}

			this.UpdateControl();
		}

		/// <summary>
		/// Index is -1 when the list is empty. A selected broken item keeps the system foreground
		/// color so it stays readable on the highlight; only unselected broken items turn red.
		/// </summary>
		private void ConnectionsListBoxDrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0)
			{
				return;
			}

			e.DrawBackground();

			AdapterListBoxEntry entry = (AdapterListBoxEntry)this.connectionsListBox.Items[e.Index];
			bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
			Color foreColor = entry.IsBroken && !selected ? Color.Red : e.ForeColor;
			TextRenderer.DrawText(e.Graphics, entry.ToString(), e.Font, e.Bounds, foreColor, TextFormatFlags.Default);

			e.DrawFocusRectangle();
		}

		/// <summary>
		/// Draws nothing while a progress operation runs. On each paint it collects the ids of
		/// broken virtual join views from every connection's link, checked against that link's
		/// extended schema, and paints the table red when it depends on any of them. Tables with
		/// all source data embedded get a suffix; the background is always the window brush since
		/// the list has no selection.
		/// </summary>
		private void DataTableListBoxDrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0 || this.isProgressRunning)
			{
				return;
			}

			DataTable dataTable = (DataTable)this.dataTablesListBox.Items[e.Index];

			HashSet<Guid> virtualJoinViewIds = new HashSet<Guid> { Guid.Empty };
			foreach (ManagedDataConnection mfdc in this.dataManager.ManagedDataAccessPlan.DataConnections)
			{
				ManagedDataConnectionLink link = mfdc.ManagedDataConnectionLink;
				DataSchema schema = link.ExtendedDataSchema;
				foreach (VirtualJoinView view in link.VirtualJoinViews.Where(v => v.GetStatus(schema) == VirtualJoinViewStatus.Broken))
				{
					virtualJoinViewIds.Add(view.Id);
				}
			}
			bool hasError = dataTable.DependsOnAnyVirtualJoinViewId(virtualJoinViewIds);
			string name = dataTable.EmbedAllSourceData() ? Elteno.Dxp.Internal.Utilities.Localization.Format("{0} ({1})", dataTable.Name, L10N.DataAdapterPropertiesDialog_DataTableEmbeddedText) : dataTable.Name;
			e.Graphics.FillRectangle(SystemBrushes.Window, e.Bounds);
			TextRenderer.DrawText(e.Graphics, name, this.dataTablesListBox.Font, e.Bounds, hasError ? Color.Red : SystemColors.WindowText, TextFormatFlags.Default);

			e.DrawFocusRectangle();
		}

		/// <summary>
		/// The connection entries are recreated, so the previous selection is restored by comparing
		/// connections with Equals, not entries. With no match, the first item is selected if there
		/// is one; then the detail panel is refreshed.
		/// </summary>
		private void UpdateControl()
		{
			this.isUpdating = true;
			AdapterListBoxEntry selectedItem = (AdapterListBoxEntry)this.connectionsListBox.SelectedItem;
			ManagedDataConnection selectConnection = null;
			if (selectedItem != null)
			{
				selectConnection = selectedItem.ManagedDataConnection;
			}

			int width = 0;
			this.connectionsListBox.Items.Clear();
			foreach (ManagedDataConnection mfdc in dataManager.ManagedDataAccessPlan.DataConnections)
			{
				AdapterListBoxEntry entry = new AdapterListBoxEntry(mfdc);
				this.connectionsListBox.Items.Add(entry);
				// The horizontal extent is the width of the widest entry text in the list font.
				width = Math.Max(width, TextRenderer.MeasureText(entry.ToString(), this.connectionsListBox.Font).Width);
				if (object.Equals(selectConnection, mfdc))
				{
					this.connectionsListBox.SelectedItem = entry;
				}
			}
			this.connectionsListBox.HorizontalExtent = width;


			if (connectionsListBox.SelectedItem == null && this.connectionsListBox.Items.Count > 0)
			{
				this.connectionsListBox.SelectedItem = this.connectionsListBox.Items[0];
			}

			UpdateSelectedAdapter();

			this.isUpdating = false;
		}

		/// <summary>
		/// With nothing selected, every action button is disabled and the detail side is cleared.
		/// Otherwise rename and settings are always enabled, reload needs an available source with
		/// no credential prompt pending, and sync also needs online and a linked connection or
		/// source.
		/// </summary>
		private void UpdateSelectedAdapter()
		{
			AdapterListBoxEntry entry = (AdapterListBoxEntry)this.connectionsListBox.SelectedItem;

			if (entry == null)
			{
				this.renameButton.Enabled = false;
				this.refreshDataButton.Enabled = false;
				this.syncButton.Enabled = false;
				this.deleteButton.Enabled = false;
				this.settingsButton.Enabled = false;
				this.connectionDescriptionTextBox.Text = string.Empty;
				this.dataTablesListBox.Items.Clear();
				this.dataTablesListBox.HorizontalExtent = 0;
				return;
			}

			ManagedDataConnection managedDataConnection = entry.ManagedDataConnection;
			bool available = managedDataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.IsAvailable;
			// Holds NeedsToPromptForCredentials, so true means credentials are still missing.
			bool hasCredentials = managedDataConnection.NeedsToPromptForCredentials();

			this.renameButton.Enabled = true;
			this.settingsButton.Enabled = true;

			this.refreshDataButton.Enabled = available && !hasCredentials;
			ConnectivityService connectivityService = managedDataConnection.Context.GetService<ConnectivityService>();
			this.syncButton.Enabled = connectivityService.IsOnline && available && (managedDataConnection.IsLinked || managedDataConnection.ManagedDataConnectionLink.ManagedDataSource.IsLinked);

			// Delete removes the dependent tables too, so it is allowed only if some table would
			// remain: with 5 tables and 2 dependent, 3 remain and it is enabled; with all 5
			// dependent it is disabled.
			List<DataTable> dependentTables = managedDataConnection.GetDataTablesDependingOnThisConnection();
			int numOtherTables = this.dataManager.Tables.Count - dependentTables.Count;
			this.deleteButton.Enabled = numOtherTables > 0;

			this.connectionDescriptionTextBox.Text = managedDataConnection.Description;

			// BeginUpdate/EndUpdate suppress repainting while the table list is refilled.
			this.dataTablesListBox.BeginUpdate();
			this.dataTablesListBox.Items.Clear();
			int width = 0;
			foreach (DataTable dataTable in dependentTables)
			{
				this.dataTablesListBox.Items.Add(dataTable);
				width = Math.Max(width, TextRenderer.MeasureText(dataTable.Name, this.dataTablesListBox.Font).Width);
			}
			this.dataTablesListBox.HorizontalExtent = width;
			this.dataTablesListBox.EndUpdate();
		}

		private void AdaptersListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}

			this.isUpdating = true;
			UpdateSelectedAdapter();
			this.isUpdating = false;
		}

		/// <summary>
		/// After confirmation, removes the dependent tables and then the connection in one included
		/// transaction. The triggers on the table and connection lists then refresh the dialog.
		/// Relies on the button being disabled when nothing is selected.
		/// </summary>
		private void DeleteButtonClick(object sender, EventArgs e)
		{
			if (Forms.Framework.Utilities.MessageBoxUtilities.ShowLocalizedQuestionOkCancel(
				    this, L10N.DeleteDataAdapterConfirmation) != DialogResult.OK)
			{
				return;
			}

			AdapterListBoxEntry entry = (AdapterListBoxEntry)this.connectionsListBox.SelectedItem;
			ManagedDataConnection managedDataConnection = entry.ManagedDataConnection;

			this.IncludeTransaction(new Executor(() =>
			{
				foreach (DataTable dataTable in managedDataConnection.GetDataTablesDependingOnThisConnection())
				{
					this.dataManager.Tables.Remove(dataTable);
				}
				this.dataManager.ManagedDataAccessPlan.DataConnections.Remove(managedDataConnection);
			}));
		}

		/// <summary>
		/// Reloads only the tables that depend on the selected connection. The data optimization
		/// setting chooses legacy or current reload, and each table's EmbedAllSourceData result is
		/// passed as the per-table predicate. The reload runs outside the dialog's transaction.
		/// </summary>
		private void RefreshButtonClick(object sender, EventArgs e)
		{
			AdapterListBoxEntry entry = (AdapterListBoxEntry)this.connectionsListBox.SelectedItem;
			List<DataTable> tables = entry.ManagedDataConnection.GetDataTablesDependingOnThisConnection();
			var service = (DataOptimizationSettings)this.dataManager.Context.GetService<DataOptimizationSettings>();
			DataFormsUtilities.ReloadDataImpl reloadImpl = DataFormsUtilities.GetReloadImpl(service.UseLegacyReload, false);
			DataFormsUtilities.ReloadData(this.dataManager, tables, reloadImpl, dt => dt.EmbedAllSourceData());
		}

		/// <summary>
		/// Does nothing when the linked connection yields no modelling or when the sync-options
		/// prompt returns null. Otherwise the extended schema and the old and new virtual join
		/// views go to the prompt, and the chosen options drive the synchronization. UpdateControl
		/// runs afterwards because ModelChanged was suppressed during progress.
		/// </summary>
		private void SyncButtonClick(object sender, EventArgs e)
		{
			AdapterListBoxEntry entry = (AdapterListBoxEntry)this.connectionsListBox.SelectedItem;

			ManagedDataConnection managedDataConnection = entry.ManagedDataConnection;
			DataConnectionModelling liveModelling = managedDataConnection.GetModellingInLinkedConnection();
			if (liveModelling == null)
			{
				return;
			}
			DataSchema schema = liveModelling.BuildExtendedSchema();
			var originalViews = managedDataConnection.ManagedDataConnectionLink.VirtualJoinViews;
			var newViews = liveModelling.VirtualJoinViews;
			DataConnectionSyncOptions syncOptions = DataAdapterUtilities.PromptForSyncOptions(this.dataManager, schema, originalViews, newViews);
			if (syncOptions == null)
			{
				return;
			}
			this.IncludeTransactionWithProgress(L10N.DataAdapterPropertiesDialog_SynchronizingTitle, L10N.DataAdapterPropertiesDialog_SynchronizingDescription, () => this.SynchronizeWithLibrary(managedDataConnection, syncOptions));

			this.UpdateControl();
		}

		/// <summary>
		/// Runs lazily: nothing happens until the caller enumerates, which is inside the
		/// transaction. Each prompt from the library synchronization is passed through. The log
		/// entry is written only after all requests are consumed, so an exception during
		/// enumeration skips it.
		/// </summary>
		private IEnumerable<PromptRequest> SynchronizeWithLibrary(ManagedDataConnection managedDataConnection, DataConnectionSyncOptions syncOptions)
		{
			NotificationService notificationService = managedDataConnection.Context.GetService<NotificationService>();
			InternalLibraryManager libraryManager = managedDataConnection.Context.GetService<InternalLibraryManager>();
			DataAccessClient client = managedDataConnection.Context.GetService<DataAccessClient>();
			var requests = managedDataConnection.SynchronizeWithLibraryDuringLoad(notificationService, libraryManager, client, syncOptions);
			foreach (PromptRequest request in requests)
			{
				yield return request;
			}

			DataAccessLogging.LogSynchronizeDataConnection(new DataAdapterExecutionContext(this.dataManager), managedDataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink, managedDataConnection.ManagedDataConnectionLink.ManagedDataSource.LibraryItem, managedDataConnection.LibraryItem);
		}

		/// <summary>
		/// Collects the names of every other connection; the selected connection's own name is left
		/// out of the list given to the rename dialog.
		/// </summary>
		private void RenameButtonClick(object sender, EventArgs e)
		{
			AdapterListBoxEntry selectedItem = (AdapterListBoxEntry)this.connectionsListBox.SelectedItem;
			ManagedDataConnection selectedDataConnection = selectedItem.ManagedDataConnection;
			string oldName = selectedDataConnection.Name;
			List<string> preExistingNames = new List<string>();
			foreach (ManagedDataConnection mfdc in this.dataManager.ManagedDataAccessPlan.DataConnections)
			{
				if (!mfdc.Equals(selectedDataConnection))
				{
					preExistingNames.Add(mfdc.Name);
				}
			}

			using (var dialog = new RenameDataAdapterDialog(oldName, preExistingNames))
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				// The rename is applied inside IncludeTransaction. The rename trigger refreshes
				// the list.
				string newName = dialog.SourceName;
				// The rename is applied inside IncludeTransaction; the rename trigger then
				// refreshes the list.
				this.IncludeTransaction(new Executor(() =>
				{
					selectedDataConnection.Name = newName;
				}));
			}
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Single funnel for edits, so each change joins the dialog's aggregated transaction and is
		/// kept or discarded with it.
		/// </summary>
		private void IncludeTransaction(Executor executor)
		{
			this.aggregatedTransaction.IncludeTransaction(executor);
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			this.aggregatedTransaction.OldCommit();
		}

		/// <summary>
		/// Runs on every close, including after OK has already committed.
		/// </summary>
		private void DataAdapterPropertiesDialogFormClosing(object sender, FormClosingEventArgs e)
		{
			this.aggregatedTransaction.OldRollback();
		}

		/// <summary>
		/// Edits a fresh DataConnection through builders and a copy of the transient credentials,
		/// so the model is untouched until the settings dialog closes with OK. The change is
		/// applied in that dialog's FormClosing handler so a cancelled or failed update can keep
		/// the dialog open.
		/// </summary>
		private void SettingsButtonClick(object sender, EventArgs e)
		{
			AdapterListBoxEntry entry = (AdapterListBoxEntry)this.connectionsListBox.SelectedItem;
			ManagedDataConnection managedDataConnection = entry.ManagedDataConnection;

			DataAdapterExecutionContext context = new DataAdapterExecutionContext(this.dataManager);
			var originalViews = managedDataConnection.ManagedDataConnectionLink.VirtualJoinViews;
			TransientCredentialsBuilder transientCredentials = new TransientCredentialsBuilder(managedDataConnection.TransientCredentials);
			DataConnection dataConnection = managedDataConnection.CreateDataConnection();
			DataConnectionBuilder dataConnectionBuilder = new DataConnectionBuilder(dataConnection);
			using (var dialog = new DataConnectionSettingsDialog(context, managedDataConnection.Name, dataConnectionBuilder, transientCredentials))
			{
				// Closing with anything but OK discards the builders. If the sync-options prompt
				// returns null, or the update is cancelled or fails, args.Cancel keeps the
				// settings dialog open for another try.
				dialog.FormClosing += (o, args) =>
				{
					if (((DataConnectionSettingsDialog)o).DialogResult != DialogResult.OK)
					{
						return;
					}

					DataSchema schema = dataConnectionBuilder.SettingsBuilder.DataConnectionLinkBuilder.Modelling.BuildExtendedSchema();
					var newViews = dataConnectionBuilder.SettingsBuilder.DataConnectionLinkBuilder.Modelling.VirtualJoinViews;
					DataConnectionSyncOptions syncOptions = DataAdapterUtilities.PromptForSyncOptions(this.dataManager, schema, originalViews, newViews);
					if (syncOptions == null)
					{
						args.Cancel = true;
						return;
					}

					this.IncludeTransactionWithProgress(L10N.ReplaceConnectionProgressTitle, L10N.ReplaceConnectionProgressDescription, () => this.UpdateDataConnection(managedDataConnection, transientCredentials, dataConnectionBuilder, syncOptions), () => args.Cancel = true);
				};
				// The list is refreshed only when the settings dialog returned OK.
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
			}
			this.UpdateControl();
		}

		/// <summary>
		/// Also lazy: the credentials are assigned on the first enumeration step, inside the
		/// transaction and progress operation. The connection link is rebuilt from the builder, and
		/// the two log entries are written only after every prompt request has been consumed.
		/// </summary>
		private IEnumerable<PromptRequest> UpdateDataConnection(ManagedDataConnection managedDataConnection, TransientCredentialsBuilder transientCredentials, DataConnectionBuilder dataConnectionBuilder, DataConnectionSyncOptions syncOptions)
		{
			managedDataConnection.TransientCredentials = transientCredentials.Credentials;
			var requests = managedDataConnection.SynchronizeWithConnectionLink(dataConnectionBuilder.LibraryItem, dataConnectionBuilder.SettingsBuilder.Description, dataConnectionBuilder.SettingsBuilder.DataConnectionLinkBuilder.Build(), syncOptions);
			foreach (var request in requests)
			{
				yield return request;
			}

			DataAccessLogging.LogModifyDataSource(new DataAdapterExecutionContext(this.dataManager), managedDataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink, managedDataConnection.ManagedDataConnectionLink.ManagedDataSource.LibraryItem);
			DataAccessLogging.LogModifyDataConnection(new DataAdapterExecutionContext(this.dataManager), managedDataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink, managedDataConnection.ManagedDataConnectionLink.ManagedDataSource.LibraryItem, null);
		}

		/// <summary>
		/// Designer layout: both list boxes are owner-drawn with fixed item height, the table list
		/// has no selection, OK and Cancel set the DialogResult, and FormClosing is wired to the
		/// rollback handler.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataAdapterPropertiesDialog));
			this.connectionsListBox = new ToolTipListBox();
			this.connectionsLabel = new Label();
			this.deleteButton = new Button();
			this.refreshDataButton = new Button();
			this.renameButton = new Button();
			this.okButton = new Button();
			this.helpButton = new Button();
			this.dataTablesLabel = new Label();
			this.dataTablesListBox = new ToolTipListBox();
			this.connectionDescriptionTextBox = new MultilineTextbox();
			this.helpProvider = new DxpHelpProvider();
			this.cancelButton = new Button();
			this.syncButton = new Button();
			this.connectionDescriptionLabel = new Label();
			this.settingsButton = new Button();
			this.SuspendLayout();
			// 
			// connectionsListBox
			// 
			resources.ApplyResources(this.connectionsListBox, "connectionsListBox");
			this.connectionsListBox.DrawMode = DrawMode.OwnerDrawFixed;
			this.connectionsListBox.FormattingEnabled = true;
			this.connectionsListBox.Name = "connectionsListBox";
			this.connectionsListBox.DrawItem += new DrawItemEventHandler(this.ConnectionsListBoxDrawItem);
			this.connectionsListBox.SelectedIndexChanged += new EventHandler(this.AdaptersListBoxSelectedIndexChanged);
			// 
			// connectionsLabel
			// 
			resources.ApplyResources(this.connectionsLabel, "connectionsLabel");
			this.connectionsLabel.Name = "connectionsLabel";
			// 
			// deleteButton
			// 
			resources.ApplyResources(this.deleteButton, "deleteButton");
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.UseVisualStyleBackColor = true;
			this.deleteButton.Click += new EventHandler(this.DeleteButtonClick);
			// 
			// refreshDataButton
			// 
			resources.ApplyResources(this.refreshDataButton, "refreshDataButton");
			this.refreshDataButton.Name = "refreshDataButton";
			this.refreshDataButton.UseVisualStyleBackColor = true;
			this.refreshDataButton.Click += new EventHandler(this.RefreshButtonClick);
			// 
			// renameButton
			// 
			resources.ApplyResources(this.renameButton, "renameButton");
			this.renameButton.Name = "renameButton";
			this.renameButton.UseVisualStyleBackColor = true;
			this.renameButton.Click += new EventHandler(this.RenameButtonClick);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OkButtonClick);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.HelpButton_Click);
			// 
			// dataTablesLabel
			// 
			resources.ApplyResources(this.dataTablesLabel, "dataTablesLabel");
			this.dataTablesLabel.Name = "dataTablesLabel";
			// 
			// dataTablesListBox
			// 
			resources.ApplyResources(this.dataTablesListBox, "dataTablesListBox");
			this.dataTablesListBox.DrawMode = DrawMode.OwnerDrawFixed;
			this.dataTablesListBox.Name = "dataTablesListBox";
			this.dataTablesListBox.SelectionMode = SelectionMode.None;
			this.dataTablesListBox.DrawItem += new DrawItemEventHandler(this.DataTableListBoxDrawItem);
			// 
			// connectionDescriptionTextBox
			// 
			this.connectionDescriptionTextBox.AcceptsReturn = true;
			resources.ApplyResources(this.connectionDescriptionTextBox, "connectionDescriptionTextBox");
			this.connectionDescriptionTextBox.Name = "connectionDescriptionTextBox";
			this.connectionDescriptionTextBox.ReadOnly = true;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// syncButton
			// 
			resources.ApplyResources(this.syncButton, "syncButton");
			this.syncButton.Name = "syncButton";
			this.helpProvider.SetShowHelp(this.syncButton, (bool)resources.GetObject("syncButton.ShowHelp"));
			this.syncButton.UseVisualStyleBackColor = true;
			this.syncButton.Click += new EventHandler(this.SyncButtonClick);
			// 
			// connectionDescriptionLabel
			// 
			resources.ApplyResources(this.connectionDescriptionLabel, "connectionDescriptionLabel");
			this.connectionDescriptionLabel.Name = "connectionDescriptionLabel";
			// 
			// settingsButton
			// 
			resources.ApplyResources(this.settingsButton, "settingsButton");
			this.settingsButton.Name = "settingsButton";
			this.settingsButton.UseVisualStyleBackColor = true;
			this.settingsButton.Click += new EventHandler(this.SettingsButtonClick);
			// 
			// DataAdapterPropertiesDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.syncButton);
			this.Controls.Add(this.settingsButton);
			this.Controls.Add(this.connectionDescriptionLabel);
			this.Controls.Add(this.connectionDescriptionTextBox);
			this.Controls.Add(this.dataTablesLabel);
			this.Controls.Add(this.dataTablesListBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.connectionsListBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.deleteButton);
			this.Controls.Add(this.renameButton);
			this.Controls.Add(this.connectionsLabel);
			this.Controls.Add(this.refreshDataButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DataAdapterPropertiesDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.FormClosing += new FormClosingEventHandler(this.DataAdapterPropertiesDialogFormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
#pragma warning restore 618
}
