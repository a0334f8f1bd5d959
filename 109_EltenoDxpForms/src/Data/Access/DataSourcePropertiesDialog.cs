/*
 * Shows a data source's properties and lets the user switch it between embedded and library-linked
 * modes. UpdateControl derives the mode text, the error marker, every button's enabled state and
 * whether the settings are editable from three inputs: whether the builder has a library item, the
 * connectionIsReadOnly flag, and the connectivity service's online state. Each button handler
 * therefore changes the builder first and then calls UpdateControl. Save to library links the
 * current settings to a new library item, replace swaps in a library data source of the same
 * connector type, and make local drops the link.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// Data source properties dialog
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class DataSourcePropertiesDialog : SnapshotableForm
	{
		private readonly DataAdapterExecutionContext executionContext;
		private readonly DataAccessDataSourceBuilder dataSourceBuilder;
		private readonly TransientCredentialsBuilder transientCredentialsBuilder;
		/// <summary>
		/// When true, make local and replace are disabled and an embedded source's settings cannot
		/// be edited. Linked sources are read-only either way.
		/// </summary>
		private readonly bool connectionIsReadOnly;

		/// <summary>
		/// Constructs a new DataSourcePropertiesDialog.
		/// </summary>
		public DataSourcePropertiesDialog(DataAdapterExecutionContext executionContext, DataAccessDataSourceBuilder dataSourceBuilder, TransientCredentialsBuilder transientCredentialsBuilder, bool connectionIsReadOnly)
			: this()
		{
			Contract.Requires(dataSourceBuilder != null, "dataSource must not be null");
			Contract.Requires(transientCredentialsBuilder != null, "transientCredentialsBuilder must not be null");
			modeToolStrip.Renderer = new DialogToolStripRenderer();
			this.executionContext = executionContext;
			this.dataSourceBuilder = dataSourceBuilder;
			this.connectionIsReadOnly = connectionIsReadOnly;
			this.transientCredentialsBuilder = transientCredentialsBuilder;
			dataSourceSettingsControl.Init(executionContext, dataSourceBuilder.SettingsBuilder, transientCredentialsBuilder, helpProvider, false);
			UpdateControl();
		}

		private DataSourcePropertiesDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void UpdateControl()
		{
			ConnectivityService connectivityService = executionContext.GetService<ConnectivityService>();
			// A missing connectivity service counts as offline, which disables both saving to the
			// library and replacing.
			bool isOnline = connectivityService != null && connectivityService.IsOnline;

			DataAccessLibraryItem linkedItem = dataSourceBuilder.LibraryItem;
			bool readOnly;

			// Cleared first so that a message from an earlier state, such as offline before a
			// relink, does not linger.
			errorProvider.Clear();

			if (linkedItem != null)
			{
				readOnly = true;
				modeTextBox.Text = Resources.DataAccessSourceLinkedMode + " - " + linkedItem.Path;
				makeLocalToolStripButton.Enabled = !connectionIsReadOnly;
				// Being offline is checked before the synchronization status, so at most one
				// message shows. The offline case swaps the error icon for a warning icon.
				if (!isOnline)
				{
					string dataSourceOfflineWarning = Resources.DataSourceOfflineOutOfDate;
					errorProvider.Icon = Icon.FromHandle(SharedComponents.Properties.Resources.Warning_16x16.GetHicon());
					errorProvider.SetError(modeTextBox, dataSourceOfflineWarning);
				}
				else if (linkedItem.SynchronizationStatus != SynchronizationStatus.Ok)
				{
					string synchStatusError = DataAdapterUtilities.GetDataSourceSynchronizationErrorMessage(linkedItem.SynchronizationStatus);
					errorProvider.SetError(modeTextBox, synchStatusError);
				}
			}
			else
			{
				readOnly = connectionIsReadOnly;
				modeTextBox.Text = Resources.DataAccessSourceEmbeddedMode;
				makeLocalToolStripButton.Enabled = false;
			}
			// Example: an embedded source with connectionIsReadOnly false, while online, enables
			// both save and replace. Once it is linked, readOnly becomes true, so save is disabled
			// and replace stays enabled.
			saveToLibraryToolStripButton.Enabled = !readOnly && isOnline;
			replaceToolStripButton.Enabled = !connectionIsReadOnly && isOnline;

			dataSourceSettingsControl.ReadOnly = readOnly;
			dataSourceSettingsControl.UpdateControl();
		}

		private void SaveToLibraryButtonClick(object sender, EventArgs e)
		{
			GlobalDataAdapterRegistry registry = executionContext.GetService<GlobalDataAdapterRegistry>();
			// Uses the alias name, and falls back to the display name when the alias is null.
			string title = dataSourceBuilder.SettingsBuilder.DataSourceLink.GetDisplayAliasName(registry)
						   ?? dataSourceBuilder.SettingsBuilder.DataSourceLink.GetDisplayName(registry);

			Guid dummy;
			// Passes no start folder and an empty keyword list, and discards the returned parent
			// id. A null result leaves the builder untouched.
			DataAccessLibraryItem saveDataSourceResult = DataAdapterUtilities.SaveDataSourceAs(this, executionContext, title, null, out dummy, dataSourceBuilder.SettingsBuilder.Description, new List<string>(), dataSourceBuilder.SettingsBuilder.DataSourceLink);
			if (saveDataSourceResult == null)
			{
				return;
			}
			dataSourceBuilder.LibraryItem = saveDataSourceResult;
			UpdateControl();
		}

		/// <summary>
		/// Opens up the help document.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HelpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Replaces the current datasource with one from the library.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[SuppressMessage("Microsoft.Usage", "CA2202:DoNotDisposeObjectsMultipleTimes", MessageId = "Elteno.Dxp.Forms.SharedComponents.WaitCursor.Dispose"), SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void ReplaceButtonClick(object sender, EventArgs e)
		{
			// Each step below returns early on cancel or failure, and the builder changes only
			// after every check passes, so an aborted replace leaves the current source as it was.
			LibraryEntry filteredEntry = DataAdapterUtilities.BrowseLibraryForDataSource(this, executionContext, null);
			if (filteredEntry == null)
			{
				return;
			}

            InternalLibraryManager libraryManager = executionContext.GetService<LibraryManager>().InternalLibraryManager;
			GlobalDataAdapterRegistry registry = executionContext.GetService<GlobalDataAdapterRegistry>();
			DataAccessClient dataAccessClient = executionContext.GetService<DataAccessClient>();
			DataAccessDataSourceLink link = DataAdapterUtilities.OpenDataSourceFromLibraryAndCatchExceptions(this, libraryManager, filteredEntry, registry, dataAccessClient);
			if (link == null)
			{
				return;
			}


			DataAdapterTypeIdentifier oldTypeId = dataSourceBuilder.SettingsBuilder.DataSourceLink.TypeId;
			DataAdapterTypeIdentifier newTypeId = link.TypeId;
			// A replacement must have the same connector type. On a mismatch, an error naming both
			// connectors is shown and nothing changes.
			if (!oldTypeId.Equals(newTypeId))
			{
				string previousConnectorName = dataSourceBuilder.SettingsBuilder.DataSourceLink.GetDisplayName(registry);
				string newConnectorName = link.GetDisplayName(registry);
				MessageBox.Show(Localization.Format(Resources.DataSourceConnectorTypeMismatch, newConnectorName, previousConnectorName), Resources.DataSourceConnectorTypeMismatchDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxUtilities.GetMessageBoxOptions(this));
				return;
			}

			AdapterCredentials newCredentials;
			if (!DataAdapterUtilities.PromptForDataConnectionPassword(link, executionContext, String.Empty, true, out newCredentials))
			{
			    return;
			}

			// Credentials, link, library item and description are all set from the chosen entry
			// before the display is refreshed.
			transientCredentialsBuilder.Credentials = newCredentials;
			dataSourceBuilder.SettingsBuilder.DataSourceLink = link;
			dataSourceBuilder.LibraryItem = new DataAccessLibraryItem(filteredEntry);
			dataSourceBuilder.SettingsBuilder.Description = filteredEntry.Description;
			UpdateControl();
		}

		private void MakeLocalButtonClick(object sender, EventArgs e)
		{
			// Only the library link is dropped and the current settings stay in the builder.
			// UpdateControl then shows embedded mode, with editing allowed unless
			// connectionIsReadOnly is set.
			dataSourceBuilder.LibraryItem = null;
			UpdateControl();
		}
	}
}
