/*
 * Lets the user edit a treemap's hierarchy axis: the constructor binds an axis tray control to the
 * plot's hierarchy axis, and a settings button opens an advanced-settings dialog on that same
 * axis.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Filters;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class TreemapHierarchyPropertyPage : PropertyPage {
		private Elteno.Dxp.Application.Visuals.TreemapHierarchyAxis axis;
		private System.ComponentModel.IContainer components;
		private AxisTrayControl axisTrayControl;
		private Label hierarchyByLabel;
		private Button settingsButton;

		/// <summary>
		/// Builds the controls only, with no axis bound and no tray initialisation.
		/// </summary>
		private TreemapHierarchyPropertyPage() {
			InitializeComponent();
		}

		public TreemapHierarchyPropertyPage(Treemap plot, string topicId)
			: base(topicId) {
			axis = plot.HierarchyAxis;
			InitializeComponent();
			// Set after InitializeComponent, so it overrides any AutoSize value the resources
			// applied.
			axisTrayControl.AutoSize = false;
			// Must follow InitializeComponent, which creates the tray control.
			this.axisTrayControl.Init(axis);
			UpdateControls();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
					components = null;
				}

				axis = null;
			}

			base.Dispose(disposing);
		}

		protected override void OnUpdateControls() {
			base.OnUpdateControls();
		}

		private void settingsButton_Click(object sender, EventArgs e) {
			// The dialog edits the same axis the tray is bound to.
			AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.axis);
			dialog.ShowDialog(this);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreemapHierarchyPropertyPage));
			this.axisTrayControl = new AxisTrayControl();
			this.hierarchyByLabel = new Label();
			this.settingsButton = new Button();
			this.SuspendLayout();
			// 
			// axisTrayControl
			// 
			this.axisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControl, "axisTrayControl");
			this.axisTrayControl.BackColor = Color.White;
			this.axisTrayControl.BorderColor = SystemColors.ActiveBorder;
			this.axisTrayControl.Centered = false;
			this.axisTrayControl.Name = "axisTrayControl";
			this.axisTrayControl.ShowBorder = true;
			this.axisTrayControl.Vertical = false;
			// 
			// hierarchyByLabel
			// 
			resources.ApplyResources(this.hierarchyByLabel, "hierarchyByLabel");
			this.hierarchyByLabel.Name = "hierarchyByLabel";
			// 
			// settingsButton
			// 
			resources.ApplyResources(this.settingsButton, "settingsButton");
			this.settingsButton.Name = "settingsButton";
			this.settingsButton.UseVisualStyleBackColor = true;
			this.settingsButton.Click += new EventHandler(this.settingsButton_Click);
			// 
			// TreemapHierarchyPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.settingsButton);
			this.Controls.Add(this.hierarchyByLabel);
			this.Controls.Add(this.axisTrayControl);
			this.Name = "TreemapHierarchyPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}
}
