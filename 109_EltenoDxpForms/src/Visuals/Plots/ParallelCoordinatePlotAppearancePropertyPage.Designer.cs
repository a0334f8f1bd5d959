using System;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using SR = Elteno.Dxp.Forms.Properties.Resources;
using System.ComponentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// Contains the appearance property page for the <see cref="Elteno.Dxp.Application.Visuals.ParallelCoordinatePlot"/>.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    class ParallelCoordinatePlotAppearancePropertyPage : PropertyPage
    {
        readonly Elteno.Dxp.Application.Visuals.ParallelCoordinatePlot plot;
        IDisposable transparencyHandler;

        /// <summary>
        /// For designer support only.
        /// </summary>
        ParallelCoordinatePlotAppearancePropertyPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new property page.
        /// </summary>
        /// <param name="plot">The plot to edit.</param>
        /// <param name="topicId">The topicId to get help on.</param>
        public ParallelCoordinatePlotAppearancePropertyPage(Elteno.Dxp.Application.Visuals.ParallelCoordinatePlot plot, string topicId)
            : base(topicId)
        {
            Robustness.ValidateArgumentNotNull("plot", plot);

            this.plot = plot;

            InitializeComponent();
            this.LineWidthNumericUpDown.Left = this.label1.Right + 6;

            // Add trigger to listen for changes affecting dialog controls.
            EventManager.AddEventHandler(UpdateControls,
                Elteno.Dxp.Framework.DocumentModel.Trigger.CreateCompositeTrigger(new Trigger[] {
                        Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(plot, new PropertyName[] {
                                Elteno.Dxp.Application.Visuals.ParallelCoordinatePlot.PropertyNames.LineWidth,
                                Elteno.Dxp.Application.Visuals.ParallelCoordinatePlot.PropertyNames.BreakOnEmpty,
                                Elteno.Dxp.Application.Visuals.Visualization.PropertyNames.UseSeparateColorForMarkedItems,
                            }),
                            Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(plot.Columns, new PropertyName[] {
                                    Elteno.Dxp.Application.Visuals.ParallelCoordinatePlotColumnCollection.PropertyNames.ManualZoom,
                                })
                    }
                ));

            transparencyHandler = new VisualizationTransparencyTrackBarValueSynchronizer(this.plot, this.transparencyTrackBar);

            UpdateControls();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();

                if (transparencyHandler != null)
                    transparencyHandler.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates the dialog based on the document and its state.
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

            LineWidthNumericUpDown.Value = plot.LineWidth;
            BreakOnEmptyCheckBox.Checked = plot.BreakOnEmpty;
            this.showColumnZoomSliderCheckBox.Checked = plot.Columns.ManualZoom;
            useSeparateColorForMarkedItems.Checked = plot.UseSeparateColorForMarkedItems;
        }

        void LineWidthNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;

            plot.LineWidth = (int)LineWidthNumericUpDown.Value;
        }

        void BreakOnEmptyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;

            plot.BreakOnEmpty = BreakOnEmptyCheckBox.Checked;
        }

        void showColumnZoomSliderCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;

            plot.Columns.ManualZoom = showColumnZoomSliderCheckBox.Checked;
        }

        void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
                return;

            this.plot.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
        }

        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParallelCoordinatePlotAppearancePropertyPage));
            this.LineWidthNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.BreakOnEmptyCheckBox = new System.Windows.Forms.CheckBox();
            this.showColumnZoomSliderCheckBox = new System.Windows.Forms.CheckBox();
            this.transparencyLabel = new System.Windows.Forms.Label();
            this.transparencyTrackBar = new System.Windows.Forms.TrackBar();
            this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.LineWidthNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // LineWidthNumericUpDown
            // 
            resources.ApplyResources(this.LineWidthNumericUpDown, "LineWidthNumericUpDown");
            this.LineWidthNumericUpDown.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.LineWidthNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.LineWidthNumericUpDown.Name = "LineWidthNumericUpDown";
            this.LineWidthNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.LineWidthNumericUpDown.ValueChanged += new System.EventHandler(this.LineWidthNumericUpDown_ValueChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // BreakOnEmptyCheckBox
            // 
            resources.ApplyResources(this.BreakOnEmptyCheckBox, "BreakOnEmptyCheckBox");
            this.BreakOnEmptyCheckBox.Name = "BreakOnEmptyCheckBox";
            this.BreakOnEmptyCheckBox.UseVisualStyleBackColor = true;
            this.BreakOnEmptyCheckBox.CheckedChanged += new System.EventHandler(this.BreakOnEmptyCheckBox_CheckedChanged);
            // 
            // showColumnZoomSliderCheckBox
            // 
            resources.ApplyResources(this.showColumnZoomSliderCheckBox, "showColumnZoomSliderCheckBox");
            this.showColumnZoomSliderCheckBox.Name = "showColumnZoomSliderCheckBox";
            this.showColumnZoomSliderCheckBox.UseVisualStyleBackColor = true;
            this.showColumnZoomSliderCheckBox.CheckedChanged += new System.EventHandler(this.showColumnZoomSliderCheckBox_CheckedChanged);
            // 
            // transparencyLabel
            // 
            resources.ApplyResources(this.transparencyLabel, "transparencyLabel");
            this.transparencyLabel.Name = "transparencyLabel";
            // 
            // transparencyTrackBar
            // 
            resources.ApplyResources(this.transparencyTrackBar, "transparencyTrackBar");
            this.transparencyTrackBar.LargeChange = 10;
            this.transparencyTrackBar.Maximum = 100;
            this.transparencyTrackBar.Name = "transparencyTrackBar";
            this.transparencyTrackBar.TickFrequency = 10;
            this.transparencyTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            // 
            // useSeparateColorForMarkedItems
            // 
            resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
            this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
            this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
            this.useSeparateColorForMarkedItems.CheckedChanged += new System.EventHandler(this.UseSeparateColorForMarkedItemsCheckedChanged);
            // 
            // ParallelCoordinatePlotAppearancePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Controls.Add(this.transparencyLabel);
            this.Controls.Add(this.transparencyTrackBar);
            this.Controls.Add(this.showColumnZoomSliderCheckBox);
            this.Controls.Add(this.BreakOnEmptyCheckBox);
            this.Controls.Add(this.LineWidthNumericUpDown);
            this.Controls.Add(this.label1);
            this.Name = "ParallelCoordinatePlotAppearancePropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.LineWidthNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Controls

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NumericUpDown LineWidthNumericUpDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox BreakOnEmptyCheckBox;
        private System.Windows.Forms.CheckBox showColumnZoomSliderCheckBox;
        private System.Windows.Forms.Label transparencyLabel;
        private System.Windows.Forms.TrackBar transparencyTrackBar;
        private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;

        #endregion
    }
}
