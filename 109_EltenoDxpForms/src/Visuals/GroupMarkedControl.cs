/*
 * Lets the user pick one of the model's columns, see a preview of its axis bindings and values,
 * and type a category name for grouping them. The constructor fills the column list and wires the
 * change handlers, UpdateForm refreshes the two read-only previews from model lists indexed by the
 * selected column, and CategoryNameChanged allows OK only for a non-blank name. Clicking OK runs
 * the model's TryGroup under the progress service, and if it fails the dialog stays open and marks
 * the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// The dialog for the 'Group Marked' command.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class GroupMarkedControl : System.Windows.Forms.Form
    {
        /// <summary>
        /// Supplies the columns and, for each column, the values, null flags and axis
        /// configurations. Only the constructor that takes a model sets it, so with the
        /// parameterless constructor it stays null.
        /// </summary>
        private readonly GroupMarkedModel groupMarkedModel;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label newCategoryNameLabel;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private global::Elteno.Dxp.Forms.DxpHelpProvider helpProvider;
        private global::Elteno.Dxp.Forms.Application.MultilineTextbox valuesTextBox;
        private global::Elteno.Dxp.Forms.Application.MultilineTextbox axisTextBox;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupMarkedControl" /> class.
        /// </summary>
        public GroupMarkedControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupMarkedControl"/> class with a <see cref="GroupMarkedModel"/>.
        /// </summary>
        /// <param name="model">The model.</param>
        public GroupMarkedControl(GroupMarkedModel model)
        {
            this.InitializeComponent();

            this.groupMarkedModel = model;

            // The combo entries are the model's columns in order, so the selected index also
            // indexes Items and IncludeNulls. Selecting index 0 needs at least one column.
            this.comboBox1.Items.AddRange(new List<object>(this.groupMarkedModel.Columns).ToArray());
            this.comboBox1.SelectedIndex = 0;
            // Handlers are attached after the initial selection, so that selection raises nothing.
            // The two explicit calls below fill the previews and set the OK state once.
            this.comboBox1.SelectedIndexChanged += (sender, e) => this.UpdateForm();
            this.textBox1.TextChanged += (sender, e) => this.CategoryNameChanged();
            this.UpdateForm();
            this.CategoryNameChanged();
        }

        private void CategoryNameChanged()
        {
            this.errorProvider1.Clear();
            // A name of only whitespace counts as empty. Clearing the error here lets a name
            // rejected by OkButton_Click be retried once the text changes.
            this.okButton.Enabled = !string.IsNullOrEmpty(this.textBox1.Text.Trim());
        }

        private void UpdateForm()
        {
            var index = this.comboBox1.SelectedIndex;

            this.axisTextBox.Text = string.Join(", ", this.groupMarkedModel.AxisConfigurations[this.groupMarkedModel.Columns[index]].Select(p => p.First.DisplayName));

            var values = this.groupMarkedModel.Items[index];
            var includeNulls = this.groupMarkedModel.IncludeNulls[index];

            // Shows at most five values. Example: 8 values with nulls gives five values plus the
            // 'and more' text with 8 - 5 + 1 = 4. Three values with nulls gives the three, a comma
            // and the null text. No values with nulls gives only the null text.
            var valuesText = string.Join(", ", values.Take(5))
                + (values.Count > 5 ? Localization.Format(Properties.Resources.GroupMarked_AndMoreFormatString, values.Count - 5 + (includeNulls ? 1 : 0))
                : includeNulls ? (values.Count > 0 ? ", " : string.Empty) + Properties.Resources.GroupMarkedNullValueText : string.Empty);

            this.valuesTextBox.Text = valuesText;
        }

        /// <summary>
        /// The click event for the OK button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The argument.</param>
        private void OkButton_Click(object sender, EventArgs e)
        {
            var category = this.textBox1.Text.Trim();
            var index = this.comboBox1.SelectedIndex;
            var success = false;
            // TryGroup's result reaches success through the closure and is checked next.
            this.groupMarkedModel.Visualization.Context.GetService<ProgressService>().ExecuteWithProgress(GroupMarkedModel.MenuText, Properties.Resources.GroupMarkedPromtModelControl_GroupingProgressDescription, () => success = this.groupMarkedModel.TryGroup(index, category));
            if (!success)
            {
                // The OK button's DialogResult would otherwise close the form. Resetting it to
                // None keeps the dialog open so the name can be changed.
                this.DialogResult = System.Windows.Forms.DialogResult.None;
                // OK stays disabled until the text changes, when CategoryNameChanged enables it
                // again and clears this error.
                this.okButton.Enabled = false;
                this.errorProvider1.SetIconAlignment(this.newCategoryNameLabel, System.Windows.Forms.ErrorIconAlignment.MiddleRight);
                this.errorProvider1.SetError(this.newCategoryNameLabel, Properties.Resources.GroupMarkedPromtModelControl_NameInUseErrorMsg);
                this.textBox1.Select();
            }
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        /// <summary><see cref="System.Windows.Forms.Form.Dispose(bool)"/></summary>
        /// <param name="disposing"><see cref="System.Windows.Forms.Form.Dispose(bool)"/></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.components?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GroupMarkedControl));
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.newCategoryNameLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.helpProvider = new global::Elteno.Dxp.Forms.DxpHelpProvider();
            this.axisTextBox = new global::Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.valuesTextBox = new global::Elteno.Dxp.Forms.Application.MultilineTextbox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            //
            // comboBox1
            //
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox1, "comboBox1");
            this.comboBox1.Name = "comboBox1";
            //
            // textBox1
            //
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // newCategoryNameLabel
            //
            resources.ApplyResources(this.newCategoryNameLabel, "newCategoryNameLabel");
            this.newCategoryNameLabel.Name = "newCategoryNameLabel";
            //
            // cancelButton
            //
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            //
            // okButton
            //
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            //
            // label3
            //
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            //
            // label6
            //
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            //
            // helpButton
            //
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            //
            // errorProvider1
            //
            this.errorProvider1.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            resources.ApplyResources(this.helpProvider, "helpProvider");
            //
            // axisTextBox
            //
            resources.ApplyResources(this.axisTextBox, "axisTextBox");
            this.axisTextBox.Name = "axisTextBox";
            this.axisTextBox.ReadOnly = true;
            this.axisTextBox.TabStop = false;
            //
            // valuesTextBox
            //
            resources.ApplyResources(this.valuesTextBox, "valuesTextBox");
            this.valuesTextBox.Name = "valuesTextBox";
            this.valuesTextBox.ReadOnly = true;
            this.valuesTextBox.TabStop = false;
            //
            // GroupMarkedControl
            //
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.valuesTextBox);
            this.Controls.Add(this.axisTextBox);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.newCategoryNameLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.comboBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GroupMarkedControl";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
