/*
 * Turns formatter settings objects into the view models of a formatting UI. Each Build method
 * appends the formatter choices for one kind of data to the caller's list, reports the selected
 * choice through an out parameter, and fills only the ref config that matches the current
 * settings, leaving the others as passed in. Sample text for each option comes from pointing a
 * cloned, or briefly changed and then restored, settings object at that option and calling
 * GetSampleString, so the Build methods return the caller's settings as they found them. Combo
 * lists that may not hold the current value start with a non-standard placeholder, which is
 * dropped once a match is found. CreateAllSettings builds the candidate settings,
 * InitializeSettingsAndGetBestMatching binds a formatter to them and picks one, and the mapping
 * methods convert between FormatterKey and the category enums.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.FormattingControl;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Formatters
{
    static class FormattingSettingsBuilder
    {
        /// <summary>
        /// Offers a single Boolean choice and lists one sample string per display value. Example:
        /// with three display values and the current one second, the list is [placeholder, s1, s2,
        /// s3] with index 2, returned as [s1, s2, s3] with index 1. With no match the placeholder
        /// stays at slot 0 and the index stays -1.
        /// </summary>
        public static BooleanUIConfig BuildBooleanUIConfig(List<Formatter> availableFormatterTypes, BooleanSettings booleanSettings, out FormatterKey selectedFormatter)
        {
            // GetFormatterKey throws for any type other than Date, Time, DateTime, TimeSpan or
            // Boolean, before the list is touched.
            selectedFormatter = GetFormatterKey(booleanSettings.Type);
            availableFormatterTypes.Add(new Formatter(GetFormatterKey(booleanSettings.Type),Resources.FormattingWebAdapter_Boolean));

            int i = 1; // Index 0 is reserved for non standard format
            int booleanItemIndex = -1;
            List<string> listBoolean = new List<string>();
            listBoolean.Add(Resources.FormattingWebControl_NonStandardFormat);

            // Samples are drawn from the clone, so setting DisplayValue on each pass leaves the
            // caller's settings alone; the comparison below reads the untouched original.
            BooleanSettings clonedSettings = booleanSettings.Clone() as BooleanSettings;
            foreach (BooleanFormatter.TrueFalseDisplayValues presentTypes in clonedSettings.DisplayValues)
            {
                clonedSettings.DisplayValue = presentTypes;
                // Each match overwrites the index, so among duplicate display values the last one
                // wins.
                if (booleanSettings.DisplayValue.Equals(presentTypes))
                {
                    booleanItemIndex = i;
                }

                listBoolean.Add(clonedSettings.GetSampleString(false));
                i++;
            }

            if(booleanItemIndex != -1){
			   listBoolean.RemoveAt(0);
				//In the Web IEltenoComboBox is the deafult index 0, and the
				//index starting at 0. won't be showing non standard format in the combo box.
				booleanItemIndex--;
			}
            return new BooleanUIConfig(listBoolean.ToArray(), booleanItemIndex);
        }

        /// <summary>
        /// Offers every number category plus DatePart, selects DatePart, and lists the time levels
        /// with the position of the current one, or -1 if it is not in DatePartSettings.Levels. No
        /// placeholder is used here, so the index maps straight onto the array.
        /// </summary>
        public static DatePartUIConfig BuildDatePartSettings(List<Formatter> availableFormatterTypes, DatePartSettings datePartSettings, out FormatterKey selectedFormatter)
        {
            foreach (NumberFormatCategory availableNumericFormatterType in Enum.GetValues(typeof(NumberFormatCategory)))
            {
                availableFormatterTypes.Add(new Formatter(GetFormatterKey(availableNumericFormatterType), NumberSettings.GetLocalizedNumberFormatCategory(availableNumericFormatterType)));
            }

            selectedFormatter = FormatterKey.DatePart;
            // Inserted before the last category added above rather than appended, so DatePart ends
            // up second to last.
            availableFormatterTypes.Insert(availableFormatterTypes.Count - 1, new Formatter(FormatterKey.DatePart, Resources.FormattingWebAdapter_DatePart));
            
            int i = 0;
            List<ITimeLevel> timeLevels = new List<ITimeLevel>();
            int selectedTimeLevelIndex = -1;

            foreach (TimeHierarchyLevel level in DatePartSettings.Levels)
            {
                // Each entry pairs the level's enum name with its localized display text.
                timeLevels.Add(new ITimeLevel(level.ToString(), DatePartSettings.GetLocalizedDatePartLevel(level)));
                if (level == datePartSettings.TimeLevel)
                {
                    selectedTimeLevelIndex = i;
                }

                i++;
            }

            return new DatePartUIConfig(timeLevels.ToArray(), selectedTimeLevelIndex);
        }

        /// <summary>
        /// Selects Custom for custom settings and otherwise the key for their type, and offers
        /// exactly two choices, that type and Custom. Only one of the two ref configs is written;
        /// the other keeps the caller's value.
        /// </summary>
        public static void BuildDateUIConfig(List<Formatter> availableFormatterTypes, DateSettings dateSettings, string formatStringError, ref DateTimeUIConfig dateTimeUIConfig, ref CustomUIConfig customUIConfig, out FormatterKey selectedFormatter)
        {
            selectedFormatter = dateSettings.Custom ? FormatterKey.Custom : GetFormatterKey(dateSettings.Type);

            string localizedFormattingTypeName;
            switch (dateSettings.Type)
            {
                case FormattingTypes.Date:
                    localizedFormattingTypeName = Resources.FormattingWebAdapter_Date;
                    break;
                case FormattingTypes.DateTime:
                    localizedFormattingTypeName = Resources.FormattingWebAdapter_DateTime;
                    break;
                case FormattingTypes.Time:
                    localizedFormattingTypeName = Resources.FormattingWebAdapter_Time;
                    break;
                default:
                    // Types other than Date, DateTime and Time stop here before anything is added
                    // to the list, although selectedFormatter has already been assigned.
                    throw new InvalidOperationException(Localization.FormatInvariant("Unknown formatting type {0}.", dateSettings.Type));
            }
            availableFormatterTypes.Add(new Formatter(GetFormatterKey(dateSettings.Type), localizedFormattingTypeName));
            availableFormatterTypes.Add(new Formatter(FormatterKey.Custom, Resources.FormattingWebAdapter_Custom));

            string formatString = dateSettings.FormatString;
            if (dateSettings.Custom)
            {
                // When an error string is given, it is shown in place of the stored format string
                // and the second argument marks it as an error.
                customUIConfig = new CustomUIConfig(
                    formatStringError ?? formatString,
                    formatStringError != null,
                    new CustomHelpUIConfig(Resources.CustomFormatHelpText_DateTime, "5001049")
                    );
            }
            else
            {
                // The clone lets BuildDateTimeUIConfig overwrite FormatString for each preset
                // without changing dateSettings.
                dateTimeUIConfig = BuildDateTimeUIConfig(dateSettings.FormatStrings, formatString, (ICustomizableFormatterSettings) dateSettings.Clone());
            }
        }

        /// <summary>
        /// Lists every number category as a choice, plus DatePart for integer data, then fills the
        /// ref config for the current category only; General fills none of them.
        /// </summary>
        public static void BuildNumberSettings(List<Formatter> availableFormatterTypes, NumberSettings numberSettings, string formatStringError, DataType dataType, ImmutableList<ShortFormattingSymbolScheme> shortFormattingSymbolScheme, ref CurrencyUIConfig currencyUIConfig, ref NumberUIConfig numberUIConfig, ref PercentageUIConfig percentageUIConfig, ref ScientificUIConfig scientificUIConfig, ref CustomUIConfig customUIConfig , out FormatterKey selectedFormatter)
        {
				 // The settings' formatter must be a NumberFormatter: the as-cast yields null for
				 // any other type, and reading Category then throws.
				 var nfc = (numberSettings.GetFormatter() as NumberFormatter).Category;
                        selectedFormatter = GetFormatterKey(nfc);

                foreach (NumberFormatCategory availableNumericFormatterType in Enum.GetValues(typeof (NumberFormatCategory)))
                {
                    availableFormatterTypes.Add(new Formatter(GetFormatterKey(availableNumericFormatterType), NumberSettings.GetLocalizedNumberFormatCategory(availableNumericFormatterType)));
                }

                if (dataType == DataType.Integer)
                {
                    // As in BuildDatePartSettings, DatePart goes second to last; other data types
                    // never offer it.
                    availableFormatterTypes.Insert(availableFormatterTypes.Count - 1, new Formatter(FormatterKey.DatePart, Resources.FormattingWebAdapter_DatePart));
                }

                switch (nfc)
                {
                    case NumberFormatCategory.Currency:
                        currencyUIConfig = GetCurrencyUIConfig(numberSettings, shortFormattingSymbolScheme);
                        break;
                    case NumberFormatCategory.Number:
                        numberUIConfig = GetNumberUIConfig(numberSettings, shortFormattingSymbolScheme);
                        break;
                    case NumberFormatCategory.Percentage:
                        // Digit counts are encoded so that 0 means Auto and n fixed digits become
                        // n + 1; for example, 2 digits give 3.
                        var decimalDigits = numberSettings.DecimalDigitsMode.Equals(DecimalDigitsMode.Auto)
                                                ? 0
                                                : numberSettings.DecimalDigits + 1;
                        percentageUIConfig = new PercentageUIConfig(decimalDigits,
                                                                    numberSettings.UseThousandSeparator);
                        break;
                    case NumberFormatCategory.Scientific:
                        // Scientific always uses the shifted count, even when DecimalDigitsMode is
                        // Auto.
                        scientificUIConfig = new ScientificUIConfig(numberSettings.DecimalDigits + 1);
                        break;
                    case NumberFormatCategory.Custom:
                        customUIConfig = new CustomUIConfig(
                            formatStringError ?? numberSettings.FormatString,
                            formatStringError != null,
                            new CustomHelpUIConfig(Resources.CustomFormatHelpText_Numeric, "5001044")
                            );
                        break;
                }
        }

        /// <summary>
        /// Same flow as BuildDateUIConfig, for time spans: two choices, the TimeSpan key and
        /// Custom, and then either the custom config or the preset config.
        /// </summary>
        public static void BuildTimeSpanUIConfig(List<Formatter> availableFormatterTypes , TimeSpanSettings timeSpanSettings, string formatStringError, ref DateTimeUIConfig dateTimeUIConfig, ref CustomUIConfig customUIConfig, out FormatterKey selectedFormatter)
        {
            selectedFormatter = timeSpanSettings.Custom ? FormatterKey.Custom : GetFormatterKey(timeSpanSettings.Type);
            availableFormatterTypes.Add(new Formatter(GetFormatterKey(timeSpanSettings.Type), Resources.FormattingWebAdapter_TimeSpan));
            availableFormatterTypes.Add(new Formatter(FormatterKey.Custom, Resources.FormattingWebAdapter_Custom));

            string formatString = timeSpanSettings.FormatString;
            if (timeSpanSettings.Custom)
            {
                customUIConfig = new CustomUIConfig(
                    formatStringError ?? formatString,
                    formatStringError != null,
                    new CustomHelpUIConfig(Resources.CustomFormatHelpText_TimeSpan, "5001050")
                    );
            }
            else
            {
                dateTimeUIConfig = BuildDateTimeUIConfig(timeSpanSettings.FormatStrings, formatString,(ICustomizableFormatterSettings)timeSpanSettings.Clone() );
            }
        }

        /// <summary>
        /// Renders one sample per preset format string through the cloned settings and finds the
        /// original with EqualsOrdinal; a later duplicate overrides an earlier match. Example: with
        /// two presets where the second equals the original, the index is 2, and after the
        /// placeholder is dropped it is 1, with the non-standard entry hidden. With no match the
        /// placeholder stays at slot 0, the index is -1 and showNonStandardFormat stays true.
        /// </summary>
        private static DateTimeUIConfig BuildDateTimeUIConfig(IList<string> formatStrings, string originalFormatString ,ICustomizableFormatterSettings clonedSettings)
        {
            int i = 1; // Index 0 is reserved for non standard format
            int originalFormatStringIndex = -1;
            List<string> availableFormats = new List<string>();
            availableFormats.Add(Resources.FormattingWebControl_NonStandardFormat);


            foreach (string formatString in formatStrings)
            {
                clonedSettings.FormatString = formatString;

                if (originalFormatString.EqualsOrdinal(formatString))
                {
                    originalFormatStringIndex = i;
                }

                availableFormats.Add(clonedSettings.GetSampleString(false));
                i++;
            }

            bool showNonStandardFormat = true;
            if (originalFormatStringIndex != -1)
            {
                showNonStandardFormat = false;
                availableFormats.RemoveAt(0);
                //In the Web IEltenoComboBox is the deafult index 0, and the
                //index starting at 0. won't be showing non standard format in the combo box.
                originalFormatStringIndex--;
            }
            return new DateTimeUIConfig(originalFormatStringIndex, showNonStandardFormat, availableFormats.ToArray());
        }

        /// <summary>
        /// Lists every known currency sorted by display name and returns the current one as a
        /// separate ICurrency rather than an index, so the sort cannot shift the selection.
        /// selectedCurrency stays null when no culture name matches the settings' currency culture,
        /// and a later duplicate culture name replaces an earlier one.
        /// </summary>
        private static CurrencyUIConfig GetCurrencyUIConfig(NumberSettings numberSettings, ImmutableList<ShortFormattingSymbolScheme> shortFormattingSymbolScheme)
        {
            var currencyList = new List<ICurrency>();
            ICurrency selectedCurrency = null;

            foreach (var currency in NumberSettings.Currencies.Values)
            {
                currencyList.Add(new ICurrency(currency.DisplayName, currency.CultureName));
                if (currency.CultureName.EqualsOrdinal(numberSettings.CurrencyCulture.Name))
                {
                    selectedCurrency = new ICurrency(currency.DisplayName, currency.CultureName);
                }
            }
            //sorted Currencies by DisplayName for IUI 
            currencyList = currencyList.OrderBy(c => c.Text).ToList();
            // Uses the same digit encoding as percentage and number: Auto gives 0, otherwise
            // DecimalDigits + 1.
            var decimalDigits = numberSettings.DecimalDigitsMode.Equals(DecimalDigitsMode.Auto) ? 0 : numberSettings.DecimalDigits + 1;
            // The short-number and negative configs are built as arguments, left to right;
            // GetNegativeUIConfig changes NegativeFormat while it runs and restores it before
            // returning.
            return new CurrencyUIConfig(decimalDigits, numberSettings.UseThousandSeparator, currencyList.ToArray(),
                                        GetShortNumberUIConfig(numberSettings, shortFormattingSymbolScheme),
                                        GetNegativeUIConfig(numberSettings),selectedCurrency);
        }

        /// <summary>
        /// Maps only these five formatting types; any other value throws.
        /// </summary>
        private static FormatterKey GetFormatterKey(FormattingTypes ft)
        {
            switch (ft)
            {
                case FormattingTypes.Date:
                    return FormatterKey.Date;
                case FormattingTypes.Time:
                    return FormatterKey.Time;
                case FormattingTypes.DateTime:
                    return FormatterKey.DateTime;
                case FormattingTypes.TimeSpan:
                    return FormatterKey.TimeSpan;
                case FormattingTypes.Boolean:
                    return FormatterKey.Boolean;
                default:
                    throw new EnumNotImplementedException<FormattingTypes>(ft);
            }
        }

        /// <summary>
        /// Inverse of GetNumberFormatCategory over the six number categories; any other value
        /// throws.
        /// </summary>
        public static FormatterKey GetFormatterKey(NumberFormatCategory nfc)
        {
            switch (nfc)
            {
                case NumberFormatCategory.General:
                    return FormatterKey.General;
                case NumberFormatCategory.Number:
                    return FormatterKey.Number;
                case NumberFormatCategory.Currency:
                    return FormatterKey.Currency;
                case NumberFormatCategory.Percentage:
                    return FormatterKey.Percentage;
                case NumberFormatCategory.Scientific:
                    return FormatterKey.Scientific;
                case NumberFormatCategory.Custom:
                    return FormatterKey.Custom;
                default:
                    throw new EnumNotImplementedException<NumberFormatCategory>(nfc);
            }
        }

        /// <summary>
        /// Every key outside the six number keys throws, DatePart and the date and time keys
        /// included, so callers must know the key is numeric.
        /// </summary>
        public static NumberFormatCategory GetNumberFormatCategory(FormatterKey fk)
        {
            switch (fk)
            {
                case FormatterKey.General:
                    return NumberFormatCategory.General;
                case FormatterKey.Percentage:
                    return NumberFormatCategory.Percentage;
                case FormatterKey.Currency:
                    return NumberFormatCategory.Currency;
                case FormatterKey.Scientific:
                    return NumberFormatCategory.Scientific;
                case FormatterKey.Number:
                    return NumberFormatCategory.Number;
                case FormatterKey.Custom:
                    return NumberFormatCategory.Custom;
                default:
                    throw new EnumNotImplementedException<FormatterKey>(fk);
            }
        }

        /// <summary>
        /// Custom maps to the Custom date category, and DatePart, Time, DateTime, Date and TimeSpan
        /// map to Date. Any other key returns false, and category is still set to Date, which
        /// carries no meaning in that case.
        /// </summary>
        public static bool TryGetDateFormatCategory(FormatterKey fk, out DateFormatCategory category)
        {
            switch (fk)
            {
                case FormatterKey.Custom:
                    category = DateFormatCategory.Custom;
                    return true;
                case FormatterKey.DatePart:
                case FormatterKey.Time:
                case FormatterKey.DateTime:
                case FormatterKey.Date:
                case FormatterKey.TimeSpan:
                    category = DateFormatCategory.Date;
                    return true;
                default:
                    category = DateFormatCategory.Date;
                    return false;
            }
        }

        /// <summary>
        /// Binds the formatter to every settings object of the given type. It returns the first one
        /// whose formatter then equals it, otherwise the last NumberSettings of the same category
        /// seen before any exact match, otherwise null. The loop does not stop at a match, so every
        /// settings object of that type still receives a formatter.
        /// </summary>
        public static IFormatterSettings InitializeSettingsAndGetBestMatching(DataFormatterBase formatter, FormattingTypes formattingType, DataType dataType,List<IFormatterSettings> allSettings)
        {
            bool found = false;
            IFormatterSettings bestMatchingSettings = null;

                bool isDatePartFormatter = formatter is DatePartFormatter;
                foreach (IFormatterSettings settings in allSettings)
                {
                    if (settings.Type == formattingType)
                    {
                        // For integer data with a DatePart formatter, settings other than
                        // DatePartSettings get a fresh localized integer NumberFormatter, so only
                        // DatePartSettings receives the date part formatter.
                        if (isDatePartFormatter && !(settings is DatePartSettings) && dataType == DataType.Integer)
                        {
                            settings.SetFormatter((NumberFormatter) DataType.Integer.CreateLocalizedFormatter());
                        }
                        else
                        {
                            settings.SetFormatter(formatter);
                        }

                        if (!found)
                        {
                            if (settings.GetFormatter().Equals(formatter))
                            {
                                found = true;
                                bestMatchingSettings = settings;
                            }
                            else if (settings is NumberSettings && formatter is NumberFormatter && ((NumberSettings) settings).Category == ((NumberFormatter) formatter).Category)
                            {
                                bestMatchingSettings = settings;
                            }
                        }
                    }
                }
            
            return bestMatchingSettings;
        }

        /// <summary>
        /// Builds one candidate per formatting choice: two DateSettings each for Date, DateTime and
        /// Time, which differ by the boolean argument, and likewise two TimeSpanSettings, then one
        /// BooleanSettings, one NumberSettings per category in enum order, and DatePartSettings
        /// last. The order matters to InitializeSettingsAndGetBestMatching, which prefers the
        /// earliest exact match and the latest category match.
        /// </summary>
        public static List<IFormatterSettings> CreateAllSettings()
        {
            var allSettings = new List<IFormatterSettings>();
            allSettings.Add(new DateSettings(FormattingTypes.Date, false, CultureInfo.CurrentCulture));
            allSettings.Add(new DateSettings(FormattingTypes.Date, true, CultureInfo.CurrentCulture));
            allSettings.Add(new DateSettings(FormattingTypes.DateTime, false, CultureInfo.CurrentCulture));
            allSettings.Add(new DateSettings(FormattingTypes.DateTime, true, CultureInfo.CurrentCulture));
            allSettings.Add(new DateSettings(FormattingTypes.Time, false, CultureInfo.CurrentCulture));
            allSettings.Add(new DateSettings(FormattingTypes.Time, true, CultureInfo.CurrentCulture));
            allSettings.Add(new TimeSpanSettings());
            allSettings.Add(new TimeSpanSettings(true));
            allSettings.Add(new BooleanSettings());

            foreach(NumberFormatCategory category in Enum.GetValues(typeof(NumberFormatCategory)))
            {
                allSettings.Add(new NumberSettings(category));
            }
            allSettings.Add(new DatePartSettings());
            return allSettings;
        }

        /// <summary>
        /// Sets each NumberFormatNegativePattern value on the settings in turn to render its
        /// sample. It returns the samples and the enum names as parallel arrays, plus the name of
        /// the current pattern. The original pattern is put back after the loop.
        /// </summary>
        private static NegativeUIConfig GetNegativeUIConfig(NumberSettings numberSettings)
        {
            List<string> numbersWithUnits = new List<string>();
            List<string> enumStrings = new List<string>();

            NumberFormatNegativePattern oldValue = numberSettings.NegativeFormat;
            foreach (NumberFormatNegativePattern value in Enum.GetValues(typeof(NumberFormatNegativePattern)))
            {
                numberSettings.NegativeFormat = value;
                numbersWithUnits.Add(numberSettings.GetSampleString(false));
                enumStrings.Add(value.ToString());
            }

            numberSettings.NegativeFormat = oldValue;
            return new NegativeUIConfig(numbersWithUnits.ToArray(), enumStrings.ToArray(), oldValue.ToString());
        }

        /// <summary>
        /// Combines the shifted digit count (0 for Auto), the thousand separator flag, and the
        /// short-number and negative-pattern configs.
        /// </summary>
        private static NumberUIConfig GetNumberUIConfig(NumberSettings numberSettings, ImmutableList<ShortFormattingSymbolScheme> shortFormattingSymbolScheme)
        {
            var decimalDigits = numberSettings.DecimalDigitsMode.Equals(DecimalDigitsMode.Auto) ? 0 : numberSettings.DecimalDigits + 1;
            var useThousandSeparator = numberSettings.UseThousandSeparator;
            return new NumberUIConfig(decimalDigits, useThousandSeparator, GetShortNumberUIConfig(numberSettings, shortFormattingSymbolScheme), GetNegativeUIConfig(numberSettings));
        }


        /// <summary>
        /// Offers Standard followed by the given schemes and selects the position of the settings'
        /// scheme, but only while short formatting is enabled. A later equal entry overrides an
        /// earlier one.
        /// </summary>
        private static SNFUIConfig GetShortNumberUIConfig(NumberSettings numberSettings, ImmutableList<ShortFormattingSymbolScheme> shortFormattingSymbolScheme)
        {
            int i = 0;
            int selected = -1;

            // The lambda counts positions as a side effect, so i and selected hold their final
            // values only after ToArray has run it.
            var schemeNames = new[] { ShortFormattingSymbolScheme.Standard }.Concat(shortFormattingSymbolScheme).Select(snf => {               
                if(numberSettings.ShortFormattingEnabled && snf.Equals(numberSettings.ShortFormattingSymbolScheme))
                {
                    selected = i;
                }
                i++;
                return snf.Name;
            }).ToArray();

            // After ToArray, i equals the number of names. Example: schemes [A, B] give [Standard,
            // A, B]; enabled with B selects 2, enabled with an unlisted scheme selects 3, one past
            // the end, and disabled selects -1.
            int selectedIndex = selected == -1 && numberSettings.ShortFormattingEnabled ? i : selected;
            return new SNFUIConfig(schemeNames, selectedIndex);
        }
    }
}
