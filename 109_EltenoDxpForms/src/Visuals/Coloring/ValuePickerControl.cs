/*
 * Lets the user give a condition value for a coloring rule in one of several ways: typed text, a
 * date from a drop-down calendar, a quick-pick aggregate (min, max, average, median), a percent or
 * percentile, or an expression. A ValuePickerModel holds all the state. Each user action writes
 * into the model and then calls ControllerUpdated, which rebuilds the layout when needed and
 * copies the model's expression, display name, value and label back into the child controls. One
 * of the Initialize overloads should run before use, and InitMenuItems decides which quick-pick
 * entries the menu offers. The host hears about changes through Updated, Entered and
 * ValueSelected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Properties = Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
    [DoNotUseOutsideAssembly]
    internal sealed class ValuePickerControl : UserControl, IValuePicker
    {
        /// <summary>
        /// Holds the picker mode, value, label and expression; every refresh of the child controls
        /// reads from here, so the controls are never read back except in the commit handlers.
        /// </summary>
        readonly ValuePickerModel model;
        /// <summary>
        /// When true, ControllerUpdated rebuilds the layout only if the mode changed, and the Value
        /// menu item may raise ValueSelected.
        /// </summary>
        bool gradientParent;
        readonly DateTimeFormatter dateTimeFormatter;
        /// <summary>
        /// A new panel is created on every SetUpLayout call; the previous one is removed from
        /// Controls first.
        /// </summary>
        TableLayoutPanel tableLayout;
        /// <summary>
        /// Set while ControllerUpdated writes into the child controls, so the ExpressionChanged and
        /// Leave handlers ignore those writes instead of copying them back into the model and
        /// refreshing again.
        /// </summary>
        bool updatingFromController;
        /// <summary>
        /// Lets InitMenuItems turn the model's quick-pick list back into menu items; a
        /// QuickPickItem without an entry here makes the indexer throw KeyNotFoundException.
        /// </summary>
        readonly IDictionary<QuickPickItem, ToolStripMenuItem> toolStripmenueItems;
        /// <summary>
        /// The mode the current layout was built for; ControllerUpdated compares it with PickerMode
        /// to decide whether a rebuild is needed.
        /// </summary>
        PickerMode lastPickerMode;

        private IContainer components;
        private ContextMenuStrip valuePickerContextMenuStrip;
        private TextBox valueTextBox;
        private ExpressionTextBox expressionTextBox;
        private ToolStripMenuItem valueToolStripMenuItem;
        private ToolStripMenuItem customExpressionToolStripMenuItem;
        private ToolStripMenuItem minToolStripMenuItem;
        private ToolStripMenuItem maxToolStripMenuItem;
        private ToolStripMenuItem percentToolStripMenuItem;
        private ToolStripMenuItem percentileToolStripMenuItem;
        private ToolStripMenuItem averageToolStripMenuItem;
        private ToolStripMenuItem medianToolStripMenuItem;
        private Label valueLabel;
        private ValuePickerButton quickPickerButton;
        private ValuePickerButton valuePickerButton;

        public event EventHandler Updated;
        public event EventHandler Entered;
        public event EventHandler ValueSelected;

        public ValuePickerControl()
        {
            this.InitializeComponent();
            this.dateTimeFormatter = new DateTimeFormatter();
            this.model = new ValuePickerModel();

            // Typed text is committed to the model only when the text box loses focus, or through
            // OnReturnPressed.
            this.valueTextBox.Leave += this.ValueTextBox_Leave;
            // Mouse presses on the control, its label, text box, expression box and quick-pick
            // button all raise Entered, so the host learns this picker was activated wherever the
            // user clicks.
            this.valueTextBox.MouseDown += this.ValuePicker_Enter;

            this.expressionTextBox.ExpressionMouseDown += this.ValuePicker_Enter;

            this.expressionTextBox.AutoSize = true;
            this.valueLabel.MouseDown += this.ValuePicker_Enter;
            this.MouseDown += this.ValuePicker_Enter;
            this.quickPickerButton.MouseDown += this.ValuePicker_Enter;
            this.expressionTextBox.ExpressionChanged += this.ExpressionTextbox_Updated;

            this.quickPickerButton.TabIndex = 1;
            this.valuePickerButton.TabIndex = 2;
            this.valueTextBox.TabIndex = 0;

            // Each menu item's Tag carries its ConditionValueType:
            // HandleAveragerMinMedianOrMaxMenuItemClick casts it back, and UpdateSelectedMenuItem
            // compares against it to place the check mark.
            this.toolStripmenueItems = new Dictionary<QuickPickItem, ToolStripMenuItem>();
            this.valueToolStripMenuItem.Tag = ConditionValueType.Literal;
            this.toolStripmenueItems.Add(QuickPickItem.Value, this.valueToolStripMenuItem);
            this.minToolStripMenuItem.Tag = ConditionValueType.MinValue;
            this.toolStripmenueItems.Add(QuickPickItem.Min, this.minToolStripMenuItem);
            this.maxToolStripMenuItem.Tag = ConditionValueType.MaxValue;
            this.toolStripmenueItems.Add(QuickPickItem.Max, this.maxToolStripMenuItem);
            this.percentToolStripMenuItem.Tag = ConditionValueType.Percent;
            this.toolStripmenueItems.Add(QuickPickItem.Percent, this.percentToolStripMenuItem);
            this.percentileToolStripMenuItem.Tag = ConditionValueType.Percentile;
            this.toolStripmenueItems.Add(QuickPickItem.Percentile, this.percentileToolStripMenuItem);
            this.customExpressionToolStripMenuItem.Tag = ConditionValueType.Expression;
            this.toolStripmenueItems.Add(QuickPickItem.CustomExpression, this.customExpressionToolStripMenuItem);
            this.averageToolStripMenuItem.Tag = ConditionValueType.AverageValue;
            this.toolStripmenueItems.Add(QuickPickItem.Average, this.averageToolStripMenuItem);
            this.medianToolStripMenuItem.Tag = ConditionValueType.MedianValue;
            this.toolStripmenueItems.Add(QuickPickItem.Median, this.medianToolStripMenuItem);
        }

        /// <summary>
        /// Write-only; the button's Visible and Enabled are always set together.
        /// </summary>
        public bool ShowQuickPicker
        {
            set
            {
                if (value == true)
                {
                    this.quickPickerButton.Visible = true;
                    this.quickPickerButton.Enabled = true;
                }
                else
                {
                    this.quickPickerButton.Visible = false;
                    this.quickPickerButton.Enabled = false;
                }
            }
        }

        public bool GradientParent
        {
            set { this.gradientParent = value; }
        }

        public RuleExpressionMode ExpressionMode
        {
            get
            {
                return this.expressionTextBox.ExpressionMode;
            }
            set
            {
                this.expressionTextBox.ExpressionMode = value;
            }
        }

        /// <summary>
        /// Reports the focus of whichever editor the current mode uses, the expression box in
        /// Expression mode and the text box otherwise.
        /// </summary>
        public bool IsFocused
        {
            get
            {
                if (this.PickerMode == PickerMode.Expression)
                    return this.expressionTextBox.Focused;

                return this.valueTextBox.Focused;
            }
        }

        public PickerMode PickerMode
        {
            get { return this.model.PickerMode; }
            // Setting the mode refreshes the view; because lastPickerMode then differs from the
            // new mode, ControllerUpdated also rebuilds the layout.
            set 
            {
                this.model.PickerMode = value;
                ControllerUpdated();
            }
        }

        /// <summary>
        /// The model gets the coloring with ruleTypePerRule false and the Main rule type, while the
        /// expression box works on the document handle's live node and has no column properties or
        /// origin. The layout is built last so it uses the mode the model settled on.
        /// </summary>
        public void Initialize(Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring coloring)
        {
            this.model.Initialize(coloring, false, ColorRuleType.Main);

            var liveColoring = new DocumentNodeHandle<Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring>(coloring).LiveNode;

            this.expressionTextBox.Initialize(liveColoring, null, null);

            SetUpLayout();
        }

        /// <summary>
        /// Same sequence for a rule collection: model first, then the expression box, then a layout
        /// built from the model's resulting mode.
        /// </summary>
        public void Initialize(IRuleCollection rules,
            bool ruleTypePerRule, ColorRuleType ruleType,
            DataColumnProperties columnProperties, ColumnOrigin ruleColumnOrigin)
        {
            this.model.Initialize(rules, ruleTypePerRule, ruleType);
            this.expressionTextBox.Initialize(rules, columnProperties, ruleColumnOrigin);
            SetUpLayout();
        }

        /// <summary>
        /// Drops the display name and always refreshes the view afterwards. If the model reported a
        /// change, the inner overload has already refreshed, so the view is updated twice.
        /// </summary>
        public bool GetValue(bool needsInteger, IDataFormatter formatter, out ConditionValue conditionValue)
        {
            string dummy;
            var valid = GetValue(needsInteger, formatter, out conditionValue, out dummy);
            ControllerUpdated();
            return valid;
        }

        /// <summary>
        /// The view is refreshed only when the model reports through updated that reading the value
        /// changed its state.
        /// </summary>
        public bool GetValue(bool needsInteger, IDataFormatter formatter, out ConditionValue conditionValue, out string manualDisplayName)
        {
            bool updated;
            var valid = this.model.GetValue(needsInteger, formatter, out conditionValue, out manualDisplayName, out updated);
            if (updated)
            {
                ControllerUpdated();
            }
            return valid;
        }

        public void ClearContent()
        {
            this.model.ClearContent();
            ControllerUpdated();
        }

        public void SetContent(ConditionValueKeeper keeper, ICategoryKey category)
        {
            this.model.SetContent(keeper, category);
            ControllerUpdated();
        }

        /// <summary>
        /// Refreshes just the label, and only when the current mode matches the aggregate the
        /// keeper holds. For example, mode Min with a MaxValue keeper changes nothing. No layout
        /// rebuild, no full refresh and no events happen here.
        /// </summary>
        public void UpdateDueToStreaming(ConditionValueKeeper keeper, ICategoryKey category)
        {
            var type = keeper.ConditionValue.Type;
            var pickerMode = this.PickerMode;
            if ((pickerMode == PickerMode.Min &&
                 type == ConditionValueType.MinValue) ||
                (pickerMode == PickerMode.Max &&
                 type == ConditionValueType.MaxValue) ||
                (pickerMode == PickerMode.Average &&
                 type == ConditionValueType.AverageValue) ||
                (pickerMode == PickerMode.Median &&
                 type == ConditionValueType.MedianValue))
            {
                this.model.Label = keeper.GetDisplayAndValueString(category);
                this.valueLabel.Text = this.model.Label;
            }
        }

        /// <summary>
        /// Uses empty content and, through the next overload, an empty expression.
        /// </summary>
        public void SetContent(ConditionValueType type)
        {
            this.SetContent(type, string.Empty);
        }

        public void SetContent(ConditionValueType type, string content)
        {
            this.SetContent(type, content, string.Empty);
        }

        public void SetContent(ConditionValueType type, string content, string expression)
        {
            this.model.SetContent(type, content, expression);
            ControllerUpdated();
        }

        /// <summary>
        /// Clears the menu and re-adds only the items the model returns, in the model's order, then
        /// restores the check mark for the current selection.
        /// </summary>
        public void InitMenuItems(IList<QuickPickItem> quickPickItems)
        {
            this.model.InitMenuItems(quickPickItems);
            this.valuePickerContextMenuStrip.Items.Clear();
            foreach (var quickMenuItem in this.model.QuickMenuItems)
            {
                this.valuePickerContextMenuStrip.Items.Add(this.toolStripmenueItems[quickMenuItem.QuickPickItem]);
            }

            UpdateSelectedMenuItem();
        }

        bool IValuePicker.Visible
        {
            get
            {
                return this.Visible;
            }
            set
            {
                this.Visible = value;
            }
        }

        /// <summary>
        /// The flag is raised before any child control is written, because setting the expression
        /// box raises ExpressionChanged. A control without a gradient parent rebuilds its layout on
        /// every refresh; with one, it rebuilds only when the mode changed.
        /// </summary>
        private void ControllerUpdated()
        {
            this.updatingFromController = true;

            if ((this.lastPickerMode != this.PickerMode) || (!this.gradientParent))
            {
                SetUpLayout();
            }

            this.expressionTextBox.Expression = this.model.Expression;
            this.expressionTextBox.DisplayName = this.model.DisplayName;
            var valueText = this.model.Value;
            this.valueTextBox.Text = valueText;
            this.valueLabel.Text = this.model.Label;

            // Clears the flag only after the menu check marks are updated, so all programmatic
            // writes are covered.
            UpdateSelectedMenuItem();
            this.updatingFromController = false;
        }

        /// <summary>
        /// Records the mode first, so the ControllerUpdated comparison matches the layout built
        /// here. Children are added in column order, and adding one to the new panel takes it out
        /// of the discarded panel.
        /// </summary>
        private void SetUpLayout()
        {
            this.lastPickerMode = this.PickerMode;

            this.Controls.Remove(this.tableLayout);
            this.tableLayout = new TableLayoutPanel();
            this.tableLayout.MouseDown += ValuePicker_Enter;
            this.tableLayout.Dock = DockStyle.Fill;
            this.tableLayout.Padding = new Padding(0);
            this.tableLayout.Margin = new Padding(0);
            this.tableLayout.RowCount = 1;
            this.Controls.Add(this.tableLayout);

            // Plain entry modes show the text box and the quick-pick button.
            if ((this.PickerMode == PickerMode.Numeric) ||
                (this.PickerMode == PickerMode.String) ||
                (this.PickerMode == PickerMode.PromotedExpression) ||
                (this.PickerMode == PickerMode.CurrentValue))
            {
                this.tableLayout.ColumnCount = 2;
                this.tableLayout.Controls.Add(this.valueTextBox);
                this.tableLayout.Controls.Add(this.quickPickerButton);
            }
            else if ((this.PickerMode == PickerMode.Date) || (this.PickerMode == PickerMode.Undefined))
            {
                this.tableLayout.ColumnCount = 3;
                this.tableLayout.Controls.Add(this.valueTextBox);
                this.valuePickerButton.Image = Properties.Resources.Calendar_icon;
                this.valuePickerButton.Enabled = true;
                this.valuePickerButton.TabStop = true;
                this.tableLayout.Controls.Add(this.valuePickerButton);
                this.tableLayout.Controls.Add(this.quickPickerButton);
            }
            else if ((this.PickerMode == PickerMode.Average) ||
                     (this.PickerMode == PickerMode.Max) ||
                     (this.PickerMode == PickerMode.Median) ||
                     (this.PickerMode == PickerMode.Min))
            {
                this.tableLayout.ColumnCount = 2;
                this.tableLayout.Controls.Add(this.valueLabel);
                this.tableLayout.Controls.Add(this.quickPickerButton);
            }
            else if ((this.PickerMode == PickerMode.Percent) || (this.PickerMode == PickerMode.Percentile))
            {
                // The percent and percentile button shows only an icon: it is disabled and left
                // out of the tab order.
                this.tableLayout.ColumnCount = 3;
                this.tableLayout.Controls.Add(this.valueTextBox);
                this.valuePickerButton.Visible = true;
                this.valuePickerButton.Enabled = false;
                this.valuePickerButton.TabStop = false;
                if (this.PickerMode == PickerMode.Percent)
                {
                    this.valuePickerButton.Image = Properties.Resources.Percent_icon;
                }
                else
                {
                    this.valuePickerButton.Image = Properties.Resources.Percentile_icon;
                }
                this.tableLayout.Controls.Add(this.valuePickerButton);
                this.tableLayout.Controls.Add(this.quickPickerButton);
            }
            else if (this.ExpressionMode == RuleExpressionMode.Aggregation)
            {
                this.tableLayout.ColumnCount = 2;
                this.tableLayout.Controls.Add(this.expressionTextBox);
                this.tableLayout.Controls.Add(this.quickPickerButton);
            }
            else
            {
                this.tableLayout.ColumnCount = 1;
                this.tableLayout.Controls.Add(this.expressionTextBox);
            }
        }

        private void QuickPickerButton_Click(object sender, EventArgs e)
        {
            InvokeEntered();
            // Opens the quick-pick menu at an offset of 7,7 from the button's corner.
            this.valuePickerContextMenuStrip.Show(this.quickPickerButton, new Point(7, 7));
        }

        /// <summary>
        /// Opens a calendar preset to the date in the text box. That date is clamped to the
        /// calendar's MinDate and MaxDate, because SetDate rejects dates outside them. For example,
        /// a parsed date past MaxDate becomes MaxDate. Text that does not parse gives today's date.
        /// </summary>
        private void ValuePickerButton_Click(object sender, EventArgs e)
        {
            InvokeEntered();
            var parent = (sender as Control);
            if (parent != null)
            {
                var calendar = new MonthCalendar();
                object value;
                if (this.dateTimeFormatter.TryParse(this.valueTextBox.Text.Trim(), out value))
                {
                    var current = (DateTime)value;
                    var date = calendar.MaxDate.Ticks < current.Ticks ? calendar.MaxDate : current;
                    date = calendar.MinDate.Ticks > date.Ticks ? calendar.MinDate : date;
                    calendar.SetDate(date);
                }
                else
                {
                    calendar.SetDate(DateTime.Today);
                }
                calendar.DateSelected += Calendar_DateSelected;

                // The calendar is hosted in a ToolStripDropDown and shown just below the clicked
                // button, using the button's location shifted down by its height.
                var calendarHost = new ToolStripControlHost(calendar);
                var ddown = new ToolStripDropDown();
                ddown.Items.Add(calendarHost);

                var loc = parent.Location;
                loc.Y += parent.Height;
                ddown.Show(this.PointToScreen(loc));
            }
        }

        /// <summary>
        /// Writes the chosen date into the model in the formatter's text form, closes the hosting
        /// drop-down, and refreshes the view so the text box shows the date.
        /// </summary>
        private void Calendar_DateSelected(object sender, DateRangeEventArgs e)
        {
            var calendar = (sender as MonthCalendar);
            if (calendar != null)
            {
                this.model.Value = this.dateTimeFormatter.Format(calendar.SelectionStart);

                var ddown = calendar.Parent;
                ddown.Hide();

                ControllerUpdated();
            }
        }

        /// <summary>
        /// Copies a user edit of the expression into the model, refreshes, then notifies the host;
        /// writes made during a refresh are skipped.
        /// </summary>
        private void ExpressionTextbox_Updated(object sender, EventArgs e)
        {
            if (this.updatingFromController)
                return;

            this.model.Expression = this.expressionTextBox.Expression;
            this.model.DisplayName = this.expressionTextBox.DisplayName;
            ControllerUpdated();
            InvokeUpdated();
        }

        /// <summary>
        /// Commits the typed text to the model, refreshes the view from the model, then raises
        /// Updated.
        /// </summary>
        private void ValueTextBox_Leave(object sender, EventArgs e)
        {
            if (this.updatingFromController)
                return;

            this.model.Value = this.valueTextBox.Text;
            ControllerUpdated();
            InvokeUpdated();
        }

        public void OnReturnPressed()
        {
            // In Expression mode the value lives in the expression box, so the text box is not
            // committed.
            if (PickerMode == PickerMode.Expression)
            {
                return;
            }
            this.model.Value = this.valueTextBox.Text;
            ControllerUpdated();
            InvokeUpdated();

        }

        private void ValuePicker_Enter(object sender, EventArgs e)
        {
            InvokeEntered();
        }

        /// <summary>
        /// For a gradient parent, ValueSelected is raised only when the current mode differs from
        /// the model's ValuePickerMode. The item is then selected, and the text box is focused with
        /// its text selected so the user can type a value at once.
        /// </summary>
        private void ValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.gradientParent)
            {
                if (this.PickerMode != this.model.ValuePickerMode)
                {
                    this.ValueSelected(this, EventArgs.Empty);
                }
            }

            this.model.SelectQuickMenuitem(QuickPickItem.Value);
            ControllerUpdated();

            this.valueTextBox.Focus();
            this.valueTextBox.SelectAll();
        }

        private void MinToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleAveragerMinMedianOrMaxMenuItemClick(sender, this.minToolStripMenuItem);
        }

        private void MaxToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleAveragerMinMedianOrMaxMenuItemClick(sender, this.maxToolStripMenuItem);
        }

        private void AverageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleAveragerMinMedianOrMaxMenuItemClick(sender, this.averageToolStripMenuItem);
        }

        /// <summary>
        /// The menu item's Tag is cast back to the ConditionValueType set in the constructor.
        /// Updated is raised at once because these choices need no further input.
        /// </summary>
        private void HandleAveragerMinMedianOrMaxMenuItemClick(object sender, ToolStripMenuItem stripMenuItem)
        {
            if (sender != null)
            {
                this.model.SelectQuickMenuitem((ConditionValueType)stripMenuItem.Tag);
                ControllerUpdated();
                InvokeUpdated();
            }
        }

        private void MedianToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HandleAveragerMinMedianOrMaxMenuItemClick(sender, this.medianToolStripMenuItem);
        }

        /// <summary>
        /// Updated is not raised here; it follows when the typed percent is committed on Leave or
        /// Return.
        /// </summary>
        private void PercentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.model.SelectQuickMenuitem(QuickPickItem.Percent);
            ControllerUpdated();

            this.valueTextBox.Focus();
            this.valueTextBox.SelectAll();
        }

        private void PercentileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.model.SelectQuickMenuitem(QuickPickItem.Percentile);
            ControllerUpdated();

            this.valueTextBox.Focus();
            this.valueTextBox.SelectAll();
        }

        /// <summary>
        /// The model switches to the expression only if the dialog returns OK, but Updated is
        /// raised whatever the result.
        /// </summary>
        private void CustomExpressionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var result = this.expressionTextBox.ShowExpressionDialog(this);
            if (result == DialogResult.OK)
            {
                this.model.SelectQuickMenuitem(QuickPickItem.CustomExpression);
                this.model.Expression = this.expressionTextBox.Expression;
                this.model.DisplayName = this.expressionTextBox.DisplayName;
                ControllerUpdated();
            }
            InvokeUpdated();
        }

        private void InvokeUpdated()
        {
            if (Updated != null)
            {
                Updated(this, EventArgs.Empty);
            }
        }

        private void InvokeEntered()
        {
            if (Entered != null)
            {
                Entered(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Checks each menu item whose Tag matches the selected item's QuickPickItem or Type and
        /// unchecks the rest. When nothing is selected, every item is unchecked. The foreach casts
        /// every entry to ToolStripMenuItem, which holds because InitMenuItems adds only menu
        /// items.
        /// </summary>
        private void UpdateSelectedMenuItem()
        {
            var selectedMenuItem = this.model.SelectedQuickMenuItem;
            foreach (ToolStripMenuItem stripMenuItem in this.valuePickerContextMenuStrip.Items)
            {
                if (selectedMenuItem != null)
                {
                    if (selectedMenuItem.QuickPickItem.Equals(stripMenuItem.Tag) ||
                        selectedMenuItem.Type.Equals(stripMenuItem.Tag))
                    {
                        stripMenuItem.Checked = true;
                        continue;
                    }
                }
                stripMenuItem.Checked = false;
            }
        }

        /// <summary>
        /// The components container owns the context menu strip; child controls are disposed by the
        /// base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the menu items and child controls, wires their click handlers and fixes the
        /// control at 180 by 20 pixels. The menu order set here lasts only until InitMenuItems
        /// rebuilds it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(ValuePickerControl));
            this.valuePickerContextMenuStrip = new ContextMenuStrip(this.components);
            this.valueToolStripMenuItem = new ToolStripMenuItem();
            this.minToolStripMenuItem = new ToolStripMenuItem();
            this.maxToolStripMenuItem = new ToolStripMenuItem();
            this.averageToolStripMenuItem = new ToolStripMenuItem();
            this.medianToolStripMenuItem = new ToolStripMenuItem();
            this.percentToolStripMenuItem = new ToolStripMenuItem();
            this.percentileToolStripMenuItem = new ToolStripMenuItem();
            this.customExpressionToolStripMenuItem = new ToolStripMenuItem();
            this.valueTextBox = new TextBox();
            this.valueLabel = new Label();
            this.valuePickerButton = new ValuePickerButton();
            this.quickPickerButton = new ValuePickerButton();
            this.expressionTextBox = new ExpressionTextBox();
            this.valuePickerContextMenuStrip.SuspendLayout();
            this.SuspendLayout();

            this.valuePickerContextMenuStrip.Items.AddRange(new ToolStripItem[]
            {
                this.valueToolStripMenuItem,
                this.minToolStripMenuItem,
                this.maxToolStripMenuItem,
                this.averageToolStripMenuItem,
                this.medianToolStripMenuItem,
                this.percentToolStripMenuItem,
                this.percentileToolStripMenuItem,
                this.customExpressionToolStripMenuItem
            });
            this.valuePickerContextMenuStrip.Name = "valuePickerContextMenuStrip";
            this.valuePickerContextMenuStrip.ShowCheckMargin = true;
            this.valuePickerContextMenuStrip.ShowImageMargin = false;
            this.valuePickerContextMenuStrip.ShowItemToolTips = false;
            resources.ApplyResources(this.valuePickerContextMenuStrip, "valuePickerContextMenuStrip");

            this.valueToolStripMenuItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.valueToolStripMenuItem.Name = "valueToolStripMenuItem";
            resources.ApplyResources(this.valueToolStripMenuItem, "valueToolStripMenuItem");
            this.valueToolStripMenuItem.Click += this.ValueToolStripMenuItem_Click;

            this.minToolStripMenuItem.Name = "minToolStripMenuItem";
            resources.ApplyResources(this.minToolStripMenuItem, "minToolStripMenuItem");
            this.minToolStripMenuItem.Click += this.MinToolStripMenuItem_Click;

            this.maxToolStripMenuItem.Name = "maxToolStripMenuItem";
            resources.ApplyResources(this.maxToolStripMenuItem, "maxToolStripMenuItem");
            this.maxToolStripMenuItem.Click += this.MaxToolStripMenuItem_Click;

            this.averageToolStripMenuItem.Name = "averageToolStripMenuItem";
            resources.ApplyResources(this.averageToolStripMenuItem, "averageToolStripMenuItem");
            this.averageToolStripMenuItem.Click += this.AverageToolStripMenuItem_Click;

            this.medianToolStripMenuItem.Name = "medianToolStripMenuItem";
            resources.ApplyResources(this.medianToolStripMenuItem, "medianToolStripMenuItem");
            this.medianToolStripMenuItem.Click += this.MedianToolStripMenuItem_Click;

            this.percentToolStripMenuItem.Name = "percentToolStripMenuItem";
            resources.ApplyResources(this.percentToolStripMenuItem, "percentToolStripMenuItem");
            this.percentToolStripMenuItem.Click += this.PercentToolStripMenuItem_Click;

            this.percentileToolStripMenuItem.Name = "percentileToolStripMenuItem";
            resources.ApplyResources(this.percentileToolStripMenuItem, "percentileToolStripMenuItem");
            this.percentileToolStripMenuItem.Click += this.PercentileToolStripMenuItem_Click;

            this.customExpressionToolStripMenuItem.Name = "customExpressionToolStripMenuItem";
            resources.ApplyResources(this.customExpressionToolStripMenuItem, "customExpressionToolStripMenuItem");
            this.customExpressionToolStripMenuItem.Click += this.CustomExpressionToolStripMenuItem_Click;

            this.valueTextBox.BackColor = SystemColors.Window;
            this.valueTextBox.BorderStyle = BorderStyle.None;
            this.valueTextBox.MaximumSize = new Size(165, 20);
            resources.ApplyResources(this.valueTextBox, "valueTextBox");
            this.valueTextBox.Name = "valueTextBox";

            this.valueLabel.MaximumSize = new Size(165, 20);
            resources.ApplyResources(this.valueLabel, "valueLabel");
            this.valueLabel.Name = "valueLabel";

            resources.ApplyResources(this.valuePickerButton, "valuePickerButton");
            this.valuePickerButton.FlatAppearance.BorderSize = 0;
            this.valuePickerButton.MinimumSize = new Size(16, 16);
            this.valuePickerButton.Name = "valuePickerButton";
            this.valuePickerButton.UseVisualStyleBackColor = true;
            this.valuePickerButton.Click += this.ValuePickerButton_Click;

            resources.ApplyResources(this.quickPickerButton, "quickPickerButton");
            this.quickPickerButton.FlatAppearance.BorderSize = 0;
            this.quickPickerButton.Image = Properties.Resources.ColorValuePickerText;
            this.quickPickerButton.MinimumSize = new Size(16, 16);
            this.quickPickerButton.Name = "quickPickerButton";
            this.quickPickerButton.UseVisualStyleBackColor = true;
            this.quickPickerButton.Click += this.QuickPickerButton_Click;

            this.expressionTextBox.BackColor = SystemColors.Window;
            resources.ApplyResources(this.expressionTextBox, "expressionTextBox");
            this.expressionTextBox.DisplayName = "";
            this.expressionTextBox.Expression = Properties.Resources.EmptyCellText;
            this.expressionTextBox.ExpressionMode = RuleExpressionMode.Aggregation;
            this.expressionTextBox.Name = "expressionTextBox";

            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.MaximumSize = new Size(180, 20);
            this.MinimumSize = new Size(180, 20);
            this.Name = "ValuePickerControl";
            this.valuePickerContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
