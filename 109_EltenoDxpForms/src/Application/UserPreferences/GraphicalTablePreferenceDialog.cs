/*
 * Binds a GraphicalTablePreferences object to the controls of this user control in both
 * directions. The public constructor validates and stores the preferences, then UpdateUi copies
 * each value into its control; Reset restores the object's defaults and refills the controls the
 * same way. Save writes the control values back into that same object and runs from the Validated
 * handler wired in InitializeComponent, so edits reach the preferences only when the control is
 * validated. The public constructor chains to the private one so the controls exist before
 * UpdateUi touches them.
 */
#pragma warning disable 1591

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// A user control for displaying and editing a GraphicalTablePreferences object.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal partial class GraphicalTablePreferenceDialog : UserControl, IPreferenceDialog
	{
		/// <summary>
		/// Shared by UpdateUi and Save: the object is edited in place, never replaced.
		/// </summary>
		readonly GraphicalTablePreferences preferences;

		/// <summary>
		/// Creates a new GraphicalTablePreferenceDialog using the given preference.
		/// </summary>
		/// <param name="preferences"></param>
		public GraphicalTablePreferenceDialog(GraphicalTablePreferences preferences)
			: this()
		{
			// Throws on null here, so every later member can use preferences without checking.
			Robustness.ValidateArgumentNotNull("preferences", preferences);
			this.preferences = preferences;
			UpdateUi();
		}

		private GraphicalTablePreferenceDialog()
		{
			InitializeComponent();
		}

		public string HelpTopicId
		{
			get
			{
				return "309031";
			}
		}

		public void Reset()
		{
			preferences.Reset();
			UpdateUi();
		}

		void UpdateUi()
		{
			legendVisibleCheckBox.Checked = preferences.LegendVisible;

			// Cleared first so that a second call, from Reset, does not append the visualizations
			// again; clearing also drops the current selection.
			columnComboBox.Items.Clear();
			foreach (MiniatureVisualizationItem visual in VisualizationPreferences.AvailableMiniatureVisualizations)
			{
				columnComboBox.Items.Add(visual);
			}
			// Selects the first item whose type equals InitialColumn; if none matches, nothing
			// stays selected.
			for (int i = 0; i < columnComboBox.Items.Count; i++)
			{
				if (((MiniatureVisualizationItem)columnComboBox.Items[i]).MiniatureVisualizationType == preferences.InitialColumn)
				{
					columnComboBox.SelectedIndex = i;
					break;
				}
			}

			headerRowCheckBox.Checked = preferences.ShowHeaderRow;
			rowHeaderNameCheckBox.Checked = preferences.ShowRowHeaderName;
			nFirstRowsCheckBox.Checked = preferences.ShowOnlyNFirstRows;
			// NumericUpDown.Value throws ArgumentOutOfRangeException when the stored count lies
			// outside the control's Minimum and Maximum, which come from the resources.
			nFirstRowsControl.Value = preferences.NFirstRows;
			cellBordersCheckBox.Checked = preferences.ShowCellBorders;
			contentRowHeightControl.Value = preferences.ContentRowHeight;

			// The palette is set again on each refresh, before the stored color is assigned.
			sparklineColorComboBox.Palette = ColorPalette.PaletteColors;
			sparklineColorComboBox.Color = preferences.SparklineColor;

			bulletGraphValueComboBox.Palette = ColorPalette.PaletteColors;
			bulletGraphValueComboBox.Color = preferences.BulletGraphValueColor;
			bulletGraphComparativeValueComboBox.Palette = ColorPalette.PaletteColors;
			bulletGraphComparativeValueComboBox.Color = preferences.BulletGraphComparativeValueColor;

			useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;
			defaultTitleTextBox.Text = preferences.DefaultTitle;
		}

		void Save()
		{
			preferences.LegendVisible = legendVisibleCheckBox.Checked;

			// With no selection, for example when InitialColumn matched no item in UpdateUi, the
			// stored column is left unchanged.
			if (columnComboBox.SelectedItem != null)
			{
				MiniatureVisualizationItem miniatureVisualizationItemTag = (MiniatureVisualizationItem)columnComboBox.SelectedItem;
				preferences.InitialColumn = miniatureVisualizationItemTag.MiniatureVisualizationType;
			}
			preferences.ShowHeaderRow = headerRowCheckBox.Checked;
			preferences.ShowRowHeaderName = rowHeaderNameCheckBox.Checked;
			preferences.ShowOnlyNFirstRows = nFirstRowsCheckBox.Checked;
			// The decimal is cast to int, so any fractional part is truncated, e.g. 5.7 becomes 5.
			preferences.NFirstRows = (int)nFirstRowsControl.Value;
			preferences.ShowCellBorders = cellBordersCheckBox.Checked;
			preferences.ContentRowHeight = (int)contentRowHeightControl.Value;

			preferences.SparklineColor = sparklineColorComboBox.Color;

			preferences.BulletGraphValueColor = bulletGraphValueComboBox.Color;
			preferences.BulletGraphComparativeValueColor = bulletGraphComparativeValueComboBox.Color;

			preferences.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
			preferences.DefaultTitle = defaultTitleTextBox.Text;
		}

		/// <summary>
		/// Hooked to Validated in InitializeComponent; this is the only path that calls Save.
		/// </summary>
		private void GraphicalTablePreferenceDialog_Validated(object sender, EventArgs e)
		{
			Save();
		}
	}
}
#pragma warning restore 1591
