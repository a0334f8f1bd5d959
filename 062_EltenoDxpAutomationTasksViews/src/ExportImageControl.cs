/*
 * Edits an image export task made of a destination file path and a visualization selector holding
 * the image size and aspect ratio setting. Each refresh copies the model into the path box and the
 * selector, then attaches the selector's change event. Path edits and selector changes go back to
 * the model through SaveChangesAndNotify.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Internal;
using Resources = Elteno.Dxp.Automation.Tasks.Properties.Resources;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	/// <summary>
	/// View for the export image task.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class ExportImageControl : BaseTasksControl
	{
		/// <summary>
		/// The task being edited; null when built with the parameterless constructor.
		/// </summary>
		private ExportImage model;

		/// <summary>
		/// default constructor, for inheritance purposes
		/// </summary>
		internal ExportImageControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Constructor taking the model
		/// </summary>
		/// <param name="model">The model</param>
		public ExportImageControl(ExportImage model) : this()
		{
			this.model = model;
		}

		/// <inheritdoc />
		protected override void UpdateControlsCore()
		{
			base.UpdateControlsCore();

			DestinationPathTextBox.Text = model.DestinationPath;
			VisualizationSelector.SetupControl(
				this.EditingContext.Application,
				model.VisualizationId, model.Width,
				model.Height, model.MaintainAspectRatioInUi);

			// Removing before adding keeps a single subscription, since UpdateControlsCore can run
			// many times.
			VisualizationSelector.VisualizationSettingsChanged -= this.VisualizationSelectorVisualizationSettingsChanged;
			VisualizationSelector.VisualizationSettingsChanged += this.VisualizationSelectorVisualizationSettingsChanged;

			// Empty or whitespace path shows the not-selected message, otherwise it is cleared,
			// matching the text-changed handler.
			errorProvider.SetError(label1, string.IsNullOrWhiteSpace(DestinationPathTextBox.Text) ?
				Resources.FilePathNotSelected : null);
		}

		private void BrowseButtonClick(object sender, EventArgs e)
		{
			using (var fileDialog = new SaveFileDialog())
			{
				fileDialog.Filter = Elteno.Dxp.Automation.Tasks.Views.Properties.Resources.ExportToImageFilterString;

				if (fileDialog.ShowDialog(this) == DialogResult.OK)
				{
					// Setting the text fires DestinationPathTextBoxTextChanged, which validates
					// and saves the chosen file.
					DestinationPathTextBox.Text = fileDialog.FileName;
				}
			}
		}

		private void DestinationPathTextBoxTextChanged(object sender, EventArgs e)
		{
			errorProvider.SetError(label1, string.IsNullOrWhiteSpace(DestinationPathTextBox.Text) ?
				Resources.FilePathNotSelected : null);

			this.SaveChangesAndNotify(this.model, m=> m.DestinationPath = this.DestinationPathTextBox.Text);
		}

		private void VisualizationSelectorVisualizationSettingsChanged(object sender, EventArgs e)
		{
			// Selector changes raised while the base control is updating are not saved back.
			if (!this.IsUpdating)
			{
				// All four selector values are copied to the model in a single
				// SaveChangesAndNotify call.
				this.SaveChangesAndNotify(this.model, m =>
				{
					m.VisualizationId = VisualizationSelector.VisualizationId;
					m.Width = VisualizationSelector.ImageWidth;
					m.Height = VisualizationSelector.ImageHeight;
					m.MaintainAspectRatioInUi = VisualizationSelector.MaintainAspectRatio;
				});
			}
		}
	}
}
