/*
 * Edits a connection string for any ADO.NET provider named by invariant name. It creates that
 * provider's DbConnectionStringBuilder, wraps it in ConnectionStringBuilderPropertyGridAdapter,
 * and shows it in a PropertyGrid so each builder key becomes an editable row whose edits go
 * straight into the builder. Each edit refreshes a preview with the password masked; OK copies the
 * builder's string into ConnectionString and the checkbox into AllowSavingCredentials. The
 * constructors chain: controls and tooltip first, then the credential checkbox, then an empty
 * builder, then an optional existing string.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.Import.Database {
    internal class NetProviderImportDialog : Form {

        #region Fields
        
        private string provider;
        private string connectionString;
        private bool allowSavingCredentials;

        private ConnectionStringBuilderPropertyGridAdapter properties;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.PropertyGrid connectionPropertyGrid;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button helpButton;
        private DxpHelpProvider helpProvider;
        private Elteno.Dxp.Forms.Components.ToolTipWithProvider toolTipWithProvider;
        private System.Windows.Forms.TableLayoutPanel saveCredentialsTableLayoutPanel;
        private System.Windows.Forms.PictureBox saveCredentialsNotificationIcon;
        private System.Windows.Forms.CheckBox allowSavingCredentialsCheckBox;

        #endregion

        #region constructors
        
        /// <summary>
        /// The tooltip text is supplied through the ProvideToolTip event each time it is requested,
        /// and is tied to the information icon beside the checkbox.
        /// </summary>
        public NetProviderImportDialog() {
			InitializeComponent();
            
            saveCredentialsNotificationIcon.Image = SharedComponents.Properties.Resources.Information_16x16;
            toolTipWithProvider.Control = saveCredentialsNotificationIcon;
            toolTipWithProvider.ProvideToolTip +=
                (sender, args) => args.Tooltip = Resources.DataImport_SaveCredentialsNotificationToolTip;
		}

		public NetProviderImportDialog(bool allowSavingCredentials, bool enableAllowSavingCredentials)
			: this() {
			// With enabling off, the flag is false and the disabled checkbox stays unchecked, so
			// okButton_Click also reads false.
			this.allowSavingCredentials = enableAllowSavingCredentials ? allowSavingCredentials : false;
			this.allowSavingCredentialsCheckBox.Enabled = enableAllowSavingCredentials;
			this.allowSavingCredentialsCheckBox.Checked = this.allowSavingCredentials;			
		}

		public NetProviderImportDialog(string provider, bool allowSavingCredentials, bool enableAllowSavingCredentials)
			: this(allowSavingCredentials, enableAllowSavingCredentials) {
			// Must be set before PopulateConnectionProperties, which creates the factory from it.
			this.provider = provider;
			PopulateConnectionProperties();
        }

		public NetProviderImportDialog(string provider, string connectionString, bool allowSavingCredentials, bool enableAllowSavingCredentials)
			: this(provider, allowSavingCredentials, enableAllowSavingCredentials) {

			// Replaces the empty builder only if the string parses; on ArgumentException the empty
			// builder from the chained constructor stays in the grid.
			DbConnectionStringBuilder cb = DbProviderFactories.GetFactory(this.provider).CreateConnectionStringBuilder();
			try {
				cb.ConnectionString = connectionString;
				properties = new ConnectionStringBuilderPropertyGridAdapter(cb);
				this.connectionPropertyGrid.SelectedObject = properties;
			} catch (ArgumentException) {
			}
		}

        #endregion

        #region methods;

		private void PopulateConnectionProperties() {
			DbConnectionStringBuilder cb = DbProviderFactories.GetFactory(this.provider).CreateConnectionStringBuilder();
			properties = new ConnectionStringBuilderPropertyGridAdapter(cb);
			this.connectionPropertyGrid.SelectedObject = properties;			
		}  

        #endregion   

        #region properties;
        /// <summary>
        /// Null until OK is clicked; okButton_Click is the only place it is set.
        /// </summary>
        public string ConnectionString {
            get {
                return connectionString;
            }
            private set {
                connectionString = value;
            }
        }

        public bool AllowSavingCredentials {
            get {
                return allowSavingCredentials;
            }
        }
		#endregion

        #region Designer events

        /// <summary>
        /// Replaces each case-insensitive "Password=" value, up to the next semicolon or the end,
        /// with seven U+25CF bullets while keeping the key and terminator. For example, "Data
        /// Source=db;Password=abc;User ID=u" previews as "Data Source=db;Password=●●●●●●●;User
        /// ID=u". The preview is only written here, so it stays empty until a property is edited.
        /// </summary>
        private void connectionPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"(Password=)[^;]*(;|$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
            string p = new string('\u25CF', 7);
            string preview = r.Replace(properties.ConnectionString, "$1" + p + "$2");
            textBox1.Text = preview;
        }

		/// <summary>
		/// Takes the builder's current string and the checkbox state; both stay unset if the dialog
		/// is cancelled.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e) {
			this.ConnectionString = properties.ConnectionString;
			this.allowSavingCredentials = this.allowSavingCredentialsCheckBox.Checked;

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Help button was hit, display help page.
		/// </summary>
		/// <param name="sender">Original sender.</param>
		/// <param name="e">Event Arguments.</param>
		private void helpButton_Click(object sender, EventArgs e) {
			// Displaying help topic.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

        #endregion

        #region Dispose

        /// <summary>
        /// The disposed container includes toolTipWithProvider, which InitializeComponent
        /// constructs with it.
        /// </summary>
        protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

        #region Windows Form Designer generated code

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Unable to reduce dependencies.")]
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetProviderImportDialog));
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.connectionPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new DxpHelpProvider();
            this.saveCredentialsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.saveCredentialsNotificationIcon = new System.Windows.Forms.PictureBox();
            this.allowSavingCredentialsCheckBox = new System.Windows.Forms.CheckBox();
            this.toolTipWithProvider = new Elteno.Dxp.Forms.Components.ToolTipWithProvider(this.components);
            this.saveCredentialsTableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.saveCredentialsNotificationIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // connectionPropertyGrid
            // 
            resources.ApplyResources(this.connectionPropertyGrid, "connectionPropertyGrid");
            this.connectionPropertyGrid.Name = "connectionPropertyGrid";
            this.connectionPropertyGrid.ToolbarVisible = false;
            this.connectionPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.connectionPropertyGrid_PropertyValueChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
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
            // saveCredentialsTableLayoutPanel
            // 
            resources.ApplyResources(this.saveCredentialsTableLayoutPanel, "saveCredentialsTableLayoutPanel");
            this.saveCredentialsTableLayoutPanel.Controls.Add(this.saveCredentialsNotificationIcon, 0, 0);
            this.saveCredentialsTableLayoutPanel.Controls.Add(this.allowSavingCredentialsCheckBox, 1, 0);
            this.saveCredentialsTableLayoutPanel.Name = "saveCredentialsTableLayoutPanel";
            this.helpProvider.SetShowHelp(this.saveCredentialsTableLayoutPanel, ((bool)(resources.GetObject("saveCredentialsTableLayoutPanel.ShowHelp"))));
            // 
            // saveCredentialsNotificationIcon
            // 
            resources.ApplyResources(this.saveCredentialsNotificationIcon, "saveCredentialsNotificationIcon");
            this.saveCredentialsNotificationIcon.Cursor = System.Windows.Forms.Cursors.Default;
            this.saveCredentialsNotificationIcon.Name = "saveCredentialsNotificationIcon";
            this.helpProvider.SetShowHelp(this.saveCredentialsNotificationIcon, ((bool)(resources.GetObject("saveCredentialsNotificationIcon.ShowHelp"))));
            this.saveCredentialsNotificationIcon.TabStop = false;
            // 
            // allowSavingCredentialsCheckBox
            // 
            resources.ApplyResources(this.allowSavingCredentialsCheckBox, "allowSavingCredentialsCheckBox");
            this.allowSavingCredentialsCheckBox.Name = "allowSavingCredentialsCheckBox";
            this.helpProvider.SetShowHelp(this.allowSavingCredentialsCheckBox, ((bool)(resources.GetObject("allowSavingCredentialsCheckBox.ShowHelp"))));
            this.allowSavingCredentialsCheckBox.UseVisualStyleBackColor = true;
            // 
            // toolTipWithProvider
            // 
            this.toolTipWithProvider.Control = null;
            // 
            // NetProviderImportDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.saveCredentialsTableLayoutPanel);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.connectionPropertyGrid);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NetProviderImportDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.saveCredentialsTableLayoutPanel.ResumeLayout(false);
            this.saveCredentialsTableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.saveCredentialsNotificationIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}

    /// <summary>
    /// Presents a connection string builder to a PropertyGrid. Each builder key appears as a
    /// property, and GetPropertyOwner hands the builder to the grid as the edited object. The other
    /// members pass true to TypeDescriptor, so it uses default reflection rather than calling back
    /// into this descriptor.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ConnectionStringBuilderPropertyGridAdapter : ICustomTypeDescriptor {
        private DbConnectionStringBuilder dbConnectionStringBuilder;

        public ConnectionStringBuilderPropertyGridAdapter(DbConnectionStringBuilder dbConnectionStringBuilder) {
            Robustness.ValidateArgumentNotNull("dbConnectionStringBuilder", dbConnectionStringBuilder);
            this.dbConnectionStringBuilder = dbConnectionStringBuilder;
        }

        /// <summary>
        /// Read live from the builder, so it reflects every grid edit made so far.
        /// </summary>
        public string ConnectionString {
            get {
                return dbConnectionStringBuilder.ConnectionString;
            }
        }

        public string GetComponentName() {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public EventDescriptor GetDefaultEvent() {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public string GetClassName() {
            return TypeDescriptor.GetClassName(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes) {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents() {
            return TypeDescriptor.GetEvents(this, true);
        }

        public TypeConverter GetConverter() {
            return TypeDescriptor.GetConverter(this, true);
        }

        public object GetPropertyOwner(PropertyDescriptor pd) {
            return dbConnectionStringBuilder;
        }

        public AttributeCollection GetAttributes() {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public object GetEditor(Type editorBaseType) {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        /// <summary>
        /// No property is preselected in the grid.
        /// </summary>
        public PropertyDescriptor GetDefaultProperty() {
            return null;
        }

        /// <summary>
        /// Forwards with an empty filter array.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() {
            return ((ICustomTypeDescriptor)this).GetProperties(new Attribute[0]);
        }

        /// <summary>
        /// Builds one descriptor per builder key; the attributes filter is ignored.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) {

            System.Collections.ArrayList properties = new System.Collections.ArrayList();
            foreach (string key in this.dbConnectionStringBuilder.Keys) {
                object value;
                // Writes the empty string back into the builder, so this changes the builder
                // itself and not only the grid view.
                if (this.dbConnectionStringBuilder.TryGetValue(key, out value) && value == null) {
                    // Force constructor considers null an invalid default value.
                    this.dbConnectionStringBuilder[key] = string.Empty;
                }

                properties.Add(new ConnectionStringBuilderPropertyDescriptor(this.dbConnectionStringBuilder, key));
            }
            // Converts the untyped list into the typed array the collection constructor takes.
            return new PropertyDescriptorCollection(
                (PropertyDescriptor[])properties.ToArray(typeof(PropertyDescriptor)));
        }
    }
}
