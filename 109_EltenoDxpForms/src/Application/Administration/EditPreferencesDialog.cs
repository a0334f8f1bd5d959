/*
 * Shows a PreferencesControl for one group's preferences. Callers set Group and PreferenceManager,
 * which the dialog stores and passes on to the control, may set a location, show the dialog, and
 * then read Preferences back from the control. OK and Cancel only close the dialog with the
 * DialogResult the designer code gives them; Help opens the help provider's topic for this dialog.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Preferences.Administration;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Administration
{
	[DoNotUseOutsideAssembly]
	internal class EditPreferencesDialog : Form
	{
		Elteno.Dxp.Framework.UserDirectory.Group group;
		PreferenceAdministrationManager preferenceManager;

		#region Enclosed

        /// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Button cancelButton;
		private Button okButton;
		private Button helpButton;
		private HelpProvider helpProvider;
		private ErrorProvider errorProvider;
		private PreferencesControl preferencesControl;

		#endregion

		/// <summary>
		/// Gets or set the group on which the editor is to operate of the group.
		/// </summary>
		public Elteno.Dxp.Framework.UserDirectory.Group Group
		{
			get { return this.group; }
			set
			{
				// Passing the value on keeps the control and the dialog in step, so the setter
				// should run before the dialog is shown.
				this.group = value;
                this.preferencesControl.Group = value;
			}
		}

		public PreferenceAdministrationManager PreferenceManager
		{
			get { return this.preferenceManager; }

			set
			{
				this.preferenceManager = value;
                this.preferencesControl.PreferenceManager = value;
			}
		}

		/// <summary>
		/// A read-only pass-through to the control's list; the dialog keeps no list of its own.
		/// </summary>
		public IList<PreferenceBase> Preferences
		{
			get
			{
				return this.preferencesControl.Preferences;
			}
		}

		#region Constructor(s)

		/// <summary>
		/// Default constructor.
		/// </summary>
		public EditPreferencesDialog()
		{
			InitializeComponent();
		}

		#endregion

		#region Event Handlers

		private void helpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		#endregion

        /// <summary>
        /// Passes the list on to the control, which decides what the integers select.
        /// </summary>
        internal void SetPreferenceLocation(List<int> location)
        {
            this.preferencesControl.SetPreferenceLocation(location);
        }

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The errorProvider is created with components as its container, so it is disposed
				// along with it.
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditPreferencesDialog));
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.preferencesControl = new PreferencesControl();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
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
            // preferencesControl
            // 
            this.preferencesControl.Group = null;
            resources.ApplyResources(this.preferencesControl, "preferencesControl");
            this.preferencesControl.Name = "preferencesControl";
            this.preferencesControl.PreferenceManager = null;
            this.preferencesControl.ReadOnly = false;
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // EditPreferencesDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.preferencesControl);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditPreferencesDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
