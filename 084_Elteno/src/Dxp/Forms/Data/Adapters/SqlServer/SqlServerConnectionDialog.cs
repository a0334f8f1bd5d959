/*
 * A modal dialog that edits a SQL Server connection held by a SqlServerAdapterViewModel. The
 * constructor fills the controls from the model's Builder, its credentials and the
 * most-recent-servers preference. Every edit then clears databasesUpToDate and calls
 * EnableOrDisableControls, so OK stays disabled until Connect (or the automatic attempt on Load)
 * lists the server's databases through the async task manager. OK validates the timeouts, writes
 * the controls back with SaveUIToModel and records the server in the preference. The
 * updatingProgrammatically flag stops some change handlers from reacting to values the code sets
 * itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.SqlServer;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.SqlServer.Properties;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.SqlServer
{
	internal partial class SqlServerConnectionDialog : Form
	{
		#region Constants

		/// <summary>
		/// Used when the recent-servers preference has no stored trust or encrypt choice for the
		/// typed server name.
		/// </summary>
		private const bool DefaultTrustServer = false;
		private const bool DefaultEncrypt = true;

		#endregion

		#region Fields

		/// <summary>
		/// The caller's view model; SaveUIToModel writes into its Builder and CredentialSettings
		/// only when OK is accepted.
		/// </summary>
		private readonly SqlServerAdapterViewModel model;
		/// <summary>
		/// Supplies the server list, per-server authentication, encryption, trust and last
		/// database, and is updated and saved in OnOk.
		/// </summary>
		private readonly MostRecentSqlServers mruPreference;
		/// <summary>
		/// Hold the username and password typed in a password mode, so they can be restored after
		/// switching away to a mode that overwrites the text boxes.
		/// </summary>
		private string cachedUserName;
		private string cachedPassword;
		/// <summary>
		/// DisplayName of the authentication mode last chosen by the user; OnAuthenticationChanged
		/// compares it with a resource string to decide whether to cache the credentials.
		/// </summary>
		private string savedAuthenticationType;
		/// <summary>
		/// Trust-server value to restore when encryption is turned back on, because turning
		/// encryption off forces the trust box off.
		/// </summary>
		private bool cachedTrustServer;
		/// <summary>
		/// True only after a database list was loaded with the current inputs; it gates the OK
		/// button, the database list and which button Enter triggers.
		/// </summary>
		private bool databasesUpToDate;
		/// <summary>
		/// Checked by OnAuthenticationChanged and OnDatabaseChanged so that programmatic changes
		/// are not treated as user edits.
		/// </summary>
		private bool updatingProgrammatically;

		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button helpButton;
		private DxpHelpProvider helpProvider;
		private AsynchronousTaskManager asyncTaskManager;
		private TabControl tabControl;
		private TabPage generalTabPage;
		private Label defaultDatabaseLabel;
		private RadioButton masterDatabaseRadioButton;
		private RadioButton customDatabaseRadioButton;
		private TextBox primaryDatabaseTextBox;
		private CheckBox trustServerCheckBox;
		private CheckBox encryptCheckBox;
		private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private TextBox usernameTextBox;
		private Label passwordLabel;
		private Label usernameLabel;
		private TextBox passwordTextBox;
		private Button connectButton;
		private ComboBox authenticationComboBox;
		private ComboBox serverNameComboBox;
		private Label authenticationLabel;
		private Label serverNameLabel;
		private TabPage advancedTabPage;
		private TextBox commandTimeoutTextBox;
		private Label commandTimeoutLabel;
		private TextBox connectionTimeoutTextBox;
		private Label connectionTimeoutLabel;
		private ErrorProvider validateErrorProvider;
		private Label databaseLabel;
		private ComboBox databasesComboBox;

		#endregion

		#region Constructors

		/// <summary>
		/// Delegates to the private constructor first, so the authentication items exist before
		/// ApplyModelToUI selects one by value.
		/// </summary>
		public SqlServerConnectionDialog(SqlServerAdapterViewModel model)
			: this()
		{
			this.model = model;
			PreferenceManager preferenceManager = model.ExecutionContext.GetService<PreferenceManager>();
			this.mruPreference = preferenceManager.GetPreference<MostRecentSqlServers>();
			this.ApplyModelToUI();
			this.EnableOrDisableControls();
		}

		private SqlServerConnectionDialog()
		{
			this.InitializeComponent();

			// Adds the four authentication methods in a fixed order; ApplyModelToUI picks index 0,
			// WindowsAuthentication, when there is nothing else to show.
			this.asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
			this.authenticationComboBox.DisplayMember = "DisplayName";
			this.authenticationComboBox.Items.Add(SqlServerAuthenticationMethods.WindowsAuthentication);
			this.authenticationComboBox.Items.Add(SqlServerAuthenticationMethods.UsernameAndPassword);
			this.authenticationComboBox.Items.Add(SqlServerAuthenticationMethods.ActiveDirectoryIntegratedAuthentication);
			this.authenticationComboBox.Items.Add(SqlServerAuthenticationMethods.ActiveDirectoryPasswordAuthentication);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Reads the selected authentication method, which is null when nothing is selected, so
		/// comparisons against any method are then false. Setting it raises the flag so
		/// OnAuthenticationChanged does not overwrite the username and password fields.
		/// </summary>
		private DataAdapterAuthenticationMethod AuthMode
		{
			get { return (DataAdapterAuthenticationMethod)this.authenticationComboBox.SelectedItem; }
			set
			{
				this.updatingProgrammatically = true;
				this.authenticationComboBox.SelectedItem = value;
				this.updatingProgrammatically = false;
			}
		}

		#endregion

		#region MPM Helpers

		/// <summary>
		/// Accepts an empty input, meaning no timeout, or a whole number of zero or more. For
		/// example "" and "30" pass, while "-1", "abc" and values beyond Int32 range fail.
		/// </summary>
		private static bool IsValidTimeoutInput(string timeoutInput)
		{
			int number;
			var isTimeoutValid = Int32.TryParse(timeoutInput, out number) && number >= 0; //Value is a valid number and greater than or equal to 0
			var isTimeoutNullOrEmpty = String.IsNullOrEmpty(timeoutInput);
			return isTimeoutNullOrEmpty || isTimeoutValid;
		}

		#endregion

		#region Model to UI

		/// <summary>
		/// Starts the server list with the recent servers. When the model already names a server,
		/// every control is set from the model. Otherwise the first recent server is selected, or
		/// Windows authentication when there are none.
		/// </summary>
		private void ApplyModelToUI()
		{
			// show recently used servers first
			this.serverNameComboBox.Items.AddRange(this.mruPreference.MostRecentServers.ToArray());

			if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
			{
				this.updatingProgrammatically = true;
				// Setting the text runs OnServerNameComboBoxChanged, which applies recent-server
				// settings; the assignments that follow run later and overwrite them with the
				// model's own values.
				this.serverNameComboBox.Text = this.model.Builder.DataSource;

				if (this.model.Builder.UseDefaultDatabase == false)
				{
					this.customDatabaseRadioButton.Checked = true;
					this.primaryDatabaseTextBox.Text = this.model.Builder.Database;
				}

				this.AuthMode = this.model.Builder.AuthenticationMethod;
				if (this.model.Builder.AuthenticationMethod == SqlServerAuthenticationMethods.WindowsAuthentication)
				{
					// Windows authentication shows the current Windows account and ten asterisks
					// as a placeholder instead of stored credentials.
					this.usernameTextBox.Text = Localization.FormatInvariant(Environment.UserDomainName + "\\" + Environment.UserName);
					this.passwordTextBox.Text = new string('*', 10);
				}
				else
				{
					this.usernameTextBox.Text = this.model.CredentialSettings.UserId ?? string.Empty;
					this.passwordTextBox.Text = this.model.CredentialSettings.Password ?? string.Empty;
				}

				this.encryptCheckBox.Checked = this.model.Builder.Encrypt;
				this.trustServerCheckBox.Checked = this.model.Builder.TrustServer;

				this.connectionTimeoutTextBox.Text = this.model.Builder.ConnectionTimeout != null ? this.model.Builder.ConnectionTimeout.ToString() : string.Empty;
				this.commandTimeoutTextBox.Text = this.model.Builder.CommandTimeout != null ? this.model.Builder.CommandTimeout.ToString() : string.Empty;

				this.updatingProgrammatically = false;
			}
			else
			{
				if (this.serverNameComboBox.Items.Count > 0)
				{
					// Selecting the first entry raises TextChanged, so OnServerNameComboBoxChanged
					// fills authentication and encryption from that server's preference.
					this.serverNameComboBox.SelectedIndex = 0;
				}
				else
				{
					this.authenticationComboBox.SelectedIndex = 0;
				}
			}
		}

		#endregion

		#region UI helpers

		/// <summary>
		/// Switches to the second tab, where both timeout boxes are placed, then focuses the
		/// control and shows the invalid-timeout message beside it. The negative padding draws the
		/// icon over the control's edge.
		/// </summary>
		private void SetErrorProvider(Control control)
		{
			this.tabControl.SelectedIndex = 1;
			control.Focus();
			this.validateErrorProvider.SetIconPadding(control, -17);
			this.validateErrorProvider.SetError(control, Resources.InvalidTimeoutInput);
		}

		/// <summary>
		/// Recomputes every control's enabled state from the current inputs and the task manager's
		/// busy flag. For example, server "srv" with UsernameAndPassword and an empty username
		/// disables Connect. Until a database list is loaded, Enter triggers Connect instead of OK.
		/// </summary>
		private void EnableOrDisableControls()
		{
			var busy = this.asyncTaskManager.IsRunning;
			var haveUserNameAndPassword = this.AuthMode == SqlServerAuthenticationMethods.UsernameAndPassword ||
										this.AuthMode == SqlServerAuthenticationMethods.ActiveDirectoryPasswordAuthentication;

			this.serverNameComboBox.Enabled = !busy;
			this.masterDatabaseRadioButton.Enabled = !busy;
			this.customDatabaseRadioButton.Enabled = !busy;
			this.primaryDatabaseTextBox.Enabled = !busy && this.customDatabaseRadioButton.Checked;
			this.authenticationComboBox.Enabled = !busy;
			this.passwordTextBox.Enabled = this.usernameTextBox.Enabled = !busy && haveUserNameAndPassword;
			this.encryptCheckBox.Enabled = !busy;
			// Trust-server only applies while encryption is on; EncryptCheckedChanged also clears
			// it when encryption is turned off.
			this.trustServerCheckBox.Enabled = !busy && this.encryptCheckBox.Checked;
			this.connectionTimeoutTextBox.Enabled = !busy;
			this.commandTimeoutTextBox.Enabled = !busy;

			this.connectButton.Enabled = !busy && !string.IsNullOrEmpty(this.serverNameComboBox.Text) &&
										 (!haveUserNameAndPassword || !string.IsNullOrEmpty(this.usernameTextBox.Text)) &&
										 ((this.customDatabaseRadioButton.Checked && !string.IsNullOrEmpty(this.primaryDatabaseTextBox.Text)) ||
										  this.masterDatabaseRadioButton.Checked);

			this.databasesComboBox.Enabled = !busy && this.databasesUpToDate && this.masterDatabaseRadioButton.Checked;
			this.okButton.Enabled = !busy && this.databasesUpToDate && !string.IsNullOrEmpty(this.databasesComboBox.Text);

			this.helpButton.Enabled = !busy;
			this.AcceptButton = this.databasesUpToDate ? (IButtonControl)this.okButton : this.connectButton;
		}

		/// <summary>
		/// Collects the current control values and passes them to
		/// SqlServerAdapter.BuildConnectionString. A timeout text that does not parse becomes null,
		/// so "" yields no timeout. ConnectAndRefreshDatabaseList treats a non-null result as a
		/// failed connection.
		/// </summary>
		private DataAdapterMethodError BuildConnectionStringFromUI(out string connectionString)
		{
			var executionContext = this.model.ExecutionContext;
			var authMode = this.AuthMode;
			var defaultDb = this.primaryDatabaseTextBox.Text;
			var dataSource = this.serverNameComboBox.Text;
			var userName = this.usernameTextBox.Text;
			var password = this.passwordTextBox.Text;
			var encrypt = this.encryptCheckBox.Checked;
			var trustServer = this.trustServerCheckBox.Checked;
			var useDefaultDatabase = this.masterDatabaseRadioButton.Checked;
			int timeout;
			var connecttimeout = (int.TryParse(this.connectionTimeoutTextBox.Text, out timeout)) ? (int?) timeout : null;

			int commandtimeoutintervalue;
			var commandtimeout = (int.TryParse(this.commandTimeoutTextBox.Text, out commandtimeoutintervalue)) ? (int?)commandtimeoutintervalue : null;

			return SqlServerAdapter.BuildConnectionString(executionContext, authMode, defaultDb, dataSource, userName,
																		password, encrypt, trustServer, useDefaultDatabase, connecttimeout, commandtimeout, out connectionString);
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Connects automatically when the model names a server and either the authentication mode
		/// needs no username or a stored username exists.
		/// </summary>
		private void SqlServerConnectionDialogLoad(object sender, EventArgs e)
		{
			// Try to connect automatically in case we already have something filled in
			if (String.IsNullOrEmpty(this.model.Builder.DataSource) == false)
			{
				if (this.model.Builder.AuthenticationMethod != SqlServerAuthenticationMethods.UsernameAndPassword
						&& this.model.Builder.AuthenticationMethod != SqlServerAuthenticationMethods.ActiveDirectoryPasswordAuthentication
						|| String.IsNullOrEmpty(this.model.CredentialSettings.UserId) == false)
				{
					this.ConnectAndRefreshDatabaseList();
				}
			}
		}

		/// <summary>
		/// Runs on every keystroke or selection in the server box. A recent-server match restores
		/// its authentication mode and clears the cached credentials. Encryption and trust fall
		/// back to the defaults when the preference has none. The database list is always cleared.
		/// </summary>
		private void OnServerNameComboBoxChanged(object sender, EventArgs e)
		{
			var recentServer = this.mruPreference.GetMostRecentServer(this.serverNameComboBox.Text);
			if (recentServer != null)
			{
				this.AuthMode = recentServer.GetAuthenticationMode();
				this.cachedUserName = null;
				this.cachedPassword = null;
				if (this.AuthMode == SqlServerAuthenticationMethods.WindowsAuthentication)
				{
					this.usernameTextBox.Text = Localization.FormatInvariant(Environment.UserDomainName + "\\" + Environment.UserName);
					this.passwordTextBox.Text = new string('*', 10);
				}
				else
				{
					this.usernameTextBox.Text = string.Empty;
					this.passwordTextBox.Text = string.Empty;
				}
			}

			var recentEncrypt = this.mruPreference.UseEncryptionOnServer(this.serverNameComboBox.Text);
			var recentTrustCertificate = this.mruPreference.TrustCertificateOnServer(this.serverNameComboBox.Text);
			// Encryption is set before trust because changing it runs EncryptCheckedChanged, which
			// rewrites the trust box; the following line then sets trust explicitly.
			this.encryptCheckBox.Checked = recentEncrypt ?? DefaultEncrypt;
			this.trustServerCheckBox.Checked = recentTrustCertificate ?? DefaultTrustServer;
			this.cachedTrustServer = DefaultTrustServer;

			this.updatingProgrammatically = true;
			this.databasesComboBox.Items.Clear();
			this.databasesUpToDate = false;
			this.updatingProgrammatically = false;
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Adjusts the username and password fields when the user picks another method. Leaving the
		/// mode whose display name matches the resource string caches the typed credentials. The
		/// two password modes restore them, and the two other modes overwrite the fields.
		/// </summary>
		private void OnAuthenticationChanged(object sender, EventArgs e)
		{
			if (this.updatingProgrammatically)
			{
				return;
			}

			if (this.AuthMode == SqlServerAuthenticationMethods.WindowsAuthentication)
			{
				if (Resources.SqlServerAuthentication.Equals(this.savedAuthenticationType, StringComparison.Ordinal))
				{
					this.cachedUserName = this.usernameTextBox.Text;
					this.cachedPassword = this.passwordTextBox.Text;
				}

				this.usernameTextBox.Text = Localization.FormatInvariant(Environment.UserDomainName + "\\" + Environment.UserName);
				this.passwordTextBox.Text = new string('*', 10);
			}
			else if (this.AuthMode == SqlServerAuthenticationMethods.ActiveDirectoryIntegratedAuthentication)
			{
				if (Resources.SqlServerAuthentication.Equals(this.savedAuthenticationType, StringComparison.Ordinal))
				{
					this.cachedUserName = this.usernameTextBox.Text;
					this.cachedPassword = this.passwordTextBox.Text;
				}

				this.usernameTextBox.Text = string.Empty;
				this.passwordTextBox.Text = string.Empty;
			}
			else if (this.AuthMode == SqlServerAuthenticationMethods.ActiveDirectoryPasswordAuthentication)
			{
				this.usernameTextBox.Text = this.cachedUserName ?? string.Empty;
				this.passwordTextBox.Text = this.cachedPassword ?? string.Empty;
			}
			else
			{
				this.usernameTextBox.Text = this.cachedUserName ?? string.Empty;
				this.passwordTextBox.Text = this.cachedPassword ?? string.Empty;
			}

			this.savedAuthenticationType = this.AuthMode.DisplayName;
			this.databasesUpToDate = false;
			this.EnableOrDisableControls();
		}

		private void UsernameTextBoxTextChanged(object sender, EventArgs e)
		{
			this.databasesUpToDate = false;
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// A timeout error keeps the dialog open and leaves the database list unchanged.
		/// </summary>
		private void OnConnectClicked(object sender, EventArgs e)
		{
			if (this.HasValidInputs() == false)
			{
				this.DialogResult = DialogResult.None;
				return;
			}

			this.ConnectAndRefreshDatabaseList();
		}

		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			if (this.updatingProgrammatically)
			{
				return;
			}

			this.EnableOrDisableControls();
		}

		/// <summary>
		/// The OK button's DialogResult closes the dialog unless validation sets it to None. The
		/// preference is recorded from the Builder after SaveUIToModel, so it stores the values
		/// that were just accepted.
		/// </summary>
		private void OnOk(object sender, EventArgs e)
		{
			if (this.HasValidInputs() == false)
			{
				this.DialogResult = DialogResult.None;
				return;
			}

			this.SaveUIToModel();
			this.mruPreference.AddUsed(this.model.Builder.DataSource, this.model.Builder.AuthenticationMethod, this.model.Builder.Database, this.model.Builder.Encrypt, this.model.Builder.TrustServer);
			this.mruPreference.Save();
		}

		/// <summary>
		/// While a connection attempt runs, Cancel keeps the dialog open and cancels the task;
		/// otherwise the button's DialogResult closes it.
		/// </summary>
		private void OnCancel(object sender, EventArgs e)
		{
			if (this.asyncTaskManager.IsRunning)
			{
				this.DialogResult = DialogResult.None;
				this.asyncTaskManager.Cancel();
			}
		}

		private void OnHelp(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Unchecking encryption remembers the trust value and clears the box; checking it again
		/// restores that value. For example, trust on, encrypt off, then on leaves trust on again.
		/// </summary>
		private void EncryptCheckedChanged(object sender, EventArgs e)
		{
			if (this.encryptCheckBox.Checked)
			{
				this.trustServerCheckBox.Checked = this.cachedTrustServer;
			}
			else
			{
				this.cachedTrustServer = this.trustServerCheckBox.Checked;
				this.trustServerCheckBox.Checked = false;
			}

			this.databasesUpToDate = false;
			this.EnableOrDisableControls();
		}

		private void TrustServerCheckBoxChanged(object sender, EventArgs e)
		{
			this.databasesUpToDate = false;
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Both radio handlers run on a switch, one for each button. Clearing the text raises
		/// PrimaryDatabaseTextBoxTextChanged, which re-evaluates the controls.
		/// </summary>
		private void MasterDatabaseRadioButtonChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
			this.primaryDatabaseTextBox.Text = string.Empty;
		}

		private void CustomDatabaseRadioButtonChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
			this.primaryDatabaseTextBox.Text = string.Empty;
		}

		private void PrimaryDatabaseTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Checks both timeout boxes and clears old errors first. When both are invalid, both get
		/// an error icon and the command timeout box ends up focused.
		/// </summary>
		private bool HasValidInputs()
		{
			this.validateErrorProvider.Clear();
			var isValid = true;

			if (!IsValidTimeoutInput(this.connectionTimeoutTextBox.Text))
			{
				this.SetErrorProvider(this.connectionTimeoutTextBox);
				isValid = false;
			}

			if (!IsValidTimeoutInput(this.commandTimeoutTextBox.Text))
			{
				this.SetErrorProvider(this.commandTimeoutTextBox);
				isValid = false;
			}

			return isValid;
		}

		#endregion

		/// <summary>
		/// Disposes the designer's component container, which holds the task manager, status
		/// indicator and error provider.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Async interaction

		/// <summary>
		/// Builds the connection string on the UI thread, then runs the connection and the database
		/// listing through the task manager. The first callback does the work, the second fills the
		/// list, and the third reports a failure.
		/// </summary>
		private void ConnectAndRefreshDatabaseList()
		{
			var error = this.BuildConnectionStringFromUI(out var connectionString);
			List<string> databases = null;

			// The database to preselect is the typed custom name, else the model's database, else
			// the last one the preference recorded for this server.
			var defaultDatabase = this.customDatabaseRadioButton.Checked ? this.primaryDatabaseTextBox.Text :
				string.IsNullOrEmpty(this.model.Builder.Database) ? this.mruPreference.GetMostRecentDatabaseOnServer(this.serverNameComboBox.Text) :
				this.model.Builder.Database;

			if (!this.asyncTaskManager.Start(
				() =>
				{
					if (error == null)
					{
						error = SqlServerAdapterConnection.ConnectAndGetDatabaseNames(connectionString, out databases);
					}

					if (error != null)
					{
						// Both a build error and a connect error are thrown, so they reach the
						// failure callback as a DataAdapterMethodException.
						throw new DataAdapterMethodException(error);
					}

					// Switch database if not already included in list
					if (databases != null && !databases.Contains(defaultDatabase, StringComparer.OrdinalIgnoreCase))
					{
						// When the preferred name is missing from the list, matched without regard
						// to case, the first database is used, or null when the list is empty.
						defaultDatabase = databases.FirstOrDefault();
					}
				},
				() =>
				{
					this.databasesComboBox.Items.Clear();
					this.databasesComboBox.Items.AddRange(databases.ToArray());
					// FindStringExact returns -1 for a null or missing name, which leaves nothing
					// selected and therefore OK disabled.
					this.databasesComboBox.SelectedIndex = this.databasesComboBox.FindStringExact(defaultDatabase);
					this.databasesUpToDate = true;
					this.EnableOrDisableControls();
					this.databasesComboBox.Select();
					this.databasesComboBox.Focus();
				},
				(exception) =>
				{
					var ex = exception as DataAdapterMethodException;
					if (ex != null)
					{
						this.asynchronousTaskStatusIndicator.DisplayErrorMessage = ex.Error.GetShortDisplayMessage();
						this.asynchronousTaskStatusIndicator.ErrorDetails = ex.Error.GetErrorDetails();
					}
					else if (exception != null)
					{
						// Other exceptions show a generic failure message for the typed server,
						// with the full exception text as details.
						this.asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Format(CultureInfo.CurrentCulture, Elteno.Dxp.Forms.Data.Access.Properties.Resources.AdapterLoginDialogFailedConnection, this.serverNameComboBox.Text);
						this.asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
					}
					else
					{
						// With no exception, the indicator's message and details are cleared.
						this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
						this.asynchronousTaskStatusIndicator.ErrorDetails = null;
					}

					this.databasesUpToDate = false;
					this.databasesComboBox.Items.Clear();
					this.EnableOrDisableControls();
				}))
			{
				// The controls are re-evaluated here only when Start returns false; both callbacks
				// re-evaluate them themselves.
				this.EnableOrDisableControls();
			}
		}

		#endregion

		/// <summary>
		/// Copies the controls into the model. The database comes from the loaded list when the
		/// default-database option is chosen, or from the typed name otherwise. Credentials are
		/// written only for the two password modes; otherwise the stored ones stay as they were.
		/// </summary>
		private void SaveUIToModel()
		{
			this.model.Builder.DataSource = this.serverNameComboBox.Text;
			this.model.Builder.Database = this.masterDatabaseRadioButton.Checked ? this.databasesComboBox.Text : this.primaryDatabaseTextBox.Text;
			this.model.Builder.UseDefaultDatabase = this.masterDatabaseRadioButton.Checked;
			this.model.Builder.AuthenticationMethod = this.AuthMode;

			if (this.AuthMode == SqlServerAuthenticationMethods.UsernameAndPassword
				|| this.AuthMode == SqlServerAuthenticationMethods.ActiveDirectoryPasswordAuthentication)
			{
				this.model.CredentialSettings.UserId = this.usernameTextBox.Text;
				this.model.CredentialSettings.Password = this.passwordTextBox.Text;
			}

			this.model.Builder.Encrypt = this.encryptCheckBox.Checked;
			this.model.Builder.TrustServer = this.trustServerCheckBox.Checked;

			// OnOk has already rejected unparsable timeouts, so only an empty box reaches this
			// line as null.
			var connectionTimeout = int.TryParse(connectionTimeoutTextBox.Text, out var connectionTimeoutValue) ? (int?)connectionTimeoutValue : null;
			this.model.Builder.ConnectionTimeout = connectionTimeout;

			var commandTimeout = int.TryParse(commandTimeoutTextBox.Text, out var commandTimeoutValue) ? (int?)commandTimeoutValue : null;
			this.model.Builder.CommandTimeout = commandTimeout;
		}
	}
}
