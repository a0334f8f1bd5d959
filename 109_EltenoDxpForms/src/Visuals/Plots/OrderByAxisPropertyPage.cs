/*
 * Lets the user edit an OrderByAxis: the tray control shows the axis, and a checkbox toggles its
 * Reversed property. The constructor refreshes the page through UpdateControls once, and again
 * whenever Reversed or the plot expression changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// Property page to control the ordering of a visualization category
    /// </summary>
    [DesignTimeVisible(false), DoNotUseOutsideAssembly]
    internal class OrderByAxisPropertyPage : PropertyPage
    {
        private readonly OrderByAxis axis;
        private IContainer components;
        private AxisTrayControl axisTrayControl;
        private Label columnsLabel;
        private CheckBox reversedCheckBox;

        /// <summary>
        /// Create a new property page for a category/row/column
        /// </summary>
        public OrderByAxisPropertyPage(OrderByAxis groupByAxis, string topicId)
            : base(topicId)
        {
            axis = groupByAxis;
            InitializeComponent();

            axisTrayControl.AutoSize = false;

            axisTrayControl.Init(axis);

            var reversedTrigger = Trigger.CreatePropertyTrigger(axis, OrderByAxis.PropertyNames.Reversed, Axis.PropertyNames.PlotExpression);

            EventManager.AddEventHandler(UpdateControls, reversedTrigger);
            UpdateControls();
        }

        /// <summary>
        /// Leaves the axis unset and registers no trigger.
        /// </summary>
        private OrderByAxisPropertyPage()
        {
            InitializeComponent();
        }

        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            // Reversing applies only to a valid, non-empty plot expression, so the checkbox is
            // disabled otherwise.
            reversedCheckBox.Enabled = axis.PlotExpression.IsValid && !axis.PlotExpression.IsEmpty;
            reversedCheckBox.Checked = axis.Reversed;
        }

        private void ReversedCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // Skipped while the page refreshes, so setting Checked in OnUpdateControls does not
            // write the value back to the axis.
            if (!IsUpdating)
            {
                axis.Reversed = reversedCheckBox.Checked;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OrderByAxisPropertyPage));
            axisTrayControl = new AxisTrayControl();
            columnsLabel = new Label();
            reversedCheckBox = new CheckBox();
            SuspendLayout();
            // 
            // axisTrayControl
            // 
            axisTrayControl.AllowDrop = true;
            resources.ApplyResources(axisTrayControl, "axisTrayControl");
            axisTrayControl.BackColor = Color.White;
            axisTrayControl.BorderColor = SystemColors.ActiveBorder;
            axisTrayControl.Centered = false;
            axisTrayControl.DisplayExpression = false;
            axisTrayControl.ExcludeExpressionAlias = false;
            axisTrayControl.Name = "axisTrayControl";
            axisTrayControl.PreventDrag = false;
            axisTrayControl.ShowBorder = true;
            axisTrayControl.ShowCumulativeSum = false;
            axisTrayControl.Vertical = false;
            // 
            // columnsLabel
            // 
            resources.ApplyResources(columnsLabel, "columnsLabel");
            columnsLabel.Name = "columnsLabel";
            // 
            // reversedCheckBox
            // 
            resources.ApplyResources(reversedCheckBox, "reversedCheckBox");
            reversedCheckBox.Name = "reversedCheckBox";
            reversedCheckBox.UseVisualStyleBackColor = true;
            reversedCheckBox.CheckedChanged += ReversedCheckBoxCheckedChanged;
            // 
            // OrderByAxisPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            Controls.Add(reversedCheckBox);
            Controls.Add(columnsLabel);
            Controls.Add(axisTrayControl);
            Name = "OrderByAxisPropertyPage";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
