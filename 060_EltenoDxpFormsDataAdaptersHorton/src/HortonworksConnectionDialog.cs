/*
 * Runs a modal connection dialog: it collects the server, the authentication mode and the advanced
 * settings, probes the server on a background task to list its databases, and writes the result
 * back to the view model and the MRU preference. The public constructor fills the controls from
 * the model's builder when it already has a data source, or else from ApplyMruToUi when recent
 * servers exist. Each user edit clears databasesUpToDate, and EnableOrDisableControls recomputes
 * every control's state from the fields, so OK only becomes available after a successful Connect
 * has filled the database list. The updatingProgrammatically flag stops the change handlers from
 * reacting while code itself fills controls. OnOk validates the timeouts, calls SaveUIToModel,
 * then records and saves the MRU entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Hortonworks;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.Hortonworks.Properties;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.Hortonworks
{
    /// <summary>
    /// This dialog lets the user fill in connection settings for Hortonworks.
    /// </summary>
    internal class HortonworksConnectionDialog : Form
    {
        #region Fields

        /// <summary>
        /// View model read by the constructor and ApplyModelToUI and written by SaveUIToModel; its
        /// Builder and CredentialSettings carry every setting the dialog edits.
        /// </summary>
        private readonly HortonworksAdapterViewModel model;
        /// <summary>
        /// Supplies the recent server list and per-server stored settings, and is updated and saved
        /// in OnOk.
        /// </summary>
        private readonly MruHortonworks mruPreference;
        /// <summary>
        /// True only after a successful probe has filled databasesComboBox; cleared by
        /// OnValueChange, by server or mechanism changes and by a failed probe. It gates the
        /// database picker and the OK button.
        /// </summary>
        private bool databasesUpToDate;
        /// <summary>
        /// Raised around code-driven control updates so that the TextChanged, CheckedChanged and
        /// SelectedIndexChanged handlers don't clear fields, reapply MRU data or mark the database
        /// list stale.
        /// </summary>
        private bool updatingProgrammatically;
        private IContainer components;
        private System.Windows.Forms.Label serverNameLabel;
        private System.Windows.Forms.ComboBox serverNameComboBox;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.ComboBox databasesComboBox;
        private System.Windows.Forms.Label databaseLabel;
        private System.Windows.Forms.Button helpButton;
        private DxpHelpProvider helpProvider;
        /// <summary>
        /// Runs the connect probe; its IsRunning value is the busy flag that
        /// EnableOrDisableControls uses to lock every input.
        /// </summary>
        private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager asyncTaskManager;
        /// <summary>
        /// Bound to asyncTaskManager in InitializeComponent; it shows the busy text and the error
        /// message and details that exceptionAction sets.
        /// </summary>
        private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
        private System.Windows.Forms.TextBox usernameTextBox;
        private System.Windows.Forms.Label usernamelabel;
        private System.Windows.Forms.ComboBox mechanismComboBox;
        private System.Windows.Forms.Label authenticationLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox realmTextBox;
        private System.Windows.Forms.TextBox serviceNameTextBox;
        private System.Windows.Forms.Label serviceNameLabel;
        private System.Windows.Forms.TextBox hostFQDNTextBox;
        private System.Windows.Forms.Label hostFQDNLabel;
        private System.Windows.Forms.Label realmLabel;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage generalTabPage;
        private System.Windows.Forms.TabPage advancedTabPage;
        private System.Windows.Forms.CheckBox unicodeSqlCharacterTypesCheckBox;
        private System.Windows.Forms.CheckBox allowSelfsignedServerCertificateCheckBox;
        private System.Windows.Forms.CheckBox allowCommonNameHostNameMismatchCheckBox;
        private System.Windows.Forms.Label delegationUIDLabel;
        private System.Windows.Forms.TextBox delegationUIDTextBox;
        private System.Windows.Forms.Label connectionTimeoutLabel;
        private System.Windows.Forms.TextBox connectionTimeoutTextBox;
        private System.Windows.Forms.Label commandTimeoutLabel;
        private System.Windows.Forms.TextBox commandTimeoutTextBox;
        /// <summary>
        /// Marks the timeout boxes that fail CheckValidateInput.
        /// </summary>
        private System.Windows.Forms.ErrorProvider validateErrorProvider;
        private System.Windows.Forms.CheckBox useSaslCheckBox;
        private System.Windows.Forms.CheckBox useSslCheckBox;
        private System.Windows.Forms.Label httpPathLabel;
        private System.Windows.Forms.TextBox httpPathTextBox;

        #endregion

        #region Initialize

        /// <summary>
        /// Initializes a new instance of the <see cref="HortonworksConnectionDialog"/> class.
        /// </summary>
        public HortonworksConnectionDialog(HortonworksAdapterViewModel model)
            : this()
        {
            // The model must not be null, because it is dereferenced on the next line to reach the
            // preference service.
            this.model = model;
            PreferenceManager preferenceManager = this.model.ExecutionContext.GetService<PreferenceManager>();
            this.mruPreference = preferenceManager.GetPreference<MruHortonworks>();

            // Raised so that adding the recent servers and setting the text don't run the reset
            // path of OnServerNameComboBoxChanged.
            this.updatingProgrammatically = true;
            this.serverNameComboBox.Items.AddRange(this.mruPreference.MostRecentServers.ToArray());

            this.serverNameComboBox.Text = this.model.Builder.DataSource;

            this.updatingProgrammatically = false;
            // A non-empty data source in the model takes priority over MRU data. MRU data is
            // applied only when there is no data source and at least one recent server exists.
            // With neither, the defaults set by the private constructor stay.
            if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
            {
                this.ApplyModelToUI();
            }
            else if (this.serverNameComboBox.Items.Count > 0)
            {
                this.ApplyMruToUi();
            }
            // Runs last so the enabled state matches the values just filled in; with an empty
            // server name, Connect stays disabled.
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HortonworksConnectionDialog"/> class.
        /// </summary>
        private HortonworksConnectionDialog()
        {
            // Creates the controls and wires the handlers, so it must run before any control is
            // touched below.
            this.InitializeComponent();
            // Text the status indicator shows while the connect probe is running.
            this.asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;

            // Loads the authentication method combo box with content
            this.mechanismComboBox.Items.Add(new AuthenticationMethodComboBoxItem(HortonworksAuthenticationType.NoAuthentication));
            this.mechanismComboBox.Items.Add(new AuthenticationMethodComboBoxItem(HortonworksAuthenticationType.Kerberos));
            this.mechanismComboBox.Items.Add(new AuthenticationMethodComboBoxItem(HortonworksAuthenticationType.UserName));
            this.mechanismComboBox.Items.Add(new AuthenticationMethodComboBoxItem(HortonworksAuthenticationType.UserNamePassword));
            // The order of adding matters only for index 0 below; the SelectedAuthenticationType
            // setter finds items by value, not by position.
            this.mechanismComboBox.Items.Add(new AuthenticationMethodComboBoxItem(HortonworksAuthenticationType.AzureHdInsight));

            // Moving from no selection to index 0 (NoAuthentication) fires
            // OnMechanismComboBoxChanged with the guard down, which clears the text boxes and
            // calls EnableOrDisableControls. That works here because asyncTaskManager already
            // exists.
            this.mechanismComboBox.SelectedIndex = 0;
            // The same advanced defaults are reapplied by ClearTextBoxValue and by the MRU-miss
            // path of ApplyMruToUi.
            this.AssignDefaultValue();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the selected authentication type.
        /// </summary>
        private HortonworksAuthenticationType SelectedAuthenticationType
        {
            // Requires a selected item: with none, SelectedItem is null and the cast result can't
            // be dereferenced. The constructor guarantees a selection by setting index 0.
            get
            {
                return ((AuthenticationMethodComboBoxItem)this.mechanismComboBox.SelectedItem).Value;
            }

            set
            {
                // First throws InvalidOperationException when the value isn't one of the five
                // items added in the constructor. Assigning a different item fires
                // OnMechanismComboBoxChanged, so callers raise updatingProgrammatically first when
                // fields must survive.
                this.mechanismComboBox.SelectedItem = this.mechanismComboBox.Items.Cast<AuthenticationMethodComboBoxItem>().First(i => i.Value == value);
            }
        }

        #endregion

        #region Methods

        #region General and helper methods

        /// <summary>
        /// Populate UI controls from the model.
        /// </summary>
        private void ApplyModelToUI()
        {
            this.serverNameComboBox.Text = this.model.Builder.DataSource;

            this.updatingProgrammatically = true;
            // Guarded so the mechanism handler doesn't wipe the fields that this method is about
            // to fill.
            this.SelectedAuthenticationType = this.model.Builder.AuthenticationMode;

            // Check to see if a Kerberos connection string has been passed in.
            if (this.model.Builder.AuthenticationMode == HortonworksAuthenticationType.Kerberos)
            {
                // Kerberos drops the stored user name and password; the service name falls back to
                // "hive" when the model has none. Realm and host FQDN are read from the model.
                this.serviceNameTextBox.Text = string.IsNullOrEmpty(this.model.Builder.ServiceName) ? Localization.FormatInvariant("hive") : this.model.Builder.ServiceName;
                this.realmTextBox.Text = this.model.Builder.Realm ?? string.Empty;
                this.hostFQDNTextBox.Text = this.model.Builder.HostFqdn ?? string.Empty;
                this.usernameTextBox.Text = string.Empty;
                this.passwordTextBox.Text = string.Empty;
            }
            else
            {
                this.serverNameComboBox.Text = this.model.Builder.DataSource;
                // For the non-Kerberos modes the user id comes from the credential settings;
                // UserName mode shows no password because that mode never enables the password
                // box.
                this.usernameTextBox.Text = this.model.CredentialSettings.UserId;
                this.passwordTextBox.Text = this.model.Builder.AuthenticationMode == HortonworksAuthenticationType.UserName ? string.Empty : this.model.CredentialSettings.Password;
            }

            // Advanced settings are copied for every mode; null strings become empty text so the
            // later Trim calls in SaveUIToModel can't fail.
            this.httpPathTextBox.Text = this.model.Builder.HttpPath ?? string.Empty;
            this.useSslCheckBox.Checked = this.model.Builder.UseSsl;
            this.useSaslCheckBox.Checked = this.model.Builder.UseSasl;
            this.allowCommonNameHostNameMismatchCheckBox.Checked = this.model.Builder.AllowCommonNameHostNameMismatch;
            this.allowSelfsignedServerCertificateCheckBox.Checked = this.model.Builder.AllowSelfSignedServerCertificate;
            this.unicodeSqlCharacterTypesCheckBox.Checked = this.model.Builder.UnicodeSqlCharacterTypes;
            this.delegationUIDTextBox.Text = this.model.Builder.DelegationUId;

            // Formatted with the current culture to match int.Parse in SaveUIToModel and
            // int.TryParse in CheckValidateInput, which both read the current culture.
            this.connectionTimeoutTextBox.Text = this.model.Builder.ConnectionTimeout.ToString(CultureInfo.CurrentCulture);
            this.commandTimeoutTextBox.Text = this.model.Builder.CommandTimeout.ToString(CultureInfo.CurrentCulture);
            // Lowered only after every control is filled, so none of the assignments above counted
            // as a user edit.
            this.updatingProgrammatically = false;
        }

        /// <summary>
        /// Fill the dialog with MRU for a specific data base server.
        /// </summary>
        private void ApplyMruToUi()
        {
            // Fill the dialog with the MRU for a specific data base server.
            MruHortonworks.RecentServer mru = this.mruPreference.GetMostRecent(this.serverNameComboBox.Text.Trim());
            // The lookup key is the trimmed server text; null means nothing is stored for that
            // server, and the else branch resets the form.
            if (mru != null)
            {
                // Gets the authentication mode
                if (Enum.TryParse(mru.AuthenticationMode, out HortonworksAuthenticationType authenticationMode))
                {
                    // The mode is stored as the enum name that OnOk writes with ToString. If it
                    // fails to parse, the current mechanism stays selected, but the stored
                    // settings below are still applied.
                    this.SelectedAuthenticationType = authenticationMode;

                    // Check to see if a Kerberos connection has been stored.
                    if (authenticationMode == HortonworksAuthenticationType.Kerberos)
                    {
                        this.serviceNameTextBox.Text = Localization.FormatInvariant("hive");
                        this.usernameTextBox.Text = string.Empty;
                        this.passwordTextBox.Text = string.Empty;

                        // A stored Kerberos entry blanks the credentials and takes realm, host
                        // FQDN and service name from the entry, using empty text when a value is
                        // absent.
                        this.realmTextBox.Text = mru.Realm ?? string.Empty;
                        this.hostFQDNTextBox.Text = mru.HostFqdn ?? string.Empty;
                        this.serviceNameTextBox.Text = mru.ServiceName ?? string.Empty;
                    }
                }

                // These apply for any stored entry whatever its mode. Timeouts are not part of the
                // MRU entry, so their boxes keep their current values.
                this.httpPathTextBox.Text = mru.HttpPath ?? string.Empty;
                this.useSslCheckBox.Checked = mru.UseSsl;
                this.useSaslCheckBox.Checked = mru.UseSasl;
                this.delegationUIDTextBox.Text = mru.DelegationUId ?? string.Empty;
                this.unicodeSqlCharacterTypesCheckBox.Checked = mru.UnicodeSqlCharType;
                this.allowSelfsignedServerCertificateCheckBox.Checked = mru.AllowSelfSignedCert;
                this.allowCommonNameHostNameMismatchCheckBox.Checked = mru.AllowHostnameMismatch;
            }
            else
            {
                // Reset the dialog to its default values.
                this.mechanismComboBox.SelectedIndex = 0;
                // No stored entry: the mechanism returns to NoAuthentication, the credentials are
                // blanked, the server selection is cleared and the advanced defaults are restored.
                this.usernameTextBox.Text = string.Empty;
                this.passwordTextBox.Text = string.Empty;
                this.serverNameComboBox.SelectedIndex = -1;
                this.AssignDefaultValue();
            }
        }

        /// <summary>
        /// Assign the default values to the advanced settings of the dialog.
        /// </summary>
        private void AssignDefaultValue()
        {
            // Resets only the advanced options, the timeouts and the SSL/SASL checkboxes; server,
            // mechanism, credentials and HTTP path are left alone.
            this.unicodeSqlCharacterTypesCheckBox.Checked = false;
            this.allowSelfsignedServerCertificateCheckBox.Checked = false;
            this.allowCommonNameHostNameMismatchCheckBox.Checked = false;

            this.delegationUIDTextBox.Text = string.Empty;

            // Both defaults are positive, so they pass CheckValidateInput as they stand.
            this.connectionTimeoutTextBox.Text = 120.ToString(CultureInfo.CurrentCulture);
            this.commandTimeoutTextBox.Text = 1800.ToString(CultureInfo.CurrentCulture);

            this.useSslCheckBox.Checked = false;
            this.useSaslCheckBox.Checked = false;
        }

        /// <summary>
        /// Enable or disable the various controls depending on the state of the dialog.
        /// </summary>
        private void EnableOrDisableControls()
        {
            // While a probe runs, every editable control is disabled so inputs can't change under
            // it; the Cancel button is not touched and stays usable to abort.
            bool isBusy = this.asyncTaskManager.IsRunning;

            bool isServerNameFilled = !string.IsNullOrWhiteSpace(this.serverNameComboBox.Text);

            this.serverNameComboBox.Enabled = !isBusy;
            this.mechanismComboBox.Enabled = !isBusy;

            // Relies on the mechanism combo always having a selection, which the constructor
            // establishes.
            HortonworksAuthenticationType authenticationType = this.SelectedAuthenticationType;
            bool isAnonymous = authenticationType == HortonworksAuthenticationType.NoAuthentication;
            bool isKerberos = authenticationType == HortonworksAuthenticationType.Kerberos;
            bool isUsernameOnly = authenticationType == HortonworksAuthenticationType.UserName;
            bool isUsernameAndPassword = authenticationType == HortonworksAuthenticationType.UserNamePassword;
            bool isToken = authenticationType == HortonworksAuthenticationType.AzureHdInsight;

            // The Kerberos fields are enabled only for Kerberos. The user name is shared by
            // UserName, UserNamePassword and AzureHdInsight, and the password only by the last
            // two.
            this.realmTextBox.Enabled = !isBusy && isKerberos;
            this.hostFQDNTextBox.Enabled = !isBusy && isKerberos;
            this.serviceNameTextBox.Enabled = !isBusy && isKerberos;
            this.usernameTextBox.Enabled = !isBusy && ((isUsernameOnly || isUsernameAndPassword || isToken));
            this.passwordTextBox.Enabled = !isBusy && (isUsernameAndPassword || isToken);
            this.useSslCheckBox.Enabled = !isBusy && isToken;

            // Connect requires server text with at least one non-empty part around ':' (for
            // example, "host:10000" gives two parts, while ":" gives none). It also requires the
            // fields of the chosen mode: nothing for anonymous, a user for UserName, realm, FQDN
            // and service for Kerberos, and user and password otherwise. Whitespace-only text
            // counts as filled here.
            this.connectButton.Enabled = !isBusy
                                         && !string.IsNullOrEmpty(this.serverNameComboBox.Text)
                                         && this.serverNameComboBox.Text.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries).Length > 0
                                         && (isAnonymous ||
                                             (isUsernameOnly && !string.IsNullOrEmpty(this.usernameTextBox.Text)) ||
                                             (isKerberos && !string.IsNullOrEmpty(this.realmTextBox.Text) && !string.IsNullOrEmpty(this.hostFQDNTextBox.Text) && !string.IsNullOrEmpty(this.serviceNameTextBox.Text)) ||
                                             ((isUsernameAndPassword || isToken) && !string.IsNullOrEmpty(this.usernameTextBox.Text) && !string.IsNullOrEmpty(this.passwordTextBox.Text)));

            // The picker and OK both depend on databasesUpToDate; OK also needs a chosen database
            // name.
            this.databasesComboBox.Enabled = !isBusy && this.databasesUpToDate;
            this.okButton.Enabled = !isBusy && this.databasesUpToDate && !string.IsNullOrEmpty(this.databasesComboBox.Text);

            this.helpButton.Enabled = !isBusy;
            // Enter presses OK once a database list is ready, and Connect before that.
            this.AcceptButton = this.okButton.Enabled ? this.okButton : this.connectButton;

            // Enable advanced tab's controls.
            this.allowCommonNameHostNameMismatchCheckBox.Enabled = !isBusy && isServerNameFilled && !isUsernameOnly;
            // The advanced controls need a server name that is not blank or whitespace-only; the
            // certificate options stay off in UserName mode.
            this.allowSelfsignedServerCertificateCheckBox.Enabled = !isBusy && isServerNameFilled && !isUsernameOnly;
            this.unicodeSqlCharacterTypesCheckBox.Enabled = !isBusy && isServerNameFilled;
            this.delegationUIDTextBox.Enabled = !isBusy && isServerNameFilled;
            this.connectionTimeoutTextBox.Enabled = !isBusy && isServerNameFilled;
            this.commandTimeoutTextBox.Enabled = !isBusy && isServerNameFilled;
            this.httpPathTextBox.Enabled = !isBusy && isServerNameFilled;
            // Sets the final SSL/SASL state for each mode and forces Checked where an option
            // doesn't apply. When a forced value actually changes, CheckedChanged runs
            // OnValueChange (unless guarded), which marks the databases stale and re-enters this
            // method once; that second pass changes nothing.
            switch (authenticationType)
            {
                case HortonworksAuthenticationType.NoAuthentication:
                    {
                        this.useSslCheckBox.Enabled = !isBusy && isServerNameFilled;
                        this.useSaslCheckBox.Enabled = false;
                        this.useSaslCheckBox.Checked = false;
                        break;
                    }

                case HortonworksAuthenticationType.UserName:
                    {
                        this.useSslCheckBox.Enabled = false;
                        this.useSslCheckBox.Checked = false;
                        this.useSaslCheckBox.Enabled = !isBusy && isServerNameFilled;
                        break;
                    }

                // Kerberos and UserNamePassword leave both options to the user.
                case HortonworksAuthenticationType.UserNamePassword:
                case HortonworksAuthenticationType.Kerberos:
                    {
                        this.useSslCheckBox.Enabled = !isBusy && isServerNameFilled;
                        this.useSaslCheckBox.Enabled = !isBusy && isServerNameFilled;
                        break;
                    }

                case HortonworksAuthenticationType.AzureHdInsight:
                    {
                        this.useSslCheckBox.Enabled = false;
                        this.useSslCheckBox.Checked = true;
                        this.useSaslCheckBox.Enabled = false;
                        this.useSaslCheckBox.Checked = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Combine input authentication UI control value to build a connection string.
        /// </summary>
        private string BuildConnectionStringFromUi()
        {
            // Build the connection string from the input authetication UI control
            AdapterCredentialsValue adapterCredentialsValue = null;
            // A credentials object is built only for the three user-based modes; NoAuthentication
            // and Kerberos pass null.
            HortonworksAuthenticationType authenticationMethod = this.SelectedAuthenticationType;
            if (authenticationMethod == HortonworksAuthenticationType.UserName || authenticationMethod == HortonworksAuthenticationType.UserNamePassword || authenticationMethod == HortonworksAuthenticationType.AzureHdInsight)
            {
                // The user name is trimmed, but the password is passed exactly as typed.
                adapterCredentialsValue = new AdapterCredentialsValue(this.usernameTextBox.Text.Trim(), this.passwordTextBox.Text);
            }

            // Every text field is trimmed before use; the timeout boxes are not part of this call.
            return HortonworksAdapter.BuildConnectionString(
                        adapterCredentialsValue,
                        this.serverNameComboBox.Text.Trim(),
                        string.Empty,
                        authenticationMethod,
                        this.useSslCheckBox.Checked,
                        this.useSaslCheckBox.Checked,
                        this.realmTextBox.Text.Trim(),
                        this.hostFQDNTextBox.Text.Trim(),
                        this.serviceNameTextBox.Text.Trim(),
                        this.httpPathTextBox.Text.Trim(),
                        this.unicodeSqlCharacterTypesCheckBox.Checked,
                        this.allowSelfsignedServerCertificateCheckBox.Checked,
                        this.allowCommonNameHostNameMismatchCheckBox.Checked,
                        this.delegationUIDTextBox.Text.Trim());
        }

        /// <summary>
        /// Spawn a thread to probe the server and refresh the database list.
        /// </summary>
        private void ConnectAndRefreshDatabaseList()
        {
            // Building a connection string from the settings in the dialog.
            string connectionString = this.BuildConnectionStringFromUi();

            // Fetchs the list of available database.
            List<string> databases = null;

            // Get default database from the mru preference.
            string defaultDatabase = this.mruPreference.GetMostRecentSettingOnServer(this.serverNameComboBox.Text, "Database");

            // Create three different anonymous methods to start the thread, ensure exception + clean up on thread end and handle completed/success.
            System.Action startAction = () =>
            {
                // The start action handed to asyncTaskManager. It reads only the locals captured
                // above, not controls, and the two UI lambdas read the databases list and
                // defaultDatabase after it ends.
                DataAdapterMethodError errors = HortonworksAdapterConnection.ConnectAndGetDatabaseNames(connectionString, out databases);
                if (errors != null)
                {
                    // Wrapping the error lets exceptionAction recognise it and show the error's
                    // own short message and details instead of generic exception text.
                    throw new DataAdapterMethodException(errors);
                }

                // If it exists, select previously stored database
                if (!databases.Contains(defaultDatabase))
                {
                    // For example, a stored default "sales" missing from ["default", "web"]
                    // becomes "default". An empty list gives null, so nothing is selected and OK
                    // stays disabled.
                    defaultDatabase = databases.FirstOrDefault();
                }
            };

            System.Action completedAction = () =>
            {
                // Setting SelectedItem fires OnDatabaseChanged while databasesUpToDate is still
                // false; the flag is set afterwards and EnableOrDisableControls runs again, which
                // enables the picker and OK.
                this.databasesComboBox.Items.Clear();
                this.databasesComboBox.Items.AddRange(databases.ToArray());
                this.databasesComboBox.SelectedItem = defaultDatabase;

                this.databasesUpToDate = true;
                this.EnableOrDisableControls();
                this.databasesComboBox.Select();
                this.databasesComboBox.Focus();
            };

            Action<Exception> exceptionAction = exception =>
            {
                // The adapter's own error takes priority, then any other exception's message. A
                // null argument clears the earlier error text.
                var dataAdapterMethodException = exception as DataAdapterMethodException;
                if (dataAdapterMethodException != null)
                {
                    this.asynchronousTaskStatusIndicator.DisplayErrorMessage = dataAdapterMethodException.Error.GetShortDisplayMessage();
                    this.asynchronousTaskStatusIndicator.ErrorDetails = dataAdapterMethodException.Error.GetErrorDetails();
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

                // Every failure path empties the list and marks it stale, so OK stays disabled
                // until a later Connect succeeds.
                this.databasesUpToDate = false;
                this.databasesComboBox.Items.Clear();
                this.EnableOrDisableControls();
            };

            // Start thread
            if (!this.asyncTaskManager.Start(startAction, completedAction, exceptionAction))
            {
                // Control state is recomputed here when Start reports false.
                this.EnableOrDisableControls();
            }
        }

        /// <summary>
        /// Save the user settings from the dialog to the model.
        /// </summary>
        private void SaveUIToModel()
        {
            // The server text is stored as typed, without trimming, unlike the trimmed value used
            // in the connection string.
            this.model.Builder.AuthenticationMode = this.SelectedAuthenticationType;
            this.model.Builder.DataSource = this.serverNameComboBox.Text;
            switch (this.model.Builder.AuthenticationMode)
            {
                case HortonworksAuthenticationType.NoAuthentication:
                    {
                        // NoAuthentication drops all credentials from the model.
                        this.model.CredentialSettings.UseDatabaseCredentials = false;
                        this.model.CredentialSettings.UserId = null;
                        this.model.CredentialSettings.Password = null;
                        break;
                    }

                case HortonworksAuthenticationType.Kerberos:
                    {
                        // Kerberos writes its three fields and leaves the credential settings as
                        // they were.
                        this.model.Builder.Realm = this.realmTextBox.Text.Trim();
                        this.model.Builder.HostFqdn = this.hostFQDNTextBox.Text.Trim();
                        this.model.Builder.ServiceName = this.serviceNameTextBox.Text.Trim();
                        break;
                    }

                case HortonworksAuthenticationType.UserName:
                    {
                        this.model.CredentialSettings.UseDatabaseCredentials = true;
                        this.model.CredentialSettings.UserId = this.usernameTextBox.Text.Trim();
                        // UserName stores the user with an empty password.
                        this.model.CredentialSettings.Password = string.Empty;
                        break;
                    }

                case HortonworksAuthenticationType.UserNamePassword:
                    {
                        this.model.CredentialSettings.UseDatabaseCredentials = true;
                        this.model.CredentialSettings.UserId = this.usernameTextBox.Text.Trim();
                        // UserNamePassword and AzureHdInsight store both the trimmed user and the
                        // trimmed password.
                        this.model.CredentialSettings.Password = this.passwordTextBox.Text.Trim();
                        break;
                    }

                case HortonworksAuthenticationType.AzureHdInsight:
                    {
                        this.model.CredentialSettings.UseDatabaseCredentials = true;
                        this.model.CredentialSettings.UserId = this.usernameTextBox.Text.Trim();
                        this.model.CredentialSettings.Password = this.passwordTextBox.Text.Trim();
                        break;
                    }
            }

            // The database comes from the picker text, which is non-empty whenever OK is enabled.
            this.model.Builder.Database = this.databasesComboBox.Text;
            this.model.Builder.HttpPath = this.httpPathTextBox.Text.Trim();
            this.model.Builder.UseSsl = this.useSslCheckBox.Checked;
            this.model.Builder.UseSasl = this.useSaslCheckBox.Checked;
            this.model.Builder.UnicodeSqlCharacterTypes = this.unicodeSqlCharacterTypesCheckBox.Checked;
            this.model.Builder.AllowSelfSignedServerCertificate = this.allowSelfsignedServerCertificateCheckBox.Checked;
            this.model.Builder.AllowCommonNameHostNameMismatch = this.allowCommonNameHostNameMismatchCheckBox.Checked;
            this.model.Builder.DelegationUId = this.delegationUIDTextBox.Text.Trim();

            // int.Parse throws on invalid text, so CheckValidateInput must pass first, as OnOk
            // ensures.
            this.model.Builder.ConnectionTimeout = int.Parse(this.connectionTimeoutTextBox.Text.Trim(), CultureInfo.CurrentCulture);
            this.model.Builder.CommandTimeout = int.Parse(this.commandTimeoutTextBox.Text.Trim(), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Checks only the two timeout boxes: each must parse as an int in the current culture and
        /// be greater than zero, so "0" or "abc" marks the box. Both are checked so both marks can
        /// show at once, and the result is false if either fails. Earlier marks are cleared first.
        /// </summary>
        private bool CheckValidateInput()
        {
            this.validateErrorProvider.Clear();

            bool valid = true;
            if (!int.TryParse(this.connectionTimeoutTextBox.Text, out int timeout) || (timeout <= 0))
            {
                this.SetErrorProvider(this.connectionTimeoutTextBox);
                valid = false;
            }

            if (!int.TryParse(this.commandTimeoutTextBox.Text, out timeout) || (timeout <= 0))
            {
                this.SetErrorProvider(this.commandTimeoutTextBox);
                valid = false;
            }

            return valid;
        }

        private void SetErrorProvider(Control control)
        {
            // Switches to the second tab page, the advanced tab where both timeout boxes live,
            // before focusing the box. When both boxes fail, focus ends on the command timeout
            // box.
            this.tabControl.SelectedIndex = 1;
            control.Focus();
            this.validateErrorProvider.SetIconPadding(control, -17);
            this.validateErrorProvider.SetError(control, Resources.ValidateInputMsg);
        }

        #endregion
        #region Event handlers

        /// <summary>
        /// Check for when dialog is shown.
        /// </summary>
        private void HortonworksConnectionDialogLoad(object sender, EventArgs e)
        {
            // Connects automatically on show only when the model names a server and, if database
            // credentials are in use, has a user id; otherwise the user must press Connect.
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

        /// <summary>
        /// Sets UI controls.
        /// </summary>
        private void OnServerNameComboBoxChanged(object sender, EventArgs e)
        {
            // Runs on every text change. While guarded, or when the text doesn't match a list
            // selection, only the control state is refreshed.
            if (this.updatingProgrammatically || (this.serverNameComboBox.SelectedIndex == -1))
            {
                this.EnableOrDisableControls();
                return;
            }

            // A listed server was chosen: the fields and advanced settings are cleared, and the
            // stored mode for that server is applied, with "hive" prefilled as the Kerberos
            // service name.
            this.updatingProgrammatically = true;
            this.ClearTextBoxValue();

            HortonworksAuthenticationType authenticationMode = this.mruPreference.GetAuthenticationModeOnServer(this.serverNameComboBox.Text);
            if (authenticationMode == HortonworksAuthenticationType.Kerberos)
            {
                this.serviceNameTextBox.Text = Localization.FormatInvariant("hive");
            }

            // The guard is still up, so this assignment doesn't trigger a second clearing in
            // OnMechanismComboBoxChanged.
            this.SelectedAuthenticationType = authenticationMode;

            this.databasesComboBox.Items.Clear();
            this.databasesUpToDate = false;
            this.updatingProgrammatically = false;
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Update the mechanism and authentication related controls.
        /// </summary>
        private void OnMechanismComboBoxChanged(object sender, EventArgs e)
        {
            // Ignored during code-driven changes. A user change of mode clears every text field
            // and the advanced settings, discarding typed credentials.
            if (this.updatingProgrammatically)
            {
                return;
            }

            this.ClearTextBoxValue();

            if (this.SelectedAuthenticationType == HortonworksAuthenticationType.Kerberos)
            {
                this.serviceNameTextBox.Text = Localization.FormatInvariant("hive");
            }

            // Any databases listed belong to the previous mode, so OK is disabled until a new
            // Connect.
            this.databasesUpToDate = false;
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Event handler for when the button Connect is clicked.
        /// </summary>
        private void OnConnectClicked(object sender, EventArgs e)
        {
            // Timeouts are validated before probing even though the connection string doesn't
            // carry them.
            if (!this.CheckValidateInput())
            {
                this.DialogResult = DialogResult.None;
                return;
            }

            this.ConnectAndRefreshDatabaseList();
        }

        /// <summary>
        /// Updates dialog when database is changed.
        /// </summary>
        private void OnDatabaseChanged(object sender, EventArgs e)
        {
            // Skipped while code fills the list; otherwise it rechecks whether OK can be enabled
            // for the chosen name.
            if (this.updatingProgrammatically)
            {
                return;
            }

            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Updates dialog when value is changed.
        /// </summary>
        private void OnValueChange(object sender, EventArgs e)
        {
            // Wired to the TextChanged or CheckedChanged events of the credential, Kerberos,
            // SSL/SASL, certificate, Unicode, delegation and timeout controls. Any user edit there
            // invalidates the fetched list, so a new Connect is needed before OK.
            if (this.updatingProgrammatically)
            {
                return;
            }

            this.databasesUpToDate = false;
            this.databasesComboBox.Items.Clear();
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Saves the settings to the model and the MRU preferences.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {
            // okButton carries DialogResult.OK, so the form closes after this handler unless it
            // sets None, which it does when the timeouts are invalid.
            if (!this.CheckValidateInput())
            {
                this.DialogResult = DialogResult.None;
                return;
            }

            // The model is saved first so the MRU entry is built from the stored builder values,
            // including the mode name that ApplyMruToUi later parses.
            this.SaveUIToModel();
            this.mruPreference.AddUsed(
                this.model.Builder.DataSource,
                this.model.Builder.AuthenticationMode.ToString(),
                this.model.Builder.Realm,
                this.model.Builder.HostFqdn,
                this.model.Builder.ServiceName,
                this.model.Builder.UseSsl,
                this.model.Builder.UseSasl,
                this.model.Builder.UnicodeSqlCharacterTypes,
                this.model.Builder.AllowSelfSignedServerCertificate,
                this.model.Builder.AllowCommonNameHostNameMismatch,
                this.model.Builder.HttpPath,
                this.model.Builder.DelegationUId,
                this.model.Builder.Database);

            // Persists the updated preference.
            this.mruPreference.Save();
        }

        /// <summary>
        /// Cancel the dialog.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            // While a probe runs, Cancel (or Escape, through CancelButton) aborts the task instead
            // of closing: the button's Cancel result is replaced with None.
            if (this.asyncTaskManager.IsRunning)
            {
                // Do not close the dialog if an asynchronous operation is running.
                this.DialogResult = DialogResult.None;

                // Cancel the Asynchronous operation
                this.asyncTaskManager.Cancel();
            }
        }

        /// <summary>
        /// Help button event handler.
        /// </summary>
        private void OnHelp(object sender, EventArgs e)
        {
            // Opens help using the namespace, navigator and keyword that InitializeComponent set
            // for the form.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// Clear all textboxes.
        /// </summary>
        private void ClearTextBoxValue()
        {
            // Besides the text boxes, this also empties the database list and restores the
            // advanced defaults; server name, mechanism and databasesUpToDate are not touched.
            this.realmTextBox.Text = string.Empty;
            this.hostFQDNTextBox.Text = string.Empty;
            this.serviceNameTextBox.Text = string.Empty;
            this.usernameTextBox.Text = string.Empty;
            this.passwordTextBox.Text = string.Empty;
            this.httpPathTextBox.Text = string.Empty;

            this.databasesComboBox.Items.Clear();

            this.AssignDefaultValue();
        }

        #endregion

        /// <summary>
        /// Event handler for when the ComboBox's selectedIndex changed.
        /// </summary>
        private void OnServerNameComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking a listed server loads its MRU entry under the guard, so the resulting text
            // and checkbox changes don't wipe fields or count as user edits.
            this.updatingProgrammatically = true;
            this.ApplyMruToUi();
            this.updatingProgrammatically = false;
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Release any resources used by the windows form.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> if resources should be released.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the task manager, status indicator and error provider that were
            // created with it in InitializeComponent.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HortonworksConnectionDialog));
            this.serverNameLabel = new System.Windows.Forms.Label();
            this.serverNameComboBox = new System.Windows.Forms.ComboBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.databasesComboBox = new System.Windows.Forms.ComboBox();
            this.databaseLabel = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new DxpHelpProvider();
            this.httpPathLabel = new System.Windows.Forms.Label();
            this.httpPathTextBox = new System.Windows.Forms.TextBox();
            this.mechanismComboBox = new System.Windows.Forms.ComboBox();
            this.authenticationLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.realmTextBox = new System.Windows.Forms.TextBox();
            this.serviceNameTextBox = new System.Windows.Forms.TextBox();
            this.serviceNameLabel = new System.Windows.Forms.Label();
            this.hostFQDNTextBox = new System.Windows.Forms.TextBox();
            this.hostFQDNLabel = new System.Windows.Forms.Label();
            this.realmLabel = new System.Windows.Forms.Label();
            this.unicodeSqlCharacterTypesCheckBox = new System.Windows.Forms.CheckBox();
            this.allowSelfsignedServerCertificateCheckBox = new System.Windows.Forms.CheckBox();
            this.allowCommonNameHostNameMismatchCheckBox = new System.Windows.Forms.CheckBox();
            this.delegationUIDTextBox = new System.Windows.Forms.TextBox();
            this.connectionTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.commandTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.useSslCheckBox = new System.Windows.Forms.CheckBox();
            this.useSaslCheckBox = new System.Windows.Forms.CheckBox();
            this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
            this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.usernamelabel = new System.Windows.Forms.Label();
            this.delegationUIDLabel = new System.Windows.Forms.Label();
            this.connectionTimeoutLabel = new System.Windows.Forms.Label();
            this.commandTimeoutLabel = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.advancedTabPage = new System.Windows.Forms.TabPage();
            this.validateErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.tabControl.SuspendLayout();
            this.generalTabPage.SuspendLayout();
            this.advancedTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.validateErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // serverNameLabel
            // 
            resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
            this.serverNameLabel.Name = "serverNameLabel";
            // 
            // serverNameComboBox
            // 
            this.serverNameComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
            this.serverNameComboBox.Name = "serverNameComboBox";
            this.serverNameComboBox.SelectedIndexChanged += new System.EventHandler(this.OnServerNameComboBoxSelectedIndexChanged);
            this.serverNameComboBox.TextChanged += new System.EventHandler(this.OnServerNameComboBoxChanged);
            // 
            // connectButton
            // 
            resources.ApplyResources(this.connectButton, "connectButton");
            this.connectButton.Name = "connectButton";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.OnConnectClicked);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.OnCancel);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OnOk);
            // 
            // databasesComboBox
            // 
            this.databasesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.databasesComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.databasesComboBox, "databasesComboBox");
            this.databasesComboBox.Name = "databasesComboBox";
            this.databasesComboBox.SelectedIndexChanged += new System.EventHandler(this.OnDatabaseChanged);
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
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // httpPathLabel
            // 
            resources.ApplyResources(this.httpPathLabel, "httpPathLabel");
            this.httpPathLabel.Name = "httpPathLabel";
            this.helpProvider.SetShowHelp(this.httpPathLabel, ((bool)(resources.GetObject("httpPathLabel.ShowHelp"))));
            // 
            // httpPathTextBox
            // 
            resources.ApplyResources(this.httpPathTextBox, "httpPathTextBox");
            this.httpPathTextBox.Name = "httpPathTextBox";
            this.helpProvider.SetShowHelp(this.httpPathTextBox, ((bool)(resources.GetObject("httpPathTextBox.ShowHelp"))));
            // 
            // mechanismComboBox
            // 
            this.mechanismComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mechanismComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.mechanismComboBox, "mechanismComboBox");
            this.mechanismComboBox.Name = "mechanismComboBox";
            this.mechanismComboBox.SelectedIndexChanged += new System.EventHandler(this.OnMechanismComboBoxChanged);
            // 
            // authenticationLabel
            // 
            resources.ApplyResources(this.authenticationLabel, "authenticationLabel");
            this.authenticationLabel.Name = "authenticationLabel";
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.passwordTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // realmTextBox
            // 
            resources.ApplyResources(this.realmTextBox, "realmTextBox");
            this.realmTextBox.Name = "realmTextBox";
            this.realmTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
            // 
            // serviceNameTextBox
            // 
            resources.ApplyResources(this.serviceNameTextBox, "serviceNameTextBox");
            this.serviceNameTextBox.Name = "serviceNameTextBox";
            this.serviceNameTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
            // 
            // serviceNameLabel
            // 
            resources.ApplyResources(this.serviceNameLabel, "serviceNameLabel");
            this.serviceNameLabel.Name = "serviceNameLabel";
            // 
            // hostFQDNTextBox
            // 
            resources.ApplyResources(this.hostFQDNTextBox, "hostFQDNTextBox");
            this.hostFQDNTextBox.Name = "hostFQDNTextBox";
            this.hostFQDNTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
            // 
            // hostFQDNLabel
            // 
            resources.ApplyResources(this.hostFQDNLabel, "hostFQDNLabel");
            this.hostFQDNLabel.Name = "hostFQDNLabel";
            // 
            // realmLabel
            // 
            resources.ApplyResources(this.realmLabel, "realmLabel");
            this.realmLabel.Name = "realmLabel";
            // 
            // unicodeSqlCharacterTypesCheckBox
            // 
            resources.ApplyResources(this.unicodeSqlCharacterTypesCheckBox, "unicodeSqlCharacterTypesCheckBox");
            this.unicodeSqlCharacterTypesCheckBox.Name = "unicodeSqlCharacterTypesCheckBox";
            this.unicodeSqlCharacterTypesCheckBox.CheckedChanged += new System.EventHandler(this.OnValueChange);
            // 
            // allowSelfsignedServerCertificateCheckBox
            // 
            resources.ApplyResources(this.allowSelfsignedServerCertificateCheckBox, "allowSelfsignedServerCertificateCheckBox");
            this.allowSelfsignedServerCertificateCheckBox.Name = "allowSelfsignedServerCertificateCheckBox";
            this.allowSelfsignedServerCertificateCheckBox.CheckedChanged += new System.EventHandler(this.OnValueChange);
            // 
            // allowCommonNameHostNameMismatchCheckBox
            // 
            resources.ApplyResources(this.allowCommonNameHostNameMismatchCheckBox, "allowCommonNameHostNameMismatchCheckBox");
            this.allowCommonNameHostNameMismatchCheckBox.Name = "allowCommonNameHostNameMismatchCheckBox";
            this.allowCommonNameHostNameMismatchCheckBox.CheckedChanged += new System.EventHandler(this.OnValueChange);
            // 
            // delegationUIDTextBox
            // 
            resources.ApplyResources(this.delegationUIDTextBox, "delegationUIDTextBox");
            this.delegationUIDTextBox.Name = "delegationUIDTextBox";
            this.delegationUIDTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
            // 
            // connectionTimeoutTextBox
            // 
            resources.ApplyResources(this.connectionTimeoutTextBox, "connectionTimeoutTextBox");
            this.connectionTimeoutTextBox.Name = "connectionTimeoutTextBox";
            this.connectionTimeoutTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
            // 
            // commandTimeoutTextBox
            // 
            resources.ApplyResources(this.commandTimeoutTextBox, "commandTimeoutTextBox");
            this.commandTimeoutTextBox.Name = "commandTimeoutTextBox";
            this.commandTimeoutTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
            // 
            // useSslCheckBox
            // 
            resources.ApplyResources(this.useSslCheckBox, "useSslCheckBox");
            this.useSslCheckBox.Name = "useSslCheckBox";
            this.useSslCheckBox.CheckedChanged += new System.EventHandler(this.OnValueChange);
            // 
            // useSaslCheckBox
            // 
            resources.ApplyResources(this.useSaslCheckBox, "useSaslCheckBox");
            this.useSaslCheckBox.Name = "useSaslCheckBox";
            this.useSaslCheckBox.CheckedChanged += new System.EventHandler(this.OnValueChange);
            // 
            // asynchronousTaskStatusIndicator
            // 
            this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
            this.asynchronousTaskStatusIndicator.ErrorDetails = null;
            resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
            this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
            // 
            // usernameTextBox
            // 
            resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
            // 
            // usernamelabel
            // 
            resources.ApplyResources(this.usernamelabel, "usernamelabel");
            this.usernamelabel.Name = "usernamelabel";
            // 
            // delegationUIDLabel
            // 
            resources.ApplyResources(this.delegationUIDLabel, "delegationUIDLabel");
            this.delegationUIDLabel.Name = "delegationUIDLabel";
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
            this.generalTabPage.Controls.Add(this.serverNameLabel);
            this.generalTabPage.Controls.Add(this.serverNameComboBox);
            this.generalTabPage.Controls.Add(this.authenticationLabel);
            this.generalTabPage.Controls.Add(this.mechanismComboBox);
            this.generalTabPage.Controls.Add(this.realmLabel);
            this.generalTabPage.Controls.Add(this.realmTextBox);
            this.generalTabPage.Controls.Add(this.hostFQDNLabel);
            this.generalTabPage.Controls.Add(this.hostFQDNTextBox);
            this.generalTabPage.Controls.Add(this.serviceNameLabel);
            this.generalTabPage.Controls.Add(this.serviceNameTextBox);
            this.generalTabPage.Controls.Add(this.usernamelabel);
            this.generalTabPage.Controls.Add(this.usernameTextBox);
            this.generalTabPage.Controls.Add(this.passwordLabel);
            this.generalTabPage.Controls.Add(this.passwordTextBox);
            this.generalTabPage.Controls.Add(this.useSaslCheckBox);
            this.generalTabPage.Controls.Add(this.useSslCheckBox);
            this.generalTabPage.Controls.Add(this.connectButton);
            this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
            this.generalTabPage.Controls.Add(this.databaseLabel);
            this.generalTabPage.Controls.Add(this.databasesComboBox);
            resources.ApplyResources(this.generalTabPage, "generalTabPage");
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.UseVisualStyleBackColor = true;
            // 
            // advancedTabPage
            // 
            this.advancedTabPage.Controls.Add(this.httpPathLabel);
            this.advancedTabPage.Controls.Add(this.httpPathTextBox);
            this.advancedTabPage.Controls.Add(this.unicodeSqlCharacterTypesCheckBox);
            this.advancedTabPage.Controls.Add(this.allowSelfsignedServerCertificateCheckBox);
            this.advancedTabPage.Controls.Add(this.allowCommonNameHostNameMismatchCheckBox);
            this.advancedTabPage.Controls.Add(this.delegationUIDLabel);
            this.advancedTabPage.Controls.Add(this.delegationUIDTextBox);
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
            this.validateErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.validateErrorProvider.ContainerControl = this;
            // 
            // HortonworksConnectionDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HortonworksConnectionDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.HortonworksConnectionDialogLoad);
            this.tabControl.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            this.generalTabPage.PerformLayout();
            this.advancedTabPage.ResumeLayout(false);
            this.advancedTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.validateErrorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Combo box item for the <see cref="HortonworksAuthenticationType"/>.
        /// </summary>
        private class AuthenticationMethodComboBoxItem
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AuthenticationMethodComboBoxItem"/> class.
            /// </summary>
            /// <param name="value">The <see cref="HortonworksAuthenticationType"/> to keep at this item instance.</param>
            public AuthenticationMethodComboBoxItem(HortonworksAuthenticationType value)
            {
                // Fixed at construction; SelectedAuthenticationType maps a selected item back to
                // its mode by this value.
                this.Value = value;
            }

            /// <summary>
            /// Gets the selected <see cref="HortonworksAuthenticationType"/>.
            /// </summary>
            public HortonworksAuthenticationType Value { get; private set; }

            /// <summary>
            /// Returns the Hortonworks authentication mode in a localization string.
            /// </summary>
            /// <returns>The Hortonworks authentication mode in a localization string.</returns>
            public override string ToString()
            {
                // The combo box shows each item's ToString result, so the list displays localized
                // mode names while the item keeps the enum value.
                return this.Value.ToLocalizedString();
            }
        }

        #endregion
    }
}
