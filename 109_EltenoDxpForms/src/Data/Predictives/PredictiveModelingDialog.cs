/*
 * Drives the dialog that creates or edits a predictive modeling data function. Load copies a
 * PredictiveModelingToolPromptModel into the controls, and Ok writes the controls back into that
 * same model once validation passes. Selection handlers call one another: a method or table change
 * refills the response column list, and a response change rewrites the left side of the response ~
 * predictors formula, refills the response levels and re-filters the predictor selector. Each of
 * those handlers ends in ValidateControls, which rebuilds the shared IsValid flag from scratch.
 * The initializingDialog flag keeps error icons hidden while Load and other code-driven updates
 * run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Application.Visuals.SelectColumns;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Panel = System.Windows.Forms.Panel;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.Data.Predictives
{
    /// <summary>
    /// This dialog is used for creating and editing statistical modeling data functions
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PredictiveModelingDialog : Elteno.Dxp.Forms.Framework.PromptControl
    {
        #region Private Constants

        /// <summary>
        /// Upper bound on distinct response values for logistic regression.
        /// ResponseColumnHasValidLevelCount compares against it, and the too-many-levels message
        /// formats it in, so changing it changes both the check and the text shown.
        /// </summary>
        private const int MaxResponseLevels = 1000;

        #endregion Private Constants

        #region Private Members

        /// <summary>
        /// Supplies the table list, the column lookups and the existing data functions for the
        /// duplicate-name check. It is taken from the prompt model in the constructor and stays
        /// null if only the parameterless constructor runs.
        /// </summary>
        private readonly Document document = null;
        /// <summary>
        /// Load reads this model to fill the controls, and UpdateSettings writes back into it. Its
        /// ModelingName and ModelingMethod also serve as the baseline for the rename test and the
        /// duplicate-name check.
        /// </summary>
        private readonly PredictiveModelingToolPromptModel promptModel = null;
        /// <summary>
        /// Becomes true the first time the user picks a maximum depth. From then on
        /// InitializeMaximumDepth leaves the combo box alone, so the depth no longer follows the
        /// minimum split. Nothing sets it back to false after construction.
        /// </summary>
        private bool changedMaximumDepth;
        /// <summary>
        /// Raised while code rather than the user changes controls. Handlers pass its negation as
        /// showErrors, so validation runs without icons, and
        /// MaximumDepthComboBox_SelectedIndexChanged ignores depth changes made while it is set.
        /// </summary>
        private bool initializingDialog;
        /// <summary>
        /// Receives the whole formula text last built by
        /// ResponseColumnComboBoxSelectedIndexChanged.
        /// </summary>
        private string previousResponseColumnName;

        #endregion Private Members

        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="thePromptModel"></param>
        public PredictiveModelingDialog(PredictiveModelingToolPromptModel thePromptModel) : this()
        {
            // The chained parameterless constructor has already run InitializeComponent, so every
            // control exists before these fields are assigned and before Load fires later.
            this.promptModel = thePromptModel;
            this.document = this.promptModel.Document;
            this.Title = this.promptModel.ModelingType.GetLocalizedDescription();
            // The tab control starts on its first tab here, so this picks the first-tab help topic
            // for the modeling type. DialogTabControlSelected updates it when the tab changes.
            TopicId = GetDialogHelpContext();
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Gets called whenever the Dialog's Ok button gets pressed
        /// </summary>
        /// <returns>If Ok button press succeeds or not</returns>
        public override bool Ok()
        {
            // must perform check with errors displayed
            this.ValidateControls(true);

            // perform again, but with warnings for "already exists" conditions
            this.ValidateNameTextBox(true, true);
            // ValidateControls reset IsValid to true before checking, and the second name check
            // can only lower it. IsValid therefore reflects every field plus the duplicate-name
            // test. Running the name check twice does not shrink the name box twice, because
            // SetErrorForControl reduces the width only when the control had no error yet.
            if (!this.IsValid)
            {
                // On failure the prompt model is left unchanged and the error icons stay visible
                // for the user to act on.
                return false;
            }

            // Control values are copied into the prompt model only after validation has passed.
            this.UpdateSettings(this.promptModel);
            return true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">Whether this method is called from the Disposed method.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the tool tip and the error provider created in InitializeComponent,
            // so disposing it releases them together with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the PromptModel state from the UI controls.
        /// </summary>
        /// <param name="myPromptModel"></param>
        private void UpdateSettings(PredictiveModelingToolPromptModel myPromptModel)
        {
            // With no model there is nowhere to write, so the call does nothing.
            if (myPromptModel == null)
            {
                return;
            }

            // The name is trimmed before it is stored, matching the trimmed text that
            // ValidateNameTextBox checked.
            string modelingName = this.nameTextBox.Text.Trim();
            myPromptModel.ModelingComment = this.commentTextBox.Text.Trim();
            // Starts from the model's current method. No selection, or text that matches none of
            // the four localized descriptions, leaves the method unchanged.
            ModelingMethod modelingMethod = myPromptModel.ModelingMethod;
            string selectedMethod = this.modelMethodComboBox.SelectedItem as string;
            // The combo box holds localized description strings. The enum value is recovered by
            // comparing against each description while ignoring case, and the first match wins.
            if (!string.IsNullOrEmpty(selectedMethod))
            {
                if (selectedMethod.Equals(ModelingMethod.LinearRegression.GetLocalizedDescription(), StringComparison.OrdinalIgnoreCase))
                {
                    modelingMethod = ModelingMethod.LinearRegression;
                }
                else if (selectedMethod.Equals(ModelingMethod.RegressionTree.GetLocalizedDescription(), StringComparison.OrdinalIgnoreCase))
                {
                    modelingMethod = ModelingMethod.RegressionTree;
                }
                else if (selectedMethod.Equals(ModelingMethod.ClassificationTree.GetLocalizedDescription(), StringComparison.OrdinalIgnoreCase))
                {
                    modelingMethod = ModelingMethod.ClassificationTree;
                }
                else if (selectedMethod.Equals(ModelingMethod.LogisticRegression.GetLocalizedDescription(), StringComparison.OrdinalIgnoreCase))
                {
                    modelingMethod = ModelingMethod.LogisticRegression;
                }
            }

            // Chooses the action reported to the caller: EditDoNotRename only when both name and
            // method are unchanged. The name comparison is ordinal and case-sensitive, so renaming
            // Model1 to model1 yields NameSelectionChanged, as does keeping the name but switching
            // method. This test must run before the assignments below overwrite the baseline
            // values.
            if (string.Equals(modelingName, myPromptModel.ModelingName, StringComparison.Ordinal) &&
                (modelingMethod == myPromptModel.ModelingMethod))
            {
                myPromptModel.DialogAction = PredictiveModelingDialogAction.EditDoNotRename;
            }
            else
            {
                myPromptModel.DialogAction = PredictiveModelingDialogAction.NameSelectionChanged;
            }

            myPromptModel.ModelingName = modelingName;
            myPromptModel.ModelingMethod = modelingMethod;

            // A missing combo selection becomes null through the as-cast. The null checks that
            // follow store empty strings instead, so table, response column and response level
            // never reach the model as null.
            myPromptModel.SourceTableName = this.dataTableComboBox.SelectedItem as string;
            if (myPromptModel.SourceTableName == null)
            {
                myPromptModel.SourceTableName = string.Empty;
            }
            myPromptModel.ResponseColumnName = this.responseColumnComboBox.SelectedItem as string;
            if (myPromptModel.ResponseColumnName == null)
            {
                myPromptModel.ResponseColumnName = string.Empty;
            }
            myPromptModel.ResponseLevel = this.responseLevelComboBox.SelectedItem as string;
            if (myPromptModel.ResponseLevel == null)
            {
                myPromptModel.ResponseLevel = string.Empty;
            }
            // The formula is stored as typed, only trimmed. Its structure was already checked by
            // ValidateFormulaExpressionTextBox during Ok.
            myPromptModel.ModelingFormula = this.formulaExpressionTextBox.Text.Trim();
            // A weights column is kept only while the check box is ticked. An unticked box, or a
            // ticked box with no selection, both end as an empty string after the check below.
            if (this.useWeightsColumnCheckBox.Checked)
            {
                myPromptModel.WeightsColumnName = this.weightsColumnComboBox.SelectedItem as string;
            }
            else
            {
                myPromptModel.WeightsColumnName = null;
            }
            if (myPromptModel.WeightsColumnName == null)
            {
                myPromptModel.WeightsColumnName = string.Empty;
            }

            // A numeric option is overwritten only when its text parses. Empty or unparsable text
            // keeps the model's earlier value, because none of these boxes takes part in
            // ValidateControls.
            int intValue;
            if (Int32.TryParse(this.maximumIterationsTextBox.Text.Trim(), out intValue))
            {
                myPromptModel.MaximumIterations = intValue;
            }

            double doubleValue;
            // Doubles are parsed with the current culture, the same culture the constructor and
            // Load use to format them. A value such as 0.01 therefore round-trips whether the
            // decimal separator is a dot or a comma.
            if (double.TryParse(this.convergenceToleranceTextBox.Text.Trim(), NumberStyles.Float,
                CultureInfo.CurrentCulture, out doubleValue))
            {
                myPromptModel.ConvergenceTolerance = doubleValue;
            }
            if (Int32.TryParse(this.minimumSplitTextBox.Text.Trim(), out intValue))
            {
                myPromptModel.MinimumSplit = intValue;
            }
            // Maximum depth is read from the selected item's text rather than from a text box. The
            // combo is a drop-down list, so it can hold only its listed items.
            if (Int32.TryParse((this.maximumDepthComboBox.SelectedItem as string).Trim(), out intValue))
            {
                myPromptModel.MaximumDepth = intValue;
            }
            if (double.TryParse(this.complexityParameterTextBox.Text.Trim(), NumberStyles.Float,
                CultureInfo.CurrentCulture, out doubleValue))
            {
                myPromptModel.ComplexityParameter = doubleValue;
            }
            // Cross-validation group size follows the same parse-or-keep rule as the other integer
            // options.
            if (Int32.TryParse(this.crossValidationGroupSizeTextBox.Text.Trim(), out intValue))
            {
                myPromptModel.CrossValidationGroupSize = intValue;
            }
        }

        /// <summary>
        /// Shows an error icon beside a control and takes the icon's width from the control only on
        /// the transition from no error to error. Later calls while an error is already shown only
        /// replace the message. Example: a 200-pixel box with a 16-pixel icon becomes 184 once, no
        /// matter how many times the error is set.
        /// </summary>
        private void SetErrorForControl(Control control, string errorMessage)
        {
            if (string.IsNullOrEmpty(this.errorProvider1.GetError(control)))
            {
                // error provider doesn't remove other child controls, need to deduct these from
                // available space in calling dialog
                this.errorProvider1.SetError(control, errorMessage);
                control.Width -= this.errorProvider1.Icon.Width;
            }
            else
            {
                this.errorProvider1.SetError(control, errorMessage);
            }
        }

        /// <summary>
        /// Counterpart of SetErrorForControl. Width is given back only when an error message is
        /// present, so a set followed by a clear returns the control to its original width.
        /// Clearing a control that has no error does nothing.
        /// </summary>
        private void ClearErrorForControl(Control control)
        {
            if (!string.IsNullOrEmpty(this.errorProvider1.GetError(control)))
            {
                this.errorProvider1.SetError(control, string.Empty);
                // error provider doesn't remove other child controls, need to add back
                // deducted space available in calling dialog
                control.Width += this.errorProvider1.Icon.Width;
            }
        }

        /// <summary>
        /// Checks the trimmed name with PredictiveModelingUtilities.IsValidModelName and lowers
        /// IsValid when the result is not Valid. With showErrors false the verdict still counts but
        /// no icon appears. The optional second check, used only from Ok, also rejects a new name
        /// that equals an existing data function name.
        /// </summary>
        private void ValidateNameTextBox(bool showErrors, bool checkForExistingModelsWithSameName = false)
        {
            string predictiveModelingName = this.nameTextBox.Text.Trim();
            PredictiveModelingUtilities.ModelNameValidity validity =
                PredictiveModelingUtilities.IsValidModelName(predictiveModelingName);

            // Each known invalid outcome maps to its own localized message. An outcome other than
            // the three handled here still fails validation but sets no icon.
            if (validity != PredictiveModelingUtilities.ModelNameValidity.Valid)
            {
                if (showErrors)
                {
                    if (validity == PredictiveModelingUtilities.ModelNameValidity.Empty)
                    {
                        // string comes from localization
                        SetErrorForControl(this.nameTextBox,
                            Properties.Resources.PredictiveModelingDialog_ModelName_TextBox_ValidationError_Empty);
                    }
                    else if (validity == PredictiveModelingUtilities.ModelNameValidity.InvalidChars)
                    {
                        // string comes from localization
                        SetErrorForControl(this.nameTextBox,
                            Properties.Resources.PredictiveModelingDialog_ModelName_TextBox_ValidationError_InvalidChars);
                    }
                    else if (validity == PredictiveModelingUtilities.ModelNameValidity.StartsWithNumber)
                    {
                        // string comes from localization
                        SetErrorForControl(this.nameTextBox,
                            Properties.Resources.PredictiveModelingDialog_ModelName_TextBox_ValidationError_StartsWithNumber);
                    }
                }
            }
            else
            {
                // valid name
                this.ClearErrorForControl(this.nameTextBox);
            }

            // even if empty is invalid, this.IsValid still true if the error should not be displayed by now
            this.IsValid &= (validity == PredictiveModelingUtilities.ModelNameValidity.Valid);

            // do additional check for existing modeling name, but using a warning message only
            if (checkForExistingModelsWithSameName && this.IsValid)
            {
                // when editing an existing model, and the name doesn't change, it is considered valid
                if (!string.Equals(predictiveModelingName, this.promptModel.ModelingName, StringComparison.Ordinal))
                {
                    // compare against existing data functions
                    foreach (DataFunction df in this.document.Data.DataFunctions)
                    {
                        // Looks for an exact ordinal match among all data functions in the
                        // document and stops at the first match. This check runs only when the
                        // name differs from the one the model was opened with, so saving an edited
                        // model under its own name is not flagged.
                        if (string.Equals(df.Name, predictiveModelingName, StringComparison.Ordinal))
                        {
                            // Message boxes mirror their layout when the dialog is right-to-left.
                            // Otherwise no extra options are passed.
                            MessageBoxOptions rightToLeft =
                                (RightToLeft == RightToLeft.Yes) ? (MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) : 0;

                            // name match even if right to left
                            MessageBox.Show(
                                Properties.Resources.PredictiveModelingDialog_ModelName_TextBox_ValidationError_SameAsExisting,
                                // string comes from localization
                                Properties.Resources.PredictiveModelingDialog_SameNameAsExistingModel_Dialog_Title,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1,
                                rightToLeft);

                            // The message box appears whether or not showErrors is set; only the
                            // icon on the name box depends on it. IsValid is cleared in both
                            // cases, so Ok returns false.
                            if (showErrors)
                            {
                                this.SetErrorForControl(nameTextBox, Properties.Resources.PredictiveModelingDialog_ModelName_TextBox_ValidationError_SameAsExisting);
                            }

                            this.IsValid = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires a data table selection. An empty or non-string selection lowers IsValid and
        /// flags the combo box when showErrors is set.
        /// </summary>
        private void ValidateSourceDataTableComboBox(bool showErrors)
        {
            bool emptyDataTable = string.IsNullOrEmpty(this.dataTableComboBox.SelectedItem as string);

            if (emptyDataTable)
            {
                if (showErrors)
                {
                    // string comes from localization
                    SetErrorForControl(this.dataTableComboBox,
                        Properties.Resources.PredictiveModelingDialog_DataTable_ComboBox_ValidationError_Empty);
                }
            }
            else
            {
                // valid selection
                ClearErrorForControl(this.dataTableComboBox);
            }

            // even if table is empty and invalid, this.IsValid is still true if the error should not be displayed by now
            IsValid &= (!emptyDataTable);
        }

        /// <summary>
        /// Asks HasCountLessThan(MaxResponseLevels) on the distinct values of the selected response
        /// column. With no response column selected it returns false, so logistic regression
        /// without a response counts as invalid.
        /// </summary>
        private bool ResponseColumnHasValidLevelCount()
        {
            bool valid = false;
            DataColumn column = GetSelectedResponseColumn();

            if (column != null)
            {
                valid = column.DistinctValues.HasCountLessThan(MaxResponseLevels);
            }
            return valid;
        }

        /// <summary>
        /// Only logistic regression constrains the response column here: the column must pass
        /// ResponseColumnHasValidLevelCount. The same result decides whether the response level box
        /// is enabled. ValidateControls runs after the per-method settings in
        /// ModelMethodComboBox_SelectedIndexChanged, so this value overrides theirs.
        /// </summary>
        private void ValidateSourceResponseColumnComboBox(bool showErrors)
        {
            bool isLogisticRegressionMethod = false;
            bool isRpartMethod = false;
            string selectedMethod = GetSelectedModelingMethod();

            if (!string.IsNullOrEmpty(selectedMethod))
            {
                // The method is recognised by comparing the selected text with the localized
                // descriptions while ignoring case, as elsewhere in this dialog.
                if (selectedMethod.Equals(ModelingMethod.LogisticRegression.GetLocalizedDescription(),
                    StringComparison.OrdinalIgnoreCase))
                {
                    isLogisticRegressionMethod = true;
                }

                if (selectedMethod.Equals(ModelingMethod.ClassificationTree.GetLocalizedDescription(),
                    StringComparison.OrdinalIgnoreCase))
                {
                    isRpartMethod = true;
                }
            }

            bool validResponse = true;    // start by assuming a valid response selection
            // if logistic regression has been selected, the response level combobox will be enabled and
            // we'll attempt to populate it when response column selection changes - as long as it contains
            // less than MaxResponseLevels distinct values
            if (isLogisticRegressionMethod)
            {
                validResponse = ResponseColumnHasValidLevelCount();
            }
            // A classification tree always disables level selection. For the other methods the box
            // stays enabled unless logistic regression failed the level-count check.
            this.responseLevelComboBox.Enabled = (validResponse && !isRpartMethod);

            if (!validResponse)
            {
                if (showErrors)
                {
                    // string comes from localization
                    string err = string.Format(CultureInfo.CurrentCulture,
                        Properties.Resources.PredictiveModelingDialog_PopulateResponseLevelList_TooManyResponseLevels_Message,
                        MaxResponseLevels);
                    // The error goes on the response column box rather than the level box, because
                    // the column choice is what must change.
                    SetErrorForControl(this.responseColumnComboBox, err);
                }
            }
            else
            {
                ClearErrorForControl(this.responseColumnComboBox);
            }
            // even if response is invalid, this.IsValid is still true if the error should not be displayed by now
            IsValid &= validResponse;
        }

        /// <summary>
        /// Tests whether the text left of the first tilde reappears on its right. Spaces are
        /// removed from both parts, the right part keeps the tilde itself, and an ordinal substring
        /// search decides. Example: `y` ~ `x` + `y` gives a left part of `y` and a right part of
        /// ~`x`+`y`, which contains it, so the result is true. It is called only when the formula
        /// contains a tilde; an empty formula returns false.
        /// </summary>
        private bool IsResponseColumnPartOfPredictors()
        {
            bool result = false;
            string expression = this.formulaExpressionTextBox.Text.Trim();
            if (!string.IsNullOrEmpty(expression))
            {
                int idx = expression.IndexOf("~", StringComparison.CurrentCultureIgnoreCase);
                string responseColumnName = expression.Substring(0, idx).ReplaceOrdinal(" ", string.Empty);
                result = expression.Substring(idx, expression.Length - idx).ReplaceOrdinal(" ", string.Empty)
                    .ContainsOrdinal(responseColumnName);
            }
            return result;
        }

        /// <summary>
        /// A formula passes when it is non-empty, contains a tilde that is neither its first nor
        /// its last character, and its response does not reappear among the predictors. On failure
        /// the message follows the first matching cause: empty, then response-in-predictors, then
        /// bad syntax for everything else. Example: ~ `x` fails as bad syntax, and so does `y` ~
        /// alone, because trimming leaves the tilde last.
        /// </summary>
        private void ValidateFormulaExpressionTextBox(bool showErrors)
        {
            bool responseColumnInPredictors = false;
            string expression = this.formulaExpressionTextBox.Text.Trim();

            bool emptyExpression = expression.Length <= 0;
            bool containsTilde = expression.ContainsOrdinal("~");
            bool startsWithOrEndsWithTilde = (expression.StartsWith("~", StringComparison.OrdinalIgnoreCase)) ||
                                             (expression.EndsWith("~", StringComparison.OrdinalIgnoreCase));
            // The response check needs a tilde to split on, so it is skipped for formulas without
            // one; those fail on containsTilde instead.
            if (containsTilde)
            {
                responseColumnInPredictors = IsResponseColumnPartOfPredictors();
            }

            // must contain a non-empty left and right side with the response
            // column appearing only once on the left, and at least one of the
            // predictor columns on the right (so at least two distinct column names)
            bool validExpression = !emptyExpression &&
                                     containsTilde &&
                                    !startsWithOrEndsWithTilde &&
                                    !responseColumnInPredictors;

            if (!validExpression)
            {
                if (showErrors)
                {
                    if (emptyExpression)
                    {
                        // string comes from localization
                        SetErrorForControl(this.formulaExpressionTextBox,
                            Properties.Resources.PredictiveModelingDialog_Formula_TextBox_ValidationError_Empty);
                    }
                    else if (responseColumnInPredictors)
                    {
                        // string comes from localization
                        SetErrorForControl(this.formulaExpressionTextBox,
                            Properties.Resources.PredictiveModelingDialog_Formula_TextBox_ValidationError_ResponseInPredictors);
                    }
                    else
                    {
                        // string comes from localization
                        SetErrorForControl(this.formulaExpressionTextBox,
                            Properties.Resources.PredictiveModelingDialog_Formula_TextBox_ValidationError_BadSyntax);
                    }
                }
            }
            else
            {
                // valid name
                ClearErrorForControl(this.formulaExpressionTextBox);
            }
            // even if formula is invalid, this.IsValid is still true if the error should not be displayed by now
            IsValid &= validExpression;
        }

        /// <summary>
        /// IsValid is reset to true here and each check can only AND it down, so the result
        /// reflects all four checks together. Every check runs even after an earlier one fails,
        /// which keeps each control's icon current. showErrors defaults to false, so a bare call,
        /// as at the end of Load, computes validity without showing icons.
        /// </summary>
        private void ValidateControls(bool showErrors = false)
        {
            // assume valid until proven otherwise
            IsValid = true;

            // put the tests in order of how the end user usually proceeds for a quick flow through the dialog
            ValidateNameTextBox(showErrors);
            ValidateSourceDataTableComboBox(showErrors);
            ValidateSourceResponseColumnComboBox(showErrors);
            ValidateFormulaExpressionTextBox(showErrors);
        }

        /// <summary>
        /// Picks the help topic from the modeling type and the current tab: the first tab gets one
        /// id and any other tab gets the second. For a modeling type other than the two handled,
        /// the result is null.
        /// </summary>
        private string GetDialogHelpContext()
        {
            string helpTopic = null;

            switch (this.promptModel.ModelingType)
            {
                case ModelingType.RegressionModeling:
                    // dialog has two tabs
                    helpTopic = (dialogTabControl.SelectedIndex == 0) ? "315001" : "315002";
                    break;
                case ModelingType.ClassificationModeling:
                    // dialog has two tabs
                    helpTopic = (dialogTabControl.SelectedIndex == 0) ? "315003" : "315004";
                    break;
            }

            return helpTopic;
        }

        /// <summary>
        /// Looks up the selected table name in the document and returns null when nothing is
        /// selected.
        /// </summary>
        private Elteno.Dxp.Data.DataTable GetSelectedDataTable()
        {
            Elteno.Dxp.Data.DataTable table = null;
            string tableName = this.dataTableComboBox.SelectedItem as string;
            if (!string.IsNullOrEmpty(tableName))
            {
                table = this.document.Data.Tables[tableName];
            }
            return table;
        }

        private string GetSelectedModelingMethod()
        {
            return this.modelMethodComboBox.SelectedItem as string;
        }

        /// <summary>
        /// Resolves the selected response column within the currently selected table and returns
        /// null when no response column is selected.
        /// </summary>
        private Elteno.Dxp.Data.DataColumn GetSelectedResponseColumn()
        {
            Elteno.Dxp.Data.DataColumn column = null;
            string columnName = this.responseColumnComboBox.SelectedItem as string;
            if (!string.IsNullOrEmpty(columnName))
            {
                column = this.GetSelectedDataTable().Columns[columnName];
            }
            return column;
        }

        private string GetSelectedResponseLevel()
        {
            string level = this.responseLevelComboBox.SelectedItem as string;
            return level;
        }

        /// <summary>
        /// Refills the response column list for the given table, with two flags set from the
        /// selected method. Linear regression and regression tree request the temporary response
        /// column, and logistic regression and classification tree turn off date parts. With no
        /// method selected, both keep their defaults: no temporary response, date parts included.
        /// </summary>
        private void PopulateResponseColumnList(Elteno.Dxp.Data.DataTable table)
        {
            // specifies whether a temporary response column has to be added
            // for binning together numeric data needed for local regression
            bool useTemporaryResponse = false;
            bool includeDateParts = true;

            string methodItem = GetSelectedModelingMethod();
            if (!string.IsNullOrEmpty(methodItem))
            {
                if (methodItem.Equals(ModelingMethod.LinearRegression.GetLocalizedDescription(),
                    StringComparison.OrdinalIgnoreCase) ||
                    methodItem.Equals(ModelingMethod.RegressionTree.GetLocalizedDescription(),
                    StringComparison.OrdinalIgnoreCase))
                {
                    useTemporaryResponse = true;
                }
                // if Logistic or Rpart were selected, we are done to display all non-datetime columns
                else if (methodItem.Equals(ModelingMethod.LogisticRegression.GetLocalizedDescription(),
                    StringComparison.OrdinalIgnoreCase) ||
                    methodItem.Equals(ModelingMethod.ClassificationTree.GetLocalizedDescription(),
                    StringComparison.OrdinalIgnoreCase))
                {
                    includeDateParts = false;
                }
            }

            PredictivesUISupport.PopulateColumnDropList(this.responseColumnComboBox, table,
                useTemporaryResponse, includeDateParts, true, false);

            // When the refilled list is empty, the response handler is called directly, so the
            // formula prefix, the levels and the predictor selector are rebuilt for an empty
            // response too.
            if (responseColumnComboBox.Items.Count == 0)
            {
                this.ResponseColumnComboBoxSelectedIndexChanged(null, null);
            }
        }

        /// <summary>
        /// Uses the same column source as the response list, and passes true in the positions where
        /// PopulateResponseColumnList passes its temporary-response and date-part flags, whatever
        /// the method.
        /// </summary>
        private void PopulateWeightsColumnList(Elteno.Dxp.Data.DataTable table)
        {
            PredictivesUISupport.PopulateColumnDropList(this.weightsColumnComboBox, table, true, true, true, false);
        }

        /// <summary>
        /// Derives a default maximum depth from the minimum split: one third of it, rounded, and at
        /// least 1. It then selects the item whose text parses to exactly that number. Example: a
        /// minimum split of 20 gives 6.67, rounded to 7, so item 7 is selected if present; a split
        /// of 1 rounds to 0 and is raised to 1. If the text does not parse or no item matches, the
        /// selection stays as it is.
        /// </summary>
        private void InitializeMaximumDepth()
        {
            // this check is imporoant in the special case when the combo box changes the
            // max depth and then user navigates back to modeling name; don't want to stop the
            // dynamic updating then
            if (changedMaximumDepth)
            {
                return;
            }

            // tries to identify the value in the combo closest to 1/3 of minimumSplit
            int intValue;
            if (!Int32.TryParse(this.minimumSplitTextBox.Text.Trim(), out intValue))
            {
                return;
            }

            int maxIndex = this.maximumDepthComboBox.Items.Count;
            // targetValue must be computed before the loop, because intValue is reused below as
            // the parse target for each item.
            int targetValue = Convert.ToInt32(Math.Max(1, Math.Round((double)(intValue) / 3.0)));
            int selectionIndex = -1;
            for (int i = 0; i < maxIndex; ++i)
            {
                if ((Int32.TryParse(this.maximumDepthComboBox.Items[i] as string, out intValue)))
                {
                    if (intValue == targetValue)
                    {
                        selectionIndex = i;
                        break;
                    }
                }
            }

            if (selectionIndex >= 0)
            {
                this.maximumDepthComboBox.SelectedIndex = selectionIndex;
            }
        }

        /// <summary>
        /// Points the predictor selector at the selected table, with Name and DataType headers, and
        /// clears its search text before applying the method-specific filter. With no table
        /// selected it does nothing, and the selector keeps its previous table.
        /// </summary>
        private void PopulatePredictorColumnList()
        {
            Elteno.Dxp.Data.DataTable table = this.GetSelectedDataTable();
            if (table == null)
            {
                return;
            }

            // Keys name the column properties shown as headers, and the values are their localized
            // captions.
            Dictionary<string, string> predictorColumnSelectorHeaders = new Dictionary<string, string>();
            predictorColumnSelectorHeaders.Add("Name", Properties.Resources.DataColumnProperty_Name);
            predictorColumnSelectorHeaders.Add("DataType", Properties.Resources.DataColumnProperty_DataType);

            predictorColumnSelector.ResetSearchPattern();
            predictorColumnSelector.DataTable = table;
            predictorColumnSelector.SetColumnProperties(predictorColumnSelectorHeaders);
            predictorColumnSelector.ShowHeader = true;
            predictorColumnSelector.ShowHierarchies = false;

            ExcludeAnyPreditorColumns(table);
        }

        /// <summary>
        /// Builds a list of selector items and passes it to SetFilter. An empty filter is applied
        /// first, before GetItems reads the selector's items. With no method selected nothing more
        /// happens, and that empty filter stays in place.
        /// </summary>
        private void ExcludeAnyPreditorColumns(Elteno.Dxp.Data.DataTable table)
        {
            List<DataTableItem> filterList = new List<DataTableItem>();
            this.predictorColumnSelector.SetFilter(new List<DataTableItem>());
            IList<DataTableItem> origItems = this.predictorColumnSelector.GetItems();
            string selectedMethod = GetSelectedModelingMethod();

            // For the two tree methods, the list first receives every item whose bare column name
            // is absent from the names GetColumnDropListNames returns for the table. For the other
            // methods this step adds nothing.
            if (!string.IsNullOrEmpty(selectedMethod))
            {
                // Logistic regression and Rpart allow all non-datetime both for response and predictors
                // Local regression allows only one string column and no datetime columns for both response and predictors
                // Linear regression allows only numeric or date/time columns for both response and predictors
                if (selectedMethod.Equals(ModelingMethod.RegressionTree.GetLocalizedDescription(), StringComparison.OrdinalIgnoreCase) ||
                    selectedMethod.Equals(ModelingMethod.ClassificationTree.GetLocalizedDescription(), StringComparison.OrdinalIgnoreCase))
                {
                    bool excludeDateParts = false;
                    string[] responseColumnList =
                        PredictivesUISupport.GetColumnDropListNames(table, false, excludeDateParts, true, false);

                    foreach (DataTableItem item in origItems)
                    {
                        // exlude from the selector any columns that appear in the response columnlist
                        if (Array.IndexOf(responseColumnList,
                            // magently hacking out the table name to yield the column name only
                            ((item.Expression).ToString().ReplaceOrdinal("[" + table.Name + "].[", string.Empty).ReplaceOrdinal("]", string.Empty))) == -1)
                        {
                            // The bare name is found by deleting the [table].[ prefix and the
                            // closing brackets from the item expression. Example: [T].[Price] in
                            // table T becomes Price.
                            filterList.Add(item);
                        }
                    }
                }

                // finally also exclude from the selector the actual column that is currently selected as the Response
                // (so end user cannot pick the Response column as the Predictor - almost every modeling package gets confused with this)
                string responseColumnToExcludeFromPredictors = "[" + responseColumnComboBox.Text + "]";
                // Then, for any selected method, each item whose expression contains the response
                // combo's displayed text in brackets is added. Example: response Price gives
                // [Price], which matches the expression [T].[Price].
                foreach (DataTableItem item in origItems)
                {
                    // exlude from the selector any columns that appear in the response columnlist
                    if (((item.Expression).ToString()).ContainsOrdinal(responseColumnToExcludeFromPredictors))
                    {
                        filterList.Add(item);
                    }
                }

                // set the new filtered list as the new Selector list
                this.predictorColumnSelector.SetFilter(filterList);


            }
        }

        /// <summary>
        /// Fills level choices for logistic regression only. The list is cleared first and then
        /// left empty for any other method, for a null column, or for a column that fails the
        /// level-count check. Otherwise each distinct value is added in string form and the first
        /// is selected, which fires ResponseLevelComboBox_SelectedIndexChanged. The count check
        /// reads the response combo box rather than the argument, so callers pass the column of the
        /// current selection.
        /// </summary>
        private void PopulateResponseLevelList(Elteno.Dxp.Data.DataColumn column)
        {
            this.responseLevelComboBox.Items.Clear();

            bool populateLevels = false;
            string selectedMethod = GetSelectedModelingMethod();
            if (!string.IsNullOrEmpty(selectedMethod) &&
                selectedMethod.Equals(ModelingMethod.LogisticRegression.GetLocalizedDescription(), StringComparison.OrdinalIgnoreCase))
            {
                populateLevels = true;
            }

            // all other modeling methods with something else selected on this list will move on here with the combobox remaining empty
            if (!populateLevels)
            {
                return;
            }

            // Logistic Regression passed us a data column ref that could be null if empty string in combobox
            if (column == null)
            {
                return;
            }

            if (!this.ResponseColumnHasValidLevelCount())
            {
                return;
            }

            foreach (var value in column.DistinctValues)
            {
                this.responseLevelComboBox.Items.Add(value.ToString());
            }

            if (this.responseLevelComboBox.Items.Count > 0)
            {
                this.responseLevelComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Each modeling type offers linear or logistic regression at index 0 and the matching tree
        /// at index 1. Load and ModelMethodHelpButton_Click both depend on this index layout. Any
        /// other modeling type leaves the list untouched.
        /// </summary>
        private void PopulateModelingMethodList()
        {
            switch (this.promptModel.ModelingType)
            {
                case ModelingType.RegressionModeling:
                    this.modelMethodComboBox.Items.Clear();
                    this.modelMethodComboBox.Items.Add(ModelingMethod.LinearRegression.GetLocalizedDescription());
                    this.modelMethodComboBox.Items.Add(ModelingMethod.RegressionTree.GetLocalizedDescription());
                    break;
                case ModelingType.ClassificationModeling:
                    this.modelMethodComboBox.Items.Clear();
                    this.modelMethodComboBox.Items.Add(ModelingMethod.LogisticRegression.GetLocalizedDescription());
                    this.modelMethodComboBox.Items.Add(ModelingMethod.ClassificationTree.GetLocalizedDescription());
                    break;
            }
        }

        /// <summary>
        /// Clears before adding so repeated calls do not duplicate names. The selection is lost as
        /// well, and the caller must restore it, as Load does.
        /// </summary>
        private void PopulateDataTableList()
        {
            this.dataTableComboBox.Items.Clear();

            IList<string> tableNames = PredictiveModelingUtilities.GetDataTableNamesForDropList(this.document);

            foreach (string name in tableNames)
            {
                this.dataTableComboBox.Items.Add(name);
            }
        }

        #endregion Private Methods

        #region Events and Handlers

        /// <summary>
        /// Revalidates the whole dialog on each keystroke. Icons become visible only once Load has
        /// finished.
        /// </summary>
        private void NameTextBoxTextChanged(object sender, EventArgs e)
        {
            this.ValidateControls(!initializingDialog);
        }

        /// <summary>
        /// Formula edits, including text written by other handlers, revalidate the whole dialog in
        /// the same way.
        /// </summary>
        private void FormulaExpressionTextBoxTextChanged(object sender, EventArgs e)
        {
            this.ValidateControls(!initializingDialog);
        }

        // depending on the modeling method selection, fine tune controls

        private void ModelMethodComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reconfigures the dialog for the selected method. Each branch sets weights
            // availability, response level availability and which option panel shows:
            // optionsPanel1 holds the tree settings, and optionsPanel2 holds iterations and
            // tolerance. Every branch then calls the response column handler, which rebuilds the
            // formula prefix, the levels and the predictor filter for the new method.
            string methodItem = GetSelectedModelingMethod();

            // start by making all enabled and visible, sort out what to disable/hide below
            this.transformationComboBox.Enabled = true;

            if (!string.IsNullOrEmpty(methodItem))
            {
                if (methodItem.Equals(ModelingMethod.LinearRegression.GetLocalizedDescription(),
                    StringComparison.OrdinalIgnoreCase))
                {
                    // allow weights
                    this.useWeightsColumnCheckBox.Enabled = true;
                    // The weights combo starts disabled even where weights are allowed;
                    // UseWeightsColumnCheckBox_CheckedChanged enables it when the check box
                    // changes.
                    this.weightsColumnComboBox.Enabled = false;
                    // allow all
                    this.responseLevelComboBox.Enabled = true;
                    this.responseLevelHelpButton.Enabled = true;
                    this.optionsPanel1.Visible = false;
                    this.optionsPanel2.Visible = false;
                    ResponseColumnComboBoxSelectedIndexChanged(null, null);
                }
                else if (methodItem.Equals(ModelingMethod.RegressionTree.GetLocalizedDescription(),
                    StringComparison.OrdinalIgnoreCase))
                {
                    // local regression doesn't support weights
                    this.useWeightsColumnCheckBox.Checked = false;
                    // The box is unticked before it is disabled, so UpdateSettings stores an empty
                    // weights column for this method.
                    this.useWeightsColumnCheckBox.Enabled = false;
                    this.weightsColumnComboBox.Enabled = false;
                    this.responseLevelComboBox.Enabled = true;
                    this.responseLevelHelpButton.Enabled = true;
                    // default transformation is "no transformation"
                    this.optionsPanel1.Visible = true;
                    this.optionsPanel2.Visible = false;
                    // Trees are locked to the first transformation item, so
                    // AddToExpressionButton_Click applies that item while one of these methods is
                    // selected.
                    this.transformationComboBox.SelectedIndex = 0;
                    this.transformationComboBox.Enabled = false;
                    // and reset the response column combobox
                    ResponseColumnComboBoxSelectedIndexChanged(null, null);
                }
                else if (methodItem.Equals(ModelingMethod.LogisticRegression.GetLocalizedDescription(),
                    StringComparison.OrdinalIgnoreCase))
                {
                    // logit regression uses weights
                    this.useWeightsColumnCheckBox.Enabled = true;
                    this.weightsColumnComboBox.Enabled = false;
                    // must populate the list of levels for the current response column
                    this.responseLevelComboBox.Enabled = true;
                    this.responseLevelHelpButton.Enabled = true;
                    this.optionsPanel1.Visible = false;
                    this.optionsPanel2.Visible = true;
                    // this is done within the ResponseColumnComboBoxSelectedIndexChanged method below
                    this.ResponseColumnComboBoxSelectedIndexChanged(null, null);
                }
                else if (methodItem.Equals(ModelingMethod.ClassificationTree.GetLocalizedDescription(),
                    StringComparison.OrdinalIgnoreCase))
                {
                    // Rpart does not come with support for weights
                    this.useWeightsColumnCheckBox.Checked = false;
                    this.useWeightsColumnCheckBox.Enabled = false;
                    this.weightsColumnComboBox.Enabled = false;
                    // Rpart does not allow the user to enter the level value
                    this.responseLevelComboBox.Enabled = false;
                    this.responseLevelHelpButton.Enabled = false;
                    // default transformation is "no transformation"
                    this.optionsPanel1.Visible = true;
                    this.optionsPanel2.Visible = false;
                    this.transformationComboBox.SelectedIndex = 0;
                    this.transformationComboBox.Enabled = false;
                    // and reset the response column combobox
                    ResponseColumnComboBoxSelectedIndexChanged(null, null);
                }
            }
            // This runs after the response handler has already validated, so the final IsValid and
            // the level box state reflect the method just chosen.
            this.ValidateControls(!initializingDialog);
        }

        private void ModelMethodHelpButton_Click(object sender, EventArgs e)
        {
            string helpTopic = null;

            // The topic depends on the method index and the modeling type. An index outside 0 and
            // 1, such as -1 with nothing selected, shows no help.
            switch (modelMethodComboBox.SelectedIndex)
            {
                case 0: // first modeling method selected
                    helpTopic = (promptModel.ModelingType == ModelingType.RegressionModeling) ? "315015" : "315017";
                    break;
                case 1: // second modeling method selected
                    helpTopic = (promptModel.ModelingType == ModelingType.RegressionModeling) ? "315016" : "315018";
                    break;
            }

            if (!string.IsNullOrEmpty(helpTopic))
            {
                // TopicId and the help keyword point at the method topic only while ShowHelp runs.
                // Afterwards they are set back to the tab-based topic from GetDialogHelpContext,
                // so later help requests use the dialog's own topic.
                this.TopicId = helpTopic;
                this.helpProvider1.SetHelpNavigator(this, HelpNavigator.TopicId);
                this.helpProvider1.SetHelpKeyword(this, helpTopic);
                Help.ShowHelp(this,
                    this.helpProvider1.HelpNamespace,
                    this.helpProvider1.GetHelpNavigator(this),
                    this.helpProvider1.GetHelpKeyword(this));
                this.TopicId = GetDialogHelpContext();
                this.helpProvider1.SetHelpKeyword(this, this.TopicId);
            }
        }

        private void DataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A table change refills the response and weights lists for that table. If the
            // selection resolves to no table, the lists keep their old contents.
            Elteno.Dxp.Data.DataTable selectedTable = this.GetSelectedDataTable();
            if (selectedTable != null)
            {
                this.PopulateResponseColumnList(selectedTable);
                this.PopulateWeightsColumnList(selectedTable);
            }
            ValidateControls(!initializingDialog);
        }

        private void ResponseColumnComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the formula's left side in step with the selected response: the column is
            // escaped, backquoted and followed by a tilde, and whatever followed the first tilde
            // of the existing formula is kept. Example: formula `a` ~ `b` + `c` with new response
            // d becomes `d` ~ `b` + `c`. A formula without a tilde, such as foo, becomes `d` ~
            // foo, and an empty formula becomes just the prefix.
            string expression = this.formulaExpressionTextBox.Text.Trim();
            string selected = this.responseColumnComboBox.SelectedItem as string;
            // With no response selected, the prefix becomes an empty pair of backquotes and a
            // tilde, and the level list is left as it is.
            if (string.IsNullOrEmpty(selected))
            {
                selected = string.Empty;
            }
            else
            {
                // Refills the levels for the new column; PopulateResponseLevelList decides for
                // itself whether the current method uses levels.
                this.PopulateResponseLevelList(this.GetSelectedDataTable().Columns[selected]);
            }

            // need to wrap every column name in backquotes in case it contains spaces, etc.
            string backquotedColumnName = Localization.Format("`{0}`", PredictiveModelingUtilities.EscapeQuoteChars(selected));
            selected = backquotedColumnName;
            selected = Localization.Format("{0} ~", selected);
            // Only the first tilde counts, so any later tilde stays inside the kept right side.
            int prev = expression.IndexOfOrdinal('~');
            if (prev >= 0)
            {
                if (expression.Length > 0)
                {
                    // backquote predictor names since user may type in other non-selected columns
                    backquotedColumnName = expression.Substring(prev + 1);
                    backquotedColumnName = backquotedColumnName.Trim();
                    expression = Localization.Format("{0} {1}", selected, backquotedColumnName);
                }
                else
                {
                    expression = selected;
                }
            }
            else
            {
                backquotedColumnName = expression;
                expression = Localization.Format("{0} {1}", selected, backquotedColumnName);
            }


            // avoiding cascade changes, thus changing text on button events via this.formulaExpressionTextBox directly
            this.formulaExpressionTextBox.Text = expression;

            this.ValidateControls(!initializingDialog);

            // The predictor selector is re-filtered after the formula is rewritten, so
            // ExcludeAnyPreditorColumns sees the new response in the combo box.
            this.PopulatePredictorColumnList();
            this.previousResponseColumnName = expression;
        }

        private void ResponseLevelComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Always validates without icons, even after Load, so a level change alone never makes
            // error icons appear.
            this.ValidateControls(false);
        }

        private void ResponseLevelHelpButton_Click(object sender, EventArgs e)
        {
        }

        private void AddToExpressionButton_Click(object sender, EventArgs e)
        {
            // Appends each predictor chosen in the selector, shaped by the selected
            // transformation. The pattern is the item text after its first colon, or the whole
            // text when it has no colon, with x standing for the column. When no transformation is
            // selected, nothing is appended. The builder collects every term and the text box is
            // written once at the end.
            StringBuilder expression = new StringBuilder(this.formulaExpressionTextBox.Text);
            bool transformTheStringPredictor = false;

            IList<string> predictors = this.predictorColumnSelector.GetColumnSelection();
            Elteno.Dxp.Data.DataTable table = this.GetSelectedDataTable();

            string transformation = this.transformationComboBox.SelectedItem as string;
            foreach (string predictor in predictors)
            {
                // need to wrap every column name in backquotes in case it contains spaces, etc.
                string backquotedColumnName = Localization.Format("`{0}`", PredictiveModelingUtilities.EscapeQuoteChars(predictor));

                if (!string.IsNullOrEmpty(transformation))
                {
                    int pos = transformation.IndexOfOrdinal(':');
                    string trans = transformation.Substring(pos + 1).Trim();


                    // A string column with any pattern other than plain x is reduced to x, and one
                    // warning is shown after the loop.
                    if ((table.Columns[predictor].DataType == DataType.String) && (!trans.Equals("x", StringComparison.Ordinal)))
                    {
                        transformTheStringPredictor = true;
                        // reset to no tranformation since we are using temporary levels from the binned nums
                        trans = "x";
                    }

                    // A power becomes a polynomial term built from the text between the first
                    // caret and the next. Example: x^2 becomes poly(x, 2).
                    if (trans.ContainsOrdinal("^"))
                    {
                        string[] split = trans.Split(new string[] { "^" }, StringSplitOptions.None);
                        if (split.Length >= 2)
                        {
                            trans = "poly(x, " + split[1] + ")";
                        }
                    }
                    else if (trans.Equals("1/x", StringComparison.OrdinalIgnoreCase))
                    {
                        // The reciprocal is wrapped with the column already inserted, as in
                        // I(1/`col`). It then matches neither rule below, so it passes through
                        // unchanged.
                        trans = Localization.FormatInvariant("I(1/{0})", new object[] { backquotedColumnName });
                    }


                    // if the transformation contains x, we strip the x out and insert the backquoted column name instead
                    string expression_snippet = trans;
                    // special case if transformation was not specified in which case
                    if (trans.StartsWith("x", StringComparison.OrdinalIgnoreCase))
                    {
                        // A pattern starting with x keeps its tail after the column, so x alone
                        // gives `col`. Other patterns have each (x replaced by ( and the
                        // backquoted name, so poly(x, 2) gives poly(`col`, 2).
                        expression_snippet = backquotedColumnName;
                        expression_snippet += trans.Substring(1);
                    }
                    else
                    {
                        expression_snippet = trans.ReplaceOrdinal("(x", Localization.Format("({0}", backquotedColumnName));
                    }

                    // in case user has requested an odd function like log(x) we don't want (colname))
                    if (expression_snippet.ContainsOrdinal("(("))
                    {
                        // Doubled parentheses are collapsed by one level on each side. Example:
                        // log((x)) becomes log((`col`)) above and then log(`col`).
                        expression_snippet = expression_snippet.ReplaceOrdinal("((", "(");
                    }
                    if (expression_snippet.ContainsOrdinal("))"))
                    {
                        expression_snippet = expression_snippet.ReplaceOrdinal("))", ")");
                    }

                    // this should behave okay when entering this method under the following assumptions:
                    // 1) nothing has been entered yet in the formula textbox
                    // 2) user has typed in something in the formula textbox but is missing the '~' character altogether
                    // 3) user has typed in something ending in the '~' character and now wants to add more predictors
                    int pos2 = expression.Length - 1;
                    // Finds the last non-blank character, stopping at index 0. Example: builder
                    // `y` ~ puts pos2 on the tilde, so only a space is added, giving `y` ~ `x`. A
                    // second predictor then sees the closing backquote and gets a space and a plus
                    // sign, giving `y` ~ `x` + `z`. An empty builder leaves pos2 at -1, so only a
                    // space is added.
                    while ((pos2 > 0) && (char.IsWhiteSpace(expression[pos2])))
                    {
                        pos2--;
                    }
                    // automatically insert required one space separator
                    if (pos2 == (expression.Length - 1))
                    {
                        // Without trailing whitespace one space is appended; existing trailing
                        // spaces serve as the separator instead.
                        expression.Append(' ');
                    }
                    // automatically insert "+" separator when needed
                    if ((pos2 >= 0) && (expression[pos2] != '~') && (expression[pos2] != '+'))
                    {
                        // A plus joins terms unless the last non-blank character is already the
                        // tilde or a plus.
                        expression.Append("+ ");
                    }
                    expression.Append(expression_snippet);
                }
            }

            // Writing the text fires the formula box handler, and the validation below then shows
            // icons once the dialog has loaded.
            this.formulaExpressionTextBox.Text = expression.ToString();

            this.ValidateControls(!initializingDialog);

            // The warning comes after the formula has been written, so the user already sees the
            // plain term in place.
            if (transformTheStringPredictor)
            {
                MessageBoxOptions rightToLeft =
                    (RightToLeft == RightToLeft.Yes) ? (MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) : 0;

                MessageBox.Show(
                    // string comes from localization
                    Properties.Resources.PredictiveModelingDialog_AddPredictorToFormula_Dialog_TransformOnStringColumn_Message,
                    // string comes from localization
                    Properties.Resources.PredictiveModelingDialog_AddPredictorToFormula_Dialog_TransformOnStringColumn_Title,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1,
                    rightToLeft);
            }
        }

        private void ClearButton_Click(object sender, EventArgs e)
        {
            MessageBoxOptions rightToLeft =
                (RightToLeft == RightToLeft.Yes) ? (MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) : 0;

            // Asks for confirmation with No as the default button. Declining leaves the formula
            // unchanged, but the dialog is still revalidated.
            if (MessageBox.Show(
                Properties.Resources.PredictiveModelingDialog_ClearFormula_Dialog_Message,
                Properties.Resources.PredictiveModelingDialog_ClearFormula_Dialog_Title,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2,
                rightToLeft) == DialogResult.Yes)
            {
                this.formulaExpressionTextBox.Text = string.Empty;
                // After clearing, the response handler rebuilds the formula as just the current
                // response prefix, so the left side survives the clear.
                this.ResponseColumnComboBoxSelectedIndexChanged(sender, e);
            }
            ValidateControls(!initializingDialog);
        }

        private void MinimumSplitTextBox_Leave(object sender, EventArgs e)
        {
            // The guard is raised around InitializeMaximumDepth, so
            // MaximumDepthComboBox_SelectedIndexChanged ignores the derived depth instead of
            // treating it as a user choice. Errors are then shown regardless of the guard.
            this.initializingDialog = true;
            this.InitializeMaximumDepth();
            this.initializingDialog = false;
            this.ValidateControls(true);
        }

        private void MaximumDepthComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // this is set to false if user escaped out with the ESC key, but this event still fires
            if (this.initializingDialog)
            {
                return;
            }

            // A depth change made while the guard is down counts as the user's choice and stops
            // InitializeMaximumDepth from overriding it.
            this.changedMaximumDepth = true;
            this.ValidateControls(!initializingDialog);
        }

        private void DialogTabControlSelected(object sender, TabControlEventArgs e)
        {
            // Keeps the dialog's help topic in step with the visible tab.
            TopicId = GetDialogHelpContext();
        }

        private void UseWeightsColumnCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The weights combo follows the check box. Its selection is kept while it is disabled,
            // but UpdateSettings ignores it while the box is unchecked.
            this.weightsColumnComboBox.Enabled = this.useWeightsColumnCheckBox.Checked;
        }

        /// <summary>
        /// Initialize the dialog.
        /// </summary>
        /// <param name="sender">The object which is the source of the event.</param>
        /// <param name="e">A System.EventArgs that contains the event data.</param>
        private void PredictiveModelingDialog_Load(object sender, EventArgs e)
        {
            // some methods will attempt to set combobox selections and/or button enabling, 
            // but we want this all off for now
            this.initializingDialog = true;

            // fine tune visibilities
            generalPanel1.Visible = false;
            optionsPanel1.Visible = false;
            optionsPanel2.Visible = false;
            // generalPanel1 holds the response level controls and is shown only for classification
            // modeling. The option panels stay hidden until the method handler shows one.
            if (this.promptModel.ModelingType == ModelingType.ClassificationModeling)
            {
                generalPanel1.Visible = true;
            }

            // get default tool name or use the one from existing data function
            if (!string.IsNullOrEmpty(this.promptModel.ModelingName))
            {
                this.nameTextBox.Text = this.promptModel.ModelingName;
            }
            else
            {
                // A new model gets a default name from PredictiveModelingUtilities, computed
                // against the document.
                this.nameTextBox.Text = PredictiveModelingUtilities.GetAvailableDefaultModelName(this.document, null);
            }

            if (!string.IsNullOrEmpty(this.promptModel.ModelingComment))
            {
                this.commentTextBox.Text = this.promptModel.ModelingComment;
            }

            // Selecting a method fires ModelMethodComboBox_SelectedIndexChanged while the guard is
            // up, so panels and flags are set without icons. A method outside the four listed
            // leaves no selection.
            PopulateModelingMethodList();
            switch (this.promptModel.ModelingMethod)
            {
                case ModelingMethod.LinearRegression:
                case ModelingMethod.LogisticRegression:
                    this.modelMethodComboBox.SelectedIndex = 0;
                    break;
                case ModelingMethod.RegressionTree:
                case ModelingMethod.ClassificationTree:
                    this.modelMethodComboBox.SelectedIndex = 1;
                    break;
            }
            // The method cannot be changed while an existing model is being edited.
            this.modelMethodComboBox.Enabled = !this.promptModel.IsEditingModel;

            // by now, modeling method selection drop list has been populated

            PopulateDataTableList();
            // The stored table name comes first; if it is not in the list, nothing is selected.
            // Only when no table is stored is the document's active table tried, with the first
            // table as the last fallback.
            if (!string.IsNullOrEmpty(this.promptModel.SourceTableName))
            {
                int index = this.dataTableComboBox.FindStringExact(this.promptModel.SourceTableName);
                if (index >= 0)
                {
                    this.dataTableComboBox.SelectedIndex = index;
                }
            }
            else
            {
                if (document.ActiveDataTableReference != null)
                {
                    int index = this.dataTableComboBox.FindStringExact(this.document.ActiveDataTableReference.Name);
                    if (index >= 0)
                    {
                        this.dataTableComboBox.SelectedIndex = index;
                    }
                }

                // select first in list (if any) since user is required to pick a data table for all linear modeling
                if (this.dataTableComboBox.SelectedIndex < 0 && this.dataTableComboBox.Items.Count > 0)
                {
                    this.dataTableComboBox.SelectedIndex = 0;
                }
            }

            // by now the response and weights columns have been populated
            // do not want to populate response level - this is done above via the test for the modeling method selected
            if (!string.IsNullOrEmpty(this.promptModel.WeightsColumnName))
            {
                // A stored weights column ticks the box and selects that column, falling back to
                // the first column when it is no longer listed.
                this.useWeightsColumnCheckBox.Checked = true;
                this.weightsColumnComboBox.Enabled = true;
                int index = this.weightsColumnComboBox.FindStringExact(this.promptModel.WeightsColumnName);
                if (index >= 0)
                {
                    this.weightsColumnComboBox.SelectedIndex = index;
                }
                else if (this.weightsColumnComboBox.Items.Count > 0)
                {
                    this.weightsColumnComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                this.useWeightsColumnCheckBox.Checked = false;
                this.weightsColumnComboBox.Enabled = false;
            }

            // Selecting the stored response fires the response handler, which rewrites the formula
            // prefix and fills the levels. The stored formula set further down then replaces that
            // rewritten text.
            if (!string.IsNullOrEmpty(this.promptModel.ResponseColumnName))
            {
                int index =
                    this.responseColumnComboBox.FindStringExact(this.promptModel.ResponseColumnName);
                if (index >= 0)
                {
                    this.responseColumnComboBox.SelectedIndex = index;
                }
            }

            // The stored level can be matched only because the response selection above has filled
            // the level list.
            if (!string.IsNullOrEmpty(this.promptModel.ResponseLevel))
            {
                int index = this.responseLevelComboBox.FindStringExact(this.promptModel.ResponseLevel);
                if (index >= 0)
                {
                    this.responseLevelComboBox.SelectedIndex = index;
                }
            }

            // The saved formula overwrites what the response handler built, so an edited model
            // keeps its exact formula.
            if (!string.IsNullOrEmpty(this.promptModel.ModelingFormula))
            {
                this.formulaExpressionTextBox.Text = this.promptModel.ModelingFormula;
            }

            // Runs before the stored minimum split is copied into its box, so the derived depth
            // uses the text already there. A stored maximum depth that appears in the list then
            // takes precedence. The guard is up, so neither selection sets changedMaximumDepth.
            this.InitializeMaximumDepth();
            if (this.promptModel.MaximumDepth.HasValue)
            {
                int index = this.maximumDepthComboBox.FindStringExact(
                    this.promptModel.MaximumDepth.Value.ToString((CultureInfo.CurrentCulture)));
                if (index >= 0)
                {
                    this.maximumDepthComboBox.SelectedIndex = index;
                }
            }
            // Only values the model actually holds replace the defaults. Each is formatted with
            // the current culture, which UpdateSettings parses with.
            if (this.promptModel.MaximumIterations.HasValue)
            {
                this.maximumIterationsTextBox.Text =
                     this.promptModel.MaximumIterations.Value.ToString(CultureInfo.CurrentCulture);
            }
            if (this.promptModel.ConvergenceTolerance.HasValue)
            {
                this.convergenceToleranceTextBox.Text =
                     this.promptModel.ConvergenceTolerance.Value.ToString(CultureInfo.CurrentCulture);
            }
            if (this.promptModel.MinimumSplit.HasValue)
            {
                this.minimumSplitTextBox.Text =
                     this.promptModel.MinimumSplit.Value.ToString(CultureInfo.CurrentCulture);
            }
            if (promptModel.ComplexityParameter.HasValue)
            {
                this.complexityParameterTextBox.Text =
                     this.promptModel.ComplexityParameter.Value.ToString(CultureInfo.CurrentCulture);
            }
            if (this.promptModel.CrossValidationGroupSize.HasValue)
            {
                this.crossValidationGroupSizeTextBox.Text =
                     this.promptModel.CrossValidationGroupSize.Value.ToString(CultureInfo.CurrentCulture);
            }

            // Starts each session with the first transformation item selected.
            this.transformationComboBox.SelectedIndex = 0;

            this.ValidateControls();            // no visible reports of errors yet at this point
            this.nameTextBox.Select();

            this.initializingDialog = false;    // don't take any verbose action going forward

        }

        #endregion Events and Handlers

        #region Code for the Windows Forms Designer

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        private Label nameLabel;
        /// <summary>
        /// Holds the model formula; every change to its text triggers full validation through
        /// FormulaExpressionTextBoxTextChanged.
        /// </summary>
        private Elteno.Dxp.Forms.Application.MultilineTextbox formulaExpressionTextBox;
        private TextBox convergenceToleranceTextBox;
        private Panel generalPanel1;
        private ComboBox responseLevelComboBox;
        private Label responseLevelLabel;
        private Button responseLevelHelpButton;
        private ToolTip toolTip1;
        private Label maxIterationsLabel;
        private Panel optionsPanel2;
        private TextBox maximumIterationsTextBox;
        private Label convergenceToleranceLabel;
        private Button clearButton;
        private Panel optionsPanel1;
        /// <summary>
        /// Drop-down list of depth values loaded from resources. InitializeMaximumDepth and
        /// UpdateSettings parse the item text as integers.
        /// </summary>
        private ComboBox maximumDepthComboBox;
        private Label crossValidationGroupSizeLabel;
        private TextBox crossValidationGroupSizeTextBox;
        private Label complexityParameterLabel;
        private TextBox complexityParameterTextBox;
        private TextBox minimumSplitTextBox;
        private Label maxDepthLabel;
        private Label minimumSplitLabel;
        private ComboBox weightsColumnComboBox;
        private TextBox nameTextBox;
        private TabPage optionsTabPage;
        private Label predictorColumnsLabel;
        private TabPage generalTabPage;
        private Label formulaExpressionLabel;
        private Button addToExpressionButton;
        private ComboBox responseColumnComboBox;
        private Label responseColumnLabel;
        /// <summary>
        /// Its selected index chooses between the two help topics in GetDialogHelpContext.
        /// </summary>
        private TabControl dialogTabControl;
        private Button modelMethodHelpButton;
        private ComboBox dataTableComboBox;
        private ComboBox modelMethodComboBox;
        private Label dataTableLabel;
        private TextBox commentTextBox;
        private Label modelMethodLabel;
        private Label commentLabel;
        /// <summary>
        /// Multi-select column picker for predictors. ExcludeAnyPreditorColumns filters its items
        /// per method, and AddToExpressionButton_Click reads its selection.
        /// </summary>
        private Elteno.Dxp.Forms.Visuals.DataViewColumnSelector predictorColumnSelector;
        /// <summary>
        /// Shared by all validation checks; SetErrorForControl and ClearErrorForControl adjust
        /// control widths around its icon.
        /// </summary>
        private ErrorProvider errorProvider1;
        private DxpHelpProvider helpProvider1;
        /// <summary>
        /// Transformation patterns loaded from resources; AddToExpressionButton_Click uses the part
        /// after the colon.
        /// </summary>
        private ComboBox transformationComboBox;
        private CheckBox useWeightsColumnCheckBox;

        /// <summary>
        /// Default constructor for page.
        /// </summary>
        public PredictiveModelingDialog()
        {
            this.changedMaximumDepth = false;
            this.initializingDialog = false;

            // Builds the controls first, because the default values below are written into text
            // boxes it creates.
            InitializeComponent();
            // Default convergence tolerance and complexity parameter are written with the current
            // culture, which UpdateSettings parses with. Load replaces them when the model stores
            // its own values.
            float convergenceTolerance = 1.0E-4f;
            this.convergenceToleranceTextBox.Text = convergenceTolerance.ToString(CultureInfo.CurrentCulture);

            float complexityParameter = 0.01f;
            complexityParameterTextBox.Text = complexityParameter.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PredictiveModelingDialog));
            this.nameLabel = new System.Windows.Forms.Label();
            this.convergenceToleranceTextBox = new System.Windows.Forms.TextBox();
            this.generalPanel1 = new System.Windows.Forms.Panel();
            this.responseLevelComboBox = new System.Windows.Forms.ComboBox();
            this.responseLevelLabel = new System.Windows.Forms.Label();
            this.responseLevelHelpButton = new System.Windows.Forms.Button();
            this.maxIterationsLabel = new System.Windows.Forms.Label();
            this.optionsPanel2 = new System.Windows.Forms.Panel();
            this.maximumIterationsTextBox = new System.Windows.Forms.TextBox();
            this.convergenceToleranceLabel = new System.Windows.Forms.Label();
            this.clearButton = new System.Windows.Forms.Button();
            this.optionsPanel1 = new System.Windows.Forms.Panel();
            this.maximumDepthComboBox = new System.Windows.Forms.ComboBox();
            this.crossValidationGroupSizeLabel = new System.Windows.Forms.Label();
            this.crossValidationGroupSizeTextBox = new System.Windows.Forms.TextBox();
            this.complexityParameterLabel = new System.Windows.Forms.Label();
            this.complexityParameterTextBox = new System.Windows.Forms.TextBox();
            this.minimumSplitTextBox = new System.Windows.Forms.TextBox();
            this.maxDepthLabel = new System.Windows.Forms.Label();
            this.minimumSplitLabel = new System.Windows.Forms.Label();
            this.formulaExpressionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.weightsColumnComboBox = new System.Windows.Forms.ComboBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.optionsTabPage = new System.Windows.Forms.TabPage();
            this.useWeightsColumnCheckBox = new System.Windows.Forms.CheckBox();
            this.predictorColumnsLabel = new System.Windows.Forms.Label();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.transformationComboBox = new System.Windows.Forms.ComboBox();
            this.predictorColumnSelector = new Elteno.Dxp.Forms.Visuals.DataViewColumnSelector();
            this.formulaExpressionLabel = new System.Windows.Forms.Label();
            this.addToExpressionButton = new System.Windows.Forms.Button();
            this.responseColumnComboBox = new System.Windows.Forms.ComboBox();
            this.responseColumnLabel = new System.Windows.Forms.Label();
            this.dialogTabControl = new System.Windows.Forms.TabControl();
            this.modelMethodHelpButton = new System.Windows.Forms.Button();
            this.dataTableComboBox = new System.Windows.Forms.ComboBox();
            this.modelMethodComboBox = new System.Windows.Forms.ComboBox();
            this.dataTableLabel = new System.Windows.Forms.Label();
            this.commentTextBox = new System.Windows.Forms.TextBox();
            this.modelMethodLabel = new System.Windows.Forms.Label();
            this.commentLabel = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.helpProvider1 = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.generalPanel1.SuspendLayout();
            this.optionsPanel2.SuspendLayout();
            this.optionsPanel1.SuspendLayout();
            this.optionsTabPage.SuspendLayout();
            this.generalTabPage.SuspendLayout();
            this.dialogTabControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            resources.ApplyResources(this.nameLabel, "nameLabel");
            this.nameLabel.Name = "nameLabel";
            // 
            // convergenceToleranceTextBox
            // 
            resources.ApplyResources(this.convergenceToleranceTextBox, "convergenceToleranceTextBox");
            this.convergenceToleranceTextBox.Name = "convergenceToleranceTextBox";
            // 
            // generalPanel1
            // 
            this.generalPanel1.Controls.Add(this.responseLevelComboBox);
            this.generalPanel1.Controls.Add(this.responseLevelLabel);
            this.generalPanel1.Controls.Add(this.responseLevelHelpButton);
            resources.ApplyResources(this.generalPanel1, "generalPanel1");
            this.generalPanel1.Name = "generalPanel1";
            this.helpProvider1.SetShowHelp(this.generalPanel1, ((bool)(resources.GetObject("generalPanel1.ShowHelp"))));
            // 
            // responseLevelComboBox
            // 
            this.responseLevelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.responseLevelComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.responseLevelComboBox, "responseLevelComboBox");
            this.responseLevelComboBox.Name = "responseLevelComboBox";
            this.helpProvider1.SetShowHelp(this.responseLevelComboBox, ((bool)(resources.GetObject("responseLevelComboBox.ShowHelp"))));
            this.toolTip1.SetToolTip(this.responseLevelComboBox, resources.GetString("responseLevelComboBox.ToolTip"));
            this.responseLevelComboBox.SelectedIndexChanged += new System.EventHandler(this.ResponseLevelComboBox_SelectedIndexChanged);
            // 
            // responseLevelLabel
            // 
            resources.ApplyResources(this.responseLevelLabel, "responseLevelLabel");
            this.responseLevelLabel.Name = "responseLevelLabel";
            // 
            // responseLevelHelpButton
            // 
            resources.ApplyResources(this.responseLevelHelpButton, "responseLevelHelpButton");
            this.responseLevelHelpButton.Name = "responseLevelHelpButton";
            this.toolTip1.SetToolTip(this.responseLevelHelpButton, resources.GetString("responseLevelHelpButton.ToolTip"));
            this.responseLevelHelpButton.UseVisualStyleBackColor = true;
            this.responseLevelHelpButton.Click += new System.EventHandler(this.ResponseLevelHelpButton_Click);
            // 
            // maxIterationsLabel
            // 
            resources.ApplyResources(this.maxIterationsLabel, "maxIterationsLabel");
            this.maxIterationsLabel.Name = "maxIterationsLabel";
            // 
            // optionsPanel2
            // 
            this.optionsPanel2.Controls.Add(this.convergenceToleranceTextBox);
            this.optionsPanel2.Controls.Add(this.maximumIterationsTextBox);
            this.optionsPanel2.Controls.Add(this.convergenceToleranceLabel);
            this.optionsPanel2.Controls.Add(this.maxIterationsLabel);
            resources.ApplyResources(this.optionsPanel2, "optionsPanel2");
            this.optionsPanel2.Name = "optionsPanel2";
            // 
            // maximumIterationsTextBox
            // 
            resources.ApplyResources(this.maximumIterationsTextBox, "maximumIterationsTextBox");
            this.maximumIterationsTextBox.Name = "maximumIterationsTextBox";
            // 
            // convergenceToleranceLabel
            // 
            resources.ApplyResources(this.convergenceToleranceLabel, "convergenceToleranceLabel");
            this.convergenceToleranceLabel.Name = "convergenceToleranceLabel";
            // 
            // clearButton
            // 
            resources.ApplyResources(this.clearButton, "clearButton");
            this.clearButton.Name = "clearButton";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.ClearButton_Click);
            // 
            // optionsPanel1
            // 
            this.optionsPanel1.Controls.Add(this.maximumDepthComboBox);
            this.optionsPanel1.Controls.Add(this.crossValidationGroupSizeLabel);
            this.optionsPanel1.Controls.Add(this.crossValidationGroupSizeTextBox);
            this.optionsPanel1.Controls.Add(this.complexityParameterLabel);
            this.optionsPanel1.Controls.Add(this.complexityParameterTextBox);
            this.optionsPanel1.Controls.Add(this.minimumSplitTextBox);
            this.optionsPanel1.Controls.Add(this.maxDepthLabel);
            this.optionsPanel1.Controls.Add(this.minimumSplitLabel);
            resources.ApplyResources(this.optionsPanel1, "optionsPanel1");
            this.optionsPanel1.Name = "optionsPanel1";
            // 
            // maximumDepthComboBox
            // 
            this.maximumDepthComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.maximumDepthComboBox.FormattingEnabled = true;
            this.maximumDepthComboBox.Items.AddRange(new object[] {
            resources.GetString("maximumDepthComboBox.Items"),
            resources.GetString("maximumDepthComboBox.Items1"),
            resources.GetString("maximumDepthComboBox.Items2"),
            resources.GetString("maximumDepthComboBox.Items3"),
            resources.GetString("maximumDepthComboBox.Items4"),
            resources.GetString("maximumDepthComboBox.Items5"),
            resources.GetString("maximumDepthComboBox.Items6"),
            resources.GetString("maximumDepthComboBox.Items7"),
            resources.GetString("maximumDepthComboBox.Items8"),
            resources.GetString("maximumDepthComboBox.Items9"),
            resources.GetString("maximumDepthComboBox.Items10"),
            resources.GetString("maximumDepthComboBox.Items11"),
            resources.GetString("maximumDepthComboBox.Items12"),
            resources.GetString("maximumDepthComboBox.Items13"),
            resources.GetString("maximumDepthComboBox.Items14"),
            resources.GetString("maximumDepthComboBox.Items15"),
            resources.GetString("maximumDepthComboBox.Items16"),
            resources.GetString("maximumDepthComboBox.Items17"),
            resources.GetString("maximumDepthComboBox.Items18"),
            resources.GetString("maximumDepthComboBox.Items19"),
            resources.GetString("maximumDepthComboBox.Items20"),
            resources.GetString("maximumDepthComboBox.Items21"),
            resources.GetString("maximumDepthComboBox.Items22"),
            resources.GetString("maximumDepthComboBox.Items23"),
            resources.GetString("maximumDepthComboBox.Items24"),
            resources.GetString("maximumDepthComboBox.Items25"),
            resources.GetString("maximumDepthComboBox.Items26"),
            resources.GetString("maximumDepthComboBox.Items27"),
            resources.GetString("maximumDepthComboBox.Items28"),
            resources.GetString("maximumDepthComboBox.Items29")});
            resources.ApplyResources(this.maximumDepthComboBox, "maximumDepthComboBox");
            this.maximumDepthComboBox.Name = "maximumDepthComboBox";
            this.toolTip1.SetToolTip(this.maximumDepthComboBox, resources.GetString("maximumDepthComboBox.ToolTip"));
            this.maximumDepthComboBox.SelectedIndexChanged += new System.EventHandler(this.MaximumDepthComboBox_SelectedIndexChanged);
            // 
            // crossValidationGroupSizeLabel
            // 
            resources.ApplyResources(this.crossValidationGroupSizeLabel, "crossValidationGroupSizeLabel");
            this.crossValidationGroupSizeLabel.Name = "crossValidationGroupSizeLabel";
            // 
            // crossValidationGroupSizeTextBox
            // 
            resources.ApplyResources(this.crossValidationGroupSizeTextBox, "crossValidationGroupSizeTextBox");
            this.crossValidationGroupSizeTextBox.Name = "crossValidationGroupSizeTextBox";
            // 
            // complexityParameterLabel
            // 
            resources.ApplyResources(this.complexityParameterLabel, "complexityParameterLabel");
            this.complexityParameterLabel.Name = "complexityParameterLabel";
            // 
            // complexityParameterTextBox
            // 
            resources.ApplyResources(this.complexityParameterTextBox, "complexityParameterTextBox");
            this.complexityParameterTextBox.Name = "complexityParameterTextBox";
            // 
            // minimumSplitTextBox
            // 
            resources.ApplyResources(this.minimumSplitTextBox, "minimumSplitTextBox");
            this.minimumSplitTextBox.Name = "minimumSplitTextBox";
            this.toolTip1.SetToolTip(this.minimumSplitTextBox, resources.GetString("minimumSplitTextBox.ToolTip"));
            this.minimumSplitTextBox.Leave += new System.EventHandler(this.MinimumSplitTextBox_Leave);
            // 
            // maxDepthLabel
            // 
            resources.ApplyResources(this.maxDepthLabel, "maxDepthLabel");
            this.maxDepthLabel.Name = "maxDepthLabel";
            // 
            // minimumSplitLabel
            // 
            resources.ApplyResources(this.minimumSplitLabel, "minimumSplitLabel");
            this.minimumSplitLabel.Name = "minimumSplitLabel";
            // 
            // formulaExpressionTextBox
            // 
            resources.ApplyResources(this.formulaExpressionTextBox, "formulaExpressionTextBox");
            this.formulaExpressionTextBox.Name = "formulaExpressionTextBox";
            this.formulaExpressionTextBox.TextChanged += new System.EventHandler(this.FormulaExpressionTextBoxTextChanged);
            // 
            // weightsColumnComboBox
            // 
            this.weightsColumnComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.weightsColumnComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.weightsColumnComboBox, "weightsColumnComboBox");
            this.weightsColumnComboBox.Name = "weightsColumnComboBox";
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 300;
            this.toolTip1.AutoPopDelay = 32000;
            this.toolTip1.InitialDelay = 300;
            this.toolTip1.ReshowDelay = 0;
            // 
            // nameTextBox
            // 
            resources.ApplyResources(this.nameTextBox, "nameTextBox");
            this.nameTextBox.Name = "nameTextBox";
            this.helpProvider1.SetShowHelp(this.nameTextBox, ((bool)(resources.GetObject("nameTextBox.ShowHelp"))));
            this.toolTip1.SetToolTip(this.nameTextBox, resources.GetString("nameTextBox.ToolTip"));
            this.nameTextBox.TextChanged += new System.EventHandler(this.NameTextBoxTextChanged);
            // 
            // optionsTabPage
            // 
            resources.ApplyResources(this.optionsTabPage, "optionsTabPage");
            this.optionsTabPage.Controls.Add(this.useWeightsColumnCheckBox);
            this.optionsTabPage.Controls.Add(this.optionsPanel2);
            this.optionsTabPage.Controls.Add(this.optionsPanel1);
            this.optionsTabPage.Controls.Add(this.weightsColumnComboBox);
            this.optionsTabPage.Name = "optionsTabPage";
            this.optionsTabPage.UseVisualStyleBackColor = true;
            // 
            // useWeightsColumnCheckBox
            // 
            resources.ApplyResources(this.useWeightsColumnCheckBox, "useWeightsColumnCheckBox");
            this.useWeightsColumnCheckBox.Name = "useWeightsColumnCheckBox";
            this.useWeightsColumnCheckBox.UseVisualStyleBackColor = true;
            this.useWeightsColumnCheckBox.CheckedChanged += new System.EventHandler(this.UseWeightsColumnCheckBox_CheckedChanged);
            // 
            // predictorColumnsLabel
            // 
            resources.ApplyResources(this.predictorColumnsLabel, "predictorColumnsLabel");
            this.predictorColumnsLabel.Name = "predictorColumnsLabel";
            // 
            // generalTabPage
            // 
            resources.ApplyResources(this.generalTabPage, "generalTabPage");
            this.generalTabPage.Controls.Add(this.transformationComboBox);
            this.generalTabPage.Controls.Add(this.predictorColumnSelector);
            this.generalTabPage.Controls.Add(this.generalPanel1);
            this.generalTabPage.Controls.Add(this.clearButton);
            this.generalTabPage.Controls.Add(this.formulaExpressionTextBox);
            this.generalTabPage.Controls.Add(this.formulaExpressionLabel);
            this.generalTabPage.Controls.Add(this.addToExpressionButton);
            this.generalTabPage.Controls.Add(this.predictorColumnsLabel);
            this.generalTabPage.Controls.Add(this.responseColumnComboBox);
            this.generalTabPage.Controls.Add(this.responseColumnLabel);
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.UseVisualStyleBackColor = true;
            // 
            // transformationComboBox
            // 
            this.transformationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.transformationComboBox.FormattingEnabled = true;
            this.transformationComboBox.Items.AddRange(new object[] {
            resources.GetString("transformationComboBox.Items"),
            resources.GetString("transformationComboBox.Items1"),
            resources.GetString("transformationComboBox.Items2"),
            resources.GetString("transformationComboBox.Items3"),
            resources.GetString("transformationComboBox.Items4"),
            resources.GetString("transformationComboBox.Items5"),
            resources.GetString("transformationComboBox.Items6"),
            resources.GetString("transformationComboBox.Items7"),
            resources.GetString("transformationComboBox.Items8")});
            resources.ApplyResources(this.transformationComboBox, "transformationComboBox");
            this.transformationComboBox.Name = "transformationComboBox";
            // 
            // predictorColumnSelector
            // 
            this.predictorColumnSelector.AutoSelect = true;
            this.predictorColumnSelector.ColumnIncludePredicate = null;
            this.predictorColumnSelector.ComboBoxMode = false;
            this.predictorColumnSelector.DataTable = null;
            resources.ApplyResources(this.predictorColumnSelector, "predictorColumnSelector");
            this.predictorColumnSelector.MultipleSelection = true;
            this.predictorColumnSelector.Name = "predictorColumnSelector";
            this.predictorColumnSelector.SearchPattern = "";
            this.predictorColumnSelector.ShowDateParts = false;
            this.predictorColumnSelector.ShowHeader = true;
            this.predictorColumnSelector.ShowHierarchies = false;
            this.predictorColumnSelector.ShowSearchBox = true;
            // 
            // formulaExpressionLabel
            // 
            resources.ApplyResources(this.formulaExpressionLabel, "formulaExpressionLabel");
            this.formulaExpressionLabel.Name = "formulaExpressionLabel";
            // 
            // addToExpressionButton
            // 
            resources.ApplyResources(this.addToExpressionButton, "addToExpressionButton");
            this.addToExpressionButton.Name = "addToExpressionButton";
            this.addToExpressionButton.UseVisualStyleBackColor = true;
            this.addToExpressionButton.Click += new System.EventHandler(this.AddToExpressionButton_Click);
            // 
            // responseColumnComboBox
            // 
            this.responseColumnComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.responseColumnComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.responseColumnComboBox, "responseColumnComboBox");
            this.responseColumnComboBox.Name = "responseColumnComboBox";
            this.responseColumnComboBox.SelectedIndexChanged += new System.EventHandler(this.ResponseColumnComboBoxSelectedIndexChanged);
            // 
            // responseColumnLabel
            // 
            resources.ApplyResources(this.responseColumnLabel, "responseColumnLabel");
            this.responseColumnLabel.Name = "responseColumnLabel";
            // 
            // dialogTabControl
            // 
            this.dialogTabControl.Controls.Add(this.generalTabPage);
            this.dialogTabControl.Controls.Add(this.optionsTabPage);
            resources.ApplyResources(this.dialogTabControl, "dialogTabControl");
            this.dialogTabControl.Name = "dialogTabControl";
            this.dialogTabControl.SelectedIndex = 0;
            this.dialogTabControl.Selected += new System.Windows.Forms.TabControlEventHandler(this.DialogTabControlSelected);
            // 
            // modelMethodHelpButton
            // 
            this.modelMethodHelpButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.predictives_dialog_help_button;
            resources.ApplyResources(this.modelMethodHelpButton, "modelMethodHelpButton");
            this.modelMethodHelpButton.Name = "modelMethodHelpButton";
            this.modelMethodHelpButton.UseVisualStyleBackColor = true;
            this.modelMethodHelpButton.Click += new System.EventHandler(this.ModelMethodHelpButton_Click);
            // 
            // dataTableComboBox
            // 
            this.dataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataTableComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.dataTableComboBox, "dataTableComboBox");
            this.dataTableComboBox.Name = "dataTableComboBox";
            this.dataTableComboBox.SelectedIndexChanged += new System.EventHandler(this.DataTableComboBox_SelectedIndexChanged);
            // 
            // modelMethodComboBox
            // 
            this.modelMethodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.modelMethodComboBox.DropDownWidth = 620;
            this.modelMethodComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.modelMethodComboBox, "modelMethodComboBox");
            this.modelMethodComboBox.Name = "modelMethodComboBox";
            this.helpProvider1.SetShowHelp(this.modelMethodComboBox, ((bool)(resources.GetObject("modelMethodComboBox.ShowHelp"))));
            this.modelMethodComboBox.SelectedIndexChanged += new System.EventHandler(this.ModelMethodComboBox_SelectedIndexChanged);
            // 
            // dataTableLabel
            // 
            resources.ApplyResources(this.dataTableLabel, "dataTableLabel");
            this.dataTableLabel.Name = "dataTableLabel";
            // 
            // commentTextBox
            // 
            resources.ApplyResources(this.commentTextBox, "commentTextBox");
            this.commentTextBox.Name = "commentTextBox";
            this.helpProvider1.SetShowHelp(this.commentTextBox, ((bool)(resources.GetObject("commentTextBox.ShowHelp"))));
            // 
            // modelMethodLabel
            // 
            resources.ApplyResources(this.modelMethodLabel, "modelMethodLabel");
            this.modelMethodLabel.Name = "modelMethodLabel";
            // 
            // commentLabel
            // 
            resources.ApplyResources(this.commentLabel, "commentLabel");
            this.commentLabel.Name = "commentLabel";
            // 
            // errorProvider1 Configuration
            // 
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // helpProvider1
            // 
            resources.ApplyResources(this.helpProvider1, "helpProvider1");
            // 
            // PredictiveModelingDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.dialogTabControl);
            this.Controls.Add(this.modelMethodHelpButton);
            this.Controls.Add(this.dataTableComboBox);
            this.Controls.Add(this.modelMethodComboBox);
            this.Controls.Add(this.dataTableLabel);
            this.Controls.Add(this.commentTextBox);
            this.Controls.Add(this.modelMethodLabel);
            this.Controls.Add(this.commentLabel);
            this.Controls.Add(this.nameTextBox);
            this.Name = "PredictiveModelingDialog";
            this.Load += new System.EventHandler(this.PredictiveModelingDialog_Load);
            this.generalPanel1.ResumeLayout(false);
            this.generalPanel1.PerformLayout();
            this.optionsPanel2.ResumeLayout(false);
            this.optionsPanel2.PerformLayout();
            this.optionsPanel1.ResumeLayout(false);
            this.optionsPanel1.PerformLayout();
            this.optionsTabPage.ResumeLayout(false);
            this.optionsTabPage.PerformLayout();
            this.generalTabPage.ResumeLayout(false);
            this.generalTabPage.PerformLayout();
            this.dialogTabControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Code for the Windows Forms Designer
    }
}
