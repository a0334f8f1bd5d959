/*
 * Edits a SendEmail task in a WinForms control: UpdateControlsCore copies the model's recipients,
 * sender, subject, message, links and attachments into the controls, and each control's handler
 * writes its value back through SaveChangesAndNotify. Recipient boxes hold separator-joined
 * addresses, which GetEmailAddresses splits back into lists. The browse buttons open an address
 * picker that needs the preferences loaded in UpdateControlsCore. Attachments appear in two list
 * boxes, images wrapped in VisualizationListItem and files as FileAttachment objects. Add, edit
 * and remove change model.Attachments and then call UpdateControls to rebuild both lists. Only the
 * public constructor sets model, which UpdateControlsCore and the handlers dereference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Elteno.Dxp.Automation.Tasks.Views.Dialogs;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Views {
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	internal class SendEmailControl : BaseTasksControl {
		private readonly SendEmail model;
		/// <summary>
		/// Stays null until UpdateControlsCore finds a stored SendEmailControlPrefrences; while
		/// null the browse buttons are hidden and SelectEmailAddresses would reject the call.
		/// </summary>
		private SendEmailControlPrefrences preferences;

		private IContainer components;
		private Label toLabel;
		private TextBox toTextBox;
		private Label label2;
		private TextBox SubjectTextBox;
		private ListBox attachedVisualizationListBox;
		private Label attachedVisualizationLabel;
		private Button visualizationRemoveButton;
		private Label label4;
		private TextBox MessageTextBox;
		private Button visualizationAddButton;
		private CheckBox AttachAnalysisCheckBox;
		private CheckBox LibraryLinkcheckBox;
		private CheckBox WebplayerlinkcheckBox;
		private TextBox LibraryLinktextBox;
		private TextBox WebPlayerTextBox;
		private Button toBrowsButton;
		private ListBox attachedFilesListBox;
		private Label attachedFilesLabel;
		private Button attachedFilesRemoveButton;
		private Button attachedFilesAddButton;
		private Label ccLabel;
		private TextBox ccTextBox;
		private Button ccBrowsButton;
		private Label bccLabel;
		private TextBox bccTextBox;
		private Button bccBrowsButton;
		private Button visualizationEditButton;
		private Button attachedFilesEditButton;
		private TextBox fromTextBox;
		private Label fromLabel;

		internal SendEmailControl() {
			this.InitializeComponent();
			// The designer tooltip is a format string; filling it with the separator's display
			// name and reusing it tells users of all three address boxes how to separate entries.
			var toolTip = this.TooltipControl.GetToolTip(this.toTextBox);
			toolTip = Localization.Format(toolTip, CommonView.ListSeparatorDisplayName);
			this.TooltipControl.SetToolTip(this.toTextBox, toolTip);
			this.TooltipControl.SetToolTip(this.ccTextBox, toolTip);
			this.TooltipControl.SetToolTip(this.bccTextBox, toolTip);

			// Default state
			this.LibraryLinkcheckBox.Checked = false;
			this.WebplayerlinkcheckBox.Checked = false;
			this.AttachAnalysisCheckBox.Checked = false;
		}

		public SendEmailControl(SendEmail model)
			: this()
		{
			this.model = model;
		}

		protected override void UpdateControlsCore() {
			base.UpdateControlsCore();

		    // A missing preference manager is treated as a broken host and fails loudly rather
		    // than silently hiding features.
		    PreferenceManager prefMgr = EditingContext.Application.GetService<PreferenceManager>();
		    if (prefMgr == null) {
		        throw new InvalidOperationException("Cannot get the preference manager from the analysis application in SendEmailControl.EditingContext.Application.");
		    }

		    if (prefMgr.PreferenceExists<SendEmailControlPrefrences>()) {
		        this.preferences = prefMgr.GetPreference<SendEmailControlPrefrences>();
		    }

			// Without address search the browse buttons are hidden and the address boxes are
			// widened to the subject box's width to fill the freed space.
			if (this.preferences == null || !this.preferences.IsSearchEnabled) {
				this.toBrowsButton.Visible = false;
				this.toTextBox.Width = this.SubjectTextBox.Width;
				this.ccBrowsButton.Visible = false;
				this.ccTextBox.Width = this.SubjectTextBox.Width;
				this.bccBrowsButton.Visible = false;
				this.bccTextBox.Width = this.SubjectTextBox.Width;
			}

			// Empty recipient lists leave the box text as it was rather than writing an empty
			// string.
			if (this.model.Recipients.Count > 0) {
				this.toTextBox.Text = String.Join(CommonView.ListSeparator, this.model.Recipients);
			}
			if (this.model.RecipientsCc.Count > 0) {
				this.ccTextBox.Text = String.Join(CommonView.ListSeparator, this.model.RecipientsCc);
			}
			if (this.model.RecipientsBcc.Count > 0) {
				this.bccTextBox.Text = String.Join(CommonView.ListSeparator, this.model.RecipientsBcc);
			}
			this.fromTextBox.Text = this.model.From;
			this.MessageTextBox.Text = CommonView.NormalizeLineBreaks(this.model.Message);
			this.SubjectTextBox.Text = this.model.Subject;

			// Each link only turns its checkbox on; if two links share a target, the later one's
			// text wins.
			foreach (var link in this.model.Links) {
				if (link.LinkTarget == SendEmail.Link.Target.Library) {
					this.LibraryLinkcheckBox.Checked = true;
					this.LibraryLinktextBox.Text = link.LinkText;
				}
				if (link.LinkTarget == SendEmail.Link.Target.WebPlayer) {
					this.WebplayerlinkcheckBox.Checked = true;
					this.WebPlayerTextBox.Text = link.LinkText;
				}
			}

			// Both lists are rebuilt from model.Attachments on every update, so add, edit and
			// remove handlers call UpdateControls instead of editing the list boxes directly.
			this.attachedVisualizationListBox.Items.Clear();
			this.attachedFilesListBox.Items.Clear();

			var document = this.EditingContext.Application.Document;
			foreach (var attachment in this.model.Attachments) {
				if (attachment is SendEmail.AnalysisAttachment) {
					this.AttachAnalysisCheckBox.Checked = true;
				}
				else if (attachment is SendEmail.ImageAttachment) {
					var imageAttachment = (SendEmail.ImageAttachment)attachment;
					Visual visual;
					Page page;
					// If there is no document or the visualization id no longer resolves, the
					// attachment stays listed under Resources.UnknownImage so it can still be
					// edited or removed.
					if (document != null && Common.TryGetVisualAndPageFromDocument(document, imageAttachment.VisualizationId, out visual, out page)) {
						var name = Common.CreateVisualDisplayName(page, visual);
						this.attachedVisualizationListBox.Items.Add(new VisualizationListItem(name, imageAttachment));
					} else {
						this.attachedVisualizationListBox.Items.Add(new VisualizationListItem(Resources.UnknownImage, imageAttachment));
					}
				}
				else if (attachment is SendEmail.FileAttachment) {
					var fileAttachment = (SendEmail.FileAttachment)attachment;
					// File attachments go in as-is; the list box shows their Name member, as set
					// by DisplayMember in InitializeComponent.
					this.attachedFilesListBox.Items.Add(fileAttachment);
				}
			}
			
			this.UpdateUI();
		}

		private void UpdateUI() {
			// Remove and Edit act on SelectedItem, so they are enabled only while the matching
			// list has a selection.
			this.visualizationRemoveButton.Enabled = this.attachedVisualizationListBox.SelectedIndices.Count > 0;
			this.visualizationEditButton.Enabled = this.attachedVisualizationListBox.SelectedIndices.Count > 0;

			this.attachedFilesRemoveButton.Enabled = this.attachedFilesListBox.SelectedIndices.Count > 0;
			this.attachedFilesEditButton.Enabled = this.attachedFilesListBox.SelectedIndices.Count > 0;
		}

		private void SelectEmailAddresses(TextBox textBoxOfSeparatedAddresses) {
			// Only reachable from the browse buttons, which UpdateControlsCore hides when
			// preferences are null.
			Robustness.ValidateArgumentNotNull("preferences", this.preferences);
			Robustness.ValidateArgumentNotNull("textBoxOfSeparatedAddresses", textBoxOfSeparatedAddresses);
			// The current text is split into the dialog's starting selection; on OK the joined
			// result is written back, and setting Text raises TextChanged, so the matching handler
			// stores it in the model.
			using (var dialog = new SelectEmailAddressDialog(this.preferences, textBoxOfSeparatedAddresses.Text.Split(CommonView.ListSeparator.ToCharArray()))) {
				if (dialog.ShowDialog(this) == DialogResult.OK) {
					textBoxOfSeparatedAddresses.Text = String.Join(CommonView.ListSeparator, dialog.SelectedAddresses);
				}
			}
		}

		/// <summary>
		/// Splits on each character of ListSeparator and drops whitespace-only pieces without
		/// trimming the rest; with a separator of ";" the text "a@x; ;b@x" yields "a@x" and "b@x",
		/// while "a@x; b@x" yields "a@x" and " b@x".
		/// </summary>
		private static List<string> GetEmailAddresses(TextBox textBoxOfSeparatedAddresses) {
			Robustness.ValidateArgumentNotNull("textBoxOfSeparatedAddresses", textBoxOfSeparatedAddresses);

			var result = new List<string>();
			if (String.IsNullOrWhiteSpace(textBoxOfSeparatedAddresses.Text)) {
				return result;
			}
			foreach (var address in textBoxOfSeparatedAddresses.Text.Split(CommonView.ListSeparator.ToCharArray())) {
				if (!String.IsNullOrWhiteSpace(address)) {
					result.Add(address);
				}
			}
			return result;
		}

		private void ToTextBoxTextChanged(object sender, EventArgs e) {
			this.SaveChangesAndNotify(this.model, m => m.Recipients = GetEmailAddresses(this.toTextBox));
		}

		private void ToBrowsButtonClick(object sender, EventArgs e) {
			SelectEmailAddresses(this.toTextBox);
		}

		private void CcTextBoxTextChanged(object sender, EventArgs e) {
			this.SaveChangesAndNotify(this.model, m => m.RecipientsCc = GetEmailAddresses(this.ccTextBox));
		}

		private void CcBrowsButtonClick(object sender, EventArgs e) {
			SelectEmailAddresses(this.ccTextBox);
		}
		
		private void BccTextBoxTextChanged(object sender, EventArgs e) {
			this.SaveChangesAndNotify(this.model, m => m.RecipientsBcc = GetEmailAddresses(this.bccTextBox));
		}

		private void BccBrowsButtonClick(object sender, EventArgs e) {
			SelectEmailAddresses(this.bccTextBox);
		}
		
		private void FromTextBoxTextChanged(object sender, EventArgs e) {
			this.SaveChangesAndNotify(this.model, m => m.From = this.fromTextBox.Text);
		}

		private void SubjectTextBoxTextChanged(object sender, EventArgs e) {
			this.SaveChangesAndNotify(this.model, m => m.Subject = this.SubjectTextBox.Text);
		}

		private void MessageTextBoxTextChanged(object sender, EventArgs e)
		{
			this.SaveChangesAndNotify(this.model, m => m.Message = this.MessageTextBox.Text);
		}

		/// <summary>
		/// One handler serves both link checkboxes and both link text boxes: it rebuilds the whole
		/// link list from their current state, so an unchecked link is dropped even if its text box
		/// still holds text.
		/// </summary>
		private void LinkWebPlayerOrLibraryChanged(object sender, EventArgs e) {
			if (this.IsUpdating == false) {
				// save changes
				List<SendEmail.Link> links = new List<SendEmail.Link>();
				if (this.LibraryLinkcheckBox.Checked) {
					links.Add(new SendEmail.Link(SendEmail.Link.Target.Library, this.LibraryLinktextBox.Text));
				}
				if (this.WebplayerlinkcheckBox.Checked) {
					links.Add(new SendEmail.Link(SendEmail.Link.Target.WebPlayer, this.WebPlayerTextBox.Text));
				}
				this.SaveChangesAndNotify(this.model, m => m.Links = links);
			}
		}

		private void AttachAnalysisCheckBoxCheckedChanged(object sender, EventArgs e) {
			if (this.IsUpdating == false) {
				SendEmail.AnalysisAttachment analysisAttachment = new SendEmail.AnalysisAttachment();
				// save changes
				if (this.AttachAnalysisCheckBox.Checked) {
					SaveChangesAndNotify(this.model, m => m.Attachments.Add(analysisAttachment));
				} else {
					// Walks backwards so removing an entry does not shift the indices still to be
					// visited; every AnalysisAttachment is removed, each in its own save call.
					for (var i = this.model.Attachments.Count - 1; i >= 0; i--) {
						var attachment = this.model.Attachments[i] as SendEmail.AnalysisAttachment;
						if (attachment != null) {
							SaveChangesAndNotify(this.model, m => m.Attachments.Remove(attachment));
						}
					}
				}
			}
		}

		private void VisualizationAddButtonClick(object sender, EventArgs e) {
			if (this.IsUpdating == false) {
				// The dialog receives this fresh attachment to fill in; it is added only when it
				// ends up with a non-empty VisualizationId.
				var imageAttachment = new SendEmail.ImageAttachment();
				using (var dialog = new AddVisualizationDialog(this.EditingContext.Application, imageAttachment)) {
					if (dialog.ShowDialog(this) == DialogResult.OK) {
						if (imageAttachment.VisualizationId != Guid.Empty) {
							SaveChangesAndNotify(this.model, m => m.Attachments.Add(imageAttachment));
							this.UpdateControls();
						}
					}
				}
			}
		}

		private void VisualizationEditButtonClick(object sender, EventArgs e) {
			var listItem = this.attachedVisualizationListBox.SelectedItem as VisualizationListItem;
			if (listItem != null) {
				// The dialog gets the very attachment object held in model.Attachments, so any
				// changes it makes land in the model directly; the empty action then only runs the
				// save-and-notify step.
				using (var dialog = new AddVisualizationDialog(this.EditingContext.Application, listItem.ImageAttachment)) {
					if (dialog.ShowDialog(this) == DialogResult.OK) {
						SaveChangesAndNotify(this.model, m => { });
						this.UpdateControls();
					}
				}
			}
		}

		private void VisualizationListBoxDoubleClick(object sender, EventArgs e) {
			this.VisualizationEditButtonClick(sender, e);
		}

		private void VisualizationRemoveButtonClick(object sender, EventArgs e) {
			// Removal is by reference, using the attachment wrapped in the selected list item.
			var removeObject = this.attachedVisualizationListBox.SelectedItem;

			var listItem = removeObject as VisualizationListItem;
			if (listItem != null) {
				this.SaveChangesAndNotify(this.model, m => m.Attachments.Remove(listItem.ImageAttachment));
				this.UpdateControls();
			}
		}

		private void VisualizationListBoxMouseMove(object sender, MouseEventArgs e) {
			// IndexFromPoint returns -1 when the pointer is over no item, which the range check
			// rejects.
			var index = this.attachedVisualizationListBox.IndexFromPoint(e.Location);
			if (index >= 0 && index < this.attachedVisualizationListBox.Items.Count) {
				var listItem = this.attachedVisualizationListBox.Items[index] as VisualizationListItem;
				if (listItem != null) {
					// The tooltip is reset only when its text differs, so moving within one item
					// does not set it again on every mouse move.
					if (this.TooltipControl.GetToolTip(this.attachedVisualizationListBox) != listItem.ToString()) {
						TooltipControl.SetToolTip(this.attachedVisualizationListBox, listItem.ToString());
					}
					return;
				}
			}
			// Off any item, a leftover tooltip is cleared so it does not describe the last item
			// hovered.
			if (!String.IsNullOrWhiteSpace(this.TooltipControl.GetToolTip(this.attachedVisualizationListBox))) {
				this.TooltipControl.SetToolTip(this.attachedVisualizationListBox, null);
			}
		}

		private void AttachedListBoxSelectedIndexChanged(object sender, EventArgs e) {
			this.UpdateUI();
		}
		
		private void AttachedFilesAddButtonClick(object sender, EventArgs e) {
			// Passing null opens the dialog for a new attachment; the edit handler passes the
			// selected one instead.
			using (var dialog = new Views.Dialogs.SelectFileAttachmentDialog(this.EditingContext.Application, null)) {
				if (dialog.ShowDialog(this) == DialogResult.OK) {
					if (!String.IsNullOrWhiteSpace(dialog.Path)) {
						var title = dialog.Title;
						// A blank title falls back to the file name, so the path
						// "C:\reports\q1.pdf" gets the title "q1.pdf".
						if (String.IsNullOrWhiteSpace(title)) {
							title = Path.GetFileName(dialog.Path);
						}
						var attachment = new SendEmail.FileAttachment(dialog.Path, title, dialog.DeleteAfterSend);
						this.SaveChangesAndNotify(this.model, m => m.Attachments.Add(attachment));
						this.UpdateControls();
					}
				}
			}
		}

		private void AttachedFilesEditButtonClick(object sender, EventArgs e) {
			var listItem = this.attachedFilesListBox.SelectedItem as SendEmail.FileAttachment;
			if (listItem != null) {
				using (var dialog = new Views.Dialogs.SelectFileAttachmentDialog(this.EditingContext.Application, listItem)) {
					if (dialog.ShowDialog(this) == DialogResult.OK) {
						if (!String.IsNullOrWhiteSpace(dialog.Path)) {
							var title = dialog.Title;
							if (String.IsNullOrWhiteSpace(title)) {
								title = Path.GetFileName(dialog.Path);
							}
							var modified = new SendEmail.FileAttachment(dialog.Path, title, dialog.DeleteAfterSend);
							// Copies the new values into the existing attachment instead of
							// replacing it, so it keeps its place in model.Attachments and stays
							// the object the list box holds.
							this.SaveChangesAndNotify(this.model, m => {
								listItem.FilePath = modified.FilePath;
								listItem.Title = modified.Title;
								listItem.DeleteAfterSend = modified.DeleteAfterSend;
							});
							this.UpdateControls();
						}
					}
				}
			}
		}

		private void AttachedFilesListBoxDoubleClick(object sender, EventArgs e) {
			this.AttachedFilesEditButtonClick(sender, e);
		}

		private void AttachedFilesRemoveButtonClick(object sender, EventArgs e) {
			var removeObject = this.attachedFilesListBox.SelectedItem;
			var listItem = removeObject as SendEmail.FileAttachment;
			if (listItem != null) {
				// Removes by reference; the list box items are the model's own FileAttachment
				// objects.
				this.SaveChangesAndNotify(this.model, m => m.Attachments.Remove(listItem));
				this.UpdateControls();
			}
		}

		private void AttachedFilesListBoxMouseMove(object sender, MouseEventArgs e) {
			var index = this.attachedFilesListBox.IndexFromPoint(e.Location);
			if (index >= 0 && index < this.attachedFilesListBox.Items.Count) {
				var listItem = this.attachedFilesListBox.Items[index] as SendEmail.FileAttachment;
				if (listItem != null) {
					// FormatToolTip is called twice per move when the text differs, once to
					// compare and once to set.
					if (this.TooltipControl.GetToolTip(this.attachedFilesListBox) != listItem.FormatToolTip()) {
						this.TooltipControl.SetToolTip(this.attachedFilesListBox, listItem.FormatToolTip());
					}
					return;
				}
			}
			if (!String.IsNullOrWhiteSpace(this.TooltipControl.GetToolTip(this.attachedFilesListBox))) {
				this.TooltipControl.SetToolTip(this.attachedFilesListBox, null);
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && (this.components != null)) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Besides layout, this wires every handler above; LinkWebPlayerOrLibraryChanged is
		/// attached to both link checkboxes and both link text boxes, and both list boxes share
		/// AttachedListBoxSelectedIndexChanged.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SendEmailControl));
			this.toLabel = new Label();
			this.toTextBox = new TextBox();
			this.label2 = new Label();
			this.SubjectTextBox = new TextBox();
			this.attachedVisualizationListBox = new ListBox();
			this.attachedVisualizationLabel = new Label();
			this.visualizationRemoveButton = new Button();
			this.label4 = new Label();
			this.MessageTextBox = new TextBox();
			this.visualizationAddButton = new Button();
			this.AttachAnalysisCheckBox = new CheckBox();
			this.LibraryLinkcheckBox = new CheckBox();
			this.WebplayerlinkcheckBox = new CheckBox();
			this.LibraryLinktextBox = new TextBox();
			this.WebPlayerTextBox = new TextBox();
			this.toBrowsButton = new Button();
			this.attachedFilesListBox = new ListBox();
			this.attachedFilesLabel = new Label();
			this.attachedFilesRemoveButton = new Button();
			this.attachedFilesAddButton = new Button();
			this.ccLabel = new Label();
			this.ccTextBox = new TextBox();
			this.ccBrowsButton = new Button();
			this.bccLabel = new Label();
			this.bccTextBox = new TextBox();
			this.bccBrowsButton = new Button();
			this.visualizationEditButton = new Button();
			this.attachedFilesEditButton = new Button();
			this.fromTextBox = new TextBox();
			this.fromLabel = new Label();
			this.SuspendLayout();
			// 
			// toLabel
			// 
			resources.ApplyResources(this.toLabel, "toLabel");
			this.toLabel.Name = "toLabel";
			// 
			// toTextBox
			// 
			resources.ApplyResources(this.toTextBox, "toTextBox");
			this.toTextBox.Name = "toTextBox";
			this.TooltipControl.SetToolTip(this.toTextBox, resources.GetString("toTextBox.ToolTip"));
			this.toTextBox.TextChanged += new EventHandler(this.ToTextBoxTextChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// SubjectTextBox
			// 
			resources.ApplyResources(this.SubjectTextBox, "SubjectTextBox");
			this.SubjectTextBox.Name = "SubjectTextBox";
			this.SubjectTextBox.TextChanged += new EventHandler(this.SubjectTextBoxTextChanged);
			// 
			// attachedVisualizationListBox
			// 
			resources.ApplyResources(this.attachedVisualizationListBox, "attachedVisualizationListBox");
			this.attachedVisualizationListBox.FormattingEnabled = true;
			this.attachedVisualizationListBox.Name = "attachedVisualizationListBox";
			this.attachedVisualizationListBox.SelectedIndexChanged += new EventHandler(this.AttachedListBoxSelectedIndexChanged);
			this.attachedVisualizationListBox.DoubleClick += new EventHandler(this.VisualizationListBoxDoubleClick);
			this.attachedVisualizationListBox.MouseMove += new MouseEventHandler(this.VisualizationListBoxMouseMove);
			// 
			// attachedVisualizationLabel
			// 
			resources.ApplyResources(this.attachedVisualizationLabel, "attachedVisualizationLabel");
			this.attachedVisualizationLabel.Name = "attachedVisualizationLabel";
			// 
			// visualizationRemoveButton
			// 
			resources.ApplyResources(this.visualizationRemoveButton, "visualizationRemoveButton");
			this.visualizationRemoveButton.Name = "visualizationRemoveButton";
			this.visualizationRemoveButton.UseVisualStyleBackColor = true;
			this.visualizationRemoveButton.Click += new EventHandler(this.VisualizationRemoveButtonClick);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// MessageTextBox
			// 
			resources.ApplyResources(this.MessageTextBox, "MessageTextBox");
			this.MessageTextBox.Name = "MessageTextBox";
			this.MessageTextBox.TextChanged += new EventHandler(this.MessageTextBoxTextChanged);
			// 
			// visualizationAddButton
			// 
			resources.ApplyResources(this.visualizationAddButton, "visualizationAddButton");
			this.visualizationAddButton.Name = "visualizationAddButton";
			this.visualizationAddButton.UseVisualStyleBackColor = true;
			this.visualizationAddButton.Click += new EventHandler(this.VisualizationAddButtonClick);
			// 
			// AttachAnalysisCheckBox
			// 
			resources.ApplyResources(this.AttachAnalysisCheckBox, "AttachAnalysisCheckBox");
			this.AttachAnalysisCheckBox.Name = "AttachAnalysisCheckBox";
			this.AttachAnalysisCheckBox.UseVisualStyleBackColor = true;
			this.AttachAnalysisCheckBox.CheckedChanged += new EventHandler(this.AttachAnalysisCheckBoxCheckedChanged);
			// 
			// LibraryLinkcheckBox
			// 
			resources.ApplyResources(this.LibraryLinkcheckBox, "LibraryLinkcheckBox");
			this.LibraryLinkcheckBox.Name = "LibraryLinkcheckBox";
			this.LibraryLinkcheckBox.UseVisualStyleBackColor = true;
			this.LibraryLinkcheckBox.CheckedChanged += new EventHandler(this.LinkWebPlayerOrLibraryChanged);
			// 
			// WebplayerlinkcheckBox
			// 
			resources.ApplyResources(this.WebplayerlinkcheckBox, "WebplayerlinkcheckBox");
			this.WebplayerlinkcheckBox.Name = "WebplayerlinkcheckBox";
			this.WebplayerlinkcheckBox.UseVisualStyleBackColor = true;
			this.WebplayerlinkcheckBox.CheckedChanged += new EventHandler(this.LinkWebPlayerOrLibraryChanged);
			// 
			// LibraryLinktextBox
			// 
			resources.ApplyResources(this.LibraryLinktextBox, "LibraryLinktextBox");
			this.LibraryLinktextBox.Name = "LibraryLinktextBox";
			this.TooltipControl.SetToolTip(this.LibraryLinktextBox, resources.GetString("LibraryLinktextBox.ToolTip"));
			this.LibraryLinktextBox.TextChanged += new EventHandler(this.LinkWebPlayerOrLibraryChanged);
			// 
			// WebPlayerTextBox
			// 
			resources.ApplyResources(this.WebPlayerTextBox, "WebPlayerTextBox");
			this.WebPlayerTextBox.Name = "WebPlayerTextBox";
			this.TooltipControl.SetToolTip(this.WebPlayerTextBox, resources.GetString("WebPlayerTextBox.ToolTip"));
			this.WebPlayerTextBox.TextChanged += new EventHandler(this.LinkWebPlayerOrLibraryChanged);
			// 
			// toBrowsButton
			// 
			resources.ApplyResources(this.toBrowsButton, "toBrowsButton");
			this.toBrowsButton.Name = "toBrowsButton";
			this.toBrowsButton.UseVisualStyleBackColor = true;
			this.toBrowsButton.Click += new EventHandler(this.ToBrowsButtonClick);
			// 
			// attachedFilesListBox
			// 
			resources.ApplyResources(this.attachedFilesListBox, "attachedFilesListBox");
			this.attachedFilesListBox.DisplayMember = "Name";
			this.attachedFilesListBox.FormattingEnabled = true;
			this.attachedFilesListBox.Name = "attachedFilesListBox";
			this.attachedFilesListBox.SelectedIndexChanged += new EventHandler(this.AttachedListBoxSelectedIndexChanged);
			this.attachedFilesListBox.DoubleClick += new EventHandler(this.AttachedFilesListBoxDoubleClick);
			this.attachedFilesListBox.MouseMove += new MouseEventHandler(this.AttachedFilesListBoxMouseMove);
			// 
			// attachedFilesLabel
			// 
			resources.ApplyResources(this.attachedFilesLabel, "attachedFilesLabel");
			this.attachedFilesLabel.Name = "attachedFilesLabel";
			// 
			// attachedFilesRemoveButton
			// 
			resources.ApplyResources(this.attachedFilesRemoveButton, "attachedFilesRemoveButton");
			this.attachedFilesRemoveButton.Name = "attachedFilesRemoveButton";
			this.attachedFilesRemoveButton.UseVisualStyleBackColor = true;
			this.attachedFilesRemoveButton.Click += new EventHandler(this.AttachedFilesRemoveButtonClick);
			// 
			// attachedFilesAddButton
			// 
			resources.ApplyResources(this.attachedFilesAddButton, "attachedFilesAddButton");
			this.attachedFilesAddButton.Name = "attachedFilesAddButton";
			this.attachedFilesAddButton.UseVisualStyleBackColor = true;
			this.attachedFilesAddButton.Click += new EventHandler(this.AttachedFilesAddButtonClick);
			// 
			// ccLabel
			// 
			resources.ApplyResources(this.ccLabel, "ccLabel");
			this.ccLabel.Name = "ccLabel";
			// 
			// ccTextBox
			// 
			resources.ApplyResources(this.ccTextBox, "ccTextBox");
			this.ccTextBox.Name = "ccTextBox";
			this.TooltipControl.SetToolTip(this.ccTextBox, resources.GetString("ccTextBox.ToolTip"));
			this.ccTextBox.TextChanged += new EventHandler(this.CcTextBoxTextChanged);
			// 
			// ccBrowsButton
			// 
			resources.ApplyResources(this.ccBrowsButton, "ccBrowsButton");
			this.ccBrowsButton.Name = "ccBrowsButton";
			this.ccBrowsButton.UseVisualStyleBackColor = true;
			this.ccBrowsButton.Click += new EventHandler(this.CcBrowsButtonClick);
			// 
			// bccLabel
			// 
			resources.ApplyResources(this.bccLabel, "bccLabel");
			this.bccLabel.Name = "bccLabel";
			// 
			// bccTextBox
			// 
			resources.ApplyResources(this.bccTextBox, "bccTextBox");
			this.bccTextBox.Name = "bccTextBox";
			this.TooltipControl.SetToolTip(this.bccTextBox, resources.GetString("bccTextBox.ToolTip"));
			this.bccTextBox.TextChanged += new EventHandler(this.BccTextBoxTextChanged);
			// 
			// bccBrowsButton
			// 
			resources.ApplyResources(this.bccBrowsButton, "bccBrowsButton");
			this.bccBrowsButton.Name = "bccBrowsButton";
			this.bccBrowsButton.UseVisualStyleBackColor = true;
			this.bccBrowsButton.Click += new EventHandler(this.BccBrowsButtonClick);
			// 
			// visualizationEditButton
			// 
			resources.ApplyResources(this.visualizationEditButton, "visualizationEditButton");
			this.visualizationEditButton.Name = "visualizationEditButton";
			this.visualizationEditButton.UseVisualStyleBackColor = true;
			this.visualizationEditButton.Click += new EventHandler(this.VisualizationEditButtonClick);
			// 
			// attachedFilesEditButton
			// 
			resources.ApplyResources(this.attachedFilesEditButton, "attachedFilesEditButton");
			this.attachedFilesEditButton.Name = "attachedFilesEditButton";
			this.attachedFilesEditButton.UseVisualStyleBackColor = true;
			this.attachedFilesEditButton.Click += new EventHandler(this.AttachedFilesEditButtonClick);
			// 
			// fromTextBox
			// 
			resources.ApplyResources(this.fromTextBox, "fromTextBox");
			this.fromTextBox.Name = "fromTextBox";
			this.TooltipControl.SetToolTip(this.fromTextBox, resources.GetString("fromTextBox.ToolTip"));
			this.fromTextBox.TextChanged += new EventHandler(this.FromTextBoxTextChanged);
			// 
			// fromLabel
			// 
			resources.ApplyResources(this.fromLabel, "fromLabel");
			this.fromLabel.Name = "fromLabel";
			// 
			// SendEmailControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.fromTextBox);
			this.Controls.Add(this.fromLabel);
			this.Controls.Add(this.bccBrowsButton);
			this.Controls.Add(this.ccBrowsButton);
			this.Controls.Add(this.toBrowsButton);
			this.Controls.Add(this.WebPlayerTextBox);
			this.Controls.Add(this.LibraryLinktextBox);
			this.Controls.Add(this.WebplayerlinkcheckBox);
			this.Controls.Add(this.LibraryLinkcheckBox);
			this.Controls.Add(this.AttachAnalysisCheckBox);
			this.Controls.Add(this.attachedFilesAddButton);
			this.Controls.Add(this.visualizationAddButton);
			this.Controls.Add(this.MessageTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.attachedFilesRemoveButton);
			this.Controls.Add(this.attachedFilesEditButton);
			this.Controls.Add(this.visualizationEditButton);
			this.Controls.Add(this.visualizationRemoveButton);
			this.Controls.Add(this.attachedFilesLabel);
			this.Controls.Add(this.attachedVisualizationLabel);
			this.Controls.Add(this.attachedFilesListBox);
			this.Controls.Add(this.attachedVisualizationListBox);
			this.Controls.Add(this.SubjectTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.bccTextBox);
			this.Controls.Add(this.bccLabel);
			this.Controls.Add(this.ccTextBox);
			this.Controls.Add(this.ccLabel);
			this.Controls.Add(this.toTextBox);
			this.Controls.Add(this.toLabel);
			this.Name = "SendEmailControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Local helper subclasses
		/// <summary>
		/// Pairs a display name with the model's ImageAttachment; ToString supplies both the list
		/// text and the tooltip, so a name "Sales" with a 640 by 480 image shows as "Sales  (640 x
		/// 480)".
		/// </summary>
		private class VisualizationListItem {
			private readonly string name;
			public VisualizationListItem(string name, SendEmail.ImageAttachment imageAttachment) {
				this.name = name;
				this.ImageAttachment = imageAttachment;
			}

			public SendEmail.ImageAttachment ImageAttachment { get; private set; }

			public override string ToString() {
				// Width and Height are read at display time, so edits made through the dialog show
				// up once UpdateControls rebuilds the list.
				return Localization.FormatInvariant("{0}  ({1} x {2})", this.name, this.ImageAttachment.Width, this.ImageAttachment.Height);
			}
		}
		#endregion

	}
}
