using System;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
	/// <summary>
	/// Lets the user pick the filter that a filter control in a text area shows: the filters of
	/// the filtering scheme used on the page of the text area, by data table and name.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FilterControlDialog : Form
	{
		private readonly FilterControl control;
		private readonly ListBox filtersListBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterControlDialog"/> class.
		/// </summary>
		public FilterControlDialog(FilterControl control)
		{
			this.control = control;
			this.Text = "Filter Control";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new System.Drawing.Size(320, 320);

			Label label = new Label { Text = "Select the filter to show:", Left = 12, Top = 12, AutoSize = true };
			this.filtersListBox = new ListBox { Left = 12, Top = 32, Width = 296, Height = 244 };
			Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 152, Top = 286, Width = 75, Enabled = false };
			Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 233, Top = 286, Width = 75 };
			this.filtersListBox.SelectedIndexChanged += (sender, e) => okButton.Enabled = this.filtersListBox.SelectedItem != null;
			okButton.Click += OkButtonClick;
			this.Controls.AddRange(new Control[] { label, this.filtersListBox, okButton, cancelButton });
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
			FillList();
		}

		private void FillList()
		{
			Page page = this.control.Context.GetAncestor<Page>();
			FilteringScheme scheme = page?.FilterPanel?.FilteringSchemeReference;
			if (scheme == null)
			{
				return;
			}

			foreach (FilterCollection filters in scheme)
			{
				string tableName = filters.DataTableReference != null ? filters.DataTableReference.Name : string.Empty;
				foreach (Filter filter in filters)
				{
					FilterItem item = new FilterItem(filter, tableName);
					this.filtersListBox.Items.Add(item);
					if (filter == this.control.FilterReference)
					{
						this.filtersListBox.SelectedItem = item;
					}
				}
			}
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			if (this.filtersListBox.SelectedItem is FilterItem item)
			{
				this.control.FilterReference = item.Filter;
			}
		}

		/// <summary>
		/// A filter in the list, shown as "table: name".
		/// </summary>
		private sealed class FilterItem
		{
			private readonly string tableName;

			public FilterItem(Filter filter, string tableName)
			{
				this.Filter = filter;
				this.tableName = tableName;
			}

			public Filter Filter { get; }

			public override string ToString()
			{
				return this.tableName.Length > 0 ? this.tableName + ": " + this.Filter.Name : this.Filter.Name;
			}
		}
	}
}
