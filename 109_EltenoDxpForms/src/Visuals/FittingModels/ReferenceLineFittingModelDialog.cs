/*
 * Lets the user choose where a reference line sits (a typed value, an aggregation over the axis
 * column, a column property of the axis column, or a free expression), how it is labelled, and
 * whether the axis transform applies. The constructor stores the line and its temporary view.
 * OnLoad fills both combo boxes from the filtering properties, selects the radio button that
 * matches the line's current expression, and then calls UpdateControls to set which controls are
 * enabled. Radio buttons re-run UpdateControls, while combo boxes and the expression editor
 * rewrite the shared expression field and the read-only expression box. The OK handler builds the
 * final expression for the chosen mode and writes the label, expression and transform flag to the
 * line in one transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
	/// <summary>
	/// Dialog for configuring a <see cref="ReferenceLineFittingModel"/>
	/// </summary>
    [DoNotUseOutsideAssembly]
    internal partial class ReferenceLineFittingModelDialog : Form
	{
        #region Fields
        /// <summary>
        /// Used only by ExpressionValid, to log parse failures at debug level.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ReferenceLineFittingModelDialog));

		/// <summary>
		/// The line's TempView, read once in the constructor. Its name qualifies the axis column in
		/// type checks, and it is the data source of the expression editor. The editor button does
		/// nothing when it is null.
		/// </summary>
		private readonly IDataTable editView;
		private readonly ReferenceLineFittingModel line;
		/// <summary>
		/// Expression text that OK writes to the line in custom-expression mode. It is seeded from
		/// line.Expression and replaced by the combo handlers and the editor. After editing it
		/// holds the commented pretty print, while the box shows the invariant print, so the two
		/// can differ.
		/// </summary>
		private string expression;
		/// <summary>
		/// Guard that makes a nested UpdateControls call return at once while one is already
		/// running.
		/// </summary>
		private bool updating;

		#endregion

        #region Constructors

        /// <summary>
        /// Chains to the private constructor so the designer controls exist before the line and its
        /// view are stored.
        /// </summary>
        public ReferenceLineFittingModelDialog(ReferenceLineFittingModel line): this()
		{
			this.line = line;
			editView = line.TempView;
		}

        private ReferenceLineFittingModelDialog()
		{
			InitializeComponent();

			// The combo shows each method's DisplayName, but its Items stay IPublicMethod objects,
			// which the handlers cast back.
			aggregationMethodComboBox.DisplayMember = "DisplayName";
		}

        #endregion

        #region Properties

        /// <summary>
        /// Licensed aggregation methods that keep the axis type family when applied to the axis
        /// column. The list is empty when the axis type is not numeric, time or TimeSpan (for
        /// example Undefined from a non-continuous axis), or when the view is empty and there is no
        /// edit view. Each candidate is type-checked as Method([X] or [Y]) against a fake
        /// one-column table. A numeric axis needs a numeric result, a time axis a time result, and
        /// a TimeSpan axis exactly TimeSpan; a method returning a string on a numeric axis is
        /// dropped.
        /// </summary>
        private IList<IPublicMethod> AvailableAggregationMethods
        {
            get
            {
                IList<IPublicMethod> aggregationMethods = new List<IPublicMethod>();
                DataType dataType = GetAxisDataType(line.GetAxis());
                if (!(dataType.IsNumeric || dataType.IsTime || dataType == DataType.TimeSpan))
                {
                    return aggregationMethods;
                }
                if (line.Context.GetService<PlotDataModel>().HasEmptyView && editView == null)
                {
                    return aggregationMethods;
                }
                // An axis named "X" maps to column X; every other axis name maps to Y.
                string axisColumnName = line.GetAxis().Name == "X" ? "X" : "Y";
                QualifiedName qualifiedAxisColumnName = new QualifiedName(axisColumnName, editView.Name);
                LicensedMethodRegistry methodRegistry = line.Context.GetService<LicensedMethodRegistry>();
                foreach (IPublicMethod method in methodRegistry.FindLicensedAggregationMethods(new[] { dataType }))
                {
                    ColumnExpressionParsed testExpression = ColumnExpressionParsed.SingleColumnMethod(method.Name, qualifiedAxisColumnName);
                    // A fresh context per method, holding only a fake table with the axis column
                    // at the axis data type, lets the return type be found without real data.
                    QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(editView.GlobalMethodRegistry, editView.PropertyRegistry, editView.CxxSession);
                    context.AddFakeTableWithDefaults(editView.Name, qualifiedAxisColumnName.Name, dataType, ColumnOrigin.Temporary, editView.MethodRegistry.TypeCheckMethodRegistry);
                    DataType returnType = testExpression.CreateTypecheckedExpression(context, editView.Name).ReturnType.DataType;
                    if ((dataType.IsNumeric && returnType.IsNumeric) ||
                        (dataType.IsTime && returnType.IsTime) ||
                        dataType == returnType && dataType == DataType.TimeSpan)
                    {
                        aggregationMethods.Add(method);
                    }
                }
                return aggregationMethods;
            }
        }

        /// <summary>
        /// User-visible column-class properties that exist on the axis column with a non-null
        /// value. Each is kept when its value type is compatible with the axis type, or, for a
        /// non-standard registration, when the axis type can convert the value. The list is empty
        /// when the axis has no column.
        /// </summary>
        private IList<DataProperty> SuitableColumnProperties
        {
            get
            {
                IList<DataProperty> properties = new List<DataProperty>();
                IDataColumn axisDataColumn = line.GetAxis().Column;
                if (axisDataColumn == null)
                {
                    return properties;
                }
                DataType axisDataType = GetAxisDataType(line.GetAxis());
                DataManager dataManager = line.Context.GetService<DataManager>();
                foreach (DataProperty property in dataManager.Properties.GetProperties(DataPropertyClass.Column))
                {
                    if (!property.IsUserVisible || !axisDataColumn.Properties.PropertyExists(property.Name))
                    {
                        continue;
                    }
                    object value = axisDataColumn.Properties.GetProperty(property.Name);
                    if (value == null)
                    {
                        continue;
                    }
                    // The type comes from the runtime type of the stored value, not from the
                    // property registration.
                    DataType propertyDataType = DataType.ToDataType(value.GetType());
                    // The fitting model references a column property's value by a function call with a specific argument type. If the column
                    // property's data type does not match the argument data type in the function call, errors will ensue. Whether or not the types
                    // match depends on what the value is converted by the function call or by the type checker if the fitting model needs updating.
                    DataProperty registration;
                    // Properties that TryGetProperty does not find are skipped.
                    if (dataManager.Properties.TryGetProperty(DataPropertyClass.Column, property.Name, out registration))
                    {
                        if (ReferenceLineFittingModel.AreCompatibleTypes(propertyDataType, axisDataType) ||
                        (!registration.IsStandard && axisDataType.CanConvertValue(value)))
                        {
                            properties.Add(property);
                        }
                    }
                }

                return properties;
            }
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// The components container owns the error provider, so disposing it releases that too.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Title and control state are set on each load, after the base handling has run.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Text = line.DisplayName;
			InitControls();
		}
        #endregion

        #region Private Methods

        /// <summary>
        /// Checks only syntax: true when the text parses as a column expression; false on null or
        /// on an ExpressionException. Any other exception propagates to the caller.
        /// </summary>
        private static bool ExpressionValid(string text)
        {
            if (text == null)
            {
                return false;
            }

            try
            {
                ExpressionParser.ParseColumnExpressionWithException(text);
                return true;
            }
            catch (ExpressionException e)
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("Expression parse error: " + e.Message, e);
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the row mapper's data type only for a continuous axis whose ContinuousRowMapper
        /// is bound to a column; otherwise Undefined.
        /// </summary>
        private static DataType GetAxisDataType(Axis axis)
        {
            if (axis.AxisMode == AxisMode.Continuous &&
                axis.RowMapper is ContinuousRowMapper mapper &&
                mapper.DataColumn != null)
            {
                return mapper.DataType;
            }

            return DataType.Undefined;
        }

        /// <summary>
        /// Parses the typed text with the given formatter and turns the parsed object into
        /// expression literal text. It returns null when there is no formatter or the parse fails,
        /// and that null then fails ExpressionValid.
        /// </summary>
        private static string GetExpressionFromLiteral(string text, IDataFormatter dataFormatter)
        {
            if (dataFormatter == null)
            {
                return null;
            }

            object obj;
            if (!dataFormatter.TryParse(text, out obj))
            {
                return null;
            }

            return ExpressionUtilities.FormatObjectValue(obj);
        }

        /// <summary>
        /// A selected item is required. A method named Median on a horizontal line gives
        /// "Median([Y])"; on a vertical line it gives "Median([X])".
        /// </summary>
        private string GetExpressionFromAggregationMethod()
        {
            string expressionTemplate = line.IsHorizontal ? "([Y])" : "([X])";
            return ((IPublicMethod)aggregationMethodComboBox.SelectedItem).Name +  expressionTemplate;
        }

        /// <summary>
        /// With property Limit on a horizontal line, this gives ColumnProperty([Y], "Limit"). If
        /// the stored value's type is incompatible with the axis type but convertible, it is
        /// wrapped in a call named after the axis data type: TypeName(ColumnProperty([Y],
        /// "Limit")).
        /// </summary>
        private string GetExpressionFromColumnProperty()
        {
            string axis = line.IsHorizontal ? "Y" : "X";
            string columnPropertyName = ((DataProperty)columnPropertyComboBox.SelectedItem).Name;
            DataType expectedDataType = GetAxisDataType(line.GetAxis());
            // Try to match the types of the axis values and the column property to make sure that the line can be drawn from the fitting model.
            IDataColumn columnWithProperty = line.GetAxis().Column;
            // This local shadows the field; callers assign the field themselves.
            string expression = null;
            if (columnWithProperty != null)
            {
                object propertyValue = columnWithProperty.Properties.GetProperty(columnPropertyName);
                if (propertyValue != null && !ReferenceLineFittingModel.AreCompatibleTypes(DataType.ToDataType(propertyValue.GetType()), expectedDataType) &&
                    expectedDataType.CanConvertValue(propertyValue))
                {
                    // Convert the property value to the expected axis data type.
                    expression = Localization.FormatInvariant("{0}(ColumnProperty([{1}], \"{2}\"))", expectedDataType.Name, axis, columnPropertyName);
                }
            }
            if (expression == null)
            {
                // Use the property value unchanged.
                expression = Localization.FormatInvariant("ColumnProperty([{0}], \"{1}\")", axis, columnPropertyName);
            }
            return expression;
        }

        /// <summary>
        /// The combos are filled before the mode is chosen, because the lookups below search their
        /// items. Setting SelectedIndex fires the combo handlers, which overwrite the expression
        /// field and box; the field is reset from the line just after.
        /// </summary>
        private void InitControls()
        {
            lineAtValueRadioButton.Enabled = true;
            valueTextBox.Enabled = false;

            columnPropertyComboBox.DisplayMember = "Name";
            foreach (DataProperty property in SuitableColumnProperties)
            {
                columnPropertyComboBox.Items.Add(property);
            }
            if (columnPropertyComboBox.SelectedIndex < 0 && columnPropertyComboBox.Items.Count > 0)
            {
                columnPropertyComboBox.SelectedIndex = 0;
            }

            foreach (IPublicMethod aggregationMethod in AvailableAggregationMethods)
            {
                aggregationMethodComboBox.Items.Add(aggregationMethod);
            }
            if (aggregationMethodComboBox.SelectedIndex < 0 && aggregationMethodComboBox.Items.Count > 0)
            {
                aggregationMethodComboBox.SelectedIndex = 0;
            }
            // Aggregation mode is offered only when at least one method qualified.
            lineAtAggregatedValueRadioButton.Enabled = aggregationMethodComboBox.Items.Count > 0;

            expression = line.Expression;
            // An unparsable expression shows its raw input in the value box, in value mode.
            if (!line.InternalExpression.IsValid)
            {
                valueTextBox.Text = line.InternalExpression.InputString;
                lineAtValueRadioButton.Checked = true;
            }
            else if (line.InternalExpression.IsPreprocessorEntitiesUsed)
            {
                // Expressions using preprocessor entities are shown unchanged, in custom mode.
                expressionTextBox.Text = line.Expression;
                lineAtCustomExpressionRadioButton.Checked = true;
            }
            else
            {
                // Expressions with comments are pretty-printed invariantly, so the comments stay
                // visible in the box.
                if (line.InternalExpression.Comments.Count > 0)
                {
                    expressionTextBox.Text = line.InternalExpression.PrettyPrint(PrettyPrintContext.Invariant);
                    lineAtCustomExpressionRadioButton.Checked = true;
                }
                else if (line.InternalExpression.IsLiteral)
                {
                    // Literals are formatted with the line's internal formatter, falling back to
                    // ToString on an InvalidCastException. With no formatter, value mode is
                    // disabled and no radio button is checked here.
                    IDataFormatter literalFormatter = line.InternalFormatter;
                    if (literalFormatter != null)
                    {
                        object value = line.InternalExpression.GetLiteralValue();
                        try
                        {
                            valueTextBox.Text = literalFormatter.Format(value);
                        }
                        catch (InvalidCastException)
                        {
                            valueTextBox.Text = value.ToString();
                        }
                        lineAtValueRadioButton.Checked = true;
                    }
                    else
                    {
                        lineAtValueRadioButton.Enabled = false;
                    }
                }
                else if (line.InternalExpression.IsFittingModelDefinitionOfSimpleColumnProperty && columnPropertyComboBox.FindString(line.InternalExpression.ColumnPropertyName) >= 0)
                {
                    // FindString matches the first item starting with the name, ignoring case, so
                    // this branch runs only when the property is listed.
                    lineAtColumnPropertyValueRadioButton.Checked = true;
                    columnPropertyComboBox.SelectedIndex = columnPropertyComboBox.FindString(line.InternalExpression.ColumnPropertyName);
                }
                else
                {
                    // Set when the expression is a single call to a method present in the
                    // aggregation combo; otherwise custom mode is checked.
                    bool defaultCaseIsSimpleExpressionSkipForCustomExpressionOption = false;
                    ColumnExpressionParsed internalExpression = line.InternalExpression;
                    if (internalExpression.IsSimple && !String.IsNullOrEmpty(internalExpression.SimpleMethod))
                    {
                        foreach (IPublicMethod publicMethod in aggregationMethodComboBox.Items)
                        {
                            if (publicMethod.Name == internalExpression.SimpleMethod)
                            {
                                // Selecting the item fires the combo handler, which regenerates
                                // the expression text.
                                aggregationMethodComboBox.SelectedItem = publicMethod;
                                lineAtAggregatedValueRadioButton.Checked = true;
                                defaultCaseIsSimpleExpressionSkipForCustomExpressionOption = true;
                                break;
                            }
                        }
                    }

                    lineAtCustomExpressionRadioButton.Checked = !defaultCaseIsSimpleExpressionSkipForCustomExpressionOption;
                }
            }

            // For valid, non-literal, comment-free expressions, this replaces any text the combo
            // handlers left in the box.
            if (line.InternalExpression.IsValid && !line.InternalExpression.IsLiteral && line.InternalExpression.Comments.Count == 0)
            {
                expressionTextBox.Text = line.Expression;
            }

            useAxisTransformCheckBox.Checked = line.UseAxisTransform;
            // A binning scale forces value mode whatever was chosen above, matching UpdateControls
            // disabling the other modes.
            if (line.GetAxis().Scale.Model == ScaleModel.Binning)
            {
                lineAtValueRadioButton.Checked = true;
            }

            // A non-empty stored name selects the custom label; an empty one selects the automatic
            // label.
            if (line.Line.CustomDisplayName.Length > 0)
            {
                customLabelTextBox.Text = line.Line.CustomDisplayName;
                customLabelRadioButton.Checked = true;
            }
            else
            {
                automaticLabelRadioButton.Checked = true;
            }

            customLabelTextBox.MaxLength = NameString.MaxLength;

            // Runs last so the enabled states follow the selections just made.
            UpdateControls();
        }

        private void ReferenceLineFittingModelDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            ShowHelp();
        }

        /// <summary>
        /// Reached from both F1 (HelpRequested) and the help button; opens the topic by the keyword
        /// stored on the help provider.
        /// </summary>
        private void ShowHelp()
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.TopicId, helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// Recomputes enabled states from the checked radio buttons and the scale. Binning disables
        /// every mode except value. The expression box stays read-only, so edits go through the
        /// editor button. Clearing the error provider removes earlier validation marks.
        /// </summary>
        private void UpdateControls()
        {
            if (updating)
            {
                return;
            }

            try
            {
                updating = true;

                bool binning = line.GetAxis().Scale.Model == ScaleModel.Binning;
                bool nonEmptyColumnProperties = columnPropertyComboBox.Items.Count > 0;
                valueTextBox.Enabled = lineAtValueRadioButton.Checked;
                aggregationMethodComboBox.Enabled = lineAtAggregatedValueRadioButton.Checked && !binning;
                lineAtAggregatedValueRadioButton.Enabled = !binning && aggregationMethodComboBox.Items.Count > 0;
                columnPropertyComboBox.Enabled = nonEmptyColumnProperties && lineAtColumnPropertyValueRadioButton.Checked && !binning;
                lineAtColumnPropertyValueRadioButton.Enabled = nonEmptyColumnProperties && !binning;
                expressionTextBox.Enabled = lineAtCustomExpressionRadioButton.Checked && !binning;
                lineAtCustomExpressionRadioButton.Enabled = !binning;
                expressionTextBox.ReadOnly = true;
                editExpressionButton.Enabled = lineAtCustomExpressionRadioButton.Checked && !binning;
                customLabelTextBox.Enabled = customLabelRadioButton.Checked;
                ScaleAxis scaleAxis = line.GetAxis();
                bool transform = scaleAxis.TransformType != AxisTransformType.None;
                // Individual scaling whose per-index transform types differ counts as transformed
                // even when TransformType is None.
                if (scaleAxis.IndividualScaling && transform == false && (!scaleAxis.IndexedTransformType.ContainsSameValue()))
                {
                    transform = true;
                }
                // The transform option applies only in aggregated and custom modes, and only when
                // the axis is transformed.
                useAxisTransformCheckBox.Enabled = transform && !lineAtValueRadioButton.Checked && !lineAtColumnPropertyValueRadioButton.Checked;

                errorProvider.Clear();
            }
            finally
            {
                updating = false;
            }
        }

        /// <summary>
        /// Marks the editor with the general error message when the text does not parse; an empty
        /// error string clears the mark.
        /// </summary>
        private bool ValidateExpressionAndSetError(string expressionText, Control editor)
        {
            if (!ExpressionValid(expressionText))
            {
                errorProvider.SetError(editor, Resources.ExpressionDialogGeneralErrorMessage);
                return false;
            }
            errorProvider.SetError(editor, String.Empty);
            return true;
        }

        #endregion

        #region Event Handlers

        private void aggregationMethodComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the field and the box in step with the selection; this also fires during
            // InitControls.
            expressionTextBox.Text = expression = GetExpressionFromAggregationMethod();
        }

        private void columnPropertyComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            expressionTextBox.Text = expression = GetExpressionFromColumnProperty();
        }

        private void customLabelRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void defaultLabelRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Opens the expression editor on the temporary view for the axis column and type, seeded
        /// with the field and the custom label as result name. Whatever the editor does inside the
        /// aggregated transaction is committed on OK and rolled back otherwise.
        /// </summary>
        private void editExpressionButton_Click(object sender, EventArgs e)
        {
            PlotDataModel dataModel = line.Context.GetService<PlotDataModel>();
            if (dataModel.HasEmptyView || editView == null)
            {
                return;
            }
            string axis = line.IsHorizontal ? "Y" : "X";
            DataType dataType = GetAxisDataType(line.GetAxis());
            LicenseManager licenseManager = dataModel.Context.GetService<LicenseManager>();
            // This local shadows the field, hence the explicit this.expression below.
            ReferenceLineExpression expression = new ReferenceLineExpression(editView, licenseManager, axis, dataType);
            expression.Expression = this.expression;
            expression.ResultName = customLabelRadioButton.Checked ? customLabelTextBox.Text : "";
            using (AggregatedTransactionHandle t = dataModel.BeginAggregatedTransaction("Expression Dialog"))
            {
                using (ExpressionDialog dialog = new ExpressionDialog(Resources.DynamicExpressionCaption, expression, line.Context.GetService<DataManager>(), "201004"))
                {
                    // The editor receives a placeholder sample with an undefined type and a null
                    // value.
                    dialog.SampleValueChanged(new ExpressionSample("N/A", DataType.Undefined, null), expression.IsPreprocessorEntitiesUsed());
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        ColumnExpressionParsed newExpression = ColumnExpressionParsed.Create(expression.Expression);

                        // Do not modify the expression if it contains preprocessor variables
                        if (newExpression.IsPreprocessorEntitiesUsed)
                        {
                            // Preprocessor text is kept verbatim in both the field and the box.
                            this.expressionTextBox.Text = this.expression = expression.Expression;
                        }
                        else
                        {
                            // The field keeps comments via the default pretty print, and OK writes
                            // that version; the box shows the invariant print.
                            this.expression = newExpression.PrettyPrint(PrettyPrintContext.DefaultWithComments);
                            expressionTextBox.Text = newExpression.PrettyPrint(PrettyPrintContext.Invariant);
                        }
                        // The label is the expression's alias if it has one; otherwise the trimmed
                        // result name, unless that equals the expression text. For example, no
                        // alias and a result name of " Target " give "Target" with the custom
                        // label checked, while an empty result gives an automatic label.
                        string alias = newExpression.Alias ?? String.Empty;
                        if (alias.Length == 0)
                        {
                            alias = expression.ResultName.Trim();
                            if (alias.Equals(expression.Expression))
                            {
                                alias = string.Empty;
                            }
                        }
                        customLabelTextBox.Text = alias;
                        customLabelRadioButton.Checked = alias.Length > 0;
                        t.Commit();
                    }
                    else
                    {
                        t.Rollback();
                    }
                }
            }
            // Runs after both OK and cancel so the enabled states stay current.
            UpdateControls();
        }

        private void expressionTextBox_Validating(object sender, CancelEventArgs e)
        {
            // Cancelling keeps focus in the box while its text does not parse.
            e.Cancel = !ValidateExpressionAndSetError(expressionTextBox.Text, expressionTextBox);
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }

        private void lineAtAggregatedValueRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void lineAtColumnPropertyValueRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void lineAtCustomExpressionRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void lineAtValueRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// The OK button's DialogResult closes the form after this handler unless it is set back to
        /// None. The expression is built for the checked mode, and then all changes are applied in
        /// one transaction.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            string newExpression;
            if (lineAtCustomExpressionRadioButton.Checked)
            {
				// The box text is validated, but the field, which may carry comments, is what gets
				// written.
				if (!ValidateExpressionAndSetError(expressionTextBox.Text, expressionTextBox))
				{
					DialogResult = DialogResult.None;
					return;
				}

				newExpression = expression;
            }
            else if (lineAtAggregatedValueRadioButton.Checked)
            {
                newExpression = GetExpressionFromAggregationMethod();
            }
            else if (lineAtColumnPropertyValueRadioButton.Checked)
            {
                newExpression = GetExpressionFromColumnProperty();
            }
            else
            {
                // The line's internal formatter is used when it and the axis formatter are the
                // same kind (number, date-time or time span); otherwise the axis formatter parses
                // the text. Two NumberFormatters use the internal one; a NumberFormatter against
                // an axis DateTimeFormatter uses the axis one.
                IDataFormatter axisFormatter = line.GetFormatterFromAxis();
                IDataFormatter internalLiteralFormatter = line.InternalFormatter;
                bool literalFormatterIsNumeric = internalLiteralFormatter is NumberFormatter && axisFormatter is NumberFormatter || 
                    internalLiteralFormatter is DateTimeFormatter && axisFormatter is DateTimeFormatter || 
                    internalLiteralFormatter is TimeSpanFormatter && axisFormatter is TimeSpanFormatter;
                // A failed parse yields null, which fails validation, marks the value box and
                // keeps the dialog open.
                if (!ValidateExpressionAndSetError((newExpression = GetExpressionFromLiteral(valueTextBox.Text, 
                    literalFormatterIsNumeric ? internalLiteralFormatter : axisFormatter)), valueTextBox))
                {
                    DialogResult = DialogResult.None;
                    return;
                }
            }

            // The label is trimmed, and the automatic label is stored as an empty name.
            line.Transactions.ExecuteTransaction(() =>
                {
                    if (customLabelRadioButton.Checked)
                    {
                        line.Line.CustomDisplayName = customLabelTextBox.Text.Trim();
                    }
                    else
                    {
                        line.Line.CustomDisplayName = string.Empty;
                    }
                    line.Expression = newExpression;
                    line.UseAxisTransform = useAxisTransformCheckBox.Checked;
                });
        }
		#endregion
    }
}
