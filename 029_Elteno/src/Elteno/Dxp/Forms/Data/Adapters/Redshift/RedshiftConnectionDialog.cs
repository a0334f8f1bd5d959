/*
 * Implements a Windows Forms dialog that edits a Redshift connection held in a PostgreSqlBase view
 * model and tests it before accepting. The constructor fills the fields from the model when it
 * already has a data source, otherwise from the most-recently-used preference, otherwise from
 * fixed defaults. Two ConnectionSettingsControl grids, one for authentication settings with
 * checkboxes and one for additional settings without, are wired so that each checks the other for
 * a name and hands removed names to the other. Changing the authentication method recomputes the
 * allowed, forbidden and required setting names, the default SSL mode and which credential boxes
 * are enabled. Connect validates the timeouts, builds a connection string and opens it on the
 * async task manager. Only on success does it write the UI back to the model and record the
 * server, database and SSL mode in the preference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Redshift;
using Elteno.Dxp.Data.Adapters.Redshift.Authentication;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls;
using Elteno.Dxp.Framework.Preferences;
using StringComparer = System.StringComparer;
using StringComparison = System.StringComparison;

namespace Elteno.Dxp.Forms.Data.Adapters.Redshift
{
    internal class RedshiftConnectionDialog : Form
    {
        #region Private Variables

        /// <summary>
        /// Taken from the model's execution context and passed through to
        /// RedshiftAdapter.BuildConnectionString.
        /// </summary>
        private readonly ICertificateFileManager certificateFileManager;
        /// <summary>
        /// Source of the initial field values and target of SaveUiToModel; its Builder and
        /// CredentialSettings are written only after a test connection succeeds.
        /// </summary>
        private readonly PostgreSqlBaseAdapterViewModel<RedshiftAdapterBuilder> model;

        /// <summary>
        /// Supplies the server list, the databases per server and the SSL mode per server; it is
        /// updated and saved only in the success callback of OnConnect.
        /// </summary>
        private readonly MruRedshift mruPreference;

        /// <summary>
        /// Guard set while code itself writes the server or database text, so
        /// OnServerNameComboBoxChanged and OnDatabaseChanged ignore those TextChanged events
        /// instead of resetting the database box and SSL mode.
        /// </summary>
        private bool updatingProgrammatically;

        #endregion

        /// <summary>
        /// Initializes a new instance of the RedshiftConnectionDialog class.
        /// </summary>
        public RedshiftConnectionDialog(PostgreSqlBaseAdapterViewModel<RedshiftAdapterBuilder> model) : this()
        {
            // The private constructor has already run through this(), so every control exists and
            // an authentication method is selected before the model is read.
            this.model = model;

            this.certificateFileManager = this.model.ExecutionContext.GetService<ICertificateFileManager>();

            var preferenceManager = this.model.ExecutionContext.GetService<PreferenceManager>();
            this.mruPreference = preferenceManager.GetPreference<MruRedshift>();

            // The servers are added before the branch below so that ApplyMruToUi can select item 0
            // from them.
            this.serverNameComboBox.Items.AddRange(this.mruPreference.MostRecentServers.ToArray());

            // Priority: a model with a data source wins over the preference, which wins over
            // defaults.
            if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
            {
                this.ApplyModelToUi();
            }
            else if (this.mruPreference.MostRecentServers.Count > 0)
            {
                this.ApplyMruToUi();
            }
            else
            {
                this.AssignDefaultValue();
            }

            // Needed because ApplyModelToUi sets the server text under the guard, so the server
            // handler's own enable pass does not run.
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// The first handled server-name change takes the SSL mode stored in the preference for
        /// that server; every later change takes the selected authentication method's default SSL
        /// mode.
        /// </summary>
        private bool firstTimeSettingServer = true;

        /// <summary>
        /// Initializes a new instance of the RedshiftConnectionDialog class.
        /// </summary>
        private RedshiftConnectionDialog()
        {
            // Must come first: each Init method below reads or wires controls that are created
            // here.
            InitializeComponent();

            // Text shown by the status indicator while the test connection runs.
            this.asynchronousTaskStatusIndicator.BusyMessage = Properties.Resources.ConnectingEllipsis;

            this.InitAuthMethodComboBox();
            this.InitAuthSettingsControl();
            this.InitSslModeComboBox();

            this.InitAdditionalSettingsControl();
        }

        /// <summary>
        /// Null when the selected method has no username-equivalent setting. In that case the
        /// username box text is sent as the credential user id; otherwise it is stored in the
        /// serialized credential settings under this name.
        /// </summary>
        private string UsernameSettingEquivalentName => this.SelectedAuthMethod.GetUsernameSettingEquivalentName();

        /// <summary>
        /// Requires a selected item, and relies on every item being a ComboBoxItem whose Value is a
        /// RedshiftAuthenticationMethod, as InitAuthMethodComboBox adds them.
        /// </summary>
        private RedshiftAuthenticationMethod SelectedAuthMethod => (RedshiftAuthenticationMethod)((ComboBoxItem)this.authenticationMethodComboBox.SelectedItem).Value;

        /// <summary>
        /// Checked rows of the auth grid plus the method's known fixed settings. Union compares
        /// whole key/value pairs, so a key present in both with the same value collapses to one
        /// entry, while a key present with two different values gives two pairs and ToDictionary
        /// throws on the duplicate key.
        /// </summary>
        private IReadOnlyDictionary<string, string> StoredSettings
            => this.authSettingsControl.CheckedSettings.Union(SelectedAuthMethod.GetKnownAuthMethodSettings()).ToDictionary(s => s.Key, s => s.Value);

        /// <summary>
        /// Unchecked auth rows, which stay out of StoredSettings. When the method has a
        /// username-equivalent name, the username box text is added under that name.
        /// </summary>
        private IReadOnlyDictionary<string, string> CredentialSettings
        {
            get
            {
                var uncheckedAuthMethodSettings = this.authSettingsControl.UncheckedSettings;

                if (UsernameSettingEquivalentName == null)
                {
                    return uncheckedAuthMethodSettings;
                }

                // A mutable copy is made so the username entry can be added; Add throws if an
                // unchecked row already uses that key.
                var credentialSettings = uncheckedAuthMethodSettings.ToDictionary();
                credentialSettings.Add(UsernameSettingEquivalentName, this.usernameTextBox.Text);

                return credentialSettings;
            }
        }

        /// <summary>
        /// These keys are passed to CustomConnectionSettings beside StoredSettings, in both
        /// BuildConnectionStringFromUi and SaveUiToModel.
        /// </summary>
        private IEnumerable<string> PromptedSettingNames => this.CredentialSettings.Keys;
        private void InitAuthMethodComboBox()
        {
            this.authenticationMethodComboBox.DisplayMember = "Text";
            this.authenticationMethodComboBox.ValueMember = "Value";

            // Enum.GetValues orders values by their numeric value, so an item's index equals the
            // enum's integer value only while the values run 0, 1, 2 and so on;
            // ApplyConnectionSettingsFromModel relies on this when it uses the value as
            // SelectedIndex.
            foreach (RedshiftAuthenticationMethod authenticationMethod in Enum.GetValues(typeof(RedshiftAuthenticationMethod)).Cast<RedshiftAuthenticationMethod>())
            {
                var comboBoxItem = new ComboBoxItem { Text = authenticationMethod.ToPrettyString(), Value = authenticationMethod };
                this.authenticationMethodComboBox.Items.Add(comboBoxItem);
            }

            // The handler is attached before the index is set, so choosing item 0 already triggers
            // the dependent updates.
            this.authenticationMethodComboBox.SelectedIndexChanged += (_, _) => this.OnAuthMethodChanged();

            this.authenticationMethodComboBox.SelectedIndex = 0;
            this.OnAuthMethodChanged();
        }

        /// <summary>
        /// The same index-equals-value rule applies here: SaveUiToModel and
        /// BuildConnectionStringFromUi cast SelectedIndex to SslMode, and ApplyModelToUi casts
        /// SslMode back to int.
        /// </summary>
        private void InitSslModeComboBox()
        {
            foreach (SslMode sslMode in Enum.GetValues(typeof(SslMode)).Cast<SslMode>())
            {
                var comboBoxItem = new ComboBoxItem { Text = PostgreSqlBaseAdapter.GetSslModeName(sslMode), Value = sslMode };
                this.sslModeComboBox.Items.Add(comboBoxItem);
            }
        }

        private void InitAuthSettingsControl()
        {
            // Names of rows removed or cleared from the auth grid are passed to the additional
            // grid's RemoveForbiddenSettings.
            void SettingsRemovedOrCleared(object sender, IEnumerable<string> settings)
            {
                additionalSettingsControl.RemoveForbiddenSettings(settings);
            }

            // The auth grid is given the additional grid's ContainsSetting as its existence check
            // for a name.
            this.authSettingsControl.AddSettingExistenceInjector(this.additionalSettingsControl.ContainsSetting);

            this.authSettingsControl.SettingsRemoved += SettingsRemovedOrCleared;
            this.authSettingsControl.SettingsCleared += SettingsRemovedOrCleared;

            // Each validation change re-runs the enable pass, so Connect follows the grid's
            // IsValid.
            this.authSettingsControl.InputValidation += (_, _) => this.EnableOrDisableControls();
        }

        private void InitAdditionalSettingsControl()
        {
            void SettingsRemovedOrCleared(object sender, IEnumerable<string> settings)
            {
                authSettingsControl.RemoveForbiddenSettings(settings);
            }

            // The additional grid asks ExistsOutsideAdditionalDataGridView whether a name is
            // already covered elsewhere.
            this.additionalSettingsControl.AddSettingExistenceInjector(this.ExistsOutsideAdditionalDataGridView);

            this.additionalSettingsControl.SettingsRemoved += SettingsRemovedOrCleared;
            this.additionalSettingsControl.SettingsCleared += SettingsRemovedOrCleared;

            this.additionalSettingsControl.InputValidation += (_, _) => this.EnableOrDisableControls();
        }

        /// <summary>
        /// Case-insensitive because both names are uppercased before comparing. For example, "pwd"
        /// counts as taken while the password box is enabled. When the username box is disabled,
        /// "uid" falls through and counts only if the auth grid contains it. PORT, SERVER, SSLMODE
        /// and USEUNICODE always count as taken.
        /// </summary>
        private bool ExistsOutsideAdditionalDataGridView(string settingName)
        {
            var usernameEquivalentSettingName = this.UsernameSettingEquivalentName?.ToUpperInvariant();
            var uppercasedSettingName = settingName.ToUpperInvariant();

            if (this.usernameTextBox.Enabled)
            {
                if ((usernameEquivalentSettingName != null && uppercasedSettingName.Equals(usernameEquivalentSettingName, StringComparison.InvariantCulture)) ||
                    uppercasedSettingName.Equals("UID", StringComparison.InvariantCulture) ||
                    uppercasedSettingName.Equals("USER", StringComparison.InvariantCulture))
                {
                    return true;
                }
            }

            if (this.passwordTextBox.Enabled)
            {
                if (uppercasedSettingName.Equals("PASSWORD", StringComparison.InvariantCulture) ||
                    uppercasedSettingName.Equals("PWD", StringComparison.InvariantCulture))
                {
                    return true;
                }
            }

            return uppercasedSettingName.Equals("PORT", StringComparison.InvariantCulture) ||
                uppercasedSettingName.Equals("SERVER", StringComparison.InvariantCulture) ||
                uppercasedSettingName.Equals("SSLMODE", StringComparison.InvariantCulture) ||
                uppercasedSettingName.Equals("USEUNICODE", StringComparison.InvariantCulture) ||
                this.authSettingsControl.ContainsSetting(settingName);
        }

        private void OnAuthMethodChanged()
        {
            // The enable pass runs first so the Enabled flags tested below reflect the new method.
            // Disabled boxes are then emptied, so text typed for a previous method is not sent in
            // CredentialSettings.
            this.EnableOrDisableControls();
            if (!this.usernameTextBox.Enabled) this.usernameTextBox.Clear();
            if (!this.passwordTextBox.Enabled) this.passwordTextBox.Clear();

            // Overwrites any SSL mode the user chose; ApplyModelToUi restores the model's value
            // after switching method for this reason.
            this.SetDefaultSslMode();

            this.UpdateConnectionSettings();
        }

        private void SetDefaultSslMode()
        {
            // Finds the item whose Value equals the method's SSL mode. If no item matches,
            // including while the list is still empty, IndexOf gives -1 and the selection is
            // cleared.
            var sslModes = sslModeComboBox.Items.Cast<ComboBoxItem>().Select(item => item.Value).Cast<SslMode>().ToList();
            var defaultIndex = sslModes.IndexOf(SelectedAuthMethod.GetAuthMethodSslMode());
            this.sslModeComboBox.SelectedIndex = defaultIndex;
        }

        private AdapterCredentialsValue GetCredentials()
        {
            // The password is serialized only for methods that support one; otherwise null is
            // passed even if the box has text.
            var showPassword = SelectedAuthMethod.SupportsPassword();
            var credentialSettingsObj = new RedshiftCredentialSettings(this.CredentialSettings, showPassword ? this.passwordTextBox.Text : null);
            var serializedCredentialSettings = credentialSettingsObj.Serialize();
            // The serialized settings travel in the Password slot of AdapterCredentialsValue;
            // GetCredentialsFromModel methods read them back from there.
            return new AdapterCredentialsValue(GetUsernameCredentialFromUi(), serializedCredentialSettings);
        }

        private void UpdateConnectionSettings()
        {
            var authMethodKeys = this.SelectedAuthMethod.GetKnownAuthMethodSettings().Keys;
            // Both grids get the same forbidden list: the names defined by
            // CustomConnectionSettings plus the keys the selected method fixes itself.
            var forbiddenSettingNames = CustomConnectionSettings.DefinedConnectionSettingNames.Concat(authMethodKeys).ToList();

            this.UpdateAuthConnectionSettings(forbiddenSettingNames);
            this.UpdateAdditionalConnectionSettings(forbiddenSettingNames);
        }

        private void UpdateAdditionalConnectionSettings(IEnumerable<string> forbiddenSettingNames)
        {
            var forbiddenSettingNamesList = forbiddenSettingNames.ToList();
            // Except is a set difference that also drops duplicate names, using default
            // case-sensitive string comparison.
            this.additionalSettingsControl.AllowedSettings = CustomConnectionSettings.AllowedConnectionSettingNames.Except(forbiddenSettingNamesList);
            this.additionalSettingsControl.ForbiddenSettings = forbiddenSettingNamesList;
        }

        private void UpdateAuthConnectionSettings(IEnumerable<string> forbiddenSettingNames)
        {
            var forbiddenSettingNamesList = forbiddenSettingNames.ToList();
            this.authSettingsControl.AllowedSettings = CustomConnectionSettings.AllowedConnectionSettingNames.Except(forbiddenSettingNamesList);
            this.authSettingsControl.ForbiddenSettings = forbiddenSettingNamesList;

            // Required names that are forbidden are dropped. The username-equivalent name is also
            // removed, because the username box supplies it through CredentialSettings.
            var requiredSettings = this.SelectedAuthMethod.GetRequiredAuthMethodSettings().Except(forbiddenSettingNamesList).ToList();
            if (UsernameSettingEquivalentName != null)
            {
                requiredSettings.Remove(UsernameSettingEquivalentName);
            }
            this.authSettingsControl.RequiredSettings = requiredSettings;
        }

        private void ApplyModelToUi()
        {
            // The guard keeps the server's TextChanged handler from clearing the database box and
            // resetting the SSL mode while the model's values are applied.
            this.updatingProgrammatically = true;

            if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
            {
                this.serverNameComboBox.Text = this.model.Builder.DataSource;
                this.databasesComboBox.Text = this.model.Builder.Database;

                // Must run before the SSL mode and credential boxes are set. Choosing the
                // authentication method raises OnAuthMethodChanged, which resets the SSL mode to
                // the method default and clears disabled credential boxes.
                this.ApplyConnectionSettingsFromModel();

                this.sslModeComboBox.SelectedIndex = (int)this.model.Builder.SslMode;
                this.usernameTextBox.Text = GetUsernameCredentialFromModel();
                this.passwordTextBox.Text = GetPasswordCredentialFromModel();

                this.useUnicodeCheckBox.Checked = this.model.Builder.UseUnicode;

                // Formatted with the current culture to match the int.Parse calls in
                // SaveUiToModel.
                this.connectionTimeoutTextBox.Text = this.model.Builder.ConnectionTimeout.ToString(System.Globalization.CultureInfo.CurrentCulture);
                this.commandTimeoutTextBox.Text = this.model.Builder.CommandTimeout.ToString(System.Globalization.CultureInfo.CurrentCulture);

                this.settingsProfileTextBox.Text = this.model.Builder.SettingsProfile;
            }

            this.updatingProgrammatically = false;
        }

        /// <summary>
        /// Rebuilds the auth and additional grids from the model's stored connection settings and
        /// its serialized credential settings. Checked rows stand for stored settings and unchecked
        /// rows for credential ones.
        /// </summary>
        private void ApplyConnectionSettingsFromModel()
        {
            // Raises OnAuthMethodChanged, which sets the allowed, forbidden and required names on
            // both grids before any rows are added.
            this.authenticationMethodComboBox.SelectedIndex = (int)this.model.Builder.RedshiftAuthenticationMethod;
            var requiredConnectionSettings = new HashSet<string>(
                this.model.Builder.RedshiftAuthenticationMethod.GetRequiredAuthMethodSettings(), StringComparer.OrdinalIgnoreCase);

            var usernameEquivalent = this.model.Builder.RedshiftAuthenticationMethod.GetUsernameSettingEquivalentName() ?? string.Empty;
            var storedConnectionSettings = this.model.Builder.ConnectionSettings.StoredConnectionSettings;
            // The model's Password field holds the serialized RedshiftCredentialSettings written
            // by SaveUiToModel, not a bare password.
            var credentialSettings = RedshiftCredentialSettings.Deserialize(this.model.CredentialSettings.Password);

            // Stored settings other than the username-equivalent, the required names and the
            // method's fixed keys become checked rows. All names are compared case-insensitively.
            var mruConnectionStringSettings = storedConnectionSettings
                .ExcludeKeys(StringComparer.OrdinalIgnoreCase, usernameEquivalent)
                .ExcludeKeys(StringComparer.OrdinalIgnoreCase, requiredConnectionSettings)
                .ExcludeKeys(StringComparer.OrdinalIgnoreCase, this.model.Builder.RedshiftAuthenticationMethod.GetKnownAuthMethodSettings().Keys)
                .ToDictionary(StringComparer.OrdinalIgnoreCase);

            AddRows(this.authSettingsControl, mruConnectionStringSettings, areChecked: true);

            // Credential settings other than the username-equivalent and the required names become
            // unchecked rows.
            var credentialConnectionStringSettings = credentialSettings
                .ExcludeKeys(StringComparer.OrdinalIgnoreCase, usernameEquivalent)
                .ExcludeKeys(StringComparer.OrdinalIgnoreCase, requiredConnectionSettings)
                .ToDictionary(StringComparer.OrdinalIgnoreCase);

            AddRows(this.authSettingsControl, credentialConnectionStringSettings, areChecked: false);

            // Settings excluded above only update rows the grid already contains; names it lacks
            // are skipped. A row is checked unless the name came from the credentials. For
            // example, with stored {A=1, R=x}, credentials {B=2} and R required, A is added
            // checked, B is added unchecked, and an existing R row gets x and is checked.
            foreach (var setting in storedConnectionSettings.Concat(credentialSettings)
                         .Except(mruConnectionStringSettings)
                         .Except(credentialConnectionStringSettings))
            {
                var settingName = setting.Key;
                if (this.authSettingsControl.ContainsSetting(settingName))
                {
                    this.authSettingsControl.SetSettingValue(settingName, setting.Value);
                    this.authSettingsControl.SetSettingChecked(settingName, !credentialSettings.ContainsKey(settingName));
                }
            }

            // The additional grid shows no checkboxes, so its rows are added unchecked.
            AddRows(this.additionalSettingsControl, this.model.Builder.ConnectionSettings.AdditionalConnectionSettings, areChecked: false);

            // Case-insensitive because the set was built with OrdinalIgnoreCase.
            bool IsRequired(string settingName) => requiredConnectionSettings.Contains(settingName);

            void AddRows(ConnectionSettingsControl connectionSettingsControl, IEnumerable<KeyValuePair<string, string>> connectionSettings, bool areChecked = false)
            {
                foreach (var connectionSetting in connectionSettings)
                {
                    connectionSettingsControl.AddRow(connectionSetting.Key, connectionSetting.Value, IsRequired(connectionSetting.Key), areChecked);
                }
            }
        }

        private string GetUsernameCredentialFromModel()
        {
            // Methods without a username-equivalent name keep the username as UserId; the others
            // keep it inside the serialized credential blob.
            if (this.model.Builder.RedshiftAuthenticationMethod.GetUsernameSettingEquivalentName() == null)
            {
                return this.model.CredentialSettings.UserId;
            }

            return RedshiftCredentialSettings.Deserialize(this.model.CredentialSettings.Password!).Username!;
        }

        private string GetPasswordCredentialFromModel()
        {
            // Without a serialized blob there is no password, so the box is left empty.
            if (this.model.CredentialSettings.Password == null)
            {
                return string.Empty;
            }

            return RedshiftCredentialSettings.Deserialize(this.model.CredentialSettings.Password).Password!;
        }

        private void ApplyMruToUi()
        {
            if (this.serverNameComboBox.Items.Count > 0)
            {
                // Selecting the first recent server raises TextChanged outside the guard.
                // OnServerNameComboBoxChanged then loads that server's databases and, as the first
                // change, its stored SSL mode.
                this.serverNameComboBox.SelectedIndex = 0;
            }

            // The trimmed server text is the key into the preference, as in
            // OnServerNameComboBoxChanged.
            this.sslModeComboBox.SelectedIndex = this.mruPreference.GetMostRecentSslMode(serverNameComboBox.Text.Trim());
        }

        private void AssignDefaultValue()
        {
            this.usernameTextBox.Text = string.Empty;
            this.passwordTextBox.Text = string.Empty;
            this.useUnicodeCheckBox.Checked = true;
            // Written with the current culture so SaveUiToModel can parse them back.
            this.connectionTimeoutTextBox.Text = 120.ToString(System.Globalization.CultureInfo.CurrentCulture);
            this.commandTimeoutTextBox.Text = 1800.ToString(System.Globalization.CultureInfo.CurrentCulture);

            // The grids still receive the model's settings even though it has no data source.
            this.additionalSettingsControl.ConnectionSettings = this.model.Builder.ConnectionSettings.AdditionalConnectionSettings;
            this.authSettingsControl.ConnectionSettings = this.model.Builder.ConnectionSettings.StoredConnectionSettings;
        }

        private void EnableOrDisableControls()
        {
            // While the test connection runs, every input is disabled. Authentication, grid and
            // advanced inputs also wait for a non-blank server name.
            bool isRunning = this.asyncTaskManager.IsRunning;
            bool serverEntered = !string.IsNullOrWhiteSpace(this.serverNameComboBox.Text);

            this.serverNameComboBox.Enabled = !isRunning;
            this.usernameTextBox.Enabled = !isRunning && this.SelectedAuthMethod.NeedsUsername();
            this.passwordTextBox.Enabled = !isRunning && this.SelectedAuthMethod.SupportsPassword();
            this.databasesComboBox.Enabled = !isRunning;
            this.authenticationMethodComboBox.Enabled = !isRunning && serverEntered;
            this.authSettingsControl.Enabled = !isRunning && serverEntered;
            // Connect needs no task running, both grids valid, a server and a database, a username
            // if the method needs one, and a password only if the method needs one. A method can
            // support a password without needing it, leaving the box enabled but optional.
            this.connectButton.Enabled = !isRunning && this.additionalSettingsControl.IsValid && this.authSettingsControl.IsValid && !string.IsNullOrEmpty(this.serverNameComboBox.Text) && !string.IsNullOrEmpty(this.databasesComboBox.Text) &&
                                         (!string.IsNullOrEmpty(this.usernameTextBox.Text) || !SelectedAuthMethod.NeedsUsername()) &&
                                         (!string.IsNullOrEmpty(this.passwordTextBox.Text) || !SelectedAuthMethod.NeedsPassword());
            this.helpButton.Enabled = !isRunning;
            this.AcceptButton = this.connectButton;

            this.useUnicodeCheckBox.Enabled = !isRunning && serverEntered;
            this.connectionTimeoutTextBox.Enabled = !isRunning && serverEntered;
            this.commandTimeoutTextBox.Enabled = !isRunning && serverEntered;
            this.additionalSettingsControl.Enabled = !isRunning && serverEntered;
        }

        private string BuildConnectionStringFromUi()
        {
            // Built the same way as in SaveUiToModel, so the tested connection string matches what
            // is saved.
            var connectionSettings = new CustomConnectionSettings(PromptedSettingNames, StoredSettings, additionalSettingsControl.ConnectionSettings);
            string driver = RedshiftAdapterFactory.InstalledDriver;

            return RedshiftAdapter.BuildConnectionString(
                driver,
                GetCredentials(),
                this.serverNameComboBox.Text,
                this.databasesComboBox.Text.Trim(),
                (SslMode)this.sslModeComboBox.SelectedIndex,
                (EmbeddedCertificateFile)null,
                this.useUnicodeCheckBox.Checked,
                connectionSettings,
                this.certificateFileManager, this.settingsProfileTextBox.Text).ConnectionString;
        }

        /// <summary>
        /// int.Parse throws on invalid text; OnConnect calls this only after CheckValidateInput has
        /// accepted both timeouts.
        /// </summary>
        private void SaveUiToModel()
        {
            this.model.Builder.DataSource = this.serverNameComboBox.Text;
            this.model.Builder.SslMode = (SslMode)this.sslModeComboBox.SelectedIndex;
            this.model.Builder.RedshiftAuthenticationMethod = this.SelectedAuthMethod;
            this.model.Builder.Database = this.databasesComboBox.Text;
            this.model.Builder.UseUnicode = this.useUnicodeCheckBox.Checked;
            this.model.Builder.ConnectionTimeout = int.Parse(this.connectionTimeoutTextBox.Text, System.Globalization.CultureInfo.CurrentCulture);
            this.model.Builder.CommandTimeout = int.Parse(this.commandTimeoutTextBox.Text, System.Globalization.CultureInfo.CurrentCulture);
            this.model.Builder.ConnectionSettings = new CustomConnectionSettings(PromptedSettingNames, StoredSettings, additionalSettingsControl.ConnectionSettings);
            this.model.Builder.SettingsProfile = this.settingsProfileTextBox.Text;

            this.model.CredentialSettings.UseDatabaseCredentials = true;
            var credentials = GetCredentials();
            // UserId is empty when the username lives in the credential settings, and Password
            // receives the whole serialized credential blob.
            this.model.CredentialSettings.UserId = credentials.Username;
            this.model.CredentialSettings.Password = credentials.Password;
        }

        private void OnServerNameComboBoxChanged(object sender, EventArgs e)
        {
            // Handles every keystroke in the server box. The guard also silences OnDatabaseChanged
            // while the database list is refilled below.
            if (!this.updatingProgrammatically)
            {
                this.updatingProgrammatically = true;
                string server = serverNameComboBox.Text.Trim();

                // The out list may be null or empty for a server with no history, leaving the
                // database box empty.
                this.mruPreference.GetMostRecentDatabaseOnServer(server, out var mostRecentDatabaseNames);
                // See firstTimeSettingServer: preference-based on the first change, method default
                // afterwards.
                this.sslModeComboBox.SelectedIndex = this.firstTimeSettingServer ? this.mruPreference.GetMostRecentSslMode(server) : (int)this.SelectedAuthMethod.GetAuthMethodSslMode();

                this.databasesComboBox.Text = string.Empty;
                this.databasesComboBox.Items.Clear();
                if (mostRecentDatabaseNames != null && mostRecentDatabaseNames.Count > 0)
                {
                    this.databasesComboBox.Items.AddRange(mostRecentDatabaseNames.ToArray());
                    this.databasesComboBox.SelectedItem = mostRecentDatabaseNames.FirstOrDefault();
                }

                this.firstTimeSettingServer = false;
                this.updatingProgrammatically = false;

                // Clears any error from a previous attempt against another server.
                this.asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Empty;
                this.EnableOrDisableControls();
            }
        }

        private void UsernameTextBoxTextChanged(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
        }

        private void OnDatabaseChanged(object sender, EventArgs e)
        {
            // Programmatic changes are skipped; the server handler runs its own enable pass after
            // refilling the list.
            if (!this.updatingProgrammatically)
            {
                this.EnableOrDisableControls();
            }
        }

        private string GetUsernameCredentialFromUi()
        {
            // When the method has a username-equivalent name, the username travels in the
            // credential settings and the credential user id is left empty.
            if (UsernameSettingEquivalentName != null)
            {
                return string.Empty;
            }

            return this.usernameTextBox.Text;
        }

        private void OnConnect(object sender, EventArgs e)
        {
            if (!CheckValidateInput())
            {
                // None keeps the dialog open so the user can correct the highlighted timeout.
                this.DialogResult = DialogResult.None;
                return;
            }

            // Built on the UI thread before the task starts, so the background work only uses this
            // string.
            var configuration = BuildConnectionStringFromUi();
            if (!this.asyncTaskManager.Start(() =>
            {
                // TryOpenConnection returns null on success. An error is wrapped in
                // DataAdapterMethodException so the error callback can read the adapter error
                // object.
                var errorFromTest = PostgreSqlBaseAdapterConnection.TryOpenConnection(configuration);
                if (errorFromTest != null)
                {
                    throw new DataAdapterMethodException(errorFromTest);
                }
            }, () =>
            {
                // Success callback: model and preference change only here, and DialogResult.OK
                // closes the dialog.
                SaveUiToModel();
                this.mruPreference.AddUsed(model.Builder.DataSource, this.model.Builder.Database, this.model.Builder.SslMode);
                this.mruPreference.Save();
                DialogResult = DialogResult.OK;
            }, exception =>
            {
                // Error callback. Adapter errors show a short message with full details; other
                // exceptions show their message and text; a null exception clears both fields.
                if (exception is DataAdapterMethodException ex)
                {
                    var errorMessage = ex.Error.GetErrorDetails();
                    var i = errorMessage.IndexOf("3D000", StringComparison.CurrentCulture);
                    if (i >= 0)
                    {
                        // The displayed text is cut to start seven characters before the match.
                        // For example, a match at index 40 shows the text from index 33 onward;
                        // the full text still goes to ErrorDetails below.
                        errorMessage = errorMessage.Substring(i - 7);
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = errorMessage;
                    }
                    else
                    {
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = ex.Error.GetShortDisplayMessage();
                    }
                    this.asynchronousTaskStatusIndicator.ErrorDetails = ex.Error.GetErrorDetails();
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

                // Drops the database list after a failed attempt.
                this.databasesComboBox.Items.Clear();
                this.EnableOrDisableControls();
            }))
            {
                // Re-evaluated once the task is started, so the inputs reflect the running state.
                this.EnableOrDisableControls();
            }
        }

        private void OnCancel(object sender, EventArgs e)
        {
            // The cancel button carries DialogResult.Cancel and normally closes the dialog. During
            // a test, the result is reset to None so the dialog stays open while the task is
            // cancelled.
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

        private void OnPasswordTextBox_TextChanged(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
        }

        private bool CheckValidateInput()
        {
            // Both timeouts are checked every time, so both can be flagged at once; focus ends on
            // the last flagged box.
            validateErrorProvider.Clear();

            bool valid = true;

            int timeout;
            // int.TryParse uses the current culture, as the parse in SaveUiToModel does; zero and
            // negative values are rejected.
            if (!int.TryParse(this.connectionTimeoutTextBox.Text, out timeout) || timeout <= 0)
            {
                SetErrorProvider(this.connectionTimeoutTextBox);
                valid = false;
            }
            if (!int.TryParse(this.commandTimeoutTextBox.Text, out timeout) || timeout <= 0)
            {
                SetErrorProvider(this.commandTimeoutTextBox);
                valid = false;
            }

            return valid;
        }

        private void SetErrorProvider(Control control)
        {
            // Index 1 is advancedTabPage, the second page added to tabControl, which holds both
            // timeout boxes.
            this.tabControl.SelectedIndex = 1;
            control.Focus();
            this.validateErrorProvider.SetIconPadding(control, -17);
            this.validateErrorProvider.SetError(control, Properties.Resources.ValidateInputMsg);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// True if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // components owns the error provider, tooltip and async task components created in
            // InitializeComponent.
            if (disposing && (this.components != null)) this.components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RedshiftConnectionDialog));
            this.serverNameLabel = new System.Windows.Forms.Label();
            this.serverNameComboBox = new System.Windows.Forms.ComboBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.usernameLabel = new System.Windows.Forms.Label();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.connectButton = new System.Windows.Forms.Button();
            this.databasesComboBox = new System.Windows.Forms.ComboBox();
            this.databaseLabel = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.useUnicodeCheckBox = new System.Windows.Forms.CheckBox();
            this.connectionTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.commandTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.sslModeComboBox = new System.Windows.Forms.ComboBox();
            this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
            this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
            this.sslModeLabel = new System.Windows.Forms.Label();
            this.connectionTimeoutLabel = new System.Windows.Forms.Label();
            this.commandTimeoutLabel = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.authSettingsControl = new Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls.ConnectionSettingsControl();
            this.authenticationMethodSettingsLabel = new System.Windows.Forms.Label();
            this.authenticationMethodLabel = new System.Windows.Forms.Label();
            this.authenticationMethodComboBox = new System.Windows.Forms.ComboBox();
            this.advancedTabPage = new System.Windows.Forms.TabPage();
            this.settingsProfileLabel = new System.Windows.Forms.Label();
            this.settingsProfileTextBox = new System.Windows.Forms.TextBox();
            this.additionalSettingsControl = new Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls.ConnectionSettingsControl();
            this.specialSettingSettingsLabel = new System.Windows.Forms.Label();
            this.validateErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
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
            this.helpProvider.SetShowHelp(this.serverNameLabel, ((bool)(resources.GetObject("serverNameLabel.ShowHelp"))));
            // 
            // serverNameComboBox
            // 
            resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
            this.serverNameComboBox.FormattingEnabled = true;
            this.serverNameComboBox.Name = "serverNameComboBox";
            this.helpProvider.SetShowHelp(this.serverNameComboBox, ((bool)(resources.GetObject("serverNameComboBox.ShowHelp"))));
            this.serverNameComboBox.TextChanged += new System.EventHandler(this.OnServerNameComboBoxChanged);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.OnCancel);
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.helpProvider.SetShowHelp(this.passwordTextBox, ((bool)(resources.GetObject("passwordTextBox.ShowHelp"))));
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.passwordTextBox.TextChanged += new System.EventHandler(this.OnPasswordTextBox_TextChanged);
            // 
            // usernameLabel
            // 
            resources.ApplyResources(this.usernameLabel, "usernameLabel");
            this.usernameLabel.Name = "usernameLabel";
            this.helpProvider.SetShowHelp(this.usernameLabel, ((bool)(resources.GetObject("usernameLabel.ShowHelp"))));
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            this.helpProvider.SetShowHelp(this.passwordLabel, ((bool)(resources.GetObject("passwordLabel.ShowHelp"))));
            // 
            // connectButton
            // 
            resources.ApplyResources(this.connectButton, "connectButton");
            this.connectButton.Name = "connectButton";
            this.helpProvider.SetShowHelp(this.connectButton, ((bool)(resources.GetObject("connectButton.ShowHelp"))));
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.OnConnect);
            // 
            // databasesComboBox
            // 
            resources.ApplyResources(this.databasesComboBox, "databasesComboBox");
            this.databasesComboBox.FormattingEnabled = true;
            this.databasesComboBox.Name = "databasesComboBox";
            this.helpProvider.SetShowHelp(this.databasesComboBox, ((bool)(resources.GetObject("databasesComboBox.ShowHelp"))));
            this.databasesComboBox.TextChanged += new System.EventHandler(this.OnDatabaseChanged);
            // 
            // databaseLabel
            // 
            resources.ApplyResources(this.databaseLabel, "databaseLabel");
            this.databaseLabel.Name = "databaseLabel";
            this.helpProvider.SetShowHelp(this.databaseLabel, ((bool)(resources.GetObject("databaseLabel.ShowHelp"))));
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.OnHelp);
            // 
            // usernameTextBox
            // 
            resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
            this.usernameTextBox.Name = "usernameTextBox";
            this.helpProvider.SetShowHelp(this.usernameTextBox, ((bool)(resources.GetObject("usernameTextBox.ShowHelp"))));
            this.usernameTextBox.TextChanged += new System.EventHandler(this.UsernameTextBoxTextChanged);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // useUnicodeCheckBox
            // 
            resources.ApplyResources(this.useUnicodeCheckBox, "useUnicodeCheckBox");
            this.useUnicodeCheckBox.Checked = true;
            this.useUnicodeCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.useUnicodeCheckBox.Name = "useUnicodeCheckBox";
            this.helpProvider.SetShowHelp(this.useUnicodeCheckBox, ((bool)(resources.GetObject("useUnicodeCheckBox.ShowHelp"))));
            // 
            // connectionTimeoutTextBox
            // 
            resources.ApplyResources(this.connectionTimeoutTextBox, "connectionTimeoutTextBox");
            this.connectionTimeoutTextBox.Name = "connectionTimeoutTextBox";
            this.helpProvider.SetShowHelp(this.connectionTimeoutTextBox, ((bool)(resources.GetObject("connectionTimeoutTextBox.ShowHelp"))));
            // 
            // commandTimeoutTextBox
            // 
            resources.ApplyResources(this.commandTimeoutTextBox, "commandTimeoutTextBox");
            this.commandTimeoutTextBox.Name = "commandTimeoutTextBox";
            this.helpProvider.SetShowHelp(this.commandTimeoutTextBox, ((bool)(resources.GetObject("commandTimeoutTextBox.ShowHelp"))));
            // 
            // sslModeComboBox
            // 
            resources.ApplyResources(this.sslModeComboBox, "sslModeComboBox");
            this.sslModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sslModeComboBox.FormattingEnabled = true;
            this.sslModeComboBox.Name = "sslModeComboBox";
            this.helpProvider.SetShowHelp(this.sslModeComboBox, ((bool)(resources.GetObject("sslModeComboBox.ShowHelp"))));
            // 
            // asynchronousTaskStatusIndicator
            // 
            resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
            this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
            this.asynchronousTaskStatusIndicator.ErrorDetails = null;
            this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
            this.helpProvider.SetShowHelp(this.asynchronousTaskStatusIndicator, ((bool)(resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp"))));
            // 
            // asyncTaskManager
            // 
            this.asyncTaskManager.StandaloneMode = false;
            // 
            // sslModeLabel
            // 
            resources.ApplyResources(this.sslModeLabel, "sslModeLabel");
            this.sslModeLabel.Name = "sslModeLabel";
            this.helpProvider.SetShowHelp(this.sslModeLabel, ((bool)(resources.GetObject("sslModeLabel.ShowHelp"))));
            // 
            // connectionTimeoutLabel
            // 
            resources.ApplyResources(this.connectionTimeoutLabel, "connectionTimeoutLabel");
            this.connectionTimeoutLabel.Name = "connectionTimeoutLabel";
            this.helpProvider.SetShowHelp(this.connectionTimeoutLabel, ((bool)(resources.GetObject("connectionTimeoutLabel.ShowHelp"))));
            // 
            // commandTimeoutLabel
            // 
            resources.ApplyResources(this.commandTimeoutLabel, "commandTimeoutLabel");
            this.commandTimeoutLabel.Name = "commandTimeoutLabel";
            this.helpProvider.SetShowHelp(this.commandTimeoutLabel, ((bool)(resources.GetObject("commandTimeoutLabel.ShowHelp"))));
            // 
            // tabControl
            // 
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Controls.Add(this.generalTabPage);
            this.tabControl.Controls.Add(this.advancedTabPage);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.helpProvider.SetShowHelp(this.tabControl, ((bool)(resources.GetObject("tabControl.ShowHelp"))));
            // 
            // generalTabPage
            // 
            this.generalTabPage.Controls.Add(this.authSettingsControl);
            this.generalTabPage.Controls.Add(this.authenticationMethodSettingsLabel);
            this.generalTabPage.Controls.Add(this.authenticationMethodLabel);
            this.generalTabPage.Controls.Add(this.authenticationMethodComboBox);
            this.generalTabPage.Controls.Add(this.serverNameLabel);
            this.generalTabPage.Controls.Add(this.serverNameComboBox);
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
            this.helpProvider.SetShowHelp(this.generalTabPage, ((bool)(resources.GetObject("generalTabPage.ShowHelp"))));
            this.generalTabPage.UseVisualStyleBackColor = true;
            // 
            // authSettingsControl
            // 
            this.authSettingsControl.AllowedSettings = ((System.Collections.Generic.IEnumerable<string>)(resources.GetObject("authSettingsControl.AllowedSettings")));
            this.authSettingsControl.AllowUserToAddRows = true;
            this.authSettingsControl.AllowUserToDeleteRows = true;
            resources.ApplyResources(this.authSettingsControl, "authSettingsControl");
            this.authSettingsControl.BackColor = System.Drawing.SystemColors.Control;
            this.authSettingsControl.ConnectionSettings = ((System.Collections.Generic.IReadOnlyDictionary<string, string>)(resources.GetObject("authSettingsControl.ConnectionSettings")));
            this.authSettingsControl.ForbiddenSettings = ((System.Collections.Generic.IEnumerable<string>)(resources.GetObject("authSettingsControl.ForbiddenSettings")));
            this.authSettingsControl.HideSettingValues = false;
            this.authSettingsControl.Name = "authSettingsControl";
            this.authSettingsControl.RequiredSettings = ((System.Collections.Generic.IEnumerable<string>)(resources.GetObject("authSettingsControl.RequiredSettings")));
            this.authSettingsControl.ShowCheckBoxes = true;
            this.helpProvider.SetShowHelp(this.authSettingsControl, ((bool)(resources.GetObject("authSettingsControl.ShowHelp"))));
            // 
            // authenticationMethodSettingsLabel
            // 
            resources.ApplyResources(this.authenticationMethodSettingsLabel, "authenticationMethodSettingsLabel");
            this.authenticationMethodSettingsLabel.Name = "authenticationMethodSettingsLabel";
            this.helpProvider.SetShowHelp(this.authenticationMethodSettingsLabel, ((bool)(resources.GetObject("authenticationMethodSettingsLabel.ShowHelp"))));
            // 
            // authenticationMethodLabel
            // 
            resources.ApplyResources(this.authenticationMethodLabel, "authenticationMethodLabel");
            this.authenticationMethodLabel.Name = "authenticationMethodLabel";
            this.helpProvider.SetShowHelp(this.authenticationMethodLabel, ((bool)(resources.GetObject("authenticationMethodLabel.ShowHelp"))));
            // 
            // authenticationMethodComboBox
            // 
            resources.ApplyResources(this.authenticationMethodComboBox, "authenticationMethodComboBox");
            this.authenticationMethodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.authenticationMethodComboBox.FormattingEnabled = true;
            this.authenticationMethodComboBox.Name = "authenticationMethodComboBox";
            this.helpProvider.SetShowHelp(this.authenticationMethodComboBox, ((bool)(resources.GetObject("authenticationMethodComboBox.ShowHelp"))));
            // 
            // advancedTabPage
            // 
            this.advancedTabPage.Controls.Add(this.settingsProfileLabel);
            this.advancedTabPage.Controls.Add(this.settingsProfileTextBox);
            this.advancedTabPage.Controls.Add(this.additionalSettingsControl);
            this.advancedTabPage.Controls.Add(this.specialSettingSettingsLabel);
            this.advancedTabPage.Controls.Add(this.useUnicodeCheckBox);
            this.advancedTabPage.Controls.Add(this.connectionTimeoutLabel);
            this.advancedTabPage.Controls.Add(this.connectionTimeoutTextBox);
            this.advancedTabPage.Controls.Add(this.commandTimeoutLabel);
            this.advancedTabPage.Controls.Add(this.commandTimeoutTextBox);
            resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
            this.advancedTabPage.Name = "advancedTabPage";
            this.helpProvider.SetShowHelp(this.advancedTabPage, ((bool)(resources.GetObject("advancedTabPage.ShowHelp"))));
            this.advancedTabPage.UseVisualStyleBackColor = true;
            // 
            // settingsProfileLabel
            // 
            resources.ApplyResources(this.settingsProfileLabel, "settingsProfileLabel");
            this.settingsProfileLabel.Name = "settingsProfileLabel";
            this.helpProvider.SetShowHelp(this.settingsProfileLabel, ((bool)(resources.GetObject("settingsProfileLabel.ShowHelp"))));
            // 
            // settingsProfileTextBox
            // 
            resources.ApplyResources(this.settingsProfileTextBox, "settingsProfileTextBox");
            this.settingsProfileTextBox.Name = "settingsProfileTextBox";
            this.helpProvider.SetShowHelp(this.settingsProfileTextBox, ((bool)(resources.GetObject("settingsProfileTextBox.ShowHelp"))));
            // 
            // additionalSettingsControl
            // 
            this.additionalSettingsControl.AllowedSettings = ((System.Collections.Generic.IEnumerable<string>)(resources.GetObject("additionalSettingsControl.AllowedSettings")));
            this.additionalSettingsControl.AllowUserToAddRows = true;
            this.additionalSettingsControl.AllowUserToDeleteRows = true;
            resources.ApplyResources(this.additionalSettingsControl, "additionalSettingsControl");
            this.additionalSettingsControl.BackColor = System.Drawing.SystemColors.Control;
            this.additionalSettingsControl.ConnectionSettings = ((System.Collections.Generic.IReadOnlyDictionary<string, string>)(resources.GetObject("additionalSettingsControl.ConnectionSettings")));
            this.additionalSettingsControl.ForbiddenSettings = ((System.Collections.Generic.IEnumerable<string>)(resources.GetObject("additionalSettingsControl.ForbiddenSettings")));
            this.additionalSettingsControl.HideSettingValues = false;
            this.additionalSettingsControl.Name = "additionalSettingsControl";
            this.additionalSettingsControl.RequiredSettings = ((System.Collections.Generic.IEnumerable<string>)(resources.GetObject("additionalSettingsControl.RequiredSettings")));
            this.additionalSettingsControl.ShowCheckBoxes = false;
            this.helpProvider.SetShowHelp(this.additionalSettingsControl, ((bool)(resources.GetObject("additionalSettingsControl.ShowHelp"))));
            // 
            // specialSettingSettingsLabel
            // 
            resources.ApplyResources(this.specialSettingSettingsLabel, "specialSettingSettingsLabel");
            this.specialSettingSettingsLabel.Name = "specialSettingSettingsLabel";
            this.helpProvider.SetShowHelp(this.specialSettingSettingsLabel, ((bool)(resources.GetObject("specialSettingSettingsLabel.ShowHelp"))));
            // 
            // validateErrorProvider
            // 
            this.validateErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.validateErrorProvider.ContainerControl = this;
            // 
            // RedshiftConnectionDialog
            // 
            this.AcceptButton = this.connectButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RedshiftConnectionDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.tabControl.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            this.generalTabPage.PerformLayout();
            this.advancedTabPage.ResumeLayout(false);
            this.advancedTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.validateErrorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label serverNameLabel;
        private System.Windows.Forms.ComboBox serverNameComboBox;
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
        /// <summary>
        /// Linked to asynchronousTaskStatusIndicator in InitializeComponent; its IsRunning drives
        /// EnableOrDisableControls and OnCancel.
        /// </summary>
        private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager asyncTaskManager;
        private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
        private System.Windows.Forms.Label sslModeLabel;
        private System.Windows.Forms.ComboBox sslModeComboBox;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage generalTabPage;
        private System.Windows.Forms.TabPage advancedTabPage;
        private System.Windows.Forms.CheckBox useUnicodeCheckBox;
        private System.Windows.Forms.Label connectionTimeoutLabel;
        private System.Windows.Forms.TextBox connectionTimeoutTextBox;
        private System.Windows.Forms.Label commandTimeoutLabel;
        private System.Windows.Forms.TextBox commandTimeoutTextBox;
        private System.Windows.Forms.ErrorProvider validateErrorProvider;
        private System.Windows.Forms.Label specialSettingSettingsLabel;
        /// <summary>
        /// Shows no checkboxes; its ConnectionSettings go to CustomConnectionSettings as the
        /// additional settings.
        /// </summary>
        private Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls.ConnectionSettingsControl additionalSettingsControl;
        private System.Windows.Forms.Label authenticationMethodSettingsLabel;
        private System.Windows.Forms.Label authenticationMethodLabel;
        private System.Windows.Forms.ComboBox authenticationMethodComboBox;
        /// <summary>
        /// Shows checkboxes: checked rows feed StoredSettings and unchecked rows feed
        /// CredentialSettings.
        /// </summary>
        private Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls.ConnectionSettingsControl authSettingsControl;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.Label settingsProfileLabel;
        private System.Windows.Forms.TextBox settingsProfileTextBox;
    }

}
