/*
 * Binds the waterfall chart's total bar settings (visibility, color, root name and the hierarchy
 * level the bar totals at) to WinForms controls. The constructor registers UpdateControls on a
 * composite trigger. It covers the chart's total bar properties, its WaterfallOver property, and
 * the mode and expression of any Axis beneath it. The constructor also sets up the color picker
 * and fills the controls once. OnUpdateControls rebuilds the subtotal list from the plot's level
 * names and maps TotalBarLevel onto the two radios: 0 selects the total bar radio, and n selects
 * the n-th level name. Handlers write edits back to the plot unless IsUpdating is set, and the
 * name text goes through a sticky transaction keyed by stickyGuid.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// A Windows Forms property page for the total bar properties of a waterfall chart.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal partial class WaterfallTotalBarPropertyPage : PropertyPage
	{
		#region Instance fields and properties

		/// <summary>
		/// The chart being edited; Dispose clears it.
		/// </summary>
		private WaterfallChart plot;
		/// <summary>
		/// Key handed to ExecuteStickyTransaction for name edits; it is reset whenever the name box
		/// is entered.
		/// </summary>
		private Guid stickyGuid;

		#endregion

		#region Constructors and destructor
		private WaterfallTotalBarPropertyPage()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WaterfallTotalBarPropertyPage"/> class for the specified plot.
		/// </summary>
		/// <param name="plot">The plot to display properties for.</param>
		/// <param name="topicId">The ID of the topic providing help for the user interface area presented
		/// by the property page.</param>
		public WaterfallTotalBarPropertyPage(WaterfallChart plot, string topicId)
			: base(topicId)
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("plot", plot);

			this.plot = plot;
			this.InitializeComponent();

			Trigger waterfallSubtrotalTrigger =
				Trigger.CreatePropertyTrigger(
					plot, WaterfallChart.PropertyNames.WaterfallOver);

			// A subtree trigger fires for the named property on any Axis found under the plot, not
			// only on the plot itself.
			Trigger waterfallAxisTrigger =
				Trigger.CreateSubTreeTrigger(
					plot,
					typeof (Axis),
					Axis.PropertyNames.AxisMode);

			Trigger totalBarLevelTrigger =
				Trigger.CreatePropertyTrigger(
					plot,
					WaterfallChart.PropertyNames.TotalBarLevel,
					WaterfallChart.PropertyNames.TotalBarColor,
					WaterfallChart.PropertyNames.RootLevelTotalBarName,
					WaterfallChart.PropertyNames.TotalBarVisibility);

			Trigger axisTrigger =
				Trigger.CreateSubTreeTrigger(
					plot,
					typeof (Axis),
					Axis.PropertyNames.Expression);

			// One handler covers all four triggers, so any of them leads to a full refresh of the
			// page.
			EventManager.AddEventHandler(new ExternalEventHandler(this.UpdateControls),
				Trigger.CreateCompositeTrigger(waterfallSubtrotalTrigger, waterfallAxisTrigger, totalBarLevelTrigger, axisTrigger));

			// When the plot's preferences are waterfall preferences, the color box offers a reset
			// to their TotalBarColor. The lambda reads that value each time the default is
			// requested, not once here.
			WaterfallChartPreferences preference = plot.GetPreferences() as WaterfallChartPreferences;
			if (preference != null)
			{
				this.colorComboBox.ShowResetButton = true;
				this.colorComboBox.SetDefaultColor(() => preference.TotalBarColor);
			}
			
			this.colorComboBox.Palette = ColorPalette.PaletteColors;
			// Performs the first fill; later fills come only from the trigger.
			this.UpdateControls();
		}

		/// <summary>
		/// Frees, releases, or resets managed and unmanaged resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.</param>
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
			}

			base.Dispose(disposing);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Updates the appearance of the <see cref="PropertyPage"/>'s user interface.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			this.showTotalbarCheckBox.Checked = this.plot.TotalBarVisibility;
			this.totalBarLabelTextBox.Text = plot.RootLevelTotalBarName;
			colorComboBox.ColorInfo = this.plot.TotalBarColor;
			// The list is cleared and rebuilt from GetLevelNames on every refresh, which drops any
			// earlier selection.
			this.subtotalHierarchyComboBox.Items.Clear();

			int levelCount;
			var levelNames = this.plot.GetLevelNames(out levelCount);

			// A level beyond the known names falls back to the total bar radio. With two level
			// names, TotalBarLevel 3 checks the total bar radio and leaves the list unselected,
			// while TotalBarLevel 2 checks the subtotal radio and selects index 1.
			bool invalidLevel = this.plot.TotalBarLevel > levelNames.Count;
			this.totalBarRadioButton.Checked = this.plot.TotalBarLevel == 0 | invalidLevel;
			this.subtotalRadioButton.Checked = this.plot.TotalBarLevel > 0 && !invalidLevel;

			object[] items = levelNames.Select(p => (object)p.Key).ToArray();
			this.subtotalHierarchyComboBox.Items.AddRange(items);

			if (levelNames.Count > 0)
			{
				// We have some subtotals to display.
				this.subtotalHierarchyComboBox.Enabled = true;
				this.subtotalRadioButton.Enabled = true;

				// The second test amounts to TotalBarLevel <= Count, which keeps SelectedIndex
				// inside the list just filled.
				if (this.plot.TotalBarLevel > 0 && this.plot.TotalBarLevel - 1 < levelNames.Count)
				{
					this.subtotalHierarchyComboBox.SelectedIndex = this.plot.TotalBarLevel - 1;
				}
			}

			// The subtotal controls need both a visible total bar and at least one level name; the
			// remaining controls depend on the checkbox alone.
			this.subtotalHierarchyComboBox.Enabled = this.showTotalbarCheckBox.Checked && levelNames.Count > 0;
			this.subtotalRadioButton.Enabled = this.showTotalbarCheckBox.Checked && levelNames.Count > 0;
			this.totalBarLabelTextBox.Enabled = this.showTotalbarCheckBox.Checked;
			this.nameLabel.Enabled = this.showTotalbarCheckBox.Checked;

			this.totalBarRadioButton.Enabled = this.showTotalbarCheckBox.Checked;

			this.colorComboBox.Enabled = this.showTotalbarCheckBox.Checked;
			this.colorLabel.Enabled = this.showTotalbarCheckBox.Checked;
		}


		private void ColorComboBoxColorChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;

			ColorInfo? color = this.colorComboBox.ColorInfo;
			// A null ColorInfo leaves the plot's color unchanged.
			if (color.HasValue)
			{
				this.plot.TotalBarColor = color.Value;
			}
		}

		/// <summary>
		/// Both radios share this handler, so it runs for the one being checked and for the one
		/// being unchecked.
		/// </summary>
		private void TotalRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;

			if (this.totalBarRadioButton.Checked)
			{
				this.plot.TotalBarLevel = 0;
				return;
			}

			// In subtotal mode the level is the list index plus one: with nothing selected (-1),
			// Math.Max yields level 1, and index 2 gives level 3.
			int selectedItem = this.subtotalHierarchyComboBox.SelectedIndex;
			this.plot.TotalBarLevel = Math.Max(selectedItem, 0) + 1;
		}

		private void SubtotalHierarchyComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;

			// Index plus one gives the level, so a cleared selection (-1) writes 0, the value the
			// total bar radio uses.
			this.plot.TotalBarLevel = this.subtotalHierarchyComboBox.SelectedIndex + 1;
		}

		private void TotalBarLabelTextBoxTextChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;

			// The name is trimmed before it is stored, so "  Sum " becomes "Sum", and each edit
			// runs inside a sticky transaction rather than as a plain property set.
			plot.Transactions.ExecuteStickyTransaction(
						this.stickyGuid,
						() =>
									{
										plot.RootLevelTotalBarName = this.totalBarLabelTextBox.Text.Trim();
										return;
									});

		}

		private void TotalBarLabelTextBoxEnter(object sender, EventArgs e)
		{
			// Resets the key each time the box gains focus, before any TextChanged from that edit.
			this.stickyGuid = Guid.Empty;
		}

		private void ShowTotalbarCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;

			// TotalBarVisibility is among the triggered properties, so setting it leads to a
			// refresh that updates which controls are enabled.
			plot.TotalBarVisibility = this.showTotalbarCheckBox.Checked;
		}

		#endregion
	}
}
