/*
 * Combines an axis tray bound to the pie's sector size axis with an embedded
 * ScatterPlotMarkerSizePropertyPage for the plot's scatter layer. The constructor builds the tray,
 * then places the child page directly below it and relabels its two texts for pie sectors. The
 * page keeps no reference to the plot and registers no triggers itself. Any updating is left to
 * the tray and the child page.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;


namespace Elteno.Dxp.Forms.Visuals.Plots {
    /// <summary>
    /// Property page for the size settings of a pie chart.
    /// </summary>
    [DoNotUseOutsideAssembly, System.ComponentModel.DesignTimeVisible(false)]
    internal class PieChartSizePropertyPage : PropertyPage {
        private IContainer components;
        private Label sectorSizeLabel;
        private AxisTrayControl sectorSizeAxisTrayControl;

        private PieChartSizePropertyPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the PieChartSizePropertyPage class.
        /// </summary>
        public PieChartSizePropertyPage(PieChart plot, string topicId)
            : base(topicId) {

            Robustness.ValidateArgumentNotNull("plot", plot);

            InitializeComponent();

            // Keeps the tray at its resource-defined size, so its Bottom is fixed when the child
            // page is placed below it.
            sectorSizeAxisTrayControl.AutoSize = false;
            // The as cast passes null rather than throwing if SectorSizeAxis does not implement
            // IDataAxis.
            sectorSizeAxisTrayControl.Init(
                plot.SectorSizeAxis as IDataAxis);

            // Shares this page's topicId and is bound to the plot's scatter layer rather than to
            // the pie chart itself.
            ScatterPlotMarkerSizePropertyPage childControl = new ScatterPlotMarkerSizePropertyPage(plot.ScatterLayer, topicId);
            // Position and width are computed once from the current layout; the anchors then
            // stretch the child with the page on resize.
            childControl.Top = sectorSizeAxisTrayControl.Bottom;
            childControl.Left = 0;
            childControl.Width = this.Width;
            childControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            // Replaces the child's marker size captions with the pie chart texts from Resources.
            childControl.MarkerSizeText = Resources.PieChartSizeText;
            childControl.MarkerSizeByText = Resources.PieChartSizeByText;

            // Once added to Controls, the child is disposed together with this page by the base
            // Control disposal.
            this.Controls.Add(childControl);
        }

        /// <summary>
        /// Releases the resources used by the PieChartSizePropertyPage.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PieChartSizePropertyPage));
            this.sectorSizeLabel = new Label();
            this.sectorSizeAxisTrayControl = new AxisTrayControl();
            this.SuspendLayout();
            // 
            // sectorSizeLabel
            // 
            resources.ApplyResources(this.sectorSizeLabel, "sectorSizeLabel");
            this.sectorSizeLabel.Name = "sectorSizeLabel";
            // 
            // sectorSizeAxisTrayControl
            // 
            this.sectorSizeAxisTrayControl.AllowDrop = true;
            resources.ApplyResources(this.sectorSizeAxisTrayControl, "sectorSizeAxisTrayControl");
            this.sectorSizeAxisTrayControl.BackColor = Color.White;
            this.sectorSizeAxisTrayControl.BorderColor = SystemColors.ActiveBorder;
            this.sectorSizeAxisTrayControl.Centered = false;
            this.sectorSizeAxisTrayControl.Name = "sectorSizeAxisTrayControl";
            this.sectorSizeAxisTrayControl.ShowBorder = true;
            this.sectorSizeAxisTrayControl.Vertical = false;
            // 
            // PieChartSizePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.sectorSizeLabel);
            this.Controls.Add(this.sectorSizeAxisTrayControl);
            this.Name = "PieChartSizePropertyPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
