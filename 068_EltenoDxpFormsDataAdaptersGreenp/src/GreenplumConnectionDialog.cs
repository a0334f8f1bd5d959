/*
 * Runs a modal dialog that collects Greenplum connection settings, fetches the server's database
 * list, and writes the chosen values back into the view model. The public constructor fills the
 * controls from the model, from the most-recently-used preference, or from built-in defaults.
 * Connect (or Load, when the model already names a server) validates the input, builds a
 * connection string from the controls and asks the asynchronous task manager to fetch database
 * names. OK validates again, saves the controls into the model and records the server/database
 * pair in the MRU preference. The databasesUpToDate flag and EnableOrDisableControls together
 * decide which controls are usable at each step.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Greenplum;
using Elteno.Dxp.Forms.Data.Adapters.Greenplum.Properties;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Framework.Preferences;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Adapters.Greenplum
{
    internal partial class GreenplumConnectionDialog : Form
    {
        /// <summary>
        /// Shared view model; its Builder and CredentialSettings are read when the dialog opens and
        /// overwritten by SaveUIToModel.
        /// </summary>
        private readonly PostgreSqlBaseAdapterViewModel<GreenplumAdapterBuilder> model;
        /// <summary>
        /// Most-recently-used servers and databases; supplies the server drop-down items and the
        /// preferred database, and is updated and saved on OK.
        /// </summary>
        private readonly MruGreenplum mruPreference;
        /// <summary>
        /// Passed through to GreenplumAdapter.BuildConnectionString when a connection string is
        /// built.
        /// </summary>
        private readonly ICertificateFileManager certificateFileManager;
        /// <summary>
        /// True only after a database list has been fetched for the current server and username;
        /// any edit to either resets it, and it gates the database combo box and the OK button.
        /// </summary>
        private bool databasesUpToDate;

        /// <summary>
        /// Chains to the private constructor first so InitializeComponent has created the controls
        /// before anything below touches them.
        /// </summary>
        public GreenplumConnectionDialog(PostgreSqlBaseAdapterViewModel<GreenplumAdapterBuilder> model): this()
        {
            this.model = model;
            this.certificateFileManager = this.model.ExecutionContext.GetService<ICertificateFileManager>();
            var preferenceManager = this.model.ExecutionContext.GetService<PreferenceManager>();
            this.mruPreference = preferenceManager.GetPreference<MruGreenplum>();

            // MRU servers are added before the three-way choice because ApplyMruToUi selects item
            // 0 of this list.
            this.serverNameComboBox.Items.AddRange(this.mruPreference.MostRecentServers.ToArray());
            // A server already in the model wins over the MRU list, which wins over the hard-coded
            // defaults.
            if (!String.IsNullOrEmpty(this.model.Builder.DataSource))
            {
                ApplyModelToUi();
            } 
            else if (this.mruPreference.MostRecentServers.Count > 0)
            {
                ApplyMruToUi();
            } 
            else
            {
                AssignDefaultValue();
            }

            // Runs once at the end so the enabled state matches whichever source filled the
            // controls.
            EnableOrDisableControls();
        }

        private GreenplumConnectionDialog()
        {
            InitializeComponent();
            this.asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
        }

        /// <summary>
        /// On Load, connects at once only when the model names a server; a brand-new connection
        /// waits for the user to press Connect.
        /// </summary>
        private void GreenplumConnectionDialogLoad(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(this.model.Builder.DataSource))
            {
                // First connection attempt, no need to do anything.
                return;
            }

            // With database credentials required but no user id, connecting would fail, so the
            // dialog waits for the user instead.
            if (this.model.CredentialSettings.UseDatabaseCredentials && string.IsNullOrEmpty(this.model.CredentialSettings.UserId))
            {
                // User should have been prompted for credentials
                return;
            }
            
            ConnectAndRefreshDatabaseList();
        }

        /// <summary>
        /// Fires on every text change of the server box, including the selection made in
        /// ApplyMruToUi and the direct call from ApplyModelToUi.
        /// </summary>
        private void OnServerNameComboBoxChanged(object sender, EventArgs e)
        {
            // Case-insensitive, so typing "GP01" matches an MRU entry "gp01" and clears the
            // username and password fields.
            if (this.mruPreference.MostRecentServers.Any(m => m.Equals(this.serverNameComboBox.Text, StringComparison.OrdinalIgnoreCase)))
            {
                this.usernameTextBox.Text = String.Empty;
                this.passwordTextBox.Text = String.Empty;
            }
            // The fetched list belonged to the previous server text, so it is discarded and the OK
            // button becomes disabled until a new fetch succeeds.
            this.databasesUpToDate = false;
            this.databasesComboBox.Items.Clear();
            EnableOrDisableControls();
        }

        private void OnConnectClicked(object sender, EventArgs e)
        {
            // Invalid advanced values abort before the model is touched, because SaveUIToModel
            // parses them with Int32.Parse.
            if (!CheckValidateInput())
            {
                return;
            }
            SaveUIToModel();
            ConnectAndRefreshDatabaseList();
        }

        /// <summary>
        /// check parameters
        /// </summary>
        private bool CheckValidateInput()
        {
            // Removes icons left by a previous attempt before re-checking.
            validateErrorProvider.Clear();
            bool ok = true;
            int n;
            // Retry count, retry delay and code page accept any Int32, negatives included; only
            // non-numeric text fails.
            if (!Int32.TryParse(this.connectionRetryCountTextBox.Text, out n))
            {
                SetErrorProvider(connectionRetryCountTextBox);
                ok = false;
            }
            if (!Int32.TryParse(this.connectionRetryDelayTextBox.Text, out n))
            {
                SetErrorProvider(connectionRetryDelayTextBox);
                ok = false;
            }
            if (!Int32.TryParse(this.iANAAppCodePageTextBox.Text, out n))
            {
                SetErrorProvider(iANAAppCodePageTextBox);
                ok = false;
            }
            // Load-balance timeout must be 0 or more, login timeout -1 or more, query timeout
            // strictly positive; for example "-1" passes the login check but fails the query
            // check.
            if (!Int32.TryParse(this.loadBalanceTimeoutTextBox.Text, out n) || n < 0) 
            {
                SetErrorProvider(loadBalanceTimeoutTextBox);
                ok = false;
            }
            if (!Int32.TryParse(this.loginTimeoutTextBox.Text, out n) || n < -1)
            {
                SetErrorProvider(loginTimeoutTextBox);
                ok = false;
            }
            if (!Int32.TryParse(this.queryTimeoutTextBox.Text, out n) || n <= 0)
            {
                SetErrorProvider(queryTimeoutTextBox);
                ok = false;
            }
            return ok;
        }
        /// <summary>
        /// Flags one control as invalid; when several fail, the last one checked keeps the focus.
        /// </summary>
        private void SetErrorProvider(Control control)
        {
            // Index 1 is the advanced tab (the second page added to the tab control), where every
            // validated box lives.
            this.tabControl.SelectedIndex = 1;
            control.Focus();
            // Adjust the icon padding so the error icon does not overlap the text in the text box.
            this.validateErrorProvider.SetIconPadding(control, -17);
            // Display the error message.
            this.validateErrorProvider.SetError(control, Resources.ValidateInputMsg);
        }

        /// <summary>
        /// Fetches the database names for the server and credentials currently in the controls and
        /// refills the database combo box when done.
        /// </summary>
        private void ConnectAndRefreshDatabaseList()
        {
            List<string> databases = null;
            // Read before the task starts so the MRU choice can be restored once the list arrives.
            var defaultDatabase = this.mruPreference.GetMostRecentDatabaseOnServer(this.serverNameComboBox.Text);
            // Built from the controls rather than the model, so the Load path depends on
            // ApplyModelToUi having filled them.
            var connectionString = BuildConnectionStringFromUi();
            // Work callback handed to the task manager; it only connects and computes, leaving the
            // controls to the completion callback.
            void refreshDatabaseList()
            {
                databases = PostgreSqlBaseAdapterConnection.ConnectAndGetDatabaseNames(connectionString).ToList();
                // Falls back to the first returned name when the MRU database is absent; for
                // example MRU "sales" with ["postgres","analytics"] selects "postgres", and an
                // empty list leaves null.
                if (!databases.Contains(defaultDatabase))
                {
                    defaultDatabase = databases.FirstOrDefault();
                }
            }

            // Completion callback: refills the combo box, selects the chosen database and marks
            // the list as current.
            void updateDatabaseIsAvailable()
            {
                this.databasesComboBox.Items.Clear();
                this.databasesComboBox.Items.AddRange(databases.ToArray());
                // Setting SelectedItem also raises SelectedIndexChanged, which re-runs
                // EnableOrDisableControls.
                this.databasesComboBox.SelectedItem = defaultDatabase;
                this.databasesUpToDate = true;
                EnableOrDisableControls();
            }

            // Failure callback: the list stays stale, so OK remains disabled, and the status
            // indicator shows the error.
            void handleConnectionError(Exception exception)
            {
                this.databasesUpToDate = false;

                // Show connection error
                if (exception is DataAdapterMethodException dataAdapterException)
                {
                    // Adapter errors provide their own short message and details.
                    this.asynchronousTaskStatusIndicator.DisplayErrorMessage = dataAdapterException.Error.GetShortDisplayMessage();
                    this.asynchronousTaskStatusIndicator.ErrorDetails = dataAdapterException.Error.GetErrorDetails();
                }
                else if (exception != null) // Handle exceptions unrelated to the DataAdapter (e.g. if credentials are missing, an InvalidOperationException will be thrown)
                {
                    this.asynchronousTaskStatusIndicator.DisplayErrorMessage = exception.Message;
                    this.asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
                }
                else
                {
                    // A null exception clears any earlier error text from the indicator.
                    this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
                    this.asynchronousTaskStatusIndicator.ErrorDetails = null;
                }

                EnableOrDisableControls();
            }

            // When Start returns false, the enabled state is refreshed here directly.
            if (!this.asyncTaskManager.Start(refreshDatabaseList, updateDatabaseIsAvailable, handleConnectionError))
            {
                EnableOrDisableControls();
            }
        }

        private void OnDatabaseChanged(object sender, EventArgs e)
        {
            EnableOrDisableControls();
        }

        private void OnLoadBalancingCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            EnableOrDisableControls();
        }
        
        /// <summary>
        /// Wired to the username box; a new user may see different databases, so the fetched list
        /// is discarded like a server change.
        /// </summary>
        private void OnValueChange(object sender, EventArgs e)
        {
            this.databasesUpToDate = false;
            this.databasesComboBox.Items.Clear();
            EnableOrDisableControls();
        }


        /// <summary>
        /// The OK button carries DialogResult.OK, so resetting it to None on failed validation
        /// keeps the dialog open.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {
            if (!CheckValidateInput())
            {
                DialogResult = DialogResult.None;
                return;
            }

            SaveUIToModel();

            // Records the pair from the model just saved, so the MRU list reflects what was
            // accepted, not what was merely connected to.
            this.mruPreference.AddUsed(this.model.Builder.DataSource, this.model.Builder.Database);
            this.mruPreference.Save();
        }

        /// <summary>
        /// While a fetch is running, the first Cancel only stops the task and keeps the dialog
        /// open; a Cancel when idle closes it.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            if (this.asyncTaskManager.IsRunning)
            {
                DialogResult = DialogResult.None;
                this.asyncTaskManager.Cancel();
            }
        }

        private void OnHelp(object sender, EventArgs e)
        {
            // Uses the namespace, navigator and keyword that InitializeComponent loaded from
            // resources for this form.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        #region UI <-> model

        /// <summary>
        /// Apply model values to UI, enable or disable UI components as needed.
        /// </summary>
        private void ApplyModelToUi()
        {
            // Copies model settings into the controls; numbers are written with CurrentCulture so
            // SaveUIToModel's CurrentCulture parsing reads them back unchanged.
            if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
            {
                this.serverNameComboBox.Text = this.model.Builder.DataSource;
            }
            // Called explicitly so the database list is reset even when the server text did not
            // change; credentials are filled afterwards so its clearing of the username and
            // password does not erase them.
            OnServerNameComboBoxChanged(null, null);
            // Credentials are copied only when the model uses database credentials; null values
            // become empty text.
            if (this.model.CredentialSettings.UseDatabaseCredentials)
            {
                this.usernameTextBox.Text = this.model.CredentialSettings.UserId ?? string.Empty;
                this.passwordTextBox.Text = this.model.CredentialSettings.Password ?? string.Empty;
            }
            this.fetchTSWTZasTimestampCheckBox.Checked = this.model.Builder.FetchTswtzAsTimestamp;
            this.fetchTWFSasTimeCheckBox.Checked = this.model.Builder.FetchTwfsAsTime;
            this.connectionResetCheckBox.Checked = this.model.Builder.ConnectionReset;
            this.connectionRetryCountTextBox.Text = this.model.Builder.ConnectionRetryCount.ToString(CultureInfo.CurrentCulture);
            this.connectionRetryDelayTextBox.Text = this.model.Builder.ConnectionRetryDelay.ToString(CultureInfo.CurrentCulture);
            this.alternateServersTextBox.Text = this.model.Builder.AlternateServers;
            this.loadBalancingCheckBox.Checked = this.model.Builder.LoadBalancing;
            this.loadBalanceTimeoutTextBox.Text = this.model.Builder.LoadBalanceTimeout.ToString(CultureInfo.CurrentCulture);
            this.iANAAppCodePageTextBox.Text = this.model.Builder.IanaAppCodePage.ToString(CultureInfo.CurrentCulture);
            this.loginTimeoutTextBox.Text = this.model.Builder.LoginTimeout.ToString(CultureInfo.CurrentCulture);
            this.queryTimeoutTextBox.Text = this.model.Builder.QueryTimeout.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Apply the most recently used value to UI, enable or disable UI components as appropriate.
        /// 
        /// Fills UI based on the information in the <seealso cref="MruGreenplum"/> preference-object.
        /// </summary>
        private void ApplyMruToUi()
        {
            // Selecting item 0 fills the server box and fires its TextChanged handler, which
            // clears the credentials because the server is from the MRU list.
            if (this.serverNameComboBox.Items.Count > 0)
            {
                this.serverNameComboBox.SelectedIndex = 0;
            }
            // Looks up the trimmed server text, matching how SaveUIToModel trims the name before
            // it is stored.
            MruGreenplum.RecentServer server = this.mruPreference.GetMostRecent(this.serverNameComboBox.Text.Trim());
            if (server != null)
            {
                this.databasesComboBox.SelectedText = server.Database;
            }
        }
        /// <summary>
        /// Fallback values for a first-time dialog; all of them pass CheckValidateInput (0, 0, 0,
        /// 4, 120 and 1800).
        /// </summary>
        private void AssignDefaultValue()
        {
            this.fetchTSWTZasTimestampCheckBox.Checked = false;
            this.fetchTWFSasTimeCheckBox.Checked = false;
            this.connectionResetCheckBox.Checked = true;
            this.connectionRetryCountTextBox.Text = 0.ToString(CultureInfo.CurrentCulture);
            this.connectionRetryDelayTextBox.Text = 0.ToString(CultureInfo.CurrentCulture);
            this.alternateServersTextBox.Text = "";
            this.loadBalancingCheckBox.Checked = false;
            this.loadBalanceTimeoutTextBox.Text = 0.ToString(CultureInfo.CurrentCulture);
            this.iANAAppCodePageTextBox.Text = 4.ToString(CultureInfo.CurrentCulture);
            this.loginTimeoutTextBox.Text = 120.ToString(CultureInfo.CurrentCulture);
            this.queryTimeoutTextBox.Text = 1800.ToString(CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// Save UI data to the model.
        /// </summary>
        private void SaveUIToModel()
        {
            this.model.Builder.DataSource = this.serverNameComboBox.Text.Trim();
            // Always saved as database credentials, whatever the model held before.
            this.model.CredentialSettings.UseDatabaseCredentials = true;
            this.model.CredentialSettings.UserId = this.usernameTextBox.Text.Trim();
            this.model.CredentialSettings.Password = this.passwordTextBox.Text;
            // A disabled combo box means the list is stale or a task is running, so no database is
            // stored rather than a name from an old list.
            this.model.Builder.Database = this.databasesComboBox.Enabled ? this.databasesComboBox.Text : String.Empty;

            this.model.Builder.FetchTswtzAsTimestamp = this.fetchTSWTZasTimestampCheckBox.Checked;
            this.model.Builder.FetchTwfsAsTime = this.fetchTWFSasTimeCheckBox.Checked;
            this.model.Builder.ConnectionReset = this.connectionResetCheckBox.Checked;
            this.model.Builder.ConnectionRetryCount = Int32.Parse(this.connectionRetryCountTextBox.Text, CultureInfo.CurrentCulture); ;
            this.model.Builder.ConnectionRetryDelay = Int32.Parse(this.connectionRetryDelayTextBox.Text, CultureInfo.CurrentCulture);
            this.model.Builder.AlternateServers = this.alternateServersTextBox.Text;
            this.model.Builder.LoadBalancing = this.loadBalancingCheckBox.Checked;
            this.model.Builder.LoadBalanceTimeout = Int32.Parse(this.loadBalanceTimeoutTextBox.Text, CultureInfo.CurrentCulture);
            this.model.Builder.IanaAppCodePage = Int32.Parse(this.iANAAppCodePageTextBox.Text, CultureInfo.CurrentCulture);
            this.model.Builder.LoginTimeout = Int32.Parse(this.loginTimeoutTextBox.Text, CultureInfo.CurrentCulture);
            this.model.Builder.QueryTimeout = Int32.Parse(this.queryTimeoutTextBox.Text, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Build a connection string from the fields in the UI.
        /// </summary>
        private string BuildConnectionStringFromUi()
        {
            var credentials = new AdapterCredentialsValue(this.usernameTextBox.Text, this.passwordTextBox.Text);
            if (!Int32.TryParse(this.connectionRetryCountTextBox.Text, out var cRC))
            {
                cRC = 0;
            }
            if (!Int32.TryParse(this.connectionRetryDelayTextBox.Text, out var cRD))
            {
                cRD = 0;
            }
            if (!Int32.TryParse(this.loadBalanceTimeoutTextBox.Text, out var lBT))
            {
                lBT = 0;
            }
            if (!Int32.TryParse(this.iANAAppCodePageTextBox.Text, out var iANA))
            {
                iANA = 4;
            }
            // Requests no particular database so the connection can list every database; SSL is
            // disabled and database authentication is fixed here.
            return GreenplumAdapter.BuildConnectionString(
                GreenplumAdapterFactory.InstalledDriver,
                credentials,
                this.serverNameComboBox.Text,
                string.Empty, // Empty string here means connect to empty string as database
                SslMode.Disable,
                null,
                PostgreSqlAuthenticationMethods.DatabaseAuthentication,
                fetchTSWTZasTimestampCheckBox.Checked,
                fetchTWFSasTimeCheckBox.Checked,
                connectionResetCheckBox.Checked,
                cRC,
                cRD,
                alternateServersTextBox.Text,
                loadBalancingCheckBox.Checked,
                lBT,
                iANA,
                certificateFileManager).ConnectionString;
        }

        #endregion

        /// <summary>
        /// Enable or disable controls according to whether an asynchronous task is running or not.
        /// </summary>
        private void EnableOrDisableControls()
        {
            var isRunning = this.asyncTaskManager.IsRunning;
            var serverNameIsNonEmpty = !string.IsNullOrWhiteSpace(this.serverNameComboBox.Text);
            // The Server Name combo box is always enabled unless we are connecting.
            this.serverNameComboBox.Enabled = !isRunning;
            // The Username text box is enabled
            //   - the Server Name combo box have non-empty text
            //   - the Dialog is not busy.
            this.usernameTextBox.Enabled = (!isRunning && !string.IsNullOrEmpty(this.serverNameComboBox.Text));
            // The Password text box is enabled only
            //   - if the Username text box is enabled.
            //   - If Username textbox have non-empty text
            //   - if the Dialog is not busy.
            this.passwordTextBox.Enabled = (!isRunning && this.usernameTextBox.Enabled && !string.IsNullOrEmpty(this.usernameTextBox.Text));
            // The Connect button is enabled only
            //   - if the Username text box is enabled.
            //   - if Username textbox have non-empty text
            //   - if the Dialog is not busy.
            this.connectButton.Enabled = (!isRunning && this.usernameTextBox.Enabled && !string.IsNullOrEmpty(this.usernameTextBox.Text));

            // The Databases combo box is enabled 
            //   - if the databasesUpToDate is true, i.e. if database list is already up-to-date and
            //   - if the Dialog is not busy.
            this.databasesComboBox.Enabled = (!isRunning && this.databasesUpToDate);

            // The Ok-button should be enabled only 
            //   - if the database list is up-to-date and 
            //   - if a database is selected
            this.okButton.Enabled = (!isRunning && this.databasesUpToDate && !string.IsNullOrEmpty(this.databasesComboBox.Text));
            // Help stays usable whenever no task is running.
            this.helpButton.Enabled = !isRunning;

            // The Connect button should be the default button while no database has been selected
            // and the Ok button should be the default button as soon as a database has been selected.
            this.AcceptButton = this.okButton.Enabled ? this.okButton : (IButtonControl)this.connectButton;

            // Advanced settings need a server name that is not blank or whitespace.
            this.fetchTSWTZasTimestampCheckBox.Enabled = !isRunning & serverNameIsNonEmpty;
            this.fetchTWFSasTimeCheckBox.Enabled = !isRunning & serverNameIsNonEmpty;
            this.connectionResetCheckBox.Enabled = !isRunning & serverNameIsNonEmpty;
            this.connectionRetryCountTextBox.Enabled = !isRunning & serverNameIsNonEmpty;
            this.connectionRetryDelayTextBox.Enabled = !isRunning & serverNameIsNonEmpty;
            this.alternateServersTextBox.Enabled = !isRunning & serverNameIsNonEmpty;
            this.loadBalancingCheckBox.Enabled = !isRunning & serverNameIsNonEmpty;
            // & binds tighter than &&, so this reads (not running and server set) and load
            // balancing checked; the checkbox's handler re-runs this method when it toggles.
            this.loadBalanceTimeoutTextBox.Enabled = !isRunning & serverNameIsNonEmpty && this.loadBalancingCheckBox.Checked;
            this.iANAAppCodePageTextBox.Enabled = !isRunning & serverNameIsNonEmpty;
            this.loginTimeoutTextBox.Enabled = !isRunning & serverNameIsNonEmpty;
            this.queryTimeoutTextBox.Enabled = !isRunning & serverNameIsNonEmpty;
        }
    }
}
