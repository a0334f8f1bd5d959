/*
 * Offers five ways to go on when a file is missing: a path that is typed or browsed to, the file
 * in the analysis folder, empty data, the source data, or the data saved in the analysis. Options
 * the model does not allow are disabled, and the path option starts checked. OK checks that a
 * chosen path exists, then writes the matching MissingFileOperation, the path when it applies, and
 * the same-for-all flag to the model.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Import
{
	/// <summary>
	/// Dialog shown when a file that data is loaded from is missing: the user points at the file
	/// elsewhere, or picks another way to go on. The choice is written to the model on OK.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MissingFileDialog : Form
	{
		private readonly MissingFile model;
		/// <summary>
		/// All radio buttons sit directly on the form, so they form one group and checking one
		/// unchecks the rest.
		/// </summary>
		private readonly RadioButton specifiedPathRadioButton = new RadioButton { Text = "Browse for the file:", AutoSize = true };
		private readonly TextBox filePathTextBox = new TextBox();
		private readonly RadioButton sameAsAnalysisRadioButton = new RadioButton { Text = "Use the file in the folder of the analysis", AutoSize = true };
		private readonly RadioButton loadEmptyRadioButton = new RadioButton { Text = "Load empty data", AutoSize = true };
		private readonly RadioButton sourceDataRadioButton = new RadioButton { Text = "Use the source data", AutoSize = true };
		private readonly RadioButton topLevelDataRadioButton = new RadioButton { Text = "Use the data saved in the analysis", AutoSize = true };
		private readonly CheckBox sameForAllCheckBox = new CheckBox { Text = "Do the same for all missing files", AutoSize = true };

		/// <summary>
		/// Creates the dialog for the missing file; only the ways the model allows are offered.
		/// </summary>
		public MissingFileDialog(MissingFile model)
		{
			this.model = model;
			Text = "Missing File";
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(460, 290);

			var messageLabel = new Label { Text = "The file " + model.FilePath + " could not be found.", Location = new Point(8, 8), Size = new Size(444, 32) };
			specifiedPathRadioButton.Location = new Point(8, 46);
			filePathTextBox.Location = new Point(26, 70);
			filePathTextBox.Size = new Size(340, 20);
			filePathTextBox.Text = model.FilePath;
			var browseButton = new Button { Text = "Browse...", Location = new Point(372, 68) };
			browseButton.Click += BrowseButtonClick;
			sameAsAnalysisRadioButton.Location = new Point(8, 100);
			// The analysis-folder option is enabled only when the model's resolved path is set and
			// a file exists there when the dialog is built.
			sameAsAnalysisRadioButton.Enabled = !string.IsNullOrEmpty(model.ResolvedPath) && File.Exists(model.ResolvedPath);
			loadEmptyRadioButton.Location = new Point(8, 124);
			loadEmptyRadioButton.Enabled = model.CanLoadEmpty;
			sourceDataRadioButton.Location = new Point(8, 148);
			sourceDataRadioButton.Enabled = model.HasSourceData;
			topLevelDataRadioButton.Location = new Point(8, 172);
			topLevelDataRadioButton.Enabled = model.HasTopLevelData;
			sameForAllCheckBox.Location = new Point(8, 208);
			sameForAllCheckBox.Enabled = model.EnableSameForAll;
			sameForAllCheckBox.Checked = model.SameForAll;
			// The path option is the only one never disabled, so it is checked at the start.
			specifiedPathRadioButton.Checked = true;

			var okButton = new Button { Text = "OK", Location = new Point(296, 254) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(377, 254) };
			okButton.Click += OkButtonClick;
			Controls.AddRange(new Control[] { messageLabel, specifiedPathRadioButton, filePathTextBox, browseButton, sameAsAnalysisRadioButton, loadEmptyRadioButton, sourceDataRadioButton, topLevelDataRadioButton, sameForAllCheckBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void BrowseButtonClick(object sender, EventArgs e)
		{
			using (var dialog = new OpenFileDialog())
			{
				// Only the file name part of the current text prefills the open dialog, not its
				// folder.
				dialog.FileName = Path.GetFileName(filePathTextBox.Text);
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					filePathTextBox.Text = dialog.FileName;
					// A picked file switches the choice back to the path option, even if another
					// option was checked.
					specifiedPathRadioButton.Checked = true;
				}
			}
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			if (specifiedPathRadioButton.Checked)
			{
				// For example, the text "C:\data\a.csv" with no such file shows a warning and
				// returns, so the dialog stays open and the model is untouched.
				if (!File.Exists(filePathTextBox.Text))
				{
					MessageBox.Show(this, "The file does not exist.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				// The path is written only for this option; the other options leave the model's
				// FilePath as it was.
				model.FilePath = filePathTextBox.Text;
				model.Operation = MissingFileOperation.SpecifiedPath;
			}
			else if (sameAsAnalysisRadioButton.Checked)
			{
				model.Operation = MissingFileOperation.SamePathAsAnalysis;
			}
			else if (loadEmptyRadioButton.Checked)
			{
				model.Operation = MissingFileOperation.LoadEmptyData;
			}
			else if (sourceDataRadioButton.Checked)
			{
				model.Operation = MissingFileOperation.UseSourceData;
			}
			else if (topLevelDataRadioButton.Checked)
			{
				model.Operation = MissingFileOperation.UseTopLevelData;
			}

			// A disabled check box gives false, even though the constructor copied a true
			// SameForAll from the model into it.
			model.SameForAll = sameForAllCheckBox.Enabled && sameForAllCheckBox.Checked;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
