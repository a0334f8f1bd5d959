/*
 * Runs a modal connection dialog for a Spark SQL or SnappyData adapter: it loads the view model
 * and the recent-server list into the controls, keeps control enablement in step with the chosen
 * authentication mechanism, transport, SSL choice and any running connection attempt, and writes
 * the controls back to the model when OK is pressed. Connect builds a connection string from the
 * controls and, through the asynchronous task manager, fetches the server's database names. A
 * successful fetch fills the database list and sets databasesUpToDate, which OK requires. The
 * updatingProgrammatically flag is shared by the event handlers so that values the code sets
 * itself don't trigger clearing, reloading or caching.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.SparkSql;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.SparkSql.Properties;
using Elteno.Dxp.Framework.Preferences;
using DataResources = Elteno.Dxp.Data.Adapters.SparkSql.Properties.Resources;

namespace Elteno.Dxp.Forms.Data.Adapters.SparkSql
{
    /// <summary>
    /// Class of Spark SQL adapter connection form
    /// </summary>
    internal sealed partial class SparkSqlConnectionDialog : Form
    {
        /// <summary>
        /// Defaults applied at construction and again by ClearControlsValue: SSL on, with both
        /// certificate relaxations off.
        /// </summary>
        private const bool DefaultUseSsl = true;
        private const bool DefaultAllowCommonNameMismatch = false;
        private const bool DefaultAllowSelfSignedCertificate = false;

        #region Initialize class

        /// <summary>
        /// Recent-server list used to fill the server combo box and to restore settings per server;
        /// the concrete preference type depends on the builder's system.
        /// </summary>
        private readonly MruSparkSqlBase mruPreference;
        private readonly SparkSqlAdapterViewModel model;
        /// <summary>
        /// True only after a database list was fetched for the current settings; cleared when the
        /// server, mechanism or a fetch fails, and required for the database combo box and OK to be
        /// enabled.
        /// </summary>
        private bool databasesUpToDate;
        /// <summary>
        /// Set around code that changes controls itself, so that the change handlers return early
        /// instead of clearing fields, reloading from the recent list or overwriting the cached SSL
        /// options.
        /// </summary>
        private bool updatingProgrammatically;
        /// <summary>
        /// Last user-chosen state of the name-mismatch box, restored when SSL is turned back on
        /// after being turned off.
        /// </summary>
        private bool cachedAllowCommonNameMismatch;
        /// <summary>
        /// Last user-chosen state of the self-signed box, restored when SSL is turned back on after
        /// being turned off.
        /// </summary>
        private bool cachedAllowSelfSignedCertificate;

        /// <summary>
        /// The private constructor runs first, so the controls and combo items exist before the
        /// model is stored; ApplyModelToUI needs mruPreference, so the preference must be chosen
        /// before it runs.
        /// </summary>
        public SparkSqlConnectionDialog(SparkSqlAdapterViewModel model)
        : this()
        {
            this.model = model;
            var preferenceManager = model.ExecutionContext.GetService<PreferenceManager>();
            // SparkSql systems use the MruSparkSql preference; every other system value gets
            // MruSnappyData.
            this.mruPreference = model.Builder.System == SparkSqlSystem.SparkSql
                ? (MruSparkSqlBase) preferenceManager.GetPreference<MruSparkSql>()
                : preferenceManager.GetPreference<MruSnappyData>();
            ApplyModelToUI();
            // Recomputes enablement once the model values are in the controls, since
            // ApplyModelToUI may have set them with the handlers suppressed.
            EnableOrDisableControls();
        }

        /// <summary>
        /// Builds the controls and fills both combo boxes; the model and preference are not set
        /// yet, so nothing here may read them.
        /// </summary>
        private SparkSqlConnectionDialog()
        {
            InitializeComponent();
            asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;

            // Five mechanisms are offered; SetMechanismComboBox can only select values added here.
            mechanismComboBox.Items.Add(new AuthMechComboboxItem(SparkSqlAuthenticationType.NoAuthentication));
            mechanismComboBox.Items.Add(new AuthMechComboboxItem(SparkSqlAuthenticationType.KerberosAuthentication));
            mechanismComboBox.Items.Add(new AuthMechComboboxItem(SparkSqlAuthenticationType.UserNameAuthentication));
            mechanismComboBox.Items.Add(new AuthMechComboboxItem(SparkSqlAuthenticationType.UserNamePasswordAuthentication2));
            mechanismComboBox.Items.Add(new AuthMechComboboxItem(SparkSqlAuthenticationType.WindowsAzureHDInsightService));

            transportComboBox.Items.Add(new TransportModeComboboxItem(SparkSqlThriftTransportType.Default));
            transportComboBox.Items.Add(new TransportModeComboboxItem(SparkSqlThriftTransportType.Binary));
            transportComboBox.Items.Add(new TransportModeComboboxItem(SparkSqlThriftTransportType.Sasl));
            transportComboBox.Items.Add(new TransportModeComboboxItem(SparkSqlThriftTransportType.Http));

            // Selecting a mechanism raises the mechanism handler, which calls ClearControlsValue
            // and so selects the default transport too; this gives GetTransportMode a selection
            // before EnableOrDisableControls reads it.
            SetMechanismComboBox(SparkSqlAuthenticationType.NoAuthentication);
            SetTransportComboBox(SparkSqlThriftTransportType.Default);

            // Changing the SSL box from its unchecked start raises the SSL handler, which copies
            // the cached (default false) options into the two certificate boxes.
            SslCheckBox.Checked = DefaultUseSsl;
            this.allowNameMismatchCheckBox.Checked = DefaultAllowCommonNameMismatch;
            this.selfSignedcheckBox.Checked = DefaultAllowSelfSignedCertificate;
        }

        /// <summary>
        /// Accepts only whole numbers above zero: "120" passes, while "0", "-5", "1.5", "abc",
        /// empty text and values outside the int range fail.
        /// </summary>
        private static bool IsValidTimeoutInput(string timeoutInput)
        {
            int result;
            return int.TryParse(timeoutInput, out result) && result > 0;
        }

        /// <summary>
        /// Resets every mechanism-specific field, the transport, the SSL options and their caches,
        /// and empties the database list; the server name, mechanism and the two timeouts are left
        /// as they are.
        /// </summary>
        private void ClearControlsValue()
        {
            this.realmTextBox.Text = string.Empty;
            this.hostFQDNTextBox.Text = string.Empty;
            this.serviceNameTextBox.Text = string.Empty;
            this.usernameTextBox.Text = string.Empty;
            this.passwordTextBox.Text = string.Empty;
            this.httpPathtextBox.Text = string.Empty;
            this.catalogTextBox.Text = string.Empty;
            SetTransportComboBox(SparkSqlThriftTransportType.Default);
            SslCheckBox.Checked = DefaultUseSsl;
            this.allowNameMismatchCheckBox.Checked = DefaultAllowCommonNameMismatch;
            this.selfSignedcheckBox.Checked = DefaultAllowSelfSignedCertificate;
            // The caches are reset as well so that a later re-check of SSL restores the defaults,
            // not options chosen for the earlier mechanism.
            this.cachedAllowSelfSignedCertificate = DefaultAllowSelfSignedCertificate;
            this.cachedAllowCommonNameMismatch = DefaultAllowCommonNameMismatch;
            databasesComboBox.Items.Clear();
        }

        /// <summary>
        /// First throws if the value has no item in the combo box, so only the five mechanisms
        /// added in the constructor can be selected.
        /// </summary>
        private void SetMechanismComboBox(SparkSqlAuthenticationType authenticationType)
        {
            mechanismComboBox.SelectedItem = mechanismComboBox.Items.OfType<AuthMechComboboxItem>().First(x => x.Item == authenticationType);
        }

        /// <summary>
        /// Throws if the value has no item, so only the four transports added in the constructor
        /// can be selected.
        /// </summary>
        private void SetTransportComboBox(SparkSqlThriftTransportType transportMode)
        {
            transportComboBox.SelectedItem = transportComboBox.Items.OfType<TransportModeComboboxItem>().First(x => x.Item == transportMode);
        }

        /// <summary>
        /// Reads the selected item's enum value; callers rely on a transport always being selected,
        /// which the constructor ensures.
        /// </summary>
        private SparkSqlThriftTransportType GetTransportMode()
        {
            return ((TransportModeComboboxItem) transportComboBox.SelectedItem).Item;
        }

        /// <summary>
        /// Reads the selected item's enum value; a mechanism is selected from construction on.
        /// </summary>
        private SparkSqlAuthenticationType GetAuthenticationMode()
        {
            return ((AuthMechComboboxItem) mechanismComboBox.SelectedItem).Item;
        }
        #endregion

        /// <summary>
        /// Wraps a transport value so the combo box shows localized text from ToString while code
        /// reads the enum through Item.
        /// </summary>
        private class TransportModeComboboxItem
        {
            private readonly SparkSqlThriftTransportType item;

            public TransportModeComboboxItem(SparkSqlThriftTransportType item)
            {
                this.item = item;
            }

            public SparkSqlThriftTransportType Item
            {
                get { return this.item; }
            }

            /// <summary>
            /// The combo box shows this text; an enum value without a case throws instead of
            /// showing a blank entry.
            /// </summary>
            public override string ToString()
            {
                switch (this.Item)
                {
                    case SparkSqlThriftTransportType.Http:
                        return DataResources.TransportTypeHttp;
                    case SparkSqlThriftTransportType.Binary:
                        return DataResources.TransportTypeBinary;
                    case SparkSqlThriftTransportType.Sasl:
                        return DataResources.TransportTypeSasl;
                    case SparkSqlThriftTransportType.Default:
                        return DataResources.TransportTypeDefault;
                    default:
                        throw new EnumNotImplementedException<SparkSqlThriftTransportType>(this.Item);
                }
            }
        }

        /// <summary>
        /// Wraps a mechanism value so the combo box shows localized text while code reads the enum
        /// through Item.
        /// </summary>
        private class AuthMechComboboxItem
        {
            private readonly SparkSqlAuthenticationType item;

            public AuthMechComboboxItem(SparkSqlAuthenticationType item)
            {
                this.item = item;
            }

            public SparkSqlAuthenticationType Item
            {
                get { return this.item; }
            }

            /// <summary>
            /// UserNamePasswordAuthentication2 shows the UserNamePasswordAuthentication text; an
            /// unhandled value throws.
            /// </summary>
            public override string ToString()
            {
                switch (Item)
                {
                    case SparkSqlAuthenticationType.NoAuthentication:
                        return DataResources.NoAuthentication;
                    case SparkSqlAuthenticationType.UserNameAuthentication:
                        return DataResources.UserNameAuthentication;
                    case SparkSqlAuthenticationType.UserNamePasswordAuthentication2:
                        return DataResources.UserNamePasswordAuthentication;
                    case SparkSqlAuthenticationType.KerberosAuthentication:
                        return DataResources.KerberosAuthentication;
                    case SparkSqlAuthenticationType.WindowsAzureHDInsightService:
                        return DataResources.WindowsAzureHDInsightServiceAuthentication;
                    default:
                        throw new EnumNotImplementedException<SparkSqlAuthenticationType>(this.Item);
                }
            }
        }

        /// <summary>
        /// Run when the form is initialized. Will update the form with any existing settings.
        /// </summary>
        private void ApplyModelToUI()
        {
            // Recent servers are offered in the drop-down in whatever order the preference returns
            // them.
            serverNameComboBox.Items.AddRange(this.mruPreference.MostRecentServers.ToArray());

            // model populates the UI to existing options
            if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
            {
                // The flag keeps the server-name handler from overwriting the model values with a
                // recent-list entry, and keeps the mechanism handler from wiping the fields just
                // set.
                this.updatingProgrammatically = true;
                this.serverNameComboBox.Text = this.model.Builder.DataSource;
                this.SetMechanismComboBox(this.model.Builder.AuthenticationMode);
                this.SetTransportComboBox(this.model.Builder.TransportType);
                this.SslCheckBox.Checked = this.model.Builder.UseSsl;
                this.httpPathtextBox.Text = this.model.Builder.HttpPath;
                this.catalogTextBox.Text = this.model.Builder.Catalog;
                this.connectionTimeoutTextBox.Text = this.model.Builder.ConnectionTimeout.ToString(CultureInfo.CurrentCulture);
                this.commandTimeoutTextBox.Text = this.model.Builder.CommandTimeout.ToString(CultureInfo.CurrentCulture);
                // With the flag set, the certificate box handlers don't run, so the cached SSL
                // options keep their default values rather than the model's.
                this.allowNameMismatchCheckBox.Checked = this.model.Builder.AllowNameMismatch;
                this.selfSignedcheckBox.Checked = this.model.Builder.AllowSelfSignedCertificate;
                this.updatingProgrammatically = false;
            }
            else if (serverNameComboBox.Items.Count > 0)
            {
                // Here the flag is not set, so assigning the server text runs
                // OnServerNameComboBoxChanged, which fills mechanism, transport, timeouts and SSL
                // options from that server's recent entry.
                var mostRecent = this.mruPreference.GetMostRecent();
                if (mostRecent != null)
                {
                    serverNameComboBox.Text = mostRecent.Server;
                }
            }
            else
            {
                // With no model source and no recent servers, the timeouts start at 120 and 1800.
                this.connectionTimeoutTextBox.Text = 120.ToString(CultureInfo.CurrentCulture);
                this.commandTimeoutTextBox.Text = 1800.ToString(CultureInfo.CurrentCulture);
                SetMechanismComboBox(SparkSqlAuthenticationType.NoAuthentication);
            }

            // Credentials are applied in every branch, whichever source the other fields came
            // from.
            if (this.model.CredentialSettings != null)
            {
                usernameTextBox.Text = this.model.CredentialSettings.UserId;
                passwordTextBox.Text = this.model.CredentialSettings.Password;
            }
        }

        /// <summary>
        /// Switches to the advanced tab (index 1, where the timeout boxes are), focuses the control
        /// and shows the timeout error next to it; the message is always the timeout one.
        /// </summary>
        private void SetErrorProvider(Control control)
        {
            tabControl.SelectedIndex = 1;
            control.Focus();
            // A negative padding draws the error icon inside the box's right edge rather than
            // beside it.
            this.validateErrorProvider.SetIconPadding(control, -17);
            this.validateErrorProvider.SetError(control, Resources.InvalidTimeoutInput);
        }

        /// <summary>
        /// Called on all events in view that trigger an update to UI and a required revalidation
        /// of inputs. Enables/disables controls depending on currently selected authentication 
        /// mode and a lockdown on the form while a connection is in progress.
        /// </summary>
        private void EnableOrDisableControls()
        {
            // A running connection attempt disables every input, so the settings used by the
            // attempt cannot change while it is running.
            bool asyncIsRunning = this.asyncTaskManager.IsRunning;
            var authenticationMode = this.GetAuthenticationMode();
            serverNameComboBox.Enabled = !asyncIsRunning;
            mechanismComboBox.Enabled = !asyncIsRunning;
            transportComboBox.Enabled = !asyncIsRunning;

            //Control states for the authentication mechanisms
            //---------------------------------------------------------
            bool noAuthSelected = authenticationMode == SparkSqlAuthenticationType.NoAuthentication;
            // Exactly one of these flags is true, matching the selected mechanism.
            bool kerberosSelected = authenticationMode == SparkSqlAuthenticationType.KerberosAuthentication;
            bool userNameSelected = authenticationMode == SparkSqlAuthenticationType.UserNameAuthentication;
            bool userNamePasswordSelected = authenticationMode == SparkSqlAuthenticationType.UserNamePasswordAuthentication2;
            bool windowsAzureHDInsightServiceAuthenticationSelected = authenticationMode == SparkSqlAuthenticationType.WindowsAzureHDInsightService;
            bool useSsl = this.SslCheckBox.Checked;
            //---------------------------------------------------

            // Control states for Kerberos authentication
            this.realmTextBox.Enabled = !asyncIsRunning && kerberosSelected;
            // Kerberos fields are editable only while Kerberos is selected.
            this.hostFQDNTextBox.Enabled = !asyncIsRunning && kerberosSelected;
            this.serviceNameTextBox.Enabled = !asyncIsRunning && kerberosSelected;

            //Control states for user name and user name password authentication
            this.usernameTextBox.Enabled = !asyncIsRunning && (userNameSelected || userNamePasswordSelected || windowsAzureHDInsightServiceAuthenticationSelected);
            // The user name box is shared by three mechanisms, and the password box by only two of
            // them; user-name-only mode leaves the password disabled.
            this.passwordTextBox.Enabled = !asyncIsRunning && (userNamePasswordSelected || windowsAzureHDInsightServiceAuthenticationSelected);

            //Control states for SSL checkbox
            this.allowNameMismatchCheckBox.Enabled = !asyncIsRunning && useSsl;
            // The certificate relaxations only mean something with SSL, so they are editable only
            // while it is checked.
            this.selfSignedcheckBox.Enabled = !asyncIsRunning && useSsl;

            // The HTTP path is editable only for the HTTP transport; the transport handler also
            // empties it for other transports.
            this.httpPathtextBox.Enabled = !asyncIsRunning && (GetTransportMode() == SparkSqlThriftTransportType.Http);
            this.connectionTimeoutTextBox.Enabled = !asyncIsRunning;
            this.commandTimeoutTextBox.Enabled = !asyncIsRunning;
            this.catalogTextBox.Enabled = !asyncIsRunning;

            // Control states for Server Hostname
            connectButton.Enabled = !asyncIsRunning
                                    && !string.IsNullOrEmpty(serverNameComboBox.Text)
                                    && serverNameComboBox.Text.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries).Length > 0
                                    && (noAuthSelected ||
                                        //Preventing users from clicking connect button is missing username required by 
                                        //authentication mechanisms that require credentials
                                        ((userNameSelected || userNamePasswordSelected || windowsAzureHDInsightServiceAuthenticationSelected) && !string.IsNullOrEmpty(usernameTextBox.Text)) ||
                                        (kerberosSelected && !string.IsNullOrEmpty(this.realmTextBox.Text) && !string.IsNullOrEmpty(this.hostFQDNTextBox.Text) && !string.IsNullOrEmpty(this.serviceNameTextBox.Text)));

            // Enter triggers Connect until a database list is loaded and a database is chosen, and
            // OK after that.
            databasesComboBox.Enabled = !asyncIsRunning && this.databasesUpToDate;
            okButton.Enabled = !asyncIsRunning && this.databasesUpToDate && !string.IsNullOrEmpty(databasesComboBox.Text);
            helpButton.Enabled = !asyncIsRunning;

            AcceptButton = okButton.Enabled ? okButton : connectButton;
        }

        /// <summary>
        /// Builds the string used for the test connection only; the timeouts are not part of it,
        /// and the connection timeout is passed to the connect call separately.
        /// </summary>
        private string BuildConnectionStringFromUi()
        {
            AdapterCredentialsValue credentials = null;
            var authenticationMode = this.GetAuthenticationMode();
            var transportMode = this.GetTransportMode();

            // Gather credentials
            switch (authenticationMode)
            {
                // Only the three user-name mechanisms send credentials; the password box is read
                // even in user-name-only mode.
                case SparkSqlAuthenticationType.UserNameAuthentication:
                case SparkSqlAuthenticationType.UserNamePasswordAuthentication2:
                case SparkSqlAuthenticationType.WindowsAzureHDInsightService:
                    credentials = new AdapterCredentialsValue(usernameTextBox.Text, passwordTextBox.Text);
                    break;
                case SparkSqlAuthenticationType.NoAuthentication:
                case SparkSqlAuthenticationType.KerberosAuthentication:
                    break;
            }

            var allowNameMismatch = false;
            var allowSelfSignedCertificate = false;
            // With SSL off, both relaxations are sent as false whatever the boxes show.
            if (this.SslCheckBox.Checked)
            {
                allowNameMismatch = this.allowNameMismatchCheckBox.Checked;
                allowSelfSignedCertificate = this.selfSignedcheckBox.Checked;
            }
            return SparkSqlAdapter.BuildConnectionString(model.Builder.System,
                                                         authenticationMode,
                                                         credentials,
                                                         transportMode,
                                                         serverNameComboBox.Text,
                                                         string.Empty,
                                                         this.httpPathtextBox.Text,
                                                         realmTextBox.Text,
                                                         hostFQDNTextBox.Text,
                                                         serviceNameTextBox.Text,
                                                         this.catalogTextBox.Text,
                                                         allowNameMismatch,
                                                         this.SslCheckBox.Checked,
                                                         allowSelfSignedCertificate,
                                                         model.ExecutionContext);
        }

        /// <summary>
        /// Called to establish a test connection to the database.
        /// </summary>
        private void ConnectAndRefreshDatabaseList()
        {
            // The connection string and timeout are read on the calling thread before the task
            // starts, so the task does not touch the controls; int.Parse throws unless the timeout
            // text parses, which OnConnectClicked checks first.
            string connectionString = BuildConnectionStringFromUi();
            int connectionTimeout = int.Parse(this.connectionTimeoutTextBox.Text, CultureInfo.CurrentCulture);

            List<string> databases = null;
            // The database last used with this server, if there is a recent entry for the exact
            // server text, is the one to preselect.
            MruSparkSqlBase.RecentServer mostRecent = this.mruPreference.GetMostRecent(serverNameComboBox.Text);
            var defaultDatabase = mostRecent != null ? mostRecent.Database : string.Empty;

            // AsyncTask
            Action start = () =>
            {
                // Fills the captured databases list; a returned error is raised as an exception so
                // the task manager routes it to the fail action.
                DataAdapterMethodError error = SparkSqlAdapterConnection.ConnectAndGetDatabaseNames(
                    connectionString, connectionTimeout, out databases);
                if (error != null)
                    throw new DataAdapterMethodException(error);
                // If the remembered database is not on the server, the first name returned is
                // chosen, or null if the list is empty.
                if (!databases.Contains(defaultDatabase))
                    defaultDatabase = databases.FirstOrDefault();
            };

            // Replaces the list, selects the chosen database, marks the list as current and moves
            // focus to it so the user can pick and press Enter for OK.
            Action success = () =>
            {
                this.databasesComboBox.Items.Clear();
                this.databasesComboBox.Items.AddRange(databases.ToArray());
                this.databasesComboBox.SelectedItem = defaultDatabase;
                this.databasesUpToDate = true;
                this.EnableOrDisableControls();
                this.databasesComboBox.Select();
                this.databasesComboBox.Focus();
            };

            // Adapter errors show their short message and details, other exceptions show their
            // message and full text, and a null exception clears both; in every case the list is
            // emptied and marked stale, so OK stays disabled.
            Action<Exception> fail = exception =>
            {
                var exc = exception as DataAdapterMethodException;
                if (exc != null)
                {
                    this.asynchronousTaskStatusIndicator.DisplayErrorMessage = exc.Error.GetShortDisplayMessage();
                    this.asynchronousTaskStatusIndicator.ErrorDetails = exc.Error.GetErrorDetails();
                }
                else
                    if (exception != null)
                    {
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = exception.Message;
                        this.asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
                    }
                    else
                    {
                        this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
                        this.asynchronousTaskStatusIndicator.ErrorDetails = null;
                    }

                this.databasesUpToDate = false;
                this.databasesComboBox.Items.Clear();
                this.EnableOrDisableControls();
            };

            // If the task manager does not start the task, the controls are refreshed at once, as
            // no callback will do it.
            if (!this.asyncTaskManager.Start(start, success, fail))
            {
                this.EnableOrDisableControls();
            }
        }

        /// <summary>
        /// Saves form to data model.
        /// </summary>
        private void SaveUIToModel()
        {
            var dataSource = this.serverNameComboBox.Text;
            var database = this.databasesComboBox.Text;
            var userName = this.usernameTextBox.Text;
            var password = this.passwordTextBox.Text;
            var httpPath = this.httpPathtextBox.Text;
            var catalog = this.catalogTextBox.Text;
            var connectionTimeout = int.Parse(this.connectionTimeoutTextBox.Text, CultureInfo.CurrentCulture);
            var commandTimeout = int.Parse(this.commandTimeoutTextBox.Text, CultureInfo.CurrentCulture);
            var transportMode = GetTransportMode();
            var authenticationMode = this.GetAuthenticationMode();
            bool useSsl = this.SslCheckBox.Checked;
            bool allowSelfSigned = this.selfSignedcheckBox.Checked;
            bool allowNameMismatch = this.allowNameMismatchCheckBox.Checked;


            switch (authenticationMode)
            {
                // No authentication stores no credentials and no Kerberos fields, with database
                // credentials off.
                case SparkSqlAuthenticationType.NoAuthentication:
                    SaveUIToModel(dataSource,
                                                           database,
                                                           false,
                                                           SparkSqlAuthenticationType.NoAuthentication,
                                                           transportMode,
                                                           null,
                                                           null,
                                                           null,
                                                           null,
                                                           null,
                                                           httpPath,
                                                           connectionTimeout,
                                                           commandTimeout,
                                                           allowNameMismatch,
                                                           useSsl,
                                                            allowSelfSigned,
                                                           catalog);
                    break;
                // Kerberos stores realm, host FQDN and service name but no user or password.
                case SparkSqlAuthenticationType.KerberosAuthentication:
                    SaveUIToModel(dataSource,
                                                           database,
                                                           false,
                                                           SparkSqlAuthenticationType.KerberosAuthentication,
                                                           transportMode,
                                                           null,
                                                           null,
                                                           this.realmTextBox.Text,
                                                           this.hostFQDNTextBox.Text,
                                                           this.serviceNameTextBox.Text,
                                                           httpPath,
                                                           connectionTimeout,
                                                           commandTimeout,
                                                           allowNameMismatch,
                                                           useSsl,
                                                           allowSelfSigned,
                                                           catalog);
                    break;
                // User-name-only mode stores an empty password, not null, with database
                // credentials on.
                case SparkSqlAuthenticationType.UserNameAuthentication:
                    SaveUIToModel(dataSource,
                                                           database,
                                                           true,
                                                           SparkSqlAuthenticationType.UserNameAuthentication,
                                                           transportMode,
                                                           userName,
                                                           string.Empty,
                                                           null,
                                                           null,
                                                           null,
                                                           httpPath,
                                                           connectionTimeout,
                                                           commandTimeout,
                                                           allowNameMismatch,
                                                           useSsl,
                                                           allowSelfSigned,
                                                           catalog);
                    break;
                // The password mechanisms store both user and password; the Kerberos fields are
                // cleared.
                case SparkSqlAuthenticationType.UserNamePasswordAuthentication2:
                    SaveUIToModel(dataSource,
                                                           database,
                                                           true,
                                                           SparkSqlAuthenticationType.UserNamePasswordAuthentication2,
                                                           transportMode,
                                                           userName,
                                                           password,
                                                           null,
                                                           null,
                                                           null,
                                                           httpPath,
                                                           connectionTimeout,
                                                           commandTimeout,
                                                           allowNameMismatch,
                                                           useSsl,
                                                           allowSelfSigned,
                                                           catalog);
                    break;
                case SparkSqlAuthenticationType.WindowsAzureHDInsightService:
                    SaveUIToModel(dataSource,
                                                           database,
                                                           true,
                                                           SparkSqlAuthenticationType.WindowsAzureHDInsightService,
                                                           transportMode,
                                                           userName,
                                                           password,
                                                           null,
                                                           null,
                                                           null,
                                                           httpPath,
                                                           connectionTimeout,
                                                           commandTimeout,
                                                           allowNameMismatch,
                                                           useSsl,
                                                           allowSelfSigned,
                                                           catalog);
                    break;
            }
            model.Builder.Database = databasesComboBox.Text;
        }

        /// <summary>
        /// Writes each value to the builder or the credential settings; the credential settings
        /// object is dereferenced, so it must not be null when OK is pressed.
        /// </summary>
        private void SaveUIToModel(string dataSource, string database, bool useDatabaseCredentials, SparkSqlAuthenticationType authenticationType, SparkSqlThriftTransportType transportType, string userName, string password, string realm, string hostFqdn, string serviceName, string httpPath, int connectionTimeout, int commandTimeout, bool allowNameMismatch, bool useSsl, bool allowSelfsigned, string catalog)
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
            model.Builder.ConnectionTimeout = connectionTimeout;
            model.Builder.CommandTimeout = commandTimeout;
            model.Builder.UseSsl = useSsl;
            model.Builder.AllowSelfSignedCertificate = allowSelfsigned;
            model.Builder.Catalog = catalog;
        }

        #region GUI event handlers

        /// <summary>
        /// Called whenever the form is loaded. Will check if there are any existing settings and use
        /// them to connect to a server.
        /// </summary>
        private void SparkSqlConnectionDialogLoad(object sender, EventArgs e)
        {
            // Without a saved server there is nothing to connect to, so the user starts from the
            // empty form.
            if (string.IsNullOrEmpty(model.Builder.DataSource))
            {
                return;
            }

            // A saved setup that needs database credentials but has no user id is not
            // auto-connected, since the connect call would lack a user.
            if (this.model.CredentialSettings.UseDatabaseCredentials && string.IsNullOrEmpty(this.model.CredentialSettings.UserId))
            {
                return;
            }

            // Auto-connects with the restored settings so the database list is ready when the
            // dialog opens; this path does not run HasValidInputs.
            this.ConnectAndRefreshDatabaseList();
        }

        /// <summary>
        /// Called when the server name combo text has changed.
        /// </summary>
        private void OnServerNameComboBoxChanged(object sender, EventArgs e)
        {
            // Text assigned while the flag is set, as in ApplyModelToUI, must not be overwritten
            // from the recent list.
            if (this.updatingProgrammatically)
                return;

            // A recent entry is found only for server text the preference matches, so each
            // keystroke may or may not restore settings.
            MruSparkSqlBase.RecentServer item = this.mruPreference.GetMostRecent(serverNameComboBox.Text);
            if (item != null)
            {
                // The flag stops the mechanism and transport handlers from clearing the fields
                // being restored, and stops the certificate box handlers from caching these
                // values.
                this.updatingProgrammatically = true;
                SparkSqlAuthenticationType authenticationType;
                // An unparsable stored name leaves the current mechanism selected rather than
                // failing.
                if (Enum.TryParse(item.AuthenticationMode, out authenticationType))
                {
                    this.SetMechanismComboBox(authenticationType);
                }
                SparkSqlThriftTransportType transportType;
                if (Enum.TryParse(item.TransportType, out transportType))
                {
                    this.SetTransportComboBox(transportType);
                }
                this.catalogTextBox.Text = item.Catalog;
                httpPathtextBox.Text = item.HttpPath;
                this.connectionTimeoutTextBox.Text = item.ConnectionTimeout.ToString(CultureInfo.CurrentCulture);
                this.commandTimeoutTextBox.Text = item.CommandTimeout.ToString(CultureInfo.CurrentCulture);
                this.realmTextBox.Text = item.KbrRealm;
                this.hostFQDNTextBox.Text = item.KrbHostFQDN;
                this.serviceNameTextBox.Text = item.KrbServiceName;
                this.SslCheckBox.Checked = item.UseSsl;
                this.selfSignedcheckBox.Checked = item.AllowSelfSignedServerCertificate;
                this.allowNameMismatchCheckBox.Checked = item.AllowNameMismatch;
                this.updatingProgrammatically = false;
            }
            // Any server text change makes the database list stale; clearing it with the flag set
            // keeps OnDatabaseChanged from reacting.
            this.updatingProgrammatically = true;
            this.databasesComboBox.Items.Clear();
            this.databasesUpToDate = false;
            this.updatingProgrammatically = false;
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Called when form inputs are changed
        /// </summary>
        private void OnMechanismComboBoxChanged(object sender, EventArgs e)
        {
            if (this.updatingProgrammatically)
                return;

            // A mechanism chosen by the user wipes the mechanism-specific fields, transport and
            // SSL options, so values entered for another mechanism are not carried over.
            this.ClearControlsValue();
            this.databasesUpToDate = false;
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Shared by the credential and Kerberos boxes: their text decides whether Connect is
        /// enabled.
        /// </summary>
        private void OnTextBoxChanged(object sender, EventArgs e)
        {
            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Called when the connect button is clicked
        /// </summary>
        private void OnConnectClicked(object sender, EventArgs e)
        {
            // Invalid timeouts are flagged and the connection is not attempted; DialogResult None
            // keeps the dialog open.
            if (!this.HasValidInputs())
            {
                this.DialogResult = DialogResult.None;
                return;
            }

            this.ConnectAndRefreshDatabaseList();
        }

        private void OnDatabaseChanged(object sender, EventArgs e)
        {
            if (this.updatingProgrammatically)
                return;

            this.EnableOrDisableControls();
        }

        private void OnTransportComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Transport values set by code, such as from the recent list, keep the path they came
            // with.
            if (this.updatingProgrammatically)
                return;

            // Leaving HTTP empties the path so a stale path is not saved.
            if (GetTransportMode() != SparkSqlThriftTransportType.Http)
            {
                this.httpPathtextBox.Text = string.Empty;
            }

            this.EnableOrDisableControls();
        }

        /// <summary>
        /// Called when the form is valid and connection is successfully established, save data for the session.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {
            // OK closes the dialog through its DialogResult unless it is reset to None here, so
            // invalid timeouts keep the dialog open.
            if (!this.HasValidInputs())
            {
                this.DialogResult = DialogResult.None;
                return;
            }

            // The recent entry is built from the model after saving, so it records exactly what
            // was stored, including cleared fields; credentials are not part of it.
            this.SaveUIToModel();
            this.mruPreference.AddMostRecent(new MruSparkSqlBase.RecentServer()
            {
                Server = this.model.Builder.DataSource,
                Database = this.model.Builder.Database,
                HttpPath = this.model.Builder.HttpPath,
                ConnectionTimeout = this.model.Builder.ConnectionTimeout,
                CommandTimeout = this.model.Builder.CommandTimeout,
                AuthenticationMode = this.model.Builder.AuthenticationMode.ToString(),
                TransportType = this.model.Builder.TransportType.ToString(),
                KrbHostFQDN = this.model.Builder.HostFqdn,
                KbrRealm = this.model.Builder.Realm,
                KrbServiceName = this.model.Builder.ServiceName,
                AllowNameMismatch = this.model.Builder.AllowNameMismatch,
                UseSsl = this.model.Builder.UseSsl,
                AllowSelfSignedServerCertificate = this.model.Builder.AllowSelfSignedCertificate,
                Catalog = this.model.Builder.Catalog
            });
            // Persists the updated recent list so the server and its settings are offered next
            // time.
            this.mruPreference.Save();
        }

        private void OnCancel(object sender, EventArgs e)
        {
            // While a connection attempt runs, Cancel stops the attempt and keeps the dialog open;
            // otherwise the button's Cancel result closes the dialog.
            if (this.asyncTaskManager.IsRunning)
            {
                this.DialogResult = DialogResult.None;
                this.asyncTaskManager.Cancel();
            }
        }

        private void OnHelp(object sender, EventArgs e)
        {
            // Opens help using the namespace, navigator and keyword set on the form by the
            // designer resources.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }
        private void SslCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // When secure layer is checked restore previously cached states or reset them when unchecked
            var updating = this.updatingProgrammatically;
            // The flag is saved and restored rather than cleared, so a caller that set it stays
            // protected; setting it stops the certificate box handlers from caching the forced
            // values. Example: the user checks self-signed (cache true) and unchecks SSL, so the
            // box is forced false but the cache stays true; re-checking SSL restores the box to
            // true.
            this.updatingProgrammatically = true;
            if (SslCheckBox.Checked)
            {
                this.allowNameMismatchCheckBox.Checked = this.cachedAllowCommonNameMismatch;
                this.selfSignedcheckBox.Checked = this.cachedAllowSelfSignedCertificate;
            }
            else
            {
                this.allowNameMismatchCheckBox.Checked = false;
                this.selfSignedcheckBox.Checked = false;
            }
            this.updatingProgrammatically = updating;

            // When the caller had set the flag, it refreshes enablement itself, so this is
            // skipped.
            if (this.updatingProgrammatically)
                return;

            EnableOrDisableControls();
        }

        //This is to cache allowNameMismatch state when connecting to server without ssl enabled
        private void AllowNameMismatchCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Only user clicks are cached; values set by code under the flag are ignored.
            if (this.updatingProgrammatically)
                return;

            this.cachedAllowCommonNameMismatch = this.allowNameMismatchCheckBox.Checked;
        }

        //This is to cacheSelfSigned state when connecting to server without ssl enabled
        private void SelfSignedcheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Only user clicks are cached; values set by code under the flag are ignored.
            if (this.updatingProgrammatically)
                return;

            this.cachedAllowSelfSignedCertificate = this.selfSignedcheckBox.Checked;
        }
        #endregion

        /// <summary>
        /// Both timeout boxes are checked even when the first one fails, so both get an error icon;
        /// previous icons are cleared first, and focus ends on the last invalid box.
        /// </summary>
        private bool HasValidInputs()
        {
            this.validateErrorProvider.Clear();
            var isValid = true;

            if (!IsValidTimeoutInput(this.connectionTimeoutTextBox.Text))
            {
                this.SetErrorProvider(connectionTimeoutTextBox);
                isValid = false;
            }

            if (!IsValidTimeoutInput(this.commandTimeoutTextBox.Text))
            {
                this.SetErrorProvider(commandTimeoutTextBox);
                isValid = false;
            }

            return isValid;
        }
    }
}
