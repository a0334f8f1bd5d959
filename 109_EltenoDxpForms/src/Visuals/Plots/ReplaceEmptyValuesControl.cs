/*
 * Edits how a heat map fills empty values: a drop-down list offers four methods, and a text box
 * takes a number that is used only by the constant method. Init loads an existing replacement
 * object into both controls, and the EmptyValueReplacement property builds a new object from
 * whatever is shown at that moment. The constant is kept in constantValue, which is loaded by
 * Init, reset to 0 when Constant is picked and overwritten by each parse that succeeds.
 * SettingsChanged is raised after each user change, but not while Init runs, because isUpdating is
 * set then.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// A helper class to help with the representation of empty value replacements
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal partial class ReplaceEmptyValuesControl : UserControl
    {
        #region constructors

        /// <summary>
        /// DisplayMember "Text" makes the list show each wrapper's Text property. The same
        /// formatter both writes the constant into the text box and parses it back.
        /// </summary>
        public ReplaceEmptyValuesControl()
        {
            // Needed for MSvisDesigner
            InitializeComponent();

            emptyValueReplacementComboBox.DisplayMember = "Text";
            formatter = new RealNumberFormatter();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the method currently used for empty value replacement.
        /// </summary>
        internal HeatMapEmptyValueReplacement EmptyValueReplacement
        {
            // Builds a new object on each read. Constant uses constantValue, which holds the last
            // loaded, reset or parsed value. The read needs a selected item, which Init provides:
            // with none, the cast yields null and reading Value throws.
            get
            {

                HeatMapEmptyValueReplacementType enumEvr = ((ReplacementMethodWrapper)emptyValueReplacementComboBox.SelectedItem).Value;
                switch (enumEvr)
                {
                    case HeatMapEmptyValueReplacementType.Constant:
                        return HeatMapEmptyValueReplacement.CreateConstantEmptyValueReplacement(constantValue);
                    case HeatMapEmptyValueReplacementType.ColumnAverage:
                        return HeatMapEmptyValueReplacement.CreateColumnAverageEmptyValueReplacement();
                    case HeatMapEmptyValueReplacementType.RowAverage:
                        return HeatMapEmptyValueReplacement.CreateRowAverageEmptyValueReplacement();
                    case HeatMapEmptyValueReplacementType.RowInterpolation:
                        return HeatMapEmptyValueReplacement.CreateRowInterpolationEmptyValueReplacement();
                }

                // Reached only by an enum value that has no case; each of the four declared values
                // has one.
                throw ExceptionHelper.InvalidOperation("Enum value '{0}' is not implemented.", enumEvr);
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Raised through NotifySettingsChange after the user picks a method or after a constant
        /// passes validation.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        #endregion


        #region methods

        /// <summary>
        /// isUpdating stays true for the whole load, so the SelectedIndexChanged that the selection
        /// below fires does not raise SettingsChanged. The list is cleared and refilled on every
        /// call.
        /// </summary>
        internal void Init(HeatMapEmptyValueReplacement emptyValueReplacement)
        {
            isUpdating = true;

            InitComboBox();
            HeatMapEmptyValueReplacementType evrEnum = ConvertEmptyValueReplacementToEnum(emptyValueReplacement);

            // A new wrapper matches the item already in the list because Equals compares only the
            // enum value. If Constant is selected and the index changes, the handler resets
            // constantValue and the text to 0, so the next lines must stay after this one. For
            // example, loading a constant of 5 goes 0 in the handler, then 5 at the assignment
            // below, and the box then shows 5 formatted.
            emptyValueReplacementComboBox.SelectedItem = new ReplacementMethodWrapper(evrEnum);

            if (evrEnum == HeatMapEmptyValueReplacementType.Constant)
            {
                var constant = (HeatMapEmptyValueReplacementConstant)emptyValueReplacement;
                this.constantValue = constant.Value;
            }

            SetTextBox(evrEnum, emptyValueReplacement);

            isUpdating = false;
        }

        /// <summary>
        /// Maps the concrete replacement subclass to the enum by type tests. A null argument fails
        /// every test and reaches the throw.
        /// </summary>
        private static HeatMapEmptyValueReplacementType ConvertEmptyValueReplacementToEnum(HeatMapEmptyValueReplacement evr)
        {
            if (evr is HeatMapEmptyValueReplacementConstant)
            {
                return HeatMapEmptyValueReplacementType.Constant;
            }
            if (evr is HeatMapEmptyValueReplacementColumnAverage)
            {
                return HeatMapEmptyValueReplacementType.ColumnAverage;
            }
            if (evr is HeatMapEmptyValueReplacementRowAverage)
            {
                return HeatMapEmptyValueReplacementType.RowAverage;
            }
            if (evr is HeatMapEmptyValueReplacementRowInterpolation)
            {
                return HeatMapEmptyValueReplacementType.RowInterpolation;
            }

            throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Unrecognized empty value replacement type: '{0}'.", evr);
        }

        /// <summary>
        /// Set the textbox's properties depending on replacementMethod description
        /// </summary>
        private void SetTextBox(HeatMapEmptyValueReplacementType evrEnum, HeatMapEmptyValueReplacement heatMapEmptyValueReplacement)
        {
            // The second argument is read only for Constant, so the other methods can pass null.
            if (evrEnum == HeatMapEmptyValueReplacementType.Constant)
            {
                // Display the constant selected
                constantValueTextBox.Enabled = true;

                HeatMapEmptyValueReplacementConstant e = (HeatMapEmptyValueReplacementConstant)heatMapEmptyValueReplacement;
                constantValueTextBox.Text = this.formatter.Format(e.Value);
            }
            else
            {
                // Empty and disable the textbox
                constantValueTextBox.Enabled = false;
                // A disabled, empty box means a stale constant is neither shown nor edited while
                // another method is active.
                constantValueTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// The order of these adds sets the order of the list, and clearing first also drops any
        /// earlier selection.
        /// </summary>
        private void InitComboBox()
        {
            emptyValueReplacementComboBox.Items.Clear();
            emptyValueReplacementComboBox.Items.Add(new ReplacementMethodWrapper(HeatMapEmptyValueReplacementType.Constant));
            emptyValueReplacementComboBox.Items.Add(new ReplacementMethodWrapper(HeatMapEmptyValueReplacementType.ColumnAverage));
            emptyValueReplacementComboBox.Items.Add(new ReplacementMethodWrapper(HeatMapEmptyValueReplacementType.RowAverage));
            emptyValueReplacementComboBox.Items.Add(new ReplacementMethodWrapper(HeatMapEmptyValueReplacementType.RowInterpolation));
        }

        #region events

        /// <summary>
        /// Does nothing while Init is loading or when no handler is attached.
        /// </summary>
        private void NotifySettingsChange()
        {
            if (!isUpdating && this.SettingsChanged != null)
            {
                this.SettingsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fires both for user picks and for the selection made in Init, where the notification is
        /// suppressed.
        /// </summary>
        private void EmptyValueReplacementComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            HeatMapEmptyValueReplacementType evrEnum = ((ReplacementMethodWrapper)emptyValueReplacementComboBox.SelectedItem).Value;

            switch (evrEnum)
            {
                case HeatMapEmptyValueReplacementType.Constant:
                    // The text box shows 0 as its starting value. constantValue is reset to match
                    // and changed again only when text later passes validation.
                    this.constantValue = 0.0;
                    SetTextBox(evrEnum, HeatMapEmptyValueReplacement.CreateConstantEmptyValueReplacement(0.0));
                    break;
                case HeatMapEmptyValueReplacementType.ColumnAverage:
                    // Average and interpolation methods take no parameter, so no replacement
                    // object is needed here.
                    SetTextBox(evrEnum, null);
                    break;
                case HeatMapEmptyValueReplacementType.RowAverage:
                    SetTextBox(evrEnum, null);
                    break;
                case HeatMapEmptyValueReplacementType.RowInterpolation:
                    SetTextBox(evrEnum, null);
                    break;
                default:
                    throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Enum value '{0}' is not implemented.", evrEnum);
            }

            NotifySettingsChange();
        }

        /// <summary>
        /// Runs only when Validating was not cancelled, so the text has parsed and constantValue is
        /// already updated.
        /// </summary>
        private void ConstantValueTextBox_Validated(object sender, EventArgs e)
        {
            errorProvider1.SetError(constantValueTextBox, string.Empty);
            NotifySettingsChange();
        }

        /// <summary>
        /// Cancelling keeps focus in the text box. Selecting all of the text lets the user type
        /// over the bad entry, and the error icon stays until a later validation passes.
        /// </summary>
        private void ConstantValueTextBox_Validating(object sender, CancelEventArgs e)
        {
            if (!CheckConstantValueTextValidity())
            {
                e.Cancel = true;
                constantValueTextBox.Select(0, constantValueTextBox.Text.Length);

                errorProvider1.SetError(constantValueTextBox, Elteno.Dxp.Forms.Properties.Resources.HeatMapClusteringConstantValue_ParseError);
            }
        }

        /// <summary>
        /// The text is trimmed before parsing, so text made only of spaces counts as empty and
        /// fails. On success the parsed value is stored as a side effect.
        /// </summary>
        private bool CheckConstantValueTextValidity()
        {
            var text = constantValueTextBox.Text.Trim();

            object value;
            if (text.Length == 0 || !this.formatter.TryParse(text, out value))
            {
                return false;
            }

            // On failure this line is skipped, so constantValue keeps its previous value.
            this.constantValue = (double)value;

            return true;
        }

        #endregion

        #endregion

        #region Data members

        private readonly RealNumberFormatter formatter;
        /// <summary>
        /// True only during Init; it gates NotifySettingsChange.
        /// </summary>
        private bool isUpdating;
        private double constantValue;

        #endregion

        #region Helper Class

        private enum HeatMapEmptyValueReplacementType
        {
            Constant = 0,
            ColumnAverage = 1,
            RowAverage = 2,
            RowInterpolation = 3
        }

        /// <summary>
        /// Adapts an enum value for the combo box: Text is what the list shows, and Value is read
        /// back by the handler and the property.
        /// </summary>
        private sealed class ReplacementMethodWrapper : IComparable
        {
            private HeatMapEmptyValueReplacementType value;

            public ReplacementMethodWrapper(HeatMapEmptyValueReplacementType value)
            {
                this.value = value;
            }

            public string Text
            {
                get
                {
                    switch (this.value)
                    {
                        case HeatMapEmptyValueReplacementType.Constant:
                            return HeatMapEmptyValueReplacementConstant.DisplayName;
                        case HeatMapEmptyValueReplacementType.ColumnAverage:
                            return HeatMapEmptyValueReplacementColumnAverage.DisplayName;
                        case HeatMapEmptyValueReplacementType.RowAverage:
                            return HeatMapEmptyValueReplacementRowAverage.DisplayName;
                        case HeatMapEmptyValueReplacementType.RowInterpolation:
                            return HeatMapEmptyValueReplacementRowInterpolation.DisplayName;
                    }

                    throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Enum value '{0}' is not implemented.", this.value);
                }
            }

            public HeatMapEmptyValueReplacementType Value
            {
                get { return this.value; }
            }

            /// <summary>
            /// Equals and GetHashCode both use only the enum value, which keeps them consistent,
            /// and it is what lets Init select by a fresh instance.
            /// </summary>
            public override bool Equals(object obj)
            {
                var wrapper = obj as ReplacementMethodWrapper;

                return wrapper != null && wrapper.value == this.value;
            }

            public override int GetHashCode()
            {
                return this.value.GetHashCode();
            }

            /// <summary>
            /// Returns 0 for a wrapper with the same value, 1 for a wrapper with any other value,
            /// and -1 for anything that is not a wrapper, including null.
            /// </summary>
            public int CompareTo(object obj)
            {
                var other = obj as ReplacementMethodWrapper;

                if (other != null)
                {
                    if (other.Equals(this))
                    {
                        return 0;
                    }

                    return 1;
                }

                return -1;
            }
        }

        #endregion
    }
}
