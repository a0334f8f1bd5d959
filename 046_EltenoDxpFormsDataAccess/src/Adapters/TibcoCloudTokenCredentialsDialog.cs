/*
 * Sign-in runs on the AsynchronousTaskManager: the local SignIn function fetches a token through
 * the browser, has the model test it, and stores it only if the test passes. The manager then
 * calls OnSignInSucceeded, which closes with OK, or OnSignInFailed, which shows the error and
 * leaves the dialog open. UpdateControls derives every enabled and visible state from
 * hasCredentials and whether the task is still running. Both Cancel and closing the form cancel a
 * running task.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Forms.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access.Adapters
{
	/// <summary>
	/// The prompt for TIBCO Cloud token credentials of a data connection: signing in through the
	/// browser gets a token, which the model tests before it is kept and the dialog closes with OK.
	/// </summary>
	internal sealed class TibcoCloudTokenCredentialsDialog : Form
	{
		private readonly TibcoCloudTokenCredentialsPromptModel model;
		private IContainer components;
		private Label promptLabel;
		private Label signedInLabel;
		private SignInWithTibcoCloudButton signInButton;
		private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private AsynchronousTaskManager asynchronousTaskManager;
		private Button okButton;
		private Button cancelButton;
		/// <summary>
		/// Set only inside SignIn, after the model accepted the token, and never cleared, so once
		/// it is true the sign-in button stays disabled.
		/// </summary>
		private bool hasCredentials;

		public TibcoCloudTokenCredentialsDialog(TibcoCloudTokenCredentialsPromptModel model)
			: this()
		{
			this.model = model;
			this.Text = Resources.TibcoCloudTokenCredentialsDialog_LoginTitleFormat.Format(model.Title);
			this.UpdateControls();
		}

		private TibcoCloudTokenCredentialsDialog()
		{
			this.InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.signInButton.ToolTip = Resources.TibcoCloudTokenCredentialsDialog_SignInWithTibcoCloud;
		}

		private void OnSignIn(object sender, EventArgs e)
		{
			// Runs under the task manager's cancellation token; a token the model rejects is
			// thrown, which routes it to OnSignInFailed.
			void SignIn(CancellationToken cancellationToken)
			{
				var controller = new TibcoCloudTokenAuthenticationController(this.model.AuthenticationService);
				AdapterToken token = controller.GetTokenCredentials(this.model.ComputeSettings, cancellationToken);
				DataAdapterError error = this.model.TestCredentials(token, cancellationToken);
				if (error != null)
				{
					throw new DataAdapterException(error);
				}
				// A rejected token throws before this point, so neither the model nor
				// hasCredentials changes on failure.
				this.model.SetValidToken(token);
				this.hasCredentials = true;
			}

			// Controls are refreshed only when Start reports that the task began, which disables
			// the buttons while it runs.
			if (this.asynchronousTaskManager.Start(SignIn, this.OnSignInSucceeded, this.OnSignInFailed))
			{
				this.UpdateControls();
			}
		}

		private void OnSignInSucceeded()
		{
			this.ReclaimFocus();
			// Closes the dialog with OK without the user pressing the OK button.
			this.DialogResult = DialogResult.OK;
		}

		private void OnSignInFailed(Exception ex)
		{
			if (ex is DataAdapterException adapterException)
			{
				this.asynchronousTaskStatusIndicator.DisplayErrorMessage = adapterException.Error.GetShortDisplayMessage();
				this.asynchronousTaskStatusIndicator.ErrorDetails = adapterException.Error.GetErrorDetails();
			}
			else
			{
				this.asynchronousTaskStatusIndicator.DisplayErrorMessage = ex.Message;
				this.asynchronousTaskStatusIndicator.ErrorDetails = ex.ToString();
			}
			this.UpdateControls();
			this.ReclaimFocus();
			// The dialog stays open so the user can retry.
			this.DialogResult = DialogResult.None;
		}

		private void UpdateControls()
		{
			bool taskRunning = this.asynchronousTaskManager.IsRunning;
			// The label and the status indicator share one position, so exactly one of them is
			// visible at a time.
			this.signedInLabel.Visible = this.hasCredentials && !taskRunning;
			this.asynchronousTaskStatusIndicator.Visible = !this.signedInLabel.Visible;
			this.signInButton.Enabled = !taskRunning && !this.hasCredentials;
			this.okButton.Enabled = !taskRunning && this.hasCredentials;
		}

		private void OnCancel(object sender, EventArgs e)
		{
			if (this.asynchronousTaskManager.IsRunning)
			{
				this.asynchronousTaskManager.Cancel();
				this.UpdateControls();
			}
			// The cancel button sets no DialogResult of its own, so this line is what closes the
			// dialog.
			this.DialogResult = DialogResult.Cancel;
		}

		private void ReclaimFocus()
		{
			// Toggling TopMost raises the dialog above the browser window without pinning it.
			this.TopMost = true;
			this.Activate();
			this.TopMost = false;
		}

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
			this.promptLabel = new Label { Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(360, 34), Text = Resources.TibcoCloudTokenCredentialsDialog_SignInWithTibcoCloud, Name = "promptLabel" };
			this.signInButton = new SignInWithTibcoCloudButton { Location = new System.Drawing.Point(12, 52), Size = new System.Drawing.Size(249, 50), Cursor = Cursors.Hand, Name = "signInButton" };
			this.signedInLabel = new Label { Location = new System.Drawing.Point(12, 110), Size = new System.Drawing.Size(360, 20), Text = Resources.TibcoCloudTokenCredentialsDialog_AlreadySignedIn.Format(string.Empty), Name = "signedInLabel" };
			this.asynchronousTaskManager = new AsynchronousTaskManager(this.components) { StandaloneMode = false };
			this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(this.components) { Location = new System.Drawing.Point(12, 110), Size = new System.Drawing.Size(360, 24), AsynchronousTaskManager = this.asynchronousTaskManager, Name = "asynchronousTaskStatusIndicator" };
			this.okButton = new Button { Text = "OK", Location = new System.Drawing.Point(216, 145), DialogResult = DialogResult.OK, Name = "okButton" };
			this.cancelButton = new Button { Text = "Cancel", Location = new System.Drawing.Point(297, 145), Name = "cancelButton" };

			this.signInButton.Click += this.OnSignIn;
			this.cancelButton.Click += this.OnCancel;
			this.FormClosing += (sender, e) => this.asynchronousTaskManager.Cancel();

			this.SuspendLayout();
			this.Controls.AddRange(new Control[] { this.promptLabel, this.signInButton, this.signedInLabel, this.asynchronousTaskStatusIndicator, this.okButton, this.cancelButton });
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(384, 180);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "TibcoCloudTokenCredentialsDialog";
			this.ResumeLayout(false);
		}
	}
}
