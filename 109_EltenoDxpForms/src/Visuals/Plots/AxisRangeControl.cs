/*
 * Lets the user edit a scale axis's range with min and max text boxes, a button that sets the
 * range from the current zoom range, and a checkbox for including zero in automatic zoom. Init
 * binds the control to an axis and subscribes UpdateControls to changes on the axis, the data
 * table reference and axis expressions. It also registers the control as an application message
 * filter so Enter and Escape in the text boxes can be handled. UpdateControls refreshes the
 * controls under the isUpdating flag, which the handlers check so refreshes are not written back.
 * Edits are parsed, checked and stored in a transaction, and Dispose removes the filter.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Keys = System.Windows.Forms.Keys;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class AxisRangeControl : UserControl, IMessageFilter
	{
		/// <summary>
		/// The axis being edited; it stays null until Init runs, and the handlers dereference it
		/// without a check.
		/// </summary>
		private ScaleAxisBase model;

		/// <summary>
		/// True while UpdateControls writes to the controls; handlers return early so a refresh
		/// does not change the model.
		/// </summary>
		private bool isUpdating;

		private IContainer components;

		private TextBox maxTextBox;

		private TextBox minTextBox;

		private Label maxLabel;

		private Label minLabel;

		private Button rangeButton;

		private CheckBox includeOriginCheckBox;

		private ErrorProvider errorProvider;

		private ToolTip toolTip1;

		public AxisRangeControl()
		{
			this.InitializeComponent();
			// InitializeComponent already creates the container; Init hands it to the event
			// manager, and Dispose disposes it.
			if (this.components == null)
			{
				this.components = new Container();
			}
		}

		/// <summary>
		/// Validates the argument, stores the axis and subscribes the refresh to three triggers. It
		/// adds the message filter and fills the controls at once rather than waiting for the first
		/// change.
		/// </summary>
		public void Init(ScaleAxisBase axis)
		{
			Robustness.ValidateArgumentNotNull("axis", axis);
			this.model = axis;
			ExternalEventManager externalEventManager = new ExternalEventManager(this.components);
			Trigger axisTrigger = Trigger.CreatePropertyTrigger(this.model,
				new PropertyName[]
				{
					Axis.PropertyNames.PlotExpression, Axis.PropertyNames.AxisMode, Axis.PropertyNames.NestingMode,
					ScaleAxisBase.PropertyNames.IncludeZeroInAutoZoom, ScaleAxisBase.PropertyNames.ManualZoom,
					ScaleAxisBase.PropertyNames.Range, ScaleAxisBase.PropertyNames.ZoomRange,
					ScaleAxisBase.PropertyNames.IndividualScaling, ScaleAxisBase.PropertyNames.IndividualScalingMode
				});
			// The visualization's data table reference and the Expression of any Axis under the
			// visualization also refresh the controls.
			Trigger dataTableTrigger = Trigger.CreatePropertyTrigger(this.model.Context.GetService<VisualizationData>(),
				new PropertyName[] { VisualizationData.PropertyNames.DataTableReference });
			Trigger expressionTrigger = Trigger.CreateSubTreeTrigger(this.model.Context.GetAncestor<Visualization>(),
				typeof(Axis), new PropertyName[] { Axis.PropertyNames.Expression });
			externalEventManager.AddEventHandler(this.UpdateControls, new Trigger[] { axisTrigger, dataTableTrigger, expressionTrigger });
			// From here on, the application passes each message through PreFilterMessage until
			// Dispose removes the filter.
			System.Windows.Forms.Application.AddMessageFilter(this);
			this.UpdateControls();
		}

		/// <summary>
		/// Escape reloads both boxes from the model and drops typed text. Enter commits the focused
		/// box and moves focus to the other box. Returning true consumes the message; every other
		/// key, message or window returns false and the message is processed as usual.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			bool result;
			// Checking IsHandleCreated and IsDisposed first keeps the filter from reading text box
			// handles when the control has no window or is disposed.
			if (this.IsHandleCreated && !this.IsDisposed &&
			    (m.HWnd == this.minTextBox.Handle || m.HWnd == this.maxTextBox.Handle) && m.Msg == 256)
			{
				// The key code is taken from the low 16 bits of WParam.
				Keys keys = (Keys)((int)m.WParam & 65535);
				switch (keys)
				{
					case Keys.Escape:
						this.UpdateControls();
						return true;
					case Keys.Return:
						if (this.minTextBox.Focused)
						{
							this.ValidateAndSetMinRangeValue();
							this.maxTextBox.Focus();
							return true;
						}

						if (this.maxTextBox.Focused)
						{
							this.ValidateAndSetMaxRangeValue();
							this.minTextBox.Focus();
							return true;
						}

						// Enter with neither box focused is not consumed.
						break;
				}

				result = false;
			}
			else
			{
				result = false;
			}

			return result;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}

				// Without this, the application would keep calling PreFilterMessage on the
				// disposed control.
				System.Windows.Forms.Application.RemoveMessageFilter(this);
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// True only when both bounds are present, both convert to numbers and low exceeds high.
		/// Example: low 10 with high 5 is negative. Equal bounds, a null bound or a non-numeric
		/// value never count as negative.
		/// </summary>
		private static bool IsNegativeRange(object low, object high)
		{
			double lowValue;
			double highValue;
			return low != null && high != null &&
			       DataType.TryConvertToNumeric(low, out lowValue) &&
			       DataType.TryConvertToNumeric(high, out highValue) && lowValue > highValue;
		}

		private void IncludeOriginCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			// Only continuous axes take the checkbox value; for other axis modes the click leaves
			// the model unchanged.
			if (!this.isUpdating && ((Axis)this.model).AxisMode == AxisMode.Continuous)
			{
				this.model.IncludeZeroInAutoZoom = this.includeOriginCheckBox.Checked;
			}
		}

		private void MaxTextBoxEnter(object sender, EventArgs e)
		{
			if (!this.isUpdating)
			{
				this.maxTextBox.ForeColor = SystemColors.WindowText;
				// With no high bound the box shows the automatic placeholder, so entering it
				// clears the text for typing.
				if (this.model.Range.High == null)
				{
					this.maxTextBox.Text = string.Empty;
				}
			}
		}

		private void MaxTextBoxTextChanged(object sender, EventArgs e)
		{
			// Any edit clears the earlier error mark; the text is checked again only on validation
			// or Enter.
			this.errorProvider.SetError(this.maxTextBox, string.Empty);
		}

		private void MaxTextBoxValidating(object sender,
			System.ComponentModel.CancelEventArgs e)
		{
			if (!this.isUpdating)
			{
				this.ValidateAndSetMaxRangeValue();
			}
		}

		private void MinTextBoxEnter(object sender, EventArgs e)
		{
			if (!this.isUpdating)
			{
				this.minTextBox.ForeColor = SystemColors.WindowText;
				if (this.model.Range.Low == null)
				{
					this.minTextBox.Text = string.Empty;
				}
			}
		}

		private void MinTextBoxTextChanged(object sender, EventArgs e)
		{
			this.errorProvider.SetError(this.minTextBox, string.Empty);
		}

		private void MinTextBoxValidating(object sender,
			System.ComponentModel.CancelEventArgs e)
		{
			if (!this.isUpdating)
			{
				this.ValidateAndSetMinRangeValue();
			}
		}

		private void RangeButtonClick(object sender, EventArgs e)
		{
			if (!this.isUpdating)
			{
				// Fixes the range to what the axis calculates from its current zoom range.
				AxisRange axisRange = this.model.CalculateAxisRange(this.model.CurrentRanges.ZoomRange);
				this.model.Range = axisRange;
			}
		}

		/// <summary>
		/// With individual scaling on, only the checkbox is refreshed and the range boxes keep
		/// their state. Otherwise the boxes are enabled only for continuous axes that have a
		/// column. A missing bound or a disabled box shows the automatic placeholder in gray; a set
		/// bound is shown as text formatted by ValueParser.
		/// </summary>
		private void UpdateControls()
		{
			this.isUpdating = true;
			// The checkbox is editable only on numeric axes without manual zoom, yet always shows
			// the model's value.
			this.includeOriginCheckBox.Enabled = ((Axis)this.model).IsNumericAxis && !this.model.ManualZoom;
			this.includeOriginCheckBox.Checked = this.model.IncludeZeroInAutoZoom;
			if (!this.model.IndividualScaling)
			{
				bool enabled = ((Axis)this.model).AxisMode == AxisMode.Continuous && ((Axis)this.model).HasColumn;
				this.minLabel.Enabled = enabled;
				this.minTextBox.Enabled = enabled;
				this.maxLabel.Enabled = enabled;
				this.maxTextBox.Enabled = enabled;
				this.rangeButton.Enabled = enabled;
				ValueParser valueParser = new ValueParser(this.model);
				if (this.model.Range.Low == null || !enabled)
				{
					this.minTextBox.ForeColor = SystemColors.GrayText;
					this.minTextBox.Text = Resources.AxisRangeValueAutomatic;
				}
				else
				{
					this.minTextBox.ForeColor = SystemColors.WindowText;
					this.minTextBox.Text = valueParser.Format(this.model.Range.Low);
				}

				if (this.model.Range.High == null || !enabled)
				{
					this.maxTextBox.ForeColor = SystemColors.GrayText;
					this.maxTextBox.Text = Resources.AxisRangeValueAutomatic;
				}
				else
				{
					this.maxTextBox.ForeColor = SystemColors.WindowText;
					this.maxTextBox.Text = valueParser.Format(this.model.Range.High);
				}
			}

			this.isUpdating = false;
		}

		private void ResetZoomRange()
		{
			// Resets a manual zoom after a bound is set; without manual zoom nothing happens.
			if (this.model.ManualZoom)
			{
				((IZoomable)this.model).Reset();
			}
		}

		/// <summary>
		/// Runs in one transaction. Empty text or the placeholder clears the high bound. Otherwise
		/// the value must parse, must not be negative on a Log10 axis, and must not fall below the
		/// current low bound. Each failure only marks the box with an error. Example: with low 10,
		/// typing 5 shows the negative-range error and the model is not changed.
		/// </summary>
		private void ValidateAndSetMaxRangeValue()
		{
		    this.model.Transactions.ExecuteTransaction((delegate
		    {
			    ValueParser valueParser = new ValueParser(this.model);
			    string text = this.maxTextBox.Text.Trim();
			    if (text.Length == 0 || text == Resources.AxisRangeValueAutomatic)
			    {
				    this.model.Range = new AxisRange(this.model.Range.Low, null);
				    this.errorProvider.SetError(this.maxTextBox, string.Empty);
			    }
			    else
			    {
				    object value;
				    if (!valueParser.TryParseValue(text, out value))
				    {
					    this.errorProvider.SetError(this.maxTextBox, Resources.AxisRangeParseError);
				    }
				    else if (this.model.TransformType == AxisTransformType.Log10 &&
				             Convert.ToDouble(value, Localization.CurrentCulture) < 0.0)
				    {
					    this.errorProvider.SetError(this.maxTextBox, Resources.AxisRangeNegativeValueForLog);
				    }
				    else if (AxisRangeControl.IsNegativeRange(this.model.Range.Low, value))
				    {
					    this.errorProvider.SetError(this.maxTextBox, Resources.AxisRangeNegative);
				    }
				    else
				    {
					    this.model.Range = new AxisRange(this.model.Range.Low, value);
					    this.errorProvider.SetError(this.maxTextBox, string.Empty);
					    this.ResetZoomRange();
				    }
			    }
		    }));
		}

		/// <summary>
		/// Same steps for the low bound; the order check passes the parsed value as low and the
		/// current high bound as high.
		/// </summary>
		private void ValidateAndSetMinRangeValue()
		{
			this.model.Transactions.ExecuteTransaction(delegate
			{
				ValueParser valueParser = new ValueParser(this.model);
				string text = this.minTextBox.Text.Trim();
				if (text.Length == 0 || text == Resources.AxisRangeValueAutomatic)
				{
					this.model.Range = new AxisRange(null, this.model.Range.High);
					this.errorProvider.SetError(this.minTextBox, string.Empty);
				}
				else
				{
					object obj;
					if (!valueParser.TryParseValue(text, out obj))
					{
						this.errorProvider.SetError(this.minTextBox, Resources.AxisRangeParseError);
					}
					else if (this.model.TransformType == AxisTransformType.Log10 &&
					         Convert.ToDouble(obj, Localization.CurrentCulture) < 0.0)
					{
						this.errorProvider.SetError(this.minTextBox, Resources.AxisRangeNegativeValueForLog);
					}
					else if (AxisRangeControl.IsNegativeRange(obj, this.model.Range.High))
					{
						this.errorProvider.SetError(this.minTextBox, Resources.AxisRangeNegative);
					}
					else
					{
						this.model.Range = new AxisRange(obj, this.model.Range.High);
						this.errorProvider.SetError(this.minTextBox, string.Empty);
						this.ResetZoomRange();
					}
				}
			});
		}

		/// <summary>
		/// Creates the child controls, wires their event handlers, and applies layout and text from
		/// the control's resources; errorProvider and toolTip1 are added to components.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager componentResourceManager =
				new ComponentResourceManager(typeof(AxisRangeControl));
			this.maxTextBox = new TextBox();
			this.minTextBox = new TextBox();
			this.maxLabel = new Label();
			this.minLabel = new Label();
			this.rangeButton = new Button();
			this.includeOriginCheckBox = new CheckBox();
			this.errorProvider = new ErrorProvider(this.components);
			this.toolTip1 = new ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)this.errorProvider).BeginInit();
			this.SuspendLayout();
			componentResourceManager.ApplyResources(this.maxTextBox, "maxTextBox");
			this.maxTextBox.Name = "maxTextBox";
			this.toolTip1.SetToolTip(this.maxTextBox, componentResourceManager.GetString("maxTextBox.ToolTip"));
			this.maxTextBox.TextChanged += this.MaxTextBoxTextChanged;
			this.maxTextBox.Enter += this.MaxTextBoxEnter;
			this.maxTextBox.Validating += this.MaxTextBoxValidating;
			componentResourceManager.ApplyResources(this.minTextBox, "minTextBox");
			this.minTextBox.Name = "minTextBox";
			this.toolTip1.SetToolTip(this.minTextBox, componentResourceManager.GetString("minTextBox.ToolTip"));
			this.minTextBox.TextChanged += this.MinTextBoxTextChanged;
			this.minTextBox.Enter += this.MinTextBoxEnter;
			this.minTextBox.Validating += this.MinTextBoxValidating;
			componentResourceManager.ApplyResources(this.maxLabel, "maxLabel");
			this.maxLabel.Name = "maxLabel";
			componentResourceManager.ApplyResources(this.minLabel, "minLabel");
			this.minLabel.Name = "minLabel";
			componentResourceManager.ApplyResources(this.rangeButton, "rangeButton");
			this.rangeButton.Name = "rangeButton";
			this.rangeButton.UseVisualStyleBackColor = true;
			this.rangeButton.Click += this.RangeButtonClick;
			componentResourceManager.ApplyResources(this.includeOriginCheckBox, "includeOriginCheckBox");
			this.includeOriginCheckBox.Name = "includeOriginCheckBox";
			this.includeOriginCheckBox.UseVisualStyleBackColor = true;
			this.includeOriginCheckBox.CheckedChanged += this.IncludeOriginCheckBoxCheckedChanged;
			this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			componentResourceManager.ApplyResources(this, "$this");
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(this.maxTextBox);
			base.Controls.Add(this.minTextBox);
			base.Controls.Add(this.maxLabel);
			base.Controls.Add(this.minLabel);
			base.Controls.Add(this.rangeButton);
			base.Controls.Add(this.includeOriginCheckBox);
			base.Name = "AxisRangeControl";
			((System.ComponentModel.ISupportInitialize)this.errorProvider).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
