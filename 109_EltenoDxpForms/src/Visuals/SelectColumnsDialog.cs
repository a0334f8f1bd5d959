using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.SelectColumns;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Dialog holding a <see cref="SelectColumnsControl"/>: the user picks the columns of an
	/// axis or a tool; each change in the control is raised again with the dialog as sender.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class SelectColumnsDialog : Form
	{
		private readonly SelectColumnsControl selectColumnsControl = new SelectColumnsControl();

		/// <summary>
		/// Creates the dialog.
		/// </summary>
		public SelectColumnsDialog()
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
			selectColumnsControl.ExpressionsChanged += delegate(object sender, SelectColumnsControl.UseHeuristicsEventArgs e)
			{
				ExpressionsChanged?.Invoke(this, e);
			};
			Controls.AddRange(new Control[] { selectColumnsControl, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// Raised when the selected expressions change; the sender is this dialog.
		/// </summary>
		public event EventHandler<SelectColumnsControl.UseHeuristicsEventArgs> ExpressionsChanged;

		/// <summary>
		/// Gets or sets the predicate deciding which columns are offered.
		/// </summary>
		public Predicate<IDataColumn> ColumnIncludePredicate
		{
			get { return selectColumnsControl.ColumnIncludePredicate; }
			set { selectColumnsControl.ColumnIncludePredicate = value; }
		}

		/// <summary>
		/// Gets the expressions for the current selection.
		/// </summary>
		public PlotExpressionParsed Expressions
		{
			get { return selectColumnsControl.Expressions; }
		}

		/// <summary>
		/// Initializes the dialog for the expressions of an axis.
		/// </summary>
		public void Init(DataTable dataTable, IDataAxis axis, PlotExpressionParsed expressions, IList<DataTable> secondaryDataTables)
		{
			selectColumnsControl.SecondaryDataTables = secondaryDataTables;
			selectColumnsControl.Init(dataTable, axis, expressions);
		}

		/// <summary>
		/// Initializes the dialog for expressions not bound to an axis.
		/// </summary>
		/// <param name="dataTable">The data table to pick from.</param>
		/// <param name="expressions">The current expressions.</param>
		/// <param name="supportsAggregation">Whether aggregation methods may be chosen.</param>
		/// <param name="aggregationTypeSupport">Which columns may be aggregated.</param>
		/// <param name="supportsMultipleExpressions">Whether more than one column may be added.</param>
		/// <param name="supportsNoExpressions">Whether every column may be removed.</param>
		/// <param name="secondaryDataTables">The other data tables offered.</param>
		public void Init(
			DataTable dataTable,
			PlotExpressionParsed expressions,
			bool supportsAggregation,
			SelectColumnsAdapter.AggregationTypeSupport aggregationTypeSupport,
			bool supportsMultipleExpressions,
			bool supportsNoExpressions,
			IList<DataTable> secondaryDataTables)
		{
			selectColumnsControl.SecondaryDataTables = secondaryDataTables;
			selectColumnsControl.Init(dataTable, expressions, false, false, supportsAggregation, false, supportsMultipleExpressions, supportsNoExpressions, aggregationTypeSupport, true);
		}
	}
}
