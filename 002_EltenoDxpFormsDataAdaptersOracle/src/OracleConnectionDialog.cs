/*
 * Shows a Windows Forms dialog that collects the settings for an Oracle connection: either a
 * server (with optional port) and a SID or service name, or a free-form connect descriptor, plus
 * the authentication mode and advanced pool, timeout and fetch settings. The public constructor
 * fills the controls from the view model's builder when it already names a server or uses a
 * descriptor; otherwise it uses the first most-recently-used entry from a preference. Nearly every
 * control event ends in EnableOrDisableControls, which recomputes which controls are enabled from
 * the current UI state. Connect validates the advanced fields, tests the connection through the
 * asynchronous task manager, and only on success writes the UI back to the model, records and
 * saves the recent-server entry, and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Oracle;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.Oracle.Properties;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Adapters.Oracle
{
	/// <summary>
	/// Represents a dialog for specifying parameters for creating a connection to an Oracle server.
	/// </summary>
	internal class OracleConnectionDialog : Form
	{
		/// <summary>
		/// Descriptor text kept outside any control; it changes only through
		/// EditConnectDescriptorDialog or initialization, and in descriptor mode Connect is enabled
		/// only when it is non-blank.
		/// </summary>
		private string connectDescriptor = string.Empty;

		private readonly OracleAdapterViewModel model;
		/// <summary>
		/// Recent-server list: it seeds the server combo, is used to look up per-server defaults,
		/// and gets the connection that was used appended after a successful test.
		/// </summary>
		private readonly MostRecentOracleServers mruPreference;

		/// <summary>
		/// Credentials saved when the user switches to Windows authentication, so that switching
		/// back to Oracle authentication restores what was typed.
		/// </summary>
		private string cachedUserName;
		private string cachedPassword;
		/// <summary>
		/// While true, OnServerNameComboBoxChanged returns at once, so the constructor's setup of
		/// the combo does not trigger a lookup that would overwrite the other fields.
		/// </summary>
		private bool updatingProgrammatically;

		private IContainer components;
		private Button connectButton;
		private Button cancelButton;
		private ComboBox authenticationComboBox;
		private Label authenticationLabel;
		private TextBox usernameTextBox;
		private Label passwordLabel;
		private Label usernameLabel;
		private TextBox passwordTextBox;
		private ComboBox serverNameComboBox;
		private Button helpButton;
		private DxpHelpProvider helpProvider;
		/// <summary>
		/// Its IsRunning state disables almost every input while a connection test is in progress.
		/// </summary>
		private AsynchronousTaskManager asyncTaskManager;
		private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private TextBox sidOrServiceTextBox;
		private ComboBox sidOrServiceComboBox;
		private Label connUsingLabel;
		private TabControl tabControl;
		private TabPage generalTabPage;
		private TabPage advancedTabPage;
		private Label connectionLifetimeLabel;
		private TextBox connectionLifetimeTextBox;
		private CheckBox haEventsCheckBox;
		private CheckBox loadBalancingCheckBox;
		private CheckBox statementCachePurgeCheckBox;
		private Label statementCacheSizeLabel;
		private TextBox statementCacheSizeTextBox;
		private Label proxyUserIdLabel;
		private TextBox proxyUserIdTextBox;
		private Label proxyPasswordLabel;
		private TextBox proxyPasswordTextBox;
		private Label connectionTimeoutLabel;
		private TextBox connectionTimeoutTextBox;
		private Label commandTimeoutLabel;
		private TextBox commandTimeoutTextBox;
		private ErrorProvider validateErrorProvider;
		private RadioButton serverRadioButton;
		private Label connectionTypeLabel;
		private RadioButton connectDescriptorRadioButton;
		private Button editConnectDescriptorButton;
		private Label fetchSizeLabel;
		private TextBox fetchSizeTextBox;

		public OracleConnectionDialog(OracleAdapterViewModel model)
			: this()
		{
			this.model = model;
			var settingsEngineProvider = model.ExecutionContext.GetService<PreferenceManager>();
			mruPreference = settingsEngineProvider.GetPreference<MostRecentOracleServers>();
			// Set before the server combo is touched, because changing its selection raises
			// TextChanged.
			updatingProgrammatically = true;
			try
			{
				// Only server-style recent entries are listed, each formatted by
				// GetServerWithPort, so a non-default port shows as "server:port".
				serverNameComboBox.Items.AddRange(mruPreference.MostRecentServers.Where(recentServer => !recentServer.UseConnectDescriptor).Select(recentServer => GetServerWithPort(recentServer.Server, recentServer.Port)).Cast<object>().ToArray());
				// Existing model settings take precedence over recent-server history.
				if (!string.IsNullOrEmpty(this.model.Builder.Server) || this.model.Builder.UseConnectDescriptor)
				{
					ApplyModelToUI();
				}
				else
				{
					var connection = mruPreference.MostRecentServers.FirstOrDefault();
					if (connection?.UseConnectDescriptor == true)
					{
						connectDescriptorRadioButton.Checked = true;
						serverNameComboBox.SelectedIndex = -1;
						connectDescriptor = connection.ConnectDescriptor;
						// Index 0 is Windows authentication and index 1 is Oracle authentication,
						// following the item order added in the private constructor.
						authenticationComboBox.SelectedIndex = connection.IntegratedMode ? 0 : 1;
						usernameTextBox.Text = string.Empty;
						passwordTextBox.Text = string.Empty;
					}
					else if (serverNameComboBox.Items.Count > 0)
					{
						serverRadioButton.Checked = true;
						serverNameComboBox.SelectedIndex = 0;
						// Selecting index 0 puts the first server-style entry into the combo text,
						// which ApplyServerMruToUI then parses and looks up.
						ApplyServerMruToUI();
					}
					else
					{
						serverRadioButton.Checked = true;
						serverNameComboBox.SelectedIndex = -1;
					}
				}
			}
			finally
			{
				updatingProgrammatically = false;
			}
			// Runs after the guard is cleared, so the enabled state reflects the final values.
			EnableOrDisableControls();
		}

		/// <summary>
		/// The item order added here fixes the index meanings used throughout the class:
		/// authentication 0 = Windows, 1 = Oracle; SID/service 0 = SID, 1 = service name. The
		/// public constructor may then overwrite the defaults from AssignDefaultValue.
		/// </summary>
		private OracleConnectionDialog()
		{
			InitializeComponent();
			asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
			authenticationComboBox.Items.Add(Resources.WindowsAuthentication);
			authenticationComboBox.Items.Add(Resources.OracleAuthentication);
			sidOrServiceComboBox.Items.Add(Resources.SID);
			sidOrServiceComboBox.Items.Add(Resources.ServiceName);
			AssignDefaultValue();
		}

		private static string GetServerWithPort(string server, int port)
		{
			// Example: ("db", 1521) gives "db"; ("db", 1600) gives "db:1600". GetUIServerAndPort
			// reverses this.
			return port == 1521 ? server : server + ":" + port;
		}

		private void GetUIServerAndPort(out string server, out int port)
		{
			// Splits on the first colon only. "db:1600" gives db and 1600. "db" gives db and 1521.
			// "db:abc" and "a:b:c" fail the port parse and keep the whole text with 1521. ":1600"
			// yields a single part after empty entries are removed, so the server stays ":1600".
			server = serverNameComboBox.Text;
			port = 1521;

			var serverStrParts = server.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (serverStrParts.Length == 2)
			{
				if (int.TryParse(serverStrParts[1], out var parsedPort))
				{
					server = serverStrParts[0];
					port = parsedPort;
				}
			}
		}

		private void ApplyModelToUI()
		{
			// In descriptor mode the server combo and SID/service controls are left as they are.
			if (model.Builder.UseConnectDescriptor)
			{
				connectDescriptorRadioButton.Checked = true;
				connectDescriptor = model.Builder.ConnectDescriptor;
			}
			else
			{
				serverRadioButton.Checked = true;
				serverNameComboBox.Text = GetServerWithPort(model.Builder.Server, model.Builder.Port);
				ApplySidOrServicePartOfModelToUI();
			}
			ApplyAuthenticationPartOfModelToUI();
			ApplyAdvancedSettingsPartOfModelToUI();
		}

		private void ApplySidOrServicePartOfModelToUI()
		{
			sidOrServiceComboBox.SelectedIndex = model.Builder.UseSid ? 0 : 1;
			sidOrServiceTextBox.Text = model.Builder.Service;
		}

		private void ApplyAuthenticationPartOfModelToUI()
		{
			if (model.CredentialSettings.UseDatabaseCredentials)
			{
				// Choosing index 1 raises OnAuthenticationChanged first, which restores cached
				// text; the assignments below then replace it with the model's values.
				authenticationComboBox.SelectedIndex = 1;
				usernameTextBox.Text = model.CredentialSettings.UserId ?? string.Empty;
				passwordTextBox.Text = model.CredentialSettings.Password ?? string.Empty;
			}
			else
			{
				authenticationComboBox.SelectedIndex = 0;
				usernameTextBox.Text = string.Empty;
				passwordTextBox.Text = string.Empty;
			}
		}

		private void ApplyAdvancedSettingsPartOfModelToUI()
		{
			// Written in the current culture, which matches how CheckValidateInput and
			// SaveUIToModel read these boxes back.
			connectionLifetimeTextBox.Text = model.Builder.ConnectionLifetime.ToString(CultureInfo.CurrentCulture);
			haEventsCheckBox.Checked = model.Builder.HAEvents; 
			loadBalancingCheckBox.Checked = model.Builder.LoadBalancing;

			statementCachePurgeCheckBox.Checked = model.Builder.StatementCachePurge;
			statementCacheSizeTextBox.Text = model.Builder.StatementCacheSize.ToString(CultureInfo.CurrentCulture);

			proxyUserIdTextBox.Text = model.Builder.ProxyUserId;
			proxyPasswordTextBox.Text = model.Builder.ProxyPassword;

			connectionTimeoutTextBox.Text = model.Builder.ConnectionTimeout.ToString(CultureInfo.CurrentCulture);
			commandTimeoutTextBox.Text = model.Builder.CommandTimeout.ToString(CultureInfo.CurrentCulture);
			fetchSizeTextBox.Text = model.Builder.FetchSize.ToString(CultureInfo.CurrentCulture);
		}

		private void ApplyServerMruToUI()
		{
			// The server and port are parsed from the combo text. If there is no matching recent
			// entry, the other fields keep their current values.
			GetUIServerAndPort(out string server, out var port);
			var recentServer = mruPreference.GetRecentServer(server, port);
			if (recentServer == null)
			{
				return;
			}
			sidOrServiceComboBox.SelectedIndex = recentServer.UseSid ? 0 : 1;
			sidOrServiceTextBox.Text = recentServer.Service;

			authenticationComboBox.SelectedIndex = recentServer.IntegratedMode ? 0 : 1;
			// Recent entries carry no user name or password, so both boxes are cleared.
			usernameTextBox.Text = string.Empty;
			passwordTextBox.Text = string.Empty;
		}

		private void AssignDefaultValue()
		{
			// The same numbers (0, 0, 15, 120, 131072) serve as fallbacks in BuildSettingsFromUI
			// when a box does not parse.
			sidOrServiceComboBox.SelectedIndex = 0;
			authenticationComboBox.SelectedIndex = 0;
			usernameTextBox.Text = string.Empty;
			passwordTextBox.Text = string.Empty;
			sidOrServiceTextBox.Text = "orcl".FormatInvariant();
			connectionLifetimeTextBox.Text = 0.ToString(CultureInfo.CurrentCulture);
			haEventsCheckBox.Checked = false;
			loadBalancingCheckBox.Checked = false;
			statementCachePurgeCheckBox.Checked = false;
			statementCacheSizeTextBox.Text = 0.ToString(CultureInfo.CurrentCulture);
			proxyUserIdTextBox.Text = "";
			proxyPasswordTextBox.Text = "";
			connectionTimeoutTextBox.Text = 15.ToString(CultureInfo.CurrentCulture);
			commandTimeoutTextBox.Text = 120.ToString(CultureInfo.CurrentCulture);
			fetchSizeTextBox.Text = 131072L.ToString(CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Make controls enabled or disabled depending on certain preconditions.
		/// </summary>
		private void EnableOrDisableControls()
		{
			var isAsyncTaskRunning = asyncTaskManager.IsRunning;
			var useConnectDescriptor = connectDescriptorRadioButton.Checked;
			var useDatabaseCredentials = authenticationComboBox.SelectedIndex == 1;
			var hasServerName = !string.IsNullOrWhiteSpace(serverNameComboBox.Text);

			serverNameComboBox.Enabled = !isAsyncTaskRunning && !useConnectDescriptor;
			sidOrServiceComboBox.Enabled = !isAsyncTaskRunning && !useConnectDescriptor;
			sidOrServiceTextBox.Enabled = !isAsyncTaskRunning && !useConnectDescriptor;
			editConnectDescriptorButton.Enabled = !isAsyncTaskRunning && useConnectDescriptor;
			authenticationComboBox.Enabled = !isAsyncTaskRunning;
			usernameTextBox.Enabled = passwordTextBox.Enabled = !isAsyncTaskRunning && useDatabaseCredentials;
			// Connect needs an idle task manager, then either a non-blank descriptor in descriptor
			// mode or a non-blank server plus non-empty SID/service text in server mode, and, for
			// Oracle authentication, a non-empty user name. An empty password is allowed.
			connectButton.Enabled = !isAsyncTaskRunning
									&& ((useConnectDescriptor && !string.IsNullOrWhiteSpace(connectDescriptor))
									|| (!useConnectDescriptor && !string.IsNullOrWhiteSpace(serverNameComboBox.Text) && !string.IsNullOrEmpty(sidOrServiceTextBox.Text)))
									&& (!useDatabaseCredentials || !string.IsNullOrEmpty(usernameTextBox.Text));
			helpButton.Enabled = !isAsyncTaskRunning;

			// Advanced settings unlock once a server name is typed or descriptor mode is on;
			// statement cache size additionally needs the purge box checked.
			connectionLifetimeTextBox.Enabled = !isAsyncTaskRunning && (hasServerName || useConnectDescriptor);
			haEventsCheckBox.Enabled = !isAsyncTaskRunning && (hasServerName || useConnectDescriptor);
			loadBalancingCheckBox.Enabled = !isAsyncTaskRunning && (hasServerName || useConnectDescriptor);
			statementCachePurgeCheckBox.Enabled = !isAsyncTaskRunning && (hasServerName || useConnectDescriptor);
			statementCacheSizeTextBox.Enabled = !isAsyncTaskRunning && (hasServerName || useConnectDescriptor) && statementCachePurgeCheckBox.Checked;
			proxyUserIdTextBox.Enabled = !isAsyncTaskRunning && (hasServerName || useConnectDescriptor);
			proxyPasswordTextBox.Enabled = !isAsyncTaskRunning && (hasServerName || useConnectDescriptor);
			connectionTimeoutTextBox.Enabled = !isAsyncTaskRunning && (hasServerName || useConnectDescriptor);
			commandTimeoutTextBox.Enabled = !isAsyncTaskRunning && (hasServerName || useConnectDescriptor);
			fetchSizeTextBox.Enabled = !isAsyncTaskRunning && (hasServerName || useConnectDescriptor);
		}

		private void BuildSettingsFromUI(out OracleConnectionSettings connectionSettings, out AdapterCredentialsValue credentials)
		{
			// Null credentials mean Windows authentication; the "credentials != null" arguments
			// below pass that choice on as a flag.
			credentials = authenticationComboBox.SelectedIndex == 0 ? null : new AdapterCredentialsValue(usernameTextBox.Text, passwordTextBox.Text);
			if (!int.TryParse(connectionLifetimeTextBox.Text, out var connectionLifetime))
			{
				connectionLifetime = 0;
			}
			if (!int.TryParse(statementCacheSizeTextBox.Text, out var statementCacheSize))
			{
				statementCacheSize = 0;
			}
			if (!int.TryParse(connectionTimeoutTextBox.Text, out var connectionTimeout))
			{
				connectionTimeout = 15;
			}
			if (!int.TryParse(commandTimeoutTextBox.Text, out var commandTimeout))
			{
				commandTimeout = 120;
			}
			if (!long.TryParse(fetchSizeTextBox.Text, out var fetchSize))
			{
				fetchSize = 131072L;
			}
			// Descriptor mode ignores the server combo and SID/service controls entirely.
			if (connectDescriptorRadioButton.Checked)
			{
				connectionSettings = new ConnectDescriptorConnectionSettings(connectDescriptor, credentials != null, connectionLifetime, haEventsCheckBox.Checked, loadBalancingCheckBox.Checked, statementCachePurgeCheckBox.Checked, statementCacheSize, proxyUserIdTextBox.Text, proxyPasswordTextBox.Text, connectionTimeout, commandTimeout, fetchSize);
				return;
			}

			GetUIServerAndPort(out var server, out var port);
			connectionSettings = new DefaultConnectionSettings(server, port, sidOrServiceTextBox.Text, sidOrServiceComboBox.SelectedIndex == 0, credentials != null, connectionLifetime, haEventsCheckBox.Checked, loadBalancingCheckBox.Checked, statementCachePurgeCheckBox.Checked, statementCacheSize, proxyUserIdTextBox.Text, proxyPasswordTextBox.Text, connectionTimeout, commandTimeout, fetchSize);
		}

		private void SaveUIToModel()
		{
			// In descriptor mode the builder's Server, Port, Service and UseSid keep their earlier
			// values.
			if (connectDescriptorRadioButton.Checked)
			{
				model.Builder.UseConnectDescriptor = true;
				model.Builder.ConnectDescriptor = connectDescriptor;
			}
			else
			{
				GetUIServerAndPort(out var server, out var port);
				model.Builder.UseConnectDescriptor = false;
				model.Builder.Server = server;
				model.Builder.Port = port;
				model.Builder.Service = sidOrServiceTextBox.Text;
				model.Builder.UseSid = sidOrServiceComboBox.SelectedIndex == 0;
			}

			// UseDatabase is true for Oracle authentication. Choosing Windows authentication nulls
			// any stored user ID and password.
			model.Builder.UseDatabase = authenticationComboBox.SelectedIndex != 0;
			if (authenticationComboBox.SelectedIndex == 0)
			{
				model.CredentialSettings.UseDatabaseCredentials = false;
				model.CredentialSettings.UserId = null;
				model.CredentialSettings.Password = null;
			}
			else
			{
				model.CredentialSettings.UseDatabaseCredentials = true;
				model.CredentialSettings.UserId = usernameTextBox.Text;
				model.CredentialSettings.Password = passwordTextBox.Text;
			}

			// Strict parses in the current culture; this method runs only from the Connect success
			// callback, after CheckValidateInput has accepted these texts.
			model.Builder.ConnectionLifetime = int.Parse(connectionLifetimeTextBox.Text, CultureInfo.CurrentCulture);
			model.Builder.HAEvents = haEventsCheckBox.Checked;
			model.Builder.LoadBalancing = loadBalancingCheckBox.Checked;

			model.Builder.StatementCachePurge = statementCachePurgeCheckBox.Checked;
			model.Builder.StatementCacheSize = int.Parse(statementCacheSizeTextBox.Text, CultureInfo.CurrentCulture);

			model.Builder.ProxyUserId = proxyUserIdTextBox.Text;
			model.Builder.ProxyPassword = proxyPasswordTextBox.Text;

			model.Builder.ConnectionTimeout = int.Parse(connectionTimeoutTextBox.Text, CultureInfo.CurrentCulture);
			model.Builder.CommandTimeout = int.Parse(commandTimeoutTextBox.Text, CultureInfo.CurrentCulture);
			model.Builder.FetchSize = long.Parse(fetchSizeTextBox.Text, CultureInfo.CurrentCulture);
		}

		private void OnServerRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}

		private void OnServerNameComboBoxChanged(object sender, EventArgs e)
		{
			if (updatingProgrammatically)
			{
				return;
			}

			updatingProgrammatically = true;
			try
			{
				GetUIServerAndPort(out var server, out var port);
				// If the typed server and port match the model's server-mode settings, the model's
				// own values are restored; otherwise the recent-server defaults apply when an
				// entry exists.
				if (!model.Builder.UseConnectDescriptor && server == model.Builder.Server && port == model.Builder.Port)
				{
					ApplySidOrServicePartOfModelToUI();
					ApplyAuthenticationPartOfModelToUI();
					ApplyAdvancedSettingsPartOfModelToUI();
				}
				else
				{
					ApplyServerMruToUI();
				}
			}
			finally
			{
				updatingProgrammatically = false;
			}
			EnableOrDisableControls();
		}

		private void OnSidOrServiceComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}

		private void OnSidOrServiceTextBoxTextChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}

		private void OnEditConnectDescriptorButtonClicked(object sender, EventArgs e)
		{
			// Only an OK result replaces the descriptor; cancelling leaves it unchanged.
			using (var connectDescriptorDialog = new EditConnectDescriptorDialog(connectDescriptor))
			{
				if (connectDescriptorDialog.ShowDialog(this) == DialogResult.OK)
				{
					connectDescriptor = connectDescriptorDialog.ConnectDescriptor;
					EnableOrDisableControls();
				}
			}
		}

		private void OnAuthenticationChanged(object sender, EventArgs e)
		{
			// Also runs on programmatic index changes. AssignDefaultValue's index 0 caches empty
			// strings, and ApplyAuthenticationPartOfModelToUI overwrites the restored text right
			// after.
			if (authenticationComboBox.SelectedIndex == 0)
			{
				cachedUserName = usernameTextBox.Text;
				cachedPassword = passwordTextBox.Text;

				usernameTextBox.Text = string.Empty;
				passwordTextBox.Text = string.Empty;
			}
			else
			{
				usernameTextBox.Text = cachedUserName ?? string.Empty;
				passwordTextBox.Text = cachedPassword ?? string.Empty;
			}

			EnableOrDisableControls();
		}

		private void UsernameTextBoxTextChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}

		/// <summary>
		/// Need a seperate method for statementCachePurgeCheckBox.CheckedChanged 
		/// since in the Visual Stdudio form designer, it cannot directly assign one method to two isolated events.
		/// </summary>
		/// <param name="sender"> the object who raised the event</param>
		/// <param name="e"> the event</param>
		private void OnValueChange(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}

		private void OnConnect(object sender, EventArgs e)
		{
			if (!CheckValidateInput())
			{
				// Keeps the form open so the user can correct the fields marked by the error
				// provider.
				DialogResult = DialogResult.None; //prevent from closing window
				return;
			}
			BuildSettingsFromUI(out var connectionSettings, out var credentials);
			// The first delegate does the test; a returned error is thrown as
			// DataAdapterMethodException so the error delegate can show its message. When Start
			// returns false, the enabled state is refreshed here.
			if (!asyncTaskManager.Start(() =>
			{
				var error = OracleAdapterConnection.TestConnection(credentials, connectionSettings);
				if (error != null)
				{
					throw new DataAdapterMethodException(error);
				}
			}, () =>
			{
				// Success path: the model is updated only after the test passes, so a failed or
				// cancelled attempt leaves it untouched.
				SaveUIToModel();
				if (connectDescriptorRadioButton.Checked)
				{
					// The second argument is the integrated-mode flag, the inverse of UseDatabase.
					mruPreference.AddUsed(model.Builder.ConnectDescriptor, !model.Builder.UseDatabase);
				}
				else
				{
					mruPreference.AddUsed(model.Builder.Server, !model.Builder.UseDatabase, model.Builder.Service, model.Builder.Port, model.Builder.UseSid);
				}

				mruPreference.Save();
				DialogResult = DialogResult.OK;
			}, exception =>
			{
				// Adapter errors show their own short message and details. Any other exception
				// shows a failed-connection message naming the server text. A null argument clears
				// both.
				if (exception is DataAdapterMethodException dataAdapterMethodException)
				{
					asynchronousTaskStatusIndicator.DisplayErrorMessage = dataAdapterMethodException.Error.GetShortDisplayMessage();
					asynchronousTaskStatusIndicator.ErrorDetails = dataAdapterMethodException.Error.GetErrorDetails();
				}
				else if (exception != null)
				{
					asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Format(CultureInfo.CurrentCulture, Elteno.Dxp.Forms.Data.Access.Properties.Resources.AdapterLoginDialogFailedConnection, serverNameComboBox.Text);
					asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
				}
				else
				{
					asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
					asynchronousTaskStatusIndicator.ErrorDetails = null;
				}
				EnableOrDisableControls();
			}))
			{
				EnableOrDisableControls();
			}
		}

		/// <summary>
		/// cancelButton carries DialogResult.Cancel, so clicking it normally closes the form. While
		/// a test runs, the result is reset to None and the task is cancelled instead.
		/// </summary>
		private void OnCancel(object sender, EventArgs e)
		{
			if (asyncTaskManager.IsRunning)
			{
				DialogResult = DialogResult.None;
				asyncTaskManager.Cancel();
			}
		}

		private void OnHelp(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Check whether values are input in a valid format.
		/// </summary>
		/// <returns>
		/// True, if all settings are left with valid values as input.
		/// </returns>
		private bool CheckValidateInput()
		{
			// Every field is checked without stopping at the first failure, so each bad field gets
			// an error icon. Lifetime and cache size may be 0; the two timeouts and the fetch size
			// must be positive. For example, "-1" lifetime fails and "0" command timeout fails.
			validateErrorProvider.Clear();
			var validateInput = true;

			if (!int.TryParse(connectionLifetimeTextBox.Text, out var connectionLifetime) || connectionLifetime < 0)
			{
				SetErrorProvider(connectionLifetimeTextBox);
				validateInput = false;
			}

			if (!int.TryParse(statementCacheSizeTextBox.Text, out var statementCacheSize) || statementCacheSize < 0)
			{
				SetErrorProvider(statementCacheSizeTextBox);
				validateInput = false;
			}

			if (!int.TryParse(connectionTimeoutTextBox.Text, out var connectionTimeout) || connectionTimeout <= 0)
			{
				SetErrorProvider(connectionTimeoutTextBox);
				validateInput = false;
			}
			if (!int.TryParse(commandTimeoutTextBox.Text, out var commandTimeout) || commandTimeout <= 0)
			{
				SetErrorProvider(commandTimeoutTextBox);
				validateInput = false;
			}

			if (!long.TryParse(fetchSizeTextBox.Text, out var fetchSize) || fetchSize <= 0)
			{
				SetErrorProvider(fetchSizeTextBox);
				validateInput = false;
			}

			return validateInput;
		}

		private void SetErrorProvider(Control control)
		{
			// Index 1 is the advanced tab, added second in InitializeComponent. When several
			// fields fail, the last one checked keeps focus.
			tabControl.SelectedIndex = 1;
			control.Focus();
			validateErrorProvider.SetIconPadding(control, -17);
			validateErrorProvider.SetError(control, Resources.ValidateInputMsg);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// The container holds the task manager, status indicator and error provider, which
			// were constructed with it in InitializeComponent.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout from resources and wires the events that keep the enabled state
		/// current: server combo text, authentication selection, user name text, SID/service combo
		/// and text, the statement cache purge box, and the server radio button. Because the server
		/// radio button shares the general tab with the descriptor button, switching between them
		/// raises the server button's CheckedChanged, so only that button needs a handler.
		/// connectButton and cancelButton are set as the form's accept and cancel buttons.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			var resources = new ComponentResourceManager(typeof(OracleConnectionDialog));
			connectButton = new Button();
			cancelButton = new Button();
			asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(components);
			asyncTaskManager = new AsynchronousTaskManager(components);
			serverNameComboBox = new ComboBox();
			authenticationComboBox = new ComboBox();
			authenticationLabel = new Label();
			usernameTextBox = new TextBox();
			passwordLabel = new Label();
			usernameLabel = new Label();
			passwordTextBox = new TextBox();
			sidOrServiceTextBox = new TextBox();
			sidOrServiceComboBox = new ComboBox();
			helpButton = new Button();
			helpProvider = new DxpHelpProvider();
			connectionLifetimeTextBox = new TextBox();
			haEventsCheckBox = new CheckBox();
			loadBalancingCheckBox = new CheckBox();
			statementCachePurgeCheckBox = new CheckBox();
			statementCacheSizeTextBox = new TextBox();
			proxyUserIdTextBox = new TextBox();
			proxyPasswordTextBox = new TextBox();
			connectionTimeoutTextBox = new TextBox();
			commandTimeoutTextBox = new TextBox();
			tabControl = new TabControl();
			generalTabPage = new TabPage();
			editConnectDescriptorButton = new Button();
			connectDescriptorRadioButton = new RadioButton();
			serverRadioButton = new RadioButton();
			connectionTypeLabel = new Label();
			connUsingLabel = new Label();
			advancedTabPage = new TabPage();
			fetchSizeTextBox = new TextBox();
			fetchSizeLabel = new Label();
			connectionLifetimeLabel = new Label();
			statementCacheSizeLabel = new Label();
			proxyUserIdLabel = new Label();
			proxyPasswordLabel = new Label();
			connectionTimeoutLabel = new Label();
			commandTimeoutLabel = new Label();
			validateErrorProvider = new ErrorProvider(components);
			tabControl.SuspendLayout();
			generalTabPage.SuspendLayout();
			advancedTabPage.SuspendLayout();
			((ISupportInitialize)validateErrorProvider).BeginInit();
			SuspendLayout();
			// 
			// connectButton
			// 
			resources.ApplyResources(connectButton, "connectButton");
			connectButton.Name = "connectButton";
			connectButton.UseVisualStyleBackColor = true;
			connectButton.Click += new EventHandler(OnConnect);
			// 
			// cancelButton
			// 
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			helpProvider.SetShowHelp(cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
			cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += new EventHandler(OnCancel);
			// 
			// asynchronousTaskStatusIndicator
			// 
			asynchronousTaskStatusIndicator.AsynchronousTaskManager = asyncTaskManager;
			asynchronousTaskStatusIndicator.ErrorDetails = null;
			resources.ApplyResources(asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			// 
			// serverNameComboBox
			// 
			serverNameComboBox.FormattingEnabled = true;
			resources.ApplyResources(serverNameComboBox, "serverNameComboBox");
			serverNameComboBox.Name = "serverNameComboBox";
			serverNameComboBox.TextChanged += new EventHandler(OnServerNameComboBoxChanged);
			// 
			// authenticationComboBox
			// 
			authenticationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			authenticationComboBox.FormattingEnabled = true;
			resources.ApplyResources(authenticationComboBox, "authenticationComboBox");
			authenticationComboBox.Name = "authenticationComboBox";
			authenticationComboBox.SelectedIndexChanged += new EventHandler(OnAuthenticationChanged);
			// 
			// authenticationLabel
			// 
			resources.ApplyResources(authenticationLabel, "authenticationLabel");
			authenticationLabel.Name = "authenticationLabel";
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(usernameTextBox, "usernameTextBox");
			usernameTextBox.Name = "usernameTextBox";
			usernameTextBox.TextChanged += new EventHandler(UsernameTextBoxTextChanged);
			// 
			// passwordLabel
			// 
			resources.ApplyResources(passwordLabel, "passwordLabel");
			passwordLabel.Name = "passwordLabel";
			// 
			// usernameLabel
			// 
			resources.ApplyResources(usernameLabel, "usernameLabel");
			usernameLabel.Name = "usernameLabel";
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(passwordTextBox, "passwordTextBox");
			passwordTextBox.Name = "passwordTextBox";
			passwordTextBox.UseSystemPasswordChar = true;
			// 
			// sidOrServiceTextBox
			// 
			resources.ApplyResources(sidOrServiceTextBox, "sidOrServiceTextBox");
			sidOrServiceTextBox.Name = "sidOrServiceTextBox";
			sidOrServiceTextBox.TextChanged += new EventHandler(OnSidOrServiceTextBoxTextChanged);
			// 
			// sidOrServiceComboBox
			// 
			sidOrServiceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			sidOrServiceComboBox.FormattingEnabled = true;
			resources.ApplyResources(sidOrServiceComboBox, "sidOrServiceComboBox");
			sidOrServiceComboBox.Name = "sidOrServiceComboBox";
			sidOrServiceComboBox.SelectedIndexChanged += new EventHandler(OnSidOrServiceComboBoxSelectedIndexChanged);
			// 
			// helpButton
			// 
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += new EventHandler(OnHelp);
			// 
			// helpProvider
			// 
			resources.ApplyResources(helpProvider, "helpProvider");
			// 
			// connectionLifetimeTextBox
			// 
			resources.ApplyResources(connectionLifetimeTextBox, "connectionLifetimeTextBox");
			connectionLifetimeTextBox.Name = "connectionLifetimeTextBox";
			// 
			// haEventsCheckBox
			// 
			resources.ApplyResources(haEventsCheckBox, "haEventsCheckBox");
			haEventsCheckBox.Name = "haEventsCheckBox";
			// 
			// loadBalancingCheckBox
			// 
			resources.ApplyResources(loadBalancingCheckBox, "loadBalancingCheckBox");
			loadBalancingCheckBox.Name = "loadBalancingCheckBox";
			// 
			// statementCachePurgeCheckBox
			// 
			resources.ApplyResources(statementCachePurgeCheckBox, "statementCachePurgeCheckBox");
			statementCachePurgeCheckBox.Name = "statementCachePurgeCheckBox";
			statementCachePurgeCheckBox.CheckedChanged += new EventHandler(OnValueChange);
			// 
			// statementCacheSizeTextBox
			// 
			resources.ApplyResources(statementCacheSizeTextBox, "statementCacheSizeTextBox");
			statementCacheSizeTextBox.Name = "statementCacheSizeTextBox";
			// 
			// proxyUserIdTextBox
			// 
			resources.ApplyResources(proxyUserIdTextBox, "proxyUserIdTextBox");
			proxyUserIdTextBox.Name = "proxyUserIdTextBox";
			// 
			// proxyPasswordTextBox
			// 
			resources.ApplyResources(proxyPasswordTextBox, "proxyPasswordTextBox");
			proxyPasswordTextBox.Name = "proxyPasswordTextBox";
			proxyPasswordTextBox.UseSystemPasswordChar = true;
			// 
			// connectionTimeoutTextBox
			// 
			resources.ApplyResources(connectionTimeoutTextBox, "connectionTimeoutTextBox");
			connectionTimeoutTextBox.Name = "connectionTimeoutTextBox";
			// 
			// commandTimeoutTextBox
			// 
			resources.ApplyResources(commandTimeoutTextBox, "commandTimeoutTextBox");
			commandTimeoutTextBox.Name = "commandTimeoutTextBox";
			// 
			// tabControl
			// 
			resources.ApplyResources(tabControl, "tabControl");
			tabControl.Controls.Add(generalTabPage);
			tabControl.Controls.Add(advancedTabPage);
			tabControl.Name = "tabControl";
			tabControl.SelectedIndex = 0;
			// 
			// generalTabPage
			// 
			generalTabPage.Controls.Add(editConnectDescriptorButton);
			generalTabPage.Controls.Add(connectDescriptorRadioButton);
			generalTabPage.Controls.Add(serverRadioButton);
			generalTabPage.Controls.Add(connectionTypeLabel);
			generalTabPage.Controls.Add(serverNameComboBox);
			generalTabPage.Controls.Add(connUsingLabel);
			generalTabPage.Controls.Add(sidOrServiceComboBox);
			generalTabPage.Controls.Add(sidOrServiceTextBox);
			generalTabPage.Controls.Add(authenticationLabel);
			generalTabPage.Controls.Add(authenticationComboBox);
			generalTabPage.Controls.Add(usernameLabel);
			generalTabPage.Controls.Add(usernameTextBox);
			generalTabPage.Controls.Add(passwordLabel);
			generalTabPage.Controls.Add(passwordTextBox);
			generalTabPage.Controls.Add(asynchronousTaskStatusIndicator);
			resources.ApplyResources(generalTabPage, "generalTabPage");
			generalTabPage.Name = "generalTabPage";
			generalTabPage.UseVisualStyleBackColor = true;
			// 
			// editConnectDescriptorButton
			// 
			resources.ApplyResources(editConnectDescriptorButton, "editConnectDescriptorButton");
			editConnectDescriptorButton.Name = "editConnectDescriptorButton";
			editConnectDescriptorButton.UseVisualStyleBackColor = true;
			editConnectDescriptorButton.Click += new EventHandler(OnEditConnectDescriptorButtonClicked);
			// 
			// connectDescriptorRadioButton
			// 
			resources.ApplyResources(connectDescriptorRadioButton, "connectDescriptorRadioButton");
			connectDescriptorRadioButton.Name = "connectDescriptorRadioButton";
			connectDescriptorRadioButton.TabStop = true;
			connectDescriptorRadioButton.UseVisualStyleBackColor = true;
			// 
			// serverRadioButton
			// 
			resources.ApplyResources(serverRadioButton, "serverRadioButton");
			serverRadioButton.Name = "serverRadioButton";
			serverRadioButton.TabStop = true;
			serverRadioButton.UseVisualStyleBackColor = true;
			serverRadioButton.CheckedChanged += new EventHandler(OnServerRadioButtonCheckedChanged);
			// 
			// connectionTypeLabel
			// 
			resources.ApplyResources(connectionTypeLabel, "connectionTypeLabel");
			connectionTypeLabel.Name = "connectionTypeLabel";
			// 
			// connUsingLabel
			// 
			resources.ApplyResources(connUsingLabel, "connUsingLabel");
			connUsingLabel.Name = "connUsingLabel";
			// 
			// advancedTabPage
			// 
			advancedTabPage.Controls.Add(fetchSizeTextBox);
			advancedTabPage.Controls.Add(fetchSizeLabel);
			advancedTabPage.Controls.Add(connectionLifetimeLabel);
			advancedTabPage.Controls.Add(connectionLifetimeTextBox);
			advancedTabPage.Controls.Add(haEventsCheckBox);
			advancedTabPage.Controls.Add(loadBalancingCheckBox);
			advancedTabPage.Controls.Add(statementCachePurgeCheckBox);
			advancedTabPage.Controls.Add(statementCacheSizeLabel);
			advancedTabPage.Controls.Add(statementCacheSizeTextBox);
			advancedTabPage.Controls.Add(proxyUserIdLabel);
			advancedTabPage.Controls.Add(proxyUserIdTextBox);
			advancedTabPage.Controls.Add(proxyPasswordLabel);
			advancedTabPage.Controls.Add(proxyPasswordTextBox);
			advancedTabPage.Controls.Add(connectionTimeoutLabel);
			advancedTabPage.Controls.Add(connectionTimeoutTextBox);
			advancedTabPage.Controls.Add(commandTimeoutLabel);
			advancedTabPage.Controls.Add(commandTimeoutTextBox);
			resources.ApplyResources(advancedTabPage, "advancedTabPage");
			advancedTabPage.Name = "advancedTabPage";
			advancedTabPage.UseVisualStyleBackColor = true;
			// 
			// fetchSizeTextBox
			// 
			resources.ApplyResources(fetchSizeTextBox, "fetchSizeTextBox");
			fetchSizeTextBox.Name = "fetchSizeTextBox";
			// 
			// fetchSizeLabel
			// 
			resources.ApplyResources(fetchSizeLabel, "fetchSizeLabel");
			fetchSizeLabel.Name = "fetchSizeLabel";
			// 
			// connectionLifetimeLabel
			// 
			resources.ApplyResources(connectionLifetimeLabel, "connectionLifetimeLabel");
			connectionLifetimeLabel.Name = "connectionLifetimeLabel";
			// 
			// statementCacheSizeLabel
			// 
			resources.ApplyResources(statementCacheSizeLabel, "statementCacheSizeLabel");
			statementCacheSizeLabel.Name = "statementCacheSizeLabel";
			// 
			// proxyUserIdLabel
			// 
			resources.ApplyResources(proxyUserIdLabel, "proxyUserIdLabel");
			proxyUserIdLabel.Name = "proxyUserIdLabel";
			// 
			// proxyPasswordLabel
			// 
			resources.ApplyResources(proxyPasswordLabel, "proxyPasswordLabel");
			proxyPasswordLabel.Name = "proxyPasswordLabel";
			// 
			// connectionTimeoutLabel
			// 
			resources.ApplyResources(connectionTimeoutLabel, "connectionTimeoutLabel");
			connectionTimeoutLabel.Name = "connectionTimeoutLabel";
			// 
			// commandTimeoutLabel
			// 
			resources.ApplyResources(commandTimeoutLabel, "commandTimeoutLabel");
			commandTimeoutLabel.Name = "commandTimeoutLabel";
			// 
			// validateErrorProvider
			// 
			validateErrorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			validateErrorProvider.ContainerControl = this;
			// 
			// OracleConnectionDialog
			// 
			AcceptButton = connectButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(tabControl);
			Controls.Add(helpButton);
			Controls.Add(connectButton);
			Controls.Add(cancelButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "OracleConnectionDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			tabControl.ResumeLayout(false);
			generalTabPage.ResumeLayout(false);
			generalTabPage.PerformLayout();
			advancedTabPage.ResumeLayout(false);
			advancedTabPage.PerformLayout();
			((ISupportInitialize)validateErrorProvider).EndInit();
			ResumeLayout(false);
		}
	}
}
