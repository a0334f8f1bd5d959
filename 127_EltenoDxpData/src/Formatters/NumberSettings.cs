using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// Settings for one number format category, backed by a private NumberFormatter copy that
	/// SetFormatter must install before any formatter-backed property is read or written.
	/// </summary>
	internal class NumberSettings : ICustomizableFormatterSettings
	{
		#region private fields

		/// <summary>
		/// Built once per type load from all specific cultures and shared by every instance;
		/// callers receive copies through Currencies.
		/// </summary>
		private static readonly IDictionary<string, Currency> CurrencyDictionary = InitCurrencies();

		private readonly NumberFormatCategory category;

		private NumberFormatter numberFormatter;

		/// <summary>
		/// Sample value used both for previews and for checking a new format string; percentage
		/// settings use -0.254 instead.
		/// </summary>
		private readonly double sample = -1234.1;

		#endregion

		#region public interfaces

		#region constructors

		public NumberSettings(NumberFormatCategory category)
		{
			this.category = category;
			if (category == NumberFormatCategory.Percentage)
			{
				sample = -0.254;
			}
		}

		#endregion

		#region properties

		/// <summary>
		///     List to choose currency culture name from. The key is the currency culture name and the value is information about the currency.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1859:UseConcreteTypes", Justification = "This method is called by Jet and the usage of a concrete type serves to limit dependencies there.")]
		public static IDictionary<string, Currency> Currencies
		{
			get
			{
				// A fresh copy each call, so callers can change the result without touching the
				// shared table.
				return new Dictionary<string, Currency>(CurrencyDictionary);
			}
		}

		/// <summary>
		///     The culture for currency formatting.
		/// </summary>
		public CultureInfo CurrencyCulture
		{
			get
			{
				return numberFormatter.CurrencyCulture;
			}
		}

		/// <summary>
		///     The culture name for currency formatting.
		/// </summary>
		public string CurrencyCultureName
		{
			get
			{
				return numberFormatter.CurrencyCultureName;
			}
			set
			{
				numberFormatter.CurrencyCultureName = value;
			}
		}

		/// <summary>
		///     Gets or sets decimal digits for currency format.
		/// </summary>
		public int DecimalDigits
		{
			get
			{
				return numberFormatter.DecimalDigits;
			}
			set
			{
				numberFormatter.DecimalDigits = value;
			}
		}

		/// <summary>
		///     Gets or sets the decimal digits mode for general format.
		/// </summary>
		public DecimalDigitsMode DecimalDigitsMode
		{
			get
			{
				return numberFormatter.DecimalDigitsMode;
			}
			set
			{
				numberFormatter.DecimalDigitsMode = value;
			}
		}

		/// <summary>
		///     Gets or sets the format string for custom format.
		/// </summary>
		public string FormatString
		{
			get
			{
				return numberFormatter.FormatString;
			}
			set
			{
				// The old string is kept so an invalid value leaves the formatter unchanged before
				// the exception is rethrown.
				string originalFormatString = numberFormatter.FormatString;
				numberFormatter.FormatString = value;
				try
				{
					// Test the format string to check whether it is valid.
					numberFormatter.Format(sample);
				}
				catch (System.FormatException)
				{
					numberFormatter.FormatString = originalFormatString;
					throw;
				}
			}
		}

		/// <summary>
		///     Gets or sets the negative format for currency format.
		/// </summary>
		public NumberFormatNegativePattern NegativeFormat
		{
			get
			{
				return numberFormatter.NegativePattern;
			}
			set
			{
				numberFormatter.NegativePattern = value;
			}
		}
		/// <summary>
		/// A value determining whether to use short formatting.
		/// </summary>
		public bool ShortFormattingEnabled
		{
			get
			{
				return numberFormatter.ShortFormattingEnabled;
			}
			set
			{
				numberFormatter.ShortFormattingEnabled = value;
			}
		}

		public ShortFormattingSymbolScheme ShortFormattingSymbolScheme
		{
			get
			{
				return numberFormatter.ShortFormattingSymbolScheme;
			}
			set
			{
				numberFormatter.ShortFormattingSymbolScheme = value;
			}
		}
		/// <summary>
		///     Gets a settings type.
		/// </summary>
		public FormattingTypes Type
		{
			get
			{
				return FormattingTypes.Number;
			}
		}

		/// <summary>
		///     Gets or sets a value determining whether to use thousand separator for number format.
		/// </summary>
		public bool UseThousandSeparator
		{
			get
			{
				return numberFormatter.GroupSeparatorEnabled;
			}
			set
			{
				numberFormatter.GroupSeparatorEnabled = value;
			}
		}

		public NumberFormatCategory Category
		{
			get { return category; }
		}

		#endregion

		/// <summary>
		/// Maps each category to its localized display name; a category not listed yields an empty
		/// string.
		/// </summary>
		public static string GetLocalizedNumberFormatCategory(NumberFormatCategory category)
		{
            switch (category)
            {
                case NumberFormatCategory.Currency:
                    return Data.Properties.Resources.FormatterSettings_CurrencyCategory;
                case NumberFormatCategory.Custom:
                    return Data.Properties.Resources.FormatterSettings_CustomCategory;
                case NumberFormatCategory.General:
                    return Data.Properties.Resources.FormatterSettings_GeneralCategory;
                case NumberFormatCategory.Number:
                    return Data.Properties.Resources.FormatterSettings_NumberCategory;
                case NumberFormatCategory.Percentage:
                    return Data.Properties.Resources.FormatterSettings_PercentageCategory;
                case NumberFormatCategory.Scientific:
                    return Data.Properties.Resources.FormatterSettings_ScientificCategory;
                default:
                    return string.Empty;
            }
        }

		/// <summary>
		///     Gets the number formatter from settings.
		/// </summary>
		public DataFormatterBase GetFormatter()
		{
			return numberFormatter;
		}

		/// <summary>
		///     Gets the string sample of format settings.
		/// </summary>
		public string GetSampleString(bool includeShortNumberFormatting)
		{
			// Stays empty when no formatter has been set yet.
			string sampleString = string.Empty;

			if (numberFormatter == null)
			{
				return sampleString;
			}

			try
			{
				if (includeShortNumberFormatting)
				{
					sampleString = numberFormatter.Format(sample);
				}
				else
				{
					// A clone is formatted so the preview can drop short formatting without
					// changing the live settings.
					NumberFormatter formatter = (NumberFormatter)numberFormatter.Clone();
					formatter.ShortFormattingEnabled = false;
					sampleString = formatter.Format(sample);
				}
			}
			catch (System.FormatException)
			{
				// If the format string is invalid, show an error text instead
				sampleString = Data.Properties.Resources.FormatterSettings_SampleStringError;
			}

			return sampleString;
		}

		/// <summary>
		///     Resets this settings using another formatter.
		/// </summary>
		/// <param name="formatter">formatter</param>
		public void SetFormatter(DataFormatterBase formatter)
		{
			NumberFormatter nbrFormatter = formatter as NumberFormatter;
			if (nbrFormatter == null)
			{
				throw new System.ArgumentException("Formatter must be a NumberFormatter");
			}

			// The formatter passed in is cloned, so later changes through these settings never
			// reach the caller's instance.
			numberFormatter = (NumberFormatter)nbrFormatter.Clone();
			numberFormatter.Category = category;
			// When the category changes, decimal digits are reset to -1 instead of carrying over
			// the previous category's count.
			if (category != nbrFormatter.Category)
			{
				numberFormatter.DecimalDigits = -1;
			}
			// the currency culture isn't set yet, so initialize currency properties from the formatter's culture
			if (category == NumberFormatCategory.Currency && !numberFormatter.IsCurrencyCultureSet)
			{
                // The currency culture name must be set first, because the decimal digits below
                // are read from the resulting CurrencyCulture.
                CurrencyCultureName = formatter.CultureInfo.Name;
				DecimalDigits = CurrencyCulture.NumberFormat.CurrencyDecimalDigits;
			}
		}

		#endregion

		#region private members

		[SuppressMessage("Microsoft.Performance", "CA1859:UseConcreteTypes", Justification = "False positive")]
		private static IDictionary<string, Currency> InitCurrencies()
		{
			Dictionary<string, Currency> currencyDictionary = new Dictionary<string, Currency>();
			foreach (CultureInfo culture in CultureFactory.GetSpecificCultures())
			{
				RegionInfo region = CultureFactory.GetRegionInfo(culture.Name);
				System.Diagnostics.Debug.Assert(region != null, "Region is null.");
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// Entry text is region name, ISO currency code, currency symbol and culture name,
				// with the region part removed from the culture name so it is not repeated.
				sb.Append(Localization.FormatInvariant("{0} ({1}) ({2}) ({3})", region.DisplayName, region.ISOCurrencySymbol, culture.NumberFormat.CurrencySymbol, culture.DisplayName.ReplaceOrdinal(" (" + region.DisplayName + ")", string.Empty).ReplaceOrdinal(", " + region.DisplayName, string.Empty)));
				// Add throws if two specific cultures share a name, so culture names are expected
				// to be unique.
				currencyDictionary.Add(culture.Name, new Currency(culture.Name, sb.ToString()));
			}
			return currencyDictionary;
		}

		#endregion
	}
}
