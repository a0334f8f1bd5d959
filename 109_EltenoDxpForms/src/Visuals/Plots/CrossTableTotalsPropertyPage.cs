/*
 * Lets the user edit a cross table plot's totals: a checkable list of grand totals and column
 * subtotal levels, before/after radio buttons for the subtotal layout, and a list of measure
 * expressions, each with its totals calculation mode. Each user change is written straight to the
 * plot. Plot changes fire a composite trigger, registered in OnLoad, that refreshes the controls.
 * The isUpdating flag is raised while controls are filled from the plot, so the handlers do not
 * write those programmatic changes back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Property page for cross table totals.
	/// </summary>
	[DoNotUseOutsideAssembly, DesignTimeVisible(false)]
	internal partial class CrossTableTotalsPropertyPage : PropertyPage
	{
		/// <summary>
		/// While true, every UI handler returns at once, so setting Checked or a selection during a
		/// refresh does not write back to the plot.
		/// </summary>
		private bool isUpdating;
		/// <summary>
		/// Set only by the public constructor and cleared on dispose.
		/// </summary>
		private CrossTablePlot crossTablePlot;

		/// <summary>
		/// Initializes a new instance of the CrossTableTotalsPropertyPage class.
		/// </summary>
		/// <param name="crossTablePlot">The plot to show the totals settings for.</param>
		/// <param name="topicId">Topic id.</param>
		public CrossTableTotalsPropertyPage(CrossTablePlot crossTablePlot, string topicId) : base(topicId)
		{
			this.InitializeComponent();
			this.crossTablePlot = crossTablePlot;
		}

		/// <summary>
		/// Initializes a new instance of the CrossTableTotalsPropertyPage class.
		/// </summary>
		CrossTableTotalsPropertyPage()
		{
			// Only builds the controls; crossTablePlot stays null here.
			this.InitializeComponent();
		}

		/// <summary>
		/// Handles the Load event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> with event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			//Add event handlers
			this.totalsListView.ItemCheck += this.TotalsListViewItemCheck;

			//Update control contents
			this.UpdateAll();

			//Create a trigger that will trigger when the desired sub total properties are changed
			Trigger subTotalCollectionTrigger = Trigger.CreatePropertyTrigger(this.crossTablePlot,
				CrossTablePlot.PropertyNames.ColumnSubtotalsLayout,
				CrossTablePlot.PropertyNames.ShowColumnGrandTotal,
				CrossTablePlot.PropertyNames.ShowRowGrandTotal);
			// Fires on changes to the subtotal layout, the grand total flags, subtotal visibility,
			// the row and measure axis expressions, and the per-expression calculation modes; each
			// of these affects something this page shows.
			Trigger trigger = Trigger.CreateCompositeTrigger(
				subTotalCollectionTrigger,
				Trigger.CreatePropertyTrigger(this.crossTablePlot.ColumnSubtotals,
					CrossTableSubtotalCollection.PropertyNames.ItemsVisibility),
				Trigger.CreatePropertyTrigger(this.crossTablePlot.RowAxis,
					Axis.PropertyNames.Expression),
				Trigger.CreatePropertyTrigger(this.crossTablePlot.MeasureAxis,
					Axis.PropertyNames.Expression),
				Trigger.CreatePropertyTrigger(this.crossTablePlot.Totals,
					CrossTableTotals.PropertyNames.IndexedTotalsCalculationMode)
			);

			EventManager.AddEventHandler(UpdateControls, trigger);
		}

		/// <summary>
		/// Releases the unmanaged resources used by the PropertyPage and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">If set to true, releases all resources, both managed and unmanaged; otherwise releases only unmanaged.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
				// Drops the plot reference along with the components.
				this.crossTablePlot = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Handles the <see cref="PropertyPage.OnUpdateControls"/> method.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();
			this.UpdateAll();
		}

		#region Private UI update methods

		private void UpdateAll()
		{
			// UpdateCalculationsListView must run before UpdateCalculationMode, because the latter
			// reads the selection the former restores.
			this.isUpdating = true;
			this.UpdateListView();
			// Any layout other than Before is shown as After.
			if (this.crossTablePlot.ColumnSubtotalsLayout == CrossTableSubtotalsLayout.Before)
			{
				this.beforeRadioButton.Checked = true;
			}
			else
			{
				this.afterRadioButton.Checked = true;
			}
			this.UpdateCalculationsListView();
			this.UpdateCalculationMode();
			this.isUpdating = false;
		}

		private void UpdateCalculationsListView()
		{
			this.calculationsListView.SuspendLayout();
			// The selection and the count are taken first, because new items are appended after
			// the old ones and the old ones are then removed from the front.
			int oldSelectedIndex = this.calculationsListView.SelectedIndices.Count > 0 ? this.calculationsListView.SelectedIndices[0] : -1;
			int oldItemCount = this.calculationsListView.Items.Count;
			string sumOfCellValuesText = Properties.Resources.CrossTableTotalsPropertyPageSumOfCellValues;
			string underlyingRowValuesText = Properties.Resources.CrossTableTotalsPropertyPageUnderlyingRowValues;
			foreach (var axisExpression in this.crossTablePlot.MeasureAxis.PlotExpression.AxisExpressions)
			{
				string expressionName = axisExpression.GetDisplayName(null);
				ListViewItem item = new ListViewItem(expressionName);
				// Modes are looked up by display name; any mode other than SumOfCellValues is
				// shown with the underlying row values text.
				string calculationModeName = this.crossTablePlot.Totals.IndexedTotalsCalculationMode[expressionName] == CrossTableTotals.CalculationMode.SumOfCellValues ? sumOfCellValuesText : underlyingRowValuesText;
				item.SubItems.Add(new ListViewItem.ListViewSubItem(item, calculationModeName));
				this.calculationsListView.Items.Add(item);
			}
			while (oldItemCount-- > 0)
			{
				//Remove all old items
				this.calculationsListView.Items.RemoveAt(0);
			}
			// Restores the old selection, clamped to the new range. Example: old index 4 with 3
			// new items gives Min(2, 4) = 2; old index -1 (nothing selected) gives Max(0, -1) = 0,
			// so the first item is selected.
			if (this.calculationsListView.Items.Count > 0)
			{
				//Select the first item (or old index if existing)
				int index = Math.Max(0, Math.Min(this.calculationsListView.Items.Count - 1, oldSelectedIndex));
				this.calculationsListView.SelectedIndices.Add(Math.Max(0, index));
			}
			this.calculationsListView.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
			this.calculationsListView.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.ColumnContent);
			this.calculationsListView.ResumeLayout();
		}

		private void UpdateCalculationMode()
		{
			// Relies on the list items being in the same order as AxisExpressions, which is how
			// UpdateCalculationsListView builds them.
			int selectedIndex = this.calculationsListView.SelectedIndices.Count > 0 ? this.calculationsListView.SelectedIndices[0] : -1;
			if (selectedIndex > -1)
			{
				string expressionName = this.crossTablePlot.MeasureAxis.PlotExpression.AxisExpressions[selectedIndex].GetDisplayName(null);
				this.calculateTotalsGroupBox.Enabled = true;
				var mode = this.crossTablePlot.Totals.IndexedTotalsCalculationMode[expressionName];
				this.sumOfCellValues.Checked = mode == CrossTableTotals.CalculationMode.SumOfCellValues;
				this.underlyingRowValues.Checked = mode == CrossTableTotals.CalculationMode.UnderlyingRowValues;
			}
			else
			{
				// With no selection, the group is disabled and neither mode is shown as checked.
				this.calculateTotalsGroupBox.Enabled = false;
				this.sumOfCellValues.Checked = false;
				this.underlyingRowValues.Checked = false;
			}
		}

		#endregion

		#region Private group helper methods

		/// <summary>
		/// Creates two grand total items, then one item per subtotal level except the last.
		/// Example: with Count 3, levels 0 and 1 are added, giving 4 items. Each Tag is an
		/// Action&lt;bool&gt; that writes the check state to the plot; TotalsListViewItemCheck
		/// invokes it.
		/// </summary>
		private static IList<ListViewItem> BuildTotalsList(CrossTablePlot plot)
		{
			List<ListViewItem> items = new List<ListViewItem>();

			ListViewItem columnGrandTotalItem = new ListViewItem(Properties.Resources.CrossTableTotalsPropertyPageGrandTotalForColumns)
			{
				Checked = plot.ShowColumnGrandTotal,
				Tag = new System.Action<bool>((check) => plot.ShowColumnGrandTotal = check)
			};
			items.Add(columnGrandTotalItem);

			ListViewItem rowGrandTotalItem = new ListViewItem(Properties.Resources.CrossTableTotalsPropertyPageGrandTotalForRows)
			{
				Checked = plot.ShowRowGrandTotal,
				Tag = new System.Action<bool>((check) => plot.ShowRowGrandTotal = check)
			};
			items.Add(rowGrandTotalItem);

			CrossTableSubtotalCollection subtotals = plot.ColumnSubtotals;
			for (int i = 0; i < subtotals.Count - 1; ++i)
			{
				// Declared inside the loop, so each lambda captures its own subtotal rather than
				// the last one.
				CrossTableSubtotal subtotal = subtotals.GetSubtotalForLevel(i);
				ListViewItem item = new ListViewItem(Localization.Format(Properties.Resources.CrossTableTotalsPropertyPageSubtotalFor, subtotal.LevelName))
				{
					Checked = subtotal.Visible,
					Tag = new System.Action<bool>((check) => subtotal.Visible = check)
				};
				items.Add(item);
			}
			return items;
		}

		#endregion

		#region UI Events

		private void UpdateListView()
		{
			var items = BuildTotalsList(this.crossTablePlot);
			// Carries the previous selection over to the new items by index, but only when that
			// index still exists.
			int selectedIndex = this.totalsListView.SelectedIndices.Count > 0 ? this.totalsListView.SelectedIndices[0] : -1;
			if (selectedIndex >= 0 && items.Count > selectedIndex)
			{
				items[selectedIndex].Selected = true;
			}
			this.totalsListView.SuspendLayout();
			// Hands the rebuilt items to ListViewUpdater.UpdateItems to apply to the list view's
			// items.
			ListViewUpdater.UpdateItems(items, this.totalsListView.Items);
			this.totalsListView.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
			this.totalsListView.ResumeLayout();
		}

		private void TotalsListViewItemCheck(object sender, ItemCheckEventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}
			// ItemCheck is raised before the check state changes, so e.NewValue, not the item's
			// Checked, gives the value to pass to the Tag action.
			this.totalsListView.SelectedIndices.Add(e.Index);
			((Action<bool>)this.totalsListView.Items[e.Index].Tag)(e.NewValue == CheckState.Checked);
		}

		private void AlignmentRadioButtonsCheckedChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}
			// Both radio buttons share this handler, and it also fires for the button being
			// unchecked; reading beforeRadioButton gives the same result on either call.
			if (this.beforeRadioButton.Checked)
			{
				this.crossTablePlot.ColumnSubtotalsLayout = CrossTableSubtotalsLayout.Before;
			}
			else
			{
				this.crossTablePlot.ColumnSubtotalsLayout = CrossTableSubtotalsLayout.After;
			}
		}

		private void UnderlyingRowValuesCheckedChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}
			// CheckedChanged also fires when this button is unchecked; only the checked transition
			// writes a mode.
			if (this.underlyingRowValues.Checked)
			{
				this.SetCalculationModeForSelection(CrossTableTotals.CalculationMode.UnderlyingRowValues);
			}
		}

		/// <summary>
		/// Runs action with isUpdating raised, then restores the previous value rather than
		/// clearing it, so a call made inside UpdateAll keeps the outer flag.
		/// </summary>
		private void Update(Action action)
		{
			bool lastUpdating = this.isUpdating;
			this.isUpdating = true;
			action();
			this.isUpdating = lastUpdating;
		}

		private void SetCalculationModeForSelection(CrossTableTotals.CalculationMode calculationMode)
		{
			// The selected index maps by position to AxisExpressions.
			int selectedIndex = this.calculationsListView.SelectedIndices.Count > 0 ? this.calculationsListView.SelectedIndices[0] : -1;
			if (selectedIndex > -1)
			{
				string expressionName = this.crossTablePlot.MeasureAxis.PlotExpression.AxisExpressions[selectedIndex].GetDisplayName(null);
				// Writes under the display name, the same key UpdateCalculationsListView and
				// UpdateCalculationMode read from.
				this.crossTablePlot.Totals.IndexedTotalsCalculationMode[expressionName] = calculationMode;
			}

		}

		private void SumOfCellValuesCheckedChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}
			if (this.sumOfCellValues.Checked)
			{
				this.SetCalculationModeForSelection(CrossTableTotals.CalculationMode.SumOfCellValues);
			}
		}

		private void CalculationsListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}
			// Refreshes the radio buttons under isUpdating, so setting their Checked state for the
			// newly selected expression does not write that mode back to the plot.
			this.Update(this.UpdateCalculationMode);
		}

		#endregion
	}
}
