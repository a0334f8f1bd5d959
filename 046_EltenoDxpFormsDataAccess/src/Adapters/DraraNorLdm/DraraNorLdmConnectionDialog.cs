/*
 * The public constructor first runs the private one, which builds the controls and fills the
 * authentication list. It then loads the recent-server list and the builder's current values into
 * those controls. UpdateControls runs again after every edit that affects it, so the login fields
 * and OK always match the current choices. OnOk copies the controls back into the builder and
 * credential settings, and records and saves the server only when a preference manager supplied
 * the recent list.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.DraraNorLdm;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Access.Adapters.DraraNorLdm
{
	/// <summary>
	/// The dialog that sets up a connection to a DraraNor LDM server: the server, how to log in,
	/// TLS and compression, and which tables are offered. OK writes the choices into the view
	/// model's builder and credential settings and remembers the server as most recently used.
	/// </summary>
	internal sealed class DraraNorLdmConnectionDialog : Form
	{
		private readonly DraraNorLdmAdapterViewModel model;
		private readonly MostRecentDraraNorLdmServers mruPreference;

		private Label serverLabel;
		private ComboBox serverComboBox;
		private Label authenticationLabel;
		private ComboBox authenticationComboBox;
		private Label usernameLabel;
		private TextBox usernameTextBox;
		private Label passwordLabel;
		private TextBox passwordTextBox;
		private CheckBox tlsCheckBox;
		private CheckBox compressionCheckBox;
		private CheckBox includeSysTablesCheckBox;
		private CheckBox showAlertingLinkCheckBox;
		private Button okButton;
		private Button cancelButton;

		public DraraNorLdmConnectionDialog(DraraNorLdmAdapterViewModel model)
			: this()
		{
			this.model = model;
			// If the PreferenceManager service or the preference is missing, mruPreference stays
			// null; every later use checks for that, so the dialog works without a recent list.
			this.mruPreference = model.ExecutionContext.GetService<PreferenceManager>()?.GetPreference<MostRecentDraraNorLdmServers>();
			if (this.mruPreference != null)
			{
				// AddRange takes object[], hence the Cast<object>.
				this.serverComboBox.Items.AddRange(this.mruPreference.MostRecentServers.Cast<object>().ToArray());
			}

			DraraNorLdmAdapterBuilder builder = model.Builder;
			this.serverComboBox.Text = builder.Server;
			this.authenticationComboBox.SelectedItem = builder.AuthenticationMethod;
			this.tlsCheckBox.Checked = builder.TlsMode == DraraNorLdmTlsMode.Enable;
			this.compressionCheckBox.Checked = builder.UseCompression;
			this.includeSysTablesCheckBox.Checked = builder.IncludeSysTables;
			this.showAlertingLinkCheckBox.Checked = builder.ShowAlertingLink;
			// Only credentials already marked as database credentials are copied in; otherwise
			// both boxes start empty.
			if (model.CredentialSettings.UseDatabaseCredentials)
			{
				this.usernameTextBox.Text = model.CredentialSettings.UserId ?? string.Empty;
				this.passwordTextBox.Text = model.CredentialSettings.Password ?? string.Empty;
			}

			// Runs after every value is loaded, so the enabled states reflect them; for example a
			// loaded UsernamePassword method with no user name leaves OK disabled.
			this.UpdateControls();
		}

		private DraraNorLdmConnectionDialog()
		{
			this.InitializeComponent();
			foreach (DataAdapterAuthenticationMethod method in new DraraNorLdmAuthenticationMethods())
			{
				this.authenticationComboBox.Items.Add(method);
			}
			// Without this handler the list would show each method's ToString instead of its
			// DisplayName.
			this.authenticationComboBox.Format += (sender, e) => e.Value = ((DataAdapterAuthenticationMethod)e.ListItem).DisplayName;
		}

		/// <summary>
		/// With nothing selected this yields NoAuthentication, so callers never receive null.
		/// </summary>
		private DataAdapterAuthenticationMethod SelectedAuthenticationMethod =>
			(DataAdapterAuthenticationMethod)this.authenticationComboBox.SelectedItem ?? DraraNorLdmAuthenticationMethods.NoAuthentication;

		private bool UsesUsernamePassword => this.SelectedAuthenticationMethod == DraraNorLdmAuthenticationMethods.UsernamePassword;

		/// <summary>
		/// Picking a recent server brings back the settings it was used with.
		/// </summary>
		private void OnServerSelected(object sender, EventArgs e)
		{
			// Only a server picked from the list restores settings; typed text gives null here and
			// goes through TextChanged instead.
			var recent = this.mruPreference?.GetMostRecentServer(this.serverComboBox.SelectedItem as string);
			if (recent != null)
			{
				this.authenticationComboBox.SelectedItem = new DraraNorLdmAuthenticationMethods().Get(recent.AuthenticationType) ?? DraraNorLdmAuthenticationMethods.NoAuthentication;
				this.tlsCheckBox.Checked = recent.UseTls;
				this.compressionCheckBox.Checked = recent.UseCompression;
			}
			this.UpdateControls();
		}

		/// <summary>
		/// The login fields are on only for user name and password login; OK needs a server, and
		/// a user name when that login is chosen.
		/// </summary>
		private void UpdateControls()
		{
			bool usesUsernamePassword = this.UsesUsernamePassword;
			this.usernameTextBox.Enabled = usesUsernamePassword;
			this.passwordTextBox.Enabled = usesUsernamePassword;
			// Example: a server of "  " trims to empty and disables OK; with UsernamePassword an
			// empty user name also disables it, but an empty password does not.
			this.okButton.Enabled = this.serverComboBox.Text.Trim().Length > 0 && (!usesUsernamePassword || this.usernameTextBox.Text.Length > 0);
		}

		private void OnOk(object sender, EventArgs e)
		{
			DraraNorLdmAdapterBuilder builder = this.model.Builder;
			// Trimmed the same way as the check in UpdateControls.
			builder.Server = this.serverComboBox.Text.Trim();
			builder.AuthenticationMethod = this.SelectedAuthenticationMethod;
			builder.TlsMode = this.tlsCheckBox.Checked ? DraraNorLdmTlsMode.Enable : DraraNorLdmTlsMode.Disable;
			builder.UseCompression = this.compressionCheckBox.Checked;
			builder.IncludeSysTables = this.includeSysTablesCheckBox.Checked;
			builder.ShowAlertingLink = this.showAlertingLinkCheckBox.Checked;

			if (this.UsesUsernamePassword)
			{
				this.model.CredentialSettings.UseDatabaseCredentials = true;
				this.model.CredentialSettings.UserId = this.usernameTextBox.Text;
				this.model.CredentialSettings.Password = this.passwordTextBox.Text;
			}
			else
			{
				// Only the flag is cleared; any UserId and Password stored earlier stay in
				// CredentialSettings.
				this.model.CredentialSettings.UseDatabaseCredentials = false;
			}

			if (this.mruPreference != null)
			{
				// Called after the builder was updated, so the recorded entry reflects the choices
				// just made.
				this.mruPreference.AddUsed(builder);
				this.mruPreference.Save();
			}
			// The OK button has no DialogResult of its own, so only this assignment closes the
			// dialog.
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.serverLabel = new Label { Text = "&Server:", Location = new System.Drawing.Point(12, 15), AutoSize = true };
			this.serverComboBox = new ComboBox { Location = new System.Drawing.Point(140, 12), Width = 260, Name = "serverComboBox" };
			this.authenticationLabel = new Label { Text = "&Authentication method:", Location = new System.Drawing.Point(12, 45), AutoSize = true };
			this.authenticationComboBox = new ComboBox { Location = new System.Drawing.Point(140, 42), Width = 260, DropDownStyle = ComboBoxStyle.DropDownList, Name = "authenticationComboBox" };
			this.usernameLabel = new Label { Text = "&Username:", Location = new System.Drawing.Point(12, 75), AutoSize = true };
			this.usernameTextBox = new TextBox { Location = new System.Drawing.Point(140, 72), Width = 260, Name = "usernameTextBox" };
			this.passwordLabel = new Label { Text = "&Password:", Location = new System.Drawing.Point(12, 105), AutoSize = true };
			this.passwordTextBox = new TextBox { Location = new System.Drawing.Point(140, 102), Width = 260, UseSystemPasswordChar = true, Name = "passwordTextBox" };
			this.tlsCheckBox = new CheckBox { Text = "Use &TLS", Location = new System.Drawing.Point(140, 132), AutoSize = true, Name = "tlsCheckBox" };
			this.compressionCheckBox = new CheckBox { Text = "Use &compression", Location = new System.Drawing.Point(140, 157), AutoSize = true, Name = "compressionCheckBox" };
			this.includeSysTablesCheckBox = new CheckBox { Text = "Include s&ystem tables", Location = new System.Drawing.Point(140, 182), AutoSize = true, Name = "includeSysTablesCheckBox" };
			this.showAlertingLinkCheckBox = new CheckBox { Text = "Show a&lerting link", Location = new System.Drawing.Point(140, 207), AutoSize = true, Name = "showAlertingLinkCheckBox" };
			this.okButton = new Button { Text = "OK", Location = new System.Drawing.Point(244, 245), Name = "okButton" };
			this.cancelButton = new Button { Text = "Cancel", Location = new System.Drawing.Point(325, 245), DialogResult = DialogResult.Cancel, Name = "cancelButton" };

			this.serverComboBox.SelectedIndexChanged += this.OnServerSelected;
			this.serverComboBox.TextChanged += (sender, e) => this.UpdateControls();
			this.authenticationComboBox.SelectedIndexChanged += (sender, e) => this.UpdateControls();
			this.usernameTextBox.TextChanged += (sender, e) => this.UpdateControls();
			this.okButton.Click += this.OnOk;

			this.SuspendLayout();
			this.Controls.AddRange(new Control[]
			{
				this.serverLabel, this.serverComboBox, this.authenticationLabel, this.authenticationComboBox,
				this.usernameLabel, this.usernameTextBox, this.passwordLabel, this.passwordTextBox,
				this.tlsCheckBox, this.compressionCheckBox, this.includeSysTablesCheckBox, this.showAlertingLinkCheckBox,
				this.okButton, this.cancelButton
			});
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(414, 282);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "DraraNorLdmConnectionDialog";
			this.Text = "DraraNor LDM Connection";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
