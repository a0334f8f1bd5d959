/*
 * A modal dialog that lets the user pick an OAuth2 identity provider from the model and obtain a
 * token for it. The constructor fills the provider list, or shows a fixed provider name, and an
 * initialization error disables everything but cancel and help. Changing the provider starts a
 * background check for an existing token. The sign-in button starts a sign-in run through the same
 * asynchronous task manager. UpdateControls recomputes every enabled and visible state from three
 * facts: whether a task runs, whether a provider is selected, and whether the model holds
 * credentials.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Forms.Data.Access.Properties;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Forms.Data.Access.Adapters
{
	/// <summary>
	/// A dialog for inputing Token credentials, most commonly for TIBCO Cloud.
	/// </summary>
	internal sealed class TibcoCloudSignInDialog : Form
	{
		public TibcoCloudSignInDialog(TibcoCloudSignInPromptModel model)
			: this()
		{
			this.model = model;

			if (model.IdentityProviders.Any())
			{
				this.identityProviderComboBox.DisplayMember = nameof(OAuth2IdentityProviderDisplayInfo.DisplayName);
				this.identityProviderComboBox.Items.AddRange(model.IdentityProviders.Cast<object>().ToArray());
				// When SelectedProvider is in the list, this changes the index and so already
				// fires OnIdentityProviderSelectionChanged, which starts the existing-token check.
				this.identityProviderComboBox.SelectedItem = model.SelectedProvider;
				if (model.IdentityProviders.Count == 1 || !model.AllowChangeProvider)
				{
					this.identityProviderComboBox.Visible = false;
					// Falls back to the first provider when none is selected, for example a
					// one-item list with SelectedProvider null.
					string displayName = (model.SelectedProvider ?? model.IdentityProviders[0]).DisplayName;
					this.identityProviderValueLabel.Text = displayName;
					this.identityProviderValueLabel.Visible = true;
				}
			}

			// Show initialization error if exists
			if (model.InitializationError != null)
			{
				this.okButton.Enabled = false;
				this.signInButton.Enabled = false;
				this.identityProviderComboBox.Enabled = false;
				this.asynchronousTaskStatusIndicator.DisplayErrorMessage = model.InitializationError.Message;
				this.asynchronousTaskStatusIndicator.ErrorDetails = model.InitializationError.Details;
			}
			else
			{
				// Skipped on the error path, so UpdateControls cannot re-enable the buttons
				// disabled above.
				this.UpdateControls();
			}
		}

		private TibcoCloudSignInDialog()
		{
			this.InitializeComponent();
		}

		#region [callbacks]

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.signInButton.ToolTip = Resources.TibcoCloudTokenCredentialsDialog_SignInWithTibcoCloud;
			AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(this, this);
		}

		private void OnLaunchTibcoSignInBrowser(object sender, EventArgs e)
		{
			void SignIn(CancellationToken cancellationToken)
			{
				TibcoCloudTokenAuthenticationController controller = new TibcoCloudTokenAuthenticationController(
					this.model.ExecutionContext.GetService<ITokenAuthenticationService>());
				AdapterToken token = controller.GetTokenCredentials(
					new TokenAuthenticationSettingsComputer(_ => this.model.CreateAuthenticationSettings()),
					cancellationToken);
				// A token the model rejects is turned into a DataAdapterException, so ShowError
				// can display its short message and details.
				DataAdapterError error = this.model.TrySetToken(token);
				if (error != null)
				{
					throw new DataAdapterException(error);
				}
			}

			// Controls are refreshed only when Start reports the task was started, which disables
			// inputs while it runs.
			if (this.asynchronousTaskManager.Start(SignIn, OnTestSucceeded, OnTestFailed))
			{
				this.UpdateControls();
			}
		}

		private void OnTestSucceeded()
		{
			this.ReclaimFocus();

			// Setting DialogResult on a modal form closes it with OK.
			this.DialogResult = DialogResult.OK;
		}

		private void OnTestFailed(Exception ex)
		{
			this.ShowError(ex);

			this.UpdateControls();

			this.ReclaimFocus();

			// None keeps the dialog open so the user can try again.
			this.DialogResult = DialogResult.None;
		}

		private void OnIdentityProviderSelectionChanged(object sender, EventArgs e)
		{
			// The model is updated first, so the signed-in label in UpdateControls names the newly
			// chosen provider.
			this.model.SelectedProvider = (OAuth2IdentityProviderDisplayInfo)this.identityProviderComboBox.SelectedItem;
			void TryGetExistingToken(CancellationToken _)
			{
				TokenAuthenticationSettings authenticationSettings = this.model.CreateAuthenticationSettings();
				// A token, with or without consent, is stored in the model. The empty case leaves
				// the model unchanged. An error clears the token and is thrown, so the failure
				// callback shows it.
				this.model.ExecutionContext.GetService<ITokenAuthenticationService>()
					.GetCurrentToken(authenticationSettings)
					.Unwrap(
						(token) => this.model.SetValidToken(token),
						(tokenNoConsent) => this.model.SetValidToken(tokenNoConsent),
						() => { },
						(error) => { this.model.SetValidToken(null); throw error.Exception(); });
			}

			if (this.asynchronousTaskManager.Start(TryGetExistingToken, this.UpdateControls,
				ex => { this.ShowError(ex); this.UpdateControls(); }))
			{
				this.UpdateControls();
			}
		}

		private void ShowError(Exception ex)
		{
			// Adapter errors show their own message. Other exceptions show a generic message
			// naming the selected provider's issuer. Null clears the indicator.
			if (ex is DataAdapterException adapterException)
			{
				this.asynchronousTaskStatusIndicator.DisplayErrorMessage = adapterException.Error.GetShortDisplayMessage();
				this.asynchronousTaskStatusIndicator.ErrorDetails = adapterException.Error.GetErrorDetails();
			}
			else if (ex is not null)
			{
				OAuth2IdentityProviderDisplayInfo selectedProvider = (OAuth2IdentityProviderDisplayInfo)this.identityProviderComboBox.SelectedItem;
				string failedMessage = Resources.AdapterLoginDialogFailedConnection.Format(selectedProvider.Issuer.OriginalString);
				this.asynchronousTaskStatusIndicator.DisplayErrorMessage = failedMessage;
				this.asynchronousTaskStatusIndicator.ErrorDetails = ex.ToString();
			}
			else
			{
				this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
				this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			}
		}

		private void UpdateControls()
		{
			bool taskRunning = this.asynchronousTaskManager.IsRunning;
			bool providerSelected = this.identityProviderComboBox.SelectedItem != null;
			bool hasCredentials = this.model.Credentials != null;

			// The signed-in label replaces the status indicator only once credentials exist and no
			// task is running.
			if (hasCredentials && !taskRunning)
			{
				this.asynchronousTaskStatusIndicator.Visible = false;
				this.signedInLabel.Visible = true;
				this.signedInLabel.Text = Resources.TibcoCloudTokenCredentialsDialog_AlreadySignedIn.Format(this.model.SelectedProvider.DisplayName);
			}
			else
			{
				this.asynchronousTaskStatusIndicator.Visible = true;
				this.signedInLabel.Visible = false;
			}

			this.identityProviderComboBox.Enabled = !taskRunning;
			// Example: no task, no credentials and a provider selected gives sign-in enabled and
			// OK disabled. Once a token is stored, OK is enabled and sign-in disabled.
			this.signInButton.Enabled = (!taskRunning && !hasCredentials) & providerSelected;
			this.okButton.Enabled = (!taskRunning) & hasCredentials;
			this.helpButton.Enabled = !taskRunning;
		}

		private void OnCancel(object sender, EventArgs e)
		{
			if (this.asynchronousTaskManager.IsRunning)
			{
				// A running task is cancelled before the dialog closes with Cancel.
				this.asynchronousTaskManager.Cancel();
				this.UpdateControls();
			}

			this.DialogResult = DialogResult.Cancel;
		}

		private void OnHelp(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		private void ReclaimFocus()
		{
			// Toggling TopMost brings the dialog back in front when another window took focus
			// during the task.
			this.TopMost = true;
			this.Activate();
			this.TopMost = false;
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing by any path also cancels a running task.
			this.asynchronousTaskManager.Cancel();
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(TibcoCloudSignInDialog));
			this.helpButton = new Button();
			this.cancelButton = new Button();
			this.identityProviderLabel = new Label();
			this.contentPanel = new Panel();
			this.promptLabel = new Label();
			this.signedInLabel = new Label();
			this.okButton = new Button();
			this.identityProviderValueLabel = new Label();
			this.identityProviderComboBox = new ComboBox();
			this.signInButton = new SignInWithTibcoCloudButton();
			this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(this.components);
			this.asynchronousTaskManager = new AsynchronousTaskManager(this.components);
			this.helpProvider = new DxpHelpProvider();
			this.contentPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += this.OnHelp;
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += this.OnCancel;
			// 
			// identityProviderLabel
			// 
			resources.ApplyResources(this.identityProviderLabel, "identityProviderLabel");
			this.identityProviderLabel.Name = "identityProviderLabel";
			this.helpProvider.SetShowHelp(this.identityProviderLabel, (bool)resources.GetObject("identityProviderLabel.ShowHelp"));
			// 
			// contentPanel
			// 
			resources.ApplyResources(this.contentPanel, "contentPanel");
			this.contentPanel.Controls.Add(this.promptLabel);
			this.contentPanel.Controls.Add(this.signedInLabel);
			this.contentPanel.Controls.Add(this.okButton);
			this.contentPanel.Controls.Add(this.identityProviderValueLabel);
			this.contentPanel.Controls.Add(this.identityProviderComboBox);
			this.contentPanel.Controls.Add(this.cancelButton);
			this.contentPanel.Controls.Add(this.identityProviderLabel);
			this.contentPanel.Controls.Add(this.signInButton);
			this.contentPanel.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.contentPanel.Controls.Add(this.helpButton);
			this.contentPanel.Name = "contentPanel";
			this.helpProvider.SetShowHelp(this.contentPanel, (bool)resources.GetObject("contentPanel.ShowHelp"));
			// 
			// promptLabel
			// 
			resources.ApplyResources(this.promptLabel, "promptLabel");
			this.promptLabel.Name = "promptLabel";
			this.helpProvider.SetShowHelp(this.promptLabel, (bool)resources.GetObject("promptLabel.ShowHelp"));
			// 
			// signedInLabel
			// 
			resources.ApplyResources(this.signedInLabel, "signedInLabel");
			this.signedInLabel.Name = "signedInLabel";
			this.helpProvider.SetShowHelp(this.signedInLabel, (bool)resources.GetObject("signedInLabel.ShowHelp"));
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, (bool)resources.GetObject("okButton.ShowHelp"));
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// identityProviderValueLabel
			// 
			resources.ApplyResources(this.identityProviderValueLabel, "identityProviderValueLabel");
			this.identityProviderValueLabel.Name = "identityProviderValueLabel";
			this.helpProvider.SetShowHelp(this.identityProviderValueLabel, (bool)resources.GetObject("identityProviderValueLabel.ShowHelp"));
			// 
			// identityProviderComboBox
			// 
			this.identityProviderComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.identityProviderComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.identityProviderComboBox, "identityProviderComboBox");
			this.identityProviderComboBox.Name = "identityProviderComboBox";
			this.helpProvider.SetShowHelp(this.identityProviderComboBox, (bool)resources.GetObject("identityProviderComboBox.ShowHelp"));
			this.identityProviderComboBox.SelectedIndexChanged += this.OnIdentityProviderSelectionChanged;
			// 
			// signInButton
			// 
			this.signInButton.Cursor = Cursors.Hand;
			resources.ApplyResources(this.signInButton, "signInButton");
			this.signInButton.Name = "signInButton";
			this.helpProvider.SetShowHelp(this.signInButton, (bool)resources.GetObject("signInButton.ShowHelp"));
			this.signInButton.ToolTip = "";
			this.signInButton.Click += this.OnLaunchTibcoSignInBrowser;
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asynchronousTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			this.helpProvider.SetShowHelp(this.asynchronousTaskStatusIndicator, (bool)resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp"));
			// 
			// asynchronousTaskManager
			// 
			this.asynchronousTaskManager.StandaloneMode = false;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// TibcoCloudSignInDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.contentPanel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TibcoCloudSignInDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.FormClosing += this.OnFormClosing;
			this.contentPanel.ResumeLayout(false);
			this.contentPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#region private fields

		/// <summary>
		/// The model supplies the providers and the execution context, and it holds the resulting
		/// credentials.
		/// </summary>
		private readonly TibcoCloudSignInPromptModel model;
		private IContainer components;
		private DxpHelpProvider helpProvider;
		private Button helpButton;
		private Button cancelButton;
		private Panel contentPanel;
		private Label promptLabel;
		private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private AsynchronousTaskManager asynchronousTaskManager;
		private SignInWithTibcoCloudButton signInButton;
		private Label identityProviderLabel;
		private ComboBox identityProviderComboBox;
		private Label identityProviderValueLabel;
		private Button okButton;
		private Label signedInLabel;

		#endregion
	}
}
