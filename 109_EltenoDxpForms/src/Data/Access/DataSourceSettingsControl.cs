/*
 * A user control edits a data source's description and credential settings on two tabs. Init must
 * run first to supply the context and builders. UpdateControl then copies the builders' state into
 * the widgets and sets which of them are enabled. The event handlers write user changes back by
 * replacing the builder's DataSourceLink with a new link that keeps the adapter, type id and alias
 * name but carries new credential settings, and most of them then call UpdateControl again. The
 * isUpdating flag stops the radio buttons from writing back while UpdateControl itself sets them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.Access {
	internal class DataSourceSettingsControl : UserControl {
		/// <summary>
		/// Login tab caption as loaded from resources, captured in the constructor so UpdateControl
		/// can restore it after padding it with spaces for the error icon.
		/// </summary>
		private readonly string loginTabPageText;

		private DataAdapterExecutionContext executionContext;
		/// <summary>
		/// Holds the link and description being edited; handlers replace its DataSourceLink rather
		/// than changing the existing one.
		/// </summary>
		private DataAccessDataSourceSettingsBuilder dataSourceSettingsBuilder;
		/// <summary>
		/// Credentials kept for this session outside the link's persisted settings; they move into
		/// or out of the link when the persistence option changes.
		/// </summary>
		private TransientCredentialsBuilder transientCredentialsBuilder;
		private DxpHelpProvider helpProvider;
		private bool inLibraryTool;
		private bool readOnly;
		/// <summary>
		/// True while UpdateControl assigns widget values, so CredentialsPersistenceChanged ignores
		/// the CheckedChanged events those assignments raise.
		/// </summary>
		private bool isUpdating;

		private IContainer components;
		private TabControl propertiesTabControl;
		private TabPage loginTabPage;
		private MultilineTextbox dataAdapterSettingsTextBox;
		private MultilineTextbox descriptionTextBox;
		private Button editDataSourceButton;
		private Label dataSourceLabel;
		private Label descriptionLabel;
		private TabPage credentialsTabPage;
		private Label credentialsSettingsHeaderLabel;
		private Label warnForCredentialsInFileLabel;
		private RadioButton saveCredentialsRadioButton;
		private TextBox credentialsProfileTextBox;
		private RadioButton useCredentialsProfileRadioButton;
		private RadioButton dontSaveCredentialsRadioButton;
		private Button loginButton;
		private ErrorProvider errorProvider;
		/// <summary>
		/// Serves only as the anchor for the error provider's icon; UpdateControl moves it beside
		/// the login tab caption.
		/// </summary>
		private Label errorProviderDummyLabel;

		public DataSourceSettingsControl() {
			InitializeComponent();

			loginTabPageText = loginTabPage.Text;
		}
		/// <summary>
		/// Read only by UpdateControl, so a change takes effect only on the next UpdateControl
		/// call.
		/// </summary>
		public bool ReadOnly {
			get { return readOnly; }
			set { readOnly = value; }
		}
		/// <summary>
		/// Must be called before UpdateControl or any handler runs, because they all dereference
		/// these fields.
		/// </summary>
		public void Init(DataAdapterExecutionContext executionContext, DataAccessDataSourceSettingsBuilder dataSourceBuilder,
			TransientCredentialsBuilder transientCredentialsBuilder, DxpHelpProvider helpProvider, bool inLibraryTool) {
			this.executionContext = executionContext;
			this.dataSourceSettingsBuilder = dataSourceBuilder;
			this.transientCredentialsBuilder = transientCredentialsBuilder;
			this.helpProvider = helpProvider;
			this.inLibraryTool = inLibraryTool;
			this.descriptionTextBox.MaxLength = LibraryEntry.Limitations.MaxDescriptionLength;
		}
		public void UpdateControl() {
			isUpdating = true;
			bool isAvailable = dataSourceSettingsBuilder.DataSourceLink.IsAvailable;
			bool isAdo = dataSourceSettingsBuilder.DataSourceLink.AuthenticationMethod.SupportsCredentialProfiles;

			descriptionTextBox.Text = dataSourceSettingsBuilder.Description;
			descriptionTextBox.ReadOnly = ReadOnly;

			var globalAdapterRegistry = executionContext.GetService<GlobalDataAdapterRegistry>();
			dataAdapterSettingsTextBox.Text = dataSourceSettingsBuilder.DataSourceLink.GetFormattedDisplayInfo(globalAdapterRegistry);
			// Computed once and used both for the not-logged-in error icon and for whether login
			// is offered.
			var needsCredentials = dataSourceSettingsBuilder.DataSourceLink.NeedsToPromptForCredentials(executionContext, transientCredentialsBuilder.Credentials);
			var errorMessage = needsCredentials.NeedsToPrompt ? Resources.NotLoggedInDataSourcePropertiesError : null;
			if (errorMessage != null) {
				// Four trailing spaces widen the first tab header so the icon fits, and the anchor
				// sits 18 pixels left of that tab's right edge, 5 down: a tab rect ending at x=120
				// puts the label at (102, 5). Index 0 is the login tab because it is added first.
				loginTabPage.Text = loginTabPageText + "    ";
				var tabRect = propertiesTabControl.GetTabRect(0);
				var errorProviderLocation = tabRect.Right - 18;
				errorProviderDummyLabel.Location = new Point(errorProviderLocation, 5);
				errorProvider.SetError(errorProviderDummyLabel, errorMessage);
			}
			else {
				loginTabPage.Text = loginTabPageText;
				errorProvider.Clear();
			}
			// The view model is built here only to test that one can be made;
			// EditDataSourceButtonClick builds its own.
			editDataSourceButton.Enabled = !ReadOnly && isAvailable && (dataSourceSettingsBuilder.DataSourceLink.CreateViewModel(executionContext, transientCredentialsBuilder.Credentials) != null);

			var dataSourceLink = dataSourceSettingsBuilder.DataSourceLink;
			// Only the second and fourth handlers are given: the second always allows login, the
			// fourth only while credentials still need to be prompted for.
			var isLoginAvailable = dataSourceLink.AuthenticationMethod.Handle<bool>(
				null,
				() => true,
				null,
				() => needsCredentials.NeedsToPrompt);
			var isCredentialsSupported = dataSourceLink.AuthenticationMethod.SupportsEmbeddingCredentials;

			// Read-only mode blocks login only when credentials are embedded, since logging in
			// then rewrites the link; otherwise login just fills the transient builder.
			loginButton.Enabled = isLoginAvailable && (!ReadOnly || dataSourceLink.CredentialSettings.PersistenceOption != CredentialsPersistenceOption.SaveInAnalysis);

			var credentialsSettings = dataSourceSettingsBuilder.DataSourceLink.CredentialSettings;
			// Setting Checked raises CheckedChanged, which isUpdating suppresses.
			dontSaveCredentialsRadioButton.Checked = credentialsSettings.PersistenceOption == CredentialsPersistenceOption.DontSave;
			saveCredentialsRadioButton.Checked = credentialsSettings.PersistenceOption == CredentialsPersistenceOption.SaveInAnalysis;
			useCredentialsProfileRadioButton.Checked = credentialsSettings.PersistenceOption == CredentialsPersistenceOption.UseProfile;
			credentialsProfileTextBox.Text = credentialsSettings.Profile.ToString();

			// isAdo holds SupportsCredentialProfiles; without it, or when the link is unavailable,
			// every credentials option is disabled.
			if (isAvailable && isAdo) {
				var dataImportSettingsPreferences = executionContext.GetService<PreferenceManager>().GetPreference<DataImportSettingsPreferences>();
				bool allowSavingCreadentials;
				// Saving is offered only if embedding is supported, the preference allows it, and
				// there is something to save: credentials already embedded or transient ones
				// present.
				if (isCredentialsSupported && dataImportSettingsPreferences.EnableAllowSavingDatabaseCredentials) {
					allowSavingCreadentials = dataSourceSettingsBuilder.DataSourceLink.CredentialSettings.PersistenceOption == CredentialsPersistenceOption.SaveInAnalysis ||
					transientCredentialsBuilder.Credentials != null;
				} else {
					allowSavingCreadentials = false;
				}
				dontSaveCredentialsRadioButton.Enabled = !ReadOnly;
				saveCredentialsRadioButton.Enabled = !ReadOnly && allowSavingCreadentials;
				warnForCredentialsInFileLabel.Enabled = allowSavingCreadentials;
				// The profile option is disabled whenever the connectivity service reports
				// Serverless.
				useCredentialsProfileRadioButton.Enabled = !ReadOnly && !executionContext.GetService<ConnectivityService>().Serverless;
				// The profile name is editable only while the profile option is checked, and not in
				// read-only mode.
				credentialsProfileTextBox.Enabled = !ReadOnly && useCredentialsProfileRadioButton.Checked;
			}
			else {
				dontSaveCredentialsRadioButton.Enabled = false;
				saveCredentialsRadioButton.Enabled = false;
				warnForCredentialsInFileLabel.Enabled = false;
				useCredentialsProfileRadioButton.Enabled = false;
				credentialsProfileTextBox.Enabled = false;
			}

			isUpdating = false;
		}
		void DescriptionTextBoxChanged(object sender, EventArgs e) {
			// Writes every keystroke straight to the builder; UpdateControl's own Text assignment
			// also lands here, writing back the same value.
			dataSourceSettingsBuilder.Description = descriptionTextBox.Text;
		}
		void EditDataSourceButtonClick(object sender, EventArgs e) {
			// The dialog edits a fresh model; a null dialog or any result other than OK leaves the
			// builder untouched.
			var model = dataSourceSettingsBuilder.DataSourceLink.CreateViewModel(executionContext, transientCredentialsBuilder.Credentials);
			var viewRegistry = executionContext.GetService<ViewRegistry>();
			using (var form = DataAdapterUtilities.CreateAdapterDialog(ParentForm, viewRegistry, model)) {
				if (form == null)
					return;
				form.StartPosition = FormStartPosition.Manual;
				form.Location = DataAdapterUtilities.GetLocationForNewDialog(ParentForm, form.Size);
				if (form.ShowDialog(ParentForm) != DialogResult.OK)
					return;
			}

			var allowChanges = true;
			bool embeddedCredentialsExist = dataSourceSettingsBuilder.DataSourceLink.CredentialSettings.PersistenceOption == CredentialsPersistenceOption.SaveInAnalysis;
			// With embedded credentials, only the second handler asks the user; Cancel there
			// abandons the edit, while every other handler returns false so the change proceeds.
			if (embeddedCredentialsExist) {
				var hasCredentials = dataSourceSettingsBuilder.DataSourceLink.AuthenticationMethod.Handle(static () => false, 
					() => MessageBoxUtilities.ShowLocalizedQuestionOkCancel(ParentForm, Resources.UpdateCredentialsInTheAnalysis) == DialogResult.Cancel,
					static () => false,
					static () => false);
				if (hasCredentials)
					allowChanges = false;
			}
			if (allowChanges) {
				// Keeps the current persistence option and profile and passes the transient
				// builder along to the new link.
				var dataSourceLink = DataAccessDataSourceLink.Create(dataSourceSettingsBuilder.DataSourceLink.TypeId, dataSourceSettingsBuilder.DataSourceLink.AliasName, model,
					dataSourceSettingsBuilder.DataSourceLink.CredentialSettings.PersistenceOption, dataSourceSettingsBuilder.DataSourceLink.CredentialSettings.Profile, transientCredentialsBuilder);
				if (transientCredentialsBuilder.Credentials != null) {
					// Existing transient credentials are run through the new link's authentication
					// handler so they are adapted to the edited source.
					transientCredentialsBuilder.Credentials = dataSourceLink.GetAuthenticationHandler(executionContext).HandleCredentialsPromptResult(transientCredentialsBuilder.Credentials);
				}
				dataSourceSettingsBuilder.DataSourceLink = dataSourceLink;
				UpdateControl();
			}
		}
		void CredentialsPersistenceChanged(Object sender, EventArgs e) {
			// Switching options raises CheckedChanged on both the old and new button; only the
			// newly checked one acts.
			var radioButton = sender as RadioButton;
			if (isUpdating || radioButton == null || !radioButton.Checked)
				return;

			var dataSourceLink = dataSourceSettingsBuilder.DataSourceLink;
			if (saveCredentialsRadioButton.Checked) {
				var dataAdapterCredentialsSettings = DataAdapterCredentialsSettings.CreateWithEmbedded(dataSourceLink.AuthenticationMethod, transientCredentialsBuilder.Credentials);
				// All other settings stays the same, just the credentials needs to be updated
				var dataSourceLinkForCredentials = new DataAccessDataSourceLink(dataSourceLink.DataAdapter,
					dataSourceLink.TypeId, dataAdapterCredentialsSettings, dataSourceLink.AliasName);
				dataSourceSettingsBuilder.DataSourceLink = dataSourceLinkForCredentials;
				// Credentials now live in the link, so the transient copy is cleared to keep a
				// single holder.
				transientCredentialsBuilder.Credentials = null;
			}
			else {
				var oldCredentialsSettings = dataSourceLink.CredentialSettings;
				if (oldCredentialsSettings.PersistenceOption == CredentialsPersistenceOption.SaveInAnalysis) {
					// Leaving the embedded option copies the embedded credentials back to the
					// transient builder through the second handler, so they are not lost.
					dataSourceLink.AuthenticationMethod.Handle(null, () => { transientCredentialsBuilder.Credentials = oldCredentialsSettings.EmbeddedCredentials; }, null, null);
				}
				DataAdapterCredentialsSettings adapterCredentialsSettings;
				if (useCredentialsProfileRadioButton.Checked) {
					adapterCredentialsSettings = DataAdapterCredentialsSettings.CreateWithProfile(dataSourceLink.AuthenticationMethod, new AdapterCredentialsProfileName(credentialsProfileTextBox.Text));
				}
				else {
					adapterCredentialsSettings = DataAdapterCredentialsSettings.Create(dataSourceLink.AuthenticationMethod);
				}

				// All other settings stays the same, just the credentials needs to be updated
				var dataSourceLinkForCredentials = new DataAccessDataSourceLink(dataSourceLink.DataAdapter,
					dataSourceLink.TypeId, adapterCredentialsSettings, dataSourceLink.AliasName);
				dataSourceSettingsBuilder.DataSourceLink = dataSourceLinkForCredentials;
			}

			// Refreshes enabled states, such as the profile box, which is editable only while its
			// option is checked.
			UpdateControl();
		}
		void CredentialsProfileTextBoxTextChanged(Object sender, EventArgs e) {
			var dataSourceLink = dataSourceSettingsBuilder.DataSourceLink;
			// The comparison skips the rebuild when UpdateControl writes back the profile the link
			// already has.
			if (credentialsProfileTextBox.Text != (dataSourceLink.CredentialSettings.Profile).ToString()) {
				var dataAdapterCredentialsSettings = DataAdapterCredentialsSettings.CreateWithProfile(dataSourceLink.AuthenticationMethod, new AdapterCredentialsProfileName(credentialsProfileTextBox.Text));
				var newDataSourceLink = new DataAccessDataSourceLink(dataSourceLink.DataAdapter,
					dataSourceLink.TypeId, dataAdapterCredentialsSettings, dataSourceLink.AliasName);
				dataSourceSettingsBuilder.DataSourceLink = newDataSourceLink;
			}
		}
		void PropertiesTabControlSelectedIndexChanged(Object sender, EventArgs e) {
			if (propertiesTabControl.SelectedTab == loginTabPage) {
				// The keyword depends on the selected tab and on inLibraryTool; tabs other than
				// the two known ones fall back to the login tab's keyword.
				helpProvider.SetHelpKeyword(ParentForm, inLibraryTool ? "209113" : "209105");
			}
			else if (propertiesTabControl.SelectedTab == credentialsTabPage) {
				helpProvider.SetHelpKeyword(ParentForm, inLibraryTool ? "209114" : "209104");
			}
			else {
				helpProvider.SetHelpKeyword(ParentForm, inLibraryTool ? "209113" : "209105");
			}
		}
		void LoginButtonClick(Object sender, EventArgs e) {
			// Consent is taken from a check made with no credentials, so the prompt reflects the
			// stored settings alone.
			var consent = dataSourceSettingsBuilder.DataSourceLink.NeedsToPromptForCredentials(executionContext, null).Consent;
			var model = dataSourceSettingsBuilder.DataSourceLink.CreateCredentialsPromptModel(executionContext, String.Empty, false, false, consent);
			var promptService = executionContext.GetService<PromptService>();
			var result = promptService.Prompt(model);
			if (result == PromptResult.Ok) {
				var dataSourceLink = dataSourceSettingsBuilder.DataSourceLink;
				var adapterCredentials = model.Credentials;
				if (adapterCredentials != null) {
					// Embedded credentials require confirmation and then replace the link;
					// otherwise the new credentials only go to the transient builder.
					if (dataSourceLink.CredentialSettings.PersistenceOption == CredentialsPersistenceOption.SaveInAnalysis) {
						if (MessageBoxUtilities.ShowLocalizedQuestionOkCancel(ParentForm, Resources.UpdateCredentialsInTheAnalysis) == DialogResult.Cancel)
							return;
						var adapterCredentialsSettings = DataAdapterCredentialsSettings.CreateWithEmbedded(dataSourceLink.AuthenticationMethod, adapterCredentials);
						// All other settings stays the same, just the credentials needs to be updated
						var dataSourceLinkForCredentials = new DataAccessDataSourceLink(dataSourceLink.DataAdapter,
							dataSourceLink.TypeId, adapterCredentialsSettings, dataSourceLink.AliasName);
						dataSourceSettingsBuilder.DataSourceLink = dataSourceLinkForCredentials;
					}
					else {
						transientCredentialsBuilder.Credentials = adapterCredentials;
					}
				}
				// Runs after any OK, even when the prompt returned no credentials, so the error
				// icon and buttons are refreshed.
				UpdateControl();
			}
		}
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				// The components container owns the error provider, so disposing it releases that
				// too.
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Layout, text and positions come from the resource manager; the "don't save" option
		/// starts checked until UpdateControl sets the real state.
		/// </summary>
		private void InitializeComponent() {
			components = new Container();
			var resources = new ComponentResourceManager(typeof(DataSourceSettingsControl));
			propertiesTabControl = new TabControl();
			loginTabPage = new TabPage();
			loginButton = new Button();
			dataAdapterSettingsTextBox = new MultilineTextbox();
			descriptionTextBox = new MultilineTextbox();
			editDataSourceButton = new Button();
			dataSourceLabel = new Label();
			descriptionLabel = new Label();
			credentialsTabPage = new TabPage();
			credentialsSettingsHeaderLabel = new Label();
			warnForCredentialsInFileLabel = new Label();
			saveCredentialsRadioButton = new RadioButton();
			credentialsProfileTextBox = new TextBox();
			useCredentialsProfileRadioButton = new RadioButton();
			dontSaveCredentialsRadioButton = new RadioButton();
			errorProvider = new ErrorProvider(components);
			errorProviderDummyLabel = new Label();
			propertiesTabControl.SuspendLayout();
			loginTabPage.SuspendLayout();
			credentialsTabPage.SuspendLayout();
			((ISupportInitialize)errorProvider).BeginInit();
			SuspendLayout();
			// 
			// propertiesTabControl
			// 
			propertiesTabControl.Controls.Add(loginTabPage);
			propertiesTabControl.Controls.Add(credentialsTabPage);
			resources.ApplyResources(propertiesTabControl, "propertiesTabControl");
			propertiesTabControl.Name = "propertiesTabControl";
			propertiesTabControl.SelectedIndex = 0;
			propertiesTabControl.SelectedIndexChanged += PropertiesTabControlSelectedIndexChanged;
			// 
			// loginTabPage
			// 
			loginTabPage.Controls.Add(loginButton);
			loginTabPage.Controls.Add(dataAdapterSettingsTextBox);
			loginTabPage.Controls.Add(descriptionTextBox);
			loginTabPage.Controls.Add(editDataSourceButton);
			loginTabPage.Controls.Add(dataSourceLabel);
			loginTabPage.Controls.Add(descriptionLabel);
			resources.ApplyResources(loginTabPage, "loginTabPage");
			loginTabPage.Name = "loginTabPage";
			loginTabPage.UseVisualStyleBackColor = true;
			// 
			// loginButton
			// 
			resources.ApplyResources(loginButton, "loginButton");
			loginButton.Name = "loginButton";
			loginButton.UseVisualStyleBackColor = true;
			loginButton.Click += LoginButtonClick;
			// 
			// dataAdapterSettingsTextBox
			// 
			dataAdapterSettingsTextBox.AcceptsReturn = true;
			resources.ApplyResources(dataAdapterSettingsTextBox, "dataAdapterSettingsTextBox");
			dataAdapterSettingsTextBox.Name = "dataAdapterSettingsTextBox";
			dataAdapterSettingsTextBox.ReadOnly = true;
			// 
			// descriptionTextBox
			// 
			descriptionTextBox.AcceptsReturn = true;
			resources.ApplyResources(descriptionTextBox, "descriptionTextBox");
			descriptionTextBox.Name = "descriptionTextBox";
			descriptionTextBox.TextChanged += DescriptionTextBoxChanged;
			// 
			// editDataSourceButton
			// 
			resources.ApplyResources(editDataSourceButton, "editDataSourceButton");
			editDataSourceButton.Name = "editDataSourceButton";
			editDataSourceButton.UseVisualStyleBackColor = true;
			editDataSourceButton.Click += EditDataSourceButtonClick;
			// 
			// dataSourceLabel
			// 
			resources.ApplyResources(dataSourceLabel, "dataSourceLabel");
			dataSourceLabel.Name = "dataSourceLabel";
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(descriptionLabel, "descriptionLabel");
			descriptionLabel.Name = "descriptionLabel";
			// 
			// credentialsTabPage
			// 
			credentialsTabPage.Controls.Add(credentialsSettingsHeaderLabel);
			credentialsTabPage.Controls.Add(warnForCredentialsInFileLabel);
			credentialsTabPage.Controls.Add(saveCredentialsRadioButton);
			credentialsTabPage.Controls.Add(credentialsProfileTextBox);
			credentialsTabPage.Controls.Add(useCredentialsProfileRadioButton);
			credentialsTabPage.Controls.Add(dontSaveCredentialsRadioButton);
			resources.ApplyResources(credentialsTabPage, "credentialsTabPage");
			credentialsTabPage.Name = "credentialsTabPage";
			credentialsTabPage.UseVisualStyleBackColor = true;
			// 
			// credentialsSettingsHeaderLabel
			// 
			resources.ApplyResources(credentialsSettingsHeaderLabel, "credentialsSettingsHeaderLabel");
			credentialsSettingsHeaderLabel.Name = "credentialsSettingsHeaderLabel";
			// 
			// warnForCredentialsInFileLabel
			// 
			resources.ApplyResources(warnForCredentialsInFileLabel, "warnForCredentialsInFileLabel");
			warnForCredentialsInFileLabel.Name = "warnForCredentialsInFileLabel";
			// 
			// saveCredentialsRadioButton
			// 
			resources.ApplyResources(saveCredentialsRadioButton, "saveCredentialsRadioButton");
			saveCredentialsRadioButton.Name = "saveCredentialsRadioButton";
			saveCredentialsRadioButton.UseVisualStyleBackColor = true;
			saveCredentialsRadioButton.CheckedChanged += CredentialsPersistenceChanged;
			// 
			// credentialsProfileTextBox
			// 
			resources.ApplyResources(credentialsProfileTextBox, "credentialsProfileTextBox");
			credentialsProfileTextBox.Name = "credentialsProfileTextBox";
			credentialsProfileTextBox.TextChanged += CredentialsProfileTextBoxTextChanged;
			// 
			// useCredentialsProfileRadioButton
			// 
			resources.ApplyResources(useCredentialsProfileRadioButton, "useCredentialsProfileRadioButton");
			useCredentialsProfileRadioButton.Name = "useCredentialsProfileRadioButton";
			useCredentialsProfileRadioButton.UseVisualStyleBackColor = true;
			useCredentialsProfileRadioButton.CheckedChanged += CredentialsPersistenceChanged;
			// 
			// dontSaveCredentialsRadioButton
			// 
			resources.ApplyResources(dontSaveCredentialsRadioButton, "dontSaveCredentialsRadioButton");
			dontSaveCredentialsRadioButton.Checked = true;
			dontSaveCredentialsRadioButton.Name = "dontSaveCredentialsRadioButton";
			dontSaveCredentialsRadioButton.TabStop = true;
			dontSaveCredentialsRadioButton.UseVisualStyleBackColor = true;
			dontSaveCredentialsRadioButton.CheckedChanged += CredentialsPersistenceChanged;
			// 
			// errorProvider
			// 
			errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			errorProvider.ContainerControl = this;
			// 
			// errorProviderDummyLabel
			// 
			resources.ApplyResources(errorProviderDummyLabel, "errorProviderDummyLabel");
			errorProviderDummyLabel.Name = "errorProviderDummyLabel";
			// 
			// DataSourceSettingsControl
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(errorProviderDummyLabel);
			Controls.Add(propertiesTabControl);
			Name = "DataSourceSettingsControl";
			propertiesTabControl.ResumeLayout(false);
			loginTabPage.ResumeLayout(false);
			loginTabPage.PerformLayout();
			credentialsTabPage.ResumeLayout(false);
			credentialsTabPage.PerformLayout();
			((ISupportInitialize)errorProvider).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
