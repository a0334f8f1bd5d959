/*
 * Holds the settings shared by all number formatters (category, format string, decimal digits and
 * their mode, negative pattern, grouping, currency culture, short formatting) and turns them into
 * a .NET format string, a NumberFormatInfo and "{0}" display templates. FormatInfo clones the
 * formatter culture's NumberFormat on every read and overlays separators, currency symbol and
 * negative patterns from these settings; the Get*Pattern methods read that overlay, and the
 * short-formatting parser splits their templates to strip a magnitude symbol from input. Each
 * setter calls CheckReadOnly before changing state. Serialization stores a marker under
 * "FormatString" and the real string under "FormatStringV40", so the deserializing constructor can
 * tell the two layouts apart. CastFormatter and CreateCxxNumberFormatter turn the current settings
 * into a typed subclass or a native formatter, and return null when the format string does not
 * fit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Formatters
{
    /// <summary>
    /// Abstract base class that all number formatters inherit.
    /// </summary>
#pragma warning disable CS0618
    [ApiVersion("2.0")]
    [Serializable]
    [PersistenceVersion(6, 0)]
    public abstract class NumberFormatter : DataFormatterBase
    {
        /// <summary>
        /// Fields keep their initializers: NumberStyles.Any for parsing, decimalDigits -1 meaning
        /// "use the culture default", a null formatString and every enum at its default value.
        /// </summary>
        [Protected]
        [DoNotUseOutsideAssembly]
        internal NumberFormatter()
        {
        }

        /// <summary>
        /// Copies every setting from another formatter; CastFormatter uses this to build the typed
        /// subclasses from the same settings.
        /// </summary>
        [Protected]
        [DoNotUseOutsideAssembly]
        internal NumberFormatter(NumberFormatter numberFormatter)
            : base(numberFormatter)
        {
            Robustness.ValidateArgumentNotNull(nameof(numberFormatter), numberFormatter);

            formatString = numberFormatter.formatString;
            numberStyles = numberFormatter.numberStyles;
            category = numberFormatter.category;
            negativePattern = numberFormatter.negativePattern;
            decimalDigits = numberFormatter.decimalDigits;
            decimalDigitsMode = numberFormatter.decimalDigitsMode;
            groupSeparatorEnabled = numberFormatter.groupSeparatorEnabled;
            shortFormattingEnabled = numberFormatter.shortFormattingEnabled;
            shortFormattingSymbolScheme = numberFormatter.shortFormattingSymbolScheme;
            if (numberFormatter.currencyCulture != null)
            {
                // Stores a read-only wrapper of the source's currency culture, so neither copy can
                // alter it; CloneCore clones the culture instead.
                currencyCulture = CultureInfo.ReadOnly(numberFormatter.currencyCulture);
            }
        }

        [ApiVersion("2.0")]
        protected NumberFormatter(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // In the newer layout this key holds only the marker, and the real string is read from
            // "FormatStringV40" below; in the older layout it is the format string itself.
            formatString = info.GetString("FormatString");
            // check for a new serialization style, i.e. if the new new marker is present, the we can trust all values
            if (formatString == NewDeserializationMarker)
            {
                // Only the newer layout carries the digits mode and the short-formatting settings;
                // with older data those two short-formatting fields keep their defaults.
                decimalDigitsMode = (DecimalDigitsMode)info.GetValue("DecimalDigitsMode", typeof(DecimalDigitsMode));
                shortFormattingEnabled = info.GetBoolean("ShortFormattingEnabled");
                shortFormattingSymbolScheme = (ShortFormattingSymbolScheme)info.GetValue("ShortFormattingSymbolScheme", typeof(ShortFormattingSymbolScheme));
                formatString = info.GetString("FormatStringV40");
            }
            else
            {
                // Older data has no mode, so Specific is forced to keep the stored DecimalDigits
                // in effect.
                decimalDigitsMode = DecimalDigitsMode.Specific;
            }

            numberStyles = (NumberStyles)info.GetValue("NumberStyles", typeof(NumberStyles));
            category = (NumberFormatCategory)info.GetValue("Category", typeof(NumberFormatCategory));
            negativePattern = (NumberFormatNegativePattern)info.GetValue("NegativePattern", typeof(NumberFormatNegativePattern));
            decimalDigits = info.GetInt32("DecimalDigits");
            groupSeparatorEnabled = info.GetBoolean("GroupSeparatorEnabled");
            // The reader relies on this flag, because the name written for an unset culture is an
            // empty string.
            if (info.GetBoolean("IsCurrencyCultureSet"))
            {
                var cultureName = info.GetString("CurrencyCultureName");
                // A culture is restored only when its name is a known currency; otherwise
                // currencyCulture stays null and CurrencyCulture falls back to the formatter
                // culture.
                if (NumberSettings.Currencies.ContainsKey(cultureName))
                {
                    var culture = CultureFactory.CreateCulture(cultureName);
                    currencyCulture = culture;
                }
                else if (context.IsPersistenceSerialization()) // Add the missing culture support
                {
                    // During persistence deserialization the unknown name is recorded in the
                    // context, so the caller can find out which currencies could not be restored;
                    // in any other context the name is dropped.
                    var ctx = (DeserializationContext)context.Context;
                    UpdateMissingCultures(ctx, cultureName);
                }
            }

            // Set it to null to use the custom one
            if (category != NumberFormatCategory.Custom)
            {
                // Preset categories rebuild their format string from the category and digits in
                // the FormatString getter, so a stored string is discarded and only Custom keeps
                // one.
                formatString = null;
            }
        }

        /// <summary>
        /// Gets or sets the number formatting category.
        /// </summary>
        [ApiVersion("2.0")]
        public NumberFormatCategory Category
        {
            [ApiVersion("2.0")]
            get
            {
                return this.category;
            }

            [ApiVersion("2.0")]
            set
            {
                // Moving to Custom keeps any existing string or seeds "#.###". Moving to a preset
                // clears it, so FormatString is rebuilt: for example, Percentage with 1 digit
                // reads as "P1".
                CheckReadOnly();
                if (value == NumberFormatCategory.Custom && formatString == null)
                {
                    formatString = DefaultCustomFormatString;
                }
                else if (value != NumberFormatCategory.Custom)
                {
                    // set to null to indicate a preset
                    formatString = null;
                }

                category = value;
            }
        }

        /// <summary>
        /// Gets or sets the DecimalDigitsMode of this instance. The DecimalDigits property is ignored if a mode other than Specific is used.
        /// </summary>
        public DecimalDigitsMode DecimalDigitsMode
        {
            [ApiVersion("2.2.0")]
            get { return this.decimalDigitsMode; }

            [ApiVersion("2.2.0")]
            set
            {
                CheckReadOnly();
                decimalDigitsMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the DecimalDigits of this instance.  Does not apply to Custom category.
        /// Note that the DecimalDigitsMode must be Specific to have any effect.
        /// </summary>
        [ApiVersion("2.0")]
        public int DecimalDigits
        {
            [ApiVersion("2.0")]
            get
            {
                // -1 is the "not set" sentinel. The getter then resolves the digits from the
                // formatter culture by category, so in a culture with two number digits Number
                // reads 2, and General or Custom read -1.
                if (this.decimalDigits != -1)
                {
                    return this.decimalDigits;
                }

                // Return the culture default if not already set
                switch (Category)
                {
                    case NumberFormatCategory.Number:
                        return CultureInfo.NumberFormat.NumberDecimalDigits;
                    case NumberFormatCategory.Currency:
                        return CultureInfo.NumberFormat.CurrencyDecimalDigits;
                    case NumberFormatCategory.Percentage:
                        return CultureInfo.NumberFormat.PercentDecimalDigits;
                    case NumberFormatCategory.Scientific:
                        return 6;
                    default:
                        return -1;
                }
            }

            [ApiVersion("2.0")]
            set
            {
                CheckReadOnly();
                // The mode is forced to Specific only when a value had already been stored; the
                // first assignment, made while the field still holds -1, leaves the mode as it is.
                if (decimalDigits != -1)
                {
                    // If a previous value has been set, the digits mode is changed to Specific.
                    decimalDigitsMode = DecimalDigitsMode.Specific;
                }

                decimalDigits = value;
            }
        }

        /// <summary>
        /// Gets or sets the NegativePattern of this instance.  Does not apply to Custom category.
        /// </summary>
        [ApiVersion("2.0")]
        public NumberFormatNegativePattern NegativePattern
        {
            [ApiVersion("2.0")]
            get
            {
                return this.negativePattern;
            }

            [ApiVersion("2.0")]
            set
            {
                CheckReadOnly();
                negativePattern = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to use the group separator.  Does not apply to Custom category.
        /// </summary>
        [ApiVersion("2.0")]
        public bool GroupSeparatorEnabled
        {
            [ApiVersion("2.0")]
            get
            {
                return this.groupSeparatorEnabled;
            }

            [ApiVersion("2.0")]
            set
            {
                CheckReadOnly();
                groupSeparatorEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the culture that defines the currency symbol. 
        /// If not set the culture defining the number values is used.
        /// </summary>
        [ApiVersion("2.0")]
        public CultureInfo CurrencyCulture
        {
            [ApiVersion("2.0")]
            get
            {
                // Falls back to the formatter culture, so callers get a culture even when none was
                // set; use IsCurrencyCultureSet or CurrencyCultureName to tell the two cases
                // apart.
                return currencyCulture ?? CultureInfo;
            }

            [ApiVersion("2.0")]
            [Obsolete("Use CurrencyCultureName instead.")]
            set
            {
                // Only the name is kept: the culture is recreated through CultureFactory, not
                // stored as the passed instance, and null clears it.
                CurrencyCultureName = value != null ? value.Name : null;
            }
        }

        /// <summary>
        /// Gets or sets the name of the culture associated with the formatter's currency culture.
        /// </summary>
        public string CurrencyCultureName
        {
            [ApiVersion("12.0.0")]
            get
            {
                // Unlike CurrencyCulture, this returns null when no currency culture was set
                // explicitly.
                return currencyCulture?.Name;
            }

            [ApiVersion("12.0.0")]
            set
            {
                CheckReadOnly();
                currencyCulture = value == null ? null : CultureFactory.CreateCulture(value);
            }
        }

        /// <summary>
        /// Skips CheckReadOnly and CultureFactory and stores a read-only wrapper of the given
        /// culture; CultureInfo.ReadOnly throws on a null argument, so this cannot clear the
        /// culture.
        /// </summary>
        internal void SetCurrencyCultureDoNotUse(CultureInfo currencyCulture)
        {
            this.currencyCulture = CultureInfo.ReadOnly(currencyCulture);
        }

        /// <summary>
        /// Gets or sets the format string.
        /// </summary>
        [ApiVersion("2.0")]
        public string FormatString
        {
            [ApiVersion("2.0")]
            get
            {
                // A stored string exists only for Custom and wins over everything else. Presets
                // build one from the specifier letter and the resolved DecimalDigits, e.g.
                // Currency with 2 digits gives "C2".
                if (formatString != null)
                {
                    return formatString;
                }

                string result;
                switch (Category)
                {
                    case NumberFormatCategory.General:
                        result = GetGeneralFormat();
                        break;
                    case NumberFormatCategory.Number:
                        result = "N" + DecimalDigits.ToString(CultureInfo.InvariantCulture);
                        break;
                    case NumberFormatCategory.Currency:
                        result = "C" + DecimalDigits.ToString(CultureInfo.InvariantCulture);
                        break;
                    case NumberFormatCategory.Percentage:
                        result = "P" + DecimalDigits.ToString(CultureInfo.InvariantCulture);
                        break;
                    case NumberFormatCategory.Scientific:
                        result = "E" + DecimalDigits.ToString(CultureInfo.InvariantCulture);
                        break;
                    default:
                        // Custom with no stored string falls back to the general format as well.
                        result = GetGeneralFormat();
                        break;
                }

                return result;
            }

            [ApiVersion("2.0")]
            set
            {
                // Any assignment, null included, switches the category to Custom.
                CheckReadOnly();

                // Check for format a strings like P2(or E3, F9) and make sure the number are not 100 or higher as this
                // crash client parsing the string
                formatString = value;
                int numPart;
                // A standard specifier letter followed by an integer has its precision capped at
                // 99. For example, "P150" becomes "P99", while "n5" stays "n5" with its case kept.
                // A lone letter such as "C" fails TryParse on the empty remainder and is kept as
                // is.
                if (!string.IsNullOrEmpty(formatString) && "CDEFGNPRX".IndexOf(char.ToUpperInvariant(formatString[0])) != -1 && Int32.TryParse(formatString.Substring(1), out numPart))
                {
                    numPart = Math.Min(99, numPart);
                    formatString = formatString[0] + numPart.ToString(CultureInfo.InvariantCulture);
                }

                category = NumberFormatCategory.Custom;
            }
        }

        /// <summary>
        /// Gets or sets the number styles used for parsing text to numbers.
        /// </summary>
        [ApiVersion("2.0")]
        public NumberStyles NumberStyles
        {
            [ApiVersion("2.0")]
            get
            {
                return numberStyles;
            }

            [ApiVersion("2.0")]
            set
            {
                CheckReadOnly();
                numberStyles = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to use short formatting to shorten numbers.
        /// </summary>
        [ApiVersion("2.2.0")]
        public bool ShortFormattingEnabled
        {
            [ApiVersion("2.2.0")]
            get
            {
                return shortFormattingEnabled;
            }

            [ApiVersion("2.2.0")]
            set
            {
                this.CheckReadOnly();
                this.shortFormattingEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the symbol scheme to use.
        /// </summary>
        [ApiVersion("2.2.0")]
        public ShortFormattingSymbolScheme ShortFormattingSymbolScheme
        {
            [ApiVersion("2.2.0")]
            get
            {
                return shortFormattingSymbolScheme ?? ShortFormattingSymbolScheme.Standard;
            }

            [ApiVersion("2.2.0")]
            set
            {
                this.CheckReadOnly();
                this.shortFormattingSymbolScheme = value;
            }
        }

        /// <summary>
        /// True only for an explicitly set currency culture, never for the fallback to the
        /// formatter culture.
        /// </summary>
        internal bool IsCurrencyCultureSet
        {
            get
            {
                return currencyCulture != null;
            }
        }

        [Protected]
        internal NumberFormatInfo CurrencyFormatInfo
        {
            get
            {
                // Because CurrencyCulture already falls back to the formatter culture, this
                // normally returns the raw NumberFormat of that culture rather than the FormatInfo
                // overlay; FormatInfo is reached only when both cultures are null.
                if (CurrencyCulture != null)
                {
                    return CurrencyCulture.NumberFormat;
                }

                return FormatInfo;
            }
        }

        [Protected]
        internal bool SupportsShortFormatting
        {
            get
            {
                // Short formatting applies only to Number and Currency; ParseShortFormatting and
                // CreateCxxNumberFormatter both check this before acting.
                return category == NumberFormatCategory.Number || category == NumberFormatCategory.Currency;
            }
        }

        [Protected]
        internal bool SupportsAutoDecimals
        {
            get
            {
                // Auto decimals apply only to these three categories; CreateCxxNumberFormatter
                // declines Auto mode only for them.
                return category == NumberFormatCategory.Number ||
                       category == NumberFormatCategory.Currency ||
                       category == NumberFormatCategory.Percentage;
            }
        }

        [Protected]
        internal bool IsPercentFormatter
        {
            get
            {
                return this.Category == NumberFormatCategory.Percentage;
            }
        }

        [Protected]
        internal static string TruncateValue(string value)
        {
            // Null passes through, because the null-conditional length compares false. Strings
            // longer than MaxStringLength are cut to their first 1000 characters.
            return value?.Length > MaxStringLength
                ? value.Substring(0, MaxStringLength)
                : value;
        }

        private static void UpdateMissingCultures(DeserializationContext context, string culture)
        {
            HashSet<string> missingCultures;
            // One set is shared per deserialization context, stored with the same value as both
            // keys. It is created on the first missing culture, and later calls add to it.
            object cultureSet = context.CompatibilityItemCollection.Get(MissingCurrencyCultureDuringDeserialization, MissingCurrencyCultureDuringDeserialization);
            if (cultureSet == null)
            {
                // Case-insensitive, so names that differ only in letter case are recorded once.
                missingCultures = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                context.AddCompatibilityItem(MissingCurrencyCultureDuringDeserialization, MissingCurrencyCultureDuringDeserialization, missingCultures);
            }
            else
            {
                missingCultures = (HashSet<string>)cultureSet;
            }

            missingCultures.Add(culture);
        }

        /// <inheritdoc/>
        [ApiVersion("2.0")]
        public override bool Equals(object obj)
        {
            // Check for null
            if (obj == null)
            {
                return false;
            }

            var numberFormatter = obj as NumberFormatter;
            if (numberFormatter == null)
            {
                return false;
            }

            // Base equals
            if (!base.Equals(obj))
            {
                return false;
            }

            // Compare current to the specified formatter for all fields
            if (formatString == null)
            {
                if (numberFormatter.formatString != null)
                {
                    return false;
                }
            }
            else
            {
                // Format strings compare ordinally, and a null string equals only another null.
                if (!formatString.EqualsOrdinal(numberFormatter.formatString))
                {
                    return false;
                }
            }

            if (!numberStyles.Equals(numberFormatter.numberStyles))
            {
                return false;
            }

            if (!category.Equals(numberFormatter.category))
            {
                return false;
            }

            if (!negativePattern.Equals(numberFormatter.negativePattern))
            {
                return false;
            }

            // Compares the resolved digits, so -1 and the culture default are equal here;
            // GetHashCode uses the resolved digits as well.
            if (this.DecimalDigits != numberFormatter.DecimalDigits)
            {
                return false;
            }

            if (!decimalDigitsMode.Equals(numberFormatter.decimalDigitsMode))
            {
                return false;
            }

            if (groupSeparatorEnabled != numberFormatter.groupSeparatorEnabled)
            {
                return false;
            }

            if (this.shortFormattingEnabled != numberFormatter.shortFormattingEnabled)
            {
                return false;
            }

            // object.Equals treats two null schemes as equal, so an unset scheme differs from an
            // explicit Standard even though both read as Standard through the property.
            if (!object.Equals(this.shortFormattingSymbolScheme, numberFormatter.shortFormattingSymbolScheme))
            {
                return false;
            }

            // Together with the next check, two unset currency cultures are equal, while an unset
            // culture differs from any explicit one, including one equal to the fallback culture.
            if (currencyCulture != null && !currencyCulture.Equals(numberFormatter.currencyCulture))
            {
                return false;
            }

            if (currencyCulture == null && numberFormatter.currencyCulture != null)
            {
                return false;
            }
            
            return true;
        }

        /// <inheritdoc/>
        [ApiVersion("2.0")]
        public override int GetHashCode()
        {
            // Folds the same fields that Equals compares, in the same order, using the seed 23 and
            // the multiplier 37. It uses the resolved DecimalDigits, so formatters that Equals
            // treats as equal hash alike.
            return ((((((((((unchecked(23 * 37)
                   + base.GetHashCode()) * 37
                   + (formatString != null ? formatString.GetHashCodeOrdinal() : 0)) * 37
                   + numberStyles.GetHashCode()) * 37
                   + category.GetHashCode()) * 37
                   + negativePattern.GetHashCode()) * 37
                   + DecimalDigits.GetHashCode()) * 37
                   + decimalDigitsMode.GetHashCode()) * 37
                   + groupSeparatorEnabled.GetHashCode()) * 37
                   + shortFormattingEnabled.GetHashCode()) * 37
                   + (shortFormattingSymbolScheme != null ? shortFormattingSymbolScheme.GetHashCode() : 0)) * 37
                   + (currencyCulture != null ? currencyCulture.GetHashCode() : 0);
        }

        /// <inheritdoc/>
        [ApiVersion("2.0")]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The raw decimalDigits below keeps -1 when no digits were set, so an unset value
            // stays unset after a round trip.
            info.AddValue("FormatStringV40", formatString);
            info.AddValue("NumberStyles", numberStyles);
            info.AddValue("Category", category);
            info.AddValue("NegativePattern", negativePattern);
            info.AddValue("DecimalDigits", decimalDigits);
            info.AddValue("DecimalDigitsMode", decimalDigitsMode);
            info.AddValue("GroupSeparatorEnabled", groupSeparatorEnabled);
            info.AddValue("ShortFormattingEnabled", shortFormattingEnabled);
            info.AddValue("ShortFormattingSymbolScheme", shortFormattingSymbolScheme);
            info.AddValue("IsCurrencyCultureSet", currencyCulture != null);
            // An empty name stands for "no currency culture"; the reader checks
            // IsCurrencyCultureSet before using it.
            info.AddValue("CurrencyCultureName", currencyCulture != null ? currencyCulture.Name : string.Empty);
            // The marker goes under the old key, so the deserializing constructor knows to read
            // the real string from "FormatStringV40".
            info.AddValue("FormatString", NewDeserializationMarker);
            // These version numbers match the PersistenceVersion(6, 0) attribute on the class.
            info.AddValue("Major", 6);
            info.AddValue("Minor", 0);
        }

        internal static bool ValidateFormatterImplementationClass(NumberFormatter formatter, DataType dataType)
        {
            // Null never validates, and since the base ValidDataType returns Undefined, a
            // formatter that does not override it matches only DataType.Undefined.
            if (formatter == null)
            {
                return false;
            }
            else if (formatter.ValidDataType() == dataType)
            {
                return true;
            }

            return false;
        }

        [Protected]
        internal string GetPattern(bool isNegative)
        {
            // Returns a template in which "{0}" stands for the formatted digits; any category
            // other than Currency, Number or Percentage gets the bare "{0}".
            if (Category == NumberFormatCategory.Currency)
            {
                return GetCurrencyPattern(isNegative);
            }

            if (Category == NumberFormatCategory.Number)
            {
                return GetNumberPattern(isNegative);
            }

            if (Category == NumberFormatCategory.Percentage)
            {
                return GetPercentagePattern(isNegative);
            }

            return "{0}";
        }

        [Protected]
        internal string GetCurrencyPattern(bool isNegative)
        {
            // The symbol comes from the currency culture, or from the formatter culture when none
            // is set.
            return GetCurrencyPattern(isNegative, CurrencyFormatInfo.CurrencySymbol);
        }

        [Protected]
        internal string GetCurrencyPattern(bool isNegative, string symbol)
        {
            // Positive templates come from nfi, the currency culture's own settings, while
            // negative templates read FormatInfo, whose pattern UpdateFormat picked from
            // NegativePattern.
            NumberFormatInfo nfi = CurrencyFormatInfo;
            string number = "{0}";
            string currencySymbol = symbol;

            if (!isNegative)
            {
                int currencyPositivePattern = nfi.CurrencyPositivePattern;
                switch (currencyPositivePattern)
                {
                    // For example, "$" with CurrencyPositivePattern 0 gives "${0}"; the negative
                    // side then uses table entry 1 with NegativeSign, giving "-${0}".
                    case 0: // $1.1
                        return currencySymbol + number;
                    case 1: // 1.1$
                        return number + currencySymbol;
                    case 2: // $ 1.1
                        return currencySymbol + " " + number;
                    case 3: // 1.1 $
                        return number + " " + currencySymbol;
                    default:
                        // Only the positive patterns 0–3 are handled; any other value throws.
                        throw new InvalidOperationException("Unhandled CurrencyPositivePattern: " + currencyPositivePattern + ".");
                }
            }

            // Negative-pattern values outside 0–15 reach the default case and throw.
            string negative = nfi.NegativeSign;
            int currencyNegativePattern = FormatInfo.CurrencyNegativePattern;
            switch (currencyNegativePattern)
            {
                case 0: // (C n)
                    return "(" + currencySymbol + number + ")";
                case 1: // -C n
                    return negative + currencySymbol + number;
                case 2: // C -n
                    return currencySymbol + negative + number;
                case 3: // C n-
                    return currencySymbol + number + negative;
                case 4: // (n C)
                    return "(" + number + currencySymbol + ")";
                case 5: // -n C
                    return negative + number + currencySymbol;
                case 6: // n- C
                    return number + negative + currencySymbol;
                case 7: // n C-
                    return number + currencySymbol + negative;
                case 8: // -n C 
                    return negative + number + " " + currencySymbol;
                case 9: // -C n
                    return negative + currencySymbol + " " + number;
                case 10: // n C-
                    return number + " " + currencySymbol + negative;
                case 11: // C n-
                    return currencySymbol + " " + number + negative;
                case 12: // C -n
                    return currencySymbol + " " + negative + number;
                case 13: // n- C
                    return number + negative + " " + currencySymbol;
                case 14: // ( C n)
                    return "(" + currencySymbol + " " + number + ")";
                case 15: // (n C )
                    return "(" + number + " " + currencySymbol + ")";
                default:
                    throw new InvalidOperationException("Unhandled CurrencyNegativePattern: " + currencyNegativePattern + ".");
            }
        }

        [Protected]
        internal string GetNumberPattern(bool isNegative)
        {
            // Positive numbers need no sign, so the bare placeholder is returned.
            if (!isNegative)
            {
                return "{0}";
            }

            var negative = FormatInfo.NegativeSign;
            // For non-Custom categories UpdateFormat sets this value to 1 or 0; Custom keeps the
            // culture's own value, which may be any of 0–4.
            int numberNegativePattern = FormatInfo.NumberNegativePattern;
            switch (numberNegativePattern)
            {
                case 0: // (n)
                    return "(" + "{0}" + ")";
                case 1: // -n
                    return negative + "{0}";
                case 2: // - n
                    return negative + " " + "{0}";
                case 3: // n-
                    return "{0}" + negative;
                case 4: // n -
                    return "{0}" + " " + negative;
                default:
                    throw new InvalidOperationException("Unhandled NumberNegativePattern: " + numberNegativePattern + ".");
            }
        }

        [Protected]
        internal string GetPercentagePattern(bool isNegative)
        {
            // Uses the formatter culture's percent symbol; the overload lets callers pass a
            // different symbol.
            return GetPercentagePattern(isNegative, FormatInfo.PercentSymbol);
        }

        internal string GetPercentagePattern(bool isNegative, string symbol)
        {
            int percentPositivePattern;
            if (!isNegative)
            {
                // Positive patterns 0–3 and negative patterns 0–11 are handled; any other value
                // throws InvalidOperationException.
                percentPositivePattern = FormatInfo.PercentPositivePattern;
                switch (percentPositivePattern)
                {
                    case 0: // n %
                        return "{0}" + " " + symbol;
                    case 1: // n%
                        return "{0}" + symbol;
                    case 2: // %n
                        return symbol + "{0}";
                    case 3: // % n
                        return symbol + " " + "{0}";
                    default:
                        throw new InvalidOperationException("Unhandled PercentPositivePattern: " + percentPositivePattern + ".");
                }
            }

            var negative = FormatInfo.NegativeSign;
            int percentNegativePattern = FormatInfo.PercentNegativePattern;
            switch (percentNegativePattern)
            {
                case 0: // -n %
                    return negative + "{0}" + " " + symbol;
                case 1: // -n%
                    return negative + "{0}" + symbol;
                case 2: // -%n
                    return negative + symbol + "{0}";
                case 3: // %-n
                    return symbol + negative + "{0}";
                case 4: // %n-
                    return symbol + "{0}" + negative;
                case 5: // n-%
                    return "{0}" + negative + symbol;
                case 6: // n%-
                    return "{0}" + symbol + negative;
                case 7: // -% n
                    return negative + symbol + " " + "{0}";
                case 8: // n %-
                    return "{0}" + " " + symbol + negative;
                case 9: // % n-
                    return symbol + " " + "{0}" + negative;
                case 10: // % -n
                    return symbol + " " + negative + "{0}";
                case 11: // n- %
                    return "{0}" + negative + " " + symbol;
                default:
                    throw new InvalidOperationException("Unhandled PercentNegativePattern: " + percentNegativePattern + ".");
            }
        }

        [Protected]
        internal bool ParseShortFormatting(string value, out ParsedShortFormatting psf)
        {
            // When disabled or unsupported, psf is null and the result is false, so callers parse
            // the value normally.
            if (!this.ShortFormattingEnabled || !this.SupportsShortFormatting)
            {
                psf = null;
                return false;
            }

            // value must not be null, since Trim is called on it directly.
            var trimmedValue = value.Trim();

            // Check and parse for the given sign (pos/neg) to allow added short format signs and still parse
            // the rest of the string if unused pattern
            if (this.ParseShortFormatting(trimmedValue, false, out psf))
            {
                return true;
            }

            return this.ParseShortFormatting(trimmedValue, true, out psf);
        }

        [Protected]
        internal NumberFormatInfo GetPlainNumberFormat()
        {
            return this.GetPlainNumberFormat(this.DecimalDigits);
        }

        [Protected]
        internal NumberFormatInfo GetPlainNumberFormat(int decimalDigits)
        {
            // Clones FormatInfo, which is itself a fresh clone, so changing the digits does not
            // leak into later reads.
            NumberFormatInfo info = (NumberFormatInfo)this.FormatInfo.Clone();
            info.NumberDecimalDigits = decimalDigits;
            // Pattern 1 is the leading-sign form "-n", used whatever NegativePattern is set to.
            info.NumberNegativePattern = 1;

            return info;
        }

        /// <summary>
        /// Parse input string by trimming leading negative sign with consideration of format info as appropriate.
        /// </summary>
        /// <param name="valueString">Input string.</param>
        /// <returns>Trimmed string.</returns>
        [Protected]
        internal string RemoveLeadingNegativeSign(string valueString)
        {
            NumberFormatInfo nfi = FormatInfo;

            // Strips at most one leading sign, compared ordinally; parentheses and trailing signs
            // are left alone, so "-12" becomes "12" but "(12)" is unchanged.
            if (valueString.StartsWithOrdinal(nfi.NegativeSign))
            {
                valueString = valueString.Substring(nfi.NegativeSign.Length);
            }

            return valueString;
        }

        [Protected]
        internal virtual DataType ValidDataType()
        {
            // Subclasses override this with their own data type;
            // ValidateFormatterImplementationClass and CreateCxxNumberFormatter rely on it.
            return DataType.Undefined;
        }

        internal override object CloneCore()
        {
            // The base clone copies the reference, so the currency culture is cloned here and the
            // copies do not share one instance.
            NumberFormatter newFormatter = (NumberFormatter)base.CloneCore();
            if (newFormatter.currencyCulture != null)
            {
                newFormatter.currencyCulture = (CultureInfo)newFormatter.currencyCulture.Clone();
            }

            return newFormatter;
        }

        [Protected]
        [DoNotUseOutsideAssembly]
        internal override bool DependsOnCultureInfo()
        {
            // Formatting here always reads the formatter culture, through FormatInfo and
            // DecimalDigits.
            return true;
        }

        internal NumberFormatter CastFormatter(DataType dataType)
        {
            // Each branch probes the format string with a zero of the target type; a
            // FormatException means that type cannot use the string. For example, "X2" works for
            // int and long but throws for double, decimal and float, so those casts return null.
            if (dataType == DataType.Integer)
            {
                try
                {
                    0.ToString(this.FormatString, CultureInfo.NumberFormat);
                }
                catch (FormatException)
                {
                    return null;
                }

                // The copy constructor carries every setting over to the typed formatter.
                return new IntNumberFormatter(this);
            }

            if (dataType == DataType.Real)
            {
                try
                {
                    0.0.ToString(this.FormatString, CultureInfo.NumberFormat);
                }
                catch (FormatException)
                {
                    return null;
                }

                return new RealNumberFormatter(this);
            }

            if (dataType == DataType.Currency)
            {
                try
                {
                    Decimal.Zero.ToString(this.FormatString, CultureInfo.NumberFormat);
                }
                catch (FormatException)
                {
                    return null;
                }

                return new DecimalNumberFormatter(this);
            }

            if (dataType == DataType.LongInteger)
            {
                try
                {
                    0L.ToString(this.FormatString, CultureInfo.NumberFormat);
                }
                catch (FormatException)
                {
                    return null;
                }

                return new LongIntNumberFormatter(this);
            }

            if (dataType == DataType.SingleReal)
            {
                try
                {
                    0f.ToString(this.FormatString, CultureInfo.NumberFormat);
                }
                catch (FormatException)
                {
                    return null;
                }

                return new FloatNumberFormatter(this);
            }

            // Data types not listed above have no number formatter and give null.
            return null;
        }

        [Protected]
        internal CxxFormatter CreateCxxNumberFormatter()
        {
            // Null means no native equivalent exists; callers must handle null for every
            // unsupported setting.
            if (this.ShortFormattingEnabled && this.SupportsShortFormatting)
            {
                return null; // Not supported
            }

            if (this.DecimalDigitsMode == DecimalDigitsMode.Auto && this.SupportsAutoDecimals)
            {
                return null; // Not supported
            }

            // The getter resolves presets, so this is empty only for a Custom formatter whose
            // string is null or empty.
            if (string.IsNullOrEmpty(this.FormatString))
            {
                return null; // No format string -- cannot create C++ equivalent
            }

            // Only a letter followed by up to two digits can be a standard string here; longer
            // strings are treated as custom.
            if (this.FormatString.Length < 1 || this.FormatString.Length > 3)
            {
                return null; // Cannot be a standard numeric format string?
            }

            // Parse the string
            char formatKey = this.FormatString[0];
            // -1 marks that no precision was given, as in a lone "N".
            int precision = -1;
            if (this.FormatString.Length == 2)
            {
                // "N2" gives 2 and "N12" gives 12, while a custom string such as "#.#" fails
                // TryParse and returns null.
                if (!int.TryParse(this.FormatString.Substring(1, 1), out precision))
                {
                    return null; // Unsupported [custom] format string
                }
            }
            else if (this.FormatString.Length == 3)
            {
                if (!int.TryParse(this.FormatString.Substring(1, 2), out precision))
                {
                    return null; // Unsupported [custom] format string
                }
            }

            // Format each standard format string and return the corresponding C++ numeric formatter *if possible*
            switch (formatKey)
            {
                // General maps to a native formatter only for integer data types with no or zero
                // precision, which then formats with 0 decimals.
                case 'G':
                case 'g':

                    // If "G" or "g" with precision 0 (ignore any other value as in .NET)
                    if (ValidDataType().IsInteger && precision <= 0)
                    {
                        return CxxMetadataStorage.CreateNumericFormatter(
                            ValidDataType().CxxDataType,
                            FormatInfo.NegativeSign,
                            FormatInfo.NumberNegativePattern,
                            FormatInfo.NumberGroupSizes,
                            FormatInfo.NumberGroupSeparator,
                            FormatInfo.NumberDecimalSeparator,
                            0,
                            FormatInvalid());
                    }

                    return null;

                // The precision falls back to the culture's NumberDecimalDigits, so "N" in a
                // culture with two number digits uses 2.
                case 'N':
                case 'n':

                    // Number format (see http://msdn.microsoft.com/en-us/library/kfsatb94.aspx)
                    return CxxMetadataStorage.CreateNumericFormatter(
                        ValidDataType().CxxDataType,
                        FormatInfo.NegativeSign,
                        FormatInfo.NumberNegativePattern,
                        FormatInfo.NumberGroupSizes,
                        FormatInfo.NumberGroupSeparator,
                        FormatInfo.NumberDecimalSeparator,
                        precision > -1 ? precision : FormatInfo.NumberDecimalDigits,
                        FormatInvalid());

                // Currency, scientific and percent strings, like F, D, X or any custom string,
                // have no native form.
                case 'C':
                case 'E':
                case 'P':
                case 'c':
                case 'e':
                case 'p':

                    // Unsupported [standard] format strings
                    return null;

                default:

                    // Unsupported [custom] format string
                    return null;
            }
        }

        [Protected]
        internal bool TrimPercentSymbol(ref string str)
        {
            // Null or empty input returns false and leaves str unchanged.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            string percentSymbol = FormatInfo.PercentSymbol;

            // Every occurrence is removed, not only the first, and spaces around the symbol
            // remain; "12.5 %" becomes "12.5 ". The result tells whether any symbol was found.
            if (str.ContainsOrdinal(percentSymbol))
            {
                str = str.ReplaceOrdinal(percentSymbol, string.Empty);
                return true;
            }

            return false;
        }

        internal override void AddToHashValue(HashValueBuilder hashValueBuilder)
        {
            // Unlike Equals and GetHashCode, this adds the raw decimalDigits, so -1 and an
            // explicit culture default give different hash values here.
            base.AddToHashValue(hashValueBuilder);

            // Enums are added by name, and optional members only when they are set.
            hashValueBuilder.Add(formatString);
            hashValueBuilder.Add(numberStyles.ToString());
            hashValueBuilder.Add(category.ToString());
            hashValueBuilder.Add(negativePattern.ToString());
            hashValueBuilder.Add(decimalDigits);
            hashValueBuilder.Add(decimalDigitsMode.ToString());
            hashValueBuilder.Add(groupSeparatorEnabled);
            hashValueBuilder.Add(shortFormattingEnabled);
            if (shortFormattingSymbolScheme != null)
            {
                hashValueBuilder.Add(shortFormattingSymbolScheme.Name);
            }

            if (currencyCulture != null)
            {
                hashValueBuilder.Add(currencyCulture.Name);
            }
        }

        /// <summary>
        /// Splits the template at "{0}" and needs exactly a prefix and a suffix; input must start
        /// and end with them exactly, compared ordinally.
        /// </summary>
        private bool ParseShortFormatting(string value, bool isNegative, out ParsedShortFormatting psf)
        {
            // Parsing to enable short formatting from external sources.
            // The pattern is taken from current culture settings which might not actually be used to format the value - which could be a scientific format or anything else.
            var parts = this.GetPattern(isNegative).Split(new[] { "{0}" }, StringSplitOptions.None);

            if (parts.Length == 2)
            {
                var prefix = parts[0];
                var suffix = parts[1];
                if (value.StartsWithOrdinal(prefix) && value.EndsWithOrdinal(suffix))
                {
                    var valueLength = value.Length - prefix.Length - suffix.Length;
                    string symbolPart = value.Substring(prefix.Length, valueLength);

                    // The first symbol, in SymbolsByLength order, that ends the middle part wins,
                    // so that order decides between symbols that end alike.
                    foreach (var symbol in this.ShortFormattingSymbolScheme.SymbolsByLength)
                    {
                        if (symbolPart.EndsWithOrdinal(symbol.Symbol))
                        {
                            // The symbol is cut off and prefix and suffix are put back, so the
                            // result parses with the ordinal pattern, while the exponent carries
                            // the magnitude.
                            string numberPart = symbolPart.Remove(symbolPart.Length - symbol.Symbol.Length, symbol.Symbol.Length);

                            var newValue = prefix + numberPart + suffix;
                            psf = new ParsedShortFormatting(newValue, symbol.Exponent);
                            return true;
                        }
                    }
                }
            }

            psf = null;
            return false;
        }

        [Protected]
        internal virtual string GetGeneralFormat()
        {
            // Subclasses may override this to return a different general format.
            return "G";
        }

        private void UpdateFormat(NumberFormatInfo nfi)
        {
            // The separators from the formatter culture apply to every category; Custom returns
            // right after, so custom strings keep the culture's own symbols and patterns.
            nfi.NumberGroupSeparator = CultureInfo.NumberFormat.NumberGroupSeparator;
            nfi.CurrencyGroupSeparator = CultureInfo.NumberFormat.CurrencyGroupSeparator;
            nfi.PercentGroupSeparator = CultureInfo.NumberFormat.PercentGroupSeparator;
            nfi.NumberDecimalSeparator = CultureInfo.NumberFormat.NumberDecimalSeparator;
            nfi.PercentDecimalSeparator = CultureInfo.NumberFormat.PercentDecimalSeparator;
            nfi.CurrencyDecimalSeparator = CultureInfo.NumberFormat.CurrencyDecimalSeparator;

            if (Category == NumberFormatCategory.Custom)
            {
                return;
            }

            // Currency symbol and placement follow the currency culture, while the separators
            // follow the formatter culture.
            nfi.CurrencySymbol = CurrencyCulture.NumberFormat.CurrencySymbol;
            nfi.CurrencyPositivePattern = CurrencyCulture.NumberFormat.CurrencyPositivePattern;

            // The negative pattern is chosen by indexing a table with the positive pattern, so the
            // sign sits where the symbol does. For example, CurrencyPositivePattern 3 ("n $")
            // gives 8 ("-n $") with a sign, or 15 ("(n $)") with parentheses.
            if (negativePattern == NumberFormatNegativePattern.NegativeSign)
            {
                nfi.NumberNegativePattern = NumberNegativePatternSign;
                nfi.CurrencyNegativePattern = CurrencyNegativePatternSign[nfi.CurrencyPositivePattern];
                nfi.PercentNegativePattern = PercentNegativePatternSign[nfi.PercentPositivePattern];
            }
            else
            {
                nfi.NumberNegativePattern = NumberNegativePatternParenthesis;
                nfi.CurrencyNegativePattern = CurrencyNegativePatternParenthesis[nfi.CurrencyPositivePattern];
                nfi.PercentNegativePattern = PercentNegativePatternParentheis[nfi.PercentPositivePattern];
            }

            // groupSeparatorEnabled defaults to false, so formatters show no grouping unless it is
            // turned on.
            if (!groupSeparatorEnabled)
            {
                nfi.NumberGroupSeparator = string.Empty;
                nfi.CurrencyGroupSeparator = string.Empty;
                nfi.PercentGroupSeparator = string.Empty;
            }
        }

        [ApiVersion("2.0")]
        protected NumberFormatInfo FormatInfo
        {
            [ApiVersion("2.0")]
            get
            {
                // Clones on every read, so callers may change the result freely, but each access
                // costs a clone and an UpdateFormat pass.
                NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.NumberFormat.Clone();
                UpdateFormat(nfi);
                return nfi;
            }
        }

        // Constants
        private const string DefaultCustomFormatString = "#.###";
        /// <summary>
        /// The limit used by TruncateValue.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal const int MaxStringLength = 1000;
        /// <summary>
        /// NumberNegativePattern values: 1 places a leading sign ("-n") and 0 uses parentheses
        /// ("(n)").
        /// </summary>
        private const int NumberNegativePatternSign = 1;
        private const int NumberNegativePatternParenthesis = 0;

        private NumberStyles numberStyles = NumberStyles.Any;
        private string formatString;
        private NumberFormatCategory category;
        /// <summary>
        /// -1 is the "not set" sentinel that the DecimalDigits getter resolves from the culture.
        /// </summary>
        private int decimalDigits = -1;
        private NumberFormatNegativePattern negativePattern;
        /// <summary>
        /// New instances start at the enum's default value; older serialized data is read as
        /// Specific.
        /// </summary>
        private DecimalDigitsMode decimalDigitsMode;
        private bool groupSeparatorEnabled;
        private CultureInfo currencyCulture;
        private bool shortFormattingEnabled;
        private ShortFormattingSymbolScheme shortFormattingSymbolScheme;

        /// <summary>
        /// Indexed by the positive pattern (0–3), so each table has exactly four entries.
        /// </summary>
        private static readonly int[] CurrencyNegativePatternSign = new int[] { 1, 5, 9, 8 };
        private static readonly int[] CurrencyNegativePatternParenthesis = new int[] { 0, 4, 14, 15 };
        private static readonly int[] PercentNegativePatternSign = new int[] { 0, 1, 2, 7 };
        private static readonly int[] PercentNegativePatternParentheis = new int[] { 0, 1, 2, 7 };

        // Marker identifying the newer serialization layout.
        private const string NewDeserializationMarker = "__ELTENO_NUMBERFORMATTER_VERSION_4_0__";
    }
#pragma warning restore CS0618
}
