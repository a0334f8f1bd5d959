using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Data {
	/// <summary>
	/// A dialog used for constructing columns from a expression.
	/// </summary>
	/// <seealso cref="Form"/>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal partial class ExpressionDialog : Form {
		private readonly string dialogTitle;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionDialog"/> class.
		/// </summary>
		/// <param name="dialogTitle">The dialog title</param>
		/// <param name="expression">The expression to display in the dialog.</param>
		/// <param name="dataManager">The DataManager.</param>
		public ExpressionDialog(string dialogTitle, ExpressionBase expression, DataManager dataManager) : this(dialogTitle, expression, dataManager, string.Empty) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionDialog"/> class.
		/// </summary>
		/// <param name="dialogTitle">The dialog title</param>
		/// <param name="expression">The expression to display in the dialog.</param>
		/// <param name="contextNode">The context containing named values.</param>
		/// <param name="helpKeyWord">The keyword used by the help provider.</param>
		public ExpressionDialog(string dialogTitle, ExpressionBase expression, DocumentNode contextNode, string helpKeyWord)
			: this(dialogTitle, expression, contextNode, helpKeyWord, GetInternalDataManagerTables(contextNode)) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionDialog"/> class.
		/// </summary>
		/// <param name="dialogTitle">The dialog title</param>
		/// <param name="expression">The expression to display in the dialog.</param>
		/// <param name="contextNode">The context containing named values.</param>
		/// <param name="helpKeyWord">The keyword used by the help provider.</param>
		/// <param name="dataTables">Tables to show in selector.</param>
		public ExpressionDialog(string dialogTitle, ExpressionBase expression, DocumentNode contextNode, string helpKeyWord, IEnumerable<DataTable> dataTables, bool enableCategoricalKeywordsAutoComplete = false) : this() {
			this.dialogTitle = dialogTitle;

			expressionControl.Init(expression,
				contextNode.Context.GetService<Elteno.Dxp.Framework.Preferences.PreferenceManager>(), contextNode,
				enableCategoricalKeywordsAutoComplete);
			// The table list is materialized once so the count and the selector work on the same
			// set; the default tables come from a lazy query.
			var tablesToShow = dataTables.ToList();
			// The selector is shown only when the expression may change its table and there is
			// more than one table to choose from.
			tableSelector.Visible = expression.AllowChangeDataTable && tablesToShow.Count > 1;
			tableSelector.Initialize(tablesToShow);
			tableSelector.SelectedItem = expression.SourceTable as DataTable;

			// An empty keyword leaves the help keyword from the designer resources in place.
			if (!string.IsNullOrEmpty(helpKeyWord)) {
				helpProvider.SetHelpKeyword(this, helpKeyWord);
			}
		}

		private ExpressionDialog() {
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the column include predicate.
		/// </summary>
		/// <value>The column include predicate.</value>
		public Predicate<IDataColumn> ColumnIncludePredicate {
			get { return expressionControl.ColumnIncludePredicate; }
			set { expressionControl.ColumnIncludePredicate = value; }
		}

		/// <summary>
		/// Gets the expression control.
		/// </summary>
		/// <value>The expression control.</value>
		public ExpressionControl ExpressionControl {
			get { return expressionControl; }
		}

		/// <summary>
		/// Gets the formatter that should be used by the column.
		/// </summary>
		public Elteno.Dxp.Data.Formatters.IDataFormatter Formatter {
			get { return expressionControl.Formatter; }
		}

		internal void SampleValueChanged(ExpressionSample newSampleValue, bool isPreprocessorEntitiesUsed) {
			expressionControl.SampleValueChanged(newSampleValue, isPreprocessorEntitiesUsed);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Form.Load"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
		protected override void OnLoad(System.EventArgs e) {
			base.OnLoad(e);
			// Applied after the designer resources have set the form text, so the caller's title
			// wins.
			Text = dialogTitle;

			AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(this, new Control[] { expressionControl});
		}

		/// <summary>
		/// Only tables that support calculated columns are offered. The query is lazy and runs when
		/// the constructor materializes it.
		/// </summary>
		private static IEnumerable<DataTable> GetInternalDataManagerTables(DocumentNode contextNode) {
			return contextNode.Context.GetService<DataManager>().Tables.Where(table => table.Capabilites.SupportsCalculatedColumns);
		}

		/// <summary>
		/// The cancel button's DialogResult is already Cancel, so closing here returns Cancel.
		/// </summary>
		void ButtonCancelClick(object sender, System.EventArgs e) {
			Close();
		}

		/// <summary>
		/// The Create button's DialogResult is OK, so the dialog would close on any click;
		/// resetting it to None keeps the dialog open when Create fails.
		/// </summary>
		void ButtonCreateClick(object sender, System.EventArgs e) {
			if (!expressionControl.Create()) {
				DialogResult = DialogResult.None;
			}
		}

		void DataTableComboBoxSelectedIndexChanged(object sender, System.EventArgs e) {
			expressionControl.ChangeDataTable(tableSelector.SelectedItem);
		}

		/// <summary>
		/// The control raises this only after a successful create, so the dialog closes with OK.
		/// </summary>
		void ExpressionControlExpressionCreated(object sender, System.EventArgs e) {
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Without a sample value, validity cannot be shown, so creation stays allowed; with a
		/// sample, the button follows the reported validity.
		/// </summary>
		void ExpressionControlExpressionIsValid(object sender, ExpressionValidEventArgs e) {
			if (expressionControl.HasSampleValue) {
				createButton.Enabled = e.IsValid;
			} else {
				createButton.Enabled = true;
			}
		}

		void HelpButtonClick(object sender, System.EventArgs e) {
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}
	}
}
