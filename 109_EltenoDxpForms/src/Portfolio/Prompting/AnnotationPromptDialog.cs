/*
 * Edits one annotation's name and value in a modal dialog. The constructor fills both text boxes
 * from context.Model, and OK writes them back into that same model object, so a caller holding the
 * object sees the change. Validation of the annotation box rejects the case where both fields are
 * blank.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Portfolio.Prompting;
using Elteno.Dxp.Forms.Portfolio.Help;
using Elteno.Dxp.Forms.Portfolio.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Portfolio.Prompting
{
	/// <summary>
	/// A prompt dialog that allows the user to edit an annotation.
	/// </summary>
	/// <since>3.5</since>
	[DoNotUseOutsideAssembly]
	internal partial class AnnotationPromptDialog : Form
	{
		private const int HelpTopicId = 301104;
		private readonly AnnotationPromptContext context;

		/// <since>3.5</since>
		public AnnotationPromptDialog(AnnotationPromptContext context): this()
		{
			this.context = context;
			annotationTextBox.Text = context.Model.Value;
			nameTextBox.Text = context.Model.Name;
			Text = context.Title;
			// Focus starts on the annotation text rather than the name.
			ActiveControl = annotationTextBox;
		}
		private AnnotationPromptDialog()
		{
			InitializeComponent();
			errorProvider.SetError(annotationTextBox, string.Empty);
		}

		/// <since>3.5</since>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Escape is consumed and sets Cancel directly instead of going to base key handling.
			if(keyData == Keys.Escape)
			{
				DialogResult = DialogResult.Cancel;
				return true;
			}

			return base.ProcessDialogKey(keyData);
		}

		/// <since>3.5</since>
		protected void OnOkButtonClick()
		{
			// Writes straight into the model object from the context; there is no separate result
			// to copy back.
			context.Model.Name = nameTextBox.Text;
			context.Model.Value = annotationTextBox.Text;
		}

		private void AnnotationPromptDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			ShowDialogHelp();
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			ShowDialogHelp();
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			OnOkButtonClick();
		}

		private void ShowDialogHelp()
		{
			HelpUtilities.ShowHelp(this, context, HelpTopicId);
		}

		private void AnnotationTextBox_Validating(object sender, CancelEventArgs e)
		{
			errorProvider.SetError(annotationTextBox, string.Empty);
			// Fails only when both trimmed fields are empty: name "  " with empty value is
			// rejected, name "x" with empty value passes; the name box has CausesValidation false,
			// so only the annotation box runs this check.
			if (string.IsNullOrEmpty(annotationTextBox.Text.Trim()) && string.IsNullOrEmpty(nameTextBox.Text.Trim()))
			{
				errorProvider.SetError(annotationTextBox, Resources.EmptyAnnotationErrorString);
				e.Cancel = true;
			}
		}
	}
}
