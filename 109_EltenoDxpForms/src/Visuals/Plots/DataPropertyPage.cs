/*
 * Builds a property page for a visualization's data settings: its data table, data limiting,
 * multiple-table relations where supported, and which marking it uses. The constructor hands the
 * visualization to each child control. It then registers UpdateControls to run when the marking
 * reference changes or when the document's markings are added, removed, renamed or recolored, and
 * runs it once. OnUpdateControls either refills the marking combo box from the data manager or
 * clears and disables it. A pick in the combo box is written back to the visualization's
 * MarkingReference.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	[DesignTimeVisible(false), DoNotUseOutsideAssembly]
	internal class DataPropertyPage : PropertyPage {

		private IContainer components;
		private readonly Visualization plot;
		private Label dataTableLabel;
		private DataTableTrayControl dataTableTrayControl;
		private ColorAndTextComboBox markingComboBox;
		private Label markingLabel;
		private DataLimitingControl dataLimitingControl;
		private MultipleTablesPropertyControl multipleTablesPropertyControl1;
		private LabelWithDivider matchingLabel;
		private LabelWithDivider dataLimitingLabel;
		private Panel multipleTablesPanel;

		/// <summary>
		/// Builds the layout only; plot stays null.
		/// </summary>
		private DataPropertyPage() {
			InitializeComponent();
		}

		public DataPropertyPage(Visualization plot, string topicId)
			: base(topicId) {
			Robustness.ValidateArgumentNotNull("plot", plot);

			InitializeComponent();

			this.plot = plot;
			dataTableTrayControl.Init(plot);
			dataLimitingControl.Init(plot);
			multipleTablesPropertyControl1.Visualization = this.plot;
			// Shrinking the page by the panel's height closes the gap the hidden panel would
			// otherwise leave.
			if (!this.plot.SupportsMultipleTables) {
				Height -= this.multipleTablesPanel.Height;
			}

			multipleTablesPanel.Visible = this.plot.SupportsMultipleTables;

			DataManager dataManager = plot.Data.Context.GetService<DataManager>();
			// Watching marking names and colors as well as the list keeps the combo box entries'
			// text and swatches current after a rename or recolor.
			EventManager.AddEventHandler(UpdateControls,
				Trigger.CreatePropertyTrigger(plot.Data, VisualizationData.PropertyNames.MarkingReference),
				Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(dataManager.Markings, DataMarkingSelectionCollection.PropertyNames.Items),
					Trigger.CreateSubTreeTrigger(dataManager.Markings, typeof(DataMarkingSelection),
						DataSelection.PropertyNames.Name, DataMarkingSelection.PropertyNames.Color))
			);

			UpdateControls();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Only a VisualizationRelations target scrolls the page, bringing the multiple-tables
		/// control into view; other targets leave the scroll position as it is.
		/// </summary>
		protected override void NavigateToCore(PropertyContext context) {
			if (context.Target != null && context.Target is VisualizationRelations) {
				ScrollControlIntoView(multipleTablesPropertyControl1);
			}
		}

		#region Update methods

		protected override void OnUpdateControls() {
			base.OnUpdateControls();

			if (IsMarkingEnabled(plot)) {
				markingComboBox.Enabled = true;
				markingLabel.Enabled = true;
				UpdateMarkingComboBox();
			} else {
				markingComboBox.Items.Clear();
				markingComboBox.Enabled = false;
				markingLabel.Enabled = false;
			}
			dataLimitingControl.UpdateControls();
		}

		/// <summary>
		/// Marking can always be chosen when the plot has no legend support; otherwise it can be
		/// chosen only while the data's marking legend item is among the legend items.
		/// </summary>
		private static bool IsMarkingEnabled(Visualization plot) {
			if (!plot.SupportsVisibleLegend) {
				return true;
			}
			return plot.Legend.Items.Any(item => item == plot.Data.MarkingLegendItem);
		}

		#endregion

		#region Event handlers

		private void MarkingComboBoxSelectedIndexChanged(object sender, EventArgs e) {
			// Refilling the list in UpdateMarkingComboBox changes SelectedIndex; skipping changes
			// made during an update keeps that refill from writing a reference back to the data.
			if (IsUpdating) {
				return;
			}
			plot.Data.MarkingReference = markingComboBox.GetSelectedItemTag<DataMarkingSelection>();
		}

		#endregion

		private void UpdateMarkingComboBox() {
			markingComboBox.BeginUpdate();
			markingComboBox.Items.Clear();
			// Index 0 is always the None entry with a null tag, so a null MarkingReference selects
			// it below.
			markingComboBox.Items.Add(new ColorAndTextItem(Color.Transparent, Resources.NoneString, null));
			foreach (DataMarkingSelection marking in plot.Context.GetService<DataManager>().Markings) {
				markingComboBox.Items.Add(new ColorAndTextItem(marking.Color, marking.Name, marking));
			}
			if (plot.Data.MarkingReference != null) {
				markingComboBox.SelectedIndex = markingComboBox.GetIndexByTag(plot.Data.MarkingReference);
			} else {
				markingComboBox.SelectedIndex = 0;
			}
			markingComboBox.EndUpdate();
		}

		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DataPropertyPage));
			this.dataTableLabel = new System.Windows.Forms.Label();
			this.dataTableTrayControl = new Elteno.Dxp.Forms.Visuals.DataTableTrayControl();
			this.markingComboBox = new Elteno.Dxp.Forms.Visuals.ColorAndTextComboBox();
			this.markingLabel = new System.Windows.Forms.Label();
			this.dataLimitingControl = new Elteno.Dxp.Forms.Visuals.Plots.DataLimitingControl();
			this.multipleTablesPropertyControl1 = new Elteno.Dxp.Forms.Visuals.Plots.MultipleTablesPropertyControl();
			this.matchingLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.dataLimitingLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.multipleTablesPanel = new System.Windows.Forms.Panel();
			this.multipleTablesPanel.SuspendLayout();
			this.SuspendLayout();
			//
			// dataTableLabel
			//
			resources.ApplyResources(this.dataTableLabel, "dataTableLabel");
			this.dataTableLabel.Name = "dataTableLabel";
			//
			// dataTableTrayControl
			//
			this.dataTableTrayControl.AllowDrop = true;
			resources.ApplyResources(this.dataTableTrayControl, "dataTableTrayControl");
			this.dataTableTrayControl.BackColor = System.Drawing.Color.White;
			this.dataTableTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.dataTableTrayControl.Centered = false;
			this.dataTableTrayControl.Name = "dataTableTrayControl";
			this.dataTableTrayControl.ShowBorder = true;
			this.dataTableTrayControl.Vertical = false;
			//
			// markingComboBox
			//
			resources.ApplyResources(this.markingComboBox, "markingComboBox");
			this.markingComboBox.DisplayMember = "Name";
			this.markingComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.markingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.markingComboBox.FormattingEnabled = true;
			this.markingComboBox.Name = "markingComboBox";
			this.markingComboBox.SelectedIndexChanged += new System.EventHandler(this.MarkingComboBoxSelectedIndexChanged);
			//
			// markingLabel
			//
			resources.ApplyResources(this.markingLabel, "markingLabel");
			this.markingLabel.Name = "markingLabel";
			//
			// dataLimitingControl
			//
			resources.ApplyResources(this.dataLimitingControl, "dataLimitingControl");
			this.dataLimitingControl.Name = "dataLimitingControl";
			//
			// multipleTablesPropertyControl1
			//
			resources.ApplyResources(this.multipleTablesPropertyControl1, "multipleTablesPropertyControl1");
			this.multipleTablesPropertyControl1.Name = "multipleTablesPropertyControl1";
			//
			// matchingLabel
			//
			resources.ApplyResources(this.matchingLabel, "matchingLabel");
			this.matchingLabel.Name = "matchingLabel";
			//
			// dataLimitingLabel
			//
			resources.ApplyResources(this.dataLimitingLabel, "dataLimitingLabel");
			this.dataLimitingLabel.Name = "dataLimitingLabel";
			//
			// multipleTablesPanel
			//
			resources.ApplyResources(this.multipleTablesPanel, "multipleTablesPanel");
			this.multipleTablesPanel.Controls.Add(this.matchingLabel);
			this.multipleTablesPanel.Controls.Add(this.multipleTablesPropertyControl1);
			this.multipleTablesPanel.Name = "multipleTablesPanel";
			//
			// DataPropertyPage
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.multipleTablesPanel);
			this.Controls.Add(this.dataLimitingLabel);
			this.Controls.Add(this.dataLimitingControl);
			this.Controls.Add(this.markingComboBox);
			this.Controls.Add(this.markingLabel);
			this.Controls.Add(this.dataTableTrayControl);
			this.Controls.Add(this.dataTableLabel);
			this.Name = "DataPropertyPage";
			this.multipleTablesPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
