/*
 * Shows a modal dialog that collects an OData service URL and an authentication method with
 * matching credentials, tests the connection in the background, and on success writes the result
 * into the view model and the recent-servers preference. The public constructor first runs the
 * private one, which builds the controls and fills the authentication list, then seeds
 * credentials, loads the preference and copies model values into the controls. Text and selection
 * changes funnel into EnableOrDisableControls, which recomputes which inputs and buttons are
 * usable. OK starts a connection attempt through the task manager; the success callback saves and
 * closes, the error callback shows the failure and keeps the dialog open.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.OData;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.OData.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.OData {

    /// <summary>
    /// Dialog for connecting to OData Feed.
    /// </summary>
    class ODataConnectionDialog : Form {
        /// <summary>
        /// View model passed to the public constructor; SaveUiToModel writes the chosen service
        /// setting and credentials into it.
        /// </summary>
        private readonly ODataAdapterViewModel model;
        /// <summary>
        /// Fetched in the constructor before ApplyModelToUi, because filling the URL box raises
        /// TextChanged, whose handler queries this preference.
        /// </summary>
        private MruOData mruPreference;

        private IContainer components;
        private Label serverNameLabel;
        private ComboBox serviceURLComboBox;
        private Button cancelButton;
        private Button okButton;
        private Button helpButton;
        private DxpHelpProvider helpProvider;
        private AsynchronousTaskManager asyncTaskManager;
        private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
        private Label authenticationMechanismLabel;
        private Label usernamelabel;
        private Label passwordlabel;
        private TextBox usernameTextBox;
        private TextBox passwordTextBox;
        private ComboBox authenticationComboBox;
        private Label accountKeyLabel;
        private TextBox accountKeyTextBox;

        public ODataConnectionDialog(ODataAdapterViewModel model)
            : this() {
            this.model = model;

            // The private constructor left index 0 selected, so this switch takes the Anonymous
            // branch here and credentials start out cleared.
            switch ((ODataAuthenticationMethod)authenticationComboBox.SelectedIndex) {
                case ODataAuthenticationMethod.Anonymous:
                    this.model.CredentialSettings.UseDatabaseCredentials = false;
                    this.model.CredentialSettings.UserId = null;
                    this.model.CredentialSettings.Password = null;
                    break;

                case ODataAuthenticationMethod.UsernameAndPassword:
                case ODataAuthenticationMethod.WindowsAuthentication:
                    this.model.CredentialSettings.UseDatabaseCredentials = true;
                    this.model.CredentialSettings.UserId = usernameTextBox.Text.Trim();
                    this.model.CredentialSettings.Password = passwordTextBox.Text;
                    break;

                case ODataAuthenticationMethod.MicrosoftAzure:
                    this.model.CredentialSettings.UseDatabaseCredentials = true;
                    this.model.CredentialSettings.UserId = accountKeyTextBox.Text.Trim();
                    this.model.CredentialSettings.Password = null;
                    break;

                default:
                    break;
            }

            var preferenceManager = this.model.ExecutionContext.GetService<Dxp.Framework.Preferences.PreferenceManager>();
            mruPreference = preferenceManager.GetPreference<MruOData>();

            ApplyModelToUi();
            EnableOrDisableControls();
        }

        private ODataConnectionDialog() {
            InitializeComponent();
            this.asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
            // Item order matters: every cast between SelectedIndex and ODataAuthenticationMethod,
            // and the literal 2 for Windows, assume these four entries line up with the enum
            // values.
            authenticationComboBox.Items.Add(Resources.AnonymousAuthentication);
            authenticationComboBox.Items.Add(Resources.UsernameAndPasswordAuthentication);
            authenticationComboBox.Items.Add(Resources.WindowsAuthentication);
            authenticationComboBox.Items.Add(Resources.WindowsAzure);
            // Selecting index 0 raises SelectedIndexChanged, which clears the credential boxes and
            // refreshes control states.
            authenticationComboBox.SelectedIndex = 0;
        }

        private void ApplyModelToUi() {
            this.serviceURLComboBox.Items.AddRange(this.mruPreference.MostRecentServers.ToArray());

            if (!string.IsNullOrEmpty(this.model.Builder.ServiceSetting.ServiceUrl)) {
                // Setting the text raises TextChanged, whose handler guesses a method from the
                // recent list; assigning the saved method on the next line afterwards makes the
                // model's choice win.
                serviceURLComboBox.Text = this.model.Builder.ServiceSetting.ServiceUrl;
                authenticationComboBox.SelectedIndex = (int)this.model.Builder.ServiceSetting.AuthenticationMethod;
            } else {
                // Select the most recently used item in the combo box.
                if (serviceURLComboBox.Items.Count > 0) {
                    serviceURLComboBox.SelectedIndex = 0;
                }
                // Try to guess the authentication method, based on the most recently used one for this OData server.
                var serviceUrl = this.serviceURLComboBox.Text;
                // With no recent servers the text is empty, no entry matches, and Anonymous (index
                // 0) is selected.
                authenticationComboBox.SelectedIndex = (int)mruPreference.GetMostRecentAuthenticationByServiceURL(serviceUrl);
            }
        }

        private void ClearUserPasswordAndAccountKey() {
            usernameTextBox.Text = String.Empty;
            passwordTextBox.Text = string.Empty;
            accountKeyTextBox.Text = string.Empty;
            if (authenticationComboBox.SelectedIndex == 2 /*Windows*/) { // set default user name for windows authentication
                usernameTextBox.Text = Localization.FormatInvariant(Environment.UserDomainName + "\\" + Environment.UserName);
            }
        }

        private void EnableOrDisableControls() {
            bool asyncTaskRunning = this.asyncTaskManager.IsRunning;
            // OK needs an idle task manager and a non-empty URL, and the switch below adds a
            // credential requirement per method. Example: Azure with a blank key leaves OK
            // disabled, while Anonymous with any URL enables it.
            bool okEnabled = !asyncTaskRunning && !String.IsNullOrEmpty(serviceURLComboBox.Text);

            serviceURLComboBox.Enabled = !asyncTaskRunning;
            authenticationComboBox.Enabled = !asyncTaskRunning;
            switch ((ODataAuthenticationMethod)authenticationComboBox.SelectedIndex) {
                case ODataAuthenticationMethod.UsernameAndPassword:
                case ODataAuthenticationMethod.WindowsAuthentication: {
                        usernameTextBox.Enabled = !asyncTaskRunning;
                        passwordTextBox.Enabled = !asyncTaskRunning;
                        accountKeyTextBox.Enabled = false;

                        // Only the user name is checked; a blank password still allows OK.
                        okEnabled = okEnabled && (usernameTextBox.Text.Trim().Length > 0);
                        break;
                    }

                case ODataAuthenticationMethod.MicrosoftAzure: {
                        usernameTextBox.Enabled = false;
                        passwordTextBox.Enabled = false;
                        accountKeyTextBox.Enabled = !asyncTaskRunning;

                        okEnabled = okEnabled && (accountKeyTextBox.Text.Trim().Length > 0);
                        break;
                    }

                default: {
                        usernameTextBox.Enabled = false;
                        passwordTextBox.Enabled = false;
                        accountKeyTextBox.Enabled = false;

                        break;
                    }
            }
            okButton.Enabled = okEnabled;
            helpButton.Enabled = !asyncTaskRunning;
            AcceptButton = okButton;
        }

        // Saves the currently values from Ui to model.
        private void SaveUiToModel() {
            var authenticationMethod = (ODataAuthenticationMethod)authenticationComboBox.SelectedIndex;
            // For Azure the account key travels as the user name, as the constructor also does
            // when it fills UserId from the key box.
            var userName = authenticationMethod == ODataAuthenticationMethod.MicrosoftAzure ? accountKeyTextBox.Text : usernameTextBox.Text;

            // A new ODataSetting replaces the old one. Password is copied even for Azure, where
            // its box is disabled and cleared when the method changes.
            model.Builder.ServiceSetting = new ODataSetting {
                ServiceUrl = serviceURLComboBox.Text.Trim(),
                AuthenticationMethod = authenticationMethod,
                UserName = userName.Trim(),
                Password = passwordTextBox.Text
            };

            switch (authenticationMethod) {
                case ODataAuthenticationMethod.Anonymous:
                    // Anonymous only drops the credential flag; any earlier UserId and Password
                    // stay on the model.
                    this.model.CredentialSettings.UseDatabaseCredentials = false;
                    break;
                case ODataAuthenticationMethod.WindowsAuthentication:
                case ODataAuthenticationMethod.UsernameAndPassword:
                case ODataAuthenticationMethod.MicrosoftAzure:
                    this.model.CredentialSettings.UseDatabaseCredentials = true;
                    this.model.CredentialSettings.UserId = model.Builder.ServiceSetting.UserName;
                    this.model.CredentialSettings.Password = model.Builder.ServiceSetting.Password;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs on every text edit, including programmatic ones. URLs match case-insensitively; an
        /// unknown URL falls back to Anonymous, and if that changes the selection the credential
        /// boxes are cleared.
        /// </summary>
        private void OnServerNameComboBoxChanged(object sender, EventArgs e) {
            // Try to guess the authentication method, based on the most recently used one for this OData server.
            var serviceURL = serviceURLComboBox.Text.Trim();
            authenticationComboBox.SelectedIndex = (int)mruPreference.GetMostRecentAuthenticationByServiceURL(serviceURL);
            // Clears any error from an earlier attempt, since it belonged to the previous URL.
            asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Empty;
            EnableOrDisableControls();
        }

        private void OnOk(object sender, EventArgs e) {
            var authenticationMethod = (ODataAuthenticationMethod)authenticationComboBox.SelectedIndex;
            var userName = authenticationMethod == ODataAuthenticationMethod.MicrosoftAzure ? accountKeyTextBox.Text : usernameTextBox.Text;

            // Snapshot of the inputs at click time; the connect attempt uses this object, not the
            // controls.
            var trySetting = new ODataSetting {
                ServiceUrl = serviceURLComboBox.Text.Trim(),
                AuthenticationMethod = authenticationMethod,
                UserName = userName.Trim(),
                Password = passwordTextBox.Text
            };
            asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
            asynchronousTaskStatusIndicator.ErrorDetails = null;

            Action tryConnect = delegate {
                // A returned error is turned into an exception so the task manager routes it, with
                // its details, to onError.
                DataAdapterMethodError error = ODataAdapterConnection.TryOpenConnection(trySetting);
                if (error != null) {
                    throw new DataAdapterMethodException(error);
                }
            };

            Action onSuccess = delegate {
                // Must run before AddUsed, which reads the URL, method and user name back from the
                // saved setting.
                SaveUiToModel();
                this.mruPreference.AddUsed(model.Builder.ServiceSetting.ServiceUrl, model.Builder.ServiceSetting.AuthenticationMethod, model.Builder.ServiceSetting.UserName);
                // Persists the updated list; DialogResult OK then closes the dialog. The OK button
                // has no DialogResult of its own, so a failed attempt leaves the dialog open.
                this.mruPreference.Save();
                DialogResult = DialogResult.OK;
            };

            Action<Exception> onError = delegate (Exception exception) {
                // Adapter errors show their short message with full details; other exceptions show
                // Message and ToString; a null exception clears the indicator.
                var exc = exception as DataAdapterMethodException;
                if (exc != null) {
                    var errorDetails = exc.Error.GetErrorDetails();
                    asynchronousTaskStatusIndicator.DisplayErrorMessage = exc.Error.GetShortDisplayMessage();
                    asynchronousTaskStatusIndicator.ErrorDetails = errorDetails;
                } else if (exception != null) {
                    asynchronousTaskStatusIndicator.DisplayErrorMessage = exception.Message;
                    asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
                } else {
                    asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
                    asynchronousTaskStatusIndicator.ErrorDetails = null;
                }

                EnableOrDisableControls();
            };

            // If the task manager declines to start, only the control states are refreshed and
            // nothing is saved.
            if (!this.asyncTaskManager.Start(tryConnect, onSuccess, onError)) {
                EnableOrDisableControls();
                return;
            }
        }

        private void OnCancel(object sender, EventArgs e) {
            // The Cancel button's DialogResult is already applied when Click runs; resetting it to
            // None keeps the dialog open while the running attempt is cancelled. When idle, the
            // dialog simply closes.
            if (asyncTaskManager.IsRunning) {
                DialogResult = DialogResult.None;
                asyncTaskManager.Cancel();
            }
        }

        private void OnHelp(object sender, EventArgs e) {
            // Opens help using the keyword and navigator assigned to this form in
            // InitializeComponent.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void OnUsernameTextBox_TextChanged(object sender, EventArgs e) {
            EnableOrDisableControls();
        }

        private void OnPasswordTextBox_TextChanged(object sender, EventArgs e) {
            EnableOrDisableControls();
        }

        private void OnAccountKeyTextBox_TextChanged(object sender, EventArgs e) {
            EnableOrDisableControls();
        }

        private void OnAuthenticationComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            // Switching method wipes all credential boxes before the enabled states are
            // recomputed.
            ClearUserPasswordAndAccountKey();
            EnableOrDisableControls();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies localized layout and text from resources, and wires the
        /// event handlers; the private constructor calls it before touching any control.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ODataConnectionDialog));
            this.serverNameLabel = new Label();
            this.serviceURLComboBox = new ComboBox();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.helpButton = new Button();
            this.helpProvider = new DxpHelpProvider();
            this.asyncTaskManager = new AsynchronousTaskManager(this.components);
            this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(this.components);
            this.authenticationMechanismLabel = new Label();
            this.usernamelabel = new Label();
            this.passwordlabel = new Label();
            this.usernameTextBox = new TextBox();
            this.passwordTextBox = new TextBox();
            this.authenticationComboBox = new ComboBox();
            this.accountKeyLabel = new Label();
            this.accountKeyTextBox = new TextBox();
            this.SuspendLayout();
            //
            // serverNameLabel
            //
            resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
            this.serverNameLabel.Name = "serverNameLabel";
            //
            // serviceURLComboBox
            //
            resources.ApplyResources(this.serviceURLComboBox, "serviceURLComboBox");
            this.serviceURLComboBox.FormattingEnabled = true;
            this.serviceURLComboBox.Name = "serviceURLComboBox";
            this.serviceURLComboBox.TextChanged += new EventHandler(this.OnServerNameComboBoxChanged);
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
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OnOk);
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
            // asynchronousTaskStatusIndicator
            //
            resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
            this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
            this.asynchronousTaskStatusIndicator.ErrorDetails = null;
            this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
            //
            // authenticationMechanismLabel
            //
            resources.ApplyResources(this.authenticationMechanismLabel, "authenticationMechanismLabel");
            this.authenticationMechanismLabel.Name = "authenticationMechanismLabel";
            //
            // usernamelabel
            //
            resources.ApplyResources(this.usernamelabel, "usernamelabel");
            this.usernamelabel.Name = "usernamelabel";
            //
            // passwordlabel
            //
            resources.ApplyResources(this.passwordlabel, "passwordlabel");
            this.passwordlabel.Name = "passwordlabel";
            //
            // usernameTextBox
            //
            resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.TextChanged += new EventHandler(this.OnUsernameTextBox_TextChanged);
            //
            // passwordTextBox
            //
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.UseSystemPasswordChar = true;
            //
            // authenticationComboBox
            //
            resources.ApplyResources(this.authenticationComboBox, "authenticationComboBox");
            this.authenticationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.authenticationComboBox.FormattingEnabled = true;
            this.authenticationComboBox.Name = "authenticationComboBox";
            this.authenticationComboBox.SelectedIndexChanged += new EventHandler(this.OnAuthenticationComboBox_SelectedIndexChanged);
            //
            // accountKeyLabel
            //
            resources.ApplyResources(this.accountKeyLabel, "accountKeyLabel");
            this.accountKeyLabel.Name = "accountKeyLabel";
            //
            // accountKeyTextBox
            //
            resources.ApplyResources(this.accountKeyTextBox, "accountKeyTextBox");
            this.accountKeyTextBox.Name = "accountKeyTextBox";
            this.accountKeyTextBox.TextChanged += new EventHandler(this.OnAccountKeyTextBox_TextChanged);
            //
            // ODataConnectionDialog
            //
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.accountKeyTextBox);
            this.Controls.Add(this.accountKeyLabel);
            this.Controls.Add(this.authenticationComboBox);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.usernameTextBox);
            this.Controls.Add(this.passwordlabel);
            this.Controls.Add(this.usernamelabel);
            this.Controls.Add(this.authenticationMechanismLabel);
            this.Controls.Add(this.asynchronousTaskStatusIndicator);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.serviceURLComboBox);
            this.Controls.Add(this.serverNameLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ODataConnectionDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
