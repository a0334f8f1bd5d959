/*
 * Lets the user pick an input column and enter an expression that replaces it in a transformation.
 * The model constructor builds a loading table over the transformation input, shares it between
 * the column selector and the expression object, and seeds the expression from the existing
 * transformation. Showing the form opens an aggregated document transaction when the command
 * history is idle, and closing it commits on OK or rolls back otherwise. OK closes the form only
 * if the expression control can create the expression, and the result name follows the selected
 * column until the user types a different one.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// Dialog for entering an expression from which a new column will be calculated.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal
	partial class ReplaceColumnTransformationDialog : Form
	{
		/// <summary>
		/// Set only by the model constructor; it receives the final dialog result in Finish when
		/// the form closes.
		/// </summary>
		readonly ReplaceColumnTransformationExpression exp;
		/// <summary>
		/// Name last copied from the selector into the result name, used to tell an automatic name
		/// from one the user typed.
		/// </summary>
		string lastChosenColumnName;
		readonly Document document;
		/// <summary>
		/// Stays null unless the command history was idle when the dialog was shown.
		/// </summary>
		AggregatedTransactionHandle transactionHandle;

		/// <summary>
		/// Initializes an instance of the <see cref="ReplaceColumnTransformationDialog"/> class.
		/// </summary>
		public ReplaceColumnTransformationDialog()
			: base()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes an instance of the <see cref="ReplaceColumnTransformationDialog"/> class.
		/// </summary>
		/// <param name="model"> The model representing a column replacement transformation.</param>
		public ReplaceColumnTransformationDialog(TransformationPromptModel<ReplaceColumnTransformation> model)
			: this()
		{
			GlobalMethodRegistry methodRegistry = model.ImportContext.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = model.ImportContext.GetService<IDataPropertyRegistry>();
			LicensedMethodRegistry methodRegistryLicensed = model.ImportContext.GetService<LicensedMethodRegistry>();
			CxxSession session = model.ImportContext.GetService<CxxSession>();

			CxxViewResult aggMeta = model.InputMeta;

			// This one table feeds both the column selector and the expression, so both see the
			// same input columns.
			LoadingViewTable loadingViewTable = new LoadingViewTable(model.TransformationView.Input, aggMeta,
				methodRegistry, propertyRegistry, methodRegistryLicensed, session, model.ImportContext.PromptService);

			columnSelectorComboBox.DataTable = loadingViewTable;

			exp = new ReplaceColumnTransformationExpression(
				model,
				columnSelectorComboBox,
				loadingViewTable,
				aggMeta,
				methodRegistry,
				propertyRegistry,
				session);
			// Assigned before the control is initialised, so the editor starts with the existing
			// transformation's expression.
			exp.Expression = model.Transformation.Expression;
			expressionControl.Init(exp, model.ImportContext.GetServiceInternal<PreferenceManager>(), model.ImportContext);
			exp.Init(expressionControl);
			document = model.ImportContext.GetServiceInternal<Document>();

			// With no input columns there is nothing to replace, so OK and the editor are both
			// disabled.
			bool columnCountGreaterThanZero = loadingViewTable.ColumnCount > 0;
			okButton.Enabled = columnCountGreaterThanZero;
			expressionControl.Enabled = columnCountGreaterThanZero;
			// In edit mode the stored result name is kept; otherwise it starts as the selected
			// column's name.
			if (columnCountGreaterThanZero && !exp.EditMode)
			{
				expressionControl.ResultColumnName = columnSelectorComboBox.SelectedColumn.Properties.Name;
				lastChosenColumnName = expressionControl.ResultColumnName;
			}
		}

		#region Event handlers

		/// <summary>
		/// Triggered when the form has been shown.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnShown(EventArgs e)
		{
			// Grouping edits made while the dialog is open into one transaction lets them be
			// committed or undone as a unit.
			if (document != null && document.CommandHistory.IsIdle)
			{
				transactionHandle = document.Transactions.BeginAggregatedTransaction();
			}

			base.OnShown(e);
		}

		/// <summary>
		/// Triggered when the form has been closed.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (document != null && transactionHandle != null)
			{
				if (DialogResult == DialogResult.OK)
				{
					transactionHandle.Commit();
				}
				else
				{
					// Any result other than OK, such as Cancel or closing the window, discards the
					// grouped changes.
					transactionHandle.Rollback();
				}
			}

			// The base call raises FormClosed, so exp.Finish runs after the commit or rollback.
			base.OnFormClosed(e);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Make sure that the expression can be created and dismiss the dialog box if so.
			if (!expressionControl.Create())
			{
				// Resetting to None overrides the button's OK result, so the dialog stays open
				// when creation fails.
				DialogResult = DialogResult.None;
			}
		}
		private void expressionControl_ExpressionCreated(object sender, EventArgs e)
		{
			// Sends creation from the expression control through the same check as the OK button.
			okButton_Click(this, new EventArgs());
		}
		private void expressionControl_ExpressionIsValid(object sender, ExpressionValidEventArgs e)
		{
			okButton.Enabled = e.IsValid;
		}
		private void ReplaceColumnTransformationDialog_FormClosed(object sender, FormClosedEventArgs e)
		{
			exp.Finish(DialogResult);
		}
		private void helpButton_Click(object sender, EventArgs e)
		{
			System.Windows.Forms.Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}
		private void columnSelectorComboBox_SelectedColumnChanged(object sender, EventArgs e)
		{
			// Example: the selector moves from Price to Cost while the name is still Price, so the
			// name becomes Cost; a typed name such as Total is kept.
			if (String.IsNullOrEmpty(expressionControl.ResultColumnName) || expressionControl.ResultColumnName.Equals(lastChosenColumnName))
			{
				expressionControl.ResultColumnName = columnSelectorComboBox.SelectedColumn.Properties.Name;
				lastChosenColumnName = expressionControl.ResultColumnName;
			}
		}
		#endregion
	}
}
