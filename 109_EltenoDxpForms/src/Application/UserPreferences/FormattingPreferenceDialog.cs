/*
 * Implements a preferences page for editing default display formatting for eight data types
 * (integer, real, currency, long integer, single real, date/time, time span and Boolean) and for
 * short-formatting symbol schemes. Construction builds default formatters, overlays every non-null
 * stored preference onto them, and fills the type selector. Selecting index 0 makes the embedded
 * formatting control show the integer formatter. One current-formatter field per type holds the
 * edits while the user switches types. On validation, each formatter is compared with a fresh
 * default, and only the settings that differ are written back to the preference objects; matching
 * settings are stored as null.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal partial class FormattingPreferenceDialog : UserControl, IPreferenceDialog
    {
        /// <summary>
        /// Preference objects supplied by the caller; Save writes into them and Reset resets them,
        /// so the caller sees the result through these same instances.
        /// </summary>
        private IntegerFormattingPreferences integerPreferences;
        private RealFormattingPreferences realPreferences;
        private CurrencyFormattingPreferences currencyPreferences;
        private DateTimeFormattingPreferences dateTimePreferences;
        private LongIntegerFormattingPreferences longIntegerPreferences;
        private SingleRealFormattingPreferences singleRealPreferences;
        private TimeSpanFormattingPreferences timeSpanPreferences;
        private BooleanFormattingPreferences booleanPreferences;
        private ShortFormattingSymbolSchemePreferences symbolSchemePreferences;

        /// <summary>
        /// Working formatters, one per data type. The formatting control edits whichever one is
        /// shown, and UpdateCurrentFormatter copies the control's formatter back into the matching
        /// field.
        /// </summary>
        private NumberFormatter currentIntegerFormatter;
        private NumberFormatter currentRealFormatter;
        private NumberFormatter currentCurrencyFormatter;
        private NumberFormatter currentLongIntegerFormatter;
        private NumberFormatter currentSingleRealFormatter;
        private DateTimeFormatter currentDateTimeFormatter;
        private TimeSpanFormatter currentTimeSpanFormatter;
        private BooleanFormatter currentBooleanFormatter;

        /// <summary>
        /// Holds the symbol scheme list from the preferences, or a list returned by the
        /// edit-symbols dialog. It stays null if the stored list was null.
        /// </summary>
        private List<ShortFormattingSymbolScheme> symbolSchemes;

        /// <summary>
        /// Shared setup for the public constructor: builds the controls, then gives every
        /// current-formatter field a default value so the later overlay has something to modify.
        /// </summary>
        private FormattingPreferenceDialog()
        {
            InitializeComponent();
            SetUpDefaultFormatters();
        }

        /// <summary>
        /// The nine preference objects are required; each is checked for null before any is stored.
        /// </summary>
        public FormattingPreferenceDialog(IntegerFormattingPreferences integerPreferences, RealFormattingPreferences realPreferences, CurrencyFormattingPreferences currencyPreferences,
            DateTimeFormattingPreferences dateTimePreferences, LongIntegerFormattingPreferences longIntegerPreferences, SingleRealFormattingPreferences singleRealPreferences,
            TimeSpanFormattingPreferences timeSpanPreferences, BooleanFormattingPreferences booleanPreferences, ShortFormattingSymbolSchemePreferences symbolSchemePreferences) : this()
        {
            Robustness.ValidateArgumentNotNull("integerPreferences", integerPreferences);
            Robustness.ValidateArgumentNotNull("realPreferences", realPreferences);
            Robustness.ValidateArgumentNotNull("currencyPreferences", currencyPreferences);
            Robustness.ValidateArgumentNotNull("dateTimePreferences", dateTimePreferences);
            Robustness.ValidateArgumentNotNull("longIntegerPreferences", longIntegerPreferences);
            Robustness.ValidateArgumentNotNull("singleRealPreferences", singleRealPreferences);
            Robustness.ValidateArgumentNotNull("timeSpanPreferences", timeSpanPreferences);
            Robustness.ValidateArgumentNotNull("booleanPreferences", booleanPreferences);
            Robustness.ValidateArgumentNotNull("symbolSchemePreferences", symbolSchemePreferences);

            this.integerPreferences = integerPreferences;
            this.realPreferences = realPreferences;
            this.currencyPreferences = currencyPreferences;
            this.dateTimePreferences = dateTimePreferences;
            this.longIntegerPreferences = longIntegerPreferences;
            this.singleRealPreferences = singleRealPreferences;
            this.timeSpanPreferences = timeSpanPreferences;
            this.booleanPreferences = booleanPreferences;
            this.symbolSchemePreferences = symbolSchemePreferences;

            // A null stored list leaves symbolSchemes null, and Save then writes null back.
            if (this.symbolSchemePreferences.SymbolSchemes != null)
            {
                symbolSchemes = this.symbolSchemePreferences.SymbolSchemes;
            }

            // The order matters. FillComboBox sets SelectedIndex, which raises
            // SelectedIndexChanged and shows a formatter, so the formatters must already carry the
            // stored preferences.
            SetInitialFormatters();
            FillComboBox();
        }
        
        /// <summary>
        /// Fixed identifier returned through HelpTopicId, the same for every instance.
        /// </summary>
        private readonly string helpTopicId = "309020";
        public string HelpTopicId
        {
            get
            {
                return helpTopicId;
            }
        }

        /// <summary>
        /// Each cast depends on the preference axis formatter for that data type being of the
        /// matching formatter class. For example, Integer must yield a NumberFormatter and DateTime
        /// a DateTimeFormatter, or an InvalidCastException is thrown. Reset also calls this method
        /// to discard edits.
        /// </summary>
        private void SetUpDefaultFormatters()
        {
            currentIntegerFormatter = (NumberFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.Integer);
            currentRealFormatter = (NumberFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.Real);
            currentCurrencyFormatter = (NumberFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.Currency);
            currentDateTimeFormatter = (DateTimeFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.DateTime);
            currentLongIntegerFormatter = (NumberFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.LongInteger);
            currentSingleRealFormatter = (NumberFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.SingleReal);
            currentTimeSpanFormatter = (TimeSpanFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.TimeSpan);
            currentBooleanFormatter = (BooleanFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.Boolean);
        }

        /// <summary>
        /// Overlays stored preferences onto the default formatters. A null preference value means
        /// the default is kept, which mirrors Save, where a value equal to the default is stored as
        /// null.
        /// </summary>
        private void SetInitialFormatters()
        {
            SetNumberFormatter(currentIntegerFormatter, integerPreferences);
            SetNumberFormatter(currentRealFormatter, realPreferences);
            SetNumberFormatter(currentCurrencyFormatter, currencyPreferences);
            SetNumberFormatter(currentLongIntegerFormatter, longIntegerPreferences);
            SetNumberFormatter(currentSingleRealFormatter, singleRealPreferences);

            DateTimeFormattingPreferences dateTimePreferences = this.dateTimePreferences;
            DateTimeFormatter dateTimeFormatter = currentDateTimeFormatter;
            if (dateTimePreferences.FormatString != null)
                dateTimeFormatter.FormatString = dateTimePreferences.FormatString;

            TimeSpanFormattingPreferences timeSpanPreferences = this.timeSpanPreferences;
            TimeSpanFormatter timeSpanFormatter = currentTimeSpanFormatter;
            if (timeSpanPreferences.FormatString != null)
                timeSpanFormatter.FormatString = timeSpanPreferences.FormatString;

            BooleanFormattingPreferences booleanPreferences = this.booleanPreferences;
            BooleanFormatter booleanFormatter = currentBooleanFormatter;
            // True and false display strings are applied only as a pair. If either is null, the
            // default Boolean display values stay in place.
            if (booleanPreferences.BooleanFalseString != null && booleanPreferences.BooleanTrueString != null)
                booleanFormatter.DisplayValue = new BooleanFormatter.TrueFalseDisplayValues(booleanPreferences.BooleanTrueString, booleanPreferences.BooleanFalseString);
        }

        /// <summary>
        /// Copies every non-null nullable field of the number preferences onto the formatter.
        /// Currency and CultureInfo are stored as culture objects but are applied through their
        /// Name, as culture names.
        /// </summary>
        private void SetNumberFormatter(NumberFormatter numForm, NumberFormattingPreferences numPref)
        {
            if (numPref.CategoryFormat != null)
                numForm.Category = numPref.CategoryFormat.Value;

            if (numPref.Currency != null)
                numForm.CurrencyCultureName = numPref.Currency.Name;

            if (numPref.DecimalDigits != null)
                numForm.DecimalDigits = numPref.DecimalDigits.Value;

            if (numPref.NegativePattern != null)
                numForm.NegativePattern = numPref.NegativePattern.Value;

            if (numPref.ShortFormattingEnabled != null)
                numForm.ShortFormattingEnabled = numPref.ShortFormattingEnabled.Value;

            if (numPref.GroupSeparatorEnabled != null)
                numForm.GroupSeparatorEnabled = numPref.GroupSeparatorEnabled.Value;

            if (numPref.ShortFormattingSymbolScheme != null)
                numForm.ShortFormattingSymbolScheme = numPref.ShortFormattingSymbolScheme;

            if (numPref.DecimalDigitsMode != null)
                numForm.DecimalDigitsMode = numPref.DecimalDigitsMode.Value;

            if (numPref.NumberStyles != null)
                numForm.NumberStyles = numPref.NumberStyles.Value;

            if (numPref.CultureInfo != null)
                numForm.CultureName = numPref.CultureInfo.Name;

            if (numPref.FormatString != null)
                numForm.FormatString = numPref.FormatString;
        }

        /// <summary>
        /// The order in which items are added sets the selector order: the first item, Integer, is
        /// the one shown initially.
        /// </summary>
        private void FillComboBox()
        {
            dataTypeComboBox.Items.Add(DataType.Integer);
            dataTypeComboBox.Items.Add(DataType.Real);
            dataTypeComboBox.Items.Add(DataType.Currency);
            dataTypeComboBox.Items.Add(DataType.DateTime);
            dataTypeComboBox.Items.Add(DataType.TimeSpan);
            dataTypeComboBox.Items.Add(DataType.LongInteger);
            dataTypeComboBox.Items.Add(DataType.SingleReal);
            dataTypeComboBox.Items.Add(DataType.Boolean);
            // Setting SelectedIndex here raises SelectedIndexChanged, which calls UpdateUI and
            // loads the integer formatter into the control.
            dataTypeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Reads the formatter from the control back into the field for the type that is currently
        /// selected. It is wired to the combo box Click, which fires before a new item is chosen,
        /// so edits to the type being left are captured before UpdateUI shows the next one. A
        /// selected type that matches none of the branches changes nothing.
        /// </summary>
        private void UpdateCurrentFormatter()
        {
            DataType dataType = (DataType)dataTypeComboBox.SelectedItem;

            if (dataType.Equals(DataType.Integer))
            {
                currentIntegerFormatter = (NumberFormatter)formattingControl1.Formatter;
            }
            else if (dataType.Equals(DataType.Real))
            {
                currentRealFormatter = (NumberFormatter)formattingControl1.Formatter;
            }
            else if (dataType.Equals(DataType.Currency))
            {
                currentCurrencyFormatter = (NumberFormatter)formattingControl1.Formatter;
            }
            else if (dataType.Equals(DataType.DateTime))
            {
                currentDateTimeFormatter = (DateTimeFormatter)formattingControl1.Formatter;
            }
            else if (dataType.Equals(DataType.LongInteger))
            {
                currentLongIntegerFormatter = (NumberFormatter)formattingControl1.Formatter;
            }
            else if (dataType.Equals(DataType.SingleReal))
            {
                currentSingleRealFormatter = (NumberFormatter)formattingControl1.Formatter;
            }
            else if (dataType.Equals(DataType.TimeSpan))
            {
                currentTimeSpanFormatter = (TimeSpanFormatter)formattingControl1.Formatter;
            }
            else if (dataType.Equals(DataType.Boolean))
            {
                currentBooleanFormatter = (BooleanFormatter)formattingControl1.Formatter;
            }
        }

        /// <summary>
        /// Shows the current formatter of the selected type in the formatting control. The control
        /// is also given the data type alongside the formatter.
        /// </summary>
        private void UpdateUI()
        {
            DataType dataType = (DataType)dataTypeComboBox.SelectedItem;

            if (dataType.Equals(DataType.Integer))
            {
                formattingControl1.UpdateControl(currentIntegerFormatter, dataType);
            }
            else if (dataType.Equals(DataType.Real))
            {
                formattingControl1.UpdateControl(currentRealFormatter, dataType);
            }
            else if (dataType.Equals(DataType.Currency))
            {
                formattingControl1.UpdateControl(currentCurrencyFormatter, dataType);
            }
            else if (dataType.Equals(DataType.DateTime))
            {
                formattingControl1.UpdateControl(currentDateTimeFormatter, dataType);
            }
            else if (dataType.Equals(DataType.LongInteger))
            {
                formattingControl1.UpdateControl(currentLongIntegerFormatter, dataType);
            }
            else if (dataType.Equals(DataType.SingleReal))
            {
                formattingControl1.UpdateControl(currentSingleRealFormatter, dataType);
            }
            else if (dataType.Equals(DataType.TimeSpan))
            {
                formattingControl1.UpdateControl(currentTimeSpanFormatter, dataType);
            }
            else if (dataType.Equals(DataType.Boolean))
            {
                formattingControl1.UpdateControl(currentBooleanFormatter, dataType);
            }
        }

        /// <summary>
        /// Replaces all working formatters with fresh defaults and resets the eight formatting
        /// preference objects, then refreshes the control for the selected type. symbolSchemes and
        /// symbolSchemePreferences are not touched here.
        /// </summary>
        public void Reset()
        {
            SetUpDefaultFormatters();
            integerPreferences.Reset();
            realPreferences.Reset();
            currencyPreferences.Reset();
            dateTimePreferences.Reset();
            longIntegerPreferences.Reset();
            singleRealPreferences.Reset();
            timeSpanPreferences.Reset();
            booleanPreferences.Reset();
            UpdateUI();
        }

        /// <summary>
        /// First captures the edits for the type shown in the control, which the Click handler may
        /// not have done yet. Then every type is saved by comparing it against a newly created
        /// default formatter.
        /// </summary>
        void Save()
        {
            UpdateCurrentFormatter();
            SaveNumberFormatting(integerPreferences, currentIntegerFormatter, DataType.Integer);
            SaveNumberFormatting(realPreferences, currentRealFormatter, DataType.Real);
            SaveNumberFormatting(currencyPreferences, currentCurrencyFormatter, DataType.Currency);
            SaveNumberFormatting(longIntegerPreferences, currentLongIntegerFormatter, DataType.LongInteger);
            SaveNumberFormatting(singleRealPreferences, currentSingleRealFormatter, DataType.SingleReal);

            // A fresh default is built for each comparison so the stored string is null whenever
            // the format matches the default. For example, a user who changes the format string
            // and later restores the default string ends up with a null preference rather than a
            // copy of the default.
            DateTimeFormatter defaultDateTimeFormatter = (DateTimeFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.DateTime);
            if (currentDateTimeFormatter.FormatString != defaultDateTimeFormatter.FormatString)
            {
                dateTimePreferences.FormatString = currentDateTimeFormatter.FormatString;
            }
            else
            {
                dateTimePreferences.FormatString = null;
            }

            TimeSpanFormatter defaultTimeSpanFormatter = (TimeSpanFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.TimeSpan);
            if (currentTimeSpanFormatter.FormatString != defaultTimeSpanFormatter.FormatString)
            {
                timeSpanPreferences.FormatString = currentTimeSpanFormatter.FormatString;
            }
            else
            {
                timeSpanPreferences.FormatString = null;
            }
            
            BooleanFormatter defaultBooleanFormatter = (BooleanFormatter)Visualization.CreatePreferenceAxisFormatter(DataType.Boolean);
            // Both display strings are stored together, or both are set to null, matching the
            // pairwise null check in SetInitialFormatters.
            if (!currentBooleanFormatter.DisplayValue.Equals(defaultBooleanFormatter.DisplayValue))
            {
                booleanPreferences.BooleanFalseString = currentBooleanFormatter.DisplayValue.FalseValue;
                booleanPreferences.BooleanTrueString = currentBooleanFormatter.DisplayValue.TrueValue;
            }
            else
            {
                booleanPreferences.BooleanFalseString = null;
                booleanPreferences.BooleanTrueString = null;
            }

            // An empty scheme list is stored as null, the same as having no list.
            if (symbolSchemes != null && symbolSchemes.Count > 0)
            {
                symbolSchemePreferences.SymbolSchemes = symbolSchemes;
            }
            else
            {
                symbolSchemePreferences.SymbolSchemes = null;
            }
        }

        /// <summary>
        /// Writes each number setting only where it differs from the default formatter for
        /// dataType, and otherwise sets it to null, so later changes to the defaults still apply to
        /// settings the user never changed.
        /// </summary>
        private void SaveNumberFormatting(NumberFormattingPreferences numPref, NumberFormatter numForm, DataType dataType)
        {
            NumberFormatter defaultNumberFormatter = (NumberFormatter)Visualization.CreatePreferenceAxisFormatter(dataType);
            if (numForm.Category != defaultNumberFormatter.Category)
            {
                numPref.CategoryFormat = numForm.Category;
            }
            else
            {
                numPref.CategoryFormat = null;
            }

            if (numForm.CurrencyCulture != defaultNumberFormatter.CurrencyCulture)
            {
                numPref.Currency = numForm.CurrencyCulture;
            }
            else
            {
                numPref.Currency = null;
            }

            // DecimalDigits is written in Specific mode only when the default mode is Auto, the
            // category differs from the default, or the mode differs from the default. If none of
            // these holds, the existing value is left as it is. In any other mode it becomes null.
            // Example: default Auto, user picks Specific with 3 digits, so DecimalDigits is 3, and
            // the check further down stores DecimalDigitsMode as Specific.
            if (numForm.DecimalDigitsMode == DecimalDigitsMode.Specific)
            {
                if (defaultNumberFormatter.DecimalDigitsMode == DecimalDigitsMode.Auto || numForm.Category != defaultNumberFormatter.Category || numForm.DecimalDigitsMode != defaultNumberFormatter.DecimalDigitsMode)
                {
                    numPref.DecimalDigits = numForm.DecimalDigits;
                }
            }
            else
            {
                numPref.DecimalDigits = null;
            }

            if (numForm.NegativePattern != defaultNumberFormatter.NegativePattern)
            {
                numPref.NegativePattern = numForm.NegativePattern;
            }
            else
            {
                numPref.NegativePattern = null;
            }

            if (numForm.ShortFormattingEnabled != defaultNumberFormatter.ShortFormattingEnabled)
            {
                numPref.ShortFormattingEnabled = numForm.ShortFormattingEnabled;
            }
            else
            {
                numPref.ShortFormattingEnabled = null;
            }

            if (numForm.GroupSeparatorEnabled != defaultNumberFormatter.GroupSeparatorEnabled)
            {
                numPref.GroupSeparatorEnabled = numForm.GroupSeparatorEnabled;
            }
            else
            {
                numPref.GroupSeparatorEnabled = null;
            }

            if (numForm.ShortFormattingSymbolScheme != defaultNumberFormatter.ShortFormattingSymbolScheme)
            {
                numPref.ShortFormattingSymbolScheme = numForm.ShortFormattingSymbolScheme;
            }
            else
            {
                numPref.ShortFormattingSymbolScheme = null;
            }

            if (numForm.DecimalDigitsMode != defaultNumberFormatter.DecimalDigitsMode)
            {
                numPref.DecimalDigitsMode = numForm.DecimalDigitsMode;
            }
            else
            {
                numPref.DecimalDigitsMode = null;
            }

            if (numForm.NumberStyles != defaultNumberFormatter.NumberStyles)
            {
                numPref.NumberStyles = numForm.NumberStyles;
            }
            else
            {
                numPref.NumberStyles = null;
            }

            // CultureInfo and CurrencyCulture are compared with != on the culture objects, which
            // is a reference comparison unless the type defines the operator.
            if (numForm.CultureInfo != defaultNumberFormatter.CultureInfo)
            {
                numPref.CultureInfo = numForm.CultureInfo;
            }
            else
            {
                numPref.CultureInfo = null;
            }

            // A format string is kept only for the Custom category. For every other category it is
            // stored as null, even when it differs from the default.
            if (numForm.FormatString != defaultNumberFormatter.FormatString && numForm.Category == NumberFormatCategory.Custom)
            {
                numPref.FormatString = numForm.FormatString;
            }
            else
            {
                numPref.FormatString = null;
            }
        }
        
        /// <summary>
        /// Click fires when the drop-down is opened, before a new selection is made, so the
        /// formatter for the type being left is saved here.
        /// </summary>
        private void dataTypeComboBox_Click(object sender, EventArgs e)
        {
            UpdateCurrentFormatter();
        }

        private void dataTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Saving happens when the control is validated; the page has no separate apply action.
        /// </summary>
        void FormattingPreferenceDialog_Validated(object sender, EventArgs e)
        {
            Save();
        }

        private void buttonEditSymbols_Click(object sender, EventArgs e)
        {
            // The current list is passed to the dialog, and symbolSchemes is replaced only when
            // the dialog ends with OK. The new list reaches the preferences only when Save runs.
            EditSymbolSchemeDialog dialog = new EditSymbolSchemeDialog(symbolSchemes);
            dialog.ShowDialog(this);

            if (dialog.DialogResult == DialogResult.OK)
            {
                symbolSchemes = dialog.GetAllSchemes();
            }
        }
    }
}
