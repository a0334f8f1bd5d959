using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// Dialog holding a <see cref="SimpleSelectColumnsControl"/>: the user picks a list of
	/// columns of one data table.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class SimpleSelectColumnsDialog : Form
	{
		private readonly SimpleSelectColumnsControl selectColumnsControl = new SimpleSelectColumnsControl();
		private readonly HelpProvider helpProvider = new DxpHelpProvider();
		private readonly Button okButton;
		private bool disableIfNothingSelected;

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
			okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			okButton.Location = new Point(ClientSize.Width - 170, ClientSize.Height - 33);
			cancelButton.Location = new Point(ClientSize.Width - 87, ClientSize.Height - 33);
			selectColumnsControl.Location = new Point(8, 8);
			selectColumnsControl.Size = new Size(ClientSize.Width - 16, ClientSize.Height - 50);
			selectColumnsControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			selectColumnsControl.ExpressionsChanged += delegate { UpdateOkButton(); };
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
		/// Gets or sets the predicate deciding which columns are offered.
		/// </summary>
		public Predicate<IDataColumn> ColumnIncludePredicate
		{
			get { return selectColumnsControl.ColumnIncludePredicate; }
			set { selectColumnsControl.ColumnIncludePredicate = value; }
		}

		/// <summary>
		/// Gets or sets whether the panel with additional column settings is shown.
		/// </summary>
		public bool ShowAdditionalSettingsPanel
		{
			get { return selectColumnsControl.ShowAdditionalSettingsPanel; }
			set { selectColumnsControl.ShowAdditionalSettingsPanel = value; }
		}

		/// <summary>
		/// Gets or sets whether OK is disabled while no column is selected.
		/// </summary>
		public bool DisableIfNothingSelected
		{
			get
			{
				return disableIfNothingSelected;
			}

			set
			{
				disableIfNothingSelected = value;
				UpdateOkButton();
			}
		}

		/// <summary>
		/// Gets or sets the help keyword shown for F1; help is offered only when one is set.
		/// </summary>
		public string HelpKeyword
		{
			get
			{
				return helpProvider.GetHelpKeyword(this);
			}

			set
			{
				helpProvider.SetHelpKeyword(this, value);
				helpProvider.SetShowHelp(this, !string.IsNullOrEmpty(value));
			}
		}

		/// <summary>
		/// Initializes the dialog with a data table, the selected expressions and the aggregation
		/// settings.
		/// </summary>
		public void Init(IDataTable dataTable, IEnumerable<ColumnExpressionParsed> expressions, bool supportsAggregation, AggregationHeuristicsComputer heuristicsComputer = null)
		{
			selectColumnsControl.Init(dataTable, expressions, supportsAggregation, heuristicsComputer);
			UpdateOkButton();
		}

		private void UpdateOkButton()
		{
			okButton.Enabled = !disableIfNothingSelected || selectColumnsControl.Expressions.Any();
		}
	}
}
