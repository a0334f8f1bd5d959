/*
 * Edits one file attachment: a path, a title and whether to delete the file after sending, read
 * back through Path, Title and DeleteAfterSend once the dialog closes. The constructor fills an
 * insert-field menu from the tag list, hooks Enter on each top-level control, and builds the
 * delete-warning text before copying existing attachment values into the controls. OK is enabled
 * only while the path passes validation in PathTextBoxTextChanged, and the insert-field menu only
 * while an editable text box has focus.
 */
using System.Windows.Forms;

using static Elteno.Dxp.Automation.Tasks.Tasks.SendEmail;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Application;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using System;
using Elteno.Dxp.Internal;
using System.Collections.Generic;

namespace Elteno.Dxp.Automation.Tasks.Views.Dialogs
{
	/// <summary>
	/// Dialog for entering or selecting the path to a file attachment.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class SelectFileAttachmentDialog : Form
	{
		private readonly string deleteWarningToolTip;

		private SelectFileAttachmentDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Create a new select file attachments dialog.
		/// </summary>
		public SelectFileAttachmentDialog(AnalysisApplication application, FileAttachment informationToSet)
		{
			Robustness.ValidateArgumentNotNull("application", application);
			InitializeComponent();

			okButton.Enabled = false;
			// The tagger serves here to enumerate tags and produce a sample value for each menu
			// item's tooltip.
			var tagger = TagReplacement.CreateWithFrozenTime(Guid.NewGuid().ToString("N"), null);
			foreach (TagReplacement.Tag tag in tagger.Tags)
			{
				string toolTip = Localization.Format(Resources.ToolStripToolTip, tag.TagText, tag.GetValue(application, null));
				// The tag text is stored in Tag so AddFieldToActiveTextBox can read it back on
				// click.
				ToolStripItem toolStripItem = insertFieldMenuItem.DropDownItems.Add(tag.Description, null, new EventHandler(AddFieldToActiveTextBox));
				toolStripItem.Tag = tag.TagText;
				
				if (!string.IsNullOrWhiteSpace(toolTip))
					toolStripItem.ToolTipText = toolTip;
			}

			// Entering any top-level control re-evaluates whether the insert-field menu can be
			// used.
			foreach (var crl in this.Controls)
			{
				((Control)crl).Enter += ControlFocusEnter;
			}

			deleteWarningToolTip = Resources.DeleteAttachmentFileWarningToolTip;
			SecuritySettings securitySettings = AutomationFrameworkSettingsGroup.Instance.SecuritySettings;
			if (securitySettings != null)
			{
				// Zero minutes replaces the warning with a message naming the config setting; a
				// positive value appends the minutes; a negative value keeps the plain warning.
				if (securitySettings.AllowDeleteOfFilesModifiedLastMinutes == 0)
				{
					deleteWarningToolTip = Localization.FormatInvariant(
							Resources.DeleteAttachmentFileDisabled, 
							"Elteno.Dxp.Worker.Automation.config/Elteno.Dxp.Automation.Framework/security/allowDeleteOfFilesModifiedLastMinutes");
				}
				else if (securitySettings.AllowDeleteOfFilesModifiedLastMinutes > 0)
				{
					deleteWarningToolTip += " " + Localization.FormatInvariant(
							Resources.DeleteAttachmentFileWarningToolTipSuffix, 
							securitySettings.AllowDeleteOfFilesModifiedLastMinutes, 
							"Elteno.Dxp.Worker.Automation.config/Elteno.Dxp.Automation.Framework/security/allowDeleteOfFilesModifiedLastMinutes");
				}				
			}
			toolTip.SetToolTip(deleteAfterSendCheckBox, deleteWarningToolTip);

			// Must follow the warning setup: setting Checked to true raises CheckedChanged, which
			// shows deleteWarningToolTip, and setting the path raises TextChanged, which decides
			// whether OK starts enabled.
			if (informationToSet != null)
			{
				pathTextBox.Text = informationToSet.FilePath;
				titleTextBox.Text = informationToSet.Title;
				deleteAfterSendCheckBox.Checked = informationToSet.DeleteAfterSend;
			}
		}

		#region public

		/// <summary>
		/// Returns the path that the user has entered in the dialog.
		/// </summary>
		public string Path
		{
			get { return pathTextBox.Text; }
		}

		/// <summary>
		/// Returns the title that the user has entered in the dialog.
		/// </summary>
		public string Title
		{
			get { return titleTextBox.Text; }
		}

		/// <summary>
		/// Returns if the file should be deleted after mail sent
		/// </summary>
		public bool DeleteAfterSend
		{
			get { return deleteAfterSendCheckBox.Checked; }
		}

		#endregion

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			UpdateUi();
		}
		private void PathTextBoxTextChanged(object sender, EventArgs e)
		{
			// On failure the reason is shown beside the path label and OK is disabled until the
			// text validates.
			if (Common.TrySplitOutputPathIntoDirectoryAndFileWithCheck(pathTextBox.Text, out _, out _, 
				out string exceptionMessage, true, false, false))
			{
				okButton.Enabled = true;
				errorProvider.SetError(pathLabel, null);
			}
			else
			{
				errorProvider.SetError(pathLabel, Resources.PathNotCorrect + Environment.NewLine + exceptionMessage);
				okButton.Enabled = false;			
			}		
		}

