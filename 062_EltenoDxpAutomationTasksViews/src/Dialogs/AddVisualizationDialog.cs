using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Automation.Tasks.Tasks;

namespace Elteno.Dxp.Automation.Tasks.Views.Dialogs
{
	/// <summary>
	/// Picks the visualization of an email image attachment and its size. On OK the attachment is
	/// changed in place; without a visualization chosen its id stays empty.
	/// </summary>
	internal class AddVisualizationDialog : Form
	{
		private readonly SendEmail.ImageAttachment attachment;
		private readonly ComboBox visualizationComboBox;
		private readonly NumericUpDown widthUpDown;
		private readonly NumericUpDown heightUpDown;
		private readonly CheckBox hideTitleCheckBox;
		private readonly CheckBox titleAsTextCheckBox;

		private sealed class VisualItem
		{
			public VisualItem(Guid id, string name)
			{
				Id = id;
				Name = name;
			}

			public Guid Id { get; }

			public string Name { get; }

			public override string ToString() => Name;
		}

		public AddVisualizationDialog(AnalysisApplication application, SendEmail.ImageAttachment attachment)
		{
			this.attachment = attachment;

			Text = "Visualization";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(380, 200);

			visualizationComboBox = new ComboBox { Left = 100, Top = 12, Width = 268, DropDownStyle = ComboBoxStyle.DropDownList, Name = "visualizationComboBox" };
			widthUpDown = new NumericUpDown { Left = 100, Top = 44, Width = 80, Minimum = 20, Maximum = 10000, Name = "widthUpDown" };
			heightUpDown = new NumericUpDown { Left = 288, Top = 44, Width = 80, Minimum = 20, Maximum = 10000, Name = "heightUpDown" };
			hideTitleCheckBox = new CheckBox { Left = 12, Top = 78, Width = 356, Text = "Hide the title in the image", Name = "hideTitleCheckBox" };
			titleAsTextCheckBox = new CheckBox { Left = 12, Top = 104, Width = 356, Text = "Add the title as text above the image", Name = "titleAsTextCheckBox" };
			var okButton = new Button { Text = "OK", Left = 212, Top = 160, Width = 75, Name = "okButton" };
			var cancelButton = new Button { Text = "Cancel", Left = 293, Top = 160, Width = 75, DialogResult = DialogResult.Cancel };
			okButton.Click += OkButtonClick;
			Controls.AddRange(new Control[]
			{
				new Label { Text = "Visualization:", Left = 12, Top = 15, Width = 85 }, visualizationComboBox,
				new Label { Text = "Width:", Left = 12, Top = 47, Width = 85 }, widthUpDown,
				new Label { Text = "Height:", Left = 200, Top = 47, Width = 85 }, heightUpDown,
				hideTitleCheckBox, titleAsTextCheckBox, okButton, cancelButton
			});
			AcceptButton = okButton;
			CancelButton = cancelButton;

			// Every visual of every page, named "page - title" like the other task views.
			var document = application?.Document;
			if (document != null)
			{
				foreach (Page page in document.Pages)
				{
					foreach (Visual visual in page.Visuals)
					{
						visualizationComboBox.Items.Add(new VisualItem(visual.Id, Common.CreateVisualDisplayName(page, visual)));
					}
				}
			}

			visualizationComboBox.SelectedItem = visualizationComboBox.Items.Cast<VisualItem>().FirstOrDefault(i => i.Id == attachment.VisualizationId);
			widthUpDown.Value = Math.Max(widthUpDown.Minimum, Math.Min(widthUpDown.Maximum, attachment.Width));
			heightUpDown.Value = Math.Max(heightUpDown.Minimum, Math.Min(heightUpDown.Maximum, attachment.Height));
			hideTitleCheckBox.Checked = attachment.HideTitleFromImage;
			titleAsTextCheckBox.Checked = attachment.AddVisualizationTitleAsText;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			if (visualizationComboBox.SelectedItem is VisualItem item)
			{
				attachment.VisualizationId = item.Id;
			}

			attachment.Width = (int)widthUpDown.Value;
			attachment.Height = (int)heightUpDown.Value;
			attachment.HideTitleFromImage = hideTitleCheckBox.Checked;
			attachment.AddVisualizationTitleAsText = titleAsTextCheckBox.Checked;
			DialogResult = DialogResult.OK;
		}
	}
}
