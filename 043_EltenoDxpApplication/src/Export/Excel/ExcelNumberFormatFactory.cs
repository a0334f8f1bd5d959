/*
 * Maps data formatters and data types to Excel number formats for export. GetNumberFormat first
 * looks up a cache keyed by formatter, otherwise calls CreateNumberFormat, which tries
 * CreateFormat and falls back to FromDataType when there is no formatter or it yields null. Every
 * custom format draws its id from the shared currentOffset counter, so each one created uses up
 * one id, while built-in ids need no format code. Unsupported formatter features are logged
 * through ExcelExportReport and return null, which makes the data-type fallback apply.
 */
namespace Elteno.Dxp.Application.Export.Excel
{
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Formatters;
	using Elteno.Dxp.Application.Properties;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Elteno.Dxp.Internal.Utilities.Collections;

    internal class ExcelNumberFormatFactory
	{
		/// <summary>
		/// Holds one format per formatter, so a reused formatter does not create a second custom
		/// format with a new id. Formatters not derived from DataFormatterBase are never cached.
		/// </summary>
		private readonly Dictionary<DataFormatterBase, ExcelNumberFormat> formatterToNumberFormat =
			new Dictionary<DataFormatterBase, ExcelNumberFormat>();

		/// <summary>
		/// Next custom format id, starting equal to CustomFormatStart and advanced after each use.
		/// </summary>
		private int currentOffset = 164;

		/// <summary>
		/// The first id of a custom number format; lower ids are Excel's built-in formats, which
		/// the style sheet does not list.
		/// </summary>
		internal const uint CustomFormatStart = 164;

		/// <summary>
		/// Created on first use and then reused, so all TimeSpan fallbacks share a single custom
		/// id.
		/// </summary>
		private ExcelNumberFormat defaultTimeSpanFormat;

		internal ExcelNumberFormat DefaultTimeSpanFormat
		{
			get
			{
				if (this.defaultTimeSpanFormat == null)
				{
					this.defaultTimeSpanFormat = this.CreateExcelNumberFormat("d\".\"h\":\"m\":\"s.000");
				}

				return this.defaultTimeSpanFormat;
			}
		}

		public static string CreateExcelCulture(CultureInfo culture)
		{
			// Excel culture tags take the LCID in hex, e.g. en-US has LCID 1033, which gives
			// "[$-409]".
			string lcidString = culture.LCID.ToString("X");
			return "[$-" + lcidString + "]";
		}

		/// <summary>
		/// Date, Time and DateTime map to Excel's built-in ids 14, 21 and 22, which need no format
		/// code. TimeSpan gets the shared custom format, and any other type gets General.
		/// </summary>
		public ExcelNumberFormat FromDataType(DataType dataType)
		{
			if (dataType == DataType.Date)
			{
				return new ExcelNumberFormat((uint)14);
			}

			if (dataType == DataType.Time)
			{
				return new ExcelNumberFormat((uint)21);
			}

			if (dataType == DataType.DateTime)
			{
				return new ExcelNumberFormat((uint)22);
			}

			if (dataType == DataType.TimeSpan)
			{
				return this.DefaultTimeSpanFormat;
			}

			return ExcelNumberFormat.General;
		}

		/// <summary>
		/// A fallback result from FromDataType is cached for the formatter too, so later calls skip
		/// the failed CreateFormat attempt and its log message.
		/// </summary>
		public ExcelNumberFormat GetNumberFormat(DataType dataType, IDataFormatter formatter)
		{
			var dataFormatterBase = formatter as DataFormatterBase;
			ExcelNumberFormat numberFormat;
			if (dataFormatterBase != null && this.formatterToNumberFormat.TryGetValue(dataFormatterBase, out numberFormat))
			{
				return numberFormat;
			}

			ExcelNumberFormat excelNumberFormat = this.CreateNumberFormat(dataType, formatter);

			if (dataFormatterBase != null)
			{
				this.formatterToNumberFormat.Add(dataFormatterBase, excelNumberFormat);
			}

			return excelNumberFormat;
		}

