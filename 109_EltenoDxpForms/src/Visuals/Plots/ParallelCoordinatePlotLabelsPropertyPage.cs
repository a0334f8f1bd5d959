/*
 * Binds the label settings of a ParallelCoordinatePlot to a WinForms property page with two check
 * boxes, three radio buttons and a numeric box. The constructor registers UpdateControls for
 * changes to the four label properties and then calls it once. From there, OnUpdateControls copies
 * the plot's values into the controls. Each control's change handler writes back to the plot, but
 * returns early while IsUpdating is true, so values pushed in during a refresh are not written
 * back. Handlers also compare before assigning, so only differing values reach the plot.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// Property page for the ParallelCoordinatePlot
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal class ParallelCoordinatePlotLabelsPropertyPage : PropertyPage
    {
        #region Fields

        /// <summary>
        /// The plot this page reads from and writes to; set only by the public constructor and
        /// cleared in Dispose.
        /// </summary>
        private ParallelCoordinatePlot plot;
        private System.ComponentModel.IContainer components;
        private GroupBox showInLabelsGroupBox;
        private CheckBox ShowLabels;
        private CheckBox ShowLineLabels;
        private GroupBox showLabelsForGroupBox;
        private RadioButton radioButtonAll;
        private RadioButton radioButtonNone;
        private RadioButton radioButtonMarked;
        private Label label2;
        private NumericUpDown MaxNumberOfLabels;

        #endregion

        #region ctor

        /// <summary>
        /// Builds the controls without a plot or an event registration.
        /// </summary>
        private ParallelCoordinatePlotLabelsPropertyPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of ParallelCoordinatePlotLabelsPropertyPage
        /// </summary>
        public ParallelCoordinatePlotLabelsPropertyPage(ParallelCoordinatePlot plot, string topicId)
            : base(topicId)
        {
            // Runs before InitializeComponent and the event registration, so a null plot fails
            // before any controls exist.
            Robustness.ValidateArgumentNotNull("plot", plot);

            this.plot = plot;

            InitializeComponent();

            // Changes to any of these four properties, including ones made outside this page,
            // cause the controls to be refreshed from the plot.
            EventManager.AddEventHandler(new ExternalEventHandler(this.UpdateControls), Trigger.CreatePropertyTrigger(this.plot, 
                ParallelCoordinatePlot.PropertyNames.ShowLineLabels, 
                ParallelCoordinatePlot.PropertyNames.ShowMarkerLabels,
                ParallelCoordinatePlot.PropertyNames.LabelVisibility,
                ParallelCoordinatePlot.PropertyNames.MaxNumberOfLabels));

            // Fills the controls with the plot's current values right away, rather than waiting
            // for the first property change.
            this.UpdateControls();
        }
        #endregion

        #region OnUpdateControls

        /// <summary>
        /// Releases resources used by the component.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
                // Drops the plot reference so the disposed page no longer holds the plot.
                this.plot = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called by the framework when the control should update itself
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

            this.ShowLabels.Checked = this.plot.ShowMarkerLabels;
            this.ShowLineLabels.Checked = this.plot.ShowLineLabels;
            // InitializeComponent sets the box's Maximum to 200, and NumericUpDown throws
            // ArgumentOutOfRangeException for a Value outside its range, so a plot value above 200
            // fails here.
            this.MaxNumberOfLabels.Value = this.plot.MaxNumberOfLabels;
            // Each of the three LabelVisibility values checks exactly one button; any other value
            // leaves all three unchecked.
            this.radioButtonAll.Checked = (this.plot.LabelVisibility == LabelVisibility.All);
            this.radioButtonMarked.Checked = (this.plot.LabelVisibility == LabelVisibility.Marked);
            this.radioButtonNone.Checked = (this.plot.LabelVisibility == LabelVisibility.None);

            // The "show labels for" group is disabled only when both label kinds are off; for
            // example, unchecked markers with checked lines keeps it enabled.
            if (!this.ShowLabels.Checked && !this.ShowLineLabels.Checked)
            {
                this.showLabelsForGroupBox.Enabled = false;
            }
            else
            {
                this.showLabelsForGroupBox.Enabled = true;
            }
        }
        #endregion

        private void ShowLabels_CheckedChanged(object sender, EventArgs e)
        {
            // Skips writes caused by OnUpdateControls filling the controls from the plot.
            if (this.IsUpdating)
            {
                return;
            }

            // Assigns only on a real difference, so an unchanged value does not set the property
            // again.
            if (this.plot.ShowMarkerLabels != this.ShowLabels.Checked)
            {
                this.plot.ShowMarkerLabels = this.ShowLabels.Checked;
            }
        }

        private void MaxNumberOfLabels_ValueChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            // The decimal value is cast to int before both the comparison and the assignment.
            if (this.plot.MaxNumberOfLabels != (int)this.MaxNumberOfLabels.Value)
            {
                this.plot.MaxNumberOfLabels = (int)this.MaxNumberOfLabels.Value;
            }
        }

        private void ShowLineLabels_CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            // Same compare-then-assign pattern as the marker labels check box.
            if (this.plot.ShowLineLabels != this.ShowLineLabels.Checked)
            {
                this.plot.ShowLineLabels = this.ShowLineLabels.Checked;
            }
        }

        private void radioButtonAll_CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            // Sets All without reading this button's own Checked state.
            if (this.plot.LabelVisibility != LabelVisibility.All)
            {
                this.plot.LabelVisibility = LabelVisibility.All;
            }
        }

        private void radioButtonMarked_CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            // Sets Marked without reading this button's own Checked state.
            if (this.plot.LabelVisibility != LabelVisibility.Marked)
            {
                this.plot.LabelVisibility = LabelVisibility.Marked;
            }
        }

        private void radioButtonNone_CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            // Sets None without reading this button's own Checked state.
            if (this.plot.LabelVisibility != LabelVisibility.None)
            {
                this.plot.LabelVisibility = LabelVisibility.None;
            }
        }
                
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParallelCoordinatePlotLabelsPropertyPage));
            this.showInLabelsGroupBox = new System.Windows.Forms.GroupBox();
            this.ShowLabels = new System.Windows.Forms.CheckBox();
            this.ShowLineLabels = new System.Windows.Forms.CheckBox();
            this.showLabelsForGroupBox = new System.Windows.Forms.GroupBox();
            this.radioButtonAll = new System.Windows.Forms.RadioButton();
            this.radioButtonNone = new System.Windows.Forms.RadioButton();
            this.radioButtonMarked = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.MaxNumberOfLabels = new System.Windows.Forms.NumericUpDown();
            this.showInLabelsGroupBox.SuspendLayout();
            this.showLabelsForGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MaxNumberOfLabels)).BeginInit();
            this.SuspendLayout();
            // 
            // showInLabelsGroupBox
            // 
            this.showInLabelsGroupBox.Controls.Add(this.ShowLabels);
            this.showInLabelsGroupBox.Controls.Add(this.ShowLineLabels);
            resources.ApplyResources(this.showInLabelsGroupBox, "showInLabelsGroupBox");
            this.showInLabelsGroupBox.Name = "showInLabelsGroupBox";
            this.showInLabelsGroupBox.TabStop = false;
            // 
            // ShowLabels
            // 
            resources.ApplyResources(this.ShowLabels, "ShowLabels");
            this.ShowLabels.Name = "ShowLabels";
            this.ShowLabels.UseVisualStyleBackColor = true;
            this.ShowLabels.CheckedChanged += new System.EventHandler(this.ShowLabels_CheckedChanged);
            // 
            // ShowLineLabels
            // 
            resources.ApplyResources(this.ShowLineLabels, "ShowLineLabels");
            this.ShowLineLabels.Name = "ShowLineLabels";
            this.ShowLineLabels.UseVisualStyleBackColor = true;
            this.ShowLineLabels.CheckedChanged += new System.EventHandler(this.ShowLineLabels_CheckedChanged);
            // 
            // showLabelsForGroupBox
            // 
            this.showLabelsForGroupBox.Controls.Add(this.radioButtonAll);
            this.showLabelsForGroupBox.Controls.Add(this.radioButtonNone);
            this.showLabelsForGroupBox.Controls.Add(this.radioButtonMarked);
            resources.ApplyResources(this.showLabelsForGroupBox, "showLabelsForGroupBox");
            this.showLabelsForGroupBox.Name = "showLabelsForGroupBox";
            this.showLabelsForGroupBox.TabStop = false;
            // 
            // radioButtonAll
            // 
            resources.ApplyResources(this.radioButtonAll, "radioButtonAll");
            this.radioButtonAll.Name = "radioButtonAll";
            this.radioButtonAll.UseVisualStyleBackColor = true;
            this.radioButtonAll.CheckedChanged += new System.EventHandler(this.radioButtonAll_CheckedChanged);
            // 
            // radioButtonNone
            // 
            resources.ApplyResources(this.radioButtonNone, "radioButtonNone");
            this.radioButtonNone.Name = "radioButtonNone";
            this.radioButtonNone.UseVisualStyleBackColor = true;
            this.radioButtonNone.CheckedChanged += new System.EventHandler(this.radioButtonNone_CheckedChanged);
            // 
            // radioButtonMarked
            // 
            resources.ApplyResources(this.radioButtonMarked, "radioButtonMarked");
            this.radioButtonMarked.Name = "radioButtonMarked";
            this.radioButtonMarked.UseVisualStyleBackColor = true;
            this.radioButtonMarked.CheckedChanged += new System.EventHandler(this.radioButtonMarked_CheckedChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // MaxNumberOfLabels
            // 
            resources.ApplyResources(this.MaxNumberOfLabels, "MaxNumberOfLabels");
            this.MaxNumberOfLabels.Maximum = new decimal(new int[] {
            200,
            0,
            0,
            0});
            this.MaxNumberOfLabels.Name = "MaxNumberOfLabels";
            this.MaxNumberOfLabels.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.MaxNumberOfLabels.ValueChanged += new System.EventHandler(this.MaxNumberOfLabels_ValueChanged);
            // 
            // ParallelCoordinatePlotLabelsPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.MaxNumberOfLabels);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.showLabelsForGroupBox);
            this.Controls.Add(this.showInLabelsGroupBox);
            this.Name = "ParallelCoordinatePlotLabelsPropertyPage";
            this.showInLabelsGroupBox.ResumeLayout(false);
            this.showInLabelsGroupBox.PerformLayout();
            this.showLabelsForGroupBox.ResumeLayout(false);
            this.showLabelsForGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MaxNumberOfLabels)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
