/*
 * Runs a dialog where the user picks a server, credentials, application, cube and alias table,
 * plus timeout and aggregation options, and writes the result into the model's builder. Connect
 * lists the cubes and then loads alias tables for the suggested cube through one asynchronous task
 * manager. Later cube changes reload alias tables through a second manager, and OK uses that same
 * manager to check the outline before closing. Each operation is a set of start, success and error
 * actions that share captured locals, and the Connecting and LoadingDatabaseInfo flags tell the
 * selection handlers and error paths which stage is running.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Adapters.Essbase;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.Essbase.Properties;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.Essbase
{
    /// <summary>
    /// A dialog for selecting application and cube
    /// </summary>
    internal partial class EssbaseConnectionDialog : Form
    {
        /// <summary>
        /// Source of the builder being configured and of the credential settings that Connect
        /// overwrites and the connection calls read.
        /// </summary>
        private readonly EssbaseAdapterViewModel model;
        /// <summary>
        /// Most-recently-used history that seeds the server list and the application, cube and
        /// alias table suggestions; OK adds to it and saves it.
        /// </summary>
        private readonly MostRecentEssbaseServers mruPreference;
        /// <summary>
        /// Maps each application name to its cube names in sorted order, as filled in by
        /// DiscoverCubes in Connect. PopulateCubes and SuggestDatabase both enumerate these sets,
        /// so a combo index and a suggestion index refer to the same cube.
        /// </summary>
        private IDictionary<string, SortedSet<string>> discoveredCubes;
        /// <summary>
        /// Set after a successful listing and cleared when the server or user name changes; while
        /// it is false the selection combos and advanced options stay disabled.
        /// </summary>
        private bool cubesUpToDate;
        /// <summary>
        /// Result of the last timeout check; it starts true and is updated on every change to the
        /// timeout text, including the one the constructor makes.
        /// </summary>
        private bool validOperationsTimeout = true;

        /// <summary>
        /// Fills the controls from an existing configuration when the builder already has a server
        /// address. Otherwise it selects the newest remembered server and blanks the credentials.
        /// </summary>
        public EssbaseConnectionDialog(EssbaseAdapterViewModel model)
            : this()
        {
            this.model = model;
            // The preference manager is taken from the model's execution context, so the MRU
            // history is shared rather than owned by this dialog.
            PreferenceManager preferenceManager = this.model.ExecutionContext
                .GetService<PreferenceManager>();
            mruPreference = preferenceManager.GetPreference<MostRecentEssbaseServers>();
            EssbaseAdapterBuilder builder = this.model.Builder;
            // Default values apply when there is no configured server, so a new connection starts
            // with the client manager's default timeout and MDX aggregation off.
            double operationTimeout = EssbaseClientManager.DefaultOperationTimeout;
            bool allowMdx = false;
            serverComboBox.Text = builder.ServerAddress;
            // Remembered servers are added as drop-down items only, while the Text set above keeps
            // the configured address in the box.
            serverComboBox.Items.AddRange(mruPreference.MostRecentServers.ToArray());
            if (!String.IsNullOrEmpty(builder.ServerAddress))
            {
                serverComboBox.Text = builder.ServerAddress;
                usernameTextBox.Text = this.model.CredentialSettings.UserId ?? string.Empty;
                passwordTextBox.Text = this.model.CredentialSettings.Password ?? string.Empty;
                // The builder timeout is in milliseconds; it is converted to minutes for display
                // below.
                operationTimeout = builder.OperationTimeout;
                allowMdx = builder.AllowMdxAggregation;
            }
            else if (serverComboBox.Items.Count > 0)
            {
                // Selecting index 0 puts the first remembered server into the box and raises the
                // text-change handler, which clears any listed cubes.
                serverComboBox.SelectedIndex = 0;
                this.InitializeControlsBasedOnMruValues();
            }
            // Converts milliseconds to minutes with at most three decimals; for example 90000
            // becomes "1.5" and 30000 becomes ".5", because "#" drops a leading zero. Setting the
            // text raises OperationTimeoutTextBoxTextChanged, which is how validOperationsTimeout
            // gets its first check.
            this.operationTimeoutTextBox.Text = (operationTimeout / 60000.0).ToString("#.###", 
                CultureInfo.InvariantCulture);
            formulaBasedAccountsCheckBox.Checked = allowMdx;
            // Runs last so the enabled state reflects the server text, user name and timeout set
            // above.
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        private EssbaseConnectionDialog()
        {
            // Must run first because the designer code creates every control and wires the
            // handlers that the lines below and the other constructor rely on.
            this.InitializeComponent();
            asynchConnectionTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
            asynchLoadingTaskStatusIndicator.BusyMessage = Resources.LoadingAliasTables;

            // A negative padding of the icon width plus the default padding shifts the error icon
            // left, so it sits over the right edge of the timeout box instead of beside it.
            var iconWidth = errorProvider.Icon.Width;
            var defaultPadding = errorProvider.GetIconPadding(operationTimeoutTextBox);
            errorProvider.SetIconPadding(operationTimeoutTextBox, -(defaultPadding+iconWidth));
        }

        /// <summary>
        /// True while connection attempt in progress
        /// </summary>
        private bool Connecting { get; set; }

        /// <summary>
        /// True while loading database information is in progress
        /// </summary>
        private bool LoadingDatabaseInfo { get; set; }

        /// <summary>
        /// Extracted to protect reference to ref argument
        /// </summary>
        private static void LoadDatabaseInformation(string serverName, CredentialsViewModel credentials, 
            string applicationName, string databaseName, out DatabaseInformation databaseInformation)
        {
            // The connection-definition timeout is used here, not the user's operation timeout,
            // which is only applied to the outline check in OnOk.
            DataAdapterMethodError error = EssbaseAdapterConnection.ListDatabaseInformation(serverName,
                credentials,
                applicationName, 
                databaseName,
                EssbaseClientManager.ConnectionDefinitionTimeout,
                out databaseInformation);

            // A returned error is turned into an exception so the task manager takes its error
            // path; the out value is cleared first so no partial information is used.
            if (error != null)
            {
                databaseInformation = null;
                throw new DataAdapterMethodException(error);
            }
        }

        /// <summary>
        /// Suggest which alias table to use
        /// </summary>
        private static void SuggestAliasTable(DatabaseInformation databaseInformation, 
            MostRecentEssbaseServers.RecentServer mru, out int selectedAliasTable)
        {
            // Returns an index into AliasTableNames, or -1 for no alias table; PopulateAliasTables
            // shifts this by one for its extra first entry.
            var aliasTables = databaseInformation.AliasTableNames;
            if (mru != null)
            {
                // A remembered choice of no alias table wins over the database's active table.
                if (Resources.DoNotUseAliasTables.Equals(mru.AliasTableName, StringComparison.Ordinal))
                {
                    selectedAliasTable = -1;
                    return;
                }
                // Ordinal match against the remembered name; for example, a remembered "Long" with
                // tables ["Default", "Long"] gives index 1.
                for (var aliasTableIx = 0; aliasTableIx < aliasTables.Length; ++aliasTableIx)
                {
                    if (!mru.AliasTableName.Equals(aliasTables[aliasTableIx], StringComparison.Ordinal))
                    {
                        continue;
                    }
                    selectedAliasTable = aliasTableIx;
                    return;
                }
            }
            // Used when there is no history or the remembered table no longer exists in this
            // database.
            selectedAliasTable = databaseInformation.ActiveAliasTableIndex;
        }

        /// <summary>
        /// Configures the username and password fields
        /// </summary>
        private void InitializeControlsBasedOnMruValues()
        {
            // Called when a remembered server is preselected; it clears both boxes rather than
            // filling them from history.
            this.usernameTextBox.Text = string.Empty;
            this.passwordTextBox.Text = string.Empty;
        }


        /// <summary>
        /// Update lists of applications and data access cubes.
        /// </summary>
        private void Connect()
        {
            // Set before the combos are cleared, so any selection events raised while clearing or
            // refilling are ignored by the handlers.
            Connecting = true;
            applicationComboBox.Items.Clear();
            databaseComboBox.Items.Clear();
            aliasTableComboBox.Items.Clear();
            showMemberNameAndAliasCheckBox.Checked = false;
            // The typed user name and password are stored in the model, and the credential mode is
            // set to database credentials for this and later connection calls.
            model.CredentialSettings.UseDatabaseCredentials = true;
            model.CredentialSettings.UserId = usernameTextBox.Text;
            model.CredentialSettings.Password = passwordTextBox.Text;

            // Looks up history for this server and user only; it drives the application, cube,
            // alias table and display-name suggestions below.
            MostRecentEssbaseServers.RecentServer mru =
                mruPreference.GetMostRecentlyUsed(serverComboBox.Text, usernameTextBox.Text);

            // These locals are written by the start action and read by the success and error
            // actions, which is how results pass between the stages.
            DatabaseInformation databaseInformation = null;
            string serverName = serverComboBox.Text;
            List<String> applications = null;
            string applicationName = null;
            // Defaults to the first application and cube when history gives no match.
            int selectedApplicationIndex = 0;
            int selectedDatabaseIndex = 0;

            // Action capture variables
            Action startAction = () =>
                                        {
                                            var error = EssbaseAdapterConnection.DiscoverCubes(serverName,
                                                                                                new
                                                                                                    AdapterCredentialsValue
                                                                                                    (model.
                                                                                                         CredentialSettings.
                                                                                                         UserId,
                                                                                                     model.
                                                                                                         CredentialSettings.
                                                                                                         Password),
                                                                                                
                                                                                                    EssbaseClientManager.
                                                                                                        ConnectionDefinitionTimeout,
                                                                                                out discoveredCubes);
                                            if (error != null)
                                            {
                                                throw new DataAdapterMethodException(error);
                                            }
                                            // An empty listing is treated as a failure, so the
                                            // dialog never shows an empty application list as a
                                            // success.
                                            if (discoveredCubes.Count == 0)
                                            {
                                                throw new DataException(Resources.NoDatabasesAccessible);
                                            }
                                            // Sorted so the application list order is stable and
                                            // the index found below matches the combo order after
                                            // AddRange.
                                            applications = new List<string>(discoveredCubes.Keys);
                                            applications.Sort();

                                            if (mru != null)
                                            {
                                                for (var applicationIx = 0; applicationIx < applications.Count;
                                                     ++applicationIx)
                                                {
                                                    if (!mru.ApplicationName.Equals(applications[applicationIx],
                                                                                    StringComparison.Ordinal))
                                                    {
                                                        continue;
                                                    }
                                                    selectedApplicationIndex = applicationIx;
                                                    break;
                                                }
                                            }

                                            // Marks the point where discovery has succeeded; if
                                            // the alias-table load below throws, the error action
                                            // still shows the applications.
                                            LoadingDatabaseInfo = true;
                                            applicationName = applications[selectedApplicationIndex];
                                            String databaseName;
                                            // The suggested cube is also the one whose alias
                                            // tables are loaded, so the alias list matches the
                                            // cube selected in the success action.
                                            SuggestDatabase(applicationName, mru, out databaseName,
                                                            out selectedDatabaseIndex);
                                            LoadDatabaseInformation(serverName, model.CredentialSettings,
                                                                    applicationName, databaseName,
                                                                    out databaseInformation);
                                        };
            Action successAction = () =>
                {
                    try
                    {
                        // Setting SelectedIndex raises OnApplicationChanged and PopulateCubes
                        // raises OnDatabaseChanged; both return early because Connecting is still
                        // true here.
                        applicationComboBox.Items.AddRange(applications.ToArray());
                        applicationComboBox.SelectedIndex = selectedApplicationIndex;
                        PopulateCubes(applicationName, selectedDatabaseIndex);
                        cubesUpToDate = true;
                        int selectedAliasTable;
                        SuggestAliasTable(databaseInformation, mru, out selectedAliasTable);
                        if (mru != null)
                        {
                            showMemberNameAndAliasCheckBox.Checked = mru.UseBothMemberNameAndAliasInDisplayName;
                        }
                        // Called after the display-name flag is set, so the alias table that is
                        // selected decides whether OnAliasTableChanged enables that check box.
                        PopulateAliasTables(databaseInformation.AliasTableNames, selectedAliasTable);
                    }
                    finally
                    {
                        // Cleared in finally so a failure while populating still releases the
                        // selection handlers and the busy state.
                        Connecting = false;
                        LoadingDatabaseInfo = false;
                    }
                    EnableOrDisableControls();
                    applicationComboBox.Focus();
                };
            Action<Exception> errorAction = exception =>
                {
                    try
                    {
                        if (exception != null)
                        {
                            // Discovery succeeded but loading alias tables failed. The application
                            // and cube lists are still shown with an empty alias list, and only
                            // the loading indicator reports the error.
                            if (LoadingDatabaseInfo)
                            {
                                asynchLoadingTaskStatusIndicator.ErrorDetails = exception.Message;
                                asynchLoadingTaskStatusIndicator.DisplayErrorMessage =
                                    Resources.LoadAliasTablesFailure;
                                asynchConnectionTaskStatusIndicator.ErrorDetails = null;
                                asynchConnectionTaskStatusIndicator.DisplayErrorMessage = null;

                                applicationComboBox.Items.AddRange(applications.ToArray());
                                applicationComboBox.SelectedIndex = selectedApplicationIndex;
                                // Falls back to the first cube, not the suggested one, because the
                                // suggestion index is only set when LoadDatabaseInformation is
                                // reached.
                                PopulateCubes(applicationName, 0);
                                cubesUpToDate = true;
                                // Leaves only the no-alias-table entry selected, so the user can
                                // still finish with this cube.
                                PopulateAliasTables(new string[0], -1);
                            }
                            else
                            {
                                // Discovery itself failed. The connection indicator shows the
                                // server in its message, and the loading indicator's error is
                                // cleared so only one error shows.
                                asynchConnectionTaskStatusIndicator.ErrorDetails = exception.Message;
                                asynchConnectionTaskStatusIndicator.DisplayErrorMessage =
                                    string.Format(CultureInfo.InvariantCulture,
                                                  Elteno.Dxp.Forms.Data.Access.Properties.Resources.
                                                      AdapterLoginDialogFailedConnection, serverName);
                                asynchLoadingTaskStatusIndicator.ErrorDetails = null;
                                asynchLoadingTaskStatusIndicator.DisplayErrorMessage = null;
                            }
                        }
                    }
                    finally
                    {
                        Connecting = false;
                        LoadingDatabaseInfo = false;
                    }
                    EnableOrDisableControls();
                };
            // When the manager does not start the work, no action will run to refresh the
            // controls, so they are refreshed here.
            if (!asynchConnectionTaskManager.Start(startAction, successAction, errorAction))
            {
                EnableOrDisableControls();
            }
        }

        /// <summary>
        /// Populate combo with cubes for specific activeApplication
        /// </summary>
        private void PopulateCubes(string applicationName, int selectedIndex)
        {
            // Assumes applicationName is a key in discoveredCubes; callers pass names taken from
            // that dictionary.
            databaseComboBox.Items.Clear();
            databaseComboBox.Items.AddRange(discoveredCubes[applicationName].ToArray());
            // Setting the index raises OnDatabaseChanged, which loads alias tables for that cube
            // unless Connecting is true.
            databaseComboBox.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Populate alias table combo from given list
        /// </summary>
        private void PopulateAliasTables(IEnumerable<String> aliasTables, int activeAliasTableIndex)
        {
            aliasTableComboBox.Items.Clear();
            // The first entry always means no alias table, so after any call the list is never
            // empty and has a valid selection.
            aliasTableComboBox.Items.Add(Resources.DoNotUseAliasTables);
            aliasTableComboBox.Items.AddRange(aliasTables.ToArray());
            // Index -1 selects the no-alias-table entry; any other index is moved by one, so
            // active table 1 of ["Default", "Long"] selects item 2, "Long".
            aliasTableComboBox.SelectedIndex = 
                activeAliasTableIndex < 0 ? 0 : activeAliasTableIndex + 1;
        }

        /// <summary>
        /// React to changes in the server name or authentication information
        /// </summary>
        private void ServerNameComboBoxTextChanged(object sender, EventArgs e)
        {
            // Wired to the server box's TextChanged; it also fires when the constructor sets the
            // text or selects a remembered server.
            HandleChangedServerOrAuthentication();
        }

        /// <summary>
        /// React to changes in the username
        /// </summary>
        private void UsernameTextBoxTextChanged(object sender, EventArgs e)
        {
            HandleChangedServerOrAuthentication();
        }

        /// <summary>
        /// Cancel displayed cubes when server or authentication changes
        /// </summary>
        private void HandleChangedServerOrAuthentication()
        {
            // Listed applications belong to the old server and user, so they are dropped. With
            // nothing selected, EnableOrDisableControls disables OK and makes Connect the accept
            // button.
            cubesUpToDate = false;
            applicationComboBox.Items.Clear();
            databaseComboBox.Items.Clear();
            aliasTableComboBox.Items.Clear();
            EnableOrDisableControls();
        }

        /// <summary>
        /// Update state of user interface controls.
        /// </summary>
        private void EnableOrDisableControls()
        {
            // Either manager running counts as busy, which locks every input and the OK and help
            // buttons until the work ends.
            bool busy = asynchConnectionTaskManager.IsRunning ||
                                        asynchLoadAliasTablesTaskManager.IsRunning;

            // connection group
            serverComboBox.Enabled = !busy;
            passwordTextBox.Enabled = usernameTextBox.Enabled = !busy;
            // Connecting needs a server name and a non-blank user name.
            connectButton.Enabled = !busy && !String.IsNullOrEmpty(serverComboBox.Text)
                && !string.IsNullOrWhiteSpace(usernameTextBox.Text);

            applicationComboBox.Enabled = !busy && cubesUpToDate;
            databaseComboBox.Enabled = !busy && cubesUpToDate;
            aliasTableComboBox.Enabled = !busy && cubesUpToDate;
            // The display-name option only applies when an alias table is chosen.
            showMemberNameAndAliasCheckBox.Enabled = !busy && cubesUpToDate &&
                    !aliasTableComboBox.Text.Equals(Resources.DoNotUseAliasTables, StringComparison.Ordinal);

            // Alias table index -1 only occurs while the list is empty, because
            // PopulateAliasTables always selects an entry.
            bool validCredentials = validOperationsTimeout
                                    && applicationComboBox.SelectedIndex != -1 && databaseComboBox.SelectedIndex != -1 &&
                                    aliasTableComboBox.SelectedIndex != -1;

            okButton.Enabled = !busy & validCredentials;
            helpButton.Enabled = !busy;

            operationTimeoutTextBox.Enabled = !busy && cubesUpToDate;
            formulaBasedAccountsCheckBox.Enabled = !busy && cubesUpToDate;
            tabControl.Enabled = !busy;

            // Enter triggers Connect until a complete selection exists, and then triggers OK.
            AcceptButton = validCredentials ? (IButtonControl) okButton : connectButton;
        }

        /// <summary>
        /// Determine which cube to suggest
        /// </summary>
        private void SuggestDatabase(string applicationName, MostRecentEssbaseServers.RecentServer mru,
            out string databaseName, out int selectedIndex)
        {
            // Walks the same sorted set that PopulateCubes shows, so cubeIx equals the combo index
            // of the remembered cube.
            if (mru != null)
            {
                int cubeIx = 0;
                foreach (var cubeName in discoveredCubes[applicationName])
                {
                    if (mru.DatabaseName.Equals(cubeName, StringComparison.Ordinal))
                    {
                        selectedIndex = cubeIx;
                        databaseName = cubeName;
                        return;
                    }
                    ++cubeIx;
                }
            }
            // Min is the first element of the sorted set, which matches index 0.
            databaseName = discoveredCubes[applicationName].Min;
            selectedIndex = 0;
        }

        /// <summary>
        /// Check that operation timeout is valid
        /// </summary>
        private bool CheckOperationTimeout(out double operationTimeout)
        {
            // Value is in minutes with an invariant decimal point. The accepted range is 0.017
            // (about 1020 ms) to 7 * 24 * 60 = 10080 minutes, one week, so for example "0" or
            // "20000" fails.
            if (double.TryParse(operationTimeoutTextBox.Text, NumberStyles.Float,
                               CultureInfo.InvariantCulture, out operationTimeout) &&
                       operationTimeout >= 0.017 && operationTimeout <= 7 * 24 * 60.0)
            {
                // An empty message clears the error icon shown beside the box.
                errorProvider.SetError(operationTimeoutTextBox, string.Empty);
                return true;
            }
            errorProvider.SetError(operationTimeoutTextBox, Resources.InvalidOperationTimeout);
            return false;
        }

        /// <summary>
        /// Form was loaded.
        /// </summary>
        private void EssbaseConnectionDialogLoad(object sender, EventArgs e)
        {
            EssbaseAdapterBuilder builder = model.Builder;
            // With integrated authentication no credentials need typing, so the dialog connects as
            // soon as it loads.
            if (!string.IsNullOrEmpty(builder.ServerAddress) && builder.IntegratedAuthenticationMode)
                Connect();
        }

        /// <summary>
        /// The form has been shown
        /// </summary>
        private void EssbaseConnectionDialogShown(object sender, EventArgs e)
        {
            // Focus goes to the first field the user still needs: the application list after an
            // automatic connect, or the user name box.
            if (!String.IsNullOrWhiteSpace(serverComboBox.Text))
            {
                if (model.Builder.IntegratedAuthenticationMode)
                {
                    applicationComboBox.Focus();
                }
                else
                {
                    usernameTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// True during asynchronous closing
        /// </summary>
        private bool CancelClose { get; set; }

        /// <summary>
        /// Form is closing.
        /// </summary>
        private void EssbaseConnectionDialogFormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancels one close request after OnCancel has stopped running work, so the first
            // Cancel while busy only stops the work and the dialog stays open.
            if (CancelClose)
            {
                e.Cancel = true;
                CancelClose = false;
            }
        }

        /// <summary>
        /// Connect to the server
        /// </summary>
        private void OnConnectClicked(object sender, EventArgs ea)
        {
            Connect();
        }

        /// <summary>
        /// An application has been selected from the list of applications
        /// </summary>
        private void OnApplicationChanged(object sender, EventArgs e)
        {
            // Ignored while Connect populates the lists, since it chooses the cube itself.
            if (Connecting)
            {
                return;
            }
            string applicationName = (string)applicationComboBox.SelectedItem;
            string databaseName;
            int selectedIndex;
            // History is narrowed to this application, so the remembered cube for it is
            // preselected.
            SuggestDatabase(applicationName, mruPreference.GetMostRecentlyUsed(serverComboBox.Text,
                usernameTextBox.Text, applicationName), out databaseName, out selectedIndex);
            // Selecting the cube raises OnDatabaseChanged, which then loads that cube's alias
            // tables.
            PopulateCubes(applicationName, selectedIndex);
            EnableOrDisableControls();
        }

        /// <summary>
        /// A cube has been selected from the list of cubes
        /// </summary>
        private void OnDatabaseChanged(object sender, EventArgs e)
        {
            if (Connecting)
            {
                return;
            }
            // Set before any work starts so the alias controls and handlers treat the load as
            // running.
            LoadingDatabaseInfo = true;
            aliasTableComboBox.Items.Clear();
            DatabaseInformation databaseInformation = null;
            // Control values are copied into locals so the start action uses the selection made at
            // this moment.
            var serverName = serverComboBox.Text;
            var applicationName = applicationComboBox.Text;
            var databaseName = databaseComboBox.Text;
            // Reset because OnOk changes this indicator's message to the metadata-check text.
            asynchLoadingTaskStatusIndicator.BusyMessage = Resources.LoadingAliasTables;

            // Action capture variables
            Action startAction =
                () => LoadDatabaseInformation(serverName, model.CredentialSettings,
                    applicationName, databaseName, out databaseInformation);

            Action successAction = () =>
                {
                    try
                    {
                        int aliasTableIndex;
                        // History is narrowed to server, user, application and cube, so the
                        // suggestion fits this exact cube.
                        MostRecentEssbaseServers.RecentServer mru = mruPreference.GetMostRecentlyUsed(serverComboBox.Text,
                            usernameTextBox.Text, applicationName, databaseName);
                        SuggestAliasTable(databaseInformation, mru, out aliasTableIndex);
                        PopulateAliasTables(databaseInformation.AliasTableNames, aliasTableIndex);
                        if (mru != null)
                        {
                            showMemberNameAndAliasCheckBox.Checked = mru.UseBothMemberNameAndAliasInDisplayName;
                        }
                    }
                    finally
                    {
                        LoadingDatabaseInfo = false;
                    }
                    EnableOrDisableControls();
                };
            Action<Exception> errorAction = exception =>
                {
                    try
                    {
                        if (exception != null)
                        {
                            asynchLoadingTaskStatusIndicator.ErrorDetails = exception.Message;
                            asynchLoadingTaskStatusIndicator.DisplayErrorMessage =
                                Resources.LoadAliasTablesFailure;
                        }
                        // On failure the list gets only the no-alias-table entry, which keeps OK
                        // usable.
                        PopulateAliasTables(new string[0], -1);
                    }
                    finally
                    {
                        LoadingDatabaseInfo = false;
                    }
                    EnableOrDisableControls();
                };
            if (!asynchLoadAliasTablesTaskManager.Start(startAction, successAction, errorAction))
            {
                EnableOrDisableControls();
            }
        }

        /// <summary>
        /// An alias table has been selected from the list of aliasTables
        /// </summary>
        private void OnAliasTableChanged(object sender, EventArgs e)
        {
            // Mirrors the rule in EnableOrDisableControls, so the option updates as soon as the
            // selection changes.
            showMemberNameAndAliasCheckBox.Enabled = !aliasTableComboBox.Text.Equals(
                Resources.DoNotUseAliasTables, StringComparison.Ordinal);
        }

        private void OperationTimeoutTextBoxTextChanged(object sender, EventArgs e)
        {
            // Only the validity flag is kept here; OnOk parses the value again.
            validOperationsTimeout = CheckOperationTimeout(out _);
            EnableOrDisableControls();
        }

        /// <summary>
        /// Clicked on ok button. Check the metadata before accepting
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {
            string server = serverComboBox.Text;
            string userName = usernameTextBox.Text;
            string applicationName = applicationComboBox.Text;
            string databaseName = databaseComboBox.Text;
            bool showMemberNameAndAliasFlag = showMemberNameAndAliasCheckBox.Checked;
            string aliasTable = aliasTableComboBox.Text;
            bool useAliasTables = !Resources.DoNotUseAliasTables.Equals(aliasTable,
                StringComparison.Ordinal);
            var hasAccountDimension = true;
            DimensionNameInformation[] allDimensions = null;

            // An invalid timeout switches to the tab that shows the error, and sets DialogResult
            // to None so the OK button does not close the form.
            if (!CheckOperationTimeout(out var operationTimeout))
            {
                tabControl.SelectedTab = advancedTabPage;
                DialogResult = DialogResult.None;
                return;
            }

            // Minutes to whole milliseconds; for example 1.5 becomes 90000.
            var operationTimeoutInMs = (int)Math.Round(operationTimeout * 60.0 * 1000.0);
            var areCalculatedAccountsAssumedAdditive = formulaBasedAccountsCheckBox.Checked;

            asynchLoadingTaskStatusIndicator.BusyMessage = Resources.CheckingMetadataEllipsis;

            // Action capture variables
            Action startAction = () =>
                    {
                        // Uses the user's timeout and the chosen alias table, and reports whether
                        // an account dimension exists and lists every dimension.
                        DataAdapterMethodError error = EssbaseAdapterConnection.CheckOutline(server,
                                model.CredentialSettings, applicationName, databaseName, useAliasTables,
                                                                                            useAliasTables ? aliasTable : string.Empty, operationTimeoutInMs,
                                out hasAccountDimension, out allDimensions);
                        if (error != null)
                        {
                            // Turned into an exception so the error action shows the detailed
                            // message.
                            throw new IOException(error.GetDetailedError());
                        }
                    };
            Action successAction = () =>
                {
                    bool needDesigated = !hasAccountDimension;
                    DimensionNameInformation accountDimensionCandidate = null;
                    if (needDesigated)
                    {
                        DimensionNameInformation currentAccountDimension = null;
                        // The current designated account dimension is only preselected when the
                        // server, application and cube match the existing configuration.
                        if (server.Equals(model.Builder.ServerAddress, StringComparison.Ordinal) &&
                            applicationName.Equals(model.Builder.ApplicationName, StringComparison.Ordinal) &&
                            databaseName.Equals(model.Builder.CubeName, StringComparison.Ordinal))
                        {
                            foreach (var dim in allDimensions)
                            {
                                if (!dim.UniqueName.Equals(model.Builder.DesignatedAccountDimension, StringComparison.Ordinal))
                                {
                                    continue;
                                }
                                currentAccountDimension = dim;
                                break;
                            }
                        }
                        using (SelectDesignatedAccountDimensionDialog dialog = new SelectDesignatedAccountDimensionDialog(allDimensions, currentAccountDimension))
                        {
                            // Cancelling or choosing nothing keeps the dialog open with no change
                            // saved.
                            if ((dialog.ShowDialog(this) == DialogResult.Cancel) || (dialog.DesignatedAccountDimension == null))
                            {
                                DialogResult = DialogResult.None;
                                return;
                            }
                            accountDimensionCandidate = dialog.DesignatedAccountDimension;
                        }
                    }
                    // History records the display-name flag only when alias tables are used; after
                    // Connect, database credentials are set, so the integrated flag passed is
                    // false.
                    mruPreference.AddUsed(server, userName,
                                          !model.CredentialSettings.UseDatabaseCredentials, applicationName,
                                          databaseName, aliasTable,
                                          showMemberNameAndAliasFlag & useAliasTables);
                    mruPreference.Save();
                    // The null argument is passed as given; the account dimension is only set when
                    // one had to be chosen.
                    model.Builder.Configure(server, !model.CredentialSettings.UseDatabaseCredentials,
                                            applicationName, databaseName, useAliasTables,
                                            useAliasTables ? aliasTable : string.Empty,
                                            showMemberNameAndAliasFlag & useAliasTables, null,
                                            accountDimensionCandidate == null
                                                ? null
                                                : accountDimensionCandidate.UniqueName, operationTimeoutInMs,
                                            areCalculatedAccountsAssumedAdditive);
                    // Closes only after a successful check, since the OK button's own result was
                    // overridden below.
                    DialogResult = DialogResult.OK;
                    Close();
                };

            Action<Exception> errorAction = exception =>
            {
                if (exception != null)
                {
                    asynchLoadingTaskStatusIndicator.ErrorDetails = exception.Message;
                    asynchLoadingTaskStatusIndicator.DisplayErrorMessage = Resources.CheckingMetadataFailure;
                }
                EnableOrDisableControls();
                // Keeps the dialog open so the user can correct the selection or retry.
                DialogResult = DialogResult.None;
            };

            // The OK button sets DialogResult to OK before this handler runs; resetting it keeps
            // the form open until the success action closes it.
            DialogResult = DialogResult.None;
            if (!asynchLoadAliasTablesTaskManager.Start(startAction, successAction, errorAction))
            {
                EnableOrDisableControls();
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Cancel pressed. Stop anything pending.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            try
            {
                // Captured before cancelling, so FormClosing only blocks the close when work was
                // actually running.
                CancelClose = asynchConnectionTaskManager.IsRunning || asynchLoadAliasTablesTaskManager.IsRunning;
                asynchConnectionTaskManager.Cancel();
                asynchLoadAliasTablesTaskManager.Cancel();
            }
            finally
            {
                // Cleared in finally so the selection handlers work again even if a cancel call
                // throws.
                Connecting = false;
                LoadingDatabaseInfo = false;
            }
        }

        /// <summary>
        /// Clicked help button.
        /// </summary>
        private void OnHelp(object sender, EventArgs e)
        {
            // Uses the help namespace and the form's navigator and keyword loaded from the
            // designer resources.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this),
                          helpProvider.GetHelpKeyword(this));
        }
    }
}
