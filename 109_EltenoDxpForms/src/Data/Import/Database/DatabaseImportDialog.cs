/*
 * Lets the user pick one of the ADO.NET providers registered with DbProviderFactories and build a
 * connection string for it in a provider-specific sub-dialog. When OK is clicked, the provider,
 * connection string and credential-saving flag are written back into the
 * DatabaseDataSourceSettings passed to the constructor. PopulateDataSources fills the list box and
 * three parallel lists in one pass, so a list box index also indexes those lists. Each confirmed
 * configuration is cached under the provider's display name, so moving the selection away and back
 * restores it. The current choice lives in the Provider, ConnectionString and
 * AllowSavingCredentials properties, and the read-only text box shows it with passwords masked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Import.Database {
	internal class DatabaseImportDialog : Form {
		#region Fields

		/// <summary>
		/// Parallel to datasourceListBox.Items: entry i of each list describes list box row i,
		/// because all four are appended together and skipped rows go into none of them.
		/// </summary>
		private List<string> providerNames;
		private List<string> providerDescriptions;
		private List<string> providerInvariantNames;
		private string provider;
		private string connectionString;

		/// <summary>
		/// Read once in the constructor; when false, the credential flag is forced to false and the
		/// flags returned by sub-dialogs are ignored.
		/// </summary>
		private readonly bool enableAllowSavingCredentials;
		private readonly DatabaseDataSourceSettings settings;
		private bool allowSavingCredentials;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox datasourceListBox;
		private System.Windows.Forms.Label connectionStringLabel;
		private System.Windows.Forms.TextBox connectionStringTextBox;
		private System.Windows.Forms.Button configureButton;
		private System.Windows.Forms.Label dataSourceTypeLabel;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.HelpProvider helpProvider;

		/// <summary>
		/// Keyed by the provider's display name (the Name column), which is also the list box item
		/// text, so lookups cast SelectedItem to string.
		/// </summary>
		private Dictionary<string, ProviderInformation> cachedProviderInformation = new Dictionary<string, ProviderInformation>();

		#endregion

		#region Constructor

		/// <summary>
		/// Builds the controls; the public constructor chains here so the list box exists before
		/// PopulateDataSources adds rows to it.
		/// </summary>
		private DatabaseImportDialog() {
			InitializeComponent();
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
			Justification = "Unable to reduce dependences for now. Resolving high coupling issues will take a long time.")]
		public DatabaseImportDialog(DatabaseDataSourceSettings settings)
			: this() {
				// Validate arguments.              
				Robustness.ValidateArgumentNotNull("settings", settings);

                // Must be assigned before PopulateDataSources, which reads settings.Provider to
                // preselect a row.
                this.settings = settings;
				PopulateDataSources();

				// Apply enable settings.                
				enableAllowSavingCredentials = settings.EnableAllowSavingCredentials;

				// Apply settings.
				if (enableAllowSavingCredentials) {
					this.allowSavingCredentials = settings.AllowSavingCredentials;
				} else {
					this.allowSavingCredentials = false;
				}

				// The connection string already in settings is not loaded, so Provider and
				// ConnectionString stay null until a sub-dialog is confirmed.
				connectionStringTextBox.Text = Resources.DatabaseImport_NoConnectionDefined;
			}
		#endregion

		#region Properties

		private string Provider {
			get { return provider; }
			set { provider = value; }
		}

		private string ConnectionString {
			get { return connectionString; }
			set { connectionString = value; }
		}

		private bool AllowSavingCredentials {
			get { return allowSavingCredentials; }
			set { allowSavingCredentials = value; }
		}
		#endregion

		private void PopulateDataSources() {
			this.providerNames = new List<string>();
			this.providerDescriptions = new List<string>();
			this.providerInvariantNames = new List<string>();

			// One row per registered provider, with Name, Description and InvariantName columns
			// read below.
			DataTable dataSources = DbProviderFactories.GetFactoryClasses();

			// Counts only the rows kept, so it equals the index the next row gets in the list box.
			int i = 0;
			string invarianname;
			foreach (DataRow row in dataSources.Rows) {
				invarianname = row["InvariantName"].ToString();
				// The two SQL Server Compact invariant names are left out, matched
				// case-insensitively.
				if (!(
						(invarianname.Equals("Microsoft.SqlServerCe.Client", System.StringComparison.OrdinalIgnoreCase)) ||
						(invarianname.Equals("System.Data.SqlServerCe.3.5", System.StringComparison.OrdinalIgnoreCase))
					)
				)
				{
					providerNames.Add(row["Name"].ToString());
					providerDescriptions.Add(row["Description"].ToString());
					providerInvariantNames.Add(row["InvariantName"].ToString());
					datasourceListBox.Items.Add(row["Name"].ToString());

					// Only select the provider if it was specified in the settings.
					if (settings !=null && !String.IsNullOrEmpty(settings.Provider) && invarianname.Equals(settings.Provider, StringComparison.OrdinalIgnoreCase)) {
						datasourceListBox.SelectedIndex = i;
					}

					i++;
				}
			}
		}
		/// <summary>
		/// OK is enabled only once provider information exists for the selection, either from a
		/// confirmed sub-dialog or from the cache.
		/// </summary>
		private void okButton_Click(object sender, System.EventArgs e) {
			// Copying values from inner dialog
			if (settings != null) {
				settings.Provider = Provider;
				settings.ConnectionString = ConnectionString;
				settings.AllowSavingCredentials = AllowSavingCredentials;
			}
			this.DialogResult = DialogResult.OK;
			this.Close();            
		}

		/// <summary>
		/// Reuses the configure logic, which returns at once if no row is selected.
		/// </summary>
		private void datasourceListBox_MouseDoubleClick(object sender, MouseEventArgs e) {
			// Open configure dialog when user double clicks on an item.
			configureButton_Click(sender, e);
		}

		/// <summary>
		/// Opens configuration dialog depending on provider.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void configureButton_Click(object sender, System.EventArgs e) {
			if (datasourceListBox.SelectedIndex < 0)
				return;

			bool connectionStringSelected = false;
			int selectedIndex = datasourceListBox.SelectedIndex;
			// Valid because providerInvariantNames is parallel to the list box rows.
			string selectedDatasourceInvariantName = providerInvariantNames[selectedIndex];
			// ODBC, OLE DB, SqlClient and OracleClient get dedicated dialogs; the Compact Edition
			// cases do nothing; any other provider gets the generic property-grid dialog.
			switch (selectedDatasourceInvariantName)
            {
				case "System.Data.Odbc": // ODBC
                    {
						OdbcImportDialog odbcDialog = null;
                        // The existing string is passed in only when it belongs to this same
                        // provider, so another provider's string is never handed over; for
                        // example, reopening ODBC after confirming ODBC edits the earlier string,
                        // while switching to OLE DB starts blank.
                        if (selectedDatasourceInvariantName == Provider)
						{
							odbcDialog = new OdbcImportDialog(ConnectionString, AllowSavingCredentials, enableAllowSavingCredentials);
						}
						else
						{
							odbcDialog = new OdbcImportDialog(AllowSavingCredentials, enableAllowSavingCredentials);
                        }
						odbcDialog.ShowDialog(this);
						// Only an OK result changes state, so cancelling leaves Provider and
						// ConnectionString as they were.
						if (odbcDialog.DialogResult == DialogResult.OK) {
							ConnectionString = odbcDialog.ConnectionString;
							Provider = selectedDatasourceInvariantName;
							// When saving credentials is disabled, the flag stays false whatever
							// the sub-dialog returns.
							if (enableAllowSavingCredentials) {
								AllowSavingCredentials = odbcDialog.AllowSavingCredentials;
							}
							connectionStringSelected = true;
						}
						break;
					}
				case "System.Data.OleDb": // OleDb
					{
						OleDbImportDialog oleDbDialog = null;
                        if (selectedDatasourceInvariantName == Provider)
						{
							oleDbDialog = new OleDbImportDialog(ConnectionString, AllowSavingCredentials, enableAllowSavingCredentials);
                        }
						else
						{
							oleDbDialog = new OleDbImportDialog(AllowSavingCredentials, enableAllowSavingCredentials);
                        }
						oleDbDialog.ShowDialog(this);
						if (oleDbDialog.DialogResult == DialogResult.OK) {
							ConnectionString = oleDbDialog.ConnectionString;
							Provider = selectedDatasourceInvariantName;
							if (enableAllowSavingCredentials) {
								AllowSavingCredentials = oleDbDialog.AllowSavingCredentials;
							}
							connectionStringSelected = true;
						}
						break;
					}
				case "System.Data.SqlClient": // SqlProvider
					{
						SqlClientImportDialog sqlDialog = null;
                        if (selectedDatasourceInvariantName == Provider)
						{
							sqlDialog = new SqlClientImportDialog(ConnectionString, AllowSavingCredentials, enableAllowSavingCredentials);
                        }
						else
						{
							sqlDialog = new SqlClientImportDialog(AllowSavingCredentials, enableAllowSavingCredentials);
                        }
						sqlDialog.ShowDialog(this);
						if (sqlDialog.DialogResult == DialogResult.OK) {
							ConnectionString = sqlDialog.ConnectionString;
							if (enableAllowSavingCredentials) {
								AllowSavingCredentials = sqlDialog.AllowSavingCredentials;
							}
							Provider = selectedDatasourceInvariantName;
							connectionStringSelected = true;
						}
						break;
					}
				case "System.Data.OracleClient": // Oracle
					{
						OracleClientImportDialog oracleDialog = null;
                        if (selectedDatasourceInvariantName == Provider)
						{
							oracleDialog = new OracleClientImportDialog(ConnectionString, AllowSavingCredentials, enableAllowSavingCredentials);
                        }
						else
						{
							oracleDialog = new OracleClientImportDialog(AllowSavingCredentials, enableAllowSavingCredentials);
                        }
						oracleDialog.ShowDialog(this);
						if (oracleDialog.DialogResult == DialogResult.OK) {
							ConnectionString = oracleDialog.ConnectionString;
							Provider = selectedDatasourceInvariantName;
							if (enableAllowSavingCredentials) {
								AllowSavingCredentials = oracleDialog.AllowSavingCredentials;
							}
							connectionStringSelected = true;
						}
						break;
					}
				case "Microsoft.SqlServerCe.Client": // SQL 2005 Compact Edition Data Provider
					break;
				case "System.Data.SqlServerCe.3.5": // SQL 2005 Compact Edition Data Provider 3.5
					break;
				// The invariant name is passed so the generic dialog can create that provider's
				// connection string builder.
				default : // .NET Compatible data providers
					{
						NetProviderImportDialog netProviderImportDialog = null;
                        if (selectedDatasourceInvariantName == Provider)
						{
							netProviderImportDialog = new NetProviderImportDialog(selectedDatasourceInvariantName, ConnectionString, AllowSavingCredentials, enableAllowSavingCredentials);
                        }
						else
						{
							netProviderImportDialog = new NetProviderImportDialog(selectedDatasourceInvariantName, AllowSavingCredentials, enableAllowSavingCredentials);
                        }
						netProviderImportDialog.ShowDialog(this);
						if (netProviderImportDialog.DialogResult == DialogResult.OK) {
							ConnectionString = netProviderImportDialog.ConnectionString;
							Provider = selectedDatasourceInvariantName;
							if (enableAllowSavingCredentials) {
								AllowSavingCredentials = netProviderImportDialog.AllowSavingCredentials;
							}
							connectionStringSelected = true;
						}
						break;
					}
			}
			// Caches the confirmed result under the display name, shows the masked string, and
			// enables OK.
			if (connectionStringSelected) {
				this.cachedProviderInformation[providerNames[selectedIndex]] = new ProviderInformation(ConnectionString, Provider, AllowSavingCredentials);
				connectionStringTextBox.Text = HidePassword(ConnectionString);
				this.okButton.Enabled = true;
			}
			else {
				// The sub-dialog was cancelled: a cached entry keeps OK enabled, because
				// SelectedIndexChanged has already loaded it into the current state; otherwise the
				// state is cleared.
				if (cachedProviderInformation.ContainsKey((string)datasourceListBox.SelectedItem)) {
					okButton.Enabled = true;
				} else {
					SetProviderInformation(null, null, false);
					connectionStringTextBox.Text = Resources.DatabaseImport_NoConnectionDefined;
					this.okButton.Enabled = false;
				}
			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e) {
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// Help button was hit, display help page.
		/// </summary>
		/// <param name="sender">Original sender.</param>
		/// <param name="e">Event Arguments.</param>
		private void helpButton_Click(object sender, System.EventArgs e) {            
			// Displaying help topic.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));            
		}
		/// <summary>
		/// Sets selected item from list as default.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void datasourceListBox_SelectedIndexChanged(object sender, EventArgs e) {
			// Loads this row's cached configuration if there is one; otherwise it clears the state
			// and disables OK, leaving Configure as the only way forward.
			if (datasourceListBox.SelectedIndices.Count > 0) {
				ProviderInformation value;
				if (this.cachedProviderInformation.TryGetValue((string)datasourceListBox.SelectedItem, out value)) {
					SetProviderInformation(value.ConnectionString, value.Provider, value.AllowSavingCredentials);
					connectionStringTextBox.Text = HidePassword(ConnectionString);
					this.okButton.Enabled = true;
				} else {
					SetProviderInformation(null, null, false);
					connectionStringTextBox.Text = Resources.DatabaseImport_NoConnectionDefined;
					this.okButton.Enabled = false;
				}
				this.configureButton.Enabled = true;
			} else {
				// No selection: the state is cleared and both OK and Configure are disabled.
				SetProviderInformation(null, null, false);
                    this.connectionStringTextBox.Text = Resources.DatabaseImport_NoConnectionDefined;
				this.configureButton.Enabled = false;
				this.okButton.Enabled = false;
			}
		}

		/// <summary>
		/// Sets all three values together; Provider must be current before HidePassword runs,
		/// because HidePassword chooses its builder from it.
		/// </summary>
		private void SetProviderInformation(string connectionString, string provider, bool allowSavingCredentials) {
            this.ConnectionString = connectionString;
			this.Provider = provider;
			this.AllowSavingCredentials = allowSavingCredentials;
		}

        /// <summary>
        /// Parses the string with the provider's own builder when Provider is known, otherwise with
        /// a generic builder. It then replaces the value of every key that upper-cases to PWD or
        /// PASSWORD with ten asterisks, so a "Password=secret" entry comes back with ten asterisks
        /// as its value.
        /// </summary>
        private string HidePassword(string connectionString) {
            DbConnectionStringBuilder builder = null;
            if (this.Provider != null) {
                builder = DbProviderFactories.GetFactory(this.Provider).CreateConnectionStringBuilder();
            }
            else {
                builder = new DbConnectionStringBuilder();
            }

            builder.ConnectionString = connectionString;
            string[] protectedParameters = { "PWD", "PASSWORD" };
            // The keys are copied first because the loop writes to the builder while walking them.
            foreach (string key in new System.Collections.ArrayList(builder.Keys)) {
                foreach (string s in protectedParameters) {
                    if (key.ToUpper(Localization.CurrentCulture).Equals(s)) {
                        builder[key] = "**********";
                    }
                }
            }
            return builder.ConnectionString;
        }

		/// <summary>
		/// The empty array exempts no control from the access-key adjustment.
		/// </summary>
		protected override void OnLoad(System.EventArgs e) {
			base.OnLoad(e);
			Elteno.Dxp.Forms.Framework.Utilities.AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this, new Control[] { });
		}

        #region Dispose

        protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
            Justification = "Unable to reduce dependences for now. Resolving high coupling issues will take a long time.")]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseImportDialog));
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.datasourceListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
            this.connectionStringLabel = new System.Windows.Forms.Label();
            this.connectionStringTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.configureButton = new System.Windows.Forms.Button();
            this.dataSourceTypeLabel = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new DxpHelpProvider();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // datasourceListBox
            // 
            this.datasourceListBox.FormattingEnabled = true;
            resources.ApplyResources(this.datasourceListBox, "datasourceListBox");
            this.datasourceListBox.Name = "datasourceListBox";
            this.datasourceListBox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.datasourceListBox_MouseDoubleClick);
            this.datasourceListBox.SelectedIndexChanged += new System.EventHandler(this.datasourceListBox_SelectedIndexChanged);
            // 
            // connectionStringLabel
            // 
            resources.ApplyResources(this.connectionStringLabel, "connectionStringLabel");
            this.connectionStringLabel.Name = "connectionStringLabel";
            // 
            // connectionStringTextBox
            // 
            resources.ApplyResources(this.connectionStringTextBox, "connectionStringTextBox");
            this.connectionStringTextBox.Name = "connectionStringTextBox";
            this.connectionStringTextBox.ReadOnly = true;
            // 
            // configureButton
            // 
            resources.ApplyResources(this.configureButton, "configureButton");
            this.configureButton.Name = "configureButton";
            this.configureButton.UseVisualStyleBackColor = true;
            this.configureButton.Click += new System.EventHandler(this.configureButton_Click);
            // 
            // dataSourceTypeLabel
            // 
            resources.ApplyResources(this.dataSourceTypeLabel, "dataSourceTypeLabel");
            this.dataSourceTypeLabel.Name = "dataSourceTypeLabel";
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // DatabaseImportDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.configureButton);
            this.Controls.Add(this.connectionStringTextBox);
            this.Controls.Add(this.connectionStringLabel);
            this.Controls.Add(this.datasourceListBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.dataSourceTypeLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DatabaseImportDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Immutable snapshot of one confirmed configuration, stored in cachedProviderInformation
		/// and read back on selection changes.
		/// </summary>
		private class ProviderInformation {
			private readonly string connectionString;
			private readonly string provider;
			private readonly bool allowSavingCredentials;

			public ProviderInformation(string connectionString, string provider, bool allowSavingCredentials) {
				this.connectionString = connectionString;
				this.provider = provider;
				this.allowSavingCredentials = allowSavingCredentials;
			}

			public string ConnectionString {
				get { return connectionString; }
			}

			public string Provider {
				get { return provider; }
			}

			public bool AllowSavingCredentials {
				get { return allowSavingCredentials; }
			}
		}
	}
}
