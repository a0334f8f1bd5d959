/*
 * Shows a modal dialog that collects HANA connection settings, test-opens a connection with them
 * and, on success, writes them back to the adapter view model. The constructor fills the controls
 * from the model's builder and credential settings, while each server-name change pulls remembered
 * per-server choices from the MRU preference. Every edit funnels into EnableOrDisableControls,
 * which gates the Connect button on the entered values and on validity flags kept by the timeout
 * and connection-properties handlers. Connect builds a connection string from the controls and
 * opens it through the asynchronous task manager. Only after that succeeds does it copy the
 * controls into the model, record the server in the MRU list and close with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Adapters.Hana;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.Hana
{
	/// <summary>
	/// Dialog for connecting to a Hana database.
	/// </summary>
	internal class HanaConnectionDialog : Form
	{
		#region Fields

		/// <summary>
		/// Supplies the initial values and receives the saved settings; its Builder and
		/// CredentialSettings are read in ApplyModelToUi and written only in SaveUiToModel after a
		/// successful connection.
		/// </summary>
		private readonly HanaAdapterViewModel model;
		/// <summary>
		/// Passed to BuildConnectionString together with the credentials when the connection string
		/// is generated.
		/// </summary>
		private readonly IClientInformationService productInformation;
		/// <summary>
		/// Remembered servers and per-server settings: it fills the server list and, on each
		/// server-name change, restores the last authentication mode, data type, checkboxes and
		/// language for that server.
		/// </summary>
		private readonly MruHana mruPreference;
		/// <summary>
		/// True while the constructors populate controls; EnableOrDisableControls returns at once
		/// while it is set, so change events raised during setup never read model, which may still
		/// be null.
		/// </summary>
		private readonly bool initializing;
		/// <summary>
		/// Fixed at construction from the model's connection data type; when true,
		/// EnableOrDisableControls treats the dialog as permanently busy, so inputs and Connect
		/// stay disabled.
		/// </summary>
		private readonly bool legacyV40;
		/// <summary>
		/// Last validation results from the timeout and connection-properties handlers; all three
		/// must be true for Connect to be enabled, and they start true because empty timeouts are
		/// valid.
		/// </summary>
		private bool validConnectionTimeout = true;
		private bool validCommandTimeout = true;
		private bool validConnectionProperties = true;

		private IContainer components;
		private Label serverNameLabel;
		private ComboBox serverNameComboBox;
		private Button cancelButton;
		private TextBox passwordTextBox;
		private Label usernameLabel;
		private Label passwordLabel;
		private Button connectButton;
		private Button helpButton;
		private TextBox usernameTextBox;
		private DxpHelpProvider helpProvider;
		private AsynchronousTaskManager asyncTaskManager;
		private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private ComboBox mechanismComboBox;
		private Label authenticationLabel;
		private CheckBox usingSSLChk;
		private CheckBox includeSystemChk;
		private CheckBox useDisplayNameChk;
		private Label languageLabel;
		private ComboBox languageComboBox;
		private Label connectToLabel;
		private RadioButton relationalRadioButton;
		private RadioButton informationViewsRadioButton;
		private TabControl tabControl;
		private TabPage generalTabPage;
		private TabPage advancedTabPage;
		private TextBox connectTimeoutTextBox;
		private Label connectTimeoutLabel;
		private ErrorProvider errorProvider;
		private Label additionalPropertiesLabel;
		private ConnectionPropertiesControl connectionPropertiesControl;
		private Label commandTimeoutLabel;
		private TextBox commandTimeoutTextBox;

		#endregion

		#region Constructors, etc

		public HanaConnectionDialog(HanaAdapterViewModel model)
			: this()
		{
			// The chained private constructor has already run its own initializing pass; the flag
			// is raised again so the cascade of change events from ApplyModelToUi does not
			// evaluate control states half-way through.
			this.initializing = true;
			try
			{
				this.model = model;

				this.productInformation = this.model.ExecutionContext.GetService<IClientInformationService>();
				PreferenceManager preferenceManager = this.model.ExecutionContext.GetService<PreferenceManager>();
				this.mruPreference = preferenceManager.GetPreference<MruHana>();
				// Must be set before EnableOrDisableControls runs below, since it forces the
				// disabled state.
				this.legacyV40 = this.model.Builder.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.Legacy0);
				this.ApplyModelToUi();
			}
			finally
			{
				this.initializing = false;
			}

			// First real evaluation of control states, once every control reflects the model.
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Builds the controls, then fills the fixed choices: index 0 of mechanismComboBox means
		/// username/password and index 1 means Kerberos, an order the rest of the class relies on.
		/// </summary>
		private HanaConnectionDialog()
		{
			this.InitializeComponent();
			this.initializing = true;
			try
			{
				this.asynchronousTaskStatusIndicator.BusyMessage = Properties.Resources.ConnectingEllipsis;
				this.mechanismComboBox.Items.Add(Properties.Resources.UsernamePasswordAuthentication);
				this.mechanismComboBox.Items.Add(Properties.Resources.KerberosAuthentication);
				// Raises OnMechanismComboBoxChanged, which reaches EnableOrDisableControls while
				// model is still null; the initializing flag turns that call into a no-op.
				this.mechanismComboBox.SelectedIndex = 0;
				// Binding to the sorted list with Key as value member makes SelectedValue return
				// the language code read in SaveUiToModel and BuildConnectionStringFromUi.
				this.languageComboBox.DataSource = new BindingSource(HanaConnectionDialog.Languages, null);
				this.languageComboBox.DisplayMember = "Value";
				this.languageComboBox.ValueMember = "Key";
				this.SetDefaultLanguage();

				// Negative padding equal to the existing padding plus the icon width pulls each
				// timeout box's error icon left, onto the right end of the box instead of beside
				// it.
				int errorIconWidth = this.errorProvider.Icon.Width;

				int containerWidth = this.errorProvider.GetIconPadding(this.connectTimeoutTextBox);
				this.errorProvider.SetIconPadding(this.connectTimeoutTextBox, -(containerWidth + errorIconWidth));

				containerWidth = this.errorProvider.GetIconPadding(this.commandTimeoutTextBox);
				this.errorProvider.SetIconPadding(this.commandTimeoutTextBox, -(containerWidth + errorIconWidth));

				// Replaces the designer value with the adapter's defined connection property
				// names.
				this.connectionPropertiesControl.ForbiddenProperties = HanaAdapter.DefinedConnectionProperties;
			}
			finally
			{
				this.initializing = false;
			}
		}

		/// <summary>
		/// Builds a fresh copy of the adapter's language pairs sorted by display name, ignoring
		/// case in the current culture; the combo box and the index lookups rely on every call
		/// giving the same order. For example, entries shown as 'german' and 'English' come out
		/// with English first.
		/// </summary>
		private static List<KeyValuePair<string, string>> Languages
		{
			get
			{
				List<KeyValuePair<string, string>> languages = new List<KeyValuePair<string, string>>(HanaAdapter.Languages);
				languages.Sort((first, second) => string.Compare(first.Value, second.Value, StringComparison.CurrentCultureIgnoreCase));
				return languages;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.components?.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Runs on every text change of the server box, including typing and the assignments in
		/// ApplyModelToUi. Credentials are cleared and the language reset before the remembered
		/// settings for the typed server are applied; any setting the MRU list holds no value for
		/// keeps its current state.
		/// </summary>
		private void OnServerNameComboBoxChanged(object sender, EventArgs e)
		{
			this.ClearTextBoxValue();
			this.SetDefaultLanguage();

			HanaAuthenticationType lastAuthenticationTypeOnSelectedServer =
				this.mruPreference.GetAuthenticationModeOnServer(this.serverNameComboBox.Text);
			
			// A null mode leaves the mechanism as it is; setting the index raises
			// OnMechanismComboBoxChanged, which clears the credentials again.
			if (lastAuthenticationTypeOnSelectedServer is not null)
			{
				if (lastAuthenticationTypeOnSelectedServer.Equals(HanaAuthenticationType.UserNamePasswordAuthentication))
				{
					this.mechanismComboBox.SelectedIndex = 0;
				}
				else if (lastAuthenticationTypeOnSelectedServer.Equals(HanaAuthenticationType.KerberosAuthentication))
				{
					this.mechanismComboBox.SelectedIndex = 1;
				}
			}
			HanaTypeOfConnectionData lastTypeOfConnectionDataOnSelectedServer =
				this.mruPreference.GetTypeOfConnectionData(this.serverNameComboBox.Text);

			// A missing or relational entry selects relational data, and only a remembered
			// InformationViews entry selects information views; with no entry at all, both lines
			// leave relational checked.
			this.relationalRadioButton.Checked = !(lastTypeOfConnectionDataOnSelectedServer?.Equals(HanaTypeOfConnectionData.InformationViews) == true);
			// The information-views button is set explicitly, since unchecking its partner does
			// not check it.
			this.informationViewsRadioButton.Checked = lastTypeOfConnectionDataOnSelectedServer is not null && !this.relationalRadioButton.Checked;

			bool? useSslOnSelectedServer = this.mruPreference.GetUseSsl(this.serverNameComboBox.Text);
			if (useSslOnSelectedServer != null)
			{
				this.usingSSLChk.Checked = useSslOnSelectedServer.Value;
			}

			bool? includeSysOnSelectedServer = this.mruPreference.GetIncludeSystemSchemas(this.serverNameComboBox.Text);
			if (includeSysOnSelectedServer != null)
			{
				this.includeSystemChk.Checked = includeSysOnSelectedServer.Value;
			}

			bool? useDisplayNameOnSelectedServer = this.mruPreference.GetUseDisplayName(this.serverNameComboBox.Text);
			if (useDisplayNameOnSelectedServer != null)
			{
				this.useDisplayNameChk.Checked = useDisplayNameOnSelectedServer.Value;
			}
			
			// A null or empty stored language keeps the default language chosen above.
			string lastLanguageOnSelectedServer = this.mruPreference.GetLanguage(this.serverNameComboBox.Text);
			if (!string.IsNullOrEmpty(lastLanguageOnSelectedServer))
			{
				this.languageComboBox.SelectedValue = lastLanguageOnSelectedServer;
			}

			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Only this button is wired; both buttons sit on the general tab, so selecting information
		/// views also unchecks this one and raises the event.
		/// </summary>
		private void RelationalRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			// Makes sure the states of the UI controls are maintained.
			this.EnableOrDisableControls();
		}

		private void UsernameTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		private void PasswordTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		private void ConnectDatabase()
		{
			// Both timeouts are validated first; an invalid value shows the advanced tab, where
			// the error icon is, and keeps the dialog open. The second check is skipped when the
			// first fails.
			if (this.GetTimeoutInSeconds(this.connectTimeoutTextBox, out int? connectionTimeout) == false ||
				this.GetTimeoutInSeconds(this.commandTimeoutTextBox, out int? commandTimeout) == false)
			{
				this.tabControl.SelectedTab = this.advancedTabPage;
				this.DialogResult = DialogResult.None;
				return;
			}

			// Built from the controls before the task starts, so the task body uses only the
			// captured string and connection timeout; the command timeout plays no part in the
			// test open.
			string connectionString = this.BuildConnectionStringFromUi();
			if (!this.asyncTaskManager.Start(
						() =>
						{
							// An error result is turned into an exception so it reaches the
							// failure callback with its details.
							DataAdapterMethodError error = HanaAdapterConnection.TryOpenConnection(connectionString, connectionTimeout);
							if (error != null)
							{
								throw new DataAdapterMethodException(error);
							}
						},

						() =>
						{
							this.EnableOrDisableControls();
							// SaveUiToModel must come before AddUsed, which reads the values back
							// from the model builder.
							this.SaveUiToModel();
							this.mruPreference.AddUsed(
								this.model.Builder.DataSource,
								this.model.Builder.AuthenticationMode.TypeName,
								this.model.Builder.TypeOfConnectionData.TypeName,
								this.model.Builder.IsEncrypted,
								this.model.Builder.IsIncludeSystem,
								this.model.Builder.UseDisplayName,
								this.model.Builder.LanguageCode);
							this.mruPreference.Save();
							// Setting OK closes the modal dialog; the model is changed only on
							// this path, so a failed or cancelled attempt leaves it untouched.
							this.DialogResult = DialogResult.OK;
						},

						exception =>
						{
							// Adapter errors supply a short message plus details, other exceptions
							// supply their message and full text, and a null exception clears the
							// indicator; DialogResult None then keeps the dialog open for another
							// try.
							if (exception is DataAdapterMethodException dataAdapterMethodException)
							{
								this.asynchronousTaskStatusIndicator.DisplayErrorMessage =
									dataAdapterMethodException.Error.GetShortDisplayMessage();
								this.asynchronousTaskStatusIndicator.ErrorDetails =
									dataAdapterMethodException.Error.GetErrorDetails();
							}
							else if (exception != null)
							{
								this.asynchronousTaskStatusIndicator.DisplayErrorMessage = exception.Message;
								this.asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
							}
							else
							{
								this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
								this.asynchronousTaskStatusIndicator.ErrorDetails = null;
							}

							this.EnableOrDisableControls();
							this.DialogResult = DialogResult.None;
						}))
			{
				this.EnableOrDisableControls();
			}
		}

		/// <summary>
		/// Called whenever the server or mechanism changes, so credentials typed for one server or
		/// mechanism are not carried over to another.
		/// </summary>
		private void ClearTextBoxValue()
		{
			this.usernameTextBox.Text = string.Empty;
			this.passwordTextBox.Text = string.Empty;
		}

		private void SetDefaultLanguage()
		{
			// The index in the sorted Languages list equals the combo-box index because the box is
			// bound to the same ordering; if no pair has key en, FindIndex yields -1, which clears
			// the selection.
			this.languageComboBox.SelectedIndex = Languages.FindIndex(x => x.Key == "en");
		}
		#endregion

		#region Event handling

		private void OnMechanismComboBoxChanged(object sender, EventArgs e)
		{
			this.ClearTextBoxValue();
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Re-validates on every keystroke so the flag and the error icon track the current text.
		/// </summary>
		private void OnConnectTimeoutTextBoxTextChanged(object sender, EventArgs e)
		{
			this.validConnectionTimeout = this.GetTimeoutInSeconds(this.connectTimeoutTextBox, out int? _);
			this.EnableOrDisableControls();
		}

		private void OnCommandTimeoutTextBoxTextChanged(object sender, EventArgs e)
		{
			this.validCommandTimeout = this.GetTimeoutInSeconds(this.commandTimeoutTextBox, out int? _);
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// The properties control reports its own validity, and the result is kept for
		/// EnableOrDisableControls.
		/// </summary>
		private void OnConnectionPropertiesControlInputValidation(ConnectionPropertiesControl sender, bool isValid)
		{
			this.validConnectionProperties = isValid;
			this.EnableOrDisableControls();
		}

		private void OnConnect(object sender, EventArgs e)
		{
			this.ConnectDatabase();
		}

		/// <summary>
		/// cancelButton carries DialogResult.Cancel, which WinForms applies before raising Click;
		/// while a connection attempt runs, resetting it to None keeps the dialog open and cancels
		/// the task instead.
		/// </summary>
		private void OnCancel(object sender, EventArgs e)
		{
			if (this.asyncTaskManager.IsRunning)
			{
				this.DialogResult = DialogResult.None;
				this.asyncTaskManager.Cancel();
			}
		}

		private void OnHelp(object sender, EventArgs e)
		{
			// Opens help using the namespace, navigator and keyword the help provider holds for
			// this form.
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this),
				this.helpProvider.GetHelpKeyword(this));
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Transfer properties from the adapter to the form.
		/// </summary>
		private void ApplyModelToUi()
		{
			// The Text assignment below raises OnServerNameComboBoxChanged, which loads that
			// server's remembered settings; the model values set later in this method override
			// them, so the model wins over the MRU list.
			this.serverNameComboBox.Items.AddRange(this.mruPreference.MostRecentServers.ToArray());
			this.serverNameComboBox.Text = this.model.Builder.DataSource;
			int? defaultConnectionTimeout = HanaAdapter.DefaultConnectionTimeout;
			// An empty data source means a new connection: the first MRU server, if any, is
			// selected instead, and only the default timeout is filled in.
			if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
			{
				this.serverNameComboBox.Text = this.model.Builder.DataSource;

				if (this.model.Builder.AuthenticationMode.Equals(HanaAuthenticationType.UserNamePasswordAuthentication))
				{
					this.mechanismComboBox.SelectedIndex = 0;
					this.usernameTextBox.Text = this.model.CredentialSettings.UserId ?? string.Empty;
					this.passwordTextBox.Text = this.model.CredentialSettings.Password ?? string.Empty;
				}
				else if (this.model.Builder.AuthenticationMode.Equals(HanaAuthenticationType.KerberosAuthentication))
				{
					this.mechanismComboBox.SelectedIndex = 1;
					this.usernameTextBox.Text = string.Empty;
					this.passwordTextBox.Text = string.Empty;
				}

				// Legacy data freezes the server, data type, authentication and option controls,
				// and both radio buttons are unchecked with AutoCheck off, so clicks cannot select
				// either.
				if (this.model.Builder.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.Legacy0))
				{
					this.serverNameComboBox.Enabled = false;
					this.relationalRadioButton.AutoCheck = this.informationViewsRadioButton.AutoCheck = false;
					this.relationalRadioButton.Enabled = this.informationViewsRadioButton.Enabled = false;
					this.relationalRadioButton.Checked = this.informationViewsRadioButton.Checked = false;
					this.useDisplayNameChk.Enabled = this.languageComboBox.Enabled = false;
					this.usingSSLChk.Enabled = this.includeSystemChk.Enabled = false;
					this.mechanismComboBox.Enabled = this.usernameTextBox.Enabled = this.passwordTextBox.Enabled = false;
					this.connectButton.Enabled = false;
				}
				else
				{
					this.relationalRadioButton.Checked =
						!this.model.Builder.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.InformationViews);
					this.informationViewsRadioButton.Checked =
						this.model.Builder.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.InformationViews);
				}

				this.usingSSLChk.Checked = this.model.Builder.IsEncrypted;

				this.includeSystemChk.Checked = this.model.Builder.IsIncludeSystem;

				this.useDisplayNameChk.Checked = this.model.Builder.UseDisplayName;

				if (!string.IsNullOrEmpty(this.model.Builder.LanguageCode))
				{
					// Items holds bound pairs rather than codes, so the lookup by key in the
					// sorted Languages list supplies the index; an unknown code gives -1 and
					// keeps the current selection.
					int selectedIndex = this.languageComboBox.Items.IndexOf(this.model.Builder.LanguageCode);
					if (selectedIndex < 0 && HanaConnectionDialog.Languages.Exists(x => x.Key == this.model.Builder.LanguageCode))
					{
						selectedIndex = HanaConnectionDialog.Languages.FindIndex(x => x.Key == this.model.Builder.LanguageCode);
					}

					if (selectedIndex >= 0)
					{
						this.languageComboBox.SelectedIndex = selectedIndex;
					}
				}

				// Ignore if string is empty, that means use default.
				this.connectTimeoutTextBox.Text = this.model.Builder.ConnectionTimeout?.ToString(CultureInfo.InvariantCulture) ?? (defaultConnectionTimeout < 0 ? string.Empty : defaultConnectionTimeout?.ToString(CultureInfo.InvariantCulture));

				// A null command timeout becomes empty text, which GetTimeoutInSeconds later reads
				// as null.
				this.commandTimeoutTextBox.Text = this.model.Builder.CommandTimeout.ToString();

				this.connectionPropertiesControl.ConnectionProperties = this.model.Builder.AdditionalConnectionProperties;
			}
			else
			{
				if (this.serverNameComboBox.Items.Count > 0)
				{
					// Raises OnServerNameComboBoxChanged, loading that server's remembered
					// settings.
					this.serverNameComboBox.SelectedIndex = 0;
				}

				// Ignore if string is empty, that means use default.
				if (defaultConnectionTimeout >= 0)
				{
					this.connectTimeoutTextBox.Text = defaultConnectionTimeout?.ToString(CultureInfo.InvariantCulture);
				}
			}
		}

		/// <summary>
		/// Transfer properties from the form to the adapter.
		/// </summary>
		private void SaveUiToModel()
		{
			this.model.Builder.DataSource = this.serverNameComboBox.Text;
			this.model.Builder.IsIncludeSystem = this.includeSystemChk.Checked;
			this.model.Builder.IsEncrypted = this.usingSSLChk.Checked;
			this.model.Builder.UseDisplayName = this.useDisplayNameChk.Checked;
			this.model.Builder.AllowBimcPropertiesUsage = HanaAdapter.AllowBimcPropertiesSetting;

			// Legacy connections keep their stored data type and language; otherwise relational
			// data clears the language code and information views store the selected code.
			if (!HanaTypeOfConnectionData.Legacy0.Equals(this.model.Builder.TypeOfConnectionData))
			{
				if (this.relationalRadioButton.Checked)
				{
					this.model.Builder.TypeOfConnectionData = HanaTypeOfConnectionData.RelationalData;
					this.model.Builder.LanguageCode = string.Empty;
				}
				else
				{
					this.model.Builder.TypeOfConnectionData = HanaTypeOfConnectionData.InformationViews;
					this.model.Builder.LanguageCode = this.languageComboBox.SelectedValue.ToString();
				}
			}

			// Kerberos turns off database credentials but leaves any stored user id and password
			// in place; an index other than 0 or 1 changes nothing here.
			switch (this.mechanismComboBox.SelectedIndex)
			{
				case 0:
					this.model.CredentialSettings.UseDatabaseCredentials = true;
					this.model.CredentialSettings.UserId = this.usernameTextBox.Text;
					this.model.CredentialSettings.Password = this.passwordTextBox.Text;
					this.model.Builder.AuthenticationMode = HanaAuthenticationType.UserNamePasswordAuthentication;
					break;
				case 1:
					this.model.CredentialSettings.UseDatabaseCredentials = false;
					this.model.Builder.AuthenticationMode = HanaAuthenticationType.KerberosAuthentication;
					break;
			}

			// Blank text yields null, so the model stores no timeout in that case.
			this.GetTimeoutInSeconds(this.connectTimeoutTextBox, out int? connectTimeout);
			this.model.Builder.ConnectionTimeout = connectTimeout;

			this.GetTimeoutInSeconds(this.commandTimeoutTextBox, out int? commandTimeout);
			this.model.Builder.CommandTimeout = commandTimeout;

			this.model.Builder.AdditionalConnectionProperties = this.connectionPropertiesControl.ConnectionProperties;
		}

		/// <summary>
		/// Build connection string from the form.
		/// </summary>
		private string BuildConnectionStringFromUi()
		{
			// Only index 1 means Kerberos with no credentials; any other index, including -1,
			// sends the typed username and password.
			int selectedMechanism = this.mechanismComboBox.SelectedIndex;
			AdapterCredentialsValue credentials = selectedMechanism == 1
				? null
				: new AdapterCredentialsValue(this.usernameTextBox.Text, this.passwordTextBox.Text);
			HanaAuthenticationType mechanism = selectedMechanism == 1
				? HanaAuthenticationType.KerberosAuthentication
				: HanaAuthenticationType.UserNamePasswordAuthentication;

			HanaTypeOfConnectionData typeOfConnection;
			string languageCode;
			// As in SaveUiToModel, relational data sends an empty language code and information
			// views send the selected code; unlike there, no legacy check is made.
			if (this.relationalRadioButton.Checked)
			{
				typeOfConnection = HanaTypeOfConnectionData.RelationalData;
				languageCode = string.Empty;
			}
			else
			{
				typeOfConnection = HanaTypeOfConnectionData.InformationViews;
				languageCode = this.languageComboBox.SelectedValue.ToString();
			}

			this.GetTimeoutInSeconds(this.connectTimeoutTextBox, out int? connectTimeout);
			this.GetTimeoutInSeconds(this.commandTimeoutTextBox, out int? commandTimeout);

			var connectionSettings = new HanaOdbcConnectionSettings(
				this.serverNameComboBox.Text, mechanism, typeOfConnection,
				this.usingSSLChk.Checked, this.useDisplayNameChk.Checked,
				languageCode, this.includeSystemChk.Checked,
				connectTimeout,commandTimeout, this.connectionPropertiesControl.ConnectionProperties, false);

			return connectionSettings.BuildConnectionString(credentials, this.productInformation);
		}

		/// <summary>
		/// Recomputes which controls are usable from the current state; every change handler calls
		/// it, and it also reapplies connectButton as the form's accept button.
		/// </summary>
		private void EnableOrDisableControls()
		{
			if (this.initializing)
			{
				return;
			}

			// Legacy data is folded into the busy flag so it disables the same controls a running
			// connection attempt does.
			bool isAsyncTaskRunning = this.asyncTaskManager.IsRunning || this.legacyV40;
			bool noAuthentications = this.mechanismComboBox.SelectedIndex == 1;

			this.serverNameComboBox.Enabled = !isAsyncTaskRunning;
			this.includeSystemChk.Enabled = !isAsyncTaskRunning;
			this.usingSSLChk.Enabled = !isAsyncTaskRunning;
			this.mechanismComboBox.Enabled = !isAsyncTaskRunning;
			this.languageComboBox.Enabled = !isAsyncTaskRunning && !this.model.Builder.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.Legacy0);
			this.useDisplayNameChk.Enabled = !isAsyncTaskRunning && !this.model.Builder.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.Legacy0);

			this.passwordTextBox.Enabled = this.usernameTextBox.Enabled = !isAsyncTaskRunning && !noAuthentications;

			// Connect needs a server name, valid timeouts and properties, and either Kerberos or
			// both a username and a password. For example, user 'a' with an empty password under
			// index 0 keeps it disabled, while index 1 ignores both boxes.
			this.connectButton.Enabled = !isAsyncTaskRunning &&
										!string.IsNullOrEmpty(this.serverNameComboBox.Text) &&
										((!string.IsNullOrEmpty(this.usernameTextBox.Text) &&
										!string.IsNullOrEmpty(this.passwordTextBox.Text) &&
										!noAuthentications) || noAuthentications) &&
										this.validConnectionTimeout &&
										this.validCommandTimeout &&
										this.validConnectionProperties;

			this.helpButton.Enabled = !isAsyncTaskRunning;
			this.AcceptButton = this.connectButton;
		}

		/// <summary>
		/// Returns whether the text is acceptable and sets or clears the error icon as a side
		/// effect, so every call also refreshes what the user sees. Blank text is valid and yields
		/// null; otherwise the text must parse in the current culture to a whole number from 1 to
		/// 604800. Surrounding spaces are allowed, so ' 30 ' gives 30, while '0' and '604801' are
		/// rejected.
		/// </summary>
		private bool GetTimeoutInSeconds(TextBox timeoutTextBox, out int? timeout)
		{
			// Empty string, use the default timeout.
			if (string.IsNullOrWhiteSpace(timeoutTextBox.Text))
			{
				this.errorProvider.SetError(timeoutTextBox, string.Empty);
				timeout = null;
				return true;
			}

			// Error.
			if (int.TryParse(timeoutTextBox.Text, out int tempTimeout) == false ||
				tempTimeout <= 0 ||
				tempTimeout > 604800) // Cannot be larger than the number of seconds in a week.
			{
				this.errorProvider.SetError(timeoutTextBox, Properties.Resources.InvalidTimeout);
				timeout = null;
				return false;
			}

			this.errorProvider.SetError(timeoutTextBox, string.Empty);
			timeout = tempTimeout;
			return true;
		}

		#endregion

		#region Designer

		/// <summary>
		/// Creates the controls, applies layout and text from the form's resources and wires the
		/// handlers; the constructors later overwrite some values set here, such as the busy
		/// message and forbidden properties. The checkboxes, the language box and the
		/// information-views button get no handlers and are read only when saving or connecting.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(HanaConnectionDialog));
			this.serverNameLabel = new Label();
			this.serverNameComboBox = new ComboBox();
			this.cancelButton = new Button();
			this.passwordTextBox = new TextBox();
			this.usernameLabel = new Label();
			this.passwordLabel = new Label();
			this.connectButton = new Button();
			this.helpButton = new Button();
			this.usernameTextBox = new TextBox();
			this.helpProvider = new DxpHelpProvider();
			this.mechanismComboBox = new ComboBox();
			this.authenticationLabel = new Label();
			this.usingSSLChk = new CheckBox();
			this.includeSystemChk = new CheckBox();
			this.useDisplayNameChk = new CheckBox();
			this.languageLabel = new Label();
			this.languageComboBox = new ComboBox();
			this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(this.components);
			this.asyncTaskManager = new AsynchronousTaskManager(this.components);
			this.connectToLabel = new Label();
			this.relationalRadioButton = new RadioButton();
			this.informationViewsRadioButton = new RadioButton();
			this.tabControl = new TabControl();
			this.generalTabPage = new TabPage();
			this.advancedTabPage = new TabPage();
			this.commandTimeoutLabel = new Label();
			this.commandTimeoutTextBox = new TextBox();
			this.connectionPropertiesControl = new ConnectionPropertiesControl();
			this.additionalPropertiesLabel = new Label();
			this.connectTimeoutTextBox = new TextBox();
			this.connectTimeoutLabel = new Label();
			this.errorProvider = new ErrorProvider(this.components);
			this.tabControl.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			this.advancedTabPage.SuspendLayout();
			((ISupportInitialize)this.errorProvider).BeginInit();
			this.SuspendLayout();

			// serverNameLabel
			resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
			this.serverNameLabel.Name = "serverNameLabel";
			this.helpProvider.SetShowHelp(this.serverNameLabel, (bool)resources.GetObject("serverNameLabel.ShowHelp"));

			// serverNameComboBox
			resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
			this.serverNameComboBox.FormattingEnabled = true;
			this.serverNameComboBox.Name = "serverNameComboBox";
			this.helpProvider.SetShowHelp(this.serverNameComboBox, (bool)resources.GetObject("serverNameComboBox.ShowHelp"));
			this.serverNameComboBox.TextChanged += new EventHandler(this.OnServerNameComboBoxChanged);

			// cancelButton
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new EventHandler(this.OnCancel);

			// passwordTextBox
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.helpProvider.SetShowHelp(this.passwordTextBox, (bool)resources.GetObject("passwordTextBox.ShowHelp"));
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += new EventHandler(this.PasswordTextBoxTextChanged);

			// usernameLabel
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			this.helpProvider.SetShowHelp(this.usernameLabel, (bool)resources.GetObject("usernameLabel.ShowHelp"));

			// passwordLabel
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			this.helpProvider.SetShowHelp(this.passwordLabel, (bool)resources.GetObject("passwordLabel.ShowHelp"));

			// connectButton
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.helpProvider.SetShowHelp(this.connectButton, (bool)resources.GetObject("connectButton.ShowHelp"));
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new EventHandler(this.OnConnect);

			// helpButton
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.OnHelp);

			// usernameTextBox
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.helpProvider.SetShowHelp(this.usernameTextBox, (bool)resources.GetObject("usernameTextBox.ShowHelp"));
			this.usernameTextBox.TextChanged += new EventHandler(this.UsernameTextBoxTextChanged);

			// helpProvider
			resources.ApplyResources(this.helpProvider, "helpProvider");

			// mechanismComboBox
			resources.ApplyResources(this.mechanismComboBox, "mechanismComboBox");
			this.mechanismComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.mechanismComboBox.FormattingEnabled = true;
			this.mechanismComboBox.Name = "mechanismComboBox";
			this.helpProvider.SetShowHelp(this.mechanismComboBox, (bool)resources.GetObject("mechanismComboBox.ShowHelp"));
			this.mechanismComboBox.SelectedIndexChanged += new EventHandler(this.OnMechanismComboBoxChanged);

			// authenticationLabel
			resources.ApplyResources(this.authenticationLabel, "authenticationLabel");
			this.authenticationLabel.Name = "authenticationLabel";
			this.helpProvider.SetShowHelp(this.authenticationLabel, (bool)resources.GetObject("authenticationLabel.ShowHelp"));

			// usingSSLChk
			resources.ApplyResources(this.usingSSLChk, "usingSSLChk");
			this.usingSSLChk.Name = "usingSSLChk";
			this.helpProvider.SetShowHelp(this.usingSSLChk, (bool)resources.GetObject("usingSSLChk.ShowHelp"));
			this.usingSSLChk.UseVisualStyleBackColor = true;

			// includeSystemChk
			resources.ApplyResources(this.includeSystemChk, "includeSystemChk");
			this.includeSystemChk.Name = "includeSystemChk";
			this.helpProvider.SetShowHelp(this.includeSystemChk, (bool)resources.GetObject("includeSystemChk.ShowHelp"));
			this.includeSystemChk.UseVisualStyleBackColor = true;

			// useDisplayNameChk
			resources.ApplyResources(this.useDisplayNameChk, "useDisplayNameChk");
			this.useDisplayNameChk.Name = "useDisplayNameChk";
			this.helpProvider.SetShowHelp(this.useDisplayNameChk, (bool)resources.GetObject("useDisplayNameChk.ShowHelp"));
			this.useDisplayNameChk.UseVisualStyleBackColor = true;

			// languageLabel
			resources.ApplyResources(this.languageLabel, "languageLabel");
			this.languageLabel.Name = "languageLabel";
			this.helpProvider.SetShowHelp(this.languageLabel, (bool)resources.GetObject("languageLabel.ShowHelp"));

			// languageComboBox
			resources.ApplyResources(this.languageComboBox, "languageComboBox");
			this.languageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.languageComboBox.FormattingEnabled = true;
			this.languageComboBox.Name = "languageComboBox";
			this.helpProvider.SetShowHelp(this.languageComboBox, (bool)resources.GetObject("languageComboBox.ShowHelp"));

			// asynchronousTaskStatusIndicator
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
			this.asynchronousTaskStatusIndicator.BusyMessage = "Connecting...";
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			this.helpProvider.SetShowHelp(this.asynchronousTaskStatusIndicator, (bool)resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp"));

			// asyncTaskManager
			this.asyncTaskManager.StandaloneMode = false;

			// connectToLabel
			resources.ApplyResources(this.connectToLabel, "connectToLabel");
			this.connectToLabel.Name = "connectToLabel";
			this.helpProvider.SetShowHelp(this.connectToLabel, (bool)resources.GetObject("connectToLabel.ShowHelp"));

			// relationalRadioButton
			resources.ApplyResources(this.relationalRadioButton, "relationalRadioButton");
			this.relationalRadioButton.Checked = true;
			this.relationalRadioButton.Name = "relationalRadioButton";
			this.helpProvider.SetShowHelp(this.relationalRadioButton, (bool)resources.GetObject("relationalRadioButton.ShowHelp"));
			this.relationalRadioButton.TabStop = true;
			this.relationalRadioButton.UseVisualStyleBackColor = true;
			this.relationalRadioButton.CheckedChanged += new EventHandler(this.RelationalRadioButtonCheckedChanged);

			// informationViewsRadioButton
			resources.ApplyResources(this.informationViewsRadioButton, "informationViewsRadioButton");
			this.informationViewsRadioButton.Name = "informationViewsRadioButton";
			this.helpProvider.SetShowHelp(this.informationViewsRadioButton, (bool)resources.GetObject("informationViewsRadioButton.ShowHelp"));
			this.informationViewsRadioButton.UseVisualStyleBackColor = true;

			// tabControl
			this.tabControl.Controls.Add(this.generalTabPage);
			this.tabControl.Controls.Add(this.advancedTabPage);
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.helpProvider.SetShowHelp(this.tabControl, (bool)resources.GetObject("tabControl.ShowHelp"));

			// generalTabPage
			this.generalTabPage.Controls.Add(this.languageLabel);
			this.generalTabPage.Controls.Add(this.informationViewsRadioButton);
			this.generalTabPage.Controls.Add(this.relationalRadioButton);
			this.generalTabPage.Controls.Add(this.connectToLabel);
			this.generalTabPage.Controls.Add(this.useDisplayNameChk);
			this.generalTabPage.Controls.Add(this.includeSystemChk);
			this.generalTabPage.Controls.Add(this.usingSSLChk);
			this.generalTabPage.Controls.Add(this.languageComboBox);
			this.generalTabPage.Controls.Add(this.mechanismComboBox);
			this.generalTabPage.Controls.Add(this.authenticationLabel);
			this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.generalTabPage.Controls.Add(this.usernameTextBox);
			this.generalTabPage.Controls.Add(this.passwordLabel);
			this.generalTabPage.Controls.Add(this.usernameLabel);
			this.generalTabPage.Controls.Add(this.passwordTextBox);
			this.generalTabPage.Controls.Add(this.serverNameComboBox);
			this.generalTabPage.Controls.Add(this.serverNameLabel);
			resources.ApplyResources(this.generalTabPage, "generalTabPage");
			this.generalTabPage.Name = "generalTabPage";
			this.helpProvider.SetShowHelp(this.generalTabPage, (bool)resources.GetObject("generalTabPage.ShowHelp"));
			this.generalTabPage.UseVisualStyleBackColor = true;

			// advancedTabPage
			this.advancedTabPage.Controls.Add(this.commandTimeoutLabel);
			this.advancedTabPage.Controls.Add(this.commandTimeoutTextBox);
			this.advancedTabPage.Controls.Add(this.connectionPropertiesControl);
			this.advancedTabPage.Controls.Add(this.additionalPropertiesLabel);
			this.advancedTabPage.Controls.Add(this.connectTimeoutTextBox);
			this.advancedTabPage.Controls.Add(this.connectTimeoutLabel);
			resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
			this.advancedTabPage.Name = "advancedTabPage";
			this.helpProvider.SetShowHelp(this.advancedTabPage, (bool)resources.GetObject("advancedTabPage.ShowHelp"));
			this.advancedTabPage.UseVisualStyleBackColor = true;

			// commandTimeoutLabel
			resources.ApplyResources(this.commandTimeoutLabel, "commandTimeoutLabel");
			this.commandTimeoutLabel.Name = "commandTimeoutLabel";
			this.helpProvider.SetShowHelp(this.commandTimeoutLabel, (bool)resources.GetObject("commandTimeoutLabel.ShowHelp"));

			// commandTimeoutTextBox
			resources.ApplyResources(this.commandTimeoutTextBox, "commandTimeoutTextBox");
			this.commandTimeoutTextBox.Name = "commandTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.commandTimeoutTextBox, (bool)resources.GetObject("commandTimeoutTextBox.ShowHelp"));
			this.commandTimeoutTextBox.TextChanged += new EventHandler(this.OnCommandTimeoutTextBoxTextChanged);

			// connectionPropertiesControl
			resources.ApplyResources(this.connectionPropertiesControl, "connectionPropertiesControl");
			this.connectionPropertiesControl.ConnectionProperties = (IDictionary<string, string>)resources.GetObject("connectionPropertiesControl.ConnectionProperties");
			this.connectionPropertiesControl.ForbiddenProperties = (IEnumerable<string>)resources.GetObject("connectionPropertiesControl.ForbiddenProperties");
			this.connectionPropertiesControl.Name = "connectionPropertiesControl";
			this.helpProvider.SetShowHelp(this.connectionPropertiesControl, (bool)resources.GetObject("connectionPropertiesControl.ShowHelp"));
			this.connectionPropertiesControl.InputValidation += new ConnectionPropertiesControl.InputValidationEventHandler(this.OnConnectionPropertiesControlInputValidation);

			// additionalPropertiesLabel
			resources.ApplyResources(this.additionalPropertiesLabel, "additionalPropertiesLabel");
			this.additionalPropertiesLabel.Name = "additionalPropertiesLabel";
			this.helpProvider.SetShowHelp(this.additionalPropertiesLabel, (bool)resources.GetObject("additionalPropertiesLabel.ShowHelp"));

			// connectTimeoutTextBox
			resources.ApplyResources(this.connectTimeoutTextBox, "connectTimeoutTextBox");
			this.connectTimeoutTextBox.Name = "connectTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.connectTimeoutTextBox, (bool)resources.GetObject("connectTimeoutTextBox.ShowHelp"));
			this.connectTimeoutTextBox.TextChanged += new EventHandler(this.OnConnectTimeoutTextBoxTextChanged);

			// connectTimeoutLabel
			resources.ApplyResources(this.connectTimeoutLabel, "connectTimeoutLabel");
			this.connectTimeoutLabel.Name = "connectTimeoutLabel";
			this.helpProvider.SetShowHelp(this.connectTimeoutLabel, (bool)resources.GetObject("connectTimeoutLabel.ShowHelp"));

			// errorProvider
			this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;

			// HanaConnectionDialog
			this.AcceptButton = this.connectButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.connectButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HanaConnectionDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.tabControl.ResumeLayout(false);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.advancedTabPage.ResumeLayout(false);
			this.advancedTabPage.PerformLayout();
			((ISupportInitialize)this.errorProvider).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
