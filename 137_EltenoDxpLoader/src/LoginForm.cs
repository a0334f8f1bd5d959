using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.WinForms;
using Elteno.Dxp.Loader.Properties;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// The loader's login dialog: the saved servers (and working without a server) in a combo box
	/// with their icons and details, the user name, password and remember-me, Log in, Add and Edit
	/// server, Work offline when the saved logins allow it. Log in signs in to the chosen server and
	/// stays open with the loader's error when that fails; <see cref="Result"/> tells the loader what
	/// the user chose.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LoginForm : Form
	{
		private readonly LoginInfoCollection logins;
		private readonly ComboBoxWithLeftPaddingAndIcon serverComboBox;
		private readonly DataGridViewWithoutFocusCues detailsGrid;
		private readonly TextBox userNameTextBox;
		private readonly TextBox passwordTextBox;
		private readonly CheckBox rememberMeCheckBox;
		private readonly Label serverlessLabel;
		private readonly Label userNameLabel;
		private readonly Label passwordLabel;
		private readonly StandardButton loginButton;
		private readonly StandardButton editServerButton;
		private readonly ToolTip toolTip = new ToolTip();

		/// <summary>
		/// Creates the dialog with the saved <paramref name="logins"/>, choosing
		/// <paramref name="chosenLogin"/> (or the collection's chosen login) and filling in its user.
		/// </summary>
		public LoginForm(LoginInfoCollection logins, LoginInfo chosenLogin)
		{
			this.logins = logins;
			Text = Resources.LoginText;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			BackColor = Color.White;
			ClientSize = new Size(380, 316);

			serverComboBox = new ComboBoxWithLeftPaddingAndIcon { Name = "serverComboBox", Left = 100, Top = 12, Width = 268, LeftPadding = 4, ToolTip = toolTip, TabIndex = 1 };
			StandardButton addServerButton = CreateButton("addServerButton", "&Add...", 100, 42, 130, 2);
			editServerButton = CreateButton("editServerButton", "&Edit...", 238, 42, 130, 3);
			// The chosen server's details, a row each.
			detailsGrid = new DataGridViewWithoutFocusCues
			{
				Name = "detailsGrid", Left = 100, Top = 76, Width = 268, Height = 90, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
				AllowUserToResizeRows = false, RowHeadersVisible = false, ColumnHeadersVisible = false, BackgroundColor = Color.White, BorderStyle = BorderStyle.None,
				CellBorderStyle = DataGridViewCellBorderStyle.None, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, TabStop = false
			};
			detailsGrid.Columns.Add("name", string.Empty);
			detailsGrid.Columns.Add("value", string.Empty);
			detailsGrid.Columns[0].FillWeight = 60;
			// Details to read, not cells to pick: no selection colour.
			detailsGrid.DefaultCellStyle.SelectionBackColor = Color.White;
			detailsGrid.DefaultCellStyle.SelectionForeColor = Color.Black;
			userNameLabel = new Label { Text = "&User name:", Left = 12, Top = 179, Width = 84, Height = 20, TabIndex = 4 };
			userNameTextBox = new TextBox { Name = "userNameTextBox", Left = 100, Top = 176, Width = 268, TabIndex = 5 };
			passwordLabel = new Label { Text = "&Password:", Left = 12, Top = 209, Width = 84, Height = 20, TabIndex = 6 };
			passwordTextBox = new TextBox { Name = "passwordTextBox", Left = 100, Top = 206, Width = 268, UseSystemPasswordChar = true, TabIndex = 7 };
			rememberMeCheckBox = new CheckBox { Name = "rememberMeCheckBox", Text = "&Remember me", Left = 100, Top = 236, Width = 268, Height = 22, TabIndex = 8 };
			// Takes the place of the details and the credentials, which are hidden while it shows.
			serverlessLabel = new Label { Text = Resources.ServerlessLoginMessage, Left = 12, Top = 76, Width = 356, Height = 182, Visible = false };
			StandardButton workOfflineButton = CreateButton("workOfflineButton", Resources.WorkofflineButtonText, 12, 276, 110, 11);
			loginButton = CreateButton("loginButton", Resources.LoginButtonText, 150, 276, 105, 9);
			StandardButton shutdownButton = CreateButton("shutdownButton", Resources.ShutdownButtonText, 263, 276, 105, 10);
			workOfflineButton.Visible = logins.IsWorkOfflineAllowed;

			Controls.Add(new Label { Text = "&Server:", Left = 12, Top = 15, Width = 84, Height = 20, TabIndex = 0 });
			Controls.AddRange(new Control[] { serverComboBox, addServerButton, editServerButton, detailsGrid, userNameLabel, userNameTextBox, passwordLabel, passwordTextBox, rememberMeCheckBox, serverlessLabel, workOfflineButton, loginButton, shutdownButton });
			AcceptButton = loginButton;
			CancelButton = shutdownButton;

			// The saved servers, one entry a server and area, and the serverless entry first.
			serverComboBox.Items.Add(CreateItem(LoginInfo.ServerlessLoginInfo));
			foreach (LoginInfo login in logins.GetServerLogins().OrderBy(l => l, Comparer<LoginInfo>.Create(LoginInfo.Compare)))
				serverComboBox.Items.Add(CreateItem(LoginInfo.CloneWithoutDownloadingManifest(login)));
			LoginInfo selected = chosenLogin ?? logins.ChosenLogin;
			Select(selected == null ? null : LoginInfo.CloneWithoutDownloadingManifest(selected));

			serverComboBox.SelectedIndexChanged += delegate { ShowLogin(); };
			addServerButton.Click += delegate { EditServer(null); };
			editServerButton.Click += delegate { EditServer(SelectedLogin); };
			loginButton.Click += delegate { LogIn(); };
			workOfflineButton.Click += delegate { Close(LoginResult.WorkOffline); };
			shutdownButton.Click += delegate { Close(LoginResult.Cancel); };
		}

		/// <summary>What the user chose; <see cref="LoginResult.Cancel"/> until then.</summary>
		public LoginResult Result { get; private set; } = LoginResult.Cancel;

		/// <summary>The login signed in to, after <see cref="LoginResult.Login"/>.</summary>
		public LoginInfo LoginInfo { get; private set; }

		/// <summary>The signed-in user, after <see cref="LoginResult.Login"/>.</summary>
		public EltenoPrincipal Principal { get; private set; }

		private LoginInfo SelectedLogin => ((ServerComboBoxItem)serverComboBox.SelectedItem).LoginInfo;

		private bool IsServerlessSelected => SelectedLogin.Equals(LoginInfo.ServerlessLoginInfo);

		/// <summary>
		/// No server saved yet: the user adds one first, as the loader did before it had this dialog.
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (serverComboBox.Items.Count == 1)
				EditServer(null);
		}

		private StandardButton CreateButton(string name, string text, int left, int top, int width, int tabIndex)
		{
			StandardButton button = new StandardButton { Name = name, Text = text, Left = left, Top = top, Width = width, Height = 28, TabIndex = tabIndex };
			// The state colours the loader's other forms give their buttons.
			button.EnabledLineColor = button.HoverLineColor = Color.FromArgb(193, 193, 193);
			button.DisabledLineColor = button.DisabledTextColor = Color.FromArgb(201, 201, 206);
			button.PressedLineColor = Color.FromArgb(51, 51, 255);
			button.EnabledFillColor = button.DisabledFillColor = button.HoverFillColor = button.PressedFillColor = Color.Transparent;
			button.EnabledTextColor = button.PressedTextColor = Color.Black;
			button.HoverTextColor = Color.FromArgb(114, 137, 249);
			return button;
		}

		/// <summary>
		/// The combo box entry of a login: an icon that marks a server that can't be reached, and the
		/// server's details as the tooltip of its name.
		/// </summary>
		private static ServerComboBoxItem CreateItem(LoginInfo login)
		{
			if (login.Equals(LoginInfo.ServerlessLoginInfo))
				return new ServerComboBoxItem(Resources.Transparent_12x12, login, Resources.ServerlessServerTooltip, Resources.ServerlessServerTooltip);

			string details = string.Join(Environment.NewLine, GetDetails(login).Select(row => row[0] + ": " + row[1]));
			if (login.IsInaccessible)
				return new ServerComboBoxItem(Resources.Info16x16, login, Resources.ServerDetails_Inaccessible + Environment.NewLine + login.ManifestDownloadError, details);
			return new ServerComboBoxItem(Resources.Transparent_12x12, login, details, details);
		}

		/// <summary>
		/// The server's details as name and value: its address, the area, how users sign in, its version.
		/// </summary>
		private static IEnumerable<string[]> GetDetails(LoginInfo login)
		{
			yield return new[] { Resources.ServerDetails_Address, login.Server.Uri.ToString() };
			if (!string.IsNullOrEmpty(login.Area))
				yield return new[] { Resources.ServerDetails_Area, login.Area };
			yield return new[] { Resources.ServerDetails_Authentication, GetAuthenticationName(login.Server.Authentication) };
			yield return new[] { Resources.ServerDetails_Version, login.Server.ProductVersion ?? login.Server.TechnicalVersion.ToString() };
		}

		private static string GetAuthenticationName(AuthenticationScheme scheme)
		{
			switch (scheme)
			{
				case AuthenticationScheme.Basic:
					return Resources.ServerAuthentication_Basic;
				case AuthenticationScheme.IntegratedWindowsAuthentication:
					return Resources.ServerAuthentication_Integrated;
				case AuthenticationScheme.ClientCertificate:
					return Resources.ServerAuthentication_ClientCertificate;
				case AuthenticationScheme.EltenoOAuth2Password:
					return Resources.ServerAuthentication_OAuth2Password;
				case AuthenticationScheme.EltenoOAuth2:
				case AuthenticationScheme.EltenoTscOAuth2:
					return Resources.ServerAuthentication_EltenoWeb;
				default:
					return Resources.ServerAuthentication_Unknown;
			}
		}

		/// <summary>
		/// Selects the entry of <paramref name="login"/>, adding it when it isn't listed; null selects
		/// the first server, or working without a server when none is saved.
		/// </summary>
		private void Select(LoginInfo login)
		{
			int index = 0;
			if (login != null)
			{
				index = serverComboBox.Items.Cast<ServerComboBoxItem>().ToList().FindIndex(item => item.LoginInfo.Equals(login));
				if (index < 0)
					index = serverComboBox.Items.Add(CreateItem(login));
				else
					serverComboBox.Items[index] = CreateItem(login);
			}
			else if (serverComboBox.Items.Count > 1)
			{
				index = 1;
			}

			serverComboBox.SelectedIndex = index;
			ShowLogin();
		}

		/// <summary>
		/// Shows the chosen login: its user and remembered password, or the serverless message.
		/// </summary>
		private void ShowLogin()
		{
			LoginInfo login = SelectedLogin;
			bool serverless = IsServerlessSelected;
			bool credentials = !serverless && (login.Server.Authentication == AuthenticationScheme.Basic || login.Server.Authentication == AuthenticationScheme.IntegratedWindowsAuthentication);
			foreach (Control control in new Control[] { userNameLabel, userNameTextBox, passwordLabel, passwordTextBox })
				control.Visible = credentials;
			rememberMeCheckBox.Visible = credentials && login.Server.IsRememberMeAllowed;
			serverlessLabel.Visible = serverless;
			detailsGrid.Visible = !serverless;
			detailsGrid.Rows.Clear();
			if (!serverless)
			{
				foreach (string[] row in GetDetails(login))
					detailsGrid.Rows.Add(row[0], row[1]);
			}
			editServerButton.Enabled = !serverless;

			userNameTextBox.Text = login.Identity?.Name ?? string.Empty;
			passwordTextBox.Text = (login.Identity as SerializableIdentity)?.Password ?? string.Empty;
			rememberMeCheckBox.Checked = login.UserAllowsRememberMe;

			loginButton.Text = serverless ? Resources.LoginButtonServerlessText : Resources.LoginButtonText;
			toolTip.SetToolTip(loginButton, serverless ? Resources.LoginButtonServerlessTooltip : Resources.LoginToolTipText);
		}

		/// <summary>
		/// Opens the Add or Edit server dialog; the server it gives back is listed and chosen.
		/// </summary>
		private void EditServer(LoginInfo login)
		{
			using (EditServerForm form = new EditServerForm(login, login != null))
			{
				form.Text = login == null ? Resources.AddServerFormText : Resources.EditServerFormText;
				if (form.ShowDialog(this) == DialogResult.OK)
					Select(form.LoginInfo);
			}
		}

		/// <summary>
		/// Signs in to the chosen server with the typed credentials. On failure the loader's error is
		/// shown and the dialog stays open.
		/// </summary>
		private void LogIn()
		{
			if (IsServerlessSelected)
			{
				Close(LoginResult.Serverless);
				return;
			}

			LoginInfo login = LoginInfo.CloneWithoutDownloadingManifest(SelectedLogin);
			if (userNameTextBox.Visible)
			{
				login.Identity = login.Server.Authentication == AuthenticationScheme.IntegratedWindowsAuthentication
					? (userNameTextBox.Text.Length == 0 ? new WindowsIntegratedIdentity() : new WindowsIntegratedIdentity(userNameTextBox.Text, passwordTextBox.Text))
					: new SerializableIdentity(userNameTextBox.Text, null, passwordTextBox.Text, AuthenticationScheme.Basic);
				login.UserAllowsRememberMe = rememberMeCheckBox.Visible && rememberMeCheckBox.Checked;
			}

			Cursor = Cursors.WaitCursor;
			LoginResult result = ProgramLoader.Login(login, out EltenoPrincipal principal, out LoginError error);
			Cursor = Cursors.Default;
			if (result != LoginResult.Login)
			{
				if (error != null)
					ErrorDialog.ShowDialog(error.Caption ?? Resources.ErrorCaption_UnknownError, error.LocalizedMessage, error.Exception, MessageBoxIcon.Error, this);
				passwordTextBox.Focus();
				return;
			}

			LoginInfo = login;
			Principal = principal;
			logins.ChosenLogin = login;
			logins.LastLogin = DateTime.Now;
			Close(LoginResult.Login);
		}

		private void Close(LoginResult result)
		{
			Result = result;
			DialogResult = result == LoginResult.Cancel ? DialogResult.Cancel : DialogResult.OK;
		}

		/// <exclude/>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				toolTip.Dispose();
			base.Dispose(disposing);
		}
	}
}
