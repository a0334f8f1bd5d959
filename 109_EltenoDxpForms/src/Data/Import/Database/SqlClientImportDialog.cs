/*
 * Builds a SQL Server connection string from a server name, a Windows or SQL Server logon, and
 * either a named database or an attached database file. The constructors can prefill the controls
 * by parsing an existing connection string. A background thread lists visible servers, and
 * clicking an empty database list connects with the current values to fill it.
 * GetCurrentConnectionString turns the controls into a string; OK stores it in ConnectionString
 * with the credential-saving choice, and Cancel stores an empty string. Server refreshes share one
 * cancellation source, so only the newest result reaches the combo box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.SharedComponents.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Import.Database
{
    internal partial class SqlClientImportDialog : Form
    {
        #region Fields

        /// <summary>
        /// Keywords read from and written to the SqlClient connection string builder.
        /// </summary>
        private const string DataSource = "Data Source";
        private const string IntegratedSecurity = "Integrated Security";
        private const string UserID = "User ID";
        private const string Password = "Password";
        private const string InitialCatalog = "Initial Catalog";
        private const string AttachDbFilename = "AttachDbFilename";
        /// <summary>
        /// SqlException.Number for a failed login. This is the only database error that is shown to
        /// the user while listing databases.
        /// </summary>
        private const int LoginFailureCode = 18456;

        private string connectionString;
        private bool allowSavingCredentials;
        private bool enableAllowSavingCredentials;
        /// <summary>
        /// Cancelled and replaced on each RefreshServerList call. An enumeration thread checks its
        /// captured token, so an older result cannot overwrite a newer list.
        /// </summary>
        private CancellationTokenSource lastRefresherSource = new CancellationTokenSource();

        #endregion

        #region Constructors

        public SqlClientImportDialog()
        {
            InitializeComponent();
            // Enumeration starts before the form has a handle. If it finishes before the handle
            // exists, the thread drops its result instead of calling Invoke.
            this.RefreshServerList();
            this.saveCredentialsNotificationIcon.Image = SharedComponents.Properties.Resources.Information_16x16;
            this.toolTipWithProvider.Control = this.saveCredentialsNotificationIcon;
            this.toolTipWithProvider.ProvideToolTip += (sender, args) =>
            {
                args.Tooltip = Properties.Resources.DataImport_SaveCredentialsNotificationToolTip;
            };
        }

        public SqlClientImportDialog(bool allowSavingCredentials, bool enableAllowSavingCredentials)
            : this()
        {
            // Saving is allowed only when the option is enabled. For example,
            // allowSavingCredentials true with enableAllowSavingCredentials false gives false and
            // an unchecked box.
            this.allowSavingCredentials = enableAllowSavingCredentials ? allowSavingCredentials : false;
            this.enableAllowSavingCredentials = enableAllowSavingCredentials;
            this.allowSavingCredentialsCheckBox.Checked = this.allowSavingCredentials;
        }

        public SqlClientImportDialog(string connectionString, bool allowSavingCredentials, bool enableAllowSavingCredentials)
            : this(allowSavingCredentials, enableAllowSavingCredentials)
        {
            // An unparsable string throws ArgumentException on the first assignment. It is
            // swallowed, so the controls keep their defaults.
            var builder = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnectionStringBuilder();
            try
            {
                builder.ConnectionString = connectionString;
                if (builder.ContainsKey(DataSource))
                {
                    this.serverComboBox.Text = (string)builder[DataSource];
                }

                if (builder.ContainsKey(IntegratedSecurity) && (bool)builder[IntegratedSecurity])
                {
                    this.windowsAuthenticationRadioButton.Checked = true;
                }

                // A user ID or a password selects SQL Server logon. This overrides the Windows
                // choice made just above when Integrated Security is also true.
                if (builder.ContainsKey(UserID) && !string.IsNullOrEmpty((string)builder[UserID]))
                {
                    this.sqlServerAuthenticationRadioButton.Checked = true;
                    this.usernameTextBox.Text = (string)builder[UserID];
                }

                if (builder.ContainsKey(Password) && !string.IsNullOrEmpty((string)builder[Password]))
                {
                    this.sqlServerAuthenticationRadioButton.Checked = true;
                    this.passwordTextBox.Text = (string)builder[Password];
                }

                // A non-empty AttachDbFilename selects attach mode, and Initial Catalog then
                // becomes the logical name. Otherwise Initial Catalog names a database on the
                // server.
                if (builder.ContainsKey(AttachDbFilename) && !string.IsNullOrEmpty((string)builder[AttachDbFilename]))
                {
                    this.attachRadioButton.Checked = true;
                    this.databaseFileTextBox.Text = (string)builder[AttachDbFilename];
                    if (builder.ContainsKey(InitialCatalog))
                    {
                        this.logicalNameTextBox.Text = (string)builder[InitialCatalog];
                    }
                }
                else
                {
                    this.databaseRadioButton.Checked = true;
                    if (builder.ContainsKey(InitialCatalog))
                    {
                        this.databaseComboBox.Text = (string)builder[InitialCatalog];
                    }
                }
            }
            catch (ArgumentException)
            {
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only by the OK and Cancel handlers. It stays null if the dialog closes any other
        /// way.
        /// </summary>
        public string ConnectionString
        {
            get { return this.connectionString; }
        }

        /// <summary>
        /// Keeps the constructor's value until OK replaces it with the checkbox state.
        /// </summary>
        public bool AllowSavingCredentials
        {
            get { return this.allowSavingCredentials; }
        }

        #endregion

        #region Methods

        private void RefreshServerList()
        {
            // Cancelling the old source tells a thread that is still enumerating to discard its
            // list. The new token is captured as a local for the new thread.
            this.lastRefresherSource.Cancel();
            this.lastRefresherSource = new CancellationTokenSource();

            var refresherToken = this.lastRefresherSource.Token;

            // Enumeration runs off the UI thread. IsBackground lets the process exit without
            // waiting for it.
            Thread sqlServerRefresher = new Thread(() =>
                                                       {
                                                           var providerFactory = DbProviderFactories.GetFactory("System.Data.SqlClient");
                                                           if (providerFactory.CanCreateDataSourceEnumerator)
                                                           {
                                                               var sourceTable = providerFactory.CreateDataSourceEnumerator().GetDataSources();
                                                               List<string> names = new List<string>();
                                                               foreach (DataRow row in sourceTable.Rows)
                                                               {
                                                                   var serverName = row["ServerName"].ToString();
                                                                   var instanceName = row["InstanceName"].ToString();
                                                                   // Each row becomes server or server\instance. For
                                                                   // example, ServerName SRV1 with InstanceName INST
                                                                   // gives SRV1\INST, and an empty instance gives just
                                                                   // SRV1.
                                                                   names.Add(serverName + (!string.IsNullOrEmpty(instanceName) ? @"\" + instanceName : null));
                                                               }

                                                               // These checks avoid Invoke on a form without a
                                                               // handle or one that is disposed. The token is
                                                               // checked again on the UI thread because a newer
                                                               // refresh may start before the queued delegate runs.
                                                               if (!this.IsHandleCreated || this.IsDisposed || refresherToken.IsCancellationRequested)
                                                               {
                                                                   return;
                                                               }

                                                               this.Invoke(new Action(() =>
                                                                                          {
                                                                                              if (refresherToken.IsCancellationRequested)
                                                                                              {
                                                                                                  return;
                                                                                              }

                                                                                              this.serverComboBox.Items.Clear();
                                                                                              this.serverComboBox.Items.AddRange(names.Cast<object>().ToArray());
                                                                                          }));
                                                           }
                                                       });

            sqlServerRefresher.IsBackground = true;
            sqlServerRefresher.Start();
        }

        /// <summary>
        /// For both server and database, a selected item takes precedence over typed text, and an
        /// empty value leaves the keyword unset. Windows logon writes only Integrated Security. SQL
        /// Server logon writes the user and password even when they are empty. Attach mode writes
        /// the file and logical name exactly as typed.
        /// </summary>
        private string GetCurrentConnectionString()
        {
            var builder = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnectionStringBuilder();
            if (this.serverComboBox.SelectedIndex >= 0)
            {
                builder[DataSource] = this.serverComboBox.Items[this.serverComboBox.SelectedIndex].ToString();
            }
            else if (this.serverComboBox.Text.Length > 0)
            {
                builder[DataSource] = this.serverComboBox.Text;
            }

            if (this.windowsAuthenticationRadioButton.Checked)
            {
                builder[IntegratedSecurity] = true;
            }
            else
            {
                builder[UserID] = this.usernameTextBox.Text;
                builder[Password] = this.passwordTextBox.Text;
            }

            if (this.databaseRadioButton.Checked)
            {
                if (this.databaseComboBox.SelectedIndex >= 0)
                {
                    builder[InitialCatalog] = this.databaseComboBox.Items[this.databaseComboBox.SelectedIndex].ToString();
                }
                else if (this.databaseComboBox.Text.Length > 0)
                {
                    builder[InitialCatalog] = this.databaseComboBox.Text;
                }
            }
            else if (this.attachRadioButton.Checked)
            {
                builder[AttachDbFilename] = this.databaseFileTextBox.Text;
                builder[InitialCatalog] = this.logicalNameTextBox.Text;
            }

            return builder.ConnectionString;
        }

        #endregion

        #region Event handlers

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.connectionString = string.Empty;
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// The string is built from the controls at click time. The checkbox state is copied even
        /// when Windows logon has disabled the box.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            this.connectionString = this.GetCurrentConnectionString();
            this.allowSavingCredentials = this.allowSavingCredentialsCheckBox.Checked;

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Reacts only when this button becomes checked. Switching logon raises both CheckedChanged
        /// handlers, and only the newly checked one changes anything.
        /// </summary>
        private void windowsAuthenticationRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.windowsAuthenticationRadioButton.Checked)
            {
                this.usernameTextBox.Enabled = false;
                this.passwordTextBox.Enabled = false;
                this.allowSavingCredentialsCheckBox.Enabled = false;
                this.saveCredentialsNotificationIcon.Enabled = false;
            }
        }

        private void sqlServerAuthenticationRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.sqlServerAuthenticationRadioButton.Checked)
            {
                this.usernameTextBox.Enabled = true;
                this.passwordTextBox.Enabled = true;
                // The save checkbox is enabled only if the caller allowed it.
                this.allowSavingCredentialsCheckBox.Enabled = enableAllowSavingCredentials ? true : false;
                this.saveCredentialsNotificationIcon.Enabled = true;
            }
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            this.RefreshServerList();
        }

        private void serverComboBox_TextChanged(object sender, EventArgs e)
        {
            // Database choices stay disabled until a server name is typed or selected.
            if (this.serverComboBox.Text.Length > 0)
            {
                this.connectGroupBox.Enabled = true;
            }
            else
            {
                this.connectGroupBox.Enabled = false;
            }
        }

        private void serverComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the list makes the next click query the newly selected server. Typing a
            // server name does not clear it.
            this.databaseComboBox.Items.Clear();
        }

        private void databaseComboBox_MouseClick(object sender, MouseEventArgs e)
        {
            // The server is queried only while the list is empty, using the current control
            // values. A failed or empty result therefore retries on the next click.
            if (this.databaseComboBox.Items.Count == 0)
            {
                this.databaseComboBox.BeginUpdate();
                DbConnection connection = DbProviderFactories.GetFactory("System.Data.SqlClient").CreateConnection();
                connection.ConnectionString = this.GetCurrentConnectionString();
                try
                {
                    connection.Open();
                    DataTable databases = connection.GetSchema("Databases");
                    foreach (DataRow row in databases.Rows)
                    {
                        this.databaseComboBox.Items.Add(row["database_name"]);
                    }
                }
                catch (DbException dbException)
                {
                    var sqlException = dbException as SqlException;
                    // Only login failures are reported. Other database errors,
                    // NotSupportedException and InvalidOperationException leave the list empty
                    // without a message.
                    if (sqlException != null && sqlException.Number == LoginFailureCode)
                    {
                        ErrorDialog.ShowDialog(this, this.Text, Properties.Resources.CouldNotLoginToServer, dbException);
                    }
                }
                catch (NotSupportedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
                finally
                {
                    // On every path the connection is closed, passed to
                    // DataProviderManager.ClearPool and disposed, and EndUpdate balances the
                    // BeginUpdate above.
                    connection.Close();
                    DataProviderManager.ClearPool(connection);
                    connection.Dispose();
                    this.databaseComboBox.EndUpdate();
                }
            }
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // Uses the help namespace, navigator and keyword that InitializeComponent set for the
            // form from resources.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
        }
        #endregion
    }
}
