/*
 * Edits a logistic regression fitting model's optional fixed minimum and maximum and whether x is
 * assumed to be log10-transformed. The two boxes are parsed with a formatter taken from the y-axis
 * column when one is available, and their values are written straight into the model as each box
 * validates. The error provider marks parse failures and a minimum that is not below the maximum.
 * Every edit path ends in CheckAndPropagateValidity, which raises SettingsValidChanged only when
 * overall validity flips, and ApplyChanges is empty because the model is already updated.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.FittingModels;
using System.Globalization;

namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal partial class LogisticRegressionMinMaxControl : UserControl, IDxpHelpProvider, ISettingsControl
    {
        LogisticRegressionFittingModel model;
        RealNumberFormatter yValueFormatter;
        /// <summary>
        /// Starts false, so the first check that finds no errors flips it to true.
        /// </summary>
        bool settingsValid = false;
        /// <summary>
        /// Reached only through the public constructor's this() chain, which builds the child
        /// controls before the model is read.
        /// </summary>
        private LogisticRegressionMinMaxControl()
        {
            InitializeComponent();
        }

        public LogisticRegressionMinMaxControl(LogisticRegressionFittingModel model)
            : this()
        {
            this.model = model;
            // Must be set before the boxes are filled, because Format is used below and TryParse
            // is used in the Validating handlers.
            yValueFormatter = GetCompatibleAxisFormatter(new RealNumberFormatter());

            // A box is left empty when the bound is not fixed, and empty text later reads back as
            // "no fixed bound".
            if (this.model.HasFixedMin)
            {
                textBoxMinValue.Text = yValueFormatter.Format(this.model.FixedMin);
            }

            if (this.model.HasFixedMax)
            {
                textBoxMaxValue.Text = yValueFormatter.Format(this.model.FixedMax);
            }

            // The designer default is checked, so a model set to None fires CheckedChanged here,
            // which writes None back to the model.
            checkBox1.Checked = this.model.AssumedXTransformType == AxisTransformType.Log10;

            // Sets the initial markers: for example, a model with FixedMin 5 and FixedMax 2 gets
            // the range error on both boxes.
            CheckAndPropagateValidity();
        }

        /// <summary>
        /// Copies the y-axis column's NumberFormatter into a RealNumberFormatter when the host,
        /// axis, column and formatter all exist. Otherwise it falls back to the default. The cast
        /// throws if the model is not a DocumentNode.
        /// </summary>
        private RealNumberFormatter GetCompatibleAxisFormatter(RealNumberFormatter defaultNumberFormatter)
        {
            IFittingModelHost fittingModelHost = ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)this.model).Context.GetService<IFittingModelHost>();
            if (fittingModelHost != null && fittingModelHost.YAxis != null && fittingModelHost.YAxis.Column != null && fittingModelHost.YAxis.Column.Properties.Formatter != null)
            {
                NumberFormatter axisFormatter = fittingModelHost.YAxis.Column.Properties.Formatter as NumberFormatter;
                if (axisFormatter != null)
                {
                    RealNumberFormatter result = new RealNumberFormatter(axisFormatter);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return defaultNumberFormatter;
        }

        /// <summary>
        /// Removes only the range error, so a parse error set by Validating stays in place.
        /// </summary>
        private void ClearMinMaxValidity(Control control)
        {
            if (errorProvider1.GetError(control) == Resources.AxisRangeNegative)
            {
                errorProvider1.SetError(control, "");
            }
        }

        /// <summary>
        /// Adds the range error only to a box with no other error, so a parse error takes
        /// precedence. It compares the model's values: with min 10 and max 10, 10 &gt;= 10 flags
        /// the box.
        /// </summary>
        private void UpdateMinMaxValidity(Control control)
        {
            if (string.IsNullOrEmpty(errorProvider1.GetError(control).Trim()))
            {
                if (this.model.HasFixedMin && this.model.HasFixedMax && this.model.FixedMin >= this.model.FixedMax)
                {
                    errorProvider1.SetError(control, Resources.AxisRangeNegative);
                }
            }
        }

        /// <summary>
        /// Both boxes are cleared before either is checked, so a corrected range clears the markers
        /// on both boxes.
        /// </summary>
        private void CheckMinMaxValidity()
        {
            ClearMinMaxValidity(textBoxMinValue);
            ClearMinMaxValidity(textBoxMaxValue);
            UpdateMinMaxValidity(textBoxMinValue);
            UpdateMinMaxValidity(textBoxMaxValue);
        }

        /// <summary>
        /// Revalidates only while this box shows an error, so the marker clears as the user types a
        /// correction. The other box is revalidated too because a range error involves both. Cancel
        /// is never set by the Validating handlers, so Validated always follows.
        /// </summary>
        private void textBoxMaxValue_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(errorProvider1.GetError(textBoxMaxValue)))
            {
                CancelEventArgs cancelEventArgs = new CancelEventArgs();
                this.textBoxMaxValue_Validating(sender, cancelEventArgs);
                if (!cancelEventArgs.Cancel)
                {
                    this.textBoxMaxValue_Validated(sender, e);
                }

                this.textBoxMinValue_Validating(sender, cancelEventArgs);
                if (!cancelEventArgs.Cancel)
                {
                    this.textBoxMinValue_Validated(sender, e);
                }
            }
        }

        /// <summary>
        /// Mirrors the max-box handler with the order of the two boxes reversed.
        /// </summary>
        private void textBoxMinValue_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(errorProvider1.GetError(textBoxMinValue)))
            {
                CancelEventArgs cancelEventArgs = new CancelEventArgs();
                this.textBoxMinValue_Validating(sender, cancelEventArgs);
                if (!cancelEventArgs.Cancel)
                {
                    this.textBoxMinValue_Validated(sender, e);
                }

                this.textBoxMaxValue_Validating(sender, cancelEventArgs);
                if (!cancelEventArgs.Cancel)
                {
                    this.textBoxMaxValue_Validated(sender, e);
                }
            }
        }

        /// <summary>
        /// Clears this box's own error first so a stale marker does not survive. Blank text unfixes
        /// the minimum. A failed parse leaves HasFixedMin and FixedMin as they were and marks the
        /// box. Cancel is never set, so focus can leave a box that shows an error.
        /// </summary>
        private void textBoxMinValue_Validating(object sender, CancelEventArgs e)
        {
            errorProvider1.SetError(textBoxMinValue, "");
            string text = textBoxMinValue.Text.Trim();
            if (text.Length == 0)
            {
                this.model.HasFixedMin = false;
            }
            else
            {
                object value;
                if (this.yValueFormatter.TryParse(text, out value))
                {
                    this.model.HasFixedMin = true;
                    // The parsed object is converted with invariant culture, because the formatter
                    // has already applied the display format.
                    this.model.FixedMin = Convert.ToDouble(value, NumberFormatInfo.InvariantInfo);
                }
                else
                {
                    errorProvider1.SetError(textBoxMinValue, Resources.AxisRangeParseError);
                }
            }

            CheckAndPropagateValidity();
        }

        private void textBoxMinValue_Validated(object sender, EventArgs e)
        {
            CheckAndPropagateValidity();
        }

        private void textBoxMaxValue_Validated(object sender, EventArgs e)
        {
            CheckAndPropagateValidity();
        }

        /// <summary>
        /// Same flow as the minimum handler, applied to the maximum box and the model's FixedMax.
        /// </summary>
        private void textBoxMaxValue_Validating(object sender, CancelEventArgs e)
        {
            errorProvider1.SetError(textBoxMaxValue, "");
            string text = textBoxMaxValue.Text.Trim();
            if (text.Length == 0)
            {
                this.model.HasFixedMax = false;
            }
            else
            {
                object value;
                if (this.yValueFormatter.TryParse(text, out value))
                {
                    this.model.FixedMax = Convert.ToDouble(value, NumberFormatInfo.InvariantInfo);
                    this.model.HasFixedMax = true;
                }
                else
                {
                    errorProvider1.SetError(textBoxMaxValue, Resources.AxisRangeParseError);
                }
            }

            CheckAndPropagateValidity();
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            this.model.AssumedXTransformType = checkBox1.Checked ? AxisTransformType.Log10 : AxisTransformType.None;
        }

        /// <summary>
        /// Opens the topic named by this control's help keyword in the provider's namespace.
        /// </summary>
        private void LogisticRegressionMinMaxControl_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.TopicId, helpProvider.GetHelpKeyword(this));
        }

        #region IDxpHelpProvider Members

        public string GetHelpKeyword()
        {
            return helpProvider.GetHelpKeyword(this);
        }

        #endregion

        #region ISettingsControl Members

        public event EventHandler SettingsValidChanged;

        /// <summary>
        /// Raises the event only on a change, so repeated checks with the same result stay quiet.
        /// </summary>
        private void OnSettingsValidChanged(bool valid)
        {
            if (this.settingsValid != valid)
            {
                this.settingsValid = valid;
                if (this.SettingsValidChanged != null)
                {
                    this.SettingsValidChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// After the range errors are refreshed, any child control with non-blank error text makes
        /// the settings invalid. Once one error is found, noError stays false for the rest of the
        /// loop.
        /// </summary>
        private void CheckAndPropagateValidity()
        {
            CheckMinMaxValidity();

            bool noError = true;
            foreach (Control control in this.Controls)
            {
                if (noError && control as Control != null)
                {
                    noError = string.IsNullOrEmpty(errorProvider1.GetError(control as Control).Trim());
                }
            }

            this.OnSettingsValidChanged(noError);
        }

        public bool SettingsValid
        {
            get { return settingsValid; }
        }

        public void ApplyChanges()
        {
        }

        #endregion
    }
}
