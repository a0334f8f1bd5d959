/*
 * Lets the user edit the Teradata connection settings of a TeradataAdapterViewModel, test them by
 * connecting, pick a database from the server's list, and save the result back to the model. The
 * constructor loads the recent-server preference and query band values, then the ApplyModelToUI
 * overloads fill the controls. Most edits invalidate the database list through ClearDatabaseList.
 * Connect runs ConnectAndRefreshDatabaseList on asyncTaskManager, and OK validates, calls
 * SaveUIToModel and records the recent server. EnableOrDisableControls recomputes which controls
 * are enabled from the shared state: the busy flag, databasesUpToDate and the entered text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Teradata;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.Teradata.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.Teradata
{
	/// <summary>
	/// Dialog for managing connections.
	/// </summary>
	internal sealed class TeradataConnectionDialog : Form
	{
		/// <summary>
		/// Query band values from TeradataAdapter.GetQueryBandValues, passed into
		/// BuildConnectionString on every connection attempt.
		/// </summary>
		private readonly string currentUsername;
		private readonly string currentDomain;
		private readonly string currentEltenoVersion;
		/// <summary>
		/// One label per tab page name, created on demand by GetTabErrorLabel and added to the form
		/// so the error provider can anchor an icon on a tab header.
		/// </summary>
		private readonly Dictionary<string, Label> errorLabels = new Dictionary<string, Label>();
		/// <summary>
		/// Appended to a tab caption by SetErrorProvider to widen the header and make room for the
		/// icon; ResetValidationState trims it off again.
		/// </summary>
		private readonly string errorLabelPadding = Localization.FormatInvariant("    ");
		private readonly TeradataAdapterViewModel model;
		private readonly MostRecentTeradataServer mruPreference;
		/// <summary>
		/// Last password and user name typed under a non-Windows method, restored when the user
		/// switches back from Windows authentication, which overwrites both boxes.
		/// </summary>
		private string cachedPassword;
		private string cachedUserName;
		/// <summary>
		/// True only after a successful connection filled databasesComboBox; ClearDatabaseList
		/// resets it, which disables the database list and the OK button.
		/// </summary>
		private bool databasesUpToDate;
		/// <summary>
		/// Set while the ApplyModelToUI overloads write to controls, so that
		/// ServerNameComboBoxChanged ignores those writes; the other change handlers do not check
		/// it.
		/// </summary>
		private bool isUpdatingProgrammatically;

		/// <summary>
		/// Initializes a new instance of the <see cref="TeradataConnectionDialog"/> class.
		/// </summary>
		/// <param name="model">The data adapter view model for which this dialog is being constructed.</param>
		public TeradataConnectionDialog(TeradataAdapterViewModel model) : this()
		{
			// The chained private constructor has already built the controls; mruPreference must
			// be assigned before ApplyModelToUI, which reads its server list.
			this.model = model;
			var preferenceManager = model.ExecutionContext.GetService<Elteno.Dxp.Framework.Preferences.PreferenceManager>();
			mruPreference = preferenceManager.GetPreference<MostRecentTeradataServer>();
			var info = TeradataAdapter.GetQueryBandValues(model.ExecutionContext);
			currentUsername = info.Item1;
			currentDomain = info.Item2;
			currentEltenoVersion = info.Item3;
			// Enablement is computed after the model is applied, so it reflects the loaded server
			// name and authentication method.
			ApplyModelToUI();
			EnableOrDisableControls();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="TeradataConnectionDialog"/> class.
		/// </summary>
		private TeradataConnectionDialog()
		{
			InitializeComponent();
			
			asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;

			// The combo box holds DataAdapterAuthenticationMethod objects shown by DisplayName;
			// selecting index 0 gives AuthMode a value before any model is applied, and already
			// raises AuthenticationMethodComboBoxChanged, which InitializeComponent wired.
			authenticationComboBox.DisplayMember = "DisplayName";
			authenticationComboBox.Items.AddRange(new TeradataAuthenticationMethods().All.ToArray());
			authenticationComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Typed view of the authentication selection; the setter selects the given method object
		/// in the combo box.
		/// </summary>
		private DataAdapterAuthenticationMethod AuthMode
		{
			get { return (DataAdapterAuthenticationMethod)authenticationComboBox.SelectedItem; }
			set { authenticationComboBox.SelectedItem = value; }
		}

		/// <summary>
		/// Walks up the Parent chain and returns the nearest TabPage ancestor, or null once a
		/// control has no parent; for example proxyUserTextBox goes through panel1 and returns
		/// queryBandingTabPage.
		/// </summary>
		private static TabPage FindParentTabPage(Control control)
		{
			while (true)
			{
				if (control.Parent == null)
				{
					return null;
				}
				
				if (control.Parent is TabPage parentTabPage)
				{
					return parentTabPage;
				}
				
				control = control.Parent;
			}
		}

		private void ApplyModelToUI()
		{
			isUpdatingProgrammatically = true;
			// Recent servers fill the drop-down. When the model has a data source, the stored user
			// and password are shown only if database credentials are in use; with no data source,
			// the first recent server is preselected.
			serverNameComboBox.Items.AddRange(mruPreference.MostRecentServers.ToArray());

			TeradataConnectionInformation connectionInformation = model.Builder.ConnectionInformation;
			ApplyModelToUI(connectionInformation);

			if (!string.IsNullOrEmpty(connectionInformation.DataSource))
			{
				if (model.CredentialSettings != null && model.CredentialSettings.UseDatabaseCredentials)
				{
					usernameTextBox.Text = model.CredentialSettings.UserId;
					passwordTextBox.Text = model.CredentialSettings.Password;
				}
			}
			else if (serverNameComboBox.Items.Count > 0)
			{
				serverNameComboBox.SelectedIndex = 0;
			}
			
			isUpdatingProgrammatically = false;
		}

		private void ApplyModelToUI(TeradataConnectionInformation connectionInformation)
		{
			isUpdatingProgrammatically = true;

			serverNameComboBox.Text = connectionInformation.DataSource;
			// A missing authentication method falls back to Teradata authentication.
			AuthMode = connectionInformation.AuthenticationMethod ?? TeradataAuthenticationMethods.TeradataAuthentication;
			// Any previously listed databases belonged to other settings, so the list is emptied
			// and marked out of date.
			databasesUpToDate = false;
			databasesComboBox.Items.Clear();

			useDataEncryptionCheckBox.Checked = connectionInformation.UseDataEncryption;
			useXViewsCheckBox.Checked = connectionInformation.UseXViews;
			sessionCharacterSetComboBox.Text = connectionInformation.SessionCharacterSet;
			sessionModeComboBox.Text = connectionInformation.SessionMode;
			connectionTimeoutTextBox.Text = connectionInformation.ConnectionTimeout.ToString(CultureInfo.CurrentCulture);
			commandTimeoutTextBox.Text = connectionInformation.CommandTimeout.ToString(CultureInfo.CurrentCulture);
			
			useProxySettingsCheckbox.Checked = connectionInformation.UseProxySettings;
			// Proxy fields are written only when proxy settings are on; otherwise they keep their
			// current contents.
			if (connectionInformation.UseProxySettings)
			{
				useCurrentUserAsProxyUserRadioButton.Checked = connectionInformation.UseCurrentUserAsProxyUser;
				useNamedProxyUserRadioButton.Checked = !useCurrentUserAsProxyUserRadioButton.Checked;
				proxyUserTextBox.Text = connectionInformation.ProxyUser;
				proxyRoleTextBox.Text = connectionInformation.ProxyRole;
			}

			isUpdatingProgrammatically = false;
		}

		private TeradataConnectionInformation GetConnectionInformationFromUI()
		{
			// Text fields are trimmed, but the database name is taken as shown in the list.
			var builder = new TeradataConnectionInformationBuilder()
			{
				DataSource = serverNameComboBox.Text.Trim(),
				AuthenticationMethod = AuthMode,
				DatabaseName = databasesComboBox.Text,
				UseDataEncryption = useDataEncryptionCheckBox.Checked,
				UseXViews = useXViewsCheckBox.Checked,
				SessionCharacterSet = sessionCharacterSetComboBox.Text.Trim(),
				SessionMode = sessionModeComboBox.Text.Trim(),
				UseProxySettings = useProxySettingsCheckbox.Checked,
				UseCurrentUserAsProxyUser = useCurrentUserAsProxyUserRadioButton.Checked,
				ProxyUser = proxyUserTextBox.Text.Trim(),
				ProxyRole = proxyRoleTextBox.Text.Trim()
			};

			// A timeout is copied only when it parses to a positive integer; "0" or "abc" leaves
			// the new builder's own value in place.
			if (int.TryParse(connectionTimeoutTextBox.Text.Trim(), out var timeout) && timeout > 0)
			{
				builder.ConnectionTimeout = timeout;
			}
			if (int.TryParse(commandTimeoutTextBox.Text.Trim(), out timeout) && timeout > 0)
			{
				builder.CommandTimeout = timeout;
			}

			return builder.Build();
		}

		private AdapterCredentialsValue GetCredentialsFromUI()
		{
			// Only Teradata and LDAP authentication carry a user name and password; any other
			// method yields null. The password is not trimmed.
			if (AuthMode == TeradataAuthenticationMethods.TeradataAuthentication || AuthMode == TeradataAuthenticationMethods.LdapAuthentication)
			{
				return new AdapterCredentialsValue(usernameTextBox.Text.Trim(), passwordTextBox.Text);
			}
			return null;
		}

		private void EnableOrDisableControls()
		{
			// Rules: while a task runs, every input is disabled; most settings need a server name;
			// user and password are off for Windows authentication; the proxy role needs either
			// the current-user option or a named proxy user with text.
			var isBusy = asyncTaskManager.IsRunning;
			var isUsingWindowsAuthentication = AuthMode == TeradataAuthenticationMethods.WindowsAuthentication;
			var isServerNameSet = !string.IsNullOrWhiteSpace(serverNameComboBox.Text);
			var isUsingProxySettings = !isBusy && isServerNameSet && useProxySettingsCheckbox.Checked;
			var canProxyUserRoleBeSet = isUsingProxySettings && (useCurrentUserAsProxyUserRadioButton.Checked
				|| (useNamedProxyUserRadioButton.Checked && !string.IsNullOrWhiteSpace(proxyUserTextBox.Text)));

			serverNameComboBox.Enabled = !isBusy;
			authenticationComboBox.Enabled = !isBusy;
			usernameTextBox.Enabled = isServerNameSet && !isBusy && !isUsingWindowsAuthentication;
			passwordTextBox.Enabled = usernameTextBox.Enabled;
			useDataEncryptionCheckBox.Enabled = !isBusy && isServerNameSet;
			useXViewsCheckBox.Enabled = !isBusy && isServerNameSet;
			sessionCharacterSetComboBox.Enabled = !isBusy && isServerNameSet;
			sessionModeComboBox.Enabled = !isBusy && isServerNameSet;
			connectionTimeoutTextBox.Enabled = !isBusy && isServerNameSet;
			commandTimeoutTextBox.Enabled = !isBusy && isServerNameSet;
			useProxySettingsCheckbox.Enabled = !isBusy && isServerNameSet;
			useCurrentUserAsProxyUserRadioButton.Enabled = isUsingProxySettings;
			useNamedProxyUserRadioButton.Enabled = isUsingProxySettings;
			proxyUserTextBox.Enabled = isUsingProxySettings && useNamedProxyUserRadioButton.Checked;
			proxyRoleTextBox.Enabled = canProxyUserRoleBeSet;
			// Connect needs a server name and either Windows authentication or a non-blank user
			// name.
			connectButton.Enabled = !isBusy && isServerNameSet && (isUsingWindowsAuthentication || !string.IsNullOrWhiteSpace(usernameTextBox.Text));

			// The database list and OK unlock only after a successful connection, and Enter
			// triggers Connect until then, because AcceptButton switches to OK only when OK is
			// enabled.
			databasesComboBox.Enabled = !isBusy && databasesUpToDate;
			okButton.Enabled = !isBusy && databasesUpToDate && !string.IsNullOrWhiteSpace(databasesComboBox.Text);
			helpButton.Enabled = !isBusy;
			AcceptButton = okButton.Enabled && databasesUpToDate ? okButton : connectButton;
		}

		/// <summary>
		/// Shared invalidation path for every settings change: the user must reconnect before OK is
		/// possible again.
		/// </summary>
		private void ClearDatabaseList()
		{
			databasesComboBox.Items.Clear();
			databasesUpToDate = false;
			EnableOrDisableControls();
		}

		private void ConnectAndRefreshDatabaseList()
		{
			// Settings, credentials and the recent entry for this server are read here, before the
			// task starts, and captured by the local functions below.
			var connectionInformation = GetConnectionInformationFromUI();
			var credentials = GetCredentialsFromUI();
			string connectionString = connectionInformation.BuildConnectionString(credentials, currentUsername, currentDomain, currentEltenoVersion, new Dictionary<string, string>());
			TeradataConnectionInformation recentInformation = mruPreference.GetMostRecentOnServer(connectionInformation.DataSource);
			string[] databases = null;
			string defaultDatabase = null;

			void ConnectingTask()
			{
				// A failed test is rethrown as DataAdapterMethodException so FailureAction can
				// show the error's short message and details.
				DataAdapterMethodError testResult = TeradataAdapterConnection.TestConnectionAndListDatabases(connectionString, out databases);
				if (testResult is not null)
				{
					throw new DataAdapterMethodException(testResult);
				}
				// Restore the database name that the user used during the most recent connection.
				if (recentInformation is not null && databases.Contains(recentInformation.DatabaseName))
				{
					defaultDatabase = recentInformation.DatabaseName;
				}
				else
				{
					// Without a matching recent database, the first listed database is chosen, or
					// null when the server lists none.
					defaultDatabase = databases.FirstOrDefault();
				}
			}

			void SuccessAction()
			{
				// The list is replaced, the default is selected, and the up-to-date flag is set
				// before enablement is recomputed, so OK becomes enabled and can take focus.
				databasesComboBox.Items.Clear();
				databasesComboBox.Items.AddRange(databases.ToArray());
				databasesComboBox.SelectedItem = defaultDatabase;
				databasesUpToDate = true;
				EnableOrDisableControls();
				okButton.Focus();
			}

			void FailureAction(Exception exception)
			{
				// Adapter errors show their own message; any other exception shows a generic
				// failure for the server with the full exception text as details; a null exception
				// clears the indicator. Every case ends with the list cleared.
				if (exception is DataAdapterMethodException methodException)
				{
					asynchronousTaskStatusIndicator.DisplayErrorMessage = methodException.Error.GetShortDisplayMessage();
					asynchronousTaskStatusIndicator.ErrorDetails = methodException.Error.GetErrorDetails();
				}
				else if (exception is not null)
				{
					asynchronousTaskStatusIndicator.DisplayErrorMessage = Localization.Format(Access.Properties.Resources.AdapterLoginDialogFailedConnection, serverNameComboBox.Text);
					asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
				}
				else
				{
					asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
					asynchronousTaskStatusIndicator.ErrorDetails = null;
				}
				ClearDatabaseList();
			}

			// If Start returns false, the controls are refreshed here directly.
			if (!asyncTaskManager.Start(ConnectingTask, SuccessAction, FailureAction))
			{
				EnableOrDisableControls();
			}
		}

		/// <summary>
		/// Writes the connection information and credentials into the model; the credential branch
		/// uses the same condition as GetCredentialsFromUI, so credentials is non-null there. For
		/// other methods the stored user and password are set to null.
		/// </summary>
		private void SaveUIToModel()
		{
			var connectionInformation = GetConnectionInformationFromUI();
			var credentials = GetCredentialsFromUI();
			model.Builder.ConnectionInformation = connectionInformation;

			if (AuthMode == TeradataAuthenticationMethods.TeradataAuthentication ||
				AuthMode == TeradataAuthenticationMethods.LdapAuthentication)
			{
				model.CredentialSettings.UseDatabaseCredentials = true;
				model.CredentialSettings.UserId = credentials.Username;
				model.CredentialSettings.Password = credentials.Password;
			}
			else
			{
				model.CredentialSettings.UseDatabaseCredentials = false;
				model.CredentialSettings.UserId = null;
				model.CredentialSettings.Password = null;
			}
		}

		/// <summary>
		/// Connects automatically on load only when the model has a data source and, if it uses
		/// database credentials, a user id. A null method with no database credentials is shown as
		/// Windows authentication.
		/// </summary>
		private void TeradataConnectionDialogLoad(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(model.Builder.ConnectionInformation.DataSource))
			{
				return;
			}
			if (model.CredentialSettings.UseDatabaseCredentials && string.IsNullOrEmpty(model.CredentialSettings.UserId))
			{
				return;
			}

			var methodFromModel = model.Builder.ConnectionInformation.AuthenticationMethod;
			var databaseModelCredentialsEnabled = model.CredentialSettings.UseDatabaseCredentials;
			var useWindowsAuthentication = methodFromModel == null && !databaseModelCredentialsEnabled;
			if (useWindowsAuthentication)
			{
				AuthMode = TeradataAuthenticationMethods.WindowsAuthentication;
			}

			ConnectAndRefreshDatabaseList();
		}

		private void ServerNameComboBoxChanged(object sender, EventArgs e)
		{
			if (isUpdatingProgrammatically)
			{
				return;
			}
			// A server typed or picked by the user brings back its most recent saved settings, if
			// there are any; the database list is then invalidated in either case.
			var connectionInformation = mruPreference.GetMostRecentOnServer(serverNameComboBox.Text.Trim());
			if (connectionInformation != null)
			{
				ApplyModelToUI(connectionInformation);
			}
			ClearDatabaseList();
		}

		private void AuthenticationMethodComboBoxChanged(object sender, EventArgs e)
		{
			if (AuthMode == TeradataAuthenticationMethods.WindowsAuthentication)
			{
				// Windows authentication shows the current domain and user with a ten-asterisk
				// placeholder; these writes raise the text handlers, which skip caching because
				// AuthMode is already Windows.
				usernameTextBox.Text = Localization.FormatInvariant(@"{0}\{1}", Environment.UserDomainName, Environment.UserName);
				passwordTextBox.Text = new string('*', 10);
			}
			else
			{
				usernameTextBox.Text = cachedUserName ?? string.Empty;
				passwordTextBox.Text = cachedPassword ?? string.Empty;
			}
			ClearDatabaseList();
		}

		private void UsernameTextBoxTextChanged(object sender, EventArgs e)
		{
			// Only values typed under a non-Windows method are cached, so the Windows placeholder
			// never overwrites them.
			if (AuthMode != TeradataAuthenticationMethods.WindowsAuthentication)
			{
				cachedUserName = usernameTextBox.Text;
			}
			ClearDatabaseList();
		}

		private void PasswordTextBoxTextChanged(object sender, EventArgs e)
		{
			if (AuthMode != TeradataAuthenticationMethods.WindowsAuthentication)
			{
				cachedPassword = passwordTextBox.Text;
			}
			ClearDatabaseList();
		}

		private void UseNamedProxyUserRadioButtonClick(object sender, EventArgs e)
		{
			// Moves focus to the proxy user box so a name can be typed right after choosing the
			// named-user option.
			if (useNamedProxyUserRadioButton.Checked)
			{
				proxyUserTextBox.Focus();
			}
		}

		private void OnConnectionSettingsChanged(object sender, EventArgs e)
		{
			ClearDatabaseList();
		}

		private void OnConnectClicked(object sender, EventArgs e)
		{
			// Invalid input stops here, with error markers already set by ValidateInput.
			if (!ValidateInput())
			{
				DialogResult = DialogResult.None;
				return;
			}
			ConnectAndRefreshDatabaseList();
		}

		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}

		private void OnOk(object sender, EventArgs e)
		{
			// okButton carries DialogResult.OK; resetting it to None keeps the dialog open while
			// input is invalid.
			if (!ValidateInput())
			{
				DialogResult = DialogResult.None;
				return;
			}
			SaveUIToModel();
			// The saved information is added to the recent-server list, which is then persisted.
			mruPreference.AddUsed(model.Builder.ConnectionInformation);
			mruPreference.Save();
		}

		private void OnCancel(object sender, EventArgs e)
		{
			// While a connection runs, Cancel stops the task and keeps the dialog open; otherwise
			// the button's DialogResult.Cancel closes it.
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

		private bool ValidateInput()
		{
			// Every check runs, so all invalid fields are marked at once; focus ends on the last
			// control that was marked.
			ResetValidationState();

			var isValid = true;
			if (!int.TryParse(commandTimeoutTextBox.Text, out var timeout) || timeout <= 0)
			{
				SetErrorProvider(commandTimeoutTextBox);
				isValid = false;
			}

			if (!int.TryParse(connectionTimeoutTextBox.Text, out timeout) || timeout <= 0)
			{
				SetErrorProvider(connectionTimeoutTextBox);
				isValid = false;
			}

			if (useProxySettingsCheckbox.Checked &&
				useNamedProxyUserRadioButton.Checked &&
				string.IsNullOrWhiteSpace(proxyUserTextBox.Text))
			{
				SetErrorProvider(proxyUserTextBox);
				isValid = false;
			}
			return isValid;
		}

		private void ResetValidationState()
		{
			validateErrorProvider.Clear();

			// Removes the padding that SetErrorProvider appended to tab captions.
			advancedTabPage.Text = advancedTabPage.Text.TrimEnd();
			queryBandingTabPage.Text = queryBandingTabPage.Text.TrimEnd();
		}

		private void SetErrorProvider(Control control)
		{
			// Pads the tab caption, then places the tab's zero-width label 11 pixels left of the
			// header's right edge so the tab-level icon sits on the header; the field's own icon
			// uses padding -17.
			var tabPage = FindParentTabPage(control);
			tabPage.Text = tabPage.Text.TrimEnd() + errorLabelPadding;

			// The tab is located by its Name key to get the header rectangle.
			var tabIndex = teradataTabControl.TabPages.IndexOfKey(tabPage.Name);
			var tabRectangle = teradataTabControl.GetTabRect(tabIndex);

			var tabErrorLabel = GetTabErrorLabel(tabPage);
			var leftPoint = tabRectangle.Right - 11;
			tabErrorLabel.Location = new Point(leftPoint, 11);
			validateErrorProvider.SetError(tabErrorLabel, Resources.TabErrorMessage);

			control.Focus();
			validateErrorProvider.SetIconPadding(control, -17);
			validateErrorProvider.SetError(control, Resources.ValidateInputMsg);
		}

		private Label GetTabErrorLabel(TabPage tabPage)
		{
			// Created once per tab name and reused on later validations; zero width keeps it
			// invisible apart from the error icon.
			if (!errorLabels.ContainsKey(tabPage.Name))
			{
				errorLabels[tabPage.Name] = new Label
				{
					Name = tabPage.Name + @"ErrorLabel",
					Size = new Size(0, 13)
				};
				Controls.Add(errorLabels[tabPage.Name]);
			}
			return errorLabels[tabPage.Name];
		}

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		/// <param name="disposing">If true, disposes the managed class members as well.</param>
		protected override void Dispose(bool disposing)
		{
			// components is disposed only on explicit disposal.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private IContainer components;
		private Button okButton;
		private Button cancelButton;
		private Button helpButton;
		private DxpHelpProvider helpProvider;
		private AsynchronousTaskManager asyncTaskManager;
		private TabControl teradataTabControl;
		private TabPage generalTabPage;
		private Label serverNameLabel;
		private Label usernameLabel;
		private ComboBox serverNameComboBox;
		private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private Label authenticationLabel;
		private ComboBox authenticationComboBox;
		private Label passwordLabel;
		private Label databaseLabel;
		private TextBox usernameTextBox;
		private TextBox passwordTextBox;
		private Button connectButton;
		private ComboBox databasesComboBox;
		private TabPage advancedTabPage;
		private CheckBox useXViewsCheckBox;
		private CheckBox useDataEncryptionCheckBox;
		private Label commandTimeoutLabel;
		private TextBox commandTimeoutTextBox;
		private Label connectionTimeoutLabel;
		private TextBox connectionTimeoutTextBox;
		private Label sessionModeLabel;
		private ComboBox sessionModeComboBox;
		private Label sessionCharacterSetLabel;
		private ComboBox sessionCharacterSetComboBox;
		private ErrorProvider validateErrorProvider;
		private TabPage queryBandingTabPage;
		private Label proxyUserLabel;
		private Label proxyRoleLabel;
		private TextBox proxyRoleTextBox;
		private TextBox proxyUserTextBox;
		private RadioButton useNamedProxyUserRadioButton;
		private RadioButton useCurrentUserAsProxyUserRadioButton;
		private CheckBox useProxySettingsCheckbox;
		private Panel panel1;
		private Label errorProviderDummyLabel;

		/// <summary>
		/// Designer layout: text and positions come from the form's resources, and change events on
		/// the advanced and proxy settings all route to OnConnectionSettingsChanged.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(TeradataConnectionDialog));
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.asyncTaskManager = new AsynchronousTaskManager();
			this.helpButton = new Button();
			this.helpProvider = new DxpHelpProvider();
			this.serverNameLabel = new Label();
			this.usernameLabel = new Label();
			this.serverNameComboBox = new ComboBox();
			this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator();
			this.authenticationLabel = new Label();
			this.authenticationComboBox = new ComboBox();
			this.passwordLabel = new Label();
			this.databaseLabel = new Label();
			this.usernameTextBox = new TextBox();
			this.passwordTextBox = new TextBox();
			this.connectButton = new Button();
			this.databasesComboBox = new ComboBox();
			this.useXViewsCheckBox = new CheckBox();
			this.useDataEncryptionCheckBox = new CheckBox();
			this.sessionCharacterSetLabel = new Label();
			this.sessionCharacterSetComboBox = new ComboBox();
			this.sessionModeLabel = new Label();
			this.sessionModeComboBox = new ComboBox();
			this.connectionTimeoutLabel = new Label();
			this.connectionTimeoutTextBox = new TextBox();
			this.commandTimeoutLabel = new Label();
			this.commandTimeoutTextBox = new TextBox();
			this.proxyUserLabel = new Label();
			this.proxyRoleLabel = new Label();
			this.proxyRoleTextBox = new TextBox();
			this.proxyUserTextBox = new TextBox();
			this.teradataTabControl = new TabControl();
			this.generalTabPage = new TabPage();
			this.advancedTabPage = new TabPage();
			this.queryBandingTabPage = new TabPage();
			this.panel1 = new Panel();
			this.useNamedProxyUserRadioButton = new RadioButton();
			this.useCurrentUserAsProxyUserRadioButton = new RadioButton();
			this.useProxySettingsCheckbox = new CheckBox();
			this.validateErrorProvider = new ErrorProvider();
			this.errorProviderDummyLabel = new Label();
			this.teradataTabControl.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			this.advancedTabPage.SuspendLayout();
			this.queryBandingTabPage.SuspendLayout();
			this.panel1.SuspendLayout();
			((ISupportInitialize)this.validateErrorProvider).BeginInit();
			this.SuspendLayout();
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += this.OnOk;
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += this.OnCancel;
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += this.OnHelp;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// serverNameLabel
			// 
			resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
			this.serverNameLabel.Name = "serverNameLabel";
			this.helpProvider.SetShowHelp(this.serverNameLabel, (bool)resources.GetObject("serverNameLabel.ShowHelp"));
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			this.helpProvider.SetShowHelp(this.usernameLabel, (bool)resources.GetObject("usernameLabel.ShowHelp"));
			// 
			// serverNameComboBox
			// 
			resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
			this.serverNameComboBox.FormattingEnabled = true;
			this.serverNameComboBox.Name = "serverNameComboBox";
			this.helpProvider.SetShowHelp(this.serverNameComboBox, (bool)resources.GetObject("serverNameComboBox.ShowHelp"));
			this.serverNameComboBox.TextChanged += this.ServerNameComboBoxChanged;
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			this.helpProvider.SetShowHelp(this.asynchronousTaskStatusIndicator, (bool)resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp"));
			// 
			// authenticationLabel
			// 
			resources.ApplyResources(this.authenticationLabel, "authenticationLabel");
			this.authenticationLabel.Name = "authenticationLabel";
			this.helpProvider.SetShowHelp(this.authenticationLabel, (bool)resources.GetObject("authenticationLabel.ShowHelp"));
			// 
			// authenticationComboBox
			// 
			resources.ApplyResources(this.authenticationComboBox, "authenticationComboBox");
			this.authenticationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.authenticationComboBox.FormattingEnabled = true;
			this.authenticationComboBox.Name = "authenticationComboBox";
			this.helpProvider.SetShowHelp(this.authenticationComboBox, (bool)resources.GetObject("authenticationComboBox.ShowHelp"));
			this.authenticationComboBox.SelectedIndexChanged += this.AuthenticationMethodComboBoxChanged;
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			this.helpProvider.SetShowHelp(this.passwordLabel, (bool)resources.GetObject("passwordLabel.ShowHelp"));
			// 
			// databaseLabel
			// 
			resources.ApplyResources(this.databaseLabel, "databaseLabel");
			this.databaseLabel.Name = "databaseLabel";
			this.helpProvider.SetShowHelp(this.databaseLabel, (bool)resources.GetObject("databaseLabel.ShowHelp"));
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.helpProvider.SetShowHelp(this.usernameTextBox, (bool)resources.GetObject("usernameTextBox.ShowHelp"));
			this.usernameTextBox.TextChanged += this.UsernameTextBoxTextChanged;
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.helpProvider.SetShowHelp(this.passwordTextBox, (bool)resources.GetObject("passwordTextBox.ShowHelp"));
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += this.PasswordTextBoxTextChanged;
			// 
			// connectButton
			// 
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.helpProvider.SetShowHelp(this.connectButton, (bool)resources.GetObject("connectButton.ShowHelp"));
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += this.OnConnectClicked;
			// 
			// databasesComboBox
			// 
			resources.ApplyResources(this.databasesComboBox, "databasesComboBox");
			this.databasesComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.databasesComboBox.FormattingEnabled = true;
			this.databasesComboBox.Name = "databasesComboBox";
			this.helpProvider.SetShowHelp(this.databasesComboBox, (bool)resources.GetObject("databasesComboBox.ShowHelp"));
			this.databasesComboBox.SelectedIndexChanged += this.OnDatabaseChanged;
			// 
			// useXViewsCheckBox
			// 
			resources.ApplyResources(this.useXViewsCheckBox, "useXViewsCheckBox");
			this.useXViewsCheckBox.Checked = true;
			this.useXViewsCheckBox.CheckState = CheckState.Checked;
			this.useXViewsCheckBox.Name = "useXViewsCheckBox";
			this.helpProvider.SetShowHelp(this.useXViewsCheckBox, (bool)resources.GetObject("useXViewsCheckBox.ShowHelp"));
			this.useXViewsCheckBox.UseVisualStyleBackColor = true;
			this.useXViewsCheckBox.CheckedChanged += this.OnConnectionSettingsChanged;
			// 
			// useDataEncryptionCheckBox
			// 
			resources.ApplyResources(this.useDataEncryptionCheckBox, "useDataEncryptionCheckBox");
			this.useDataEncryptionCheckBox.Name = "useDataEncryptionCheckBox";
			this.helpProvider.SetShowHelp(this.useDataEncryptionCheckBox, (bool)resources.GetObject("useDataEncryptionCheckBox.ShowHelp"));
			this.useDataEncryptionCheckBox.UseVisualStyleBackColor = true;
			this.useDataEncryptionCheckBox.CheckedChanged += this.OnConnectionSettingsChanged;
			// 
			// sessionCharacterSetLabel
			// 
			resources.ApplyResources(this.sessionCharacterSetLabel, "sessionCharacterSetLabel");
			this.sessionCharacterSetLabel.Name = "sessionCharacterSetLabel";
			this.helpProvider.SetShowHelp(this.sessionCharacterSetLabel, (bool)resources.GetObject("sessionCharacterSetLabel.ShowHelp"));
			// 
			// sessionCharacterSetComboBox
			// 
			resources.ApplyResources(this.sessionCharacterSetComboBox, "sessionCharacterSetComboBox");
			this.sessionCharacterSetComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.sessionCharacterSetComboBox.FormattingEnabled = true;
			this.sessionCharacterSetComboBox.Items.AddRange(new object[]
			{
				resources.GetString("sessionCharacterSetComboBox.Items"),
				resources.GetString("sessionCharacterSetComboBox.Items1"),
				resources.GetString("sessionCharacterSetComboBox.Items2"),
				resources.GetString("sessionCharacterSetComboBox.Items3"),
				resources.GetString("sessionCharacterSetComboBox.Items4"),
				resources.GetString("sessionCharacterSetComboBox.Items5"),
				resources.GetString("sessionCharacterSetComboBox.Items6"),
				resources.GetString("sessionCharacterSetComboBox.Items7"),
				resources.GetString("sessionCharacterSetComboBox.Items8"),
				resources.GetString("sessionCharacterSetComboBox.Items9"),
				resources.GetString("sessionCharacterSetComboBox.Items10"),
				resources.GetString("sessionCharacterSetComboBox.Items11"),
				resources.GetString("sessionCharacterSetComboBox.Items12"),
				resources.GetString("sessionCharacterSetComboBox.Items13"),
				resources.GetString("sessionCharacterSetComboBox.Items14"),
				resources.GetString("sessionCharacterSetComboBox.Items15")
			});
			this.sessionCharacterSetComboBox.Name = "sessionCharacterSetComboBox";
			this.helpProvider.SetShowHelp(this.sessionCharacterSetComboBox, (bool)resources.GetObject("sessionCharacterSetComboBox.ShowHelp"));
			this.sessionCharacterSetComboBox.SelectedIndexChanged += this.OnConnectionSettingsChanged;
			// 
			// sessionModeLabel
			// 
			resources.ApplyResources(this.sessionModeLabel, "sessionModeLabel");
			this.sessionModeLabel.Name = "sessionModeLabel";
			this.helpProvider.SetShowHelp(this.sessionModeLabel, (bool)resources.GetObject("sessionModeLabel.ShowHelp"));
			// 
			// sessionModeComboBox
			// 
			resources.ApplyResources(this.sessionModeComboBox, "sessionModeComboBox");
			this.sessionModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.sessionModeComboBox.FormattingEnabled = true;
			this.sessionModeComboBox.Items.AddRange(new object[]
			{
				resources.GetString("sessionModeComboBox.Items"),
				resources.GetString("sessionModeComboBox.Items1"),
				resources.GetString("sessionModeComboBox.Items2")
			});
			this.sessionModeComboBox.Name = "sessionModeComboBox";
			this.helpProvider.SetShowHelp(this.sessionModeComboBox, (bool)resources.GetObject("sessionModeComboBox.ShowHelp"));
			this.sessionModeComboBox.SelectedIndexChanged += this.OnConnectionSettingsChanged;
			// 
			// connectionTimeoutLabel
			// 
			resources.ApplyResources(this.connectionTimeoutLabel, "connectionTimeoutLabel");
			this.connectionTimeoutLabel.Name = "connectionTimeoutLabel";
			this.helpProvider.SetShowHelp(this.connectionTimeoutLabel, (bool)resources.GetObject("connectionTimeoutLabel.ShowHelp"));
			// 
			// connectionTimeoutTextBox
			// 
			resources.ApplyResources(this.connectionTimeoutTextBox, "connectionTimeoutTextBox");
			this.connectionTimeoutTextBox.Name = "connectionTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.connectionTimeoutTextBox, (bool)resources.GetObject("connectionTimeoutTextBox.ShowHelp"));
			this.connectionTimeoutTextBox.TextChanged += this.OnConnectionSettingsChanged;
			// 
			// commandTimeoutLabel
			// 
			resources.ApplyResources(this.commandTimeoutLabel, "commandTimeoutLabel");
			this.commandTimeoutLabel.Name = "commandTimeoutLabel";
			this.helpProvider.SetShowHelp(this.commandTimeoutLabel, (bool)resources.GetObject("commandTimeoutLabel.ShowHelp"));
			// 
			// commandTimeoutTextBox
			// 
			resources.ApplyResources(this.commandTimeoutTextBox, "commandTimeoutTextBox");
			this.commandTimeoutTextBox.Name = "commandTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.commandTimeoutTextBox, (bool)resources.GetObject("commandTimeoutTextBox.ShowHelp"));
			this.commandTimeoutTextBox.TextChanged += this.OnConnectionSettingsChanged;
			// 
			// proxyUserLabel
			// 
			resources.ApplyResources(this.proxyUserLabel, "proxyUserLabel");
			this.proxyUserLabel.Name = "proxyUserLabel";
			this.helpProvider.SetShowHelp(this.proxyUserLabel, (bool)resources.GetObject("proxyUserLabel.ShowHelp"));
			// 
			// proxyRoleLabel
			// 
			resources.ApplyResources(this.proxyRoleLabel, "proxyRoleLabel");
			this.proxyRoleLabel.Name = "proxyRoleLabel";
			this.helpProvider.SetShowHelp(this.proxyRoleLabel, (bool)resources.GetObject("proxyRoleLabel.ShowHelp"));
			// 
			// proxyRoleTextBox
			// 
			resources.ApplyResources(this.proxyRoleTextBox, "proxyRoleTextBox");
			this.proxyRoleTextBox.Name = "proxyRoleTextBox";
			this.helpProvider.SetShowHelp(this.proxyRoleTextBox, (bool)resources.GetObject("proxyRoleTextBox.ShowHelp"));
			this.proxyRoleTextBox.TextChanged += this.OnConnectionSettingsChanged;
			// 
			// proxyUserTextBox
			// 
			resources.ApplyResources(this.proxyUserTextBox, "proxyUserTextBox");
			this.proxyUserTextBox.Name = "proxyUserTextBox";
			this.helpProvider.SetShowHelp(this.proxyUserTextBox, (bool)resources.GetObject("proxyUserTextBox.ShowHelp"));
			this.proxyUserTextBox.TextChanged += this.OnConnectionSettingsChanged;
			// 
			// teradataTabControl
			// 
			resources.ApplyResources(this.teradataTabControl, "teradataTabControl");
			this.teradataTabControl.Controls.Add(this.generalTabPage);
			this.teradataTabControl.Controls.Add(this.advancedTabPage);
			this.teradataTabControl.Controls.Add(this.queryBandingTabPage);
			this.teradataTabControl.Name = "teradataTabControl";
			this.teradataTabControl.SelectedIndex = 0;
			// 
			// generalTabPage
			// 
			this.generalTabPage.Controls.Add(this.connectButton);
			this.generalTabPage.Controls.Add(this.serverNameLabel);
			this.generalTabPage.Controls.Add(this.usernameLabel);
			this.generalTabPage.Controls.Add(this.serverNameComboBox);
			this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.generalTabPage.Controls.Add(this.authenticationLabel);
			this.generalTabPage.Controls.Add(this.authenticationComboBox);
			this.generalTabPage.Controls.Add(this.passwordLabel);
			this.generalTabPage.Controls.Add(this.databaseLabel);
			this.generalTabPage.Controls.Add(this.usernameTextBox);
			this.generalTabPage.Controls.Add(this.passwordTextBox);
			this.generalTabPage.Controls.Add(this.databasesComboBox);
			resources.ApplyResources(this.generalTabPage, "generalTabPage");
			this.generalTabPage.Name = "generalTabPage";
			this.generalTabPage.UseVisualStyleBackColor = true;
			// 
			// advancedTabPage
			// 
			this.advancedTabPage.Controls.Add(this.commandTimeoutLabel);
			this.advancedTabPage.Controls.Add(this.connectionTimeoutLabel);
			this.advancedTabPage.Controls.Add(this.sessionModeLabel);
			this.advancedTabPage.Controls.Add(this.sessionCharacterSetLabel);
			this.advancedTabPage.Controls.Add(this.commandTimeoutTextBox);
			this.advancedTabPage.Controls.Add(this.connectionTimeoutTextBox);
			this.advancedTabPage.Controls.Add(this.sessionModeComboBox);
			this.advancedTabPage.Controls.Add(this.sessionCharacterSetComboBox);
			this.advancedTabPage.Controls.Add(this.useXViewsCheckBox);
			this.advancedTabPage.Controls.Add(this.useDataEncryptionCheckBox);
			resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
			this.advancedTabPage.Name = "advancedTabPage";
			this.advancedTabPage.UseVisualStyleBackColor = true;
			// 
			// queryBandingTabPage
			// 
			this.queryBandingTabPage.Controls.Add(this.panel1);
			this.queryBandingTabPage.Controls.Add(this.useProxySettingsCheckbox);
			this.queryBandingTabPage.Controls.Add(this.proxyRoleLabel);
			this.queryBandingTabPage.Controls.Add(this.proxyRoleTextBox);
			resources.ApplyResources(this.queryBandingTabPage, "queryBandingTabPage");
			this.queryBandingTabPage.Name = "queryBandingTabPage";
			this.queryBandingTabPage.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.proxyUserLabel);
			this.panel1.Controls.Add(this.useNamedProxyUserRadioButton);
			this.panel1.Controls.Add(this.proxyUserTextBox);
			this.panel1.Controls.Add(this.useCurrentUserAsProxyUserRadioButton);
			this.panel1.Name = "panel1";
			// 
			// useNamedProxyUserRadioButton
			// 
			resources.ApplyResources(this.useNamedProxyUserRadioButton, "useNamedProxyUserRadioButton");
			this.useNamedProxyUserRadioButton.Name = "useNamedProxyUserRadioButton";
			this.useNamedProxyUserRadioButton.UseVisualStyleBackColor = true;
			this.useNamedProxyUserRadioButton.CheckedChanged += this.OnConnectionSettingsChanged;
			this.useNamedProxyUserRadioButton.Click += this.UseNamedProxyUserRadioButtonClick;
			// 
			// useCurrentUserAsProxyUserRadioButton
			// 
			resources.ApplyResources(this.useCurrentUserAsProxyUserRadioButton, "useCurrentUserAsProxyUserRadioButton");
			this.useCurrentUserAsProxyUserRadioButton.Checked = true;
			this.useCurrentUserAsProxyUserRadioButton.Name = "useCurrentUserAsProxyUserRadioButton";
			this.useCurrentUserAsProxyUserRadioButton.TabStop = true;
			this.useCurrentUserAsProxyUserRadioButton.UseVisualStyleBackColor = true;
			this.useCurrentUserAsProxyUserRadioButton.CheckedChanged += this.OnConnectionSettingsChanged;
			// 
			// useProxySettingsCheckbox
			// 
			resources.ApplyResources(this.useProxySettingsCheckbox, "useProxySettingsCheckbox");
			this.useProxySettingsCheckbox.Name = "useProxySettingsCheckbox";
			this.useProxySettingsCheckbox.UseVisualStyleBackColor = true;
			this.useProxySettingsCheckbox.CheckedChanged += this.OnConnectionSettingsChanged;
			// 
			// validateErrorProvider
			// 
			this.validateErrorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.validateErrorProvider.ContainerControl = this;
			// 
			// errorProviderDummyLabel
			// 
			resources.ApplyResources(this.errorProviderDummyLabel, "errorProviderDummyLabel");
			this.errorProviderDummyLabel.Name = "errorProviderDummyLabel";
			// 
			// TeradataConnectionDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.errorProviderDummyLabel);
			this.Controls.Add(this.teradataTabControl);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TeradataConnectionDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Load += this.TeradataConnectionDialogLoad;
			this.teradataTabControl.ResumeLayout(false);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.advancedTabPage.ResumeLayout(false);
			this.advancedTabPage.PerformLayout();
			this.queryBandingTabPage.ResumeLayout(false);
			this.queryBandingTabPage.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((ISupportInitialize)this.validateErrorProvider).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
