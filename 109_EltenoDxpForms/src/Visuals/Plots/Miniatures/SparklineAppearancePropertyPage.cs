using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
	/// <summary>
	/// A control for setting the appearance of a sparkline Miniature.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class SparklineAppearancePropertyPage : PropertyPage
	{
		private readonly SparklineMiniatureVisualization model;

		/// <summary>
		/// Creates a new SparklineAppearancePropertyPage.
		/// </summary>
		public SparklineAppearancePropertyPage(SparklineMiniatureVisualization model, string topicId) : base(topicId)
		{
			InitializeComponent();
			this.model = model;

			// The controls are refreshed whenever the model's settings trigger fires, including
			// changes made elsewhere.
			this.EventManager.AddEventHandler(OnUpdateControls, model.GetSettingsTrigger());

			//These will not change during lifetime of this control
			this.lineColorComboBox.ShowResetButton = true;
			this.lineColorComboBox.Palette = ColorPalette.PaletteColors;
			this.lineColorComboBox.ColorChanged += LineColorComboBoxColorChanged;

			UpdateControls();
		}

		private SparklineAppearancePropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Hide the value coumns width controls that are displayed when a data point is shown.
		/// </summary>
		public void HideValueColumnWidthControls()
		{
			this.widthLabel.Visible = false;
			this.widthNumericUpDown.Visible = false;
		}

		/// <summary>
		/// Updates controls to reflect the model, if necessary.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			// Setting these values raises the change handlers; they check IsUpdating so that
			// refreshing does not write the values back to the model.
			this.showFirstValueCheckBox.Checked = this.model.ShowStartValue;
			this.showLastValueCheckBox.Checked = this.model.ShowStopValue;
			this.widthNumericUpDown.Value = this.model.ValueColumnWidth;
			// The value column width matters only when a start or stop value is shown, so the box
			// is enabled only then.
			this.widthNumericUpDown.Enabled = this.model.ShowStartValue || this.model.ShowStopValue;

			// Assigning a NumericUpDown value outside its range throws; line width is limited to 1
			// to 10.
			this.lineWidthNumericUpDown.Value = this.model.LineWidth;

			this.lineColorComboBox.ColorInfo = model.LineColorInfo;
		}

		private void ShowFirstValueCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			if (IsUpdating == true)
				return;

			this.model.ShowStartValue = this.showFirstValueCheckBox.Checked;
		}

		private void ShowLastValueCheckBoxCheckedChanged(object sender, System.EventArgs e)
		{
			if (this.IsUpdating == true)
				return;

			this.model.ShowStopValue = this.showLastValueCheckBox.Checked;
		}
		private void WidthNumericUpDownValueChanged(object sender, System.EventArgs e)
		{
			if (this.IsUpdating == true)
				return;

			this.model.ValueColumnWidth = (int)this.widthNumericUpDown.Value;
		}

		private void LineWidthNumericUpDownValueChanged(object sender, System.EventArgs e)
		{
			if (this.IsUpdating)
				return;

			this.model.LineWidth = (int)this.lineWidthNumericUpDown.Value;
		}

		private void LineColorComboBoxColorChanged(object sender, System.EventArgs e)
		{
			// Unlike the other handlers this one does not check IsUpdating, so setting ColorInfo
			// during a refresh may write it back to the model.
			this.model.LineColorInfo = this.lineColorComboBox.ColorInfo;
		}
	}
}
