/*
 * Edits a NumberSettings object for the percentage category, kept in the control's Tag, through a
 * decimal-places list and a thousand-separator check box. The handlers write each choice into the
 * settings and raise SettingsChanged, without refreshing the controls afterwards. RefreshAll
 * copies the model into the controls with updatingFromModel set, so the events it triggers are
 * ignored. SetFormatter repopulates the decimal list, while Refresh only reselects within the
 * existing items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Formatter
{
    /// <summary>
    /// Settings control for the percentage formatter
    /// </summary>
    internal class PercentageSettingsControl : UserControl, IFormatterSettingsControl
    {
        /// <summary>
        /// The decimal list holds Auto plus 0 through 15, which is 17 items in all.
        /// </summary>
        private const int MaxDecimalDigits = 15;
        /// <summary>
        /// Index 0 is Auto, so a digit count n sits at index n + 1.
        /// </summary>
        private const int DecimalDigitsOffset = 1;

        /// <summary>
        /// Set only during RefreshAll, so both handlers skip the change events caused by
        /// programmatic updates.
        /// </summary>
        private bool updatingFromModel;
        private IContainer components;

        private Label labelDecimalPlaces;
        private ComboBox numericDecimalPlacesComboBox;
        private CheckBox checkBoxThousandSeparator;

        public string DisplayName
        {
            get { return Localization.Format(Properties.Resources.FormatterSettings_PercentageCategory); }
        }

        public FormattingTypes Type
        {
            get { return FormattingTypes.Number; }
        }

        public IFormatterSettings Settings
        {
            get { return (NumberSettings)Tag; }
            set { Tag = value; }
        }

        private NumberSettings NumberSettings
        {
            // Both handlers and RefreshAll read and write the model through this typed view of
            // Tag.
            get { return (NumberSettings)Settings; }
        }

        public event EventHandler SettingsChanged;

        public DataFormatterBase GetFormatter()
        {
            return Settings.GetFormatter();
        }

        public void SetFormatter(DataFormatterBase formatter)
        {
            Settings.SetFormatter(formatter);
            // Passing true rebuilds the decimal list before selecting the entry for the loaded
            // settings.
            RefreshAll(true);
        }

        /// <summary>
        /// Default ctr
        /// </summary>
        public PercentageSettingsControl()
        {
            InitializeComponent();
            Tag = new NumberSettings(NumberFormatCategory.Percentage);
        }

        /// <summary>
        /// Refresh
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            // Passing false reselects within the current list, so the list must have been
            // populated by an earlier SetFormatter call.
            RefreshAll(false);
        }

        private void RefreshAll(bool populate)
        {
            updatingFromModel = true;

            UpdateDecimalPlacesComboBox(populate);
            checkBoxThousandSeparator.Checked = NumberSettings.UseThousandSeparator;

            updatingFromModel = false;
        }

        private void UpdateDecimalPlacesComboBox(bool populate)
        {
            if (populate)
            {
                var itmes = new List<object>();
                // The Auto entry goes first so that list index 0 always means Auto mode.
                itmes.Add(Elteno.Dxp.Web.WebControlResources.FormattingControl_Auto);
                for (int digits = 0; digits <= MaxDecimalDigits; digits++)
                {
                    itmes.Add(digits);
                }
                numericDecimalPlacesComboBox.DataSource = itmes;
            }

            if (NumberSettings.DecimalDigitsMode == DecimalDigitsMode.Auto)
            {
                numericDecimalPlacesComboBox.SelectedIndex = 0;
            }
            else
            {
                // Clamps to the last entry: 4 digits selects index 5, while 30 digits gives
                // Math.Min(31, 16) = 16, the entry for 15 digits.
                numericDecimalPlacesComboBox.SelectedIndex = Math.Min(NumberSettings.DecimalDigits + DecimalDigitsOffset, MaxDecimalDigits + DecimalDigitsOffset);
            }
        }

        /// <summary>
        /// OnSettingsChanged
        /// </summary>
        private void OnSettingsChanged()
        {
            if (SettingsChanged != null)
            {
                SettingsChanged(this, EventArgs.Empty);
            }
        }

        private void numericDecimalPlacesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updatingFromModel)
            {
                return;
            }

            // Index 0 gives Auto and any other index gives a specific count; index 5 means 4
            // digits. In Auto mode digits is -1 and is not written.
            DecimalDigitsMode mode = numericDecimalPlacesComboBox.SelectedIndex == 0 ? DecimalDigitsMode.Auto : DecimalDigitsMode.Specific;
            int digits = numericDecimalPlacesComboBox.SelectedIndex - DecimalDigitsOffset;

            if (NumberSettings.DecimalDigitsMode != mode)
            {
                NumberSettings.DecimalDigitsMode = mode;
            }

            // The digit count is written only in Specific mode, so a previous count remains in the
            // settings while Auto is chosen.
            if (mode == DecimalDigitsMode.Specific && NumberSettings.DecimalDigits != digits)
            {
                NumberSettings.DecimalDigits = digits;
            }

            OnSettingsChanged();
        }

        private void checkBoxThousandSeparator_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingFromModel)
            {
                return;
            }

            // The check box state is copied straight into the model, with no refresh of the
            // controls afterwards.
            NumberSettings.UseThousandSeparator = checkBoxThousandSeparator.Checked;
            OnSettingsChanged();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PercentageSettingsControl));
            this.labelDecimalPlaces = new System.Windows.Forms.Label();
            this.numericDecimalPlacesComboBox = new System.Windows.Forms.ComboBox();
            this.checkBoxThousandSeparator = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // labelDecimalPlaces
            // 
            resources.ApplyResources(this.labelDecimalPlaces, "labelDecimalPlaces");
            this.labelDecimalPlaces.Name = "labelDecimalPlaces";
            // 
            // numericDecimalPlacesComboBox
            // 
            this.numericDecimalPlacesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.numericDecimalPlacesComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.numericDecimalPlacesComboBox, "numericDecimalPlacesComboBox");
            this.numericDecimalPlacesComboBox.Name = "numericDecimalPlacesComboBox";
            this.numericDecimalPlacesComboBox.SelectedIndexChanged += new System.EventHandler(this.numericDecimalPlacesComboBox_SelectedIndexChanged);
            // 
            // checkBoxThousandSeparator
            // 
            resources.ApplyResources(this.checkBoxThousandSeparator, "checkBoxThousandSeparator");
            this.checkBoxThousandSeparator.Name = "checkBoxThousandSeparator";
            this.checkBoxThousandSeparator.UseVisualStyleBackColor = true;
            this.checkBoxThousandSeparator.CheckedChanged += new System.EventHandler(this.checkBoxThousandSeparator_CheckedChanged);
            // 
            // PercentageSettingsControl
            // 
            this.Controls.Add(this.checkBoxThousandSeparator);
            this.Controls.Add(this.numericDecimalPlacesComboBox);
            this.Controls.Add(this.labelDecimalPlaces);
            this.Name = "PercentageSettingsControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
