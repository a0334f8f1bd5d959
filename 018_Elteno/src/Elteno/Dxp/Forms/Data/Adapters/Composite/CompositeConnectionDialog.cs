/*
 * Runs a modal WinForms dialog that edits the server, authentication settings and database of a
 * composite adapter view model. The constructor loads identity providers, then applies the model
 * and the most-recently-used (MRU) server preference to the controls. Change handlers clear the
 * databasesUpToDate flag and call EnableOrDisableControls, which recomputes which controls are
 * enabled. Connect runs ConnectAndGetDatabaseList on the async task manager, first obtaining an
 * OAuth2 token if that method is chosen, then fills or clears the database list. OK writes the
 * controls back to the model through SaveUIToModel and records the server in the MRU preference,
 * while updatingProgrammatically mutes handlers during code-driven edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters;
using Elteno.Dxp.Data.Adapters.Composite;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.Composite.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.Composite
{
	/// <summary>
	/// Edits the passed model in place; the caller reads the model's Builder and CredentialSettings
	/// after the dialog closes with OK.
	/// </summary>
	internal class CompositeConnectionDialog : Form
	{
		#region Fields
		/// <summary>
		/// Read by ApplyModelToUI and the Load handler, and written only by SaveUIToModel when OK
		/// is pressed.
		/// </summary>
		private readonly CompositeAdapterViewModel model;

		/// <summary>
		/// Per-server history: read to prefill the server list and to restore settings when a known
		/// server is chosen, written in OnOk.
		/// </summary>
		private readonly MruCompositeServers mruPreference;
		/// <summary>
		/// Supplies the provider combo box entries and turns the selected entry's issuer back into
		/// a provider in SelectedIdentityProvider.
		/// </summary>
		private readonly IOAuth2IdentityProviders identityProviders;

		/// <summary>
		/// The method that was selected before the current change; OnAuthenticationChanged uses it
		/// to decide whether the domain, user and password boxes hold values worth caching.
		/// </summary>
		private DataAdapterAuthenticationMethod cachedAuthenticationMethod;

		/// <summary>
		/// Cached domain, user and password, restored when switching back to username/password and
		/// cleared when a known server is chosen.
		/// </summary>
		private string cachedDomain;
		private string cachedUserName;
		private string cachedPassword;
		/// <summary>
		/// Token returned by the last successful connect; SaveUIToModel stores it in the
		/// credentials for OAuth2.
		/// </summary>
		private AdapterToken adapterToken;

		/// <summary>
		/// True only after a connect has succeeded and no input has changed since; it gates OK, the
		/// database list, the lock icon and which button Enter presses.
		/// </summary>
		private bool databasesUpToDate;

		/// <summary>
		/// Keeps track of whether UI settings are updated programmatically and not by the user.
		/// </summary>
		private bool updatingProgrammatically;
		#endregion Fields

		#region UI fields
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label serverNameLabel;
		private System.Windows.Forms.Label authenticationLabel;
		private System.Windows.Forms.ComboBox serverNameComboBox;
		private System.Windows.Forms.ComboBox authenticationComboBox;
		private System.Windows.Forms.Button connectButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.ComboBox databasesComboBox;
		private System.Windows.Forms.Label databaseLabel;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.TextBox usernameTextBox;
		private DxpHelpProvider helpProvider;
		private AsynchronousTaskManager asyncTaskManager;
		private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private System.Windows.Forms.Label domainLabel;
		private System.Windows.Forms.TextBox domainTextBox;
		private System.Windows.Forms.Label spnLabel;
		private System.Windows.Forms.TextBox spnTextBox;
		private System.Windows.Forms.CheckBox encryptChk;
		private System.Windows.Forms.PictureBox lockIcon;
		private System.Windows.Forms.Label encryptedConnectionLabel;
		private Label identityProviderLabel;
		private TextBox scopesTextBox;
		private Label scopesLabel;
		private ComboBox identityProviderComboBox;
		private PictureBox identityProviderInfoPictureBox;
		private ToolTip toolTip;
		private TableLayoutPanel issuerTableLayoutPanel;
		private RadioButton defaultRadioButton;
		private RadioButton customRadioButton;
		#endregion UI fields

		#region Constructor and private properties
		/// <summary>
		/// Chains to the private constructor first, so the controls and authentication list exist
		/// before the services and model are applied.
		/// </summary>
		public CompositeConnectionDialog(CompositeAdapterViewModel model)
			: this()
		{
			this.model = model;

			var pre = ((DataAdapterViewModel)this.model).ExecutionContext.GetService<PreferenceManager>();
			this.mruPreference = pre.GetPreference<MruCompositeServers>();

			// Collects the registered issuers so the check below can tell whether the model's
			// saved issuer is still known.
			var issuers = new HashSet<Uri>();
			this.identityProviders = ((DataAdapterViewModel)this.model).ExecutionContext.GetService<IOAuth2IdentityProviders>();
			// Sorting by display name gives the combo box an alphabetical order.
			foreach (var identityProvider in identityProviders.Providers.OrderBy(p => p.DisplayName))
			{
				issuers.Add(identityProvider.Issuer);
				identityProviderComboBox.Items.Add(new IdentityProviderWrapper(identityProvider));
			}

			// A saved issuer that is no longer registered is still listed, as an entry carrying an
			// error, so it can be shown as selected; the error keeps Connect disabled and is shown
			// by UpdateIdentityProviderMessage.
			if (model.Builder.Issuer != null && !issuers.Contains(model.Builder.Issuer))
			{
				var error = DataAdapterMethodError.CreateKnownRuntimeError(
					Resources.OAuth2MissingIssuerMessage,
					new[]
					{
						new LocalizedKeyValuePair(string.Empty, Localization.Format(Resources.OAuth2MissingIssuerDetails, model.Builder.Issuer.OriginalString)),
						new LocalizedKeyValuePair(Resources.OAuth2IssuerDetailsTitle, model.Builder.Issuer.OriginalString)
					});
				identityProviderComboBox.Items.Add(new IdentityProviderWrapper(model.Builder.Issuer, error));
			}
			this.toolTip.SetToolTip(this.identityProviderInfoPictureBox, Resources.OAuth2InfoTooltip);

			// Order matters: the enabled state depends on the selections that ApplyModelToUI
			// makes.
			this.ApplyModelToUI();
			this.EnableOrDisableControls();
		}

		private CompositeConnectionDialog()
		{
			// InitializeComponent wires the event handlers, so every later assignment to a control
			// can raise them.
			this.InitializeComponent();

			this.asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
			this.authenticationComboBox.DisplayMember = "DisplayName";
			this.authenticationComboBox.Items.AddRange(new CompositeAuthenticationMethods().All.ToArray());
			// Selecting index 0 guarantees the authentication combo box always has a selection,
			// which the casts of SelectedItem elsewhere rely on.
			this.authenticationComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Returns (null, null) when nothing is selected; otherwise it returns the entry's error
		/// plus whatever TryGet yields for its issuer, ignoring TryGet's result.
		/// </summary>
		private (DataAdapterError error, OAuth2IdentityProvider identityProvider) SelectedIdentityProvider
		{
			get
			{
				var idp = (IdentityProviderWrapper)identityProviderComboBox.SelectedItem;
				if (idp == null)
				{
					return (null, null);
				}

				this.identityProviders.TryGet(idp.Issuer, out var identityProvider);
				return (idp.Error, identityProvider);
			}
		}

		/// <summary>
		/// Matching uses Uri equality on Issuer; a null issuer or an issuer with no matching entry
		/// leaves the combo box with no selection.
		/// </summary>
		private void SelectIdentityProvider(Uri issuer)
		{
			identityProviderComboBox.SelectedItem = issuer == null
				? null
				: identityProviderComboBox.Items.Cast<IdentityProviderWrapper>().FirstOrDefault(idp => idp.Issuer == issuer);
		}
		#endregion Constructor and private properties

		#region Private methods
		/// <summary>
		/// Applies all settings of the model to the UI, including persisted properties used by e.g. MRU-lists.
		/// </summary>
		private void ApplyModelToUI()
		{
			// The MRU servers become the drop-down items of the server combo box.
			var mostRecentServersArray = this.mruPreference.MostRecentServers;
			this.serverNameComboBox.Items.AddRange(mostRecentServersArray.ToArray());

			this.encryptChk.Checked = this.model.Builder.Encrypt;

			// With no server in the model, nothing is restored here; instead, selecting the first
			// MRU server raises OnServerNameComboBoxChanged, which restores that server's settings
			// because the flag is not set.
			if (!string.IsNullOrEmpty(this.model.Builder.DataSource))
			{
				// Suppresses the server, authentication and text handlers so they cannot overwrite
				// the model's values with MRU or cached values.
				this.updatingProgrammatically = true;
				this.serverNameComboBox.Text = this.model.Builder.DataSource;
				this.authenticationComboBox.SelectedItem = this.model.Builder.AuthenticationMethod;
				if (this.model.Builder.AuthenticationMethod == CompositeAuthenticationMethods.UsernameAndPassword)
				{
					this.domainTextBox.Text = this.model.Builder.Domain;
					this.usernameTextBox.Text = this.model.CredentialSettings.UserId ?? string.Empty;
					this.passwordTextBox.Text = this.model.CredentialSettings.Password ?? string.Empty;
					this.spnTextBox.Text = string.Empty;
					this.SelectIdentityProvider(null);
					this.scopesTextBox.Text = string.Empty;
				}
				else if (this.model.Builder.AuthenticationMethod == CompositeAuthenticationMethods.OAuth2)
				{
					// The provider is selected before the scope box is filled, because
					// OnInputControlChanged clears the scope box whenever the provider selection
					// changes.
					this.SelectIdentityProvider(this.model.Builder.Issuer);
					this.domainTextBox.Text = this.model.Builder.Domain;
					this.usernameTextBox.Text = string.Empty;
					this.passwordTextBox.Text = string.Empty;
					this.spnTextBox.Text = string.Empty;
					this.scopesTextBox.Text = this.model.Builder.Scope?.ToString() ?? string.Empty;
					// A null scope in the model means the provider's default scope, shown by the
					// Default radio button.
					if (this.model.Builder.Scope == null)
					{
						defaultRadioButton.Checked = true;
					}
					else
					{
						customRadioButton.Checked = true;
					}
				}
				else
				{
					// Integrated methods show the current Windows account and ten asterisks as a
					// placeholder; these boxes are disabled for such methods.
					this.domainTextBox.Text = string.Empty;
					this.usernameTextBox.Text = Localization.FormatInvariant("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
					this.passwordTextBox.Text = new string('*', 10);
					this.spnTextBox.Text = this.model.Builder.AuthenticationMethod == CompositeAuthenticationMethods.Kerberos
						? this.model.Builder.Spn
						: string.Empty;
					this.SelectIdentityProvider(null);
					this.scopesTextBox.Text = string.Empty;
				}

				this.updatingProgrammatically = false;
			}
			else
			{
				if (this.serverNameComboBox.Items.Count > 0)
				{
					this.serverNameComboBox.SelectedIndex = 0;
				}
				else
				{
					// With no history and no model server, username and password is the starting
					// method.
					this.authenticationComboBox.SelectedItem = CompositeAuthenticationMethods.UsernameAndPassword;
				}
			}
		}

		private void EnableOrDisableControls()
		{
			var asyncTaskRunning = this.asyncTaskManager.IsRunning;
			var connectEncrypted = this.encryptChk.Checked;

			// The cast assumes a selection, which the private constructor ensures by selecting
			// index 0.
			var modeIndex = (DataAdapterAuthenticationMethod)authenticationComboBox.SelectedItem;
			var isUserPass = modeIndex == CompositeAuthenticationMethods.UsernameAndPassword;
			var kerberos = modeIndex == CompositeAuthenticationMethods.Kerberos;
			var ntlm = modeIndex == CompositeAuthenticationMethods.Ntlm;
			var oauth2 = modeIndex == CompositeAuthenticationMethods.OAuth2;
			var (identityProviderError, identityProvider) = this.SelectedIdentityProvider;

			this.serverNameComboBox.Enabled = !asyncTaskRunning; // After a connection has been made, more servers may be added, so don't disable it.
			this.authenticationComboBox.Enabled = !asyncTaskRunning;
			this.spnTextBox.Enabled = !asyncTaskRunning && kerberos;
			this.domainTextBox.Enabled = !asyncTaskRunning && (isUserPass || oauth2);
			this.passwordTextBox.Enabled =
				this.usernameTextBox.Enabled = !asyncTaskRunning && isUserPass;
			this.identityProviderComboBox.Enabled =
				!asyncTaskRunning && oauth2 && identityProviderComboBox.Items.Count > 0;
			this.scopesTextBox.Enabled = !asyncTaskRunning && oauth2 && customRadioButton.Checked;
			// Connect needs a server name plus, depending on the method: nothing more for Kerberos
			// or NTLM, a user name for username/password, or a registered provider without an
			// error for OAuth2.
			this.connectButton.Enabled = !asyncTaskRunning &&
										 !string.IsNullOrEmpty(this.serverNameComboBox.Text) &&
										 (kerberos || ntlm || (isUserPass && !string.IsNullOrEmpty(this.usernameTextBox.Text)) || (oauth2 && identityProviderError == null && identityProvider != null));
			// The lock icon shows only after a successful connect with encryption checked.
			this.lockIcon.Visible = this.encryptedConnectionLabel.Visible = !asyncTaskRunning && this.databasesUpToDate && connectEncrypted;
			this.identityProviderInfoPictureBox.Visible = oauth2 && identityProviderComboBox.Items.Count == 0;
			this.databasesComboBox.Enabled = !asyncTaskRunning && this.databasesUpToDate;
			this.okButton.Enabled = !asyncTaskRunning && this.databasesUpToDate && !string.IsNullOrEmpty(this.databasesComboBox.Text);
			this.helpButton.Enabled = !asyncTaskRunning;
			// Enter presses OK once databases are loaded and Connect before that.
			this.AcceptButton = this.databasesUpToDate ? this.okButton : this.connectButton;

			defaultRadioButton.Enabled = !asyncTaskRunning && oauth2;
			customRadioButton.Enabled = !asyncTaskRunning && oauth2;
			// Makes sure that one of the two scope options is checked whenever OAuth2 is active.
			if (oauth2 && !defaultRadioButton.Checked && !customRadioButton.Checked)
			{
				this.defaultRadioButton.Checked = true;
			}
		}

		/// <summary>
		/// Connects to the database server and refreshes the database list.
		/// SaveUIToModel should be called before this.
		/// </summary>
		private void ConnectAndRefreshDatabaseList(bool allowPromptForToken = true)
		{
			// Control values are copied into locals here, so the work delegate uses the values
			// from the moment of the click and never reads controls itself.
			var serverName = this.serverNameComboBox.Text;
			var domainName = this.domainTextBox.Text;
			var authenticationMethod = (DataAdapterAuthenticationMethod)this.authenticationComboBox.SelectedItem;
			var spn = this.spnTextBox.Text;
			var userName = this.usernameTextBox.Text;
			var password = this.passwordTextBox.Text;
			var (_, identityProvider) = this.SelectedIdentityProvider;
			var scopes = this.scopesTextBox.Text;
			// The Default option counts only while it is enabled, that is, under OAuth2; the
			// provider's default scope may be null, which means no scope setting.
			if (this.defaultRadioButton.Enabled && this.defaultRadioButton.Checked)
			{
				scopes = identityProvider.DefaultScope?.ToString();
			}
			var isEncrypted = this.encryptChk.Checked;

			List<string> databases = null;
			AdapterToken currentToken = null;
			// Start takes a work delegate, a success callback and an error callback, and reports
			// whether it started; the work delegate passes its results to the success callback
			// through the captured locals.
			var started = this.asyncTaskManager.Start(cancellationToken =>
			{
				var results = ConnectAndGetDatabaseList(serverName, isEncrypted, authenticationMethod, spn, domainName,
					new AdapterCredentialsValue(userName, password), identityProvider?.Issuer, scopes,
					allowPromptForToken, cancellationToken);
				databases = results.databases;
				currentToken = results.token;
			}, () =>
			{
				this.adapterToken = currentToken;
				// The model's database is preferred, then the last database used on this server;
				// if the returned list lacks it, the first returned name is used, or null for an
				// empty list.
				var databaseToSelect = !string.IsNullOrEmpty(this.model.Builder.Database)
					? this.model.Builder.Database
					: this.mruPreference.GetMostRecentDatabaseOnServer(this.serverNameComboBox.Text);
				if (databases != null && !databases.Contains(databaseToSelect))
				{
					databaseToSelect = databases.FirstOrDefault();
				}

				this.databasesComboBox.Items.Clear();
				// A null list leaves the database combo box empty instead of throwing.
				this.databasesComboBox.Items.AddRange(databases?.ToArray() ?? Array.Empty<object>());
				this.databasesComboBox.SelectedItem = databaseToSelect;

				this.databasesUpToDate = true;
				this.EnableOrDisableControls();
				this.databasesComboBox.Select();
				this.databasesComboBox.Focus();
			}, UpdateUiWithExceptionHandling);

			// Disables the inputs while the task runs; if the task did not start, the controls
			// stay as they were.
			if (started)
			{
				this.EnableOrDisableControls();
			}

			// Known adapter errors show their own message, while null or cancellation clears the
			// message; any other exception shows a connection-failed message with the full
			// exception as details. In every case the database list becomes empty and stale.
			void UpdateUiWithExceptionHandling(Exception exception)
			{
				if (exception is DataAdapterMethodException dex)
				{
					this.asynchronousTaskStatusIndicator.DisplayErrorMessage = dex.Error.GetShortDisplayMessage();
					this.asynchronousTaskStatusIndicator.ErrorDetails = dex.Error.GetErrorDetails();
				}
				else if (exception == null || exception is OperationCanceledException)
				{
					this.asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
					this.asynchronousTaskStatusIndicator.ErrorDetails = null;
				}
				else
				{
					this.asynchronousTaskStatusIndicator.DisplayErrorMessage = Strings.FormatInvariant(
						Elteno.Dxp.Forms.Data.Access.Properties.Resources.AdapterLoginDialogFailedConnection,
						this.serverNameComboBox.Text);
					this.asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
				}

				this.databasesUpToDate = false;
				this.databasesComboBox.Items.Clear();
				this.EnableOrDisableControls();
			}
		}

		/// <summary>
		/// Builds the connection information and lists the server's databases, returning the list
		/// with any OAuth2 token used; failures are raised as exceptions for the error callback in
		/// ConnectAndRefreshDatabaseList.
		/// </summary>
		private (List<string> databases, AdapterToken token) ConnectAndGetDatabaseList(string serverAddress, bool isEncrypted,
			DataAdapterAuthenticationMethod authenticationMethod, string spn, string domainName,
			AdapterCredentialsValue credentials, Uri issuer, string scope, bool allowPromptForToken,
			CancellationToken cancellationToken)
		{
			AdapterToken currentToken;
			if (authenticationMethod == CompositeAuthenticationMethods.OAuth2)
			{
				// The token settings combine the issuer, the scope only when it is not empty, and
				// the server address, all marked as user input.
				var settingsProvider = model.ExecutionContext.GetService<IOAuth2IdentityProviders>().CreateSettingsProvider(
					TokenSetting.Issuer(issuer, TokenSettingOrigin.UserInput),
					string.IsNullOrEmpty(scope)
						? null
						: TokenSetting.Scope(OAuth2Scope.Create(scope),
							TokenSettingOrigin.UserInput),
					TokenSetting.DataSource(serverAddress, TokenSettingOrigin.UserInput));
				cancellationToken.ThrowIfCancellationRequested();
				var tokenAuthenticationSettingsService =
					model.ExecutionContext.GetService<ITokenAuthenticationSettingsService>();
				var settings =
					tokenAuthenticationSettingsService.ComputeSettings(settingsProvider,
						model.ExecutionContext, cancellationToken);
				var tokenAuthenticationService = model.ExecutionContext.GetService<ITokenAuthenticationService>();
				// Unwrap gets one delegate per outcome: two pass a token through, the second after
				// AddResourceToStoredToken; the parameterless one signs in through the browser
				// only when prompting is allowed and otherwise yields null; an error is thrown as
				// DataAdapterMethodException.
				currentToken = tokenAuthenticationService.GetCurrentToken(settings).Unwrap(
					token => token,
					token =>
					{
						tokenAuthenticationService.AddResourceToStoredToken(settings, token);
						return token;
					},
					() => allowPromptForToken ? tokenAuthenticationService.AuthenticateUsingBrowser(settings, cancellationToken) as AdapterToken : null,
					error => throw new DataAdapterMethodException(error));
			}
			else
			{
				currentToken = null;
			}
			// Checked between steps so that a cancel stops the work before the connection attempt.
			cancellationToken.ThrowIfCancellationRequested();

			// When a token was obtained it replaces the user name and password as credentials;
			// otherwise the typed credentials are used.
			var dataSourceCreationError = new CompositeConnectionHandler(CompositeConnectionInformation
				.Create(serverAddress, authenticationMethod, isEncrypted, spn, issuer,
					scope != null ? OAuth2Scope.Create(scope) : null, domainName,
					currentToken == null ? credentials : new AdapterCredentialsValue(currentToken),
					"system", 120, 600, false)
				.ConnectionString).ConnectAndGetDatabaseNames(out var databases);

			if (dataSourceCreationError != null)
			{
				// After a cancel, a cancellation exception is thrown instead of the connection
				// error, so the error callback clears the message instead of showing that error.
				cancellationToken.ThrowIfCancellationRequested();

				throw new DataAdapterMethodException(dataSourceCreationError);
			}

			return (databases, currentToken);
		}

		/// <summary>
		/// Applies the current UI settings to the model.
		/// </summary>
		private void SaveUIToModel()
		{
			// Called from OK, which is enabled only while databasesUpToDate is true, so the inputs
			// match those of the last successful connect.
			this.model.Builder.DataSource = this.serverNameComboBox.Text;
			var authenticationMethod = (DataAdapterAuthenticationMethod)this.authenticationComboBox.SelectedItem;
			this.model.Builder.AuthenticationMethod = authenticationMethod;
			if (authenticationMethod == CompositeAuthenticationMethods.UsernameAndPassword)
			{
				this.model.Builder.Domain = this.domainTextBox.Text;
				this.model.CredentialSettings.UserId = this.usernameTextBox.Text;
				this.model.CredentialSettings.Password = this.passwordTextBox.Text;
			}
			else
			{
				// Non-password methods clear the stored user and password, so the model does not
				// keep them.
				this.model.CredentialSettings.UserId = null;
				this.model.CredentialSettings.Password = null;
				if (authenticationMethod == CompositeAuthenticationMethods.Kerberos)
				{
					this.model.Builder.Spn = this.spnTextBox.Text;
				}
				else if (authenticationMethod == CompositeAuthenticationMethods.OAuth2)
				{
					this.model.Builder.Domain = this.domainTextBox.Text;
					this.model.Builder.Issuer = this.SelectedIdentityProvider.identityProvider.Issuer;
					// Default stores a null scope, which ApplyModelToUI reads back as the Default
					// option.
					this.model.Builder.Scope = this.defaultRadioButton.Checked ? null : OAuth2Scope.Create(this.scopesTextBox.Text);
					model.CredentialSettings.Token = this.adapterToken;
				}
			}

			this.model.Builder.Encrypt = this.encryptChk.Checked;
			this.model.Builder.Database = this.databasesComboBox.Text;
		}
		#endregion Private methods

		#region UI event handlers and overrides
		/// <summary>
		/// Connects automatically on open, but only when the model names a server and, for OAuth2,
		/// a registered provider without an error is selected; no browser prompt is allowed here.
		/// </summary>
		private void CompositeConnectionDialogLoad(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(this.model.Builder.DataSource))
			{
				// Does not continue if there is no server name.
				return;
			}

			if (this.model.Builder.AuthenticationMethod == CompositeAuthenticationMethods.OAuth2)
			{
				var (error, identityProvider) = this.SelectedIdentityProvider;
				if (error != null || identityProvider == null)
				{
					return;
				}
			}
			this.ConnectAndRefreshDatabaseList(allowPromptForToken: false);
		}

		/// <summary>
		/// Raised on every text change in the server box, whether typed or picked from the list.
		/// </summary>
		private void OnServerNameComboBoxChanged(object sender, EventArgs e)
		{
			if (this.updatingProgrammatically)
			{
				return;
			}

			// A server with no database in the MRU list counts as unused: nothing is restored, the
			// password is cleared and the database list is marked stale.
			if (this.mruPreference.GetMostRecentDatabaseOnServer(this.serverNameComboBox.Text) == null)
			{
				this.passwordTextBox.Text = string.Empty;
				this.databasesComboBox.Items.Clear();
				this.databasesUpToDate = false;
				this.EnableOrDisableControls();
				return;
			}

			// Get the persisted values and check if the selected server has been used before.
			this.encryptChk.Checked = string.Equals(this.mruPreference.GetMostRecentEncrypt(this.serverNameComboBox.Text), bool.TrueString, StringComparison.OrdinalIgnoreCase);
			var authenticationMode = this.mruPreference.GetAuthenticationModeOnServer(this.serverNameComboBox.Text);

			// Set only after the early return, so only the restore below is muted.
			this.updatingProgrammatically = true;
			// Clear the cached logon information, states that these values should no longer be used when switching logon type (AuthenticationMethod)
			this.cachedUserName = null;
			this.cachedPassword = null;
			this.cachedDomain = null;

			// Restore username combobox and username and password textboxes if there is persisted information from this server
			this.authenticationComboBox.SelectedItem = authenticationMode;
			if (authenticationMode == CompositeAuthenticationMethods.UsernameAndPassword)
			{
				// Uses the server's last domain, falling back to the literal "composite".
				this.domainTextBox.Text = this.mruPreference.MostRecentDomain(this.serverNameComboBox.Text) ?? Localization.FormatInvariant("composite");
				this.usernameTextBox.Text = string.Empty;
				this.passwordTextBox.Text = string.Empty;
				this.spnTextBox.Text = string.Empty;
				this.SelectIdentityProvider(null);
				this.scopesTextBox.Text = string.Empty;
			}
			else if (authenticationMode == CompositeAuthenticationMethods.OAuth2)
			{
				this.domainTextBox.Text = this.mruPreference.MostRecentDomain(this.serverNameComboBox.Text) ?? Localization.FormatInvariant("composite");
				this.usernameTextBox.Text = string.Empty;
				this.passwordTextBox.Text = string.Empty;
				this.spnTextBox.Text = string.Empty;
				// The provider is selected before the scope text, because a provider change clears
				// the scope box.
				var issuer = this.mruPreference.GetMostRecentIssuer(this.serverNameComboBox.Text);
				this.SelectIdentityProvider(issuer);
				this.scopesTextBox.Text = this.mruPreference.GetMostRecentScopes(this.serverNameComboBox.Text);
			}
			else
			{
				this.spnTextBox.Text = authenticationMode == CompositeAuthenticationMethods.Kerberos
					? this.mruPreference.GetMostRecentSpn(this.serverNameComboBox.Text)
					: string.Empty;
				this.domainTextBox.Text = string.Empty;
				this.usernameTextBox.Text = Localization.FormatInvariant("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
				this.passwordTextBox.Text = new string('*', 10);
			}

			// Invalidate the databases, and let the user know that they need to press the 'Connect...' button to access the databases on the new server
			this.databasesComboBox.Items.Clear();
			this.databasesUpToDate = false;
			this.updatingProgrammatically = false;
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Swaps credential boxes between methods, caching typed values. Example: domain d, user u
		/// and password p under username/password, then Kerberos: the cache holds d/u/p and the
		/// boxes show the Windows account; switching back restores d/u/p.
		/// </summary>
		private void OnAuthenticationChanged(object sender, EventArgs e)
		{
			if (this.updatingProgrammatically)
			{
				return;
			}

			var newAuthenticationMode = (DataAdapterAuthenticationMethod)this.authenticationComboBox.SelectedItem;

			this.updatingProgrammatically = true;
			if (newAuthenticationMode == CompositeAuthenticationMethods.UsernameAndPassword)
			{
				this.domainTextBox.Text = this.cachedDomain ?? Localization.FormatInvariant("composite");
				this.usernameTextBox.Text = this.cachedUserName ?? string.Empty;
				this.passwordTextBox.Text = this.cachedPassword ?? string.Empty;
			}
			else if (newAuthenticationMode == CompositeAuthenticationMethods.OAuth2)
			{
				// Leaving username/password for OAuth2 caches the typed values, and the domain
				// carries over.
				if (cachedAuthenticationMethod == CompositeAuthenticationMethods.UsernameAndPassword)
				{
					this.cachedDomain = this.domainTextBox.Text;
					this.cachedUserName = this.usernameTextBox.Text;
					this.cachedPassword = this.passwordTextBox.Text;
				}

				this.domainTextBox.Text = this.cachedDomain ?? Localization.FormatInvariant("composite");
				this.usernameTextBox.Text = string.Empty;
				this.passwordTextBox.Text = string.Empty;
				if (!this.customRadioButton.Checked)
				{
					this.defaultRadioButton.Checked = true;
				}

				this.UpdateIdentityProviderMessage(sender, EventArgs.Empty);
				// Picks the first provider when none is selected, so OAuth2 can connect without an
				// extra click.
				if (identityProviderComboBox.SelectedIndex == -1 && identityProviderComboBox.Items.Count > 0)
				{
					identityProviderComboBox.SelectedIndex = 0;
				}
			}
			else
			{
				// Cache the domain/username/password if the current selected authentication method is Username/password or OAuth2
				if (this.cachedAuthenticationMethod == CompositeAuthenticationMethods.UsernameAndPassword ||
					this.cachedAuthenticationMethod == CompositeAuthenticationMethods.OAuth2)
				{
					this.cachedDomain = this.domainTextBox.Text;
					this.cachedUserName = this.usernameTextBox.Text;
					this.cachedPassword = this.passwordTextBox.Text;
				}

				this.domainTextBox.Text = string.Empty;
				this.usernameTextBox.Text = Localization.FormatInvariant("{0}\\{1}", Environment.UserDomainName, Environment.UserName);
				this.passwordTextBox.Text = new string('*', 10);
			}

			// Remember the selected authentication mode so that we know what to save in the cache the next time OnAuthenticationChanged is called.
			this.cachedAuthenticationMethod = newAuthenticationMode;
			// Any change of method makes the loaded database list stale.
			this.databasesUpToDate = false;
			this.updatingProgrammatically = false;

			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Only the user name box has this handler; the other inputs use OnInputControlChanged.
		/// </summary>
		private void UsernameTextBoxTextChanged(object sender, EventArgs e)
		{
			if (this.updatingProgrammatically)
			{
				return;
			}

			this.databasesUpToDate = false;
			this.EnableOrDisableControls();
		}

		private void OnConnectClicked(object sender, EventArgs e)
		{
			this.ConnectAndRefreshDatabaseList(allowPromptForToken: true);
		}

		/// <summary>
		/// Choosing a database does not invalidate the list; it only refreshes whether OK is
		/// enabled.
		/// </summary>
		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			if (this.updatingProgrammatically)
			{
				return;
			}

			this.EnableOrDisableControls();
		}

		/// <summary>
		/// OK has DialogResult.OK, so the dialog closes after this handler finishes; the model and
		/// MRU are updated first.
		/// </summary>
		private void OnOk(object sender, EventArgs e)
		{
			this.SaveUIToModel();

			// Save
			var mruServer = new MruCompositeServers.RecentServer
			{
				Server = this.model.Builder.DataSource,
				Domain = this.model.Builder.Domain,
				AuthenticationMode = this.model.Builder.AuthenticationMethod.ToString(),
				Database = this.model.Builder.Database,
				Encrypt = this.model.Builder.Encrypt ? bool.TrueString : bool.FalseString,
				Spn = this.model.Builder.Spn,
				Issuer = this.model.Builder.Issuer?.OriginalString,
				Scope = this.model.Builder.Scope?.ToString()
			};
			// AddUsed records the server with its settings, and Save persists the preference.
			this.mruPreference.AddUsed(mruServer);
			this.mruPreference.Save();
		}

		/// <summary>
		/// The Cancel button, also bound to Escape, normally closes the dialog; while a task runs,
		/// resetting DialogResult to None keeps it open and only cancels the task.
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
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		private void OnInputControlChanged(object sender, EventArgs e)
		{
			// Runs before the flag check, so even a code-driven provider change resets the scope
			// to the default option and clears the custom text.
			if (sender == identityProviderComboBox)
			{
				this.UpdateIdentityProviderMessage(sender, EventArgs.Empty);
				this.defaultRadioButton.Checked = true;
				this.scopesTextBox.Text = string.Empty;
			}

			if (this.updatingProgrammatically)
			{
				return;
			}

			this.databasesUpToDate = false;
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// The error is shown only while the provider combo box is enabled; otherwise any message
		/// is cleared.
		/// </summary>
		private void UpdateIdentityProviderMessage(object sender, EventArgs e)
		{
			var (error, _) = this.SelectedIdentityProvider;
			if (error == null ||
				!identityProviderComboBox.Enabled)
			{
				asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
				asynchronousTaskStatusIndicator.ErrorDetails = null;
				return;
			}

			this.asynchronousTaskStatusIndicator.DisplayErrorMessage = error.GetShortDisplayMessage();
			this.asynchronousTaskStatusIndicator.ErrorDetails = error.GetErrorDetails();
		}

		/// <summary>
		/// Raised both when Custom is checked and when it is unchecked; an empty scope box is
		/// filled with the provider's default scope, or the adapter's default when the provider has
		/// none or none is selected.
		/// </summary>
		private void OnCustomRadioButton(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(this.scopesTextBox.Text))
			{
				var (_, identityProvider) = this.SelectedIdentityProvider;
				var defaultScope = identityProvider?.DefaultScope;
				if (defaultScope != null)
				{
					this.scopesTextBox.Text = defaultScope.ToString();
				}
				else
				{
					this.scopesTextBox.Text = CompositeAdapter.DefaultScope.ToString();
				}
			}
			this.EnableOrDisableControls();
		}
		#endregion UI event handlers and overrides

		#region UI stuff
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The container owns the components created with it, such as the task manager, status
			// indicator and tooltip.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// This method is required to make the Form Designer work.
		/// Don't modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompositeConnectionDialog));
			this.serverNameLabel = new System.Windows.Forms.Label();
			this.authenticationLabel = new System.Windows.Forms.Label();
			this.serverNameComboBox = new System.Windows.Forms.ComboBox();
			this.authenticationComboBox = new System.Windows.Forms.ComboBox();
			this.connectButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.databasesComboBox = new System.Windows.Forms.ComboBox();
			this.databaseLabel = new System.Windows.Forms.Label();
			this.helpButton = new System.Windows.Forms.Button();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.helpProvider = new DxpHelpProvider();
			this.domainLabel = new System.Windows.Forms.Label();
			this.domainTextBox = new System.Windows.Forms.TextBox();
			this.spnLabel = new System.Windows.Forms.Label();
			this.spnTextBox = new System.Windows.Forms.TextBox();
			this.encryptChk = new System.Windows.Forms.CheckBox();
			this.scopesTextBox = new System.Windows.Forms.TextBox();
			this.customRadioButton = new System.Windows.Forms.RadioButton();
			this.defaultRadioButton = new System.Windows.Forms.RadioButton();
			this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
			this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
			this.lockIcon = new System.Windows.Forms.PictureBox();
			this.encryptedConnectionLabel = new System.Windows.Forms.Label();
			this.identityProviderLabel = new System.Windows.Forms.Label();
			this.scopesLabel = new System.Windows.Forms.Label();
			this.identityProviderComboBox = new System.Windows.Forms.ComboBox();
			this.identityProviderInfoPictureBox = new System.Windows.Forms.PictureBox();
			this.issuerTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.lockIcon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.identityProviderInfoPictureBox)).BeginInit();
			this.issuerTableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// serverNameLabel
			// 
			resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
			this.serverNameLabel.Name = "serverNameLabel";
			// 
			// authenticationLabel
			// 
			resources.ApplyResources(this.authenticationLabel, "authenticationLabel");
			this.authenticationLabel.Name = "authenticationLabel";
			// 
			// serverNameComboBox
			// 
			resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
			this.serverNameComboBox.FormattingEnabled = true;
			this.serverNameComboBox.Name = "serverNameComboBox";
			this.serverNameComboBox.TextChanged += new System.EventHandler(this.OnServerNameComboBoxChanged);
			// 
			// authenticationComboBox
			// 
			resources.ApplyResources(this.authenticationComboBox, "authenticationComboBox");
			this.authenticationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.authenticationComboBox.FormattingEnabled = true;
			this.authenticationComboBox.Name = "authenticationComboBox";
			this.helpProvider.SetShowHelp(this.authenticationComboBox, ((bool)(resources.GetObject("authenticationComboBox.ShowHelp"))));
			this.authenticationComboBox.SelectedIndexChanged += new System.EventHandler(this.OnAuthenticationChanged);
			// 
			// connectButton
			// 
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.OnConnectClicked);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.OnCancel);
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.OnInputControlChanged);
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OnOk);
			// 
			// databasesComboBox
			// 
			resources.ApplyResources(this.databasesComboBox, "databasesComboBox");
			this.databasesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.databasesComboBox.FormattingEnabled = true;
			this.databasesComboBox.Name = "databasesComboBox";
			this.databasesComboBox.SelectedIndexChanged += new System.EventHandler(this.OnDatabaseChanged);
			// 
			// databaseLabel
			// 
			resources.ApplyResources(this.databaseLabel, "databaseLabel");
			this.databaseLabel.Name = "databaseLabel";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.OnHelp);
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.helpProvider.SetShowHelp(this.usernameTextBox, ((bool)(resources.GetObject("usernameTextBox.ShowHelp"))));
			this.usernameTextBox.TextChanged += new System.EventHandler(this.UsernameTextBoxTextChanged);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// domainLabel
			// 
			resources.ApplyResources(this.domainLabel, "domainLabel");
			this.domainLabel.Name = "domainLabel";
			this.helpProvider.SetShowHelp(this.domainLabel, ((bool)(resources.GetObject("domainLabel.ShowHelp"))));
			// 
			// domainTextBox
			// 
			resources.ApplyResources(this.domainTextBox, "domainTextBox");
			this.domainTextBox.Name = "domainTextBox";
			this.helpProvider.SetShowHelp(this.domainTextBox, ((bool)(resources.GetObject("domainTextBox.ShowHelp"))));
			this.domainTextBox.TextChanged += new System.EventHandler(this.OnInputControlChanged);
			// 
			// spnLabel
			// 
			resources.ApplyResources(this.spnLabel, "spnLabel");
			this.spnLabel.Name = "spnLabel";
			this.helpProvider.SetShowHelp(this.spnLabel, ((bool)(resources.GetObject("spnLabel.ShowHelp"))));
			// 
			// spnTextBox
			// 
			resources.ApplyResources(this.spnTextBox, "spnTextBox");
			this.spnTextBox.Name = "spnTextBox";
			this.helpProvider.SetShowHelp(this.spnTextBox, ((bool)(resources.GetObject("spnTextBox.ShowHelp"))));
			this.spnTextBox.TextChanged += new System.EventHandler(this.OnInputControlChanged);
			// 
			// encryptChk
			// 
			resources.ApplyResources(this.encryptChk, "encryptChk");
			this.encryptChk.Name = "encryptChk";
			this.helpProvider.SetShowHelp(this.encryptChk, ((bool)(resources.GetObject("encryptChk.ShowHelp"))));
			this.encryptChk.UseVisualStyleBackColor = true;
			this.encryptChk.CheckedChanged += new System.EventHandler(this.OnInputControlChanged);
			// 
			// scopesTextBox
			// 
			resources.ApplyResources(this.scopesTextBox, "scopesTextBox");
			this.scopesTextBox.Name = "scopesTextBox";
			this.helpProvider.SetShowHelp(this.scopesTextBox, ((bool)(resources.GetObject("scopesTextBox.ShowHelp"))));
			this.scopesTextBox.TextChanged += new System.EventHandler(this.OnInputControlChanged);
			// 
			// customRadioButton
			// 
			resources.ApplyResources(this.customRadioButton, "customRadioButton");
			this.customRadioButton.Name = "customRadioButton";
			this.customRadioButton.TabStop = true;
			this.customRadioButton.UseVisualStyleBackColor = true;
			this.customRadioButton.CheckedChanged += new System.EventHandler(this.OnCustomRadioButton);
			// 
			// defaultRadioButton
			// 
			resources.ApplyResources(this.defaultRadioButton, "defaultRadioButton");
			this.defaultRadioButton.Name = "defaultRadioButton";
			this.defaultRadioButton.TabStop = true;
			this.defaultRadioButton.UseVisualStyleBackColor = true;
			this.defaultRadioButton.CheckedChanged += new System.EventHandler(this.OnInputControlChanged);
			// 
			// asyncTaskManager
			// 
			this.asyncTaskManager.StandaloneMode = false;
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			this.asynchronousTaskStatusIndicator.TabStop = false;
			// 
			// lockIcon
			// 
			resources.ApplyResources(this.lockIcon, "lockIcon");
			this.lockIcon.Name = "lockIcon";
			this.lockIcon.TabStop = false;
			// 
			// encryptedConnectionLabel
			// 
			resources.ApplyResources(this.encryptedConnectionLabel, "encryptedConnectionLabel");
			this.encryptedConnectionLabel.Name = "encryptedConnectionLabel";
			// 
			// identityProviderLabel
			// 
			resources.ApplyResources(this.identityProviderLabel, "identityProviderLabel");
			this.identityProviderLabel.Name = "identityProviderLabel";
			// 
			// scopesLabel
			// 
			resources.ApplyResources(this.scopesLabel, "scopesLabel");
			this.scopesLabel.Name = "scopesLabel";
			// 
			// identityProviderComboBox
			// 
			resources.ApplyResources(this.identityProviderComboBox, "identityProviderComboBox");
			this.identityProviderComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.identityProviderComboBox.FormattingEnabled = true;
			this.identityProviderComboBox.Name = "identityProviderComboBox";
			this.identityProviderComboBox.SelectedIndexChanged += new System.EventHandler(this.OnInputControlChanged);
			// 
			// identityProviderInfoPictureBox
			// 
			resources.ApplyResources(this.identityProviderInfoPictureBox, "identityProviderInfoPictureBox");
			this.identityProviderInfoPictureBox.Name = "identityProviderInfoPictureBox";
			this.identityProviderInfoPictureBox.TabStop = false;
			// 
			// issuerTableLayoutPanel
			// 
			resources.ApplyResources(this.issuerTableLayoutPanel, "issuerTableLayoutPanel");
			this.issuerTableLayoutPanel.Controls.Add(this.identityProviderLabel, 0, 0);
			this.issuerTableLayoutPanel.Controls.Add(this.identityProviderInfoPictureBox, 1, 0);
			this.issuerTableLayoutPanel.Name = "issuerTableLayoutPanel";
			// 
			// CompositeConnectionDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.customRadioButton);
			this.Controls.Add(this.defaultRadioButton);
			this.Controls.Add(this.issuerTableLayoutPanel);
			this.Controls.Add(this.identityProviderComboBox);
			this.Controls.Add(this.scopesLabel);
			this.Controls.Add(this.scopesTextBox);
			this.Controls.Add(this.encryptedConnectionLabel);
			this.Controls.Add(this.lockIcon);
			this.Controls.Add(this.encryptChk);
			this.Controls.Add(this.spnTextBox);
			this.Controls.Add(this.domainTextBox);
			this.Controls.Add(this.spnLabel);
			this.Controls.Add(this.domainLabel);
			this.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.Controls.Add(this.usernameTextBox);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.databaseLabel);
			this.Controls.Add(this.databasesComboBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.usernameLabel);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.connectButton);
			this.Controls.Add(this.authenticationComboBox);
			this.Controls.Add(this.serverNameComboBox);
			this.Controls.Add(this.authenticationLabel);
			this.Controls.Add(this.serverNameLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CompositeConnectionDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.CompositeConnectionDialogLoad);
			((System.ComponentModel.ISupportInitialize)(this.lockIcon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.identityProviderInfoPictureBox)).EndInit();
			this.issuerTableLayoutPanel.ResumeLayout(false);
			this.issuerTableLayoutPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion UI stuff

		/// <summary>
		/// Combo box item for a provider issuer; ToString supplies the displayed text, and equality
		/// by Issuer lets selection and lookup match entries by issuer.
		/// </summary>
		private class IdentityProviderWrapper
		{
			private readonly string displayName;

			public IdentityProviderWrapper(OAuth2IdentityProvider provider)
			{
				Issuer = provider.Issuer;
				displayName = provider.DisplayName;
				Error = null;
			}

			/// <summary>
			/// Entry for an issuer that is not registered; it shows the raw issuer string and
			/// carries the error to display.
			/// </summary>
			public IdentityProviderWrapper(Uri issuer, DataAdapterError error)
			{
				Issuer = issuer;
				displayName = issuer.OriginalString;
				Error = error;
			}

			public Uri Issuer { get; }

			public DataAdapterError Error { get; }

			public override string ToString()
			{
				return this.displayName;
			}

			public override bool Equals(object obj)
			{
				return obj is IdentityProviderWrapper idp && Issuer == idp.Issuer;
			}

			/// <summary>
			/// The hash comes from Issuer, consistent with Equals.
			/// </summary>
			public override int GetHashCode()
			{
				return Issuer.GetHashCode();
			}
		}
	}
}
