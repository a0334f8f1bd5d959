/*
 * Binds a HeatMapPreferences object to the controls of this user control in both directions. The
 * public constructor rejects null, stores the preferences and fills the controls through UpdateUi,
 * while Reset restores the object's defaults and fills them again. Save copies the control values
 * back into the same object and runs only when the control raises Validated.
 */
#pragma warning disable 1591

using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// A user control for displaying and editing heat map dialog preferences.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal partial class HeatMapPreferenceDialog : UserControl, IPreferenceDialog
	{
		readonly HeatMapPreferences preferences;

		/// <summary>
		/// Returned unchanged by HelpTopicId; nothing in this class assigns it.
		/// </summary>
		private string helpTopicId = "309027";

		/// <summary>
		/// Creates a new HeatMapPreferenceDialog using the given preference.
		/// </summary>
		/// <param name="preferences"></param>
		public HeatMapPreferenceDialog(HeatMapPreferences preferences)
			: this()
		{
			Robustness.ValidateArgumentNotNull("preferences", preferences);
			this.preferences = preferences;
			UpdateUi();
		}

		private HeatMapPreferenceDialog()
		{
			InitializeComponent();
		}

		public string HelpTopicId
		{
			get
			{
				return helpTopicId;
			}
		}

		public void Reset()
		{
			preferences.Reset();
			UpdateUi();
		}

		/// <summary>
		/// Refreshes only from preferences, so any edits not yet saved are overwritten.
		/// </summary>
		void UpdateUi()
		{
			legendVisibleCheckBox.Checked = preferences.LegendVisible;
			coloringPerColumnCheckBox.Checked = preferences.ColoringPerColumn;
			// The local is always true, so the dendrogram panel is shown on every refresh.
			var showDendrogramStuff = true;
			dendrogramSettingsPanel.Visible = showDendrogramStuff;

			pruneLineColorComboBox.Palette = ColorPalette.PaletteColors;
			pruneLineColorComboBox.Color = preferences.PruneLineColor;
			pruneColorAComboBox.Palette = ColorPalette.PaletteColors;
			pruneColorAComboBox.Color = preferences.PruneColorA;
			pruneColorBComboBox.Palette = ColorPalette.PaletteColors;
			pruneColorBComboBox.Color = preferences.PruneColorB;
			useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;
			defaultTitleTextBox.Text = preferences.DefaultTitle;
		}

		void Save()
		{
			preferences.LegendVisible = legendVisibleCheckBox.Checked;
			preferences.ColoringPerColumn = coloringPerColumnCheckBox.Checked;
			preferences.PruneLineColor = pruneLineColorComboBox.Color;
			preferences.PruneColorA = pruneColorAComboBox.Color;
			preferences.PruneColorB = pruneColorBComboBox.Color;
			preferences.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
			preferences.DefaultTitle = defaultTitleTextBox.Text;
		}

		/// <summary>
		/// Registered on Validated in InitializeComponent; edits are written back only when
		/// validation succeeds.
		/// </summary>
		private void HeatMapPreferenceDialog_Validated(object sender, EventArgs e)
		{
			Save();
		}
	}
}
#pragma warning restore 1591
