/*
 * Lists the prompted columns of an information link in a grid and writes the group numbers typed
 * there back to the link's element references when OK is pressed. Setting InformationLink rebuilds
 * the rows and a list of the matching references together, so row i of the grid edits
 * references[i]. Cancel writes nothing back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Lets the user put the prompted columns of an information link into prompt groups; prompts
	/// of one group are asked together. The groups are written to the link on OK only.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PromptGroupsDialog : Form
	{
		private readonly DataGridView promptsGrid = new DataGridView();
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();
		/// <summary>
		/// Filled in step with the grid rows, one entry per row in the same order; OkButtonClick
		/// relies on that index match.
		/// </summary>
		private readonly List<MutableElementReference> references = new List<MutableElementReference>();
		private CachedInformationLinkElement informationLink;

		/// <summary>
		/// Creates the dialog.
		/// </summary>
		public PromptGroupsDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the information link whose prompts are grouped.
		/// </summary>
		public CachedInformationLinkElement InformationLink
		{
			get { return informationLink; }
			set
			{
				informationLink = value;
				UpdatePrompts();
			}
		}

		private void UpdatePrompts()
		{
			references.Clear();
			promptsGrid.Rows.Clear();
			if (informationLink == null)
			{
				return;
			}

			foreach (PromptableFilter prompt in informationLink.PromptableFilters)
			{
				MutableElementReference reference;
				// A prompt without a column, or whose column id is not among the link's elements,
				// gets no row and no reference, so both lists stay aligned.
				if (prompt.Column != null && informationLink.Elements.TryGetValue(prompt.Column.Id, out reference))
				{
					references.Add(reference);
					promptsGrid.Rows.Add(prompt.Column.Name, reference.PromptGroup.ToString(CultureInfo.CurrentCulture));
				}
			}
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// Commits a cell that is still being edited, so the value typed last is read below.
			promptsGrid.EndEdit();
			for (int i = 0; i < references.Count; i++)
			{
				int group;
				// A cell that holds no whole number of zero or more keeps the group it had.
				if (int.TryParse(Convert.ToString(promptsGrid.Rows[i].Cells[1].Value, CultureInfo.CurrentCulture), NumberStyles.Integer, CultureInfo.CurrentCulture, out group) && group >= 0)
				{
					references[i].PromptGroup = group;
				}
			}
		}

		private void InitializeComponent()
		{
			SuspendLayout();

			promptsGrid.Location = new System.Drawing.Point(12, 12);
			promptsGrid.Size = new System.Drawing.Size(360, 220);
			promptsGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			promptsGrid.AllowUserToAddRows = false;
			promptsGrid.AllowUserToDeleteRows = false;
			promptsGrid.RowHeadersVisible = false;
			promptsGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			promptsGrid.Columns.Add("prompt", "Prompt");
			promptsGrid.Columns.Add("group", "Group");
			promptsGrid.Columns[0].ReadOnly = true;

			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new System.Drawing.Point(216, 242);
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			okButton.Click += OkButtonClick;

			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(297, 242);
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			Text = "Prompt Groups";
			ClientSize = new System.Drawing.Size(384, 277);
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { promptsGrid, okButton, cancelButton });

			ResumeLayout(false);
		}
	}
}
