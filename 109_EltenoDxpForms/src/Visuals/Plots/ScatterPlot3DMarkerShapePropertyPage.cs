/*
 * Lets the user pick, for a 3D scatter plot's shape axis, either one fixed marker shape or shapes
 * mapped from a column. The mode is derived from whether the axis plot expression is empty.
 * OnUpdateControls enables the fixed shape combo box in one mode and the scheme list and settings
 * button in the other. Changes to the axis default shape, shape map, expression or row mapper call
 * UpdateControls, so edits made here or in the axis tray flow back into the controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using System.ComponentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// Property page to set marker shape for a 3D scatter plot
    /// </summary>
    [DesignTimeVisible(false)]
	[DoNotUseOutsideAssemblyAttribute]
    internal class ScatterPlot3DMarkerShapePropertyPage : PropertyPage
    {
        private ScatterPlot3D plot;
        private IContainer components;
        private AxisTrayControl axisTrayControl1;
        private RadioButton modeFixedRadioButton;
        private RadioButton modeByColumnRadioButton;
        private Label shapeSchemeLabel;
        private Button settingsButton;
        private Shape3DComboBox fixedShapeComboBox;
        private Shape3DListView shapeSchemeListView1;

        /// <summary>
        /// Builds the controls only. The shape combo box event, the axis tray and the trigger are
        /// hooked up only by the public constructor.
        /// </summary>
        private ScatterPlot3DMarkerShapePropertyPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new property page.
        /// </summary>
        /// <param name="plot">The scatter plot instance.</param>
        /// <param name="topicId">The topic id for this property page (for use with help).</param>
        public ScatterPlot3DMarkerShapePropertyPage(ScatterPlot3D plot, string topicId) : base(topicId)
        {
            Robustness.ValidateArgumentNotNull("plot", plot);

            this.plot = plot;
            this.InitializeComponent();

            // The tray is bound to the plot's shape axis, which needs the tray created by
            // InitializeComponent first.
            this.axisTrayControl1.AutoSize = false;
            this.axisTrayControl1.Init(plot.ShapeAxis);
            this.fixedShapeComboBox.ShapeChanged += new EventHandler(this.fixedShapeComboBox_ShapeChanged);

            // Hook up event handling
            EventManager.AddEventHandler(
                new ExternalEventHandler(this.UpdateControls), Trigger.CreatePropertyTrigger(
                this.plot.ShapeAxis,
                ShapeAxis3D.PropertyNames.DefaultShape,
                ShapeAxis3D.PropertyNames.ShapeMap,
                Axis.PropertyNames.Expression,
                Axis.PropertyNames.RowMapper));

            // The combo box gets the plot as its service provider before the first UpdateControls
            // call sets its current shape.
            fixedShapeComboBox.ServiceProvider = plot;
            this.UpdateControls();
        }

        protected override void OnUpdateControls()
        {
            this.settingsButton.Enabled = AxisAdvancedSettingsDialog.CanEdit(this.plot.ShapeAxis);

            this.fixedShapeComboBox.CurrentShape = this.plot.ShapeAxis.DefaultShape;

            // The list view is re-initialised from the axis on each refresh, so it reflects shape
            // map changes raised by the trigger.
            this.shapeSchemeListView1.Init(this.plot.ShapeAxis);

            // An empty plot expression means fixed mode: the fixed radio is checked and the combo
            // box enabled, while the list view and settings button are disabled. Any other
            // expression gives the reverse.
            this.modeFixedRadioButton.Checked = this.plot.ShapeAxis.PlotExpression.IsEmpty;
            this.modeByColumnRadioButton.Checked = !this.modeFixedRadioButton.Checked;

            bool byColumn = this.modeByColumnRadioButton.Checked;
            this.fixedShapeComboBox.Enabled = !byColumn;
            // The button needs both the mode and CanEdit. CanEdit is asked again rather than read
            // back from Enabled, which is also false while a parent is disabled.
            this.settingsButton.Enabled = byColumn && AxisAdvancedSettingsDialog.CanEdit(this.plot.ShapeAxis);
            this.shapeSchemeListView1.Enabled = byColumn;
        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }

                this.plot = null;
            }
            base.Dispose(disposing);
        }

        #endregion
        
        #region On Changed

        private void fixedShapeComboBox_ShapeChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            // The chosen shape becomes the axis default shape, and the DefaultShape trigger then
            // refreshes the page.
            this.plot.ShapeAxis.DefaultShape = this.fixedShapeComboBox.CurrentShape;
        }

        private void emptyShapeComboBox_ShapeChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }
        }

        /// <summary>
        /// Both radio buttons share this handler, and it also fires for the button being cleared,
        /// so the branches test which one is now checked.
        /// </summary>
        private void shapeModeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            if (this.modeFixedRadioButton.Checked)
            {
                this.plot.ShapeAxis.Expression = "<>";
            }
            else if (this.modeByColumnRadioButton.Checked)
            {
                //Handled by AxisTray
            }
        }

        private void settingsButton_Click(object sender, EventArgs e)
        {
            // Opens a modal dialog for the shape axis, owned by this page; its result is not read.
            AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.plot.ShapeAxis);
            dialog.ShowDialog(this);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Hooks both radio buttons to one CheckedChanged handler and the settings button to its
        /// Click. The shape combo box is wired in the constructor instead.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ScatterPlot3DMarkerShapePropertyPage));
            this.modeByColumnRadioButton = new RadioButton();
            this.axisTrayControl1 = new AxisTrayControl();
            this.modeFixedRadioButton = new RadioButton();
            this.settingsButton = new Button();
            this.shapeSchemeLabel = new Label();
            this.fixedShapeComboBox = new Shape3DComboBox();
            this.shapeSchemeListView1 = new Shape3DListView();
            this.SuspendLayout();
            // 
            // modeByColumnRadioButton
            // 
            resources.ApplyResources(this.modeByColumnRadioButton, "modeByColumnRadioButton");
            this.modeByColumnRadioButton.Name = "modeByColumnRadioButton";
            this.modeByColumnRadioButton.TabStop = true;
            this.modeByColumnRadioButton.UseVisualStyleBackColor = true;
            this.modeByColumnRadioButton.CheckedChanged += new EventHandler(this.shapeModeRadioButton_CheckedChanged);
            // 
            // axisTrayControl1
            // 
            this.axisTrayControl1.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControl1, "axisTrayControl1");
            this.axisTrayControl1.BackColor = Color.White;
            this.axisTrayControl1.BorderColor = SystemColors.ActiveBorder;
            this.axisTrayControl1.Centered = false;
            this.axisTrayControl1.Name = "axisTrayControl1";
            this.axisTrayControl1.ShowBorder = true;
            this.axisTrayControl1.Vertical = false;
            // 
            // modeFixedRadioButton
            // 
            resources.ApplyResources(this.modeFixedRadioButton, "modeFixedRadioButton");
            this.modeFixedRadioButton.Name = "modeFixedRadioButton";
            this.modeFixedRadioButton.TabStop = true;
            this.modeFixedRadioButton.UseVisualStyleBackColor = true;
            this.modeFixedRadioButton.CheckedChanged += new EventHandler(this.shapeModeRadioButton_CheckedChanged);
            // 
            // settingsButton
            // 
            resources.ApplyResources(this.settingsButton, "settingsButton");
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.UseVisualStyleBackColor = true;
            this.settingsButton.Click += new EventHandler(this.settingsButton_Click);
            // 
            // shapeSchemeLabel
            // 
            resources.ApplyResources(this.shapeSchemeLabel, "shapeSchemeLabel");
            this.shapeSchemeLabel.Name = "shapeSchemeLabel";
            // 
            // fixedShapeComboBox
            // 
            this.fixedShapeComboBox.DrawMode = DrawMode.OwnerDrawFixed;
            this.fixedShapeComboBox.DropDownHeight = 1;
            this.fixedShapeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.fixedShapeComboBox.DropDownWidth = 1;
            this.fixedShapeComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.fixedShapeComboBox, "fixedShapeComboBox");
            this.fixedShapeComboBox.Name = "fixedShapeComboBox";
            // 
            // shapeSchemeListView1
            // 
            resources.ApplyResources(this.shapeSchemeListView1, "shapeSchemeListView1");
            this.shapeSchemeListView1.Name = "shapeSchemeListView1";
            // 
            // ScatterPlot3DMarkerShapePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.settingsButton);
            this.Controls.Add(this.shapeSchemeListView1);
            this.Controls.Add(this.fixedShapeComboBox);
            this.Controls.Add(this.shapeSchemeLabel);
            this.Controls.Add(this.modeByColumnRadioButton);
            this.Controls.Add(this.axisTrayControl1);
            this.Controls.Add(this.modeFixedRadioButton);
            this.Name = "ScatterPlot3DMarkerShapePropertyPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
