/*
 * Lets the user choose an SSAS server, an authentication method, a database, a cube, a locale, a
 * command timeout and an MDX option, then writes the choices into the model's builder and
 * credential settings. The constructor fills the controls from the builder and from the
 * most-recent-servers preference. Load calls Connect when the builder already names a server.
 * Connect and OnDatabaseChanged hand remote lookups to asynchronousTaskManager as three delegates:
 * work, completion and failure. A successful Connect records connectSettings and
 * connectCredentials, and IsConnected compares that record with the current inputs so that
 * EnableOrDisableControls can gate the controls. OnOk validates the timeout, loads the builder,
 * sets credentials and saves the preference.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Ssas;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Forms.Data.Access;

namespace Elteno.Dxp.Forms.Data.Adapters.Ssas
{
    internal class SsasConnectionDialog : Form
    {
		/// <summary>
		/// These two strings are both the items added to authMethodComboBox and the values compared
		/// against SelectedItem, so each must be added to the combo box unchanged.
		/// </summary>
		private static readonly string UserNamePasswordAuthenticationMethod = Properties.Resources.UserNameAndPasswordAuthenticationMethod;
		private static readonly string WindowsAuthenticationMethod = Properties.Resources.WindowsAuthenticationMethod;
		private readonly SsasAdapterViewModel model;
		private readonly SsasAdapterBuilder builder;

	    /// <summary>
	    /// Maps a culture's display name to its LCID so OnOk can turn the selected locale text back
	    /// into an identifier; when two cultures share a display name, the later one wins.
	    /// </summary>
	    private readonly System.Collections.Generic.Dictionary<string, int> lcidMap = new System.Collections.Generic.Dictionary<string, int>();
	    /// <summary>
	    /// Maps an LCID to its culture so a stored identifier can preselect the matching display
	    /// name; when several cultures share an LCID, the last one enumerated is kept.
	    /// </summary>
	    private readonly System.Collections.Generic.Dictionary<int, CultureInfo> allLocales = new System.Collections.Generic.Dictionary<int, CultureInfo>();
		private readonly MostRecentSsasServers mruPreference;
		/// <summary>
		/// Settings and credentials of the last successful Connect, or null before any succeeds;
		/// IsConnected reads both under myLock.
		/// </summary>
		private SsasConnectionSettings connectSettings;
		private AdapterCredentialsValue connectCredentials;
	    private readonly object myLock = new object();
		/// <summary>
		/// Cached result of the last CheckTimeout call; it starts true because an empty timeout box
		/// is valid.
		/// </summary>
		private bool validCommandTimeout = true;

		/// <summary>
		/// Chains to the private constructor, so InitializeComponent has created every control
		/// before the code below touches them.
		/// </summary>
		public SsasConnectionDialog(SsasAdapterViewModel model)
			: this()
		{
			this.model = model;

			builder = this.model.Builder;

			PreferenceManager preferences = ((DataAdapterViewModel)this.model).ExecutionContext.GetService<PreferenceManager>();
			mruPreference = preferences.GetPreference<MostRecentSsasServers>();

			// The sorted set removes duplicate display names and orders them alphabetically for
			// the list.
			var all = new System.Collections.Generic.SortedSet<string>();
			foreach (CultureInfo c in CultureInfo.GetCultures(CultureTypes.AllCultures))
			{
				this.lcidMap[c.DisplayName] = c.LCID;
				this.allLocales[c.LCID] = c;
				all.Add(c.DisplayName);
			}

			// The default-language entry sits at index 0, so SelectedIndex 0 elsewhere means no
			// explicit locale; it has no lcidMap key, so OnOk leaves the identifier null.
			localeComboBox.Items.Add(Elteno.Dxp.Data.Adapters.Ssas.Properties.Resources.DefaultLanguageInCube);
			localeComboBox.Items.AddRange(all.ToArray());

			serverNameComboBox.Text = builder.ServerName;

			serverNameComboBox.Items.AddRange(mruPreference.MostRecentServers.ToArray());
			// Setting Text or SelectedIndex raises TextChanged, which lets
			// OnServerNameComboBoxTextChanged choose the authentication method for that server.
			if (!string.IsNullOrEmpty(builder.ServerName))
			{
				serverNameComboBox.Text = builder.ServerName;
			}
			else
			{
				if (serverNameComboBox.Items.Count > 0)
				{
					serverNameComboBox.SelectedIndex = 0;
				}
			}

			// The null check makes the cast valid; an LCID with no known culture falls back to the
			// default-language entry.
			if (builder.LocaleIdentifier != null && this.allLocales.TryGetValue((int)builder.LocaleIdentifier, out CultureInfo info))
			{
				localeComboBox.SelectedItem = info.DisplayName;
			}
			else
			{
				localeComboBox.SelectedIndex = 0;
			}

			mdxAllowSetsInWhereClauseCheckBox.Checked = builder.MdxAllowSetsInWhere;

			EnableOrDisableControls();
		}

		private SsasConnectionDialog()
		{
			InitializeComponent();
			PopulateAuthMethodComboBox();

			asynchronousTaskStatusIndicator.BusyMessage = Properties.Resources.ConnectingEllipsis;

			// Set padding to width of error icon, since we want to put the error icon
			// to the left of the textbox.
			int errorIconWidth = errorProvider.Icon.Width;
			int oldPadding = errorProvider.GetIconPadding(commandTimeoutTextBox);
			errorProvider.SetIconPadding(commandTimeoutTextBox, -(oldPadding + errorIconWidth));
		}

		/// <summary>
		/// Object equality against the stored string; a null SelectedItem counts as username and
		/// password.
		/// </summary>
		private bool IsIntegratedSecuritySelected => WindowsAuthenticationMethod.Equals(authMethodComboBox.SelectedItem);

	    /// <summary>
	    /// True only when the last successful connection used exactly the current server text
	    /// (ordinal, so case matters) and matching authentication. Example: connected to "srv" with
	    /// Windows auth, the user then picks username/password; connectCredentials is null, so this
	    /// returns false and the database controls disable.
	    /// </summary>
	    private bool IsConnected
		{
			get
			{
				SsasConnectionSettings settings;
				AdapterCredentialsValue credentials;
				// Both fields are copied inside one lock so the pair always comes from the same
				// Connect.
				lock (myLock)
				{
					settings = this.connectSettings;
					if (settings == null) { return false; }
					credentials = this.connectCredentials;
				}

				if (!serverNameComboBox.Text.Equals(settings.ServerName, StringComparison.Ordinal))
				{
					return false;
				}

				if (IsIntegratedSecuritySelected)
				{
					return settings.IntegratedSecurity;
				}

				if (credentials != null &&
					usernameTextBox.Text.Equals(credentials.Username, StringComparison.Ordinal) &&
					passwordTextBox.Text.Equals(credentials.Password, StringComparison.Ordinal))
				{
					return true;
				}
				return false;
			}
		}

		private void OnServerNameComboBoxTextChanged(object sender, EventArgs e)
		{
			// Handlers are detached so the programmatic changes below neither refresh the controls
			// piecemeal nor start a cube fetch in OnDatabaseChanged; the finally block reattaches
			// them even if a step throws.
			authMethodComboBox.SelectedIndexChanged -= OnAuthMethodComboBoxSelectedIndexChanged;
			usernameTextBox.TextChanged -= OnUsernameTextBoxTextChanged;
			passwordTextBox.TextChanged -= OnPasswordTextBoxTextChanged;
			databaseBox.SelectedIndexChanged -= OnDatabaseChanged;
			try
			{
				string serverName = serverNameComboBox.Text ?? string.Empty;
				// The builder's setting applies when the text matches its server; otherwise the
				// preference remembered for that server is used, and Windows auth is chosen when
				// nothing is remembered.
				bool integratedSecuritySelected = serverName.Equals(builder.ServerName, StringComparison.Ordinal) ?
					builder.IntegratedSecurity :
					mruPreference.GetMostRecentIntegratedSecuritySettingOnServer(serverName) ?? true;
			    
				if (integratedSecuritySelected)
				{
					authMethodComboBox.SelectedItem = WindowsAuthenticationMethod;
					usernameTextBox.Text = string.Empty;
					passwordTextBox.Text = string.Empty;
				}
				else
				{
					authMethodComboBox.SelectedItem = UserNamePasswordAuthenticationMethod;
				}

				// The lists belonged to the previous server, so they are emptied until the next
				// Connect.
				databaseBox.Items.Clear();
				cubeBox.Items.Clear();
			}
			finally
			{
				authMethodComboBox.SelectedIndexChanged += OnAuthMethodComboBoxSelectedIndexChanged;
				usernameTextBox.TextChanged += OnUsernameTextBoxTextChanged;
				passwordTextBox.TextChanged += OnPasswordTextBoxTextChanged;
				databaseBox.SelectedIndexChanged += OnDatabaseChanged;
			}
			EnableOrDisableControls();
		}

		private void OnAuthMethodComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}

		private void OnUsernameTextBoxTextChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}

		private void OnPasswordTextBoxTextChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}
		
		private void OnConnectClicked(object sender, EventArgs ea)
		{
			Connect();
		}

		private void Connect()
		{
			databaseBox.Items.Clear();
			cubeBox.Items.Clear();

			string serverName = serverNameComboBox.Text;
			bool windowsAuth = IsIntegratedSecuritySelected;
			// Only the server and the authentication matter for listing databases, so the other
			// settings stay null.
			SsasConnectionSettings connectionSettings = new SsasConnectionSettings(serverName, windowsAuth, null, null, null, null, true);
			AdapterCredentialsValue credentials = windowsAuth ? null : new AdapterCredentialsValue(usernameTextBox.Text, passwordTextBox.Text);

			// The work delegate fills these captured locals and the completion delegate reads
			// them.
			string[] databases = null;
			string defaultDatabase = null;
			string defaultCube = null;
			string[] cubes = null;

			if (!asynchronousTaskManager.Start(
				delegate()
				{
					// Errors come back as values; throwing them routes the failure to the third
					// delegate.
					var error = SsasAdapterConnection.GetDatabases(connectionSettings, credentials, out databases);
					if (error != null)
					{
						throw new DataAdapterMethodException(error);
					}

					if (serverName.Equals(builder.ServerName, StringComparison.Ordinal))
					{
						defaultDatabase = this.builder.DatabaseName;
					}
					else
					{
						defaultDatabase = mruPreference.GetMostRecentDatabaseOnServer(serverName);
					}
					// A remembered database that still exists also brings its remembered cube;
					// otherwise the first database is used. An empty list fails with
					// NoDatabasesAccessible.
					if (defaultDatabase != null && databases.Contains(defaultDatabase))
					{
						if (serverName.Equals(builder.ServerName, StringComparison.Ordinal))
						{
							defaultCube = this.builder.CubeName;
						}
						else
						{
							defaultCube = mruPreference.GetMostRecentCubeOnServer(serverName);
						}
					}
					else if (databases.Any())
					{
						defaultDatabase = databases.First();
					}
					else
					{
						throw new System.Data.DataException(Properties.Resources.NoDatabasesAccessible);
					}

					if (defaultDatabase != null)
					{
						// Same settings as the connection, but with the chosen database, so that
						// database's cubes are listed.
						error = SsasAdapterConnection.GetCubesForCurrentDatabase(new SsasConnectionSettings(connectionSettings.ServerName, connectionSettings.IntegratedSecurity, defaultDatabase, connectionSettings.CubeName, connectionSettings.LocaleIdentifier, connectionSettings.CommandTimeout, connectionSettings.MdxAllowSetsInWhere), credentials, out cubes);
						if (error != null)
						{
							throw new DataAdapterMethodException(error);
						}
						// A missing or stale cube falls back to the first cube, or to null when
						// there are none, which leaves OK disabled.
						if (string.IsNullOrEmpty(defaultCube) || !cubes.Contains(defaultCube))
						{
							defaultCube = cubes.FirstOrDefault();
						}
					}
				},
				delegate
				{
					// The connection is recorded only on success, so IsConnected turns true only
					// after a full listing.
					lock (myLock)
					{
						connectSettings = connectionSettings;
						connectCredentials = credentials;
					}
					databaseBox.Items.AddRange((databases ?? Array.Empty<string>()).ToArray());
					// Detached so selecting the default database does not start a second cube
					// fetch; its cubes are already loaded.
					databaseBox.SelectedIndexChanged -= OnDatabaseChanged;
					databaseBox.SelectedItem = defaultDatabase;
					databaseBox.SelectedIndexChanged += OnDatabaseChanged;

					cubeBox.Items.AddRange((cubes ?? Array.Empty<string>()).ToArray());
					cubeBox.SelectedItem = defaultCube;

					// The locale follows the same rule as the database: the builder's value for
					// its own server, otherwise the remembered one.
					int? localeIdAsObj = serverName.Equals(builder.ServerName, StringComparison.Ordinal) ?
						builder.LocaleIdentifier :
						mruPreference.GetMostRecentLocaleIdentifierOnServer(serverName);
					if (localeIdAsObj != null && this.allLocales.TryGetValue((int)localeIdAsObj, out CultureInfo info))
					{
						localeComboBox.SelectedItem = info.DisplayName;
					}
					else
					{
						localeComboBox.SelectedIndex = 0;
					}

					commandTimeoutTextBox.Text = builder.CommandTimeout == null ? string.Empty : builder.CommandTimeout.Value.ToString(CultureInfo.InvariantCulture);

					mdxAllowSetsInWhereClauseCheckBox.Checked = builder.MdxAllowSetsInWhere;

					EnableOrDisableControls();

					databaseBox.Focus();
				},
				delegate(Exception exception)
				{
					// Messages are set only when an exception is supplied; in every failure case
					// the locale resets to the default and the controls refresh.
					if (exception != null)
					{
						asynchronousTaskStatusIndicator.ErrorDetails = exception.Message;
						asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Format(CultureInfo.InvariantCulture, Elteno.Dxp.Forms.Data.Access.Properties.Resources.AdapterLoginDialogFailedConnection, serverNameComboBox.Text);
					}
					localeComboBox.SelectedIndex = 0;
					EnableOrDisableControls();
				}))
			{
				EnableOrDisableControls();
			}
		}
		
		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			// Control values are read here before the work starts, so the background call uses
			// this snapshot.
			string serverName = serverNameComboBox.Text;
			bool windowsAuth = IsIntegratedSecuritySelected;
			string userName = usernameTextBox.Text;
			string pass = passwordTextBox.Text;
			string databaseName = databaseBox.Text;
			string[] cubes = null;

			if (!asynchronousTaskManager.Start(
				delegate()
				{
					AdapterCredentialsValue credentials = windowsAuth ? null : new AdapterCredentialsValue(userName, pass);
					var error = SsasAdapterConnection.GetCubesForCurrentDatabase(new SsasConnectionSettings(serverName, windowsAuth, databaseName, null, null, null, true), credentials, out cubes);
					if (error != null)
					{
						throw new DataAdapterMethodException(error);
					}
				},
				delegate
				{
					cubeBox.Items.Clear();
					cubeBox.Items.AddRange((cubes ?? Array.Empty<string>()).ToArray());
					// The first cube is chosen; an empty list leaves no selection and OK stays
					// disabled.
					if (cubeBox.Items.Count > 0)
					{
						cubeBox.SelectedIndex = 0;
					}
					EnableOrDisableControls();
				},
				delegate(Exception exception)
				{
					if (exception != null)
					{
						asynchronousTaskStatusIndicator.ErrorDetails = exception.Message;
						asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Format(CultureInfo.InvariantCulture, Elteno.Dxp.Forms.Data.Access.Properties.Resources.AdapterLoginDialogFailedConnection, serverName);
					}
					else
					{
						asynchronousTaskStatusIndicator.ErrorDetails = null;
						asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
					}
					// On failure both lists are cleared, so OK cannot be pressed with a stale
					// database or cube.
					databaseBox.Items.Clear();
					cubeBox.Items.Clear();
					EnableOrDisableControls();
				}))
			{
				EnableOrDisableControls();
			}
		}

		private void OnOk(object sender, EventArgs e)
		{
			// okButton carries DialogResult.OK, so setting None keeps the dialog open and shows
			// the tab holding the flagged timeout box.
			if (!CheckTimeout(commandTimeoutTextBox, out int? commandTimeout))
			{
				tabControl.SelectedTab = advancedTabPage;
				DialogResult = DialogResult.None;
				return;
			}
			string serverName = serverNameComboBox.Text;
			bool windowsAuth = IsIntegratedSecuritySelected;
			bool mdxAllowSetsInWhereClause = mdxAllowSetsInWhereClauseCheckBox.Checked;
			string databaseName = databaseBox.Text;
			string cubeName = cubeBox.Text;
			int? localeIdentifier = null;
			// The default-language entry, or any text missing from the map, leaves the locale
			// identifier null.
			if (this.lcidMap.TryGetValue(this.localeComboBox.Text, out int lcid))
			{
				localeIdentifier = lcid;
			}
			// The builder is loaded before AddUsed, because AddUsed reads the server details from
			// it.
			this.model.Builder.LoadSettings(new SsasConnectionSettings(serverName, windowsAuth, databaseName, cubeName, localeIdentifier, commandTimeout, mdxAllowSetsInWhereClause));
			if (windowsAuth)
			{
				// With Windows auth only the flag is cleared; any stored UserId and Password are
				// left as they were.
				this.model.CredentialSettings.UseDatabaseCredentials = false;
			}
			else
			{
				this.model.CredentialSettings.UseDatabaseCredentials = true;
				this.model.CredentialSettings.UserId = usernameTextBox.Text;
				this.model.CredentialSettings.Password = passwordTextBox.Text;
			}

			mruPreference.AddUsed(this.model.Builder, this.usernameTextBox.Text);
			this.mruPreference.Save();
		}

		private void OnCancel(object sender, EventArgs e)
		{
			// Stops a running lookup; cancelButton's own DialogResult closes the dialog.
			asynchronousTaskManager.Cancel();
		}

		private void OnHelp(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void OnCommandTimeoutTextBoxTextChanged(object sender, EventArgs e)
		{
			// Only validity is cached; the parsed value is read again in OnOk.
			validCommandTimeout = CheckTimeout(commandTimeoutTextBox, out int? commandTimeout);
			EnableOrDisableControls();
		}

		private void PopulateAuthMethodComboBox()
		{
			ComboBox comboBox = this.authMethodComboBox;
			// Detached so selecting the default Windows entry runs no refresh while the form is
			// still being built.
			comboBox.SelectedIndexChanged -= OnAuthMethodComboBoxSelectedIndexChanged;
			comboBox.BeginUpdate();
			comboBox.Items.Add(WindowsAuthenticationMethod);
			comboBox.Items.Add(UserNamePasswordAuthenticationMethod);
			comboBox.SelectedIndex = 0;
			comboBox.EndUpdate();
			comboBox.SelectedIndexChanged += OnAuthMethodComboBoxSelectedIndexChanged;
		}

		/// <summary>
		/// Recomputes every control's state from the busy flag, IsConnected and the inputs.
		/// Example: Windows auth, server "srv", not busy, not connected gives Connect enabled and
		/// OK disabled. OK also needs a selected database and cube and a valid timeout.
		/// </summary>
		private void EnableOrDisableControls()
		{
			bool busy = asynchronousTaskManager.IsRunning;
			bool connectedToServer = IsConnected;
			bool integratedSecurity = IsIntegratedSecuritySelected;

			serverNameComboBox.Enabled = !busy;
			authMethodComboBox.Enabled = !busy;
			// The credential boxes depend only on the authentication choice, not on whether a task
			// is running.
			usernameTextBox.Enabled = passwordTextBox.Enabled = !integratedSecurity;
			connectButton.Enabled = !busy && !string.IsNullOrEmpty(serverNameComboBox.Text) && (integratedSecurity || (!string.IsNullOrWhiteSpace(usernameTextBox.Text) && !string.IsNullOrWhiteSpace(passwordTextBox.Text)));
			databaseBox.Enabled = !busy && connectedToServer;
			cubeBox.Enabled = !busy && connectedToServer;
			localeComboBox.Enabled = !busy && connectedToServer;
			commandTimeoutTextBox.Enabled = !busy && connectedToServer;
			mdxAllowSetsInWhereClauseCheckBox.Enabled = !busy && connectedToServer;

			okButton.Enabled = !busy && connectedToServer && databaseBox.SelectedIndex != -1 && cubeBox.SelectedIndex != -1 && validCommandTimeout;
			helpButton.Enabled = !busy;

			// Enter presses OK once a connected database and cube are chosen; until then it
			// presses Connect.
			if (connectedToServer && databaseBox.SelectedIndex != -1 && cubeBox.SelectedIndex != -1)
			{
				AcceptButton = okButton;
			}
			else
			{
				AcceptButton = connectButton;
			}
		}

		/// <summary>
		/// Connects automatically only when the builder already names a server.
		/// </summary>
		private void SqlServerConnectionDialogLoad(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(model.Builder.ServerName))
				return;

			Connect();
		}

		/// <summary>
		/// Blank text is valid and means no timeout. Otherwise the text must parse as an integer
		/// from 0 to 604800 (7 × 24 × 3600). Example: "30" gives 30 and true; "-1" or "abc" gives
		/// null, false and the InvalidTimeout mark. An empty error string clears the mark.
		/// </summary>
		private bool CheckTimeout(TextBox timeoutTextBox, out int? timeout)
		{
			if (string.IsNullOrWhiteSpace(timeoutTextBox.Text))
			{
				errorProvider.SetError(timeoutTextBox, string.Empty);
				timeout = null;
				return true;
			}

			bool ok = int.TryParse(timeoutTextBox.Text, out var intTimeout) && intTimeout >= 0 && intTimeout <= 604800;
			if (!ok)
			{
				errorProvider.SetError(timeoutTextBox, Properties.Resources.InvalidTimeout);
				timeout = null;
			}
			else
			{
				errorProvider.SetError(timeoutTextBox, string.Empty);
				timeout = intTimeout;
			}
			return ok;
		}

		protected override void Dispose(bool disposing)
		{
			// The container owns the components created with it, including errorProvider and the
			// task manager and status indicator.
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and lays out the controls and wires the event handlers. The AcceptButton set here
		/// is replaced by EnableOrDisableControls.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SsasConnectionDialog));
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.databaseLabel = new System.Windows.Forms.Label();
			this.databaseBox = new System.Windows.Forms.ComboBox();
			this.connectButton = new System.Windows.Forms.Button();
			this.serverNameComboBox = new System.Windows.Forms.ComboBox();
			this.serverNameLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cubeBox = new System.Windows.Forms.ComboBox();
			this.helpButton = new System.Windows.Forms.Button();
			this.helpProvider = new DxpHelpProvider();
			this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
			this.asynchronousTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
			this.localeComboBox = new System.Windows.Forms.ComboBox();
			this.languageLabel = new System.Windows.Forms.Label();
			this.authMethodLabel = new System.Windows.Forms.Label();
			this.authMethodComboBox = new System.Windows.Forms.ComboBox();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.generalTabPage = new System.Windows.Forms.TabPage();
			this.advancedTabPage = new System.Windows.Forms.TabPage();
			this.mdxAllowSetsInWhereClauseCheckBox = new System.Windows.Forms.CheckBox();
			this.commandTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.commandTimeoutLabel = new System.Windows.Forms.Label();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.tabControl.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			this.advancedTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OnOk);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.OnCancel);
			// 
			// databaseLabel
			// 
			resources.ApplyResources(this.databaseLabel, "databaseLabel");
			this.databaseLabel.Name = "databaseLabel";
			// 
			// databaseBox
			// 
			resources.ApplyResources(this.databaseBox, "databaseBox");
			this.databaseBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.databaseBox.FormattingEnabled = true;
			this.databaseBox.Name = "databaseBox";
			this.databaseBox.SelectedIndexChanged += new System.EventHandler(this.OnDatabaseChanged);
			// 
			// connectButton
			// 
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.OnConnectClicked);
			// 
			// serverNameComboBox
			// 
			resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
			this.serverNameComboBox.FormattingEnabled = true;
			this.serverNameComboBox.Name = "serverNameComboBox";
			this.serverNameComboBox.TextChanged += new System.EventHandler(this.OnServerNameComboBoxTextChanged);
			// 
			// serverNameLabel
			// 
			resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
			this.serverNameLabel.Name = "serverNameLabel";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cubeBox
			// 
			resources.ApplyResources(this.cubeBox, "cubeBox");
			this.cubeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cubeBox.FormattingEnabled = true;
			this.cubeBox.Name = "cubeBox";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.OnHelp);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asynchronousTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			// 
			// localeComboBox
			// 
			resources.ApplyResources(this.localeComboBox, "localeComboBox");
			this.localeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.localeComboBox.FormattingEnabled = true;
			this.localeComboBox.Name = "localeComboBox";
			// 
			// languageLabel
			// 
			resources.ApplyResources(this.languageLabel, "languageLabel");
			this.languageLabel.Name = "languageLabel";
			// 
			// authMethodLabel
			// 
			resources.ApplyResources(this.authMethodLabel, "authMethodLabel");
			this.authMethodLabel.Name = "authMethodLabel";
			// 
			// authMethodComboBox
			// 
			resources.ApplyResources(this.authMethodComboBox, "authMethodComboBox");
			this.authMethodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.authMethodComboBox.FormattingEnabled = true;
			this.authMethodComboBox.Name = "authMethodComboBox";
			this.authMethodComboBox.SelectedIndexChanged += new System.EventHandler(this.OnAuthMethodComboBoxSelectedIndexChanged);
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.usernameTextBox.TextChanged += new System.EventHandler(this.OnUsernameTextBoxTextChanged);
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.OnPasswordTextBoxTextChanged);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.generalTabPage);
			this.tabControl.Controls.Add(this.advancedTabPage);
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			// 
			// generalTabPage
			// 
			this.generalTabPage.Controls.Add(this.passwordTextBox);
			this.generalTabPage.Controls.Add(this.passwordLabel);
			this.generalTabPage.Controls.Add(this.usernameTextBox);
			this.generalTabPage.Controls.Add(this.usernameLabel);
			this.generalTabPage.Controls.Add(this.authMethodComboBox);
			this.generalTabPage.Controls.Add(this.authMethodLabel);
			this.generalTabPage.Controls.Add(this.localeComboBox);
			this.generalTabPage.Controls.Add(this.languageLabel);
			this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.generalTabPage.Controls.Add(this.label1);
			this.generalTabPage.Controls.Add(this.cubeBox);
			this.generalTabPage.Controls.Add(this.databaseLabel);
			this.generalTabPage.Controls.Add(this.databaseBox);
			this.generalTabPage.Controls.Add(this.connectButton);
			this.generalTabPage.Controls.Add(this.serverNameComboBox);
			this.generalTabPage.Controls.Add(this.serverNameLabel);
			resources.ApplyResources(this.generalTabPage, "generalTabPage");
			this.generalTabPage.Name = "generalTabPage";
			this.generalTabPage.UseVisualStyleBackColor = true;
			// 
			// advancedTabPage
			// 
			this.advancedTabPage.Controls.Add(this.mdxAllowSetsInWhereClauseCheckBox);
			this.advancedTabPage.Controls.Add(this.commandTimeoutTextBox);
			this.advancedTabPage.Controls.Add(this.commandTimeoutLabel);
			resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
			this.advancedTabPage.Name = "advancedTabPage";
			this.advancedTabPage.UseVisualStyleBackColor = true;
			// 
			// mdxAllowSetsInWhereClauseCheckBox
			// 
			resources.ApplyResources(this.mdxAllowSetsInWhereClauseCheckBox, "mdxAllowSetsInWhereClauseCheckBox");
			this.mdxAllowSetsInWhereClauseCheckBox.Name = "mdxAllowSetsInWhereClauseCheckBox";
			this.mdxAllowSetsInWhereClauseCheckBox.UseVisualStyleBackColor = true;
			// 
			// commandTimeoutTextBox
			// 
			resources.ApplyResources(this.commandTimeoutTextBox, "commandTimeoutTextBox");
			this.commandTimeoutTextBox.Name = "commandTimeoutTextBox";
			this.commandTimeoutTextBox.TextChanged += new System.EventHandler(this.OnCommandTimeoutTextBoxTextChanged);
			// 
			// commandTimeoutLabel
			// 
			resources.ApplyResources(this.commandTimeoutLabel, "commandTimeoutLabel");
			this.commandTimeoutLabel.Name = "commandTimeoutLabel";
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = ((System.Windows.Forms.ContainerControl)(this));
			// 
			// SsasConnectionDialog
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
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SsasConnectionDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.SqlServerConnectionDialogLoad);
			this.tabControl.ResumeLayout(false);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.advancedTabPage.ResumeLayout(false);
			this.advancedTabPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label databaseLabel;
		private System.Windows.Forms.ComboBox databaseBox;
		private System.Windows.Forms.Button connectButton;
		private System.Windows.Forms.ComboBox serverNameComboBox;
		private System.Windows.Forms.Label serverNameLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cubeBox;
		private System.Windows.Forms.Button helpButton;
		private DxpHelpProvider helpProvider;
		private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		/// <summary>
		/// Shared by Connect and OnDatabaseChanged; its IsRunning flag is the busy state that
		/// disables most controls.
		/// </summary>
		private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager asynchronousTaskManager;
		private System.Windows.Forms.Label languageLabel;
		private System.Windows.Forms.ComboBox localeComboBox;
		private System.Windows.Forms.Label authMethodLabel;
		private System.Windows.Forms.ComboBox authMethodComboBox;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.TextBox usernameTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage generalTabPage;
		private System.Windows.Forms.TabPage advancedTabPage;
		private System.Windows.Forms.Label commandTimeoutLabel;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.TextBox commandTimeoutTextBox;
		private System.Windows.Forms.CheckBox mdxAllowSetsInWhereClauseCheckBox;
    }
}
