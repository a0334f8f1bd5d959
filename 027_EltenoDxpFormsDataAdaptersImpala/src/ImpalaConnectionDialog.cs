/*
 * Runs the dialog that edits an Impala connection held by an ImpalaAdapterViewModel. The
 * constructor copies the model and the most-recently-used servers into the controls, and each
 * change event marks the database list stale and recomputes which controls are enabled. Connect
 * builds a connection string from the controls and fetches database names through the asynchronous
 * task manager, filling the database list. OK is enabled only after a successful fetch and a
 * database selection; it writes the controls back into the model and records the choice in the MRU
 * preference. The updatingProgrammatically flag stops handlers from reacting while the code itself
 * fills controls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Impala;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Forms.Data.Adapters.Impala.Properties;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.Impala
{
	internal partial class ImpalaConnectionDialog : Form
	{
		/// <summary>
		/// Edited in place: SaveUiToModel writes the accepted values back into this model's Builder
		/// and CredentialSettings.
		/// </summary>
		private readonly ImpalaAdapterViewModel model;
		/// <summary>
		/// Supplies recent servers and the last database used per server, and receives the accepted
		/// connection in OnOk.
		/// </summary>
		private readonly MruImpala mruPreference;
		/// <summary>
		/// True only after a successful fetch with no edit since; gates the database list and the
		/// OK button.
		/// </summary>
		private bool databasesUpToDate;
		/// <summary>
		/// Set around code that fills controls itself so the change handlers skip their clearing
		/// and validation.
		/// </summary>
		private bool updatingProgrammatically;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImpalaConnectionDialog"/> class.
		/// </summary>
		/// <param name="model">The model.</param>
		public ImpalaConnectionDialog(ImpalaAdapterViewModel model)
			: this()
		{
			this.model = model;
			// The preference manager comes from the model's execution context, so the model must
			// be set before this lookup.
			var pm = this.model.ExecutionContext.GetService<PreferenceManager>();
			this.mruPreference = pm.GetPreference<MruImpala>();
			// Fills the controls first, so the following enable pass sees the restored mode and
			// server.
			ApplyModelToUI();
			EnableOrDisableControls();
		}

		private ImpalaConnectionDialog()
		{
			// Wires the event handlers, so the selections made below already raise their change
			// events.
			InitializeComponent();

			this.asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
			// Replaces the designer's plain string items with wrappers that carry the enum value
			// that GetTransportMode reads back.
			this.transportComboBox.Items.Clear();
			this.transportComboBox.Items.Add(new TransportModeComboboxItem(ImpalaTransportType.Binary));
			this.transportComboBox.Items.Add(new TransportModeComboboxItem(ImpalaTransportType.Http));
			this.SetTransportComboBox(ImpalaTransportType.Binary);

			// BuildConnectionStringFromUi casts SelectedIndex directly to
			// ImpalaAuthenticationType, so these four entries must stay in that enum's order;
			// index 0 to 3 is also assumed throughout.
			this.mechanismComboBox.Items.Add(Resources.NoAuthentication);
			this.mechanismComboBox.Items.Add(Resources.KerberosAuthentication);
			this.mechanismComboBox.Items.Add(Resources.UserNameAuthentication);
			this.mechanismComboBox.Items.Add(Resources.UsernamePasswordAuthentication);
			this.mechanismComboBox.SelectedIndex = 0;
		}

		#region Event Handlers

		private void OnServerNameComboBoxChanged(object sender, EventArgs e)
		{
			// Not guarded by updatingProgrammatically, so restoring the server name in
			// ApplyModelToUI also empties the database list.
			this.ClearTextBoxValue();
			this.databasesUpToDate = false;
			this.EnableOrDisableControls();
		}

		private void TextBoxTextChanged(object sender, EventArgs e)
		{
			if (this.updatingProgrammatically)
			{
				return;
			}

			this.databasesUpToDate = false;
			// Every edit re-runs the timeout check, so a bad timeout re-shows its error and
			// switches to the Advanced tab.
			this.ValidateAdvancedTabPageInput();
			this.EnableOrDisableControls();
		}

		private void OnConnectClicked(object sender, EventArgs e)
		{
			if (!ValidateAdvancedTabPageInput())
			{
				// Keeps the dialog open and skips the connect while a timeout is invalid.
				DialogResult = DialogResult.None;
				return;
			}
			ConnectAndRefreshDatabaseList();
		}

		private void ConnectAndRefreshDatabaseList()
		{
			var connectionString = BuildConnectionStringFromUi();
			List<string> databases = null;
			// Looked up before the task starts; the execute delegate may replace it with the first
			// name the server returns.
			var defaultDatabase = this.mruPreference.GetMostRecentDatabaseOnServer(this.serverNameComboBox.Text);
			// The execute, completed and error delegates share the captured databases and
			// defaultDatabase locals; execute fills them and completed reads them.
			Action execute = delegate
				{
					var error = ImpalaAdapterConnection.ConnectAndGetDatabaseNames(connectionString, out databases);
					if (error != null)
					{
						throw new DataAdapterMethodException(error);
					}

					// Example: the MRU database is "sales" but the server returns "default" and
					// "web", so "default" is selected; an empty result gives null.
					if (!databases.Contains(defaultDatabase))
					{
						defaultDatabase = databases.FirstOrDefault();
					}
				};
			// Refills the list and marks it current, which lets EnableOrDisableControls enable the
			// database list and OK.
			Action completed = delegate
				{
					this.databasesComboBox.Items.Clear();
					this.databasesComboBox.Items.AddRange(databases.ToArray());
					this.databasesComboBox.SelectedItem = defaultDatabase;

					this.databasesUpToDate = true;
					this.EnableOrDisableControls();
					this.databasesComboBox.Select();
					this.databasesComboBox.Focus();
				};
			Action<Exception> error1 = delegate(Exception exception)
				{
					// Adapter errors arrive wrapped by execute and give the adapter's own short
					// message and details; other exceptions use Message and ToString.
					var methodException = exception as DataAdapterMethodException;
					if (methodException != null)
					{
						this.asynchronousTaskStatusIndicator.DisplayErrorMessage = methodException.Error.GetShortDisplayMessage();
						this.asynchronousTaskStatusIndicator.ErrorDetails = methodException.Error.GetErrorDetails();
					}
					else if (exception != null)
					{
						this.asynchronousTaskStatusIndicator.DisplayErrorMessage = exception.Message;
						this.asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
					}
					else
					{
						this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
						this.asynchronousTaskStatusIndicator.ErrorDetails = null;
					}
					// Any failure leaves no usable list, so OK stays disabled until a connect
					// succeeds.
					this.databasesUpToDate = false;
					this.databasesComboBox.Items.Clear();
					this.EnableOrDisableControls();
				};

			// When Start returns false, the enable state is refreshed here since none of the
			// delegates will run.
			if (!this.asyncTaskManager.Start(execute, completed, error1))
			{
				EnableOrDisableControls();
			}
		}

		private void OnOk(object sender, EventArgs e)
		{
			if (!ValidateAdvancedTabPageInput())
			{
				// Keeps the dialog open; SaveUiToModel uses int.Parse on the timeouts and relies
				// on this check passing first.
				DialogResult = DialogResult.None;
				return;
			}
			this.SaveUiToModel();

			// Recorded from the model after saving, with the authentication mode stored by its
			// enum name.
			this.mruPreference.AddUsed(this.model.Builder.DataSource,
				this.model.Builder.AuthenticationMode.ToString(),
				this.model.Builder.Database);
			this.mruPreference.Save();
		}

		private void OnCancel(object sender, EventArgs e)
		{
			if (this.asyncTaskManager.IsRunning)
			{
				// While a fetch runs, Cancel stops the task and keeps the dialog open instead of
				// closing it.
				DialogResult = DialogResult.None;
				this.asyncTaskManager.Cancel();
			}
		}

		private void OnHelp(object sender, EventArgs e)
		{
			// Help namespace, navigator and keyword all come from the help provider values set on
			// this form in the designer.
			Help.ShowHelp(this, helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), 
				this.helpProvider.GetHelpKeyword(this));
		}

		#endregion

		#region Utility Method
		/// <summary>
		/// Builds a connection string from the UI.
		/// </summary>
		private string BuildConnectionStringFromUi()
		{
			// Stays null for no authentication and Kerberos, so only the two user-name modes send
			// credentials.
			AdapterCredentialsValue credentials = null;
			var authenticationMode = (ImpalaAuthenticationType)this.mechanismComboBox.SelectedIndex;
			var useSasl = this.useSASLCheckBox.Checked;
			var useSsl = this.useSSLCheckBox.Checked;

			if (authenticationMode == ImpalaAuthenticationType.UserNameAuthentication || authenticationMode == ImpalaAuthenticationType.UserNamePasswordAuthentication)
			{
				// The user name is trimmed but the password is passed exactly as typed.
				credentials = new AdapterCredentialsValue(this.usernameTextBox.Text.Trim(), this.passwordTextBox.Text);
			}
			return ImpalaAdapter.BuildConnectionString(credentials, this.serverNameComboBox.Text.Trim(),
				string.Empty, authenticationMode, useSasl, useSsl, this.realmTextBox.Text.Trim(),
				this.hostFQDNTextBox.Text.Trim(), this.serviceNameTextBox.Text.Trim(),
				this.GetTransportMode(), this.httpPathTextBox.Text);
		}

		#endregion

		#region Validation and State Mananagement Methods
		/// <summary>
		/// Loads the values from the model into the UI.
		/// </summary>
		private void ApplyModelToUI()
		{
			// MRU servers become the drop-down choices; the text below may still be a server not
			// in the list.
			this.serverNameComboBox.Items.AddRange(this.mruPreference.MostRecentServers.ToArray());
			this.serverNameComboBox.Text = this.model.Builder.DataSource;
			if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
			{
				// Guards the mechanism, text and transport handlers so restoring values does not
				// clear them or reset Kerberos defaults.
				this.updatingProgrammatically = true;
				this.serverNameComboBox.Text = this.model.Builder.DataSource;
				if (this.model.Builder.AuthenticationMode == ImpalaAuthenticationType.NoAuthentication)
				{
					this.mechanismComboBox.SelectedIndex = 0;
				}
				else if (this.model.Builder.AuthenticationMode == ImpalaAuthenticationType.KerberosAuthentication)
				{
					this.mechanismComboBox.SelectedIndex = 1;
					this.usernameTextBox.Text = string.Empty;
					this.passwordTextBox.Text = string.Empty;
					// Kerberos fields are restored while guarded, so OnMechanismComboBoxChanged
					// does not overwrite the service name with its default.
					this.realmTextBox.Text = this.model.Builder.Realm;
					this.hostFQDNTextBox.Text = this.model.Builder.HostFqdn;
					this.serviceNameTextBox.Text = this.model.Builder.ServiceName;
				}
				else if (this.model.Builder.AuthenticationMode == ImpalaAuthenticationType.UserNameAuthentication)
				{
					this.mechanismComboBox.SelectedIndex = 2;
					this.usernameTextBox.Text = this.model.CredentialSettings.UserId ?? string.Empty;
				}
				else // model.Builder.AuthenticationMode == ImpalaAuthenticationType.UserNamePasswordAuthentication
				{
					this.mechanismComboBox.SelectedIndex = 3;
					this.usernameTextBox.Text = this.model.CredentialSettings.UserId ?? string.Empty;
					this.passwordTextBox.Text = this.model.CredentialSettings.Password ?? string.Empty;
				}

				// Only a true value is copied; otherwise the box keeps the state
				// UpdateSaslCheckbox set for the mode just selected, since that call runs before
				// the guard.
				if (this.model.Builder.UseSasl)
				{
					this.useSASLCheckBox.Checked = true;
				}

				if (this.model.Builder.UseSsl)
				{
					this.useSSLCheckBox.Checked = true;
				}
				this.updatingProgrammatically = false;
			}
			else if (this.serverNameComboBox.Items.Count > 0)
			{
				// With no saved server the first MRU entry is picked, which sets the text and
				// raises OnServerNameComboBoxChanged.
				this.serverNameComboBox.SelectedIndex = 0;
			}
			else
			{
				this.mechanismComboBox.SelectedIndex = 0;
			}

			this.updatingProgrammatically = true;
			this.connectionTimeoutTextBox.Text = this.model.Builder.ConnectionTimeout.ToString(CultureInfo.CurrentCulture);
			this.commandTimeoutTextBox.Text = this.model.Builder.CommandTimeout.ToString(CultureInfo.CurrentCulture);
			if (this.model.Builder.TransportMode == ImpalaTransportType.Http)
			{
				// Index 1 is Http because the constructor adds Binary first and Http second.
				this.transportComboBox.SelectedIndex = 1;
				this.httpPathTextBox.Text = this.model.Builder.HttpPath;
			}
			this.updatingProgrammatically = false;
		}

		/// <summary>
		/// Saves the UI to model.
		/// </summary>
		private void SaveUiToModel()
		{
			this.model.Builder.DataSource = this.serverNameComboBox.Text;

			if (this.mechanismComboBox.SelectedIndex == 0)
			{
				// No authentication clears any stored credentials; the Kerberos branch below
				// leaves CredentialSettings as they were.
				this.model.CredentialSettings.UseDatabaseCredentials = false;
				this.model.CredentialSettings.UserId = null;
				this.model.CredentialSettings.Password = null;
				this.model.Builder.AuthenticationMode = ImpalaAuthenticationType.NoAuthentication;
			}
			else if (this.mechanismComboBox.SelectedIndex == 1)
			{
				this.model.Builder.AuthenticationMode = ImpalaAuthenticationType.KerberosAuthentication;
				this.model.Builder.Realm = this.realmTextBox.Text;
				this.model.Builder.HostFqdn = this.hostFQDNTextBox.Text;
				this.model.Builder.ServiceName = this.serviceNameTextBox.Text;
			}
			else if (this.mechanismComboBox.SelectedIndex == 2)
			{
				this.model.CredentialSettings.UseDatabaseCredentials = true;
				this.model.Builder.AuthenticationMode = ImpalaAuthenticationType.UserNameAuthentication;
				this.model.CredentialSettings.UseDatabaseCredentials = true;
				this.model.CredentialSettings.UserId = this.usernameTextBox.Text;

			}
			else
			{
				this.model.Builder.AuthenticationMode = ImpalaAuthenticationType.UserNamePasswordAuthentication;
				this.model.CredentialSettings.UseDatabaseCredentials = true;
				this.model.CredentialSettings.UserId = this.usernameTextBox.Text;
				this.model.CredentialSettings.Password = this.passwordTextBox.Text;
			}

			this.model.Builder.UseSasl = this.useSASLCheckBox.Checked;
			this.model.Builder.UseSsl = this.useSSLCheckBox.Checked;
			// Uses the displayed text of the database list, which OK requires to be non-empty.
			this.model.Builder.Database = this.databasesComboBox.Text;
			// Parsing with the current culture matches the TryParse check in
			// ValidateAdvancedTabPageInput, which passed before this runs.
			this.model.Builder.ConnectionTimeout = int.Parse(this.connectionTimeoutTextBox.Text, CultureInfo.CurrentCulture);
			this.model.Builder.CommandTimeout = int.Parse(this.commandTimeoutTextBox.Text, CultureInfo.CurrentCulture);
			// For binary transport the HTTP path is not written.
			this.model.Builder.TransportMode = this.GetTransportMode();
			if (this.GetTransportMode() == ImpalaTransportType.Http)
			{
				this.model.Builder.TransportMode = ImpalaTransportType.Http;
				this.model.Builder.HttpPath = this.httpPathTextBox.Text;
			}
		}

		/// <summary>
		/// Enables or disables the controls.
		/// </summary>
		private void EnableOrDisableControls()
		{
			// While a fetch runs every editable control and the Help button are disabled.
			var isBusy = this.asyncTaskManager.IsRunning;
			this.serverNameComboBox.Enabled = !isBusy;

			this.mechanismComboBox.Enabled = !isBusy;
			var noAuthentication = this.mechanismComboBox.SelectedIndex == 0;
			var kerberos = this.mechanismComboBox.SelectedIndex == 1;
			var userName = this.mechanismComboBox.SelectedIndex == 2;
			var userNamePassword = this.mechanismComboBox.SelectedIndex == 3;
			this.realmTextBox.Enabled = !isBusy && kerberos;
			this.hostFQDNTextBox.Enabled = !isBusy && kerberos;
			this.serviceNameTextBox.Enabled = !isBusy && kerberos;
			this.usernameTextBox.Enabled = !isBusy && (userName || userNamePassword);
			this.passwordTextBox.Enabled = !isBusy && userNamePassword;

			bool hasDataSource = !string.IsNullOrWhiteSpace(this.serverNameComboBox.Text);
			// Connect needs a server text with some non-empty part before or after the first
			// colon; for example ":" splits to no entries and keeps Connect off. Each
			// authentication mode then needs its own fields filled.
			this.connectButton.Enabled = !isBusy && hasDataSource &&
				this.serverNameComboBox.Text.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries).Length > 0 && 
				(noAuthentication || (userName && !string.IsNullOrEmpty(this.usernameTextBox.Text)) ||
				 (kerberos && !string.IsNullOrEmpty(this.realmTextBox.Text) &&
				  !string.IsNullOrEmpty(this.hostFQDNTextBox.Text) &&
				  !string.IsNullOrEmpty(this.serviceNameTextBox.Text)) ||
				 (userNamePassword && !string.IsNullOrEmpty(this.usernameTextBox.Text) &&
				  !string.IsNullOrEmpty(this.passwordTextBox.Text)));

			// The list is only usable for the server and settings it was fetched with.
			this.databasesComboBox.Enabled = !isBusy && this.databasesUpToDate;

			this.okButton.Enabled = !isBusy && this.databasesUpToDate && 
				!string.IsNullOrEmpty(this.databasesComboBox.Text);

			this.helpButton.Enabled = !isBusy;

			// Enter presses Connect until a database list is loaded and a database chosen, then
			// presses OK.
			this.AcceptButton = this.okButton.Enabled ? this.okButton : (IButtonControl)this.connectButton;

			this.connectionTimeoutTextBox.Enabled = !isBusy && hasDataSource;
			this.commandTimeoutTextBox.Enabled = !isBusy && hasDataSource;
			this.httpPathTextBox.Enabled = !isBusy && this.GetTransportMode() == ImpalaTransportType.Http;
			// SASL is not offered over HTTP, and as in UpdateSaslCheckbox it is optional only for
			// user name and password.
			this.useSASLCheckBox.Enabled = !isBusy && this.GetTransportMode() != ImpalaTransportType.Http && userNamePassword;
		}

		/// <summary>
		/// Starts the loading thread when <see cref="ImpalaConnectionDialog"/> is loaded.
		/// </summary>
		private void ImpalaConnectionDialogLoad(object sender, EventArgs e)
		{
			// Auto-connects on open only when a server was saved and, if database credentials are
			// used, a user id exists.
			if (string.IsNullOrEmpty(this.model.Builder.DataSource))
			{
				return;
			}

			if (this.model.CredentialSettings.UseDatabaseCredentials && string.IsNullOrEmpty(this.model.CredentialSettings.UserId))
			{
				return;
			}

			this.ConnectAndRefreshDatabaseList();
		}

		private void OnMechanismComboBoxChanged(object sender, EventArgs e)
		{
			// Runs even during programmatic updates so the SASL box always matches the selected
			// mode.
			this.UpdateSaslCheckbox();

			if (this.updatingProgrammatically)
			{
				return;
			}

			// A real mode change drops the fetched database list because the old list may not
			// apply to the new credentials.
			this.ClearTextBoxValue();
			if (this.mechanismComboBox.SelectedIndex == 1)//Kerberos
			{
				// New Kerberos selections start with a default service name; restored ones keep
				// the model's value.
				this.serviceNameTextBox.Text = Resources.ImpalaLowerCase;
			}

			this.databasesUpToDate = false;
			// Disable the [OK], [Connect] and [Databases] controls until the valid inputs are updated.
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Sets the SASL box for the mode; EnableOrDisableControls later recomputes its Enabled
		/// state from mode and transport.
		/// </summary>
		private void UpdateSaslCheckbox()
		{
			//not supported
			if (this.mechanismComboBox.SelectedIndex == 0) //no authentication
			{
				this.useSASLCheckBox.Enabled = this.useSASLCheckBox.Checked = false;
			}//required
			else if (this.mechanismComboBox.SelectedIndex == 1) // kerberos
			{
				this.useSASLCheckBox.Enabled = false;
				this.useSASLCheckBox.Checked = true;

			}//required
			else if (this.mechanismComboBox.SelectedIndex == 2) // username
			{
				this.useSASLCheckBox.Enabled = false;
				this.useSASLCheckBox.Checked = true;
			}//optional
			else // username and password 
			{
				this.useSASLCheckBox.Enabled = true;
				this.useSASLCheckBox.Checked = false;
			}
		}

		/// <summary>
		/// Clears only the database list, not any text box; with a drop-down list this also empties
		/// its text, so OK stays disabled.
		/// </summary>
		private void ClearTextBoxValue()
		{
			// Clear all items in Database list.
			this.databasesComboBox.Items.Clear();
		}

		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			// Ignored while filling controls from code; a user selection just refreshes the OK
			// button state.
			if (this.updatingProgrammatically)
			{
				return;
			}

			// Enable the [OK] button when a database is selected.
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Stops at the first failure, so only one error icon shows; for example "0" or "abc" fails
		/// and "30" passes.
		/// </summary>
		private bool ValidateAdvancedTabPageInput()
		{
			// Removes icons from an earlier failed check before testing again.
			this.errorProvider.Clear();
			int timeoutValue;

			if (!int.TryParse(this.connectionTimeoutTextBox.Text, out timeoutValue) || timeoutValue <= 0)
			{
				this.SetErrorProviderMessage(this.connectionTimeoutTextBox);
				return false;
			}
			
			if (!int.TryParse(this.commandTimeoutTextBox.Text, out timeoutValue) || timeoutValue <= 0)
			{
				this.SetErrorProviderMessage(this.commandTimeoutTextBox);
				return false;
			}

			return true;
		}

		private void SetErrorProviderMessage(Control control)
		{
			// Index 1 is the Advanced page, added second to the tab control, so the failing box is
			// visible before it takes focus.
			this.tabControl.SelectedIndex = 1;
			control.Focus();
			// Negative padding places the error icon over the right edge of the text box instead
			// of beside it.
			this.errorProvider.SetIconPadding(control, -17);
			this.errorProvider.SetError(control, Resources.ValidateInputMsg);
		}

		private void SetTransportComboBox(ImpalaTransportType transportMode)
		{
			// First throws if the mode has no entry, so any mode passed here must have been added
			// in the constructor.
			this.transportComboBox.SelectedItem =
				this.transportComboBox.Items.OfType<TransportModeComboboxItem>()
					.First(x => x.Item == transportMode);
		}

		private ImpalaTransportType GetTransportMode()
		{
			// Assumes an item is selected; the constructor selects Binary before any caller can
			// run.
			return ((TransportModeComboboxItem)this.transportComboBox.SelectedItem).Item;
		}
		#endregion

		private void OnTransportComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.updatingProgrammatically)
			{
				return;
			}

			// Leaving Http discards the path so a stale value is not shown or sent later.
			if (this.GetTransportMode() != ImpalaTransportType.Http)
			{
				this.httpPathTextBox.Text = string.Empty;
			}

			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Wraps a transport enum value so the combo box shows localized text while callers read
		/// back the enum.
		/// </summary>
		private class TransportModeComboboxItem
		{
			private readonly ImpalaTransportType item;
			public TransportModeComboboxItem(ImpalaTransportType item)
			{
				this.item = item;
			}

			public ImpalaTransportType Item
			{
				get { return this.item; }
			}

			public override string ToString()
			{
				switch (this.Item)
				{
					case ImpalaTransportType.Binary:
						return Resources.TransportTypeBinary;
					case ImpalaTransportType.Http:
						return Resources.TransportTypeHttp;
					default:
						// Any enum value without a display string fails here, when the combo box
						// asks for an item's text.
						throw new EnumNotImplementedException<ImpalaTransportType>(this.Item);
				}
			}
		}
	}
}