		/// <summary>
		/// Returns null for a category or formatter kind it cannot express in Excel. Custom
		/// categories and boolean formatters are logged; unknown formatter types return null
		/// silently.
		/// </summary>
		internal ExcelNumberFormat CreateFormat(IDataFormatter formatter)
		{
			var numberFormatter = formatter as NumberFormatter;
			if (numberFormatter != null)
			{
				switch (numberFormatter.Category)
				{
					case NumberFormatCategory.General:
						return ExcelNumberFormat.General;
					case NumberFormatCategory.Number:
						return this.CreateFormatNumber(numberFormatter);
					case NumberFormatCategory.Currency:
						return this.CreateFormatCurrency(numberFormatter);
					case NumberFormatCategory.Percentage:
						return this.CreateFormatPercent(numberFormatter);
					case NumberFormatCategory.Scientific:
						return this.CreateFormatScientific(numberFormatter);
					case NumberFormatCategory.Custom:
						ExcelExportReport.Log(Resources.ExcelExportReport_NumberFormatCustomError);
						return null;
					default:
						throw new System.ArgumentOutOfRangeException();
				}
			}

			var dateTimeFormatter = formatter as DateTimeFormatter;
			if (dateTimeFormatter != null)
			{
				return this.CreateFormatDateTime(dateTimeFormatter);
			}

			var timeSpanFormatter = formatter as TimeSpanFormatter;
			if (timeSpanFormatter != null)
			{
				return this.CreateFormatTimeSpan(timeSpanFormatter);
			}

			var booleanFormatter = formatter as BooleanFormatter;
			if (booleanFormatter != null)
			{
				BooleanFormatter.TrueFalseDisplayValues displayValues = booleanFormatter.DisplayValue;
				ExcelExportReport.Log(
					Resources.ExcelExportReport_BooleanFormatting,
					displayValues.TrueValue,
					displayValues.FalseValue);
				return null;
			}

			return null;
		}

		/// <summary>
		/// Traces: (2, true) gives "#,##0.00", (0, false) gives "0", and -1 gives "0." followed by
		/// fifteen "#", which shows up to 15 decimals without trailing zeros.
		/// </summary>
		private static string CreateNumberFormatString(int decimalDigits, bool useThousandsSeparator)
		{
			string formatStr = useThousandsSeparator ? "#,##0" : "0";
			if (decimalDigits > 0)
			{
				formatStr += ".";
				formatStr += new string('0', decimalDigits);
			}
			else if (decimalDigits < 0)
			{
				formatStr += ".";
				formatStr += new string('#', 15);
			}

			return formatStr;
		}

		private static int GetDecimalDigits(NumberFormatter formatter)
		{
			// -1 marks every mode other than Specific and selects the optional-decimals branch in
			// CreateNumberFormatString.
			return formatter.DecimalDigitsMode == DecimalDigitsMode.Specific ? formatter.DecimalDigits : -1;
		}

		private ExcelNumberFormat CreateExcelNumberFormat(string formatCode)
		{
			// Post-increment hands out the current id, then advances the counter for the next
			// format.
			return new ExcelNumberFormat((uint)this.currentOffset++, formatCode);
		}

		private ExcelNumberFormat CreateFormatCurrency(NumberFormatter formatter)
		{
			string numberFormatString = CreateNumberFormatString(
				GetDecimalDigits(formatter),
				formatter.GroupSeparatorEnabled);
			// Unlike CreateFormatNumber, short formatting here still builds a currency format but
			// with a General number part.
			if (formatter.ShortFormattingEnabled)
			{
				numberFormatString = "General";

				// Short formatting, example: 3500572 -> 3.5M
				ExcelExportReport.Log(Resources.ExcelExportReport_NumberFormatShortNumberError);
			}

			CultureInfo currencyCulture = formatter.CurrencyCulture;
			string lcidString = currencyCulture.LCID.ToString("X");
			string symbol = currencyCulture.NumberFormat.CurrencySymbol;
			// E.g. de-DE has LCID 1031 (0x407) and symbol "€", giving "[$€-407]".
			string currencyString = "[$" + symbol + "-" + lcidString + "]";

			// The currency pattern is used as a composite format with the number format as
			// argument {0}. The positive and negative sections are then joined with ";" as Excel
			// section syntax requires.
			string posFormatString = string.Format(
				CultureInfo.InvariantCulture,
				formatter.GetCurrencyPattern(false, currencyString),
				numberFormatString);
			string negFormatString = string.Format(
				CultureInfo.InvariantCulture,
				formatter.GetCurrencyPattern(true, currencyString),
				numberFormatString);

			string formatStr = posFormatString + ";" + negFormatString;
			return this.CreateExcelNumberFormat(formatStr);
		}

