/*
 * Provides the editor for building one expression against a data table, with an editor box, a
 * column picker, a property picker and a searchable function list that each insert text at the
 * caret. Init must run first: it stores the expression object, resolves services and calls
 * ChangeDataTable, and most handlers dereference that expression. Each edit raises
 * ExpressionIsValid with false and restarts a 200 ms timer, whose tick pushes the trimmed text
 * into the expression. SampleValueChanged then records the evaluation result in the error
 * provider, and OnExpressionChanged reads that provider back to report validity. Create validates
 * the name and text, commits the expression and saves it to the recently used list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using static Elteno.Dxp.Application.Visuals.ConditionalColoring.RuleExpressionController;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Forms;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Data.Formatter;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data
{
	[DoNotUseOutsideAssembly]
	internal class ExpressionControl : UserControl
	{
		#region Variables

		/// <summary>
		/// Slot of the editor's indicator collection used for error squiggles. Init styles it,
		/// SampleValueChanged and UpdateErrorProviderAndShowErrorMessageBox clear it, and
		/// AddIndicator draws in it.
		/// </summary>
		private const int IndicatorIndex = 8;
		/// <summary>
		/// True once the user picks a formatter in FormattingDialog, or when Init finds that an
		/// edited column's formatter differs from its type's default; ApplyExplicitFormatter only
		/// overrides preview formatting while this is set.
		/// </summary>
		private bool explicitlySetFormatter;
		/// <summary>
		/// Null until Init assigns it; handlers other than ColumnNameTextBoxTextChanged assume it
		/// is set.
		/// </summary>
		private ExpressionBase expression;
		private IDataFormatter formatter;
		/// <summary>
		/// Set through PropertyExpressionDelegate and used only by InsertPropertyAsText, for
		/// string-typed properties.
		/// </summary>
		private PreProcessorExpressionDelegate preProcessorExpressionDelegate;
		/// <summary>
		/// Together with previousSearchSection, this caches the last category and search text that
		/// UpdateFunctionsList used; a null in either forces the list to be rebuilt.
		/// </summary>
		private string previousSearchExpression;
		private string previousSearchSection;
		private RecentlyUsedExpressionsSettings recentExpressions;
		/// <summary>
		/// Last result given to SampleValueChanged; FormattingButtonClick does nothing while it is
		/// null.
		/// </summary>
		private ExpressionSample sampleValue;

		/// <summary>
		/// False while the search box shows the placeholder prompt, so GetSearchText returns empty
		/// instead of the prompt text.
		/// </summary>
		private bool searchContainsUserData;
		private string searchExpression;
		/// <summary>
		/// Table given to Init; GetSelectedColumnsString compares it with the current source table
		/// to decide whether inserted columns need a table prefix.
		/// </summary>
		private IDataTable mainDataTable;
		private bool updateDisplayName;
		/// <summary>
		/// This field and the two after it are resolved from the service provider in Init, and are
		/// used to build type-check contexts and preview results.
		/// </summary>
		private GlobalMethodRegistry globalMethodRegistry;
		private LicensedMethodRegistry globalLicensedMethodRegistry;
		private CxxSession cxxSession;

		private IContainer components;
		private Panel mainPanel;
		private Button formattingButton;
		private TextBox columnNameTextBox;
		private TextBox typeTextBox;
		private Label typeLabel;
		private Button insertExpressionButton;
		private ComboBox recentExpressionsComboBox;
		private Label label10;
		private TextBox sampleResultTextBox;
		private Label label9;
		private ScintillaTextBox expressionTextBox;
		private Label label7;
		private Button insertFunctionButton;
		private Button insertColumnButton;
		private Label label2;
		private GroupBox functionsGroupBox;
		private TextBox functionSearchTextBox;
		private ToolTipListBox functionsListBox;
		private Label label5;
		private ComboBox categoryComboBox;
		private Label label1;
		private Label columnNameLabel;
		private ErrorProvider generalErrorProvider;
		private System.Windows.Forms.Timer searchTimer;
		private SimpleColumnSelector columnSelector;
		private TableLayoutPanel tableLayoutPanel1;
		private Label label3;
		private PropertySelector propertySelector;
		private Button insertPropertiesButton;
		private TableLayoutPanel tableLayoutPanel2;
		private Panel panel1;
		private Panel panel2;
		private System.Windows.Forms.Timer sampleTimer;
		private Panel columnsPanel;
		private Panel propertyPanel;
		private TextBox propertyColumnName;
		private TextBox processedExpressionTextBox;
		private Label label4;
		private MultilineTextbox descriptionTextBox;
		private Button previewButton;

		#endregion

		#region Create/Destroy

		public ExpressionControl()
		{
			InitializeComponent();
			this.propertySelector.Options.ShowPropertyClassColumn = true;
			// Adding the tooltip to components means the Dispose override disposes it along with
			// the error provider and timers.
			ToolTip tip = new ToolTip { AutoPopDelay = 60000, InitialDelay = 200, ReshowDelay = 0 };
			this.components.Add(tip);
			// These colors replace the Color.Empty values that InitializeComponent assigns just
			// before.
			this.expressionTextBox.SelectionBackColor = SystemColors.Highlight;
			this.expressionTextBox.SelectionForeColor = SystemColors.HighlightText;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Properties

		/// <summary>
		/// ParentFormActivated moves focus to the editor only on the first activation and then
		/// clears this flag.
		/// </summary>
		private bool activatedFirstTime = true;

		/// <summary>
		/// ChangeDataTable overwrites this predicate when the table is not a DataTable, so a value
		/// set here only lasts for DataTable sources.
		/// </summary>
		public Predicate<IDataColumn> ColumnIncludePredicate
		{
			get { return this.columnSelector.ColumnIncludePredicate; }
			set { this.columnSelector.ColumnIncludePredicate = value; }
		}

		public IDataFormatter Formatter => this.formatter;

		public bool HasExplicitlySetFormatter => this.explicitlySetFormatter;

		/// <summary>
		/// When false, Init hides the sample, type, formatting and preview controls.
		/// </summary>
		public bool HasSampleValue => this.expression is SampleValueCapableExpression;

		public PreProcessorExpressionDelegate PropertyExpressionDelegate
		{
			set { this.preProcessorExpressionDelegate = value; }
		}

		/// <summary>
		/// Setting the text fires ColumnNameTextBoxTextChanged, which writes the trimmed name into
		/// the expression once Init has run.
		/// </summary>
		public string ResultColumnName
		{
			get { return this.columnNameTextBox.Text; }
			set { this.columnNameTextBox.Text = value; }
		}

		public bool UpdateDisplayName
		{
			get { return this.updateDisplayName; }
			set { this.updateDisplayName = value; }
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised after a successful Create that was started by Enter in the name box or by
		/// Ctrl+Enter in the editor.
		/// </summary>
		public event EventHandler ExpressionCreated;

		/// <summary>
		/// Raised with false on every edit in the editor, and with the error provider's current
		/// state after each sample or name change.
		/// </summary>
		public event EventHandler<ExpressionValidEventArgs> ExpressionIsValid;

		/// <summary>
		/// Returns the text that InsertPropertyAsText inserts for a string-typed property; the
		/// container is null when no matching column or table container is found.
		/// </summary>
		public delegate string PreProcessorExpressionDelegate(
			IDataProperty dataProperty,
			IDataPropertyContainer propertyContainer,
			DataPropertyClass propertyClass,
			string columnName);

		#endregion

		#region Methods

		/// <summary>
		/// Checks the name, then the expression text, then commits. It returns false after showing
		/// a message box on any failure, and true on success or on an allowed empty expression. For
		/// example, a blank ResultName takes the suggested column name or, failing that, the
		/// trimmed editor text, and because oldName stays empty the name check below runs.
		/// </summary>
		public bool Create()
		{
			// Stays empty when the name was generated, so a failed commit resets ResultName to
			// empty instead of keeping the generated name.
			var oldName = string.Empty;
			if (string.IsNullOrEmpty(this.expression.ResultName.Trim()))
			{
				var suggestedName = this.expression.GetSuggestedNewColumnName();
				if (string.IsNullOrWhiteSpace(suggestedName))
				{
					suggestedName = this.GetExpression();
				}
				this.expression.ResultName = suggestedName;
			}
			else
			{
				oldName = this.expression.ResultName;
			}

			// Check the name if it was empty or if the column is being renamed.
			if (string.IsNullOrWhiteSpace(oldName) || this.expression.RenamedResultName != null)
			{
				// Check for correct name.
				switch (this.CheckColumnName())
				{
					case 1:
						this.ShowErrorMessageBox(this.expression.RenamedResultName != null
							? Resources.ColumnNameCannotBeEmptyForExistingColumn
							: Resources.ColumnNameCannotBeEmpty);
						return false;
					case 2:
						this.ShowErrorMessageBox(Localization.Format(Resources.ColumnNameTooLong, NameString.MaxLength));
						return false;
					case 3:
						this.ShowErrorMessageBox(Resources.ColumnNameAlreadyExists);
						return false;
				}
			}

			// An empty text skips Commit entirely, so nothing is added to the recently used list
			// even when the result is true.
			if (string.IsNullOrEmpty(this.expressionTextBox.Text.Trim()))
			{
				if (this.expression.AllowEmptyExpression)
				{
					return true;
				}

				this.ShowErrorMessageBox(Resources.ColumnExpressionCannotBeEmpty);
				return false;
			}

			try
			{
				try
				{
					// The inner catch restores the previous name and rethrows, so the typed
					// handlers below still report the error.
					this.expression.Commit();
				}
				catch (Exception)
				{
					this.expression.ResultName = oldName;
					throw;
				}

				// The recent list is extended and saved only after Commit succeeds.
				this.recentExpressions.AddExpression(this.expression.Expression);
				this.recentExpressions.Save();
				// Writes back the final name, which may be a generated one; this fires
				// ColumnNameTextBoxTextChanged.
				this.columnNameTextBox.Text = this.expression.ResultName;
				return true;
			}
			catch (ArgumentException)
			{
				// No valid name.
				this.ShowErrorMessageBox(Resources.ColumnExpressionIncorrectName);
				return false;
			}
			catch (InvalidOperationException ex)
			{
				// Each expression-related catch shows the message, sets the editor error and draws
				// a squiggle, but skips the squiggle when preprocessor entities are used.
				var isPreprocessorEntitiesUsed = this.expression.IsPreprocessorEntitiesUsed();
				this.UpdateErrorProviderAndShowErrorMessageBox(ex, isPreprocessorEntitiesUsed);
				return false;
			}
			catch (ExpressionTypeException ex)
			{
				var isPreprocessorEntitiesUsed = this.expression.IsPreprocessorEntitiesUsed();
				this.UpdateErrorProviderAndShowErrorMessageBox(ex, isPreprocessorEntitiesUsed);
				return false;
			}
			catch (ExpressionParseException ex)
			{
				var isPreprocessorEntitiesUsed = this.expression.IsPreprocessorEntitiesUsed();
				this.UpdateErrorProviderAndShowErrorMessageBox(ex, isPreprocessorEntitiesUsed);
				return false;
			}
			catch (ExpressionException ex)
			{
				var isPreprocessorEntitiesUsed = this.expression.IsPreprocessorEntitiesUsed();
				this.UpdateErrorProviderAndShowErrorMessageBox(ex, isPreprocessorEntitiesUsed);
				return false;
			}
		}

		/// <summary>
		/// Wires the control to one expression. Order matters: the expression field is set before
		/// the editor text, because the resulting TextChanged starts a timer whose tick reads it.
		/// Services are resolved before ChangeDataTable, which needs them to build a type-check
		/// context.
		/// </summary>
		public void Init(ExpressionBase initialExpression, PreferenceManager prefManager, IServiceProvider serviceProvider, bool enableCategoricalKeywordsAutoComplete = false)
		{
			using (Timing.BeginBlock("ExpressionDialog.Init"))
			{
				Robustness.ValidateArgumentNotNull("initialExpression", initialExpression);

				// ParentForm is null if the control has no parent yet; in that case the
				// first-activation focus step never runs.
				var form = this.ParentForm;
				if (form != null)
				{
					form.Activated += this.ParentFormActivated;
				}

				this.expressionTextBox.Font = initialExpression.GetExpressionFont(prefManager);
				this.expressionTextBox.ScrollBars = ScrollBars.Vertical;
				this.expressionTextBox.EnableWordWrap();

				if (enableCategoricalKeywordsAutoComplete)
				{
					this.expressionTextBox.NcfeLexer.EnableCategoricalKeywordsAutoComplete();
				}

				// Init variables.
				this.expression = initialExpression;
				this.recentExpressions = prefManager.GetPreference<RecentlyUsedExpressionsSettings>();

				// Init controls.
				this.columnNameTextBox.TextChanged -= this.ColumnNameTextBoxTextChanged;
				this.columnNameTextBox.Text = initialExpression.ResultName;
				this.columnNameTextBox.TextChanged += this.ColumnNameTextBoxTextChanged;
				this.columnNameTextBox.Visible = initialExpression.AllowColumnName;
				this.columnNameLabel.Visible = initialExpression.AllowColumnName;
				this.expressionTextBox.Text = this.expression.Expression;
				// The sample box is bound to the expression's SampleValue, which
				// SampleValueChanged and FormattingButtonClick assign.
				this.sampleResultTextBox.DataBindings.Add("Text", initialExpression, "SampleValue");
				// Categories are filled here so that the UpdateFunctionsList call further down has
				// a selected category to list.
				this.UpdateFunctionsCategories();

				this.recentExpressionsComboBox.Items.Clear();
				foreach (var recentExpression in this.recentExpressions.RecentExpressions)
				{
					this.recentExpressionsComboBox.Items.Add(recentExpression);
				}
				if (this.recentExpressionsComboBox.Items.Count > 0)
				{
					this.recentExpressionsComboBox.SelectedIndex = 0;
				}

				this.columnNameLabel.Text = initialExpression.ResultNameLabel;

				if (!this.HasSampleValue)
				{
					this.label9.Visible = false;
					this.sampleResultTextBox.Visible = false;
					this.previewButton.Visible = false;
					this.typeLabel.Visible = false;
					this.typeTextBox.Visible = false;
					this.formattingButton.Visible = false;
				}
				else
				{
					// Edit mode
					if (this.expression.EditMode)
					{
						this.formatter = initialExpression.PreviousFormatter;
						if (initialExpression.PreviousDataType != null
							&& !initialExpression.PreviousDataType.Formatter.Equals(
							initialExpression.PreviousFormatter)
							&& !(initialExpression.PreviousFormatter is DatePartFormatter))
						{
							this.explicitlySetFormatter = true;
						}
					}
				}

				// Init search
				{
					// With empty search text and no focus, SetSearchText shows the placeholder and
					// clears searchContainsUserData, so the first list shows the whole category.
					this.searchExpression = string.Empty;
					this.SetSearchText(false);
					this.UpdateFunctionsList();
				}

				this.propertySelector.Init(serviceProvider);
				this.propertySelector.Options.AllowPropertyEditing = initialExpression.AllowPropertyEditing;
				this.propertySelector.Options.AllowPreProcessorVariables = initialExpression.AllowsPreProcessorSyntax;
				this.propertySelector.Options.ShowColumnProperties = initialExpression.ShowColumnProperties;
				this.propertySelector.Options.ShowTableProperties = initialExpression.ShowTableProperties;
				this.propertySelector.Options.ShowDocumentProperties = initialExpression.ShowDocumentProperties;

				var item = this.propertySelector.AddContextMenuItem(
					Resources.PropertySelectorInsertAsTextMenuItem,
					this.InsertPropertyAsTextClick);
				// Insert-as-text is enabled only when preprocessor variables are allowed;
				// insert-as-function is always enabled.
				item.Enabled = this.propertySelector.Options.AllowPreProcessorVariables;
				this.propertySelector.AddContextMenuItem(
					Resources.PropertySelectorInsertAsFunctionMenuItem,
					this.InsertPropertyAsFunctionClick);

				this.globalMethodRegistry = serviceProvider.GetService<GlobalMethodRegistry>();
				this.globalLicensedMethodRegistry = serviceProvider.GetService<LicensedMethodRegistry>();
				this.cxxSession = serviceProvider.GetService<CxxSession>();
				this.mainDataTable = initialExpression.SourceTable;

				this.ChangeDataTable(this.mainDataTable);

				// Subscribed after ChangeDataTable; each change of the expression refreshes the
				// preprocessed text box.
				this.expression.ExpressionChanged += this.ExpressionExpressionChanged;

				// After the data table is set to property selector
				this.propertySelector.RefreshPropertyList();

				var items = this.propertySelector.Properties;

				if (items.Count > 0)
				{
					this.propertySelector.SelectedProperty = items[0];
				}

				// Initialize the error indicator
				var indicators = this.expressionTextBox.Scintillaindicators;
				if (indicators != null)
				{
					var indicator = indicators[IndicatorIndex];
					indicator.Color = Color.Red;
					indicator.Style = ScintillaNET.IndicatorStyle.Squiggle;
				}
			}
		}

		/// <summary>
		/// Unwraps nested filtered tables recursively and lets a DataView2 find its own root. For
		/// example, a filter over a filter over table T returns T, and any other table is returned
		/// unchanged.
		/// </summary>
		internal static IDataTable GetRootTable(IDataTable table)
		{
			switch (table)
			{
				case FilteredDataTable filteredDataTable:
					return GetRootTable(filteredDataTable.RootTable);
				case DataView2 dataView:
					return dataView.GetRootTable();
				default:
					return table;
			}
		}

		/// <summary>
		/// Points both selectors and the expression at a table and gives the editor a type-check
		/// context. When the expression has no context, it builds one that describes the table's
		/// columns. It then re-runs the text-changed path so that any existing expression is
		/// evaluated against the new table.
		/// </summary>
		internal void ChangeDataTable(IDataTable table)
		{
			if (table is DataTable)
			{
				this.columnSelector.DataTable = table;
			}
			else
			{
				// Only data table supports expressions, thus there is no need to check this hierarchies here, setting ColumnIncludePredicate is enough
				this.columnSelector.ColumnIncludePredicate = column => this.expression.AvailableColumns.Contains(column.Properties.Name);
				this.columnSelector.DataTable = table;
			}

			// The property selector always works on the root table, so a filtered table's
			// properties come from the table it filters.
			this.propertySelector.DataTable = GetRootTable(table);

			this.columnSelector.ResetSearchPattern();
			// SourceTable is assigned before TypeCheckContext is read below, and the fake table is
			// built from this same table.
			this.expression.SourceTable = table;

			var typeCheckContext = this.expression.TypeCheckContext;
			// The fallback context mirrors every column of the source table in a fake table, with
			// each column marked Temporary and its properties converted for type checking.
			if (typeCheckContext == null)
			{
				var propertyRegistry = table.PropertyRegistry;
				typeCheckContext = new QualifiedTypeCheckContext(
					this.globalMethodRegistry,
					propertyRegistry,
					this.cxxSession);

				var expressionCapableTable = this.expression.SourceTable;
				var columnNamesBuilder = new ImmutableListBuilder<string>(Array.Empty<string>());
				var columnPropertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>(Array.Empty<ImmutableDataColumnProperties>());
				var columnOriginBuilder = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());

				for (var i = 0; i < expressionCapableTable.ColumnCount; i++)
				{
					var column = expressionCapableTable[i];
					columnNamesBuilder.Add(column.Properties.Name);
					columnPropertiesBuilder.Add(ImmutableDataColumnProperties.CreateForTypeCheck(column.Properties, propertyRegistry));
					columnOriginBuilder.Add(ColumnOrigin.Temporary);
				}

				typeCheckContext.AddFakeTable(
					expressionCapableTable.Name,
					columnNamesBuilder.Build(),
					columnPropertiesBuilder.Build(),
					columnOriginBuilder.Build(),
					expressionCapableTable.MethodRegistry.TypeCheckMethodRegistry);

				// For a filtered table, also add an empty fake table for its root table.
				if (expressionCapableTable is FilteredDataTable)
				{
					var rootTable = GetRootTable(expressionCapableTable);
					// Skipped when the root has the same name, since that table name is already
					// registered above.
					if (rootTable.Name != expressionCapableTable.Name)
					{
						typeCheckContext.AddFakeTable(
							rootTable.Name,
							ImmutableList<string>.Empty,
							ImmutableList<ImmutableDataColumnProperties>.Empty,
							ImmutableList<ColumnOrigin>.Empty,
							expressionCapableTable.MethodRegistry.TypeCheckMethodRegistry);
					}
				}
			}

			this.expressionTextBox.SetNcfeContext(
			this.expression.SourceTable,
			typeCheckContext,
			this.globalLicensedMethodRegistry,
				this.expression.AllowsPreProcessorSyntax,
				this.expression.FilterPredicate);

			// Calls the edit handler directly, which reports the expression as invalid and
			// restarts the sample timer so that the text is re-evaluated.
			if (!string.IsNullOrEmpty(this.expression.Expression))
			{
				this.TextBoxExpressionTextChanged(this, EventArgs.Empty);
			}

			// This also clears the search cache, so the function list is rebuilt for the
			// reselected first category.
			this.UpdateFunctionsCategories();
		}

		/// <summary>
		/// Applies a new evaluation result. It picks the formatter, formats the sample text,
		/// updates the error provider, squiggle, type box and buttons, and finally reports
		/// validity. The formatter is replaced when none is set, or when a defined result type
		/// rejects the current one. For example, a number formatter on a result whose type does not
		/// validate it gives way to the sample's own formatter, while an Undefined type keeps it.
		/// </summary>
		internal void SampleValueChanged(ExpressionSample newSampleValue, bool isPreprocessorEntitiesUsed)
		{
			Robustness.ValidateArgumentNotNull("newSampleValue", newSampleValue);

			// Should formatter be updated with the new ResultType?
			if (this.formatter == null || (newSampleValue.ResultType != DataType.Undefined && !newSampleValue.ResultType.ValidateFormatter(this.formatter)))
			{
				this.formatter = newSampleValue.Formatter;
			}

			if (this.expression != null)
			{
				// A valid result on an external DataTable shows a fixed resource text instead of a
				// computed value.
				var table = this.expression.SourceTable as DataTable;
				if (table != null && table.IsExternal && string.IsNullOrEmpty(newSampleValue.InvalidCause))
				{
					this.expression.SampleValue = Resources.ColumnSampleExternalData;
				}
				else if (this.formatter == null || newSampleValue.ResultType == DataType.Undefined)
				{
					this.expression.SampleValue = newSampleValue.Value as string ?? string.Empty;
				}
				else
				{
					this.expression.SampleValue = newSampleValue.Value != null
								? this.formatter.Format(newSampleValue.Value)
								: this.formatter.FormatInvalid(null);
				}
			}

			this.sampleValue = newSampleValue;

			// Update the status
			this.expressionTextBox.ClearIndicators(IndicatorIndex);

			if (string.IsNullOrEmpty(newSampleValue.InvalidCause))
			{
				this.SetErrorMessage(this.expressionTextBox, string.Empty);
				this.typeTextBox.Text = newSampleValue.ResultType.ToString();
				// Formatting is offered only for simple result types, and preview only while the
				// expression is valid.
				this.formattingButton.Enabled = newSampleValue.ResultType.IsSimple;
				this.previewButton.Enabled = true;
			}
			else
			{
				this.SetErrorMessage(this.expressionTextBox, newSampleValue.InvalidCause);
				// Mark the start of the failing char
				if (!isPreprocessorEntitiesUsed)
				{
					this.AddIndicator(newSampleValue.Exception as IExpressionLayoutInformation);
				}

				this.typeTextBox.Text = null;
				this.formattingButton.Enabled = false;
				this.previewButton.Enabled = false;
			}

			this.OnExpressionChanged();
		}

		/// <summary>
		/// An empty message clears the error, and OnExpressionChanged treats a cleared error as
		/// valid.
		/// </summary>
		private void SetErrorMessage(Control control, string errorMessage)
		{
			// '&' is valid char for an expression, but does not format in tooltip, so we need to replace it with '&&' to make work.
			this.generalErrorProvider.SetError(control, errorMessage.Replace("&", "&&"));
		}

		/// <summary>
		/// Falls back to a generic resource message when the exception yields no user message.
		/// </summary>
		private static string GetExceptionUserMessage(Exception ex)
		{
			var msg = ExceptionHelper.GetUserMessage(ex);
			if (string.IsNullOrEmpty(msg))
			{
				msg = Resources.ExpressionDialogGeneralErrorMessage;
			}

			return msg;
		}

		private void ButtonInsertColumnClick(object sender, EventArgs e)
		{
			this.InsertColumn();
		}

		private void ButtonInsertFunctionClick(object sender, EventArgs e)
		{
			this.InsertFunction();
		}

		/// <summary>
		/// Validates the name that will be used and sets or clears the name box error. In edit mode
		/// that is RenamedResultName, and a rename that differs only in case returns 0 without any
		/// check. For example, renaming Sales to SALES under the current UI culture is accepted.
		/// </summary>
		private int CheckColumnName()
		{
			var name = this.expression.ResultName;
			if (this.expression.RenamedResultName != null)
			{
				name = this.expression.RenamedResultName;
				if (name.ToUpper(Localization.CurrentUICulture) == this.expression.ResultName.ToUpper(Localization.CurrentUICulture))
				{
					// Renaming to the same name is valid
					return 0;
				}
			}

			var valid = this.expression.IsValidResultName(name);

			if (valid)
			{
				this.SetErrorMessage(this.columnNameTextBox, string.Empty);
				if (name.Trim().Length == 0)
				{
					if (name == this.expression.RenamedResultName)
					{
						this.SetErrorMessage(this.columnNameTextBox, Resources.ColumnNameCannotBeEmptyForExistingColumn);
					}
					else
					{
						this.SetErrorMessage(this.columnNameTextBox, Resources.ColumnNameCannotBeEmpty);
					}
				}
			}
			else
			{
				// Invalid names are classified in order: blank after trimming gives 1, longer than
				// NameString.MaxLength after trimming gives 2, and anything else is reported as an
				// existing name with 3.
				if (name.Trim().Length == 0)
				{
					if (name == this.expression.RenamedResultName)
					{
						this.SetErrorMessage(this.columnNameTextBox, Resources.ColumnNameCannotBeEmptyForExistingColumn);
					}
					else
					{
						this.SetErrorMessage(this.columnNameTextBox, Resources.ColumnNameCannotBeEmpty);
					}

					return 1;
				}

				if (name.Trim().Length > NameString.MaxLength)
				{
					this.SetErrorMessage(this.columnNameTextBox, Localization.Format(Resources.ColumnNameTooLong, NameString.MaxLength));
					return 2;
				}

				this.SetErrorMessage(this.columnNameTextBox, Resources.ColumnNameAlreadyExists);
				return 3;
			}

			return 0;
		}

		/// <summary>
		/// Enter commits through Create; any key clears updateDisplayName.
		/// </summary>
		private void ColumnNameTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				if (this.Create())
				{
					this.ExpressionCreated?.Invoke(this, new EventArgs());
				}
			}

			this.updateDisplayName = false;
		}

		/// <summary>
		/// Copies the trimmed box text into the expression and raises validity. Edit mode treats
		/// the text as a rename and checks it only when it differs from the current name. The null
		/// check covers text changes before Init, such as through ResultColumnName.
		/// </summary>
		private void ColumnNameTextBoxTextChanged(object sender, EventArgs e)
		{
			if (this.expression == null)
			{
				return;
			}

			if (this.expression.EditMode)
			{
				this.expression.RenamedResultName = this.columnNameTextBox.Text.Trim();

				if (this.expression.ResultName != this.expression.RenamedResultName)
				{
					this.CheckColumnName();
				}
			}
			else
			{
				this.expression.ResultName = this.columnNameTextBox.Text.Trim();
				this.CheckColumnName();
			}

			this.OnExpressionChanged();
		}

		/// <summary>
		/// The first selected column becomes the property selector's column context and is echoed
		/// in the read-only box above it.
		/// </summary>
		private void ColumnSelectorColumnSelectionChanged(object sender, EventArgs e)
		{
			var selectionList = this.columnSelector.GetColumnSelection();
			if (selectionList.Count > 0)
			{
				this.propertySelector.ColumnName = selectionList[0];
				this.propertyColumnName.Text = this.propertySelector.ColumnName;
			}
		}

		private void ColumnSelectorColumnSelectionDoubleClick(object sender, EventArgs e)
		{
			this.InsertColumn();
		}

		private void ComboBoxCategorySelectedIndexChanged(object sender, EventArgs e)
		{
			this.UpdateFunctionsList();
		}

		private void ExpressionExpressionChanged(object sender, EventArgs e)
		{
			this.ShowPreProcessedExpression();
		}

		private void ExpressionTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+Enter commits; the key is marked handled so that the editor does not also
			// process it.
			if (e.Control && e.KeyCode == Keys.Return)
			{
				e.Handled = true;
				if (this.Create())
				{
					this.ExpressionCreated?.Invoke(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// Opens the formatting dialog for the expression's result type. When an edited column
		/// keeps its previous type, the previous formatter is reused. Otherwise the current text is
		/// parsed, normalised to the column selector's table and type-checked in a new context to
		/// find the type.
		/// </summary>
		private void FormattingButtonClick(object sender, EventArgs e)
		{
			if (this.sampleValue == null)
			{
				return;
			}

			FormattingDialog frm;
			if (this.expression.EditMode && this.sampleValue.ResultType == this.expression.PreviousDataType)
			{
				frm = new FormattingDialog(this.columnSelector.DataTable, this.expression.PreviousDataType, this.expression.PreviousFormatter);
			}
			else
			{
				var parsed = ColumnExpressionParsed.Create(this.expression.Expression);
				var table = this.columnSelector.DataTable;
				parsed = parsed.FixCaseSensitivity(table);
				// Names are case-corrected and qualified with the table name so that they resolve
				// against the table registered under that name below.
				parsed = parsed.QualifyNames(table.Name);

				var propertyRegistry = table.PropertyRegistry;
				var typeCheckContext = new QualifiedTypeCheckContext(
					this.globalMethodRegistry,
					propertyRegistry,
					this.cxxSession);

				// A real DataTable is added directly; any other table is mirrored as a fake table,
				// and a hierarchy column in it throws.
				var dataTable = table as DataTable;
				if (dataTable != null)
				{
					typeCheckContext.Add(dataTable);
				}
				else
				{
					var columnNamesBuilder = new ImmutableListBuilder<string>(Array.Empty<string>());
					var columnPropertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>(Array.Empty<ImmutableDataColumnProperties>());
					var columnOriginBuilder = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());

					var columnCount = table.ColumnCount;
					for (var i = 0; i < columnCount; i++)
					{
						var column = table[i];

						// Hierarchy columns are not expected here
						if (column.Properties.ColumnType == DataColumnType.Hierarchy)
						{
							throw new InvalidOperationException("Found unexpected hierarchy");
						}

						columnNamesBuilder.Add(column.Properties.Name);
						columnPropertiesBuilder.Add(ImmutableDataColumnProperties.CreateForTypeCheck(column.Properties, propertyRegistry));
						columnOriginBuilder.Add(ColumnOrigin.Temporary);
					}

					typeCheckContext.AddFakeTable(
						table.Name,
						columnNamesBuilder.Build(),
						columnPropertiesBuilder.Build(),
						columnOriginBuilder.Build(),
						this.globalMethodRegistry);
				}

				var typeCheckedExpression = parsed.CreateTypecheckedExpression(typeCheckContext, table.Name);
				var dataType = typeCheckedExpression.ReturnType.DataType;

				// Starts from the current formatter, or from the type's default when none is set
				// yet.
				frm = new FormattingDialog(this.columnSelector.DataTable, dataType, this.Formatter ?? dataType.Formatter);
			}
			frm.DatePartFormattingEnabled = this.expression.DatePartFormattingEnabled;

			// On OK the choice becomes explicit. For external DataTables the sample text is left
			// unchanged; otherwise it is reformatted from the stored sample.
			if (frm.ShowDialog(this) == DialogResult.OK)
			{
				this.formatter = frm.Formatter;
				this.explicitlySetFormatter = true;

				var table = this.expression.SourceTable as DataTable;
				if (table != null && table.IsExternal)
				{
					return;
				}

				// Uses the new formatter only when the sample itself carried one; otherwise only a
				// string value is shown, and any other value becomes empty.
				if (this.formatter != null && this.sampleValue.Formatter != null)
				{
					this.expression.SampleValue = this.sampleValue.Value != null
						? this.formatter.Format(this.sampleValue.Value)
						: this.formatter.FormatInvalid(null);
				}
				else
				{
					this.expression.SampleValue = this.sampleValue.Value as string ?? string.Empty;
				}
			}
		}

		private void FunctionSearchTextBoxEnter(object sender, EventArgs e)
		{
			this.SetSearchText(true);
		}

		/// <summary>
		/// Escape applies typed search text at once and redraws the box, placeholder included,
		/// according to focus.
		/// </summary>
		private void FunctionSearchTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				if (this.functionSearchTextBox.ContainsFocus)
				{
					this.searchExpression = this.functionSearchTextBox.Text.Trim();
					this.searchContainsUserData = !string.IsNullOrEmpty(this.searchExpression);
				}

				this.UpdateFunctionsList();
				this.SetSearchText(this.functionSearchTextBox.ContainsFocus);
			}
		}

		private void FunctionSearchTextBoxLeave(object sender, EventArgs e)
		{
			this.searchExpression = this.functionSearchTextBox.Text.Trim();
			this.searchContainsUserData = !string.IsNullOrEmpty(this.searchExpression);
			this.SetSearchText(false);
		}

		/// <summary>
		/// Restarting the timer on every keystroke debounces the search; its interval is not set in
		/// InitializeComponent, so the Windows Forms default of 100 ms applies.
		/// </summary>
		private void FunctionSearchTextBoxTextChanged(object sender, EventArgs e)
		{
			this.searchTimer.Stop();
			this.searchTimer.Start();
			this.searchTimer.Enabled = true;
		}

		private void FunctionsListBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				this.InsertFunction();
			}
		}

		private string GetExpression()
		{
			return this.expressionTextBox.Text.Trim();
		}

		/// <summary>
		/// Returns empty while the placeholder is showing, so the prompt text is never used as a
		/// filter.
		/// </summary>
		private string GetSearchText()
		{
			if (this.searchContainsUserData)
			{
				return this.searchExpression;
			}

			return string.Empty;
		}

		/// <summary>
		/// Joins the selected columns with commas, each escaped. When qualified names are used and
		/// the source table is no longer the Init table, each column is prefixed with the escaped
		/// table name and a dot.
		/// </summary>
		private string GetSelectedColumnsString()
		{
			var first = true;
			var sb = new StringBuilder();
			var tablePrefix = string.Empty;
			if (this.expression.UseQualifiedColumnNames && this.mainDataTable != this.expression.SourceTable)
			{
				tablePrefix = ExpressionUtilities.EscapeIdentifier(this.expression.SourceTable.Name) + ".";
			}

			foreach (var column in this.columnSelector.GetColumnSelection())
			{
				if (first)
				{
					first = false;
				}
				else
				{
					sb.Append(',');
				}

				sb.Append(tablePrefix);
				sb.Append(ExpressionUtilities.EscapeIdentifier(column));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Builds a comma-joined list of property expressions, each referring to the column
		/// currently set in the property selector.
		/// </summary>
		private string GetSelectedPropertiesString()
		{
			var first = true;
			var sb = new StringBuilder();
			var propertyRegistry = this.propertySelector.PropertyRegistry;

			foreach (PropertySelector.PropertyDisplayItem value in this.propertySelector.SelectedProperties)
			{
				var prop = propertyRegistry.GetProperty(value.DataPropertyClass, value.Name);
				if (first)
				{
					first = false;
				}
				else
				{
					sb.Append(',');
				}

				var propExpression = ExpressionUtilities.CreatePropertyExpression(
					value.DataPropertyClass,
					prop.Name,
					this.propertySelector.ColumnName);

				sb.Append(propExpression);
			}

			return sb.ToString();
		}

		private void InsertColumn()
		{
			this.InsertText(this.GetSelectedColumnsString());
		}

		/// <summary>
		/// Replaces the whole editor text with the chosen recent expression and places the caret at
		/// its end.
		/// </summary>
		private void InsertExpressionButtonClick(object sender, EventArgs e)
		{
			if (this.recentExpressionsComboBox.SelectedItem != null)
			{
				string selectExpression = (string)this.recentExpressionsComboBox.SelectedItem;
				this.expressionTextBox.Text = selectExpression;
				this.expressionTextBox.Focus();
				this.expressionTextBox.SelectionStart = this.expressionTextBox.Text.Length;
				this.expressionTextBox.DeselectAll();
			}
		}

		/// <summary>
		/// Inserts the selected function of the selected category. An IInsertExpression supplies
		/// its own text and caret offset; otherwise Name() is inserted with offset -1. For example,
		/// Sum() pasted at position 10 puts the caret at 10 + 5 - 1 = 14, between the parentheses.
		/// </summary>
		private void InsertFunction()
		{
			if (this.functionsListBox.SelectedItem != null)
			{
				var category = (string)this.categoryComboBox.SelectedItem;
				var method = (string)this.functionsListBox.SelectedItem;

				var mRef = this.expression.GetMethod(category, method);
				string text;
				int insertionPoint;

				if (mRef is IInsertExpression res)
				{
					text = res.ExpressionString;
					insertionPoint = res.InsertionPoint;
				}
				else
				{
					text = $"{mRef.Name}()";
					insertionPoint = -1;
				}

				this.InsertText(text, insertionPoint);
			}
		}

		private void InsertPropertiesButtonClick(object sender, EventArgs e)
		{
			if (this.propertySelector.Options.AllowPreProcessorVariables)
			{
				this.InsertPropertyAsText();
			}
			else
			{
				this.InsertPropertyAsFunction();
			}
		}

		private void InsertPropertyAsFunction()
		{
			this.InsertText(this.GetSelectedPropertiesString());
		}

		private void InsertPropertyAsFunctionClick(object sender, EventArgs e)
		{
			this.InsertText(this.GetSelectedPropertiesString());
		}

		/// <summary>
		/// String properties with a delegate set use the delegate, given the column's or table's
		/// property container where one applies; every other property goes through
		/// Preprocessor.CreateExpression. The results are joined with a comma and a space, and
		/// nothing is inserted when none are selected.
		/// </summary>
		private void InsertPropertyAsText()
		{
			var props = new List<string>();
			foreach (PropertySelector.PropertyDisplayItem item in this.propertySelector.SelectedProperties)
			{
				string textProp;
				if (item.DataProperty.DataType == DataType.String && this.preProcessorExpressionDelegate != null)
				{
					IDataPropertyContainer propertyContainer = null;
					if (item.DataPropertyClass == DataPropertyClass.Column)
					{
						if (this.propertySelector.DataTable.TryGetColumn(this.propertySelector.ColumnName, out var column))
						{
							propertyContainer = column.Properties;
						}
					}
					else if (item.DataPropertyClass == DataPropertyClass.Table)
					{
						propertyContainer = this.propertySelector.DataTablePropertyContainer;
					}

					textProp = this.preProcessorExpressionDelegate(
						item.DataProperty,
						propertyContainer,
						item.DataPropertyClass,
						this.propertySelector.ColumnName);
				}
				else
				{
					textProp = Preprocessor.CreateExpression(
						item.DataProperty,
						item.DataPropertyClass,
						this.propertySelector.DataTable.Name,
						this.propertySelector.ColumnName,
						this.expression.ListValuedPropertyFormatting);
				}

				props.Add(textProp);
			}

			if (props.Count > 0)
			{
				this.InsertText(string.Join(", ", props.ToArray()));
			}
		}

		private void InsertPropertyAsTextClick(object sender, EventArgs e)
		{
			this.InsertPropertyAsText();
		}

		/// <summary>
		/// Pastes over the current selection and places the caret at start + length + offset; the
		/// default offset of 0 leaves it just after the pasted text.
		/// </summary>
		private void InsertText(string text, int insertionPoint = 0)
		{
			var index = this.expressionTextBox.SelectionStart;
			this.expressionTextBox.Paste(text);
			this.expressionTextBox.CurrentPos = index + text.Length + insertionPoint;
			this.expressionTextBox.Focus();
		}

		private void ListBoxFunctionsMouseDoubleClick(object sender, MouseEventArgs e)
		{
			this.InsertFunction();
		}

		/// <summary>
		/// Shows the description of the selected function, or clears it when the category or
		/// function is missing.
		/// </summary>
		private void ListBoxFunctionsSelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.categoryComboBox.SelectedItem != null && this.functionsListBox.SelectedItem != null)
			{
				this.descriptionTextBox.Text = this.expression.GetDescription((string)this.categoryComboBox.SelectedItem, (string)this.functionsListBox.SelectedItem);
			}
			else
			{
				this.descriptionTextBox.Text = string.Empty;
			}
		}

		private void OnExpressionChanged()
		{
			var errorMessage = this.generalErrorProvider.GetError(this.expressionTextBox).Replace("&&", "&"); // Undo the escaping of '&' done in SetErrorMessage.
			this.OnExpressionValidityChanged(string.IsNullOrEmpty(errorMessage));
		}

		private void OnExpressionValidityChanged(bool isValid)
		{
			this.ExpressionIsValid?.Invoke(this, new ExpressionValidEventArgs(isValid));
		}

		private void ParentFormActivated(object sender, EventArgs e)
		{
			if (this.activatedFirstTime)
			{
				this.expressionTextBox.Focus();
				this.expressionTextBox.SelectionStart = this.expressionTextBox.Text.Length;
				this.expressionTextBox.DeselectAll();
				this.activatedFirstTime = false;
			}
		}

		private void PropertySelectorPropertyDoubleClick(object sender, EventArgs e)
		{
			if (this.propertySelector.Options.AllowPreProcessorVariables)
			{
				this.InsertPropertyAsText();
			}
			else
			{
				this.InsertPropertyAsFunction();
			}
		}

		/// <summary>
		/// Changes only the displayed text, replacing newlines with two spaces and cutting it to
		/// 1000 characters; the stored item keeps the full text, which InsertExpressionButtonClick
		/// uses.
		/// </summary>
		private void RecentExpressionsComboBoxFormat(object sender, ListControlConvertEventArgs e)
		{
			var text = ((string)e.Value).Replace(Environment.NewLine, "  ");

			if (text.Length > 1000)
			{
				text = text.Substring(0, 1000);
			}

			e.Value = text;
		}

		/// <summary>
		/// Fires 200 ms after the last edit and assigns the trimmed text to the expression, whose
		/// change event refreshes the preprocessed view.
		/// </summary>
		private void SampleTimerTick(object sender, EventArgs e)
		{
			this.sampleTimer.Stop();
			this.sampleTimer.Enabled = false;
			this.expression.Expression = this.GetExpression();
		}

		private void SearchTimerTick(object sender, EventArgs e)
		{
			this.searchTimer.Stop();
			this.searchTimer.Enabled = false;

			// The typed text is taken only while the box has focus; otherwise the stored search
			// expression stands.
			if (this.functionSearchTextBox.ContainsFocus)
			{
				this.searchExpression = this.functionSearchTextBox.Text.Trim();
				this.searchContainsUserData = !string.IsNullOrEmpty(this.searchExpression);
			}

			this.UpdateFunctionsList();
		}

		/// <summary>
		/// With no search text and no focus, the box shows the grey placeholder; otherwise it shows
		/// the stored search text in black and marks it as user data.
		/// </summary>
		private void SetSearchText(bool hasFocus)
		{
			if (this.searchExpression.Length == 0 && !hasFocus)
			{
				this.searchContainsUserData = false;
				this.functionSearchTextBox.Text = Resources.TypeToSearch;
				this.functionSearchTextBox.ForeColor = GlobalColors.Frame.ToColor();
			}
			else
			{
				this.searchContainsUserData = true;
				this.functionSearchTextBox.Text = this.searchExpression;
				this.functionSearchTextBox.ForeColor = Color.Black;
			}
		}

		private void ShowErrorMessageBox(string text)
		{
			// Uses the control's own text as the caption, or the parent form's text when that is
			// empty.
			var caption = this.Text;

			if (string.IsNullOrEmpty(caption) && this.ParentForm != null)
			{
				caption = this.ParentForm.Text;
			}

			MessageBox.Show(
				text,
				caption,
				MessageBoxButtons.OK,
				MessageBoxIcon.None,
				MessageBoxDefaultButton.Button1,
				MessageBoxUtilities.GetMessageBoxOptions(this));
		}

		/// <summary>
		/// Shows the preprocessed form of the expression only when preprocessor entities occur in
		/// it; otherwise it shows a not-applicable text and disables the box.
		/// </summary>
		private void ShowPreProcessedExpression()
		{
			using (var preprocessor = new Preprocessor(this.expression.Expression, this.expression.CreatePreprocessorContext()))
			{
				this.processedExpressionTextBox.Text = preprocessor.Preprocess();

				if (preprocessor.IsPreprocessorEntitiesUsed())
				{
					this.processedExpressionTextBox.Enabled = true;
				}
				else
				{
					this.processedExpressionTextBox.Text = Resources.ResultingExpressionNotApplicable;
					this.processedExpressionTextBox.Enabled = false;
				}
			}
		}

		private void TextBoxExpressionTextChanged(object sender, EventArgs e)
		{
			// The expression counts as invalid until the timer-driven evaluation reports back
			// through SampleValueChanged.
			this.OnExpressionValidityChanged(false);
			this.sampleTimer.Stop();
			this.sampleTimer.Start();
			this.sampleTimer.Enabled = true;
		}

		private void UpdateErrorProviderAndShowErrorMessageBox(Exception ex, bool isPreprocessorEntitiesUsed)
		{
			var msg = GetExceptionUserMessage(ex);

			this.SetErrorMessage(this.expressionTextBox, msg);
			this.expressionTextBox.ClearIndicators(IndicatorIndex);
			// Mark the start of the failing char
			if (!isPreprocessorEntitiesUsed)
			{
				this.AddIndicator(ex as IExpressionLayoutInformation);
			}
			this.ShowErrorMessageBox(msg);
		}

		private void AddIndicator(IExpressionLayoutInformation layout)
		{
			if (layout != null &&
				layout.Line > 0 &&
				layout.Column > 0 &&
				layout.Text != null)
			{
				// Make sure the correct text is in the textbox
				var text = this.GetExpression();
				if (!string.Equals(this.expressionTextBox.Text, text, StringComparison.Ordinal))
				{
					this.expressionTextBox.Text = text;
				}

				this.expressionTextBox.AddIndicator(layout.Line - 1, layout.Column - 1, layout.Text.Length, IndicatorIndex);
			}
		}

		private void UpdateFunctionsCategories()
		{
			// Clearing the cache forces the next UpdateFunctionsList to rebuild the list.
			this.previousSearchExpression = null;
			this.previousSearchSection = null;

			this.categoryComboBox.Items.Clear();

			foreach (var category in this.expression.Sections)
			{
				this.categoryComboBox.Items.Add(category);
			}

			if (this.expression.Sections.Count > 0)
			{
				this.categoryComboBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Rebuilds the function list only when the category or search text has changed, then
		/// selects the first entry if nothing is selected. It clears the description when the list
		/// is empty.
		/// </summary>
		private void UpdateFunctionsList()
		{
			if (this.categoryComboBox.SelectedItem != null)
			{
				var category = (string)this.categoryComboBox.SelectedItem;
				var search = this.GetSearchText();

				if (this.previousSearchExpression == null || this.previousSearchSection == null || this.previousSearchSection != category || this.previousSearchExpression != search)
				{
					this.functionsListBox.Items.Clear();

					var s = search;
					// The keywords not, and and or are wrapped in double quotes before the search.
					// For example, the search text " and " becomes "and" in quotes.
					if (s.Trim().Equals("not", StringComparison.OrdinalIgnoreCase) || s.Trim().Equals("and", StringComparison.OrdinalIgnoreCase) || s.Trim().Equals("or", StringComparison.OrdinalIgnoreCase))
					{
						s = '"' + s.Trim() + '"';
					}

					foreach (var method in this.expression.GetMethods(category, s))
					{
						this.functionsListBox.Items.Add(method);
					}

					this.previousSearchSection = category;
					this.previousSearchExpression = search;
				}
			}

			if (this.functionsListBox.Items.Count > 0)
			{
				if (this.functionsListBox.SelectedIndex == -1)
				{
					this.functionsListBox.SelectedIndex = 0;
				}
			}
			else
			{
				this.descriptionTextBox.Text = string.Empty;
			}
		}

		/// <summary>
		/// Builds the text of a view query for the first 100 non-aggregated rows. The query selects
		/// the expression under a result name, each referenced column under its own name and, for
		/// in-memory DataTables, each level of referenced hierarchies. It then parses and
		/// type-checks the query and opens a preview dialog. Any parse or type-check failure
		/// returns without a message.
		/// </summary>
		private void previewButton_Click(object sender, EventArgs e)
		{
			var table = this.columnSelector.DataTable;
			var dataTable = table as DataTable;

			var exprString = this.expression.Expression;

			ColumnExpressionParsed parsed;
			if (dataTable != null)
			{
				// In edit mode the text is parsed against the existing column being edited rather
				// than the whole table.
				if (this.expression.EditMode)
				{
					parsed = ColumnExpressionParsed.Create(exprString, dataTable.Columns[this.expression.ResultName]);
				}
				else
				{
					parsed = ColumnExpressionParsed.Create(exprString, dataTable);
				}
			}
			else
			{
				parsed = ColumnExpressionParsed.Create(exprString);
			}

			if (!parsed.IsValid)
			{
				return;
			}

			parsed = parsed.WithoutAlias(false).FixCaseSensitivity(table).QualifyNames(table.Name);
			var sb = new StringBuilder();
			sb.Append("CREATE VIEW temp AS SELECT NOTAGGREGATED TOP(100) ");
			sb.Append(parsed.PrettyPrint(null));
			sb.Append(" AS ");

			// The result name is compared case-insensitively with the referenced columns so that
			// it cannot duplicate one of their aliases.
			var columnNamesQualified = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var columnNameQualified in parsed.ColumnNamesQualified)
			{
				columnNamesQualified.Add(columnNameQualified.Name);
			}

			// Uses the typed name when it is valid and not a referenced column; otherwise it tries
			// the suggested name, then the trimmed expression text, then a resource placeholder.
			if (NameString.IsValidName(this.columnNameTextBox.Text) && !columnNamesQualified.Contains(this.columnNameTextBox.Text))
			{
				Utilities.AppendIdentifier(sb, this.columnNameTextBox.Text);
			}
			else
			{
				var suggestedName = this.expression.GetSuggestedNewColumnName();
				if (string.IsNullOrWhiteSpace(suggestedName))
				{
					suggestedName = exprString.Trim();
				}

				if (string.IsNullOrEmpty(suggestedName))
				{
					suggestedName = Resources.ExpressionControl_Preview_TempColumnName;
				}
				else if (!NameString.IsValidName(suggestedName))
				{
					suggestedName = suggestedName.Substring(0, NameString.MaxLength);
				}

				Utilities.AppendIdentifier(sb, suggestedName);
			}

			// Each referenced column is added as its qualified name aliased to its plain name, so
			// that the preview shows the inputs next to the result.
			foreach (var columnName in parsed.ColumnNamesQualified)
			{
				sb.Append(", ");
				Utilities.AppendIdentifier(sb, columnName);
				sb.Append(" AS ");
				Utilities.AppendIdentifier(sb, columnName.Name);
			}

			// Each level of a referenced hierarchy becomes its own output column named as the
			// column followed by the level alias in parentheses, made unique by the name
			// generator.
			if (dataTable != null && !dataTable.IsExternal)
			{
				var nameGenerator = new UniqueNameGenerator();
				foreach (var hierarchyName in parsed.DataTableHierarchyNames)
				{
					if (dataTable.Columns.TryGetValue(hierarchyName.Name, out var column)
						&& column.IsHierarchyColumn)
					{
						var hierarchyColumn = column.As<HierarchyColumn>();
						var expressionString = hierarchyColumn.HierarchyDefinition.GetHierarchyExpression(column.Name);
						var hierarchyParsed = HierarchyExpressionParsed.Create(expressionString);
						if (hierarchyParsed.IsValid)
						{
							foreach (var levelParsed in hierarchyParsed.LevelExpressions)
							{
								sb.Append(", ");
								sb.Append(levelParsed.WithoutAlias(false).QualifyNames(dataTable.Name).PrettyPrint(null));
								sb.Append(" AS ");

								var alias = column.Name + " (" + levelParsed.Alias + ")";
								Utilities.AppendIdentifier(sb, nameGenerator.CreateUniqueName(alias));
							}
						}
					}
				}
			}

			sb.Append(" FROM ");
			Utilities.AppendIdentifier(sb, table.Name);

			CreateViewExpressionParsed parsedQuery;
			try
			{
				parsedQuery = CreateViewExpressionParsed.Create(sb.ToString());
			}
			catch (ExpressionException)
			{
				return;
			}

			PreviewCalculator calculator;
			if (dataTable != null)
			{
				CreateViewExpressionTypeChecked typeCheckedQuery;
				var context = this.expression.TypeCheckContext;
				try
				{
					typeCheckedQuery = parsedQuery.CreateTypecheckedExpression(context, table.Name);
				}
				catch (ExpressionException)
				{
					return;
				}

				// External tables run the query through the data manager; an adapter view-handle
				// error is unwrapped to its adapter error, and any other error becomes an unknown
				// external error.
				if (dataTable.IsExternal)
				{
					calculator = PreviewCalculator<DataManager>.Create(
					dataTable.Context.GetAncestor<DataManager>(),
						(disposable, maxRowsRequested, dataManager, cancellationToken) =>
						{
							var previewResult =
								ExternalQueryExecutionUtilities.ExecuteQuery(
									dataManager,
									typeCheckedQuery,
									new Dictionary<string, string>(),
									cancellationToken);

							if (previewResult.Error != null)
							{
								if (previewResult.Error is DataAdapterViewHandleError adapterViewHandleError)
								{
									return Either<CxxViewResult, DataAdapterError>.CreateRight(adapterViewHandleError.AdapterError);
								}

								return Either<CxxViewResult, DataAdapterError>.CreateRight(new DataAdapterUnknownExternalError(previewResult.Error.GetDetailedError()));
							}

							var cxxResult = this.ApplyExplicitFormatter(previewResult.ViewResult);
							// The query result is added to the disposable container so that it is
							// released together with the preview.
							disposable.Add(previewResult);

							var result = new CxxViewResult(
								cxxResult,
								new ResultProperties(),
								this.cxxSession,
								this.globalMethodRegistry);
							return Either<CxxViewResult, DataAdapterError>.CreateLeft(
								result);
						});
				}
				else
				{
					// In-memory tables compute the view directly from metadata built from the data
					// manager, using the session and registry of the expression's context.
					var methodRegistry = context.GlobalMethodRegistry;
					var session = context.Session;

					calculator = PreviewCalculator<DataManager>.Create(
					dataTable.Context.GetAncestor<DataManager>(),
						(disposable, maxRowsRequested, dataManager, cancellationToken) =>
						{
							var cxxResult = CxxCreateViewResult.Create(
								typeCheckedQuery,
								MetadataBuilder.Create(dataManager).Build(),
								session,
								false,
								cancellationToken);
							var result = new CxxViewResult(
								this.ApplyExplicitFormatter(cxxResult),
								new ResultProperties(),
								session,
								methodRegistry);
							disposable.Add(result);
							return Either<CxxViewResult, DataAdapterError>.CreateLeft(
								result);
						});
				}
			}
			else
			{
				// Other tables get a preview table limited to 100 rows. It is disposed when type
				// checking fails, or in the finally block once the calculation has run.
				var previewTable = table.CreatePreviewTable(100);
				var context = previewTable.Context.TypeCheckContext;
				CreateViewExpressionTypeChecked typeCheckedQuery;
				try
				{
					typeCheckedQuery = parsedQuery.CreateTypecheckedExpression(context, table.Name);
				}
				catch (ExpressionException)
				{
					previewTable.Dispose();
					return;
				}

				calculator = PreviewCalculator.Create(
					table.PropertyRegistry,
					(disposable, maxRowsRequested, propertyRegistry, cancellationToken) =>
					{
						try
						{
							var cxxResult = CxxCreateViewResult.Create(
								typeCheckedQuery,
								previewTable.Context.Metadata.Build(),
								context.Session,
								false,
								cancellationToken);
							var pInMemory = new CxxViewResult(
								this.ApplyExplicitFormatter(cxxResult),
								new ResultProperties(),
								context.Session,
								context.GlobalMethodRegistry);
							disposable.Add(pInMemory);
							return Either<CxxViewResult, DataAdapterError>.CreateLeft(
								pInMemory);
						}
						finally
						{
							previewTable.Dispose();
						}
					});
			}

			using (var dlg = new PreviewDialog(calculator, AnalysisServices.CurrentServiceProvider, Resources.ExpressionPreviewDialog_Title))
			{
				dlg.ShowDialog();
			}
		}

		/// <summary>
		/// Applies the explicitly set formatter to the given CxxCreateViewResult if there is one.
		/// </summary>
		/// <param name="createViewResult"></param>
		/// <returns>the CxxCreateViewResult with the updated formatter for its ResultColumn MetadataProperty</returns>
		private CxxCreateViewResult ApplyExplicitFormatter(CxxCreateViewResult createViewResult)
		{
			// Index 0 is the expression's result column, because the preview query lists it first;
			// the other columns keep their formatters.
			if (this.explicitlySetFormatter && createViewResult.Properties.Count > 0)
			{
				var updatedProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>(createViewResult.Properties);
				var metadataPropertyContainer = new WrappedPropertyContainer(createViewResult.Properties[0]);
				metadataPropertyContainer.SetProperty("Formatter", this.formatter);
				updatedProperties[0] = new ImmutableDataColumnProperties(metadataPropertyContainer);

				return createViewResult.WithNewProperties(updatedProperties.Build());
			}

			return createViewResult;
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Builds the layout, sets the sample timer interval to 200 ms and wires each control event
		/// to its handler; resources apply localized positions and texts.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ExpressionControl));
			this.mainPanel = new Panel();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.panel1 = new Panel();
			this.expressionTextBox = new ScintillaTextBox();
			this.label7 = new Label();
			this.insertPropertiesButton = new Button();
			this.functionsGroupBox = new GroupBox();
			this.tableLayoutPanel2 = new TableLayoutPanel();
			this.functionsListBox = new ToolTipListBox();
			this.descriptionTextBox = new MultilineTextbox();
			this.functionSearchTextBox = new TextBox();
			this.label5 = new Label();
			this.categoryComboBox = new ComboBox();
			this.label1 = new Label();
			this.insertColumnButton = new Button();
			this.insertFunctionButton = new Button();
			this.panel2 = new Panel();
			this.previewButton = new Button();
			this.processedExpressionTextBox = new TextBox();
			this.label4 = new Label();
			this.label10 = new Label();
			this.formattingButton = new Button();
			this.columnNameLabel = new Label();
			this.columnNameTextBox = new TextBox();
			this.label9 = new Label();
			this.typeTextBox = new TextBox();
			this.sampleResultTextBox = new TextBox();
			this.typeLabel = new Label();
			this.recentExpressionsComboBox = new ComboBox();
			this.insertExpressionButton = new Button();
			this.columnsPanel = new Panel();
			this.columnSelector = new SimpleColumnSelector();
			this.label2 = new Label();
			this.propertyPanel = new Panel();
			this.propertyColumnName = new TextBox();
			this.propertySelector = new PropertySelector();
			this.label3 = new Label();
			this.generalErrorProvider = new ErrorProvider(this.components);
			this.searchTimer = new System.Windows.Forms.Timer(this.components);
			this.sampleTimer = new System.Windows.Forms.Timer(this.components);
			this.mainPanel.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.functionsGroupBox.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.panel2.SuspendLayout();
			this.columnsPanel.SuspendLayout();
			this.propertyPanel.SuspendLayout();
			((ISupportInitialize)this.generalErrorProvider).BeginInit();
			this.SuspendLayout();
			//
			// mainPanel
			//
			this.mainPanel.Controls.Add(this.tableLayoutPanel1);
			resources.ApplyResources(this.mainPanel, "mainPanel");
			this.mainPanel.Name = "mainPanel";
			//
			// tableLayoutPanel1
			//
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.insertPropertiesButton, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.functionsGroupBox, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.insertColumnButton, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.insertFunctionButton, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.columnsPanel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.propertyPanel, 1, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			//
			// panel1
			//
			this.tableLayoutPanel1.SetColumnSpan(this.panel1, 3);
			this.panel1.Controls.Add(this.expressionTextBox);
			this.panel1.Controls.Add(this.label7);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			//
			// expressionTextBox
			//
			this.expressionTextBox.AcceptsReturn = true;
			this.expressionTextBox.AcceptsTab = true;
			resources.ApplyResources(this.expressionTextBox, "expressionTextBox");
			this.expressionTextBox.BorderStyle = BorderStyle.None;
			this.expressionTextBox.CurrentPos = 0;
			this.expressionTextBox.HideSelection = false;
			this.expressionTextBox.Name = "expressionTextBox";
			this.expressionTextBox.ScrollBars = ScrollBars.None;
			this.expressionTextBox.SelectionBackColor = Color.Empty;
			this.expressionTextBox.SelectionForeColor = Color.Empty;
			this.expressionTextBox.SelectionLength = 0;
			this.expressionTextBox.SelectionStart = 0;
			this.expressionTextBox.ShowFoldMargin = false;
			this.expressionTextBox.ShowLineNumbers = true;
			this.expressionTextBox.ShowMarkerMargin = false;
			this.expressionTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.Ncfe;
			this.expressionTextBox.WordWrap = false;
			this.expressionTextBox.KeyDown += this.ExpressionTextBoxKeyDown;
			this.expressionTextBox.TextChanged += this.TextBoxExpressionTextChanged;
			//
			// label7
			//
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			//
			// insertPropertiesButton
			//
			resources.ApplyResources(this.insertPropertiesButton, "insertPropertiesButton");
			this.insertPropertiesButton.Name = "insertPropertiesButton";
			this.insertPropertiesButton.Click += this.InsertPropertiesButtonClick;
			//
			// functionsGroupBox
			//
			this.functionsGroupBox.Controls.Add(this.tableLayoutPanel2);
			this.functionsGroupBox.Controls.Add(this.functionSearchTextBox);
			this.functionsGroupBox.Controls.Add(this.label5);
			this.functionsGroupBox.Controls.Add(this.categoryComboBox);
			this.functionsGroupBox.Controls.Add(this.label1);
			resources.ApplyResources(this.functionsGroupBox, "functionsGroupBox");
			this.functionsGroupBox.Name = "functionsGroupBox";
			this.functionsGroupBox.TabStop = false;
			//
			// tableLayoutPanel2
			//
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.functionsListBox, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.descriptionTextBox, 0, 1);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			//
			// functionsListBox
			//
			resources.ApplyResources(this.functionsListBox, "functionsListBox");
			this.functionsListBox.Name = "functionsListBox";
			this.functionsListBox.SelectedIndexChanged += this.ListBoxFunctionsSelectedIndexChanged;
			this.functionsListBox.KeyDown += this.FunctionsListBoxKeyDown;
			this.functionsListBox.MouseDoubleClick += this.ListBoxFunctionsMouseDoubleClick;
			//
			// descriptionTextBox
			//
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.descriptionTextBox.ReadOnly = true;
			this.descriptionTextBox.TabStop = false;
			//
			// functionSearchTextBox
			//
			resources.ApplyResources(this.functionSearchTextBox, "functionSearchTextBox");
			this.functionSearchTextBox.Name = "functionSearchTextBox";
			this.functionSearchTextBox.TextChanged += this.FunctionSearchTextBoxTextChanged;
			this.functionSearchTextBox.Enter += this.FunctionSearchTextBoxEnter;
			this.functionSearchTextBox.KeyDown += this.FunctionSearchTextBoxKeyDown;
			this.functionSearchTextBox.Leave += this.FunctionSearchTextBoxLeave;
			//
			// label5
			//
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			//
			// categoryComboBox
			//
			this.categoryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.categoryComboBox, "categoryComboBox");
			this.categoryComboBox.Name = "categoryComboBox";
			this.categoryComboBox.SelectedIndexChanged += this.ComboBoxCategorySelectedIndexChanged;
			//
			// label1
			//
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			//
			// insertColumnButton
			//
			resources.ApplyResources(this.insertColumnButton, "insertColumnButton");
			this.insertColumnButton.Name = "insertColumnButton";
			this.insertColumnButton.Click += this.ButtonInsertColumnClick;
			//
			// insertFunctionButton
			//
			resources.ApplyResources(this.insertFunctionButton, "insertFunctionButton");
			this.insertFunctionButton.Name = "insertFunctionButton";
			this.insertFunctionButton.Click += this.ButtonInsertFunctionClick;
			//
			// panel2
			//
			this.tableLayoutPanel1.SetColumnSpan(this.panel2, 3);
			this.panel2.Controls.Add(this.previewButton);
			this.panel2.Controls.Add(this.processedExpressionTextBox);
			this.panel2.Controls.Add(this.label4);
			this.panel2.Controls.Add(this.label10);
			this.panel2.Controls.Add(this.formattingButton);
			this.panel2.Controls.Add(this.columnNameLabel);
			this.panel2.Controls.Add(this.columnNameTextBox);
			this.panel2.Controls.Add(this.label9);
			this.panel2.Controls.Add(this.typeTextBox);
			this.panel2.Controls.Add(this.sampleResultTextBox);
			this.panel2.Controls.Add(this.typeLabel);
			this.panel2.Controls.Add(this.recentExpressionsComboBox);
			this.panel2.Controls.Add(this.insertExpressionButton);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			//
			// previewButton
			//
			resources.ApplyResources(this.previewButton, "previewButton");
			this.previewButton.Name = "previewButton";
			this.previewButton.UseVisualStyleBackColor = true;
			this.previewButton.Click += this.previewButton_Click;
			//
			// processedExpressionTextBox
			//
			resources.ApplyResources(this.processedExpressionTextBox, "processedExpressionTextBox");
			this.processedExpressionTextBox.Name = "processedExpressionTextBox";
			this.processedExpressionTextBox.ReadOnly = true;
			this.processedExpressionTextBox.TabStop = false;
			//
			// label4
			//
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			//
			// label10
			//
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			//
			// formattingButton
			//
			resources.ApplyResources(this.formattingButton, "formattingButton");
			this.formattingButton.Name = "formattingButton";
			this.formattingButton.UseVisualStyleBackColor = true;
			this.formattingButton.Click += this.FormattingButtonClick;
			//
			// columnNameLabel
			//
			resources.ApplyResources(this.columnNameLabel, "columnNameLabel");
			this.columnNameLabel.Name = "columnNameLabel";
			//
			// columnNameTextBox
			//
			resources.ApplyResources(this.columnNameTextBox, "columnNameTextBox");
			this.columnNameTextBox.Name = "columnNameTextBox";
			this.columnNameTextBox.TextChanged += this.ColumnNameTextBoxTextChanged;
			this.columnNameTextBox.KeyDown += this.ColumnNameTextBoxKeyDown;
			//
			// label9
			//
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			//
			// typeTextBox
			//
			resources.ApplyResources(this.typeTextBox, "typeTextBox");
			this.typeTextBox.Name = "typeTextBox";
			this.typeTextBox.ReadOnly = true;
			this.typeTextBox.TabStop = false;
			//
			// sampleResultTextBox
			//
			resources.ApplyResources(this.sampleResultTextBox, "sampleResultTextBox");
			this.sampleResultTextBox.Name = "sampleResultTextBox";
			this.sampleResultTextBox.ReadOnly = true;
			this.sampleResultTextBox.TabStop = false;
			//
			// typeLabel
			//
			resources.ApplyResources(this.typeLabel, "typeLabel");
			this.typeLabel.Name = "typeLabel";
			//
			// recentExpressionsComboBox
			//
			resources.ApplyResources(this.recentExpressionsComboBox, "recentExpressionsComboBox");
			this.recentExpressionsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.recentExpressionsComboBox.FormattingEnabled = true;
			this.recentExpressionsComboBox.Name = "recentExpressionsComboBox";
			this.recentExpressionsComboBox.Format += this.RecentExpressionsComboBoxFormat;
			//
			// insertExpressionButton
			//
			resources.ApplyResources(this.insertExpressionButton, "insertExpressionButton");
			this.insertExpressionButton.Name = "insertExpressionButton";
			this.insertExpressionButton.UseVisualStyleBackColor = true;
			this.insertExpressionButton.Click += this.InsertExpressionButtonClick;
			//
			// columnsPanel
			//
			this.columnsPanel.Controls.Add(this.columnSelector);
			this.columnsPanel.Controls.Add(this.label2);
			resources.ApplyResources(this.columnsPanel, "columnsPanel");
			this.columnsPanel.Name = "columnsPanel";
			//
			// columnSelector
			//
			this.columnSelector.AllowExpression = false;
			this.columnSelector.AllowNoneSelection = false;
			resources.ApplyResources(this.columnSelector, "columnSelector");
			this.columnSelector.ColumnIncludePredicate = null;
			this.columnSelector.DataTable = null;
			this.columnSelector.Expression = null;
			this.columnSelector.HideSelection = false;
			this.columnSelector.IncludeHierarchies = false;
			this.columnSelector.MultiSelection = true;
			this.columnSelector.Name = "columnSelector";
			this.columnSelector.SelectWithMouseOver = false;
			this.columnSelector.ShowDataType = true;
			this.columnSelector.SwitchTab = null;
			this.columnSelector.ColumnSelectionChanged += this.ColumnSelectorColumnSelectionChanged;
			this.columnSelector.ColumnSelectionDoubleClick += this.ColumnSelectorColumnSelectionDoubleClick;
			//
			// label2
			//
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			//
			// propertyPanel
			//
			this.propertyPanel.Controls.Add(this.propertyColumnName);
			this.propertyPanel.Controls.Add(this.propertySelector);
			this.propertyPanel.Controls.Add(this.label3);
			resources.ApplyResources(this.propertyPanel, "propertyPanel");
			this.propertyPanel.Name = "propertyPanel";
			//
			// propertyColumnName
			//
			resources.ApplyResources(this.propertyColumnName, "propertyColumnName");
			this.propertyColumnName.Name = "propertyColumnName";
			this.propertyColumnName.ReadOnly = true;
			//
			// propertySelector
			//
			resources.ApplyResources(this.propertySelector, "propertySelector");
			this.propertySelector.Name = "propertySelector";
			this.propertySelector.PropertySelectDoubleClick += this.PropertySelectorPropertyDoubleClick;
			//
			// label3
			//
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			//
			// generalErrorProvider
			//
			this.generalErrorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.generalErrorProvider.ContainerControl = this;
			//
			// searchTimer
			//
			this.searchTimer.Tick += this.SearchTimerTick;
			//
			// sampleTimer
			//
			this.sampleTimer.Interval = 200;
			this.sampleTimer.Tick += this.SampleTimerTick;
			//
			// ExpressionControl
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.mainPanel);
			this.Name = "ExpressionControl";
			this.mainPanel.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.functionsGroupBox.ResumeLayout(false);
			this.functionsGroupBox.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.columnsPanel.ResumeLayout(false);
			this.columnsPanel.PerformLayout();
			this.propertyPanel.ResumeLayout(false);
			this.propertyPanel.PerformLayout();
			((ISupportInitialize)this.generalErrorProvider).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
