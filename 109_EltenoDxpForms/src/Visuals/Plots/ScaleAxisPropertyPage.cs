/*
 * Implements a property page for configuring a scale axis: label display and orientation, tick
 * count, gridlines, log and reverse transforms, zoom slider, auto-zoom origin and a fixed minimum
 * and maximum range. The constructor picks the axis, its scale base and, for two-dimensional axes
 * only, the Scale. It then subscribes UpdateControls to property changes on the axis, scale and
 * data table. It also registers the page as an application message filter. OnUpdateControls pushes
 * model values into the controls, and the event handlers write user edits back, mostly inside
 * transactions, skipping work while IsUpdating is set.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
namespace Elteno.Dxp.Forms.Visuals.Plots {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    using Internal;
    using Internal.Utilities;
    using log4net;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Application.Visuals.Components;
    using Data;
    using Properties;
    using Elteno.Dxp.Data.Expressions;

    /// <summary>
    /// Property page for configuring a scale axis
    /// </summary>
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssemblyAttribute]
    internal class ScaleAxisPropertyPage : PropertyPage, IMessageFilter {
        /// <summary>
        /// The axis being edited; set once in the constructor and cleared in Dispose, after which
        /// the handlers must no longer run.
        /// </summary>
        private ScaleAxisBase axisBase;
        /// <summary>
        /// Scale of either a ScaleAxis or a ScaleAxis3D; label, tick and gridline settings are read
        /// and written through this base type.
        /// </summary>
        private ScaleBase scaleBase;
        /// <summary>
        /// Set only for a ScaleAxis and null for a ScaleAxis3D, so every orientation, docking and
        /// label layout step checks it before use.
        /// </summary>
        private Scale scale;

        /// <summary>
        /// Owns the tooltip and error provider created in InitializeComponent and is disposed with
        /// the page.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton verticallyRadioButton;
        private System.Windows.Forms.RadioButton horizontallyRadioButton;
        private System.Windows.Forms.CheckBox displayLabels;
        private AxisTrayControl axisTrayControl;
        private System.Windows.Forms.CheckBox displayGridlines;
        private System.Windows.Forms.CheckBox logScaleCheckBox;
        /// <summary>
        /// InitializeComponent bounds this control to 2 through 1000, so a MaximumNumberOfTicks
        /// outside that span would be rejected when assigned to Value.
        /// </summary>
        private System.Windows.Forms.NumericUpDown maximumNumberOfTicksUpDown;
        private System.Windows.Forms.CheckBox reverseCheckBox;
        private System.Windows.Forms.Label columnsLabel;
        private System.Windows.Forms.Button settingsButton;
        private System.Windows.Forms.CheckBox includeOriginCheckBox;
        private System.Windows.Forms.GroupBox zoomGroupBox;
        private System.Windows.Forms.GroupBox scaleLabelsGroupBox;
        private System.Windows.Forms.GroupBox scaleGroupBox;
        private System.Windows.Forms.CheckBox showZoomSlider;
        private System.Windows.Forms.Label maxLabel;
        private System.Windows.Forms.Label minLabel;
        private System.Windows.Forms.TextBox maxTextBox;
        private System.Windows.Forms.TextBox minTextBox;
        private System.Windows.Forms.Button rangeButton;
        private System.Windows.Forms.ToolTip toolTip1;
        /// <summary>
        /// Shows a per-textbox message for a bad minimum or maximum; each textbox's TextChanged
        /// handler clears it again as soon as the user edits.
        /// </summary>
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.RadioButton rightOrBottonRadioButton;
        private System.Windows.Forms.RadioButton leftOrTopRadioButton;
        private System.Windows.Forms.Label placementLabel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox maximumNumberOfTicksCheckBox;
        private System.Windows.Forms.Button labelRendererSettingsButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleAxisPropertyPage"/> class.
        /// </summary>
        private ScaleAxisPropertyPage() {
            // Only builds the controls; axisBase, scaleBase and scale stay null, so no update or
            // handler logic can work on an instance made this way.
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleAxisPropertyPage"/> class.
        /// </summary>
        /// <param name="axisBase">The axis.</param>
        /// <param name="axisTitle">The title of the axis on the configuration page</param>
        /// <param name="topicId">The id for the help topic  </param>
        public ScaleAxisPropertyPage(ScaleAxisBase axisBase, string axisTitle, string topicId) : 
            base(topicId) {

            // Rejects a null axis up front, since every later step dereferences it.
            Robustness.ValidateArgumentNotNull("axisBase", axisBase);

            // Stored before InitializeComponent so the scale fields and triggers below can use it.
            this.axisBase = axisBase;

            // A ScaleAxis fills both scale fields with the same object, a ScaleAxis3D fills only
            // scaleBase, and any other axis type leaves both null.
            if (axisBase is ScaleAxis) {
                this.scale = ((ScaleAxis)axisBase).Scale;
                this.scaleBase = this.scale;
            } else if (axisBase is ScaleAxis3D) {
                this.scaleBase = ((ScaleAxis3D)axisBase).Scale;
            }

            //
            // Required for Windows.Forms Class Composition Designer support
            //
            this.InitializeComponent();

            //
            // Initialize
            //
            this.axisTrayControl.AutoSize = false;
            // The tray is initialised with the axis viewed as IDataAxis; auto sizing is turned off
            // first so the designer layout is kept.
            this.axisTrayControl.Init((IDataAxis)axisBase);
            // The caller's title text replaces the designer text of the label above the tray.
            this.columnsLabel.Text = axisTitle;

            //
            // Switches
            //
            if (!((IDataAxis)axisBase).Configuration.SupportsTransformations) {
                // When transformations are unsupported the log checkbox is hidden and the reverse
                // checkbox moves into its place, so no empty slot is left in the scale group.
                this.reverseCheckBox.Location = this.logScaleCheckBox.Location;
                this.logScaleCheckBox.Visible = false;
            }

            // Tick count controls only apply to a two-dimensional Scale, so they are hidden for a
            // ScaleAxis3D.
            if (this.scale == null) {
                // OnUpdateControls also skips these controls when scale is null, so they are never
                // shown again for this page.
                this.maximumNumberOfTicksCheckBox.Visible = false;
                this.maximumNumberOfTicksUpDown.Visible = false;
            }

            //
            // Register EventHandler
            //
            EventManager.AddEventHandler(this.UpdateControls,
                                         Trigger.CreatePropertyTrigger(this.axisBase,
                                                                       ScaleAxisBase.PropertyNames.ManualZoom,
                                                                       ScaleAxisBase.PropertyNames.IncludeZeroInAutoZoom,
                                                                       Axis.PropertyNames.PlotExpression,
                                                                       Axis.PropertyNames.AxisMode,
                                                                       ScaleAxisBase.PropertyNames.Range,
                                                                       ScaleAxisBase.PropertyNames.ZoomRange,
                                                                       Axis.PropertyNames.NestingMode,
                                                                       ScaleAxisBase.PropertyNames.TransformType,
                                                                       ScaleAxisBase.PropertyNames.Reversed),
                                         Trigger.CreatePropertyTrigger(this.scaleBase,
                                                                       ScaleBase.PropertyNames.LabelOrientation,
                                                                       ScaleBase.PropertyNames.ShowLabels,
                                                                       ScaleBase.PropertyNames.MaximumNumberOfTicks,
                                                                       ScaleBase.PropertyNames.ShowGridlines),
                                         this.scaleBase is Scale ? Trigger.CreatePropertyTrigger(
                                                                       this.scaleBase as Scale,
                                                                       Elteno.Dxp.Application.Visuals.Scale.PropertyNames.Dock,
                                                                       Elteno.Dxp.Application.Visuals.Scale.PropertyNames.LabelLayout) : Trigger.NeverTrigger,
                                         Trigger.CreatePropertyTrigger(
                                             this.axisBase.Context.GetService<VisualizationData>(),
                                             VisualizationData.PropertyNames.DataTableReference)
                                        );

            // Registered so PreFilterMessage sees key presses for the range textboxes before the
            // application handles them; Dispose removes the filter again.
            System.Windows.Forms.Application.AddMessageFilter(this);
            // Initial sync of every control from the model, since the triggers above only fire on
            // later changes.
            this.UpdateControls();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing) {
            // Managed cleanup only when called from Dispose; a finalizer pass goes straight to the
            // base class.
            if (disposing) {
                if (this.components != null) {
                    // Disposes the tooltip and error provider held by the container.
                    this.components.Dispose();
                }
                // Dropping the axis reference releases the model object from this page.
                this.axisBase = null;

                // Without this, the application would keep calling PreFilterMessage on a disposed
                // page for every message.
                System.Windows.Forms.Application.RemoveMessageFilter(this);
            }
            // Always reached, so base cleanup runs for both the disposing and finalizer paths.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Synchronize available controls on this property page.
        /// </summary>
        protected override void OnUpdateControls() {
            // Base work runs first; the rest of this method writes controls whose CheckedChanged
            // handlers return early while the page is updating.
            base.OnUpdateControls();

            //
            // Update the radiobox to determine if the label orientation
            //
            if (this.scale != null) {
                // Any orientation other than Horizontal shows as vertical.
                if (this.scale.LabelOrientation == LabelOrientation.Horizontal) {
                    this.horizontallyRadioButton.Checked = true;
                } else {
                    this.verticallyRadioButton.Checked = true;
                }
            } else {
                // A ScaleAxis3D has no orientation setting, so horizontal is shown and vertical is
                // disabled below.
                this.horizontallyRadioButton.Checked = true;
            }

            // The labels checkbox drives the enabled state of orientation and tick controls, so it
            // must be set before them.
            this.displayLabels.Checked = this.scaleBase.ShowLabels;

            this.horizontallyRadioButton.Enabled = this.displayLabels.Checked;
            // Vertical needs both visible labels and a two-dimensional scale; horizontal needs
            // only visible labels.
            this.verticallyRadioButton.Enabled = this.displayLabels.Checked && this.scale != null;

            //
            // Scale docking side
            //
            this.leftOrTopRadioButton.Checked = false;
            // Both docking buttons are cleared first so that for a ScaleAxis3D neither stays
            // checked from an earlier update.
            this.rightOrBottonRadioButton.Checked = false;
            if (this.scale != null) {
                // Left or Top alignment maps to the first button and any other alignment to the
                // second; for a horizontal scale the button captions change to top and bottom.
                if (this.scale.Alignment == Alignment.Left || this.scale.Alignment == Alignment.Top) {
                    this.leftOrTopRadioButton.Checked = true;
                } else {
                    this.rightOrBottonRadioButton.Checked = true;
                }

                if (this.scale.Alignment == Alignment.Top || this.scale.Alignment == Alignment.Bottom) {
                    // Captions are only replaced for Top or Bottom alignment; otherwise the
                    // designer captions stay.
                    this.leftOrTopRadioButton.Text = Resources.AxisDockingTop;
                    this.rightOrBottonRadioButton.Text = Resources.AxisDockingBottom;
                }
            }

            //
            // Feature temporarily removed from UI
            //
            this.placementLabel.Visible = false;
            // Placement controls are still kept in sync above but are hidden on every update, so
            // their handlers only fire from the programmatic checks.
            this.leftOrTopRadioButton.Visible = false;
            this.rightOrBottonRadioButton.Visible = false;

            //
            // Maximum number of ticks
            //
            if (this.scale != null) {
                // Assigning Value raises ValueChanged; the handler ignores it because the page is
                // updating.
                this.maximumNumberOfTicksUpDown.Value = this.scaleBase.MaximumNumberOfTicks;

                // Checked means the Automatic label layout; the up-down box is editable only when
                // labels show and this box is checked.
                bool forceFewTicks = this.scale.LabelLayout == ScaleLabelLayout.Automatic;
                this.maximumNumberOfTicksCheckBox.Checked = forceFewTicks;

                // With labels hidden both tick controls are disabled, but they keep their values.
                this.maximumNumberOfTicksCheckBox.Enabled = this.displayLabels.Checked;
                this.maximumNumberOfTicksUpDown.Enabled = this.displayLabels.Checked && forceFewTicks;
            }

            // Gridlines, reverse and log states are read from scaleBase and axisBase, so they work
            // for both 2D and 3D axes.
            this.displayGridlines.Checked = this.scaleBase.ShowGridlines;
            this.reverseCheckBox.Checked = this.axisBase.Reversed;

            // Hidden log checkbox means transformations are unsupported, so it is left untouched.
            if (this.logScaleCheckBox.Visible) {
                this.logScaleCheckBox.Checked = this.axisBase.TransformType == AxisTransformType.Log10;
                // A non-numeric axis can still clear an existing Log10 transform: the box stays
                // enabled while checked but cannot be switched on again.
                this.logScaleCheckBox.Enabled = this.axisBase.IsNumericAxis || this.logScaleCheckBox.Checked;
            }
            // The advanced dialog needs CanEdit to pass and either axis mode support or a
            // categorical axis; e.g. a continuous axis whose configuration lacks axis modes gets a
            // disabled button.
            this.settingsButton.Enabled = AxisAdvancedSettingsDialog.CanEdit(this.axisBase) && (((IDataAxis)this.axisBase).Configuration.SupportsAxisModes 
                                                                                                || this.axisBase.AxisMode == AxisMode.Categorical);

            // Zoom slider state must be set before the origin checkbox, whose enabled state reads
            // it.
            this.showZoomSlider.Checked = this.axisBase.ManualZoom;

            //
            // Range
            //
            this.UpdateSingleScaleRange();

            // Zoom range enabled
            this.includeOriginCheckBox.Enabled = this.axisBase.IsNumericAxis && !this.showZoomSlider.Checked;
            // For a non-numeric axis the origin box shows unchecked regardless of
            // IncludeZeroInAutoZoom.
            this.includeOriginCheckBox.Checked = this.axisBase.IsNumericAxis &&
                                                 this.axisBase.IncludeZeroInAutoZoom;

            //label renderer button
            //First: continuous axis on an axis that does not support axis modes
            bool continuousAxisButNotSupported = !((IDataAxis)this.axisBase).Configuration.SupportsAxisModes && this.axisBase.AxisMode == AxisMode.Continuous;
            //Second: Not a scale axis (it's either a polygon or an image)
            bool notAScaleAxis = !(this.axisBase is ScaleAxis) || continuousAxisButNotSupported;

            // The renderer button shows only for a ScaleAxis that is not
            // continuous-without-axis-mode-support; the click handler casts to ScaleAxis, which
            // relies on this.
            labelRendererSettingsButton.Visible = !notAScaleAxis;

            //Third: check if we actually have an axis expression
            bool hasAxisExpression = this.axisBase.PlotExpression.AxisExpressions.Count > 0;
            
            //Fourth: Discrete axis where not all axis expressions are simple hierarchy levels or date time bins
            bool isDiscreteAxis = this.axisBase.AxisMode == AxisMode.Categorical;
            // With no axis expressions All returns true, but hasAxisExpression already disables
            // the button in that case.
            bool isSimpleExpression = this.axisBase.PlotExpression.AxisExpressions.All(axisExpression => axisExpression.IsSimplePrunedHierarchyLevel || axisExpression.IsBinByDateTime);

            //Fifth: No error message set for the axis expression.
            bool isErrorFree = this.axisBase.ErrorMessage == null;

            // All four must hold; e.g. a categorical axis whose single expression is a plain
            // pruned hierarchy level is simple, so the button stays disabled.
            bool labelRendererCanBeEditedScaleCheck = hasAxisExpression &&
                                                      isDiscreteAxis &&
                                                      !isSimpleExpression &&
                                                      isErrorFree;
            // Enabled state is computed even when the button is hidden, so both properties are
            // written on every update.
            labelRendererSettingsButton.Enabled = labelRendererCanBeEditedScaleCheck;
        }

        /// <summary>
        /// Syncs the range with the axis. 
        /// </summary>
        private void UpdateSingleScaleRange()
        {
            // Everything is disabled first so a mode change back from continuous leaves the range
            // editors off.
            this.minLabel.Enabled = false;
            this.minTextBox.Enabled = false;
            this.maxLabel.Enabled = false;
            this.maxTextBox.Enabled = false;
            this.rangeButton.Enabled = false;

            // A fixed range can be typed only for a continuous axis that has a column and whose
            // current settings allow continuous mode.
            if (this.axisBase.AxisMode == AxisMode.Continuous && this.axisBase.HasColumn && Axis.SupportsContinuousModeWithCurrentSettings((IDataAxis)this.axisBase))
            {
                this.minLabel.Enabled = true;
                this.minTextBox.Enabled = true;
                this.maxLabel.Enabled = true;
                this.maxTextBox.Enabled = true;
                this.rangeButton.Enabled = true;
            }

            // One parser tied to this axis formats both bounds so they match how the validators
            // parse typed text.
            ValueParser vp = new ValueParser(this.axisBase);

            // Formats a bound and checks that the formatted text parses back to the same value; if
            // parsing gives a different value, e.g. a format that rounds 1.23456 to 1.23, the raw
            // value is shown so re-validating does not silently change the range.
            void SetText(TextBox textBox, object originalValue)
            {
                // If the formatted text fails to parse, the formatted text is still shown.
                string formattedValue = vp.Format(originalValue);
                if (vp.TryParseValue(formattedValue, out var value) && !object.Equals(originalValue, value))
                    // Display the raw value instead of rounding it off since the
                    // formatted value doesn't match what was parsed.
                    textBox.Text = Localization.Format("{0}", originalValue);
                else
                    textBox.Text = formattedValue;
            }

            // A null low bound means automatic; grey placeholder text is shown, and
            // minTextBox_Enter clears it when the user enters the box.
            if (this.axisBase.Range.Low == null) {
                this.minTextBox.ForeColor = SystemColors.GrayText;
                this.minTextBox.Text = Resources.AxisRangeValueAutomatic;
            } else {
                this.minTextBox.ForeColor = SystemColors.WindowText;
                SetText(this.minTextBox, this.axisBase.Range.Low);
            }

            // Same handling for the high bound, independent of the low one, so one side can be
            // fixed and the other automatic.
            if (this.axisBase.Range.High == null) {
                this.maxTextBox.ForeColor = SystemColors.GrayText;
                this.maxTextBox.Text = Resources.AxisRangeValueAutomatic;
            } else {
                this.maxTextBox.ForeColor = SystemColors.WindowText;
                SetText(this.maxTextBox, this.axisBase.Range.High);
            }
        }

        /// <summary>
        /// Update label orientation.
        /// </summary>
        /// <param name="orientation">New label orientation</param>
        private void SetLabelOrientation(LabelOrientation orientation) {
            // Orientation exists only on a two-dimensional Scale, so for a ScaleAxis3D the request
            // is dropped.
            if (this.scale != null) {
                // Wrapped in a transaction like the other setters, so the change goes through the
                // axis transaction mechanism.
                this.scale.Transactions.ExecuteTransaction(() => {
                                                               this.scale.LabelOrientation =
                                                                   orientation;
                                                           });
            }
        }

        /// <summary>
        /// Update label placement.
        /// </summary>
        /// <param name="docking">New label placement</param>
        private void SetLabelDocking(ScaleDock docking) {
            // Docking exists only on a two-dimensional Scale, so the request is ignored otherwise.
            if (this.scale != null) {
                this.scale.Transactions.ExecuteTransaction(() => {
                                                               this.scale.Dock = docking;
                                                           });
            }
        }

        /// <summary>
        /// Update visibilty of tick marks.
        /// </summary>
        /// <param name="render">if set to <c>true</c> [render].</param>
        private void SetRenderLabels(bool render) {
            // Works on scaleBase, so labels can be toggled for both 2D and 3D scales.
            this.scaleBase.Transactions.ExecuteTransaction(() => {
                                                               this.scaleBase.ShowLabels = render;
                                                           });
        }

        /// <summary>
        /// Updates Maximum number of ticks displayed
        /// </summary>
        /// <param name="maximum">New maximum number of ticks</param>
        private void SetMaximumNumberOfTicks(int maximum) {
            // The value comes from the up-down box, so it already lies within 2 to 1000.
            this.scaleBase.Transactions.ExecuteTransaction(() => {
                                                               this.scaleBase.MaximumNumberOfTicks = maximum;
                                                           });
        }
        
        /// <summary>
        /// Updates visibility of gridlines.
        /// </summary>
        /// <param name="displayGridlines">if set to <c>true</c> [render].</param>
        private void SetDisplayGridlines(bool displayGridlines) {
            // Gridline visibility goes through scaleBase and applies to both scale kinds.
            this.scaleBase.Transactions.ExecuteTransaction(() => {
                                                               this.scaleBase.ShowGridlines = displayGridlines;
                                                           });
        }

        /// <summary>
        /// Update whether scale should be displayed upside down.
        /// </summary>
        /// <param name="reverse">if set to <c>true</c> [reverse].</param>
        private void SetReverse(bool reverse) {
            // Reversal is an axis property, not a scale property, hence axisBase's transactions.
            this.axisBase.Transactions.ExecuteTransaction(() => {
                                                              this.axisBase.Reversed = reverse;
                                                          });
        }

        /// <summary>
        /// Update whether the scale is using auto zoom
        /// </summary>
        /// <param name="auto">Whether the scale auto zoom</param>
        private void SetAutoZoom(bool auto) {
            // The flag is inverted: auto zoom true stores ManualZoom false.
            this.axisBase.Transactions.ExecuteTransaction(() => {
                                    this.axisBase.ManualZoom = !auto;
                                });
        }

        /// <summary>
        /// Handles the <see cref="RadioButton.CheckedChanged"/> event
        /// of the horizontal orientation radio button.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void labelOrientationHorizontal_CheckedChanged(object sender, EventArgs e) {
            // CheckedChanged fires on both the button being cleared and the one being checked;
            // only the newly checked one writes, and programmatic updates are ignored.
            if (!((RadioButton)sender).Checked || this.IsUpdating) {
                return;
            }

            // SetLabelOrientation does nothing when there is no two-dimensional Scale.
            this.SetLabelOrientation(LabelOrientation.Horizontal);
        }

        /// <summary>
        /// Handles the <see cref="RadioButton.CheckedChanged"/> event
        /// of the vertical orientation radio button.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void labelOrientationVertical_CheckedChanged(object sender, EventArgs e) {
            // Same guard as the horizontal handler, so one user click writes exactly one
            // orientation.
            if (!((RadioButton)sender).Checked || this.IsUpdating) {
                return;
            }

            // Vertical is only reachable when scale is set, since OnUpdateControls disables this
            // button otherwise.
            this.SetLabelOrientation(LabelOrientation.Vertical);
        }

        /// <summary>
        /// Handles the <see cref="RadioButton.CheckedChanged"/> event
        /// of the left/top docking radio button.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void leftOrTopRadioButton_CheckedChanged(object sender, EventArgs e) {
            // Ignore the unchecking event and programmatic changes.
            if (!((RadioButton)sender).Checked || this.IsUpdating) {
                return;
            }
            
            // For a horizontal scale the first button means top and maps to Far; for a vertical
            // scale it means left and maps to Near. E.g. Alignment.Left gives Near, Alignment.Top
            // gives Far.
            bool haveTopOrBottomAlignment = this.scaleBase.Alignment == Alignment.Top || this.scaleBase.Alignment == Alignment.Bottom;

            this.SetLabelDocking(haveTopOrBottomAlignment ? ScaleDock.Far : ScaleDock.Near);
        }

        /// <summary>
        /// Handles the <see cref="RadioButton.CheckedChanged"/> event
        /// of the outside/right docking radio button.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void rightOrBottonRadioButton_CheckedChanged(object sender, EventArgs e) {
            // Ignore the unchecking event and programmatic changes.
            if (!((RadioButton)sender).Checked || this.IsUpdating) {
                return;
            }
            
            // Mirror of the left/top handler: Alignment.Bottom gives Near and Alignment.Right
            // gives Far.
            bool haveTopOrBottomAlignment = this.scaleBase.Alignment == Alignment.Top || this.scaleBase.Alignment == Alignment.Bottom;

            this.SetLabelDocking(haveTopOrBottomAlignment ? ScaleDock.Near : ScaleDock.Far);
        }

        /// <summary>
        /// Handles the <see cref="NumericUpDown.ValueChanged"/> event
        /// of the <see cref="NumericUpDown"/>.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void maximumNumberOfTicks_ValueChanged(object sender, EventArgs e) {
            // Skipped while OnUpdateControls assigns Value from the model, so loading never writes
            // back.
            if (this.IsUpdating) {
                return;
            }

            // The up-down box holds whole numbers, so the cast from decimal loses nothing.
            this.SetMaximumNumberOfTicks((int)maximumNumberOfTicksUpDown.Value);
        }

        /// <summary>
        /// Handles the <see cref="CheckBox.CheckedChanged"/> event
        /// of the <see cref="CheckBox"/>.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void displayLabels_CheckedChanged(object sender, EventArgs e) {
            // Programmatic sync must not write back, or every refresh would start a new
            // transaction.
            if (this.IsUpdating) {
                return;
            }

            // The resulting ShowLabels change fires the trigger, which re-runs UpdateControls and
            // refreshes the orientation and tick enabled states.
            this.SetRenderLabels(displayLabels.Checked);
        }

        /// <summary>
        /// Handles the <see cref="CheckBox.CheckedChanged"/> event
        /// of the <see cref="CheckBox"/>.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void displayGridlines_CheckedChanged(object sender, EventArgs e) {
            // Programmatic sync must not write back.
            if (this.IsUpdating) {
                return;
            }

            this.SetDisplayGridlines(displayGridlines.Checked);
        }

        /// <summary>
        /// Handles the <see cref="CheckBox.CheckedChanged"/> event
        /// of the <see cref="CheckBox"/>.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void logScaleCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Programmatic sync must not write back.
            if (this.IsUpdating)
            {
                return;
            }

            // Checked maps to Log10 and unchecked to None, matching how OnUpdateControls reads the
            // transform.
            this.axisBase.TransformType = logScaleCheckBox.Checked ? AxisTransformType.Log10 : AxisTransformType.None;
        }

        /// <summary>
        /// Handles the <see cref="CheckBox.CheckedChanged"/> event
        /// of the <see cref="CheckBox"/>.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void reverseCheckBox_CheckedChanged(object sender, EventArgs e) {
            // Programmatic sync must not write back.
            if (this.IsUpdating) {
                return;
            }

            // The Reversed change fires the axis trigger, which refreshes this checkbox from the
            // model.
            this.SetReverse(reverseCheckBox.Checked);
        }

        /// <summary>
        /// Open the advanced settings dialog
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Arguments</param>
        private void settingsButton_Click(object sender, System.EventArgs e) {            
            // The dialog is modal and owned by this page; it edits the axis directly.
            AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.axisBase);
            dialog.ShowDialog(this);
        }

        /// <summary>
        /// Show the zoom <see cref="TrackBar"/>
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Arguments</param>
        private void showZoomSlider_CheckedChanged(object sender, System.EventArgs e) {
            // Programmatic sync must not write back.
            if (IsUpdating)
            {
                return;
            }

            // Checked stores ManualZoom true; the trigger then re-runs UpdateControls, which
            // disables the origin checkbox while the slider is on.
            this.axisBase.Transactions.ExecuteTransaction(() => {
                this.axisBase.ManualZoom = showZoomSlider.Checked;
            });
        }

        /// <summary>
        /// Handles the <see cref="CheckBox.CheckedChanged"/> event
        /// of the <see cref="CheckBox"/>.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void includeOriginCheckBox_CheckedChanged(object sender, EventArgs e) {
            // Programmatic sync must not write back.
            if (this.IsUpdating) {
                return;
            }

            // Only a continuous axis stores the flag; in any other mode the click changes the
            // checkbox but not the model.
            if (this.axisBase.AxisMode == AxisMode.Continuous) {
                this.axisBase.Transactions.ExecuteTransaction(() => {
                        this.axisBase.IncludeZeroInAutoZoom = includeOriginCheckBox.Checked;
                    });
            }
        }

        /// <summary>
        /// Handles the <see cref="CheckBox.CheckedChanged"/> event
        /// of the <see cref="CheckBox"/>.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void maximumNumberOfTicksCheckBox_CheckedChanged(object sender, EventArgs e) {
            // Only reachable with a two-dimensional Scale: the checkbox is hidden otherwise and
            // OnUpdateControls sets it only inside a scale check, so scale is non-null here.
            if (this.IsUpdating) {
                return;
            }

            // Checked maps to Automatic and unchecked to MaximumNumberOfTicks, the same pairing
            // OnUpdateControls uses when reading LabelLayout.
            this.scale.LabelLayout = maximumNumberOfTicksCheckBox.Checked ? ScaleLabelLayout.Automatic : ScaleLabelLayout.MaximumNumberOfTicks;
        }

        /// <summary>
        /// Validates that the minimum axis range value is a valid number and
        /// that the range is valid (the maximum must be larger than the minimum). 
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        /// <remarks>
        /// Validation of the range must occur in the <see cref="Control.Validating"/>
        /// event in order to get focus back on the text box. Otherwise, it's considered
        /// a "accept" action instead of a "validate" action when pressing enter.
        /// </remarks>
        private void minTextBox_Validating(object sender, CancelEventArgs e) {
            // The result is reported through the error provider; the event is not cancelled here.
            this.ValidateMinRangeValue();
        }

        /// <summary>
        /// Validates that the maximum axis range value is a valid number and
        /// that the range is valid (the maximum must be larger than the minimum). 
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        /// <remarks>
        /// Validation of the range must occur in the <see cref="Control.Validating"/>
        /// event in order to get focus back on the text box. Otherwise, it's considered
        /// a "accept" action instead of a "validate" action when pressing enter.
        /// </remarks>
        private void maxTextBox_Validating(object sender, CancelEventArgs e) {
            // The result is reported through the error provider; the event is not cancelled here.
            this.ValidateMaxRangeValue();
        }

        /// <summary>
        /// Checks if range is a valid and return negative if it is not.
        /// </summary>
        /// <param name="low">Lower bound of the range</param>
        /// <param name="high">Higher bound of the range</param>
        /// <returns>True if the range is negative, False if it is valid</returns>
        private bool IsNegativeRange(object low, object high) {
            // If either bound is null (automatic) the range always counts as valid.
            if (low != null && high != null) {
                double lowInt = 0;
                double highInt = 0;
                // High is converted only when low converts; a low that fails conversion leaves
                // both at zero, so the range counts as valid.
                if (DataType.TryConvertToNumeric(low, out lowInt)) {
                    DataType.TryConvertToNumeric(high, out highInt);
                }

                // E.g. low 10 and high 5 give true; equal bounds such as 5 and 5 give false, so an
                // empty span is allowed.
                if (lowInt > highInt) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Handles the <see cref="Control.Enter"/> event of the minTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void minTextBox_Enter(object sender, EventArgs e) {
            // Grey placeholder colour is dropped as soon as the box takes focus.
            this.minTextBox.ForeColor = SystemColors.WindowText;

            // Only the automatic placeholder is cleared; a real value stays so it can be edited.
            if (this.axisBase.Range.Low == null) {
                this.minTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Handles the <see cref="Control.Enter"/> event of the maxTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void maxTextBox_Enter(object sender, EventArgs e) {
            // Same as the minimum box: normal text colour while editing.
            this.maxTextBox.ForeColor = SystemColors.WindowText;

            // Clears the automatic placeholder so the user starts from an empty box.
            if (this.axisBase.Range.High == null) {
                this.maxTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Called when the Min Text box text has changed.   
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Arguments</param>
        private void minTextBox_TextChanged(object sender, EventArgs e) {
            // Any edit clears an earlier validation message; the new text is validated again on
            // leave or Return.
            this.errorProvider.SetError(this.minTextBox, string.Empty);
        }

        /// <summary>
        /// Called when the Max Text box text has changed.   
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Arguments</param>
        private void maxTextBox_TextChanged(object sender, EventArgs e) {
            // Any edit clears an earlier validation message for the maximum box.
            this.errorProvider.SetError(this.maxTextBox, string.Empty);
        }

        /// <summary>
        /// Called when the Range button has been clicked.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Arguments</param>
        private void rangeButton_Click(object sender, EventArgs e) {
            // Turns the current zoom window into a fixed range: the range is computed from
            // CurrentRanges.ZoomRange and assigned in one step, which fires the Range trigger and
            // refreshes both textboxes.
            AxisRange range = this.axisBase.CalculateAxisRange(this.axisBase.CurrentRanges.ZoomRange);
            this.axisBase.Range = range;
        }

        /// <summary>
        /// Resets the zoom range if the zoom slider is checked
        /// </summary>
        private void ResetZoomRange() {
            // With automatic zoom nothing is reset; with the slider on, a new fixed range would
            // otherwise leave the old zoom window in place.
            if (this.axisBase.ManualZoom) {
                // Reset the zoom range
                ((IZoomable)this.axisBase).Reset();
            }
        }

        /// <summary>
        /// Validates the minimum range value
        /// This is meant to be called by minTextBox_Validating and when Return is pressed in the minimum text box.
        /// </summary>
        private void ValidateMinRangeValue() {
            // The whole check-and-assign runs as one transaction, so a rejected value makes no
            // model change and an accepted one records the range and zoom reset together.
            this.axisBase.Transactions.ExecuteTransaction(() => {
                ValueParser vp = new ValueParser(this.axisBase);
                string text = this.minTextBox.Text.Trim();
                // Empty text or the placeholder text both mean automatic: the low bound becomes
                // null and the high bound is kept.
                if (text.Length == 0 || text == Resources.AxisRangeValueAutomatic) {
                    this.axisBase.Range = new AxisRange(null, this.axisBase.Range.High);
                    this.errorProvider.SetError(this.minTextBox, string.Empty);
                    return;
                }

                // Available logic expression is
                //
                //  - Lower must not be greater than Upper. If so, both are not altered.
                //  - Lower sets to it specified which does not violate above expression.
                //
                object newLowValue = null;
                // Parse failure leaves the range unchanged and shows an error beside the minimum
                // box.
                if (!vp.TryParseValue(text, out newLowValue)) {
                    this.errorProvider.SetError(this.minTextBox, Resources.AxisRangeParseError);
                    return;
                } else if (logScaleCheckBox.Checked && Convert.ToDouble(newLowValue, Localization.CurrentCulture) < 0) {
                    this.errorProvider.SetError(this.minTextBox, Resources.AxisRangeNegativeValueForLog);
                    return;
                }

                // E.g. typing 150 while the high bound is 100 is rejected and both bounds stay as
                // they were.
                if (this.IsNegativeRange(newLowValue, this.axisBase.Range.High)) {
                    this.errorProvider.SetError(this.minTextBox, Resources.AxisRangeNegative);
                    return;
                }

                // Issue all at once to avoid domain change event fire twice.
                this.axisBase.Range = new AxisRange(newLowValue, this.axisBase.Range.High);
                // Cleared after the assignment so a successful commit always removes any older
                // message.
                this.errorProvider.SetError(this.minTextBox, string.Empty);

                // Runs last so the zoom resets against the new range.
                this.ResetZoomRange();
            });
        }

        /// <summary>
        /// Validates the maximum range value
        /// This is meant to be called by maxTextBox_Validating and when Return is pressed in the maximum text box.
        /// </summary>
        private void ValidateMaxRangeValue() {

            // Same sequence as the minimum validator but on the high bound; run inside one
            // transaction.
            this.axisBase.Transactions.ExecuteTransaction(() => {
                ValueParser vp = new ValueParser(this.axisBase);
                string text = this.maxTextBox.Text.Trim();
                // Empty text or the placeholder makes the high bound automatic (null) and keeps
                // the low bound.
                if (text.Length == 0 || text == Resources.AxisRangeValueAutomatic) {
                    this.axisBase.Range = new AxisRange(this.axisBase.Range.Low, null);
                    this.errorProvider.SetError(this.maxTextBox, string.Empty);
                    return;
                }

                object newHighValue = null;
                // Unparseable text leaves the range untouched and shows an error beside the
                // maximum box.
                if (!vp.TryParseValue(text, out newHighValue)) {
                    this.errorProvider.SetError(this.maxTextBox, Resources.AxisRangeParseError);
                    return;
                } else if (logScaleCheckBox.Checked && Convert.ToDouble(newHighValue, Localization.CurrentCulture) < 0) {
                    this.errorProvider.SetError(this.maxTextBox, Resources.AxisRangeNegativeValueForLog);
                    return;
                }

                // E.g. a maximum of 3 with a low bound of 10 is rejected; with an automatic low
                // bound any high value is accepted.
                if (this.IsNegativeRange(this.axisBase.Range.Low, newHighValue)) {
                    this.errorProvider.SetError(this.maxTextBox, Resources.AxisRangeNegative);
                    return;
                }

                // Issue all at once to avoid domain change event fire twice.
                this.axisBase.Range = new AxisRange(this.axisBase.Range.Low, newHighValue);
                // Cleared only once the new range is set.
                this.errorProvider.SetError(this.maxTextBox, string.Empty);


                // Resets the zoom only when the slider is on, after the range has changed.
                this.ResetZoomRange();
            });
        }

        /// <summary>
        /// Filters out a message before it is dispatched.
        /// </summary>
        /// <param name="m">The message to be dispatched. You cannot modify this message.</param>
        /// <returns>true to filter the message and stop it from being dispatched; false to allow the message to continue to the next filter or control.</returns>
        /// <remarks>
        /// IMPORTANT: Since the keyboard events are not reaching the TextBox, we intercept the events using this filter.
        /// 
        /// Escape and Return are handled as an application shortcut, therefore the event doesn't reach the TextBox.
        /// We listen to the event here to handle them manually.
        /// </remarks>
        public bool PreFilterMessage(ref Message m) {
            // The filter sees every message in the application, so it does nothing until the
            // handle exists and once the page is disposed.
            if (this.IsHandleCreated && !this.IsDisposed) {
                // Only key messages aimed at the two range textboxes are handled; all other
                // windows pass through.
                if (m.HWnd == minTextBox.Handle || m.HWnd == maxTextBox.Handle) {
                    if (m.Msg == 0x0100) {  //WM_KEYDOWN
                        // Masking with KeyCode drops modifier bits, so Shift+Return still counts
                        // as Return.
                        switch ((Keys)m.WParam.ToInt32() & Keys.KeyCode) {
                            case Keys.Return:
                                // Return in the minimum box validates it and moves focus to the
                                // maximum box; the message is swallowed so the application
                                // shortcut does not run.
                                if (minTextBox.Focused) {
                                    this.ValidateMinRangeValue();
                                    maxTextBox.Focus();
                                    return true;
                                } else if (maxTextBox.Focused) {
                                    this.ValidateMaxRangeValue();
                                    return true;
                                }

                                // Return with neither box focused falls through and the message is
                                // passed on.
                                break;

                            case Keys.Escape:          
                                // Escape discards typed text by reloading both textboxes from the
                                // model, and is swallowed so it does not close the surrounding
                                // dialog.
                                UpdateControls();
                                return true;

                            default:
                                break;
                        }
                    }
                }
            }

            // Any message not handled above goes on to the next filter or control.
            return false;
        }

        /// <summary>
        /// Runs the label renderer dialog inside one aggregated transaction so all its edits form a
        /// single step.
        /// </summary>
        void LabelRendererSettingsButtonClick(object sender, EventArgs e) {
            // The transaction is disposed at the end of this block whether or not it was
            // committed.
            using (var transaction = axisBase.BeginAggregatedTransaction("Change label renderer settings")) {
                DialogResult result;

                // The double cast relies on the button being visible only for a ScaleAxis; the
                // dialog is disposed before the result is acted on.
                using (var dialog = new ScaleLabelsRendererSettingsDialog((IImageAxis)(ScaleAxis)axisBase, true)) {
                    result = dialog.ShowDialog(this);
                }

                // Only OK commits the dialog's changes; on cancel the transaction is disposed
                // without a commit.
                if (result == DialogResult.OK) {
                    transaction.OldCommit();
                }
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScaleAxisPropertyPage));
            this.verticallyRadioButton = new System.Windows.Forms.RadioButton();
            this.horizontallyRadioButton = new System.Windows.Forms.RadioButton();
            this.displayLabels = new System.Windows.Forms.CheckBox();
            this.axisTrayControl = new AxisTrayControl();
            this.displayGridlines = new System.Windows.Forms.CheckBox();
            this.logScaleCheckBox = new System.Windows.Forms.CheckBox();
            this.maximumNumberOfTicksUpDown = new System.Windows.Forms.NumericUpDown();
            this.reverseCheckBox = new System.Windows.Forms.CheckBox();
            this.columnsLabel = new System.Windows.Forms.Label();
            this.settingsButton = new System.Windows.Forms.Button();
            this.includeOriginCheckBox = new System.Windows.Forms.CheckBox();
            this.zoomGroupBox = new System.Windows.Forms.GroupBox();
            this.showZoomSlider = new System.Windows.Forms.CheckBox();
            this.maxLabel = new System.Windows.Forms.Label();
            this.minLabel = new System.Windows.Forms.Label();
            this.maxTextBox = new System.Windows.Forms.TextBox();
            this.minTextBox = new System.Windows.Forms.TextBox();
            this.rangeButton = new System.Windows.Forms.Button();
            this.scaleLabelsGroupBox = new System.Windows.Forms.GroupBox();
            this.labelRendererSettingsButton = new System.Windows.Forms.Button();
            this.maximumNumberOfTicksCheckBox = new System.Windows.Forms.CheckBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.placementLabel = new System.Windows.Forms.Label();
            this.leftOrTopRadioButton = new System.Windows.Forms.RadioButton();
            this.rightOrBottonRadioButton = new System.Windows.Forms.RadioButton();
            this.scaleGroupBox = new System.Windows.Forms.GroupBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.maximumNumberOfTicksUpDown)).BeginInit();
            this.zoomGroupBox.SuspendLayout();
            this.scaleLabelsGroupBox.SuspendLayout();
            this.panel1.SuspendLayout();
            this.scaleGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // verticallyRadioButton
            // 
            resources.ApplyResources(this.verticallyRadioButton, "verticallyRadioButton");
            this.verticallyRadioButton.Name = "verticallyRadioButton";
            this.verticallyRadioButton.UseVisualStyleBackColor = true;
            this.verticallyRadioButton.CheckedChanged += new System.EventHandler(this.labelOrientationVertical_CheckedChanged);
            // 
            // horizontallyRadioButton
            // 
            resources.ApplyResources(this.horizontallyRadioButton, "horizontallyRadioButton");
            this.horizontallyRadioButton.Checked = true;
            this.horizontallyRadioButton.Name = "horizontallyRadioButton";
            this.horizontallyRadioButton.TabStop = true;
            this.horizontallyRadioButton.UseVisualStyleBackColor = true;
            this.horizontallyRadioButton.CheckedChanged += new System.EventHandler(this.labelOrientationHorizontal_CheckedChanged);
            // 
            // displayLabels
            // 
            resources.ApplyResources(this.displayLabels, "displayLabels");
            this.displayLabels.Name = "displayLabels";
            this.displayLabels.UseVisualStyleBackColor = true;
            this.displayLabels.CheckedChanged += new System.EventHandler(this.displayLabels_CheckedChanged);
            // 
            // axisTrayControl
            // 
            this.axisTrayControl.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControl, "axisTrayControl");
            this.axisTrayControl.BackColor = System.Drawing.Color.White;
            this.axisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControl.Centered = false;
            this.axisTrayControl.Name = "axisTrayControl";
            this.axisTrayControl.ShowBorder = true;
            this.axisTrayControl.ShowCumulativeSum = false;
            this.axisTrayControl.Vertical = false;
            // 
            // displayGridlines
            // 
            resources.ApplyResources(this.displayGridlines, "displayGridlines");
            this.displayGridlines.Name = "displayGridlines";
            this.displayGridlines.UseVisualStyleBackColor = true;
            this.displayGridlines.CheckedChanged += new System.EventHandler(this.displayGridlines_CheckedChanged);
            // 
            // logScaleCheckBox
            // 
            resources.ApplyResources(this.logScaleCheckBox, "logScaleCheckBox");
            this.logScaleCheckBox.Name = "logScaleCheckBox";
            this.logScaleCheckBox.UseVisualStyleBackColor = true;
            this.logScaleCheckBox.CheckedChanged += new System.EventHandler(this.logScaleCheckBox_CheckedChanged);
            // 
            // maximumNumberOfTicksUpDown
            // 
            resources.ApplyResources(this.maximumNumberOfTicksUpDown, "maximumNumberOfTicksUpDown");
            this.maximumNumberOfTicksUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.maximumNumberOfTicksUpDown.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.maximumNumberOfTicksUpDown.Name = "maximumNumberOfTicksUpDown";
            this.maximumNumberOfTicksUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.maximumNumberOfTicksUpDown.ValueChanged += new System.EventHandler(this.maximumNumberOfTicks_ValueChanged);
            // 
            // reverseCheckBox
            // 
            resources.ApplyResources(this.reverseCheckBox, "reverseCheckBox");
            this.reverseCheckBox.Name = "reverseCheckBox";
            this.reverseCheckBox.UseVisualStyleBackColor = true;
            this.reverseCheckBox.CheckedChanged += new System.EventHandler(this.reverseCheckBox_CheckedChanged);
            // 
            // columnsLabel
            // 
            resources.ApplyResources(this.columnsLabel, "columnsLabel");
            this.columnsLabel.Name = "columnsLabel";
            // 
            // settingsButton
            // 
            resources.ApplyResources(this.settingsButton, "settingsButton");
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.UseVisualStyleBackColor = true;
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // includeOriginCheckBox
            // 
            resources.ApplyResources(this.includeOriginCheckBox, "includeOriginCheckBox");
            this.includeOriginCheckBox.Name = "includeOriginCheckBox";
            this.includeOriginCheckBox.UseVisualStyleBackColor = true;
            this.includeOriginCheckBox.CheckedChanged += new System.EventHandler(this.includeOriginCheckBox_CheckedChanged);
            // 
            // zoomGroupBox
            // 
            this.zoomGroupBox.Controls.Add(this.showZoomSlider);
            this.zoomGroupBox.Controls.Add(this.maxLabel);
            this.zoomGroupBox.Controls.Add(this.includeOriginCheckBox);
            this.zoomGroupBox.Controls.Add(this.minLabel);
            this.zoomGroupBox.Controls.Add(this.maxTextBox);
            this.zoomGroupBox.Controls.Add(this.minTextBox);
            this.zoomGroupBox.Controls.Add(this.rangeButton);
            this.zoomGroupBox.Controls.Add(this.displayGridlines);
            resources.ApplyResources(this.zoomGroupBox, "zoomGroupBox");
            this.zoomGroupBox.Name = "zoomGroupBox";
            this.zoomGroupBox.TabStop = false;
            // 
            // showZoomSlider
            // 
            resources.ApplyResources(this.showZoomSlider, "showZoomSlider");
            this.showZoomSlider.Name = "showZoomSlider";
            this.showZoomSlider.UseVisualStyleBackColor = true;
            this.showZoomSlider.CheckedChanged += new System.EventHandler(this.showZoomSlider_CheckedChanged);
            // 
            // maxLabel
            // 
            resources.ApplyResources(this.maxLabel, "maxLabel");
            this.maxLabel.Name = "maxLabel";
            // 
            // minLabel
            // 
            resources.ApplyResources(this.minLabel, "minLabel");
            this.minLabel.Name = "minLabel";
            // 
            // maxTextBox
            // 
            resources.ApplyResources(this.maxTextBox, "maxTextBox");
            this.maxTextBox.Name = "maxTextBox";
            this.toolTip1.SetToolTip(this.maxTextBox, resources.GetString("maxTextBox.ToolTip"));
            this.maxTextBox.TextChanged += new System.EventHandler(this.maxTextBox_TextChanged);
            this.maxTextBox.Enter += new System.EventHandler(this.maxTextBox_Enter);
            this.maxTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.maxTextBox_Validating);
            // 
            // minTextBox
            // 
            resources.ApplyResources(this.minTextBox, "minTextBox");
            this.minTextBox.Name = "minTextBox";
            this.toolTip1.SetToolTip(this.minTextBox, resources.GetString("minTextBox.ToolTip"));
            this.minTextBox.TextChanged += new System.EventHandler(this.minTextBox_TextChanged);
            this.minTextBox.Enter += new System.EventHandler(this.minTextBox_Enter);
            this.minTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.minTextBox_Validating);
            // 
            // rangeButton
            // 
            resources.ApplyResources(this.rangeButton, "rangeButton");
            this.rangeButton.Name = "rangeButton";
            this.rangeButton.UseVisualStyleBackColor = true;
            this.rangeButton.Click += new System.EventHandler(this.rangeButton_Click);
            // 
            // scaleLabelsGroupBox
            // 
            resources.ApplyResources(this.scaleLabelsGroupBox, "scaleLabelsGroupBox");
            this.scaleLabelsGroupBox.Controls.Add(this.labelRendererSettingsButton);
            this.scaleLabelsGroupBox.Controls.Add(this.maximumNumberOfTicksCheckBox);
            this.scaleLabelsGroupBox.Controls.Add(this.panel1);
            this.scaleLabelsGroupBox.Controls.Add(this.displayLabels);
            this.scaleLabelsGroupBox.Controls.Add(this.horizontallyRadioButton);
            this.scaleLabelsGroupBox.Controls.Add(this.verticallyRadioButton);
            this.scaleLabelsGroupBox.Controls.Add(this.maximumNumberOfTicksUpDown);
            this.scaleLabelsGroupBox.MinimumSize = new System.Drawing.Size(80, 0);
            this.scaleLabelsGroupBox.Name = "scaleLabelsGroupBox";
            this.scaleLabelsGroupBox.TabStop = false;
            // 
            // labelRendererSettingsButton
            // 
            resources.ApplyResources(this.labelRendererSettingsButton, "labelRendererSettingsButton");
            this.labelRendererSettingsButton.Name = "labelRendererSettingsButton";
            this.labelRendererSettingsButton.UseVisualStyleBackColor = true;
            this.labelRendererSettingsButton.Click += new System.EventHandler(this.LabelRendererSettingsButtonClick);
            // 
            // maximumNumberOfTicksCheckBox
            // 
            resources.ApplyResources(this.maximumNumberOfTicksCheckBox, "maximumNumberOfTicksCheckBox");
            this.maximumNumberOfTicksCheckBox.Name = "maximumNumberOfTicksCheckBox";
            this.maximumNumberOfTicksCheckBox.UseVisualStyleBackColor = true;
            this.maximumNumberOfTicksCheckBox.CheckedChanged += new System.EventHandler(this.maximumNumberOfTicksCheckBox_CheckedChanged);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.placementLabel);
            this.panel1.Controls.Add(this.leftOrTopRadioButton);
            this.panel1.Controls.Add(this.rightOrBottonRadioButton);
            this.panel1.Name = "panel1";
            // 
            // placementLabel
            // 
            resources.ApplyResources(this.placementLabel, "placementLabel");
            this.placementLabel.Name = "placementLabel";
            // 
            // leftOrTopRadioButton
            // 
            resources.ApplyResources(this.leftOrTopRadioButton, "leftOrTopRadioButton");
            this.leftOrTopRadioButton.Name = "leftOrTopRadioButton";
            this.leftOrTopRadioButton.TabStop = true;
            this.leftOrTopRadioButton.UseVisualStyleBackColor = true;
            this.leftOrTopRadioButton.CheckedChanged += new System.EventHandler(this.leftOrTopRadioButton_CheckedChanged);
            // 
            // rightOrBottonRadioButton
            // 
            resources.ApplyResources(this.rightOrBottonRadioButton, "rightOrBottonRadioButton");
            this.rightOrBottonRadioButton.Name = "rightOrBottonRadioButton";
            this.rightOrBottonRadioButton.TabStop = true;
            this.rightOrBottonRadioButton.UseVisualStyleBackColor = true;
            this.rightOrBottonRadioButton.CheckedChanged += new System.EventHandler(this.rightOrBottonRadioButton_CheckedChanged);
            // 
            // scaleGroupBox
            // 
            this.scaleGroupBox.Controls.Add(this.logScaleCheckBox);
            this.scaleGroupBox.Controls.Add(this.reverseCheckBox);
            resources.ApplyResources(this.scaleGroupBox, "scaleGroupBox");
            this.scaleGroupBox.Name = "scaleGroupBox";
            this.scaleGroupBox.TabStop = false;
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // ScaleAxisPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.scaleGroupBox);
            this.Controls.Add(this.scaleLabelsGroupBox);
            this.Controls.Add(this.zoomGroupBox);
            this.Controls.Add(this.settingsButton);
            this.Controls.Add(this.columnsLabel);
            this.Controls.Add(this.axisTrayControl);
            this.Name = "ScaleAxisPropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.maximumNumberOfTicksUpDown)).EndInit();
            this.zoomGroupBox.ResumeLayout(false);
            this.zoomGroupBox.PerformLayout();
            this.scaleLabelsGroupBox.ResumeLayout(false);
            this.scaleLabelsGroupBox.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.scaleGroupBox.ResumeLayout(false);
            this.scaleGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
