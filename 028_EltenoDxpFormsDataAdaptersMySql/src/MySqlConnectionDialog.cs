/*
 * Shows a modal dialog that gathers MySQL or MariaDB connection settings, tests them by connecting
 * in the background, and lets the user pick a database before saving everything into a
 * MySqlAdapterViewModel. Controls start from one of three sources: the model's builder, the
 * most-recently-used server list in MruMySqls, or built-in defaults. The updatingProgrammatically
 * flag silences change handlers while code fills controls. Each user edit clears
 * databasesUpToDate, and EnableOrDisableControls then recomputes which controls are usable, so OK
 * becomes available only after a successful Connect. On OK, the dialog validates the timeout
 * fields, copies the controls into the model and records the server in the MRU preference.
 */
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.MySql;
using Elteno.Dxp.Forms.Data.Access;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.Adapters.MySql.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.MySql
{
    internal class MySqlConnectionDialog : Form
    {
        /// <summary>
        /// Holds the builder and credential settings that the dialog reads at startup and writes on
        /// Connect and OK; it also supplies the services used for preferences and certificate
        /// files.
        /// </summary>
        private readonly MySqlAdapterViewModel model;
        /// <summary>
        /// MRU preference loaded once in the constructor; it fills the server list, supplies
        /// per-server settings in ApplyMruToUi and is saved in OnOk.
        /// </summary>
        private readonly MruMySqls mruPreference;

        /// <summary>
        /// True only after the finish callback of a successful Connect has filled the database
        /// list; every value change clears it, and it gates both the database box and the OK button
        /// in EnableOrDisableControls.
        /// </summary>
        private bool databasesUpToDate;

        /// <summary>
        /// Parsed CA certificate, used for display, for the expiry and private-key checks, and to
        /// decide whether a CA is present; the dialog disposes it in Dispose.
        /// </summary>
        private X509Certificate2 sslCaCertificate;
        /// <summary>
        /// The form of the CA certificate that is stored in the builder on OK and handed to
        /// ICertificateFileManager when a connection string is built; it is set and cleared
        /// together with sslCaCertificate.
        /// </summary>
        private EmbeddedCertificateFile embeddedSslCaCertificate; // Consists of a file name and a byte array

        /// <summary>
        /// Set while code writes to controls so that OnServerNameComboBoxChanged,
        /// SystemSelectionChanged and EnableOrDisableControls return early instead of reacting to
        /// those writes; each method that sets it resets it to false at its end.
        /// </summary>
        private bool updatingProgrammatically;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(MySqlConnectionDialog));

        /// <summary>
        /// Combo box entry wrapping one MySqlSystem value, with its display text taken from
        /// MySqlAdapterFactory.
        /// </summary>
        private class SystemSelectionItem
        {
            public SystemSelectionItem(MySqlSystem system)
            {
                System = system;
            }

            public MySqlSystem System { get; }

            public static IEnumerable<SystemSelectionItem> AllItems
            {
                // Builds one item per value defined in MySqlSystem, so the SelectedSystem setter
                // can find an item for any defined value.
                get { return Enum.GetValues(typeof(MySqlSystem)).Cast<MySqlSystem>().Select(x => new SystemSelectionItem(x)); }
            }

            public override string ToString()
            {
                return MySqlAdapterFactory.GetSystemDisplayName(this.System);
            }
        }

        /// <summary>
        /// Combo box entry for an SSL mode. Equality is based only on the mode, so a freshly built
        /// item matches the one already in the list.
        /// </summary>
        private class SslModeComboBoxItem
        {
            private readonly string displayString;

            public SslModeComboBoxItem(SslModeEnum sslMode)
            {
                this.SslMode = sslMode;
                this.displayString = MySqlAdapter.GetSslModeName(sslMode);
            }

            public SslModeEnum SslMode { get; }

            /// <summary>
            /// A new array and new items are created on each read; this is harmless because items
            /// compare by SslMode.
            /// </summary>
            public static object[] MariaDbItems => new object[] { new SslModeComboBoxItem(SslModeEnum.MariaDbOneWayTls) };

            public static object[] DefaultMySqlItems => new object[] { new SslModeComboBoxItem(SslModeEnum.Preferred), new SslModeComboBoxItem(SslModeEnum.Required), new SslModeComboBoxItem(SslModeEnum.VerifyCa), new SslModeComboBoxItem(SslModeEnum.VerifyIdentity) };

            public override string ToString()
            {
                return this.displayString;
            }

            public override bool Equals(object obj)
            {
                // Value equality lets the SelectedSslMode setter select an existing entry by
                // passing a new instance, and lets Items.Contains in SystemSelectionChanged detect
                // whether the previous mode survives a list rebuild.
                return obj is SslModeComboBoxItem comboBoxItem && comboBoxItem.SslMode == this.SslMode;
            }

            public override int GetHashCode()
            {
                return SslMode.GetHashCode();
            }
        }

        /// <summary>
        /// Chains to the private constructor for InitializeComponent. It then fills the server,
        /// system and authentication lists and chooses where the initial values come from: the
        /// model if it already names a data source, otherwise the first MRU server, otherwise
        /// defaults with username/password and SSL off.
        /// </summary>
        public MySqlConnectionDialog(MySqlAdapterViewModel model)
            : this()
        {
            this.InitCharacterSet();

            this.model = model;

            // The PreferenceManager service must be available from the model's execution context;
            // the MRU list is read here before any control is populated from it.
            var preferenceManager = this.model.ExecutionContext.GetService<Elteno.Dxp.Framework.Preferences.PreferenceManager>();
            this.mruPreference = preferenceManager.GetPreference<MruMySqls>();

            this.serverNameComboBox.Items.AddRange(mruPreference.MostRecentServers.Select(recentServer => recentServer.Server).Cast<object>().ToArray());

            this.systemComboBox.Items.AddRange(SystemSelectionItem.AllItems.Cast<object>().ToArray());

            // The flag keeps SystemSelectionChanged from rebuilding the SSL list and checking the
            // driver at this point; each branch below does that itself.
            this.updatingProgrammatically = true;
            this.SelectedSystem = this.model.Builder.System;
            this.updatingProgrammatically = false;

            this.toolTip.SetToolTip(this.infoPictureBox, Resources.UseSslInfoTooltipText);

            this.authenticationComboBox.DisplayMember = "DisplayName";
            // Setting AuthMode later raises OnAuthenticationChanged, so the authentication items
            // must exist before any branch below runs.
            this.authenticationComboBox.Items.AddRange(new MySqlAuthenticationMethods().All.ToArray());

            if (!String.IsNullOrEmpty(this.model.Builder.DataSource))
            {
                this.ApplyModelToUI();
            }
            else if (this.serverNameComboBox.Items.Count > 0)
            {
                // Picking the first MRU entry puts its server name in the combo box; ApplyMruToUi
                // then loads the remembered authentication, system and SSL settings for it.
                this.serverNameComboBox.SelectedIndex = 0;
                this.ApplyMruToUi();
            }
            else
            {
                this.updatingProgrammatically = true;

                this.AuthMode = MySqlAuthenticationMethods.UsernamePassword;

                this.CheckIfDriverIsInstalled();

                this.SetSslModeComboBoxItems();
                this.useSslCheckBox.Checked = false;
                this.importCertFileNameTextBox.Text = String.Empty;
                this.AssignDefaultValue();

                this.updatingProgrammatically = false;
            }

            // Runs after the flag is cleared; while the flag was set, every earlier call to
            // EnableOrDisableControls returned without doing anything.
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Designer path only: builds the controls and overrides the busy text of the status
        /// indicator with the localized resource.
        /// </summary>
        private MySqlConnectionDialog()
        {
            this.InitializeComponent();

            this.asynchronousTaskStatusIndicator.BusyMessage = Resources.connectingEllipsis;
        }

        private MySqlSystem SelectedSystem
        {
            // Throws if nothing is selected, which is why EnableOrDisableControls checks
            // SelectedIndex before reading this.
            get { return ((SystemSelectionItem)this.systemComboBox.SelectedItem).System; }
            // First throws if no item matches; AllItems contains every enum value, so only an
            // undefined value would fail here.
            set { this.systemComboBox.SelectedItem = this.systemComboBox.Items.Cast<SystemSelectionItem>().First(x => x.System == value); }
        }

        private DataAdapterAuthenticationMethod AuthMode
        {
            get { return (DataAdapterAuthenticationMethod)this.authenticationComboBox.SelectedItem; }
            set { this.authenticationComboBox.SelectedItem = this.authenticationComboBox.SelectedItem = value; }
        }

        private SslModeEnum SelectedSslMode
        {
            get
            {
                // Returns Disabled whenever the SSL checkbox is cleared, whatever the SSL combo
                // box shows; callers rely on this to treat Disabled as "no SSL".
                return this.useSslCheckBox.Checked ? ((SslModeComboBoxItem)this.sslModeComboBox.SelectedItem).SslMode : SslModeEnum.Disabled;
            }

            set
            {
                // Works only because SslModeComboBoxItem compares by mode, so the new instance
                // selects the matching entry already in the list.
                this.sslModeComboBox.SelectedItem = new SslModeComboBoxItem(value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.components?.Dispose();
                // Only the parsed certificate is owned here; the embedded file object holds plain
                // data.
                this.sslCaCertificate?.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad raises Load, so MySqlConnectionDialogLoad, and with it a possible
            // automatic Connect, runs before the icon is repositioned.
            base.OnLoad(e);

            // Adjust the placement of the info icon to match where the checkbox actually ends on this platform.
            var infoPictureBoxLeft = this.useSslCheckBox.Right;
            this.infoPictureBox.Left = infoPictureBoxLeft;
        }

        /// <summary>
        /// Connects automatically on first show when the model already names a server and, for
        /// username/password mode, also has a user id; otherwise it waits for the user to click
        /// Connect.
        /// </summary>
        private void MySqlConnectionDialogLoad(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(this.model.Builder.DataSource))
            {
                return;
            }

            if (this.model.Builder.AuthenticationMethod == MySqlAuthenticationMethods.UsernamePassword && String.IsNullOrEmpty(this.model.CredentialSettings.UserId))
            {
                return;
            }

            this.Connect();
        }

        /// <summary>
        /// Handles user edits of the server name: it loads that server's MRU settings, then empties
        /// the database list because it belongs to the previous server.
        /// </summary>
        private void OnServerNameComboBoxChanged(object sender, EventArgs e)
        {
            if (this.updatingProgrammatically)
            {
                return;
            }

            this.ApplyMruToUi();

            // A known server's stored authentication method also decides what is shown in the
            // credential boxes: the current Windows domain and user name with ten asterisks for
            // integrated security, and empty boxes otherwise.
            var authMethod = this.mruPreference.GetAuthenticationMethod(this.serverNameComboBox.Text);
            if (authMethod != null)
            {
                this.AuthMode = authMethod;
                if (authMethod == MySqlAuthenticationMethods.IntegratedSecurity)
                {
                    this.usernameTextBox.Text = Localization.FormatInvariant("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
                    this.passwordTextBox.Text = new String('*', 10);
                }
                else
                {
                    this.usernameTextBox.Text = String.Empty;
                    this.passwordTextBox.Text = String.Empty;
                }
            }

            this.databasesUpToDate = false;
            this.databaseBox.Items.Clear();
            this.EnableOrDisableControls();
        }

        private void OnUseSslCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            this.databasesUpToDate = false;
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// The certificate is only replaced if SetSslCertificateIfValid accepts the chosen file;
        /// the controls are refreshed either way.
        /// </summary>
        private void OnImportCertFileBrowseButtonClicked(object sender, EventArgs e)
        {
            if (this.certFileOpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                string certFilePath = this.certFileOpenFileDialog.FileName;

                this.SetSslCertificateIfValid(certFilePath);

                this.EnableOrDisableControls();
            }
        }

        /// <summary>
        /// The file must pass these checks in order: it exists, it parses as a certificate, its
        /// private key is allowed by the MySqlPreferences admin setting and confirmed by the user,
        /// and it has not expired. Any early return or exception leaves the previous certificate
        /// fields unchanged.
        /// </summary>
        private void SetSslCertificateIfValid(string certFilePath)
        {
            var certFile = new FileInfo(certFilePath);
            if (!certFile.Exists)
            {
                // Message boxes mirror the form's right-to-left setting so the text reads
                // correctly in RTL languages.
                var msgBoxOptions = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
                MessageBox.Show(
                    this,
                    Resources.CertificateFileDoesNotExist,
                    Resources.ImportCertificateTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    msgBoxOptions);
                return;
            }

            try
            {
                var cert = new X509Certificate2(certFilePath);

                if (cert.HasPrivateKey)
                {
                    var preferences = (MySqlPreferences)this.model.ExecutionContext.GetService<IAdapterPreferences>().GetPreference(typeof(MySqlPreferences));
                    // When the admin setting forbids private keys, the import is refused outright.
                    // Otherwise the user must confirm, and the default button is No.
                    if (!preferences.AllowEmbeddingCertificatesWithPrivateKeys)
                    {
                        // Disallowed more forcefully by the admin, can't just ask the user.
                        var msgBoxOptions = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
                        MessageBox.Show(
                            this,
                            Resources.EmbeddingCertificatesWithPrivateKeysNotAllowed,
                            Resources.ImportCertificateTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1,
                            msgBoxOptions);
                        return;
                    }
                    else
                    {
                        // Ask the user if this is really what they want to do.
                        var msgBoxOptions = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
                        var result = MessageBox.Show(
                            this,
                            Resources.CertificateHasPrivateKeyQuestion,
                            Resources.ImportCertificateTitle,
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button2,
                            msgBoxOptions);
                        if (result != DialogResult.Yes)
                        {
                            return;
                        }
                    }
                }

                // NotAfter is in local time, so it is compared with DateTime.Now; for example, a
                // certificate that expired yesterday is rejected here even though it parsed.
                if (DateTime.Now > cert.NotAfter)
                {
                    var msgBoxOptions = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
                    MessageBox.Show(
                        this,
                        Resources.CertificateHasExpired,
                        Resources.ImportCertificateTitle,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1,
                        msgBoxOptions);
                    return;
                }

                // The raw file bytes are what gets embedded in the builder and later written out
                // as the CA file, not a re-export of the parsed certificate.
                var certBytes = File.ReadAllBytes(certFilePath);

                this.embeddedSslCaCertificate = new EmbeddedCertificateFile(certFile.Name, certBytes);

                this.sslCaCertificate = cert;
                this.importCertFileNameTextBox.Text = certFile.Name;
                // A new CA changes how the connection is made, so the database list must be
                // fetched again before OK is allowed.
                this.databasesUpToDate = false;
            }
            catch (Exception e)
            {
                if (MySqlConnectionDialog.Logger.IsDebugEnabled)
                {
                    MySqlConnectionDialog.Logger.Debug("The user could not import certificate file " + certFilePath, e);
                }

                var msgBoxOptions = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
                MessageBox.Show(
                    this,
                    Resources.InvalidCertificateMessage,
                    Resources.ImportCertificateTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    msgBoxOptions);
            }
        }

        private void OnViewCertButtonClicked(object sender, EventArgs e)
        {
            X509Certificate2UI.DisplayCertificate(this.sslCaCertificate);
        }

        /// <summary>
        /// Clearing sets the embedded certificate to null.
        /// </summary>
        private void OnRemoveCertButtonClicked(object sender, EventArgs e)
        {
            this.sslCaCertificate = null;
            this.embeddedSslCaCertificate = null;
            this.importCertFileNameTextBox.Text = String.Empty;

            this.EnableOrDisableControls();
        }

        private void OnSslModeComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// This handler does not check updatingProgrammatically, so it also runs when code sets
        /// AuthMode. When switching to integrated security, it first stores the typed username and
        /// password in the model so that switching back to username/password restores them. Any
        /// other method disables and empties both boxes.
        /// </summary>
        private void OnAuthenticationChanged(object sender, EventArgs e)
        {
            this.usernameTextBox.Enabled = true;
            this.passwordTextBox.Enabled = true;

            if (this.AuthMode == MySqlAuthenticationMethods.IntegratedSecurity)
            {
                this.model.CredentialSettings.UserId = this.usernameTextBox.Text;
                this.model.CredentialSettings.Password = this.passwordTextBox.Text;

                this.usernameTextBox.Text = WindowsIdentity.GetCurrent().Name;
                this.passwordTextBox.Text = new String('*', 10);
            }
            else if (this.AuthMode == MySqlAuthenticationMethods.UsernamePassword)
            {
                this.usernameTextBox.Text = this.model.CredentialSettings.UserId;
                this.passwordTextBox.Text = this.model.CredentialSettings.Password;
            }
            else
            {
                this.usernameTextBox.Enabled = false;
                this.passwordTextBox.Enabled = false;

                this.usernameTextBox.Text = String.Empty;
                this.passwordTextBox.Text = String.Empty;
            }

            // Changing the authentication method also resets the advanced tab to its defaults.
            this.AssignDefaultValue();
            this.databasesUpToDate = false;
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Shared handler for credential, character set, timeout and zero-datetime edits. Any of
        /// them can make the fetched database list stale, so the list is cleared.
        /// </summary>
        private void OnValueChange(object sender, EventArgs e)
        {
            this.databasesUpToDate = false;
            this.databaseBox.Items.Clear();
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Leaving DialogResult at None keeps the dialog open when validation fails. The server and
        /// credentials must be copied into the model first, because TryBuildConnectionStringFromUI
        /// reads them from the model rather than from the text boxes.
        /// </summary>
        private void OnConnectClicked(object sender, EventArgs e)
        {
            if (!CheckValidateInput())
            {
                this.DialogResult = DialogResult.None;
                return;
            }

            this.model.Builder.DataSource = this.serverNameComboBox.Text;
            if (this.AuthMode != MySqlAuthenticationMethods.UsernamePassword)
            {
                this.model.CredentialSettings.UserId = null;
                this.model.CredentialSettings.Password = null;
            }
            else
            {
                this.model.CredentialSettings.UserId = this.usernameTextBox.Text;
                this.model.CredentialSettings.Password = this.passwordTextBox.Text;
            }

            this.Connect();
        }

        /// <summary>
        /// Builds the connection string on the UI thread, then runs the connect-and-list-databases
        /// step through asyncTaskManager. The finish callback fills the database box, and the fail
        /// callback shows the error in the status indicator. If building the string fails, nothing
        /// is started.
        /// </summary>
        private void Connect()
        {
            var error = this.TryBuildConnectionStringFromUI(out var connectionString);
            if (error != null)
            {
                this.asynchronousTaskStatusIndicator.DisplayErrorMessage = error.GetShortDisplayMessage();
                this.asynchronousTaskStatusIndicator.ErrorDetails = error.GetErrorDetails();
                return;
            }

            var databases = (List<string>)null;
            // Read before the task starts so that the MRU database for this server can be
            // preselected if the server still has it.
            var defaultDatabase = this.mruPreference.GetMostRecentDatabaseOnServer(this.serverNameComboBox.Text);
            var automaticallyDeterminedSystem = (MySqlSystem?)null;
            var action = new Action(() =>
            {
                error = MySqlAdapterConnection.ConnectAndGetDatabaseNames(connectionString, out databases, out automaticallyDeterminedSystem);
                if (error != null)
                {
                    // Wrapping the error in an exception routes it to failCallback, which unwraps
                    // DataAdapterMethodException to show the adapter's short message and details.
                    throw new DataAdapterMethodException(error);
                }

                if (!databases.Contains(defaultDatabase))
                {
                    // Falls back to the first database listed; with an empty list this is null and
                    // nothing is preselected.
                    defaultDatabase = databases.FirstOrDefault();
                }
            });
            var finishCallback = new Action(() =>
            {
                this.databaseBox.Items.Clear();
                this.databaseBox.Items.AddRange(databases.ToArray());
                this.databaseBox.SelectedItem = defaultDatabase;
                if (automaticallyDeterminedSystem.HasValue)
                {
                    // Setting the system here raises SystemSelectionChanged, which rebuilds the
                    // SSL mode list and keeps the current mode if the new list contains it.
                    this.SelectedSystem = automaticallyDeterminedSystem.Value;
                }
                this.databasesUpToDate = true;
                this.EnableOrDisableControls();
                this.databaseBox.Select();
                this.databaseBox.Focus();
            });
            var failCallback = new Action<Exception>(exception =>
            {
                this.databasesUpToDate = false;

                if (exception is DataAdapterMethodException methodException)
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

                this.EnableOrDisableControls();
            });

            // When Start returns false no callback will run, so the controls are refreshed here.
            if (!this.asyncTaskManager.Start(action, finishCallback, failCallback))
            {
                this.EnableOrDisableControls();
            }
        }

        private void OnDatabaseChanged(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// okButton carries DialogResult.OK, so setting None on failed validation is what keeps the
        /// dialog open. After saving, the server is recorded in the MRU list with the names of its
        /// system and SSL mode, which ApplyMruToUi later parses back with Enum.TryParse.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {
            if (!CheckValidateInput())
            {
                this.DialogResult = DialogResult.None;
                return;
            }

            this.SaveUIToModel();

            var recentServer = new MruMySqls.RecentServer
            {
                Server = this.model.Builder.DataSource,
                Database = this.model.Builder.Database,
                AuthenticationMethod = this.model.Builder.AuthenticationMethod.Name,
                System = this.model.Builder.System.ToString(),
                UseSsl = this.useSslCheckBox.Checked,
                SslMode = this.SelectedSslMode.ToString("G"),
            };

            this.mruPreference.AddUsed(this.model.Builder.DataSource, recentServer);
            this.mruPreference.Save();
        }

        /// <summary>
        /// While a connect task is running, Cancel stops the task and keeps the dialog open;
        /// otherwise the button's own DialogResult.Cancel closes it.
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
        /// Copies the builder and credentials into the controls with change handlers muted. The SSL
        /// list is rebuilt for the builder's system before the stored SSL mode is selected, so the
        /// mode is looked up in the right list.
        /// </summary>
        private void ApplyModelToUI()
        {
            this.updatingProgrammatically = true;

            // Raises OnAuthenticationChanged, which fills the credential boxes from the model and
            // resets the advanced tab; the advanced fields are therefore set from the builder only
            // after this line.
            this.AuthMode = this.model.Builder.AuthenticationMethod;
            this.serverNameComboBox.Text = this.model.Builder.DataSource;
            if (!String.IsNullOrEmpty(this.model.Builder.DataSource))
            {
                this.serverNameComboBox.Text = this.model.Builder.DataSource;
            }
            else if (this.serverNameComboBox.Items.Count > 0)
            {
                this.serverNameComboBox.SelectedIndex = 0;
            }

            if (this.AuthMode == MySqlAuthenticationMethods.UsernamePassword)
            {
                this.usernameTextBox.Text = this.model.CredentialSettings.UserId ?? String.Empty;
                this.passwordTextBox.Text = this.model.CredentialSettings.Password ?? String.Empty;
            }

            this.convertZeroDateTimeCheckBox.Checked = this.model.Builder.ConvertZeroDateTime;
            this.characterSetComboBox.Text = this.model.Builder.CharacterSet;
            this.connectionTimeoutTextBox.Text = this.model.Builder.ConnectionTimeout.ToString(CultureInfo.CurrentCulture);
            this.defaultCommandTimeoutTextBox.Text = this.model.Builder.DefaultCommandTimeout.ToString(CultureInfo.CurrentCulture);

            this.SelectedSystem = this.model.Builder.System;
            this.CheckIfDriverIsInstalled();

            this.SetSslModeComboBoxItems();

            if (this.model.Builder.SslMode == SslModeEnum.Disabled)
            {
                this.useSslCheckBox.Checked = false;
                this.importCertFileNameTextBox.Text = String.Empty;
                this.sslCaCertificate = null;
                this.embeddedSslCaCertificate = null;
            }
            else
            {
                this.useSslCheckBox.Checked = true;
                this.SelectedSslMode = this.model.Builder.SslMode;

                // The stored certificate is parsed again from its embedded bytes. If parsing
                // fails, the user is told and all certificate fields are cleared, so the dialog
                // never holds an embedded file without a matching parsed certificate.
                bool certificateSetFromBuilder = this.model.Builder.CaCert != null;
                if (certificateSetFromBuilder)
                {
                    this.importCertFileNameTextBox.Text = this.model.Builder.CaCert.FileName;
                    this.embeddedSslCaCertificate = this.model.Builder.CaCert;
                    try
                    {
                        this.sslCaCertificate = new X509Certificate2(this.model.Builder.CaCert.Contents);
                    }
                    catch (System.Security.Cryptography.CryptographicException p)
                    {
                        var p1 = Localization.Format(Resources.InvalidCertificateMessage, p.Message);
                        var msgBoxOptions = this.RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
                        MessageBox.Show(
                            this,
                            p1,
                            Resources.ImportCertificateTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1,
                            msgBoxOptions);
                        certificateSetFromBuilder = false;
                    }
                }

                if (!certificateSetFromBuilder)
                {
                    this.importCertFileNameTextBox.Text = String.Empty;
                    this.sslCaCertificate = null;
                    this.embeddedSslCaCertificate = null;
                }
            }

            this.updatingProgrammatically = false;
        }

        /// <summary>
        /// Called only from OnOk after CheckValidateInput has passed, which is why int.Parse on the
        /// timeout boxes cannot fail on bad text here. Credentials are stored only for
        /// username/password mode and are nulled otherwise, and the CA is kept only while SSL is
        /// on.
        /// </summary>
        private void SaveUIToModel()
        {
            this.model.Builder.DataSource = this.serverNameComboBox.Text;

            var authMode = this.AuthMode;
            this.model.Builder.AuthenticationMethod = authMode;
            if (authMode == MySqlAuthenticationMethods.UsernamePassword)
            {
                this.model.CredentialSettings.UserId = this.usernameTextBox.Text;
                this.model.CredentialSettings.Password = this.passwordTextBox.Text;
            }
            else
            {
                this.model.CredentialSettings.UserId = null;
                this.model.CredentialSettings.Password = null;
            }

            this.model.Builder.Database = this.databaseBox.Text;
            this.model.Builder.ConvertZeroDateTime = this.convertZeroDateTimeCheckBox.Checked;
            this.model.Builder.CharacterSet = this.characterSetComboBox.Text.Trim();
            this.model.Builder.ConnectionTimeout = int.Parse(this.connectionTimeoutTextBox.Text, CultureInfo.CurrentCulture);
            this.model.Builder.DefaultCommandTimeout = int.Parse(this.defaultCommandTimeoutTextBox.Text, CultureInfo.CurrentCulture);
            this.model.Builder.System = this.SelectedSystem;
            if (this.useSslCheckBox.Checked)
            {
                this.model.Builder.SslMode = this.SelectedSslMode;
                this.model.Builder.CaCert = this.embeddedSslCaCertificate;
            }
            else
            {
                this.model.Builder.SslMode = SslModeEnum.Disabled;
                this.model.Builder.CaCert = null;
            }
        }

        /// <summary>
        /// Returns null on success, or an error with connectionString set to null. The CA path is
        /// produced only when SSL is on and a certificate is embedded; ICertificateFileManager
        /// turns the embedded bytes into a file path that is passed on to
        /// MySqlAdapter.TryBuildConnectionString.
        /// </summary>
        private DataAdapterMethodError TryBuildConnectionStringFromUI(out string connectionString)
        {
            var sslMode = this.SelectedSslMode;

            string tempCaPath;
            if (sslMode != SslModeEnum.Disabled && this.embeddedSslCaCertificate != null)
            {
                var certFileManager = this.model.ExecutionContext.GetService<ICertificateFileManager>();
                try
                {
                    tempCaPath = certFileManager.GetOrCreateCertificateFile(this.embeddedSslCaCertificate);
                }
                catch (InvalidOperationException ioe)
                {
                    // Prefers the inner exception's message because it usually names the
                    // underlying file problem rather than the wrapper's failure.
                    string errMessage = ioe.InnerException?.Message ?? ioe.Message;
                    var errorMessage = Localization.Format(Resources.CreateOrGetCerificateFileErrorMessage, errMessage);
                    connectionString = null;
                    return DataAdapterMethodError.CreateConnectionUnknownError(errorMessage);
                }
            }
            else
            {
                tempCaPath = null;
            }

            return MySqlAdapter.TryBuildConnectionString(this.AuthMode, this.model.Builder.DataSource, this.model.CredentialSettings.UserId, this.model.CredentialSettings.Password, this.characterSetComboBox.Text, this.SelectedSystem, sslMode, tempCaPath, out connectionString);
        }

        /// <summary>
        /// Recomputes enabled states from the current controls. Nothing is usable while a task
        /// runs; Connect needs an installed driver, a server name, an authentication method, a user
        /// name in username/password mode and, for SSL modes that verify, a certificate; OK also
        /// needs an up-to-date database list and a selected database.
        /// </summary>
        private void EnableOrDisableControls()
        {
            // Skipped during programmatic updates and before a system is selected, since
            // SelectedSystem would throw with no selection.
            if (this.updatingProgrammatically || this.systemComboBox.SelectedIndex == -1)
            {
                return;
            }

            var installed = MySqlAdapterFactory.GetInstalledDriverName(this.SelectedSystem) != null;

            var busy = this.asyncTaskManager.IsRunning;

            var usernamePasswordMode = this.AuthMode == MySqlAuthenticationMethods.UsernamePassword;

            var serverSpecified = !String.IsNullOrWhiteSpace(this.serverNameComboBox.Text);

            var usesSsl = this.useSslCheckBox.Checked;

            var authenticationKindSelected = !String.IsNullOrEmpty(this.authenticationComboBox.Text);

            // Don't allow to change server when a task is running, since we could end up connecting from one server but then saving using another server name (in other words, it's an easy way to construct an error).
            this.serverNameComboBox.Enabled = !busy;

            this.useSslCheckBox.Enabled = !busy;
            bool sslMaterialOk;
            // With SSL off, no certificate is needed, so sslMaterialOk does not block Connect.
            if (!usesSsl) // if SSL is disabled, disable all ssl controls
            {
                this.importCertFileBrowseButton.Enabled = false;
                this.viewCertButton.Enabled = false;
                this.removeCertButton.Enabled = false;
                this.sslModeComboBox.Enabled = false;
                sslMaterialOk = true;
            }
            else
            {
                this.importCertFileBrowseButton.Enabled = !busy;
                this.viewCertButton.Enabled = this.removeCertButton.Enabled = !busy && this.sslCaCertificate != null;
                // MariaDB offers only one SSL mode, so its combo box stays disabled.
                this.sslModeComboBox.Enabled = !busy && this.SelectedSystem != MySqlSystem.MariaDB;
                switch (this.SelectedSslMode)
                {
                    case SslModeEnum.Preferred:
                    case SslModeEnum.Required:
                        sslMaterialOk = true; // ca.cert is not mandatory for these modes
                        break;
                    default:
                        // Covers VerifyCa, VerifyIdentity and the MariaDB mode. For example, with
                        // SSL on, VerifyCa selected and no imported certificate, this is false and
                        // Connect stays disabled.
                        sslMaterialOk = this.sslCaCertificate != null;
                        break;
                }
            }

            this.authenticationComboBox.Enabled = !busy;
            this.passwordTextBox.Enabled = this.usernameTextBox.Enabled = !busy && usernamePasswordMode;

            this.connectButton.Enabled = !busy && installed && authenticationKindSelected && sslMaterialOk &&
                !String.IsNullOrEmpty(this.serverNameComboBox.Text) && (!usernamePasswordMode || !String.IsNullOrEmpty(this.usernameTextBox.Text));
            this.databaseBox.Enabled = !busy && this.databasesUpToDate;
            this.okButton.Enabled = !busy && this.databasesUpToDate && !String.IsNullOrEmpty(this.databaseBox.Text);
            this.helpButton.Enabled = !busy;

            // Enter triggers OK once a database can be chosen, and Connect before that.
            this.AcceptButton = this.okButton.Enabled ? (IButtonControl)this.okButton : this.connectButton;

            this.convertZeroDateTimeCheckBox.Enabled = !busy && serverSpecified;
            this.characterSetComboBox.Enabled = !busy && serverSpecified;
            this.connectionTimeoutTextBox.Enabled = !busy && serverSpecified;
            this.defaultCommandTimeoutTextBox.Enabled = !busy && serverSpecified;

            this.systemComboBox.Enabled = !busy;
        }

        /// <summary>
        /// Replaces the SSL mode list for the selected system and selects its default: the single
        /// MariaDB mode, or VerifyCa for the four MySQL modes. Callers that want to keep an earlier
        /// mode must reselect it afterwards.
        /// </summary>
        private void SetSslModeComboBoxItems()
        {
            this.sslModeComboBox.Items.Clear();
            if (this.SelectedSystem == MySqlSystem.MariaDB)
            {
                this.sslModeComboBox.Items.AddRange(SslModeComboBoxItem.MariaDbItems);
                this.SelectedSslMode = SslModeEnum.MariaDbOneWayTls;
            }
            else
            {
                this.sslModeComboBox.Items.AddRange(SslModeComboBoxItem.DefaultMySqlItems);
                this.SelectedSslMode = SslModeEnum.VerifyCa;
            }
        }

        /// <summary>
        /// Loads the MRU record for the server name currently typed. For an unknown server, only
        /// the advanced defaults are applied. For a known one, the certificate is always cleared,
        /// because MRU records do not store certificates.
        /// </summary>
        private void ApplyMruToUi()
        {
            this.updatingProgrammatically = true;

            var newServer = this.serverNameComboBox.Text;
            var recentServer = this.mruPreference.GetMostRecentServer(newServer);

            if (recentServer != null)
            {
                var authMethod = recentServer.GetAuthenticationMode();
                this.AuthMode = authMethod;
                if (authMethod == MySqlAuthenticationMethods.IntegratedSecurity)
                {
                    this.usernameTextBox.Text = Localization.FormatInvariant("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
                    this.passwordTextBox.Text = new String('*', 10);
                }
                else
                {
                    this.usernameTextBox.Text = String.Empty;
                    this.passwordTextBox.Text = String.Empty;
                }

                // An unparsable stored system name leaves the current system selected, but the SSL
                // list is still rebuilt for whichever system is selected.
                if (Enum.TryParse(recentServer.System, out MySqlSystem system))
                {
                    this.SelectedSystem = system;
                    this.CheckIfDriverIsInstalled();
                }

                this.SetSslModeComboBoxItems();
                this.importCertFileNameTextBox.Text = string.Empty;
                this.sslCaCertificate = null;
                this.embeddedSslCaCertificate = null;
                // Any value other than true leaves SSL unchecked. A stored mode that does not
                // parse keeps the default chosen by SetSslModeComboBoxItems.
                if (recentServer.UseSsl == true)
                {
                    this.useSslCheckBox.Checked = true;
                    if (Enum.TryParse(recentServer.SslMode, out SslModeEnum sslMode))
                    {
                        this.SelectedSslMode = sslMode;
                    }
                }
                else
                {
                    this.useSslCheckBox.Checked = false;
                }
            }

            this.AssignDefaultValue();
            this.updatingProgrammatically = false;
        }

        /// <summary>
        /// Resets the advanced tab to fixed values: zero-datetime conversion off, connection
        /// timeout 120, command timeout 1800, and the first character set.
        /// </summary>
        private void AssignDefaultValue()
        {
            this.convertZeroDateTimeCheckBox.Checked = false;
            this.connectionTimeoutTextBox.Text = 120.ToString(CultureInfo.CurrentCulture);
            this.defaultCommandTimeoutTextBox.Text = 1800.ToString(CultureInfo.CurrentCulture);
            this.InitCharacterSet();
        }

        /// <summary>
        /// The list is rebuilt each time so that selecting index 0 always picks the first entry,
        /// utf8; because the combo box is a drop-down list, only these entries can be chosen.
        /// </summary>
        private void InitCharacterSet()
        {
            this.characterSetComboBox.Items.Clear();
            var charSetString = "utf8,big5,dec8,cp850,hp8,koi8r,latin1,latin2,swe7,ascii,ujis,sjis," +
                "hebrew,tis620,euckr,koi8u,gb2312,greek,cp1250,gbk,latin5,armscii8,cp866,keybcs2," +
                "macce,macroman,cp852,latin7,utf8mb4,cp1251,cp1256,cp1257,binary,cp932,eucjpms";
            this.characterSetComboBox.Items.AddRange(charSetString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            this.characterSetComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Both fields are always checked so that both errors can be shown at once. The connection
        /// timeout must be a positive integer, while the command timeout may be zero; for example,
        /// "0" fails in the first box but passes in the second.
        /// </summary>
        private bool CheckValidateInput()
        {
            this.validateErrorProvider.Clear();
            var isValidated = true;

            if (!int.TryParse(this.connectionTimeoutTextBox.Text, out var timeout) || (timeout <= 0))
            {
                SetErrorProvider(this.connectionTimeoutTextBox);
                isValidated = false;
            }

            if (!int.TryParse(this.defaultCommandTimeoutTextBox.Text, out timeout) || (timeout < 0))
            {
                SetErrorProvider(this.defaultCommandTimeoutTextBox);
                isValidated = false;
            }

            return isValidated;
        }

        /// <summary>
        /// Switches to the second tab page, where the timeout boxes live, and marks the control
        /// with the validation message; the last invalid control checked ends up focused.
        /// </summary>
        private void SetErrorProvider(Control control)
        {
            this.tabControl.SelectedIndex = 1;
            control.Focus();
            this.validateErrorProvider.SetIconPadding(control, -17);
            this.validateErrorProvider.SetError(control, Resources.ValidateInputMsg);
        }

        /// <summary>
        /// Handles a system change made by the user or by the connect callback. It keeps the
        /// previous SSL mode if the new list has it; for example, switching from MySQL with
        /// Required to MariaDB falls back to the single MariaDB mode, and switching back selects
        /// VerifyCa.
        /// </summary>
        private void SystemSelectionChanged(object sender, EventArgs e)
        {
            if (this.updatingProgrammatically)
            {
                return;
            }

            var previousSelectedSslMode = this.sslModeComboBox.SelectedItem;
            this.SetSslModeComboBoxItems();
            if (this.sslModeComboBox.Items.Contains(previousSelectedSslMode))
            {
                this.sslModeComboBox.SelectedItem = previousSelectedSslMode;
            }

            this.CheckIfDriverIsInstalled();
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Shows the missing-driver error in the status indicator, or clears the indicator when the
        /// driver is found, so any older message is also removed.
        /// </summary>
        private void CheckIfDriverIsInstalled()
        {
            var error = MySqlAdapterFactory.TryGetInstalledDriverName(this.SelectedSystem, out var _);
            this.asynchronousTaskStatusIndicator.DisplayErrorMessage = error?.GetShortDisplayMessage();
            this.asynchronousTaskStatusIndicator.ErrorDetails = error?.GetErrorDetails();
        }

        /// <summary>
        /// Container created in InitializeComponent that owns the task manager, status indicator,
        /// error provider and tool tip, and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private Label serverNameLabel;
        private Label authenticationLabel;
        private ComboBox serverNameComboBox;
        private ComboBox authenticationComboBox;
        private Button connectButton;
        private Button cancelButton;
        private TextBox passwordTextBox;
        private Label usernameLabel;
        private Label passwordLabel;
        private Button okButton;
        private ComboBox databaseBox;
        private Label databaseLabel;
        private Button helpButton;
        private TextBox usernameTextBox;
        private DxpHelpProvider helpProvider;
        private AsynchronousTaskManager asyncTaskManager;
        private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
        private TabControl tabControl;
        private TabPage generalTabPage;
        private TabPage advancedTabPage;
        private Label characterSetLabel;
        private ComboBox characterSetComboBox;
        private Label connectionTimeoutLabel;
        private TextBox connectionTimeoutTextBox;
        private Label defaultCommandTimeoutLabel;
        private TextBox defaultCommandTimeoutTextBox;
        private ErrorProvider validateErrorProvider;
        private CheckBox convertZeroDateTimeCheckBox;
        private Label systemSelectionLabel;
        private ComboBox systemComboBox;
        private ComboBox sslModeComboBox;
        private Label sslModeLabel;
        private Button removeCertButton;
        private Button viewCertButton;
        private Button importCertFileBrowseButton;
        private TextBox importCertFileNameTextBox;
        private Label importCertFromFileLabel;
        private CheckBox useSslCheckBox;
        private OpenFileDialog certFileOpenFileDialog;
        private PictureBox infoPictureBox;
        private ToolTip toolTip;

        /// <summary>
        /// Creates the controls, applies their localized layout from the form's resources and wires
        /// their events to the handlers above. Text and check changes feed OnValueChange, the
        /// server box uses TextChanged so that typed names also trigger MRU lookup, and Load leads
        /// to the automatic connect.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(MySqlConnectionDialog));
            this.serverNameLabel = new Label();
            this.authenticationLabel = new Label();
            this.serverNameComboBox = new ComboBox();
            this.authenticationComboBox = new ComboBox();
            this.connectButton = new Button();
            this.cancelButton = new Button();
            this.passwordTextBox = new TextBox();
            this.usernameLabel = new Label();
            this.passwordLabel = new Label();
            this.okButton = new Button();
            this.databaseBox = new ComboBox();
            this.databaseLabel = new Label();
            this.helpButton = new Button();
            this.usernameTextBox = new TextBox();
            this.helpProvider = new DxpHelpProvider();
            this.characterSetComboBox = new ComboBox();
            this.connectionTimeoutTextBox = new TextBox();
            this.defaultCommandTimeoutTextBox = new TextBox();
            this.convertZeroDateTimeCheckBox = new CheckBox();
            this.systemSelectionLabel = new Label();
            this.systemComboBox = new ComboBox();
            this.asyncTaskManager = new AsynchronousTaskManager(this.components);
            this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(this.components);
            this.characterSetLabel = new Label();
            this.connectionTimeoutLabel = new Label();
            this.defaultCommandTimeoutLabel = new Label();
            this.tabControl = new TabControl();
            this.generalTabPage = new TabPage();
            this.infoPictureBox = new PictureBox();
            this.sslModeComboBox = new ComboBox();
            this.sslModeLabel = new Label();
            this.removeCertButton = new Button();
            this.viewCertButton = new Button();
            this.importCertFileBrowseButton = new Button();
            this.importCertFileNameTextBox = new TextBox();
            this.importCertFromFileLabel = new Label();
            this.useSslCheckBox = new CheckBox();
            this.advancedTabPage = new TabPage();
            this.validateErrorProvider = new ErrorProvider(this.components);
            this.certFileOpenFileDialog = new OpenFileDialog();
            this.toolTip = new ToolTip(this.components);
            this.tabControl.SuspendLayout();
            this.generalTabPage.SuspendLayout();
            ((ISupportInitialize)this.infoPictureBox).BeginInit();
            this.advancedTabPage.SuspendLayout();
            ((ISupportInitialize)this.validateErrorProvider).BeginInit();
            this.SuspendLayout();

            // serverNameLabel
            resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
            this.serverNameLabel.Name = "serverNameLabel";

            // authenticationLabel
            resources.ApplyResources(this.authenticationLabel, "authenticationLabel");
            this.authenticationLabel.Name = "authenticationLabel";

            // serverNameComboBox
            resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
            this.serverNameComboBox.FormattingEnabled = true;
            this.serverNameComboBox.Name = "serverNameComboBox";
            this.helpProvider.SetShowHelp(this.serverNameComboBox, (bool)resources.GetObject("serverNameComboBox.ShowHelp"));
            this.serverNameComboBox.TextChanged += new EventHandler(this.OnServerNameComboBoxChanged);

            // authenticationComboBox
            resources.ApplyResources(this.authenticationComboBox, "authenticationComboBox");
            this.authenticationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.authenticationComboBox.FormattingEnabled = true;
            this.authenticationComboBox.Name = "authenticationComboBox";
            this.authenticationComboBox.SelectedIndexChanged += new EventHandler(this.OnAuthenticationChanged);

            // connectButton
            resources.ApplyResources(this.connectButton, "connectButton");
            this.connectButton.Name = "connectButton";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new EventHandler(this.OnConnectClicked);

            // cancelButton
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.OnCancel);

            // passwordTextBox
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.passwordTextBox.TextChanged += new EventHandler(this.OnValueChange);

            // usernameLabel
            resources.ApplyResources(this.usernameLabel, "usernameLabel");
            this.usernameLabel.Name = "usernameLabel";

            // passwordLabel
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";

            // okButton
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OnOk);

            // databaseBox
            resources.ApplyResources(this.databaseBox, "databaseBox");
            this.databaseBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.databaseBox.FormattingEnabled = true;
            this.databaseBox.Name = "databaseBox";
            this.databaseBox.SelectedIndexChanged += new EventHandler(this.OnDatabaseChanged);

            // databaseLabel
            resources.ApplyResources(this.databaseLabel, "databaseLabel");
            this.databaseLabel.Name = "databaseLabel";

            // helpButton
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.OnHelp);

            // usernameTextBox
            resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.TextChanged += new EventHandler(this.OnValueChange);

            // helpProvider
            resources.ApplyResources(this.helpProvider, "helpProvider");

            // characterSetComboBox
            resources.ApplyResources(this.characterSetComboBox, "characterSetComboBox");
            this.characterSetComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.characterSetComboBox.Name = "characterSetComboBox";
            this.helpProvider.SetShowHelp(this.characterSetComboBox, (bool)resources.GetObject("characterSetComboBox.ShowHelp"));
            this.characterSetComboBox.TextChanged += new EventHandler(this.OnValueChange);

            // connectionTimeoutTextBox
            resources.ApplyResources(this.connectionTimeoutTextBox, "connectionTimeoutTextBox");
            this.connectionTimeoutTextBox.Name = "connectionTimeoutTextBox";
            this.helpProvider.SetShowHelp(this.connectionTimeoutTextBox, (bool)resources.GetObject("connectionTimeoutTextBox.ShowHelp"));
            this.connectionTimeoutTextBox.TextChanged += new EventHandler(this.OnValueChange);

            // defaultCommandTimeoutTextBox
            resources.ApplyResources(this.defaultCommandTimeoutTextBox, "defaultCommandTimeoutTextBox");
            this.defaultCommandTimeoutTextBox.Name = "defaultCommandTimeoutTextBox";
            this.helpProvider.SetShowHelp(this.defaultCommandTimeoutTextBox, (bool)resources.GetObject("defaultCommandTimeoutTextBox.ShowHelp"));
            this.defaultCommandTimeoutTextBox.TextChanged += new EventHandler(this.OnValueChange);

            // convertZeroDateTimeCheckBox
            resources.ApplyResources(this.convertZeroDateTimeCheckBox, "convertZeroDateTimeCheckBox");
            this.convertZeroDateTimeCheckBox.Name = "convertZeroDateTimeCheckBox";
            this.helpProvider.SetShowHelp(this.convertZeroDateTimeCheckBox, (bool)resources.GetObject("convertZeroDateTimeCheckBox.ShowHelp"));
            this.convertZeroDateTimeCheckBox.CheckedChanged += new EventHandler(this.OnValueChange);

            // systemSelectionLabel
            resources.ApplyResources(this.systemSelectionLabel, "systemSelectionLabel");
            this.systemSelectionLabel.Name = "systemSelectionLabel";
            this.helpProvider.SetShowHelp(this.systemSelectionLabel, (bool)resources.GetObject("systemSelectionLabel.ShowHelp"));

            // systemComboBox
            resources.ApplyResources(this.systemComboBox, "systemComboBox");
            this.systemComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.systemComboBox.Name = "systemComboBox";
            this.helpProvider.SetShowHelp(this.systemComboBox, (bool)resources.GetObject("systemComboBox.ShowHelp"));
            this.systemComboBox.SelectedValueChanged += new EventHandler(this.SystemSelectionChanged);

            // asynchronousTaskStatusIndicator
            this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
            this.asynchronousTaskStatusIndicator.BusyMessage = "Connecting...";
            this.asynchronousTaskStatusIndicator.ErrorDetails = null;
            resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
            this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";

            // characterSetLabel
            resources.ApplyResources(this.characterSetLabel, "characterSetLabel");
            this.characterSetLabel.Name = "characterSetLabel";

            // connectionTimeoutLabel
            resources.ApplyResources(this.connectionTimeoutLabel, "connectionTimeoutLabel");
            this.connectionTimeoutLabel.Name = "connectionTimeoutLabel";

            // defaultCommandTimeoutLabel
            resources.ApplyResources(this.defaultCommandTimeoutLabel, "defaultCommandTimeoutLabel");
            this.defaultCommandTimeoutLabel.Name = "defaultCommandTimeoutLabel";

            // tabControl
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Controls.Add(this.generalTabPage);
            this.tabControl.Controls.Add(this.advancedTabPage);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;

            // generalTabPage
            this.generalTabPage.Controls.Add(this.infoPictureBox);
            this.generalTabPage.Controls.Add(this.sslModeComboBox);
            this.generalTabPage.Controls.Add(this.sslModeLabel);
            this.generalTabPage.Controls.Add(this.removeCertButton);
            this.generalTabPage.Controls.Add(this.viewCertButton);
            this.generalTabPage.Controls.Add(this.importCertFileBrowseButton);
            this.generalTabPage.Controls.Add(this.importCertFileNameTextBox);
            this.generalTabPage.Controls.Add(this.importCertFromFileLabel);
            this.generalTabPage.Controls.Add(this.useSslCheckBox);
            this.generalTabPage.Controls.Add(this.systemSelectionLabel);
            this.generalTabPage.Controls.Add(this.systemComboBox);
            this.generalTabPage.Controls.Add(this.serverNameLabel);
            this.generalTabPage.Controls.Add(this.serverNameComboBox);
            this.generalTabPage.Controls.Add(this.authenticationLabel);
            this.generalTabPage.Controls.Add(this.authenticationComboBox);
            this.generalTabPage.Controls.Add(this.usernameLabel);
            this.generalTabPage.Controls.Add(this.usernameTextBox);
            this.generalTabPage.Controls.Add(this.passwordLabel);
            this.generalTabPage.Controls.Add(this.passwordTextBox);
            this.generalTabPage.Controls.Add(this.connectButton);
            this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
            this.generalTabPage.Controls.Add(this.databaseLabel);
            this.generalTabPage.Controls.Add(this.databaseBox);
            resources.ApplyResources(this.generalTabPage, "generalTabPage");
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.UseVisualStyleBackColor = true;

            // infoPictureBox
            this.infoPictureBox.Image = Resources.Info12x12;
            resources.ApplyResources(this.infoPictureBox, "infoPictureBox");
            this.infoPictureBox.Name = "infoPictureBox";
            this.infoPictureBox.TabStop = false;

            // sslModeComboBox
            resources.ApplyResources(this.sslModeComboBox, "sslModeComboBox");
            this.sslModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.sslModeComboBox.FormattingEnabled = true;
            this.sslModeComboBox.Name = "sslModeComboBox";
            this.sslModeComboBox.SelectedIndexChanged += new EventHandler(this.OnSslModeComboBoxSelectedIndexChanged);

            // sslModeLabel
            resources.ApplyResources(this.sslModeLabel, "sslModeLabel");
            this.sslModeLabel.Name = "sslModeLabel";

            // removeCertButton
            resources.ApplyResources(this.removeCertButton, "removeCertButton");
            this.removeCertButton.Name = "removeCertButton";
            this.removeCertButton.UseVisualStyleBackColor = true;
            this.removeCertButton.Click += new EventHandler(this.OnRemoveCertButtonClicked);

            // viewCertButton
            resources.ApplyResources(this.viewCertButton, "viewCertButton");
            this.viewCertButton.Name = "viewCertButton";
            this.viewCertButton.UseVisualStyleBackColor = true;
            this.viewCertButton.Click += new EventHandler(this.OnViewCertButtonClicked);

            // importCertFileBrowseButton
            resources.ApplyResources(this.importCertFileBrowseButton, "importCertFileBrowseButton");
            this.importCertFileBrowseButton.Name = "importCertFileBrowseButton";
            this.importCertFileBrowseButton.UseVisualStyleBackColor = true;
            this.importCertFileBrowseButton.Click += new EventHandler(this.OnImportCertFileBrowseButtonClicked);

            // importCertFileNameTextBox
            resources.ApplyResources(this.importCertFileNameTextBox, "importCertFileNameTextBox");
            this.importCertFileNameTextBox.Name = "importCertFileNameTextBox";

            // importCertFromFileLabel
            resources.ApplyResources(this.importCertFromFileLabel, "importCertFromFileLabel");
            this.importCertFromFileLabel.Name = "importCertFromFileLabel";

            // useSslCheckBox
            resources.ApplyResources(this.useSslCheckBox, "useSslCheckBox");
            this.useSslCheckBox.Name = "useSslCheckBox";
            this.useSslCheckBox.UseVisualStyleBackColor = true;
            this.useSslCheckBox.CheckedChanged += new EventHandler(this.OnUseSslCheckBoxCheckedChanged);

            // advancedTabPage
            this.advancedTabPage.Controls.Add(this.convertZeroDateTimeCheckBox);
            this.advancedTabPage.Controls.Add(this.characterSetLabel);
            this.advancedTabPage.Controls.Add(this.characterSetComboBox);
            this.advancedTabPage.Controls.Add(this.connectionTimeoutLabel);
            this.advancedTabPage.Controls.Add(this.connectionTimeoutTextBox);
            this.advancedTabPage.Controls.Add(this.defaultCommandTimeoutLabel);
            this.advancedTabPage.Controls.Add(this.defaultCommandTimeoutTextBox);
            resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
            this.advancedTabPage.Name = "advancedTabPage";
            this.advancedTabPage.UseVisualStyleBackColor = true;

            // validateErrorProvider
            this.validateErrorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.validateErrorProvider.ContainerControl = this;

            // certFileOpenFileDialog
            resources.ApplyResources(this.certFileOpenFileDialog, "certFileOpenFileDialog");

            // MySqlConnectionDialog
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MySqlConnectionDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Load += new EventHandler(this.MySqlConnectionDialogLoad);
            this.tabControl.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            this.generalTabPage.PerformLayout();
            ((ISupportInitialize)this.infoPictureBox).EndInit();
            this.advancedTabPage.ResumeLayout(false);
            this.advancedTabPage.PerformLayout();
            ((ISupportInitialize)this.validateErrorProvider).EndInit();
            this.ResumeLayout(false);
        }
    }
}
