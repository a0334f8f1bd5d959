/*
 * Holds the dialog for editing a change-name transformation: the user picks input columns, writes
 * an expression over the column-name symbol, and sees the renamed columns in a preview grid. The
 * constructor pulls services from the import context, fills the text-function list, builds a
 * name-to-position map of the input view and preselects the columns of the transformation's first
 * column replacement. Each edit to the expression or the column selection runs UpdateSample, which
 * rewrites the model's transformation, reloads the transformation view and shows only the selected
 * columns, then UpdateButtons. OK and Cancel close the dialog through their DialogResult values.
 */
namespace Elteno.Dxp.Forms.Data.Transformations
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.WebView.Plots;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.AsyncImport;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Expressions.Preprocessing;
	using Elteno.Dxp.Data.Expressions.SyntaxTree;
	using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Data.Persistence;
	using Elteno.Dxp.Data.Transformations;
	using Elteno.Dxp.Forms.Application;
	using Elteno.Dxp.Forms.Data.Transformations.Common;
	using Elteno.Dxp.Forms.Properties;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Dialog for editing a change name transformation.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ChangeNameDialog : Form
	{
		/// <summary>
		/// Grid that UpdateSample fills; it must exist before anything can raise TextChanged or
		/// ExpressionsChanged.
		/// </summary>
		private readonly ReaderPreviewGridControl previewControl;
		/// <summary>
		/// Its transformation is rewritten in place by UpdateSample on every edit, so it holds the
		/// dialog's current result.
		/// </summary>
		private readonly TransformationPromptModel<ChangeNameTransformation> model;
		/// <summary>
		/// Maps each input column name to its position in the input view, so a selected column can
		/// be found in the input metadata and in the reloaded view.
		/// </summary>
		private readonly Dictionary<string, int> inputNameToIndexMap;
		private readonly CxxViewResult inputMeta;
		private readonly CxxSession session;
		private readonly GlobalMethodRegistry globalMethodRegistry;

		private IContainer components;
		private SimpleSelectColumnsControl simpleSelectColumnsControl;
		private Label functionLabel;
		private ComboBox functionComboBox;
		private Button insertFunctionButton;
		private Label expressionLabel;
		private TextBox expressionTextBox;
		private Label descriptionLabel;
		private TextBox descriptionTextBox;
		private Label resultLabel;
		private Panel previewPanel;
		private Button helpButton;
		private Button cancelButton;
		private Button okButton;
		private DxpHelpProvider helpProvider;

		/// <summary>
		/// Creates a new <see cref="ChangeNameDialog"/>.
		/// </summary>
		public ChangeNameDialog()
		{
			this.InitializeComponent();
			// The header text includes the column-name symbol, which the expression uses to refer
			// to each selected column's current name.
			this.simpleSelectColumnsControl.SelectedColumnsHeader = Localization.Format(Properties.Resources.ChangeNamesTransformation_SelectedColumnsHeader, ExpressionTransformation.ColumnNameSymbol);
		}

		/// <summary>
		/// Creates a new instance of <see cref="ChangeNameDialog"/>.
		/// </summary>
		public ChangeNameDialog(TransformationPromptModel<ChangeNameTransformation> model) : this()
		{
			this.model = model;
			this.inputMeta = model.InputMeta;
			// The licensed method registry supplies both the global registry and the function list
			// below.
			var methods = ((ImportContext)model.ImportContext).GetServiceInternal<LicensedMethodRegistry>();

			globalMethodRegistry = methods.GlobalMethodRegistry;
			
			session = ((ImportContext)model.ImportContext).GetService<CxxSession>();

			HashSet<string> functionDisplayNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (IPublicMethod method in methods.GetLicensedMethods(DataMethodCategory.ColumnMethod))
			{
				// Only text functions are offered, deduplicated case-insensitively by display
				// name, so the first method listed under a given name is the one kept.
				if (method.Section == Sections.TextFunctions && !functionDisplayNames.Contains(method.DisplayName))
				{
					functionDisplayNames.Add(method.DisplayName);
					this.functionComboBox.Items.Add(method);
				}
			}

			this.inputNameToIndexMap = new Dictionary<string, int>();
			int c = 0;
			foreach (string column in this.inputMeta.View.ColumnNames)
			{
				// Dictionary.Add throws if the input view has two columns with the same name.
				this.inputNameToIndexMap.Add(column, c);
				c++;
			}

			this.functionComboBox.DisplayMember = "DisplayName";

			// fill in the ui
			List<ColumnExpressionParsed> inputColumns = new List<ColumnExpressionParsed>();
			// Only the first column replacement is read; its column selection is resolved against
			// the input metadata to preselect the columns.
			if (this.model.Transformation.ExpressionTransformation.ColumnReplacements.Count > 0)
			{
				ColumnReplacement repl = this.model.Transformation.ExpressionTransformation.ColumnReplacements[0];
				foreach (CxxDataColumn column in repl.ColumnSelection.GetColumns<CxxDataColumn>(inputMeta, null, repl, false))
				{
					inputColumns.Add(ColumnExpressionParsed.Column(new QualifiedName(column.Name)));
				}
			}

			var initialData = new LoadingViewTable(model.TransformationView.Input, inputMeta, globalMethodRegistry, ((ImportContext)model.ImportContext).GetService<IDataPropertyRegistry>(), methods, session, ((ImportContext)model.ImportContext).PromptService);

			this.simpleSelectColumnsControl.Init(initialData, inputColumns);

			var previewView = ReaderPreviewGridView.CreateInitiallyEmpty(model.ImportContext, 100);
			this.previewControl = new ReaderPreviewGridControl(previewView);
			this.previewControl.Dock = DockStyle.Fill;
			this.previewPanel.Controls.Add(this.previewControl);

			// If this changes the text, TextChanged runs UpdateSample at once, which is why the
			// preview control is created first.
			this.expressionTextBox.Text = model.Transformation.ColumnNameExpression;

			// Raises SelectedIndexChanged, which shows the first function's description.
			this.functionComboBox.SelectedIndex = 0;

			this.UpdateButtons();
		}

		private void UpdateButtons()
		{
			// OK is enabled only with at least one selected column and an expression that is not
			// blank after trimming; an expression of only spaces keeps it disabled.
			this.okButton.Enabled = this.simpleSelectColumnsControl.Expressions.Count > 0 && !string.IsNullOrEmpty(this.expressionTextBox.Text.Trim());
		}

		private void UpdateSample()
		{
			// apply the expression to a new sub-index
			IndexSet index = new IndexSet(this.inputMeta.View.ColumnNames.Count);
			List<DataColumnSignature> columnSignatures = new List<DataColumnSignature>();


			foreach (ColumnExpressionParsed exp in this.simpleSelectColumnsControl.Expressions)
			{
				string firstColName = exp.FirstColumnName;
				// The indexer throws if a selected expression's first column name is not an input
				// column.
				int index2 = this.inputNameToIndexMap[firstColName];
				columnSignatures.Add(new DataColumnSignature(this.inputMeta.Columns[index2]));
				index.AddIndex(index2);
			}

			// All earlier replacements are dropped and one replacement is added that applies the
			// expression text to the column-name symbol on the selected columns.
			this.model.Transformation.ExpressionTransformation.ColumnReplacements.Clear();
			this.model.Transformation.ExpressionTransformation.ColumnReplacements.Add(this.expressionTextBox.Text, ExpressionTransformation.ColumnNameSymbol, new ColumnSelection(columnSignatures));

			LoadingViewWithInputs input = (LoadingViewWithInputs)this.model.TransformationView;
			input.Reset();

			// Loads at least the first 100 rows through the prompt service, the same count the
			// preview grid was created with.
			var loadRes = AsyncExecutor.Execute<CxxViewResult>(((ImportContext)model.ImportContext).PromptService, t => ((LoadingView)model.TransformationView).GetAtLeastFirstNRowsView(t, 100, LoadingViewRequestOptions.None));

			var newColNames = new ImmutableListBuilder<string>();
			var newColIds = new ImmutableListBuilder<CxxColumnId>();
			var newColProps = new ImmutableListBuilder<ImmutableDataColumnProperties>();
			var newColOrigins = new ImmutableListBuilder<ColumnOrigin>();

			// Columns are matched by position, so this relies on the loaded view having the
			// input's column order; with input A, B, C and B selected, only position 1 is kept.
			for (int i = 0; i < this.inputMeta.View.ColumnNames.Count; i++)
			{
				if (index.HasIndex(i))
				{
					newColNames.Add(loadRes.View.ColumnNames[i]);
					newColIds.Add(loadRes.View.ColumnIds[i]);
					newColProps.Add(loadRes.View.Properties[i]);
					newColOrigins.Add(loadRes.View.ColumnOrigins[i]);
				}
			}


			// The new view keeps the loaded view's name and id but lists only the kept columns.
			CxxCreateViewResult createViewRes = new CxxCreateViewResult(loadRes.View.ViewName, loadRes.View.ViewId, newColNames.Build(), newColIds.Build(), newColProps.Build(), newColOrigins.Build());
			CxxViewResult newCxxView = new CxxViewResult(createViewRes, loadRes.ResultProperties, session, globalMethodRegistry, false, null, null);


			this.previewControl.UpdateCellMap(CxxViewResultTableCellMap.CreateValues(newCxxView, new TableCellMapStyling()));
		}

		private void expressionTextBox_TextChanged(object sender, EventArgs e)
		{
			this.UpdateSample();
			this.UpdateButtons();
		}

		private void simpleSelectColumnsControl_ExpressionsChanged(object sender, EventArgs e)
		{
			this.UpdateSample();
			this.UpdateButtons();
		}

		private void functionComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.descriptionTextBox.Text = ((IPublicMethod)this.functionComboBox.SelectedItem).Description;
		}

		private void insertFunctionButton_Click(object sender, EventArgs e)
		{
			// The selected function wraps the current expression and becomes its outer call.
			string functionName = ((IPublicMethod)this.functionComboBox.SelectedItem).Name;

			ColumnExpressionParsed currentExpr = ColumnExpressionParsed.Create(this.expressionTextBox.Text, PreprocessorContext.Empty);
			// A parsable expression is wrapped at the syntax-tree level and pretty-printed,
			// keeping its comments.
			if (currentExpr.IsValid)
			{
				var func = ParsedSelectItem.FunctionCall(functionName, new ImmutableList<ParsedSelectItem>(currentExpr.SyntaxTree));
				currentExpr = new ColumnExpressionParsed(func.ToString, func, UsedPreprocessorVariables.None, currentExpr.Comments);
				this.expressionTextBox.Text = currentExpr.PrettyPrint(PrettyPrintContext.DefaultWithComments);
			}
			else
			{
				string currentExprWithColName;
				// When the text is blank the column-name symbol is wrapped, so function F gives
				// F(symbol); otherwise the raw text is wrapped as typed. Setting Text then
				// refreshes the preview through TextChanged.
				if (string.IsNullOrWhiteSpace(this.expressionTextBox.Text.Trim()))
				{
					currentExprWithColName = ChangeNameTransformation.ColumnNameSymbol; // default value
				}
				else
				{
					currentExprWithColName = this.expressionTextBox.Text;
				}
				this.expressionTextBox.Text = functionName + "(" + currentExprWithColName + ")";
			}
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			List<string> duplicateColumns = new List<string>(this.simpleSelectColumnsControl.Expressions.Select(exp => exp.FirstColumnName));
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			// Opens help at the namespace, navigator and keyword the help provider has stored for
			// this form.
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls from the dialog's resources and wires the event handlers. OK and
		/// Cancel carry DialogResult values and are the Accept and Cancel buttons, so Enter and
		/// Escape close the dialog.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ChangeNameDialog));
			this.functionLabel = new Label();
			this.functionComboBox = new ComboBox();
			this.insertFunctionButton = new Button();
			this.expressionLabel = new Label();
			this.expressionTextBox = new MultilineTextbox();
			this.descriptionLabel = new Label();
			this.descriptionTextBox = new MultilineTextbox();
			this.resultLabel = new Label();
			this.previewPanel = new Panel();
			this.helpButton = new Button();
			this.cancelButton = new Button();
			this.okButton = new Button();
			this.simpleSelectColumnsControl = new SimpleSelectColumnsControl();
			this.helpProvider = new DxpHelpProvider();
			this.SuspendLayout();
			// 
			// functionLabel
			// 
			resources.ApplyResources(this.functionLabel, "functionLabel");
			this.functionLabel.Name = "functionLabel";
			// 
			// functionComboBox
			// 
			this.functionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.functionComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.functionComboBox, "functionComboBox");
			this.functionComboBox.Name = "functionComboBox";
			this.functionComboBox.SelectedIndexChanged += new EventHandler(this.functionComboBox_SelectedIndexChanged);
			// 
			// insertFunctionButton
			// 
			resources.ApplyResources(this.insertFunctionButton, "insertFunctionButton");
			this.insertFunctionButton.Name = "insertFunctionButton";
			this.insertFunctionButton.UseVisualStyleBackColor = true;
			this.insertFunctionButton.Click += new EventHandler(this.insertFunctionButton_Click);
			// 
			// expressionLabel
			// 
			resources.ApplyResources(this.expressionLabel, "expressionLabel");
			this.expressionLabel.Name = "expressionLabel";
			// 
			// expressionTextBox
			// 
			resources.ApplyResources(this.expressionTextBox, "expressionTextBox");
			this.expressionTextBox.Name = "expressionTextBox";
			this.expressionTextBox.TextChanged += new EventHandler(this.expressionTextBox_TextChanged);
			// 
			// descriptionLabel
			// 
			resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
			this.descriptionLabel.Name = "descriptionLabel";
			// 
			// descriptionTextBox
			// 
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.descriptionTextBox.ReadOnly = true;
			// 
			// resultLabel
			// 
			resources.ApplyResources(this.resultLabel, "resultLabel");
			this.resultLabel.Name = "resultLabel";
			// 
			// previewPanel
			// 
			resources.ApplyResources(this.previewPanel, "previewPanel");
			this.previewPanel.BorderStyle = BorderStyle.Fixed3D;
			this.previewPanel.Name = "previewPanel";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.helpButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.okButton_Click);
			// 
			// simpleSelectColumnsControl
			// 
			resources.ApplyResources(this.simpleSelectColumnsControl, "simpleSelectColumnsControl");
			this.simpleSelectColumnsControl.ColumnIncludePredicate = null;
			this.simpleSelectColumnsControl.MinimumSize = new Size(350, 280);
			this.simpleSelectColumnsControl.Name = "simpleSelectColumnsControl";
			this.simpleSelectColumnsControl.ShowAdditionalSettingsPanel = false;
			this.simpleSelectColumnsControl.ShowMoveUpDown = false;
			this.simpleSelectColumnsControl.UseFilter = true;
			this.simpleSelectColumnsControl.ExpressionsChanged += new EventHandler(this.simpleSelectColumnsControl_ExpressionsChanged);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// ChangeNameDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.previewPanel);
			this.Controls.Add(this.resultLabel);
			this.Controls.Add(this.descriptionTextBox);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.expressionTextBox);
			this.Controls.Add(this.expressionLabel);
			this.Controls.Add(this.insertFunctionButton);
			this.Controls.Add(this.functionComboBox);
			this.Controls.Add(this.functionLabel);
			this.Controls.Add(this.simpleSelectColumnsControl);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangeNameDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
