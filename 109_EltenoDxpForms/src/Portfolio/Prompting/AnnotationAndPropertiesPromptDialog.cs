/*
 * Edits a portfolio node's name and its list of annotations in a modal dialog driven by an
 * AnnotationAndPropertiesPromptContext. The context constructor loads the node name and Clone
 * results of its annotations into the controls, so nothing touches the node until OK runs
 * UpdateModelFromUi, which writes the name and replaces the node's annotations with the list box
 * contents. New and Edit open an AnnotationPromptDialog through the overridable DoEditAnnotation.
 * Button enablement follows the selection count and context.AllowEdit, and the title is checked by
 * the context's optional NameValidator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Application.Portfolio.Prompting;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Portfolio.Help;
using Elteno.Dxp.Forms.Portfolio.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Portfolio.Prompting
{
	/// <summary>
	/// A base class for prompt dialogs that allow editing of a title and annotations.
	/// </summary>
	/// <since>3.5</since>
	[DoNotUseOutsideAssembly]
	internal partial class AnnotationAndPropertiesPromptDialog : Form
	{
		private const int HelpTopicId = 301103;
		/// <summary>
		/// Set only by the context constructor; the parameterless constructor leaves it null, so
		/// Node, help, validation and button-state code all need the context constructor.
		/// </summary>
		private readonly AnnotationAndPropertiesPromptContext context;

		/// <since>3.5</since>
		public AnnotationAndPropertiesPromptDialog()
		{
			InitializeComponent();
			// Clears whatever error text the designer resources put on the title box, so no error
			// icon shows before the first validation.
			errorProvider.SetError(titleTextBox, string.Empty);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AnnotationAndPropertiesPromptDialog"/> class.
		/// </summary>
		/// <since>3.5</since>
		public AnnotationAndPropertiesPromptDialog(AnnotationAndPropertiesPromptContext context)
			: this()
		{
			this.context = context;
			// The list must be filled before the button state is computed; nothing is selected
			// yet, so Edit and Delete start disabled.
			InitializeFromContext();
			UpdateButtonsEnabledState();
		}

		/// <summary>
		/// Gets the node that is being edited.
		/// </summary>
		/// <since>3.5</since>
		protected PortfolioNode Node
		{
			get { return context.Node; }
		}

		/// <since>3.5</since>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Escape is consumed here and sets Cancel directly, so the base dialog key handling
			// never receives it.
			if (keyData == Keys.Escape)
			{
				DialogResult = DialogResult.Cancel;
				return true;
			}

			return base.ProcessDialogKey(keyData);
		}

		/// <since>3.5</since>
		protected void DeleteAnnotationButton_Click(object sender, EventArgs e)
		{
			IList<PortfolioAnnotation> selectedAnnotations = GetSelectedAnnotations();
			// Needs at least one selected item, which the Delete button's enabled state ensures;
			// the last selected index is read before any removal shifts the indices.
			int lastIndex = annotationsListBox.SelectedIndices[selectedAnnotations.Count - 1];
			foreach (PortfolioAnnotation annotation in selectedAnnotations)
			{
				annotationsListBox.Items.Remove(annotation);
			}

			// Selects the item that followed the last deleted one: items A–F with C (2) and E (4)
			// selected give 4 + 1 − 2 = 3, which after removal is F.
			int indexToSelect = lastIndex + 1 - selectedAnnotations.Count;
			if (annotationsListBox.Items.Count <= indexToSelect)
			{
				// Past the end, the last item is chosen instead; an emptied list gives −1, which
				// SelectAnnotations ignores, leaving nothing selected.
				indexToSelect = annotationsListBox.Items.Count - 1;
			}

			SelectAnnotations(indexToSelect);
		}

		/// <since>3.5</since>
		protected virtual PromptResult DoEditAnnotation(PortfolioAnnotation annotation, string title)
		{
			// The annotation is edited in place by the child dialog's OK handler; the result is Ok
			// only when that dialog returns DialogResult.OK.
			var dialog = new AnnotationPromptDialog(new AnnotationPromptContext(context, annotation, title));
			return ToPromptResult(dialog.ShowDialog());
		}

		/// <since>3.5</since>
		protected void EditAnnotationButton_Click(object sender, EventArgs e)
		{
			// The Edit button is enabled only for exactly one selected item, and a double-click
			// reaches here through the same button.
			PortfolioAnnotation annotation = GetSelectedAnnotations()[0];

			if (DoEditAnnotation(annotation, Resources.EditAnnotationDialogTitle) == PromptResult.Ok)
			{
				//need to force refresh, since display message might have changed
				int selectedIndex = annotationsListBox.Items.IndexOf(annotation);
				// Removing the item drops its selection, so it is selected again after being
				// reinserted.
				annotationsListBox.Items.RemoveAt(selectedIndex);
				annotationsListBox.Items.Insert(selectedIndex, annotation);
				SelectAnnotations(selectedIndex);
			}
		}

		/// <since>3.5</since>
		protected IEnumerable<PortfolioAnnotation> GetAnnotationsFromUi()
		{
			var list = new List<PortfolioAnnotation>();
			foreach (PortfolioAnnotation annotation in annotationsListBox.Items)
			{
				list.Add(annotation);
			}

			return list;
		}

		/// <since>3.5</since>
		protected void NewAnnotationButton_Click(object sender, EventArgs e)
		{
			// The new annotation is added to the list only when the edit dialog returns Ok; on
			// cancel it is discarded.
			var newAnnotation = new PortfolioAnnotation();

			if (DoEditAnnotation(newAnnotation, Resources.NewAnnotationDialogTitle) == PromptResult.Ok)
			{
				int indexOfNewItem = annotationsListBox.Items.Add(newAnnotation);
				SelectAnnotations(indexOfNewItem);
			}
		}

		/// <since>3.5</since>
		protected void SelectAnnotations(params int[] indices)
		{
			// Replaces the whole selection; negative indices are skipped, so −1 clears the
			// selection.
			annotationsListBox.SelectedIndices.Clear();
			foreach (int index in indices)
			{
				if (index >= 0)
				{	annotationsListBox.SelectedIndices.Add(index);
				}
			}
		}

		/// <since>3.5</since>
		protected virtual void ShowDialogHelp()
		{
			HelpUtilities.ShowHelp(this, context, HelpTopicId);
		}

		/// <since>3.5</since>
		protected void UpdateModelFromUi()
		{
			PortfolioNode node = Node;
			node.Name = titleTextBox.Text;

			// The node's annotations become exactly the list box contents, so deletions, additions
			// and edits made in the dialog all take effect here.
			node.Annotations.Clear();
			node.Annotations.AddRange(GetAnnotationsFromUi());
		}

		private static PromptResult ToPromptResult(DialogResult result)
		{
			// Any result other than OK, such as Abort or None, counts as Cancel.
			return result == DialogResult.OK ? PromptResult.Ok : PromptResult.Cancel;
		}

		private void AnnotationAndPropertiesPromptDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			ShowDialogHelp();
		}

		private void AnnotationsListBox_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// IndexFromPoint returns a negative value off any item; the edit runs only when the
			// clicked item is already part of the selection.
			int index = annotationsListBox.IndexFromPoint(e.Location);
			if (index >= 0 && annotationsListBox.SelectedIndices.Contains(index))
			{
				editAnnotationButton.PerformClick();
			}
		}

		private void AnnotationsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtonsEnabledState();
		}

		private IList<PortfolioAnnotation> GetSelectedAnnotations()
		{
			var result = new List<PortfolioAnnotation>();
			foreach (PortfolioAnnotation annotation in annotationsListBox.SelectedItems)
			{
				result.Add(annotation);
			}

			return result;
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			ShowDialogHelp();
		}

		private void InitializeFromContext()
		{
			PortfolioNode node = Node;
			bool readOnly = !context.AllowEdit;
			titleTextBox.Text = node.Name;

			annotationsListBox.Items.Clear();
			// Working on Clone results keeps cancelled edits away from the node.
			var copiedList = node.Annotations.ConvertAll(a => a.Clone());
			annotationsListBox.Items.AddRange(copiedList.ToArray());

			ActiveControl = titleTextBox;
			titleTextBox.ReadOnly = readOnly;
			Text = context.Title;

			// In read-only mode OK is hidden and disabled, and Cancel becomes the accept button
			// with OK's caption, so Enter closes without writing anything back.
			if (readOnly)
			{
				AcceptButton = cancelButton;
				okButton.Visible = false;
				okButton.Enabled = false;
				cancelButton.Text = okButton.Text;
			}
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			UpdateModelFromUi();
		}

		private void TitleTextBox_Enter(object sender, EventArgs e)
		{
			titleTextBox.SelectAll();
		}

		private void TitleTextBox_Validating(object sender, CancelEventArgs e)
		{
			// The old error is cleared first; with no validator any name passes, while a rejected
			// name shows the validator's message and cancels validation.
			errorProvider.SetError(titleTextBox, string.Empty);
			string errorText;
			if (context.NameValidator != null && !context.NameValidator.ValidateName(titleTextBox.Text, out errorText))
			{
				errorProvider.SetError(titleTextBox, errorText);
				e.Cancel = true;
			}
		}

		private void UpdateButtonsEnabledState()
		{
			bool allowEdit = context.AllowEdit;
			// New needs only edit permission, Edit needs exactly one selected item, and Delete
			// needs at least one.
			int selectedCount = GetSelectedAnnotations().Count;
			newAnnotationButton.Enabled = allowEdit;
			editAnnotationButton.Enabled = allowEdit && selectedCount == 1;
			deleteAnnotationButton.Enabled = allowEdit && selectedCount > 0;
		}
	}
}
