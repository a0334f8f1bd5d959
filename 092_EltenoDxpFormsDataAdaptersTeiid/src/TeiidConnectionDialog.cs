/*
 * Shows a modal dialog for entering a Teiid server, credentials, database, SSL mode and timeouts,
 * filled from an existing adapter view model, from the most recently used server entry, or from
 * defaults. Changing the server name loads that server's remembered SSL mode and databases from
 * the MRU preference, and each text change re-runs EnableOrDisableControls to gate the Connect
 * button. On Connect, the timeouts are validated, a connection string is built from the controls,
 * and a test open runs on the AsynchronousTaskManager. Only a successful open writes the values to
 * the model, records the server in the MRU list and closes the dialog with OK; failures stay in
 * the dialog and are shown on the status indicator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Teiid;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Forms.Data.Adapters.Teiid.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.Teiid
{
    internal class TeiidConnectionDialog : Form
    {
        /// <summary>
        /// View model the dialog reads on open and writes to only after a successful test
        /// connection.
        /// </summary>
        private readonly PostgreSqlBaseAdapterViewModel<TeiidAdapterBuilder> model;
        /// <summary>
        /// MRU store that supplies past servers, their databases and SSL modes, and receives the
        /// new entry after a successful connect.
        /// </summary>
        private readonly MruTeiid mruPreference;
        private readonly ICertificateFileManager certificateFileManager;
        /// <summary>
        /// Set while code fills controls, so that OnDatabaseChanged ignores the TextChanged events
        /// this causes; no other handler checks it.
        /// </summary>
        private bool updatingProgrammatically;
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
        private AsynchronousTaskManager asyncTaskManager;
        private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
        private System.Windows.Forms.Label sslModeLabel;
        private System.Windows.Forms.ComboBox sslModeComboBox;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage generalTabPage;
        private System.Windows.Forms.TabPage advancedTabPage;
        private System.Windows.Forms.Label connectionTimeoutLabel;
        private System.Windows.Forms.TextBox connectionTimeoutTextBox;
        private System.Windows.Forms.Label commandTimeoutLabel;
        private System.Windows.Forms.TextBox commandTimeoutTextBox;
        private System.Windows.Forms.ErrorProvider validateErrorProvider;

        /// <summary>
        /// mruPreference is assigned before any server combo change, because setting SelectedIndex
        /// below raises TextChanged and OnServerNameComboBoxChanged reads the MRU store. The source
        /// is chosen in order: a model that already has a data source, then the first MRU server,
        /// then plain defaults.
        /// </summary>
        public TeiidConnectionDialog(PostgreSqlBaseAdapterViewModel<TeiidAdapterBuilder> model)
            : this()
        {
            this.model = model;
            certificateFileManager = this.model.ExecutionContext.GetService<ICertificateFileManager>();

            PreferenceManager preferenceManager = model.ExecutionContext.GetService<PreferenceManager>();
            mruPreference = preferenceManager.GetPreference<MruTeiid>();

            serverNameComboBox.Items.AddRange(mruPreference.MostRecentServerEntry.Select(x => x.Server).Cast<object>().ToArray());

            if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
            {
                ApplyModelToUi();
            }
            else if (serverNameComboBox.Items.Count > 0)
            {
                serverNameComboBox.SelectedIndex = 0;
                ApplyMruToUi();
            }
            else
            {
                AssignDefaultValue();
            }

            EnableOrDisableControls();
        }

        /// <summary>
        /// Builds the controls and the SSL list; the public constructor chains here first, so the
        /// SSL items exist before any code sets their index.
        /// </summary>
        private TeiidConnectionDialog()
        {
            InitializeComponent();
            asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;

            // Items are added in SslMode order because the code converts between SelectedIndex and
            // SslMode with plain casts in both directions; reordering them would save and show the
            // wrong mode.
            sslModeComboBox.Items.Add(PostgreSqlBaseAdapter.GetSslModeName(SslMode.Disable));
            sslModeComboBox.Items.Add(PostgreSqlBaseAdapter.GetSslModeName(SslMode.Allow));
            sslModeComboBox.Items.Add(PostgreSqlBaseAdapter.GetSslModeName(SslMode.Prefer));
            sslModeComboBox.Items.Add(PostgreSqlBaseAdapter.GetSslModeName(SslMode.Require));
            sslModeComboBox.Items.Add(PostgreSqlBaseAdapter.GetSslModeName(SslMode.VerifyCA));
            sslModeComboBox.Items.Add(PostgreSqlBaseAdapter.GetSslModeName(SslMode.VerifyFull));
            sslModeComboBox.SelectedIndex = 0;
        }

        private void ApplyModelToUi()
        {
            updatingProgrammatically = true;
            if (!string.IsNullOrEmpty(model.Builder.DataSource))
            {
                // The server text is set before the credentials because it raises
                // OnServerNameComboBoxChanged, which empties the username and password boxes;
                // filling them afterwards keeps the model's values.
                serverNameComboBox.Text = model.Builder.DataSource;

                usernameTextBox.Text = model.CredentialSettings.UserId ?? string.Empty;
                passwordTextBox.Text = model.CredentialSettings.Password ?? string.Empty;

            }
            else if (serverNameComboBox.Items.Count > 0)
            {
                serverNameComboBox.SelectedIndex = 0;
            }

            connectionTimeoutTextBox.Text = model.Builder.ConnectionTimeout.ToString(CultureInfo.CurrentCulture);
            commandTimeoutTextBox.Text = model.Builder.CommandTimeout.ToString(CultureInfo.CurrentCulture);

            // Relies on the SSL item order matching the SslMode values.
            sslModeComboBox.SelectedIndex = (int)model.Builder.SslMode;
            updatingProgrammatically = false;
        }

        private void EnableOrDisableControls()
        {
            // While a connection test runs, every input is disabled, so the values SaveUiToModel
            // later reads cannot change mid-test.
            bool busy = asyncTaskManager.IsRunning;
            bool hasServerName = !string.IsNullOrWhiteSpace(serverNameComboBox.Text);

            serverNameComboBox.Enabled = !busy;
            sslModeComboBox.Enabled = !busy;

            passwordTextBox.Enabled = usernameTextBox.Enabled = !busy;
            databasesComboBox.Enabled = !busy;
            // Connect needs a server, a database, a username and a password, each non-empty; for
            // example a blank password keeps it disabled even when everything else is filled.
            connectButton.Enabled = !busy && !string.IsNullOrEmpty(this.serverNameComboBox.Text) && (!string.IsNullOrEmpty(this.databasesComboBox.Text) &&
                                                                  !string.IsNullOrEmpty(this.usernameTextBox.Text)) && !string.IsNullOrEmpty(passwordTextBox.Text);
            helpButton.Enabled = !busy;
            AcceptButton = connectButton;

            // The timeout boxes use a whitespace check, so a server name of only spaces leaves
            // them disabled.
            connectionTimeoutTextBox.Enabled = !busy && hasServerName;
            commandTimeoutTextBox.Enabled = !busy && hasServerName;
        }

        /// <summary>
        /// The database name is trimmed here but the server name is passed as typed.
        /// </summary>
        private string BuildConnectionStringFromUi()
        {
            AdapterCredentialsValue adapterCredentialsValue = new AdapterCredentialsValue(usernameTextBox.Text, passwordTextBox.Text);

            var csb = TeiidAdapter.BuildConnectionString(TeiidAdapterFactory.InstalledDriver,
                adapterCredentialsValue,
                serverNameComboBox.Text,
                databasesComboBox.Text.Trim(),
                (SslMode)sslModeComboBox.SelectedIndex,
                null,
                certificateFileManager);

            return csb.ConnectionString;
        }

        /// <summary>
        /// Runs only inside the success callback, after CheckValidateInput has accepted both
        /// timeouts, so int.Parse gets text that already parsed as a non-negative integer.
        /// </summary>
        private void SaveUiToModel()
        {
            model.Builder.DataSource = serverNameComboBox.Text;
            // The dialog always stores database credentials; the MRU entry's IntegratedMode is
            // derived from this flag and is therefore recorded as false.
            model.CredentialSettings.UseDatabaseCredentials = true;
            model.CredentialSettings.UserId = usernameTextBox.Text;
            model.CredentialSettings.Password = passwordTextBox.Text;


            model.Builder.Database = databasesComboBox.Text;
            model.Builder.SslMode = (SslMode)sslModeComboBox.SelectedIndex;

            model.Builder.ConnectionTimeout = int.Parse(connectionTimeoutTextBox.Text, CultureInfo.CurrentCulture);
            model.Builder.CommandTimeout = int.Parse(commandTimeoutTextBox.Text, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Each server change reloads the SSL mode, refills the database list with that server's
        /// remembered databases (selecting the first), clears the credentials and any earlier error
        /// message.
        /// </summary>
        private void OnServerNameComboBoxChanged(object sender, EventArgs e)
        {
            ApplyMruToUi();

            updatingProgrammatically = true;

            string serverName = serverNameComboBox.Text.Trim();
            List<String> mostRecentDatabaseId = mruPreference.GetMostRecentDatabaseOnServer(serverName);
            // Read again after ApplyMruToUi so the SSL choice matches the trimmed server name even
            // if the earlier call changed it.
            sslModeComboBox.SelectedIndex = (int)mruPreference.GetMostRecentSslMode(serverName);

            databasesComboBox.Text = string.Empty;
            databasesComboBox.Items.Clear();

            if (mostRecentDatabaseId != null && mostRecentDatabaseId.Count > 0)
            {
                databasesComboBox.Items.AddRange(mostRecentDatabaseId.ToArray());
                databasesComboBox.SelectedItem = mostRecentDatabaseId.FirstOrDefault();
            }

            usernameTextBox.Text = string.Empty;
            passwordTextBox.Text = string.Empty;
            updatingProgrammatically = false;

            asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Empty;

            EnableOrDisableControls();
        }

        private void UsernameTextBoxTextChanged(object sender, EventArgs e)
        {
            EnableOrDisableControls();
        }

        /// <summary>
        /// Ignores changes made while updatingProgrammatically is set, so refilling the list does
        /// not trigger a refresh mid-update.
        /// </summary>
        private void OnDatabaseChanged(object sender, EventArgs e)
        {
            if (updatingProgrammatically)
            {
                return;
            }

            EnableOrDisableControls();
        }

        /// <summary>
        /// Input is checked on the UI thread, and the connection string is built here too, so the
        /// background action only captures a string and touches no controls.
        /// </summary>
        private void OnConnect(object sender, EventArgs e)
        {
            if (!this.CheckValidateInput())
            {
                // Keeps the dialog open while the error icons are shown.
                DialogResult = DialogResult.None;
                return;
            }

            string tempConnectionString = this.BuildConnectionStringFromUi();
            Action backgroundAction = () =>
            {
                // A non-null error is turned into an exception so the task manager sends it to
                // failureAction rather than successAction.
                DataAdapterMethodError error = PostgreSqlBaseAdapterConnection.TryOpenConnection(tempConnectionString);
                if (error != null)
                {
                    throw new DataAdapterMethodException(error);
                }
            };

            // Saving the model, updating and saving the MRU list and setting DialogResult happen
            // only after the test open succeeded; setting OK closes the modal dialog.
            Action successAction = () =>
            {
                this.SaveUiToModel();

                MruTeiid.RecentServer recentServer = new MruTeiid.RecentServer()
                {
                    Server = model.Builder.DataSource,
                    IntegratedMode = !model.CredentialSettings.UseDatabaseCredentials,
                    DatabaseString = model.Builder.Database,
                    SslMode = model.Builder.SslMode.ToString()
                };

                mruPreference.AddUsed(model.Builder.DataSource, recentServer);
                mruPreference.Save();

                DialogResult = DialogResult.OK;
            };

            Action<Exception> failureAction = exception =>
            {
                DataAdapterMethodException methodException = exception as DataAdapterMethodException;
                if (methodException != null)
                {
                    string fullMsg = methodException.Error.GetErrorDetails();
                    // When the details contain the code 3D000, the displayed message starts seven
                    // characters before its first occurrence; otherwise the error's short display
                    // message is used.
                    int indexOfMessage = fullMsg.IndexOf("3D000", StringComparison.CurrentCulture);
                    if (indexOfMessage >= 0)
                    {
                        string subMessage = fullMsg.Substring(indexOfMessage - 7);
                        asynchronousTaskStatusIndicator.DisplayErrorMessage = subMessage;
                    }
                    else
                    {
                        asynchronousTaskStatusIndicator.DisplayErrorMessage = methodException.Error.GetShortDisplayMessage();
                    }
                    asynchronousTaskStatusIndicator.ErrorDetails = methodException.Error.GetErrorDetails();
                }
                else if (exception != null)
                {
                    asynchronousTaskStatusIndicator.DisplayErrorMessage = exception.Message;
                    asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
                }
                else
                {
                    asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
                    asynchronousTaskStatusIndicator.ErrorDetails = null;
                }
                // The database list is emptied after any failure.
                databasesComboBox.Items.Clear();
                EnableOrDisableControls();
            };

            // If the manager does not start the task, the controls are refreshed so the form does
            // not stay in a busy state.
            if (!asyncTaskManager.Start(backgroundAction, successAction, failureAction))
            {
                EnableOrDisableControls();
            }
        }

        /// <summary>
        /// The cancel button has DialogResult Cancel, so a click normally closes the dialog; while
        /// a test is running it is reset to None so the dialog stays open and only the task is
        /// cancelled.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            if (asyncTaskManager.IsRunning)
            {
                DialogResult = DialogResult.None;
                asyncTaskManager.Cancel();
            }
        }

        /// <summary>
        /// Shows the context-sensitive help for this control based on the help provider settings for the control.
        /// </summary>
        private void OnHelp(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void OnPasswordTextBox_TextChanged(object sender, EventArgs e)
        {
            EnableOrDisableControls();
        }


        /// <summary>
        /// Applies the remembered SSL mode for the trimmed server name, and for an integrated-mode
        /// entry fills in the current Windows domain and user and a ten-asterisk placeholder
        /// password. It then calls AssignDefaultValue.
        /// </summary>
        private void ApplyMruToUi()
        {
            sslModeComboBox.SelectedIndex = (int)mruPreference.GetMostRecentSslMode(serverNameComboBox.Text.Trim());

            MruTeiid.RecentServer mostRecentServerEntry = mruPreference.GetMostRecent(serverNameComboBox.Text.Trim());
            if (mostRecentServerEntry != null)
            {
                if (mostRecentServerEntry.IntegratedMode)
                {
                    usernameTextBox.Text = Localization.FormatInvariant("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
                    passwordTextBox.Text = new string('*', 10);
                }
                else
                {
                    usernameTextBox.Text = string.Empty;
                    passwordTextBox.Text = string.Empty;
                }
            }

            AssignDefaultValue();
        }

        /// <summary>
        /// Timeout defaults are 120 for the connection and 1800 for commands.
        /// </summary>
        private void AssignDefaultValue()
        {
            usernameTextBox.Text = string.Empty;
            passwordTextBox.Text = string.Empty;
            connectionTimeoutTextBox.Text = 120.ToString(CultureInfo.CurrentCulture);
            commandTimeoutTextBox.Text = 1800.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Both timeouts are always checked, so both boxes can show an error icon at once. Text
        /// that does not parse or is negative fails; for example "abc" and "-5" are rejected while
        /// "0" is accepted.
        /// </summary>
        private bool CheckValidateInput()
        {
            validateErrorProvider.Clear();
            bool checkValidate = true;

            int defaultTimeout;

            if (!int.TryParse(connectionTimeoutTextBox.Text, out defaultTimeout) || defaultTimeout < 0)
            {
                SetErrorProvider(connectionTimeoutTextBox);
                checkValidate = false;
            }

            if (!int.TryParse(commandTimeoutTextBox.Text, out defaultTimeout) || defaultTimeout < 0)
            {
                SetErrorProvider(commandTimeoutTextBox);
                checkValidate = false;
            }

            return checkValidate;
        }

        private void SetErrorProvider(Control control)
        {
            // Index 1 is the advanced tab, the second page added to tabControl, which holds both
            // timeout boxes.
            tabControl.SelectedIndex = 1;
            control.Focus();
            // A negative padding draws the icon over the right edge of the box instead of outside
            // it.
            validateErrorProvider.SetIconPadding(control, -17);
            validateErrorProvider.SetError(control, Resources.ValidateInputMsg);
        }

        /// <summary>
        /// components owns the task manager, the status indicator and the error provider, because
        /// they were created with it in InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls from the resource file and wires their event handlers.
        /// The SSL combo uses DropDownList, so only the listed modes can be chosen.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TeiidConnectionDialog));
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
            this.helpProvider = new DxpHelpProvider();
            this.connectionTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.commandTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
            this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
            this.sslModeLabel = new System.Windows.Forms.Label();
            this.sslModeComboBox = new System.Windows.Forms.ComboBox();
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
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.OnCancel);
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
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
            this.usernameTextBox.TextChanged += new System.EventHandler(this.UsernameTextBoxTextChanged);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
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
            // asynchronousTaskStatusIndicator
            // 
            resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
            this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
            this.asynchronousTaskStatusIndicator.ErrorDetails = null;
            this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
            // 
            // sslModeLabel
            // 
            resources.ApplyResources(this.sslModeLabel, "sslModeLabel");
            this.sslModeLabel.Name = "sslModeLabel";
            // 
            // sslModeComboBox
            // 
            resources.ApplyResources(this.sslModeComboBox, "sslModeComboBox");
            this.sslModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sslModeComboBox.FormattingEnabled = true;
            this.sslModeComboBox.Name = "sslModeComboBox";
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
            // advancedTabPage
            // 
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
            // TeiidConnectionDialog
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
            this.Name = "TeiidConnectionDialog";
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
    }
}
