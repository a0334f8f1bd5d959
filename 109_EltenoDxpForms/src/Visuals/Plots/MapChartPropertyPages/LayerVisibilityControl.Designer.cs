using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	partial class LayerVisibilityControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (LayerVisibilityControl));
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.trackBar = new Elteno.Dxp.Forms.Components.TrackBarWithTwoThumbs();
			this.layerTextLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.trackBar, 1, 0);
			this.tableLayoutPanel.Controls.Add(this.layerTextLabel, 0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// trackBar
			// 
			resources.ApplyResources(this.trackBar, "trackBar");
			this.trackBar.Name = "trackBar";
			// 
			// layerTextLabel
			// 
			resources.ApplyResources(this.layerTextLabel, "layerTextLabel");
			this.layerTextLabel.AutoEllipsis = true;
			this.layerTextLabel.Name = "layerTextLabel";
			// 
			// LayerVisibilityControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "LayerVisibilityControl";
			this.tableLayoutPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private TableLayoutPanel tableLayoutPanel;
		private TrackBarWithTwoThumbs trackBar;
		private Label layerTextLabel;
	}
}
