/*
 * Handles a missing library item. The user either browses the library for a replacement, or
 * chooses an empty table, no data from this source, the source data, or the data saved in the
 * analysis. Title, texts, help topics and the allowed options all come from the model. A browsed
 * entry goes into the model as soon as it is picked. OK requires an entry for the browse option
 * and clears it for the others, then sets the matching MissingLibrarySourceStrategy and the
 * apply-to-all flag before closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Import
{
	/// <summary>
	/// Dialog shown when a library item that data is loaded from is missing: the user browses
	/// the library for another item, or picks another way to go on. The choice is written to the
	/// model on OK.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MissingLibrarySourceDialog : Form
	{
		private readonly MissingLibrarySourcePromptModel model;
		private readonly RadioButton browseRadioButton = new RadioButton { AutoSize = true };
		private readonly TextBox newEntryTextBox = new TextBox { ReadOnly = true };
		private readonly RadioButton loadEmptyTableRadioButton = new RadioButton { Text = "Load an empty data table", AutoSize = true };
		private readonly RadioButton loadEmptySourceRadioButton = new RadioButton { Text = "Load no data from this source", AutoSize = true };
		private readonly RadioButton sourceDataRadioButton = new RadioButton { Text = "Use the source data", AutoSize = true };
		private readonly RadioButton topLevelDataRadioButton = new RadioButton { Text = "Use the data saved in the analysis", AutoSize = true };
		private readonly CheckBox applyToAllCheckBox = new CheckBox { Text = "Do the same for all missing items", AutoSize = true };
		/// <summary>
		/// Attaches help to the dialog only when the model gives a help topic.
		/// </summary>
		private readonly HelpProvider helpProvider = new DxpHelpProvider();

		/// <summary>
		/// Creates the dialog for the missing item; only the ways the model allows are offered.
		/// </summary>
		public MissingLibrarySourceDialog(MissingLibrarySourcePromptModel model)
		{
			this.model = model;
			Text = model.Title;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(460, 300);
			// Without a topic id, no help keyword is set on the dialog.
			if (!string.IsNullOrEmpty(model.HelpTopicId))
			{
				helpProvider.SetHelpKeyword(this, model.HelpTopicId);
				helpProvider.SetShowHelp(this, true);
			}

			var messageLabel = new Label { Text = model.MessageLabelText, Location = new Point(8, 8), Size = new Size(444, 32) };
			browseRadioButton.Text = model.BrowseRadioText;
			browseRadioButton.Location = new Point(8, 46);
			newEntryTextBox.Location = new Point(26, 70);
			newEntryTextBox.Size = new Size(340, 20);
			var browseButton = new Button { Text = "Browse...", Location = new Point(372, 68) };
			browseButton.Click += BrowseButtonClick;
			loadEmptyTableRadioButton.Location = new Point(8, 100);
			loadEmptyTableRadioButton.Enabled = model.CanLoadEmpty;
			loadEmptySourceRadioButton.Location = new Point(8, 124);
			// Both empty-data options depend on CanLoadEmpty, so they are enabled or disabled
			// together.
			loadEmptySourceRadioButton.Enabled = model.CanLoadEmpty;
			sourceDataRadioButton.Location = new Point(8, 148);
			sourceDataRadioButton.Enabled = model.HasSourceData;
			topLevelDataRadioButton.Location = new Point(8, 172);
			topLevelDataRadioButton.Enabled = model.HasTopLevelData;
			applyToAllCheckBox.Location = new Point(8, 208);
			// The check box always starts unchecked, whatever the model holds.
			applyToAllCheckBox.Enabled = model.EnableApplyToAllMissing;
			browseRadioButton.Checked = true;

			var okButton = new Button { Text = "OK", Location = new Point(296, 264) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(377, 264) };
			okButton.Click += OkButtonClick;
			Controls.AddRange(new Control[] { messageLabel, browseRadioButton, newEntryTextBox, browseButton, loadEmptyTableRadioButton, loadEmptySourceRadioButton, sourceDataRadioButton, topLevelDataRadioButton, applyToAllCheckBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void BrowseButtonClick(object sender, EventArgs e)
		{
			var context = model.ImportContext;
			// The library dialog shows only items of the model's library type, using services
			// taken from the model's import context.
			var visibleTypes = new List<InternalLibraryItemType> { InternalLibraryItemType.Get(model.LibraryType) };
			using (var dialog = new LibraryOpenDialog(context.GetService<InternalLibraryManager>(), context.GetService<InternalInformationModelManager>(), context.GetService<PreferenceManager>(), visibleTypes))
			{
				dialog.Text = model.BrowseDialogTitle;
				if (!string.IsNullOrEmpty(model.OptionalBrowseDialogHelpId))
				{
					dialog.HelpKeyword = model.OptionalBrowseDialogHelpId;
				}

				// Cancel or an empty selection leaves the model and the text box unchanged. With
				// several selected entries, only the first is used.
				if (dialog.ShowDialog(this) == DialogResult.OK && dialog.SelectedEntries.Count > 0)
				{
					// The entry is written to the model here, when it is picked, not when OK is
					// clicked.
					model.NewEntry = dialog.SelectedEntries[0];
					newEntryTextBox.Text = model.NewEntry.Title;
					browseRadioButton.Checked = true;
				}
			}
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			if (browseRadioButton.Checked)
			{
				// Choosing the browse option without having picked an entry shows a warning and
				// keeps the dialog open.
				if (model.NewEntry == null)
				{
					MessageBox.Show(this, "Browse for the item to use.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				// Strategy None together with a non-null NewEntry marks the replacement choice.
				model.SelectedStrategy = MissingLibrarySourceStrategy.None;
			}
			else
			{
				// A previously browsed entry is cleared, so it does not remain beside another
				// strategy.
				model.NewEntry = null;
				if (loadEmptyTableRadioButton.Checked)
				{
					model.SelectedStrategy = MissingLibrarySourceStrategy.LoadEmptyDataTable;
				}
				else if (loadEmptySourceRadioButton.Checked)
				{
					model.SelectedStrategy = MissingLibrarySourceStrategy.LoadEmptyDataForThisSource;
				}
				else if (sourceDataRadioButton.Checked)
				{
					model.SelectedStrategy = MissingLibrarySourceStrategy.UseSourceData;
				}
				else if (topLevelDataRadioButton.Checked)
				{
					model.SelectedStrategy = MissingLibrarySourceStrategy.UseTopLevelData;
				}
			}

			// A disabled check box always gives false.
			model.ApplyToAll = applyToAllCheckBox.Enabled && applyToAllCheckBox.Checked;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
