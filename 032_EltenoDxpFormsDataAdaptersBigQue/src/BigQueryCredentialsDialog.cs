using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.BigQuery;
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Forms.Data.Adapters.BigQuery.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.BigQuery
{
	/// <summary>
	/// Asks the user to sign in with Google again when an analysis that uses a BigQuery connection
	/// is opened; the signed-in user and its token become the connection's credentials.
	/// </summary>
	internal sealed class BigQueryCredentialsDialog : Form
	{
		private readonly BigQueryCredentialsPromptModel model;
		private readonly GoogleAuthentication googleAuth;
		private readonly CancellationTokenSource authTokenSource = new CancellationTokenSource();
		private readonly Label messageLabel = new Label { AutoSize = false };
		private readonly SignInWithGoogleButton signInButton = new SignInWithGoogleButton();
		private readonly Button skipButton = new Button { DialogResult = DialogResult.OK };
		private readonly Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

		public BigQueryCredentialsDialog(BigQueryCredentialsPromptModel model)
		{
			this.model = model;
			googleAuth = new GoogleAuthentication(BigQueryAdapter.GetOAuthSettings(model.ExecutionContext), model.ExecutionContext.GetService<IConnectorCobrandingService>());

			Text = model.Name;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 130);

			messageLabel.SetBounds(12, 12, 336, 40);
			signInButton.Location = new Point(12, 58);
			skipButton.SetBounds(192, 95, 75, 23);
			cancelButton.SetBounds(273, 95, 75, 23);
			skipButton.Text = model.SkipButtonText;
			skipButton.Enabled = model.AllowSkip;
			signInButton.Click += OnLaunchGoogleAuthBrowser;

			Controls.AddRange(new Control[] { messageLabel, signInButton, skipButton, cancelButton });
			CancelButton = cancelButton;
		}

		protected override async void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			signInButton.ToolTip = Resources.SignInWithGoogle;

			// Waits for the browser sign-in; a passing failure is shown and the wait starts again,
			// until a sign-in succeeds, fails for good or the dialog is closed.
			while (!authTokenSource.IsCancellationRequested)
			{
				var result = await googleAuth.Authenticate(authTokenSource.Token).ConfigureAwait(true);
				switch (result.Status)
				{
					case GoogleAuthenticationStatus.Authenticated:
						model.SetCredentials(result.Result.UserId, result.Result.Token);
						DialogResult = DialogResult.OK;
						return;
					case GoogleAuthenticationStatus.Canceled:
						return;
					case GoogleAuthenticationStatus.Severe:
						// A failure that a new sign-in does not mend ends the wait.
						messageLabel.Text = result.Message;
						signInButton.Enabled = false;
						return;
					default:
						messageLabel.Text = result.Message;
						break;
				}
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Stops the wait for a browser sign-in, so it does not complete against a closed form.
			authTokenSource.Cancel();
			base.OnFormClosing(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				googleAuth.Dispose();
				authTokenSource.Dispose();
			}

			base.Dispose(disposing);
		}

		private void OnLaunchGoogleAuthBrowser(object sender, EventArgs e)
		{
			Process.Start(googleAuth.GetAuthenticationUrl());
		}
	}
}
