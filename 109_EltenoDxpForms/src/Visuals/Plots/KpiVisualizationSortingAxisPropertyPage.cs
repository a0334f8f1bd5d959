using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	/// <summary>
	/// Represents the sorting axis property page for the KPI visualization.
	/// </summary>
	[DesignTimeVisible(false), DoNotUseOutsideAssembly]
	internal class KpiVisualizationSortingAxisPropertyPage : PropertyPage {
		private readonly KpiVisualization model;
		private System.ComponentModel.IContainer components;
		private AxisTrayControl sortAxisTrayControl;
		private Label yAxisLabel;
		private Label sortInfoLabel;

		/// <summary>
		/// Initializes a new instance of the <see cref="KpiVisualizationSortingAxisPropertyPage" />
		/// </summary>
		private KpiVisualizationSortingAxisPropertyPage() {
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KpiVisualizationSortingAxisPropertyPage" /> class
		/// </summary>
		////<param name="model">the model to use</param>
		////<param name="topicId">the default help topic</param>
		public KpiVisualizationSortingAxisPropertyPage(KpiVisualization model, string topicId)
			: base(topicId) {
			this.model = model;
			InitializeComponent();

			sortAxisTrayControl.AutoSize = false;
			// The tray is bound through a new PlotColumnExpressionAdapter over the sort column
			// rather than through an axis; the two flags are passed as they stand.
			sortAxisTrayControl.Init(new PlotColumnExpressionAdapter(this.model.SortColumn, true, false));
		}


		private void KpiVisualizationSortingAxisPropertyPageResize(object sender, EventArgs e) {
			// Caps the info label's width at the page width less 13 pixels; a height of 0 means no
			// height limit, so the text wraps onto more lines as the page narrows. A page 300 wide
			// gives a label at most 287 wide.
			sortInfoLabel.MaximumSize = new Size(Width - 13, 0);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KpiVisualizationSortingAxisPropertyPage));
			this.sortAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.yAxisLabel = new System.Windows.Forms.Label();
			this.sortInfoLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// sortAxisTrayControl
			// 
			this.sortAxisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.sortAxisTrayControl, "sortAxisTrayControl");
			this.sortAxisTrayControl.BackColor = System.Drawing.Color.White;
			this.sortAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.sortAxisTrayControl.Centered = false;
			this.sortAxisTrayControl.DisplayExpression = false;
			this.sortAxisTrayControl.ExcludeExpressionAlias = false;
			this.sortAxisTrayControl.Name = "sortAxisTrayControl";
			this.sortAxisTrayControl.PreventDrag = false;
			this.sortAxisTrayControl.ShowBorder = true;
			this.sortAxisTrayControl.ShowCumulativeSum = false;
			this.sortAxisTrayControl.Vertical = false;
			// 
			// yAxisLabel
			// 
			resources.ApplyResources(this.yAxisLabel, "yAxisLabel");
			this.yAxisLabel.Name = "yAxisLabel";
			// 
			// sortInfoLabel
			// 
			resources.ApplyResources(this.sortInfoLabel, "sortInfoLabel");
			this.sortInfoLabel.Name = "sortInfoLabel";
			// 
			// KpiVisualizationSortingAxisPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.sortInfoLabel);
			this.Controls.Add(this.sortAxisTrayControl);
			this.Controls.Add(this.yAxisLabel);
			this.Name = "KpiVisualizationSortingAxisPropertyPage";
			this.Resize += new System.EventHandler(this.KpiVisualizationSortingAxisPropertyPageResize);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
