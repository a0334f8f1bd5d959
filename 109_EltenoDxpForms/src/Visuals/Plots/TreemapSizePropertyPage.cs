/*
 * Property page with a single drop tray bound to a treemap's size axis, placed under a label;
 * layout and texts come from resources.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	/// <summary>
	/// Property page that binds the treemap's size axis to a drop tray.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class TreemapSizePropertyPage : PropertyPage {
		private Elteno.Dxp.Application.Visuals.TreemapSizeAxis axis;
		private System.ComponentModel.IContainer components;
		private AxisTrayControl axisTrayControl;
		private Label sizeByLabel;

		/// <summary>
		/// Parameterless constructor for the designer only; axis stays null.
		/// </summary>
		private TreemapSizePropertyPage() {
			InitializeComponent();
		}

		public TreemapSizePropertyPage(Treemap plot, string topicId)
			: base(topicId) {
			// Read before InitializeComponent; the tray is bound to this axis right after.
			axis = plot.SizeAxis;
			InitializeComponent();
			// Set after InitializeComponent so it overrides any AutoSize value applied from
			// resources.
			axisTrayControl.AutoSize = false;
			// Binds the tray to the size axis; AutoSize is already off at this point, so the size
			// from resources is kept.
			this.axisTrayControl.Init(axis);
			UpdateControls();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
					components = null;
				}

				// Drops the axis reference together with the components.
				axis = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Adds nothing to the base refresh.
		/// </summary>
		protected override void OnUpdateControls() {
			base.OnUpdateControls();
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreemapSizePropertyPage));
			this.axisTrayControl = new AxisTrayControl();
			this.sizeByLabel = new Label();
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
			// sizeByLabel
			// 
			resources.ApplyResources(this.sizeByLabel, "sizeByLabel");
			this.sizeByLabel.Name = "sizeByLabel";
			// 
			// TreemapSizePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.sizeByLabel);
			this.Controls.Add(this.axisTrayControl);
			this.Name = "TreemapSizePropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}
}
