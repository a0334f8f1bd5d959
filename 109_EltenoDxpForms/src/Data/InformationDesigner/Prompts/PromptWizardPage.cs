/*
 * Wraps one prompt device's editor control as a wizard page with a header label, the editor panel
 * and an include-null check box. The page keeps its Back, Next and Finish buttons in step with the
 * device's validity and with the owning PromptWizard's position. It recomputes them when the page
 * is shown and whenever the device raises DataChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Framework;

using Elteno.Dxp.Framework.ApplicationModel;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Prompts {
	#region Class: PromptWizardPage

	/// <summary>
	/// Represents a control page in the promp wizard
	/// </summary>
	[DesignTimeVisible(false)]
	internal class PromptWizardPage : WizardPageBase {
		#region Vars

		/// <summary>
		/// The device edited on this page; its IsValid gates Next and Finish.
		/// </summary>
		private PromptDeviceBase promptDevice;
		/// <summary>
		/// Owning wizard, read for HasNextPage and HasPreviousPage.
		/// </summary>
		private PromptWizard promptWizard;
		private IContainer components;
		private CheckBox includeNullCheckBox;
		private DxpHelpProvider helpProvider;
		private Panel promptDevicePanel;
		private Label promptHeaderLabel;

		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor. Don't use.
		/// </summary>
		private PromptWizardPage()
			: base() {
			this.InitializeComponent();
		}

		internal PromptWizardPage(Control content, PromptDeviceBase promptDevice, PromptWizard promptWizard)
			:this() {

			// promptDevice is dereferenced below without a check, so it must also be non-null.
			Robustness.ValidateArgumentNotNull("content", content);

			this.promptDevicePanel.Controls.Add(content);
			// Fill docking makes the editor resize with the page.
			content.Dock = DockStyle.Fill;
			this.promptDevice = promptDevice;
			this.promptDevice.DataChanged += new EventHandler<PromptDeviceBase.DataChangedEventArgs>(promptDevice_DataChanged);
			this.promptWizard = promptWizard;

			//now check if we should enable or disable the include null check box based on the device
			this.includeNullCheckBox.Enabled = promptDevice.SupportsNullCondition;

			// Checked is set before the handler is attached, so the initial value is not written
			// back to the device. When the device does not support null conditions, the box stays
			// disabled and has no handler.
			if (this.includeNullCheckBox.Enabled) {
				this.includeNullCheckBox.Checked = promptDevice.IncludeNullCondition;
				this.includeNullCheckBox.CheckedChanged += new EventHandler(includeNullCheckBox_CheckedChanged);
			}
		}
		#endregion

		#region Private Methods
		private void includeNullCheckBox_CheckedChanged(object sender, EventArgs e) {
			// Copies the check box state straight into the device.
			this.promptDevice.IncludeNullCondition = this.includeNullCheckBox.Checked;
		}

		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PromptWizardPage));
			this.includeNullCheckBox = new CheckBox();
			this.helpProvider = new DxpHelpProvider();
			this.promptDevicePanel = new Panel();
			this.promptHeaderLabel = new Label();
			this.controlsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// controlsPanel
			// 
			this.controlsPanel.Controls.Add(this.promptHeaderLabel);
			this.controlsPanel.Controls.Add(this.promptDevicePanel);
			this.controlsPanel.Controls.Add(this.includeNullCheckBox);
			// 
			// includeNullCheckBox
			// 
			resources.ApplyResources(this.includeNullCheckBox, "includeNullCheckBox");
			this.includeNullCheckBox.Name = "includeNullCheckBox";
			this.includeNullCheckBox.UseVisualStyleBackColor = true;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// promptDevicePanel
			// 
			resources.ApplyResources(this.promptDevicePanel, "promptDevicePanel");
			this.promptDevicePanel.Name = "promptDevicePanel";
			// 
			// promptHeaderLabel
			// 
			resources.ApplyResources(this.promptHeaderLabel, "promptHeaderLabel");
			this.promptHeaderLabel.Name = "promptHeaderLabel";
			// 
			// PromptWizardPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.Name = "PromptWizardPage";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.controlsPanel.ResumeLayout(false);
			this.controlsPanel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		#region Overrides

		/// <summary>
		/// Show the page
		/// </summary>
		public override void ShowPage() {
			// The base runs first, then the title and buttons are set. Next needs a valid device
			// and a later page; Finish needs a valid device on the last page. At most one of them
			// is enabled, and both are off while the device is invalid.
			base.ShowPage();

			//Set the title
			string name = this.promptDevice.ParameterTitle;
			this.promptHeaderLabel.Text = Localization.Format(Resources.PromptWizardPage_Title, name);

			//should we enable the back button
			this.BackButtonEnabled = this.promptWizard.HasPreviousPage;
			//should we enable the next button
			this.NextButtonEnabled = this.promptDevice.IsValid && this.promptWizard.HasNextPage;
			//should we enable the finish button
			this.FinishButtonEnabled = this.promptDevice.IsValid && !this.promptWizard.HasNextPage; 
			this.Focus();
		}

		/// <summary>
		/// Show the page back
		/// </summary>
		public override void ShowPageBack() {
			base.ShowPageBack();
			this.Focus();  
		}

		/// <summary>
		/// Rechecks Next and Finish after every device data change, using the same rules as
		/// ShowPage; Back is left unchanged.
		/// </summary>
		private void promptDevice_DataChanged(object sender, PromptDeviceBase.DataChangedEventArgs arg) {
			this.NextButtonEnabled = this.promptDevice.IsValid && this.promptWizard.HasNextPage;
			this.FinishButtonEnabled = this.promptDevice.IsValid && !this.promptWizard.HasNextPage;
		}

		/// <summary>
		/// Retrive data to send to next page.
		/// </summary>
		/// <returns></returns>
		public override WizardPageDataDictionary DataForNextPage() {
			// Adds nothing to the base class's data exchange between pages.
			return base.DataForNextPage();
		}

		/// <summary>
		/// Receive data from the previous page
		/// </summary>
		/// <param name="obj"></param>
		public override void DataFromPreviousPage(WizardPageDataDictionary obj) {
			base.DataFromPreviousPage(obj);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

	}
	#endregion

}
