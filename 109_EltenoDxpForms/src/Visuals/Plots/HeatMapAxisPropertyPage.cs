/*
 * Lets the user edit one heat-map scale axis and its label scale: label orientation, docking, tick
 * count, gridlines, reversal, manual zoom, include-origin and an explicit min/max range. The
 * constructor registers property triggers on the axis, the scale and the visualization data's
 * table reference, so that later changes refresh the page through UpdateControls. OnUpdateControls
 * copies model state into the controls, and every handler returns early while IsUpdating so that
 * this refresh is not written back. User edits go to the model through transactions on the axis or
 * the scale. The page also registers itself as an application-wide message filter so that Enter
 * and Escape in the two range text boxes are handled here, and Dispose unregisters it. Range text
 * is parsed with ValueParser and rejected with ErrorProvider messages when it can't be parsed or
 * when low would exceed high.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// Contains controls to edit axis settings
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal class HeatMapAxisPropertyPage : PropertyPage, IMessageFilter
    {
        
        /// <summary>
        /// The axis being edited. Only the parameterized constructor sets it, and Dispose clears
        /// it, so every handler expects a page that was built that way and is not yet disposed.
        /// </summary>
        private ScaleAxis axis;
        /// <summary>
        /// The axis.Scale, captured once. It holds the label settings (orientation, docking, ticks,
        /// gridlines, layout) and is written through its own Transactions, separately from the
        /// axis.
        /// </summary>
        private Scale scale;
        private IContainer components;
        private RadioButton verticallyRadioButton;
        private RadioButton horizontallyRadioButton;
        private CheckBox displayLabels;
        private AxisTrayControl axisTrayControl;
        private NumericUpDown maximumNumberOfTicksUpDown;
        private CheckBox reverseCheckBox;
        private Label columnsLabel;
        private Button settingsButton;
        private CheckBox includeOriginCheckBox;
        private GroupBox zoomGroupBox;
        private GroupBox scaleLabelsGroupBox;
        private CheckBox showZoomSlider;
        private Label maxLabel;
        private Label minLabel;
        private TextBox maxTextBox;
        private TextBox minTextBox;
        private Button rangeButton;
        private ToolTip toolTip1;
        private ErrorProvider errorProvider;
        private RadioButton rightOrBottonRadioButton;
        private RadioButton leftOrTopRadioButton;
        private Label placementLabel;
        private Panel panel1;
        private CheckBox displayGridlines;
        private CheckBox maximumNumberOfTicksCheckBox;
        private Button labelRendererSettingsButton;

        /// <summary>
        /// Builds the controls only. The axis and scale fields stay null, and OnUpdateControls and
        /// every handler dereference them, so this instance must not be refreshed or edited.
        /// </summary>
        public HeatMapAxisPropertyPage()
        {
            InitializeComponent();
        }

        public HeatMapAxisPropertyPage(ScaleAxis axis, string topicId)
            : base(topicId)
        {
            // Throws before any field is assigned, so a null axis never produces a
            // half-initialized page.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("axis", axis);

            this.axis = axis;
            scale = axis.Scale;

            InitializeComponent();

            axisTrayControl.AutoSize = false;
            // Binds the tray control to the same axis that this page edits.
            axisTrayControl.Init(this.axis);

            // The designer texts fit a vertical axis. For a scale docked at top or bottom, the two
            // placement buttons are relabeled; their Near/Far mapping is handled in their
            // CheckedChanged handlers.
            if (scale.Alignment == Alignment.Top || scale.Alignment == Alignment.Bottom)
            {
                leftOrTopRadioButton.Text = Properties.Resources.AxisDockingTop;
                rightOrBottonRadioButton.Text = Properties.Resources.AxisDockingBottom;
            }

            // These are the axis properties whose changes must refresh the controls. A property
            // shown on the page but missing here would leave its control stale after an outside
            // change.
            var axisTrigger = Trigger.CreatePropertyTrigger(this.axis, ScaleAxisBase.PropertyNames.ManualZoom,
                                                      ScaleAxisBase.PropertyNames.IncludeZeroInAutoZoom,
                                                      Axis.PropertyNames.PlotExpression,
                                                      Axis.PropertyNames.AxisMode,
                                                      ScaleAxisBase.PropertyNames.Range,
                                                      ScaleAxisBase.PropertyNames.ZoomRange,
                                                      Axis.PropertyNames.NestingMode,
                                                      ScaleAxisBase.PropertyNames.TransformType,
                                                      ScaleAxisBase.PropertyNames.Reversed);
            
            // Same idea for the scale: orientation, labels, ticks, gridlines, docking and label
            // layout.
            var scaleTrigger = Trigger.CreatePropertyTrigger(scale, ScaleBase.PropertyNames.LabelOrientation,
                                                      ScaleBase.PropertyNames.ShowLabels,
                                                      ScaleBase.PropertyNames.MaximumNumberOfTicks,
                                                      ScaleBase.PropertyNames.ShowGridlines,
                                                      Elteno.Dxp.Application.Visuals.Scale.PropertyNames.Dock,
                                                      Elteno.Dxp.Application.Visuals.Scale.PropertyNames.LabelLayout);

            // Changing the data table can change whether the axis has a column or is numeric,
            // which affects what OnUpdateControls enables. The service is looked up once, here.
            var dataFeedTrigger =
                Trigger.CreatePropertyTrigger(axis.Context.GetService<VisualizationData>(),
                                              VisualizationData.PropertyNames.DataTableReference);

            // One handler serves all three triggers, so any watched change rebuilds the whole page
            // state.
            EventManager.AddEventHandler(UpdateControls, axisTrigger, scaleTrigger, dataFeedTrigger);
            
            //Needed to prevent key presses such as Ctrl+C and Ctrl+V since the visualization attach intercepts them.
            System.Windows.Forms.Application.AddMessageFilter(this);

            // Fills the controls from the model once, before any trigger has fired.
            UpdateControls();
        }


        /// <summary>
        /// Filters keyboard events, needed for Ctrl+C and Ctrl+V
        /// </summary>
        /// <param name="m">Windows message to be processed</param>
        /// <returns>True if the message has been handled</returns>
        public bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            // The filter is application-wide and sees messages for every window while registered,
            // so it first makes sure this page still has live handles.
            if (IsHandleCreated && !IsDisposed)
            {
                // Only messages addressed to the two range boxes are considered; everything else
                // passes through untouched.
                if (m.HWnd == minTextBox.Handle
                 || m.HWnd == maxTextBox.Handle)
                {
                    if (m.Msg == 0x100) // WM_KEYDOWN
                    {
                        // The low 16 bits of WParam carry the virtual key code for a key-down
                        // message.
                        switch ((Keys)((int)m.WParam & 0xFFFF))
                        {
                            case Keys.Return:
                                // Enter in the min box commits the min value and moves focus to
                                // the max box. Returning true swallows the key.
                                if (minTextBox.Focused)
                                {
                                    ValidateMinRangeValue();
                                    maxTextBox.Focus();
                                    return true;
                                }
                                // Enter in the max box commits the max value and keeps the focus
                                // there.
                                if (maxTextBox.Focused)
                                {
                                    ValidateMaxRangeValue();
                                    return true;
                                }
                                break;
                            // Escape throws away any text not yet committed by reloading both
                            // boxes from the model.
                            case Keys.Escape:
                                UpdateControls();
                                return true;
                            default:
                                break;
                        }
                    }
                }
            }
            // Unhandled messages go on to normal dispatch.
            return false;
        }

        /// <summary>
        /// The message filter is a static, application-wide registration, so it is removed here.
        /// That removal, and the clearing of axis and scale, happen only on the disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                axis = null;
                scale = null;
                System.Windows.Forms.Application.RemoveMessageFilter(this);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes the model into the controls. Each Checked or Value assignment raises the
        /// control's change event, and those handlers return early while IsUpdating.
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            // Horizontal checks the horizontal button; any other orientation checks the vertical
            // one.
            bool leftRight = scale.LabelOrientation == LabelOrientation.Horizontal;
            horizontallyRadioButton.Checked = leftRight;
            verticallyRadioButton.Checked = !leftRight;
            displayLabels.Checked = scale.ShowLabels;
            horizontallyRadioButton.Enabled = displayLabels.Checked;
            var isHeatMapVisual = scale != null;
            verticallyRadioButton.Enabled = displayLabels.Checked && isHeatMapVisual;
            displayGridlines.Checked = scale.ShowGridlines;
            // The checkbox means Automatic layout. The up-down is usable only when labels are
            // shown and layout is automatic.
            var autoLayout = scale.LabelLayout == ScaleLabelLayout.Automatic;
            maximumNumberOfTicksCheckBox.Checked = autoLayout;
            maximumNumberOfTicksCheckBox.Enabled = displayLabels.Checked;
            // NumericUpDown rejects values outside its designer range of 2 to 1000 with
            // ArgumentOutOfRangeException.
            maximumNumberOfTicksUpDown.Value = scale.MaximumNumberOfTicks;
            maximumNumberOfTicksUpDown.Enabled = displayLabels.Checked && autoLayout;

            // Left or Top alignment checks the first placement button; Right or Bottom checks the
            // second.
            bool showTopOrBottom = scale.Alignment == Alignment.Left || scale.Alignment == Alignment.Top;
            leftOrTopRadioButton.Checked = showTopOrBottom;
            rightOrBottonRadioButton.Checked = !showTopOrBottom;
            placementLabel.Visible = true;
            leftOrTopRadioButton.Visible = true;
            rightOrBottonRadioButton.Visible = true;

            reverseCheckBox.Checked = axis.Reversed;
            // The advanced dialog is offered only when it can edit this axis and the axis either
            // supports axis modes or is categorical.
            settingsButton.Enabled = AxisAdvancedSettingsDialog.CanEdit(axis) && (
                                     axis.Configuration.SupportsAxisModes || axis.AxisMode == AxisMode.Categorical);
            showZoomSlider.Checked = axis.ManualZoom;

            UpdateSingleScaleRange();

            // Include-origin applies only to numeric axes and is locked while manual zoom is on; a
            // non-numeric axis always shows it unchecked.
            includeOriginCheckBox.Enabled = axis.IsNumericAxis && !showZoomSlider.Checked;
            includeOriginCheckBox.Checked = axis.IsNumericAxis && axis.IncludeZeroInAutoZoom;
            // The renderer button is hidden only for an axis that doesn't support axis modes and
            // is continuous.
            bool isNotHeat = !axis.Configuration.SupportsAxisModes && axis.AxisMode == AxisMode.Continuous;
            labelRendererSettingsButton.Visible = !isNotHeat;
            // All() is true on an empty list. The Count > 0 test on the next statement keeps the
            // button disabled in that case anyway.
            bool hasPseudoColumns = axis.PlotExpression.AxisExpressions.All(
                axisExpression => axisExpression.IsSimplePrunedHierarchyLevel || axisExpression.IsBinByDateTime);
            labelRendererSettingsButton.Enabled = axis.PlotExpression.AxisExpressions.Count > 0 && axis.AxisMode == AxisMode.Categorical &&
                                                  !hasPseudoColumns && axis.ErrorMessage == null;
        }

        /// <summary>
        /// Update the textboxes in the range area
        /// </summary>
        private void UpdateSingleScaleRange()
        {
            // Explicit min/max editing is allowed only for a continuous axis with a column, and
            // only while include-origin is unchecked.
            bool enabled = axis.AxisMode == AxisMode.Continuous && axis.HasColumn && !includeOriginCheckBox.Checked;
            minLabel.Enabled = enabled;
            minTextBox.Enabled = enabled;
            maxLabel.Enabled = enabled;
            maxTextBox.Enabled = enabled;
            rangeButton.Enabled = enabled;

            var formatter = new ValueParser(axis);
            // A null bound means automatic. It is shown as grey placeholder text; MinTextBox_Enter
            // clears it on focus, and validation maps it back to null.
            if (axis.Range.Low == null)
            {
                minTextBox.ForeColor = SystemColors.GrayText;
                minTextBox.Text = Properties.Resources.AxisRangeValueAutomatic;
            }
            else
            {
                minTextBox.ForeColor = SystemColors.WindowText;
                minTextBox.Text = formatter.Format(axis.Range.Low);
            }

            if (axis.Range.High == null)
            {
                maxTextBox.ForeColor = SystemColors.GrayText;
                maxTextBox.Text = Properties.Resources.AxisRangeValueAutomatic;
            }
            else
            {
                maxTextBox.ForeColor = SystemColors.WindowText;
                maxTextBox.Text = formatter.Format(axis.Range.High);
            }
        }

        /// <summary>
        /// Each setter wraps a single property write in one scale transaction. The resulting change
        /// is among those scaleTrigger watches, so the page refreshes.
        /// </summary>
        private void SetLabelOrientation(LabelOrientation orientation)
        {
            scale.Transactions.ExecuteTransaction(() => scale.LabelOrientation = orientation);
        }

        private void SetLabelDocking(ScaleDock docking)
        {
            scale.Transactions.ExecuteTransaction(() => scale.Dock = docking);
        }

        private void SetRenderLabels(bool render)
        {
            scale.Transactions.ExecuteTransaction(() => scale.ShowLabels = render);
        }

        private void SetMaximumNumberOfTicks(int maximum)
        {
            scale.Transactions.ExecuteTransaction(() => scale.MaximumNumberOfTicks = maximum);
        }

        private void SetDisplayGridlines(bool displayGridlines)
        {
            scale.Transactions.ExecuteTransaction(() => scale.ShowGridlines = displayGridlines);
        }

        private void SetReverse(bool reverse)
        {
            axis.Transactions.ExecuteTransaction(() => axis.Reversed = reverse);
        }

        /// <summary>
        /// A radio button raises CheckedChanged both when it turns off and when it turns on.
        /// Returning when unchecked means only the newly selected button writes to the model.
        /// </summary>
        private void LabelOrientationHorizontal_CheckedChanged(object sender, EventArgs e)
        {
            if (!((RadioButton)sender).Checked || IsUpdating)
            {
                return;
            }
            SetLabelOrientation(LabelOrientation.Horizontal);
        }

        private void LabelOrientationVertical_CheckedChanged(object sender, EventArgs e)
        {
            if (!((RadioButton)sender).Checked || IsUpdating)
            {
                return;
            }
            SetLabelOrientation(LabelOrientation.Vertical);
        }

        /// <summary>
        /// The mapping flips with orientation. Example: with Alignment Top, choosing the top button
        /// sets ScaleDock.Far; with Alignment Left, choosing the left button sets ScaleDock.Near.
        /// </summary>
        private void LeftOrTopRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!((RadioButton)sender).Checked || IsUpdating)
            {
                return;
            }
            bool isTopOrBottom = scale.Alignment == Alignment.Top || scale.Alignment == Alignment.Bottom;
            SetLabelDocking(isTopOrBottom ? ScaleDock.Far : ScaleDock.Near);
        }

        /// <summary>
        /// Mirror of the handler above. Example: with Alignment Bottom this button sets
        /// ScaleDock.Near; with Alignment Right it sets ScaleDock.Far.
        /// </summary>
        private void RightOrBottonRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!((RadioButton)sender).Checked || IsUpdating)
            {
                return;
            }
            bool isTopOrBottom = scale.Alignment == Alignment.Top || scale.Alignment == Alignment.Bottom;
            SetLabelDocking(isTopOrBottom ? ScaleDock.Near : ScaleDock.Far);
        }

        /// <summary>
        /// The decimal value is cast to int. The designer range of 2 to 1000 makes the cast exact.
        /// </summary>
        private void MaximumNumberOfTicks_ValueChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            SetMaximumNumberOfTicks((int)maximumNumberOfTicksUpDown.Value);
        }

        private void DisplayLabels_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            SetRenderLabels(displayLabels.Checked);
        }

        private void ReverseCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            SetReverse(reverseCheckBox.Checked);
        }

        private void SettingsButton_Click(object sender, EventArgs e)
        {
            // Opens a modal dialog on this axis; its result is ignored here.
            var dialog = new AxisAdvancedSettingsDialog(axis);
            dialog.ShowDialog(this);
        }

        private void ShowZoomSlider_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }
            
            // The checkbox state is read when the lambda runs inside the transaction.
            axis.Transactions.ExecuteTransaction(() => axis.ManualZoom = showZoomSlider.Checked);
        }

        private void IncludeOriginCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            // The model is written only for a continuous axis. Otherwise the click changes the
            // checkbox alone, and the next refresh shows the model's value again.
            if (axis.AxisMode == AxisMode.Continuous)
            {
                axis.Transactions.ExecuteTransaction(() => axis.IncludeZeroInAutoZoom = includeOriginCheckBox.Checked);
            }
        }

        private void DisplayGridlines_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            SetDisplayGridlines(displayGridlines.Checked);
        }

        /// <summary>
        /// Validating runs when focus leaves the box, so Tab or a click commits the value just as
        /// Enter does. e.Cancel is never set, so focus always moves on and any error icon stays.
        /// </summary>
        private void MinTextBox_Validating(object sender, CancelEventArgs e)
        {
            ValidateMinRangeValue();
        }

        private void MaxTextBox_Validating(object sender, CancelEventArgs e)
        {
            ValidateMaxRangeValue();
        }


        /// <summary>
        /// Reports true only when both bounds are non-null and low is numerically greater than high
        /// after DataType.TryConvertToNumeric. Example: low 10, high 5 gives true; 5 and 5 gives
        /// false; a null bound always gives false.
        /// </summary>
        private static bool IsNegativeRange(object low, object high)
        {
            if (low != null && high != null)
            {
                double doubleLow = 0.0;
                double doubleHigh = 0.0;
                if (DataType.TryConvertToNumeric(low, out doubleLow))
                {
                    DataType.TryConvertToNumeric(high, out doubleHigh);
                }

                if (doubleLow > doubleHigh)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entering the box clears the automatic placeholder so the user types into an empty field.
        /// An explicit value is kept for editing, and the text colour returns to normal either way.
        /// </summary>
        private void MinTextBox_Enter(object sender, EventArgs e)
        {
            minTextBox.ForeColor = SystemColors.WindowText;
            if (axis.Range.Low == null)
            {
                minTextBox.Text = string.Empty;
            }
        }

        private void MaxTextBox_Enter(object sender, EventArgs e)
        {
            maxTextBox.ForeColor = SystemColors.WindowText;
            if (axis.Range.High == null)
            {
                maxTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Typing removes a previous error icon; the next validation sets it again if the text is
        /// still bad.
        /// </summary>
        private void MinTextBox_TextChanged(object sender, EventArgs e)
        {
            errorProvider.SetError(minTextBox, string.Empty);
        }

        private void MaxTextBox_TextChanged(object sender, EventArgs e)
        {
            errorProvider.SetError(maxTextBox, string.Empty);
        }

        /// <summary>
        /// Turns the current zoom range into an explicit axis range through CalculateAxisRange.
        /// </summary>
        private void RangeButton_Click(object sender, EventArgs e)
        {
            var axisRange = axis.CalculateAxisRange(axis.CurrentRanges.ZoomRange);
            axis.Range = axisRange;
        }

        /// <summary>
        /// Runs inside one axis transaction. Empty or placeholder text sets Low to null (automatic)
        /// and keeps High. A parse failure or low &gt; high sets an error and leaves Range
        /// unchanged. Example: with High 100, typing 150 shows AxisRangeNegative.
        /// </summary>
        private void ValidateMinRangeValue()
        {
            axis.Transactions.ExecuteTransaction(() =>
                                                 {
                                                     var formatter = new ValueParser(axis);
                                                     // Trimming makes whitespace-only input count as
                                                     // empty, which means automatic.
                                                     var minTextBoxText = minTextBox.Text.Trim();
                                                     if (minTextBoxText.Length == 0 || minTextBoxText == Properties.Resources.AxisRangeValueAutomatic)
                                                     {
                                                         axis.Range = new AxisRange(null, axis.Range.High);
                                                         errorProvider.SetError(minTextBox, string.Empty);
                                                     }
                                                     else
                                                     {
                                                         object minValue = null;
                                                         if (!formatter.TryParseValue(minTextBoxText, out minValue))
                                                         {
                                                             errorProvider.SetError(minTextBox, Properties.Resources.AxisRangeParseError);
                                                         }
                                                         else if(IsNegativeRange(minValue, axis.Range.High))
                                                         {
                                                             errorProvider.SetError(minTextBox, Properties.Resources.AxisRangeNegative);
                                                         }
                                                         else
                                                         {
                                                             axis.Range = new AxisRange(minValue, axis.Range.High);
                                                             errorProvider.SetError(minTextBox, string.Empty);
                                                         }
                                                     }
                                                 });
        }

        /// <summary>
        /// Mirror of ValidateMinRangeValue for the upper bound. Example: with Low 20, typing 10
        /// shows AxisRangeNegative and Range stays as it was.
        /// </summary>
        private void ValidateMaxRangeValue()
        {
            axis.Transactions.ExecuteTransaction(() =>
                                                 {
                                                     var formatter = new ValueParser(axis);
                                                     var maxTextBoxText = maxTextBox.Text.Trim();
                                                     if (maxTextBoxText.Length == 0 || maxTextBoxText == Properties.Resources.AxisRangeValueAutomatic)
                                                     {
                                                         axis.Range = new AxisRange(axis.Range.Low, null);
                                                         errorProvider.SetError(maxTextBox, string.Empty);
                                                     }
                                                     else
                                                     {
                                                         object maxValue = null;
                                                         if (!formatter.TryParseValue(maxTextBoxText, out maxValue))
                                                         {
                                                             errorProvider.SetError(maxTextBox, Properties.Resources.AxisRangeParseError);
                                                         }
                                                         else if (IsNegativeRange(axis.Range.Low, maxValue))
                                                         {
                                                             errorProvider.SetError(maxTextBox, Properties.Resources.AxisRangeNegative);
                                                         }
                                                         else
                                                         {
                                                             axis.Range = new AxisRange(axis.Range.Low, maxValue);
                                                             errorProvider.SetError(maxTextBox, string.Empty);
                                                         }
                                                     }
                                                 });
        }

        /// <summary>
        /// Checked selects Automatic layout. Unchecked selects the MaximumNumberOfTicks layout.
        /// </summary>
        private void MaximumNumberOfTicksCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating) return;
            scale.LabelLayout = maximumNumberOfTicksCheckBox.Checked ? ScaleLabelLayout.Automatic : ScaleLabelLayout.MaximumNumberOfTicks;
        }

        /// <summary>
        /// The aggregated transaction wraps the whole dialog session. OldCommit is called only on
        /// OK; on any other result the using block disposes the handle without that call.
        /// </summary>
        private void LabelRendererSettingsButtonClick(object sender, EventArgs e)
        {
            using (var transactionHandle = axis.BeginAggregatedTransaction("Change label renderer settings"))
            {
                DialogResult dialogResult;
                using (var labelRendererSettingsDialog = new ScaleLabelsRendererSettingsDialog(axis, true))
                {
                    dialogResult = labelRendererSettingsDialog.ShowDialog(this);
                }
                if (dialogResult == DialogResult.OK)
                {
                    transactionHandle.OldCommit();
                }
            }
        }

        /// <summary>
        /// Builds the designer layout and attaches every handler named above. The tick up-down
        /// allows 2 to 1000 and starts at 2, and the error provider never blinks. Each decimal is
        /// built from an int array whose first element is the value.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeatMapAxisPropertyPage));
            verticallyRadioButton = new RadioButton();
            horizontallyRadioButton = new RadioButton();
            displayLabels = new CheckBox();
            axisTrayControl = new AxisTrayControl();
            maximumNumberOfTicksUpDown = new NumericUpDown();
            reverseCheckBox = new CheckBox();
            columnsLabel = new Label();
            settingsButton = new Button();
            includeOriginCheckBox = new CheckBox();
            zoomGroupBox = new GroupBox();
            displayGridlines = new CheckBox();
            showZoomSlider = new CheckBox();
            maxLabel = new Label();
            minLabel = new Label();
            maxTextBox = new TextBox();
            minTextBox = new TextBox();
            rangeButton = new Button();
            scaleLabelsGroupBox = new GroupBox();
            labelRendererSettingsButton = new Button();
            panel1 = new Panel();
            placementLabel = new Label();
            leftOrTopRadioButton = new RadioButton();
            rightOrBottonRadioButton = new RadioButton();
            maximumNumberOfTicksCheckBox = new CheckBox();
            toolTip1 = new ToolTip(components);
            errorProvider = new ErrorProvider(components);
            ((ISupportInitialize)(maximumNumberOfTicksUpDown)).BeginInit();
            zoomGroupBox.SuspendLayout();
            scaleLabelsGroupBox.SuspendLayout();
            panel1.SuspendLayout();
            ((ISupportInitialize)(errorProvider)).BeginInit();
            SuspendLayout();
            // 
            // verticallyRadioButton
            // 
            resources.ApplyResources(verticallyRadioButton, "verticallyRadioButton");
            verticallyRadioButton.Name = "verticallyRadioButton";
            verticallyRadioButton.UseVisualStyleBackColor = true;
            verticallyRadioButton.CheckedChanged += new EventHandler(LabelOrientationVertical_CheckedChanged);
            // 
            // horizontallyRadioButton
            // 
            resources.ApplyResources(horizontallyRadioButton, "horizontallyRadioButton");
            horizontallyRadioButton.Checked = true;
            horizontallyRadioButton.Name = "horizontallyRadioButton";
            horizontallyRadioButton.TabStop = true;
            horizontallyRadioButton.UseVisualStyleBackColor = true;
            horizontallyRadioButton.CheckedChanged += new EventHandler(LabelOrientationHorizontal_CheckedChanged);
            // 
            // displayLabels
            // 
            resources.ApplyResources(displayLabels, "displayLabels");
            displayLabels.Name = "displayLabels";
            displayLabels.UseVisualStyleBackColor = true;
            displayLabels.CheckedChanged += new EventHandler(DisplayLabels_CheckedChanged);
            // 
            // axisTrayControl
            // 
            axisTrayControl.AllowDrop = true;
            resources.ApplyResources(axisTrayControl, "axisTrayControl");
            axisTrayControl.BackColor = Color.White;
            axisTrayControl.BorderColor = SystemColors.ActiveBorder;
            axisTrayControl.Centered = false;
            axisTrayControl.Name = "axisTrayControl";
            axisTrayControl.ShowBorder = true;
            axisTrayControl.ShowCumulativeSum = false;
            axisTrayControl.Vertical = false;
            // 
            // maximumNumberOfTicksUpDown
            // 
            resources.ApplyResources(maximumNumberOfTicksUpDown, "maximumNumberOfTicksUpDown");
            maximumNumberOfTicksUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            maximumNumberOfTicksUpDown.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            maximumNumberOfTicksUpDown.Name = "maximumNumberOfTicksUpDown";
            maximumNumberOfTicksUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            maximumNumberOfTicksUpDown.ValueChanged += new EventHandler(MaximumNumberOfTicks_ValueChanged);
            // 
            // reverseCheckBox
            // 
            resources.ApplyResources(reverseCheckBox, "reverseCheckBox");
            reverseCheckBox.Name = "reverseCheckBox";
            reverseCheckBox.UseVisualStyleBackColor = true;
            reverseCheckBox.CheckedChanged += new EventHandler(ReverseCheckBox_CheckedChanged);
            // 
            // columnsLabel
            // 
            resources.ApplyResources(columnsLabel, "columnsLabel");
            columnsLabel.Name = "columnsLabel";
            // 
            // settingsButton
            // 
            resources.ApplyResources(settingsButton, "settingsButton");
            settingsButton.Name = "settingsButton";
            settingsButton.UseVisualStyleBackColor = true;
            settingsButton.Click += new EventHandler(SettingsButton_Click);
            // 
            // includeOriginCheckBox
            // 
            resources.ApplyResources(includeOriginCheckBox, "includeOriginCheckBox");
            includeOriginCheckBox.Name = "includeOriginCheckBox";
            includeOriginCheckBox.UseVisualStyleBackColor = true;
            includeOriginCheckBox.CheckedChanged += new EventHandler(IncludeOriginCheckBox_CheckedChanged);
            // 
            // zoomGroupBox
            // 
            zoomGroupBox.Controls.Add(displayGridlines);
            zoomGroupBox.Controls.Add(reverseCheckBox);
            zoomGroupBox.Controls.Add(showZoomSlider);
            zoomGroupBox.Controls.Add(maxLabel);
            zoomGroupBox.Controls.Add(includeOriginCheckBox);
            zoomGroupBox.Controls.Add(minLabel);
            zoomGroupBox.Controls.Add(maxTextBox);
            zoomGroupBox.Controls.Add(minTextBox);
            zoomGroupBox.Controls.Add(rangeButton);
            resources.ApplyResources(zoomGroupBox, "zoomGroupBox");
            zoomGroupBox.Name = "zoomGroupBox";
            zoomGroupBox.TabStop = false;
            // 
            // displayGridlines
            // 
            resources.ApplyResources(displayGridlines, "displayGridlines");
            displayGridlines.Name = "displayGridlines";
            displayGridlines.UseVisualStyleBackColor = true;
            displayGridlines.CheckedChanged += new EventHandler(DisplayGridlines_CheckedChanged);
            // 
            // showZoomSlider
            // 
            resources.ApplyResources(showZoomSlider, "showZoomSlider");
            showZoomSlider.Name = "showZoomSlider";
            showZoomSlider.UseVisualStyleBackColor = true;
            showZoomSlider.CheckedChanged += new EventHandler(ShowZoomSlider_CheckedChanged);
            // 
            // maxLabel
            // 
            resources.ApplyResources(maxLabel, "maxLabel");
            maxLabel.Name = "maxLabel";
            // 
            // minLabel
            // 
            resources.ApplyResources(minLabel, "minLabel");
            minLabel.Name = "minLabel";
            // 
            // maxTextBox
            // 
            resources.ApplyResources(maxTextBox, "maxTextBox");
            maxTextBox.Name = "maxTextBox";
            toolTip1.SetToolTip(maxTextBox, resources.GetString("maxTextBox.ToolTip"));
            maxTextBox.TextChanged += new EventHandler(MaxTextBox_TextChanged);
            maxTextBox.Enter += new EventHandler(MaxTextBox_Enter);
            maxTextBox.Validating += new CancelEventHandler(MaxTextBox_Validating);
            // 
            // minTextBox
            // 
            resources.ApplyResources(minTextBox, "minTextBox");
            minTextBox.Name = "minTextBox";
            toolTip1.SetToolTip(minTextBox, resources.GetString("minTextBox.ToolTip"));
            minTextBox.TextChanged += new EventHandler(MinTextBox_TextChanged);
            minTextBox.Enter += new EventHandler(MinTextBox_Enter);
            minTextBox.Validating += new CancelEventHandler(MinTextBox_Validating);
            // 
            // rangeButton
            // 
            resources.ApplyResources(rangeButton, "rangeButton");
            rangeButton.Name = "rangeButton";
            rangeButton.UseVisualStyleBackColor = true;
            rangeButton.Click += new EventHandler(RangeButton_Click);
            // 
            // scaleLabelsGroupBox
            // 
            resources.ApplyResources(scaleLabelsGroupBox, "scaleLabelsGroupBox");
            scaleLabelsGroupBox.Controls.Add(labelRendererSettingsButton);
            scaleLabelsGroupBox.Controls.Add(panel1);
            scaleLabelsGroupBox.Controls.Add(displayLabels);
            scaleLabelsGroupBox.Controls.Add(horizontallyRadioButton);
            scaleLabelsGroupBox.Controls.Add(verticallyRadioButton);
            scaleLabelsGroupBox.Controls.Add(maximumNumberOfTicksUpDown);
            scaleLabelsGroupBox.Controls.Add(maximumNumberOfTicksCheckBox);
            scaleLabelsGroupBox.MinimumSize = new Size(80, 0);
            scaleLabelsGroupBox.Name = "scaleLabelsGroupBox";
            scaleLabelsGroupBox.TabStop = false;
            // 
            // labelRendererSettingsButton
            // 
            resources.ApplyResources(labelRendererSettingsButton, "labelRendererSettingsButton");
            labelRendererSettingsButton.Name = "labelRendererSettingsButton";
            labelRendererSettingsButton.UseVisualStyleBackColor = true;
            labelRendererSettingsButton.Click += new EventHandler(LabelRendererSettingsButtonClick);
            // 
            // panel1
            // 
            resources.ApplyResources(panel1, "panel1");
            panel1.Controls.Add(placementLabel);
            panel1.Controls.Add(leftOrTopRadioButton);
            panel1.Controls.Add(rightOrBottonRadioButton);
            panel1.Name = "panel1";
            // 
            // placementLabel
            // 
            resources.ApplyResources(placementLabel, "placementLabel");
            placementLabel.Name = "placementLabel";
            // 
            // leftOrTopRadioButton
            // 
            resources.ApplyResources(leftOrTopRadioButton, "leftOrTopRadioButton");
            leftOrTopRadioButton.Name = "leftOrTopRadioButton";
            leftOrTopRadioButton.TabStop = true;
            leftOrTopRadioButton.UseVisualStyleBackColor = true;
            leftOrTopRadioButton.CheckedChanged += new EventHandler(LeftOrTopRadioButton_CheckedChanged);
            // 
            // rightOrBottonRadioButton
            // 
            resources.ApplyResources(rightOrBottonRadioButton, "rightOrBottonRadioButton");
            rightOrBottonRadioButton.Name = "rightOrBottonRadioButton";
            rightOrBottonRadioButton.TabStop = true;
            rightOrBottonRadioButton.UseVisualStyleBackColor = true;
            rightOrBottonRadioButton.CheckedChanged += new EventHandler(RightOrBottonRadioButton_CheckedChanged);
            // 
            // maximumNumberOfTicksCheckBox
            // 
            resources.ApplyResources(maximumNumberOfTicksCheckBox, "maximumNumberOfTicksCheckBox");
            maximumNumberOfTicksCheckBox.Name = "maximumNumberOfTicksCheckBox";
            maximumNumberOfTicksCheckBox.UseVisualStyleBackColor = true;
            maximumNumberOfTicksCheckBox.CheckedChanged += new EventHandler(MaximumNumberOfTicksCheckBox_CheckedChanged);
            // 
            // errorProvider
            // 
            errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errorProvider.ContainerControl = this;
            // 
            // HeatMapAxisPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(scaleLabelsGroupBox);
            Controls.Add(zoomGroupBox);
            Controls.Add(settingsButton);
            Controls.Add(columnsLabel);
            Controls.Add(axisTrayControl);
            Name = "HeatMapAxisPropertyPage";
            ((ISupportInitialize)(maximumNumberOfTicksUpDown)).EndInit();
            zoomGroupBox.ResumeLayout(false);
            zoomGroupBox.PerformLayout();
            scaleLabelsGroupBox.ResumeLayout(false);
            scaleLabelsGroupBox.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ((ISupportInitialize)(errorProvider)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
