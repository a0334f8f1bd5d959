/*
 * Lets the user enter a server, credentials and advanced driver options, fetch the server's
 * database list in a background task, and write the chosen settings back into the adapter view
 * model. The public constructor fills the controls from the model, from the most-recent-server
 * preference, or from fixed defaults, and the Load handler may connect at once. Every edit clears
 * the database list and the up-to-date flag, so OK stays disabled until a fresh fetch succeeds.
 * EnableOrDisableControls is the single place that recomputes which controls are usable, and each
 * handler ends by calling it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Greenplum;
using Elteno.Dxp.Data.Adapters.PivotalHd;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Forms.Data.Adapters.PivotalHd.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.PivotalHd
{
	/// <summary>
	/// Specialized connection dialog for the PivotalHd adapter.
	/// </summary>
	internal partial class PivotalHdConnectionDialog : Form
	{
		/// <summary>
		/// Shared with the caller: SaveUIToModel writes the user's choices here, and the caller
		/// reads them back after the dialog closes.
		/// </summary>
		private readonly PostgreSqlBaseAdapterViewModel<PivotalHdAdapterBuilder> model;
		/// <summary>
		/// Recent servers and databases, used to seed the server list, to pick a default database
		/// and, on OK, to record the chosen pair.
		/// </summary>
		private readonly MruPivotalHd mruPreference;
		private readonly ICertificateFileManager certificateFileManager;
		/// <summary>
		/// True only after a database fetch has succeeded for the current inputs; any edit resets
		/// it, and it gates both the database list and the OK button.
		/// </summary>
		private bool databasesUpToDate;

		/// <summary>
		/// Initializes a new instance of the <see cref="PivotalHdConnectionDialog"/> class.
		/// </summary>
		/// <param name="model">Bind the UI to a model </param>
		public PivotalHdConnectionDialog(PostgreSqlBaseAdapterViewModel<PivotalHdAdapterBuilder> model)
			: this()
		{
			this.model = model;
			this.certificateFileManager = this.model.ExecutionContext.GetService<ICertificateFileManager>();
			var prefmanager = this.model.ExecutionContext.GetService<Elteno.Dxp.Framework.Preferences.PreferenceManager>();
			this.mruPreference = prefmanager.GetPreference<MruPivotalHd>();

			// The items must be loaded before ApplyMruToUi runs, because it selects index 0.
			this.serverNameComboBox.Items.AddRange(this.mruPreference.MostRecentServers.ToArray());

			// Seeding priority: a model that already names a server wins, then the most recent
			// server, and otherwise the fixed defaults.
			if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
			{
				this.ApplyModelToUI();
			}
			else if (this.mruPreference.MostRecentServers.Count > 0)
			{
				this.ApplyMruToUi();
			}
			else
			{
				AssignDefaultValue();
			}

			this.EnableOrDisableControls();
		}

		private PivotalHdConnectionDialog()
		{
			// The public constructor chains to this one, so the controls exist before any of them
			// is filled.
			this.InitializeComponent();
			this.asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
		}

		private void PivotalHdConnectionDialogLoad(object sender, EventArgs e)
		{
			// Auto-connect on load only when the model names a server and, if database credentials
			// are used, a user id is also stored.
			if (string.IsNullOrEmpty(this.model.Builder.DataSource))
			{
				return;
			}

			if (this.model.CredentialSettings.UseDatabaseCredentials && string.IsNullOrEmpty(this.model.CredentialSettings.UserId))
			{
				return;
			}

			this.ConnectAndRefreshDatabaseList();
		}

		private void OnServerNameComboBoxChanged(object sender, EventArgs e)
		{
			// Choosing a server that is already in the recent list clears the credential boxes
			// instead of keeping the previous server's values.
			if (this.mruPreference.MostRecentServers.Any(m => m.Equals(this.serverNameComboBox.Text, StringComparison.OrdinalIgnoreCase)))
			{
				// Clear the entries
				this.usernameTextBox.Text = string.Empty;
				this.passwordTextBox.Text = string.Empty;
			}

			// Any change of server also resets the advanced options to their defaults and
			// invalidates the fetched database list.
			AssignDefaultValue();
			this.databasesUpToDate = false;
			this.databasesComboBox.Items.Clear();
			this.EnableOrDisableControls();
		}

		private void OnValueChange(object sender, EventArgs e)
		{
			// Shared by the credential boxes and every advanced option, because a change to any of
			// them can change which databases the server returns.
			this.databasesUpToDate = false;
			this.databasesComboBox.Items.Clear();
			this.EnableOrDisableControls();
		}

		private void OnConnectClicked(object sender, EventArgs e)
		{
			if (!CheckValidateInput())
			{
				// Clears any DialogResult for this click so that failed validation leaves the
				// dialog open.
				DialogResult = DialogResult.None;
				return;
			}

			// Runs after validation because SaveUIToModel uses int.Parse on the numeric boxes.
			this.SaveUIToModel();
			this.ConnectAndRefreshDatabaseList();
		}

		private void ConnectAndRefreshDatabaseList()
		{
			List<string> databases = null;
			// Read before the task starts so the lambdas below capture it and can overwrite it.
			string defaultDatabase = this.mruPreference.GetMostRecentDatabaseOnServer(this.serverNameComboBox.Text);

			// Build the connection - use our fields rather than model to avoid regressions
			// with data migration bugs.
			string connectionString = this.BuildConnectionStringFromUI();

			// Does the actual connect and fills the captured locals; the UI actions below only
			// apply them. For example, a stored default "sales" with a returned list of "a" and
			// "b" becomes "a", and an empty list gives null, so nothing is selected.
			Action getAction = () =>
				{
					databases = PostgreSqlBaseAdapterConnection.ConnectAndGetDatabaseNames(connectionString).ToList();
					if (!databases.Contains(defaultDatabase))
					{
						// Pick the first database if default database isn't among the list.
						defaultDatabase = databases.FirstOrDefault();
					}
				};

			Action setUISuccessAction = () =>
				{
					// Clears the list again so a repeated fetch never appends duplicate entries.
					this.databasesComboBox.Items.Clear();
					this.databasesComboBox.Items.AddRange(databases.ToArray());
					this.databasesComboBox.SelectedItem = defaultDatabase;
					this.databasesUpToDate = true;
					EnableOrDisableControls();
				};

			Action<Exception> setUIErrorAction = (exception) =>
				{
					this.databasesUpToDate = false;

					// Adapter errors supply their own short message and details; any other
					// exception falls back to its message and full text; a null exception clears
					// both.
					var databaseAdapterException = exception as DataAdapterMethodException;
					if (databaseAdapterException != null)
					{
						this.asynchronousTaskStatusIndicator.DisplayErrorMessage = databaseAdapterException.Error.GetShortDisplayMessage();
						this.asynchronousTaskStatusIndicator.ErrorDetails = databaseAdapterException.Error.GetErrorDetails();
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

					EnableOrDisableControls();
				};

			// When Start returns false, the controls are refreshed here because no callback will
			// do it.
			if (!this.asyncTaskManager.Start(getAction, setUISuccessAction, setUIErrorAction))
			{
				this.EnableOrDisableControls();
			}
		}

		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		private void OnOk(object sender, EventArgs e)
		{
			if (!CheckValidateInput())
			{
				DialogResult = DialogResult.None;
				return;
			}

			this.SaveUIToModel();
			// Records the server and database just saved to the model and persists the preference,
			// so the next dialog seeds from them.
			this.mruPreference.AddUsed(this.model.Builder.DataSource, this.model.Builder.Database);
			this.mruPreference.Save();
		}

		private void OnCancel(object sender, EventArgs e)
		{
			// While a fetch is running, the first Cancel only cancels the task and keeps the
			// dialog open; a click after the task stops closes it.
			if (this.asyncTaskManager.IsRunning)
			{
				DialogResult = DialogResult.None;
				this.asyncTaskManager.Cancel();
			}
		}

		private void OnHelp(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		private void ApplyModelToUI()
		{
			if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
			{
				this.serverNameComboBox.Text = this.model.Builder.DataSource;
			}

			// Called directly so the credential and option reset always runs; the stored
			// credentials and advanced values are written after it so the reset cannot wipe them.
			this.OnServerNameComboBoxChanged(null, null);

			// Populate credentials
			if (this.model.CredentialSettings.UseDatabaseCredentials)
			{
				this.usernameTextBox.Text = this.model.CredentialSettings.UserId ?? string.Empty;
				this.passwordTextBox.Text = this.model.CredentialSettings.Password ?? string.Empty;
			}
			// Advanced settings
			this.fetchTSWTZasTimestampCheckBox.Checked = this.model.Builder.FetchTswtzAsTimestamp;
			this.fetchTWFSasTimeCheckBox.Checked = this.model.Builder.FetchTwfsAsTime;
			this.connectionResetCheckBox.Checked = this.model.Builder.ConnectionReset;
			this.connectionRetryCountTextBox.Text = this.model.Builder.ConnectionRetryCount.ToString(CultureInfo.CurrentCulture);
			this.alternateServersTextBox.Text = this.model.Builder.AlternateServers.ToString(CultureInfo.CurrentCulture);
			this.loadBalancingCheckBox.Checked = this.model.Builder.LoadBalancing;
			this.loadBalanceTimeoutTextBox.Text = this.model.Builder.LoadBalanceTimeout.ToString(CultureInfo.CurrentCulture);
			this.IANAAppCodePageTextBox.Text = this.model.Builder.IanaAppCodePage.ToString(CultureInfo.CurrentCulture);
			this.loginTimeoutTextBox.Text = this.model.Builder.LoginTimeout.ToString(CultureInfo.CurrentCulture);
			this.queryTimeoutTextBox.Text = this.model.Builder.QueryTimeout.ToString(CultureInfo.CurrentCulture);
		}

		private void ApplyMruToUi()
		{
			if (this.serverNameComboBox.Items.Count > 0)
			{
				// Sorted so the top is the most recent
				this.serverNameComboBox.SelectedIndex = 0;
			}

			// The trimmed server text is used because the Text value may carry spaces.
			MruPivotalHd.RecentServer recentServer = this.mruPreference.GetMostRecent(this.serverNameComboBox.Text.Trim());
			if (recentServer != null)
			{
				this.databasesComboBox.SelectedText = recentServer.Database;
			}
		}

		private void AssignDefaultValue()
		{
			this.fetchTSWTZasTimestampCheckBox.Checked = false;
			this.fetchTWFSasTimeCheckBox.Checked = false;
			this.connectionResetCheckBox.Checked = true;
			this.loadBalancingCheckBox.Checked = false;
			// These defaults match the fallbacks in BuildConnectionStringFromUI: 4 for the code
			// page, 0 for the load-balance timeout and retry count.
			this.IANAAppCodePageTextBox.Text = 4.ToString(CultureInfo.CurrentCulture);
			this.loadBalanceTimeoutTextBox.Text = 0.ToString(CultureInfo.CurrentCulture);
			this.connectionRetryCountTextBox.Text = 0.ToString(CultureInfo.CurrentCulture);
			this.alternateServersTextBox.Text = string.Empty;
			this.loginTimeoutTextBox.Text = 120.ToString(CultureInfo.CurrentCulture);
			this.queryTimeoutTextBox.Text = 1800.ToString(CultureInfo.CurrentCulture);
		}

		private void SaveUIToModel()
		{
			this.model.Builder.DataSource = this.serverNameComboBox.Text.Trim();
			// The dialog always stores database credentials, so the Load check on the user id
			// applies the next time it opens.
			this.model.CredentialSettings.UseDatabaseCredentials = true;
			this.model.CredentialSettings.UserId = this.usernameTextBox.Text.Trim();
			this.model.CredentialSettings.Password = this.passwordTextBox.Text;
			// A disabled database list means no successful fetch, so an empty database name is
			// stored.
			this.model.Builder.Database = this.databasesComboBox.Enabled ? this.databasesComboBox.Text : string.Empty;

			// Advanced settings
			this.model.Builder.FetchTswtzAsTimestamp = this.fetchTSWTZasTimestampCheckBox.Checked;
			this.model.Builder.FetchTwfsAsTime = this.fetchTWFSasTimeCheckBox.Checked;
			this.model.Builder.ConnectionReset = this.connectionResetCheckBox.Checked;
			// Relies on CheckValidateInput having passed; every caller validates first.
			this.model.Builder.ConnectionRetryCount = int.Parse(this.connectionRetryCountTextBox.Text, CultureInfo.CurrentCulture);
			this.model.Builder.AlternateServers = this.alternateServersTextBox.Text;
			this.model.Builder.LoadBalancing = this.loadBalancingCheckBox.Checked;
			this.model.Builder.LoadBalanceTimeout = int.Parse(this.loadBalanceTimeoutTextBox.Text, CultureInfo.CurrentCulture);
			this.model.Builder.IanaAppCodePage = int.Parse(this.IANAAppCodePageTextBox.Text, CultureInfo.CurrentCulture);
			this.model.Builder.LoginTimeout = int.Parse(this.loginTimeoutTextBox.Text, CultureInfo.CurrentCulture);
			this.model.Builder.QueryTimeout = int.Parse(this.queryTimeoutTextBox.Text, CultureInfo.CurrentCulture);
		}

		private string BuildConnectionStringFromUI()
		{
			// Uses the raw box text rather than the model, so the connect uses whatever is
			// currently typed.
			AdapterCredentialsValue adaptecredentials = new AdapterCredentialsValue(this.usernameTextBox.Text, this.passwordTextBox.Text);

			// An unparsable number falls back to its default here instead of failing, since the
			// load-time connect does not validate first.
			if (!int.TryParse(this.IANAAppCodePageTextBox.Text, out int appCodePage))
			{
				appCodePage = 4;
			}

			if (!int.TryParse(this.loadBalanceTimeoutTextBox.Text, out int loadBalanceTimeout))
			{
				loadBalanceTimeout = 0;
			}

			if (!int.TryParse(this.connectionRetryCountTextBox.Text, out int connectionRetryCount))
			{
				connectionRetryCount = 0;
			}

			// SSL mode, certificate file and authentication method are fixed here rather than read
			// from the UI.
			return PivotalHdAdapter.BuildConnectionString(PivotalHdAdapterFactory.InstalledDriver, adaptecredentials, this.serverNameComboBox.Text, string.Empty, SslMode.Disable, (EmbeddedCertificateFile)null, PostgreSqlAuthenticationMethods.DatabaseAuthentication, this.fetchTSWTZasTimestampCheckBox.Checked, this.fetchTWFSasTimeCheckBox.Checked, this.connectionResetCheckBox.Checked, connectionRetryCount, this.alternateServersTextBox.Text, this.loadBalancingCheckBox.Checked, loadBalanceTimeout, appCodePage, this.certificateFileManager).ConnectionString;
		}

		private void EnableOrDisableControls()
		{
			// Make re-entrancy easier to prevent by disabling everything while
			// the task is in progress. If we allow re-entrancy, we need to 
			// be careful about when records or databases are empty/null.
			bool isBusy = this.asyncTaskManager.IsRunning;

			// The whitespace check governs only the advanced options, while Connect below uses a
			// plain emptiness check.
			bool hasServerName = !string.IsNullOrWhiteSpace(this.serverNameComboBox.Text);

			this.serverNameComboBox.Enabled = !isBusy;
			this.passwordTextBox.Enabled = this.usernameTextBox.Enabled =  !isBusy;

			// The username box is enabled exactly when not busy, so when idle Connect also needs a
			// non-empty username. For example, with server "h" and an empty username, Connect
			// stays disabled.
			this.connectButton.Enabled = !isBusy && !string.IsNullOrEmpty(this.serverNameComboBox.Text) && (!this.usernameTextBox.Enabled || !string.IsNullOrEmpty(this.usernameTextBox.Text));
			this.databasesComboBox.Enabled = !isBusy && this.databasesUpToDate;

			// OK needs a finished fetch and a selected database; a failed or stale fetch keeps it
			// off.
			this.okButton.Enabled = !isBusy && this.databasesUpToDate && !string.IsNullOrEmpty(this.databasesComboBox.Text);

			this.helpButton.Enabled = !isBusy;

			// Let miss-entry connect in case they skip the connect.
			this.AcceptButton = (this.okButton.Enabled) ? this.okButton : (IButtonControl)this.connectButton;

			// Advanced settings.
			this.fetchTSWTZasTimestampCheckBox.Enabled = !isBusy & (hasServerName);
			this.fetchTWFSasTimeCheckBox.Enabled = !isBusy & (hasServerName);
			this.connectionResetCheckBox.Enabled = !isBusy & (hasServerName);
			this.loadBalancingCheckBox.Enabled = !isBusy & (hasServerName);
			this.IANAAppCodePageTextBox.Enabled = !isBusy & (hasServerName);
			// The load-balance timeout is usable only while load balancing is checked; toggling
			// the check box goes through OnValueChange, which reruns this method.
			this.loadBalanceTimeoutTextBox.Enabled = !isBusy & (hasServerName) && this.loadBalancingCheckBox.Checked;
			this.connectionRetryCountTextBox.Enabled = !isBusy & (hasServerName);
			this.alternateServersTextBox.Enabled = !isBusy & (hasServerName);
			this.loginTimeoutTextBox.Enabled = !isBusy & (hasServerName);
			this.queryTimeoutTextBox.Enabled = !isBusy & (hasServerName);
		}

		private bool CheckValidateInput()
		{
			// Clears the error markers left by an earlier attempt before the fields are checked
			// again.
			this.validateErrorProvider.Clear();
			bool validated = true;
			int value;

			// Checks every field rather than stopping at the first failure, so all bad boxes are
			// marked at once. The load-balance timeout may be zero, and both timeouts below must
			// be positive.
			if (!int.TryParse(this.loadBalanceTimeoutTextBox.Text, out value) || value < 0)
			{
				SetErrorProvider(this.loadBalanceTimeoutTextBox);
				validated = false;
			}

			if (!int.TryParse(this.loginTimeoutTextBox.Text, out value) || value <= 0)
			{
				SetErrorProvider(this.loginTimeoutTextBox);
				validated = false;
			}

			if (!int.TryParse(this.queryTimeoutTextBox.Text, out value) || value <= 0)
			{
				SetErrorProvider(this.queryTimeoutTextBox);
				validated = false;
			}

			// The retry count and code page only have to parse as integers; negative values pass.
			if (!int.TryParse(this.connectionRetryCountTextBox.Text, out value))
			{
				SetErrorProvider(this.connectionRetryCountTextBox);
				validated = false;
			}

			if (!int.TryParse(this.IANAAppCodePageTextBox.Text, out value))
			{
				SetErrorProvider(this.IANAAppCodePageTextBox);
				validated = false;
			}

			return validated;
		}

		private void SetErrorProvider(Control control)
		{
			// Every field that is validated sits on the second tab, so it is brought into view
			// before the marked control gets focus.
			this.tabControl.SelectedIndex = 1;
			control.Focus();
			// The negative padding draws the error icon over the control's edge rather than beside
			// it.
			this.validateErrorProvider.SetIconPadding(control, -17);
			this.validateErrorProvider.SetError(control, Resources.ValidateInputMsg);
		}
	}
}
