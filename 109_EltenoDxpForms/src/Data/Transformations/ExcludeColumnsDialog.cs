/*
 * Lists the input columns of an exclude-columns transformation as a checklist; the checked columns
 * become the transformation's removed columns on OK. The constructor builds a signature for each
 * input column in the same order as the list items, so the click handler can turn checked indices
 * straight into signatures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// Dialog of the exclude columns transformation: the user checks the columns of the input to
	/// leave out. OK sets them on the transformation.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ExcludeColumnsDialog : Form
	{
		private readonly TransformationPromptModel<ExcludeColumnsTransformation> model;
		private readonly CheckedListBox columnsListBox = new CheckedListBox { CheckOnClick = true };
		/// <summary>
		/// Parallel to the list box items: signatures[i] belongs to item i.
		/// </summary>
		private readonly List<DataColumnSignature> signatures = new List<DataColumnSignature>();

		/// <summary>
		/// Creates the dialog listing the input columns; those already excluded are checked.
		/// </summary>
		public ExcludeColumnsDialog(TransformationPromptModel<ExcludeColumnsTransformation> model)
		{
			this.model = model;
			Text = "Exclude Columns";
			ShowInTaskbar = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 420);

			var label = new Label { Text = "Columns to exclude:", Location = new Point(8, 8), AutoSize = true };
			columnsListBox.Location = new Point(8, 28);
			columnsListBox.Size = new Size(344, 350);
			columnsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			var okButton = new Button { Text = "OK", Location = new Point(196, 386), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(277, 386), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			okButton.Click += OkButtonClick;
			Controls.AddRange(new Control[] { label, columnsListBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;

			// A null list means nothing is excluded yet, so every column starts unchecked.
			IList<DataColumnSignature> excluded = model.Transformation.ColumnsToExclude ?? new List<DataColumnSignature>();
			// Without input metadata the list stays empty, and OK then passes an empty list.
			if (model.InputMeta != null)
			{
				foreach (var column in model.InputMeta.Columns)
				{
					var signature = new DataColumnSignature(column);
					signatures.Add(signature);
					// A column is checked when any excluded signature has the same name, compared
					// ordinally. For example, an excluded "Sales" does not check "sales".
					columnsListBox.Items.Add(column.Name, excluded.Any(s => string.Equals(s.Name, column.Name, StringComparison.Ordinal)));
				}
			}
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			var removed = new List<DataColumnSignature>();
			// CheckedIndices gives item positions, which index directly into the parallel
			// signatures list.
			foreach (int index in columnsListBox.CheckedIndices)
			{
				removed.Add(signatures[index]);
			}

			// Called on every OK, even with an empty list when nothing is checked.
			model.Transformation.SetRemovedColumns(removed);
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