		private ExcelNumberFormat CreateFormatDateTime(DateTimeFormatter formatter)
		{
			string excelNetFormatString = ExcelDateTimeFormatTranslator.Translate(
				formatter.FormatString,
				formatter.CultureInfo);
			// A format the translator cannot express returns null so the caller falls back to the
			// data type format.
			if (excelNetFormatString == null)
			{
				return null;
			}

			string excelCulture = CreateExcelCulture(formatter.CultureInfo);

			return this.CreateExcelNumberFormat(excelCulture + excelNetFormatString);
		}

		private ExcelNumberFormat CreateFormatNumber(NumberFormatter formatter)
		{
			if (formatter.ShortFormattingEnabled)
			{
				// Short formatting, example: 3500572 -> 3.5M
				ExcelExportReport.Log(Resources.ExcelExportReport_NumberFormatShortNumberError);
				return null;
			}

			int decimalDigits = GetDecimalDigits(formatter);
			bool group = formatter.GroupSeparatorEnabled;
			NumberFormatNegativePattern negativePattern = formatter.NegativePattern;

			// With a plain minus sign, common cases reuse built-in ids: 1 is "0", 2 is "0.00", 3
			// is "#,##0" and 4 is "#,##0.00". Optional decimals with grouping are not covered here
			// and fall through to a custom format.
			if (negativePattern == NumberFormatNegativePattern.NegativeSign)
			{
				if (decimalDigits == -1 && !group)
				{
					return ExcelNumberFormat.General;
				}

				if (decimalDigits == 0)
				{
					return new ExcelNumberFormat((uint)(group ? 3 : 1));
				}

				if (decimalDigits == 2)
				{
					return new ExcelNumberFormat((uint)(group ? 4 : 2));
				}
			}

			string formatStr = CreateNumberFormatString(decimalDigits, group);
			// E.g. two digits with grouping gives "#,##0.00;(#,##0.00)". Negative patterns other
			// than NegativeSign and Parentheses get a single section.
			if (negativePattern == NumberFormatNegativePattern.Parentheses)
			{
				formatStr = formatStr + ";(" + formatStr + ")";
			}

			return this.CreateExcelNumberFormat(formatStr);
		}

		private ExcelNumberFormat CreateFormatPercent(NumberFormatter formatter)
		{
			string numberFormatString = CreateNumberFormatString(GetDecimalDigits(formatter), formatter.GroupSeparatorEnabled);
			// A literal "%" in an Excel format also multiplies the value by 100.
			string percentSymbol = "%";
			string posFormatString = string.Format(
				CultureInfo.InvariantCulture,
				formatter.GetPercentagePattern(false, percentSymbol),
				numberFormatString);
			string negFormatString = string.Format(
				CultureInfo.InvariantCulture,
				formatter.GetPercentagePattern(true, percentSymbol),
				numberFormatString);

			string formatStr = posFormatString + ";" + negFormatString;
			return this.CreateExcelNumberFormat(formatStr);
		}

		private ExcelNumberFormat CreateFormatScientific(NumberFormatter formatter)
		{
			// Grouping is not used for scientific formats, e.g. two decimals give "0.00E+000".
			string formatStr = CreateNumberFormatString(GetDecimalDigits(formatter), false);
			formatStr = formatStr + "E+000";

			return this.CreateExcelNumberFormat(formatStr);
		}

