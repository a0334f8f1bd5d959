/*
 * Builds the marker-size settings page for a scatter plot: a track bar for the base marker size, a
 * tray for the size-by column, a choice between interval and ratio scaling, and text boxes for the
 * range ends. Every value shown comes from a ScatterPlotMarkerSizeAdapter wrapped around either a
 * 2D scatter layer or a 3D scatter plot. OnUpdateControls copies adapter state into the controls;
 * the event handlers write user edits back through the adapter's size axis, mostly inside
 * transactions. Typed range values pass through ParseTextBoxValue and an order check before they
 * are stored, and problems are shown through the error provider. The page registers itself as an
 * application message filter so that Enter and Escape in the range text boxes commit or roll back
 * edits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// Property page for marker size.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal class ScatterPlotMarkerSizePropertyPage : Visuals.PropertyPage, IMessageFilter
    {
        private const float maxSize = 100f;

        /// <summary>
        /// Represents the method that will be used when determining if this property page should be enabled or not.
        /// </summary>
        /// <returns>True if this property page should be enabled; otherwise false.</returns>
        public delegate bool EnabledCompute();

        /// <summary>
        /// This delegate will make the property page always enabled.
        /// </summary>
        private static readonly EnabledCompute alwaysEnabledCompute =
            () => { return true; };

        /// <summary>
        /// Evaluated at the start of every OnUpdateControls to set Enabled. Only the constructor
        /// that takes an enabled trigger replaces the always-true default.
        /// </summary>
        private EnabledCompute enabledCompute = alwaysEnabledCompute;

        /// <summary>
        /// Identifier passed to every ExecuteStickyTransaction call made while the track bar is
        /// scrolled. A new one is created each time the track bar is entered, so the scroll steps
        /// of one interaction share an id and later interactions get a different one.
        /// </summary>
        private Guid stickyGuid;

        /// <summary>
        /// Gives uniform access to marker size, size axis, transactions and update triggers,
        /// whichever plot type the page was built for. It is set by the public constructors and
        /// cleared in Dispose.
        /// </summary>
        ScatterPlotMarkerSizeAdapter adapter;

        /// <summary>
        /// Builds the child controls only. It sets no adapter and does not run Init, so no
        /// triggers, message filter or control values are set up.
        /// </summary>
        private ScatterPlotMarkerSizePropertyPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScatterPlotMarkerSizePropertyPage"/> class.
        /// </summary>
        /// <param name="layer">The layer to handle property changes.</param>
        /// <param name="topicId">The topic id associated with the property page.</param>
        public ScatterPlotMarkerSizePropertyPage(ScatterLayer layer, string topicId)
            : base(topicId)
        {
            // The layer is checked before the adapter is built from it, because Init reads
            // adapter.SizeAxis at once.
            Robustness.ValidateArgumentNotNull("layer", layer);
            adapter = new ScatterPlotMarkerSizeAdapter(layer);
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScatterPlotMarkerSizePropertyPage"/> class.
        /// </summary>
        /// <param name="layer">The layer to handle properties.</param>
        /// <param name="topicId">The topic id associated with the property page.</param>
        /// <param name="enabledTrigger">The trigger to define enabled.</param>
        /// <param name="enabledCompute">The compute to define enabled.</param>
        public ScatterPlotMarkerSizePropertyPage(ScatterLayer layer, string topicId, Trigger enabledTrigger, EnabledCompute enabledCompute)
            : base(topicId)
        {
            // All three arguments are checked before any state changes, so a null argument leaves
            // no event handler registered.
            Robustness.ValidateArgumentNotNull("enabledTrigger", enabledTrigger);
            Robustness.ValidateArgumentNotNull("enabledCompute", enabledCompute);
            Robustness.ValidateArgumentNotNull("layer", layer);
            this.enabledCompute = enabledCompute;
            // Re-runs UpdateControls whenever the caller's trigger fires, which is when
            // enabledCompute is evaluated again.
            EventManager.AddEventHandler(UpdateControls, enabledTrigger);
            adapter = new ScatterPlotMarkerSizeAdapter(layer);
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScatterPlotMarkerSizePropertyPage"/> class.
        /// </summary>
        /// <param name="plot3D">The 3D plot to handle property changes.</param>
        /// <param name="topicId">The topic id associated with the property page.</param>
        public ScatterPlotMarkerSizePropertyPage(ScatterPlot3D plot3D, string topicId)
            : base(topicId)
        {
            // Same setup as the layer constructor, but the adapter wraps a 3D plot, and its
            // ShowAdjustMarkerSizeToZoomLevel decides whether the zoom check box is shown.
            Robustness.ValidateArgumentNotNull("plot3D", plot3D);
            adapter = new ScatterPlotMarkerSizeAdapter(plot3D);
            Init();
        }

        /// <summary>
        /// Common setup for the public constructors. It must run after adapter is assigned, because
        /// it hands the size axis to the tray, builds triggers from the adapter and finishes with a
        /// full UpdateControls.
        /// </summary>
        private void Init()
        {
            InitializeComponent();

            // In each of the three combo boxes, index 0 is the automatic choice and index 1 is an
            // explicit value. The SelectedIndexChanged handlers and OnUpdateControls rely on this
            // order: index 0 means a null range end.
            lowValueComboBox.Items.Add(Forms.Properties.Resources.AxisRangeValueMin);
            lowValueComboBox.Items.Add(Forms.Properties.Resources.AxisRangeValue);
            highValueComboBox.Items.Add(Forms.Properties.Resources.AxisRangeValueMax);
            highValueComboBox.Items.Add(Forms.Properties.Resources.AxisRangeValue);
            limitValueComboBox.Items.Add(Forms.Properties.Resources.AxisRangeValueLimit);
            limitValueComboBox.Items.Add(Forms.Properties.Resources.AxisRangeValue);

            // Relocate some controls depending on the length of the localized description text.
            int distance = Math.Max(limitLabel.Right, Math.Max(minimumLabel.Right, maximumLabel.Right)) + 25 - lowValueComboBox.Left;
            // Moves all six value controls by the same amount so they start 25 pixels right of the
            // widest label. For example, if the widest label ends at 120 and the low combo box
            // starts at 130, distance is 120 + 25 - 130 = 15 and every value control moves 15
            // pixels right. A negative distance moves them left.
            lowValueComboBox.Left += distance;
            lowValueTextBox.Left += distance;
            highValueComboBox.Left += distance;
            highValueTextBox.Left += distance;
            limitValueComboBox.Left += distance;
            limitValueTextBox.Left += distance;

            axisTrayControl1.AutoSize = false;
            // Binds the tray to the size axis so the size-by column shown and edited there is the
            // one this page reads from.
            axisTrayControl1.Init(adapter.SizeAxis);

            // These handlers are added on top of the Validating handlers wired in
            // InitializeComponent. Unlike those, they only validate when the matching scale mode
            // is selected.
            lowValueTextBox.LostFocus += lowValueTextBox_LostFocus;
            highValueTextBox.LostFocus += highValueTextBox_LostFocus;
            limitValueTextBox.LostFocus += limitValueTextBox_LostFocus;

            // Empty until the track bar is first entered, so scroll steps before that use
            // Guid.Empty as their sticky id.
            stickyGuid = Guid.Empty;

            adjustMarkerSizeCheckBox.Visible = adapter.ShowAdjustMarkerSizeToZoomLevel;

            // The adapter decides which model changes refresh the controls and which clear the
            // error icons.
            EventManager.AddEventHandler(UpdateControls, adapter.CreateUpdateControlsTrigger());
            EventManager.AddEventHandler(RemoveErrors, adapter.CreateRemoveErrorsTrigger());

            // Removed again in Dispose. Until then PreFilterMessage sees messages
            // application-wide, not just for this page.
            System.Windows.Forms.Application.AddMessageFilter(this);

            // Fills the controls from the current model state before the page is shown.
            UpdateControls();
        }

        internal string MarkerSizeText
        {
            get { return label1.Text; }
            set { label1.Text = value; }
        }

        internal string MarkerSizeByText
        {
            get { return sizeByLabel.Text; }
            set { sizeByLabel.Text = value; }
        }

        /// <summary>
        /// Null when the size axis has no column; otherwise the implementation behind the axis
        /// column. DataRangeValueToValue and the range validators use it for the column's minimum
        /// and maximum.
        /// </summary>
        private CxxDataColumn Column
        {
            get
            {
                if (adapter.SizeAxis.Column == null)
                    return null;
                return (CxxDataColumn)DataColumn.GetImplementationColumn(adapter.SizeAxis.Column);
            }
        }

        private IDataFormatter Formatter
        {
            get { return adapter.SizeAxis.Formatter; }
        }

        /// <summary>
        /// The high box only belongs to interval scaling, so losing focus while ratio scaling is
        /// selected does nothing.
        /// </summary>
        private void highValueTextBox_LostFocus(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            if (!intervalScaleRadioButton.Checked)
                return;
            ValidateHighRangeValue();
        }

        private void lowValueTextBox_LostFocus(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            if (!intervalScaleRadioButton.Checked)
                return;
            ValidateLowRangeValue();
        }

        /// <summary>
        /// The limit box only belongs to ratio scaling, mirroring the low and high handlers.
        /// </summary>
        private void limitValueTextBox_LostFocus(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            if (!ratioScaleRadioButton.Checked)
                return;
            ValidateLimitRangeValue();
        }

        /// <summary>
        /// Updates all controls.
        /// </summary>
        protected override void OnUpdateControls()
        {
            // Enabled is recomputed before anything else, so the page enable state follows the
            // caller's delegate on every refresh.
            Enabled = enabledCompute();
            markerSizeTrackBar.Value = SizeUtilities.RelativeSizeToTrackBarValue(adapter.MarkerSize,
                                                                                 markerSizeTrackBar.Minimum,
                                                                                 markerSizeTrackBar.Maximum);
            // Both radio buttons are set from the scale type. The branches below may still disable
            // them or change which one is checked.
            ratioScaleRadioButton.Checked = adapter.SizeAxis.ScaleType == ContinuousScaleType.RatioScale;
            intervalScaleRadioButton.Checked = adapter.SizeAxis.ScaleType == ContinuousScaleType.IntervalScale;
            adjustMarkerSizeCheckBox.Checked = adapter.AdjustMarkerSizeToZoomLevel;
            adjustMarkerSizeCheckBox.Enabled = adapter.EnableAdjustMarkerSizeToZoomLevel;

            SizeAxis axis = adapter.SizeAxis;
            // True when the size expression is valid and consists of exactly one axis expression,
            // and that expression bins.
            var binning = axis.PlotExpression.IsValid && axis.PlotExpression.AxisExpressions.Count == 1 && axis.PlotExpression.AxisExpressions[0].IsBinning;
            // With no size-by column there is nothing to scale, so every range control is cleared,
            // deselected and disabled.
            if (!axis.HasColumn) {
                ratioScaleRadioButton.Enabled = false;
                intervalScaleRadioButton.Enabled = false;
                lowValueComboBox.SelectedIndex = -1;
                lowValueComboBox.Enabled = false;
                highValueComboBox.SelectedIndex = -1;
                highValueComboBox.Enabled = false;
                limitValueComboBox.SelectedIndex = -1;
                limitValueComboBox.Enabled = false;
                lowValueTextBox.Text = String.Empty;
                minimumLabel.Enabled = false;
                lowValueTextBox.Enabled = false;
                highValueTextBox.Text = String.Empty;
                maximumLabel.Enabled = false;
                highValueTextBox.Enabled = false;
                limitValueTextBox.Text = String.Empty;
                limitValueTextBox.Enabled = false;
                limitLabel.Enabled = false;
            } else if ((!axis.DataType.IsTime && !axis.DataType.IsNumeric && axis.DataType != DataType.TimeSpan) || binning) {
                ratioScaleRadioButton.Enabled = false;
                intervalScaleRadioButton.Enabled = false;
                lowValueComboBox.SelectedIndex = -1;
                lowValueComboBox.Enabled = false;
                highValueComboBox.SelectedIndex = -1;
                highValueComboBox.Enabled = false;
                limitValueComboBox.SelectedIndex = -1;
                limitValueComboBox.Enabled = false;
                lowValueTextBox.Text = String.Empty;
                minimumLabel.Enabled = false;
                lowValueTextBox.Enabled = false;
                highValueTextBox.Text = String.Empty;
                maximumLabel.Enabled = false;
                highValueTextBox.Enabled = false;
                limitValueTextBox.Text = String.Empty;
                limitValueTextBox.Enabled = false;
                limitLabel.Enabled = false;
                ratioScaleRadioButton.Checked = false;
                intervalScaleRadioButton.Checked = true;
            } else {
                // A numeric, time or TimeSpan column without binning can be edited. The scale type
                // selects which group of range controls is active.
                ratioScaleRadioButton.Enabled = true;
                intervalScaleRadioButton.Enabled = true;
                var range = adapter.SizeAxis.Range;
                // Ratio scaling edits a single limit value, so the low and high controls are
                // cleared and disabled.
                if (ratioScaleRadioButton.Checked) { // limit

                    lowValueComboBox.SelectedIndex = -1;
                    minimumLabel.Enabled = false;
                    lowValueComboBox.Enabled = false;
                    highValueComboBox.SelectedIndex = -1;
                    highValueComboBox.Enabled = false;
                    lowValueTextBox.Text = String.Empty;
                    lowValueTextBox.Enabled = false;
                    highValueTextBox.Text = String.Empty;
                    maximumLabel.Enabled = false;
                    highValueTextBox.Enabled = false;
                    limitValueComboBox.Enabled = true;
                    limitLabel.Enabled = true;

                    // A null low end means the limit is automatic. Only Low is tested here, so a
                    // range whose Low is set counts as an explicit limit.
                    if (range.Low == null) {
                        limitValueComboBox.SelectedIndex = 0;
                        limitValueTextBox.Enabled = false;
                        limitValueTextBox.Text = String.Empty;
                    } else {
                        limitValueComboBox.SelectedIndex = 1;
                        // Shows whichever end has the larger magnitude. For example, with Low -50
                        // and High 20, |-50| > |20|, so -50 is shown.
                        if (IsLargestAbsoluteValue(range.Low, range.High))
                            limitValueTextBox.Text = Formatter != null ? Formatter.Format(range.Low) : Localization.Format("{0}", range.Low);
                        else
                            limitValueTextBox.Text = Formatter != null ? Formatter.Format(range.High) : Localization.Format("{0}", range.High);
                        limitValueTextBox.Enabled = true;
                    }

                } else {
                    // Interval scaling uses the low and high controls and disables the limit
                    // group.
                    limitValueComboBox.SelectedIndex = -1;
                    limitValueComboBox.Enabled = false;
                    limitValueTextBox.Text = String.Empty;
                    limitValueTextBox.Enabled = false;
                    limitLabel.Enabled = false;

                    maximumLabel.Enabled = true;
                    minimumLabel.Enabled = true;
                    lowValueComboBox.Enabled = true;

                    // Each end is handled on its own: a null end selects the automatic item and
                    // empties its text box, a set end selects the value item and shows the
                    // formatted value.
                    if (range.Low == null) {
                        lowValueComboBox.SelectedIndex = 0;
                        lowValueTextBox.Enabled = false;
                        lowValueTextBox.Text = String.Empty;
                    } else {
                        lowValueComboBox.SelectedIndex = 1;
                        // The axis formatter is used when there is one; otherwise the value goes
                        // through Localization.Format.
                        lowValueTextBox.Text = Formatter != null ? Formatter.Format(range.Low) : Localization.Format("{0}", range.Low);
                        lowValueTextBox.Enabled = true;
                    }

                    highValueComboBox.Enabled = true;
                    if (range.High == null) {
                        highValueComboBox.SelectedIndex = 0;
                        highValueTextBox.Enabled = false;
                        highValueTextBox.Text = String.Empty;
                    } else {
                        highValueComboBox.SelectedIndex = 1;
                        highValueTextBox.Text = Formatter != null ? Formatter.Format(range.High) : Localization.Format("{0}", range.High);
                        highValueTextBox.Enabled = true;
                    }
                }
            }
            base.OnUpdateControls();
        }

        /// <summary>
        /// The track bar position, between its Minimum and the Maximum of 1000 set in
        /// InitializeComponent, is turned into a relative size by SizeUtilities. This is the
        /// reverse of the conversion used in OnUpdateControls.
        /// </summary>
        private void markerSizeTrackBar_Scroll(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            adapter.Transactions.ExecuteStickyTransaction(stickyGuid, 
                () => adapter.MarkerSize = (float) SizeUtilities.TrackBarValueToRelativeSize(markerSizeTrackBar.Minimum, markerSizeTrackBar.Maximum, markerSizeTrackBar.Value));
        }

        /// <summary>
        /// A new sticky id starts for each track bar interaction; see stickyGuid.
        /// </summary>
        private void markerSizeTrackBar_Enter(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            stickyGuid = Guid.NewGuid();
        }

        /// <summary>
        /// Releases the unmanaged resources used by this instance and optionally disposes of the managed resources.
        /// </summary>
        /// <param name="disposing"><b>True</b> to release both managed and native resources; <b>false</b> to release only native resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Removing the message filter stops PreFilterMessage from running for this page after
            // disposal.
            if (disposing) {
                if (components != null)
                    components.Dispose();
                
                adapter = null;
                System.Windows.Forms.Application.RemoveMessageFilter(this);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the button that becomes checked acts, so one switch runs one transaction. Changing
        /// the scale type also resets both range ends to automatic and clears errors, in the same
        /// transaction.
        /// </summary>
        private void intervalScaleRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            if (intervalScaleRadioButton.Checked) {
                adapter.Transactions.ExecuteTransaction(() => {
                    adapter.SizeAxis.ScaleType = ContinuousScaleType.IntervalScale;
                    ResetRange();
                });
            }
        }

        /// <summary>
        /// Mirrors the interval handler: ratio scaling is set and the range reset in one
        /// transaction.
        /// </summary>
        private void ratioScaleRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            if (ratioScaleRadioButton.Checked) {
                adapter.Transactions.ExecuteTransaction(() => {
                    adapter.SizeAxis.ScaleType = ContinuousScaleType.RatioScale;
                    ResetRange();
                });
            }
        }

        /// <summary>
        /// Index 0 makes the low end automatic. Index 1 keeps the stored low, or uses the column
        /// minimum when the low is automatic.
        /// </summary>
        private void lowValueComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            if (lowValueComboBox.SelectedIndex == 0) {
                SetLowRangeValue(null);
            } else {
                var dataRangeValue = adapter.SizeAxis.Range.Low;
                object value = DataRangeValueToValue(Column, dataRangeValue, true);
                // A null value means the column has no valid rows, so no value can be chosen.
                // UpdateControls then puts the combo box back to match the unchanged range.
                if (value == null) {
                    UpdateControls();
                    return;
                }
                SetLowRangeValue(value);
            }
        }

        private void highValueComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            // Same as the low combo box, but for the high end, falling back to the column maximum.
            if (highValueComboBox.SelectedIndex == 0) {
                SetHighRangeValue(null);
            } else {
                var dataRangeValue = adapter.SizeAxis.Range.High;
                object value = DataRangeValueToValue(Column, dataRangeValue, false);
                if (value == null) {
                    UpdateControls();
                    return;
                }
                SetHighRangeValue(value);
            }
        }

        private void limitValueComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            // Automatic limit clears both ends. This write is made directly, outside an adapter
            // transaction.
            if (limitValueComboBox.SelectedIndex == 0) {
                adapter.SizeAxis.Range = new AxisRange(null, null);
            } else {
                // Both ends are resolved to values, stored or column extremes, and the one with
                // the larger magnitude becomes the limit. For example, low -80 and high 30 give
                // IsLargestAbsoluteValue(30, -80) = false, so -80 is used.
                var dataRangeValueHigh = adapter.SizeAxis.Range.High;
                var dataRangeValueLow = adapter.SizeAxis.Range.Low;
                object valueHigh = DataRangeValueToValue(Column, dataRangeValueHigh, false);
                object valueLow = DataRangeValueToValue(Column, dataRangeValueLow, true);
                object finalValue;
                if (IsLargestAbsoluteValue(valueHigh, valueLow))
                    finalValue = valueHigh;
                else
                    finalValue = valueLow;
                // Null when the column has no valid rows, or when the larger magnitude is not
                // strictly found and the low is null. In that case the controls are restored
                // without changing the range.
                if (finalValue == null) {
                    UpdateControls();
                    return;
                }
                SetLimitRangeValue(finalValue);
            }
        }

        /// <summary>
        /// The Validating handlers validate whatever the scale mode; only the LostFocus handlers
        /// check it.
        /// </summary>
        private void lowValueTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsUpdating)
                return;
            ValidateLowRangeValue();
        }

        private void highValueTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsUpdating)
                return;
            ValidateHighRangeValue();
        }

        private void limitValueTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsUpdating)
                return;
            ValidateLimitRangeValue();
        }

        /// <summary>
        /// Written directly to the adapter, with no transaction wrapper in this handler.
        /// </summary>
        private void AdjustMarkerSizeCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (IsUpdating)
                return;
            adapter.AdjustMarkerSizeToZoomLevel = adjustMarkerSizeCheckBox.Checked;
        }

        /// <summary>
        /// Picks the formatter that parses a typed range value. A row mapper with a hierarchy
        /// column backed by CxxDataHierarchyImpl uses that hierarchy's continuous range formatter.
        /// Any other row-mapper column uses the row values formatter. Without a column, the axis
        /// formatter passed in is used. It returns the formatter's TryParse result and sets value
        /// through it.
        /// </summary>
        private static bool ParseTextBoxValue(IDataFormatter formatter, string textBoxText, ContinuousRowMapper rowMapper, out object value)
        {
            IDataFormatter usedFormatter;
            if (rowMapper.DataColumn != null) {
                var column = rowMapper.DataColumn;
                if (column.Properties.ColumnType == DataColumnType.Hierarchy && DataColumn.GetImplementationHierarchy(column) is CxxDataHierarchyImpl) {
                    usedFormatter = ((CxxDataHierarchyImpl) DataColumn.GetImplementationHierarchy(column)).GetContinuousRangeFormatter();
                }
                else
                    usedFormatter = rowMapper.RowValuesFormatter;
            } else
                usedFormatter = formatter;
            return usedFormatter.TryParse(textBoxText, out value);
        }

        /// <summary>
        /// Commits the low text box inside one axis transaction. Empty or "automatic" text only
        /// rewrites the box from the stored low. Unparsable text sets a parse error. A low above
        /// the stored high, or above the column maximum when high is automatic, sets a range error.
        /// Only then is the range stored with the stored high kept, and errors are cleared.
        /// </summary>
        private void ValidateLowRangeValue()
        {

            SizeAxis axis = adapter.SizeAxis;
            axis.Transactions.ExecuteTransaction(() => {
                string text = lowValueTextBox.Text.Trim();
                var rowMapper = axis.RowMapper as ContinuousRowMapper;
                // Typing nothing, or the automatic word, leaves the range untouched and shows the
                // current low again.
                if (text.Length == 0 || text == Forms.Properties.Resources.AxisRangeValueAutomatic) {
                    lowValueTextBox.Text = Formatter.Format(axis.Range.Low);
                    return;
                }

                object value = null;
                if (!ParseTextBoxValue(Formatter, text, rowMapper, out value)) {
                    errorProvider.SetError(lowValueTextBox, Forms.Properties.Resources.AxisRangeParseError);
                    return;
                }

                // high is the stored end and goes into the new range. otherValue is parsed from
                // the high text box and is used only to decide whether the high box's error can be
                // cleared.
                object high = axis.Range.High;

                object otherValue = axis.Range.High;
                if (!ParseTextBoxValue(Formatter, highValueTextBox.Text.Trim(), rowMapper, out otherValue))
                    otherValue = axis.Range.High;
                if (high != null) {
                    // For example, typed 10 with stored high 5 gives IsNegativeRange(10, 5) =
                    // true, so an error is shown and the range is not changed.
                    if (IsNegativeRange(value, high)) {
                        errorProvider.SetError(lowValueTextBox, Forms.Properties.Resources.AxisRangeNegative);
                        return;
                    }
                } else {
                    if (Column != null) {
                        // With an automatic high, the real upper end is the column's largest
                        // numeric value, so the new low is checked against that.
                        DataValue<double> cv = Column.FindMaxNumericValue(null);
                        if (IsNegativeRange(value, cv.ValidValue)) {
                            errorProvider.SetError(lowValueTextBox, Forms.Properties.Resources.AxisRangeNegative);
                            return;
                        }
                    }
                }

                adapter.SizeAxis.Range = new AxisRange(value, high);
                errorProvider.SetError(lowValueTextBox, String.Empty);
                // Clears the high box error only when the pending high text, or the stored high if
                // that text does not parse, is no longer below the new low.
                if (!IsNegativeRange(value, otherValue))
                    errorProvider.SetError(highValueTextBox, String.Empty);
            });
        }

        /// <summary>
        /// Mirror image of ValidateLowRangeValue for the high end. It checks against the stored
        /// low, or against the column minimum when low is automatic, and keeps the stored low.
        /// </summary>
        private void ValidateHighRangeValue()
        {
            SizeAxis axis = adapter.SizeAxis;
            axis.Transactions.ExecuteTransaction(() => {
                string text = highValueTextBox.Text.Trim();
                var rowMapper = axis.RowMapper as ContinuousRowMapper;
                if (text.Length == 0 || text == Forms.Properties.Resources.AxisRangeValueAutomatic) {
                    highValueTextBox.Text = Formatter.Format(axis.Range.High);
                    return;
                }

                object value = null;
                if (!ParseTextBoxValue(Formatter, text, rowMapper, out value)) {
                    errorProvider.SetError(highValueTextBox, Forms.Properties.Resources.AxisRangeParseError);
                    return;
                }

                object low = axis.Range.Low;

                object otherValue = axis.Range.Low;
                if (!ParseTextBoxValue(Formatter, lowValueTextBox.Text.Trim(), rowMapper, out otherValue))
                    otherValue = axis.Range.Low;
                if (low != null) {
                    if (IsNegativeRange(low, value)) {
                        errorProvider.SetError(highValueTextBox, Forms.Properties.Resources.AxisRangeNegative);
                        return;
                    }
                } else {
                    if (Column != null) {
                        // With an automatic low, the column's smallest numeric value stands in as
                        // the lower end.
                        DataValue<double> cv = Column.FindMinNumericValue(null);
                        if (IsNegativeRange(cv.ValidValue, value)) {
                            errorProvider.SetError(highValueTextBox, Forms.Properties.Resources.AxisRangeNegative);
                            return;
                        }
                    }
                }

                adapter.SizeAxis.Range = new AxisRange(low, value);
                errorProvider.SetError(highValueTextBox, String.Empty);
                if (!IsNegativeRange(otherValue, value))
                    errorProvider.SetError(lowValueTextBox, String.Empty);
            });
        }

        /// <summary>
        /// Commits the limit text box. Empty or "automatic" text re-shows the larger-magnitude end.
        /// Parsed text goes through SetLimitRangeValue, and no order check is needed because that
        /// method builds both ends itself.
        /// </summary>
        private void ValidateLimitRangeValue()
        {
            SizeAxis axis = adapter.SizeAxis;
            axis.Transactions.ExecuteTransaction(() => {
                string text = limitValueTextBox.Text.Trim();
                var rowMapper = axis.RowMapper as ContinuousRowMapper;
                if (text.Length == 0 || text == Forms.Properties.Resources.AxisRangeValueAutomatic) {
                    if (IsLargestAbsoluteValue(axis.Range.Low, axis.Range.High))
                        limitValueTextBox.Text = Formatter.Format(axis.Range.Low);
                    else
                        limitValueTextBox.Text = Formatter.Format(axis.Range.High);
                    return;
                }

                object value = null;
                if (!ParseTextBoxValue(Formatter, text, rowMapper, out value)) {
                    errorProvider.SetError(limitValueTextBox, Forms.Properties.Resources.AxisRangeParseError);
                    return;
                }

                SetLimitRangeValue(value);
                errorProvider.SetError(limitValueTextBox, String.Empty);
            });
        }

        /// <summary>
        /// True only when both are non-null and low converts to a number greater than high. If low
        /// does not convert, both stay 0 and the result is false. If only high does not convert,
        /// low is compared with 0. For example, 7 and 3 give true, and 3 and 3 give false.
        /// </summary>
        private bool IsNegativeRange(object low, object high)
        {
            if (low != null && high != null) {
                double lowValue = 0;
                double highValue = 0;
                if (DataType.TryConvertToNumeric(low, out lowValue)) {
                    DataType.TryConvertToNumeric(high, out highValue);
                }
                if (lowValue > highValue)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True only when both are non-null and |value| is strictly greater than |comparisonValue|,
        /// so a tie such as 5 and -5 gives false. If value does not convert, both stay 0 and the
        /// result is false.
        /// </summary>
        private bool IsLargestAbsoluteValue(object value, object comparisonValue)
        {
            if (value != null && comparisonValue != null) {
                double valueNumericValue = 0;
                double comparisonValueNumericValue = 0;
                if (DataType.TryConvertToNumeric(value, out valueNumericValue)) {
                    DataType.TryConvertToNumeric(comparisonValue, out comparisonValueNumericValue);
                }
                if (Math.Abs(valueNumericValue) > Math.Abs(comparisonValueNumericValue))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces only the low end; the stored high is kept.
        /// </summary>
        private void SetLowRangeValue(object value)
        {
            SizeAxis axis = adapter.SizeAxis;
            axis.Range = new AxisRange(value, axis.Range.High);
        }

        /// <summary>
        /// Replaces only the high end; the stored low is kept.
        /// </summary>
        private void SetHighRangeValue(object value)
        {
            SizeAxis axis = adapter.SizeAxis;
            axis.Range = new AxisRange(axis.Range.Low, value);
        }

        /// <summary>
        /// Starts from the column's minimum and maximum and moves each end whose magnitude exceeds
        /// the limit onto the limit. For example, with min -20, max 100 and limit 50, low stays -20
        /// and high becomes 50. With min -40, max 10 and limit -30, low becomes -30 and high stays
        /// 10. With no valid rows, both ends are null and the range becomes automatic.
        /// </summary>
        private void SetLimitRangeValue(object value)
        {
            object low = DataRangeValueToValue(Column, null, true);
            object high = DataRangeValueToValue(Column, null, false);
            if (IsLargestAbsoluteValue(low, value))
                low = value;

            if (IsLargestAbsoluteValue(high, value))
                high = value;

            SizeAxis axis = adapter.SizeAxis;
            axis.Range = new AxisRange(low, high);
        }

        /// <summary>
        /// Returns null whenever the column has no valid rows, even if a stored value is given.
        /// Otherwise a null stored value becomes the column maximum, or the minimum when isMin is
        /// set, and a non-null value is returned unchanged.
        /// </summary>
        private static object DataRangeValueToValue(CxxDataColumn column, object dataRangeValue, bool isMin)
        {
            if (!column.InternalRowValues.HasValidRows)
                return null;

            if (dataRangeValue == null) {
                if (!isMin)
                    return column.RowValues.GetMaxValue().ValidValue;
                else
                    return column.RowValues.GetMinValue().ValidValue;
            }

            return dataRangeValue;
        }

        /// <summary>
        /// Used when the scale type changes, so the range starts again from automatic on both ends
        /// and no error from the old mode remains.
        /// </summary>
        private void ResetRange()
        {
            adapter.SizeAxis.Range = new AxisRange(null, null);
            RemoveErrors();
        }

        /// <summary>
        /// Also run by the adapter's remove-errors trigger registered in Init.
        /// </summary>
        private void RemoveErrors()
        {
            errorProvider.SetError(highValueTextBox, String.Empty);
            errorProvider.SetError(lowValueTextBox, String.Empty);
            errorProvider.SetError(limitValueTextBox, String.Empty);
        }

        /// <summary>
        /// Runs for every message in the application. IsHandleCreated is checked first so that
        /// reading the text box handles does not happen before this page has a window. Only
        /// key-down messages aimed at one of the three range text boxes are handled. Returning true
        /// consumes the key, and returning false lets it through.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (IsHandleCreated && !IsDisposed) {
                if (m.HWnd == lowValueTextBox.Handle || m.HWnd == highValueTextBox.Handle || m.HWnd == limitValueTextBox.Handle) {
                    if (m.Msg == 0x100 /* WM_KEYDOWN */) {
                        // The low word of WParam carries the key code for a key-down message.
                        switch ((Keys)((int)m.WParam & 0xFFFF)) {
                            // Enter commits the focused box and moves focus to the radio button of
                            // its scale mode, so the box does not also validate again later while
                            // still focused.
                            case Keys.Return:
                                if (lowValueTextBox.Focused) {
                                    ValidateLowRangeValue();
                                    intervalScaleRadioButton.Focus();
                                    return true;
                                }
                                if (highValueTextBox.Focused) {
                                    ValidateHighRangeValue();
                                    intervalScaleRadioButton.Focus();
                                    return true;
                                }
                                if (limitValueTextBox.Focused) {
                                    ValidateLimitRangeValue();
                                    ratioScaleRadioButton.Focus();
                                    return true;
                                }
                                // Enter in a box that is not focused falls through and is not
                                // consumed.
                                break;
                            case Keys.Escape:
                                // Escape discards typed text by refilling every control from the
                                // model.
                                UpdateControls(); // rollback
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Owns the error provider and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// InitializeComponent sets its Maximum to 1000 with no tick marks; the scroll and enter
        /// handlers turn its position into the marker size.
        /// </summary>
        private System.Windows.Forms.TrackBar markerSizeTrackBar;
        private System.Windows.Forms.Label scaleLabel;
        private System.Windows.Forms.ComboBox lowValueComboBox;
        private System.Windows.Forms.ComboBox highValueComboBox;
        private System.Windows.Forms.TextBox lowValueTextBox;
        private System.Windows.Forms.TextBox highValueTextBox;
        private System.Windows.Forms.Label minimumLabel;
        private System.Windows.Forms.Label maximumLabel;
        /// <summary>
        /// Given the size axis in Init and set to not auto-size there.
        /// </summary>
        private AxisTrayControl axisTrayControl1;
        private System.Windows.Forms.RadioButton intervalScaleRadioButton;
        private System.Windows.Forms.RadioButton ratioScaleRadioButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label limitLabel;
        private System.Windows.Forms.ComboBox limitValueComboBox;
        private System.Windows.Forms.TextBox limitValueTextBox;
        /// <summary>
        /// Shows parse and range errors next to the three range text boxes, without blinking.
        /// RemoveErrors and the validators clear it by setting an empty string.
        /// </summary>
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Label sizeByLabel;
        /// <summary>
        /// Visible only when the adapter shows the zoom-level option, and enabled only when the
        /// adapter allows it.
        /// </summary>
        private System.Windows.Forms.CheckBox adjustMarkerSizeCheckBox;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScatterPlotMarkerSizePropertyPage));
            this.markerSizeTrackBar = new System.Windows.Forms.TrackBar();
            this.scaleLabel = new System.Windows.Forms.Label();
            this.lowValueComboBox = new System.Windows.Forms.ComboBox();
            this.highValueComboBox = new System.Windows.Forms.ComboBox();
            this.lowValueTextBox = new System.Windows.Forms.TextBox();
            this.highValueTextBox = new System.Windows.Forms.TextBox();
            this.minimumLabel = new System.Windows.Forms.Label();
            this.maximumLabel = new System.Windows.Forms.Label();
            this.ratioScaleRadioButton = new System.Windows.Forms.RadioButton();
            this.intervalScaleRadioButton = new System.Windows.Forms.RadioButton();
            this.axisTrayControl1 = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.label1 = new System.Windows.Forms.Label();
            this.limitLabel = new System.Windows.Forms.Label();
            this.limitValueComboBox = new System.Windows.Forms.ComboBox();
            this.limitValueTextBox = new System.Windows.Forms.TextBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.sizeByLabel = new System.Windows.Forms.Label();
            this.adjustMarkerSizeCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.markerSizeTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // markerSizeTrackBar
            // 
            resources.ApplyResources(this.markerSizeTrackBar, "markerSizeTrackBar");
            this.markerSizeTrackBar.Maximum = 1000;
            this.markerSizeTrackBar.Name = "markerSizeTrackBar";
            this.markerSizeTrackBar.TickFrequency = 1000;
            this.markerSizeTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.markerSizeTrackBar.Scroll += new System.EventHandler(this.markerSizeTrackBar_Scroll);
            this.markerSizeTrackBar.Enter += new System.EventHandler(this.markerSizeTrackBar_Enter);
            // 
            // scaleLabel
            // 
            resources.ApplyResources(this.scaleLabel, "scaleLabel");
            this.scaleLabel.Name = "scaleLabel";
            // 
            // lowValueComboBox
            // 
            this.lowValueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.lowValueComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.lowValueComboBox, "lowValueComboBox");
            this.lowValueComboBox.Name = "lowValueComboBox";
            this.lowValueComboBox.SelectedIndexChanged += new System.EventHandler(this.lowValueComboBox_SelectedIndexChanged);
            // 
            // highValueComboBox
            // 
            this.highValueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.highValueComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.highValueComboBox, "highValueComboBox");
            this.highValueComboBox.Name = "highValueComboBox";
            this.highValueComboBox.SelectedIndexChanged += new System.EventHandler(this.highValueComboBox_SelectedIndexChanged);
            // 
            // lowValueTextBox
            // 
            resources.ApplyResources(this.lowValueTextBox, "lowValueTextBox");
            this.lowValueTextBox.Name = "lowValueTextBox";
            this.lowValueTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.lowValueTextBox_Validating);
            // 
            // highValueTextBox
            // 
            resources.ApplyResources(this.highValueTextBox, "highValueTextBox");
            this.highValueTextBox.Name = "highValueTextBox";
            this.highValueTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.highValueTextBox_Validating);
            // 
            // minimumLabel
            // 
            resources.ApplyResources(this.minimumLabel, "minimumLabel");
            this.minimumLabel.Name = "minimumLabel";
            // 
            // maximumLabel
            // 
            resources.ApplyResources(this.maximumLabel, "maximumLabel");
            this.maximumLabel.Name = "maximumLabel";
            // 
            // ratioScaleRadioButton
            // 
            resources.ApplyResources(this.ratioScaleRadioButton, "ratioScaleRadioButton");
            this.ratioScaleRadioButton.Name = "ratioScaleRadioButton";
            this.ratioScaleRadioButton.TabStop = true;
            this.ratioScaleRadioButton.UseVisualStyleBackColor = true;
            this.ratioScaleRadioButton.CheckedChanged += new System.EventHandler(this.ratioScaleRadioButton_CheckedChanged);
            // 
            // intervalScaleRadioButton
            // 
            resources.ApplyResources(this.intervalScaleRadioButton, "intervalScaleRadioButton");
            this.intervalScaleRadioButton.Name = "intervalScaleRadioButton";
            this.intervalScaleRadioButton.TabStop = true;
            this.intervalScaleRadioButton.UseVisualStyleBackColor = true;
            this.intervalScaleRadioButton.CheckedChanged += new System.EventHandler(this.intervalScaleRadioButton_CheckedChanged);
            // 
            // axisTrayControl1
            // 
            this.axisTrayControl1.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControl1, "axisTrayControl1");
            this.axisTrayControl1.BackColor = System.Drawing.Color.White;
            this.axisTrayControl1.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControl1.Centered = false;
            this.axisTrayControl1.DisplayExpression = false;
            this.axisTrayControl1.ExcludeExpressionAlias = false;
            this.axisTrayControl1.Name = "axisTrayControl1";
            this.axisTrayControl1.PreventDrag = false;
            this.axisTrayControl1.ShowBorder = true;
            this.axisTrayControl1.ShowCumulativeSum = false;
            this.axisTrayControl1.Vertical = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // limitLabel
            // 
            resources.ApplyResources(this.limitLabel, "limitLabel");
            this.limitLabel.Name = "limitLabel";
            // 
            // limitValueComboBox
            // 
            this.limitValueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.limitValueComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.limitValueComboBox, "limitValueComboBox");
            this.limitValueComboBox.Name = "limitValueComboBox";
            this.limitValueComboBox.SelectedIndexChanged += new System.EventHandler(this.limitValueComboBox_SelectedIndexChanged);
            // 
            // limitValueTextBox
            // 
            resources.ApplyResources(this.limitValueTextBox, "limitValueTextBox");
            this.limitValueTextBox.Name = "limitValueTextBox";
            this.limitValueTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.limitValueTextBox_Validating);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // sizeByLabel
            // 
            resources.ApplyResources(this.sizeByLabel, "sizeByLabel");
            this.sizeByLabel.Name = "sizeByLabel";
            // 
            // adjustMarkerSizeCheckBox
            // 
            resources.ApplyResources(this.adjustMarkerSizeCheckBox, "adjustMarkerSizeCheckBox");
            this.adjustMarkerSizeCheckBox.Name = "adjustMarkerSizeCheckBox";
            this.adjustMarkerSizeCheckBox.UseVisualStyleBackColor = true;
            this.adjustMarkerSizeCheckBox.CheckedChanged += new System.EventHandler(this.AdjustMarkerSizeCheckBoxCheckedChanged);
            // 
            // ScatterPlotMarkerSizePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.adjustMarkerSizeCheckBox);
            this.Controls.Add(this.sizeByLabel);
            this.Controls.Add(this.limitValueComboBox);
            this.Controls.Add(this.limitValueTextBox);
            this.Controls.Add(this.limitLabel);
            this.Controls.Add(this.ratioScaleRadioButton);
            this.Controls.Add(this.markerSizeTrackBar);
            this.Controls.Add(this.intervalScaleRadioButton);
            this.Controls.Add(this.highValueComboBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.maximumLabel);
            this.Controls.Add(this.axisTrayControl1);
            this.Controls.Add(this.scaleLabel);
            this.Controls.Add(this.minimumLabel);
            this.Controls.Add(this.lowValueComboBox);
            this.Controls.Add(this.highValueTextBox);
            this.Controls.Add(this.lowValueTextBox);
            this.Name = "ScatterPlotMarkerSizePropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.markerSizeTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        } 
        #endregion
    }
}
