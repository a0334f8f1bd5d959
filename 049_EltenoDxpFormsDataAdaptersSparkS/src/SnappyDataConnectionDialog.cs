/*
 * A modal WinForms dialog collects a server, an authentication mechanism and SSL certificate
 * options. It connects in the background to list the server's databases, and on OK it writes the
 * choices into the view model's builder and credential settings and records them in a
 * most-recently-used preference. The constructor copies the model into the controls, and almost
 * every handler ends by calling EnableOrDisableControls, which recomputes which controls are
 * usable. The updatingProgrammatically flag makes change handlers skip their reset and caching
 * work while code writes to controls. databasesUpToDate keeps the database list and OK locked
 * until a connection succeeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.SparkSql;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.SparkSql.Properties;

using AdapterResources = Elteno.Dxp.Data.Adapters.SparkSql.Properties.Resources;

namespace Elteno.Dxp.Forms.Data.Adapters.SparkSql
{
	internal class SnappyDataConnectionDialog : Form
	{
		#region private types

		/// <summary>
		/// Wraps an authentication type so the combo box shows localized text through ToString
		/// while SelectedItem still yields the enum value.
		/// </summary>
		private class AuthMechComboboxItem
		{
			public AuthMechComboboxItem(SparkSqlAuthenticationType item)
			{
				Item = item;
			}

			public SparkSqlAuthenticationType Item { get; }

			public override string ToString()
			{
				switch (Item)
				{
					case SparkSqlAuthenticationType.NoAuthentication:
						return AdapterResources.NoAuthentication;
					case SparkSqlAuthenticationType.UserNameAuthentication:
						return AdapterResources.UserNameAuthentication;
					case SparkSqlAuthenticationType.UserNamePasswordAuthentication2:
						return AdapterResources.UserNamePasswordAuthentication;
					case SparkSqlAuthenticationType.KerberosAuthentication:
						return AdapterResources.KerberosAuthentication;
					case SparkSqlAuthenticationType.WindowsAzureHDInsightService:
						return AdapterResources.WindowsAzureHDInsightServiceAuthentication;
					default:
						// Values with no display text throw when the combo box asks for the item's
						// text.
						throw new EnumNotImplementedException<SparkSqlAuthenticationType>(Item);
				}
			}
		}

		#endregion
		/// <summary>
		/// These defaults are applied at construction and again by ClearControlsValue whenever the
		/// user changes the server or mechanism.
		/// </summary>
		private const bool DefaultUseSsl = true;
		private const bool DefaultAllowCommonNameMismatch = false;
		private const bool DefaultAllowSelfSignedCertificate = false;

		private readonly MruSnappyData mruPreference;
		private readonly SnappyDataAdapterViewModel model;

		/// <summary>
		/// Set true only by a successful connect callback; a failed connect or a server or
		/// mechanism change clears it. It gates the database combo box and the OK button.
		/// </summary>
		private bool databasesUpToDate;
		/// <summary>
		/// While true, the server, mechanism, database and certificate-checkbox handlers return
		/// early, so code can fill controls without clearing values or overwriting the caches.
		/// </summary>
		private bool updatingProgrammatically;
		/// <summary>
		/// The user's last choices for the two certificate checkboxes. Unchecking SSL forces both
		/// boxes false, and re-checking SSL restores these values.
		/// </summary>
		private bool cachedAllowCommonNameMismatch;
		private bool cachedAllowSelfSignedCertificate;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox selfSignedcheckBox;
		private System.Windows.Forms.CheckBox SslCheckBox;
		private System.Windows.Forms.CheckBox allowNameMismatchCheckBox;
		private System.Windows.Forms.Label serverNameLabel;
		private System.Windows.Forms.Label authenticationLabel;
		private System.Windows.Forms.ComboBox serverNameComboBox;
		private System.Windows.Forms.Button connectButton;
		private System.Windows.Forms.ComboBox databasesComboBox;
		private System.Windows.Forms.Label databaseLabel;
		private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private System.Windows.Forms.ComboBox mechanismComboBox;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label usernamelabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox usernameTextBox;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private Elteno.Dxp.Forms.DxpHelpProvider helpProvider;
		private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager asyncTaskManager;

		/// <summary>
		/// Chains to the private constructor first so controls and mechanism items exist.
		/// mruPreference must be assigned before ApplyModelToUI, which reads it.
		/// </summary>
		public SnappyDataConnectionDialog(SnappyDataAdapterViewModel model) : this()
		{
			this.model = model;

			var preferenceManager = model.ExecutionContext.GetService<Elteno.Dxp.Framework.Preferences.PreferenceManager>();
			mruPreference = preferenceManager.GetPreference<MruSnappyData>();
			ApplyModelToUI();
			EnableOrDisableControls();
		}

		private SnappyDataConnectionDialog()
		{
			InitializeComponent();

			asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;

			// Only these three mechanisms are offered, so SetMechanismComboBox can select only
			// these values.
			mechanismComboBox.Items.Add(new AuthMechComboboxItem(SparkSqlAuthenticationType.NoAuthentication));
			mechanismComboBox.Items.Add(new AuthMechComboboxItem(SparkSqlAuthenticationType.UserNameAuthentication));
			mechanismComboBox.Items.Add(new AuthMechComboboxItem(SparkSqlAuthenticationType.UserNamePasswordAuthentication2));

			// Items are added first because SetMechanismComboBox uses First, which throws when no
			// item matches.
			SetMechanismComboBox(SparkSqlAuthenticationType.NoAuthentication);
			SslCheckBox.Checked = DefaultUseSsl;
			allowNameMismatchCheckBox.Checked = DefaultAllowCommonNameMismatch;
			selfSignedcheckBox.Checked = DefaultAllowSelfSignedCertificate;
		}

		/// <summary>
		/// Resets credentials, SSL options and the database list when the user picks another server
		/// or mechanism. The caches are reset as well, so re-checking SSL restores defaults rather
		/// than choices made for the previous server.
		/// </summary>
		private void ClearControlsValue()
		{
			usernameTextBox.Text = string.Empty;
			passwordTextBox.Text = string.Empty;
			SslCheckBox.Checked = DefaultUseSsl;
			allowNameMismatchCheckBox.Checked = DefaultAllowCommonNameMismatch;
			selfSignedcheckBox.Checked = DefaultAllowSelfSignedCertificate;

			cachedAllowSelfSignedCertificate = DefaultAllowSelfSignedCertificate;
			cachedAllowCommonNameMismatch = DefaultAllowCommonNameMismatch;
			databasesComboBox.Items.Clear();
		}

		private void SetMechanismComboBox(SparkSqlAuthenticationType authenticationType)
		{
			// Precondition: the type must be one of the items added in the constructor, otherwise
			// First throws InvalidOperationException.
			mechanismComboBox.SelectedItem = mechanismComboBox.Items.OfType<AuthMechComboboxItem>()
				.First(x => x.Item == authenticationType);
		}

		private SparkSqlAuthenticationType GetAuthenticationMode()
		{
			// The cast assumes an item is selected; the constructor always selects one before this
			// can run.
			return ((AuthMechComboboxItem)mechanismComboBox.SelectedItem).Item;
		}

		/// <summary>
		/// Three cases. With a model data source, its settings are copied while handlers are
		/// suppressed. Otherwise, with MRU servers, setting the text runs the server handler
		/// normally, and that handler loads the mechanism and SSL options stored for that server.
		/// Otherwise the mechanism defaults to no authentication. Credentials are applied last
		/// because the server handler's ClearControlsValue blanks the text boxes.
		/// </summary>
		private void ApplyModelToUI()
		{
			serverNameComboBox.Items.AddRange(mruPreference.MostRecentServers.ToArray());

			if (!string.IsNullOrEmpty(model.Builder.DataSource))
			{
				updatingProgrammatically = true;

				serverNameComboBox.Text = model.Builder.DataSource;
				SetMechanismComboBox(model.Builder.AuthenticationMode);

				// Checking SSL fires its handler, which restores the cached flags; the two lines
				// after it then override them with the model values.
				SslCheckBox.Checked = model.Builder.UseSsl;
				allowNameMismatchCheckBox.Checked = model.Builder.AllowNameMismatch;
				selfSignedcheckBox.Checked = model.Builder.AllowSelfSignedCertificate;

				updatingProgrammatically = false;
			}
			else if (serverNameComboBox.Items.Count > 0)
			{
				var mostRecentServer = mruPreference.GetMostRecent();

				if (mostRecentServer != null)
				{
					serverNameComboBox.Text = mostRecentServer.Server;
				}
			}
			else
			{
				SetMechanismComboBox(SparkSqlAuthenticationType.NoAuthentication);
			}

			if (model.CredentialSettings != null)
			{
				usernameTextBox.Text = model.CredentialSettings.UserId;
				passwordTextBox.Text = model.CredentialSettings.Password;
			}
		}

		/// <summary>
		/// Derives every control's enabled state from the running task, the mechanism, the SSL box
		/// and databasesUpToDate. While a connect runs, everything except Cancel is locked.
		/// </summary>
		private void EnableOrDisableControls()
		{
			var isRunning = asyncTaskManager.IsRunning;
			var authentication = GetAuthenticationMode();
			var isNoAuth = authentication == SparkSqlAuthenticationType.NoAuthentication;
			var isUsername = authentication == SparkSqlAuthenticationType.UserNameAuthentication;
			var isUsernameAndPwd = authentication == SparkSqlAuthenticationType.UserNamePasswordAuthentication2;
			var isSslEnabled = SslCheckBox.Checked;

			serverNameComboBox.Enabled = !isRunning;
			mechanismComboBox.Enabled = !isRunning;
			usernameTextBox.Enabled = !isRunning && (isUsername || isUsernameAndPwd);
			passwordTextBox.Enabled = !isRunning && isUsernameAndPwd;
			SslCheckBox.Enabled = !isRunning;
			allowNameMismatchCheckBox.Enabled = !isRunning && isSslEnabled;
			selfSignedcheckBox.Enabled = !isRunning && isSslEnabled;

			// The server text must yield at least one non-empty part when split at the first
			// colon: "host:10000" gives 2 parts, while ":" gives 0 and disables Connect. Because
			// && binds tighter than ||, both user-name modes need a user name, and a password is
			// never required.
			connectButton.Enabled = !isRunning && !string.IsNullOrEmpty(serverNameComboBox.Text) &&
				serverNameComboBox.Text.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries).Length > 0 &&
				(isNoAuth || (isUsername || isUsernameAndPwd) && !string.IsNullOrEmpty(usernameTextBox.Text));

			databasesComboBox.Enabled = !isRunning && databasesUpToDate;
			okButton.Enabled = !isRunning && databasesUpToDate && !string.IsNullOrEmpty(databasesComboBox.Text);
			helpButton.Enabled = !isRunning;
			// Enter triggers Connect until a database list is loaded and a database is selected,
			// then triggers OK.
			AcceptButton = okButton.Enabled ? okButton : connectButton;
		}

		/// <summary>
		/// Builds a connection string from the current control values rather than from the model. A
		/// credential is passed only for the user-name modes and HDInsight, and null for no
		/// authentication.
		/// </summary>
		private string BuildConnectionStringFromUi()
		{
			AdapterCredentialsValue credential = null;

			switch (GetAuthenticationMode())
			{
				case SparkSqlAuthenticationType.UserNameAuthentication:
				case SparkSqlAuthenticationType.UserNamePasswordAuthentication2:
				case SparkSqlAuthenticationType.WindowsAzureHDInsightService:
					credential = new AdapterCredentialsValue(usernameTextBox.Text, passwordTextBox.Text);
					break;
			}

			var isAllowCommonNameMismatch = false;
			var isAllowSelfSignedCertificateChecked = false;
			// With SSL off, both certificate options go out as false whatever the checkboxes show.
			if (SslCheckBox.Checked)
			{
				isAllowCommonNameMismatch = allowNameMismatchCheckBox.Checked;
				isAllowSelfSignedCertificateChecked = selfSignedcheckBox.Checked;
			}

			return SparkSqlAdapter.BuildConnectionString(model.Builder.System, GetAuthenticationMode(), credential, SparkSqlThriftTransportType.Binary,
														 serverNameComboBox.Text, string.Empty, string.Empty,
														 string.Empty, string.Empty, string.Empty, string.Empty,
														 isAllowCommonNameMismatch, SslCheckBox.Checked,
														 isAllowSelfSignedCertificateChecked, model.ExecutionContext);
		}

		/// <summary>
		/// The connection string and MRU default database are read on the UI thread before Start.
		/// The first delegate does the connect, the second fills the list on success, and the third
		/// reports a failure.
		/// </summary>
		private void ConnectAndRefreshDatabaseList()
		{
			var connectionString = BuildConnectionStringFromUi();
			var databases = new List<string>();
			var mruServer = mruPreference.GetMostRecent(serverNameComboBox.Text);
			var defaultDatabase = mruServer != null ? mruServer.Database : string.Empty;

			if (!asyncTaskManager.Start(() =>
			{
				var error = SparkSqlAdapterConnection.ConnectAndGetDatabaseNames(
					connectionString,
					120,
					out databases);

				// Turning the returned error into an exception routes it to the failure callback,
				// which unpacks its short message and details.
				if (error != null)
				{
					throw new DataAdapterMethodException(error);
				}

				// Keeps the database last used with this server if the server still has it. With
				// MRU "sales" and result ["default","sales"] it stays "sales"; with ["default"] it
				// becomes "default"; with an empty list it becomes null.
				if (!databases.Contains(defaultDatabase))
				{
					defaultDatabase = databases.FirstOrDefault();
				}
			}, () =>
			{
				databasesComboBox.Items.Clear();
				databasesComboBox.Items.AddRange(databases.ToArray());
				// Runs before databasesUpToDate is set and before controls are refreshed, so OK
				// becomes enabled only once a selection exists.
				databasesComboBox.SelectedItem = defaultDatabase;
				databasesUpToDate = true;

				EnableOrDisableControls();

				databasesComboBox.Select();
				databasesComboBox.Focus();
			}, exception =>
			{
				if (exception is DataAdapterMethodException dataAdapterException)
				{
					asynchronousTaskStatusIndicator.DisplayErrorMessage = dataAdapterException.Error.GetShortDisplayMessage();
					asynchronousTaskStatusIndicator.ErrorDetails = dataAdapterException.Error.GetErrorDetails();
				}
				else if (exception != null)
				{
					asynchronousTaskStatusIndicator.DisplayErrorMessage = exception.Message;
					asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
				}
				else
				{
					// A null exception clears any earlier error text from the indicator.
					asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
					asynchronousTaskStatusIndicator.ErrorDetails = null;
				}

				// After a failure the list is emptied and OK stays disabled until a new connect
				// succeeds.
				databasesUpToDate = false;

				databasesComboBox.Items.Clear();

				EnableOrDisableControls();
			}))
			{
				// Controls are refreshed here only when Start returns false.
				EnableOrDisableControls();
			}
		}

		/// <summary>
		/// Maps the controls onto the model per mechanism. No authentication stores null
		/// credentials with UseDatabaseCredentials false, and user-name-only stores an empty
		/// password. Realm, host and service name are stored as null and the HTTP path as empty.
		/// </summary>
		private void SaveUIToModel()
		{
			var dataSource = serverNameComboBox.Text;
			var database = databasesComboBox.Text;
			var userName = usernameTextBox.Text;
			var password = passwordTextBox.Text;
			var authenticationType = GetAuthenticationMode();
			var useSsl = SslCheckBox.Checked;
			var allowSelfsigned = selfSignedcheckBox.Checked;
			var allowNameMismatch = allowNameMismatchCheckBox.Checked;
			var transportType = SparkSqlThriftTransportType.Binary;

			switch (authenticationType)
			{
				case SparkSqlAuthenticationType.NoAuthentication:
					SaveUIToModel(dataSource, database, false, SparkSqlAuthenticationType.NoAuthentication,
						transportType,
						null, null, null, null, null, string.Empty, allowNameMismatch, useSsl, allowSelfsigned);
					break;
				case SparkSqlAuthenticationType.UserNameAuthentication:
					SaveUIToModel(dataSource, database, true, SparkSqlAuthenticationType.UserNameAuthentication,
						transportType,
						userName, string.Empty, null, null, null, string.Empty, allowNameMismatch, useSsl, allowSelfsigned);
					break;
				case SparkSqlAuthenticationType.UserNamePasswordAuthentication2:
					SaveUIToModel(dataSource, database, true, SparkSqlAuthenticationType.UserNamePasswordAuthentication2,
						transportType,
						userName, password, null, null, null, string.Empty, allowNameMismatch, useSsl, allowSelfsigned);
					break;
				case SparkSqlAuthenticationType.WindowsAzureHDInsightService:
					SaveUIToModel(dataSource, database, true, SparkSqlAuthenticationType.WindowsAzureHDInsightService,
						transportType, userName, password, null, null,
						null, string.Empty, allowNameMismatch, useSsl, allowSelfsigned);
					break;
			}

			// Database is written again after the switch, so it is saved even for a mechanism with
			// no case above.
			model.Builder.Database = databasesComboBox.Text;
		}

		/// <summary>
		/// Dereferences model.CredentialSettings, so it must be non-null when OK is clicked.
		/// </summary>
		private void SaveUIToModel(string dataSource, string database, bool useDatabaseCredentials, SparkSqlAuthenticationType authenticationType, SparkSqlThriftTransportType transportType, string userName, string password, string realm, string hostFqdn, string serviceName, string httpPath, bool allowNameMismatch, bool useSsl, bool allowSelfsigned)
		{
			model.Builder.DataSource = dataSource;
			model.Builder.Database = database;
			model.CredentialSettings.UseDatabaseCredentials = useDatabaseCredentials;
			model.Builder.TransportType = transportType;
			model.Builder.AuthenticationMode = authenticationType;
			model.CredentialSettings.UserId = userName;
			model.CredentialSettings.Password = password;
			model.Builder.Realm = realm;
			model.Builder.HostFqdn = hostFqdn;
			model.Builder.ServiceName = serviceName;
			model.Builder.AllowNameMismatch = allowNameMismatch;
			model.Builder.HttpPath = httpPath;
			model.Builder.UseSsl = useSsl;
			model.Builder.AllowSelfSignedCertificate = allowSelfsigned;
		}

		/// <summary>
		/// Connects automatically on open only when the model already names a server, and, if
		/// database credentials are used, a user id.
		/// </summary>
		private void SparkSqlConnectionDialogLoad(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(model.Builder.DataSource))
			{
				return;
			}

			if (model.CredentialSettings.UseDatabaseCredentials && string.IsNullOrEmpty(model.CredentialSettings.UserId))
			{
				return;
			}

			ConnectAndRefreshDatabaseList();
		}

		private void OnServerNameComboBoxChanged(object sender, EventArgs e)
		{
			if (updatingProgrammatically)
			{
				return;
			}

			// A typed or selected server first resets everything, then restores that server's
			// settings if the MRU list knows it.
			ClearControlsValue();

			var mruServer = mruPreference.GetMostRecent(serverNameComboBox.Text);
			if (mruServer != null)
			{
				updatingProgrammatically = true;
				SparkSqlAuthenticationType authentication;
				// If the stored mechanism text is not a valid enum name, the mechanism left by
				// ClearControlsValue stays.
				if (Enum.TryParse(mruServer.AuthenticationMode, out authentication))
				{
					SetMechanismComboBox(authentication);
				}
				SslCheckBox.Checked = mruServer.UseSsl;
				selfSignedcheckBox.Checked = mruServer.AllowSelfSignedServerCertificate;
				allowNameMismatchCheckBox.Checked = mruServer.AllowNameMismatch;
				updatingProgrammatically = false;
			}

			// Clearing the items can raise SelectedIndexChanged; the flag makes OnDatabaseChanged
			// ignore it.
			updatingProgrammatically = true;
			databasesComboBox.Items.Clear();
			databasesUpToDate = false;
			updatingProgrammatically = false;

			EnableOrDisableControls();
		}

		/// <summary>
		/// A mechanism change discards credentials and the database list, so Connect must be used
		/// again before OK.
		/// </summary>
		private void OnMechanismComboBoxChanged(object sender, EventArgs e)
		{
			if (updatingProgrammatically)
			{
				return;
			}

			ClearControlsValue();
			databasesUpToDate = false;
			EnableOrDisableControls();
		}

		private void OnTextBoxChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}

		private void OnConnectClicked(object sender, EventArgs e)
		{
			ConnectAndRefreshDatabaseList();
		}

		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			if (updatingProgrammatically)
			{
				return;
			}

			EnableOrDisableControls();
		}

		/// <summary>
		/// okButton's DialogResult is OK, so the form closes after this handler. The model is saved
		/// first because the MRU entry is built from the builder's values, and the preference is
		/// then persisted.
		/// </summary>
		private void OnOk(object sender, EventArgs e)
		{
			SaveUIToModel();
			mruPreference.AddMostRecent(new MruSparkSqlBase.RecentServer
			{
				Server = model.Builder.DataSource,
				Database = model.Builder.Database,
				HttpPath = model.Builder.HttpPath,
				AuthenticationMode = model.Builder.AuthenticationMode.ToString(),
				TransportType = model.Builder.TransportType.ToString(),
				KrbHostFQDN = model.Builder.HostFqdn,
				KbrRealm = model.Builder.Realm,
				KrbServiceName = model.Builder.ServiceName,
				AllowNameMismatch = model.Builder.AllowNameMismatch,
				UseSsl = model.Builder.UseSsl,
				AllowSelfSignedServerCertificate = model.Builder.AllowSelfSignedCertificate
			});
			mruPreference.Save();
		}

		/// <summary>
		/// While a connect runs, DialogResult None keeps the dialog open and only cancels the task.
		/// When idle, cancelButton's DialogResult closes the form.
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
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this),
					helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// The previous flag value is saved and restored because ApplyModelToUI and the server
		/// handler change this box with the flag already set. Forcing the sub-boxes false does not
		/// touch the caches, since their handlers see the flag. Controls are refreshed only for a
		/// user change.
		/// </summary>
		private void SslCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			var isUpdatingProgrammatically = updatingProgrammatically;
			updatingProgrammatically = true;

			if (SslCheckBox.Checked)
			{
				allowNameMismatchCheckBox.Checked = cachedAllowCommonNameMismatch;
				selfSignedcheckBox.Checked = cachedAllowSelfSignedCertificate;
			}
			else
			{
				allowNameMismatchCheckBox.Checked = false;
				selfSignedcheckBox.Checked = false;
			}

			updatingProgrammatically = isUpdatingProgrammatically;
			if (!updatingProgrammatically)
			{
				EnableOrDisableControls();
			}
		}

		/// <summary>
		/// Records only user clicks, so forced or restored values never overwrite the remembered
		/// choice.
		/// </summary>
		private void AllowNameMismatchCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (updatingProgrammatically)
			{
				return;
			}

			cachedAllowCommonNameMismatch = allowNameMismatchCheckBox.Checked;
		}

		/// <summary>
		/// Same rule as the name-mismatch box: only user clicks update the cached value.
		/// </summary>
		private void SelfSignedcheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (updatingProgrammatically)
			{
				return;
			}

			cachedAllowSelfSignedCertificate = selfSignedcheckBox.Checked;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// components owns the task manager and status indicator, which InitializeComponent
			// creates with this container.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Designer's autogenerated code")]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SnappyDataConnectionDialog));
			this.selfSignedcheckBox = new System.Windows.Forms.CheckBox();
			this.SslCheckBox = new System.Windows.Forms.CheckBox();
			this.allowNameMismatchCheckBox = new System.Windows.Forms.CheckBox();
			this.serverNameLabel = new System.Windows.Forms.Label();
			this.authenticationLabel = new System.Windows.Forms.Label();
			this.serverNameComboBox = new System.Windows.Forms.ComboBox();
			this.connectButton = new System.Windows.Forms.Button();
			this.databasesComboBox = new System.Windows.Forms.ComboBox();
			this.databaseLabel = new System.Windows.Forms.Label();
			this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
			this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
			this.mechanismComboBox = new System.Windows.Forms.ComboBox();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.usernamelabel = new System.Windows.Forms.Label();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.helpButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.SuspendLayout();
			// 
			// selfSignedcheckBox
			// 
			resources.ApplyResources(this.selfSignedcheckBox, "selfSignedcheckBox");
			this.selfSignedcheckBox.Name = "selfSignedcheckBox";
			this.selfSignedcheckBox.UseVisualStyleBackColor = true;
			this.selfSignedcheckBox.CheckedChanged += new System.EventHandler(this.SelfSignedcheckBox_CheckedChanged);
			// 
			// SslCheckBox
			// 
			resources.ApplyResources(this.SslCheckBox, "SslCheckBox");
			this.SslCheckBox.Name = "SslCheckBox";
			this.SslCheckBox.UseVisualStyleBackColor = true;
			this.SslCheckBox.CheckedChanged += new System.EventHandler(this.SslCheckBox_CheckedChanged);
			// 
			// allowNameMismatchCheckBox
			// 
			resources.ApplyResources(this.allowNameMismatchCheckBox, "allowNameMismatchCheckBox");
			this.allowNameMismatchCheckBox.Name = "allowNameMismatchCheckBox";
			this.allowNameMismatchCheckBox.UseVisualStyleBackColor = true;
			this.allowNameMismatchCheckBox.CheckedChanged += new System.EventHandler(this.AllowNameMismatchCheckBox_CheckedChanged);
			// 
			// serverNameLabel
			// 
			resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
			this.serverNameLabel.Name = "serverNameLabel";
			// 
			// authenticationLabel
			// 
			resources.ApplyResources(this.authenticationLabel, "authenticationLabel");
			this.authenticationLabel.Name = "authenticationLabel";
			// 
			// serverNameComboBox
			// 
			resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
			this.serverNameComboBox.FormattingEnabled = true;
			this.serverNameComboBox.Name = "serverNameComboBox";
			this.serverNameComboBox.TextChanged += new System.EventHandler(this.OnServerNameComboBoxChanged);
			// 
			// connectButton
			// 
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.OnConnectClicked);
			// 
			// databasesComboBox
			// 
			resources.ApplyResources(this.databasesComboBox, "databasesComboBox");
			this.databasesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.databasesComboBox.DropDownWidth = 332;
			this.databasesComboBox.FormattingEnabled = true;
			this.databasesComboBox.Name = "databasesComboBox";
			this.databasesComboBox.SelectedIndexChanged += new System.EventHandler(this.OnDatabaseChanged);
			// 
			// databaseLabel
			// 
			resources.ApplyResources(this.databaseLabel, "databaseLabel");
			this.databaseLabel.Name = "databaseLabel";
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			// 
			// mechanismComboBox
			// 
			resources.ApplyResources(this.mechanismComboBox, "mechanismComboBox");
			this.mechanismComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mechanismComboBox.FormattingEnabled = true;
			this.mechanismComboBox.Name = "mechanismComboBox";
			this.mechanismComboBox.SelectedIndexChanged += new System.EventHandler(this.OnMechanismComboBoxChanged);
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.OnTextBoxChanged);
			// 
			// usernamelabel
			// 
			resources.ApplyResources(this.usernamelabel, "usernamelabel");
			this.usernamelabel.Name = "usernamelabel";
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.usernameTextBox.TextChanged += new System.EventHandler(this.OnTextBoxChanged);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.OnHelp);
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
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// SnappyDataConnectionDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.selfSignedcheckBox);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.SslCheckBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.allowNameMismatchCheckBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.serverNameLabel);
			this.Controls.Add(this.authenticationLabel);
			this.Controls.Add(this.serverNameComboBox);
			this.Controls.Add(this.usernameTextBox);
			this.Controls.Add(this.connectButton);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.databasesComboBox);
			this.Controls.Add(this.usernamelabel);
			this.Controls.Add(this.databaseLabel);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.Controls.Add(this.mechanismComboBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SnappyDataConnectionDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.SparkSqlConnectionDialogLoad);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
