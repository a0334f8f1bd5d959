/*
 * Edits a NormalizationTransformation held in a prompt model, for numeric columns picked by the
 * user. The constructor copies the transformation's settings into the controls. Control events
 * keep the dependent controls in step: the method choice turns the baseline and percentage inputs
 * on or off, the add/replace radio buttons decide which naming combo box is shown, and the two
 * naming combo boxes mirror each other. OkButton_Click then writes the choices back and rebuilds
 * the column additions or replacements in the transformation's ExpressionTransformation.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using System.Collections.Generic;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.Data.Transformations {
    /// <summary>
    /// Transformation dialog for normalization
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal partial class NormalizationTransformationDialog : System.Windows.Forms.Form {
        /// <summary>
        /// Parses and formats the percentage text; the constructor formats the stored value and
        /// CheckPercentageTextValidity parses user input.
        /// </summary>
        private readonly Elteno.Dxp.Data.Formatters.RealNumberFormatter formatter;
        /// <summary>
        /// Item texts of the naming combo boxes; choices are recognised by string equality with
        /// SelectedItem, not by index.
        /// </summary>
        private readonly string prependNormalized;
        private readonly string keepColumnName;
        private readonly Elteno.Dxp.Data.Transformations.TransformationPromptModel<NormalizationTransformation> model;
        private readonly Elteno.Dxp.Data.Cxx.CxxSession session;
        private readonly Elteno.Dxp.Data.Computations.GlobalMethodRegistry globalMethodRegistry;
        private readonly Elteno.Dxp.Data.Persistence.CxxViewResult inputMeta;
        
        /// <summary>
        /// Re-entrancy guard for the two naming combo boxes, whose SelectedIndexChanged handlers
        /// each set the other's index.
        /// </summary>
        private bool updating;
        /// <summary>
        /// Last successfully parsed percentage; an invalid entry leaves the earlier value here, and
        /// that is what OK writes.
        /// </summary>
        private double percentage;

        /// <summary>
        /// Creates a new instance of <see cref="NormalizationTransformationDialog"/>.
        /// </summary>
        public NormalizationTransformationDialog() {
            // The model constructor chains here so every control exists before it is filled; on
            // its own this constructor leaves the model-dependent fields unset.
            this.InitializeComponent();

            this.formatter = new RealNumberFormatter();
        }

        /// <summary>
        /// Creates a new instance of <see cref="NormalizationTransformationDialog"/>.
        /// </summary>
        /// <param name="model">Prompt model</param>
        public NormalizationTransformationDialog(Elteno.Dxp.Data.Transformations.TransformationPromptModel<NormalizationTransformation> model)
            : this() {
            this.model = model;

            // The licensed method registry supplies the global method registry, and both are
            // handed to the loading view below.
            var lm = model.ImportContext.GetServiceInternal<Elteno.Dxp.Data.Computations.LicensedMethodRegistry>();
            globalMethodRegistry = lm.GlobalMethodRegistry;
            session = model.ImportContext.GetService<Elteno.Dxp.Data.Cxx.CxxSession>();

            this.percentage = model.Transformation.Percentage;
            // Setting one radio button fires AddColumnsButton_CheckedChanged when the value
            // differs from the designer default, which swaps the visible naming combo box.
            this.addColumnsButton.Checked = model.Transformation.IsAddingColumns;
            this.replaceColumnsButton.Checked = !model.Transformation.IsAddingColumns;

            this.inputMeta = model.InputMeta;
            // Resolves the stored column selection against the input metadata into plain column
            // expressions, so the picker opens with them preselected.
            IEnumerable<ColumnExpressionParsed> selectedcolumns = from col in this.model.Transformation.ColumnSelection.GetColumns<CxxDataColumn>(this.inputMeta, null, null, false)
                                                                  select ColumnExpressionParsed.Column(new QualifiedName(col.Name, null));

            var loadingView = new Elteno.Dxp.Data.AsyncImport.LoadingViewTable(model.TransformationView.Input, this.inputMeta, this.globalMethodRegistry,
                                                               model.ImportContext.GetService<Elteno.Dxp.Data.DataProperties.IDataPropertyRegistry>(), lm,
                                                               this.session, model.ImportContext.PromptService);

            this.simpleSelectColumnsControl1.Init(loadingView, selectedcolumns);
            // Only numeric columns are offered, matching the numeric-only baseline list below.
            this.simpleSelectColumnsControl1.ColumnIncludePredicate = c => c.Properties.DataType.IsNumeric;

            // Items are added in enum order, so a combo box index equals the position in
            // Enum.GetValues; OkButton_Click and NormalizationMethodComboBox_SelectedIndexChanged
            // rely on this mapping.
            foreach(NormalizationMethods method in Enum.GetValues(typeof(NormalizationMethods))) {
                int index = this.normalizationMethodComboBox.Items.Add(NormalizationMethodsInfo.NormalizationMethodName(method));

                if(method == model.Transformation.NormalizationMethod) {
                    this.normalizationMethodComboBox.SelectedIndex = index;
                }
            }

            // Names and Properties are read by the same index. The first numeric column is
            // selected by default and a later match replaces it; e.g. numeric columns A, B, C with
            // stored baseline B select A at index 0, then B at index 1.
            for(int i=0;i<this.inputMeta.View.ColumnNames.Count;i++) {
                var prop = this.inputMeta.View.Properties[i];

                if(prop.DataType.IsNumeric) {
                    var index = this.baseLineColumnComboBox.Items.Add(this.inputMeta.View.ColumnNames[i]);

                    if(this.inputMeta.View.ColumnNames[i] == this.model.Transformation.BaseLineColumn || index == 0) {
                        this.baseLineColumnComboBox.SelectedIndex = index;
                    }
                }
            }

            // Set again from the model, because the SelectedIndexChanged fired while filling may
            // come from a different state.
            this.baseLineColumnComboBox.Enabled = NormalizationMethodsInfo.MethodNeedsBaseLine(this.model.Transformation.NormalizationMethod);
            this.percentageTextBox.Text = this.formatter.Format(this.percentage);
            this.percentageTextBox.Enabled = NormalizationMethodsInfo.MethodNeedsPercentage(this.model.Transformation.NormalizationMethod);
            this.descriptionTextBox.Text = NormalizationMethodsInfo.NormalizationMethodDescription(this.model.Transformation.NormalizationMethod);

            this.prependNormalized = string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.Normalization_ColumnName_Add_Word_Before_Name, Resources.Normalization_Word);
            this.keepColumnName = Resources.Normalization_ColumnName_Keep_Old_Name;
            string useExpression = Resources.Normalization_ColumnName_Use_Expression;
            // Both lists share indices 0 (prepend word) and 1 (use expression), which lets the
            // sync handlers copy indices; only the replace list has index 2 (keep the old name).
            this.addColumnsNamesComboBox.Items.Add(this.prependNormalized);
            this.addColumnsNamesComboBox.Items.Add(useExpression);
            this.replaceColumnsComboBox.Items.Add(this.prependNormalized);
            this.replaceColumnsComboBox.Items.Add(useExpression);
            this.replaceColumnsComboBox.Items.Add(this.keepColumnName);

            if(this.model.Transformation.IsAddingColumns) {
                // An empty name expression means use the expression as the name (index 1); any
                // other value maps to prepending the word (index 0). Setting this index also
                // copies it into the replace list through its handler.
                this.addColumnsNamesComboBox.SelectedIndex = (this.model.Transformation.AddColumnsNameExpression.Length == 0) ? 1 : 0;
            } else {
                this.addColumnsNamesComboBox.Visible = false;
                this.replaceColumnsComboBox.Visible = true;

                // Empty maps to index 1, the bare column-name symbol to index 2 (keep name), and
                // anything else to index 0 (prepend).
                if(this.model.Transformation.ReplaceColumnsNameExpression.Length == 0) {
                    this.replaceColumnsComboBox.SelectedIndex = 1;
                } else if(this.model.Transformation.ReplaceColumnsNameExpression == ExpressionTransformation.ColumnNameSymbol) {
                    this.replaceColumnsComboBox.SelectedIndex = 2;
                } else {
                    this.replaceColumnsComboBox.SelectedIndex = 0;
                }
            }

            // OK needs at least one selected column;
            // SimpleSelectColumnsControl1_ExpressionsChanged keeps this rule up to date.
            this.okButton.Enabled = this.simpleSelectColumnsControl1.Expressions.Count > 0;
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);

            // Runs once at load, after the constructor has filled all control texts.
            AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(this, this);
        }

        private void OkButton_Click(object sender, System.EventArgs e) {
            // Each selected expression is mapped back to its input column by its first column
            // name, giving the new column selection.
            var colSignatures = (from exp in this.simpleSelectColumnsControl1.Expressions
                                 select new DataColumnSignature(this.inputMeta[exp.FirstColumnName])).ToList();

            this.model.Transformation.ColumnSelection = new ColumnSelection(colSignatures);
            this.model.Transformation.NormalizationMethod = (NormalizationMethods) Enum.GetValues(typeof(NormalizationMethods)).GetValue(this.normalizationMethodComboBox.SelectedIndex);
            this.model.Transformation.BaseLineColumn = (string) this.baseLineColumnComboBox.SelectedItem;
            this.model.Transformation.Percentage = this.percentage;

            // Both lists are cleared first, so only entries for the current choices remain.
            this.model.Transformation.ExpressionTransformation.ColumnAdditions.Clear();
            this.model.Transformation.ExpressionTransformation.ColumnReplacements.Clear();

            if(this.addColumnsButton.Checked) {
                // The stored name expression is the word followed by the column-name symbol, or
                // empty when the expression itself should name the column.
                string expression = Resources.Normalization_Word + ExpressionTransformation.ColumnNameSymbol;
                this.model.Transformation.AddColumnsNameExpression = ((string) this.addColumnsNamesComboBox.SelectedItem == this.prependNormalized) ? expression : string.Empty;

                // In add mode each column gets its own expression built from its escaped name.
                // With a name expression, the symbol becomes {0} and is formatted with the column
                // name, so a column Sales yields the word followed by Sales.
                foreach(var column in this.model.Transformation.ColumnSelection.GetColumns<CxxDataColumn>(this.inputMeta, null, null, false)) {
                    string newExpression = NormalizationMethodsInfo.NormalizationExpression(this.model.Transformation.NormalizationMethod, column.Name.EscapeIdentifier(), this.model.Transformation.BaseLineColumn.EscapeIdentifier(), this.model.Transformation.Percentage);

                    if(this.model.Transformation.AddColumnsNameExpression.Length == 0) {
                        this.model.Transformation.ExpressionTransformation.ColumnAdditions.Add(newExpression);
                    } else {
                        string newColumnNameExpression = this.model.Transformation.AddColumnsNameExpression.ReplaceOrdinal(ExpressionTransformation.ColumnNameSymbol, "{0}");
                        string newColumnName = string.Format(System.Globalization.CultureInfo.InvariantCulture, newColumnNameExpression, column.Name);
                        this.model.Transformation.ExpressionTransformation.ColumnAdditions.Add(newColumnName, newExpression);
                    }
                }
            } else {
                // In replace mode the column-name symbol stands in for the column inside the
                // expression, so one replacement can cover the whole selection.
                string expression = NormalizationMethodsInfo.NormalizationExpression(this.model.Transformation.NormalizationMethod, ExpressionTransformation.ColumnNameSymbol, this.model.Transformation.BaseLineColumn.EscapeIdentifier(), this.percentage);

                if((string) this.replaceColumnsComboBox.SelectedItem == this.prependNormalized) {
                    // The new name concatenates the word with the trimmed old name.
                    var columnNameTransformation = "Concatenate(\"" + Resources.Normalization_Word + "\", Trim(" + ExpressionTransformation.ColumnNameSymbol + "))";
                    this.model.Transformation.ReplaceColumnsNameExpression = columnNameTransformation;
                    this.model.Transformation.ExpressionTransformation.ColumnReplacements.Add(this.model.Transformation.ReplaceColumnsNameExpression, expression, this.model.Transformation.ColumnSelection);
                } else if((string) this.replaceColumnsComboBox.SelectedItem == this.keepColumnName) {
                    this.model.Transformation.ReplaceColumnsNameExpression = ExpressionTransformation.ColumnNameSymbol;
                    // Added without a name expression, so each replaced column keeps its name.
                    this.model.Transformation.ExpressionTransformation.ColumnReplacements.Add(expression, this.model.Transformation.ColumnSelection);
                } else {
                    this.model.Transformation.ReplaceColumnsNameExpression = string.Empty;

                    foreach(var column in this.model.Transformation.ColumnSelection.GetColumns<CxxDataColumn>(this.inputMeta, null, null, false)) {
                        // Use-expression mode: each column gets its own replacement whose name
                        // expression quotes that column's normalization expression text, so the
                        // text becomes the column name; its selection holds only that column.
                        string newExpression = "Concatenate(\"" + NormalizationMethodsInfo.NormalizationExpression(this.model.Transformation.NormalizationMethod, column.Name.EscapeIdentifier(), this.model.Transformation.BaseLineColumn.EscapeIdentifier(), this.model.Transformation.Percentage) + "\", \"\")";
                        var columnSignature = new DataColumnSignature(this.inputMeta[column.Name]);
                        this.model.Transformation.ExpressionTransformation.ColumnReplacements.Add(newExpression, expression, new ColumnSelection(new[] { columnSignature }));
                    }
                }
            }
        }

        private void NormalizationMethodComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            // Maps the list index back to the enum value by the order set in the constructor.
            var method = (NormalizationMethods) Enum.GetValues(typeof(NormalizationMethods)).GetValue(this.normalizationMethodComboBox.SelectedIndex);

            this.baseLineColumnComboBox.Enabled = NormalizationMethodsInfo.MethodNeedsBaseLine(method);
            this.percentageTextBox.Enabled = NormalizationMethodsInfo.MethodNeedsPercentage(method);

            this.descriptionTextBox.Text = NormalizationMethodsInfo.NormalizationMethodDescription(method);
        }

        private void PercentageTextBox_TextChanged(object sender, System.EventArgs e) {
            // Checks on each edit only while an error is shown, so the marker clears as soon as
            // the text becomes valid without flagging text while it is first typed.
            if(!String.IsNullOrEmpty(this.errorProvider1.GetError(this.percentageTextBox))) {
                this.CheckPercentageTextValidity();
            }
        }

        private void PercentageTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            // e.Cancel is never set, so focus can leave the box with invalid text; OK then uses
            // the last valid percentage.
            this.CheckPercentageTextValidity();
        }

        private void CheckPercentageTextValidity() {
            // The error is cleared first so a valid entry removes an earlier message.
            this.errorProvider1.SetError(this.percentageTextBox, string.Empty);

            string text = this.percentageTextBox.Text.Trim();
            object value;
            // Empty or unparsable text sets the error and returns with the previous percentage
            // kept.
            if(text.Length == 0 || !this.formatter.TryParse(text, out value)) {
                this.errorProvider1.SetError(this.percentageTextBox, Resources.Normalization_Percentage_ParseError);
                return;
            }

            this.percentage = (double) value;
        }

        private void ReplaceColumnsComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            // Index 2 (keep name) has no counterpart in the add list, so it is not copied.
            if(!this.updating && (string) this.replaceColumnsComboBox.SelectedItem != this.keepColumnName) {
                this.updating = true;
                // This fires AddColumnsNamesComboBox_SelectedIndexChanged synchronously; it sees
                // updating set and does not copy back.
                this.addColumnsNamesComboBox.SelectedIndex = this.replaceColumnsComboBox.SelectedIndex;
            }
            // Cleared on every call, including the nested one, so the guard never stays set after
            // the outer handler returns.
            this.updating = false;
        }

        private void AddColumnsNamesComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            if(!this.updating) {
                this.updating = true;
                this.replaceColumnsComboBox.SelectedIndex = this.addColumnsNamesComboBox.SelectedIndex;
            }
            this.updating = false;
        }

        private void AddColumnsButton_CheckedChanged(object sender, System.EventArgs e) {
            // Both radio buttons sit in one panel, so this handler also runs when replace is
            // chosen; only the naming box for the current mode is visible and reachable by Tab.
            this.addColumnsNamesComboBox.Visible = this.addColumnsButton.Checked;
            this.addColumnsNamesComboBox.TabStop = this.addColumnsButton.Checked;
            this.replaceColumnsComboBox.Visible = !this.addColumnsButton.Checked;
            this.replaceColumnsComboBox.TabStop = !this.addColumnsButton.Checked;
        }

        private void HelpButton_Click(object sender, System.EventArgs e) {
            // Uses the help namespace, navigator and keyword set on the form in
            // InitializeComponent.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        private void SimpleSelectColumnsControl1_ExpressionsChanged(object sender, System.EventArgs e) {
            this.okButton.Enabled = this.simpleSelectColumnsControl1.Expressions.Count > 0;
        }

        protected override void Dispose(bool disposing) {
            // components holds errorProvider1, created with the container in InitializeComponent.
            if(disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
