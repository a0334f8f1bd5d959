/*
 * A modal WinForms dialog edits a PivotTransformation by sorting columns into four roles: identity
 * keys, categories, aggregated values and extra transferred columns, plus a naming pattern. The
 * second constructor splits the offered columns into a pool of unassigned ones and those the
 * transformation already references. It then hands each PivotColumnControl its current selection,
 * and all four controls share the same pool. The OK button stays disabled while the values control
 * is empty. Clicking OK builds ResultingTransformation, which stays null if the dialog is
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class PivotDialog : Form
    {
        /// <summary>
        /// Built once per dialog by SetupAggregationTypes and offered by the values and other
        /// controls as the choices for each aggregated column.
        /// </summary>
        readonly List<AggregationType> allAggregations;
        /// <summary>
        /// Pool of columns not referenced by the transformation, keyed by Id; the same instance
        /// goes to all four controls. It stays null when only the parameterless constructor runs.
        /// </summary>
        readonly ReplaceableKeyedCollection<string, IPivotableColumn> availableColumns;
        /// <summary>
        /// Assigned only in okButton_Click.
        /// </summary>
        PivotTransformation resultingTransformation;

        private IContainer components;
        private Button cancelButton;
        private Button okButton;
        private Button helpButton;
        private ToolTip toolTip;
        private ErrorProvider errorProvider;
        private GroupBox identityGroup;
        private Label identityLabel;
        private GroupBox categoryGroup;
        private Label categoryLabel;
        private GroupBox transferGroup;
        private Label transferLabel;
        private GroupBox valuesGroup;
        private Label valuesLabel;
        private Label namingSchemeLabel;
        private PictureBox IdentityPicture;
        private PivotColumnControl categoryPivotColumnControl;
        private PivotColumnControl otherPivotColumnControl;
        private PivotColumnControl valuesPivotColumnControl;
        private PivotColumnControl identityPivotColumnControl;
        private TextBox namingTextBox;
        private PictureBox pictureBox4;
        private PictureBox pictureBox3;
        private PictureBox pictureBox2;
        private DxpHelpProvider helpProvider;

        public PivotDialog()
        {
            // Used alone, this constructor leaves availableColumns null and the column controls
            // without content.
            PivotDialog.SetupAggregationTypes(out allAggregations);
            InitializeComponent();
        }

        public PivotDialog(PivotTransformation transformation, IEnumerable<IPivotableColumn> availableColumns)
            : this()
        {
            this.availableColumns = new ReplaceableKeyedCollection<string, IPivotableColumn>(KeyGetter);
            // Collects every id the transformation references, from keys, categories and both
            // aggregation lists; repeated ids collapse into one entry.
            Set<string> allReferencedColumnIds = new Set<string>();
            allReferencedColumnIds.AddRange(transformation.KeyReferences);
            allReferencedColumnIds.AddRange(transformation.CategoryReferences);

            foreach (PivotAggregation dataColumn in transformation.DataColumns)
            {
                allReferencedColumnIds.Add(dataColumn.ColumnReference);
            }
            foreach (PivotAggregation dataColumn in transformation.AdditionalColumns)
            {
                allReferencedColumnIds.Add(dataColumn.ColumnReference);
            }

            // Referenced columns go into allColumns and unreferenced ones into the pool, so each
            // offered column lands in exactly one of them. Dictionary.Add throws if two offered
            // columns share a referenced Id.
            Dictionary<string, IPivotableColumn> allColumns = new Dictionary<string, IPivotableColumn>();
            foreach (IPivotableColumn col in availableColumns)
            {
                if (!allReferencedColumnIds.Contains(col.Id))
                {
                    this.availableColumns.Add(col);
                    continue;
                }

                allColumns.Add(col.Id, col);
            }

            List<IPivotableColumn> identityColumns = new List<IPivotableColumn>();
            foreach (string id in transformation.KeyReferences)
            {
                IPivotableColumn col = null;
                // The pool is tried first, then allColumns, which is where referenced ids are
                // found. A key with no matching offered column is dropped; keys "a" and "z" with
                // only "a" offered give an identity list of just "a".
                if (!this.availableColumns.TryGetValue(id, out col))
                    allColumns.TryGetValue(id, out col);

                if (col != null)
                    identityColumns.Add(col);
            }

            List<IPivotableColumn> categoryColumns = new List<IPivotableColumn>();
            foreach (string id in transformation.CategoryReferences)
            {
                IPivotableColumn col = null;
                if (!this.availableColumns.TryGetValue(id, out col))
                    allColumns.TryGetValue(id, out col);

                if (col != null)
                    categoryColumns.Add(col);
            }

            identityPivotColumnControl.Initiate(identityColumns, this.availableColumns);
            categoryPivotColumnControl.Initiate(categoryColumns, this.availableColumns);
            // The aggregation controls take the transformation's aggregations directly and receive
            // allColumns to resolve their column references.
            valuesPivotColumnControl.Initiate(transformation.DataColumns, this.availableColumns, allColumns, allAggregations);
            otherPivotColumnControl.Initiate(transformation.AdditionalColumns, this.availableColumns, allColumns, allAggregations);
            // The pattern is shown as stored and trimmed only when OK is clicked.
            namingTextBox.Text = transformation.ColumnNamingPattern;
            // Sets the initial OK state; later changes arrive through IsEmptyChanged.
            UpdateOkButtonEnabling();
        }

        private void UpdateOkButtonEnabling()
        {
            okButton.Enabled = !valuesPivotColumnControl.IsEmpty;
        }

        private static string KeyGetter(IPivotableColumn c)
        {
            return c.Id;
        }

        public PivotTransformation ResultingTransformation
        {
            get { return resultingTransformation; }
        }

        /// <summary>
        /// Average and Sum accept only the numeric types, Boolean included. Max and Min also accept
        /// String, Time and DateTime. The last four entries use the constructor without a type
        /// list.
        /// </summary>
        private static void SetupAggregationTypes(out List<AggregationType> aggregationTypes)
        {
            aggregationTypes = new List<AggregationType>();

            IList<ColumnElementDataType> numericDataTypesOnly;
            IList<ColumnElementDataType> allDataTypes;

            numericDataTypesOnly = new[]
            {
                ColumnElementDataType.Boolean,
                ColumnElementDataType.Integer,
                ColumnElementDataType.LongInteger,
                ColumnElementDataType.SingleReal,
                ColumnElementDataType.Real
            };
            allDataTypes = new[]
            {
                ColumnElementDataType.Boolean,
                ColumnElementDataType.Integer,
                ColumnElementDataType.LongInteger,
                ColumnElementDataType.SingleReal,
                ColumnElementDataType.Real,
                ColumnElementDataType.String,
                ColumnElementDataType.Time,
                ColumnElementDataType.DateTime
            };

            aggregationTypes.Add(new AggregationType("Average", "dat:Average", numericDataTypesOnly));
            aggregationTypes.Add(new AggregationType("Max", "dat:Max", allDataTypes));
            aggregationTypes.Add(new AggregationType("Min", "dat:Min", allDataTypes));
            aggregationTypes.Add(new AggregationType("Sum", "dat:Sum", numericDataTypesOnly));
            aggregationTypes.Add(new AggregationType("Count", "dat:Count"));
            aggregationTypes.Add(new AggregationType("Concatenate", "dat:Concatenate"));
            aggregationTypes.Add(new AggregationType("Unique Concatenate", "dat:ConcatenateSet"));
            aggregationTypes.Add(new AggregationType("None", "dat:SingleRow"));
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            // Uses the namespace, navigator and keyword that InitializeComponent loads from
            // resources for this form.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The button's DialogResult is OK, so this handler fills the result before the dialog
            // closes with OK. Ids come from the identity and category controls, aggregations from
            // the values and other controls.
            resultingTransformation = new PivotTransformation(
                identityPivotColumnControl.GetColumnIds(),
                categoryPivotColumnControl.GetColumnIds(),
                valuesPivotColumnControl.GetAggregations(),
                otherPivotColumnControl.GetAggregations(),
                namingTextBox.Text.Trim());
        }

        /// <summary>
        /// Keeps OK disabled whenever the values control has no entries.
        /// </summary>
        private void valuesPivotColumnControl_IsEmptyChanged(object sender, EventArgs e)
        {
            UpdateOkButtonEnabling();
        }

        /// <summary>
        /// components owns the tooltip and error provider created in InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text, positions and help settings come from the form's resources. AcceptButton and
        /// CancelButton map Enter and Escape to OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PivotDialog));
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.helpButton = new Button();
            this.toolTip = new ToolTip(this.components);
            this.namingTextBox = new TextBox();
            this.categoryGroup = new GroupBox();
            this.categoryPivotColumnControl = new PivotColumnControl();
            this.categoryLabel = new Label();
            this.transferGroup = new GroupBox();
            this.otherPivotColumnControl = new PivotColumnControl();
            this.transferLabel = new Label();
            this.valuesGroup = new GroupBox();
            this.valuesPivotColumnControl = new PivotColumnControl();
            this.valuesLabel = new Label();
            this.namingSchemeLabel = new Label();
            this.identityGroup = new GroupBox();
            this.identityPivotColumnControl = new PivotColumnControl();
            this.identityLabel = new Label();
            this.pictureBox4 = new PictureBox();
            this.pictureBox3 = new PictureBox();
            this.pictureBox2 = new PictureBox();
            this.IdentityPicture = new PictureBox();
            this.errorProvider = new ErrorProvider(this.components);
            this.helpProvider = new DxpHelpProvider();
            this.categoryGroup.SuspendLayout();
            this.transferGroup.SuspendLayout();
            this.valuesGroup.SuspendLayout();
            this.identityGroup.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((ISupportInitialize)(this.IdentityPicture)).BeginInit();
            ((ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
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
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new EventHandler(this.helpButton_Click);
            // 
            // namingTextBox
            // 
            resources.ApplyResources(this.namingTextBox, "namingTextBox");
            this.namingTextBox.Name = "namingTextBox";
            this.toolTip.SetToolTip(this.namingTextBox, resources.GetString("namingTextBox.ToolTip"));
            // 
            // categoryGroup
            // 
            resources.ApplyResources(this.categoryGroup, "categoryGroup");
            this.categoryGroup.Controls.Add(this.categoryPivotColumnControl);
            this.categoryGroup.Controls.Add(this.categoryLabel);
            this.categoryGroup.Name = "categoryGroup";
            this.categoryGroup.TabStop = false;
            // 
            // categoryPivotColumnControl
            // 
            resources.ApplyResources(this.categoryPivotColumnControl, "categoryPivotColumnControl");
            this.categoryPivotColumnControl.Name = "categoryPivotColumnControl";
            // 
            // categoryLabel
            // 
            resources.ApplyResources(this.categoryLabel, "categoryLabel");
            this.categoryLabel.Name = "categoryLabel";
            // 
            // transferGroup
            // 
            resources.ApplyResources(this.transferGroup, "transferGroup");
            this.transferGroup.Controls.Add(this.otherPivotColumnControl);
            this.transferGroup.Controls.Add(this.transferLabel);
            this.transferGroup.Name = "transferGroup";
            this.transferGroup.TabStop = false;
            // 
            // otherPivotColumnControl
            // 
            resources.ApplyResources(this.otherPivotColumnControl, "otherPivotColumnControl");
            this.otherPivotColumnControl.Name = "otherPivotColumnControl";
            // 
            // transferLabel
            // 
            resources.ApplyResources(this.transferLabel, "transferLabel");
            this.transferLabel.Name = "transferLabel";
            // 
            // valuesGroup
            // 
            resources.ApplyResources(this.valuesGroup, "valuesGroup");
            this.valuesGroup.Controls.Add(this.valuesPivotColumnControl);
            this.valuesGroup.Controls.Add(this.valuesLabel);
            this.valuesGroup.Controls.Add(this.namingTextBox);
            this.valuesGroup.Controls.Add(this.namingSchemeLabel);
            this.valuesGroup.Name = "valuesGroup";
            this.valuesGroup.TabStop = false;
            // 
            // valuesPivotColumnControl
            // 
            resources.ApplyResources(this.valuesPivotColumnControl, "valuesPivotColumnControl");
            this.valuesPivotColumnControl.Name = "valuesPivotColumnControl";
            this.valuesPivotColumnControl.IsEmptyChanged += new EventHandler(this.valuesPivotColumnControl_IsEmptyChanged);
            // 
            // valuesLabel
            // 
            resources.ApplyResources(this.valuesLabel, "valuesLabel");
            this.valuesLabel.Name = "valuesLabel";
            // 
            // namingSchemeLabel
            // 
            resources.ApplyResources(this.namingSchemeLabel, "namingSchemeLabel");
            this.namingSchemeLabel.Name = "namingSchemeLabel";
            // 
            // identityGroup
            // 
            resources.ApplyResources(this.identityGroup, "identityGroup");
            this.identityGroup.Controls.Add(this.identityPivotColumnControl);
            this.identityGroup.Controls.Add(this.identityLabel);
            this.identityGroup.Name = "identityGroup";
            this.identityGroup.TabStop = false;
            // 
            // identityPivotColumnControl
            // 
            resources.ApplyResources(this.identityPivotColumnControl, "identityPivotColumnControl");
            this.identityPivotColumnControl.Name = "identityPivotColumnControl";
            // 
            // identityLabel
            // 
            resources.ApplyResources(this.identityLabel, "identityLabel");
            this.identityLabel.Name = "identityLabel";
            // 
            // pictureBox4
            // 
            this.pictureBox4.Image = Elteno.Dxp.Forms.Properties.Resources.PivotOther;
            resources.ApplyResources(this.pictureBox4, "pictureBox4");
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.TabStop = false;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = Elteno.Dxp.Forms.Properties.Resources.PivotValues;
            resources.ApplyResources(this.pictureBox3, "pictureBox3");
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = Elteno.Dxp.Forms.Properties.Resources.PivotCategory;
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // IdentityPicture
            // 
            this.IdentityPicture.Image = Elteno.Dxp.Forms.Properties.Resources.PivotIdentity;
            resources.ApplyResources(this.IdentityPicture, "IdentityPicture");
            this.IdentityPicture.Name = "IdentityPicture";
            this.IdentityPicture.TabStop = false;
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // PivotDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.pictureBox4);
            this.Controls.Add(this.pictureBox3);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.IdentityPicture);
            this.Controls.Add(this.transferGroup);
            this.Controls.Add(this.categoryGroup);
            this.Controls.Add(this.valuesGroup);
            this.Controls.Add(this.identityGroup);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PivotDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.categoryGroup.ResumeLayout(false);
            this.categoryGroup.PerformLayout();
            this.transferGroup.ResumeLayout(false);
            this.transferGroup.PerformLayout();
            this.valuesGroup.ResumeLayout(false);
            this.valuesGroup.PerformLayout();
            this.identityGroup.ResumeLayout(false);
            this.identityGroup.PerformLayout();
            ((ISupportInitialize)(this.pictureBox4)).EndInit();
            ((ISupportInitialize)(this.pictureBox3)).EndInit();
            ((ISupportInitialize)(this.pictureBox2)).EndInit();
            ((ISupportInitialize)(this.IdentityPicture)).EndInit();
            ((ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