		/// <summary>
		/// The largest time span field is enclosed in brackets so that it is not wrapped.
		/// Fractions are only supported with one to three decimals following a ".".
		/// </summary>
		private ExcelNumberFormat CreateFormatTimeSpan(TimeSpanFormatter timeSpanFormatter)
		{
			// Left items are literal text and Right items are fields. Only the field with the
			// greatest value gets brackets, so it can exceed its normal range, e.g. "[h]" showing
			// 30 hours.
			List<Either<string, TimeSpanFormatter.TimeSpanFields>> parsedFormatString =
				timeSpanFormatter.GetParsedFormatString().ToList();
			TimeSpanFormatter.TimeSpanFields maxField =
				parsedFormatString.Where(
					t => t.IsRight).Select(t => t.Right).Max<TimeSpanFormatter.TimeSpanFields>();

			var builder = new StringBuilder();
			bool containsDays = false;
			for (int i = 0; i < parsedFormatString.Count; i++)
			{
				var field = parsedFormatString[i];
				if (field.IsLeft)
				{
					var nextField = i < parsedFormatString.Count - 1 ? parsedFormatString[i + 1] : null;
					// A literal ending in "." followed by a Fractions field with 1 to 3 decimals
					// is merged. Text before the dot is escaped, then "." plus zeros is appended
					// as seconds decimals, e.g. ".00" for two decimals.
					if (field.Left.EndsWith(".") && nextField != null && nextField.IsRight &&
						nextField.Right == TimeSpanFormatter.TimeSpanFields.Fractions &&
						timeSpanFormatter.FractionDecimals >= 1 && timeSpanFormatter.FractionDecimals <= 3)
					{
						string separator = field.Left.Substring(0, field.Left.Length - 1);
						if (separator.Length > 0)
						{
							builder.Append(ExcelDateTimeFormatTranslator.EscapeText(separator));
						}

						string previousSeconds = "." + new string('0', timeSpanFormatter.FractionDecimals);
						builder.Append(previousSeconds);
						// Because of this skip, the Fractions case below is reached only when the
						// merge conditions fail.
						i++; // Skip the fractions field, it has already been handled
					}
					else
					{
						builder.Append(ExcelDateTimeFormatTranslator.EscapeText(field.Left));
					}

					continue;
				}

				switch (field.Right)
				{
					// containsDays is passed to the resulting ExcelTimeSpanNumberFormat.
					case TimeSpanFormatter.TimeSpanFields.Days:
						builder.Append("d");
						containsDays = true;
						break;
					case TimeSpanFormatter.TimeSpanFields.Hours:
						builder.Append(maxField == TimeSpanFormatter.TimeSpanFields.Hours ? "[h]" : "h");
						break;
					case TimeSpanFormatter.TimeSpanFields.HoursWithTwoDigits:
						builder.Append(maxField == TimeSpanFormatter.TimeSpanFields.HoursWithTwoDigits ? "[hh]" : "hh");
						break;
					case TimeSpanFormatter.TimeSpanFields.Minutes:
						builder.Append(maxField == TimeSpanFormatter.TimeSpanFields.Minutes ? "[m]" : "m");
						break;
					case TimeSpanFormatter.TimeSpanFields.MinutesWithTwoDigits:
						builder.Append(maxField == TimeSpanFormatter.TimeSpanFields.MinutesWithTwoDigits ? "[mm]" : "mm");
						break;
					case TimeSpanFormatter.TimeSpanFields.Seconds:
						builder.Append(maxField == TimeSpanFormatter.TimeSpanFields.Seconds ? "[s]" : "s");
						break;
					case TimeSpanFormatter.TimeSpanFields.SecondsWithTwoDigits:
						builder.Append(maxField == TimeSpanFormatter.TimeSpanFields.SecondsWithTwoDigits ? "[ss]" : "ss");
						break;
					// Fractions without a preceding "." literal, or with more than three decimals,
					// cannot be expressed, so the whole format is dropped.
					case TimeSpanFormatter.TimeSpanFields.Fractions:
						ExcelExportReport.Log(Resources.ExcelExportReport_NumberFormatTimeSpanFractionsError);
						return null;
					default:
						throw new System.NotImplementedException(string.Format(
							"Unsupported TimeSpanFields: {0}", field.Right));
				}
			}

			// Takes an id from the same counter as CreateExcelNumberFormat but builds the time
			// span subtype carrying containsDays.
			return new ExcelTimeSpanNumberFormat((uint)this.currentOffset++, builder.ToString(), containsDays);
		}

		/// <summary>
		/// A null formatter, or a null from CreateFormat, both fall back to the built-in or default
		/// format for the data type.
		/// </summary>
		private ExcelNumberFormat CreateNumberFormat(DataType dataType, IDataFormatter formatter)
		{
			if (formatter != null)
			{
				ExcelNumberFormat excelNumberFormat = this.CreateFormat(formatter);
				if (excelNumberFormat != null)
				{
					return excelNumberFormat;
				}
			}

			return this.FromDataType(dataType);
		}
	}
}
