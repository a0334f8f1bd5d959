/*
 * Keeps two check boxes and the treemap's ShowLabels and ShowHierarchyHeaders flags in step in
 * both directions. The constructor stores the plot, builds the controls, registers a property
 * trigger so that UpdateControls reruns when either flag changes, and then fills the boxes once. A
 * user toggle goes through a CheckedChanged handler, which writes the flag inside a plot
 * transaction unless the page is updating.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	/// <summary>
	/// Property page with two check boxes that mirror the treemap's ShowLabels and
	/// ShowHierarchyHeaders flags.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class TreemapLabelsPropertyPage : PropertyPage {
		private Elteno.Dxp.Application.Visuals.Treemap plot;
		private System.ComponentModel.IContainer components;
		private CheckBox showHierarchyHeadersCheckBox;
		private CheckBox showLeafNodeLabelsCheckBox;

		/// <summary>
		/// Leaves plot null and registers no trigger; only the controls are built.
		/// </summary>
		public TreemapLabelsPropertyPage()
			: base() {
			InitializeComponent();
		}

		public TreemapLabelsPropertyPage(Elteno.Dxp.Application.Visuals.Treemap plot, string topicId)
			: base(topicId) {
			this.plot = plot;
			InitializeComponent();
			// Refreshes the check boxes whenever either flag changes on the plot, including
			// changes made outside this page.
			EventManager.AddEventHandler(UpdateControls, Trigger.CreatePropertyTrigger(this.plot, Treemap.PropertyNames.ShowHierarchyHeaders, Treemap.PropertyNames.ShowLabels));
			// Must follow InitializeComponent because OnUpdateControls writes to the check boxes;
			// it loads the plot's current flags.
			UpdateControls();
		}

		protected override void OnUpdateControls() {
			// The leaf-node box maps to ShowLabels, and the headers box maps to
			// ShowHierarchyHeaders.
			this.showLeafNodeLabelsCheckBox.Checked = this.plot.ShowLabels;
			this.showHierarchyHeadersCheckBox.Checked = this.plot.ShowHierarchyHeaders;
		}

		private void showHierarchyHeadersCheckBox_CheckedChanged(object sender, System.EventArgs e) {
			// Setting Checked inside OnUpdateControls raises this event; returning here stops the
			// refreshed value from being written back as a new transaction.
			if (this.IsUpdating) {
				return;
			}
			// Each toggle becomes its own transaction on the plot.
			this.plot.Transactions.ExecuteTransaction(delegate {
				this.plot.ShowHierarchyHeaders = this.showHierarchyHeadersCheckBox.Checked;
			});
		}

		private void showLeafNodeLabelsCheckBox_CheckedChanged(object sender, System.EventArgs e) {
			// Uses the same IsUpdating guard as the headers handler to avoid echoing refreshed
			// values back.
			if (this.IsUpdating) {
				return;
			}
			this.plot.Transactions.ExecuteTransaction(delegate {
				this.plot.ShowLabels = this.showLeafNodeLabelsCheckBox.Checked;
			});
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreemapLabelsPropertyPage));
			this.showHierarchyHeadersCheckBox = new CheckBox();
			this.showLeafNodeLabelsCheckBox = new CheckBox();
			this.SuspendLayout();
			// 
			// showHierarchyHeadersCheckBox
			// 
			resources.ApplyResources(this.showHierarchyHeadersCheckBox, "showHierarchyHeadersCheckBox");
			this.showHierarchyHeadersCheckBox.Name = "showHierarchyHeadersCheckBox";
			this.showHierarchyHeadersCheckBox.UseVisualStyleBackColor = true;
			this.showHierarchyHeadersCheckBox.CheckedChanged += new EventHandler(this.showHierarchyHeadersCheckBox_CheckedChanged);
			// 
			// showLeafNodeLabelsCheckBox
			// 
			resources.ApplyResources(this.showLeafNodeLabelsCheckBox, "showLeafNodeLabelsCheckBox");
			this.showLeafNodeLabelsCheckBox.Name = "showLeafNodeLabelsCheckBox";
			this.showLeafNodeLabelsCheckBox.UseVisualStyleBackColor = true;
			this.showLeafNodeLabelsCheckBox.CheckedChanged += new EventHandler(this.showLeafNodeLabelsCheckBox_CheckedChanged);
			// 
			// TreemapLabelsPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.showLeafNodeLabelsCheckBox);
			this.Controls.Add(this.showHierarchyHeadersCheckBox);
			this.Name = "TreemapLabelsPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}
}
