using System.ComponentModel;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// This class represents the PropertyPage for the measures.
	/// </summary>
    [DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class HeatMapMeasuresPropertyPage : PropertyPage
	{
		private System.ComponentModel.IContainer components = null;

		#region Constructors
		/// <summary>
		/// Constructor needed for designer support.
		/// </summary>
		private HeatMapMeasuresPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="heatMap">The heat map to show measure properties for.</param>
		/// <param name="topicId">The help topic ID.</param>
		public HeatMapMeasuresPropertyPage(HeatMap heatMap, string topicId)
			: base(topicId)
		{
            InitializeComponent();
		    // With a null heat map, the page is still built but the tray is never bound.
		    if (heatMap == null)
		    {
		        return;
		    }
		    
		    // The tray works through an adapter over the heat map's measure axis, not on the axis
		    // directly.
		    PlotAxisExpressionAdapter adapter = new PlotAxisExpressionAdapter(heatMap.MeasureAxis);
		    
			// Must set AutoSize to False before changing the size
            this.axisTrayControl.AutoSize = false;
			this.axisTrayControl.Init(adapter);

        }
		#endregion
		#region Overriden methods
		/// <summary>
		/// Disposes managed and unmanaged resources.
		/// </summary>
		/// <param name="disposing"> true uninitializes managed resources, false does not. </param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
				components = null;
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		private AxisTrayControl axisTrayControl;
		private System.Windows.Forms.Label columnsLabel;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeatMapMeasuresPropertyPage));
			this.axisTrayControl = new AxisTrayControl();
			this.columnsLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// axisTrayControl
			// 
			this.axisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControl, "axisTrayControl");
			this.axisTrayControl.BackColor = System.Drawing.Color.White;
			this.axisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.axisTrayControl.Centered = false;
			this.axisTrayControl.Name = "axisTrayControl";
			this.axisTrayControl.ShowBorder = true;
			this.axisTrayControl.Vertical = false;
			// 
			// columnsLabel
			// 
			resources.ApplyResources(this.columnsLabel, "columnsLabel");
			this.columnsLabel.Name = "columnsLabel";
			// 
			// HeatMapMeasuresPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.columnsLabel);
			this.Controls.Add(this.axisTrayControl);
			this.MinimumSize = new System.Drawing.Size(350, 280);
			this.Name = "HeatMapMeasuresPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
