/*
 * Prompts for a user name and password for a data adapter connection and checks them before
 * accepting. The constructor fills the connection and data source boxes from the model's options,
 * hiding the connection panel and growing the data source panel into its space when no name is
 * given. Connect runs the model's credential test on a thread pool task; while it runs,
 * isTestingCredentials disables the inputs and buttons through UpdateEnabled, and on success the
 * credentials are stored in the model and the dialog closes with OK. Closing the form cancels the
 * shared token, after which a pending result is ignored; Skip also closes with OK.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Access
{

	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class DataAdapterPasswordPromptDialog : Form
	{
		private readonly BasicCredentialsPromptModel model;
		/// <summary>
		/// One source for the dialog's lifetime: cancelled when closing goes ahead, disposed in
		/// Dispose.
		/// </summary>
		private readonly CancellationTokenSource cts = new CancellationTokenSource();

		/// <summary>
		/// True while a credential test runs; UpdateEnabled uses it to lock the inputs.
		/// </summary>
		private bool isTestingCredentials;

		private IContainer components;
		private Button connectButton;
		private Button skipButton;
		private Label headingLabel;
		private Label usernameLabel;
		private Label passwordLabel;
		private TextBox usernameBox;
		private TextBox passwordBox;
		private Label dataSourceLabel;
		private Label dataConnectionLabel;
		private Button cancelButton;
		private Button helpButton;
		private MultilineTextbox adapterPropertiesTextBox;
		private TextBox connectionTextBox;
		private Panel dataConnectionPanel;
		private DxpHelpProvider helpProvider;
		private Panel dataSourcePanel;

		public DataAdapterPasswordPromptDialog(BasicCredentialsPromptModel model)
			: this()
		{
			this.model = model;

			if (string.IsNullOrEmpty(model.Options.Name))
			{
				this.dataConnectionPanel.Visible = false;
				this.Text = Resources.DataAccessSourceLogin;
				// The panel takes the hidden panel's top and adds its height, so its bottom edge
				// stays where it was.
				this.dataSourcePanel.Top = this.dataConnectionPanel.Top;
				this.dataSourcePanel.Height += this.dataConnectionPanel.Height;
			}
			else
			{
				this.connectionTextBox.Text = model.Options.Name;
			}
			this.adapterPropertiesTextBox.Text = model.Options.FormattedDataSourceDisplayInfo;
			this.usernameBox.Text = string.Empty;
			this.passwordBox.Text = string.Empty;
			this.skipButton.Text = model.Options.SkipButtonText;
			// Places Connect left of Skip with the same gap as between Skip and Cancel; e.g. Skip
			// at 200 to 280, Cancel at 290 and Connect 75 wide gives 200 - 10 - 75 = 115.
			this.connectButton.Left = this.skipButton.Left - (this.cancelButton.Left - this.skipButton.Right) - this.connectButton.Width;
			this.UpdateEnabled();
		}

		private DataAdapterPasswordPromptDialog()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) components.Dispose();
				cts.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// The base runs first so a Closing handler that cancels the close also keeps the token
			// from being cancelled.
			base.OnClosing(e);
			if (!e.Cancel)
			{
				cts.Cancel();
			}
		}

		/// <summary>
		/// The test task is started before the flag is set and the controls are disabled.
		/// </summary>
		private async void OnConnectClicked(object sender, EventArgs e)
		{
			var task = TestDatabaseCredentials(usernameBox.Text, passwordBox.Text);
			isTestingCredentials = true;
			UpdateEnabled();
			DataAdapterError error;
			try
			{
				error = await task;
			}
			catch (Exception ex)
			{
				// Once the dialog is closing, any exception, including cancellation, is dropped
				// without touching the form.
				if (cts.IsCancellationRequested)
				{
					return;
				}
				isTestingCredentials = false;
				UpdateEnabled();
				MessageBox.Show(
					Localization.Format(Resources.DataAdapterLoginErrorMessage,
						ex.Message),
					Resources.DataAdapterLoginErrorCaption,
					MessageBoxButtons.OK, MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1,
					MessageBoxUtilities.GetMessageBoxOptions(this));
				return;
			}
			// A test that finishes after closing is discarded even when it succeeded.
			if (cts.IsCancellationRequested)
			{
				return;
			}
			// A null error means the credentials were accepted; setting DialogResult closes the
			// dialog, so the controls stay disabled.
			if (error == null)
			{
				model.SetValidCredentials(usernameBox.Text, passwordBox.Text);
				DialogResult = DialogResult.OK;
			}
			else
			{
				// Controls are re-enabled before the message box so the user can edit and retry.
				isTestingCredentials = false;
				UpdateEnabled();
				MessageBox.Show(
					Localization.Format(Resources.DataAdapterLoginErrorMessage,
						error.GetShortDisplayMessage()),
					Resources.DataAdapterLoginErrorCaption,
					MessageBoxButtons.OK, MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1,
					MessageBoxUtilities.GetMessageBoxOptions(this));
			}
		}

		private Task<DataAdapterError> TestDatabaseCredentials(string username, string password)
		{
			// The token is passed both to the test and to Task.Run; if it is already cancelled,
			// the delegate never starts and the task ends cancelled.
			var ct = this.cts.Token;
			return Task.Run(() => this.model.TestCredentials(username, password, ct), ct);
		}

		private void OnHelpClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		private void UpdateEnabled()
		{
			// Connect needs a non-empty user name but allows an empty password; Skip is enabled
			// only when the options allow it.
			this.connectButton.Enabled = !string.IsNullOrEmpty(this.usernameBox.Text) && !this.isTestingCredentials;
			this.skipButton.Enabled = this.model.Options.AllowSkip && !this.isTestingCredentials;

			this.usernameLabel.Enabled = !this.isTestingCredentials;
			this.usernameBox.Enabled = !this.isTestingCredentials;
			this.passwordLabel.Enabled = !this.isTestingCredentials;
			this.passwordBox.Enabled = !this.isTestingCredentials;
		}

		private void UsernameBoxTextChanged(object sender, EventArgs e)
		{
			this.UpdateEnabled();
		}

		private void PasswordBoxTextChanged(object sender, EventArgs e)
		{
			this.UpdateEnabled();
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataAdapterPasswordPromptDialog));
			this.connectButton = new System.Windows.Forms.Button();
			this.skipButton = new System.Windows.Forms.Button();
			this.headingLabel = new System.Windows.Forms.Label();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.usernameBox = new System.Windows.Forms.TextBox();
			this.passwordBox = new System.Windows.Forms.TextBox();
			this.dataSourceLabel = new System.Windows.Forms.Label();
			this.dataConnectionLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.adapterPropertiesTextBox = new MultilineTextbox();
			this.connectionTextBox = new System.Windows.Forms.TextBox();
			this.dataConnectionPanel = new System.Windows.Forms.Panel();
			this.helpProvider = new DxpHelpProvider();
			this.dataSourcePanel = new System.Windows.Forms.Panel();
			this.dataConnectionPanel.SuspendLayout();
			this.dataSourcePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// connectButton
			// 
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.helpProvider.SetShowHelp(this.connectButton, ((bool)(resources.GetObject("connectButton.ShowHelp"))));
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.OnConnectClicked);
			// 
			// skipButton
			// 
			resources.ApplyResources(this.skipButton, "skipButton");
			this.skipButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.skipButton.Name = "skipButton";
			this.helpProvider.SetShowHelp(this.skipButton, ((bool)(resources.GetObject("skipButton.ShowHelp"))));
			this.skipButton.UseVisualStyleBackColor = true;
			// 
			// headingLabel
			// 
			resources.ApplyResources(this.headingLabel, "headingLabel");
			this.headingLabel.Name = "headingLabel";
			this.helpProvider.SetShowHelp(this.headingLabel, ((bool)(resources.GetObject("headingLabel.ShowHelp"))));
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			this.helpProvider.SetShowHelp(this.usernameLabel, ((bool)(resources.GetObject("usernameLabel.ShowHelp"))));
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			this.helpProvider.SetShowHelp(this.passwordLabel, ((bool)(resources.GetObject("passwordLabel.ShowHelp"))));
			// 
			// usernameBox
			// 
			resources.ApplyResources(this.usernameBox, "usernameBox");
			this.usernameBox.Name = "usernameBox";
			this.helpProvider.SetShowHelp(this.usernameBox, ((bool)(resources.GetObject("usernameBox.ShowHelp"))));
			this.usernameBox.TextChanged += new System.EventHandler(this.UsernameBoxTextChanged);
			// 
			// passwordBox
			// 
			resources.ApplyResources(this.passwordBox, "passwordBox");
			this.passwordBox.Name = "passwordBox";
			this.helpProvider.SetShowHelp(this.passwordBox, ((bool)(resources.GetObject("passwordBox.ShowHelp"))));
			this.passwordBox.UseSystemPasswordChar = true;
			this.passwordBox.TextChanged += new System.EventHandler(this.PasswordBoxTextChanged);
			// 
			// dataSourceLabel
			// 
			resources.ApplyResources(this.dataSourceLabel, "dataSourceLabel");
			this.dataSourceLabel.Name = "dataSourceLabel";
			this.helpProvider.SetShowHelp(this.dataSourceLabel, ((bool)(resources.GetObject("dataSourceLabel.ShowHelp"))));
			// 
			// dataConnectionLabel
			// 
			resources.ApplyResources(this.dataConnectionLabel, "dataConnectionLabel");
			this.dataConnectionLabel.Name = "dataConnectionLabel";
			this.helpProvider.SetShowHelp(this.dataConnectionLabel, ((bool)(resources.GetObject("dataConnectionLabel.ShowHelp"))));
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.OnHelpClick);
			// 
			// adapterPropertiesTextBox
			// 
			this.adapterPropertiesTextBox.AcceptsReturn = true;
			resources.ApplyResources(this.adapterPropertiesTextBox, "adapterPropertiesTextBox");
			this.adapterPropertiesTextBox.Name = "adapterPropertiesTextBox";
			this.adapterPropertiesTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.adapterPropertiesTextBox, ((bool)(resources.GetObject("adapterPropertiesTextBox.ShowHelp"))));
			this.adapterPropertiesTextBox.TabStop = false;
			// 
			// connectionTextBox
			// 
			resources.ApplyResources(this.connectionTextBox, "connectionTextBox");
			this.connectionTextBox.Name = "connectionTextBox";
			this.connectionTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.connectionTextBox, ((bool)(resources.GetObject("connectionTextBox.ShowHelp"))));
			this.connectionTextBox.TabStop = false;
			// 
			// dataConnectionPanel
			// 
			resources.ApplyResources(this.dataConnectionPanel, "dataConnectionPanel");
			this.dataConnectionPanel.Controls.Add(this.dataConnectionLabel);
			this.dataConnectionPanel.Controls.Add(this.connectionTextBox);
			this.dataConnectionPanel.Name = "dataConnectionPanel";
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// dataSourcePanel
			// 
			resources.ApplyResources(this.dataSourcePanel, "dataSourcePanel");
			this.dataSourcePanel.Controls.Add(this.dataSourceLabel);
			this.dataSourcePanel.Controls.Add(this.adapterPropertiesTextBox);
			this.dataSourcePanel.Name = "dataSourcePanel";
			// 
			// DataAdapterPasswordPromptDialog
			// 
			this.AcceptButton = this.connectButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.dataSourcePanel);
			this.Controls.Add(this.dataConnectionPanel);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.passwordBox);
			this.Controls.Add(this.usernameBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.usernameLabel);
			this.Controls.Add(this.headingLabel);
			this.Controls.Add(this.skipButton);
			this.Controls.Add(this.connectButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DataAdapterPasswordPromptDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.dataConnectionPanel.ResumeLayout(false);
			this.dataConnectionPanel.PerformLayout();
			this.dataSourcePanel.ResumeLayout(false);
			this.dataSourcePanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
