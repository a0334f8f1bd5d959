/*
 * Shows the dendrogram settings of a heat map on a property page, where a combo box switches
 * between two DendrogramPropertiesControl instances: index 0 holds the row tree settings and index
 * 1 the column tree settings. The constructor binds both controls to the plot and picks the
 * starting index from which trees are visible. It also registers UpdateControls against triggers
 * on dendrogram, scale dock, trellis and cyclic properties, so later changes to the plot refresh
 * both controls and the update button. UpdateDendrogramUpdate enables the update button for the
 * selected tree only, and the click recalculates that tree under the ProgressService.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// This class implements the PropertyPage for HeatMap dendrograms.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class HeatMapDendrogramPropertyPage : PropertyPage
	{
		/// <summary>
		/// The heat map whose dendrograms this page edits. It is set only by the public constructor
		/// and cleared in Dispose, and every handler and helper dereferences it.
		/// </summary>
		private Elteno.Dxp.Application.Visuals.HeatMap plot;
		private ComboBox orientationComboBox;
		private Label orientationLabel;
		private DendrogramPropertiesControl rowDendrogramPropertiesControl;
		private DendrogramPropertiesControl columnDendrogramPropertiesControl;
		private Button updateButton;
		private IContainer components = null;

		/// <summary>
		/// Constructor needed for designer support.
		/// </summary>
		private HeatMapDendrogramPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates a new <see cref="HeatMapDendrogramPropertyPage" />.
		/// </summary>
		/// <param name="plot">The heat map to show dendrogram properties for.</param>
		/// <param name="topicId">The help topic ID.</param>
		public HeatMapDendrogramPropertyPage(Elteno.Dxp.Application.Visuals.HeatMap plot, string topicId)
			: base(topicId)
		{
			// The plot is stored and dereferenced right away, so a null plot is rejected here.
			Robustness.ValidateArgumentNotNull("plot", plot);

			this.plot = plot;

			// InitializeComponent creates the two properties controls and the combo box, so it
			// must run before the Init and SelectedIndex calls below.
			InitializeComponent();

			// The second argument is false for the row control and true for the column control,
			// matching combo indexes 0 and 1.
			this.rowDendrogramPropertiesControl.Init(plot, false);
			this.columnDendrogramPropertiesControl.Init(plot, true);

			this.rowDendrogramPropertiesControl.UpdateControls();
			this.columnDendrogramPropertiesControl.UpdateControls();

			// The column settings open first only when the column tree is visible and the row tree
			// is not. For example, both visible or both hidden gives index 0. Setting the index
			// fires SelectedIndexChanged, which sets control visibility and the button state.
			if (this.plot.ColumnDendrogram.Visible && !this.plot.RowDendrogram.Visible)
			{
				this.orientationComboBox.SelectedIndex = 1;
			}
			else
			{ 
				this.orientationComboBox.SelectedIndex = 0;
			}

            // Trellis mode and any trellis axis expression can change IsTrellising, which
            // UpdateDendrogramUpdate reads to disable the button.
            Trigger trellisTrigger = Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(plot.Trellis, Elteno.Dxp.Application.Visuals.Trellis.PropertyNames.TrellisMode),
                Trigger.CreatePropertyTrigger(plot.Trellis.RowAxis, Elteno.Dxp.Application.Visuals.Axis.PropertyNames.PlotExpression),
                Trigger.CreatePropertyTrigger(plot.Trellis.ColumnAxis, Elteno.Dxp.Application.Visuals.Axis.PropertyNames.PlotExpression),
                Trigger.CreatePropertyTrigger(plot.Trellis.PageAxis, Elteno.Dxp.Application.Visuals.Axis.PropertyNames.PlotExpression),
                Trigger.CreatePropertyTrigger(plot.Trellis.PanelAxis, Elteno.Dxp.Application.Visuals.Axis.PropertyNames.PlotExpression));

            // IsCyclic on either tree also feeds the update button state.
            Trigger cyclicTrigger = Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(plot.RowDendrogram,
                Dendrogram.PropertyNames.IsCyclic),
                Trigger.CreatePropertyTrigger(plot.ColumnDendrogram,
                Dendrogram.PropertyNames.IsCyclic)
                );

            // Each tree's trigger also watches the dock of the scale on its own axis: the Y axis
            // for the row tree here, and the X axis for the column tree below.
            Trigger rowDendrogramTrigger = Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(plot.RowDendrogram,
					Dendrogram.PropertyNames.ManualUpdate,
					Dendrogram.PropertyNames.UseDataTable,
					Dendrogram.PropertyNames.ClusteringSettings,
					Dendrogram.PropertyNames.Visible,
					Dendrogram.PropertyNames.LogScale,
                    Dendrogram.PropertyNames.ShowPruningLine,
					Dendrogram.PropertyNames.DendrogramData,
					Dendrogram.PropertyNames.DataTableReference,
					Dendrogram.PropertyNames.PruningColorA,
					Dendrogram.PropertyNames.PruningColorB,
					Dendrogram.PropertyNames.PruningLineColor,
                    Dendrogram.PropertyNames.ManualHierarchicalClusteringOutput),
                Trigger.CreatePropertyTrigger(plot.YAxis.Scale,
                Elteno.Dxp.Application.Visuals.Scale.PropertyNames.Dock)
				);

			Trigger columnDendrogramTrigger = Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(plot.ColumnDendrogram,
					Dendrogram.PropertyNames.ManualUpdate,
					Dendrogram.PropertyNames.UseDataTable,
					Dendrogram.PropertyNames.ClusteringSettings,
					Dendrogram.PropertyNames.Visible,
					Dendrogram.PropertyNames.LogScale,
                    Dendrogram.PropertyNames.ShowPruningLine,
					Dendrogram.PropertyNames.DendrogramData,
					Dendrogram.PropertyNames.DataTableReference,
					Dendrogram.PropertyNames.PruningColorA,
					Dendrogram.PropertyNames.PruningColorB,
					Dendrogram.PropertyNames.PruningLineColor,
                    Dendrogram.PropertyNames.ManualHierarchicalClusteringOutput),
				Trigger.CreatePropertyTrigger(plot.XAxis.Scale,
				Elteno.Dxp.Application.Visuals.Scale.PropertyNames.Dock)
				);
			// All four triggers feed one handler, so a change to any watched property refreshes
			// the whole page.
			EventManager.AddEventHandler(UpdateControls, rowDendrogramTrigger, columnDendrogramTrigger, trellisTrigger, cyclicTrigger);
		}

		#region Overridden methods

		/// <summary>
		/// Disposes managed and unmanaged resources.
		/// </summary>
		/// <param name="disposing"> true uninitializes managed resources, false does not. </param>
		protected override void Dispose(bool disposing)
		{
			// Components and the plot reference are released only on the managed disposing path.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
					components = null;
				}

				plot = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates the controls on this page.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			// The button state is recomputed before the controls are refreshed, using the tree
			// selected at that moment.
			this.UpdateDendrogramUpdate();

			rowDendrogramPropertiesControl.UpdateControls();
			columnDendrogramPropertiesControl.UpdateControls();
		}

        /// <summary>
        /// Navigates to the dendrograms properties (row or column) depending on dendrogram alignment.
        /// </summary>
        /// <param name="context">The Property context.</param>
        protected override void NavigateToCore(PropertyContext context)
        {
            // Only a DendrogramArea target moves the selection. A null context, a null target or
            // any other target type leaves the page as it is.
            if (context == null || context.Target == null || !(context.Target is DendrogramArea))
            {
                return;
            }

            var dendrogram = context.Target as DendrogramArea;
            // A tree area aligned left or right (the row tree) selects index 0 (the row settings).
            // Any other alignment selects index 1 (the column settings).
            if (dendrogram.Alignment == Elteno.Dxp.Application.Visuals.Components.Alignment.Left || dendrogram.Alignment == Elteno.Dxp.Application.Visuals.Components.Alignment.Right)
            {
                this.orientationComboBox.SelectedIndex = 0;
                return;
            }

            this.orientationComboBox.SelectedIndex = 1;
        }

        #endregion

        #region Event Handlers

        private void OrientationComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Exactly one properties control is shown. Any index other than 0 shows the column
			// control.
			if (this.orientationComboBox.SelectedIndex == 0)
			{
				this.rowDendrogramPropertiesControl.Visible = true;
				this.columnDendrogramPropertiesControl.Visible = false;
			}
			else
			{
				this.rowDendrogramPropertiesControl.Visible = false;
				this.columnDendrogramPropertiesControl.Visible = true;
			}

			// The button state depends on the selected tree, so it is recomputed after every
			// switch.
			this.UpdateDendrogramUpdate();
		}

		private void UpdateButton_Click(object sender, EventArgs e)
		{
			// The lambda below captures this tree, so switching the combo box during the run does
			// not change which tree is updated.
			Dendrogram currentDendrogram = this.GetCurrentDendrogram();

			// Without a ProgressService in the plot's context, the click does nothing.
			ProgressService progressService = ((DocumentNode)this.plot).Context.GetService<ProgressService>();
			if (progressService != null)
			{
				try
				{
					// Only CanceledException is swallowed. Any other exception from Update
					// propagates out of the click handler.
					progressService.ExecuteWithProgress(Dendrogram.GetClusteringProgressString(),
															Dendrogram.GetCalculatingPropgressString(),
									(() => { currentDendrogram.Update(); }));
				}
				catch (CanceledException)
				{
					// Do nothing if the user decides to cancel a recalculation.
				}
			}
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Index 0 maps to RowDendrogram; every other index, including -1 when nothing is selected,
		/// maps to ColumnDendrogram.
		/// </summary>
		private Dendrogram GetCurrentDendrogram()
		{
			if (this.orientationComboBox.SelectedIndex == 0)
			{
				return this.plot.RowDendrogram;
			}

			return this.plot.ColumnDendrogram;
		}

		private void UpdateDendrogramUpdate()
		{
			Dendrogram currentDendrogram = this.GetCurrentDendrogram();

			bool visible = currentDendrogram.Visible;
			bool manualUpdate = currentDendrogram.ManualUpdate;
			bool useDataTable = currentDendrogram.UseDataTable;

			// While the plot is trellised, the button is always disabled.
			if (!plot.Trellis.IsTrellising)
			{
				// For example, a visible tree with ManualUpdate on, UseDataTable off and IsCyclic
				// false enables the button. Turning any one of these the other way disables it.
				this.updateButton.Enabled = visible && manualUpdate && !useDataTable && !currentDendrogram.IsCyclic;
			}
			else
			{
				this.updateButton.Enabled = false;
			}
		}		
		#endregion

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
		    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeatMapDendrogramPropertyPage));
			this.orientationComboBox = new System.Windows.Forms.ComboBox();
			this.orientationLabel = new System.Windows.Forms.Label();
			this.rowDendrogramPropertiesControl = new Elteno.Dxp.Forms.Visuals.Plots.DendrogramPropertiesControl();
			this.columnDendrogramPropertiesControl = new Elteno.Dxp.Forms.Visuals.Plots.DendrogramPropertiesControl();
			this.updateButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// orientationComboBox
			// 
			this.orientationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.orientationComboBox.FormattingEnabled = true;
			this.orientationComboBox.Items.AddRange(new object[] {
            resources.GetString("orientationComboBox.Items"),
            resources.GetString("orientationComboBox.Items1")});
			resources.ApplyResources(this.orientationComboBox, "orientationComboBox");
			this.orientationComboBox.Name = "orientationComboBox";
			this.orientationComboBox.SelectedIndexChanged += new System.EventHandler(this.OrientationComboBox_SelectedIndexChanged);
			// 
			// orientationLabel
			// 
			resources.ApplyResources(this.orientationLabel, "orientationLabel");
			this.orientationLabel.Name = "orientationLabel";
			// 
			// rowDendrogramPropertiesControl
			// 
			resources.ApplyResources(this.rowDendrogramPropertiesControl, "rowDendrogramPropertiesControl");
			this.rowDendrogramPropertiesControl.Name = "rowDendrogramPropertiesControl";
			// 
			// columnDendrogramPropertiesControl
			// 
			resources.ApplyResources(this.columnDendrogramPropertiesControl, "columnDendrogramPropertiesControl");
			this.columnDendrogramPropertiesControl.Name = "columnDendrogramPropertiesControl";
			// 
			// updateButton
			// 
			resources.ApplyResources(this.updateButton, "updateButton");
			this.updateButton.Name = "updateButton";
			this.updateButton.UseVisualStyleBackColor = true;
			this.updateButton.Click += new System.EventHandler(this.UpdateButton_Click);
			// 
			// HeatMapDendrogramPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.updateButton);
			this.Controls.Add(this.columnDendrogramPropertiesControl);
			this.Controls.Add(this.rowDendrogramPropertiesControl);
			this.Controls.Add(this.orientationLabel);
			this.Controls.Add(this.orientationComboBox);
			this.Name = "HeatMapDendrogramPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
