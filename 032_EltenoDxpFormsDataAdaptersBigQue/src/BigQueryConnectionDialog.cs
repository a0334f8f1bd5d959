/*
 * A modal Windows Forms dialog that signs the user in to Google, lists the billing projects those
 * credentials can reach, and writes the chosen connection options back into the
 * BigQueryAdapterViewModel. On load it starts a loop of Authenticate and OnResult that keeps
 * waiting for sign-in results until one is canceled or severe. Each successful result stores the
 * user id and token in the model's credential settings and reloads the billing projects. Slow
 * work, such as fetching projects or validating external project ids on Connect, goes through
 * RunTask, which runs a background step and then either a success step or OnError.
 * EnableOrDisableControls recomputes the enabled state of the controls from the shared flags after
 * each change, and updatingProgrammatically suppresses that recomputation during edits made by
 * code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.BigQuery;
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.BigQuery.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.BigQuery
{
	internal class BigQueryConnectionDialog : Form
	{
		/// <summary>
		/// Created in OnLoad and canceled in the FormClosing handler, which ends any pending wait
		/// inside googleAuth.Authenticate; disposed in Dispose.
		/// </summary>
		CancellationTokenSource authTokenSource;
		readonly BigQueryAdapterViewModel model;
		GoogleAuthentication googleAuth;
		readonly MruExternalBigQueryProjects mruExternalProjectsPreference;
		/// <summary>
		/// Parses the free text of the external-projects box on every read, splitting on commas and
		/// spaces and dropping empty entries; for example "a, b  c" gives a, b and c.
		/// </summary>
		IReadOnlyList<string> ExternalProjectIds => externalProjectsComboBox.Text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
		/// <summary>
		/// True while code sets control values, so OnValueChanged skips recomputing control states
		/// for those changes.
		/// </summary>
		bool updatingProgrammatically;
		/// <summary>
		/// Set by OnResult; while true, the authenticated-user label stays hidden and every option
		/// stays disabled.
		/// </summary>
		bool hasAuthenticationError;

		IContainer components;
		DxpHelpProvider helpProvider;
		Panel contentPanel;
		Label promptLabel;
		Button helpButton;
		Button cancelButton;
		AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		ComboBox selectBillingProjectComboBox;
		Label billingProjectLabel;
		Button connectButton;
		Label successfulAuthenticationLabel;
		CheckBox listPublicDataCheckBox;
		CheckBox enableRepeatedColumnsCheckBox;
		Label repeatedColumnsDetailsLabel;
		LinkLabel repeatedColumnsHelpLinkLabel;
		PictureBox repeatedColumnsInfoPictureBox;
		AsynchronousTaskManager asyncTaskManager;
		SignInWithGoogleButton signInButton;
		CheckBox addExternalProjectsCheckBox;
		ComboBox externalProjectsComboBox;
		ToolTip toolTip;
		PictureBox externalProjectsInfoPictureBox;

		public BigQueryConnectionDialog(BigQueryAdapterViewModel model)
			: this()
		{
			this.model = model;
			// The cobranding service is fetched with GetService rather than RequireService, so it
			// may be absent.
			googleAuth = new GoogleAuthentication(BigQueryAdapter.GetOAuthSettings(model.ExecutionContext), model.ExecutionContext.GetService<IConnectorCobrandingService>());
			asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;

			var preferences = model.ExecutionContext.RequireService<IAdapterPreferences>();
			var bigQueryPreferences = (BigQueryPreferences)preferences.GetPreference(typeof(BigQueryPreferences));
			listPublicDataCheckBox.Visible = bigQueryPreferences.ShowPublicDataCheckBox;

			mruExternalProjectsPreference = (MruExternalBigQueryProjects)preferences.GetPreference(typeof(MruExternalBigQueryProjects));

			// Lists recent entries in the drop-down; ApplyModelToUI afterwards sets the box text
			// only when the model has external projects.
			ApplyMruToUI();

			// Only a model that already names a billing project is copied into the controls;
			// otherwise the controls keep their initial values.
			if (!string.IsNullOrEmpty(model.Builder.BillingProjectId))
				ApplyModelToUI();

			contentPanel.Layout += ContentPanel_AdjustLayout;
		}

		BigQueryConnectionDialog()
		{
			InitializeComponent();
		}

		protected override async void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			signInButton.ToolTip = Resources.SignInWithGoogle;
			toolTip.SetToolTip(externalProjectsInfoPictureBox, Resources.ExternalProjects);

			// The token source must exist before Authenticate reads its token.
			authTokenSource = new CancellationTokenSource();
			await Authenticate().ConfigureAwait(true);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Escape also sets the Cancel result, and the key is still passed on to base
			// processing.
			if (keyData == Keys.Escape)
				DialogResult = DialogResult.Cancel;
			return base.ProcessCmdKey(ref msg, keyData);
		}

		static string ProjectIdentifiersToString(IEnumerable<string> projectIds)
		{
			// For example, a and b become "a, b", which ExternalProjectIds splits back into the
			// same list.
			return string.Join(", ", projectIds);
		}

		async Task OnResult(GoogleAuthenticationResult result)
		{
			switch (result.Status)
			{
				case GoogleAuthenticationStatus.Authenticated:
					hasAuthenticationError = false;
					OnAuthenticated(result.Result);
					// After a successful sign-in, wait again for the next result so that a later
					// sign-in, for example with another account, replaces the stored credentials.
					// The loop ends only on Canceled or Severe.
					await Authenticate().ConfigureAwait(false);
					break;
				case GoogleAuthenticationStatus.Canceled:
					hasAuthenticationError = false;
					break;
				case GoogleAuthenticationStatus.Severe:
				{
					hasAuthenticationError = true;
					signInButton.Enabled = false;
					OnError(result.Message, result.DetailedMessage);
					break;
				}
				default:
					hasAuthenticationError = true;
					OnError(result.Message, result.DetailedMessage);
					// Other failures show the error and then wait for another sign-in attempt.
					// Severe instead stops the loop and disables the sign-in button.
					await Authenticate().ConfigureAwait(true);
					break;
			}
		}

		async Task Authenticate()
		{
			// ConfigureAwait(true) resumes on the UI thread, which OnResult needs because it
			// touches controls.
			var googleAuthenticationResult = await googleAuth.Authenticate(authTokenSource.Token).ConfigureAwait(true);
			await OnResult(googleAuthenticationResult).ConfigureAwait(true);
		}

		void OnAuthenticated(GoogleUserCredential userCredential)
		{
			// The token is stored as the password; GetBillingProjects and ValidateProjects pass
			// these two values as the adapter credentials.
			model.CredentialSettings.UseDatabaseCredentials = true;
			model.CredentialSettings.UserId = userCredential.UserId;
			model.CredentialSettings.Password = userCredential.Token;
			RefreshBillingProjects();
		}

		void RefreshBillingProjects()
		{
			// Cleared before the task starts, so while fetching, Items.Count is 0 and
			// EnableOrDisableControls keeps the options disabled.
			selectBillingProjectComboBox.Items.Clear();

			IReadOnlyList<BigQueryProject> billingProjects = null;
			RunTask(() =>
				{
					// Errors come back as a value and are rethrown so that RunTask's failure
					// handler shows them.
					var error = GetBillingProjects(out billingProjects);
					if (error != null) throw new DataAdapterMethodException(error);
				},
				() =>
				{
					UpdateSelectBillingProjectComboBox(billingProjects);
					EnableOrDisableControls();
					selectBillingProjectComboBox.Select();

					// Sign-in happens in a browser window, so the dialog is brought back to the
					// front once the projects load.
					ReclaimFocus();
				}
			);
		}

		void OnError(string displayErrorMessage, string errorMessage = null)
		{
			asynchronousTaskStatusIndicator.DisplayErrorMessage = displayErrorMessage;
			// When no details are given, the display message doubles as the details.
			asynchronousTaskStatusIndicator.ErrorDetails = errorMessage ?? displayErrorMessage;
			EnableOrDisableControls();
			ReclaimFocus();
		}
		
		void OnBigQueryConnectionDialogFormClosing(object sender, FormClosingEventArgs e)
		{
			// Stops any running background task and ends the pending sign-in wait.
			if (asyncTaskManager.IsRunning) asyncTaskManager.Cancel();
			authTokenSource.Cancel();
		}

		void OnLaunchGoogleAuthBrowser(object sender, EventArgs e)
		{
			// Opens the sign-in URL with the system's default handler; the result arrives through
			// the Authenticate call that is already waiting.
			Process.Start(googleAuth.GetAuthenticationUrl());
		}

		void OnHelp(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		void OnRepeatedColumnsHelp(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Opens the same help file as OnHelp, but at a fixed keyword instead of the form's own
			// keyword.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), "209064");
		}

		void OnConnect(object sender, EventArgs e)
		{
			// Read once, before the task starts, so the background step works on a fixed list
			// rather than reading the combo box itself.
			var projectIds = ExternalProjectIds;
			RunTask(() =>
				{
					if (addExternalProjectsCheckBox.Checked)
					{
						var validationResult = ValidateProjects(projectIds);
						if (validationResult != null)
							throw new DataAdapterMethodException(validationResult);
					}
				},
				() =>
				{
					// The model and MRU are updated only after validation passes; setting
					// DialogResult then closes the modal dialog with OK.
					SaveUIToModel();
					SaveMru();
					DialogResult = DialogResult.OK;
				});
		}

		void OnCancel(object sender, EventArgs e)
		{
			// With a task running, the click cancels it and resets DialogResult to None, so the
			// button's preset Cancel result does not close the dialog; with no task running, that
			// preset result closes it.
			if (asyncTaskManager.IsRunning)
			{
				asyncTaskManager.Cancel();
				DialogResult = DialogResult.None;
			}
		}

		void ReclaimFocus()
		{
			// Switching TopMost on and off around Activate pulls the window in front of other
			// applications without leaving it on top.
			TopMost = true;
			Activate();
			TopMost = false;
		}

		void OnValueChanged(object sender, EventArgs e)
		{
			if (updatingProgrammatically) return;
			EnableOrDisableControls();
		}

		void EnableOrDisableControls()
		{
			// Options become usable only after a sign-in without error has produced at least one
			// billing project, and only while no task runs.
			var showAuthenticatedUser = !hasAuthenticationError && selectBillingProjectComboBox.Items.Count > 0;
			var userId = model.CredentialSettings.UserId;
			successfulAuthenticationLabel.Text = string.IsNullOrEmpty(userId)
				? string.Empty
				: string.Format(CultureInfo.InvariantCulture, Properties.Resources.AuthenticatedUserFormat, userId);
			successfulAuthenticationLabel.Visible = showAuthenticatedUser;

			var enableControls = showAuthenticatedUser && !asyncTaskManager.IsRunning;

			selectBillingProjectComboBox.Enabled = enableControls;

			var isProjectSelected = selectBillingProjectComboBox.SelectedItem != null;
			
			// Connect and every option also need a selected billing project. The external-projects
			// box further needs its check box, and the repeated-columns details need theirs.
			// Cancel is not touched here.
			var enableExceptCancel = enableControls && isProjectSelected;
			connectButton.Enabled = enableExceptCancel;
			addExternalProjectsCheckBox.Enabled = enableExceptCancel;
			externalProjectsComboBox.Enabled = enableExceptCancel && addExternalProjectsCheckBox.Checked;
			enableRepeatedColumnsCheckBox.Enabled = enableExceptCancel;
			listPublicDataCheckBox.Enabled = enableExceptCancel;
			var showColumnCollapsingSummaryText = enableExceptCancel && enableRepeatedColumnsCheckBox.Checked;
			repeatedColumnsDetailsLabel.Enabled = showColumnCollapsingSummaryText;
			repeatedColumnsHelpLinkLabel.Enabled = showColumnCollapsingSummaryText;
		}

		void SaveUIToModel()
		{
			// The cast relies on UpdateSelectBillingProjectComboBox adding only BigQueryProject
			// items.
			var selectedBillingProject = (BigQueryProject)selectBillingProjectComboBox.SelectedItem;
			model.Builder.BillingProjectId = selectedBillingProject.ProjectId;
			model.Builder.AddExternalProjects = addExternalProjectsCheckBox.Checked;
			model.Builder.ExternalProjectIds = ExternalProjectIds;
			model.Builder.ListPublicData = listPublicDataCheckBox.Checked;
			model.Builder.ShowRepeatedColumns = enableRepeatedColumnsCheckBox.Checked;
		}

		void SaveMru()
		{
			// Nothing is saved unless external projects are switched on and at least one id was
			// typed; the ids are stored joined again, so "a  b,c" is saved as "a, b, c".
			if (!addExternalProjectsCheckBox.Checked || !ExternalProjectIds.Any()) return;
			mruExternalProjectsPreference.AddUsed(ProjectIdentifiersToString(ExternalProjectIds));
			mruExternalProjectsPreference.Save();
		}

		void ApplyModelToUI()
		{
			// RefreshBillingProjects only starts a task here, so the billing list fills later; the
			// flag guards the check box changes made below.
			updatingProgrammatically = true;

			RefreshBillingProjects();

			addExternalProjectsCheckBox.Checked = model.Builder.AddExternalProjects;
			var externalProjects = ProjectIdentifiersToString(model.Builder.ExternalProjectIds);
			if (!string.IsNullOrEmpty(externalProjects))
				externalProjectsComboBox.Text = externalProjects;
			enableRepeatedColumnsCheckBox.Checked = model.Builder.ShowRepeatedColumns;
			listPublicDataCheckBox.Checked = model.Builder.ListPublicData;

			updatingProgrammatically = false;
		}

		void ApplyMruToUI()
		{
			var externalProjectsList = mruExternalProjectsPreference.MostRecentExternalProjects;
			// Each MRU entry is one comma-joined string of ids and appears as a single drop-down
			// item.
			externalProjectsComboBox.Items.AddRange((from string projectIds in externalProjectsList select projectIds).Cast<object>().ToArray());
		}
		
		DataAdapterMethodError GetBillingProjects(out IReadOnlyList<BigQueryProject> billingProjects)
		{
			var builder = new BigQueryAdapterBuilder();
			// Builds an adapter from default builder settings, used only for this call with the
			// current credentials.
			return builder.BuildTyped().TryGetBillingProjects(model.ExecutionContext, new AdapterCredentialsValue(model.CredentialSettings.UserId, model.CredentialSettings.Password), out billingProjects);
		}

		DataAdapterMethodError ValidateProjects(IReadOnlyList<string> projectIds)
		{
			var builder = new BigQueryAdapterBuilder();
			return builder.BuildTyped().ValidateProjects(model.ExecutionContext, new AdapterCredentialsValue(model.CredentialSettings.UserId, model.CredentialSettings.Password), projectIds, CancellationToken.None);
		}

		void UpdateSelectBillingProjectComboBox(IEnumerable<BigQueryProject> billingProjects)
		{
			selectBillingProjectComboBox.Items.Clear();
			foreach (var project in billingProjects) selectBillingProjectComboBox.Items.Add(project);
			updatingProgrammatically = true;
			// Defaults to the first project; if the model names a billing project, that one is
			// chosen instead, or nothing if it is missing. For example, model "p2" with list p1,
			// p2 selects p2.
			object selectedItem = selectBillingProjectComboBox.Items[0];
			var previouslySelectedProject = model.Builder.BillingProjectId;
			if (!string.IsNullOrEmpty(previouslySelectedProject))
			{
				selectedItem = selectBillingProjectComboBox.Items.Cast<BigQueryProject>().FirstOrDefault(p => p.ProjectId == previouslySelectedProject);
			}
			selectBillingProjectComboBox.SelectedItem = selectedItem;
			updatingProgrammatically = false;
		}

		void RunTask(Action backgroundAction, Action successAction)
		{
			// Failures reach the handler below, which shows a DataAdapterMethodException's short
			// message and details, or another exception's message for both; when Start returns
			// false, only the control states are refreshed.
			if (!asynchronousTaskStatusIndicator.AsynchronousTaskManager.Start(
				backgroundAction, successAction,
				ex =>
				{
					var message = string.Empty;
					var errorDetails = string.Empty;
					var adapterMethodEx = ex as DataAdapterMethodException;
					if (adapterMethodEx != null)
					{
						message = adapterMethodEx.Error.GetShortDisplayMessage();
						errorDetails = adapterMethodEx.Error.GetErrorDetails();
					}
					else if (ex != null)
					{
						message = ex.Message;
						errorDetails = ex.Message;
					}

					OnError(message, errorDetails);
				}
			)) EnableOrDisableControls();
		}

		void ContentPanel_AdjustLayout(object sender, LayoutEventArgs e)
		{
			// Reacts only to layout of the panel itself, then places the info icon right after the
			// check box, whose width follows its resource text.
			if (sender == e.AffectedComponent)
			{
				externalProjectsInfoPictureBox.Left = addExternalProjectsCheckBox.Right;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();
				// Each field is nulled after disposal, so a later Dispose call skips it.
				if (authTokenSource != null)
				{
					authTokenSource.Dispose();
					authTokenSource = null;
				}
				if (googleAuth != null)
				{
					googleAuth.Dispose();
					googleAuth = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Texts, sizes, positions and help settings come from the form's resources, and the event
		/// handlers wired here drive the rest of the dialog.
		/// </summary>
		void InitializeComponent()
		{
			components = new Container();
			var resources = new ComponentResourceManager(typeof(BigQueryConnectionDialog));
			helpProvider = new DxpHelpProvider();
			billingProjectLabel = new Label();
			connectButton = new Button();
			promptLabel = new Label();
			successfulAuthenticationLabel = new Label();
			contentPanel = new Panel();
			externalProjectsInfoPictureBox = new PictureBox();
			externalProjectsComboBox = new ComboBox();
			addExternalProjectsCheckBox = new CheckBox();
			repeatedColumnsInfoPictureBox = new PictureBox();
			repeatedColumnsDetailsLabel = new Label();
			repeatedColumnsHelpLinkLabel = new LinkLabel();
			enableRepeatedColumnsCheckBox = new CheckBox();
			listPublicDataCheckBox = new CheckBox();
			selectBillingProjectComboBox = new ComboBox();
			asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(components);
			asyncTaskManager = new AsynchronousTaskManager(components);
			cancelButton = new Button();
			helpButton = new Button();
			toolTip = new ToolTip(components);
			signInButton = new SignInWithGoogleButton();
			contentPanel.SuspendLayout();
			((ISupportInitialize)externalProjectsInfoPictureBox).BeginInit();
			((ISupportInitialize)repeatedColumnsInfoPictureBox).BeginInit();
			SuspendLayout();
			// 
			// helpProvider
			// 
			resources.ApplyResources(helpProvider, "helpProvider");
			// 
			// billingProjectLabel
			// 
			resources.ApplyResources(billingProjectLabel, "billingProjectLabel");
			billingProjectLabel.Name = "billingProjectLabel";
			helpProvider.SetShowHelp(billingProjectLabel, (bool)resources.GetObject("billingProjectLabel.ShowHelp"));
			// 
			// connectButton
			// 
			resources.ApplyResources(connectButton, "connectButton");
			connectButton.CausesValidation = false;
			connectButton.Name = "connectButton";
			helpProvider.SetShowHelp(connectButton, (bool)resources.GetObject("connectButton.ShowHelp"));
			connectButton.UseVisualStyleBackColor = true;
			connectButton.Click += OnConnect;
			// 
			// promptLabel
			// 
			resources.ApplyResources(promptLabel, "promptLabel");
			promptLabel.Name = "promptLabel";
			helpProvider.SetShowHelp(promptLabel, (bool)resources.GetObject("promptLabel.ShowHelp"));
			// 
			// successfulAuthenticationLabel
			// 
			resources.ApplyResources(successfulAuthenticationLabel, "successfulAuthenticationLabel");
			successfulAuthenticationLabel.Name = "successfulAuthenticationLabel";
			helpProvider.SetShowHelp(successfulAuthenticationLabel, (bool)resources.GetObject("successfulAuthenticationLabel.ShowHelp"));
			// 
			// contentPanel
			// 
			resources.ApplyResources(contentPanel, "contentPanel");
			contentPanel.Controls.Add(externalProjectsInfoPictureBox);
			contentPanel.Controls.Add(externalProjectsComboBox);
			contentPanel.Controls.Add(addExternalProjectsCheckBox);
			contentPanel.Controls.Add(signInButton);
			contentPanel.Controls.Add(repeatedColumnsInfoPictureBox);
			contentPanel.Controls.Add(repeatedColumnsDetailsLabel);
			contentPanel.Controls.Add(repeatedColumnsHelpLinkLabel);
			contentPanel.Controls.Add(enableRepeatedColumnsCheckBox);
			contentPanel.Controls.Add(listPublicDataCheckBox);
			contentPanel.Controls.Add(successfulAuthenticationLabel);
			contentPanel.Controls.Add(billingProjectLabel);
			contentPanel.Controls.Add(selectBillingProjectComboBox);
			contentPanel.Controls.Add(promptLabel);
			contentPanel.Controls.Add(asynchronousTaskStatusIndicator);
			contentPanel.Name = "contentPanel";
			helpProvider.SetShowHelp(contentPanel, (bool)resources.GetObject("contentPanel.ShowHelp"));
			// 
			// externalProjectsInfoPictureBox
			// 
			resources.ApplyResources(externalProjectsInfoPictureBox, "externalProjectsInfoPictureBox");
			externalProjectsInfoPictureBox.Name = "externalProjectsInfoPictureBox";
			helpProvider.SetShowHelp(externalProjectsInfoPictureBox, (bool)resources.GetObject("externalProjectsInfoPictureBox.ShowHelp"));
			externalProjectsInfoPictureBox.TabStop = false;
			// 
			// externalProjectsComboBox
			// 
			resources.ApplyResources(externalProjectsComboBox, "externalProjectsComboBox");
			externalProjectsComboBox.FormattingEnabled = true;
			externalProjectsComboBox.Name = "externalProjectsComboBox";
			helpProvider.SetShowHelp(externalProjectsComboBox, (bool)resources.GetObject("externalProjectsComboBox.ShowHelp"));
			// 
			// addExternalProjectsCheckBox
			// 
			resources.ApplyResources(addExternalProjectsCheckBox, "addExternalProjectsCheckBox");
			addExternalProjectsCheckBox.Name = "addExternalProjectsCheckBox";
			helpProvider.SetShowHelp(addExternalProjectsCheckBox, (bool)resources.GetObject("addExternalProjectsCheckBox.ShowHelp"));
			addExternalProjectsCheckBox.UseVisualStyleBackColor = true;
			addExternalProjectsCheckBox.CheckedChanged += OnValueChanged;
			// 
			// repeatedColumnsInfoPictureBox
			// 
			resources.ApplyResources(repeatedColumnsInfoPictureBox, "repeatedColumnsInfoPictureBox");
			repeatedColumnsInfoPictureBox.Name = "repeatedColumnsInfoPictureBox";
			helpProvider.SetShowHelp(repeatedColumnsInfoPictureBox, (bool)resources.GetObject("repeatedColumnsInfoPictureBox.ShowHelp"));
			repeatedColumnsInfoPictureBox.TabStop = false;
			// 
			// repeatedColumnsDetailsLabel
			// 
			resources.ApplyResources(repeatedColumnsDetailsLabel, "repeatedColumnsDetailsLabel");
			repeatedColumnsDetailsLabel.Name = "repeatedColumnsDetailsLabel";
			helpProvider.SetShowHelp(repeatedColumnsDetailsLabel, (bool)resources.GetObject("repeatedColumnsDetailsLabel.ShowHelp"));
			// 
			// repeatedColumnsHelpLinkLabel
			// 
			resources.ApplyResources(repeatedColumnsHelpLinkLabel, "repeatedColumnsHelpLinkLabel");
			repeatedColumnsHelpLinkLabel.Name = "repeatedColumnsHelpLinkLabel";
			helpProvider.SetShowHelp(repeatedColumnsHelpLinkLabel, (bool)resources.GetObject("repeatedColumnsHelpLinkLabel.ShowHelp"));
			repeatedColumnsHelpLinkLabel.TabStop = true;
			repeatedColumnsHelpLinkLabel.LinkClicked += OnRepeatedColumnsHelp;
			// 
			// enableRepeatedColumnsCheckBox
			// 
			resources.ApplyResources(enableRepeatedColumnsCheckBox, "enableRepeatedColumnsCheckBox");
			enableRepeatedColumnsCheckBox.Name = "enableRepeatedColumnsCheckBox";
			helpProvider.SetShowHelp(enableRepeatedColumnsCheckBox, (bool)resources.GetObject("enableRepeatedColumnsCheckBox.ShowHelp"));
			enableRepeatedColumnsCheckBox.UseVisualStyleBackColor = true;
			enableRepeatedColumnsCheckBox.CheckedChanged += OnValueChanged;
			// 
			// listPublicDataCheckBox
			// 
			resources.ApplyResources(listPublicDataCheckBox, "listPublicDataCheckBox");
			listPublicDataCheckBox.Name = "listPublicDataCheckBox";
			helpProvider.SetShowHelp(listPublicDataCheckBox, (bool)resources.GetObject("listPublicDataCheckBox.ShowHelp"));
			listPublicDataCheckBox.UseVisualStyleBackColor = true;
			// 
			// selectBillingProjectComboBox
			// 
			resources.ApplyResources(selectBillingProjectComboBox, "selectBillingProjectComboBox");
			selectBillingProjectComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			selectBillingProjectComboBox.FormattingEnabled = true;
			selectBillingProjectComboBox.Name = "selectBillingProjectComboBox";
			helpProvider.SetShowHelp(selectBillingProjectComboBox, (bool)resources.GetObject("selectBillingProjectComboBox.ShowHelp"));
			selectBillingProjectComboBox.SelectedIndexChanged += OnValueChanged;
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			asynchronousTaskStatusIndicator.AsynchronousTaskManager = asyncTaskManager;
			asynchronousTaskStatusIndicator.ErrorDetails = null;
			asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			helpProvider.SetShowHelp(asynchronousTaskStatusIndicator, (bool)resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp"));
			// 
			// cancelButton
			// 
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.CausesValidation = false;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			helpProvider.SetShowHelp(cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
			cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += OnCancel;
			// 
			// helpButton
			// 
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpProvider.SetShowHelp(helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += OnHelp;
			// 
			// signInButton
			// 
			signInButton.Cursor = Cursors.Hand;
			resources.ApplyResources(signInButton, "signInButton");
			signInButton.Name = "signInButton";
			helpProvider.SetShowHelp(signInButton, (bool)resources.GetObject("signInButton.ShowHelp"));
			signInButton.ToolTip = "";
			signInButton.Click += OnLaunchGoogleAuthBrowser;
			// 
			// BigQueryConnectionDialog
			// 
			AcceptButton = connectButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(contentPanel);
			Controls.Add(connectButton);
			Controls.Add(helpButton);
			Controls.Add(cancelButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "BigQueryConnectionDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			FormClosing += OnBigQueryConnectionDialogFormClosing;
			contentPanel.ResumeLayout(false);
			contentPanel.PerformLayout();
			((ISupportInitialize)externalProjectsInfoPictureBox).EndInit();
			((ISupportInitialize)repeatedColumnsInfoPictureBox).EndInit();
			ResumeLayout(false);
		}
	}
}
