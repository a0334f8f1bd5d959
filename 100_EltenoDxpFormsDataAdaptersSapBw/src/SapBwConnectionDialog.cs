/*
 * Presents a modal form that collects SAP BW connection details, tests them by listing databases
 * and cubes in a background task, and writes the chosen server, database, cube, credentials and
 * timeout back into the adapter view model. Field values come from the model's builder or from the
 * most-recently-used server list, filtered by the selected connection type. Connect and catalog
 * selection each hand AsynchronousTaskManager a background action, a success callback and a
 * failure callback. A successful Connect stores a snapshot of the settings and credentials it
 * used, and IsConnected compares the current fields against that snapshot. EnableOrDisableControls
 * runs after nearly every change and decides which controls are usable and whether OK is allowed.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Drawing;
	using System.Globalization;
	using System.Linq;
	using System.Windows.Forms;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.Internals;
	using Elteno.Dxp.Data.Adapters.SapBw;
	using Elteno.Dxp.Forms.Components;
	using Elteno.Dxp.Forms.Data.Access;
	using Elteno.Dxp.Forms.Data.Adapters.SapBw.Properties;
	using Elteno.Dxp.Framework.Preferences;
	using AccessResources = Elteno.Dxp.Forms.Data.Access.Properties.Resources;

	/// <summary>
	/// OkButtonClick sets DialogResult.OK only after the builder, the credential settings and the
	/// recent-server preference have been updated; otherwise the Cancel button's designer result
	/// closes the dialog.
	/// </summary>
	internal class SapBwConnectionDialog : Form
	{
		/// <summary>
		/// These resource strings are also the combo box items, so each selection check compares
		/// against these exact strings.
		/// </summary>
		private static readonly string SapBwAuthenticationMethod = Resources.SapBwAuthenticationMethod;
		private static readonly string WindowsAuthenticationMethod = Resources.WindowsAuthenticationMethod;
		private static readonly string ApplicationServerConnectionType = Resources.ApplicationServerConnectionType;
		private static readonly string GroupServerConnectionType = Resources.GroupServerConnectionType;
		/// <summary>
		/// Fallback language used when neither the builder nor a recent server supplies a non-blank
		/// one.
		/// </summary>
		private const string DefaultLanguage = "EN";
		private readonly SapBwAdapterViewModel model;
		private readonly MostRecentSapBwServers mruPreference;
		/// <summary>
		/// Cube lists keyed by database unique name; each successful Connect resets it to a single
		/// entry, and it grows as other databases are picked.
		/// </summary>
		private readonly Dictionary<string, IDictionary<string, string>> cubesCache = new Dictionary<string, IDictionary<string, string>>();
		/// <summary>
		/// Guards connectSettings and connectCredentials, which the Connect success callback writes
		/// and IsConnected reads.
		/// </summary>
		private readonly object myLock = new object();
		/// <summary>
		/// Settings of the last successful Connect; while it is null, IsConnected is false.
		/// </summary>
		private SapBwConnectionSettings connectSettings;
		private AdapterCredentialsValue connectCredentials;
		/// <summary>
		/// Result of the last timeout check made while typing; OK stays disabled while it is false.
		/// </summary>
		private bool validOperationsTimeout = true;
		/// <summary>
		/// Typed credentials are kept here while Windows authentication is chosen, because
		/// EnableOrDisableControls overwrites both boxes with placeholder values in that mode.
		/// </summary>
		private string cachedUserName;
		private string cachedPassword;
		/// <summary>
		/// SNC partner name kept while the SAP BW method is chosen, since switching to it empties
		/// the box.
		/// </summary>
		private string cachedSncPartnerName;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label databaseNameLabel;
		private System.Windows.Forms.Button connectButton;
		private System.Windows.Forms.ComboBox serverNameComboBox;
		private System.Windows.Forms.Label serverNameLabel;
		private System.Windows.Forms.Label cubeNameLabel;
		private System.Windows.Forms.Button helpButton;
		private DxpHelpProvider helpProvider;
		private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private AsynchronousTaskManager asynchronousTaskManager;
		private System.Windows.Forms.TextBox usernameTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label clientLabel;
		private System.Windows.Forms.TextBox clientTextBox;
		private System.Windows.Forms.TextBox systemNumberTextBox;
		private System.Windows.Forms.Label systemNumberLabel;
		private System.Windows.Forms.ComboBox authMethodComboBox;
		private System.Windows.Forms.Label authMethodLabel;
		private System.Windows.Forms.TextBox sncPartnerNameTextBox;
		private System.Windows.Forms.Label sncPartnerNameLabel;
		private VirtualComboBox catalogSelectorBox;
		private VirtualComboBox cubeSelectorBox;
		private System.Windows.Forms.Label languageLabel;
		private System.Windows.Forms.TextBox languageTextBox;
		private System.Windows.Forms.ComboBox connectionTypeComboBox;
		private System.Windows.Forms.Label connectionTypeLabel;
		private System.Windows.Forms.TextBox groupServerNameTextBox;
		private System.Windows.Forms.Label groupServerNameLabel;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage generalTabPage;
		private System.Windows.Forms.TabPage advancedTabPage;
		private System.Windows.Forms.Label operationTimeoutLabel;
		private System.Windows.Forms.TextBox operationTimeoutTextBox;
		private System.Windows.Forms.ErrorProvider errorProvider;

		/// <summary>
		/// Fills the form from the model's builder and credential settings; the model's execution
		/// context must provide a PreferenceManager.
		/// </summary>
		public SapBwConnectionDialog(SapBwAdapterViewModel model)
			: this()
		{
			this.model = model;
			var preferenceManager = this.model.ExecutionContext.GetService<PreferenceManager>();
			this.mruPreference = preferenceManager.GetPreference<MostRecentSapBwServers>();

			SapBwAdapterBuilder builder = this.model.Builder;
			double operationTimeout = SapBwClientManager.DefaultOperationTimeout;

			// The handler is detached while the type is set from the builder, because it would
			// clear the server list, copy the first recent server into the fields and reset the
			// timeout.
			this.connectionTypeComboBox.SelectedIndexChanged -= this.ConnectionTypeComboBoxSelectedIndexChanged;
			this.connectionTypeComboBox.SelectedIndex = builder.ConnectionType == SapBwConnectionType.ApplicationServer ? 0 : 1;
			this.connectionTypeComboBox.SelectedIndexChanged += this.ConnectionTypeComboBoxSelectedIndexChanged;
			// Must run after the connection type is set, since the filter reads the currently
			// selected type each time it is enumerated.
			var mruOfSelectedType = this.GetRecentServersOfSelectedType();
			this.serverNameComboBox.Items.AddRange(mruOfSelectedType.ToArray());

			// With no server in the builder, the first recent server is selected; this raises
			// SelectedIndexChanged, and HandleServerNameChanged then fills the other fields.
			if (string.IsNullOrEmpty(builder.ServerName) && this.serverNameComboBox.Items.Count > 0)
			{
			this.serverNameComboBox.SelectedIndex = 0;
			}
			else
			{
			this.serverNameComboBox.Text = builder.ServerName;

			// A negative builder value keeps the default; the builder's timeout is only read in
			// this branch.
			if (builder.OperationTimeout >= 0)
			{
			operationTimeout = builder.OperationTimeout;
			}
			}

			// Stored user name and password are shown only when the model uses database
			// credentials.
			if (this.model.CredentialSettings.UseDatabaseCredentials)
			{
			this.usernameTextBox.Text = this.model.CredentialSettings.UserId ?? string.Empty;
			this.passwordTextBox.Text = this.model.CredentialSettings.Password ?? string.Empty;
			}

			// Milliseconds become minutes with up to three decimals, e.g. 90000 gives 1.5 and
			// 600000 gives 10; the invariant culture keeps the dot that CheckOperationTimeout
			// parses.
			this.operationTimeoutTextBox.Text = (operationTimeout / 60000d).ToString("#.###", CultureInfo.InvariantCulture);
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Builds the controls and the two fixed combo box lists; the public constructor chains
		/// here before reading the model.
		/// </summary>
		private SapBwConnectionDialog()
		{
			this.InitializeComponent();
			this.languageTextBox.Text = Localization.FormatInvariant(DefaultLanguage);
			this.PopulateConnectionTypeComboBox();
			this.PopulateAuthMethodComboBox();
			// A negative padding of the icon width plus the current padding draws the error icon
			// over the right end of the timeout box instead of beside it.
			int iconWidth = this.errorProvider.Icon.Width;
			int iconPaddingLeft = this.errorProvider.GetIconPadding(this.operationTimeoutTextBox);
			this.errorProvider.SetIconPadding(this.operationTimeoutTextBox, -(iconPaddingLeft + iconWidth));
		}

		private bool IsIntegratedSecuritySelected
		{
			// False when no item is selected, since Equals against null fails.
			get { return WindowsAuthenticationMethod.Equals(this.authMethodComboBox.SelectedItem); }
		}

		private bool IsApplicationServerSelected
		{
			get { return ApplicationServerConnectionType.Equals(this.connectionTypeComboBox.SelectedItem); }
		}

		/// <summary>
		/// True only when a Connect has succeeded and every field that went into it still holds the
		/// same text, so any edit after connecting disables the catalog, cube, timeout and OK
		/// controls.
		/// </summary>
		private bool IsConnected
		{
			get
			{
				SapBwConnectionSettings connectSettings;
				AdapterCredentialsValue connectCredentials;
				// Settings and credentials are copied as one pair under the lock and compared
				// outside it.
				lock (this.myLock)
				{
					connectSettings = this.connectSettings;
					if (connectSettings == null)
					{
						return false;
					}

					connectCredentials = this.connectCredentials;
				}

				// The stored settings must be of the type matching the selected connection type,
				// so after a type switch they match again only after a new Connect.
				if (this.IsApplicationServerSelected)
				{
					var applicationServerConnectionSettings = connectSettings as SapBwApplicationServerConnectionSettings;
					if (applicationServerConnectionSettings == null)
					{
						return false;
					}

					// Comparison is ordinal, so a change of case or an added space also counts as
					// a different connection.
					if (!this.serverNameComboBox.Text.Equals(applicationServerConnectionSettings.ServerAddress, StringComparison.Ordinal) ||
						!this.clientTextBox.Text.Equals(applicationServerConnectionSettings.Client, StringComparison.Ordinal) ||
						!this.systemNumberTextBox.Text.Equals(applicationServerConnectionSettings.SystemNumber, StringComparison.Ordinal))
					{
						return false;
					}
				}
				else
				{
					var loadBalancerConnectionSettings = connectSettings as SapBwLoadBalancerConnectionSettings;
					if (loadBalancerConnectionSettings == null)
					{
						return false;
					}

					// For group servers, the system number box is compared with SystemId.
					if (!this.serverNameComboBox.Text.Equals(loadBalancerConnectionSettings.HostAddress, StringComparison.Ordinal) ||
						!this.groupServerNameTextBox.Text.Equals(loadBalancerConnectionSettings.Group, StringComparison.Ordinal) ||
						!this.clientTextBox.Text.Equals(loadBalancerConnectionSettings.Client, StringComparison.Ordinal) ||
						!this.systemNumberTextBox.Text.Equals(loadBalancerConnectionSettings.SystemId, StringComparison.Ordinal))
					{
						return false;
					}
				}

				// With Windows authentication, only the SNC partner name is compared, as
				// Credentials yields null then and no user name or password was stored.
				if (this.IsIntegratedSecuritySelected)
				{
					if (!connectSettings.IntegratedSecurity)
					{
						return false;
					}

					if (!this.sncPartnerNameTextBox.Text.Equals(connectSettings.SncPartnerName, StringComparison.Ordinal))
					{
						return false;
					}
				}
				else if (connectCredentials == null || !this.usernameTextBox.Text.Equals(connectCredentials.Username, StringComparison.Ordinal) || !this.passwordTextBox.Text.Equals(connectCredentials.Password, StringComparison.Ordinal))
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Null means Windows authentication; callers pass credentials == null as the integrated
		/// security flag.
		/// </summary>
		private AdapterCredentialsValue Credentials
		{
			get
			{
				if (!this.IsIntegratedSecuritySelected)
				{
					return new AdapterCredentialsValue(this.usernameTextBox.Text, this.passwordTextBox.Text);
				}

				return null;
			}
		}

		private string SelectedDatabaseKey
		{
			get { return GetSelectedKey(this.catalogSelectorBox); }
		}

		private string SelectedCubeKey
		{
			get { return GetSelectedKey(this.cubeSelectorBox); }
		}

		/// <summary>
		/// Returns the item's Name, which SelectorBoxItem maps to the dictionary key, or null when
		/// nothing is selected.
		/// </summary>
		private static string GetSelectedKey(VirtualComboBox selectorBox)
		{
			if (selectorBox.SelectedItem != null)
			{
				return selectorBox.SelectedItem.Name;
			}

			return null;
		}

		/// <summary>
		/// selectedKey must be null or a key of dictionary, because the lookup by index throws
		/// otherwise; null selects the first entry when there is one, and an empty dictionary gets
		/// no selection.
		/// </summary>
		private static void PopulateSelectorBox(VirtualComboBox selectorBox, IDictionary<string, string> dictionary, string selectedKey, EventHandler onSelectedItemChanged)
		{
			// Clear to be able to repopulate
			selectorBox.SelectedItemChanged -= onSelectedItemChanged;
			// With the handler detached, refilling does not start another cube load; finally
			// reattaches it even if the lookup throws.
			try
			{
				var items = dictionary.Select(kvp => new SelectorBoxItem(kvp.Key, kvp.Value));
				selectorBox.Items = new VirtualComboBoxItemCollection(items);

				if (selectedKey == null && selectorBox.Items.Count > 0)
				{
					selectorBox.SelectedIndex = 0;
				}
				else if (selectedKey != null)
				{
					string displayName = dictionary[selectedKey];
					selectorBox.SelectedItem = new SelectorBoxItem(selectedKey, displayName);
				}
			}
			finally
			{
				selectorBox.SelectedItemChanged += onSelectedItemChanged;
			}
		}

		/// <summary>
		/// Fills the fields for a newly chosen server. When the builder has a server name, a
		/// non-blank builder value wins over the recent entry's value. When it has none, only the
		/// recent entry and the defaults are used.
		/// </summary>
		private void HandleServerNameChanged()
		{
			MostRecentSapBwServers.RecentServer recentServer = this.GetSelectedRecentServer();
			// The connection type is taken from the builder, not from the combo box.
			bool isApplicationServerConnected = this.model.Builder.ConnectionType == SapBwConnectionType.ApplicationServer;

			if (!string.IsNullOrEmpty(this.model.Builder.ServerName))
			{
			// For example, a blank builder client and a recent entry client of 100 put 100 in the
			// box.
			this.SetClientTextBox(this.model.Builder.Client, recentServer);
			this.SetSystemNumberTextBox(isApplicationServerConnected ? this.model.Builder.SystemNumber : this.model.Builder.SystemId, recentServer);
			this.SetLanguageTextBox(this.model.Builder.Language, recentServer);
			this.SetSncPartnerNameTextBox(this.model.Builder.SncPartnerName, recentServer);
			// AuthMethodComboBoxSelectedIndexChanged still runs on this change, because the caller
			// does not detach it.
			this.authMethodComboBox.SelectedIndex = this.authMethodComboBox.FindStringExact(this.model.Builder.IntegratedSecurity ? WindowsAuthenticationMethod : SapBwAuthenticationMethod);

			if (!this.model.Builder.IntegratedSecurity)
			{
			// With SAP BW logon both boxes are emptied, so the credentials have to be entered
			// again.
			this.usernameTextBox.Text = this.passwordTextBox.Text = string.Empty;
			}

			// Changing the type here does not refill the server list, as the caller has detached
			// the type handler.
			this.connectionTypeComboBox.SelectedIndex = this.connectionTypeComboBox.FindStringExact(isApplicationServerConnected ? ApplicationServerConnectionType : GroupServerConnectionType);

			if (!isApplicationServerConnected)
			{
			this.SetGroupServerNameTextBox(this.model.Builder.Group, recentServer);
			}
			else
			{
			this.groupServerNameTextBox.Text = string.Empty;
			}
			}
			else
			{
			// Null text makes each setter fall back to the recent entry, then to empty or the
			// default language.
			this.SetClientTextBox(null, recentServer);
			this.SetSystemNumberTextBox(null, recentServer);
			this.SetLanguageTextBox(null, recentServer);
			this.SetSncPartnerNameTextBox(null, recentServer);

			if (recentServer != null)
			{
			// Without a builder server, the recent entry decides the authentication method and the
			// connection type.
			this.authMethodComboBox.SelectedIndex = this.authMethodComboBox.FindStringExact(recentServer.IsIntegratedSecurity ? WindowsAuthenticationMethod : SapBwAuthenticationMethod);

			if (!recentServer.IsIntegratedSecurity)
			{
			// Only the user name comes from the recent entry; the password box is emptied.
			this.usernameTextBox.Text = recentServer.Username;
			this.passwordTextBox.Text = string.Empty;
			}

			this.connectionTypeComboBox.SelectedIndex = this.connectionTypeComboBox.FindStringExact(recentServer.IsApplicationServerConnection ? ApplicationServerConnectionType : GroupServerConnectionType);
			}
			else
			{
			this.usernameTextBox.Text = this.passwordTextBox.Text = string.Empty;
			}

			// The setter yields the recent group only for a group server entry, and empty
			// otherwise.
			this.SetGroupServerNameTextBox(null, recentServer);
			}
		}

		private void SetClientTextBox(string text, MostRecentSapBwServers.RecentServer recentServer)
		{
			this.clientTextBox.Text = !string.IsNullOrWhiteSpace(text) ? text : recentServer != null ? recentServer.Client : string.Empty;
		}

		private void SetSystemNumberTextBox(string text, MostRecentSapBwServers.RecentServer recentServer)
		{
			// SystemNumber is preferred, and SystemId is used when SystemNumber is empty.
			this.systemNumberTextBox.Text = !string.IsNullOrWhiteSpace(text) ? text : recentServer != null ? string.IsNullOrEmpty(recentServer.SystemNumber) ? recentServer.SystemId : recentServer.SystemNumber : string.Empty;
		}

		private void SetGroupServerNameTextBox(string text, MostRecentSapBwServers.RecentServer recentServer)
		{
			this.groupServerNameTextBox.Text = !string.IsNullOrWhiteSpace(text) ? text : recentServer != null && !recentServer.IsApplicationServerConnection ? recentServer.Group : string.Empty;
		}

		private void SetLanguageTextBox(string text, MostRecentSapBwServers.RecentServer recentServer)
		{
			// Blank values from both sources fall back to DefaultLanguage.
			this.languageTextBox.Text = !string.IsNullOrWhiteSpace(text) ? text : recentServer != null && !string.IsNullOrWhiteSpace(recentServer.Language) ? recentServer.Language : Localization.FormatInvariant(DefaultLanguage);
		}

		private void SetSncPartnerNameTextBox(string text, MostRecentSapBwServers.RecentServer recentServer)
		{
			this.sncPartnerNameTextBox.Text = !string.IsNullOrWhiteSpace(text) ? text : recentServer != null ? recentServer.SncPartnerName : string.Empty;
			// Cached so that switching back to Windows authentication can restore it after SAP BW
			// logon has cleared the box.
			this.cachedSncPartnerName = this.sncPartnerNameTextBox.Text;
		}

		private void ServerNameComboBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		private void SapBwConnectionDialogLoad(object sender, EventArgs e)
		{
			// The title depends on which client interface SapBwClientManager reports.
			this.Text = SapBwClientManager.BapiNativeInterface ? Resources.ConnectionDialogTitleBapi : Resources.ConnectionDialogTitleOdbo;
		}

		private void ServerNameComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			// Prevent group server name setting to be removed
			this.groupServerNameTextBox.TextChanged -= this.GroupServerNameTextBoxTextChanged;

			// Prevent client setting to be removed
			this.clientTextBox.TextChanged -= this.ClientTextBoxTextChanged;

			// Prevent systemNumber setting to be removed
			this.systemNumberTextBox.TextChanged -= this.SystemNumberTextBoxTextChanged;

			// Prevent language setting to be removed
			this.languageTextBox.TextChanged -= this.LanguageTextBoxTextChanged;

			// Prevent connection type setting to be removed
			this.connectionTypeComboBox.SelectedIndexChanged -= this.ConnectionTypeComboBoxSelectedIndexChanged;

			// Prevent snc partner name setting to be removed
			this.sncPartnerNameTextBox.TextChanged -= this.SncPartnerNameTextBoxTextChanged;

			// Prevent username
			this.usernameTextBox.TextChanged -= this.UsernameTextBoxTextChanged;

			// Prevent password
			this.passwordTextBox.TextChanged -= this.PasswordTextBoxTextChanged;

			// Each detached handler would otherwise call EnableOrDisableControls once per field,
			// and the type handler would clear the list and overwrite the fields being set;
			// finally reattaches them even if filling fails.
			try
			{
				this.HandleServerNameChanged();
			}
			finally
			{
				this.groupServerNameTextBox.TextChanged += this.GroupServerNameTextBoxTextChanged;
				this.clientTextBox.TextChanged += this.ClientTextBoxTextChanged;
				this.systemNumberTextBox.TextChanged += this.SystemNumberTextBoxTextChanged;
				this.languageTextBox.TextChanged += this.LanguageTextBoxTextChanged;
				this.connectionTypeComboBox.SelectedIndexChanged += this.ConnectionTypeComboBoxSelectedIndexChanged;
				this.sncPartnerNameTextBox.TextChanged += this.SncPartnerNameTextBoxTextChanged;
				this.usernameTextBox.TextChanged += this.UsernameTextBoxTextChanged;
				this.passwordTextBox.TextChanged += this.PasswordTextBoxTextChanged;
			}

			// A single refresh once all fields are set.
			this.EnableOrDisableControls();
		}

		private void GroupServerNameTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		private void ClientTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		private void SystemNumberTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		private void LanguageTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Runs after the index has changed but before EnableOrDisableControls writes the
		/// placeholders, so on a switch to Windows the boxes still hold what the user typed.
		/// </summary>
		private void AuthMethodComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.IsIntegratedSecuritySelected)
			{
			this.cachedUserName = this.usernameTextBox.Text;
			this.cachedPassword = this.passwordTextBox.Text;
			this.sncPartnerNameTextBox.Text = this.cachedSncPartnerName ?? string.Empty;
			}
			else
			{
			// Switching to SAP BW logon restores the typed credentials, then saves and empties the
			// SNC partner name.
			this.usernameTextBox.Text = this.cachedUserName ?? string.Empty;
			this.passwordTextBox.Text = this.cachedPassword ?? string.Empty;

			this.cachedSncPartnerName = this.sncPartnerNameTextBox.Text;
			this.sncPartnerNameTextBox.Text = string.Empty;
			}

			this.EnableOrDisableControls();
		}

		private void SncPartnerNameTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		private void UsernameTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		private void PasswordTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Relabels the fields, reloads the server list for the new type and copies its first
		/// recent entry into the fields, or clears them when there is none.
		/// </summary>
		private void ConnectionTypeComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			double operationTimeout = SapBwClientManager.DefaultOperationTimeout;

			if (this.IsApplicationServerSelected)
			{
			this.serverNameLabel.Text = Resources.ServerNameLabelApplicationServer;
			this.systemNumberLabel.Text = Resources.SystemNumberLabelSystemNumber;

			// A group name only applies to group servers.
			this.groupServerNameTextBox.Text = string.Empty;
			}
			else
			{
			this.serverNameLabel.Text = Resources.ServerNameLabelMessageServer;
			this.systemNumberLabel.Text = Resources.SystemNumberLabelSystemId;
			}
			// Materialized once, so the list fill and the FirstOrDefault below see the same
			// entries.
			var mruOfSelectedType = this.GetRecentServersOfSelectedType().ToList();
			this.serverNameComboBox.Items.Clear();
			this.serverNameComboBox.Items.AddRange(mruOfSelectedType.ToArray());

			MostRecentSapBwServers.RecentServer selectedServer = mruOfSelectedType.FirstOrDefault();
			if (selectedServer != null)
			{
			this.serverNameComboBox.Text = selectedServer.ServerName;
			this.groupServerNameTextBox.Text = selectedServer.Group;
			this.clientTextBox.Text = selectedServer.Client;
			this.systemNumberTextBox.Text = string.IsNullOrEmpty(selectedServer.SystemNumber) ? selectedServer.SystemId : selectedServer.SystemNumber;
			this.sncPartnerNameTextBox.Text = selectedServer.SncPartnerName;
			// Index 0 is Windows authentication and 1 is SAP BW logon, the order in which
			// PopulateAuthMethodComboBox adds them.
			this.authMethodComboBox.SelectedIndex = selectedServer.IsIntegratedSecurity ? 0 : 1;
			}
			else
			{
			this.serverNameComboBox.Text = String.Empty;
			this.groupServerNameTextBox.Text = String.Empty;
			this.clientTextBox.Text = String.Empty;
			this.systemNumberTextBox.Text = String.Empty;
			this.sncPartnerNameTextBox.Text = String.Empty;
			this.authMethodComboBox.SelectedIndex = 0;
			}

			// Each type change resets the timeout box to the default, converted to minutes as in
			// the constructor.
			this.operationTimeoutTextBox.Text = (operationTimeout / 60000d).ToString("#.###", CultureInfo.InvariantCulture);

			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Builds settings from the current fields without an initial catalog and lists the
		/// databases in the background. It then picks a database and lists its cubes, using a
		/// second settings object that names that database.
		/// </summary>
		private void ConnectButtonClick(object sender, EventArgs e)
		{
			string serverName = this.serverNameComboBox.Text;
			string client = this.clientTextBox.Text;
			string systemNumber = this.systemNumberTextBox.Text;
			string sncPartnerName = this.sncPartnerNameTextBox.Text;
			string language = this.languageTextBox.Text;
			// Null when the group box is disabled, which is the case for application servers or
			// while a task runs.
			string group = this.groupServerNameTextBox.Enabled ? (string) this.groupServerNameTextBox.Text : null;
			AdapterCredentialsValue credentials = this.Credentials;
			IDictionary<string, string> databasesDictionary = null;
			string selectedDatabaseUniqueName = null;
			IDictionary<string, string> cubesDictionary = null;
			string selectedCubeUniqueName = null;
			bool isApplicationServerSelected = this.IsApplicationServerSelected;
			// The connection test uses the default timeout, not the value in the advanced tab.
			int operationTimeout = SapBwClientManager.DefaultOperationTimeout;

			SapBwConnectionSettings connectionSettings;
			if (isApplicationServerSelected)
			{
				connectionSettings = new SapBwApplicationServerConnectionSettings(
				serverName,
				client,
				systemNumber,
				sncPartnerName,
				language,
				credentials == null,
				null,
				null,
				null,
				null,
				operationTimeout);
			}
			else
			{
				connectionSettings = new SapBwLoadBalancerConnectionSettings(
				serverName,
				group,
				client,
				systemNumber,
				language,
				credentials == null,
				sncPartnerName,
				null,
				null,
				null,
				null,
				operationTimeout);
			}

			// Async: the first runs in the background, the second on success and the third on failure
			Action whileOperating = () =>
				{
					// The outer locals are written here through the closure and read later by
					// onSuccess.
					DataAdapterMethodError error = SapBwAdapterConnection.GetDatabases(connectionSettings, credentials, out databasesDictionary);

					if (error != null)
					{
						// Errors are raised as exceptions so that the failure callback receives
						// them.
						throw new InvalidOperationException(error.GetDetailedError());
					}

					// If this application has been used to connect to another cube, this cube is the initial one.
					if (!String.IsNullOrEmpty(this.model.Builder.CatalogName))
					{
						selectedDatabaseUniqueName = this.model.Builder.CatalogName;
					}
					else
					{
						// Order of choice: the builder's catalog, then the most recent database
						// used on this server, then $INFOCUBE.
						selectedDatabaseUniqueName = this.mruPreference.GetMostRecentDatabaseOnServer(serverName) ?? "$INFOCUBE";
					}

					// If there is a connection on the initial cube, and there were an earlier connection
					// to that cube, restore the earlier chosen cube.
					if (databasesDictionary.ContainsKey(selectedDatabaseUniqueName))
					{
						// A remembered cube is only looked up when the preferred database exists.
						// For example, with databases A and B and $INFOCUBE preferred, A is taken,
						// and its first cube becomes the selection.
						selectedCubeUniqueName = string.IsNullOrEmpty(model.Builder.CubeName) ? this.mruPreference.GetMostRecentCubeOnServer(serverName) : model.Builder.CubeName;
					}
					else if (databasesDictionary.Any())
					{
						selectedDatabaseUniqueName = databasesDictionary.First().Key;
					}
					else
					{
						// An empty database list ends the operation as a failure.
						throw new DataException(Resources.NoDatabasesAccessible);
					}

					// Get cubes
					SapBwConnectionSettings cubeConnectionSettings;
					if (isApplicationServerSelected)
					{
						cubeConnectionSettings = new SapBwApplicationServerConnectionSettings(
						serverName,
						client,
						systemNumber,
						sncPartnerName,
						language,
						credentials == null,
						selectedDatabaseUniqueName,
						null,
						null,
						null,
						operationTimeout);
					}
					else
					{
						cubeConnectionSettings = new SapBwLoadBalancerConnectionSettings(
						serverName,
						group,
						client,
						systemNumber,
						language,
						credentials == null,
						sncPartnerName,
						selectedDatabaseUniqueName,
						null,
						null,
						null,
						operationTimeout);
					}

					error = SapBwAdapterConnection.GetCubesForCurrentDatabase(cubeConnectionSettings, credentials, out cubesDictionary);
					if (error != null)
					{
						throw new InvalidOperationException(error.GetDetailedError());
					}

					// If there is a cube chosen for the selected database, use that. Otherwise, use the first
					if (selectedCubeUniqueName == null || !cubesDictionary.ContainsKey(selectedCubeUniqueName))
					{
						// Null only when the database has no cubes; onSuccess then leaves the cube
						// box unchanged.
						selectedCubeUniqueName = cubesDictionary.Keys.FirstOrDefault();
					}
				};

			Action onSuccess = () =>
				{
					lock (this.myLock)
					{
						// Stored under the lock as the snapshot that IsConnected compares against.
						this.connectSettings = connectionSettings;
						this.connectCredentials = credentials;
					}

					// Empty lists leave the boxes as they were.
					if (databasesDictionary.Count > 0)
					{
						PopulateSelectorBox(this.catalogSelectorBox, databasesDictionary, selectedDatabaseUniqueName, this.CatalogSelectorBoxSelectedItemChanged);
					}

					if (cubesDictionary.Count > 0)
					{
						PopulateSelectorBox(this.cubeSelectorBox, cubesDictionary, selectedCubeUniqueName, this.CubeSelectorBoxSelectedItemChanged);
					}

					// The cache restarts with only the database just loaded, so no list from an
					// earlier connection is reused.
					this.cubesCache.Clear();
					this.cubesCache.Add(selectedDatabaseUniqueName, cubesDictionary);

					this.EnableOrDisableControls();
					this.catalogSelectorBox.Focus();
				};

			Action<Exception> onFail = (ex) =>
				{
					// A null exception clears the indicator's error. In both cases, both
					// selections are reset.
					if (ex != null)
					{
						this.asynchronousTaskStatusIndicator.ErrorDetails = ex.Message;
						this.asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Format(CultureInfo.InvariantCulture, AccessResources.AdapterLoginDialogFailedConnection, this.serverNameComboBox.Text);
					}
					else
					{
						this.asynchronousTaskStatusIndicator.ErrorDetails = null;
						this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
					}

					// Detaching keeps the reset from starting a cube load.
					this.catalogSelectorBox.SelectedItemChanged -= this.CatalogSelectorBoxSelectedItemChanged;
					this.catalogSelectorBox.SelectedItem = null;
					this.catalogSelectorBox.SelectedItemChanged += this.CatalogSelectorBoxSelectedItemChanged;

					this.cubeSelectorBox.SelectedItemChanged -= this.CubeSelectorBoxSelectedItemChanged;
					this.cubeSelectorBox.SelectedItem = null;
					this.cubeSelectorBox.SelectedItemChanged += this.CubeSelectorBoxSelectedItemChanged;

					this.EnableOrDisableControls();
				};

			this.asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
			// When Start returns false, the controls are refreshed here directly.
			if (!this.asynchronousTaskManager.Start(whileOperating, onSuccess, onFail))
			{
				this.EnableOrDisableControls();
			}
		}

		/// <summary>
		/// Loads the cubes of the newly selected database, either from cubesCache or in a
		/// background task that uses the database as the initial catalog.
		/// </summary>
		private void CatalogSelectorBoxSelectedItemChanged(object sender, EventArgs e)
		{
			string serverName = this.serverNameComboBox.Text;
			string client = this.clientTextBox.Text;
			string systemNumber = this.systemNumberTextBox.Text;
			string sncPartnerName = this.sncPartnerNameTextBox.Text;
			string language = this.languageTextBox.Text;
			string group = this.groupServerNameTextBox.Enabled ? (string) this.groupServerNameTextBox.Text : null;
			AdapterCredentialsValue credentials = this.Credentials;

			string selectedDatabaseUniqueName = this.SelectedDatabaseKey;
			IDictionary<string, string> cubesDictionary = null;
			bool isApplicationServerSelected = this.IsApplicationServerSelected;
			int operationTimeout = SapBwClientManager.DefaultOperationTimeout;

			// Async: the first runs in the background, the second on success and the third on failure
			Action whileOperating = () =>
			{
				SapBwConnectionSettings connectionSettings;
				if (isApplicationServerSelected)
				{
					connectionSettings = new SapBwApplicationServerConnectionSettings(
						serverName,
						client,
						systemNumber,
						sncPartnerName,
						language,
						credentials == null,
						selectedDatabaseUniqueName,
						null,
						null,
						null,
						operationTimeout);
				}
				else
				{
					connectionSettings = new SapBwLoadBalancerConnectionSettings(
						serverName,
						group,
						client,
						systemNumber,
						language,
						credentials == null,
						sncPartnerName,
						selectedDatabaseUniqueName,
						null,
						null,
						null,
						operationTimeout);
				}

				DataAdapterMethodError error = SapBwAdapterConnection.GetCubesForCurrentDatabase(connectionSettings, credentials, out cubesDictionary);
				if (error != null)
				{
					throw new InvalidOperationException(error.GetDetailedError());
				}
			};

			Action onSuccess = () =>
				{
					// A cache hit also reaches here, so the key may already exist.
					if (!this.cubesCache.ContainsKey(selectedDatabaseUniqueName))
					{
						this.cubesCache.Add(selectedDatabaseUniqueName, cubesDictionary);
					}

					// The cube selection is reset to the first cube of the new database.
					PopulateSelectorBox(this.cubeSelectorBox, cubesDictionary, null, this.CubeSelectorBoxSelectedItemChanged);

					this.EnableOrDisableControls();
				};

			Action<Exception> onFail = (ex) =>
				{
					if (ex != null)
					{
						this.asynchronousTaskStatusIndicator.ErrorDetails = ex.Message;
						this.asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Format(CultureInfo.InvariantCulture, AccessResources.AdapterLoginDialogFailedConnection, this.serverNameComboBox.Text);
					}
					else
					{
						this.asynchronousTaskStatusIndicator.ErrorDetails = null;
						this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
					}

					this.EnableOrDisableControls();
				};

			// If cached, don't call "whileOperating".
			if (this.cubesCache.TryGetValue(selectedDatabaseUniqueName, out cubesDictionary))
			{
				// A cache hit completes synchronously, without the task manager.
				onSuccess();
				return;
			}

			this.asynchronousTaskStatusIndicator.BusyMessage = Resources.LoadingCubesEllipsis;
			if (!this.asynchronousTaskManager.Start(whileOperating, onSuccess, onFail))
			{
				this.EnableOrDisableControls();
			}
		}

		private void CubeSelectorBoxSelectedItemChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Validates the timeout, writes the selection into the builder and the credential
		/// settings, records the server as most recently used and closes with OK.
		/// </summary>
		private void OkButtonClick(object sender, EventArgs e)
		{
			string serverName = this.serverNameComboBox.Text;
			string client = this.clientTextBox.Text;
			string systemNumber = this.systemNumberTextBox.Text;
			string sncPartnerName = this.sncPartnerNameTextBox.Text;
			string language = this.languageTextBox.Text;
			string group = this.groupServerNameTextBox.Enabled ? (string)this.groupServerNameTextBox.Text : null;
			AdapterCredentialsValue credentials = this.Credentials;
			string selectedDatabaseUniqueName = this.SelectedDatabaseKey;
			string selectedCubeUniqueName = this.SelectedCubeKey;
			string selectedCubeDisplayName = this.cubeSelectorBox.SelectedItem != null ? this.cubeSelectorBox.SelectedItem.DisplayName : null;

			double operationTimeout;
			// An invalid timeout brings up the advanced tab, and DialogResult.None keeps the
			// dialog open.
			if (!this.CheckOperationTimeout(out operationTimeout))
			{
				this.tabControl.SelectedTab = this.advancedTabPage;
				this.DialogResult = DialogResult.None;
				return;
			}

			// Workaround: When connecting to $INFOCUBE we must use the associated cube as the initial catalog. $INFOCUBE yields a fresh (empty) cube, not the proper initial one.
			if (selectedCubeUniqueName.Equals(SapBwAdapterConnection.ConvertCatalogNameToCubeName(selectedDatabaseUniqueName), StringComparison.Ordinal))
			{
				selectedDatabaseUniqueName = "$INFOCUBE";
			}

			// Minutes become whole milliseconds, e.g. 1.5 becomes 90000 and 0.017 becomes 1020.
			int operationTimeoutMilliseconds = (int)Math.Round(operationTimeout * 60d * 1000d);

			// Update model
			SapBwAdapterBuilder builder = this.model.Builder;
			// Application servers use Configure; group servers use ConfigureGroupServer, which
			// also takes the group name.
			if (this.IsApplicationServerSelected)
			{
				builder.Configure(
					serverName,
					client,
					systemNumber,
					sncPartnerName,
					language,
					credentials == null,
					selectedDatabaseUniqueName,
					selectedCubeUniqueName,
					selectedCubeDisplayName,
					operationTimeoutMilliseconds);
			}
			else
			{
				builder.ConfigureGroupServer(
					serverName,
					group,
					client,
					systemNumber,
					sncPartnerName,
					language,
					credentials == null,
					selectedDatabaseUniqueName,
					selectedCubeUniqueName,
					selectedCubeDisplayName,
					operationTimeoutMilliseconds);
			}

			// Windows authentication stores no user or password. In the other branch credentials
			// is not null, as Credentials returns a value whenever Windows authentication is not
			// selected.
			if (this.IsIntegratedSecuritySelected)
            {
				this.model.CredentialSettings.UseDatabaseCredentials = false;
            }
			else
            {
				this.model.CredentialSettings.UseDatabaseCredentials = true;
				this.model.CredentialSettings.UserId = credentials.Username;
				this.model.CredentialSettings.Password = this.passwordTextBox.Text;
            }

			// Save used settings as most recent used
			this.mruPreference.AddUsed(builder, this.IsIntegratedSecuritySelected ? null : credentials.Username);
			// Saved after AddUsed, which receives no user name for Windows authentication.
			this.mruPreference.Save();
			// Setting DialogResult closes the modal dialog.
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// With no task running nothing changes here, so the button's designer result Cancel closes
		/// the dialog.
		/// </summary>
		private void CancelButtonClick(object sender, EventArgs e)
		{
			// Cancel any asynchronous task
			if (this.asynchronousTaskManager.IsRunning)
			{
				// If the user cancel a running task, do not close (leaving the dialog open).
				this.DialogResult = DialogResult.None;
				this.asynchronousTaskManager.Cancel();
			}
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			// Uses the help namespace, navigator and keyword that InitializeComponent sets on the
			// form through the help provider.
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Returns null when the server text was typed rather than picked; otherwise returns the
		/// first entry of the current type whose server name matches, ignoring case.
		/// </summary>
		private MostRecentSapBwServers.RecentServer GetSelectedRecentServer()
		{
			ComboBox comboBox = this.serverNameComboBox;
			var selectedConnection = comboBox.SelectedItem as MostRecentSapBwServers.RecentServer;
			if (selectedConnection == null)
			{
				return null;
			}

			return this.GetRecentServersOfSelectedType().FirstOrDefault(x => x.ServerName.Equals(selectedConnection.ServerName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Get the most recent servers of the selected connection type
		/// </summary>
		/// <returns>a list containing most recent servers of the selected connection type</returns>
		private IEnumerable<MostRecentSapBwServers.RecentServer> GetRecentServersOfSelectedType()
		{
			// The selected type is read each time the result is enumerated, not when this method
			// is called.
			return this.mruPreference.MostRecentServers.Where(x => x.IsApplicationServerConnection == this.IsApplicationServerSelected);
		}

		/// <summary>
		/// Central refresh after each change: everything is disabled while a task runs, the
		/// catalog, cube and timeout controls need IsConnected, and OK also needs a selected cube
		/// and a valid timeout.
		/// </summary>
		private void EnableOrDisableControls()
		{
			bool isRunning = this.asynchronousTaskManager.IsRunning;
			bool hasAnyContent = this.IsConnected;

			this.serverNameComboBox.Enabled = !isRunning;
			this.clientTextBox.Enabled = !isRunning;
			this.systemNumberTextBox.Enabled = !isRunning;
			this.sncPartnerNameTextBox.Enabled = !isRunning && this.IsIntegratedSecuritySelected;
			this.languageTextBox.Enabled = !isRunning;
			this.authMethodComboBox.Enabled = !isRunning;

			this.groupServerNameTextBox.Enabled = !isRunning && !this.IsApplicationServerSelected;
			this.usernameTextBox.Enabled = this.passwordTextBox.Enabled = !isRunning && !this.IsIntegratedSecuritySelected;
			bool isValidConnectionInformation;

			if (this.IsIntegratedSecuritySelected)
			{
				// In Windows mode the boxes only show the current Windows account and ten
				// placeholder characters; the typed values live in the cached fields.
				this.usernameTextBox.Text = Localization.FormatInvariant(@"{0}\{1}", Environment.UserDomainName, Environment.UserName);
				this.passwordTextBox.Text = new string('x', 10);
				// The SNC partner name is the only credential input required in this mode.
				isValidConnectionInformation = !string.IsNullOrWhiteSpace(this.sncPartnerNameTextBox.Text);
			}
			else
			{
				isValidConnectionInformation = !string.IsNullOrWhiteSpace(this.usernameTextBox.Text) && !string.IsNullOrWhiteSpace(this.passwordTextBox.Text);
			}

			bool isValidConnectionSettings =
				isValidConnectionInformation &&
				!string.IsNullOrWhiteSpace(this.serverNameComboBox.Text) &&
				!string.IsNullOrWhiteSpace(this.clientTextBox.Text) &&
				!string.IsNullOrWhiteSpace(this.systemNumberTextBox.Text) &&
				!string.IsNullOrWhiteSpace(this.languageTextBox.Text);

			// Group servers also need a group name.
			if (!this.IsApplicationServerSelected && isValidConnectionSettings)
			{
				isValidConnectionSettings = !string.IsNullOrWhiteSpace(this.groupServerNameTextBox.Text);
			}

			this.connectButton.Enabled = !isRunning && isValidConnectionSettings;
			this.catalogSelectorBox.Enabled = !isRunning && hasAnyContent;
			this.cubeSelectorBox.Enabled = !isRunning && hasAnyContent;
			this.operationTimeoutTextBox.Enabled = !isRunning && hasAnyContent;

			// Disable OK while running async tasks (disable means leaving the dialog)
			this.okButton.Enabled = !isRunning && hasAnyContent && this.cubeSelectorBox.SelectedItem != null && this.validOperationsTimeout;
			this.helpButton.Enabled = !isRunning;

			// Enter triggers OK once a cube is selected, and Connect before that.
			this.AcceptButton = this.cubeSelectorBox.SelectedItem != null ? this.okButton : (IButtonControl) this.connectButton;
		}

		/// <summary>
		/// Adds Windows first, so index 0 means Windows authentication, and selects it with the
		/// handler detached so no credential caching runs during construction.
		/// </summary>
		private void PopulateAuthMethodComboBox()
		{
			ComboBox comboBox = this.authMethodComboBox;
			comboBox.SelectedIndexChanged -= this.AuthMethodComboBoxSelectedIndexChanged;
			comboBox.BeginUpdate();
			comboBox.Items.Add(WindowsAuthenticationMethod);
			comboBox.Items.Add(SapBwAuthenticationMethod);
			comboBox.SelectedIndex = 0;
			comboBox.EndUpdate();
			comboBox.SelectedIndexChanged += this.AuthMethodComboBoxSelectedIndexChanged;
		}

		/// <summary>
		/// Index 0 is the application server type, which the constructor relies on when mapping the
		/// builder's type to 0 or 1.
		/// </summary>
		private void PopulateConnectionTypeComboBox()
		{
			this.serverNameLabel.Text = Resources.ServerNameLabelApplicationServer;
			this.systemNumberLabel.Text = Resources.SystemNumberLabelSystemNumber;

			ComboBox comboBox = this.connectionTypeComboBox;
			comboBox.SelectedIndexChanged -= this.ConnectionTypeComboBoxSelectedIndexChanged;
			comboBox.BeginUpdate();
			comboBox.Items.Add(ApplicationServerConnectionType);
			comboBox.Items.Add(GroupServerConnectionType);
			comboBox.SelectedIndex = 0;
			comboBox.EndUpdate();
			comboBox.SelectedIndexChanged += this.ConnectionTypeComboBoxSelectedIndexChanged;
		}

		/// <summary>
		/// Records the result for EnableOrDisableControls, which keeps OK disabled while the text
		/// is invalid.
		/// </summary>
		private void OperationTimeoutTextBoxTextChanged(object sender, EventArgs e)
		{
			double operationTimeout;
			this.validOperationsTimeout = this.CheckOperationTimeout(out operationTimeout);
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Parses minutes with the invariant culture; 0.017 minutes is about 1.02 seconds, and
		/// 7*24*60 is 10080 minutes. Shows or clears the error icon as a side effect.
		/// </summary>
		private bool CheckOperationTimeout(out double operationTimeout)
		{
			// Accept values in minutes from about one second up to seven days.
			if (!Double.TryParse(this.operationTimeoutTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out operationTimeout) || operationTimeout < 0.017 || operationTimeout > 7*24*60 )
			{
				this.errorProvider.SetError(this.operationTimeoutTextBox, Resources.InvalidOperationTimeout);
				return false;
			}

			this.errorProvider.SetError(this.operationTimeoutTextBox, string.Empty);
			return true;
		}

		/// <summary>
		/// Disposes the designer's component container along with the form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: the cancel button returns DialogResult.Cancel and also serves as
		/// CancelButton, AcceptButton starts as OK until EnableOrDisableControls sets it, and both
		/// selector boxes start with no items or selection.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SapBwConnectionDialog));
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.databaseNameLabel = new System.Windows.Forms.Label();
			this.connectButton = new System.Windows.Forms.Button();
			this.serverNameComboBox = new System.Windows.Forms.ComboBox();
			this.serverNameLabel = new System.Windows.Forms.Label();
			this.cubeNameLabel = new System.Windows.Forms.Label();
			this.helpButton = new System.Windows.Forms.Button();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.clientLabel = new System.Windows.Forms.Label();
			this.clientTextBox = new System.Windows.Forms.TextBox();
			this.systemNumberTextBox = new System.Windows.Forms.TextBox();
			this.systemNumberLabel = new System.Windows.Forms.Label();
			this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator();
			this.asynchronousTaskManager = new AsynchronousTaskManager();
			this.helpProvider = new DxpHelpProvider();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.generalTabPage = new System.Windows.Forms.TabPage();
			this.groupServerNameLabel = new System.Windows.Forms.Label();
			this.groupServerNameTextBox = new System.Windows.Forms.TextBox();
			this.connectionTypeLabel = new System.Windows.Forms.Label();
			this.connectionTypeComboBox = new System.Windows.Forms.ComboBox();
			this.languageTextBox = new System.Windows.Forms.TextBox();
			this.languageLabel = new System.Windows.Forms.Label();
			this.cubeSelectorBox = new VirtualComboBox();
			this.catalogSelectorBox = new VirtualComboBox();
			this.sncPartnerNameTextBox = new System.Windows.Forms.TextBox();
			this.sncPartnerNameLabel = new System.Windows.Forms.Label();
			this.authMethodComboBox = new System.Windows.Forms.ComboBox();
			this.authMethodLabel = new System.Windows.Forms.Label();
			this.advancedTabPage = new System.Windows.Forms.TabPage();
			this.operationTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.operationTimeoutLabel = new System.Windows.Forms.Label();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.tabControl.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			this.advancedTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.errorProvider).BeginInit();
			this.SuspendLayout();
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButtonClick);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.CancelButtonClick);
			// 
			// databaseNameLabel
			// 
			resources.ApplyResources(this.databaseNameLabel, "databaseNameLabel");
			this.databaseNameLabel.Name = "databaseNameLabel";
			// 
			// connectButton
			// 
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.ConnectButtonClick);
			// 
			// serverNameComboBox
			// 
			resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
			this.serverNameComboBox.FormattingEnabled = true;
			this.serverNameComboBox.Name = "serverNameComboBox";
			this.serverNameComboBox.SelectedIndexChanged += new System.EventHandler(this.ServerNameComboBoxSelectedIndexChanged);
			this.serverNameComboBox.TextChanged += new System.EventHandler(this.ServerNameComboBoxTextChanged);
			// 
			// serverNameLabel
			// 
			resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
			this.serverNameLabel.Name = "serverNameLabel";
			// 
			// cubeNameLabel
			// 
			resources.ApplyResources(this.cubeNameLabel, "cubeNameLabel");
			this.cubeNameLabel.Name = "cubeNameLabel";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.usernameTextBox.TextChanged += new System.EventHandler(this.UsernameTextBoxTextChanged);
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			this.helpProvider.SetShowHelp(this.usernameLabel, (bool)resources.GetObject("usernameLabel.ShowHelp"));
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.PasswordTextBoxTextChanged);
			// 
			// clientLabel
			// 
			resources.ApplyResources(this.clientLabel, "clientLabel");
			this.clientLabel.Name = "clientLabel";
			// 
			// clientTextBox
			// 
			resources.ApplyResources(this.clientTextBox, "clientTextBox");
			this.clientTextBox.Name = "clientTextBox";
			this.clientTextBox.TextChanged += new System.EventHandler(this.ClientTextBoxTextChanged);
			// 
			// systemNumberTextBox
			// 
			resources.ApplyResources(this.systemNumberTextBox, "systemNumberTextBox");
			this.systemNumberTextBox.Name = "systemNumberTextBox";
			this.systemNumberTextBox.TextChanged += new System.EventHandler(this.SystemNumberTextBoxTextChanged);
			// 
			// systemNumberLabel
			// 
			resources.ApplyResources(this.systemNumberLabel, "systemNumberLabel");
			this.systemNumberLabel.Name = "systemNumberLabel";
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asynchronousTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			this.asynchronousTaskStatusIndicator.TabStop = false;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.generalTabPage);
			this.tabControl.Controls.Add(this.advancedTabPage);
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.helpProvider.SetShowHelp(this.tabControl, (bool)resources.GetObject("tabControl.ShowHelp"));
			// 
			// generalTabPage
			// 
			this.generalTabPage.Controls.Add(this.groupServerNameLabel);
			this.generalTabPage.Controls.Add(this.groupServerNameTextBox);
			this.generalTabPage.Controls.Add(this.connectionTypeLabel);
			this.generalTabPage.Controls.Add(this.connectionTypeComboBox);
			this.generalTabPage.Controls.Add(this.languageTextBox);
			this.generalTabPage.Controls.Add(this.languageLabel);
			this.generalTabPage.Controls.Add(this.cubeSelectorBox);
			this.generalTabPage.Controls.Add(this.catalogSelectorBox);
			this.generalTabPage.Controls.Add(this.sncPartnerNameTextBox);
			this.generalTabPage.Controls.Add(this.sncPartnerNameLabel);
			this.generalTabPage.Controls.Add(this.authMethodComboBox);
			this.generalTabPage.Controls.Add(this.authMethodLabel);
			this.generalTabPage.Controls.Add(this.systemNumberLabel);
			this.generalTabPage.Controls.Add(this.systemNumberTextBox);
			this.generalTabPage.Controls.Add(this.clientTextBox);
			this.generalTabPage.Controls.Add(this.clientLabel);
			this.generalTabPage.Controls.Add(this.usernameTextBox);
			this.generalTabPage.Controls.Add(this.passwordLabel);
			this.generalTabPage.Controls.Add(this.usernameLabel);
			this.generalTabPage.Controls.Add(this.passwordTextBox);
			this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.generalTabPage.Controls.Add(this.cubeNameLabel);
			this.generalTabPage.Controls.Add(this.databaseNameLabel);
			this.generalTabPage.Controls.Add(this.connectButton);
			this.generalTabPage.Controls.Add(this.serverNameComboBox);
			this.generalTabPage.Controls.Add(this.serverNameLabel);
			resources.ApplyResources(this.generalTabPage, "generalTabPage");
			this.generalTabPage.Name = "generalTabPage";
			this.helpProvider.SetShowHelp(this.generalTabPage, (bool)resources.GetObject("generalTabPage.ShowHelp"));
			this.generalTabPage.UseVisualStyleBackColor = true;
			// 
			// groupServerNameLabel
			// 
			resources.ApplyResources(this.groupServerNameLabel, "groupServerNameLabel");
			this.groupServerNameLabel.Name = "groupServerNameLabel";
			// 
			// groupServerNameTextBox
			// 
			resources.ApplyResources(this.groupServerNameTextBox, "groupServerNameTextBox");
			this.groupServerNameTextBox.Name = "groupServerNameTextBox";
			this.groupServerNameTextBox.TextChanged += new System.EventHandler(this.GroupServerNameTextBoxTextChanged);
			// 
			// connectionTypeLabel
			// 
			resources.ApplyResources(this.connectionTypeLabel, "connectionTypeLabel");
			this.connectionTypeLabel.Name = "connectionTypeLabel";
			// 
			// connectionTypeComboBox
			// 
			resources.ApplyResources(this.connectionTypeComboBox, "connectionTypeComboBox");
			this.connectionTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.connectionTypeComboBox.FormattingEnabled = true;
			this.connectionTypeComboBox.Name = "connectionTypeComboBox";
			this.connectionTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.ConnectionTypeComboBoxSelectedIndexChanged);
			// 
			// languageTextBox
			// 
			resources.ApplyResources(this.languageTextBox, "languageTextBox");
			this.languageTextBox.Name = "languageTextBox";
			this.languageTextBox.TextChanged += new System.EventHandler(this.LanguageTextBoxTextChanged);
			// 
			// languageLabel
			// 
			resources.ApplyResources(this.languageLabel, "languageLabel");
			this.languageLabel.Name = "languageLabel";
			// 
			// cubeSelectorBox
			// 
			resources.ApplyResources(this.cubeSelectorBox, "cubeSelectorBox");
			this.cubeSelectorBox.Items = null;
			this.cubeSelectorBox.Name = "cubeSelectorBox";
			this.cubeSelectorBox.SelectedIndex = -1;
			this.cubeSelectorBox.SelectedItem = null;
			this.cubeSelectorBox.SelectedItemChanged += new System.EventHandler(this.CubeSelectorBoxSelectedItemChanged);
			// 
			// catalogSelectorBox
			// 
			resources.ApplyResources(this.catalogSelectorBox, "catalogSelectorBox");
			this.catalogSelectorBox.Items = null;
			this.catalogSelectorBox.Name = "catalogSelectorBox";
			this.catalogSelectorBox.SelectedIndex = -1;
			this.catalogSelectorBox.SelectedItem = null;
			this.catalogSelectorBox.SelectedItemChanged += new System.EventHandler(this.CatalogSelectorBoxSelectedItemChanged);
			// 
			// sncPartnerNameTextBox
			// 
			resources.ApplyResources(this.sncPartnerNameTextBox, "sncPartnerNameTextBox");
			this.sncPartnerNameTextBox.Name = "sncPartnerNameTextBox";
			this.sncPartnerNameTextBox.TextChanged += new System.EventHandler(this.SncPartnerNameTextBoxTextChanged);
			// 
			// sncPartnerNameLabel
			// 
			resources.ApplyResources(this.sncPartnerNameLabel, "sncPartnerNameLabel");
			this.sncPartnerNameLabel.Name = "sncPartnerNameLabel";
			// 
			// authMethodComboBox
			// 
			resources.ApplyResources(this.authMethodComboBox, "authMethodComboBox");
			this.authMethodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.authMethodComboBox.FormattingEnabled = true;
			this.authMethodComboBox.Name = "authMethodComboBox";
			this.authMethodComboBox.SelectedIndexChanged += new System.EventHandler(this.AuthMethodComboBoxSelectedIndexChanged);
			// 
			// authMethodLabel
			// 
			resources.ApplyResources(this.authMethodLabel, "authMethodLabel");
			this.authMethodLabel.Name = "authMethodLabel";
			// 
			// advancedTabPage
			// 
			this.advancedTabPage.Controls.Add(this.operationTimeoutTextBox);
			this.advancedTabPage.Controls.Add(this.operationTimeoutLabel);
			resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
			this.advancedTabPage.Name = "advancedTabPage";
			this.helpProvider.SetShowHelp(this.advancedTabPage, (bool)resources.GetObject("advancedTabPage.ShowHelp"));
			this.advancedTabPage.UseVisualStyleBackColor = true;
			// 
			// operationTimeoutTextBox
			// 
			resources.ApplyResources(this.operationTimeoutTextBox, "operationTimeoutTextBox");
			this.operationTimeoutTextBox.Name = "operationTimeoutTextBox";
			this.operationTimeoutTextBox.TextChanged += new System.EventHandler(this.OperationTimeoutTextBoxTextChanged);
			// 
			// operationTimeoutLabel
			// 
			resources.ApplyResources(this.operationTimeoutLabel, "operationTimeoutLabel");
			this.operationTimeoutLabel.Name = "operationTimeoutLabel";
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// SapBwConnectionDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (System.Windows.Forms.HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SapBwConnectionDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.SapBwConnectionDialogLoad);
			this.tabControl.ResumeLayout(false);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.advancedTabPage.ResumeLayout(false);
			this.advancedTabPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.errorProvider).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Selector entry whose Name is the unique key used for lookups and whose DisplayName is
		/// the text shown.
		/// </summary>
		private class SelectorBoxItem : VirtualComboBoxItem
		{
			private readonly string key;
			private readonly string displayName;

			public SelectorBoxItem(string key, string displayName)
			{
				this.key = key;
				this.displayName = displayName;
			}

			public override string Name
			{
				get { return this.key; }
			}

			public override string DisplayName
			{
				get { return this.displayName; }
			}
		}
	}
}
