using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// A property editoring page where an a group by axis can be specified.
    /// </summary>
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal class AggregationPropertyPage : PropertyPage
    {
        /// <summary>
        /// A method that can decide if the group by page should be enabled or not.
        /// </summary>
        /// <returns>True if the group by page should be enabled, false if it should be disabled.</returns>
        public delegate bool EnabledCompute();

        #region Private fields

        private IDataAxis axis;

        private Visualization plot;
        /// <summary>
        /// The default always returns true, so pages built with the three-argument constructor are
        /// always enabled.
        /// </summary>
        private readonly EnabledCompute enabledCompute = () => { return true; };

        #endregion Private fields



        #region Form designer controls

        private IContainer components;
        private AxisTrayControl axisTrayControl;
        private Label groupByLabel;
        private Label textBoxLabel;
        private MultilineTextbox groupByTextBox;

        #endregion Form designer controls

        /// <summary>
        /// Constructor that takes a number of parameters.
        /// </summary>
        /// <param name="plot">Plot to get the current data table from.</param>
        /// <param name="groupByAxis">Axis group by all other axes.</param>
        /// <param name="topicId">Id for help topic.</param>
        public AggregationPropertyPage(Visualization plot, IDataAxis groupByAxis, string topicId)
            : base(topicId)
        {
            this.axis = groupByAxis;
            this.plot = plot;
            this.Init();
        }

        /// <summary>
        /// Constructor that takes a number of parameters.
        /// </summary>
        /// <param name="plot">Plot to get the current data table from.</param>
        /// <param name="groupByAxis">Axis group by all other axes.</param>
        /// <param name="topicId">Id for help topic.</param>
        /// <param name="enabledTrigger">The trigger that should cause an update the help text.</param>
        /// <param name="enabledCompute">A method that can control if the group by page should be disabled.</param>
        public AggregationPropertyPage(
            Visualization plot,
            IDataAxis groupByAxis,
            string topicId,
            Trigger enabledTrigger,
            EnabledCompute enabledCompute)
            : base(topicId)
        {
            this.axis = groupByAxis;
            this.plot = plot;

            // Only this overload validates its arguments. Plot is used in Init without a check in
            // either constructor.
            Robustness.ValidateArgumentNotNull("enabledTrigger", enabledTrigger);
            Robustness.ValidateArgumentNotNull("enabledCompute", enabledCompute);

            this.enabledCompute = enabledCompute;
            // The enabled trigger re-runs UpdateControls, so Enabled follows enabledCompute
            // whenever the trigger fires.
            this.EventManager.AddEventHandler(this.UpdateControls, enabledTrigger);

            this.Init();
        }

        /// <summary>
        /// The designer constructor does not call Init, so axis and plot stay null in that
        /// instance.
        /// </summary>
        private AggregationPropertyPage()
        {
            this.InitializeComponent();
        }

        private void Init()
        {
            // The public constructors do not chain to the private one, so InitializeComponent must
            // run here before the tray is configured.
            this.InitializeComponent();
            this.axisTrayControl.AutoSize = false;
            this.axisTrayControl.Init(axis);
            // The grouping text is rebuilt after each rebuild of the plot's data model, so it
            // follows axis changes.
            this.EventManager.AddEventHandler(this.UpdateControls, plot.PlotDataModel.BuildTrigger);
            this.UpdateControls();
        }

        /// <summary>
        /// Clean up all resources
        /// </summary>
        /// <param name="disposing">true if the object should free based on <see cref="IDisposable"/> pattern, otherwise false</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                    this.components = null;
                }
                this.plot = null;
                this.axis = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Override to specify how to update the controls when changes are made.
        /// We need to override this method to update the list of aggregated columns.
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

            // Enabled is recomputed before the text is rebuilt, on every update.
            this.Enabled = this.enabledCompute();
            this.UpdateTextBoxString();
        }

        /// <summary>
        /// Updates the text in the text box.
        /// </summary>
        private void UpdateTextBoxString()
        {
            // The text is cleared and rebuilt from scratch. If no other non-empty categorical axis
            // exists, the box stays empty.
            this.groupByTextBox.Text = string.Empty;

            // When the axis expression contains a row number, nothing is aggregated, so an
            // explanation is shown instead of a list.
            if (!this.axis.PlotExpressionParsed.ContainsRowNumber())
            {
                DataTable dataTable = ((INodeContext)this.axis).GetService<VisualizationData>().DataTableReference;

                foreach (PlotDataAxisConfiguration currentAxis in this.plot.DataConfiguration.CategoricalNonEmptyAxisConfigurations)
                {
                    // The comparison is by reference, so only the group-by axis itself is left
                    // out.
                    if (!ReferenceEquals(currentAxis, axis))
                    {
                        // For line charts, the axis named "X" is left out of the list.
                        if (!(this.plot is LineChart) || currentAxis.Name != "X")
                        {
                            string newLine = currentAxis.DisplayName + Resources.ColonWithSpaceStringForDisplay + GetAxisExpression(currentAxis, dataTable);

                            // Each entry ends with a line break, so the text keeps a trailing
                            // newline.
                            this.groupByTextBox.Text += newLine + "\r\n";
                        }
                    }
                }


                // Parallel coordinate plots and line charts describe grouping in terms of lines,
                // and all other plots in terms of markers.
                if ((this.plot is ParallelCoordinatePlot) || (this.plot is LineChart))
                {
                    this.groupByLabel.Text = Resources.LinesGroupByLabel;
                }
                else
                {
                    this.groupByLabel.Text = Resources.MarkersGroupByLabel;
                }
            }
            else
            {
                if ((this.plot is ParallelCoordinatePlot) || (this.plot is LineChart))
                {
                    //There are no aggregated axes, set a label that says so.
                    this.groupByTextBox.Text =
                        Resources.GroupByNoAggregationLines + Environment.NewLine +
                        Resources.GroupByEnableAggregationLines;

                    this.groupByLabel.Text = Resources.LinesGroupByLabel;
                }
                else
                {
                    //There are no aggregated axes, set a label that says so.
                    this.groupByTextBox.Text =
                        Resources.GroupByNoAggregationMarkers + Environment.NewLine +
                        Resources.GroupByEnableAggregationMarkers;

                    this.groupByLabel.Text = Resources.MarkersGroupByLabel;
                }
            }
        }

        private static string GetAxisExpression(PlotDataAxisConfiguration axis, DataTable dataTable)
        {
            // Joins the display names of the axis expressions, for example two expressions A and B
            // give "A, B". An axis with no expressions gives an empty string after the colon.
            string[] columnNames = new string[axis.Expressions.Count];
            int i = 0;
            foreach (var current in axis.Expressions)
            {
                columnNames[i] = current.GetDisplayName(dataTable, false, false, null);
                i++;
            }

            return string.Join(", ", columnNames);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AggregationPropertyPage));
            this.axisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.groupByLabel = new System.Windows.Forms.Label();
            this.textBoxLabel = new System.Windows.Forms.Label();
            this.groupByTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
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
            // groupByLabel
            // 
            resources.ApplyResources(this.groupByLabel, "groupByLabel");
            this.groupByLabel.Name = "groupByLabel";
            // 
            // textBoxLabel
            // 
            resources.ApplyResources(this.textBoxLabel, "textBoxLabel");
            this.textBoxLabel.Name = "textBoxLabel";
            // 
            // groupByTextBox
            // 
            resources.ApplyResources(this.groupByTextBox, "groupByTextBox");
            this.groupByTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.groupByTextBox.Name = "groupByTextBox";
            this.groupByTextBox.ReadOnly = true;
            this.groupByTextBox.TabStop = false;
            // 
            // AggregationPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupByTextBox);
            this.Controls.Add(this.textBoxLabel);
            this.Controls.Add(this.groupByLabel);
            this.Controls.Add(this.axisTrayControl);
            this.Name = "AggregationPropertyPage";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Windows Form Designer generated code
    }
}
