/*
 * Collects a username, password and optional sandbox URL and tests them against Salesforce on a
 * worker thread. Only when the test passes are they written into the view model and remembered in
 * the SalesforceMru preference. The public constructor prefills the fields from the model and that
 * preference. EnableOrDisableControls locks the inputs while the async task runs and keeps Connect
 * disabled while the username is blank. Because Connect and Cancel carry OK and Cancel dialog
 * results, their handlers reset DialogResult to None so the form stays open while a test is
 * pending.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Salesforce;
using Elteno.Dxp.Forms.Data.Adapters.Salesforce.Properties;
using PreferenceManager = Elteno.Dxp.Framework.Preferences.PreferenceManager;

namespace Elteno.Dxp.Forms.Data.Adapters.Salesforce
{
	/// <summary>
	/// Form for setting credentials and connecting to Salesforce.
	/// </summary>
	internal partial class SalesforceConnectionDialog : Form
	{
		private readonly SalesforceAdapterViewModel model;
		private readonly SalesforceMru mruPreference;

		/// <summary>Initializes a new instance of SalesforceConnectionDialog.</summary>
		public SalesforceConnectionDialog(SalesforceAdapterViewModel model) :
			this()
		{
			this.model = model;

			// The preference is loaded once here and kept in a field, because ConnectDatabase
			// later adds to it and saves it.
			PreferenceManager preferences = model.ExecutionContext.GetService<PreferenceManager>();
			mruPreference = preferences.GetPreference<SalesforceMru>();

			sandboxUrlTextBox.Text = model.Builder.SandboxUrl ?? string.Empty;
			sandboxUrlTextBox.AutoCompleteCustomSource.AddRange(mruPreference.SandboxUrls.ToArray());
			// AddUserId keeps the newest entry at index 0, so the most recently used user id
			// prefills the box.
			if (mruPreference.UserIds.Any())
			{
				usernameTextBox.Text = mruPreference.UserIds[0];
				usernameTextBox.AutoCompleteCustomSource.AddRange(mruPreference.UserIds.ToArray());
			}
			EnableOrDisableControls();
		}

		/// <summary>Initializes a new instance of SalesforceConnectionDialog.</summary>
		private SalesforceConnectionDialog()
		{
			InitializeComponent();
			asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
		}

		private void ConnectDatabase()
		{
			// Clicking the button would otherwise close the form with OK at once; the success
			// branch below sets OK only after the test passes.
			DialogResult = DialogResult.None;

			// Values are read from the controls here on the UI thread, so the worker action uses
			// only these captured copies.
			AdapterCredentialsValue newCredentials = new AdapterCredentialsValue(usernameTextBox.Text, passwordTextBox.Text);
			string sandboxUrl = sandboxUrlTextBox.Text;

			DataAdapterMethodError error = null;
			// The worker and the UI action share this captured variable; null means the
			// credentials passed the test.
			Action workerThreadAction = () => { error = SalesforceAdapter.TestCredentials(newCredentials, sandboxUrl); };
			Action uiThreadAction = () =>
			{
				if (error == null)
				{
					model.CredentialSettings.UseDatabaseCredentials = true;
					model.CredentialSettings.UserId = newCredentials.Username;
					model.CredentialSettings.Password = newCredentials.Password;
					model.Builder.SandboxUrl = sandboxUrl;

					if (!string.IsNullOrEmpty(sandboxUrl))
					{
						mruPreference.AddSandboxUrl(sandboxUrl);
					}

					mruPreference.AddUserId(usernameTextBox.Text);
					mruPreference.Save();

					asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Empty;
					asynchronousTaskStatusIndicator.ErrorDetails = string.Empty;
					DialogResult = DialogResult.OK;
				}
				else
				{
					asynchronousTaskStatusIndicator.DisplayErrorMessage = Resources.InValidUsernameOrPassword;
					asynchronousTaskStatusIndicator.ErrorDetails = error.GetErrorDetails();
					EnableOrDisableControls();
					// Connect stays disabled after a failure until a text change runs
					// EnableOrDisableControls again, so the same rejected input is not
					// resubmitted.
					connectButton.Enabled = false;
				}
			};
			Action<Exception> uiThreadExceptionAction = exception =>
			{
				asynchronousTaskStatusIndicator.DisplayErrorMessage = Resources.InValidUsernameOrPassword;
				asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
				EnableOrDisableControls();
				connectButton.Enabled = false;
			};

			// When Start returns false, the controls are refreshed from the current task state.
			if (!asyncTaskManager.Start(workerThreadAction, uiThreadAction, uiThreadExceptionAction))
			{
				EnableOrDisableControls();
			}
		}

		private void EnableOrDisableControls()
		{
			bool enabled = !asyncTaskManager.IsRunning;
			usernameTextBox.Enabled = enabled;
			passwordTextBox.Enabled = enabled;
			sandboxUrlTextBox.Enabled = enabled;
			connectButton.Enabled = enabled && !string.IsNullOrWhiteSpace(usernameTextBox.Text);
		}

		private void OnConnect(object sender, EventArgs e)
		{
			ConnectDatabase();
		}

		private void OnCancel(object sender, EventArgs e)
		{
			if (asyncTaskManager.IsRunning)
			{
				// While a test runs, Cancel keeps the form open and stops the task; when nothing
				// is running, the button's Cancel result closes the form.
				DialogResult = DialogResult.None;
				asyncTaskManager.Cancel();
			}
		}

		private void OnHelp(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void UsernameTextBoxTextChanged(object sender, EventArgs e)
		{
			// Any username edit clears the password, so a typed password never carries over to a
			// different user id.
			passwordTextBox.Text = string.Empty;
			EnableOrDisableControls();
		}

		private void PasswordTextBoxTextChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}

		private void SandboxUrlTextChanged(object sender, EventArgs e)
		{
			EnableOrDisableControls();
		}
	}
}
