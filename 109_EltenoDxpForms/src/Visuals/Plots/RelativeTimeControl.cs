/*
 * Lets the user choose a relative time: a unit from a drop-down, plus an amount for units that
 * need one, or a custom expression edited in a separate dialog. The result is exposed as
 * RelativeTime, with a RelativeTimeChanged event. Init must run first, since it takes the data
 * table's relative-time capabilities and fills the unit list; without capabilities no value is
 * built from the controls. User edits flow from the combo box or amount box through
 * UpdateRelativeTime into the RelativeTime setter, which rewrites the controls from the new value
 * and raises the event. The isUpdatingControls flag keeps the controls' own change events from
 * feeding back while values are set in code.
 */
namespace Elteno.Dxp.Forms.Visuals.Plots
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Visuals;
    using Elteno.Dxp.Forms.Data;
    using Elteno.Dxp.Forms.Properties;

    internal class RelativeTimeControl : UserControl
    {
        private ToolTip toolTip;
        private DataManager dataManager;
        private DataTable dataTable;
        /// <summary>
        /// Null until Init is called with a data table; used to create and parse RelativeTime
        /// values.
        /// </summary>
        private RelativeTimeCapabilities capabilities;
        /// <summary>
        /// Set while controls are written from code, so SelectedIndexChanged and ValueChanged do
        /// not rebuild RelativeTime from half-updated controls.
        /// </summary>
        private bool isUpdatingControls;
        private RelativeTime relativeTime;
        private bool compact;

        private IContainer components;
        private ComboBox unitComboBox;
        private Elteno.Dxp.Forms.Application.MultilineTextbox expressionTextBox;
        private NumericUpDown amountNumericUpDown;
        internal Button editExpressionButton;

        public RelativeTimeControl()
        {
            this.IncludeNow = true;

            this.InitializeComponent();

            // The amount box is blanked under the flag so it does not trigger UpdateRelativeTime.
            // The blank text later marks the amount as not yet chosen.
            this.isUpdatingControls = true;
            this.amountNumericUpDown.Maximum = 999;
            this.amountNumericUpDown.Text = string.Empty;
            this.isUpdatingControls = false;
        }

        public event EventHandler RelativeTimeChanged;

        [Browsable(false)]
        public RelativeTime RelativeTime
        {
            get
            {
                return this.relativeTime;
            }

            // Skipped while hosted in the designer. Otherwise every assignment, including those
            // from UpdateRelativeTime, resyncs the controls and raises RelativeTimeChanged, with
            // no check for an unchanged value.
            set
            {
                this.relativeTime = value;
                if (!ControlExtensions.IsDesignerHosted(this))
                {
                    this.UpdateControls();
                    this.OnRelativeTimeChanged();
                }
            }
        }

        [DefaultValue(false)]
        public bool Compact
        {
            get
            {
                return this.compact;
            }

            // Hides the expression box and its button and stretches the unit list to the control's
            // right edge. Short unit names apply only to lists that Init fills after this is set.
            set
            {
                this.compact = value;
                this.editExpressionButton.Visible = !this.compact;
                this.expressionTextBox.Visible = !this.compact;
                if (this.compact)
                {
                    this.unitComboBox.Width = this.Width - this.unitComboBox.Left;
                }
            }
        }

        [DefaultValue(true)]
        public bool IncludeNow { get; set; }

        [Browsable(true), Localizable(true)]
        public string CustomText { get; set; }

        private TimeUnitComboBoxItem SelectedTimeUnit
        {
            get
            {
                var unit = (TimeUnitComboBoxItem)this.unitComboBox.SelectedItem;
                return unit;
            }
        }

        /// <summary>
        /// A null data table leaves capabilities null. The unit list is rebuilt from scratch, so
        /// any custom item added earlier is dropped.
        /// </summary>
        public void Init(DataManager dataManager, DataTable dataTable)
        {
            this.dataManager = dataManager;
            this.dataTable = dataTable;
            this.capabilities = dataTable?.Capabilites.RelativeTimeCapabilities;
            var items = TimeUnitComboBoxItem.GetItems(this.Compact, this.IncludeNow).ToArray();
            this.unitComboBox.Items.Clear();
            this.unitComboBox.Items.AddRange(items);
        }

        /// <summary>
        /// Blanks and disables the amount, then removes any earlier custom item so at most one
        /// exists. It adds and selects a new custom item labelled with CustomText, or with the
        /// default resource text when that is empty. The flag is restored rather than cleared
        /// because UpdateControls calls this while already holding it.
        /// </summary>
        public void SetCustom()
        {
            var oldIsUpdatingControls = this.isUpdatingControls;
            this.isUpdatingControls = true;
            this.amountNumericUpDown.Text = string.Empty;
            this.amountNumericUpDown.Enabled = false;
            this.RemoveCustom();

            var custom = TimeUnitComboBoxItem.CreateCustom(
                string.IsNullOrEmpty(this.CustomText) ? Resources.TimeUnitComboBoxItem_Custom : this.CustomText);

            this.unitComboBox.Items.Add(custom);
            this.unitComboBox.SelectedItem = custom;
            this.isUpdatingControls = oldIsUpdatingControls;
        }

        public void SetToolTip(string text)
        {
            this.toolTip.SetToolTip(this.unitComboBox, text);
        }

        /// <summary>
        /// Return in the amount box is handled here: the text is reassigned and selected, and
        /// returning true keeps the key from being processed further, for example by a form's
        /// accept button.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Return && this.amountNumericUpDown.Focused)
            {
                this.amountNumericUpDown.Text = this.amountNumericUpDown.Text;
                this.amountNumericUpDown.Select(0, this.amountNumericUpDown.Text.Length);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// A null result means the expression dialog was cancelled, and the value is left as it
        /// was.
        /// </summary>
        private void EditExpressionButtonClick(object sender, EventArgs e)
        {
            var expression = this.PromptForExpression();
            if (expression is object)
            {
                this.RelativeTime = this.capabilities.Parse(expression);
            }
        }

        private void UnitComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.isUpdatingControls)
            {
                return;
            }

            // this check avoids overriding a value given by designer
            if (string.IsNullOrEmpty(this.amountNumericUpDown.Text) && this.SelectedTimeUnit.Type.RequiresAmountBeforeNow)
            {
                // A unit that needs an amount, with the box still blank, gets a default of 5. It
                // is set under the flag so it does not trigger a second update before the call
                // below.
                this.isUpdatingControls = true;
                this.amountNumericUpDown.Value = 5;
                this.isUpdatingControls = false;
            }

            this.UpdateRelativeTime();
        }

        private void AmountNumericUpDownValueChanged(object sender, EventArgs e)
        {
            if (!this.isUpdatingControls)
            {
                this.UpdateRelativeTime();
            }
        }

        /// <summary>
        /// Builds a value only for non-custom units, and only once Init has supplied capabilities.
        /// For example, a unit requiring an amount with the box at 5 gives Create(type, 5), while a
        /// unit without one gives Create(type, null).
        /// </summary>
        private void UpdateRelativeTime()
        {
            // Custom is updated by expression text editing
            if (this.SelectedTimeUnit is object && this.SelectedTimeUnit.Type != RelativeTimeType.Custom && this.capabilities is object)
            {
                int? amount = this.SelectedTimeUnit.Type.RequiresAmountBeforeNow
                                  ? (int?)Math.Round(this.amountNumericUpDown.Value)
                                  : null;
                this.RelativeTime = this.capabilities.Create(this.SelectedTimeUnit.Type, amount);
            }
        }

        private void RemoveCustom()
        {
            var custom = this.unitComboBox.Items.Cast<TimeUnitComboBoxItem>().FirstOrDefault(i => i.Type == RelativeTimeType.Custom);
            if (custom is object)
            {
                this.unitComboBox.Items.Remove(custom);
            }
        }

        /// <summary>
        /// Writes the controls from relativeTime under the flag; with no capabilities or no value,
        /// all three controls are cleared.
        /// </summary>
        private void UpdateControls()
        {
            this.isUpdatingControls = true;

            if (this.capabilities is object && this.relativeTime is object)
            {
                this.expressionTextBox.Text = this.relativeTime.Expression;

                this.RemoveCustom();

                if (this.relativeTime.Type == RelativeTimeType.Custom)
                {
                    this.SetCustom();
                }
                else if (this.relativeTime.HasAmountBeforeNow)
                {
                    this.amountNumericUpDown.Enabled = true;
                    this.amountNumericUpDown.Text = " ";
                    // NumericUpDown rejects values outside its Minimum of 1 and Maximum of 999, so
                    // AmountBeforeNow has to lie in that range.
                    this.amountNumericUpDown.Value = (decimal)this.relativeTime.AmountBeforeNow.Value;
                }
                else
                {
                    this.amountNumericUpDown.Text = string.Empty;
                    this.amountNumericUpDown.Enabled = false;
                }

                // If no item matches, for example a Now value when IncludeNow is false, the
                // selection is cleared.
                var selected =
                    this.unitComboBox.Items.Cast<TimeUnitComboBoxItem>().FirstOrDefault(i => i.Type == this.relativeTime.Type);
                this.unitComboBox.SelectedItem = selected;
            }
            else
            {
                this.expressionTextBox.Text = string.Empty;
                this.amountNumericUpDown.Text = string.Empty;
                this.unitComboBox.SelectedItem = null;
            }

            this.isUpdatingControls = false;
        }

        /// <summary>
        /// Seeds the expression dialog with the current expression, or an empty one, and a
        /// predicate that rejects every column. Returns the edited text on OK and null otherwise.
        /// </summary>
        private string PromptForExpression()
        {
            var clause = new WhenClauseExpression(this.dataTable) { Expression = this.relativeTime?.Expression ?? string.Empty };

            using (var dialog = new ExpressionDialog(Resources.LimitDataUsingExpression, clause, this.dataManager, "201005"))
            {
                dialog.ColumnIncludePredicate = col => false;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    return clause.Expression;
                }
            }

            return null;
        }

        private void OnRelativeTimeChanged()
        {
            this.RelativeTimeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(RelativeTimeControl));
            this.unitComboBox = new ComboBox();
            this.editExpressionButton = new Button();
            this.amountNumericUpDown = new NumericUpDown();
            this.toolTip = new ToolTip(this.components);
            this.expressionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            ((ISupportInitialize)this.amountNumericUpDown).BeginInit();
            this.SuspendLayout();

            // unitComboBox
            resources.ApplyResources(this.unitComboBox, "unitComboBox");
            this.unitComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.unitComboBox.FormattingEnabled = true;
            this.unitComboBox.Name = "unitComboBox";
            this.unitComboBox.SelectedIndexChanged += new EventHandler(this.UnitComboBoxSelectedIndexChanged);

            // editExpressionButton
            resources.ApplyResources(this.editExpressionButton, "editExpressionButton");
            this.editExpressionButton.Name = "editExpressionButton";
            this.editExpressionButton.UseVisualStyleBackColor = true;
            this.editExpressionButton.Click += new EventHandler(this.EditExpressionButtonClick);

            // amountNumericUpDown
            resources.ApplyResources(this.amountNumericUpDown, "amountNumericUpDown");
            this.amountNumericUpDown.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            this.amountNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.amountNumericUpDown.Name = "amountNumericUpDown";
            this.amountNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.amountNumericUpDown.ValueChanged += new EventHandler(this.AmountNumericUpDownValueChanged);

            // expressionTextBox
            this.expressionTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.expressionTextBox, "expressionTextBox");
            this.expressionTextBox.Name = "expressionTextBox";
            this.expressionTextBox.ReadOnly = true;
            this.expressionTextBox.TabStop = false;

            // RelativeTimeControl
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.amountNumericUpDown);
            this.Controls.Add(this.unitComboBox);
            this.Controls.Add(this.expressionTextBox);
            this.Controls.Add(this.editExpressionButton);
            this.Name = "RelativeTimeControl";
            ((ISupportInitialize)this.amountNumericUpDown).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Combo box entry that pairs a relative-time type with the text the list shows through
        /// ToString.
        /// </summary>
        private class TimeUnitComboBoxItem
        {
            private readonly string displayName;

            private TimeUnitComboBoxItem(RelativeTimeType type, string displayName)
            {
                this.Type = type;
                this.displayName = displayName;
            }

            public RelativeTimeType Type { get; }

            public static TimeUnitComboBoxItem CreateCustom(string text)
            {
                return new TimeUnitComboBoxItem(RelativeTimeType.Custom, text);
            }

            /// <summary>
            /// Lazily yields one item per selectable type, leaving out Now unless includeNow is
            /// set.
            /// </summary>
            public static IEnumerable<TimeUnitComboBoxItem> GetItems(bool shortDisplayNames, bool includeNow)
            {
                foreach (var type in RelativeTimeType.AllSelectableTypes)
                {
                    if (type != RelativeTimeType.Now || includeNow)
                    {
                        yield return new TimeUnitComboBoxItem(
                            type, shortDisplayNames ? type.GetShortDisplayName(false) : type.LongDisplayName);
                    }
                }
            }

            public override string ToString()
            {
                return this.displayName;
            }
        }
    }
}
