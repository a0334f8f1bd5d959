/*
 * Lets the user choose a Netezza server, enter a user name and password, load that server's
 * databases in the background, then confirm a database. The choice is written into the view model
 * and the recent-servers preference. Connect checks the server text, builds a connection string
 * and runs the database query through the async task manager. Its completion and error callbacks
 * refill the database box. Any edit to the server, user name or password empties the database
 * list. EnableOrDisableControls then works out which controls can be used from the running task
 * and the databasesUpToDate flag.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Netezza;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.Netezza.Properties;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Forms.Data.Adapters.Netezza
{
	internal class NetezzaConnectionDialog : Form
	{
		private readonly NetezzaAdapterViewModel model;
		private readonly MruNetezzaServers mruPreference;
		/// <summary>
		/// True only after a successful database query and before the next server change. It gates
		/// the database box, the OK button and the choice of AcceptButton.
		/// </summary>
		private bool databasesUpToDate;
		/// <summary>
		/// Raised around code-driven changes; only OnDatabaseChanged reads it, to skip its own
		/// refresh.
		/// </summary>
		private bool updatingProgrammatically;

		/// <summary>
		/// Order matters: mruPreference must be assigned before ApplyModelToUi reads it. Control
		/// states are computed last, from what ApplyModelToUi filled in.
		/// </summary>
		public NetezzaConnectionDialog(NetezzaAdapterViewModel model)
			: this()
		{
			this.model = model;
			var preferenceManager = model.ExecutionContext.GetService<PreferenceManager>();
			mruPreference = preferenceManager.GetPreference<MruNetezzaServers>();
			ApplyModelToUi();
			EnableOrDisableControls();
		}

		private NetezzaConnectionDialog()
		{
			InitializeComponent();
			asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
		}

		private void ApplyModelToUi()
		{
			// Fills the server box with the "server:port" strings from the preference, most recent
			// first.
			serverNameComboBox.Items.AddRange(mruPreference.MostRecentServersWithPorts.ToArray());

			if (model != null && model.Builder != null)
			{
				if (!String.IsNullOrEmpty(model.Builder.Server))
				{
					updatingProgrammatically = true;
					serverNameComboBox.Text = model.Builder.Server;
					updatingProgrammatically = false;
				}
				else if (serverNameComboBox.Items.Count > 0)
				{
					// With no server in the model, the most recent server is preselected when
					// there is one.
					serverNameComboBox.SelectedIndex = 0;
				}
			}
		}

		private void EnableOrDisableControls()
		{
			var isRunningTask = asyncTaskManager.IsRunning;
			// Because hasCredentials is true, Connect needs both a server and a user name. The
			// user name and password boxes follow only the running task.
			var hasCredentials = true;

			serverNameComboBox.Enabled = !isRunningTask;
			passwordTextBox.Enabled = usernameTextBox.Enabled = !isRunningTask && hasCredentials;
			connectButton.Enabled = (!isRunningTask && !String.IsNullOrEmpty(serverNameComboBox.Text) && (!hasCredentials || !String.IsNullOrEmpty(usernameTextBox.Text)));
			databasesComboBox.Enabled = !isRunningTask && databasesUpToDate;
			okButton.Enabled = !isRunningTask && databasesUpToDate && !String.IsNullOrEmpty(databasesComboBox.Text);
			helpButton.Enabled = !isRunningTask;
			// Enter triggers Connect until a database list has loaded, and OK after that.
			AcceptButton = databasesUpToDate ? okButton : connectButton;
		}

		/// <summary>
		/// Replaced in the background task by the out parameter of GetAllDatabaseInNetezza, then
		/// read by the completion callback.
		/// </summary>
		private System.Collections.Generic.List<string> databaseList = new System.Collections.Generic.List<string>();
		private void ConnectAndRefreshDatabaseList()
		{
			// Returns without any message when the server or user name is blank after trimming, or
			// the password is empty.
			if (String.IsNullOrEmpty(serverNameComboBox.Text.Trim()) || String.IsNullOrEmpty(usernameTextBox.Text.Trim()) || String.IsNullOrEmpty(passwordTextBox.Text))
			{
				return;
			}

			if (!CheckServerWithPort())
			{
				asynchronousTaskStatusIndicator.DisplayErrorMessage = Resources.InValidServerOrPort;
				asynchronousTaskStatusIndicator.ErrorDetails = Resources.InValidServerOrPort;
				return;
			}

			DataAdapterMethodError error = null;
			// An empty database argument makes the connection string target "system", so the list
			// can be read before a database is chosen.
			string connectionString = BuildConnectionStringFromUi(String.Empty);

			Action backgroundMethod =
				() =>
				{
					databaseList = new System.Collections.Generic.List<string>();
					// The error variable is captured by both lambdas. The background task sets it
					// and the completion callback decides on its value.
					error = NetezzaAdapterConnection.GetAllDatabaseInNetezza(connectionString, out databaseList);
				};

			Action runWhenCompletedMethod =
				() =>
				{
					// On success the list is refilled and the first database selected. Marking the
					// list up to date enables OK and makes it the AcceptButton.
					if (error == null)
					{
						databasesComboBox.Items.Clear();
						databasesComboBox.Items.AddRange(databaseList.ToArray());


						if (databasesComboBox.Items.Count > 0)
						{
							databasesComboBox.SelectedIndex = 0;
						}
						databasesUpToDate = true;
						EnableOrDisableControls();

						databasesComboBox.Select();
						databasesComboBox.Focus();
						asynchronousTaskStatusIndicator.BusyMessage = Resources.ConnectingEllipsis;
					}
					else
					{
						// On a returned error, the credentials and database list are reset. The
						// database box goes back to the one last used on this server, found by the
						// part of the server text before any colon.
						usernameTextBox.Text = string.Empty;
						passwordTextBox.Text = string.Empty;
						updatingProgrammatically = true;
						databasesComboBox.Items.Clear();
						databasesUpToDate = false;
						updatingProgrammatically = false;

						int portPositionStart = serverNameComboBox.Text.IndexOf(':');
						string serverNameExtract = serverNameComboBox.Text;
						if (portPositionStart > 0)
						{
							serverNameExtract = serverNameComboBox.Text.Split(':')[0];
						}

						var serverNameTemp = mruPreference.GetMostRecentDatabaseOnServer(serverNameExtract);


						string database = string.Empty;
						string userName = string.Empty;

						if (serverNameTemp != null)
						{
							database = serverNameTemp.Database;
						}
						databasesComboBox.Text = database;
						usernameTextBox.Text = userName;

						EnableOrDisableControls();

						// The detail text is searched for the markers "[28000]" and "[08001]".
						// These are mapped to the username/password message and the server/port
						// message. Any other error shows the generic message plus the server text.
						if (error.GetDetailedError().Contains("[28000]"))
						{
							asynchronousTaskStatusIndicator.DisplayErrorMessage = Resources.InValidUsernameOrPassword;
							asynchronousTaskStatusIndicator.ErrorDetails = error.GetErrorDetails();
						}
						else if (error.GetDetailedError().Contains("[08001]"))
						{
							asynchronousTaskStatusIndicator.DisplayErrorMessage = Resources.InValidServerOrPort;
							asynchronousTaskStatusIndicator.ErrorDetails = error.GetErrorDetails();
						}
						else
						{
							asynchronousTaskStatusIndicator.DisplayErrorMessage = Resources.FailedToConnect + serverNameComboBox.Text;
							asynchronousTaskStatusIndicator.ErrorDetails = error.GetErrorDetails();
						}
					}
				};

			// Handles exceptions rather than returned errors. Adapter exceptions show their own
			// short message, other exceptions a formatted connection failure, and a null exception
			// clears the indicator. Every path leaves the list stale and empty.
			Action<Exception> setErrors =
				exception =>
				{
					var adapterException = exception as DataAdapterMethodException;
					if (adapterException != null)
					{
						asynchronousTaskStatusIndicator.DisplayErrorMessage =
							adapterException.Error.GetShortDisplayMessage();
						asynchronousTaskStatusIndicator.ErrorDetails = adapterException.Error.GetErrorDetails();
					}
					else if (exception != null)
					{
						asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Format(
							CultureInfo.CurrentCulture,
							Elteno.Dxp.Forms.Data.Access.Properties.Resources.AdapterLoginDialogFailedConnection,
							serverNameComboBox.Text);
						asynchronousTaskStatusIndicator.ErrorDetails = exception.ToString();
					}
					else
					{
						asynchronousTaskStatusIndicator.DisplayErrorMessage = null;
						asynchronousTaskStatusIndicator.ErrorDetails = null;
					}
					databasesUpToDate = false;
					databasesComboBox.Items.Clear();
					EnableOrDisableControls();
				};

			// When Start returns false, no callback will run, so the control states are refreshed
			// here.
			if (!asyncTaskManager.Start(backgroundMethod, runWhenCompletedMethod, setErrors))
			{
				EnableOrDisableControls();
			}
		}

		private string BuildConnectionStringFromUi(string database)
		{
			//Check the port is exist for the server name or not. As serverName field is a combo-box
			int portPositionStart = serverNameComboBox.Text.IndexOf(':');

			string serverName = string.Empty;
			string port = string.Empty;

			// Without a colon, the whole trimmed text is the server name and the port comes from
			// the NetezzaDefaultPort resource.
			if (portPositionStart == -1) //If port does not exist
			{
				serverName = serverNameComboBox.Text.Trim();
				port = Resources.NetezzaDefaultPort; ;
			}
			else //If port exists
			{
				//Split the serverName and port
				serverName = serverNameComboBox.Text.Trim().Split(':')[0];
				// For "host:1234" this gives servername=host and port=1234.
				port = serverNameComboBox.Text.Trim().Split(':')[1];
			}

			if (String.IsNullOrEmpty(database))
				database = "system";

			// The doubled braces produce the literal text "Driver={NetezzaSQL}". The user name and
			// password are inserted as typed.
			return String.Format(
				CultureInfo.CurrentCulture,
				"Driver={{NetezzaSQL}};servername={0};port={1};database={2}; username={3};password={4};",
				serverName,
				port,
				database,
				usernameTextBox.Text,
				passwordTextBox.Text
			);
		}

		/// <summary>
		/// Splits the server text the same way as the connection string and stores the server, port
		/// and database in the builder. It always turns on database credentials, using the typed
		/// user name and password.
		/// </summary>
		private void SaveUiToModel()
		{
			string serverName = serverNameComboBox.Text.Trim();
			string port = string.Empty;

			//Check wherther the serverName contains port information or not.
			if (serverNameComboBox.Text.IndexOf(':') > 0)
			{
				//Split the serverName and port
				serverName = serverNameComboBox.Text.Split(':')[0];
				port = serverNameComboBox.Text.Split(':')[1];
			}
			else
			{
				port = Resources.NetezzaDefaultPort;
			}

			model.Builder.Server = serverName;

			model.Builder.Database = databasesComboBox.Text;
			model.Builder.Port = port;

			//Set the useDatabaseCredentials to true
			model.CredentialSettings.UseDatabaseCredentials = true;
			model.CredentialSettings.UserId = usernameTextBox.Text;
			model.CredentialSettings.Password = passwordTextBox.Text;
			model.Builder.Database = databasesComboBox.Text;
		}

		private bool CheckServerWithPort()
		{
			string source = serverNameComboBox.Text;
			// Allows 1 to 100 characters with no colon, optionally followed by a colon and a 2 to
			// 5 digit port. "host" and "host:80" pass; "host:8", "host:abc" and "host:80:1" fail.
			Regex userMatch = new Regex(@"^[^:]{1,100}(:(?<port>\d{2,5}))?$");
			Match hMatch = userMatch.Match(source);

			if (!hMatch.Success) return false;

			return true;
		}

		#region UI event handlers

		private void NetezzaConnectionDialogLoad(object sender, EventArgs e)
		{
			// Connects automatically on load only when the model already names a server and, if it
			// uses database credentials, a user ID. ConnectAndRefreshDatabaseList still returns
			// early while any of the text boxes is empty.
			if (String.IsNullOrEmpty(model.Builder.Server))
				return;

			if (model.CredentialSettings.UseDatabaseCredentials && String.IsNullOrEmpty(model.CredentialSettings.UserId))
				return;

			ConnectAndRefreshDatabaseList();
		}

		private void OnServerNameComboBoxChanged(object sender, EventArgs e)
		{
			// This runs on TextChanged, so typing yields SelectedIndex -1. In that case the
			// credentials and list are cleared. OK and the database box are then disabled
			// explicitly, because EnableOrDisableControls may still see databasesUpToDate as true.
			if (serverNameComboBox.SelectedIndex==-1)
            {
				usernameTextBox.Text = string.Empty;
				passwordTextBox.Text = string.Empty;
				databasesComboBox.Items.Clear();
				EnableOrDisableControls();
				okButton.Enabled = false;
				databasesComboBox.Enabled = false;
				return;
			}

			usernameTextBox.Text = string.Empty;
			passwordTextBox.Text = string.Empty;

			updatingProgrammatically = true;
			databasesComboBox.Items.Clear();
			databasesUpToDate = false;
			updatingProgrammatically = false;

			// Invalid server text leaves the list cleared and only shows the server/port message.
			if (!CheckServerWithPort())
			{
				asynchronousTaskStatusIndicator.DisplayErrorMessage = Resources.InValidServerOrPort;
				asynchronousTaskStatusIndicator.ErrorDetails = Resources.InValidServerOrPort;
				return;
			}
			
			// The server part before any colon is used to look up the database last used on that
			// server and show it.
			string serverNameExtract = serverNameComboBox.Text.Trim(); 
			if (serverNameComboBox.Text.IndexOf(':') > 0)
				serverNameExtract = serverNameComboBox.Text.Split(':')[0];

			var serverNameTemp = mruPreference.GetMostRecentDatabaseOnServer(serverNameExtract);
			string database = serverNameTemp.Database;

			databasesComboBox.Text = database;

			EnableOrDisableControls();
		}

		private void UsernameTextBoxTextChanged(object sender, EventArgs e)
		{
			// A new user name invalidates the password and any loaded list. OK stays disabled
			// until Connect succeeds again.
			passwordTextBox.Text = string.Empty;
			databasesComboBox.Items.Clear();
			EnableOrDisableControls();
			okButton.Enabled = false;
			databasesComboBox.Enabled = false;
		}

		private void PasswordTextBox_TextChanged(object sender, EventArgs e)
		{
			databasesComboBox.Items.Clear();
			EnableOrDisableControls();
			okButton.Enabled = false;
			databasesComboBox.Enabled = false;
		}

		private void OnConnectClicked(object sender, EventArgs e)
		{
			ConnectAndRefreshDatabaseList();
		}

		private void OnDatabaseChanged(object sender, EventArgs e)
		{
			// Skips refreshing the controls while the code itself is clearing the database list.
			if (updatingProgrammatically)
				return;
			EnableOrDisableControls();
		}

		private void OnOk(object sender, EventArgs e)
		{
			// The model must be saved first, because the recent-servers entry is built from the
			// builder's Server, Database and Port. Save then persists the preference. The button's
			// DialogResult of OK closes the dialog afterwards.
			SaveUiToModel();
			mruPreference.AddUsed(model.Builder.Server, model.Builder.Database, model.Builder.Port);
			mruPreference.Save();

			asynchronousTaskStatusIndicator.DisplayErrorMessage = string.Empty;
			asynchronousTaskStatusIndicator.ErrorDetails = string.Empty;
		}

		private void OnCancel(object sender, EventArgs e)
		{
			if (asyncTaskManager.IsRunning)
			{
				// While a query is running, Cancel keeps the dialog open and stops the task.
				// Otherwise the button's Cancel DialogResult closes the dialog.
				DialogResult = DialogResult.None;
				asyncTaskManager.Cancel();
			}
		}

		private void OnHelp(object sender, EventArgs e)
		{
			// Uses the help namespace, navigator and keyword that InitializeComponent set on the
			// help provider for this form.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this),
				helpProvider.GetHelpKeyword(this));
		}

		#endregion

		#region Windows Forms Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The components container holds the status indicator and task manager created with
			// it, so disposing it releases them too.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof (NetezzaConnectionDialog));
			this.serverNameLabel = new Label();
			this.serverNameComboBox = new ComboBox();
			this.connectButton = new Button();
			this.cancelButton = new Button();
			this.passwordTextBox = new TextBox();
			this.usernameLabel = new Label();
			this.passwordLabel = new Label();
			this.okButton = new Button();
			this.databasesComboBox = new ComboBox();
			this.databaseLabel = new Label();
			this.helpButton = new Button();
			this.usernameTextBox = new TextBox();
			this.helpProvider = new DxpHelpProvider();
			this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(components);
			this.asyncTaskManager = new AsynchronousTaskManager(components);
			this.SuspendLayout();

			// serverNameLabel
			resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
			this.serverNameLabel.Name = "serverNameLabel";

			// serverNameComboBox
			resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
			this.serverNameComboBox.FormattingEnabled = true;
			this.serverNameComboBox.Name = "serverNameComboBox";
			this.serverNameComboBox.TextChanged += new System.EventHandler(this.OnServerNameComboBoxChanged);

			// connectButton
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.helpProvider.SetShowHelp(this.connectButton, ((bool) (resources.GetObject("connectButton.ShowHelp"))));
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.OnConnectClicked);

			// cancelButton
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.OnCancel);

			// passwordTextBox
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.PasswordTextBox_TextChanged);

			// usernameLabel
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";

			// passwordLabel
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";

			// okButton
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OnOk);

			// databasesComboBox
			resources.ApplyResources(this.databasesComboBox, "databasesComboBox");
			this.databasesComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.databasesComboBox.FormattingEnabled = true;
			this.databasesComboBox.Name = "databasesComboBox";
			this.databasesComboBox.SelectedIndexChanged += new System.EventHandler(this.OnDatabaseChanged);

			// databaseLabel
			resources.ApplyResources(this.databaseLabel, "databaseLabel");
			this.databaseLabel.Name = "databaseLabel";

			// helpButton
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.OnHelp);

			// usernameTextBox
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.usernameTextBox.TextChanged += new System.EventHandler(this.UsernameTextBoxTextChanged);

			// helpProvider
			resources.ApplyResources(this.helpProvider, "helpProvider");

			// asynchronousTaskStatusIndicator
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			this.helpProvider.SetShowHelp(this.asynchronousTaskStatusIndicator,
				((bool) (resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp"))));

			// NetezzaConnectionDialog
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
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
			this.Controls.Add(this.serverNameComboBox);
			this.Controls.Add(this.serverNameLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator) (resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NetezzaConnectionDialog";
			this.helpProvider.SetShowHelp(this, ((bool) (resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.NetezzaConnectionDialogLoad);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		#region Controls

		private Label serverNameLabel;
		private ComboBox serverNameComboBox;
		private Button connectButton;
		private Button cancelButton;
		private TextBox passwordTextBox;
		private Label usernameLabel;
		private Label passwordLabel;
		private Button okButton;
		private ComboBox databasesComboBox;
		private Label databaseLabel;
		private Button helpButton;
		private IContainer components;
		private TextBox usernameTextBox;
		private DxpHelpProvider helpProvider;
		private AsynchronousTaskManager asyncTaskManager;
		private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		#endregion
	}
}
