using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Preference page for 3D scatter plots: the legend, the navigation icons, the color of marked
	/// items and the default title, as the scatter plot page shows them. Values are loaded in the
	/// constructor and written back on Validated. Written from its caller, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[DesignTimeVisible(false)]
	internal sealed class ScatterPlot3DPreferenceDialog : UserControl, IPreferenceDialog
	{
		private readonly ScatterPlot3DPreferences preferences;

		private CheckBox legendVisibleCheckBox;
		private CheckBox showNavigationCheckBox;
		private CheckBox useSeparateColorForMarkedItems;
		private Label defaultTitleLabel;
		private TextBox defaultTitleTextBox;

		/// <param name="preferences">The 3D scatter plot preferences to edit.</param>
		/// <param name="serviceProvider">The services of the analysis the page is shown for.</param>
		public ScatterPlot3DPreferenceDialog(ScatterPlot3DPreferences preferences, IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNull("preferences", preferences);
			this.preferences = preferences;
			InitializeComponent();
			UpdateUi();
		}

		private void UpdateUi()
		{
			legendVisibleCheckBox.Checked = preferences.LegendVisible;
			showNavigationCheckBox.Checked = preferences.ShowNavigation;
			useSeparateColorForMarkedItems.Checked = preferences.UseSeparateColorForMarkedItems;
			defaultTitleTextBox.Text = preferences.DefaultTitle;
		}

		private void Save()
		{
			preferences.LegendVisible = legendVisibleCheckBox.Checked;
			preferences.ShowNavigation = showNavigationCheckBox.Checked;
			preferences.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
			preferences.DefaultTitle = defaultTitleTextBox.Text;
		}

		private void ScatterPlot3DPreferenceDialog_Validated(object sender, EventArgs e)
		{
			Save();
		}

		/// <summary>
		/// Resets the preferences to their defaults and shows them.
		/// </summary>
		public void Reset()
		{
			preferences.Reset();
			UpdateUi();
		}

		/// <summary>
		/// Returns the help topic ID of the page.
		/// </summary>
		public string HelpTopicId
		{
			get { return string.Empty; }
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ScatterPlot3DPreferenceDialog));
			this.legendVisibleCheckBox = new CheckBox();
			this.showNavigationCheckBox = new CheckBox();
			this.useSeparateColorForMarkedItems = new CheckBox();
			this.defaultTitleLabel = new Label();
			this.defaultTitleTextBox = new TextBox();
			this.SuspendLayout();
			// 
			// legendVisibleCheckBox
			// 
			resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
			this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
			this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
			// 
			// showNavigationCheckBox
			// 
			resources.ApplyResources(this.showNavigationCheckBox, "showNavigationCheckBox");
			this.showNavigationCheckBox.Name = "showNavigationCheckBox";
			this.showNavigationCheckBox.UseVisualStyleBackColor = true;
			// 
			// useSeparateColorForMarkedItems
			// 
			resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
			this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
			this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
			// 
			// defaultTitleLabel
			// 
			resources.ApplyResources(this.defaultTitleLabel, "defaultTitleLabel");
			this.defaultTitleLabel.Name = "defaultTitleLabel";
			// 
			// defaultTitleTextBox
			// 
			resources.ApplyResources(this.defaultTitleTextBox, "defaultTitleTextBox");
			this.defaultTitleTextBox.Name = "defaultTitleTextBox";
			// 
			// ScatterPlot3DPreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.defaultTitleTextBox);
			this.Controls.Add(this.defaultTitleLabel);
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.showNavigationCheckBox);
			this.Controls.Add(this.legendVisibleCheckBox);
			this.Name = "ScatterPlot3DPreferenceDialog";
			this.Validated += new EventHandler(this.ScatterPlot3DPreferenceDialog_Validated);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
