/*
 * Presents a modal WinForms dialog that collects PostgreSQL connection settings: server, database,
 * authentication, SSL mode with an optional CA certificate, and advanced driver options. On
 * success it writes them into the adapter view model and the most-recently-used preference. The
 * constructor fills the controls from the model when it already has a data source, otherwise from
 * the first remembered server, otherwise from defaults. Every edit flows through event handlers
 * that end in EnableOrDisableControls, and the updatingProgrammatically flag mutes those handlers
 * while code changes controls. OnConnect validates the advanced fields, builds a connection string
 * and gives an open-connection attempt to the task manager, whose success callback saves the
 * settings and closes the dialog.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.PostgreSql
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Security.Cryptography.X509Certificates;
	using System.Windows.Forms;

	using log4net;

	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters;
	using Elteno.Dxp.Data.Adapters.Internals;
	using Elteno.Dxp.Data.Adapters.PostgreSql;
	using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
	using Elteno.Dxp.Forms.Data.Access;
	using Elteno.Dxp.Forms.Data.Adapters.PostgreSql.Properties;
	using Elteno.Dxp.Framework.Preferences;

	/// <summary>
	/// Summary description for PostgreSqlConnectionDialog.
	/// </summary>
	internal class PostgreSqlConnectionDialog : Form
	{
		/// <summary>
		/// Used only to record failed certificate imports, and only when debug logging is on.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(PostgreSqlConnectionDialog));

		/// <summary>
		/// Read once by the constructor to fill the controls, and written by SaveUiToModel only
		/// after a test connection succeeds.
		/// </summary>
		private readonly PostgreSqlBaseAdapterViewModel<PostgreSqlAdapterBuilder> model;
		/// <summary>
		/// Supplies the server list, the per-server databases and the authentication mode. It gains
		/// an entry and is saved after each successful connect.
		/// </summary>
		private readonly MruPostgreSql mruPreference;
		/// <summary>
		/// Obtained from the execution context and handed to
		/// PostgreSqlAdapter.BuildConnectionString.
		/// </summary>
		private readonly ICertificateFileManager certificateFileManager;

		/// <summary>
		/// The parsed CA certificate. When it is non-null, the view and remove buttons are enabled
		/// and the embedded copy is passed on. Dispose releases it.
		/// </summary>
		private X509Certificate2 sslCaCertificate;
		/// <summary>
		/// File name and raw bytes of the CA certificate. It is passed on only while
		/// sslCaCertificate is non-null.
		/// </summary>
		private EmbeddedCertificateFile embeddedSslCaCertificate;
		/// <summary>
		/// Holds the database credentials typed before switching to Windows authentication, so that
		/// switching back restores them.
		/// </summary>
		private string cachedUserName;
		private string cachedPassword;
		/// <summary>
		/// Raised while code sets controls itself, so the TextChanged and SelectedIndexChanged
		/// handlers return early instead of reapplying remembered values.
		/// </summary>
		private bool updatingProgrammatically;

		private IContainer components;

		private System.Windows.Forms.Label serverNameLabel;
		private System.Windows.Forms.Label authenticationLabel;

		private System.Windows.Forms.ComboBox serverNameComboBox;
		private System.Windows.Forms.ComboBox authenticationComboBox;
		private System.Windows.Forms.Button cancelButton;

		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Button connectButton;
		private System.Windows.Forms.ComboBox databasesComboBox;
		private System.Windows.Forms.Label databaseLabel;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.TextBox usernameTextBox;
		private DxpHelpProvider helpProvider;
		private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager asyncTaskManager;
		private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private System.Windows.Forms.Label sslModeLabel;
		private System.Windows.Forms.ComboBox sslModeComboBox;
		private TabControl tabControl;
		private TabPage generalTabPage;
		private TabPage advancedTabPage;
		private CheckBox forbidGeneticOptimizerCheckBox;
		private CheckBox parseStatementsCheckBox;
		private CheckBox serverSidePrepareCheckBox;
		private Label cacheSizeLabel;
		private TextBox cacheSizeTextBox;
		private Label sysTablePrefixesLabel;
		private TextBox sysTablePrefixesTextBox;
		private Label connectionTimeoutLabel;
		private TextBox connectionTimeoutTextBox;
		private Label commandTimeoutLabel;
		private TextBox commandTimeoutTextBox;
		private ErrorProvider validateErrorProvider;
		private System.Windows.Forms.CheckBox useSslCheckBox;
		private System.Windows.Forms.Button viewCertificateButton;
		private System.Windows.Forms.Button importCertFileBrowseButton;
		private System.Windows.Forms.TextBox certFileNameTextBox;
		private System.Windows.Forms.Label importCertFileLabel;
		private System.Windows.Forms.Button removeCertificateButton;
		private System.Windows.Forms.PictureBox infoPictureBox;
		private System.Windows.Forms.OpenFileDialog certFileOpenFileDialog;
		private System.Windows.Forms.ToolTip toolTip;

		/// <summary>
		/// InitializeComponent must run first because it creates every control used below. The SSL
		/// mode list holds only the five SSL-enabled modes; Disable is represented by an unchecked
		/// SSL checkbox instead.
		/// </summary>
		private PostgreSqlConnectionDialog()
		{
			this.InitializeComponent();

			this.asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;

			this.authenticationComboBox.DisplayMember = "DisplayName";
			object[] authenticationMethods = new PostgreSqlAuthenticationMethods().All.ToArray();
			this.authenticationComboBox.Items.AddRange(authenticationMethods);
			// Selecting index 0 already fires OnAuthenticationChanged here. This is harmless
			// because EnableOrDisableControls reads only controls, not the model.
			this.authenticationComboBox.SelectedIndex = 0;

			this.sslModeComboBox.Items.AddRange(SslModeComboBoxItem.SslEnabledItems);
			this.sslModeComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Chains to the private constructor so the controls exist before the model and services
		/// are used.
		/// </summary>
		public PostgreSqlConnectionDialog(PostgreSqlBaseAdapterViewModel<PostgreSqlAdapterBuilder> model)
			: this()
		{
			this.model = model;

			this.certificateFileManager = this.model.ExecutionContext.GetService<ICertificateFileManager>();

			var preferenceManager = this.model.ExecutionContext.GetService<PreferenceManager>();
			this.mruPreference = preferenceManager.GetPreference<MruPostgreSql>();

			// The MRU servers become the drop-down items. Selecting one later fires
			// OnServerNameComboBoxChanged.
			this.serverNameComboBox.Items.AddRange(this.mruPreference.MostRecentServers.ToArray());

			this.toolTip.SetToolTip(this.infoPictureBox, Resources.UseSslInfoTooltipText);

			// There are three start-up paths. With a saved data source, the model wins. Otherwise
			// the first MRU server is selected, which through TextChanged already applies its MRU
			// values and database list. AssignDefaultValue runs last in both non-model paths, so
			// it overwrites the username, password and advanced fields set before it.
			if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
			{
				this.ApplyModelToUi();
			}
			else if (this.serverNameComboBox.Items.Count > 0)
			{
				this.serverNameComboBox.SelectedIndex = 0;
				this.ApplyMruToUi();
				this.AssignDefaultValue();
			}
			else
			{
				this.AssignDefaultValue();
			}

			// One final pass makes button and field enablement match whichever path filled the
			// controls.
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// The items come from PostgreSqlAuthenticationMethods.All. Other code selects by index,
		/// with 0 for database credentials and 1 for the other mode, so the order of that list
		/// matters.
		/// </summary>
		private DataAdapterAuthenticationMethod AuthMode
		{
			get
			{
				return (DataAdapterAuthenticationMethod)this.authenticationComboBox.SelectedItem;
			}

			set
			{
				this.authenticationComboBox.SelectedItem = value;
			}
		}

		private SslMode SelectedSslMode
		{
			// Returns Disable whenever the SSL checkbox is unchecked, whatever the combo box
			// shows. The setter finds the matching entry through SslModeComboBoxItem.Equals, which
			// compares only the mode, so a fresh instance is enough.
			get => !this.useSslCheckBox.Checked ? SslMode.Disable : ((SslModeComboBoxItem)this.sslModeComboBox.SelectedItem).SslMode;
			set => this.sslModeComboBox.SelectedItem = new SslModeComboBoxItem(value);
		}

		/// <summary>
		/// Dispose
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Besides the designer components, the parsed certificate is disposed here, since the
			// dialog owns it.
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}

				if (this.sslCaCertificate != null)
				{
					this.sslCaCertificate.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Runs once the form loads, after resources have sized the controls, so the info icon
			// sits right against the SSL checkbox's edge.
			this.infoPictureBox.Left = this.useSslCheckBox.Right;
		}

		/// <summary>
		/// Copies the model into the controls with the guard flag raised, so the server and
		/// authentication handlers neither reload MRU data nor stash credentials while this runs.
		/// </summary>
		private void ApplyModelToUi()
		{
			this.updatingProgrammatically = true;

			this.authenticationComboBox.SelectedIndex = this.model.CredentialSettings.UseDatabaseCredentials ? 0 : 1;

			if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
			{
				this.serverNameComboBox.Text = this.model.Builder.DataSource;
				this.databasesComboBox.Text = this.model.Builder.Database;

				if (this.model.CredentialSettings.UseDatabaseCredentials)
				{
					this.authenticationComboBox.SelectedIndex = 0;

					this.usernameTextBox.Text = this.model.CredentialSettings.UserId ?? string.Empty;
					this.passwordTextBox.Text = this.model.CredentialSettings.Password ?? string.Empty;
				}
				else
				{
					this.authenticationComboBox.SelectedIndex = 1;

					// For the non-database mode the fields are only a display: they show
					// "DOMAIN\name" for the current user and ten asterisks. SaveUiToModel stores
					// null credentials in that case.
					this.usernameTextBox.Text = Localization.FormatInvariant("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
					this.passwordTextBox.Text = new string('*', 10);
				}
			}
			else
			{
				if (this.serverNameComboBox.Items.Count > 0)
				{
					this.serverNameComboBox.SelectedIndex = 0;
				}
				else
				{
					// For default value
					this.authenticationComboBox.SelectedIndex = 1;
				}
			}

			this.forbidGeneticOptimizerCheckBox.Checked = this.model.Builder.DisableGeneticOptimizer;
			this.parseStatementsCheckBox.Checked = this.model.Builder.ParseStatements;
			this.serverSidePrepareCheckBox.Checked = this.model.Builder.ServerSidePrepare;
			// Numbers are written in the current culture, matching the current-culture parsing in
			// CheckValidateInput and SaveUiToModel.
			this.cacheSizeTextBox.Text = this.model.Builder.CacheSize.ToString(CultureInfo.CurrentCulture);
			this.sysTablePrefixesTextBox.Text = this.model.Builder.SysTablePrefixes;
			this.connectionTimeoutTextBox.Text = this.model.Builder.ConnectionTimeout.ToString(CultureInfo.CurrentCulture);
			this.commandTimeoutTextBox.Text = this.model.Builder.CommandTimeout.ToString(CultureInfo.CurrentCulture);

			// With SSL disabled in the model, all certificate state is cleared. Otherwise the mode
			// is selected and the embedded bytes are parsed again into an X509Certificate2.
			if (this.model.Builder.SslMode == SslMode.Disable)
			{
				this.useSslCheckBox.Checked = false;
				this.certFileNameTextBox.Text = string.Empty;
				this.sslCaCertificate = null;
				this.embeddedSslCaCertificate = null;
			}
			else
			{
				this.useSslCheckBox.Checked = true;
				this.SelectedSslMode = this.model.Builder.SslMode;

				bool embeddedCertIsValid = this.model.Builder.SslRootCert != null;

				if (embeddedCertIsValid)
				{
					this.certFileNameTextBox.Text = this.model.Builder.SslRootCert.FileName;
					this.embeddedSslCaCertificate = this.model.Builder.SslRootCert;

					try
					{
						// A parse failure shows an error and falls through to the clearing branch,
						// so the dialog opens with SSL on but without a certificate.
						this.sslCaCertificate = new X509Certificate2(this.model.Builder.SslRootCert.Contents);
					}
					catch (System.Security.Cryptography.CryptographicException e)
					{
						// The file couldn't be loaded
						string message = Localization.Format(Resources.InvalidCertificateMessage, e.Message);
						MessageBoxOptions options = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
						DialogResult response = MessageBox.Show(this, message, Resources.ImportCertificateTitle, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, options);

						embeddedCertIsValid = false;
					}
				}

				if (!embeddedCertIsValid)
				{
					this.certFileNameTextBox.Text = string.Empty;
					this.sslCaCertificate = null;
					this.embeddedSslCaCertificate = null;
				}
			}

			this.updatingProgrammatically = false;
		}

		/// <summary>
		/// This is the single place that derives enabled states, from the current control values
		/// and whether a connect task is running. Each handler calls it after changing anything.
		/// </summary>
		private void EnableOrDisableControls()
		{
			bool connectionIsOpening = this.asyncTaskManager.IsRunning;
			bool usingDatabaseAuthentication = this.AuthMode == PostgreSqlAuthenticationMethods.DatabaseAuthentication;
			bool serverNameNotEmpty = !string.IsNullOrWhiteSpace(this.serverNameComboBox.Text);
			bool useSslChecked = this.useSslCheckBox.Checked;

			this.serverNameComboBox.Enabled = !connectionIsOpening;
			this.useSslCheckBox.Enabled = !connectionIsOpening;

			if (!useSslChecked)
			{
				this.importCertFileBrowseButton.Enabled = false;
				this.viewCertificateButton.Enabled = false;
				this.removeCertificateButton.Enabled = false;
				this.sslModeComboBox.Enabled = false;
			}
			else
			{
				this.importCertFileBrowseButton.Enabled = !connectionIsOpening;
				// Viewing and removing require a successfully parsed certificate, not just a file
				// name in the text box.
				this.viewCertificateButton.Enabled = this.removeCertificateButton.Enabled = this.sslCaCertificate != null && !connectionIsOpening;
				this.sslModeComboBox.Enabled = !connectionIsOpening;
			}

			this.authenticationComboBox.Enabled = !connectionIsOpening;

			// The credential boxes stay editable only for database authentication, because the
			// other mode shows fixed placeholder text.
			this.passwordTextBox.Enabled = this.usernameTextBox.Enabled = !connectionIsOpening & usingDatabaseAuthentication;
			this.databasesComboBox.Enabled = !connectionIsOpening;

			// Enable connect button only if server and database are specified, and username and password for database authentication.
			bool databaseAccess = !string.IsNullOrEmpty(this.databasesComboBox.Text);
			bool userAccess = !usingDatabaseAuthentication ||
							  (!string.IsNullOrEmpty(this.usernameTextBox.Text) && !string.IsNullOrEmpty(this.passwordTextBox.Text));
			// For example, with server "db1", database "sales", database authentication, a
			// username and an empty password, Connect stays disabled until a password is typed.
			this.connectButton.Enabled = (!connectionIsOpening) &&
										 !string.IsNullOrEmpty(this.serverNameComboBox.Text) &&
										 databaseAccess &&
										 userAccess;

			this.helpButton.Enabled = !connectionIsOpening;

			// Reasserted on each pass so that Enter keeps triggering Connect.
			this.AcceptButton = this.connectButton;

			// The advanced options are enabled only when the server name has non-whitespace text.
			this.forbidGeneticOptimizerCheckBox.Enabled = (!connectionIsOpening) & serverNameNotEmpty;
			this.parseStatementsCheckBox.Enabled = (!connectionIsOpening) & serverNameNotEmpty;
			this.serverSidePrepareCheckBox.Enabled = (!connectionIsOpening) & serverNameNotEmpty;
			this.forbidGeneticOptimizerCheckBox.Enabled = (!connectionIsOpening) & serverNameNotEmpty;
			this.parseStatementsCheckBox.Enabled = (!connectionIsOpening) & serverNameNotEmpty;
			this.serverSidePrepareCheckBox.Enabled = (!connectionIsOpening) & serverNameNotEmpty;
			this.cacheSizeTextBox.Enabled = (!connectionIsOpening) & serverNameNotEmpty;
			this.sysTablePrefixesTextBox.Enabled = (!connectionIsOpening) & serverNameNotEmpty;
			this.connectionTimeoutTextBox.Enabled = (!connectionIsOpening) & serverNameNotEmpty;
			this.commandTimeoutTextBox.Enabled = (!connectionIsOpening) & serverNameNotEmpty;
		}

		/// <summary>
		/// Builds a connection string from the current state of the UI.
		/// </summary>
		/// <returns>The connection string.</returns>
		private string BuildConnectionStringFromUi()
		{
			// Credentials are passed only for index 0. A null value selects the other
			// authentication mode's behaviour in the builder.
			AdapterCredentialsValue credentialsValue = null;

			if (this.authenticationComboBox.SelectedIndex == 0)
			{
				credentialsValue = new AdapterCredentialsValue(this.usernameTextBox.Text, this.passwordTextBox.Text);
			}

			// If the text does not parse, the cache size falls back to 100. OnConnect validates
			// first, so normally the typed value is used.
			if (!int.TryParse(this.cacheSizeTextBox.Text, out int cacheSize))
			{
				cacheSize = 100;
			}

			// The database name is trimmed but the server name is not. The certificate is embedded
			// only when SSL is checked and a parsed certificate exists. The two timeout fields are
			// not part of this string; they reach the model only through SaveUiToModel.
			var result = PostgreSqlAdapter.BuildConnectionString(
				PostgreSqlAdapterFactory.InstalledDriver,
				credentialsValue,
				this.serverNameComboBox.Text,
				this.databasesComboBox.Text.Trim(),
				this.SelectedSslMode,
				this.useSslCheckBox.Checked && this.sslCaCertificate != null ? this.embeddedSslCaCertificate : null,
				this.AuthMode,
				this.forbidGeneticOptimizerCheckBox.Checked,
				this.parseStatementsCheckBox.Checked,
				this.serverSidePrepareCheckBox.Checked,
				cacheSize,
				this.sysTablePrefixesTextBox.Text,
				true,
				1000,
				this.certificateFileManager);

			return result.ConnectionString;
		}

		/// <summary>
		/// Updates the value of the data adapter credentials used by the current data adapter instance.
		/// </summary>
		private void SaveUiToModel()
		{
			this.model.Builder.DataSource = this.serverNameComboBox.Text;

			// For index 1, the credentials are stored as null, so the displayed placeholder
			// username and asterisks never reach the model.
			if (this.authenticationComboBox.SelectedIndex == 1)
			{
				this.model.CredentialSettings.UseDatabaseCredentials = false;
				this.model.CredentialSettings.UserId = null;
				this.model.CredentialSettings.Password = null;
			}
			else
			{
				this.model.CredentialSettings.UseDatabaseCredentials = true;
				this.model.CredentialSettings.UserId = this.usernameTextBox.Text;
				this.model.CredentialSettings.Password = this.passwordTextBox.Text;
			}

			// Stored as typed, untrimmed, unlike the trimmed name used in the connection string.
			this.model.Builder.Database = this.databasesComboBox.Text;

			// When SSL is off, the model records Disable and no root certificate, even if one was
			// loaded earlier.
			if (this.useSslCheckBox.Checked)
			{
				this.model.Builder.SslMode = this.SelectedSslMode;
				this.model.Builder.SslRootCert = this.sslCaCertificate != null ? this.embeddedSslCaCertificate : null;
			}
			else
			{
				this.model.Builder.SslMode = SslMode.Disable;
				this.model.Builder.SslRootCert = null;
			}

			this.model.Builder.AuthenticationMethod = this.AuthMode;

			this.model.Builder.DisableGeneticOptimizer = this.forbidGeneticOptimizerCheckBox.Checked;
			this.model.Builder.ParseStatements = this.parseStatementsCheckBox.Checked;
			this.model.Builder.ServerSidePrepare = this.serverSidePrepareCheckBox.Checked;
			this.model.Builder.CacheSize = int.Parse(this.cacheSizeTextBox.Text, CultureInfo.CurrentCulture);
			this.model.Builder.SysTablePrefixes = this.sysTablePrefixesTextBox.Text;
			this.model.Builder.ConnectionTimeout = int.Parse(this.connectionTimeoutTextBox.Text, CultureInfo.CurrentCulture);
			this.model.Builder.CommandTimeout = int.Parse(this.commandTimeoutTextBox.Text, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// This method called when the TextChanged is fired for the server name combo box.
		/// It updates the databases combobox suggestion for this server from the MRU.
		/// </summary>
		private void OnServerNameComboBoxChanged(object sender, EventArgs e)
		{
			if (this.updatingProgrammatically)
			{
				return;
			}

			// Runs before the guard is raised, so its authentication change still reaches
			// OnAuthenticationChanged.
			this.ApplyMruToUi();

			// Fill up the database combobox with the suggestions
			this.updatingProgrammatically = true;
			string serverName = this.serverNameComboBox.Text.Trim();
			this.mruPreference.GetMostRecentDatabaseOnServer(serverName, out List<string> databases);

			// The text is cleared before the items, so a database from the previous server does
			// not remain when the new server has no remembered databases.
			this.databasesComboBox.Text = string.Empty;
			this.databasesComboBox.Items.Clear();

			if (databases != null && databases.Count > 0)
			{
				this.databasesComboBox.Items.AddRange(databases.ToArray());
				this.databasesComboBox.SelectedItem = databases.FirstOrDefault();
			}

			// A null result means the server has no remembered mode, so the current authentication
			// choice is kept.
			bool? integratedModeOnServer = this.mruPreference.UseIntegratedModeOnServer(serverName);

			if (integratedModeOnServer != null)
			{
				if (integratedModeOnServer.Value)
				{
					this.authenticationComboBox.SelectedIndex = 1;

					this.usernameTextBox.Text = Localization.FormatInvariant("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
					this.passwordTextBox.Text = new string('*', 10);
				}
				else
				{
					this.authenticationComboBox.SelectedIndex = 0;

					this.usernameTextBox.Text = string.Empty;
					this.passwordTextBox.Text = string.Empty;
				}
			}

			this.updatingProgrammatically = false;

			// Any error from an earlier connect attempt is cleared once the server changes.
			this.asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Empty;

			this.EnableOrDisableControls();
		}

		private void OnImportCertFileBrowseButtonClicked(object sender, EventArgs e)
		{
			// Only a confirmed file choice is checked. A cancelled dialog leaves the current
			// certificate as it is.
			if (this.certFileOpenFileDialog.ShowDialog() == DialogResult.OK)
			{
				string filePath = this.certFileOpenFileDialog.FileName;
				this.SetSslCertificateIfValid(filePath);
				this.EnableOrDisableControls();
			}
		}

		private void OnUseSslCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Checks run in order: the file exists, it parses, the private-key policy allows it, and
		/// it has not expired. Only when all pass are both certificate fields and the name box
		/// replaced, so any failure keeps the previous certificate.
		/// </summary>
		private void SetSslCertificateIfValid(string certFilePath)
		{
			var fileInfo = new FileInfo(certFilePath);

			if (!fileInfo.Exists)
			{
				string errorMessage = Resources.CertificateFileDoesNotExist;
				MessageBoxOptions options = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
				DialogResult response = MessageBox.Show(this, errorMessage, Resources.ImportCertificateTitle, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, options);

				return;
			}

			try
			{
				var certificate = new X509Certificate2(certFilePath);

				// Certificates that carry a private key depend on the adapter preference. If it is
				// allowed, the user must confirm, and No is the default button. Otherwise the file
				// is refused outright.
				if (certificate.HasPrivateKey)
				{
					var prefs = (PostgreSqlPreferences)this.model.ExecutionContext.GetService<IAdapterPreferences>().GetPreference(typeof(PostgreSqlPreferences));

					if (prefs.AllowEmbeddingCertificatesWithPrivateKeys)
					{
						string questionMessage = Resources.CertificateHasPrivateKeyQuestion;
						MessageBoxOptions options = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
						DialogResult response = MessageBox.Show(this,
							questionMessage,
							Resources.ImportCertificateTitle,
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Question,
							MessageBoxDefaultButton.Button2,
							options);

						if (response != DialogResult.Yes)
						{
							return;
						}
					}
					else
					{
						string errorMessage = Resources.EmbeddingCertificatesWithPrivateKeysNotAllowed;
						MessageBoxOptions options = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
						DialogResult response = MessageBox.Show(this,
							errorMessage,
							Resources.ImportCertificateTitle,
							MessageBoxButtons.OK,
							MessageBoxIcon.Error,
							MessageBoxDefaultButton.Button1,
							options);

						return;
					}
				}

				DateTime now = DateTime.Now;

				// X509Certificate2.NotAfter is in local time, so it is compared with DateTime.Now
				// rather than UTC.
				if (now > certificate.NotAfter)
				{
					string errorMessage = Resources.CertificateHasExpired;
					MessageBoxOptions options = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
					DialogResult response = MessageBox.Show(this, errorMessage, Resources.ImportCertificateTitle, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, options);

					return;
				}

				// The bytes are read from the file again for embedding. Only the bare file name,
				// without its folder, is kept.
				byte[] certificateContents = File.ReadAllBytes(certFilePath);
				this.embeddedSslCaCertificate = new EmbeddedCertificateFile(fileInfo.Name, certificateContents);
				this.sslCaCertificate = certificate;

				// Set the text after the certificate is successfully saved. Otherwise the certificate cannot be found
				// if it is the same as the earlier default.
				this.certFileNameTextBox.Text = fileInfo.Name;
			}
			catch (Exception e)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("The user could not import certificate file " + certFilePath, e);
				}

				// Let the user know
				string message = Resources.InvalidCertificateMessage;
				MessageBoxOptions options = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
				DialogResult response = MessageBox.Show(this, message, Resources.ImportCertificateTitle, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, options);
			}
		}

		private void OnViewCertificateButtonClicked(object sender, EventArgs e)
		{
			// Only reachable when the button is enabled, which EnableOrDisableControls allows only
			// for a non-null certificate.
			X509Certificate2UI.DisplayCertificate(this.sslCaCertificate);
		}

		private void OnRemoveCertificateButtonClicked(object sender, EventArgs e)
		{
			// Clearing the parsed certificate is what stops the embedded copy from being passed to
			// the connection string or saved to the model.
			this.sslCaCertificate = null;
			this.embeddedSslCaCertificate = new EmbeddedCertificateFile(string.Empty, Array.Empty<byte>());
			this.certFileNameTextBox.Text = string.Empty;
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Handles the server authentication mode being changed.
		/// </summary>
		private void OnAuthenticationChanged(object sender, EventArgs e)
		{
			if (this.updatingProgrammatically)
			{
				return;
			}

			if (this.AuthMode == PostgreSqlAuthenticationMethods.WindowsAuthentication)
			{
				this.cachedUserName = this.usernameTextBox.Text;
				this.cachedPassword = this.passwordTextBox.Text;

				this.usernameTextBox.Text = Localization.FormatInvariant("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
				this.passwordTextBox.Text = new string('*', 10);
			}
			else
			{
				// Restore.
				this.usernameTextBox.Text = this.cachedUserName ?? string.Empty;
				this.passwordTextBox.Text = this.cachedPassword ?? string.Empty;
			}

			this.EnableOrDisableControls();
		}

		private void UsernameTextBoxTextChanged(object sender, EventArgs e)
		{
			// Refreshes the Connect button, whose enabled state depends on the username.
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Handles the database selection being changed.
		/// </summary>
		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			// Suppressed while code fills the database list, so the controls are refreshed only
			// once at the end.
			if (this.updatingProgrammatically)
			{
				return;
			}

			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Open a connection to the server using the current property values,
		/// retrieve the list of the databases on this server and show on the list box.
		/// </summary>
		private void OnConnect(object sender, EventArgs e)
		{
			if (!this.CheckValidateInput())
			{
				// Setting None keeps the dialog open so the flagged fields can be corrected.
				this.DialogResult = DialogResult.None;
				return;
			}

			// Built on the UI thread before the task starts, so the delegates below never read
			// controls to form the connection.
			string connectionString = this.BuildConnectionStringFromUi();

			// We allow the user to press "Accept" while a query for the database list is still running, since
			// the list of available database is not mandatory. But when the user presses "Accept", we first want
			// to abort the running query.
			if (!this.asyncTaskManager.Start(
				() =>
				{
					// Opening the connection returns an error object rather than throwing. It is
					// wrapped in an exception so the error callback receives it.
					DataAdapterMethodError error = PostgreSqlBaseAdapterConnection.TryOpenConnection(connectionString);
					if (error != null)
					{
						throw new DataAdapterMethodException(error);
					}
				},
				() =>
				{
					// Success path: the model is saved first, because the MRU record below copies
					// its values from the model.
					this.SaveUiToModel();

					// The SSL mode is stored by its enum name, which ApplyMruToUi reads back with
					// Enum.TryParse.
					var usedModel = new MruPostgreSql.RecentServer
					{
						Server = this.model.Builder.DataSource,
						IntegratedMode = !this.model.CredentialSettings.UseDatabaseCredentials,
						DatabaseString = this.model.Builder.Database,
						UseSsl = this.useSslCheckBox.Checked,
						SslMode = this.SelectedSslMode.ToString("G"),
						DisableGeneticOptimizer = this.model.Builder.DisableGeneticOptimizer,
						ParseStatements = this.model.Builder.ParseStatements,
						ServerSidePrepare = this.model.Builder.ServerSidePrepare,
						CacheSize = this.model.Builder.CacheSize,
						SysTablePrefixes = this.model.Builder.SysTablePrefixes,
						ConnectionTimeout = this.model.Builder.ConnectionTimeout,
						CommandTimeout = this.model.Builder.CommandTimeout
					};

					this.mruPreference.AddUsed(this.model.Builder.DataSource, usedModel);
					this.mruPreference.Save();

					// Setting DialogResult on a modal form closes it with OK.
					this.DialogResult = DialogResult.OK;
				},
				exception =>
				{
					if (exception is DataAdapterMethodException e)
					{
						string errorMessage = e.Error.GetErrorDetails();

						// When the details contain the marker "3D000", the shown message starts
						// seven characters before it. Otherwise the error's short message is used.
						int indexOfDatabaseName = errorMessage.IndexOf("3D000", StringComparison.CurrentCulture);

						if (indexOfDatabaseName >= 0)
						{
							string errorMessageFirstLine = errorMessage.Substring(indexOfDatabaseName - 7);
							this.asynchronousTaskStatusIndicator.DisplayErrorMessage = errorMessageFirstLine;
						}
						else
						{
							this.asynchronousTaskStatusIndicator.DisplayErrorMessage = e.Error.GetShortDisplayMessage();
						}

						this.asynchronousTaskStatusIndicator.ErrorDetails = e.Error.GetErrorDetails();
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

					// Only the drop-down items are cleared; the typed database name is kept for a
					// retry.
					this.databasesComboBox.Items.Clear();
					this.EnableOrDisableControls();
				}))
			{
				// When the task has started, this pass disables input for as long as it runs.
				this.EnableOrDisableControls();
			}
		}

		/// <summary>
		/// User has pressed the cancel button. If an asynchronous task is running, cancel it.
		/// </summary>
		private void OnCancel(object sender, EventArgs e)
		{
			// The cancel button carries DialogResult.Cancel and normally closes the dialog. While
			// a connect task runs, the result is reset so the dialog stays open and only the task
			// is cancelled.
			if (this.asyncTaskManager.IsRunning)
			{
				this.DialogResult = DialogResult.None;
				this.asyncTaskManager.Cancel();
			}
		}

		/// <summary>
		/// Handles the help button being pressed.
		/// </summary>
		private void OnHelp(object sender, EventArgs e)
		{
			// Opens the help page using the namespace, navigator and keyword that the designer
			// assigned to the form.
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this),
				this.helpProvider.GetHelpKeyword(this));
		}

		private void OnPasswordTextBox_TextChanged(object sender, EventArgs e)
		{
			// Refreshes the Connect button, which needs a password under database authentication.
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Applies previously used values for the selected server.
		/// </summary>
		private void ApplyMruToUi()
		{
			// The lookup uses the trimmed server name. If nothing is remembered for it, the
			// controls are left untouched.
			MruPostgreSql.RecentServer matchingConfig = this.mruPreference.GetMostRecent(this.serverNameComboBox.Text.Trim());

			if (matchingConfig != null)
			{
				// MRU entries store no certificate, so any loaded certificate is dropped when a
				// remembered server is applied.
				this.certFileNameTextBox.Text = string.Empty;
				this.sslCaCertificate = null;
				this.embeddedSslCaCertificate = null;

				if (matchingConfig.UseSsl)
				{
					this.useSslCheckBox.Checked = true;
					// An unrecognised stored mode name leaves the SSL mode combo box on its
					// current item.
					bool sslModeIsDefined = Enum.TryParse(matchingConfig.SslMode, out SslMode sslMode);

					if (sslModeIsDefined)
					{
						this.SelectedSslMode = sslMode;
					}
				}
				else
				{
					this.useSslCheckBox.Checked = false;
				}

				if (matchingConfig.IntegratedMode)
				{
					this.authenticationComboBox.SelectedIndex = 1;
					this.usernameTextBox.Text = Localization.FormatInvariant("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
					this.passwordTextBox.Text = new string('*', 10);
				}
				else
				{
					this.authenticationComboBox.SelectedIndex = 0;
					this.usernameTextBox.Text = string.Empty;
					this.passwordTextBox.Text = string.Empty;
				}
			}
		}

		/// <summary>
		/// Sets the defaults: cache size 100, prefix text "dd_;", connection timeout 120 and
		/// command timeout 1800. It also unchecks server-side prepare, which the designer had
		/// checked.
		/// </summary>
		private void AssignDefaultValue()
		{
			this.usernameTextBox.Text = string.Empty;
			this.passwordTextBox.Text = string.Empty;
			this.forbidGeneticOptimizerCheckBox.Checked = false;
			this.parseStatementsCheckBox.Checked = false;
			this.serverSidePrepareCheckBox.Checked = false;
			this.forbidGeneticOptimizerCheckBox.Checked = false;
			this.parseStatementsCheckBox.Checked = false;
			this.serverSidePrepareCheckBox.Checked = false;
			this.cacheSizeTextBox.Text = 100.ToString(CultureInfo.CurrentCulture);
			this.sysTablePrefixesTextBox.Text = Localization.FormatInvariant("dd_;");
			this.connectionTimeoutTextBox.Text = 120.ToString(CultureInfo.CurrentCulture);
			this.commandTimeoutTextBox.Text = 1800.ToString(CultureInfo.CurrentCulture);
		}

		private bool CheckValidateInput()
		{
			// Clears earlier error icons so that only fields still invalid are marked.
			this.validateErrorProvider.Clear();

			bool isValid = true;

			// Each of the three numeric fields must parse as a non-negative int in the current
			// culture. For example, "-5" or "abc" is flagged, while "0" passes. Every field is
			// checked, so several can be marked at once.
			if (!int.TryParse(this.cacheSizeTextBox.Text, out int parsedValue) || parsedValue < 0)
			{
				this.SetErrorProvider(this.cacheSizeTextBox);
				isValid = false;
			}

			if (!int.TryParse(this.connectionTimeoutTextBox.Text, out parsedValue) || parsedValue < 0)
			{
				this.SetErrorProvider(this.connectionTimeoutTextBox);
				isValid = false;
			}


			if (!int.TryParse(this.commandTimeoutTextBox.Text, out parsedValue) || parsedValue < 0)
			{
				this.SetErrorProvider(this.commandTimeoutTextBox);
				isValid = false;
			}

			return isValid;
		}

		private void SetErrorProvider(Control control)
		{
			// Index 1 is the advanced tab, the second page added to the tab control, where all
			// validated fields live. Focus ends on the last field flagged.
			this.tabControl.SelectedIndex = 1;
			control.Focus();
			// To show at the border of the textBox
			this.validateErrorProvider.SetIconPadding(control, -17);
			// The padding of -17 places the icon over the text box's own border.
			this.validateErrorProvider.SetError(control, Resources.ValidateInputMsg);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PostgreSqlConnectionDialog));
			this.serverNameLabel = new Label();
			this.authenticationLabel = new Label();
			this.serverNameComboBox = new ComboBox();
			this.authenticationComboBox = new ComboBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.usernameLabel = new Label();
			this.passwordLabel = new Label();
			this.connectButton = new System.Windows.Forms.Button();
			this.databasesComboBox = new System.Windows.Forms.ComboBox();
			this.databaseLabel = new System.Windows.Forms.Label();
			this.helpButton = new System.Windows.Forms.Button();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.helpProvider = new DxpHelpProvider();
			this.forbidGeneticOptimizerCheckBox = new System.Windows.Forms.CheckBox();
			this.parseStatementsCheckBox = new System.Windows.Forms.CheckBox();
			this.serverSidePrepareCheckBox = new System.Windows.Forms.CheckBox();
			this.cacheSizeTextBox = new System.Windows.Forms.TextBox();
			this.sysTablePrefixesTextBox = new System.Windows.Forms.TextBox();
			this.connectionTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.commandTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
			this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
			this.sslModeComboBox = new System.Windows.Forms.ComboBox();
			this.sslModeLabel = new System.Windows.Forms.Label();
			this.cacheSizeLabel = new System.Windows.Forms.Label();
			this.sysTablePrefixesLabel = new System.Windows.Forms.Label();
			this.connectionTimeoutLabel = new System.Windows.Forms.Label();
			this.commandTimeoutLabel = new System.Windows.Forms.Label();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.generalTabPage = new System.Windows.Forms.TabPage();
			this.infoPictureBox = new System.Windows.Forms.PictureBox();
			this.removeCertificateButton = new System.Windows.Forms.Button();
			this.viewCertificateButton = new System.Windows.Forms.Button();
			this.importCertFileBrowseButton = new System.Windows.Forms.Button();
			this.certFileNameTextBox = new System.Windows.Forms.TextBox();
			this.importCertFileLabel = new System.Windows.Forms.Label();
			this.useSslCheckBox = new System.Windows.Forms.CheckBox();
			this.advancedTabPage = new System.Windows.Forms.TabPage();
			this.validateErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.certFileOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.tabControl.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.infoPictureBox)).BeginInit();
			this.advancedTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.validateErrorProvider)).BeginInit();
			this.SuspendLayout();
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
			this.helpProvider.SetShowHelp(this.serverNameComboBox, (bool)(resources.GetObject("serverNameComboBox.ShowHelp")));
			this.serverNameComboBox.TextChanged += new System.EventHandler(this.OnServerNameComboBoxChanged);
			//
			// authenticationComboBox
			//
			resources.ApplyResources(this.authenticationComboBox, "authenticationComboBox");
			this.authenticationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.authenticationComboBox.FormattingEnabled = true;
			this.authenticationComboBox.Name = "authenticationComboBox";
			this.helpProvider.SetShowHelp(this.authenticationComboBox, (bool)(resources.GetObject("authenticationComboBox.ShowHelp")));
			this.authenticationComboBox.SelectedIndexChanged += new System.EventHandler(this.OnAuthenticationChanged);
			//
			// cancelButton
			//
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.OnCancel);
			//
			// passwordTextBox
			//
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.helpProvider.SetShowHelp(this.passwordTextBox, (bool)(resources.GetObject("passwordTextBox.ShowHelp")));
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.OnPasswordTextBox_TextChanged);
			//
			// usernameLabel
			//
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			//
			// passwordLabel
			//
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			//
			// connectButton
			//
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.OnConnect);
			//
			// databasesComboBox
			//
			resources.ApplyResources(this.databasesComboBox, "databasesComboBox");
			this.databasesComboBox.FormattingEnabled = true;
			this.databasesComboBox.Name = "databasesComboBox";
			this.helpProvider.SetShowHelp(this.databasesComboBox, (bool)(resources.GetObject("databasesComboBox.ShowHelp")));
			this.databasesComboBox.TextChanged += new System.EventHandler(this.OnDatabaseChanged);
			//
			// databaseLabel
			//
			resources.ApplyResources(this.databaseLabel, "databaseLabel");
			this.databaseLabel.Name = "databaseLabel";
			//
			// helpButton
			//
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.OnHelp);
			//
			// usernameTextBox
			//
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.helpProvider.SetShowHelp(this.usernameTextBox, (bool)(resources.GetObject("usernameTextBox.ShowHelp")));
			this.usernameTextBox.TextChanged += new System.EventHandler(this.UsernameTextBoxTextChanged);
			//
			// helpProvider
			//
			resources.ApplyResources(this.helpProvider, "helpProvider");
			//
			// forbidGeneticOptimizerCheckBox
			//
			resources.ApplyResources(this.forbidGeneticOptimizerCheckBox, "forbidGeneticOptimizerCheckBox");
			this.forbidGeneticOptimizerCheckBox.Name = "forbidGeneticOptimizerCheckBox";
			this.helpProvider.SetShowHelp(this.forbidGeneticOptimizerCheckBox, (bool)(resources.GetObject("forbidGeneticOptimizerCheckBox.ShowHelp")));
			//
			// parseStatementsCheckBox
			//
			resources.ApplyResources(this.parseStatementsCheckBox, "parseStatementsCheckBox");
			this.parseStatementsCheckBox.Name = "parseStatementsCheckBox";
			this.helpProvider.SetShowHelp(this.parseStatementsCheckBox, (bool)(resources.GetObject("parseStatementsCheckBox.ShowHelp")));
			//
			// serverSidePrepareCheckBox
			//
			resources.ApplyResources(this.serverSidePrepareCheckBox, "serverSidePrepareCheckBox");
			this.serverSidePrepareCheckBox.Checked = true;
			this.serverSidePrepareCheckBox.CheckState = CheckState.Checked;
			this.serverSidePrepareCheckBox.Name = "serverSidePrepareCheckBox";
			this.helpProvider.SetShowHelp(this.serverSidePrepareCheckBox, (bool)(resources.GetObject("serverSidePrepareCheckBox.ShowHelp")));
			//
			// cacheSizeTextBox
			//
			resources.ApplyResources(this.cacheSizeTextBox, "cacheSizeTextBox");
			this.cacheSizeTextBox.Name = "cacheSizeTextBox";
			this.helpProvider.SetShowHelp(this.cacheSizeTextBox, (bool)(resources.GetObject("cacheSizeTextBox.ShowHelp")));
			//
			// sysTablePrefixesTextBox
			//
			resources.ApplyResources(this.sysTablePrefixesTextBox, "sysTablePrefixesTextBox");
			this.sysTablePrefixesTextBox.Name = "sysTablePrefixesTextBox";
			this.helpProvider.SetShowHelp(this.sysTablePrefixesTextBox, (bool)(resources.GetObject("sysTablePrefixesTextBox.ShowHelp")));
			//
			// connectionTimeoutTextBox
			//
			resources.ApplyResources(this.connectionTimeoutTextBox, "connectionTimeoutTextBox");
			this.connectionTimeoutTextBox.Name = "connectionTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.connectionTimeoutTextBox, (bool)(resources.GetObject("connectionTimeoutTextBox.ShowHelp")));
			//
			// commandTimeoutTextBox
			//
			resources.ApplyResources(this.commandTimeoutTextBox, "commandTimeoutTextBox");
			this.commandTimeoutTextBox.Name = "commandTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.commandTimeoutTextBox, (bool)(resources.GetObject("commandTimeoutTextBox.ShowHelp")));
			//
			// asynchronousTaskStatusIndicator
			//
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			this.helpProvider.SetShowHelp(this.asynchronousTaskStatusIndicator, (bool)(resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp")));
			//
			// asyncTaskManager
			//
			this.asyncTaskManager.StandaloneMode = false;
			//
			// sslModeComboBox
			//
			resources.ApplyResources(this.sslModeComboBox, "sslModeComboBox");
			this.sslModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.sslModeComboBox.FormattingEnabled = true;
			this.sslModeComboBox.Name = "sslModeComboBox";
			this.helpProvider.SetShowHelp(this.sslModeComboBox, (bool)(resources.GetObject("sslModeComboBox.ShowHelp")));
			//
			// sslModeLabel
			//
			resources.ApplyResources(this.sslModeLabel, "sslModeLabel");
			this.sslModeLabel.Name = "sslModeLabel";
			//
			// cacheSizeLabel
			//
			resources.ApplyResources(this.cacheSizeLabel, "cacheSizeLabel");
			this.cacheSizeLabel.Name = "cacheSizeLabel";
			//
			// sysTablePrefixesLabel
			//
			resources.ApplyResources(this.sysTablePrefixesLabel, "sysTablePrefixesLabel");
			this.sysTablePrefixesLabel.Name = "sysTablePrefixesLabel";
			//
			// connectionTimeoutLabel
			//
			resources.ApplyResources(this.connectionTimeoutLabel, "connectionTimeoutLabel");
			this.connectionTimeoutLabel.Name = "connectionTimeoutLabel";
			//
			// commandTimeoutLabel
			//
			resources.ApplyResources(this.commandTimeoutLabel, "commandTimeoutLabel");
			this.commandTimeoutLabel.Name = "commandTimeoutLabel";
			//
			// tabControl
			//
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.Controls.Add(this.generalTabPage);
			this.tabControl.Controls.Add(this.advancedTabPage);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			//
			// generalTabPage
			//
			this.generalTabPage.Controls.Add(this.infoPictureBox);
			this.generalTabPage.Controls.Add(this.removeCertificateButton);
			this.generalTabPage.Controls.Add(this.viewCertificateButton);
			this.generalTabPage.Controls.Add(this.importCertFileBrowseButton);
			this.generalTabPage.Controls.Add(this.certFileNameTextBox);
			this.generalTabPage.Controls.Add(this.importCertFileLabel);
			this.generalTabPage.Controls.Add(this.useSslCheckBox);
			this.generalTabPage.Controls.Add(this.serverNameLabel);
			this.generalTabPage.Controls.Add(this.serverNameComboBox);
			this.generalTabPage.Controls.Add(this.authenticationLabel);
			this.generalTabPage.Controls.Add(this.authenticationComboBox);
			this.generalTabPage.Controls.Add(this.sslModeLabel);
			this.generalTabPage.Controls.Add(this.sslModeComboBox);
			this.generalTabPage.Controls.Add(this.usernameLabel);
			this.generalTabPage.Controls.Add(this.usernameTextBox);
			this.generalTabPage.Controls.Add(this.passwordLabel);
			this.generalTabPage.Controls.Add(this.passwordTextBox);
			this.generalTabPage.Controls.Add(this.databaseLabel);
			this.generalTabPage.Controls.Add(this.databasesComboBox);
			this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
			resources.ApplyResources(this.generalTabPage, "generalTabPage");
			this.generalTabPage.Name = "generalTabPage";
			this.generalTabPage.UseVisualStyleBackColor = true;
			//
			// infoPictureBox
			//
			resources.ApplyResources(this.infoPictureBox, "infoPictureBox");
			this.infoPictureBox.Name = "infoPictureBox";
			this.infoPictureBox.TabStop = false;
			//
			// removeCertificateButton
			//
			resources.ApplyResources(this.removeCertificateButton, "removeCertificateButton");
			this.removeCertificateButton.Name = "removeCertificateButton";
			this.removeCertificateButton.UseVisualStyleBackColor = true;
			this.removeCertificateButton.Click += new System.EventHandler(this.OnRemoveCertificateButtonClicked);
			//
			// viewCertificateButton
			//
			resources.ApplyResources(this.viewCertificateButton, "viewCertificateButton");
			this.viewCertificateButton.Name = "viewCertificateButton";
			this.viewCertificateButton.UseVisualStyleBackColor = true;
			this.viewCertificateButton.Click += new System.EventHandler(this.OnViewCertificateButtonClicked);
			//
			// importCertFileBrowseButton
			//
			resources.ApplyResources(this.importCertFileBrowseButton, "importCertFileBrowseButton");
			this.importCertFileBrowseButton.Name = "importCertFileBrowseButton";
			this.importCertFileBrowseButton.UseVisualStyleBackColor = true;
			this.importCertFileBrowseButton.Click += new System.EventHandler(this.OnImportCertFileBrowseButtonClicked);
			//
			// certFileNameTextBox
			//
			resources.ApplyResources(this.certFileNameTextBox, "certFileNameTextBox");
			this.certFileNameTextBox.Name = "certFileNameTextBox";
			//
			// importCertFileLabel
			//
			resources.ApplyResources(this.importCertFileLabel, "importCertFileLabel");
			this.importCertFileLabel.Name = "importCertFileLabel";
			//
			// useSslCheckBox
			//
			resources.ApplyResources(this.useSslCheckBox, "useSslCheckBox");
			this.useSslCheckBox.Name = "useSslCheckBox";
			this.useSslCheckBox.UseVisualStyleBackColor = true;
			this.useSslCheckBox.CheckedChanged += new System.EventHandler(this.OnUseSslCheckBoxCheckedChanged);
			//
			// advancedTabPage
			//
			this.advancedTabPage.Controls.Add(this.forbidGeneticOptimizerCheckBox);
			this.advancedTabPage.Controls.Add(this.parseStatementsCheckBox);
			this.advancedTabPage.Controls.Add(this.serverSidePrepareCheckBox);
			this.advancedTabPage.Controls.Add(this.cacheSizeLabel);
			this.advancedTabPage.Controls.Add(this.cacheSizeTextBox);
			this.advancedTabPage.Controls.Add(this.sysTablePrefixesLabel);
			this.advancedTabPage.Controls.Add(this.sysTablePrefixesTextBox);
			this.advancedTabPage.Controls.Add(this.connectionTimeoutLabel);
			this.advancedTabPage.Controls.Add(this.connectionTimeoutTextBox);
			this.advancedTabPage.Controls.Add(this.commandTimeoutLabel);
			this.advancedTabPage.Controls.Add(this.commandTimeoutTextBox);
			resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
			this.advancedTabPage.Name = "advancedTabPage";
			this.advancedTabPage.UseVisualStyleBackColor = true;
			//
			// validateErrorProvider
			//
			this.validateErrorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.validateErrorProvider.ContainerControl = this;
			//
			// certFileOpenFileDialog
			//
			resources.ApplyResources(this.certFileOpenFileDialog, "certFileOpenFileDialog");
			//
			// PostgreSqlConnectionDialog
			//
			this.AcceptButton = this.connectButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.connectButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)(resources.GetObject("$this.HelpNavigator")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PostgreSqlConnectionDialog";
			this.helpProvider.SetShowHelp(this, (bool)(resources.GetObject("$this.ShowHelp")));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.tabControl.ResumeLayout(false);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.infoPictureBox)).EndInit();
			this.advancedTabPage.ResumeLayout(false);
			this.advancedTabPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.validateErrorProvider)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Wraps an SSL mode with its display name for the combo box. Equality and hashing use only
		/// the mode, so any instance for the same mode selects the existing entry.
		/// </summary>
		private class SslModeComboBoxItem
		{
			private readonly string displayString;

			public SslModeComboBoxItem(SslMode sslMode)
			{
				this.SslMode = sslMode;
				this.displayString = PostgreSqlBaseAdapter.GetSslModeName(sslMode);
			}

			/// <summary>
			/// Builds a new array on each access and leaves out Disable, so each dialog gets its
			/// own item instances.
			/// </summary>
			public static object[] SslEnabledItems => new[]
			{
				new SslModeComboBoxItem(SslMode.Allow),
				new SslModeComboBoxItem(SslMode.Prefer),
				new SslModeComboBoxItem(SslMode.Require),
				new SslModeComboBoxItem(SslMode.VerifyCA),
				new SslModeComboBoxItem(SslMode.VerifyFull)
			};

			public SslMode SslMode { get; }

			/// <summary>
			/// No DisplayMember is set on the SSL combo box, so this text is what the list shows.
			/// </summary>
			public override string ToString()
			{
				return this.displayString;
			}

			public override bool Equals(object obj)
			{
				var objAsItem = obj as SslModeComboBoxItem;

				return objAsItem != null && this.SslMode == objAsItem.SslMode;
			}

			public override int GetHashCode()
			{
				// Hashes only the mode, keeping it consistent with Equals.
				return this.SslMode.GetHashCode();
			}
		}
	}
}
