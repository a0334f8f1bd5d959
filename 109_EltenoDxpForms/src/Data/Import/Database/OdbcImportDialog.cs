/*
 * Lets the user build an ODBC connection string from a system or user DSN picked from a list, or
 * from a file DSN picked by browsing, plus an optional user name and password. The constructors
 * fill the DSN list and can then parse an existing connection string to preselect the source and
 * the credentials. On OK, GetCurrentConnectionString assembles the Dsn or FILEDSN, UID and PWD
 * keys through the ODBC provider's builder, and that string is stored with the save-credentials
 * choice for callers to read after the dialog closes. The radio button handlers enable only the
 * controls of the chosen source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

using SharedResources = Elteno.Dxp.Forms.SharedComponents.Properties.Resources;

namespace Elteno.Dxp.Forms.Data.Import.Database {
	/// <summary>
	/// A dialog for importing ODBC data.
	/// </summary>
	internal class OdbcImportDialog : System.Windows.Forms.Form {
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okbutton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button refreshDsnButton;
		private System.Windows.Forms.ComboBox dsnComboBox;
		private System.Windows.Forms.GroupBox logOnGroupBox;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.TextBox usernameTextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.RadioButton dsnRadioButton;
		private System.Windows.Forms.RadioButton fileDsnRadioButton;
		private System.Windows.Forms.TextBox fileDsnTextBox;
		private System.Windows.Forms.Button browseButton;
		private ToolTipWithProvider toolTipWithProvider;
		private System.Windows.Forms.TableLayoutPanel saveCredentialsTableLayoutPanel;
		private System.Windows.Forms.PictureBox saveCredentialsNotificationIcon;
		private System.Windows.Forms.CheckBox allowSavingCredentialsCheckBox;
		/// <summary>
		/// Null until a button is clicked: OK stores the assembled string and Cancel stores the
		/// empty string.
		/// </summary>
		private string connectionString;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// HelpProvider for this dialog.
		/// </summary>
		private DxpHelpProvider helpProvider;

		public OdbcImportDialog() {
			InitializeComponent();

			RefreshDsnComboBox();

			saveCredentialsNotificationIcon.Image = SharedResources.Information_16x16;

			// DSN mode is already checked by InitializeComponent, so with at least one DSN the
			// first is selected; with none, DSN mode is disabled and file DSN mode is checked
			// instead.
			if (dsnComboBox.Items.Count > 0)
				dsnComboBox.SelectedIndex = 0;
			else {
				dsnRadioButton.Enabled = false;
				fileDsnRadioButton.Checked = true;
			}

			toolTipWithProvider.Control = saveCredentialsNotificationIcon;
			// The tooltip text is supplied on demand through the provider event rather than set
			// once here.
			toolTipWithProvider.ProvideToolTip += (sender, args) => {
				args.Tooltip = Resources.DataImport_SaveCredentialsNotificationToolTip;
			};
		}

		public OdbcImportDialog(bool allowSavingCredentials, bool enableAllowSavingCredentials) : this() {
			// Saving is forced off when the checkbox is disabled, so (true, false) gives an
			// unchecked, disabled box and a false AllowSavingCredentials.
			this.allowSavingCredentials = enableAllowSavingCredentials ? allowSavingCredentials : false;
			allowSavingCredentialsCheckBox.Enabled = enableAllowSavingCredentials;
			allowSavingCredentialsCheckBox.Checked = this.allowSavingCredentials;
		}

		public OdbcImportDialog(string connectionString, bool allowSavingCredentials, bool enableAllowSavingCredentials) : this(allowSavingCredentials, enableAllowSavingCredentials) {
			// A malformed string throws ArgumentException on assignment, which is caught below,
			// leaving the defaults chosen by the other constructors.
			DbConnectionStringBuilder builder = DbProviderFactories.GetFactory("System.Data.Odbc").CreateConnectionStringBuilder();
			try {
				builder.ConnectionString = connectionString;
				if (builder.ContainsKey("Dsn") && !string.IsNullOrEmpty((string)builder["Dsn"])) {
					// A Dsn that is missing from the current list keeps the default selection, and
					// DSN mode is still checked whenever the list is non-empty.
					int index = dsnComboBox.Items.IndexOf(builder["Dsn"]);
					if (index != -1)
						dsnComboBox.SelectedIndex = index;

					if (dsnComboBox.Items.Count > 0)
						dsnRadioButton.Checked = true;
					else
						fileDsnRadioButton.Checked = true;
				} else if (builder.ContainsKey("FILEDSN") && !string.IsNullOrEmpty((string)builder["FILEDSN"])) {
					fileDsnTextBox.Text = (string)builder["FILEDSN"];
					fileDsnRadioButton.Checked = true;
				}

				// Credentials are copied whichever source branch matched, even when neither did.
				if (builder.ContainsKey("UID"))
					usernameTextBox.Text = (string)builder["UID"];
				if (builder.ContainsKey("PWD"))
					passwordTextBox.Text = (string)builder["PWD"];
			} catch (ArgumentException) {
				// Ignore errors related to invalid connection string.
			}
		}

		/// <summary>
		/// The connection string that should be used to connect to the database.
		/// </summary>
		public string ConnectionString {
			get { return connectionString; }
		}

		private bool allowSavingCredentials;
		/// <summary>
		/// Should credentials be saved.
		/// </summary>
		public bool AllowSavingCredentials {
			get { return allowSavingCredentials; }
		}

		/// <summary>
		/// System DSNs are listed before user DSNs, and names are added as they come, so a name
		/// present in both lists appears twice.
		/// </summary>
		private void RefreshDsnComboBox() {
			dsnComboBox.Items.Clear();

			IList<OdbcDsn> dsnInfo = OdbcManager.GetSystemDsnList();
			for (int i = 0; i < dsnInfo.Count; i++) {
				dsnComboBox.Items.Add(dsnInfo[i].Name);
			}

			dsnInfo = OdbcManager.GetUserDsnList();
			for (int i = 0; i < dsnInfo.Count; i++) {
				dsnComboBox.Items.Add(dsnInfo[i].Name);
			}
		}

		private string GetCurrentConnectionString() {
			DbConnectionStringBuilder builder = DbProviderFactories.GetFactory("System.Data.Odbc").CreateConnectionStringBuilder();

			if (dsnRadioButton.Checked) {
				// With DSN mode on and nothing selected, the result is the empty string and any
				// credentials are dropped.
				if (dsnComboBox.SelectedIndex < 0)
					return string.Empty;

				builder["Dsn"] = dsnComboBox.Items[dsnComboBox.SelectedIndex].ToString();
			} else if (fileDsnRadioButton.Checked) {
				builder["FILEDSN"] = fileDsnTextBox.Text;
			}

			// Empty fields are left out rather than written as empty keys; for example, DSN
			// "Sales" with user "u" and no password yields only the Dsn and UID keys.
			if (usernameTextBox.Text.Length > 0)
				builder["UID"] = usernameTextBox.Text;
			if (passwordTextBox.Text.Length > 0)
				builder["PWD"] = passwordTextBox.Text;

			return builder.ConnectionString;
		}

		private void refreshDsnButton_Click(object sender, EventArgs e) {
			// Clearing the list drops the selection, so until the user picks again, OK produces an
			// empty connection string.
			RefreshDsnComboBox();
		}

		private void cancelButton_Click(object sender, EventArgs e) {
			connectionString = string.Empty;

			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void okbutton_Click(object sender, EventArgs e) {
			// The string and the checkbox state are captured only here, so closing the dialog any
			// other way leaves both as they were.
			connectionString = GetCurrentConnectionString();
			allowSavingCredentials = allowSavingCredentialsCheckBox.Checked;

			DialogResult = DialogResult.OK;
			Close();
		}

		private void helpButton_Click(object sender, EventArgs e) {
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Checking one radio button unchecks the other, so both handlers run and only the chosen
		/// source's controls stay enabled.
		/// </summary>
		private void dsnRadioButton_CheckedChanged(object sender, EventArgs e) {
			if (dsnRadioButton.Checked) {
				dsnComboBox.Enabled = true;
				refreshDsnButton.Enabled = true;
			} else {
				dsnComboBox.Enabled = false;
				refreshDsnButton.Enabled = false;
			}
		}

		private void fileDsnRadioButton_CheckedChanged(object sender, EventArgs e) {
			if (fileDsnRadioButton.Checked) {
				browseButton.Enabled = true;
				fileDsnTextBox.Enabled = true;
			} else {
				browseButton.Enabled = false;
				fileDsnTextBox.Enabled = false;
			}
		}

		private void browseButton_Click(object sender, EventArgs e) {
			// The dialog starts in the default file DSN directory unless the text box already
			// holds a path, in which case that path's directory and file name are used.
			string startDir = OdbcManager.GetDefaultFileDsnDirectory();
			string startFile = null;

			if (!string.IsNullOrEmpty(fileDsnTextBox.Text)) {
				try {
					startDir = Path.GetDirectoryName(fileDsnTextBox.Text);
					startFile = Path.GetFileName(fileDsnTextBox.Text);
				} catch (ArgumentException) {
					// ignore invalid path errors caused by entering unsupported values in the FILEDSN
					// text box.
				}
			}

			// The callback writes the file name only on success, so cancelling the file dialog
			// keeps the old path.
			LoadFileHelper.LoadFile(null, Localization.Format(Resources.Database_OdbcFileFilter, "*.dsn"), "dsn", startDir, startFile, delegate(LoadFileHelper.LoadCallbackParameters param) {
				if (param.Success)
					fileDsnTextBox.Text = param.Filename;
			}, this);
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
			AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Creates the controls and applies their resources. It checks DSN mode, makes the file DSN
		/// box read-only so that a path comes only from browsing or a parsed string, and wires up
		/// the button and radio handlers.
		/// </summary>
		private void InitializeComponent() {
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(OdbcImportDialog));
			cancelButton = new System.Windows.Forms.Button();
			okbutton = new System.Windows.Forms.Button();
			helpButton = new System.Windows.Forms.Button();
			refreshDsnButton = new System.Windows.Forms.Button();
			dsnComboBox = new System.Windows.Forms.ComboBox();
			helpProvider = new DxpHelpProvider();
			logOnGroupBox = new System.Windows.Forms.GroupBox();
			saveCredentialsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			saveCredentialsNotificationIcon = new System.Windows.Forms.PictureBox();
			allowSavingCredentialsCheckBox = new System.Windows.Forms.CheckBox();
			passwordTextBox = new System.Windows.Forms.TextBox();
			usernameTextBox = new System.Windows.Forms.TextBox();
			label3 = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			dsnRadioButton = new System.Windows.Forms.RadioButton();
			fileDsnRadioButton = new System.Windows.Forms.RadioButton();
			fileDsnTextBox = new System.Windows.Forms.TextBox();
			browseButton = new System.Windows.Forms.Button();
			toolTipWithProvider = new ToolTipWithProvider(components);
			logOnGroupBox.SuspendLayout();
			saveCredentialsTableLayoutPanel.SuspendLayout();
			((ISupportInitialize)saveCredentialsNotificationIcon).BeginInit();
			SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += new EventHandler(cancelButton_Click);
			// 
			// okbutton
			// 
			resources.ApplyResources(okbutton, "okbutton");
			okbutton.DialogResult = DialogResult.OK;
			okbutton.Name = "okbutton";
			okbutton.UseVisualStyleBackColor = true;
			okbutton.Click += new EventHandler(okbutton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += new EventHandler(helpButton_Click);
			// 
			// refreshDsnButton
			// 
			resources.ApplyResources(refreshDsnButton, "refreshDsnButton");
			refreshDsnButton.Name = "refreshDsnButton";
			refreshDsnButton.UseVisualStyleBackColor = true;
			refreshDsnButton.Click += new EventHandler(refreshDsnButton_Click);
			// 
			// dsnComboBox
			// 
			dsnComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			dsnComboBox.FormattingEnabled = true;
			resources.ApplyResources(dsnComboBox, "dsnComboBox");
			dsnComboBox.Name = "dsnComboBox";
			// 
			// helpProvider
			// 
			resources.ApplyResources(helpProvider, "helpProvider");
			// 
			// logOnGroupBox
			// 
			logOnGroupBox.Controls.Add(saveCredentialsTableLayoutPanel);
			logOnGroupBox.Controls.Add(passwordTextBox);
			logOnGroupBox.Controls.Add(usernameTextBox);
			logOnGroupBox.Controls.Add(label3);
			logOnGroupBox.Controls.Add(label4);
			resources.ApplyResources(logOnGroupBox, "logOnGroupBox");
			logOnGroupBox.Name = "logOnGroupBox";
			helpProvider.SetShowHelp(logOnGroupBox, (bool)resources.GetObject("logOnGroupBox.ShowHelp"));
			logOnGroupBox.TabStop = false;
			// 
			// saveCredentialsTableLayoutPanel
			// 
			resources.ApplyResources(saveCredentialsTableLayoutPanel, "saveCredentialsTableLayoutPanel");
			saveCredentialsTableLayoutPanel.Controls.Add(saveCredentialsNotificationIcon, 0, 0);
			saveCredentialsTableLayoutPanel.Controls.Add(allowSavingCredentialsCheckBox, 1, 0);
			saveCredentialsTableLayoutPanel.Name = "saveCredentialsTableLayoutPanel";
			helpProvider.SetShowHelp(saveCredentialsTableLayoutPanel, (bool)resources.GetObject("saveCredentialsTableLayoutPanel.ShowHelp"));
			// 
			// saveCredentialsNotificationIcon
			// 
			resources.ApplyResources(saveCredentialsNotificationIcon, "saveCredentialsNotificationIcon");
			saveCredentialsNotificationIcon.Cursor = Cursors.Default;
			saveCredentialsNotificationIcon.Name = "saveCredentialsNotificationIcon";
			helpProvider.SetShowHelp(saveCredentialsNotificationIcon, (bool)resources.GetObject("saveCredentialsNotificationIcon.ShowHelp"));
			saveCredentialsNotificationIcon.TabStop = false;
			// 
			// allowSavingCredentialsCheckBox
			// 
			resources.ApplyResources(allowSavingCredentialsCheckBox, "allowSavingCredentialsCheckBox");
			allowSavingCredentialsCheckBox.Name = "allowSavingCredentialsCheckBox";
			helpProvider.SetShowHelp(allowSavingCredentialsCheckBox, (bool)resources.GetObject("allowSavingCredentialsCheckBox.ShowHelp"));
			allowSavingCredentialsCheckBox.UseVisualStyleBackColor = true;
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(passwordTextBox, "passwordTextBox");
			passwordTextBox.Name = "passwordTextBox";
			helpProvider.SetShowHelp(passwordTextBox, (bool)resources.GetObject("passwordTextBox.ShowHelp"));
			passwordTextBox.UseSystemPasswordChar = true;
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(usernameTextBox, "usernameTextBox");
			usernameTextBox.Name = "usernameTextBox";
			helpProvider.SetShowHelp(usernameTextBox, (bool)resources.GetObject("usernameTextBox.ShowHelp"));
			// 
			// label3
			// 
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			helpProvider.SetShowHelp(label3, (bool)resources.GetObject("label3.ShowHelp"));
			// 
			// label4
			// 
			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";
			helpProvider.SetShowHelp(label4, (bool)resources.GetObject("label4.ShowHelp"));
			// 
			// dsnRadioButton
			// 
			resources.ApplyResources(dsnRadioButton, "dsnRadioButton");
			dsnRadioButton.Checked = true;
			dsnRadioButton.Name = "dsnRadioButton";
			helpProvider.SetShowHelp(dsnRadioButton, (bool)resources.GetObject("dsnRadioButton.ShowHelp"));
			dsnRadioButton.TabStop = true;
			dsnRadioButton.CheckedChanged += new EventHandler(dsnRadioButton_CheckedChanged);
			// 
			// fileDsnRadioButton
			// 
			resources.ApplyResources(fileDsnRadioButton, "fileDsnRadioButton");
			fileDsnRadioButton.Name = "fileDsnRadioButton";
			helpProvider.SetShowHelp(fileDsnRadioButton, (bool)resources.GetObject("fileDsnRadioButton.ShowHelp"));
			fileDsnRadioButton.CheckedChanged += new EventHandler(fileDsnRadioButton_CheckedChanged);
			// 
			// fileDsnTextBox
			// 
			resources.ApplyResources(fileDsnTextBox, "fileDsnTextBox");
			fileDsnTextBox.Name = "fileDsnTextBox";
			fileDsnTextBox.ReadOnly = true;
			helpProvider.SetShowHelp(fileDsnTextBox, (bool)resources.GetObject("fileDsnTextBox.ShowHelp"));
			// 
			// browseButton
			// 
			resources.ApplyResources(browseButton, "browseButton");
			browseButton.Name = "browseButton";
			helpProvider.SetShowHelp(browseButton, (bool)resources.GetObject("browseButton.ShowHelp"));
			browseButton.Click += new EventHandler(browseButton_Click);
			// 
			// toolTipWithProvider
			// 
			toolTipWithProvider.Control = null;
			// 
			// OdbcImportDialog
			// 
			AcceptButton = okbutton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(browseButton);
			Controls.Add(fileDsnTextBox);
			Controls.Add(fileDsnRadioButton);
			Controls.Add(dsnRadioButton);
			Controls.Add(logOnGroupBox);
			Controls.Add(refreshDsnButton);
			Controls.Add(dsnComboBox);
			Controls.Add(helpButton);
			Controls.Add(okbutton);
			Controls.Add(cancelButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "OdbcImportDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			logOnGroupBox.ResumeLayout(false);
			logOnGroupBox.PerformLayout();
			saveCredentialsTableLayoutPanel.ResumeLayout(false);
			saveCredentialsTableLayoutPanel.PerformLayout();
			((ISupportInitialize)saveCredentialsNotificationIcon).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion
	}
}
