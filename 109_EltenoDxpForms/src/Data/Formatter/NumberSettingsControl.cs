/*
 * Edits a NumberSettings object for the number category, kept in the control's Tag: decimal
 * places, negative-number pattern, thousand separator, and short-number formatting with a symbol
 * scheme. Each change handler first writes the new choice into the settings. It then calls
 * RefreshAll to push the model back into the controls, and finally raises SettingsChanged.
 * RefreshAll sets updatingFromModel while it writes to the controls, so the selection and check
 * events those writes trigger return early instead of writing back into the model. SetFormatter
 * loads a formatter and repopulates every list, while Refresh only reselects items in the lists
 * already filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Formatter
{
    /// <summary>
    /// Settings control for the number formatter
    /// </summary>
    internal class NumberSettingsControl : UserControl, IFormatterSettingsControl
    {
        /// <summary>
        /// This is the highest specific digit count offered. The list holds Auto plus 0 through 15,
        /// which is 17 items.
        /// </summary>
        private const int MaxDecimalDigits = 15;
        /// <summary>
        /// Shifts between a digit count and its list position, because index 0 is the Auto entry: 2
        /// digits sits at index 3.
        /// </summary>
        private const int DecimalDigitsOffset = 1;

        /// <summary>
        /// True only while RefreshAll copies the model into the controls. Every event handler
        /// checks this flag to ignore the events raised by those programmatic assignments.
        /// </summary>
        private bool updatingFromModel;
        private IContainer components;

        private Label labelDecimalPlaces;
        private Label labelNegativeNumbers;
        private CheckBox checkBoxThousandSeparator;
        private ComboBox numericDecimalPlacesComboBox;
        private ComboBox shortNumberComboBox;
        private CheckBox shortNumberCheckBox;
        private ComboBox comboBoxNegativeSamples;

        public string DisplayName
        {
            get { return Localization.Format(Properties.Resources.FormatterSettings_NumberCategory); }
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
            // Passing true rebuilds all item lists, including the negative-number sample strings,
            // from the newly loaded settings.
            RefreshAll(true);
        }

        /// <summary>
        /// Default ctr
        /// </summary>
        public NumberSettingsControl()
        {
            InitializeComponent();
            Tag = new NumberSettings(NumberFormatCategory.Number);
        }

        /// <summary>
        /// Refresh
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            // Passing false keeps the current list items, so the indexes set here only line up if
            // an earlier populate call filled the lists.
            RefreshAll(false);
        }

        private void RefreshAll(bool populate)
        {
            updatingFromModel = true;

            UpdateDecimalPlacesComboBox(populate);
            UpdateNegativeSamples(populate);
            UpdateShortFormattingSymbolLists(populate);

            checkBoxThousandSeparator.Checked = NumberSettings.UseThousandSeparator;
            shortNumberCheckBox.Checked = NumberSettings.ShortFormattingEnabled;
            // The scheme list can be used only while short formatting is switched on.
            shortNumberComboBox.Enabled = NumberSettings.ShortFormattingEnabled;

            updatingFromModel = false;
        }

        private void UpdateDecimalPlacesComboBox(bool populate)
        {
            if (populate)
            {
                // Index 0 is the localized Auto text, followed by the integers 0 to
                // MaxDecimalDigits. This order matches the offset used when the selection is read
                // back.
                List<object> items = new List<object>{Elteno.Dxp.Web.WebControlResources.FormattingControl_Auto};
                for (int digits = 0; digits <= MaxDecimalDigits; digits++)
                {
                    items.Add(digits);
                }
                numericDecimalPlacesComboBox.DataSource = items;
            }

            if (NumberSettings.DecimalDigitsMode == DecimalDigitsMode.Auto)
            {
                numericDecimalPlacesComboBox.SelectedIndex = 0;
            }
            else
            {
                // Maps the digit count to its index and clamps it to the last item: DecimalDigits
                // 20 gives Math.Min(21, 16) = 16, the entry for 15 digits.
                numericDecimalPlacesComboBox.SelectedIndex = Math.Min(NumberSettings.DecimalDigits + DecimalDigitsOffset, MaxDecimalDigits + DecimalDigitsOffset);
            }
        }

        private void UpdateNegativeSamples(bool populate)
        {
            NumberSettings settings = NumberSettings;

            if (populate)
            {
                comboBoxNegativeSamples.Items.Clear();
                // Each sample is produced by temporarily setting one pattern on the live settings
                // object and asking it for a sample string. Item positions follow the order
                // Enum.GetValues returns.
                NumberFormatNegativePattern prevSetting = settings.NegativeFormat;
                foreach (NumberFormatNegativePattern negativePattern in Enum.GetValues(typeof(NumberFormatNegativePattern)))
                {
                    settings.NegativeFormat = negativePattern;
                    comboBoxNegativeSamples.Items.Add(settings.GetSampleString(false));
                }
                // Restoring the saved pattern keeps the preview loop from replacing the user's
                // chosen pattern.
                settings.NegativeFormat = prevSetting;
            }

            // The selection here and the change handler both treat a pattern's integer value as
            // its position in this list.
            comboBoxNegativeSamples.SelectedIndex = (int)settings.NegativeFormat;
        }

        private void UpdateShortFormattingSymbolLists(bool populate)
        {
            ShortFormattingSymbolScheme ffs;
            if (populate)
            {
                shortNumberComboBox.BeginUpdate();
                shortNumberComboBox.Items.Clear();
                shortNumberComboBox.DisplayMember = "Name"; //Do not localize
                // The standard scheme is always item 0, which is the entry the null-scheme branch
                // below selects. Preference schemes follow it.
                shortNumberComboBox.Items.Add(ShortFormattingSymbolScheme.Standard);
                foreach (ShortFormattingSymbolScheme s in Dxp.Application.FormatterSettings.FormattingPreferenceHelper.GetPreferenceSchemes())
                {
                    shortNumberComboBox.Items.Add(s);
                }
                shortNumberComboBox.EndUpdate();
            }

            ffs = NumberSettings.ShortFormattingSymbolScheme;
            if (ffs != null)
            {
                bool found = false;
                foreach (ShortFormattingSymbolScheme s in shortNumberComboBox.Items)
                {
                    // An item matches when both schemes carry the same non-null StandardId, or
                    // when Equals holds for the two objects.
                    if ((s.StandardId != null && Equals(s.StandardId, ffs.StandardId)) || Equals(s, ffs))
                    {
                        shortNumberComboBox.SelectedItem = s;
                        found = true;
                        break;
                    }
                }
                // A scheme not found in the list is appended and selected, so the current setting
                // stays visible.
                if (!found)
                {
                    shortNumberComboBox.Items.Add(ffs);
                    shortNumberComboBox.SelectedItem = ffs;
                }
            }
            else
            {
                shortNumberComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// OnSettingsChanged
        /// </summary>
        private void OnSettingsChanged()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void numericDecimalPlacesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updatingFromModel)
            {
                return;
            }

            // Index 0 means Auto and any other index is a specific count; index 3 gives 2 digits.
            // In Auto mode digits comes out as -1 and is not written.
            DecimalDigitsMode mode = numericDecimalPlacesComboBox.SelectedIndex == 0 ? DecimalDigitsMode.Auto : DecimalDigitsMode.Specific;
            int digits = numericDecimalPlacesComboBox.SelectedIndex - DecimalDigitsOffset;

            if (NumberSettings.DecimalDigitsMode != mode)
            {
                NumberSettings.DecimalDigitsMode = mode;
            }

            // Digits are written only in Specific mode, so an earlier count stays in the settings
            // while Auto is selected.
            if (mode == DecimalDigitsMode.Specific && NumberSettings.DecimalDigits != digits)
            {
                NumberSettings.DecimalDigits = digits;
            }
            // Repopulating regenerates the negative-number sample strings from the settings with
            // the new digit count.
            RefreshAll(true);
            OnSettingsChanged();
        }

        private void comboBoxNegativeSamples_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updatingFromModel)
            {
                return;
            }

            // No repopulate is needed here, because each sample string is built with its own
            // pattern and does not depend on which pattern is chosen.
            NumberSettings.NegativeFormat = (NumberFormatNegativePattern)comboBoxNegativeSamples.SelectedIndex;
            RefreshAll(false);
            OnSettingsChanged();
        }

        private void checkBoxThousandSeparator_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingFromModel)
            {
                return;
            }

            NumberSettings.UseThousandSeparator = checkBoxThousandSeparator.Checked;
            // Repopulating regenerates the sample strings so they reflect the new separator
            // setting.
            RefreshAll(true);
            OnSettingsChanged();
        }

        private void shortNumberCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (updatingFromModel)
            {
                return;
            }

            NumberSettings.ShortFormattingEnabled = shortNumberCheckBox.Checked;
            // Turning short formatting on takes the scheme currently selected in the list. Turning
            // it off sets the scheme to null, so the following RefreshAll selects the Standard
            // entry at index 0.
            NumberSettings.ShortFormattingSymbolScheme = shortNumberCheckBox.Checked ? shortNumberComboBox.SelectedItem as ShortFormattingSymbolScheme : null;
            RefreshAll(false);
            OnSettingsChanged();
        }

        private void shortNumberComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updatingFromModel)
            {
                return;
            }

            // The as cast yields null if the selected item is not a ShortFormattingSymbolScheme.
            NumberSettings.ShortFormattingSymbolScheme = shortNumberComboBox.SelectedItem as ShortFormattingSymbolScheme;
            RefreshAll(false);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NumberSettingsControl));
            this.labelDecimalPlaces = new System.Windows.Forms.Label();
            this.labelNegativeNumbers = new System.Windows.Forms.Label();
            this.checkBoxThousandSeparator = new System.Windows.Forms.CheckBox();
            this.numericDecimalPlacesComboBox = new System.Windows.Forms.ComboBox();
            this.shortNumberComboBox = new System.Windows.Forms.ComboBox();
            this.shortNumberCheckBox = new System.Windows.Forms.CheckBox();
            this.comboBoxNegativeSamples = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // labelDecimalPlaces
            // 
            resources.ApplyResources(this.labelDecimalPlaces, "labelDecimalPlaces");
            this.labelDecimalPlaces.Name = "labelDecimalPlaces";
            // 
            // labelNegativeNumbers
            // 
            resources.ApplyResources(this.labelNegativeNumbers, "labelNegativeNumbers");
            this.labelNegativeNumbers.Name = "labelNegativeNumbers";
            // 
            // checkBoxThousandSeparator
            // 
            resources.ApplyResources(this.checkBoxThousandSeparator, "checkBoxThousandSeparator");
            this.checkBoxThousandSeparator.Name = "checkBoxThousandSeparator";
            this.checkBoxThousandSeparator.UseVisualStyleBackColor = true;
            this.checkBoxThousandSeparator.CheckedChanged += new System.EventHandler(this.checkBoxThousandSeparator_CheckedChanged);
            // 
            // numericDecimalPlacesComboBox
            // 
            this.numericDecimalPlacesComboBox.BackColor = System.Drawing.SystemColors.Window;
            this.numericDecimalPlacesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.numericDecimalPlacesComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.numericDecimalPlacesComboBox, "numericDecimalPlacesComboBox");
            this.numericDecimalPlacesComboBox.Name = "numericDecimalPlacesComboBox";
            this.numericDecimalPlacesComboBox.SelectedIndexChanged += new System.EventHandler(this.numericDecimalPlacesComboBox_SelectedIndexChanged);
            // 
            // shortNumberComboBox
            // 
            this.shortNumberComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.shortNumberComboBox, "shortNumberComboBox");
            this.shortNumberComboBox.FormattingEnabled = true;
            this.shortNumberComboBox.Name = "shortNumberComboBox";
            this.shortNumberComboBox.SelectedIndexChanged += new System.EventHandler(this.shortNumberComboBox_SelectedIndexChanged);
            // 
            // shortNumberCheckBox
            // 
            resources.ApplyResources(this.shortNumberCheckBox, "shortNumberCheckBox");
            this.shortNumberCheckBox.Name = "shortNumberCheckBox";
            this.shortNumberCheckBox.UseVisualStyleBackColor = true;
            this.shortNumberCheckBox.CheckedChanged += new System.EventHandler(this.shortNumberCheckBox_CheckedChanged);
            // 
            // comboBoxNegativeSamples
            // 
            resources.ApplyResources(this.comboBoxNegativeSamples, "comboBoxNegativeSamples");
            this.comboBoxNegativeSamples.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.comboBoxNegativeSamples.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.comboBoxNegativeSamples.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxNegativeSamples.FormattingEnabled = true;
            this.comboBoxNegativeSamples.Name = "comboBoxNegativeSamples";
            this.comboBoxNegativeSamples.Sorted = false;
            this.comboBoxNegativeSamples.SelectedIndexChanged += new System.EventHandler(this.comboBoxNegativeSamples_SelectedIndexChanged);
            // 
            // NumberSettingsControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.comboBoxNegativeSamples);
            this.Controls.Add(this.shortNumberComboBox);
            this.Controls.Add(this.shortNumberCheckBox);
            this.Controls.Add(this.numericDecimalPlacesComboBox);
            this.Controls.Add(this.checkBoxThousandSeparator);
            this.Controls.Add(this.labelNegativeNumbers);
            this.Controls.Add(this.labelDecimalPlaces);
            this.Name = "NumberSettingsControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
