using System;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Filters
{
	/// <summary>
	/// Lists the other pages of the document with check boxes; on OK the filter organization
	/// (groups and order) of the given filter panel is applied to the filter panels of the pages
	/// checked.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ApplyOrganizationDialog : Form
	{
		private readonly FilterPanel sourcePanel;
		private readonly CheckedListBox pagesListBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="ApplyOrganizationDialog"/> class.
		/// </summary>
		public ApplyOrganizationDialog(FilterPanel sourcePanel)
		{
			this.sourcePanel = sourcePanel;
			this.Text = "Apply Filter Organization";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new System.Drawing.Size(300, 290);

			Label label = new Label { Text = "Apply the filter organization to these pages:", Left = 12, Top = 12, AutoSize = true };
			this.pagesListBox = new CheckedListBox { Left = 12, Top = 32, Width = 276, Height = 214, CheckOnClick = true, DisplayMember = "Title" };
			Page sourcePage = sourcePanel.Context.GetAncestor<Page>();
			Document document = sourcePanel.Context.GetAncestor<Document>();
			if (document != null)
			{
				foreach (Page page in document.Pages)
				{
					if (page != sourcePage && page.FilterPanel != null)
					{
						this.pagesListBox.Items.Add(page);
					}
				}
			}

			Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 132, Top = 256, Width = 75 };
			Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 213, Top = 256, Width = 75 };
			okButton.Click += OkButtonClick;
			this.Controls.AddRange(new Control[] { label, this.pagesListBox, okButton, cancelButton });
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			foreach (Page page in this.pagesListBox.CheckedItems)
			{
				page.FilterPanel.ApplyOrganizationFrom(this.sourcePanel);
			}
		}
	}
}
