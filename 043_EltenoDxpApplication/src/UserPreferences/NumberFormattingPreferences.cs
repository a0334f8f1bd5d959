using System.Globalization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;


namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// This class contains settings for number formatting.
	/// </summary>
	[PersistenceVersion(4, 0)]
    internal abstract class NumberFormattingPreferences : PreferenceBase
    {
        /// <summary>
        /// Every field here is nullable or a reference type, so null means the user has set nothing
        /// for this data type and the formatter's own default applies.
        /// </summary>
        private PreferenceProperty<NumberFormatCategory?> category;
        private PreferenceProperty<int?> decimals;
        private PreferenceProperty<NumberFormatNegativePattern?> negativePattern;
        private PreferenceProperty<CultureInfo> currency;
        private PreferenceProperty<bool?> shortFormattingEnabled;
        private PreferenceProperty<ShortFormattingSymbolScheme> shortFormattingSymbolScheme;
        private PreferenceProperty<bool?> groupSeparatorEnabled;
        private PreferenceProperty<NumberStyles?> numberStyles;
        private PreferenceProperty<string> formatString;
        private PreferenceProperty<DecimalDigitsMode?> decimalDigitsMode;
        private PreferenceProperty<CultureInfo> cultureInfo;

        /// <summary>
        /// Creates a new <see cref="NumberFormattingPreferences"/> instance.
        /// </summary>
        public NumberFormattingPreferences()
        {
            // Each default factory returns null, so a fresh instance holds no values. The string
            // keys are the persisted names, and renaming one would orphan values that were already
            // saved.
            category = AddPreference<NumberFormatCategory?>(new PreferenceProperty<NumberFormatCategory?>("category", "1.0", () => default(NumberFormatCategory?)));
            decimals = AddPreference<int?>(new PreferenceProperty<int?>("decimals", "1.0", () => default(int?)));
            negativePattern = AddPreference<NumberFormatNegativePattern?>(new PreferenceProperty<NumberFormatNegativePattern?>("negativePattern", "1.0", () => default(NumberFormatNegativePattern?)));
            // Currency is kept as a CultureInfo rather than a currency symbol, so the symbol and
            // its placement come from that culture.
            currency = AddPreference<CultureInfo>(new PreferenceProperty<CultureInfo>("currency", "1.0", () => null));
            shortFormattingEnabled = AddPreference<bool?>(new PreferenceProperty<bool?>("shortFormattingEnabled", "1.0", () => default(bool?)));
            shortFormattingSymbolScheme = AddPreference<ShortFormattingSymbolScheme>(new PreferenceProperty<ShortFormattingSymbolScheme>("shortFormattingSymbolScheme", "1.0", () => null));
            groupSeparatorEnabled = AddPreference<bool?>(new PreferenceProperty<bool?>("groupSeparatorEnabled", "1.0", () => default(bool?)));
            numberStyles = AddPreference<NumberStyles?>(new PreferenceProperty<NumberStyles?>("numberStyles", "1.0", () => default(NumberStyles?)));
            // A format string is only meaningful with a custom category. A null string means no
            // custom format is stored.
            formatString = AddPreference<string>(new PreferenceProperty<string>("formatString", "1.0", () => null));
            decimalDigitsMode = AddPreference<DecimalDigitsMode?>(new PreferenceProperty<DecimalDigitsMode?>("decimalDigitsMode", "1.0", () => default(DecimalDigitsMode?)));
            cultureInfo = AddPreference<CultureInfo>(new PreferenceProperty<CultureInfo>("cultureInfo", "1.0", () => null));
            }

		/// <summary>
		/// The selected format category.
		/// </summary>
		public NumberFormatCategory? CategoryFormat
		{
			// A null category is a valid state and means no category has been chosen. Callers must
			// handle it before reading it as a value.
			get { return category.Value; }
			set { category.Value = value; }
		}

		/// <summary>
		/// Maximum number of decimal number to display for Real and Currency formatting.
		/// </summary>
		public int? DecimalDigits
		{
			// A null value here is distinct from zero. Zero asks for no decimals, while null asks
			// for the formatter's default.
			get { return decimals.Value; }
			set { decimals.Value = value; }
		}

		/// <summary>
		/// How to display negative numbers.
		/// </summary>
		public NumberFormatNegativePattern? NegativePattern
		{
			get { return negativePattern.Value; }
			set { negativePattern.Value = value; }
		}

		/// <summary>
		/// Default currency.
		/// </summary>
		public CultureInfo Currency
		{
			get { return currency.Value; }
			set { currency.Value = value; }
		}

		/// <summary>
		/// Whether to display the short format of numbers (e.g K for thousands, M for millions, G for billions).
		/// </summary>
		public bool? ShortFormattingEnabled
		{
			get { return shortFormattingEnabled.Value; }
			set { shortFormattingEnabled.Value = value; }
		}

		/// <summary>
		/// The suffixes to display when Short Formatting = TRUE. 
		/// </summary>
		public ShortFormattingSymbolScheme ShortFormattingSymbolScheme
		{
			// This suffix scheme is only used when ShortFormattingEnabled is true, and null means
			// no scheme is stored.
			get { return shortFormattingSymbolScheme.Value; }
			set { shortFormattingSymbolScheme.Value = value; }
		}

		/// <summary>
		/// Whether or not to separate groups of numbers.
		/// </summary>
		public bool? GroupSeparatorEnabled
		{
			get { return groupSeparatorEnabled.Value; }
			set { groupSeparatorEnabled.Value = value; }
		}

		/// <summary>
		/// Enable or disable rounding when displaying decimals
		/// </summary>
		public DecimalDigitsMode? DecimalDigitsMode
		{
			get { return decimalDigitsMode.Value; }
			set { decimalDigitsMode.Value = value; }
		}

		/// <summary>
		/// Style as used when parsing and formatting numbers.
		/// </summary>
		public NumberStyles? NumberStyles
		{
			get { return numberStyles.Value; }
			set { numberStyles.Value = value; }
		}

		/// <summary>
		/// Culture info
		/// </summary>
		public CultureInfo CultureInfo
		{
			get { return cultureInfo.Value; }
			set { cultureInfo.Value = value; }
		}

		/// <summary>
		/// Format string when creating a custom format
		/// </summary>
		public string FormatString
		{
			get { return formatString.Value; }
			set { formatString.Value = value; }
		}

		/// <summary>The main category of these preferences</summary>
		public override string Category
		{
			// Category and SubCategory together identify the stored section, so every subclass
			// overrides both to keep its values apart from the others.
			get { return "NumberFormatting"; }
		}

		/// <summary>The sub category of these preferences</summary>
		public override string SubCategory { get { return "NumberFormattingPreferences"; } }
	}
}
