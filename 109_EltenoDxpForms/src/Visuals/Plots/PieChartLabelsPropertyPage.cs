/*
 * Binds the pie chart label settings to controls. These are the maximum label count, the three
 * label content flags, the visibility and position choices, and the percentage limit and decimal
 * digits. The constructor stores the visual attributes, builds the controls, and registers
 * UpdateControls on a trigger covering ten attribute properties. It then refreshes once.
 * OnUpdateControls copies each property into its control and enables the visibility group only
 * when some label content is chosen. Each control handler returns during an update and otherwise
 * writes its value into the attributes only when it differs, so the trigger fires only for real
 * changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Plots {

    /// <summary>
    /// Property page for the PieChart Labels section in the Properties dialog.
    /// </summary>
    [DoNotUseOutsideAssembly, System.ComponentModel.DesignTimeVisible(false)]
    internal class PieChartLabelsPropertyPage : PropertyPage {
        private PieChartVisualAttributes visualAttributes;

        private IContainer components;
        private GroupBox groupBox2;
        private RadioButton radioButtonAll;
        private RadioButton radioButtonNone;
        private RadioButton radioButtonMarked;
        private GroupBox groupBox1;
        private NumericUpDown numericUpDownMaxLabels;
        private Label label1;
        private CheckBox checkBoxPercentage;
        private CheckBox checkBoxValue;
        private CheckBox checkBoxCategory;
        private GroupBox groupBox3;
        private RadioButton radioButtonInside;
        private RadioButton radioButtonOutside;
        private Label label2;
        private NumericUpDown numericUpDownPercentageLimit;
        private NumericUpDown numericUpDownPercentageDecimalDigits;
        private Label label3;

        /// <summary>
        /// Builds the controls only; visualAttributes stays null, so OnUpdateControls cannot run
        /// against this instance.
        /// </summary>
        private PieChartLabelsPropertyPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the PieChartLabelsPropertyPage class.
        /// </summary>
        public PieChartLabelsPropertyPage(PieChartVisualAttributes visualAttributes, string topicId)
            : base(topicId) {

            // Checked before the field is stored and before InitializeComponent, so a null
            // argument fails before any control is built.
            Robustness.ValidateArgumentNotNull("visualAttributes", visualAttributes);

            this.visualAttributes = visualAttributes;

            InitializeComponent();

            // One trigger lists every property; a change to any of them, including PieSize and
            // SortSectorsBySize, re-runs the whole OnUpdateControls.
            EventManager.AddEventHandler(UpdateControls,
                Trigger.CreatePropertyTrigger((DocumentNode)visualAttributes,
                 PieChartVisualAttributes.PropertyNames.LabelCategory,
                 PieChartVisualAttributes.PropertyNames.LabelPercentage,
                 PieChartVisualAttributes.PropertyNames.LabelPercentageDecimalDigits,
                 PieChartVisualAttributes.PropertyNames.LabelPercentageLimit,
                 PieChartVisualAttributes.PropertyNames.LabelPosition,
                 PieChartVisualAttributes.PropertyNames.LabelValue,
                 PieChartVisualAttributes.PropertyNames.LabelVisibility,
                 PieChartVisualAttributes.PropertyNames.MaxNumberOfLabels,
                 PieChartVisualAttributes.PropertyNames.PieSize,
                 PieChartVisualAttributes.PropertyNames.SortSectorsBySize));

            // Initial sync: replaces the designer defaults set in InitializeComponent (100, 5 and
            // 5) with the document's values.
            UpdateControls();
        }
        
        /// <summary>
        /// Releases the resources used by the PieChartLabelsPropertyPage.
        /// </summary> 
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
                visualAttributes = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Updates the controls on the PieChartLabelsPropertyPage.
        /// </summary>
        protected override void OnUpdateControls() {
            base.OnUpdateControls();
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum;
            // InitializeComponent sets Maximum to 200 here, so the document value must fit that
            // range.
            numericUpDownMaxLabels.Value = visualAttributes.MaxNumberOfLabels;
            checkBoxPercentage.Checked = visualAttributes.LabelPercentage;
            checkBoxValue.Checked = visualAttributes.LabelValue;
            checkBoxCategory.Checked = visualAttributes.LabelCategory;
            // All three buttons are assigned, so exactly one ends up checked when LabelVisibility
            // is None, Marked or All.
            radioButtonNone.Checked = (visualAttributes.LabelVisibility == LabelVisibility.None);
            radioButtonMarked.Checked = (visualAttributes.LabelVisibility == LabelVisibility.Marked);
            radioButtonAll.Checked = (visualAttributes.LabelVisibility == LabelVisibility.All);
            radioButtonInside.Checked = (visualAttributes.LabelPosition == LabelPosition.Inside);
            radioButtonOutside.Checked = (visualAttributes.LabelPosition == LabelPosition.Outside);
            numericUpDownPercentageLimit.Value = visualAttributes.LabelPercentageLimit;
            numericUpDownPercentageDecimalDigits.Value = visualAttributes.LabelPercentageDecimalDigits;

            // Example: with percentage, value and category all off, the visibility group is
            // disabled; turning any one on enables it. This is recomputed only here, so a click
            // takes effect once the trigger calls back.
            if (checkBoxPercentage.Checked || checkBoxValue.Checked || checkBoxCategory.Checked) {
                groupBox2.Enabled = true;
            } else {
                groupBox2.Enabled = false;
            }
        }

        private void numericUpDownMaxLabels_ValueChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            // The decimal control value is cast to int and compared, so an equal value causes no
            // write and no trigger.
            if (visualAttributes.MaxNumberOfLabels != (int)numericUpDownMaxLabels.Value) {
                visualAttributes.MaxNumberOfLabels = (int)numericUpDownMaxLabels.Value;
            }
        }

        private void checkBoxPercentage_CheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            if (visualAttributes.LabelPercentage != checkBoxPercentage.Checked) {
                visualAttributes.LabelPercentage = checkBoxPercentage.Checked;
            }
        }

        private void checkBoxValue_CheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            if (visualAttributes.LabelValue != checkBoxValue.Checked) {
                visualAttributes.LabelValue = checkBoxValue.Checked;
            }
        }

        private void checkBoxCategory_CheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            if (visualAttributes.LabelCategory != checkBoxCategory.Checked) {
                visualAttributes.LabelCategory = checkBoxCategory.Checked;
            }
        }

        /// <summary>
        /// Ignores the button's own Checked state and writes its fixed value whenever the event
        /// fires; the comparison skips the write when LabelVisibility already holds it.
        /// </summary>
        private void radioButtonNone_CheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            if (visualAttributes.LabelVisibility != LabelVisibility.None) {
                visualAttributes.LabelVisibility = LabelVisibility.None;
            }
        }

        /// <summary>
        /// Same pattern as radioButtonNone_CheckedChanged, for Marked.
        /// </summary>
        private void radioButtonMarked_CheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            if (visualAttributes.LabelVisibility != LabelVisibility.Marked) {
                visualAttributes.LabelVisibility = LabelVisibility.Marked;
            }
        }

        /// <summary>
        /// Same pattern, for All.
        /// </summary>
        private void radioButtonAll_CheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            if (visualAttributes.LabelVisibility != LabelVisibility.All) {
                visualAttributes.LabelVisibility = LabelVisibility.All;
            }
        }

        /// <summary>
        /// Writes the fixed Inside position whenever the event fires, unless LabelPosition already
        /// holds it.
        /// </summary>
        private void radioButtonInside_CheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) return;

            if (visualAttributes.LabelPosition != LabelPosition.Inside) {
                visualAttributes.LabelPosition = LabelPosition.Inside;
            }
        }

        /// <summary>
        /// Counterpart of radioButtonInside_CheckedChanged, for Outside.
        /// </summary>
        private void radioButtonOutside_CheckedChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            if (visualAttributes.LabelPosition != LabelPosition.Outside) {
                visualAttributes.LabelPosition = LabelPosition.Outside;
            }
        }


        /// <summary>
        /// Same compare-then-write pattern as the maximum label count handler, for
        /// LabelPercentageLimit.
        /// </summary>
        private void numericUpDownPercentageLimit_ValueChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            if (visualAttributes.LabelPercentageLimit != (int)numericUpDownPercentageLimit.Value) {
                visualAttributes.LabelPercentageLimit = (int)numericUpDownPercentageLimit.Value;
            }
        }

        /// <summary>
        /// Accepted range is 0 to 6 through the control's Maximum; the cast value goes to
        /// LabelPercentageDecimalDigits.
        /// </summary>
        private void numericUpDownPercentageDecimalDigits_ValueChanged(object sender, EventArgs e) {
            if (IsUpdating) return;
            if (visualAttributes.LabelPercentageDecimalDigits != (int)numericUpDownPercentageDecimalDigits.Value) {
                visualAttributes.LabelPercentageDecimalDigits = (int)numericUpDownPercentageDecimalDigits.Value;
            }
        }

        /// <summary>
        /// Each NumericUpDown is given its Value before its ValueChanged handler is attached, so
        /// these defaults never reach the document.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PieChartLabelsPropertyPage));
            this.groupBox2 = new GroupBox();
            this.radioButtonAll = new RadioButton();
            this.radioButtonNone = new RadioButton();
            this.radioButtonMarked = new RadioButton();
            this.groupBox1 = new GroupBox();
            this.checkBoxCategory = new CheckBox();
            this.checkBoxValue = new CheckBox();
            this.checkBoxPercentage = new CheckBox();
            this.numericUpDownMaxLabels = new NumericUpDown();
            this.label1 = new Label();
            this.groupBox3 = new GroupBox();
            this.radioButtonInside = new RadioButton();
            this.radioButtonOutside = new RadioButton();
            this.label2 = new Label();
            this.numericUpDownPercentageLimit = new NumericUpDown();
            this.numericUpDownPercentageDecimalDigits = new NumericUpDown();
            this.label3 = new Label();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)this.numericUpDownMaxLabels).BeginInit();
            this.groupBox3.SuspendLayout();
            ((ISupportInitialize)this.numericUpDownPercentageLimit).BeginInit();
            ((ISupportInitialize)this.numericUpDownPercentageDecimalDigits).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.radioButtonAll);
            this.groupBox2.Controls.Add(this.radioButtonNone);
            this.groupBox2.Controls.Add(this.radioButtonMarked);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // radioButtonAll
            // 
            resources.ApplyResources(this.radioButtonAll, "radioButtonAll");
            this.radioButtonAll.Name = "radioButtonAll";
            this.radioButtonAll.UseVisualStyleBackColor = true;
            this.radioButtonAll.CheckedChanged += new EventHandler(this.radioButtonAll_CheckedChanged);
            // 
            // radioButtonNone
            // 
            resources.ApplyResources(this.radioButtonNone, "radioButtonNone");
            this.radioButtonNone.Name = "radioButtonNone";
            this.radioButtonNone.UseVisualStyleBackColor = true;
            this.radioButtonNone.CheckedChanged += new EventHandler(this.radioButtonNone_CheckedChanged);
            // 
            // radioButtonMarked
            // 
            resources.ApplyResources(this.radioButtonMarked, "radioButtonMarked");
            this.radioButtonMarked.Name = "radioButtonMarked";
            this.radioButtonMarked.UseVisualStyleBackColor = true;
            this.radioButtonMarked.CheckedChanged += new EventHandler(this.radioButtonMarked_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxCategory);
            this.groupBox1.Controls.Add(this.checkBoxValue);
            this.groupBox1.Controls.Add(this.checkBoxPercentage);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // checkBoxCategory
            // 
            resources.ApplyResources(this.checkBoxCategory, "checkBoxCategory");
            this.checkBoxCategory.Name = "checkBoxCategory";
            this.checkBoxCategory.UseVisualStyleBackColor = true;
            this.checkBoxCategory.CheckedChanged += new EventHandler(this.checkBoxCategory_CheckedChanged);
            // 
            // checkBoxValue
            // 
            resources.ApplyResources(this.checkBoxValue, "checkBoxValue");
            this.checkBoxValue.Name = "checkBoxValue";
            this.checkBoxValue.UseVisualStyleBackColor = true;
            this.checkBoxValue.CheckedChanged += new EventHandler(this.checkBoxValue_CheckedChanged);
            // 
            // checkBoxPercentage
            // 
            resources.ApplyResources(this.checkBoxPercentage, "checkBoxPercentage");
            this.checkBoxPercentage.Name = "checkBoxPercentage";
            this.checkBoxPercentage.UseVisualStyleBackColor = true;
            this.checkBoxPercentage.CheckedChanged += new EventHandler(this.checkBoxPercentage_CheckedChanged);
            // 
            // numericUpDownMaxLabels
            // 
            resources.ApplyResources(this.numericUpDownMaxLabels, "numericUpDownMaxLabels");
            this.numericUpDownMaxLabels.Maximum = 200;
            this.numericUpDownMaxLabels.Name = "numericUpDownMaxLabels";
            this.numericUpDownMaxLabels.Value = 100;
            this.numericUpDownMaxLabels.ValueChanged += new EventHandler(this.numericUpDownMaxLabels_ValueChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.radioButtonInside);
            this.groupBox3.Controls.Add(this.radioButtonOutside);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // radioButtonInside
            // 
            resources.ApplyResources(this.radioButtonInside, "radioButtonInside");
            this.radioButtonInside.Name = "radioButtonInside";
            this.radioButtonInside.UseVisualStyleBackColor = true;
            this.radioButtonInside.CheckedChanged += new EventHandler(this.radioButtonInside_CheckedChanged);
            // 
            // radioButtonOutside
            // 
            resources.ApplyResources(this.radioButtonOutside, "radioButtonOutside");
            this.radioButtonOutside.Name = "radioButtonOutside";
            this.radioButtonOutside.UseVisualStyleBackColor = true;
            this.radioButtonOutside.CheckedChanged += new EventHandler(this.radioButtonOutside_CheckedChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // numericUpDownPercentageLimit
            // 
            resources.ApplyResources(this.numericUpDownPercentageLimit, "numericUpDownPercentageLimit");
            this.numericUpDownPercentageLimit.Name = "numericUpDownPercentageLimit";
            this.numericUpDownPercentageLimit.Value = 5;
            this.numericUpDownPercentageLimit.ValueChanged += new EventHandler(this.numericUpDownPercentageLimit_ValueChanged);
            // 
            // numericUpDownPercentageDecimalDigits
            // 
            resources.ApplyResources(this.numericUpDownPercentageDecimalDigits, "numericUpDownPercentageDecimalDigits");
            this.numericUpDownPercentageDecimalDigits.Maximum = 6;
            this.numericUpDownPercentageDecimalDigits.Name = "numericUpDownPercentageDecimalDigits";
            this.numericUpDownPercentageDecimalDigits.Value = 5;
            this.numericUpDownPercentageDecimalDigits.ValueChanged += new EventHandler(this.numericUpDownPercentageDecimalDigits_ValueChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // PieChartLabelsPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.numericUpDownPercentageDecimalDigits);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.numericUpDownPercentageLimit);
            this.Controls.Add(this.numericUpDownMaxLabels);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "PieChartLabelsPropertyPage";
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((ISupportInitialize)this.numericUpDownMaxLabels).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((ISupportInitialize)this.numericUpDownPercentageLimit).EndInit();
            ((ISupportInitialize)this.numericUpDownPercentageDecimalDigits).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
