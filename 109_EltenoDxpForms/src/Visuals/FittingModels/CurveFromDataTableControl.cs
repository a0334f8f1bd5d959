/*
 * Configures a ReferenceCurveFittingModel from a non-external data table, a curve expression and a
 * detail-items column list. The constructor copies both expressions into fields and fills the
 * table selector, and the two edit buttons open dialogs that replace those fields. Each change
 * runs UpdateUI, which validates all three values against the selected table, sets error icons and
 * reports validity through SettingsValidChanged. ApplyChanges writes the table and both
 * expressions to the model in one transaction.
 */
namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Drawing;
	using System.Text;
	using System.Windows.Forms;

	using Elteno.Dxp.Application.Visuals.FittingModels;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Expressions.Preprocessing;
	using Elteno.Dxp.Data.Expressions.SyntaxTree;
	using Elteno.Dxp.Forms.Data.Transformations;
	using Elteno.Dxp.Forms.Visuals.Plots;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Control for setting up a new fitting model based on a curve in a data table.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class CurveFromDataTableControl : UserControl, ISettingsControl, IDxpHelpProvider
	{
		private readonly ReferenceCurveFittingModel fittingModel;
		private readonly DataManager dataManager;
		private readonly GlobalMethodRegistry globalMethodRegistry;

		/// <summary>
		/// Working copies that the dialogs edit; the model receives them only in ApplyChanges.
		/// </summary>
		private string expression;
		private string detailItemsExpression;

		/// <summary>
		/// True while PopulateValues fills the selector, so the selection handler skips UpdateUI
		/// for each added table and PopulateValues calls it once at the end.
		/// </summary>
		private bool isUpdating;
		/// <summary>
		/// Starts false, and OnSettingsValidChanged raises the event only on a change, so a first
		/// UpdateUI that finds the settings invalid raises nothing.
		/// </summary>
		private bool settingsValid;

		private IContainer components;
		private Label label1;
		private ComboBox tableSelector;
		private Label label3;
		private TextBox expressionTextBox;
		private Button editButton;
		private ErrorProvider errorProvider;
		private DxpHelpProvider helpProvider;
		private Label detailItemsExpressionLabel;
		private Button detailItemsExpressionButton;
		private TextBox detailItemsExpressionTextBox;

		/// <summary>
		/// Null when the selector has no selection, for example when every table is external.
		/// </summary>
		private DataTable SelectedDataTable
		{
			get { return (DataTable)this.tableSelector.SelectedItem; }
		}

		/// <summary>
		/// Builds the child controls only; the public constructor chains to it so they exist before
		/// PopulateValues fills them.
		/// </summary>
		private CurveFromDataTableControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CurveFromDataTableControl"/> class.
		/// </summary>
		/// <param name="fittingModel">The fitting model to configure.</param>
		public CurveFromDataTableControl(ReferenceCurveFittingModel fittingModel) : this()
		{
			Robustness.ValidateArgumentNotNull("fittingModel", fittingModel);

			this.fittingModel = fittingModel;
			this.dataManager = this.fittingModel.Context.GetService<DataManager>();
			this.globalMethodRegistry = this.fittingModel.Context.GetService<GlobalMethodRegistry>();
			this.expression = fittingModel.Expression;
			this.detailItemsExpression = fittingModel.DataTableDetailItemsExpression;

			this.PopulateValues();
		}

		private void PopulateValues()
		{
			this.isUpdating = true;

			// The box shows an unescaped column list derived from the stored expression, while the
			// field keeps the expression itself.
			string detailItems = CurvesPropertyPage.GetUnescapedColumnList(this.detailItemsExpression, this.dataManager);
			this.detailItemsExpressionTextBox.Text = detailItems;

			foreach (DataTable t in this.dataManager.Tables.Where(t => !t.IsExternal))
			{
				this.tableSelector.Items.Add(t);
				if (t.Equals(this.fittingModel.DataTableReference))
				{
					this.tableSelector.SelectedItem = t;
				}
			}

			if (this.tableSelector.SelectedIndex < 0 && this.tableSelector.Items.Count > 0)
			{
				// Skipped if no non-external table exists, because index 0 is out of range on an
				// empty list.
				this.tableSelector.SelectedIndex = 0;
			}

			// Cleared before the single UpdateUI call so that later selections by the user refresh
			// the control again.
			this.isUpdating = false;

			this.UpdateUI();
		}

		/// <summary>
		/// Both dialog outcomes refresh the display, but only OK replaces the stored expression
		/// with the dialog's result.
		/// </summary>
		private void EditButton_Click(object sender, EventArgs e)
		{
			var editDialog = new EditExpressionDialog(this.SelectedDataTable, this.expression, this.globalMethodRegistry);
			if (editDialog.ShowDialog(this) == DialogResult.OK)
			{
				this.expression = editDialog.Expression;
				this.UpdateUI();
			}
			else
			{
				this.UpdateUI();
			}
		}

		private void detailItemsExpressionButton_Click(object sender, EventArgs e)
		{
			var columnExpressions = ColumnExpressionList.CreateWithEmptyAsNoExpressions(this.detailItemsExpression, this.dataManager);
			using (var form = new SimpleSelectColumnsDialog())
			{
				form.Init(
					this.SelectedDataTable,
					columnExpressions,
					false,
					a => string.Empty);

				if (form.ShowDialog(this) == DialogResult.OK)
				{
					// Stored as pretty-printed text with comments, and the box shows its unescaped
					// column list; cancelling the dialog leaves both unchanged.
					this.detailItemsExpression = form.Expressions.PrettyPrint(PrettyPrintContext.DefaultWithComments, null);
					string detailItems = CurvesPropertyPage.GetUnescapedColumnList(this.detailItemsExpression, this.dataManager);
					this.detailItemsExpressionTextBox.Text = detailItems;

					this.UpdateUI();
				}
			}
		}

		private void TableSelector_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
			{
				return;
			}
			this.UpdateUI();
		}

		/// <summary>
		/// With no table selected, this fails with its own message and does not call the validator.
		/// </summary>
		private bool IsExpressionValid(string expression, out string errorMessage)
		{
			if (this.SelectedDataTable == null)
			{
				errorMessage = Localization.FormatInvariant("No data table selected.");
				return false;
			}

			return CurveExpressionValidator.IsExpressionValid(this.SelectedDataTable, this.globalMethodRegistry, expression, out errorMessage);
		}

		private void UpdateUI()
		{
			bool tableAvailable = this.SelectedDataTable != null;
			string errorMessage;
			bool expressionValid = this.IsExpressionValid(this.expression, out errorMessage);
			IList<string> invalidColumns;
			bool detailItemsExpressionValid = CurvesPropertyPage.ValidateDetailItemsExpression(this.detailItemsExpression, this.SelectedDataTable, this.dataManager, out invalidColumns);

			this.editButton.Enabled = this.SelectedDataTable != null;
			this.label3.Enabled = this.editButton.Enabled;

			// An empty expression shows a blank box with no icon, but the validity computed above
			// still counts toward newSettingsValid.
			if (string.IsNullOrEmpty(this.expression))
			{
				this.expressionTextBox.Text = string.Empty;
				this.errorProvider.SetError(this.expressionTextBox, string.Empty);
			}
			else if (!string.IsNullOrEmpty(errorMessage))
			{
				// An invalid expression is shown as entered, with the validator's message on the
				// icon.
				this.expressionTextBox.Text = this.expression;
				this.errorProvider.SetError(this.expressionTextBox, errorMessage);
			}
			else
			{
				ColumnExpressionParsed columnExpression = ColumnExpressionParsed.Create(this.expression, PreprocessorContext.Default);
				this.expressionTextBox.Text = columnExpression.IsPreprocessorEntitiesUsed
					? this.expression
					: columnExpression.PrettyPrint(PrettyPrintContext.Invariant); // pretty print to fix decimal points and such, but no comments
				this.errorProvider.SetError(this.expressionTextBox, string.Empty);
			}

			if (detailItemsExpressionValid)
			{
				this.errorProvider.SetError(this.detailItemsExpressionTextBox, string.Empty);
			}
			else
			{
				// The message is built from the columns that ValidateDetailItemsExpression
				// reported as invalid.
				string errorMessages = CurvesPropertyPage.BuildErrorMessageForDetailItemsExpression(invalidColumns);
				this.errorProvider.SetError(this.detailItemsExpressionTextBox, errorMessages);

			}

			// All three checks must pass; for example, a valid expression with one unknown detail
			// column gives false.
			bool newSettingsValid = tableAvailable && expressionValid && detailItemsExpressionValid;
			this.OnSettingsValidChanged(newSettingsValid);
		}

		/// <summary>
		/// Event which fires whenever the validity of the values in the control changes.
		/// Check the <see cref="SettingsValid"/> Property for the validity.
		/// </summary>
		public event EventHandler SettingsValidChanged;

		private void OnSettingsValidChanged(bool valid)
		{
			if (this.settingsValid != valid)
			{
				this.settingsValid = valid;

				if (this.SettingsValidChanged != null)
				{
					this.SettingsValidChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the values in the settings control are valid.
		/// </summary>
		public bool SettingsValid
		{
			get { return this.settingsValid; }
		}

		/// <summary>
		/// Applies the changes to the fitting model.
		/// </summary>
		public void ApplyChanges()
		{
			// Setting the three properties inside one transaction applies them together.
			this.fittingModel.Transactions.ExecuteTransaction(
				delegate
				{
					this.fittingModel.DataTableReference = this.SelectedDataTable;
					this.fittingModel.Expression = this.expression;
					this.fittingModel.DataTableDetailItemsExpression = this.detailItemsExpression;
				});
		}

		/// <summary>
		/// Gets the help keyword associated with the control.
		/// </summary>
		/// <returns>The help keyword.</returns>
		public string GetHelpKeyword()
		{
			return this.helpProvider.GetHelpKeyword(this);
		}

		private void CurveFromDataTableControl_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, HelpNavigator.TopicId, this.helpProvider.GetHelpKeyword(this));
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The ErrorProvider is created with components as its container, so disposing
			// components also releases it.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CurveFromDataTableControl));
			this.label1 = new System.Windows.Forms.Label();
			this.tableSelector = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.expressionTextBox = new System.Windows.Forms.TextBox();
			this.editButton = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.detailItemsExpressionLabel = new System.Windows.Forms.Label();
			this.detailItemsExpressionTextBox = new System.Windows.Forms.TextBox();
			this.detailItemsExpressionButton = new System.Windows.Forms.Button();
			this.helpProvider = new DxpHelpProvider();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
			// 
			// tableSelector
			// 
			resources.ApplyResources(this.tableSelector, "tableSelector");
			this.tableSelector.DisplayMember = "Name";
			this.tableSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tableSelector.FormattingEnabled = true;
			this.tableSelector.Name = "tableSelector";
			this.helpProvider.SetShowHelp(this.tableSelector, ((bool)(resources.GetObject("tableSelector.ShowHelp"))));
			this.tableSelector.SelectedIndexChanged += new System.EventHandler(this.TableSelector_SelectedIndexChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			this.helpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
			// 
			// expressionTextBox
			// 
			resources.ApplyResources(this.expressionTextBox, "expressionTextBox");
			this.expressionTextBox.Name = "expressionTextBox";
			this.expressionTextBox.ReadOnly = true;
			this.errorProvider.SetIconPadding(this.expressionTextBox, -18);
			this.helpProvider.SetShowHelp(this.expressionTextBox, ((bool)(resources.GetObject("expressionTextBox.ShowHelp"))));
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.helpProvider.SetShowHelp(this.editButton, ((bool)(resources.GetObject("editButton.ShowHelp"))));
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.EditButton_Click);
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// detailItemsExpressionLabel
			// 
			resources.ApplyResources(this.detailItemsExpressionLabel, "detailItemsExpressionLabel");
			this.detailItemsExpressionLabel.Name = "detailItemsExpressionLabel";
			this.helpProvider.SetShowHelp(this.detailItemsExpressionLabel, ((bool)(resources.GetObject("detailItemsExpressionLabel.ShowHelp"))));
			// 
			// detailItemsExpressionTextBox
			// 
			resources.ApplyResources(this.detailItemsExpressionTextBox, "detailItemsExpressionTextBox");
			this.detailItemsExpressionTextBox.Name = "detailItemsExpressionTextBox";
			this.detailItemsExpressionTextBox.ReadOnly = true;
			this.errorProvider.SetIconPadding(this.detailItemsExpressionTextBox, -18);
			this.helpProvider.SetShowHelp(this.detailItemsExpressionTextBox, ((bool)(resources.GetObject("detailItemsExpressionTextBox.ShowHelp"))));
			// 
			// detailItemsExpressionButton
			// 
			resources.ApplyResources(this.detailItemsExpressionButton, "detailItemsExpressionButton");
			this.detailItemsExpressionButton.Name = "detailItemsExpressionButton";
			this.helpProvider.SetShowHelp(this.detailItemsExpressionButton, ((bool)(resources.GetObject("detailItemsExpressionButton.ShowHelp"))));
			this.detailItemsExpressionButton.UseVisualStyleBackColor = true;
			this.detailItemsExpressionButton.Click += new System.EventHandler(this.detailItemsExpressionButton_Click);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// CurveFromDataTableControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.detailItemsExpressionButton);
			this.Controls.Add(this.detailItemsExpressionTextBox);
			this.Controls.Add(this.detailItemsExpressionLabel);
			this.Controls.Add(this.editButton);
			this.Controls.Add(this.expressionTextBox);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.tableSelector);
			this.Controls.Add(this.label1);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.MinimumSize = new System.Drawing.Size(255, 97);
			this.Name = "CurveFromDataTableControl";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.CurveFromDataTableControl_HelpRequested);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
