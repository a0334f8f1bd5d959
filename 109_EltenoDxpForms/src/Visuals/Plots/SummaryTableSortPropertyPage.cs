/*
 * Lets the user choose one aggregation of a summary table to sort by, and its direction. The
 * drop-down holds a none entry followed by each aggregation's method name. OnUpdateControls
 * rebuilds that list whenever the sort columns change and selects the first sort column's entry.
 * Changing the choice or the direction calls SetSortBy, which either sets that aggregation with
 * the chosen order or clears the sort.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using SortOrder = Elteno.Dxp.Data.SortOrder;

namespace Elteno.Dxp.Forms.Visuals.Plots {

	
	[System.ComponentModel.DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	class SummaryTableSortPropertyPage : PropertyPage {

		SummaryTable plot;

		System.ComponentModel.IContainer components;
		RadioButton Descending;
		RadioButton Ascending;
		ComboBox SortByColumn;
		Label label4;
		Panel panel1;

		SummaryTableSortPropertyPage() {
			InitializeComponent();
		}

		public SummaryTableSortPropertyPage(SummaryTable plot, string topicId) : base(topicId) {
			InitializeComponent();
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("plot", plot);
			this.plot = plot;
			EventManager.AddEventHandler(UpdateControls,
				Trigger.CreatePropertyTrigger(this.plot.SortColumns, SummaryTableSortColumnCollection.PropertyNames.Items)
			);
			UpdateControls();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) components.Dispose();
				plot = null;
			}

			base.Dispose(disposing);
		}

		static void Add(ComboBox comboBox, List<string> columns) {
			comboBox.BeginUpdate();
			// Clearing first makes each refresh replace the items rather than append to them.
			comboBox.Items.Clear();
			foreach (var s in columns)
				comboBox.Items.Add(s);
			comboBox.EndUpdate();
		}

		protected override void OnUpdateControls() {
			UpdateSelectionContents();
			string selectedSortByColumn = null;
			// The sort is shown only when the first sort column names a method still among the
			// aggregations; otherwise the none entry is selected.
			if (plot.SortColumns.Count > 0 && plot.Aggregations.Find(col => col.MethodName == plot.SortColumns[0].SortColumn.MethodName) != null) {
				selectedSortByColumn = plot.SortColumns[0].SortColumn.MethodName;
			}
			if (selectedSortByColumn == null) {
				Ascending.Enabled = false;
				Descending.Enabled = false;
				SortByColumn.SelectedIndex = 0;
				return;
			}

			Ascending.Enabled = true;
			Descending.Enabled = true;
			Ascending.Checked = plot.SortColumns[0].SortOrder == SortOrder.Ascending;
			Descending.Checked = plot.SortColumns[0].SortOrder == SortOrder.Descending;
			// Items.IndexOf compares whole strings, case-sensitively, to find the matching item.
			int idx = SortByColumn.Items.IndexOf(selectedSortByColumn);
			SortByColumn.SelectedIndex = idx;
		}

		private void UpdateSelectionContents() {
			// For example, aggregations Sum and Avg give the items none, Sum, Avg, so a sort on
			// Avg selects index 2.
			var list = new List<string>(plot.Aggregations.Count + 1);
			list.Add(Resources.NoneString);
			foreach (var spoltAggregation in plot.Aggregations)
				list.Add(spoltAggregation.MethodName);
			SummaryTableSortPropertyPage.Add(SortByColumn, list);
		}

		private void SortByColumn_SelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating) return;
			SetSortBy();

		}

		private void SetSortBy() {
			// Index 0 is the none entry and -1 means nothing is selected; both clear the sort.
			if (SortByColumn.SelectedIndex > 0) {
				plot.SortColumns.Set(
					plot.Aggregations.Find(col => col.MethodName == SortByColumn.SelectedItem.ToString()),
					GetSortOrder());
			} else {
				plot.SortColumns.InternalClear();
			}
		}

		private SortOrder GetSortOrder() {
			return Ascending.Checked ? SortOrder.Ascending : SortOrder.Descending;
		}

		/// <summary>
		/// Only Ascending has a handler, but both radio buttons share panel1, so checking either
		/// one changes Ascending.Checked.
		/// </summary>
		private void Ascending_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating) return;
			SetSortBy();
		}

		private void InitializeComponent() {
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(SummaryTableSortPropertyPage));
			this.Descending = new RadioButton();
			this.Ascending = new RadioButton();
			this.SortByColumn = new ComboBox();
			this.label4 = new Label();
			this.panel1 = new Panel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// Descending
			resources.ApplyResources(this.Descending, "Descending");
			this.Descending.Name = "Descending";
			this.Descending.UseVisualStyleBackColor = true;
			// Ascending
			resources.ApplyResources(this.Ascending, "Ascending");
			this.Ascending.Checked = true;
			this.Ascending.Name = "Ascending";
			this.Ascending.TabStop = true;
			this.Ascending.UseVisualStyleBackColor = true;
			this.Ascending.CheckedChanged += new EventHandler(this.Ascending_CheckedChanged);
			// SortByColumn
			resources.ApplyResources(this.SortByColumn, "SortByColumn");
			this.SortByColumn.DropDownStyle = ComboBoxStyle.DropDownList;
			this.SortByColumn.FormattingEnabled = true;
			this.SortByColumn.Name = "SortByColumn";
			this.SortByColumn.SelectedIndexChanged += new EventHandler(this.SortByColumn_SelectedIndexChanged);
			// label4
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// panel1
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.Ascending);
			this.panel1.Controls.Add(this.Descending);
			this.panel1.Name = "panel1";
			// SummaryTableSortPropertyPage
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.SortByColumn);
			this.Controls.Add(this.label4);
			this.Name = "SummaryTableSortPropertyPage";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
