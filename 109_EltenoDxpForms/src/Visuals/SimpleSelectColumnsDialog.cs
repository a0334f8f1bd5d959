using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Data.Transformations;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Dialog holding a <see cref="SimpleSelectColumnsControl"/>: the user picks a list of
	/// columns of one data table.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class SimpleSelectColumnsDialog : Form
	{
		private readonly SimpleSelectColumnsControl selectColumnsControl = new SimpleSelectColumnsControl();

		/// <summary>
		/// Creates the dialog.
		/// </summary>
		public SimpleSelectColumnsDialog()
		{
			Text = "Select Columns";
			ShowInTaskbar = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(600, 440);
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			okButton.Location = new Point(ClientSize.Width - 170, ClientSize.Height - 33);
			cancelButton.Location = new Point(ClientSize.Width - 87, ClientSize.Height - 33);
			selectColumnsControl.Location = new Point(8, 8);
			selectColumnsControl.Size = new Size(ClientSize.Width - 16, ClientSize.Height - 50);
			selectColumnsControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.AddRange(new Control[] { selectColumnsControl, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// Gets the expressions of the selected columns.
		/// </summary>
		public ColumnExpressionList Expressions
		{
			get { return selectColumnsControl.Expressions; }
		}

		/// <summary>
		/// Initializes the dialog with a data table, the selected expressions and the aggregation
		/// settings.
		/// </summary>
		public void Init(IDataTable dataTable, IEnumerable<ColumnExpressionParsed> expressions, bool supportsAggregation, AggregationHeuristicsComputer heuristicsComputer)
		{
			selectColumnsControl.Init(dataTable, expressions, supportsAggregation, heuristicsComputer);
		}
	}
}
