using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// Lets the user pick the source table that replaces a broken table of a view, and whether
	/// its related tables are added too. OK is enabled only while a table is selected.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RepairTableDialog : Form
	{
		private readonly Label tablesLabel = new Label();
		private readonly ListBox tablesListBox = new ListBox();
		private readonly CheckBox includeRelatedTablesCheckBox = new CheckBox();
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();

		/// <summary>
		/// Creates the dialog listing the given tables.
		/// </summary>
		public RepairTableDialog(IEnumerable<TableIdentity> tables) : this()
		{
			tablesListBox.Items.AddRange(tables.Cast<object>().ToArray());
		}

		/// <summary>
		/// Creates the dialog listing the given tables by their display names.
		/// </summary>
		public RepairTableDialog(IEnumerable<TableIdentifier> tables) : this()
		{
			tablesListBox.Items.AddRange(tables.Cast<object>().ToArray());
		}

		private RepairTableDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets the selected table when the dialog lists <see cref="TableIdentity"/> items.
		/// </summary>
		public TableIdentity SelectedTable => tablesListBox.SelectedItem as TableIdentity;

		/// <summary>
		/// Gets the selected table when the dialog lists <see cref="TableIdentifier"/> items.
		/// </summary>
		public TableIdentifier SelectedTableIdentifier => tablesListBox.SelectedItem as TableIdentifier;

		/// <summary>
		/// Gets whether the tables related to the selected table are added as well.
		/// </summary>
		public bool IncludeRelatedTables => includeRelatedTablesCheckBox.Checked;

		private void InitializeComponent()
		{
			SuspendLayout();

			tablesLabel.Text = "Select the table that replaces the missing table:";
			tablesLabel.AutoSize = true;
			tablesLabel.Location = new System.Drawing.Point(12, 12);

			tablesListBox.Location = new System.Drawing.Point(12, 32);
			tablesListBox.Size = new System.Drawing.Size(360, 200);
			tablesListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			tablesListBox.FormattingEnabled = true;
			tablesListBox.Format += TablesListBoxFormat;
			tablesListBox.SelectedIndexChanged += (sender, e) => okButton.Enabled = tablesListBox.SelectedItem != null;
			tablesListBox.DoubleClick += (sender, e) =>
			{
				if (tablesListBox.SelectedItem != null)
				{
					DialogResult = DialogResult.OK;
				}
			};

			includeRelatedTablesCheckBox.Text = "Include related tables";
			includeRelatedTablesCheckBox.AutoSize = true;
			includeRelatedTablesCheckBox.Location = new System.Drawing.Point(12, 240);
			includeRelatedTablesCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Enabled = false;
			okButton.Location = new System.Drawing.Point(216, 270);
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(297, 270);
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			Text = "Repair Table";
			ClientSize = new System.Drawing.Size(384, 305);
			FormBorderStyle = FormBorderStyle.Sizable;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { tablesLabel, tablesListBox, includeRelatedTablesCheckBox, okButton, cancelButton });

			ResumeLayout(false);
			PerformLayout();
		}

		private static void TablesListBoxFormat(object sender, ListControlConvertEventArgs e)
		{
			if (e.ListItem is TableIdentifier identifier)
			{
				e.Value = identifier.DisplayName;
			}
		}
	}
}
