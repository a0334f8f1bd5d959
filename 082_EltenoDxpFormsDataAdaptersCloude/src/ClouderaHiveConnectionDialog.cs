/*
 * Shows a modal WinForms dialog that edits a Hive adapter model's connection settings: server,
 * authentication mechanism, credentials, Kerberos fields, Thrift transport and HTTP path, and the
 * database. The public constructor first runs the private one, which builds the controls and fills
 * the mechanism and transport lists. It then loads values from the model, or from the
 * most-recently-used server history, into the controls. Every change handler ends in
 * EnableOrDisableControls, which recomputes which controls and buttons are enabled. Connect
 * fetches database names in a background task, and OK writes the controls back into the model and
 * records a history entry. Two flags are shared by all handlers: databasesUpToDate and
 * updatingProgrammatically.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.ClouderaHive;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.ClouderaHive.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using AdapterResources = Elteno.Dxp.Data.Adapters.ClouderaHive.Properties.Resources;

namespace Elteno.Dxp.Forms.Data.Adapters.ClouderaHive
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal class ClouderaHiveConnectionDialog : Form
    {
        /// <summary>
        /// Server history. ApplyModelToUI and the server-name handler read it, and OnOk adds to it
        /// and saves it.
        /// </summary>
        private readonly MruClouderaHive mruPreference;
        private readonly ClouderaHiveAdapterViewModel model;
        /// <summary>
        /// Becomes true only after a successful database fetch. It is cleared when the server or
        /// mechanism changes or when a fetch fails, and it gates both the database list and the OK
        /// button.
        /// </summary>
        private bool databasesUpToDate = false;
        /// <summary>
        /// Set while code assigns control values, so the change handlers return early instead of
        /// clearing fields or overwriting them from history.
        /// </summary>
        private bool updatingProgrammatically;

        private IContainer components;
        private Label serverNameLabel;
        private ComboBox serverNameComboBox;
        private Button connectButton;
        private Button cancelButton;
        private Button okButton;
        private ComboBox databasesComboBox;
        private Label databaseLabel;
        private Button helpButton;
        private DxpHelpProvider helpProvider;
        private AsynchronousTaskManager asyncTaskManager;
        private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
        private TextBox usernameTextBox;
        private Label usernamelabel;
        private ComboBox mechanismComboBox;
        private Label authenticationLabel;
        private TextBox passwordTextBox;
        private Label passwordLabel;
        private TextBox realmTextBox;
        private TextBox serviceNameTextBox;
        private Label serviceNameLabel;
        private TextBox hostFQDNTextBox;
        private Label hostFQDNLabel;
        private Label realmLabel;
        private TabControl tabControl1;
        private TabPage generalTabPage;
        private TabPage advancedTabPage;
        private TextBox httpPathTextBox;
        private Label httpPathLabel;
        private ComboBox transportModeComboBox;
        private Label transportModeLabel;

        /// <summary>
        /// The model's execution context must supply a PreferenceManager. ApplyModelToUI runs
        /// before EnableOrDisableControls so that the enabled states reflect the loaded values.
        /// </summary>
        public ClouderaHiveConnectionDialog(ClouderaHiveAdapterViewModel model)
            : this()
        {
            this.model = model;
            var preferences = model.ExecutionContext.GetService<PreferenceManager>();
            mruPreference = preferences.GetPreference<MruClouderaHive>();
            ApplyModelToUI();
            EnableOrDisableControls();
        }

        /// <summary>
        /// Used by the visual designer.
        /// </summary>
        private ClouderaHiveConnectionDialog()
        {
            InitializeComponent();

            asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
            mechanismComboBox.DisplayMember = "DisplayName";
            // The mechanism list keeps the order of All. EnableOrDisableControls and SaveUIToModel
            // treat indexes 0 to 4 as none, Kerberos, user name, user name with password, and user
            // name with password over SSL.
            mechanismComboBox.Items.AddRange(new ClouderaHiveAuthenticationMethods().All.ToArray());
            mechanismComboBox.SelectedIndex = 0;
            // InitializeComponent already added two resource items, so the list is cleared and
            // rebuilt. The order Binary, Sasl, Http gives indexes 0, 1 and 2, and the casts to
            // ThriftTransportType rely on the enum numbering matching that order.
            transportModeComboBox.Items.Clear();
            transportModeComboBox.Items.Add(AdapterResources.TransportModeBinary);
            transportModeComboBox.Items.Add(AdapterResources.TransportModeSasl);
            transportModeComboBox.Items.Add(AdapterResources.TransportModeHttp);
            transportModeComboBox.SelectedIndex = 1;
        }

        /// <summary>
        /// Returns the selected item itself, cast to the method type that
        /// BuildConnectionStringFromUi compares against the static method instances.
        /// </summary>
        private DataAdapterAuthenticationMethod AuthMode
        {
            get { return (DataAdapterAuthenticationMethod)mechanismComboBox.SelectedItem; }
            set { mechanismComboBox.SelectedItem = value; }
        }

        /// <summary>
        /// Runs when the mechanism changes. It clears the credential and Kerberos fields and the
        /// database list, but leaves the server name and HTTP path unchanged.
        /// </summary>
        private void ClearControlsValue()
        {
            realmTextBox.Text = string.Empty;
            hostFQDNTextBox.Text = string.Empty;
            serviceNameTextBox.Text = string.Empty;
            usernameTextBox.Text = string.Empty;
            passwordTextBox.Text = string.Empty;
            databasesComboBox.Items.Clear();
        }

        /// <summary>
        /// Maps the transport enum back to a list index. Any value other than Binary or Http
        /// selects index 1, which is SASL.
        /// </summary>
        private void SetTransportModeComboBox(ThriftTransportType transportType)
        {
            switch (transportType)
            {
                case ThriftTransportType.Binary:
                    transportModeComboBox.SelectedIndex = 0;
                    break;
                case ThriftTransportType.Http:
                    transportModeComboBox.SelectedIndex = 2;
                    break;
                case ThriftTransportType.Sasl:
                default:
                    transportModeComboBox.SelectedIndex = 1;
                    break;
            }
        }

        /// <summary>
        /// Picks one of three sources. A model with a data source wins, then the newest history
        /// entry, and otherwise the mechanism falls back to index 0.
        /// </summary>
        private void ApplyModelToUI()
        {
            serverNameComboBox.Items.AddRange(mruPreference.MostRecentServers.ToArray());

            if (!string.IsNullOrEmpty(model.Builder.DataSource))
            {
                // The flag stops the mechanism handler from wiping the fields being loaded, and
                // stops the server handler from replacing them with history values.
                updatingProgrammatically = true;
                serverNameComboBox.Text = model.Builder.DataSource;
                mechanismComboBox.SelectedItem = model.Builder.AuthenticationMethod;
                SetTransportModeComboBox(model.Builder.TransportMode);
                httpPathTextBox.Text = model.Builder.HttpPath;
                usernameTextBox.Text = model.CredentialSettings.UserId;
                passwordTextBox.Text = model.CredentialSettings.Password;
                realmTextBox.Text = model.Builder.Realm;
                hostFQDNTextBox.Text = model.Builder.HostFqdn;
                serviceNameTextBox.Text = model.Builder.ServiceName;
                updatingProgrammatically = false;
            }
            else if (serverNameComboBox.Items.Count > 0)
            {
                var serverHistory = mruPreference.GetMostRecent();
                if (serverHistory != null)
                {
                    // This assignment is not guarded by the flag, so OnServerNameComboBoxChanged
                    // runs and restores that server's mechanism and Kerberos fields from history.
                    serverNameComboBox.Text = serverHistory.Server;
                }
            }
            else
            {
                mechanismComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Recomputes every enabled state from the current controls, the running task and
        /// databasesUpToDate. It also chooses the AcceptButton.
        /// </summary>
        private void EnableOrDisableControls()
        {
            var executing = asyncTaskManager.IsRunning;

            serverNameComboBox.Enabled = !executing;
            mechanismComboBox.Enabled = !executing;

            // Bool expression to perfrom the Boolean comparision for only once for each of mechanism combo box seleted indexes.
            var isNoAuthentication = mechanismComboBox.SelectedIndex == 0;
            var isKerbrosAuthentication = mechanismComboBox.SelectedIndex == 1;
            var isUsernameAuthentication = mechanismComboBox.SelectedIndex == 2;
            var isUsernamePasswordAuthentication = mechanismComboBox.SelectedIndex == 3;
            var isUsernamePasswordSslAuthentication = mechanismComboBox.SelectedIndex == 4;

            var transportModeHttpSelected = transportModeComboBox.SelectedIndex == 2;

            // The HTTP path box is enabled whenever the HTTP transport (index 2) is selected.
            httpPathTextBox.Enabled = transportModeHttpSelected;
            realmTextBox.Enabled = !executing && isKerbrosAuthentication;
            hostFQDNTextBox.Enabled = !executing && isKerbrosAuthentication;
            serviceNameTextBox.Enabled = !executing && isKerbrosAuthentication;
            usernameTextBox.Enabled = !executing && (isUsernameAuthentication || isUsernamePasswordAuthentication || isUsernamePasswordSslAuthentication);
            passwordTextBox.Enabled = !executing && (isUsernamePasswordAuthentication || isUsernamePasswordSslAuthentication);

            // Connect needs a server part before any colon, a non-blank path when HTTP is
            // selected, and the fields the mechanism needs. For example, ":" splits to no entries
            // and disables Connect, while "host:10000" enables it. The user-name modes need only a
            // user name, not a password, and Kerberos needs realm, host FQDN and service name.
            connectButton.Enabled = !executing
                                    && !string.IsNullOrEmpty(serverNameComboBox.Text) && serverNameComboBox.Text.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries).Length > 0
                                    && (!transportModeHttpSelected || !string.IsNullOrWhiteSpace(httpPathTextBox.Text))
                                    && (isNoAuthentication
                                        ? true
                                        : ((isUsernameAuthentication || isUsernamePasswordAuthentication || isUsernamePasswordSslAuthentication) && !string.IsNullOrEmpty(usernameTextBox.Text))
                                          || (isKerbrosAuthentication && !string.IsNullOrEmpty(realmTextBox.Text) && !string.IsNullOrEmpty(hostFQDNTextBox.Text) && !string.IsNullOrEmpty(serviceNameTextBox.Text)));

            databasesComboBox.Enabled = !executing && databasesUpToDate;
            // OK also needs a chosen database, so Enter triggers Connect until a fetch has filled
            // the list.
            okButton.Enabled = !executing && databasesUpToDate && !string.IsNullOrEmpty(databasesComboBox.Text);
            helpButton.Enabled = !executing;

            // Set the accept button depending on the current state
            AcceptButton = okButton.Enabled ? okButton : (IButtonControl)connectButton;
        }

        private string BuildConnectionStringFromUi()
        {
            var authenticationMethod = AuthMode;
            // A credential is passed only for the three user-name modes. The other modes pass
            // null, although the Kerberos text boxes are always passed.
            var credential = (authenticationMethod == ClouderaHiveAuthenticationMethods.UserNameAuthentication)
                             || (authenticationMethod == ClouderaHiveAuthenticationMethods.UserNamePasswordAuthentication)
                             || (authenticationMethod == ClouderaHiveAuthenticationMethods.UserNamePasswordWithSslAuthentication)
                ? new AdapterCredentialsValue(usernameTextBox.Text, passwordTextBox.Text)
                : null;

            var transportMode = (ThriftTransportType)transportModeComboBox.SelectedIndex;
            var httpPath = httpPathTextBox.Text;

            return ClouderaHiveAdapter.BuildConnectionString(authenticationMethod, credential, serverNameComboBox.Text, string.Empty, realmTextBox.Text, hostFQDNTextBox.Text, serviceNameTextBox.Text, transportMode, httpPath);
        }

        private void ConnectAndRefreshDatabaseList()
        {
            var connectionString = BuildConnectionStringFromUi();
            List<string> databases = null;
            // The remembered database is looked up by the exact server text. Both it and the
            // connection string are taken before Start, so the task works with values fixed at the
            // moment of the click.
            var history = mruPreference.GetMostRecent(serverNameComboBox.Text);
            var defaultDatabase = history != null ? history.Database : string.Empty;
            if (
                !asyncTaskManager.Start(() =>
                     {
                         var error = ClouderaHiveAdapterConnection.ConnectAndGetDatabaseNames(connectionString, out databases);
                         if (error != null)
                         {
                             // Wraps the returned error so the failure handler can show its short
                             // message and its details.
                             throw new DataAdapterMethodException(error);
                         }

                         // If the remembered database is missing, the first name is used instead,
                         // or null when the list is empty. For example, history "sales" against
                         // ["default","web"] gives "default".
                         if (!databases.Contains(defaultDatabase))
                         {
                             defaultDatabase = databases.FirstOrDefault();
                         }
                     },
                     () =>
                     {
                         // Success
                         databasesComboBox.Items.Clear();
                         // Runs on success. It fills the list, selects the default, marks the list
                         // current and moves focus to the database list.
                         databasesComboBox.Items.AddRange(databases.ToArray());
                         databasesComboBox.SelectedItem = defaultDatabase;
                         databasesUpToDate = true;
                         EnableOrDisableControls();
                         databasesComboBox.Select();
                         databasesComboBox.Focus();
                     },
                     exception =>
                     {
                         // Runs on failure. Adapter errors, other exceptions and a null exception
                         // (the cancel case) each set the indicator differently. In every case the
                         // stale list is cleared and databasesUpToDate is reset.
                         var dataAdapterException = exception as DataAdapterMethodException;
                         if (dataAdapterException != null)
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
                             // cancelled
                             asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
                             asynchronousTaskStatusIndicator.ErrorDetails = null;
                         }

                         databasesUpToDate = false;
                         databasesComboBox.Items.Clear();
                         EnableOrDisableControls();
                     }))
            {
                // The controls are recomputed only when Start reports true, so their enabled
                // states reflect the started task.
                EnableOrDisableControls();
            }
        }

        /// <summary>
        /// Chooses the saved fields by mechanism index and passes null for fields that mode does
        /// not use, so the model keeps only the current mode's values. The user-name-only mode
        /// stores an empty password, not null.
        /// </summary>
        private void SaveUIToModel()
        {
            var dataSource = serverNameComboBox.Text;
            var database = databasesComboBox.Text;
            var userName = usernameTextBox.Text;
            var password = passwordTextBox.Text;
            var httpPath = httpPathTextBox.Text;

            switch (mechanismComboBox.SelectedIndex)
            {
                case 0:
                    SaveUIToModel(dataSource, database, ClouderaHiveAuthenticationMethods.NoAuthentication,
                                  null, null, null,
                                  null, null, httpPath);
                    break;
                case 1:
                    SaveUIToModel(dataSource, database, ClouderaHiveAuthenticationMethods.KerberosAuthentication,
                                  null, null, realmTextBox.Text,
                                  hostFQDNTextBox.Text, serviceNameTextBox.Text, httpPath);
                    break;
                case 2:
                    SaveUIToModel(dataSource, database, ClouderaHiveAuthenticationMethods.UserNameAuthentication,
                                  userName, string.Empty, null,
                                  null, null, httpPath);
                    break;
                case 3:
                    SaveUIToModel(dataSource, database, ClouderaHiveAuthenticationMethods.UserNamePasswordAuthentication,
                                  userName, password, null,
                                  null, null, httpPath);
                    break;
                case 4:
                    SaveUIToModel(dataSource, database, ClouderaHiveAuthenticationMethods.UserNamePasswordWithSslAuthentication,
                                  userName, password, null,
                                  null, null,httpPath);
                    break;
            }
            // If the index is outside 0 to 4, no case matches and this line is the only write to
            // the model.
            model.Builder.Database = databasesComboBox.Text;
        }

        /// <summary>
        /// Overwrites every connection field on the model. The transport is read directly from the
        /// list index, not from a parameter.
        /// </summary>
        private void SaveUIToModel(string dataSource, string database, DataAdapterAuthenticationMethod authenticationMethod, string userName,
            string password, string realm, string hostFqdn, string serviceName, string httpPath)
        {
            model.Builder.DataSource = dataSource;
            model.Builder.Database = database;
            model.Builder.AuthenticationMethod = authenticationMethod;
            model.CredentialSettings.UserId = userName;
            model.CredentialSettings.Password = password;
            model.Builder.Realm = realm;
            model.Builder.HostFqdn = hostFqdn;
            model.Builder.ServiceName = serviceName;
            model.Builder.TransportMode = (ThriftTransportType) transportModeComboBox.SelectedIndex;
            model.Builder.HttpPath = httpPath;
        }

        /// <summary>
        /// Connects automatically on load only when the model names a server and, if database
        /// credentials are used, also has a user id. Otherwise the user must click Connect.
        /// </summary>
        private void ClouderaHiveConnectionDialogLoad(object sender, EventArgs e)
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

            // A history match on the exact text restores the mechanism and Kerberos fields. The
            // flag keeps the mechanism handler from clearing them.
            var history = mruPreference.GetMostRecent(serverNameComboBox.Text);
            if (history != null)
            {
                updatingProgrammatically = true;
                var authMode = new ClouderaHiveAuthenticationMethods().Require(history.AuthenticationMode);
                mechanismComboBox.SelectedItem = authMode;
                realmTextBox.Text = history.KbrRealm;
                hostFQDNTextBox.Text = history.KrbHostFQDN;
                serviceNameTextBox.Text = history.KrbServiceName;
                updatingProgrammatically = false;
            }

            // Any server change makes the database list stale. The flag makes OnDatabaseChanged
            // ignore the clearing.
            updatingProgrammatically = true;
            databasesComboBox.Items.Clear();
            databasesUpToDate = false;
            updatingProgrammatically = false;

            EnableOrDisableControls();
        }

        private void OnMechanismComboBoxChanged(object sender, EventArgs e)
        {
            if (updatingProgrammatically)
            {
                return;
            }

            // The old credentials and database list no longer fit the new mechanism, so they are
            // discarded.
            ClearControlsValue();
            databasesUpToDate = false;
            EnableOrDisableControls();            
        }

        private void OnTransportModeComboBoxChanged(object sender, EventArgs e)
        {            
            if (updatingProgrammatically)
            {
                return;
            }
            // Leaving HTTP empties the path, so a stale path is not saved or sent for the other
            // transports.
            if (transportModeComboBox.SelectedIndex != 2)
            {
                httpPathTextBox.Clear();
            }
            EnableOrDisableControls();            
        }

        /// <summary>
        /// InitializeComponent also wires this handler to the realm, host FQDN and service name
        /// boxes.
        /// </summary>
        private void OnUsernameTextBoxChanged(object sender, EventArgs e)
        {
            EnableOrDisableControls();            
        }

        private void OnPasswordTextBoxChanged(object sender, EventArgs e)
        {
            EnableOrDisableControls();            
        }

        private void OnHttpPathTextBoxChanged(object sender, EventArgs e)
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
        /// The OK button's DialogResult closes the dialog after this handler. The history entry is
        /// built from the model after saving, so fields unused by the chosen mode are stored as
        /// null. The mechanism is stored as text, which the server handler turns back into a method
        /// through Require.
        /// </summary>
        private void OnOk(object sender, EventArgs eventArgs)
        {
            SaveUIToModel();
            mruPreference.AddMostRecent(new MruClouderaHive.RecentServer()
                                {
                                    Server = model.Builder.DataSource,
                                    Database = model.Builder.Database,
                                    AuthenticationMode = model.Builder.AuthenticationMethod.ToString(),
                                    KrbHostFQDN = model.Builder.HostFqdn,
                                    KbrRealm = model.Builder.Realm,
                                    KrbServiceName = model.Builder.ServiceName
                                });
            mruPreference.Save();
        }

        private void OnCancel(object sender, EventArgs eventArgs)
        {
            // The cancel button normally closes the dialog. While a fetch runs, DialogResult None
            // keeps the dialog open and only the task is cancelled.
            if (asyncTaskManager.IsRunning)
            {
                DialogResult=DialogResult.None;
                asyncTaskManager.Cancel();
            }            
        }

        private void OnHelp(object sender, EventArgs eventArgs)
        {
            // Opens help using the namespace, navigator and keyword that InitializeComponent set
            // on the help provider.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the task manager and status indicator, which InitializeComponent
            // created with it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout from resources and wires the handlers. It sets AcceptButton to OK,
        /// which EnableOrDisableControls later reassigns, and adds two transport items that the
        /// private constructor replaces.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(ClouderaHiveConnectionDialog));
            this.serverNameLabel = new Label();
            this.serverNameComboBox = new ComboBox();
            this.connectButton = new Button();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.databasesComboBox = new ComboBox();
            this.databaseLabel = new Label();
            this.helpButton = new Button();
            this.helpProvider = new DxpHelpProvider();
            this.mechanismComboBox = new ComboBox();
            this.authenticationLabel = new Label();
            this.passwordTextBox = new TextBox();
            this.passwordLabel = new Label();
            this.realmTextBox = new TextBox();
            this.serviceNameTextBox = new TextBox();
            this.serviceNameLabel = new Label();
            this.hostFQDNTextBox = new TextBox();
            this.hostFQDNLabel = new Label();
            this.realmLabel = new Label();
            this.asyncTaskManager = new AsynchronousTaskManager(this.components);
            this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(this.components);
            this.usernameTextBox = new TextBox();
            this.usernamelabel = new Label();
            this.tabControl1 = new TabControl();
            this.generalTabPage = new TabPage();
            this.advancedTabPage = new TabPage();
            this.httpPathTextBox = new TextBox();
            this.httpPathLabel = new Label();
            this.transportModeComboBox = new ComboBox();
            this.transportModeLabel = new Label();
            this.tabControl1.SuspendLayout();
            this.generalTabPage.SuspendLayout();
            this.advancedTabPage.SuspendLayout();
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
            this.serverNameComboBox.TextChanged += new EventHandler(this.OnServerNameComboBoxChanged);
            // 
            // connectButton
            // 
            resources.ApplyResources(this.connectButton, "connectButton");
            this.connectButton.Name = "connectButton";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new EventHandler(this.OnConnectClicked);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.OnCancel);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OnOk);
            // 
            // databasesComboBox
            // 
            resources.ApplyResources(this.databasesComboBox, "databasesComboBox");
            this.databasesComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.databasesComboBox.DropDownWidth = 332;
            this.databasesComboBox.FormattingEnabled = true;
            this.databasesComboBox.Name = "databasesComboBox";
            this.databasesComboBox.SelectedIndexChanged += new EventHandler(this.OnDatabaseChanged);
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
            this.helpButton.Click += new EventHandler(this.OnHelp);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // mechanismComboBox
            // 
            resources.ApplyResources(this.mechanismComboBox, "mechanismComboBox");
            this.mechanismComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.mechanismComboBox.FormattingEnabled = true;
            this.mechanismComboBox.Name = "mechanismComboBox";
            this.mechanismComboBox.SelectedIndexChanged += new EventHandler(this.OnMechanismComboBoxChanged);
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
            this.passwordTextBox.TextChanged += new EventHandler(this.OnPasswordTextBoxChanged);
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
            this.realmTextBox.TextChanged += new EventHandler(this.OnUsernameTextBoxChanged);
            // 
            // serviceNameTextBox
            // 
            resources.ApplyResources(this.serviceNameTextBox, "serviceNameTextBox");
            this.serviceNameTextBox.Name = "serviceNameTextBox";
            this.serviceNameTextBox.TextChanged += new EventHandler(this.OnUsernameTextBoxChanged);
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
            this.hostFQDNTextBox.TextChanged += new EventHandler(this.OnUsernameTextBoxChanged);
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
            // asynchronousTaskStatusIndicator
            // 
            resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
            this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
            this.asynchronousTaskStatusIndicator.ErrorDetails = null;
            this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
            // 
            // usernameTextBox
            // 
            resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.TextChanged += new EventHandler(this.OnUsernameTextBoxChanged);
            // 
            // usernamelabel
            // 
            resources.ApplyResources(this.usernamelabel, "usernamelabel");
            this.usernamelabel.Name = "usernamelabel";
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.generalTabPage);
            this.tabControl1.Controls.Add(this.advancedTabPage);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // generalTabPage
            // 
            this.generalTabPage.Controls.Add(this.serverNameLabel);
            this.generalTabPage.Controls.Add(this.realmTextBox);
            this.generalTabPage.Controls.Add(this.authenticationLabel);
            this.generalTabPage.Controls.Add(this.serviceNameTextBox);
            this.generalTabPage.Controls.Add(this.serverNameComboBox);
            this.generalTabPage.Controls.Add(this.serviceNameLabel);
            this.generalTabPage.Controls.Add(this.connectButton);
            this.generalTabPage.Controls.Add(this.hostFQDNTextBox);
            this.generalTabPage.Controls.Add(this.databasesComboBox);
            this.generalTabPage.Controls.Add(this.hostFQDNLabel);
            this.generalTabPage.Controls.Add(this.databaseLabel);
            this.generalTabPage.Controls.Add(this.realmLabel);
            this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
            this.generalTabPage.Controls.Add(this.passwordTextBox);
            this.generalTabPage.Controls.Add(this.mechanismComboBox);
            this.generalTabPage.Controls.Add(this.passwordLabel);
            this.generalTabPage.Controls.Add(this.usernamelabel);
            this.generalTabPage.Controls.Add(this.usernameTextBox);
            resources.ApplyResources(this.generalTabPage, "generalTabPage");
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.UseVisualStyleBackColor = true;
            // 
            // advancedTabPage
            // 
            this.advancedTabPage.Controls.Add(this.httpPathTextBox);
            this.advancedTabPage.Controls.Add(this.httpPathLabel);
            this.advancedTabPage.Controls.Add(this.transportModeComboBox);
            this.advancedTabPage.Controls.Add(this.transportModeLabel);
            resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
            this.advancedTabPage.Name = "advancedTabPage";
            this.advancedTabPage.UseVisualStyleBackColor = true;
            // 
            // httpPathTextBox
            // 
            resources.ApplyResources(this.httpPathTextBox, "httpPathTextBox");
            this.httpPathTextBox.Name = "httpPathTextBox";
            this.httpPathTextBox.TextChanged += new EventHandler(this.OnHttpPathTextBoxChanged);
            // 
            // httpPathLabel
            // 
            resources.ApplyResources(this.httpPathLabel, "httpPathLabel");
            this.httpPathLabel.Name = "httpPathLabel";
            // 
            // transportModeComboBox
            // 
            this.transportModeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.transportModeComboBox.FormattingEnabled = true;
            this.transportModeComboBox.Items.AddRange(new object[]
            {
                resources.GetString("transportModeComboBox.Items"),
                resources.GetString("transportModeComboBox.Items1")
            });
            resources.ApplyResources(this.transportModeComboBox, "transportModeComboBox");
            this.transportModeComboBox.Name = "transportModeComboBox";
            this.transportModeComboBox.SelectedIndexChanged += new EventHandler(this.OnTransportModeComboBoxChanged);
            // 
            // transportModeLabel
            // 
            resources.ApplyResources(this.transportModeLabel, "transportModeLabel");
            this.transportModeLabel.Name = "transportModeLabel";
            // 
            // ClouderaHiveConnectionDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClouderaHiveConnectionDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Load += new EventHandler(this.ClouderaHiveConnectionDialogLoad);
            this.tabControl1.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            this.generalTabPage.PerformLayout();
            this.advancedTabPage.ResumeLayout(false);
            this.advancedTabPage.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
