/*
 * Editor view for a task that holds a text area id and new content. UpdateControlsCore fills the
 * drop-down with every HTML text area on every page of the loaded document and shows the model's
 * content line by line. The two change handlers write the chosen id or the typed text back through
 * SaveChangesAndNotify.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	/// <summary>
	/// Provides the view for the UpdateTextAreaContents task.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class UpdateTextAreaContentsControl : BaseTasksControl
	{
		private readonly UpdateTextAreaContents model;

		private IContainer components;

		private Label label1;

		private TextBox txtNewContents;

		private Label label2;

		private ComboBox TextAreaComboBox;

		/// <summary>
		/// Parameter-less constructor for the UpdateTextAreaContents task.
		/// </summary>
		internal UpdateTextAreaContentsControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Constructor for the UpdateTextAreaContents task.
		/// </summary>
		/// <param name="model">The model that the control will display view for.</param>
		public UpdateTextAreaContentsControl(UpdateTextAreaContents model)
			: this()
		{
			this.model = model;
		}

		/// <summary>
		/// This method is called whenever the model needs to be presented in the control.
		/// The control should make no changes to the model when this method is executed.
		/// </summary>
		protected override void UpdateControlsCore()
		{
			base.UpdateControlsCore();
			this.PopulateTextAreaComboBox();

			string newContents = CommonView.NormalizeLineBreaks(this.model.NewContent);
			// Splitting on the platform newline first and then on a bare "\n" turns text such as
			// "a\r\nb" or "a\nb" into the lines "a" and "b" on Windows.
			this.txtNewContents.Lines = newContents.Split(new[] { Environment.NewLine, "\n" }, StringSplitOptions.None);
		}

		private void PopulateTextAreaComboBox()
		{
			this.TextAreaComboBox.Items.Clear();
			// Entry 0 stands for no text area and carries the empty Guid.
			this.TextAreaComboBox.Items.Insert(0, new TextAreaSelection(Guid.Empty, Resources.None));

			Elteno.Dxp.Application.Document document = this.EditingContext.Application.Document;
			int selectedTextAreaIndex = -1;
			if (document != null)
			{
				foreach (var page in document.Pages)
				{
					foreach (var visual in page.Visuals)
					{
						if (visual.As<HtmlTextArea>() != null)
						{
							PageAndVisual newPageAndVisual = new PageAndVisual(page, visual);
							var newItmIdx = this.TextAreaComboBox.Items.Add(new TextAreaSelection(newPageAndVisual.Id, newPageAndVisual.DisplayName));
							if (visual.Id == this.model.TextAreaId)
							{
								this.TextAreaComboBox.SelectedIndex = newItmIdx;
							}
						}
					}
				}
			}

			// A stored id that matches no listed area gets its own entry at the end. The setting
			// then stays visible, and selecting that entry writes the same id back.
			if (this.model.TextAreaId != Guid.Empty && this.TextAreaComboBox.SelectedIndex == -1)
			{
				selectedTextAreaIndex = this.TextAreaComboBox.Items.Add(new TextAreaSelection(this.model.TextAreaId, Resources.UnknownTextArea));
				this.TextAreaComboBox.SelectedIndex = selectedTextAreaIndex;
				this.TextAreaComboBox.Enabled = this.TextAreaComboBox.Items.Count > 1;
			}

			// If nothing has been selected so far, the None entry at index 0 is chosen.
			if (this.TextAreaComboBox.Items.Count > 0 && this.TextAreaComboBox.SelectedIndex == -1)
			{
				this.TextAreaComboBox.SelectedIndex = 0;
			}
		}

		private void TextAreaComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedIndexChanged also fires for the programmatic selections made while
			// populating the list, so the model is written only when IsUpdating is false.
			if (!this.IsUpdating)
			{
				TextAreaSelection selectedItem = this.TextAreaComboBox.SelectedItem as TextAreaSelection;
				if (selectedItem != null)
				{
					// Choosing None stores the empty Guid; choosing the unknown entry stores the
					// same id again.
					this.SaveChangesAndNotify(this.model, m => m.TextAreaId = selectedItem.TextAreaId);
				}
			}
		}

		private void TxtNewContentsTextChanged(object sender, EventArgs e)
		{
			if (!this.IsUpdating)
			{
				this.SaveChangesAndNotify(this.model, m => m.NewContent = this.txtNewContents.Text);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// DisplayMember makes the combo box show TextAreaSelection.DisplayName, since that class
		/// has no ToString override. DropDownList forbids typed entries.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateTextAreaContentsControl));
			this.label1 = new Label();
			this.txtNewContents = new TextBox();
			this.label2 = new Label();
			this.TextAreaComboBox = new ComboBox();
			this.SuspendLayout();

			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";

			resources.ApplyResources(this.txtNewContents, "txtNewContents");
			this.txtNewContents.Name = "txtNewContents";
			this.TooltipControl.SetToolTip(this.txtNewContents, resources.GetString("txtNewContents.ToolTip"));
			this.txtNewContents.TextChanged += new EventHandler(this.TxtNewContentsTextChanged);

			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";

			resources.ApplyResources(this.TextAreaComboBox, "TextAreaComboBox");
			this.TextAreaComboBox.DisplayMember = "DisplayName";
			this.TextAreaComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.TextAreaComboBox.FormattingEnabled = true;
			this.TextAreaComboBox.Name = "TextAreaComboBox";
			this.TextAreaComboBox.SelectedIndexChanged += new EventHandler(this.TextAreaComboBoxSelectedIndexChanged);

			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.TextAreaComboBox);
			this.Controls.Add(this.txtNewContents);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "UpdateTextAreaContentsControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private class TextAreaSelection
		{
			public TextAreaSelection(Guid textAreaId, string displayName)
			{
				this.TextAreaId = textAreaId;
				this.DisplayName = displayName;
			}

			public string DisplayName { get; private set; }
			public Guid TextAreaId { get; private set; }
		}
	}
}
