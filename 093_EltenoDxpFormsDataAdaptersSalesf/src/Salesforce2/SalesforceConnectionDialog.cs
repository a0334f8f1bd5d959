/*
 * A modal Windows Forms dialog gathers Salesforce credentials in one of two ways and writes the
 * accepted ones into the view model's credential settings and builder. The sign-in link runs a
 * client-side authentication that yields a token. The connect button joins password and security
 * token and tests them. Both paths hand a background action, a UI continuation and an exception
 * handler to the asynchronous task manager, and on success both set DialogResult to OK. The
 * authUtil field is shared by sign-in, cancel and Dispose.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using System.Windows.Forms;


using Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.Salesforce.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.Salesforce.Salesforce2
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable"), SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal class SalesforceConnectionDialog : Form
    {
        /// <summary>
        /// Set only by the model constructor; the sign-in and connect handlers read it, so the
        /// dialog must be built with a model before those run.
        /// </summary>
        private readonly SalesforceAdapterViewModel model;

        /// <summary>
        /// Created on each sign-in click and cleared by CancelAuthentication; after a successful
        /// sign-in it stays set until Dispose releases it.
        /// </summary>
        private SalesforceAuthentication authUtil;

        private IContainer components;
        private Button helpButton;
        private Button connectButton;
        private Button cancelButton;
        /// <summary>
        /// Added to components, so it is disposed with them; its IsRunning flag drives both control
        /// enabling and the cancel button's behaviour.
        /// </summary>
        private AsynchronousTaskManager asyncTaskManager;
        private TextBox passwordTextBox;
        private Label passwordLabel;
        private TextBox usernameTextBox;
        private Label usernameLabel;
        private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
        private DxpHelpProvider helpProvider;
        private LinkLabel signInLinkLabel;
        private Label signInOrLabel;
        private CheckBox sandboxCheckBox;
        private Label securityTokenLabel;
        private TextBox securityTokenTextBox;
        private Label leftSeparatorLabel;
        private Label rightSeparatorLabel;
        private Label bottomSeparatorLabel;

        /// <summary>
        /// Chains to the parameterless constructor so the controls exist before
        /// EnableOrDisableControls reads them.
        /// </summary>
        public SalesforceConnectionDialog(SalesforceAdapterViewModel model)
            : this()
        {
            this.model = model;
            EnableOrDisableControls();
        }

        public SalesforceConnectionDialog()
        {
            InitializeComponent();
            this.asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
            
        }

        /// <summary>
        /// The sandbox flag is read once here, so the authentication and its continuation both use
        /// the value from the moment of the click.
        /// </summary>
        private void SignInLinkLabelClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DataAdapterMethodError error = null;
            bool useSandbox = this.sandboxCheckBox.Checked;
            ClientSettingsService clientSettingsService = this.model.ExecutionContext.GetService<ClientSettingsService>();
            authUtil = new SalesforceAuthentication(useSandbox, clientSettingsService.Create(this.model.ExecutionContext));
            IConnectorCobrandingService cobrandingService = this.model.ExecutionContext.GetService<IConnectorCobrandingService>();
            string token = null;

            // The token is a captured local, so the value written through out here is what
            // handleUiMessageAction reads on success.
            Action authenticateAction = () => error = authUtil.AuthenticateOnClient(cobrandingService, out token);
            // Runs after the authentication action; on success the token becomes the stored
            // password under a fixed user id.
            Action handleUiMessageAction = delegate
            {
                if (error == null)
                {
                    this.model.CredentialSettings.UseDatabaseCredentials = true;
                    this.model.CredentialSettings.UserId = "sf_elteno";
                    this.model.CredentialSettings.Password = token;
                    this.model.Builder.UseSandbox = useSandbox;
                    // For sandbox sign-ins the sandbox URL is taken from the returned token.
                    if (useSandbox)
                    {
                        string sandboxUrl;
                        SalesforceAuthentication.TryGetSandboxUrl(token, out sandboxUrl);
                        this.model.Builder.SandboxUrl = sandboxUrl;
                    }
                    EnableOrDisableControls();
                    DialogResult = DialogResult.OK;
                    // Setting TopMost briefly and activating brings the dialog to the front, then
                    // TopMost is cleared so it does not stay above other windows.
                    TopMost = true;
                    Activate();
                    TopMost = false;
                }
                else
                {
                    // CancelAuthentication re-runs EnableOrDisableControls, which may enable
                    // connect, so the button is switched off only after it.
                    CancelAuthentication();
                    this.connectButton.Enabled = false;
                    this.asynchronousTaskStatusIndicator.DisplayErrorMessage = Resources.InValidUsernameOrPassword;
                    this.asynchronousTaskStatusIndicator.ErrorDetails = error.GetErrorDetails();
                }
            };

            // A null exception clears the indicator's error text instead of showing one.
            Action<Exception> handleExceptionAction = delegate(Exception exception)
            {
                CancelAuthentication();
                if (exception != null)
                {
                    this.asynchronousTaskStatusIndicator.DisplayErrorMessage = Resources.InValidUsernameOrPassword;
                    this.asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
                    this.connectButton.Enabled = false;
                }
                else
                {
                    this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
                    this.asynchronousTaskStatusIndicator.ErrorDetails = null;
                }
            };

            // When the task does not start, the controls are refreshed so the dialog is not left
            // locked.
            if (!this.asyncTaskManager.Start(authenticateAction, handleUiMessageAction, handleExceptionAction))
            {
                EnableOrDisableControls();
            }
        }

        private void OnConnect(object sender, EventArgs e)
        {
            // A whitespace-only username or an empty password returns silently without starting a
            // test.
            if (string.IsNullOrWhiteSpace(this.usernameTextBox.Text) || string.IsNullOrEmpty(this.passwordTextBox.Text))
            {
                return;
            }
            // The security token is appended to the password, e.g. "pw" and "TOK" give "pwTOK"; an
            // empty token leaves the password unchanged. The username is trimmed.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(this.passwordTextBox.Text);
            stringBuilder.Append(this.securityTokenTextBox.Text);
            AdapterCredentialsValue newCredentials = new AdapterCredentialsValue(this.usernameTextBox.Text.Trim(), stringBuilder.ToString());
            var useSandbox = this.sandboxCheckBox.Checked;
            // TestCredentials fills this through out; it is stored only when the sandbox box is
            // checked.
            string sandboxUrl = String.Empty;

            DataAdapterMethodError error = null;
            // Runs on the task manager; error stays null when the credentials pass.
            Action testCredentialsAction = () => error = SalesforceAdapter.TestCredentials(newCredentials, useSandbox, out sandboxUrl);
            Action handleUiMessageAction = delegate
            {
                if (error == null)
                {
                    // The trimmed username and the combined password and token are what get
                    // stored.
                    this.model.CredentialSettings.UseDatabaseCredentials = true;
                    this.model.CredentialSettings.UserId = newCredentials.Username;
                    this.model.CredentialSettings.Password = newCredentials.Password;
                    this.model.Builder.UseSandbox = useSandbox;
                    if (useSandbox)
                    {
                        this.model.Builder.SandboxUrl = sandboxUrl;
                    }
                    
                    EnableOrDisableControls();
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    this.connectButton.Enabled = false;
                    EnableOrDisableControls();
                    this.asynchronousTaskStatusIndicator.DisplayErrorMessage = Resources.InValidUsernameOrPassword;
                    this.asynchronousTaskStatusIndicator.ErrorDetails = error.GetErrorDetails();
                }
            };

            // Unlike the sign-in handler, no client authentication is cancelled here; the controls
            // are refreshed after the error text is set.
            Action<Exception> handleExceptionAction = delegate(Exception exception)
            {
                if (exception != null)
                {
                    this.asynchronousTaskStatusIndicator.DisplayErrorMessage = Resources.InValidUsernameOrPassword;
                    this.asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
                    this.connectButton.Enabled = false;
                }
                else
                {
                    this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
                    this.asynchronousTaskStatusIndicator.ErrorDetails = null;
                }
                EnableOrDisableControls();
            };

            if (!this.asyncTaskManager.Start(testCredentialsAction, handleUiMessageAction, handleExceptionAction))
            {
                EnableOrDisableControls();
            }
        }

        /// <summary>
        /// Inputs are enabled only while no task runs. For example, when idle with username "a" and
        /// password " ", connect stays disabled because the password is whitespace-only.
        /// </summary>
        private void EnableOrDisableControls()
        {
            bool enable = !this.asyncTaskManager.IsRunning;
            this.usernameTextBox.Enabled = enable;
            this.passwordTextBox.Enabled = enable;
            this.securityTokenTextBox.Enabled = enable;
            this.sandboxCheckBox.Enabled = enable;
            this.signInLinkLabel.Enabled = enable;
            this.connectButton.Enabled = (enable && !string.IsNullOrWhiteSpace(this.usernameTextBox.Text) && !string.IsNullOrWhiteSpace(this.passwordTextBox.Text));
        }

        private void OnHelp(object sender, EventArgs e)
        {
            // Opens help using the namespace, navigator and keyword that InitializeComponent
            // assigned to this form.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        private void UsernameTextBoxTextChanged(object sender, EventArgs e)
        {
            EnableOrDisableControls();
        }

        private void PasswordTextBoxTextChanged(object sender, EventArgs e)
        {
            EnableOrDisableControls();
        }

        /// <summary>
        /// The cancel button carries DialogResult.Cancel. While a task is running the result is
        /// reset to None so the dialog stays open and only the task is cancelled; otherwise the
        /// dialog closes.
        /// </summary>
        private void OnCancel(object sender, EventArgs e)
        {
            CancelAuthentication();
            if (this.asyncTaskManager.IsRunning)
            {
                this.DialogResult = DialogResult.None;
                this.asyncTaskManager.Cancel();
            }
            else
            {
                this.DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// A second call does nothing more than refresh the controls, because authUtil is nulled
        /// after the first.
        /// </summary>
        private void CancelAuthentication()
        {
            if (authUtil != null)
            {
                authUtil.CancelAuthenticationOnClient();
                authUtil = null;
            };
            EnableOrDisableControls();
        }

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // Only an authentication object that was not already cancelled and cleared is
                // disposed here.
                if (authUtil != null)
                {
                    this.authUtil.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Positions and texts come from the form's resources. AcceptButton and CancelButton map
        /// Enter to connect and Escape to cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SalesforceConnectionDialog));
            this.helpButton = new Button();
            this.connectButton = new Button();
            this.cancelButton = new Button();
            this.asyncTaskManager = new AsynchronousTaskManager(this.components);
            this.passwordTextBox = new TextBox();
            this.passwordLabel = new Label();
            this.usernameTextBox = new TextBox();
            this.usernameLabel = new Label();
            this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(this.components);
            this.helpProvider = new DxpHelpProvider();
            this.rightSeparatorLabel = new Label();
            this.bottomSeparatorLabel = new Label();
            this.signInLinkLabel = new LinkLabel();
            this.signInOrLabel = new Label();
            this.sandboxCheckBox = new CheckBox();
            this.securityTokenLabel = new Label();
            this.securityTokenTextBox = new TextBox();
            this.leftSeparatorLabel = new Label();
            this.SuspendLayout();
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.OnHelp);
            // 
            // connectButton
            // 
            resources.ApplyResources(this.connectButton, "connectButton");
            this.connectButton.Name = "connectButton";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new EventHandler(this.OnConnect);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler(this.OnCancel);
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.passwordTextBox.TextChanged += new EventHandler(this.PasswordTextBoxTextChanged);
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // usernameTextBox
            // 
            resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.TextChanged += new EventHandler(this.UsernameTextBoxTextChanged);
            // 
            // usernameLabel
            // 
            resources.ApplyResources(this.usernameLabel, "usernameLabel");
            this.usernameLabel.Name = "usernameLabel";
            // 
            // asynchronousTaskStatusIndicator
            // 
            resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
            this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
            this.asynchronousTaskStatusIndicator.ErrorDetails = null;
            this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // rightSeparatorLabel
            // 
            resources.ApplyResources(this.rightSeparatorLabel, "rightSeparatorLabel");
            this.rightSeparatorLabel.BorderStyle = BorderStyle.Fixed3D;
            this.rightSeparatorLabel.Name = "rightSeparatorLabel";
            this.helpProvider.SetShowHelp(this.rightSeparatorLabel, (bool)resources.GetObject("rightSeparatorLabel.ShowHelp"));
            // 
            // bottomSeparatorLabel
            // 
            resources.ApplyResources(this.bottomSeparatorLabel, "bottomSeparatorLabel");
            this.bottomSeparatorLabel.BorderStyle = BorderStyle.Fixed3D;
            this.bottomSeparatorLabel.Name = "bottomSeparatorLabel";
            this.helpProvider.SetShowHelp(this.bottomSeparatorLabel, (bool)resources.GetObject("bottomSeparatorLabel.ShowHelp"));
            // 
            // signInLinkLabel
            // 
            resources.ApplyResources(this.signInLinkLabel, "signInLinkLabel");
            this.signInLinkLabel.Name = "signInLinkLabel";
            this.signInLinkLabel.TabStop = true;
            this.signInLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.SignInLinkLabelClick);
            // 
            // signInOrLabel
            // 
            resources.ApplyResources(this.signInOrLabel, "signInOrLabel");
            this.signInOrLabel.Name = "signInOrLabel";
            // 
            // sandboxCheckBox
            // 
            resources.ApplyResources(this.sandboxCheckBox, "sandboxCheckBox");
            this.sandboxCheckBox.Name = "sandboxCheckBox";
            this.sandboxCheckBox.UseVisualStyleBackColor = true;
            // 
            // securityTokenLabel
            // 
            resources.ApplyResources(this.securityTokenLabel, "securityTokenLabel");
            this.securityTokenLabel.Name = "securityTokenLabel";
            // 
            // securityTokenTextBox
            // 
            resources.ApplyResources(this.securityTokenTextBox, "securityTokenTextBox");
            this.securityTokenTextBox.Name = "securityTokenTextBox";
            this.securityTokenTextBox.UseSystemPasswordChar = true;
            // 
            // leftSeparatorLabel
            // 
            this.leftSeparatorLabel.BorderStyle = BorderStyle.Fixed3D;
            resources.ApplyResources(this.leftSeparatorLabel, "leftSeparatorLabel");
            this.leftSeparatorLabel.Name = "leftSeparatorLabel";
            // 
            // SalesforceConnectionDialog
            // 
            this.AcceptButton = this.connectButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.bottomSeparatorLabel);
            this.Controls.Add(this.rightSeparatorLabel);
            this.Controls.Add(this.leftSeparatorLabel);
            this.Controls.Add(this.securityTokenTextBox);
            this.Controls.Add(this.securityTokenLabel);
            this.Controls.Add(this.sandboxCheckBox);
            this.Controls.Add(this.signInOrLabel);
            this.Controls.Add(this.signInLinkLabel);
            this.Controls.Add(this.asynchronousTaskStatusIndicator);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.usernameTextBox);
            this.Controls.Add(this.usernameLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.helpButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SalesforceConnectionDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
