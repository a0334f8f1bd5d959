/*
 * Lets the user choose which input columns a data function transformation works on, then writes
 * that choice back into the transformation. The public constructor preselects columns from the
 * transformation's current selection, or from every input column when that selection is
 * ColumnSelection.All. It keeps only columns whose data type the function's first input parameter
 * allows, and passes them with a loading view of the input to the column selection control. When
 * that first parameter is required, OK stays disabled until at least one column is selected.
 * Pressing OK rebuilds the selection from the control's expressions, resolving each name against
 * the input metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// Implements a transformation prompt dialog for a <see cref="DataFunctionTransformation"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal sealed class DataFunctionTransformationPromptDialog : Form
    {
        /// <summary>
        /// Supplies the transformation, input metadata, import context and view; OkButton_Click
        /// mutates its transformation directly.
        /// </summary>
        private readonly TransformationPromptModel<DataFunctionTransformation> model;
        /// <summary>
        /// Kept so OkButton_Click can map chosen column names back to input columns.
        /// </summary>
        private readonly CxxViewResult inputMeta;
        private bool disableIfNothingSelected;
        private IContainer components;
        private SimpleSelectColumnsControl simpleSelectColumnsControl;
        private Button helpButton;
        private Button cancelButton;
        private Button okButton;
        private DxpHelpProvider helpProvider;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DataFunctionTransformationPromptDialog" /> class.
        /// </summary>
        /// <param name="model"> The transformation. </param>
        public DataFunctionTransformationPromptDialog(TransformationPromptModel<DataFunctionTransformation> model)
            : this()
        {
            this.model = model;

            // Only the first input parameter's allowed types count; with no input parameters the
            // set stays empty and nothing is preselected.
            var inputTypes = new Set<DataType>();
            if (this.model.Transformation.FunctionDefinition.InputParameters.Count > 0)
            {
                inputTypes.AddRange(this.model.Transformation.FunctionDefinition.InputParameters[0].AllowedDataTypes);
            }

            this.inputMeta = model.InputMeta;
            var parsed = new List<ColumnExpressionParsed>();

            IEnumerable<CxxDataColumn> selectedColumns;
            if (this.model.Transformation.SelectedColumns != ColumnSelection.All)
            {
                selectedColumns = this.model.Transformation.SelectedColumns.GetColumns<CxxDataColumn>(this.inputMeta, null, null, false);
            }
            else
            {
                selectedColumns = this.inputMeta.Columns;
            }
            // Columns the first parameter cannot accept are dropped, so a selection of a text and
            // an integer column preselects only the integer one when just integers are allowed.
            foreach (var col in selectedColumns)
            {
                if (inputTypes.Contains(col.DataType))
                {
                    parsed.Add(ColumnExpressionParsed.Column(new QualifiedName(col.Name, null)));
                }
            }
           
            SnapshotSafeImportContext importContext = this.model.ImportContext;
            // The import context provides the registries, session and prompt service the control
            // needs to list the input's columns.
            LoadingViewTable tableWithSelectables =
                new LoadingViewTable(model.TransformationView.Input, this.inputMeta,
                                     importContext.GetService<GlobalMethodRegistry>(),
                                     importContext.GetService<IDataPropertyRegistry>(),
                                     importContext.GetService<LicensedMethodRegistry>(),
                                     importContext.GetService<CxxSession>(), importContext.PromptService);

            simpleSelectColumnsControl.Init(tableWithSelectables, parsed, false, null);
            simpleSelectColumnsControl.AvailableColumnsHeader = Resources.AvailableColumns;
            simpleSelectColumnsControl.SelectedColumnsHeader = Resources.SelectedColumns;

            // Set after Init so the setter sees the preselected count; an optional or absent first
            // parameter keeps OK enabled with nothing selected.
            this.DisableIfNothingSelected = this.model.Transformation.FunctionDefinition.InputParameters.Count > 0
                && !this.model.Transformation.FunctionDefinition.InputParameters[0].IsOptional;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="DataFunctionTransformationPromptDialog" /> class.
        /// </summary>
        private DataFunctionTransformationPromptDialog()
        {
            // Creates every control, so the public constructor chains here before using
            // simpleSelectColumnsControl.
            this.InitializeComponent();
        }

        private bool DisableIfNothingSelected
        {
            get
            {
                return this.disableIfNothingSelected;
            }

            set
            {
                this.disableIfNothingSelected = value;
                // Updates OK at once instead of waiting for the next ExpressionsChanged event.
                okButton.Enabled = !this.disableIfNothingSelected || this.simpleSelectColumnsControl.Expressions.Count > 0;
            }
        }

        private void SelectColumnsControl_ExpressionsChanged(object sender, EventArgs e)
        {
            // When a selection is not required, the button's state is left as it is.
            if (this.DisableIfNothingSelected)
            {
                okButton.Enabled = this.simpleSelectColumnsControl.Expressions.Count > 0;
            }
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // Opens the topic registered for this form by SetHelpKeyword in InitializeComponent.
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, HelpNavigator.TopicId, this.helpProvider.GetHelpKeyword(this));
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            var signatures = new List<DataColumnSignature>();
            foreach (ColumnExpressionParsed cep in this.simpleSelectColumnsControl.Expressions)
            {
                // Order follows the control's list, so reordering with move up/down carries into
                // the saved selection.
                signatures.Add(new DataColumnSignature(inputMeta[cep.FirstColumnName]));
            }
            // okButton's DialogResult is OK, so this runs as the dialog closes; Cancel leaves the
            // transformation unchanged.
            this.model.Transformation.SelectedColumns = new ColumnSelection(signatures);
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///     <b> true </b> if managed resources should be disposed; otherwise, <b> false </b>.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // components may be null when the designer created no container-owned components.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary> Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DataFunctionTransformationPromptDialog));
			this.simpleSelectColumnsControl = new SimpleSelectColumnsControl();
			this.helpButton = new Button();
			this.cancelButton = new Button();
			this.okButton = new Button();
			this.helpProvider = new DxpHelpProvider();
			this.SuspendLayout();
			// 
			// simpleSelectColumnsControl
			// 
			resources.ApplyResources(this.simpleSelectColumnsControl, "simpleSelectColumnsControl");
			this.simpleSelectColumnsControl.ColumnIncludePredicate = null;
			this.simpleSelectColumnsControl.IncludeHierarchies = false;
			this.simpleSelectColumnsControl.MinimumSize = new Size(451, 100);
			this.simpleSelectColumnsControl.Name = "simpleSelectColumnsControl";
			this.simpleSelectColumnsControl.ShowAdditionalSettingsPanel = false;
			this.simpleSelectColumnsControl.ShowMoveUpDown = true;
			this.simpleSelectColumnsControl.UseFilter = true;
			this.simpleSelectColumnsControl.ExpressionsChanged += this.SelectColumnsControl_ExpressionsChanged;
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += this.HelpButton_Click;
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
			this.okButton.Click += this.OkButton_Click;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// DataFunctionTransformationPromptDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.simpleSelectColumnsControl);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DataFunctionTransformationPromptDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.ResumeLayout(false);
        }

    }
}