		private void BrowsButtonClick(object sender, EventArgs e)
		{
			string actualPath;
			string actualFilename;
			// A current path that splits cleanly pre-fills the open dialog's folder and file name;
			// otherwise the dialog opens with its defaults.
			if (Common.TrySplitOutputPathIntoDirectoryAndFileWithCheck(pathTextBox.Text, out string directory,
				out string file, out string _, false, true, false))
			{
				actualPath = directory;
				actualFilename = file;
			}
			else
			{
				actualPath = String.Empty;
				actualFilename = String.Empty;
			}

			using (var sd = new OpenFileDialog())
			{
				sd.AddExtension = true;
				sd.Filter = "(*.*)|*.*";
				if (!string.IsNullOrWhiteSpace(actualFilename))
					sd.FileName = actualFilename;				
				if (!string.IsNullOrWhiteSpace(actualPath))
					sd.InitialDirectory = actualPath;


				DialogResult result = sd.ShowDialog(this);				
				if (result == DialogResult.OK)
				{
					// Setting the text runs PathTextBoxTextChanged, so a browsed file is validated
					// like typed input.
					pathTextBox.Text = sd.FileName;
				}
			}
		}

		private void ControlFocusEnter(object sender, EventArgs e)
		{
			UpdateUi();
		}
		private void DeleteAfterSendCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			errorProviderWarning.SetError(deleteAfterSendCheckBox, deleteAfterSendCheckBox.Checked ? deleteWarningToolTip : null);
		}

		/// <summary>
		/// Inserts the clicked tag at the caret of the focused editable text box, replacing any
		/// selected text; nothing happens when no such box has focus.
		/// </summary>
		private void AddFieldToActiveTextBox(object sender, EventArgs e)
		{
			string toAdd = (string)((ToolStripMenuItem)sender).Tag;
			TextBox textbox = GetFocusedEditableTextBox();
			if (textbox != null)
			{
				string text = textbox.Text;
				if (textbox.SelectionLength > 0)
					text = text.Remove(textbox.SelectionStart, textbox.SelectionLength);
				text = text.Insert(textbox.SelectionStart, toAdd);
				textbox.Text = text;
				textbox.SelectionLength = 0;
				textbox.SelectionStart += text.Length;
			}
		}

		private void UpdateUi()
		{
			insertFieldMenuItem.Enabled = (GetFocusedEditableTextBox() != null);
		}

		private TextBox GetFocusedEditableTextBox()
		{
			// Focused is checked too because GetFocusedControl may return a control that only
			// contains the focus.
			if (GetFocusedControl() is TextBox textbox && textbox.Focused && !textbox.ReadOnly)
				return textbox;
			return null;
		}

		private Control GetFocusedControl()
		{
			Control focused = ActiveControl;

			if (focused != null)
			{
				// When ActiveControl is a container of the focused control, returns its direct
				// child that contains focus; otherwise ActiveControl itself, or null when there is
				// none.
				while (focused.ContainsFocus && !focused.Focused)
				{
					foreach (Control c in focused.Controls)
					{
						if (c.ContainsFocus)
						{
							return c;
						}
					}
				}
			}
			return focused;
		}
	}
}
