/*
 * A modal dialog for editing scale label rendering on an image axis, one axis expression at a
 * time. The constructor wraps the axis in a settings adapter, passes it to the embedded
 * value-renderer control, resizes the form and fills the column combo with the display name of
 * each axis expression. Picking an entry points the adapter at that expression index and refreshes
 * the control.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal partial class ScaleLabelsRendererSettingsDialog : Form
	{
		private readonly IImageAxis imageAxis;
		private readonly ScaleLabelsRendererSettingsAdapter adapter;

		internal ScaleLabelsRendererSettingsDialog(IImageAxis imageAxis, bool showSizePanel = true) : this()
		{
			Robustness.ValidateArgumentNotNull("imageAxis", imageAxis);

			this.imageAxis = imageAxis;
			this.adapter = new ScaleLabelsRendererSettingsAdapter(imageAxis);
			this.valueRendererSettingsControl.Init(this.adapter, showSizePanel);
			this.valueRendererSettingsControl.SizeLabelText = Resources.ScaleLabelsRendererSettingsDialogSizeLabelText;
			if (this.valueRendererSettingsControl.IsTransformVisible)
			{
				// The height adjustments add up: with the transform visible and no size panel, the
				// form grows by 50 and then shrinks by 56, for a net change of -6 pixels.
				this.Height += 50;
				this.valueRendererSettingsControl.Height += 50;
			}

			if (!showSizePanel)
			{
				this.Height -= 56;
				this.valueRendererSettingsControl.Height -= 56;
			}

			foreach (var axisExpression in imageAxis.PlotExpression.AxisExpressions)
			{
				this.columnComboBox.Items.Add(axisExpression.GetDisplayName(null, false, false, null));
			}
			// Setting index 0 raises `SelectedIndexChanged`, which uses the adapter, so the
			// adapter must be assigned first. With no axis expressions the combo is empty and this
			// assignment throws.
			this.columnComboBox.SelectedIndex = 0;
		}

		
		private ScaleLabelsRendererSettingsDialog()
		{
			this.InitializeComponent();
		}

		private void ColumnComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			this.adapter.AxisExpressionIndex = this.columnComboBox.SelectedIndex;
			// For simple pruned hierarchy levels or bin-by-date expressions, the renderer settings
			// are disabled but still refreshed for the chosen index.
			var sortByColumn = this.imageAxis.PlotExpression.AxisExpressions[this.columnComboBox.SelectedIndex].IsSimplePrunedHierarchyLevel || this.imageAxis.PlotExpression.AxisExpressions[this.columnComboBox.SelectedIndex].IsBinByDateTime;
			this.valueRendererSettingsControl.Enabled = !sortByColumn;
			this.valueRendererSettingsControl.UpdateControls();
		}

		private void ScaleLabelsRendererSettingsDialogFormClosing(object sender, FormClosingEventArgs e)
		{
			// The settings control is disposed when the form closes, not in the form's own
			// `Dispose`.
			this.valueRendererSettingsControl.Dispose();
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
