/*
 * Edits one named data connection in a modal dialog and lets the user keep it embedded or link it
 * to a library item. The constructor passes the caller's DataConnectionBuilder settings and
 * TransientCredentialsBuilder into an embedded settings control, so edits there land in the
 * caller's builders. The tool strip handlers change the builder's LibraryItem by saving to the
 * library, making the connection local or replacing it from the library. Each handler ends with
 * UpdateControl, which recomputes the mode text, warnings, button states and the control's
 * read-only flag from that LibraryItem and from connectivity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access {
	/// <exclude/>
	/// <summary>
	/// Shows a dialog with data connection settings for the specified execution context and data connection.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataConnectionSettingsDialog : SnapshotableForm {

		/// <summary>
		/// Offered as the proposed name when the connection is saved to the library.
		/// </summary>
		private readonly string connectionName;
		/// <summary>
		/// Caller-owned builder that is changed in place; whether its LibraryItem is null decides
		/// between linked and embedded mode.
		/// </summary>
		private readonly DataConnectionBuilder dataConnectionBuilder;
		private readonly TransientCredentialsBuilder transientCredentialsBuilder;
		private readonly DataAdapterExecutionContext executionContext;

		/// <summary>
		/// Owns the context menu and the error provider, and is disposed with the form.
		/// </summary>
		private IContainer components;
		private ContextMenuStrip addContextMenuStrip;
		private Button okButton;
		private Button helpButton;
		private DxpHelpProvider helpProvider;
		private Button cancelButton;
		private TextBoxNoCaret modeTextBox;
		private Label connectionModeLabel;
		private ToolStrip modeToolStrip;
		private ToolStripButton saveToLibraryToolStripButton;
		private ToolStripButton makeLocalToolStripButton;
		private ToolStripButton replaceToolStripButton;
		private DataConnectionSettingsControl dataConnectionSettingsControl;
		private ErrorProvider errorProvider;

		/// <exclude/>
		public DataConnectionSettingsDialog(DataAdapterExecutionContext executionContext, string connectionName, DataConnectionBuilder dataConnectionBuilder, TransientCredentialsBuilder transientCredentialsBuilder)
			: this() {
			// Runs after the private constructor has built the controls, so the tool strip already
			// exists here.
			modeToolStrip.Renderer = new DialogToolStripRenderer();
			this.connectionName = connectionName;
			this.dataConnectionBuilder = dataConnectionBuilder;
			this.transientCredentialsBuilder = transientCredentialsBuilder;
			this.executionContext = executionContext;
			// The settings control gets the caller's own settings and credentials builders rather
			// than copies.
			dataConnectionSettingsControl.Init(executionContext, dataConnectionBuilder.SettingsBuilder, transientCredentialsBuilder, helpProvider, false);

			// Brings the mode text, warnings and button states in line with the builder's initial
			// LibraryItem.
			UpdateControl();
		}

		private DataConnectionSettingsDialog() {
			InitializeComponent();
		}

		/// <exclude/>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void SaveToLibraryButtonClick(object sender, EventArgs e) {
			string description = dataConnectionBuilder.SettingsBuilder.Description;
			Guid dataSourceId;
			// The current link is built into a fresh connection link and saved with the current
			// description and an empty list; a null result leaves the connection embedded and the
			// dialog unchanged.
			DataAccessLibraryItem libraryItem = DataAdapterUtilities.SaveConnectionAs(this, executionContext, connectionName, null, out dataSourceId, description, new List<string>(), dataConnectionBuilder.SettingsBuilder.DataConnectionLinkBuilder.Build());
			if (libraryItem == null) {
				return;
			}
			dataConnectionBuilder.LibraryItem = libraryItem;
			UpdateControl();
		}

		private void MakeLocalButtonClick(object sender, EventArgs e) {
			// Dropping the library item makes the connection embedded; the settings already in the
			// builder stay and become editable after UpdateControl.
			dataConnectionBuilder.LibraryItem = null;
			UpdateControl();
		}

		/// <summary>
		/// Reads the entry's connection link and prompts for its password before it overwrites the
		/// credentials, description, link and library item. A null link or a refused prompt returns
		/// before any builder is touched.
		/// </summary>
		private void UpdateWithLibraryEntry(LibraryEntry libraryEntry) {
			GlobalDataAdapterRegistry globalRegistry = executionContext.GetService<GlobalDataAdapterRegistry>();
			LibraryManager libraryManager = executionContext.GetService<LibraryManager>();
			DataAccessClient dataAccessClient = executionContext.GetService<DataAccessClient>();
			DataConnectionLink connectionLink = DataAdapterUtilities.ReadConnectionLinkFromLibraryAndSynchDataSource(this, libraryEntry, libraryManager.InternalLibraryManager, globalRegistry, dataAccessClient);
			if (connectionLink == null) {
				return;
			}
			AdapterCredentials credentials;
			if (!DataAdapterUtilities.PromptForDataConnectionPassword(connectionLink.DataSource.DataSourceLink, executionContext, libraryEntry.Title, true, out credentials)) {
				return;
			}
			transientCredentialsBuilder.Credentials = credentials;

			DataAccessLibraryItem libraryItem = new DataAccessLibraryItem(libraryEntry);
			dataConnectionBuilder.SettingsBuilder.Description = libraryEntry.Description;
			dataConnectionBuilder.SettingsBuilder.DataConnectionLinkBuilder = new DataConnectionLinkBuilder(connectionLink);
			dataConnectionBuilder.LibraryItem = libraryItem;
		}

		private void ReplaceButtonClick(object sender, EventArgs e) {
			LibraryEntry libraryEntry = DataAdapterUtilities.BrowseLibraryForDataConnection(this, executionContext);
			if (libraryEntry == null) {
				return;
			}
			UpdateWithLibraryEntry(libraryEntry);
			// Runs even when UpdateWithLibraryEntry returned early, in which case it just redraws
			// the unchanged state.
			UpdateControl();
		}

		private void UpdateControl() {
			ConnectivityService connectivityService = executionContext.GetService<ConnectivityService>();
			// A missing connectivity service counts as offline, which disables save and replace.
			bool isOnline = connectivityService != null && connectivityService.IsOnline;
			DataAccessLibraryItem libraryItem = dataConnectionBuilder.LibraryItem;
			// Clears messages from an earlier call so that a resolved warning does not linger.
			errorProvider.Clear();
			bool isLinked;
			if (libraryItem != null) {
				isLinked = true;
				modeTextBox.Text = Resources.DataConnectionLinkedMode + " - " + libraryItem.Path;
				makeLocalToolStripButton.Enabled = true;
				// Offline takes precedence: the synchronization status is checked only when
				// online, and only the offline case swaps in the warning icon.
				if (!isOnline) {
					string text = Resources.DataConnectionOfflineOutOfDate;
					errorProvider.Icon = Icon.FromHandle(Elteno.Dxp.Forms.SharedComponents.Properties.Resources.Warning_16x16.GetHicon());
					errorProvider.SetError(modeTextBox, text);
				}	else	if (libraryItem.SynchronizationStatus != SynchronizationStatus.Ok) {
					string statusText = DataAdapterUtilities.GetDataConnectionSynchronizationErrorMessage(libraryItem.SynchronizationStatus);
					errorProvider.SetError(modeTextBox, statusText);
				}
				// Negative padding of the icon width plus 3 pixels draws the icon inside the text
				// box's right edge; a 16-pixel icon gives a padding of -19.
				errorProvider.SetIconPadding(modeTextBox, -(errorProvider.Icon.Width + 3));
			}	else {
				isLinked = false;
				modeTextBox.Text = Resources.DataConnectionEmbeddedMode;
				makeLocalToolStripButton.Enabled = false;
			}
			// Saving is offered only for an embedded connection while online, and replacing needs
			// only connectivity. A linked connection is read-only in the settings control.
			saveToLibraryToolStripButton.Enabled = !isLinked && isOnline;
			replaceToolStripButton.Enabled = isOnline;
			dataConnectionSettingsControl.ReadOnly = isLinked;
			dataConnectionSettingsControl.UpdateControl();
		}

		private void HelpButtonClick(object sender, EventArgs e) {
			// Opens help with the namespace, navigator and keyword that the help provider holds
			// for this form.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Builds and lays out the controls from resources. OK and Cancel close the dialog through
		/// their DialogResult, and only the help button and the three tool strip buttons get click
		/// handlers.
		/// </summary>
		private void InitializeComponent() {
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DataConnectionSettingsDialog));
			addContextMenuStrip = new ContextMenuStrip(components);
			okButton = new Button();
			helpButton = new Button();
			helpProvider = new DxpHelpProvider();
			cancelButton = new Button();
			modeTextBox = new TextBoxNoCaret();
			modeToolStrip = new ToolStrip();
			saveToLibraryToolStripButton = new ToolStripButton();
			makeLocalToolStripButton = new ToolStripButton();
			replaceToolStripButton = new ToolStripButton();
			connectionModeLabel = new Label();
			dataConnectionSettingsControl = new DataConnectionSettingsControl();
			errorProvider = new ErrorProvider(components);
			modeToolStrip.SuspendLayout();
			((ISupportInitialize)errorProvider).BeginInit();
			SuspendLayout();
			// 
			// addContextMenuStrip
			// 
			addContextMenuStrip.Name = "addContextMenuStrip";
			resources.ApplyResources(addContextMenuStrip, "addContextMenuStrip");
			// 
			// okButton
			// 
			resources.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.OK;
			okButton.Name = "okButton";
			okButton.UseVisualStyleBackColor = true;
			// 
			// helpButton
			// 
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += HelpButtonClick;
			// 
			// helpProvider
			// 
			resources.ApplyResources(helpProvider, "helpProvider");
			// 
			// cancelButton
			// 
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			helpProvider.SetShowHelp(cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
			cancelButton.UseVisualStyleBackColor = true;
			// 
			// modeTextBox
			// 
			resources.ApplyResources(modeTextBox, "modeTextBox");
			modeTextBox.Cursor = Cursors.Arrow;
			modeTextBox.Name = "modeTextBox";
			modeTextBox.ReadOnly = true;
			helpProvider.SetShowHelp(modeTextBox, (bool)resources.GetObject("modeTextBox.ShowHelp"));
			modeTextBox.TabStop = false;
			// 
			// modeToolStrip
			// 
			modeToolStrip.BackColor = SystemColors.MenuBar;
			modeToolStrip.GripMargin = new Padding(6, 2, 2, 2);
			modeToolStrip.GripStyle = ToolStripGripStyle.Hidden;
			modeToolStrip.Items.AddRange(new ToolStripItem[] {
				saveToLibraryToolStripButton,
				makeLocalToolStripButton,
				replaceToolStripButton
			});
			resources.ApplyResources(modeToolStrip, "modeToolStrip");
			modeToolStrip.Name = "modeToolStrip";
			helpProvider.SetShowHelp(modeToolStrip, (bool)resources.GetObject("modeToolStrip.ShowHelp"));
			// 
			// saveToLibraryToolStripButton
			// 
			saveToLibraryToolStripButton.Image = Resources.SaveAs;
			saveToLibraryToolStripButton.Name = "saveToLibraryToolStripButton";
			resources.ApplyResources(saveToLibraryToolStripButton, "saveToLibraryToolStripButton");
			saveToLibraryToolStripButton.Click += SaveToLibraryButtonClick;
			// 
			// makeLocalToolStripButton
			// 
			makeLocalToolStripButton.Image = Resources.Make_local;
			resources.ApplyResources(makeLocalToolStripButton, "makeLocalToolStripButton");
			makeLocalToolStripButton.Name = "makeLocalToolStripButton";
			makeLocalToolStripButton.Click += MakeLocalButtonClick;
			// 
			// replaceToolStripButton
			// 
			replaceToolStripButton.Image = Resources.Replace;
			resources.ApplyResources(replaceToolStripButton, "replaceToolStripButton");
			replaceToolStripButton.Name = "replaceToolStripButton";
			replaceToolStripButton.Click += ReplaceButtonClick;
			// 
			// connectionModeLabel
			// 
			resources.ApplyResources(connectionModeLabel, "connectionModeLabel");
			connectionModeLabel.Name = "connectionModeLabel";
			// 
			// dataConnectionSettingsControl
			// 
			resources.ApplyResources(dataConnectionSettingsControl, "dataConnectionSettingsControl");
			dataConnectionSettingsControl.Name = "dataConnectionSettingsControl";
			dataConnectionSettingsControl.ReadOnly = false;
			// 
			// errorProvider
			// 
			errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			errorProvider.ContainerControl = this;
			// 
			// DataConnectionSettingsDialog
			// 
			AcceptButton = okButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(dataConnectionSettingsControl);
			Controls.Add(modeToolStrip);
			Controls.Add(connectionModeLabel);
			Controls.Add(modeTextBox);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			Controls.Add(helpButton);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DataConnectionSettingsDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			modeToolStrip.ResumeLayout(false);
			modeToolStrip.PerformLayout();
			((ISupportInitialize)errorProvider).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
