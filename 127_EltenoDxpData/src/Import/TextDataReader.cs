/*
 * Reads delimited text from a stream as an IDataReader, first guessing the file's layout and then
 * returning one parsed row per Read. Construction runs ReiterateHeuristics, which rewinds the
 * stream many times: it picks the separator by how evenly each candidate splits rows, decides
 * whether lines end in a trailing separator, finds type and column-name rows, and tries a short
 * list of cultures to guess each column's type. All passes share the reader's mutable state (row
 * counter, fieldValues, constantFieldCount, settings, culture), so each starts with ResetStream or
 * ResetReader to put that state back at the file start. ParseRow splits one line into raw strings;
 * the typed getters parse them lazily with the column's DataType, parser style and formatter from
 * the settings, and cache results in values until the next Read clears them. The encoding is
 * chosen once per reset from the code page setting, a byte order mark, the Windows text test or a
 * UTF-8 scan.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using log4net;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

#pragma warning disable 1591

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// The reader counts as closed until ResetStream opens a StreamReader; the IsClosed setter ties
	/// the settings' ReadOnly flag to the open state, so settings can only be changed while closed.
	/// </summary>
	internal class TextDataReader : IDataReader, IErrorProviderDataReader
	{
		#region Enums
		private enum HasQuoteCharacter
		{
			True = 0,
			False = 1,
			Unknown = 2
		}
		#endregion

		#region Classes to help find data types of columns
		/// <summary>
		/// Holds the best score so far while TestTypes compares cultures; because
		/// MaxNonStringColumns starts at -1, the first culture that examines any column always
		/// becomes the best one, and later cultures must beat it under TestIfBestCulture's ranking.
		/// </summary>
		private class BestCulture
		{
			private int selectedCulture;
			private int maxNonStringColumns = -1;
			/// <summary>
			/// Read only by the last tie-break in TestIfBestCulture, where a culture replaces the
			/// best one when more of its columns pass both the local and the invariant currency
			/// tests.
			/// </summary>
			private int minNumberInvariantAndSpecificCurrencyColumns = -1;
			private int minErrorsInSetColumns = -1;

			internal BestCulture(int selectedCulture)
			{
				this.selectedCulture = selectedCulture;
			}

			#region Properties
			internal int MaxNonStringColumns
			{
				get
				{
					return maxNonStringColumns;
				}
				set
				{
					maxNonStringColumns = value;
				}
			}

			internal int MinErrorsInSetColumns
			{
				get
				{
					return minErrorsInSetColumns;
				}
				set
				{
					minErrorsInSetColumns = value;
				}
			}

			internal int MinNumberInvariantAndSpecificCurrencyColumns
			{
				get
				{
					return minNumberInvariantAndSpecificCurrencyColumns;
				}
				set
				{
					minNumberInvariantAndSpecificCurrencyColumns = value;
				}
			}

			internal int SelectedCulture
			{
				get
				{
					return selectedCulture;
				}
				set
				{
					selectedCulture = value;
				}
			}
			#endregion
		}

		/// <summary>
		/// Tracks, for one column under one culture, which data types every value seen so far still
		/// parses as. Tests only ever clear flags, so a type survives only if no tested value
		/// rejected it. TestPossibleTypes narrows the flags for columns without a set type, and
		/// TestAssumedCulture checks a culture against types that are already set.
		/// </summary>
		private class ColumnTypeGuesser
		{
			#region Fields
			private CultureInfo culture;
			/// <summary>
			/// Candidate date patterns for this column; TestPossibleTypes removes every pattern a
			/// value fails, so only patterns that all values so far matched remain.
			/// </summary>
			private List<string> dateTimePatterns;
			private TextDataReader reader;
			private int columnIndex;
			private bool possibleDouble;
			private bool possibleInt;
			private bool possibleDateTime;
			private bool possibleDate;
			private bool possibleTime;
			private bool possibleCurrency;
			private bool possiblePercent;
			private bool possibleBoolean;
			private bool possibleLongInt;
			private bool possibleTimeSpan;
			private bool possibleFloat;
			/// <summary>
			/// Stays true until a non-empty value other than NULL, NA or N/A is tested; SetTypes
			/// turns an all-null column into String.
			/// </summary>
			private bool allNulls;

			/// <summary>
			/// Parallel to invariantCurrencyCultureNames: index i pairs a currency symbol with the
			/// culture whose name is stored for it, and possibleInvariantCurrency keeps one flag
			/// per pair.
			/// </summary>
			private static readonly string[] invariantCurrencySymbols = new string[] { "€", "$", "¥", "£" };
			private static readonly string[] invariantCurrencyCultureNames = new string[] { "fr-FR", "en-US", "ja-JP", "en-GB" };
			private EvaluateBoolanFormatter evaluateBooleanFormatter;
			private EvaluateTimeSpanFormatter evaluateTimeSpanFormatter;

			/// <summary>
			/// Seed for testDT before parsing; TryParseExact always writes its out value, so the
			/// later date and time checks read either the parsed result or DateTime.MinValue after
			/// a failure.
			/// </summary>
			private static DateTime dummyTestDateTime = new DateTime(2, 2, 2, 1, 1, 1);
			#endregion

			#region Constructors
			/// <summary>
			/// Starts with every type flag set, so values can only rule types out.
			/// </summary>
			internal ColumnTypeGuesser(TextDataReader reader, int columnIndex, CultureInfo culture)
				: this(reader, columnIndex, culture, true) { }

			/// <summary>
			/// One flag per entry of invariantCurrencySymbols; the field initialiser sizes the
			/// array before the constructor body sets each element to preset.
			/// </summary>
			private bool[] possibleInvariantCurrency = new bool[invariantCurrencySymbols.Length];

			/// <summary>
			/// preset gives the start value of every flag: true when values should rule types out,
			/// false when the caller then switches on only the flags it wants tested, as
			/// TestCultures and TestTypes do. The pattern list joins the culture's own date
			/// patterns with the fixed additional patterns.
			/// </summary>
			internal ColumnTypeGuesser(TextDataReader reader, int columnIndex, CultureInfo culture, bool preset)
			{
				this.reader = reader;
				this.culture = culture;
				dateTimePatterns = new List<string>(CultureFactory.GetDateTimePatterns(this.culture));
				dateTimePatterns.AddRange(additionalDateTimePatterns);
				evaluateBooleanFormatter = new EvaluateBoolanFormatter();
				evaluateTimeSpanFormatter = new EvaluateTimeSpanFormatter();
				this.columnIndex = columnIndex;
				possibleDouble = preset;
				possibleInt = preset;
				possibleDateTime = preset;
				possibleDate = preset;
				possibleTime = preset;
				possibleCurrency = preset;
				possiblePercent = preset;
				possibleBoolean = preset;
				possibleLongInt = preset;
				possibleTimeSpan = preset;
				possibleFloat = preset;
				allNulls = preset;
				for (int i = 0; i < possibleInvariantCurrency.Length; i++)
				{
					possibleInvariantCurrency[i] = preset;
				}
			}
			#endregion

			#region Properties
			internal bool PossibleDouble
			{
				get
				{
					return possibleDouble;
				}
				set
				{
					possibleDouble = value;
				}
			}

			internal bool PossibleInt
			{
				get
				{
					return possibleInt;
				}
				set
				{
					possibleInt = value;
				}
			}

			internal bool PossibleDateTime
			{
				get
				{
					return possibleDateTime;
				}
				set
				{
					possibleDateTime = value;
				}
			}

			internal bool PossibleDate
			{
				get
				{
					return possibleDate;
				}
				set
				{
					possibleDate = value;
				}
			}

			internal bool PossibleTime
			{
				get
				{
					return possibleTime;
				}
				set
				{
					possibleTime = value;
				}
			}

			internal bool PossibleCurrency
			{
				get
				{
					return possibleCurrency;
				}
				set
				{
					possibleCurrency = value;
				}
			}

			internal bool PossibleBoolean
			{
				get
				{
					return possibleBoolean;
				}
				set
				{
					possibleBoolean = value;
				}
			}

			internal bool PossibleLongInt
			{
				get
				{
					return possibleLongInt;
				}
				set
				{
					possibleLongInt = value;
				}
			}

			internal bool PossibleTimeSpan
			{
				get
				{
					return possibleTimeSpan;
				}
				set
				{
					possibleTimeSpan = value;
				}
			}

			internal bool PossibleFloat
			{
				get
				{
					return possibleFloat;
				}

				set
				{
					possibleFloat = value;
				}
			}

			/// <summary>
			/// True while any symbol is still possible; setting it writes the same value to every
			/// per-symbol flag.
			/// </summary>
			internal bool PossibleInvariantCurrency
			{
				get
				{
					foreach (bool b in possibleInvariantCurrency)
					{
						if (b)
						{
							return true;
						}
					}

					return false;
				}

				set
				{
					for (int i = 0; i < possibleInvariantCurrency.Length; i++)
					{
						possibleInvariantCurrency[i] = value;
					}
				}
			}

			/// <summary>
			/// Returns the culture name of the first symbol still possible, in array order, or null
			/// when none is left; if values fit two symbols, the earlier entry wins.
			/// </summary>
			internal string InvariantCurrencyCultureName
			{
				get
				{
					for (int i = 0; i < possibleInvariantCurrency.Length; i++)
					{
						if (possibleInvariantCurrency[i])
						{
							return invariantCurrencyCultureNames[i];
						}
					}

					return null;
				}
			}

			internal bool PossiblePercent
			{
				get
				{
					return possiblePercent;
				}
				set
				{
					possiblePercent = value;
				}
			}

			internal bool AllNulls
			{
				get
				{
					return allNulls;
				}
				set
				{
					allNulls = value;
				}
			}

			/// <summary>
			/// Used for culture scoring; only the date, double, int, local currency, invariant
			/// currency and percent flags count here, so boolean, time span, long and float guesses
			/// do not make a culture score higher.
			/// </summary>
			internal bool IsNonString
			{
				get
				{
					return AllNulls == false &&
						(possibleDateTime ||
						possibleDouble ||
						possibleInt ||
						possibleCurrency ||
						PossibleInvariantCurrency ||
						possiblePercent);
				}
			}

			internal BooleanFormatter MostProbableBooleanFormatter
			{
				get
				{
					return evaluateBooleanFormatter.MostProbableFormatter;
				}
			}

			internal EvaluateBoolanFormatter EvaluateBoolanFormatter
			{
				get
				{
					return evaluateBooleanFormatter;
				}
			}

			internal TimeSpanFormatter MostProbableTimeSpanFormatter
			{
				get
				{
					return evaluateTimeSpanFormatter.MostProbableFormatter;
				}
			}

			internal EvaluateTimeSpanFormatter EvaluateTimeSpanFormatter
			{
				get
				{
					return evaluateTimeSpanFormatter;
				}
			}
			#endregion

			/// <summary>
			/// Clones the culture so that swapping in each candidate symbol leaves the caller's
			/// culture unchanged. A symbol stays possible only if the trimmed value has no line
			/// break, parses with NumberStyles.Currency using that symbol, and contains the symbol,
			/// so a plain number such as 12.5 clears every symbol.
			/// </summary>
			internal void TestInvariantCurrencies(string value, CultureInfo culture, bool valueContainsNoNewlines)
			{
				culture = (CultureInfo)culture.Clone();
				value = value.Trim();

				for (int i = 0; i < possibleInvariantCurrency.Length; i++)
				{
					if (possibleInvariantCurrency[i])
					{
						culture.NumberFormat.CurrencySymbol = invariantCurrencySymbols[i];
						double result;
						possibleInvariantCurrency[i] = valueContainsNoNewlines &&
							double.TryParse(value, NumberStyles.Currency, culture, out result) &&
							value.ContainsOrdinal(invariantCurrencySymbols[i]);
					}
				}
			}

			/// <summary>
			/// Accepts a value with exactly one percent symbol that sits before all digits or after
			/// all digits, removes the symbol, parses the rest and divides by 100. Example in
			/// en-US: "12.5%" has digits only before the sign, parses to 12.5 and returns 0.125;
			/// "1%2" is rejected because digits sit on both sides, and "5%%" because the symbol
			/// occurs twice.
			/// </summary>
			public static bool TryParsePercent(string s, NumberStyles style, CultureInfo provider, out double result)
			{
				string percentSymbol = provider.NumberFormat.PercentSymbol;
				int percentIndex = s.IndexOf(percentSymbol, StringComparison.InvariantCulture);

				if (percentIndex > -1 && s.LastIndexOf(percentSymbol, StringComparison.InvariantCulture) == percentIndex)
				{
					char[] digits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
					int firstDigitIndex = s.IndexOfAny(digits);
					int lastDigitIndex = s.LastIndexOfAny(digits);
					if ((firstDigitIndex < percentIndex && lastDigitIndex < percentIndex) ||
						(firstDigitIndex > percentIndex && lastDigitIndex > percentIndex))
					{
						if (double.TryParse(s.ReplaceOrdinal(percentSymbol, string.Empty), style, provider, out result))
						{
							result /= 100;
							return true;
						}
					}
				}

				result = 0;
				return false;
			}

			/// <summary>
			/// Checks one cell of the current row against a culture. A cached value or an empty
			/// cell passes. Boolean and TimeSpan columns are scored through this guesser's
			/// formatter counters. Other types are parsed with the set type, which also caches the
			/// result and records a failure in invalidValues; a cell that fails still passes when
			/// it fits one of the percent or currency tests that are still enabled.
			/// </summary>
			internal bool TestAssumedCulture(CultureInfo testCulture, int column)
			{
				object foundValue;

				if (reader.TryGetCachedValue(column, out foundValue))
				{
					//value is already parsed, no need to do it again.
					return true;
				}
				else
				{
					string value = reader.GetFieldValue(column);
					if (value == null)
					{
						return true;
					}

					int indexInFile = reader.GetIndexInFile(column);
					DataType dataType = reader.Settings.GetDataType(indexInFile);
					if (dataType == DataType.Boolean)
					{
						return this.evaluateBooleanFormatter.TryConvertToBoolean(value);
					}

					if (dataType == DataType.TimeSpan)
					{
						return this.evaluateTimeSpanFormatter.TryConvertToTimeSpan(value);
					}

					if (!reader.TryGetValueAsSetType(value, dataType, column, culture, out foundValue))
					{
						string v = reader.GetFieldValue(column);
						AllNulls = false;

						//Only run these tests if value fails.
						bool lastTry = false;

						// Each enabled test overwrites lastTry, so the result is that of the last
						// enabled test among percent, local currency and invariant currency, not a
						// combination of them.
						if (PossiblePercent)
						{
							double s;
							lastTry = PossiblePercent = TryParsePercent(v, NumberStyles.Float, testCulture, out s);
						}
						if (PossibleCurrency)
						{
							double result;
							bool possibleCurrency = double.TryParse(v, NumberStyles.Currency, testCulture, out result) &&
								v.ContainsOrdinal(testCulture.NumberFormat.CurrencySymbol);
							lastTry = PossibleCurrency = possibleCurrency;
						}
						if (PossibleInvariantCurrency)
						{
							TestInvariantCurrencies(v, testCulture, v.IndexOf('\r') < 0 && v.IndexOf('\n') < 0);
							lastTry = PossibleInvariantCurrency;
						}
						return lastTry;
					}
					else
					{
						//value is parsed successfully
						//Also, this is not a string, no need to test the next type
						if (foundValue != null)
						{
							// A non-null parse with the set type shows the column holds data of
							// that type, so the percent and currency alternatives are dropped for
							// the following rows.
							PossibleInvariantCurrency = PossibleCurrency = PossiblePercent = AllNulls = false;
						}
						return true;
					}
				}
			}

			/// <summary>
			/// Narrows the flags with one cell of the current row. The cell is first read through
			/// reader.TryGetValue, so empty cells, whitespace-only cells and the null descriptor
			/// return early and leave every flag unchanged. value is the raw text read by the
			/// caller and is what the date, currency, percent, boolean and time span tests parse.
			/// </summary>
			internal void TestPossibleTypes(string value)
			{
				object type = null;
				if (!reader.TryGetValue(columnIndex, culture, out type))
				{
					return;
				}
				if (type == null)
				{
					return;
				}

				// hasNewline is true only when the value holds no CR or LF; every test below
				// requires it, so a quoted cell with a line break inside rules out all non-string
				// types.
				bool hasNewline = true;
				if (value.IndexOf('\r') >= 0 || value.IndexOf('\n') >= 0)
				{
					hasNewline = false;
				}

				// Common string values are not tried as any type other than string.
				// Common values: NULL, NA, N/A
				bool isCommonValue = false;
				// Only string results are compared with the common null words; the compare trims
				// and ignores case, so " n/a " counts.
				string valueAsString = type as string;
				if (valueAsString != null && new string[] { "NULL", "NA", "N/A" }.Any(s => string.Equals(s, valueAsString.Trim(), StringComparison.OrdinalIgnoreCase)))
				{
					isCommonValue = true;
				}

				// Any other non-empty cell shows the column holds data.
				if (AllNulls && !isCommonValue)
				{
					AllNulls = false;
				}

				if (PossibleInt && !isCommonValue)
				{
					int parsed;
					PossibleInt = hasNewline && reader.TryGetInt32(columnIndex, culture, out parsed);
				}

				if (PossibleDouble && !isCommonValue)
				{
					double parsed;
					PossibleDouble = hasNewline && reader.TryGetDouble(columnIndex, culture, out parsed);
				}

				// Unlike the number tests, the date test also runs for NULL, NA and N/A, so such a
				// cell clears the date flags unless some pattern accepts it.
				if (PossibleDateTime)
				{
					if (!hasNewline)
					{
						PossibleDateTime = false;
					}
					else
					{
						DateTime testDT = dummyTestDateTime;

						// Patterns that reject this value are dropped for good, so later values
						// are only tried against patterns that all earlier values matched. Once
						// one pattern is left the list is no longer pruned; if a value then fails
						// it, PossibleDateTime turns false through the branch below.
						if (dateTimePatterns.Count > 1)
						{
							dateTimePatterns.RemoveAll(format => !DateTime.TryParseExact(
								value,
								format,
								culture,
								DateTimeStyles.AllowLeadingWhite |
									DateTimeStyles.AllowTrailingWhite |
									DateTimeStyles.AllowInnerWhite |
									DateTimeStyles.NoCurrentDateDefault |
									DateTimeStyles.AssumeLocal,
								out testDT));
						}

						if (dateTimePatterns.Count == 0)
						{
							PossibleDateTime = false;
						}
						else if (dateTimePatterns.Count == 1)
						{
							PossibleDateTime = DateTime.TryParseExact(
								value,
								dateTimePatterns[0],
								culture,
								DateTimeStyles.AllowLeadingWhite |
									DateTimeStyles.AllowTrailingWhite |
									DateTimeStyles.AllowInnerWhite |
									DateTimeStyles.NoCurrentDateDefault |
									DateTimeStyles.AssumeLocal,
								out testDT);
						}
						else
						{
							PossibleDateTime = DateTime.TryParseExact(
								value,
								dateTimePatterns.ToArray(),
								culture,
								DateTimeStyles.AllowLeadingWhite |
									DateTimeStyles.AllowTrailingWhite |
									DateTimeStyles.AllowInnerWhite |
									DateTimeStyles.NoCurrentDateDefault |
									DateTimeStyles.AssumeLocal,
								out testDT);
						}
						// A date-only column needs a midnight time, and the value must give the
						// same day when parsed again without NoCurrentDateDefault; for a time-only
						// string that second parse fills in today's date instead of year 1, so
						// "00:00" is not taken as a date.
						if (PossibleDateTime && PossibleDate)
						{
							PossibleDate = (testDT.Hour == 0 && testDT.Minute == 0 && testDT.Second == 0 && testDT.Millisecond == 0);
							if (PossibleDate)
							{
								DateTime date;
								if (dateTimePatterns.Count == 1)
								{
									PossibleDate = DateTime.TryParseExact(
										value,
										dateTimePatterns[0],
										culture,
										DateTimeStyles.AllowLeadingWhite |
											DateTimeStyles.AllowTrailingWhite |
											DateTimeStyles.AllowInnerWhite |
											DateTimeStyles.AssumeLocal,
										out date);
								}
								else
								{
									PossibleDate = DateTime.TryParseExact(
										value,
										dateTimePatterns.ToArray(),
										culture,
										DateTimeStyles.AllowLeadingWhite |
											DateTimeStyles.AllowTrailingWhite |
											DateTimeStyles.AllowInnerWhite |
											DateTimeStyles.AssumeLocal,
										out date);
								}

								if (PossibleDate)
								{
									//check that time can be ignored
									PossibleDate = date.Date == testDT.Date;
								}
							}
						}
						// A time-only column is recognised by the parsed date staying at year 1,
						// January 1, which NoCurrentDateDefault gives when the string has no date
						// part.
						if (PossibleDateTime && PossibleTime)
						{
							PossibleTime = testDT.Year == 1 && testDT.Month == 1 && testDT.Day == 1;
						}
					}
				}

				// Local currency needs the culture's currency symbol in the text, so plain numbers
				// pass the double test but fail this one.
				if (PossibleCurrency && !isCommonValue)
				{
					double parsed;
					PossibleCurrency = hasNewline && double.TryParse(
						value,
						NumberStyles.Currency,
						culture,
						out parsed) &&
						value.ContainsOrdinal(culture.NumberFormat.CurrencySymbol);
				}

				if (PossiblePercent && !isCommonValue)
				{
					double parsed;
					PossiblePercent = hasNewline && TryParsePercent(value, NumberStyles.Float, culture, out parsed);
				}

				if (PossibleLongInt && !isCommonValue)
				{
					long parsed;
					PossibleLongInt = hasNewline && reader.TryGetInt64(columnIndex, culture, out parsed);
				}

				// Every time span formatter that parses the value gains a count, which later picks
				// MostProbableTimeSpanFormatter; like the date test, this runs for NULL-like cells
				// too.
				if (PossibleTimeSpan)
				{
					PossibleTimeSpan = hasNewline;
					if (PossibleTimeSpan && value != null)
					{
						PossibleTimeSpan = this.evaluateTimeSpanFormatter.TryConvertToTimeSpan(value);
					}
				}

				// Boolean is tried against every known true/false display pair, and each accepting
				// pair is counted for MostProbableBooleanFormatter.
				if (PossibleBoolean && !isCommonValue)
				{
					possibleBoolean = hasNewline;
					if (possibleBoolean && value != null)
					{
						PossibleBoolean = this.evaluateBooleanFormatter.TryConvertToBoolean(value);
					}
				}

				if (PossibleFloat && !isCommonValue)
				{
					float parsed;
					PossibleFloat = hasNewline && reader.TryGetFloat(columnIndex, culture, out parsed);
				}

				// Invariant currencies are tested last and, unlike the number blocks above, also
				// for NULL, NA and N/A.
				TestInvariantCurrencies(value, culture, hasNewline);
			}
		}

		/// <summary>
		/// Scores each true/false display pair of BooleanFormatter by how many values it parses. A
		/// single formatter is reused by switching its DisplayValue, so MostProbableFormatter
		/// returns that shared instance set to the best pair.
		/// </summary>
		private class EvaluateBoolanFormatter
		{
			private BooleanFormatter formatter;
			private List<int> validConversions;
			private List<BooleanFormatter.TrueFalseDisplayValues> displayValues;

			public EvaluateBoolanFormatter()
			{
				formatter = (BooleanFormatter)DataType.Boolean.CreateLocalizedFormatter();
				validConversions = new List<int>();
				displayValues = new List<BooleanFormatter.TrueFalseDisplayValues>();
				foreach (BooleanFormatter.TrueFalseDisplayValues displayValue in BooleanFormatter.ValidDisplayValues)
				{
					validConversions.Add(0);
					displayValues.Add(displayValue);
				}
			}

			/// <summary>
			/// Tries the value with every pair and returns true if any accepted it; each accepting
			/// pair is counted, so one value can count for several pairs.
			/// </summary>
			public bool TryConvertToBoolean(string str)
			{
				bool success = false;
				for (int i = 0; i < displayValues.Count; i++)
				{
					this.formatter.DisplayValue = displayValues[i];
					bool tempValue;
					if (this.formatter.TryParse(str, out tempValue))
					{
						validConversions[i] = validConversions[i] + 1;
						success = true;
					}
				}
				return success;
			}

			/// <summary>
			/// Picks the first pair with the highest count, since a later pair must be strictly
			/// greater to replace it. With no values counted the first pair still wins because 0 is
			/// greater than -1, so DefaultDisplayValue is used only when there are no pairs at all.
			/// </summary>
			public BooleanFormatter MostProbableFormatter
			{
				get
				{
					int maxConverts = -1;
					BooleanFormatter.TrueFalseDisplayValues bestValue = BooleanFormatter.DefaultDisplayValue;
					for (int i = 0; i < validConversions.Count; i++)
					{
						if (validConversions[i] > maxConverts)
						{
							maxConverts = validConversions[i];
							bestValue = displayValues[i];
						}
					}

					this.formatter.DisplayValue = bestValue;
					return this.formatter;
				}
			}
		}

		/// <summary>
		/// Same scoring as for booleans, but with a separate formatter for each parse string in
		/// TimeSpanFormatter.ParseStrings.
		/// </summary>
		private class EvaluateTimeSpanFormatter
		{
			private List<TimeSpanFormatter> formatters;
			private List<int> validConversions;
			public EvaluateTimeSpanFormatter()
			{
				formatters = new List<TimeSpanFormatter>();
				validConversions = new List<int>();

				foreach (string formatString in TimeSpanFormatter.ParseStrings)
				{
					validConversions.Add(0);
					TimeSpanFormatter formatter = (TimeSpanFormatter)DataType.TimeSpan.CreateLocalizedFormatter();
					formatter.FormatString = formatString;
					formatters.Add(formatter);
				}
			}

			public bool TryConvertToTimeSpan(string str)
			{
				bool success = false;
				for (int i = 0; i < formatters.Count; i++)
				{
					TimeSpan tempValue;
					if (formatters[i].TryParse(str, out tempValue))
					{
						validConversions[i] = validConversions[i] + 1;
						success = true;
					}
				}
				return success;
			}

			/// <summary>
			/// Returns the first formatter with the highest count; a fresh localized formatter is
			/// created only when there are no parse strings.
			/// </summary>
			public TimeSpanFormatter MostProbableFormatter
			{
				get
				{
					int maxConverts = -1;
					TimeSpanFormatter bestFormatter = null;
					for (int i = 0; i < validConversions.Count; i++)
					{
						if (validConversions[i] > maxConverts)
						{
							maxConverts = validConversions[i];
							bestFormatter = formatters[i];
						}
					}

					return bestFormatter ?? (TimeSpanFormatter)DataType.TimeSpan.CreateLocalizedFormatter();
				}
			}
		}
		#endregion

		#region Fields
		/// <summary>
		/// While closed, Read returns false and GetFieldValue returns null; ResetStream opens the
		/// reader and ResetReader or Close set this back.
		/// </summary>
		private bool isClosed = true; // just as for SqlDataReader
		/// <summary>
		/// While true, GetIndexInFile maps reader indexes one to one to file columns, because
		/// ignored-column offsets are not applied during guessing.
		/// </summary>
		private bool isDuringSetup = true; //if parser is correctly set up, this scout is set to false

		/// <summary>
		/// Counts non-blank lines read since the last reset; after a row is read it is one more
		/// than that row's zero-based index, hence the row - 1 lookups in IgnoreRows,
		/// ColumnNameRows and TypesRow.
		/// </summary>
		private int row; //number of rows parsed, -1
		/// <summary>
		/// Candidates tried by GuessSeparator, filled in InitialSettings.
		/// </summary>
		private readonly List<string> separators = new List<string>(4);
		/// <summary>
		/// Set by Next when the file ended inside an open quote; ClearAll then guesses the
		/// separator again with quote handling off.
		/// </summary>
		private bool badQuote;

		//fields and constant field count
		private bool setConstantFieldCount;
		/// <summary>
		/// Column count the reader reports, -1 while unknown; the separator tests set it to the
		/// largest field count among the sampled rows.
		/// </summary>
		private int constantFieldCount = -1;
		/// <summary>
		/// Fields in the last parsed row; Next sets it to 1 for a comment, ignored or pre-start
		/// row.
		/// </summary>
		private int fieldCount;
		/// <summary>
		/// Raw text of the current row by file column, null entries being empty cells.
		/// </summary>
		private List<string> fieldValues;
		/// <summary>
		/// Columns of the current row that failed to parse with their set type; Next clears it and
		/// GetError reads it.
		/// </summary>
		private IList<int> invalidValues = new List<int>();
		/// <summary>
		/// Per-row cache of parsed values by reader column, cleared on each successful Read; a null
		/// slot means not parsed yet or parsed as empty, so empty cells are parsed again on each
		/// access.
		/// </summary>
		private object[] values;

		private StringBuilder cellBuilder = new StringBuilder();
		private TextReader reader;

		/// <summary>
		/// Upper bound on rows sampled by each guessing pass.
		/// </summary>
		private const int MaxLaps = 500;
		private Encoding encoding;
		private bool isInsideQuote; //set after EOF is reached, if EOF is inside a quote
		private bool endOfFileReached;
		private bool firstRead = true;
		/// <summary>
		/// Raw text of the current row when it is a comment, ignored, short or before the start
		/// row; ParseRow sets it to an empty string for ordinary rows.
		/// </summary>
		private string ignoredRow;
		/// <summary>
		/// When true, Read also returns comment, ignored and short rows, and GetIndexInFile adds no
		/// column offset.
		/// </summary>
		private bool returnAllRowsAndColumns;

		/// <summary>
		/// Field count of each sampled row in file order from the chosen separator's test;
		/// TrimSingleColumns marks rows with too few fields as ignored.
		/// </summary>
		private int[] fieldList;

		/// <summary>
		/// Maps a column index to its trimmed, lower-case name, while columnNameDictionary maps the
		/// name back; ValidateColumnName checks both to keep names unique, and puts the names of
		/// columns in IgnoreColumns in columnNameListNotIncluded instead.
		/// </summary>
		private Dictionary<int, string> columnNameList;
		private Dictionary<string, int> columnNameDictionary;
		private Dictionary<int, string> columnNameListNotIncluded; //Column names that are defined but not used, ie column 10 defined but there are only 9 columns
		/// <summary>
		/// Final name per file column, with repeats renamed by ValidateColumnName; rebuilt by
		/// ParseHeaders only when name rows exist.
		/// </summary>
		private string[] uniqueColumnNames;

		private TextDataReaderSettings settings;
		/// <summary>
		/// Names joined from the name rows before repeats are renamed; GetExternalName returns
		/// these values.
		/// </summary>
		private string[] columnNames;

		/// <summary>
		/// Culture used by every typed getter; ChangeCulture replaces it when the settings' culture
		/// name changes.
		/// </summary>
		private CultureInfo culture;
		#endregion

		#region Constructors
		/// <summary>
		/// Only sets defaults; no stream is attached and the reader stays closed.
		/// </summary>
		public TextDataReader()
		{
			InitialSettings();
		}

		public TextDataReader(Stream stream)
			: this(stream, false)
		{
		}

		/// <summary>
		/// Runs the full guess with culture guessing on; every pass seeks back to the start, so the
		/// stream is first passed through SeekableStream.MakeSeekable.
		/// </summary>
		public TextDataReader(Stream stream, bool allRowsAndColumns)
		{
			using (Timing.BeginBlock("TextDataReader.ctor2"))
			{
				InitialSettings();
				ReiterateHeuristics(SeekableStream.MakeSeekable(stream, "sst"), ResetLevel.ClearAll, true, allRowsAndColumns);
			}
		}

		/// <summary>
		/// Works on a clone of the given settings, so guessing never changes the caller's object,
		/// and uses ResetLevel.None so the stored separator is kept; the culture is guessed only
		/// when the settings name none. A null readerSettings leaves the defaults from
		/// InitialSettings.
		/// </summary>
		public TextDataReader(Stream stream, TextDataReaderSettings readerSettings, bool allRowsAndColumns)
		{
			using (Timing.BeginBlock("TextDataReader.ctor3"))
			{
				InitialSettings();

				if (readerSettings != null)
				{
					settings = readerSettings.Clone();
				}

				if (string.IsNullOrEmpty(settings.CultureName) == false && settings.CultureName != culture.Name)
				{
					culture = CultureFactory.CreateCulture(settings.CultureName); // fixed/system default
				}
				settings.CultureChanged += ChangeCulture;

				ReiterateHeuristics(SeekableStream.MakeSeekable(stream, "sst"), ResetLevel.None, string.IsNullOrEmpty(settings.CultureName), allRowsAndColumns);

				if (settings.TypesRow < 0 && readerSettings != null)
				{
					//Types from a named column are not added to the settings since they may or may not exist in the new file.
					//Try to add them here
					Dictionary<string, DataType> dataTypes = readerSettings.DataTypesGivenName;
					if (dataTypes != null)
					{
						if (uniqueColumnNames != null)
						{
							// Types are matched by unique header name, so a column that moved to
							// another position in the new file still gets the type stored for its
							// name.
							for (int columnIndex = 0; columnIndex < uniqueColumnNames.Length; columnIndex++)
							{
								if (dataTypes.ContainsKey(uniqueColumnNames[columnIndex]))
								{
									settings.SetDataType(columnIndex, dataTypes[uniqueColumnNames[columnIndex]]);
								}
							}
						}
					}
				}
			}
		}
		#endregion

		#region Properties
		//IDataReader properties
		public int Depth
		{
			get
			{
				return 0; //inner quasi-data reader doesn't support nested readers
			}
		}

		public bool IsClosed
		{
			get
			{
				return isClosed;
			}
			private set
			{
				isClosed = value;
				settings.ReadOnly = value == false; //You are not allowed to change the reader settings unless the reader is closed.
			}
		}

		public int RecordsAffected
		{
			get
			{
				return -1; //Since this is a non-updating read only reader, this property returns -1.
			}
		}

		/// <summary>
		/// Subtracts the ignored columns unless all columns are returned. Example:
		/// constantFieldCount 5 with two ignored columns gives 3. While the count is unknown, the
		/// last row's fieldCount is used instead, clamped to 0.
		/// </summary>
		public int FieldCount
		{
			get
			{
				int offset = 0;
				if (returnAllRowsAndColumns == false)
				{
					offset = settings.IgnoreColumns.Count;
				}
				if (constantFieldCount > 0)
				{
					return constantFieldCount - offset;
				}
				else
				{
					int fieldCountWithoutOffset = fieldCount - offset;
					if (fieldCountWithoutOffset < 0)
					{
						return 0;
					}
					return fieldCountWithoutOffset;
				}
			}
		}

		/// <summary>
		/// When set, Next takes the first data row's field count as constantFieldCount if that is
		/// still -1.
		/// </summary>
		public bool CalculateFieldCount
		{
			get
			{
				return setConstantFieldCount;
			}
			set
			{
				setConstantFieldCount = value;
			}
		}

		public CultureInfo Culture
		{
			get
			{
				return culture;
			}
		}

		/// <summary>
		/// Rows are classified only in all-rows mode; otherwise every row is a DataRow. The checks
		/// run in order, so a row that is both ignored and a name row reports IgnoredRow, and the
		/// comment check catches any other row that has raw text, including short rows joined up by
		/// Read.
		/// </summary>
		public RowType RowType
		{
			get
			{
				if (isClosed)
				{
					return RowType.DataRow;
				}

				if (this.returnAllRowsAndColumns)
				{
					if (settings.StartReadingRow > row)
					{
						return RowType.BeforeStartRow; //If row is before starting row
					}
					else if (settings.IgnoreRows.Contains(row - 1))
					{
						return RowType.IgnoredRow; //If row is listed in ignoredRows
					}
					else if (settings.IgnoreRows.Contains(row - 1) == false && string.IsNullOrEmpty(ignoredRow) == false)
					{
						return RowType.CommentRow; //If row is a comment
					}
					else if (settings.ColumnNameRows.Contains(row - 1))
					{
						return RowType.NameRow; //If row is listed in nameRows
					}
					else if (settings.TypesRow.Equals(row - 1))
					{
						return RowType.TypesRow; //If row is defined as containing column definitions using settings.TypesRow
					}
				}

				return RowType.DataRow; //The row is a DataRow
			}
		}

		/// <summary>
		/// Raw text of a comment, ignored or short row, or an empty string or null for an ordinary
		/// row.
		/// </summary>
		public string RawLine
		{
			get
			{
				return this.ignoredRow;
			}
		}

		public TextDataReaderSettings Settings
		{
			get
			{
				return settings;
			}
		}

		/// <summary>
		/// Falls back to the default encoding until ResetStream has detected one.
		/// </summary>
		public Encoding Encoding
		{
			get
			{
				if (this.encoding == null)
				{
					return GetDefaultEncoding();
				}

				return this.encoding;
			}
		}

		private static Encoding GetDefaultEncoding()
		{
			// Return UTF8 instead of ANSI (default) if ANSI is the same as UTF8 on the box
			Encoding defaultEncodingOnBox = Encoding.Default;
			if (defaultEncodingOnBox.CodePage == Encoding.UTF8.CodePage)
			{
				return Encoding.UTF8;
			}

			return defaultEncodingOnBox;
		}

		/// <summary>
		/// Compares the type name as text for each visible column, looked up by its file column.
		/// </summary>
		public bool HasUndefinedTypes
		{
			get
			{
				for (int i = 0; i < this.FieldCount; i++)
				{
					int indexInFile = GetIndexInFile(i);
					if ("Undefined" == this.settings.GetDataTypeName(indexInFile))
					{
						return true;
					}
				}

				return false;
			}
		}
		#endregion

		#region Indexers
		//IDataReader indexers
		public object this[int i]
		{
			get
			{
				return GetValue(i);
			}
		}

		public object this[string name]
		{
			get
			{
				return this[GetOrdinal(name)];
			}
		}
		#endregion

		#region IDataReaderMethods
		/// <summary>
		/// Runs the guesses the given level asks for inside a progress subtask, then rewinds with
		/// header parsing so the reader is open at the first data row. isDuringSetup is true
		/// throughout, so column indexes equal file indexes. fields and o carry separator-test
		/// results into RetryTypes and SetStoredSeparator, and laps is shared by the type passes.
		/// </summary>
		public void ReiterateHeuristics(Stream stream, ResetLevel level, bool guessCulture, bool allRowsAndCols)
		{
			ProgressService.CurrentProgress.ExecuteSubtask(Properties.Resources.ProgressTitle_TextDataReader_PerformingHeuristics,
				() =>
				{
					using (Timing.BeginBlock("TextDataReader.ReiterateHeuristics"))
					{
						List<int> fields = new List<int>();
						object o = new object();
						int laps = MaxLaps;
						this.isDuringSetup = true;
						switch (level)
						{
							// Full guess in the needed order: separator first, since the trailing
							// separator, header and type passes all split rows with it.
							case ResetLevel.ClearAll:
								GuessSeparator(stream); //settings.HasTrailingSeparator is set for the best separator
								if (this.badQuote)
								{
									this.settings.HasQuoteChar = false;
									GuessSeparator(stream); // second try, no quotes
									this.badQuote = false;
								}
								GuessTrailingSeparator(stream); //guess has trailing separator if it's not already set.
								GuessHeaders(stream);
								break;
							// Rebuilds settings keeping only code page, culture and separator, and
							// subscribes ChangeCulture on the new object; ClearAllSettings clears
							// the encoding so ResetStream detects it again.
							case ResetLevel.Encoding:
								int cp = this.settings.CodePage;
								string cultureName = this.settings.CultureName;
								string separator = this.settings.Separator;
								this.settings = new TextDataReaderSettings();
								this.settings.CultureChanged += ChangeCulture;
								this.settings.CodePage = cp;
								this.settings.CultureName = cultureName;
								this.settings.Separator = separator;
								ClearAllSettings(stream);
								GuessTrailingSeparator(stream); //guess has trailing separator
								GuessHeaders(stream); //try to find column names using stored separator and stored culture
								break;
							// Types and names are cleared and the headers found again from the new
							// start row.
							case ResetLevel.StartRow:
								RetryTypes(stream, guessCulture, ref fields, ref o);
								GuessHeaders(stream);
								break;
							// Clearing the culture name lets GetTestCultures offer the thread
							// culture and en-US again besides the current culture.
							case ResetLevel.Separator:
								this.settings.CultureName = string.Empty;
								ClearAllSettings(stream);
								GuessTrailingSeparator(stream); //guess has trailing separator
								GuessHeaders(stream); //try to find column names using new separator, keeping old culture
								break;
							case ResetLevel.Type:
								RetryTypes(stream, guessCulture, ref fields, ref o);
								GuessTypes(stream, ref laps);

								//If the NumberStyles for the 'Change type' dialog box has not been set by the user,
								//the isDuringSetup flag will be set to false too soon in the 'if' statement below, therefore
								//we have inserted the line below to make sure that the 'Change type' dialog box has a
								//chance to set the NumberStyles correctly.
								isDuringSetup = isDuringSetup == false;
								break;
							// Existing settings are kept: the stored separator gives the field
							// count and the column names are read again; the culture is guessed
							// only if asked, after clearing its name so every candidate is tried.
							case ResetLevel.None:
								//settings previously existing have been kept, set separator.
								SetStoredSeparator(stream, ref fields, ref o);

								settings.ClearColumnNames(false); //just the names changes, the guessed setting are ok
								if (guessCulture)
								{
									ResetReader();
									settings.CultureName = string.Empty;
									ResetStream(stream, true);
									GuessCulture(stream, ref laps);
								}
								break;
							case ResetLevel.GuessHeaders:
								GuessHeaders(stream);
								break;
						}
						// Headers are parsed once for the final mode; in all-rows mode the stream
						// is then rewound without header parsing so Read starts at the first line,
						// name and type rows included.
						this.returnAllRowsAndColumns = allRowsAndCols;
						ResetStream(stream, true);

						if (allRowsAndCols)
						{
							ResetStream(stream, false);
						}

						this.isDuringSetup = false;

						//If the file has no data rows, no values array has been created by Read.
						//Create it here so that an empty table still gets its columns.
						if (values == null && constantFieldCount >= 0)
						{
							values = new object[constantFieldCount];
						}
					}
				}
			);
		}

		//IDataReader methods
		public void Close()
		{
			// Only resets the parse state and marks the reader closed; the StreamReader itself is
			// closed by Dispose.
			ResetReader();
			IsClosed = true;
		}

		public bool NextResult()
		{
			return false; //The TextDataReader only provides the ability to read one result set. Therefore, this method always returns false.
		}

		/// <summary>
		/// In normal mode Read skips rows that Next reports as -1 and rows with fewer fields than
		/// MinimumFieldCount. Blank lines never reach here because Next loops past them. In
		/// all-rows mode a short row is joined back into RawLine with the separator and reported as
		/// -1.
		/// </summary>
		public bool Read()
		{
			if (isClosed)
			{
				return false;
			}

			int fields = Next();
			// A first call that finds no row reports zero fields, so FieldCount is 0 for an empty
			// file.
			if (firstRead && fields == 0)
			{
				this.fieldCount = 0;
				return false;
			}
			firstRead = false;
			// fields != 0 lets end of file break out of the skip loop.
			while ((fields == -1 || (settings.MinimumFieldCount > 0 && fields < settings.MinimumFieldCount && fields != 0)) && !returnAllRowsAndColumns)
			{
				fields = Next();
			}

			// Example with MinimumFieldCount 3 and separator ",": a row with fields a and b gets
			// RawLine "a,b" and is returned with RowType CommentRow.
			if (fields < settings.MinimumFieldCount && fields > 0 && string.IsNullOrEmpty(ignoredRow) && returnAllRowsAndColumns)
			{
				for (int i = 0; i < fieldValues.Count; i++)
				{
					if (i > 0)
					{
						ignoredRow += settings.Separator;
					}
					ignoredRow += fieldValues[i];
				}
				fields = -1;
			}

			// values is allocated once with constantFieldCount slots and emptied for each row, so
			// the typed getters parse the new row's text.
			if (fields > 0 || (fields == -1 && returnAllRowsAndColumns))
			{
				if (values == null)
				{
					values = new object[constantFieldCount];
				}
				for (int i = 0; i < values.Length; i++)
				{
					values[i] = null;
				}
				return true;
			}
			if (isClosed == false && fieldValues != null)
			{
				fieldValues.Clear();
			} //Conditional code is used to release memory at end of file.
			return false;
		}

		public System.Data.DataTable GetSchemaTable()
		{
			throw new NotSupportedException();
		}
		#endregion

		#region Accessor Methods
		/// <summary>
		/// Name order: a name stored in the settings, then the unique header name, else
		/// DefaultColumnName formatted with the 1-based reader index; for example index 0 with no
		/// header formats it with "1". The int.MaxValue check keeps the increment from overflowing.
		/// </summary>
		public string GetName(int i)
		{
			int indexInFile = GetIndexInFile(i);
			string columnName = settings.GetColumnName(indexInFile);
			if (columnName != null)
			{
				return columnName;
			}
			else if (columnNames == null || columnNames.Length == 0 || columnNames.Length <= indexInFile || columnNames[indexInFile] == null)
			{
				int it = i;
				if (it < int.MaxValue)
				{
					it++;
				}
				return Localization.Format(settings.DefaultColumnName, it.ToString(culture));
			}
			return uniqueColumnNames[indexInFile];
		}

		public string GetDataTypeName(int i)
		{
			DataType type = GetDataType(i);
			return type.Name;
		}

		/// <summary>
		/// Undefined and Binary columns are reported as object; other types use the CLR type the
		/// DataType represents.
		/// </summary>
		public Type GetFieldType(int i)
		{
			DataType type = GetDataType(i);
			if (type == DataType.Undefined || type == DataType.Binary)
			{
				return typeof(object);
			}
			return type.RepresentationType;
		}

		/// <summary>
		/// A failed parse is not reported here; the value is simply null.
		/// </summary>
		public object GetValue(int i)
		{
			object value;
			this.TryGetValue(i, culture, out value);
			return value;
		}

		/// <summary>
		/// Fills at most values.Length slots and returns how many were written; extra slots in the
		/// array are left untouched.
		/// </summary>
		public int GetValues(object[] values)
		{
			Robustness.ValidateArgumentNotNull("values", values);

			int values_index = 0;
			for (int column = 0;
				values_index < values.Length && column < this.FieldCount;
				values_index++, column++)
			{
				values[values_index] = GetValue(column);
			}

			return values_index;
		}

		/// <summary>
		/// Linear search over GetName using the current culture, ignoring case, kana type and
		/// width; the first match wins.
		/// </summary>
		public int GetOrdinal(string name)
		{
			for (int i = 0; i < this.FieldCount; i++)
			{
				if (0 == CultureAwareCompare(name, this.GetName(i)))
				{
					return i;
				}
			}
			throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, @"The column '{0}' could not be found.", name));
		}

		/// <summary>
		/// The typed getters below ignore the Try result, so an unparsable cell gives the type's
		/// default value instead of an exception.
		/// </summary>
		public bool GetBoolean(int i)
		{
			bool result;
			this.TryGetBoolean(i, culture, out result);
			return result;
		}

		public byte GetByte(int i)
		{
			throw new NotSupportedException();
		}

		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			throw new NotSupportedException();
		}

		public char GetChar(int i)
		{
			throw new NotSupportedException();
		}

		public long GetChars(int i, long fieldOffset, char[] buffer, int bufferoffset, int length)
		{
			throw new NotSupportedException();
		}

		public Guid GetGuid(int i)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Unlike the other numeric getters this one uses Int16.Parse, so bad text throws; an empty
		/// cell returns 0.
		/// </summary>
		public short GetInt16(int i)
		{
			string value = GetFieldValue(i);
			if (value == null)
			{
				return 0;
			}
			return Int16.Parse(value, culture);
		}

		public int GetInt32(int i)
		{
			int ret;
			this.TryGetInt32(i, culture, out ret);
			return ret;
		}

		public long GetInt64(int i)
		{
			long ret;
			this.TryGetInt64(i, culture, out ret);
			return ret;
		}

		public float GetFloat(int i)
		{
			float ret;
			this.TryGetFloat(i, culture, out ret);
			return ret;
		}

		public double GetDouble(int i)
		{
			double ret;
			this.TryGetDouble(i, culture, out ret);
			return ret;
		}

		public string GetString(int i)
		{
			return GetFieldValue(i);
		}

		public decimal GetDecimal(int i)
		{
			decimal ret;
			this.TryGetDecimal(i, culture, out ret);
			return ret;
		}

		public DateTime GetDateTime(int i)
		{
			DateTime ret;
			this.TryGetDateTime(i, culture, out ret);
			return ret;
		}

		public IDataReader GetData(int i)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// True for empty cells, the null descriptor and any cell that fails to parse as its type,
		/// since a failed parse leaves o null.
		/// </summary>
		public bool IsDBNull(int i)
		{
			object o;
			return (this.TryGetValue(i, culture, out o) == false || o == null);
		}

		#endregion

		#region Disposal
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region DataReader Methods

		//IErrorProviderDataReader
		public void SetColumnName(string name, int index)
		{
			SetColumnName(name, index, true);
		}

		/// <summary>
		/// With validate, a name that ValidateColumnName would change is rejected; because that
		/// check returns the trimmed name, surrounding spaces also make it fail. Only a name that
		/// differs from the stored lower-case one clears the old map entries and is written to the
		/// settings.
		/// </summary>
		public void SetColumnName(string name, int index, bool validate)
		{
			if (validate && name.Equals(ValidateColumnName(name, index, false)) == false)
			{
				throw new FormatException("The column name '" + name + "' is already used by another column.");
			}

			string normalizedName = name.Trim().ToLower(CultureInfo.InvariantCulture);
			if (columnNameList == null || columnNameList.ContainsKey(index) == false || columnNameList[index].Equals(normalizedName) == false)
			{
				string priorName;
				if (columnNameList != null && columnNameList.TryGetValue(index, out priorName))
				{
					columnNameList.Remove(index);
					columnNameDictionary.Remove(priorName);
				}

				if (columnNameListNotIncluded != null)
				{
					columnNameListNotIncluded.Remove(index);
				}

				settings.SetColumnName(index, name);
			}
		}

		/// <summary>
		/// Puts the header name back into the lookup maps if missing and removes the user's name
		/// from the settings, so GetName falls back to uniqueColumnNames.
		/// </summary>
		public void ResetColumnName(int index)
		{
			if (uniqueColumnNames != null)
			{
				if (uniqueColumnNames.Length > index)
				{
					string temp = uniqueColumnNames[index].Trim().ToLower(CultureInfo.InvariantCulture);
					if (!columnNameList.ContainsKey(index))
					{
						columnNameList.Add(index, temp);
						columnNameDictionary.Add(temp, index);
					}
				}
				settings.RemoveColumnName(index);
			}
		}

		public string ValidateColumnName(string name, int index)
		{
			return ValidateColumnName(name, index, false);
		}

		/// <summary>
		/// Replaces the settings with a clone, switches culture only when the name differs, and
		/// reloads the encoding only when the code page changed.
		/// </summary>
		public void SetSettings(TextDataReaderSettings newSettings)
		{
			Robustness.ValidateArgumentNotNull("newSettings", newSettings);
			settings = null;
			settings = newSettings.Clone();
			if (settings.CultureName != null && settings.CultureName.Equals(culture.Name) == false)
			{
				culture = CultureFactory.CreateCulture(settings.CultureName);
			}
			settings.CultureChanged += ChangeCulture;
			if (settings.CodePage > -1)
			{
				if (encoding == null || encoding.CodePage != settings.CodePage) //only set encoding if it's changed
				{
					encoding = EncodingExtension.GetEncoding(settings.CodePage);
				}
			}
		}

		/// <summary>
		/// Ignored columns appear in the output only in all-rows mode, so only then are they
		/// reported here.
		/// </summary>
		public bool IsIgnoredColumn(int column)
		{
			return this.returnAllRowsAndColumns && this.settings.IgnoreColumns.Contains(column);
		}

		/// <summary>
		/// Returns the raw text of a cell that failed to parse in the current row; the index is
		/// recorded when the cell is parsed, so a cell shows as an error only after it was read.
		/// </summary>
		public string GetError(int index)
		{
			if (invalidValues.Contains(index) == false)
			{
				return null;
			}

			return GetFieldValue(index);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Replaces the text reader without resetting row state or reopening the reader.
		/// </summary>
		internal void SetStream(Stream stream)
		{
			reader = new StreamReader(SeekableStream.MakeSeekable(stream, "sst"), Encoding);
		}

		/// <summary>
		/// Builds one entry per visible column with its formatter and, when a header name exists,
		/// its external name.
		/// </summary>
		internal IList<DataColumnProperties> GetDataColumnProperties()
		{
			List<DataColumnProperties> list = new List<DataColumnProperties>();

			if (this.settings == null)
			{
				return list;
			}

			for (int i = 0; i < this.FieldCount; i++)
			{
				DataColumnProperties properties = new DataColumnProperties();
				IDataFormatter formatter = this.GetFormatter(i);
				if (formatter != null)
				{
					properties.Formatter = formatter;
				}

				string externalName = this.GetExternalName(i);
				if (string.IsNullOrEmpty(externalName) == false)
				{
					properties.ExternalName = externalName;
				}

				list.Add(properties);
			}

			return list;
		}

		#endregion

		#region Private Methods
		private static readonly ILog logger = LogManager.GetLogger(typeof(TextDataReader));
		/// <summary>
		/// Fixed patterns tried before culture parsing and added to every guesser's pattern list,
		/// covering compact and ISO-like forms with comma fractions.
		/// </summary>
		private static readonly string[] additionalDateTimePatterns = new string[] { "yyyyMMdd", "yyyy-MM-dd HH:mm:ss,fff", "yyyy-MM-dd HH:mm:ss,fff'Z'", "yyyy-MM-dd'T'HH:mm:ss,fffzzz", "yyyy-MM-dd'Z'", "yyyy-MM-dd'T'HH:mm:ss.fff'Z'" };

		/// <summary>
		/// Tries each fixed pattern exactly, then falls back to culture-aware DateTime.TryParse
		/// with the same styles.
		/// </summary>
		private static bool TryParseDateTime(string value, CultureInfo culture, DateTimeStyles style, out DateTime d)
		{
			foreach (string format in additionalDateTimePatterns)
			{
				if (DateTime.TryParseExact(value, format, culture, style, out d))
				{
					return true;
				}
			}
			return DateTime.TryParse(value, culture, style, out d);
		}

		#region GetFormatter & GetExternalName
		private IDataFormatter GetFormatter(int index)
		{
			return this.settings.GetFormatter(GetIndexInFile(index));
		}

		private string GetExternalName(int index)
		{
			int indexInFile = this.GetIndexInFile(index);
			if (this.columnNames == null || this.columnNames.Length == 0 || this.columnNames.Length <= indexInFile || this.columnNames[indexInFile] == null)
			{
				return string.Empty;
			}
			return this.columnNames[indexInFile];
		}
		#endregion

		/// <summary>
		/// In normal reading mode, maps a reader column to its file column by adding the offset the
		/// settings give for it; during setup and in all-rows mode the two are equal.
		/// </summary>
		private int GetIndexInFile(int columnIndex)
		{
			//If not iterating settings or returning all rows/columns, return computed column value.
			//Otherwise, the column index equals the index of the file. (Columns won't have been concated yet)
			if (returnAllRowsAndColumns == false && isDuringSetup == false)
			{
				return columnIndex + settings.GetColumnOffset(columnIndex);
			}
			else
			{
				return columnIndex;
			}
		}

		/// <summary>
		/// A null slot counts as a miss, so empty cells and failed parses are read again on every
		/// access.
		/// </summary>
		private bool TryGetCachedValue(int indexConverted, out object o)
		{
			o = null;
			if (indexConverted < values.Length)
			{
				o = values[indexConverted];
				if (o != null)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Parses with the typed getter for the column's DataType, caches the result in values, and
		/// on failure stores null and adds the column to invalidValues. The getters take the index
		/// and read the cell again, so value only decides the empty check and the string cases. A
		/// FormatException is logged at debug level and rethrown.
		/// </summary>
		private bool TryGetValueAsSetType(string value, DataType dt, int indexConverted, CultureInfo culture, out object o)
		{
			try
			{
				bool parseSucceeded = true;
				// Whitespace-only text counts as null for every type except String.
				if (dt != DataType.String && string.IsNullOrEmpty(value.Trim()))
				{
					o = null;
					return true;
				}
				if (dt == DataType.String)
				{
					o = value;
				}
				else if (dt == DataType.Real)
				{
					double real;
					parseSucceeded = TryGetDouble(indexConverted, culture, out real);
					o = real;
				}
				else if (dt == DataType.Currency)
				{
					decimal currency;
					parseSucceeded = TryGetDecimal(indexConverted, culture, out currency);
					o = currency;
				}
				else if (dt == DataType.Integer)
				{
					int i;
					parseSucceeded = TryGetInt32(indexConverted, culture, out i);
					o = i;
				}
				else if (dt.IsTime)
				{
					DateTime dateTime;
					parseSucceeded = TryGetDateTime(indexConverted, culture, out dateTime);
					o = dateTime;
				}
				else if (dt == DataType.Boolean)
				{
					bool boolValue;
					parseSucceeded = TryGetBoolean(indexConverted, culture, out boolValue);
					o = boolValue;
				}
				else if (dt == DataType.LongInteger)
				{
					long l;
					parseSucceeded = this.TryGetInt64(indexConverted, culture, out l);
					o = l;
				}
				else if (dt == DataType.TimeSpan)
				{
					TimeSpan timeSpan;
					parseSucceeded = TryGetTimeSpan(indexConverted, out timeSpan);
					o = timeSpan;
				}
				else if (dt == DataType.SingleReal)
				{
					float f;
					parseSucceeded = TryGetFloat(indexConverted, culture, out f);
					o = f;
				}
				else
				{
					o = value; // Fall back to a string representation for unknown column types
				}

				if (parseSucceeded == false)
				{
					o = null;
					invalidValues.Add(indexConverted);
				}

				if (indexConverted < values.Length)
				{
					values[indexConverted] = o; // Cache parsed value
				}

				return parseSucceeded;
			}
			catch (FormatException fe)
			{
				if (logger.IsDebugEnabled)
				{
					logger.Debug("Unable to parse value " + value, fe);
				}
				throw;
			}
		}

		/// <summary>
		/// Cache first; empty cells and the null descriptor give null with success, and everything
		/// else goes through the column's set type.
		/// </summary>
		private bool TryGetValue(int indexConverted, CultureInfo culture, out object o)
		{
			if (TryGetCachedValue(indexConverted, out o))
			{
				return true;
			}

			string value = GetFieldValue(indexConverted);

			if (value == null)
			{
				o = null;
				return true;
			}

			int indexInFile = GetIndexInFile(indexConverted);
			DataType dt = settings.GetDataType(indexInFile);

			return TryGetValueAsSetType(value, dt, indexConverted, culture, out o);
		}

		/// <summary>
		/// Reads the cache, then parses the trimmed text with the column's parser style, or with
		/// whitespace, sign and thousands allowed when none is set. Empty cells return 0 with
		/// success.
		/// </summary>
		private bool TryGetInt32(int indexConverted, CultureInfo culture, out int i)
		{
			if (indexConverted < values.Length)
			{
				object value = values[indexConverted];
				if (value != null && value is int)
				{
					i = (int)value;
					return true;
				}
			}

			string stringValue = GetFieldValue(indexConverted);

			if (stringValue == null)
			{
				i = 0;
				return true;
			}
			else
			{
				int indexInFile = GetIndexInFile(indexConverted);

				NumberStyles parser = settings.GetParser(indexInFile);
				if (parser == NumberStyles.None)
				{
					parser = NumberStyles.AllowLeadingWhite |
						NumberStyles.AllowTrailingWhite |
						NumberStyles.AllowLeadingSign |
						NumberStyles.AllowThousands;
				}

				// Example in en-US: "1,000" passes this check, while "1,00" is rejected even
				// though int.TryParse with AllowThousands alone would read it as 100.
				if (InvalidGroupSeparator(stringValue, parser, culture, typeof(int)))
				{
					i = 0;
					return false;
				}

				return int.TryParse(stringValue.Trim(), parser, culture, out i);
			}
		}

		/// <summary>
		/// Same steps as TryGetInt32, for 64-bit values.
		/// </summary>
		private bool TryGetInt64(int indexConverted, CultureInfo culture, out long longValue)
		{
			if (indexConverted < values.Length)
			{
				object value = values[indexConverted];
				if (value != null && value is long)
				{
					longValue = (long)value;
					return true;
				}
			}

			string stringValue = GetFieldValue(indexConverted);

			if (stringValue == null)
			{
				longValue = 0;
				return true;
			}
			else
			{
				int indexInFile = GetIndexInFile(indexConverted);

				NumberStyles parser = settings.GetParser(indexInFile);
				if (parser == NumberStyles.None)
				{
					parser = NumberStyles.AllowLeadingWhite |
						NumberStyles.AllowTrailingWhite |
						NumberStyles.AllowLeadingSign |
						NumberStyles.AllowThousands;
				}

				if (InvalidGroupSeparator(stringValue, parser, culture, typeof(long)))
				{
					longValue = 0;
					return false;
				}

				return long.TryParse(stringValue.Trim(), parser, culture, out longValue);
			}
		}

		/// <summary>
		/// Order: cache, then the column's formatter if one is set, then bool.TryParse, then the
		/// integers 0 and 1; any other integer fails.
		/// </summary>
		private bool TryGetBoolean(int indexConverted, CultureInfo culture, out bool boolValue)
		{
			if (indexConverted < values.Length)
			{
				object value = values[indexConverted];
				if (value != null && value is bool)
				{
					boolValue = (bool)value;
					return true;
				}
			}

			string readValue = GetFieldValue(indexConverted);
			if (readValue == null)
			{
				boolValue = false;
				return true;
			}

			// A formatter stored for the column decides alone, with no fallback to bool.TryParse
			// or integers.
			BooleanFormatter formatter = (BooleanFormatter)this.GetFormatter(indexConverted);
			if (formatter != null)
			{
				return formatter.TryParse(readValue, out boolValue);
			}

			if (Boolean.TryParse(readValue.Trim(), out boolValue))
			{
				return true;
			}
			else
			{
				int intValue;
				if (TryGetInt32(indexConverted, culture, out intValue) && (intValue == 0 || intValue == 1))
				{
					if (intValue == 0)
					{
						boolValue = false;
					}
					else if (intValue == 1)
					{
						boolValue = true;
					}
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Cache, then the column's formatter if set, else TimeSpan.TryParse with the current
		/// thread culture.
		/// </summary>
		private bool TryGetTimeSpan(int indexConverted, out TimeSpan timeSpanValue)
		{
			if (indexConverted < values.Length)
			{
				object value = values[indexConverted];
				if (value != null && value is TimeSpan)
				{
					timeSpanValue = (TimeSpan)value;
					return true;
				}
			}

			string readValue = GetFieldValue(indexConverted);
			if (readValue == null)
			{
				timeSpanValue = default(TimeSpan);
				return true;
			}

			TimeSpanFormatter formatter = (TimeSpanFormatter)this.GetFormatter(indexConverted);
			if (formatter != null)
			{
				return formatter.TryParse(readValue, out timeSpanValue);
			}

			return TimeSpan.TryParse(readValue, out timeSpanValue);
		}

		/// <summary>
		/// Parses with the column's style, defaulting to whitespace, sign, decimal point, thousands
		/// and exponent.
		/// </summary>
		private bool TryGetDecimal(int indexConverted, CultureInfo culture, out decimal d)
		{
			if (indexConverted < values.Length)
			{
				object value = values[indexConverted];
				if (value != null && value is decimal)
				{
					d = (decimal)value;
					return true;
				}
			}

			string stringValue = GetFieldValue(indexConverted);

			if (stringValue == null)
			{
				d = default(decimal);
				return true;
			}
			else
			{
				int indexInFile = GetIndexInFile(indexConverted);

				NumberStyles parser = settings.GetParser(indexInFile);
				if (parser == NumberStyles.None)
				{
					parser = NumberStyles.AllowLeadingWhite |
						NumberStyles.AllowTrailingWhite |
						NumberStyles.AllowLeadingSign |
						NumberStyles.AllowDecimalPoint |
						NumberStyles.AllowThousands |
						NumberStyles.AllowExponent;
				}

				CultureInfo cultureToUse = culture;
				// With Currency style and a currency symbol stored for the column, parsing uses a
				// cloned culture with that symbol, so amounts in another currency parse under the
				// reader's culture.
				if (parser == NumberStyles.Currency)
				{
					// Currency symbol specified for the column
					string invariantCurrencySymbol = settings.GetInvariantCurrencySymbol(indexInFile);
					if (invariantCurrencySymbol != null)
					{
						cultureToUse = (CultureInfo)culture.Clone();
						cultureToUse.NumberFormat.CurrencySymbol = invariantCurrencySymbol;
					}
				}

				if (InvalidGroupSeparator(stringValue, parser, cultureToUse, typeof(decimal)))
				{
					d = default(decimal);
					return false;
				}

				bool v4 = decimal.TryParse(stringValue, parser, cultureToUse, out d);

				// Make sure we use the same zero instance of the decimal as everyone else
				// (decimals are structs so they aren't instanced...)
				if (v4 && d == Decimal.Zero)
				{
					d = default(decimal);
				}

				return v4;
			}
		}

		/// <summary>
		/// Same steps as the other numeric getters; the text is trimmed first.
		/// </summary>
		private bool TryGetDouble(int indexConverted, CultureInfo culture, out double d)
		{
			if (indexConverted < values.Length)
			{
				object value = values[indexConverted];
				if (value != null && value is double)
				{
					d = (double)value;
					return true;
				}
			}

			string stringValue = GetFieldValue(indexConverted);
			if (stringValue == null)
			{
				d = 0;
				return true;
			}
			else
			{
				stringValue = stringValue.Trim();
				int indexInFile = GetIndexInFile(indexConverted);

				NumberStyles parser = settings.GetParser(indexInFile);
				if (parser == NumberStyles.None)
				{
					parser = NumberStyles.AllowLeadingWhite |
						NumberStyles.AllowTrailingWhite |
						NumberStyles.AllowLeadingSign |
						NumberStyles.AllowDecimalPoint |
						NumberStyles.AllowThousands |
						NumberStyles.AllowExponent;
				}

				// Percent columns skip the group check and go to TryParsePercent, which divides by
				// 100.
				if (settings.IsPercentColumn(indexInFile))
				{
					return ColumnTypeGuesser.TryParsePercent(stringValue, parser, culture, out d);
				}

				if (InvalidGroupSeparator(stringValue, parser, culture, typeof(double)))
				{
					d = 0;
					return false;
				}

				return double.TryParse(stringValue, parser, culture, out d);
			}
		}

		/// <summary>
		/// Same as TryGetDouble but for float; a percent value is parsed as double and narrowed.
		/// </summary>
		private bool TryGetFloat(int indexConverted, CultureInfo culture, out float d)
		{
			if (indexConverted < values.Length)
			{
				object value = values[indexConverted];
				if (value != null && value is float)
				{
					d = (float)value;
					return true;
				}
			}

			string stringValue = GetFieldValue(indexConverted);
			if (stringValue == null)
			{
				d = 0;
				return true;
			}
			else
			{
				stringValue = stringValue.Trim();
				int indexInFile = GetIndexInFile(indexConverted);

				NumberStyles parser = settings.GetParser(indexInFile);
				if (parser == NumberStyles.None)
				{
					parser = NumberStyles.AllowLeadingWhite |
						NumberStyles.AllowTrailingWhite |
						NumberStyles.AllowLeadingSign |
						NumberStyles.AllowDecimalPoint |
						NumberStyles.AllowThousands |
						NumberStyles.AllowExponent;
				}

				if (settings.IsPercentColumn(indexInFile))
				{
					d = 0;
					double r;
					bool s = ColumnTypeGuesser.TryParsePercent(stringValue, parser, culture, out r);
					if (s)
					{
						d = (float)r;
					}
					return s;
				}

				if (InvalidGroupSeparator(stringValue, parser, culture, typeof(float)))
				{
					d = 0;
					return false;
				}

				return float.TryParse(stringValue, parser, culture, out d);
			}
		}

		/// <summary>
		/// Parses with no DateTimeStyles flags through TryParseDateTime, so the fixed patterns come
		/// before culture parsing.
		/// </summary>
		private bool TryGetDateTime(int indexConverted, CultureInfo culture, out DateTime d)
		{
			if (indexConverted < values.Length)
			{
				object value = values[indexConverted];
				if (value != null && value is DateTime)
				{
					d = (DateTime)value;
					return true;
				}
			}

			string stringValue = GetFieldValue(indexConverted);
			if (stringValue == null)
			{
				d = default(DateTime);
				return true;
			}
			else
			{
				DateTimeStyles styles = DateTimeStyles.None;
				return TryParseDateTime(stringValue, culture, styles, out d);
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Drops every guessed setting except separator, code page and culture, then re-measures
		/// rows with the stored separator: constantFieldCount becomes the largest field count seen
		/// and columnNames is sized to it.
		/// </summary>
		private void ClearAllSettings(Stream stream)
		{
			encoding = null;
			settings.ClearIgnoreColumns();
			settings.ClearIgnoreRows();
			settings.ClearColumnNameRows();
			settings.ClearColumnNames(true);
			settings.ClearDataTypes(true);
			settings.TypesRow = -1;

			List<int> fields;
			object o;

			TestSeparator(stream, settings.Separator, out fields, out o);
			fieldList = (int[])o;

			fields.Sort();
			if (fields.Count > 0)
			{
				constantFieldCount = fields[fields.Count - 1];
				columnNames = new string[constantFieldCount];
			}

			settings.ClearParsers();
			settings.ClearFormatters(false);
			settings.ClearPercentColumns();
		}

		/// <summary>
		/// Starts from the thread culture and uses its list separator until guessing picks one of
		/// the four candidates.
		/// </summary>
		private void InitialSettings()
		{
			culture = Thread.CurrentThread.CurrentCulture;
			settings = new TextDataReaderSettings();
			settings.CultureChanged += ChangeCulture;
			separators.Add("\t");
			separators.Add(",");
			separators.Add(";");
			separators.Add(" ");
			settings.Separator = culture.TextInfo.ListSeparator;
		}

		/// <summary>
		/// Runs when the settings' culture name changes and builds a new culture only when the name
		/// differs.
		/// </summary>
		private void ChangeCulture(object sender, EventArgs e)
		{
			string cultureName = ((TextDataReaderSettings)sender).CultureName;
			if (culture.Name.Equals(cultureName) == false)
			{
				culture = CultureFactory.CreateCulture(cultureName);
			}
		}

		/// <summary>
		/// Parses lines until one has fields or is a comment; blank lines are skipped and row is
		/// stepped back for them, so row indexes count only non-blank lines. Returns 0 at end of
		/// file, -1 for a comment, ignored or pre-start row with its text in ignoredRow, else the
		/// field count.
		/// </summary>
		private int Next()
		{
			ignoredRow = null;
			invalidValues.Clear();
			if (endOfFileReached)
			{
				if (isInsideQuote)
				{
					badQuote = true; // last cell has a quote char at start but not end
				}
				return 0;
			}

			int retVal = 0;
			while (retVal == 0)
			{
				row++;
				fieldCount = 0;
				retVal = ParseRow();
				if (retVal == 0)
				{
					if (endOfFileReached)
					{
						return 0;
					}
					if (string.IsNullOrEmpty(ignoredRow) == false)
					{
						break;
					}
					row--;
				}
			}

			// Example: with StartReadingRow 2 only the first non-blank line (row 1) is before the
			// start; a row listed in IgnoreRows is matched by its zero-based index row - 1.
			if ((string.IsNullOrEmpty(ignoredRow) && settings.IgnoreRows.Contains(row - 1)) || (row < settings.StartReadingRow))
			{
				//Reconstruct the raw text of an ignored row
				StringBuilder s = new StringBuilder();
				for (int i = 0; i < fieldValues.Count; i++)
				{
					if (i > 0)
					{
						s.Append(settings.Separator);
					}
					s.Append(fieldValues[i]);
				}
				ignoredRow = s.ToString();
			}
			if (string.IsNullOrEmpty(ignoredRow) == false)
			{
				fieldCount = 1;
				return -1;
			}

			// CalculateFieldCount lets the first data row fix the column count when it is still
			// unknown.
			if (setConstantFieldCount && constantFieldCount < 0)
			{
				constantFieldCount = retVal;
			}

			return retVal;
		}

		/// <summary>
		/// Closes the text reader, then resets state through Close.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (reader != null)
				{
					reader.Close();
				}
				Close();
			}
		}

		/// <summary>
		/// Returns null for a closed reader, no current row, a short row's missing cell, an empty
		/// cell, or text equal to NullValueDescriptor after trimming.
		/// </summary>
		private string GetFieldValue(int indexConverted)
		{
			int indexInFile = GetIndexInFile(indexConverted);

			if (isClosed || fieldValues == null || fieldValues.Count == 0 || (fieldValues.Count <= indexInFile && indexInFile < constantFieldCount))
			{
				return null;
			}
			string ret = fieldValues[indexInFile];
			if (ret == null || (string.IsNullOrEmpty(settings.NullValueDescriptor) == false && settings.NullValueDescriptor.Equals(fieldValues[indexInFile].Trim())))
			{
				return null;
			}
			return ret;
		}

		/// <summary>
		/// Reads characters until an unquoted line break or end of file, splitting on the separator
		/// outside quotes and keeping quote characters in the cell for AddFieldValue to strip.
		/// Separators, escapes and comment prefixes longer than one character are matched one
		/// character at a time; on a partial match the matched characters go into the cell and the
		/// loop goes on with the mismatching character. A CRLF ends the row at CR, and the LF then
		/// reads as a blank line that Next skips.
		/// </summary>
		private int ParseRow()
		{
			if (fieldValues == null)
			{
				fieldValues = constantFieldCount < 0 ? new List<string>() : new List<string>(constantFieldCount);
			}
			else
			{
				fieldValues.Clear();
			}
			ignoredRow = string.Empty;

			char quote = settings.QuoteChar;
			bool hasQuoteChar = settings.HasQuoteChar;
			bool newLinesInQuotesAllowed = settings.AllowNewlinesInQuotedFields;
			string quoteEscape = settings.QuoteCharEscape;
			string seperator = settings.Separator;
			string commentPrefix = settings.CommentPrefix;

			cellBuilder.Length = 0;

			int fieldsParsed = 0;
			bool withinQuote = false;
			int currentChar = reader.Read();
			bool rowEnded = false;
			bool isCommentRow = false;
			while (rowEnded == false)
			{
				// A comment is recognised only as the very first characters of a line, outside
				// quotes; the row then returns 0 fields with its text in ignoredRow.
				if (withinQuote == false && fieldsParsed == 0 && cellBuilder.Length == 0
					&& string.IsNullOrEmpty(commentPrefix) == false && currentChar == commentPrefix[0])
				{
					isCommentRow = true;
					cellBuilder.Append((char)currentChar);
					for (int i = 1; isCommentRow && i < commentPrefix.Length; i++)
					{
						currentChar = reader.Read();
						if (currentChar != commentPrefix[i])
						{
							isCommentRow = false;
							break;
						}
						else
						{
							cellBuilder.Append((char)currentChar);
						}
					}

					//The whole comment prefix has been read, so move on to the next character
					if (isCommentRow)
					{
						currentChar = reader.Read();
					}
					continue;
				}
				else if (isCommentRow == false && (withinQuote == false && string.IsNullOrEmpty(seperator) == false && currentChar == seperator[0]))
				{
					bool equalsSeparator = true;
					for (int j = 1; equalsSeparator && j < seperator.Length; j++)
					{
						currentChar = reader.Read();
						if (currentChar != seperator[j])
						{
							equalsSeparator = false;
							for (int k = 0; k < j; k++)
							{
								cellBuilder.Append(seperator[k]);
							}
						}
					}
					if (equalsSeparator == false)
					{
						continue;
					}
					//Value should already be checked for emptyness and null value descriptor, no need to check it again.
					AddFieldValue(cellBuilder.ToString(), quote, hasQuoteChar);
					cellBuilder.Length = 0;
					fieldsParsed++;
					currentChar = reader.Read();
					continue;
				}
				else if (isCommentRow == false && hasQuoteChar)
				{
					// Inside quotes an escape sequence adds one quote character. Example with
					// quote " and escape "": the text "a""b", gives the cell "a"b", which
					// AddFieldValue strips to a"b; on the partial match before the comma the quote
					// closes the quoted part.
					if (withinQuote && string.IsNullOrEmpty(quoteEscape) == false && currentChar == quoteEscape[0])
					{
						bool equalsEscape = true;
						for (int j = 1; equalsEscape && j < quoteEscape.Length; j++)
						{
							currentChar = reader.Read();
							if (currentChar != quoteEscape[j])
							{
								equalsEscape = false;
								for (int k = 0; k < j; k++)
								{
									if (quoteEscape[k] == quote)
									{
										withinQuote = false;
									}
									cellBuilder.Append(quoteEscape[k]);
								}
							}
						}
						if (equalsEscape == false)
						{
							continue;
						}
						cellBuilder.Append(quote);
						currentChar = reader.Read();
						continue;
					}
					else if (currentChar == quote)
					{
						if (withinQuote == false && cellBuilder.Length == 0)
						{
							withinQuote = true;
							cellBuilder.Append((char)currentChar);
							currentChar = reader.Read();
							continue;
						}
						else if (withinQuote && (string.IsNullOrEmpty(quoteEscape) || quoteEscape[0] != quote))
						{
							withinQuote = false;
							cellBuilder.Append((char)currentChar);
							currentChar = reader.Read();
							continue;
						}
						//else: fall down to see if we are on a new line or EOF
					}
				}

				//If double quote ("") is escape char, fall down to newline and EOF
				if (currentChar == '\r' || currentChar == '\n')
				{
					if (withinQuote && newLinesInQuotesAllowed)
					{
						cellBuilder.Append((char)currentChar);
					}
					else
					{
						rowEnded = true;
						break;
					}
				}
				else if (currentChar == -1)
				{
					rowEnded = true;
					endOfFileReached = true;
					isInsideQuote = withinQuote;
					continue;
				}
				else
				{
					cellBuilder.Append((char)currentChar);
				}

				currentChar = reader.Read();
			}

			if (isCommentRow)
			{
				ignoredRow = cellBuilder.ToString();
			}
			else
			{
				//If last parsed character is 'whitespace', Txt format does not see it as separated cell unless a seperator is included after the whitespace (' ').
				//This is ok, say the 'separator scout' (TestSeparator method) has concluded that ' ' is the correct separator, then " " should be viewed as two cells.
				//The alternativ is to never give a direct 'yes', just a 'maybe' for that separator".
				//This works because any trailing separator has been parsed in the previous column.
				string valueInCell = (cellBuilder.Length > 0) ? cellBuilder.ToString() : null;
				// The last cell counts when the row already had a separator or holds text other
				// than a lone NUL or an empty quoted pair. Example: "a,b" gives 2 fields, "a,"
				// gives 2 with the second null, and a line holding only "" counts as blank.
				if (fieldsParsed > 0 || (valueInCell != null && !string.Equals(valueInCell, "\0", StringComparison.InvariantCulture) && !string.Equals(valueInCell, "\"\"", StringComparison.InvariantCulture)))
				{
					AddFieldValue(valueInCell, quote, hasQuoteChar);
					cellBuilder.Length = 0;
					fieldsParsed++;
				}
			}
			fieldCount = fieldsParsed;
			return fieldsParsed;
		}

		//Does not need a separator check. If the cellBuilder is full, the value equals the current separator string
		private void AddFieldValue(string cellValue, char quoteChar, bool hasQuoteChar)
		{
			// Empty cells are stored as null; a cell that starts and ends with the quote character
			// loses both, while a lone quote stays because the length must exceed 1.
			int cellValueLength = cellValue == null ? 0 : cellValue.Length;
			if (cellValueLength == 0)
			{
				fieldValues.Add(null);
				return;
			}

			if (hasQuoteChar && cellValueLength > 1 && cellValue[0] == quoteChar && cellValue[cellValueLength - 1] == quoteChar)
			{
				fieldValues.Add(cellValue.Substring(1, cellValueLength - 2));
			}
			else
			{
				fieldValues.Add(cellValue);
			}
		}

		//Find if last column is empty in all of the rows.
		private void GuessTrailingSeparator(Stream stream)
		{
			// Decides there is a trailing separator only if the last field is empty in every row
			// read, up to MaxLaps, and then drops one from constantFieldCount. Example: lines
			// "a,b," and "c,d," give 3 fields with an empty third, so the flag becomes true and
			// the count 2. A file with no data rows also ends up true.
			if (constantFieldCount < 0)
			{
				return;
			}
			using (Timing.BeginBlock("TextDataReader.GuessTrailingSeparator"))
			{
				ResetStream(stream, false);
				int laps = MaxLaps;
				for (int i = 0; i < laps; i++)
				{
					if (Read() == false)
					{
						break;
					}
					//if IsDBNull(fieldCount -1) == false then the column is not empty.
					if (IsDBNull(fieldCount - 1) == false)
					{
						ResetReader(stream);
						settings.HasTrailingSeparator = false;
						return;
					}
				}
				ResetReader(stream);
				this.settings.HasTrailingSeparator = true;
				//If Trailing separator is true, then there are too many columns recorded in
				// constantFieldCount. We need the remove one column count.
				if (constantFieldCount > -1)
				{
					constantFieldCount--;
				}
			}
		}

		/// <summary>
		/// Used when a types row sets the column types: checks each candidate culture against those
		/// types with TestCultures and keeps the chosen one. For the chosen culture, columns with
		/// data become local or invariant currency or percent when those tests passed, and boolean
		/// and time span columns get the formatter with the most successful parses.
		/// </summary>
		private void GuessCulture(Stream stream, ref int laps)
		{
			//laps = number of columns from last separator scout
			if (constantFieldCount < 1)
			{
				return;
			}
			using (Timing.BeginBlock("TextDataReader.GuessCulture"))
			{
				ResetStream(stream, true);

				//start off with current culture in UI thread
				List<string> testCultures = GetTestCultures();
				ColumnTypeGuesser[][] columnTypeGuessers = new ColumnTypeGuesser[testCultures.Count][];

				for (int i = 0; i < testCultures.Count; i++)
				{
					columnTypeGuessers[i] = new ColumnTypeGuesser[constantFieldCount];
				}

				int selectedCulture;
				bool foundRows = TestCultures(stream, laps, testCultures, columnTypeGuessers, out selectedCulture);

				ResetReader();

				if (culture.Name != testCultures[selectedCulture])
				{
					culture = CultureFactory.CreateCulture(testCultures[selectedCulture]);
				}

				if (selectedCulture >= 0)
				{
					settings.CultureName = testCultures[selectedCulture];
				}

				if (foundRows)
				{
					for (int i = 0; i < constantFieldCount; i++)
					{
						ColumnTypeGuesser ctg = columnTypeGuessers[selectedCulture][i];
						if (ctg == null)
						{
							return;
						}

						if (ctg.AllNulls == false)
						{
							if (ctg.PossibleCurrency)
							{
								SetCurrency(i, settings.GetDataType(i));
							}
							else if (ctg.PossibleInvariantCurrency)
							{
								SetCurrency(i, settings.GetDataType(i), ctg.InvariantCurrencyCultureName);
							}

							if (ctg.PossiblePercent)
							{
								this.SetPercent(i);
							}
						}

						int indexInFile = GetIndexInFile(i);

						DataType dataType = this.settings.GetDataType(indexInFile);
						if (dataType == DataType.Boolean)
						{
							this.settings.SetFormatter(i, ctg.MostProbableBooleanFormatter);
						}

						if (dataType == DataType.TimeSpan)
						{
							this.settings.SetFormatter(i, ctg.MostProbableTimeSpanFormatter);
						}
					}
				}
			}
		}

		// Parses the file using each culture in testCultures, then chooses the culture that
		// leaves the least unparsed to be the culture to be used.
		private bool TestCultures(Stream stream, int laps, List<string> testCultures, ColumnTypeGuesser[][] possibleTypes, out int selectedCulture)
		{
			// A culture stops being read once it has more than ten failures.
			int errorsStopHeuristics = 10;
			int fewestUnparsedDataValues = -1; // = Inf
			int fewestUnparsedDataCells = -1; // = Inf
			bool foundRows = false;
			selectedCulture = 0;

			for (int recurse = 0; recurse < testCultures.Count; recurse++)
			{
				CultureInfo testCulture = CultureFactory.CreateCulture(testCultures[recurse]);
				int errorsInSetColumns = 0; // Number of failures in parsing Settings.Types
				int countCells = 0;
				// When the first culture reaches end of file, laps shrinks to the rows found, so
				// later cultures read the same rows.
				for (int row = 0; row < laps; row++)
				{
					if (Read() == false)
					{
						laps = row;
						break;
					}

					if (errorsInSetColumns > errorsStopHeuristics)
					{
						break;
					}

					for (int column = 0; column < constantFieldCount; column++)
					{
						countCells++;
						ColumnTypeGuesser ctg = possibleTypes[recurse][column];
						if (ctg == null)
						{
							foundRows = true;

							// This should only happen when we start using another culture than current
							ctg = new ColumnTypeGuesser(this, column, testCulture, false);

							// Preset currency and percent on column type Real
							if (settings.GetDataType(column) == DataType.Real)
							{
								ctg.AllNulls = true;
								ctg.PossibleCurrency = true;
								ctg.PossibleInvariantCurrency = true;
								ctg.PossiblePercent = true;
							}

							// Preset PossibleInvariantCurrency as well
							if (settings.GetDataType(column) == DataType.Currency)
							{
								ctg.AllNulls = true;
								ctg.PossibleInvariantCurrency = true;
								ctg.PossibleCurrency = true;
							}

							possibleTypes[recurse][column] = ctg;
						}

						// Stops at the first culture with no failures in the sampled rows without
						// rewinding; otherwise the culture with fewest failures is remembered, the
						// one that checked more cells winning a tie, and the stream is rewound
						// with headers for the next culture.
						if (ctg.TestAssumedCulture(testCulture, column) == false)
						{
							if (++errorsInSetColumns > errorsStopHeuristics)
							{
								break;
							}
						}
					}
				}
				if (errorsInSetColumns == 0) // Then we use this culture
				{
					selectedCulture = recurse;

					// at least one row has Type != undefined, so quit method.
					return foundRows; // Returns without resetting the stream
				}

				// Still keep track of the best so far so that we can stop early if the file contains
				// a lot of unparsed values
				if (fewestUnparsedDataValues == -1 || fewestUnparsedDataValues > errorsInSetColumns ||
					(fewestUnparsedDataValues == errorsInSetColumns && countCells > fewestUnparsedDataCells))
				{
					fewestUnparsedDataCells = countCells;
					fewestUnparsedDataValues = errorsInSetColumns;
					selectedCulture = recurse;
				}

				ResetStream(stream, true);
			}

			return foundRows;
		}

		/// <summary>
		/// Looks for a types row first. If one is found, short rows are marked ignored, up to three
		/// rows before it become name rows, and the culture is tested against its types. Otherwise
		/// short rows are marked ignored only when more than ten rows were sampled, the first data
		/// row is tested as a name row, and types are guessed from the data.
		/// </summary>
		private void GuessHeaders(Stream stream)
		{
			using (Timing.BeginBlock("TextDataReader.GuessHeaders"))
			{
				int laps = MaxLaps;
				ResetStream(stream, false); //check if the first rows can be single column comments
				int typesRow = FindTypesRow(ref laps);

				if (typesRow > -1)
				{
					TrimSingleColumns();
					ResetStream(stream, false);
					SetTypeColumnNameRows(typesRow);
				}
				if (typesRow < 0)
				{
					if (fieldList != null && fieldList.Length > 10)
					{ //fieldList leves usually great with any separator, add a little robustness.
						TrimSingleColumns(); //uses fieldList
					}
					ResetStream(stream, false);
					// laps above 1 means at least two rows were read, so a data row still follows
					// a possible name row.
					if (laps > 1 && settings.ColumnNameRows.Count == 0)
					{
						// TestForNameRow must read with ignored rows skipped, so all-rows mode is
						// switched off for it and restored afterwards.
						bool oldReturnAllRowsAndColumns = returnAllRowsAndColumns;
						returnAllRowsAndColumns = false;
						TestForNameRow();
						returnAllRowsAndColumns = oldReturnAllRowsAndColumns;
					}
					ResetStream(stream, true);
					GuessTypes(stream, ref laps);
				}
				else
				{
					ResetStream(stream, true);
					GuessCulture(stream, ref laps);
				}
				ResetReader(stream);
			}
		}
		/// <summary>
		/// Clears type settings, percent columns, formatters and parsers, scores every candidate
		/// culture with TestTypes, switches to the winner, and applies that culture's guessers
		/// through SetTypes.
		/// </summary>
		private void GuessTypes(Stream stream, ref int laps)
		{
			if (constantFieldCount < 1)
			{
				return;
			}
			using (Timing.BeginBlock("TextDataReader.GuessTypes"))
			{
				//start off with current culture in UI thread
				List<string> testCultures = GetTestCultures();

				ColumnTypeGuesser[][] columnTypeGuessers = new ColumnTypeGuesser[testCultures.Count][];
				for (int i = 0; i < testCultures.Count; i++)
				{
					columnTypeGuessers[i] = new ColumnTypeGuesser[constantFieldCount];
				}

				settings.ClearDataTypes(false);
				settings.ClearPercentColumns();
				settings.ClearFormatters(false);
				settings.ClearParsers();

				int selectedCulture;
				bool hasRows = TestTypes(stream, laps, testCultures, columnTypeGuessers, out selectedCulture);
				ResetReader();

				if (culture.Name != testCultures[selectedCulture])
				{
					culture = CultureFactory.CreateCulture(testCultures[selectedCulture]);
				}

				if (selectedCulture >= 0)
				{
					settings.CultureName = testCultures[selectedCulture];
				}

				if (hasRows)
				{
					SetTypes(columnTypeGuessers[selectedCulture]);
				}
			}
		}

		/// <summary>
		/// For each candidate culture, reads up to laps data rows and, per column, either narrows a
		/// guesser when the type is Undefined or counts values that fail the type already set. The
		/// result goes to TestIfBestCulture only if some column was examined, and the stream is
		/// rewound with headers before the next culture. Progress is reported and cancellation
		/// checked per culture and per row.
		/// </summary>
		private bool TestTypes(Stream stream, int laps, List<string> testCultures, ColumnTypeGuesser[][] possibleTypes, out int selectedCulture)
		{
			// Now we have read enough data to guess data types.
			//testTypes when just selecting column types, testCulture during guess culture
			selectedCulture = 0;
			BestCulture bestCulture = new BestCulture(selectedCulture);
			bool foundRows = false;

			ProgressService.CurrentProgress.ExecuteSubtask(
				Properties.Resources.ProgressTitle_TextDataReader_FindingAppropriateCulture,
				testCultures.Count,
				Properties.Resources.Progress_TextDataReader_TestingCulture,
				() =>
				{
					using (Timing.BeginBlock("TextDataReader.TestTypes"))
					{
						int cultureIndex = 0;
						while (cultureIndex < testCultures.Count)
						{
							ProgressService.CurrentProgress.CheckCancel();
							ProgressService.CurrentProgress.TryReportProgress();
							foundRows = false;
							CultureInfo testCulture = CultureFactory.CreateCulture(testCultures[cultureIndex]);
							int errorsInSetColumns = 0; //number of failures in parsing Settings.Types
							ProgressService.CurrentProgress.ExecuteSubtask(
								Properties.Resources.ProgressTitle_TextDataReader_ReadingDataForHeuristics,
								new SimpleIndeterminateProgressFormatterWithThousandsSeparator(Properties.Resources.Progress_ReadingData),
								() =>
								{
									for (int row = 0; row < laps; row++)
									{
										ProgressService.CurrentProgress.CheckCancel();
										ProgressService.CurrentProgress.TryReportProgress();
										if (Read() == false)
										{
											// The lambda writes the captured parameter, so after
											// the first culture hits end of file, later cultures
											// read only that many rows.
											laps = row;
											return;
										}
										if (String.IsNullOrEmpty(ignoredRow) == false)
										{
											row--; //loop should not break, continue until real row is found instead.
											continue;
										}

										for (int column = 0; column < constantFieldCount; column++)
										{
											DataType dataType = this.settings.GetDataType(column);
											if (dataType == DataType.Undefined)
											{
												if (possibleTypes[cultureIndex][column] == null)
												{
													foundRows = true;
													possibleTypes[cultureIndex][column] = new TextDataReader.ColumnTypeGuesser(this, column, testCulture);
												}

												string value = GetFieldValue(column);
												possibleTypes[cultureIndex][column].TestPossibleTypes(value);
												continue;
											}
											//only get data type without testing if setting is persistent.
											foundRows = true;

											// Real and Currency columns are both checked with
											// TryGetDouble, which applies the column's parser
											// style, so a Currency-style column accepts its symbol
											// here.
											if (dataType == DataType.Real || dataType == DataType.Currency)
											{
												double real;
												if (TryGetDouble(column, testCulture, out real) == false)
												{
													errorsInSetColumns++;
												}
											}
											else if (dataType == DataType.Integer)
											{
												int intValue;

												if (TryGetInt32(column, testCulture, out intValue) == false)
												{
													errorsInSetColumns++;
												}
											}
											else if (dataType == DataType.DateTime || dataType == DataType.Time || dataType == DataType.Date)
											{
												DateTime dateTime;
												string value = this.GetFieldValue(column);
												if (TryParseDateTime(value, testCulture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out dateTime) == false)
												{
													errorsInSetColumns++;
												}
											}
											else if (dataType == DataType.LongInteger)
											{
												long longValue;

												if (TryGetInt64(column, testCulture, out longValue) == false)
												{
													errorsInSetColumns++;
												}
											}
											else if (dataType == DataType.Boolean)
											{
												// A boolean already cached counts as a pass;
												// otherwise the text is scored against every display
												// pair, creating a guesser with only the boolean
												// flag on so SetTypes can later pick the formatter.
												object cachedValue;
												if (this.TryGetCachedValue(column, out cachedValue) == false || (cachedValue is bool) == false)
												{
													string value = this.GetFieldValue(column);
													if (value != null)
													{
														if (possibleTypes[cultureIndex][column] == null)
														{
															possibleTypes[cultureIndex][column] = new TextDataReader.ColumnTypeGuesser(this, column, testCulture, false);
															possibleTypes[cultureIndex][column].PossibleBoolean = true;
														}
														possibleTypes[cultureIndex][column].AllNulls = false;
														if (possibleTypes[cultureIndex][column].EvaluateBoolanFormatter.TryConvertToBoolean(value) == false)
														{
															errorsInSetColumns++;
														}
													}
												}
											}
											else if (dataType == DataType.TimeSpan)
											{
												object cachedValue;
												if (this.TryGetCachedValue(column, out cachedValue) == false || (cachedValue is TimeSpan) == false)
												{
													string value = this.GetFieldValue(column);
													if (value != null)
													{
														if (possibleTypes[cultureIndex][column] == null)
														{
															possibleTypes[cultureIndex][column] = new TextDataReader.ColumnTypeGuesser(this, column, testCulture, false);
															possibleTypes[cultureIndex][column].PossibleTimeSpan = true;
														}
														possibleTypes[cultureIndex][column].AllNulls = false;
														if (possibleTypes[cultureIndex][column].EvaluateTimeSpanFormatter.TryConvertToTimeSpan(value) == false)
														{
															errorsInSetColumns++;
														}
													}
												}
											}
											else if (dataType == DataType.SingleReal)
											{
												float real;
												if (TryGetFloat(column, testCulture, out real) == false)
												{
													errorsInSetColumns++;
												}
											}
										}
									}
								});
							if (foundRows)
							{
								TestIfBestCulture(possibleTypes, bestCulture, cultureIndex, errorsInSetColumns);
							}
							ResetStream(stream, true);
							cultureIndex++;
						}
					}
				});

			selectedCulture = bestCulture.SelectedCulture;
			return foundRows;
		}

		/// <summary>
		/// Counts, among columns without a set type, those with a non-string guess, those that
		/// could be both date and double, and those passing both currency tests. More non-string
		/// columns wins; on a tie, fewer failures in typed columns; on a further tie, any
		/// date-and-double column makes this culture replace the best, else more columns passing
		/// both currency tests. Example: two cultures each with 3 non-string columns and 0
		/// failures, the second seeing a date-and-double column, select the second.
		/// </summary>
		private void TestIfBestCulture(ColumnTypeGuesser[][] possibleTypes, BestCulture bestCulture, int cultureIndex, int errorsInSetColumns)
		{
			int numberOfNonStringColumns = 0;
			bool containsDateDouble = false;
			int numberInvariantAndSpecificCurrencyColumns = 0;

			for (int column = 0; column < constantFieldCount; column++)
			{
				ColumnTypeGuesser ctg = possibleTypes[cultureIndex][column];
				if (this.settings.GetDataType(column) == DataType.Undefined && ctg.IsNonString)
				{
					numberOfNonStringColumns++;
				}

				if (this.settings.GetDataType(column) == DataType.Undefined && ctg.PossibleDateTime && ctg.PossibleDouble)
				{
					containsDateDouble = true;
				}

				if (this.settings.GetDataType(column) == DataType.Undefined && ctg.PossibleCurrency && ctg.PossibleInvariantCurrency)
				{
					numberInvariantAndSpecificCurrencyColumns++;
				}
			}

			if (numberOfNonStringColumns > bestCulture.MaxNonStringColumns)
			{
				bestCulture.MaxNonStringColumns = numberOfNonStringColumns;
				bestCulture.MinErrorsInSetColumns = errorsInSetColumns;
				bestCulture.SelectedCulture = cultureIndex;
			}
			else if (numberOfNonStringColumns == bestCulture.MaxNonStringColumns && bestCulture.MinErrorsInSetColumns > errorsInSetColumns)
			{
				bestCulture.MaxNonStringColumns = numberOfNonStringColumns;
				bestCulture.MinErrorsInSetColumns = errorsInSetColumns;
				bestCulture.SelectedCulture = cultureIndex;
			}
			else if (numberOfNonStringColumns == bestCulture.MaxNonStringColumns && bestCulture.MinErrorsInSetColumns == errorsInSetColumns && containsDateDouble)
			{
				bestCulture.SelectedCulture = cultureIndex;
			}
			else if (numberOfNonStringColumns == bestCulture.MaxNonStringColumns && bestCulture.MinErrorsInSetColumns == errorsInSetColumns && numberInvariantAndSpecificCurrencyColumns > bestCulture.MinNumberInvariantAndSpecificCurrencyColumns && numberInvariantAndSpecificCurrencyColumns > 0)
			{
				bestCulture.MinNumberInvariantAndSpecificCurrencyColumns = numberInvariantAndSpecificCurrencyColumns;
				bestCulture.SelectedCulture = cultureIndex;
			}
		}

		/// <summary>
		/// Lists cultures in test order: the reader's culture, then, when the settings fix none,
		/// the thread culture and en-US unless they equal the reader's culture. Example: reader and
		/// thread culture de-DE with no fixed culture gives de-DE, en-US.
		/// </summary>
		private List<string> GetTestCultures()
		{
			List<string> testCultures = new List<string>();
			//create culture of the one stored in this object (could be local or fixed)
			string tempName = culture.Name;
			if (string.IsNullOrEmpty(tempName) == false)
			{
				testCultures.Add(culture.Name);
			}

			//If culture for testing not is forced/already a fixed culture, include default cultures
			if (string.IsNullOrEmpty(settings.CultureName))
			{
				//start off with current culture in UI thread
				if (string.IsNullOrEmpty(tempName) || culture.Name != Thread.CurrentThread.CurrentCulture.Name)
				{
					testCultures.Add(Thread.CurrentThread.CurrentCulture.Name);
				}

				if (string.IsNullOrEmpty(tempName) || culture.Name != "en-US")
				{
					testCultures.Add("en-US");
				}
			}
			return testCultures;
		}

		/// <summary>
		/// Reads one data row and marks it as a name row when no non-empty cell parses as a number
		/// or date in any candidate culture. Example: a row Name, Age, City becomes a name row; a
		/// row with 42 in any cell does not.
		/// </summary>
		private void TestForNameRow()
		{
			Read();
			int typeRow = row - 1;
			bool isColumnNameRow = true;
			for (int column = 0; column < this.fieldCount; column++)
			{
				if (IsDBNull(column) == false && TestOnlyString(column) == false)
				{
					isColumnNameRow = false;
					break;
				};
			}

			if (isColumnNameRow)
			{
				ResetReader();
				settings.AddColumnNameRow(typeRow);
			}
		}

		/// <summary>
		/// Tries to find a row where every non-empty value names a column type.
		/// </summary>
		/// <param name="laps">The maximum number of rows to read; set to the number of rows read if the file ends first.</param>
		/// <returns>
		/// The index of the last types row found, or -1 if there is none.
		/// </returns>
		private int FindTypesRow(ref int laps)
		{
			int typesRow = -1;
			int types = 0;

			for (int i = 0; i < laps; i++)
			{
				if (Read() == false)
				{
					laps = i;
					break;
				}

				// When the file has more than one column, rows with a single field, or two fields
				// with a trailing separator, are skipped, so a row qualifies only with more fields
				// than that, at least one non-empty cell, and every non-empty cell a type name per
				// ValidateColumnType.
				if (constantFieldCount <= 1 || fieldCount != 1 || settings.HasTrailingSeparator)
				{
					if (constantFieldCount <= 1 || fieldCount != 2 || settings.HasTrailingSeparator == false)
					{
						bool currentRowIsTypesRow = true;
						int testCount = constantFieldCount == -1 ? fieldCount : constantFieldCount;
						bool rowContainsNoData = true;

						for (int column = 0; column < testCount; column++)
						{
							string value = GetFieldValue(column);
							if (value != null)
							{
								rowContainsNoData = false;
								if (TextDataReaderSettings.ValidateColumnType(value) == DataType.Undefined)
								{
									currentRowIsTypesRow = false;
									break;
								}
							}
						}
						if (rowContainsNoData)
						{
							currentRowIsTypesRow = false;
						}

						if (currentRowIsTypesRow)
						{
							typesRow = row - 1;
							if (++types > 1)
							{ //if a types row is found two times or more, stop.
								break;
							}
						}
					}
				}
			}

			return typesRow;
		}

		/// <summary>
		/// Tries the reader culture even when its name is empty, then the same extra cultures as
		/// GetTestCultures. NumberStyles.Any also accepts currency symbols and group separators, so
		/// a cell like 1,234 counts as a number.
		/// </summary>
		private bool TestOnlyString(int column)
		{
			List<string> testCultures = new List<string>();
			testCultures.Add(culture.Name);

			if (string.IsNullOrEmpty(settings.CultureName))
			{
				if (culture.Name != Thread.CurrentThread.CurrentCulture.Name)
				{
					testCultures.Add(Thread.CurrentThread.CurrentCulture.Name);
				}

				if (culture.Name != "en-US")
				{
					testCultures.Add("en-US");
				}
			}

			for (int i = 0; i < testCultures.Count; i++)
			{
				CultureInfo testCulture = CultureFactory.CreateCulture(testCultures[i]);
				string value = GetFieldValue(column);
				double number;
				int integer;
				DateTime d;
				if (double.TryParse(value, NumberStyles.Any, testCulture, out number))
				{
					return false;
				}
				if (int.TryParse(value, NumberStyles.Integer, testCulture, out integer))
				{
					return false;
				}
				if (TryParseDateTime(value, testCulture, DateTimeStyles.NoCurrentDateDefault, out d)) //falls back to generic, patternless parser
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Tests every candidate and keeps the highest score; a tie keeps the earlier candidate
		/// unless the later one is the current separator. The winner's per-row field counts,
		/// largest field count and quote state are stored.
		/// </summary>
		private void GuessSeparator(Stream stream)
		{
			using (Timing.BeginBlock("TextDataReader.GuessSeparator"))
			{
				List<bool> hasQuote = new List<bool>(separators.Count);
				int laps = MaxLaps;
				List<double> chiSquares = new List<double>(separators.Count);
				object[] tempFieldLists = new object[separators.Count];
				int[] tempConstantFieldCounts = new int[separators.Count];

				string oldSeparator = settings.Separator;

				for (int i = 0; i < separators.Count; i++)
				{
					List<int> fields = new List<int>(laps);
					bool tempQuote = false;
					chiSquares.Add(TestSeparator(stream, separators[i], out fields, out tempFieldLists[i], ref tempQuote));
					hasQuote.Add(tempQuote);
					tempConstantFieldCounts[i] = (fields[fields.Count - 1]);
				}
				int bestColumn = 0;
				double highest = 0;
				for (int i = 0; i < separators.Count; i++)
				{
					if (chiSquares[i] > highest || (chiSquares[i] == highest && separators[i] == oldSeparator))
					{
						highest = chiSquares[i];
						bestColumn = i;
					}
				}
				settings.Separator = separators[bestColumn];
				this.fieldList = (int[])tempFieldLists[bestColumn];
				constantFieldCount = tempConstantFieldCounts[bestColumn];
				badQuote = hasQuote[bestColumn];
			}
		}

		/// <summary>
		/// Scores a separator by how evenly it splits up to MaxLaps non-comment rows: 1 over the
		/// standard deviation of field counts, times the share of rows with more than one field.
		/// Equal counts give double.MaxValue, and all single-field rows or no rows give 0.
		/// fieldList keeps counts in file order; the returned list is sorted.
		/// </summary>
		private double TestSeparator(Stream stream, string testSeparator, out List<int> fields, out object fieldList, ref bool tempQuote)
		{
			using (Timing.BeginBlock("TextDataReader.TestSeparator"))
			{
				try
				{
					settings.Separator = testSeparator;
					ResetStream(stream, false);
					fields = new List<int>();
					// Calculate chiSquare
					int rows = 0;
					int zeroCount = 0;
					double total = 0;
					while (rows < MaxLaps)
					{
						int ret = Next();
						if (ret == 0)
						{
							break;
						}
						if (ret == -1) //Value is a comment header. Dont count value
						{
							continue;
						}
						rows++;
						total += ret;
						fields.Add(ret);
						if (ret == 1)
						{
							zeroCount++;
						}
					}
					if (fields.Count == 0)
					{
						fields.Add(0);
					}
					fieldList = new int[fields.Count];
					fields.CopyTo((int[])fieldList);
					fields.Sort();
					if (zeroCount == rows) // cannot do good chi-square calculations
					{
						return 0;
					}
					// Example: counts 3, 3, 4, 2 have mean 3 and deviation sqrt(2/4), about 0.707,
					// so the score is about 1.414; counts 1, 1, 3, 3 have deviation 1 and half
					// their rows multi-field, giving 0.5.
					double avg = total / rows;
					double chiSquare = 0;
					// Square sum
					foreach (int count in fields)
					{
						chiSquare += (avg - count) * (avg - count);
					}
					// Root
					chiSquare = Math.Sqrt(chiSquare / rows);

					if (chiSquare == 0)
					{
						return double.MaxValue;
					}
					else
					{
						// Weight the inverse deviation by the share of rows with more than one field
						return (1 / chiSquare) * ((double)rows - (double)zeroCount) / (double)rows;
					}
				}
				finally
				{
					// Captures the quote state before ResetReader clears badQuote.
					tempQuote = badQuote;
					ResetReader(stream);
				}
			}
		}

		private double TestSeparator(Stream stream, string testSeparator, out List<int> fields, out object fieldList)
		{
			bool tempQuote = false;
			return TestSeparator(stream, testSeparator, out fields, out fieldList, ref tempQuote);
		}

		/// <summary>
		/// Takes up to three rows before the types row that are not ignored as name rows, the most
		/// ConcatenateColumnNames can join.
		/// </summary>
		private void SetTypeColumnNameRows(int typeRow)
		{
			List<int> nameRows = new List<int>();
			int i = 0;
			for (int row = 0; row < typeRow; row++) //redefine ignored rows
			{
				if (settings.IgnoreRows.Contains(row) == false)
				{
					nameRows.Add(row);
					if (++i == 3)
					{
						break;
					}
				}
			}
			ResetReader();
			settings.TypesRow = typeRow;
			settings.AddColumnNameRows(nameRows.ToArray());
		}

		/// <summary>
		/// Applies each guess in fixed priority: all-null gives String, then date-only, time-only
		/// or DateTime, Integer, LongInteger, Real, SingleReal, local currency, invariant currency,
		/// percent, Boolean, TimeSpan, else String. Integer comes before Real, so a column of whole
		/// numbers becomes Integer though Real also fits. Columns without a guesser keep their set
		/// type.
		/// </summary>
		private void SetTypes(ColumnTypeGuesser[] columnTypeGuessers)
		{
			for (int i = 0; i < constantFieldCount; i++)
			{
				ColumnTypeGuesser current = columnTypeGuessers[i];

				if (current != null)
				{
					if (current.AllNulls)
					{
						settings.SetColumnType(i, DataType.String, false);
					}
					else if (current.PossibleDateTime)
					{
						//Algorithm: if date and timestampt were found, choose the one with best score. So use date.
						if (current.PossibleDate)
						{
							SetDate(i, false);
						}
						else if (current.PossibleTime)
						{
							SetTime(i, false);
						}
						else
						{
							settings.SetColumnType(i, DataType.DateTime, false);
						}
					}
					else if (current.PossibleInt)
					{
						settings.SetColumnType(i, DataType.Integer, false);
					}
					else if (current.PossibleLongInt)
					{
						settings.SetColumnType(i, DataType.LongInteger, false);
					}
					else if (current.PossibleDouble)
					{
						settings.SetColumnType(i, DataType.Real, false);
					}
					else if (current.PossibleFloat)
					{
						settings.SetColumnType(i, DataType.SingleReal, false);
					}
					else if (current.PossibleCurrency)
					{
						SetCurrency(i, DataType.Currency);
					}
					else if (current.PossibleInvariantCurrency)
					{
						SetCurrency(i, DataType.Currency, current.InvariantCurrencyCultureName);
					}
					else if (current.PossiblePercent)
					{
						this.SetPercent(i);
					}
					else if (current.PossibleBoolean)
					{
						settings.SetColumnType(i, DataType.Boolean, false);
						this.settings.SetFormatter(i, current.MostProbableBooleanFormatter);
					}
					else if (current.PossibleTimeSpan)
					{
						settings.SetColumnType(i, DataType.TimeSpan, false);
						this.settings.SetFormatter(i, current.MostProbableTimeSpanFormatter);
					}
					else
					{
						settings.SetColumnType(i, DataType.String, false);
					}
				}
			}
		}

		/// <summary>
		/// Columns whose type is persistent in the settings are left unchanged.
		/// </summary>
		private void SetDate(int i, bool persist)
		{
			if (settings.IsPersistentDataType(i) == false)
			{
				settings.SetColumnType(i, DataType.Date, persist);
				settings.SetFormatter(i, DataType.Date.Formatter);
			}
		}

		private void SetTime(int i, bool persist)
		{
			if (settings.IsPersistentDataType(i) == false)
			{
				settings.SetColumnType(i, DataType.Time, persist);
				this.settings.SetFormatter(i, DataType.Time.Formatter);
			}
		}

		/// <summary>
		/// Percent columns stay Real; the percent mark makes TryGetDouble and TryGetFloat divide by
		/// 100, and the formatter shows percentages.
		/// </summary>
		private void SetPercent(int i)
		{
			settings.SetColumnType(i, DataType.Real, false);
			settings.AddPercentColumn(i);
			NumberFormatter formatter = (NumberFormatter)DataType.Real.CreateLocalizedFormatter();
			formatter.Category = NumberFormatCategory.Percentage;
			this.settings.SetFormatter(i, formatter);
		}

		/// <summary>
		/// Sets Currency-style parsing; with an invariant culture name, that culture's symbol is
		/// stored so TryGetDecimal parses with it, otherwise the formatter uses the reader's
		/// culture.
		/// </summary>
		private void SetCurrency(int i, DataType dt, string currencyCultureName)
		{
			// Can not set persistent default formatter/type for this one - we need a column to get a culture first i this method.
			if (settings.IsPersistentDataType(i) == false)
			{
				settings.SetColumnType(i, dt, false);
				settings.SetParser(i, NumberStyles.Currency);
				NumberFormatter formatter = (NumberFormatter)dt.CreateLocalizedFormatter();
				formatter.Category = NumberFormatCategory.Currency;
				if (currencyCultureName != null)
				{
					formatter.CurrencyCultureName = currencyCultureName;
					settings.SetInvariantCurrencySymbol(i, formatter.CurrencyCulture.NumberFormat.CurrencySymbol);
				}
				else
				{
					formatter.CurrencyCultureName = culture == null ? null : culture.Name;
				}

				this.settings.SetFormatter(i, formatter);
			}
		}

		private void SetCurrency(int i, DataType dt)
		{
			if (settings.IsPersistentDataType(i) == false)
			{
				SetCurrency(i, dt, null);
			}
		}

		/// <summary>
		/// Marks as ignored every sampled row with fewer than 2 fields, or fewer than 3 with a
		/// trailing separator, when the file has at least two columns. Example: with a trailing
		/// separator the line "x," has 2 fields and is ignored.
		/// </summary>
		private void TrimSingleColumns()
		{
			List<int> removeRows = new List<int>();
			if (this.fieldList != null && constantFieldCount > 1) //if there are at least two columns we dont have an all rows one column problem
			{
				for (int i = 0; i < this.fieldList.Length; i++)
				{
					if ((settings.HasTrailingSeparator && this.fieldList[i] < 3) || (!settings.HasTrailingSeparator && this.fieldList[i] < 2)) //if a row only has one column,
					{
						removeRows.Add(i);
					}
				}
			}
			ResetReader();
			settings.AddIgnoreRows(removeRows.ToArray());
		}

		/// <summary>
		/// Measures rows with the stored separator; constantFieldCount comes from the settings when
		/// they give one, else the largest count seen, minus one with a trailing separator.
		/// </summary>
		private void SetStoredSeparator(Stream stream, ref List<int> fields, ref object o)
		{
			TestSeparator(stream, settings.Separator, out fields, out o);
			if (fields.Count == 0 && returnAllRowsAndColumns == false)
			{
				fieldCount = 0;
				return;
			}
			else if (fields.Count == 0)
			{
				fields.Add(1);
				constantFieldCount = 1;
			}
			else if (settings.ConstantFieldCount > 0)
			{
				constantFieldCount = settings.ConstantFieldCount;
			}
			else
			{
				fields.Sort();

				constantFieldCount = fields[fields.Count - 1];
				if (settings.HasTrailingSeparator)
				{
					//If Trailing separator is true, then there is one column too many recorded in
					// constantFieldCount. We need the remove one column count.
					constantFieldCount--;
				}
			}
			fieldList = null;
		}

		private void ResetReader(Stream stream)
		{
			ResetReader();
			stream.Seek(0, SeekOrigin.Begin);
		}

		/// <summary>
		/// Puts the parse state back at the file start and marks the reader closed, which makes the
		/// settings writable; encoding, values cache and column names are kept.
		/// </summary>
		private void ResetReader()
		{
			row = 0;
			endOfFileReached = false;
			IsClosed = true;
			fieldValues = null;
			firstRead = true;
			isInsideQuote = false;
			badQuote = false;
		}

		/// <summary>
		/// Returns a unique name: an empty name becomes the default name with the 1-based index,
		/// and a name already used, compared trimmed and lower-case in the maps or the settings,
		/// gets " (2)", " (3)" and so on. Example: a second column named Price becomes "Price (2)",
		/// a third "Price (3)". With storeInNormalizedNames the result replaces the column's map
		/// entry, or goes to the not-included map for an ignored column.
		/// </summary>
		private string ValidateColumnName(string name, int index, bool storeInNormalizedNames)
		{
			if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
			{
				// This check keeps index + 1 from overflowing.
				if (index == int.MaxValue)
				{
					throw new FormatException("Column index is too high.");
				}
				name = string.Format(Thread.CurrentThread.CurrentUICulture, settings.DefaultColumnName, (index + 1).ToString(CultureInfo.InvariantCulture));
			}

			name = name.Trim();
			string normalizedNewName = name.ToLower(CultureInfo.InvariantCulture);

			if ((columnNameDictionary != null && columnNameDictionary.ContainsKey(normalizedNewName)) || settings.ColumnNameExists(normalizedNewName))
			{
				int count = 2;
				string newName = name + " (" + count.ToString(CultureInfo.InvariantCulture) + ")";

				normalizedNewName = newName.ToLower(CultureInfo.InvariantCulture);
				while ((columnNameDictionary != null && columnNameDictionary.ContainsKey(normalizedNewName)) || settings.ColumnNameExists(normalizedNewName))
				{
					newName = name + " (" + (++count).ToString(CultureInfo.InvariantCulture) + ")";
					normalizedNewName = newName.ToLower(CultureInfo.InvariantCulture);
				}
				name = newName;
			}

			if (storeInNormalizedNames)
			{
				string priorName;
				if (columnNameList.TryGetValue(index, out priorName))
				{
					columnNameList.Remove(index);
					columnNameDictionary.Remove(priorName);
				}

				columnNameListNotIncluded.Remove(index);

				if (settings.IgnoreColumns.Contains(index))
				{
					columnNameListNotIncluded.Add(index, normalizedNewName);
				}
				else
				{
					columnNameList.Add(index, normalizedNewName);
					columnNameDictionary.Add(normalizedNewName, index);
				}
			}

			return name;
		}

		/// <summary>
		/// Reads from the first line through the last header row, collecting name-row cells,
		/// applying the types row to column types, and adding every other non-ignored row before
		/// the start row to IgnoreRows. Then joins the name rows and makes unique names, persistent
		/// names first so header names are renamed around them.
		/// </summary>
		private void ParseHeaders()
		{
			using (Timing.BeginBlock("TextDataReader.ParseHeaders"))
			{
				settings.ValidateUniqueLines();

				if (settings.ColumnNameRows.Count == 0)
				{
					columnNames = null;
				}

				if (settings.ColumnNameRows.Count > 0 || settings.TypesRow > -1)
				{
					// Read returns every row here because ResetStream switched all-rows mode on
					// for this call.
					Read();
					int maxColumns = constantFieldCount == -1 ? fieldCount : constantFieldCount;
					string[][] columnNamesToConcatenate = new string[settings.ColumnNameRows.Count][];

					for (int i = 0; i < settings.ColumnNameRows.Count; i++)
					{
						columnNamesToConcatenate[i] = new string[maxColumns];
					}
					if (settings.ColumnNameRows.Count > 0)
					{
						columnNames = new string[maxColumns];
					}

					int concats = 0;
					do
					{
						// Rows before StartReadingRow are skipped; row - 1 is the zero-based index
						// of the row just read.
						if (row >= settings.StartReadingRow)
						{
							maxColumns = constantFieldCount == -1 ? fieldCount : constantFieldCount;
							//if reading a column name row, ignore null values
							if (settings.ColumnNameRows.Contains(row - 1)) //dont hide it, just concat it later
							{
								for (int column = 0; column < maxColumns; column++)
								{
									string value = GetFieldValue(column);
									columnNamesToConcatenate[concats][column] = value;
								}
								concats++;
							}
							else if (settings.TypesRow > -1 && settings.TypesRow.Equals(row - 1))
							{
								//Read types from the types row. We have to set the DataType for the column here, since we use a ColumnOffset later for IgnoreColumns, and we need to use the real columnindex.
								for (int i = 0; i < maxColumns; i++)
								{
									DataType columnType = TextDataReaderSettings.ValidateColumnType(GetFieldValue(i));
									if (columnType == DataType.Date)
									{
										SetDate(i, false);
									}
									else if (columnType == DataType.Time)
									{
										SetTime(i, false);
									}
									else
									{
										settings.SetColumnType(i, columnType, false);
									}
								}
							}
							else if (settings.IgnoreRows.Contains(row - 1) == false)
							{
								//set to false before and true after
								if (this.isDuringSetup)
								{
									// Open reader means read-only settings, so during setup they
									// are made writable just for this addition.
									settings.ReadOnly = false;
								}
								settings.AddIgnoreRow(row - 1); //dont ignore row if it's a name row or the types row
								if (this.isDuringSetup)
								{
									settings.ReadOnly = true;
								}
							}
						}
					} while (settings.HasMoreHeaders(row) && Read());

					if (maxColumns > 0 && settings.HasMoreHeaders(row))
					{
						throw new FormatException(); //This is not possible.
					}

					if (settings.ColumnNameRows.Count > 0)
					{
						columnNameList = new Dictionary<int, string>();
						columnNameDictionary = new Dictionary<string, int>();
						columnNameListNotIncluded = new Dictionary<int, string>();

						ConcatenateColumnNames(columnNamesToConcatenate);

						uniqueColumnNames = new string[maxColumns];

						for (int i = 0; i < maxColumns; i++)
						{
							if (settings.ColumnNameIsPersistent(i))
							{
								string name = settings.PersistentColumnName(i);
								settings.RemoveColumnName(i, false);
								uniqueColumnNames[i] = ValidateColumnName(name, i, true);
							}
						}
						for (int i = 0; i < maxColumns; i++)
						{
							if (settings.ColumnNameIsPersistent(i) == false)
							{
								uniqueColumnNames[i] = ValidateColumnName(columnNames[i], i, true);
							}
						}
					}

					if (fieldValues != null)
					{
						fieldValues.Clear();
					}
				}
				settings.UpdateColumnTypesGivenName(this.uniqueColumnNames);
			}
		}

		/// <summary>
		/// Joins up to three name rows per column with the ColumnNameConcatenation format. Null
		/// cells are filled first from the left neighbour or a fixed string, as the settings say; a
		/// column whose cells are all still null gets a null name. Example: rows Sales, null and
		/// Q1, Q2 with FromLeft give the pairs Sales and Q1, Sales and Q2.
		/// </summary>
		private void ConcatenateColumnNames(string[][] namesToConcatenate)
		{
			for (int i = 0; i < namesToConcatenate[0].Length; i++)
			{
				for (int j = 0; j < namesToConcatenate.Length; j++)
				{
					if (namesToConcatenate[j][i] == null)
					{
						if (i > 0 && settings.ColumnNameNullValueReplacement == TextDataReaderSettings.ColumnNameNullValueReplacementType.FromLeft)
						{ /* Use col-1 if null and col-1 is not null either */
							namesToConcatenate[j][i] = namesToConcatenate[j][i - 1];
						}
						else if (settings.ColumnNameNullValueReplacement == TextDataReaderSettings.ColumnNameNullValueReplacementType.ReplacementString)
						{
							namesToConcatenate[j][i] = settings.ColumnNameNullValueReplacementString;
						}
					}
				}
				switch (namesToConcatenate.Length)
				{
					case 1:
						columnNames[i] = namesToConcatenate[0][i];
						break;
					case 2:
						if (namesToConcatenate[0][i] == null && namesToConcatenate[1][i] == null)
						{
							columnNames[i] = null;
						}
						else
						{
							columnNames[i] = String.Format(Thread.CurrentThread.CurrentUICulture,
								settings.ColumnNameConcatenation, namesToConcatenate[0][i], namesToConcatenate[1][i]);
						}
						break;
					case 3:
						if (namesToConcatenate[0][i] == null && namesToConcatenate[1][i] == null && namesToConcatenate[2][i] == null)
						{
							columnNames[i] = null;
						}
						else
						{
							columnNames[i] = String.Format(Thread.CurrentThread.CurrentUICulture,
								settings.ColumnNameConcatenation, namesToConcatenate[0][i], namesToConcatenate[1][i], namesToConcatenate[2][i]);
						}
						break;
					default:
						throw new FormatException(); //This should not happen
				}
			}
		}

		/// <summary>
		/// Rewinds and opens a new StreamReader. The encoding is detected only while none is set:
		/// code page setting first, then byte order marks, then the Windows text test, then the
		/// default. With parseHeaders, header rows are consumed so the next Read returns the first
		/// data row.
		/// </summary>
		private void ResetStream(Stream stream, bool parseHeaders)
		{
			ResetReader(stream);

			if (encoding == null)
			{
				// Reversing the little-endian UTF-32 preamble gives the big-endian one.
				byte[] bigEndianUtf32BomPreamble = Encoding.UTF32.GetPreamble();
				Array.Reverse(bigEndianUtf32BomPreamble);

				if (settings.CodePage > -1)
				{
					encoding = EncodingExtension.GetEncoding(settings.CodePage);
				}
				else if (CheckByteOrderMark(stream, Encoding.UTF8.GetPreamble()))
				{
					encoding = Encoding.UTF8;
				}
				else if (CheckByteOrderMark(stream, Encoding.UTF32.GetPreamble()))
				{
					// Little-endian UTF-32 is checked before UTF-16 because the little-endian
					// UTF-16 mark is the start of the little-endian UTF-32 one.
					encoding = new UTF32Encoding(false, true);
				}
				else if (CheckByteOrderMark(stream, bigEndianUtf32BomPreamble))
				{
					encoding = new UTF32Encoding(true, true);
				}
				else if (CheckByteOrderMark(stream, Encoding.Unicode.GetPreamble()))
				{
					encoding = Encoding.Unicode;
				}
				else if (CheckByteOrderMark(stream, Encoding.BigEndianUnicode.GetPreamble()))
				{
					encoding = Encoding.BigEndianUnicode;
				}
				else if (CheckByteOrderMark(stream, new byte[] { 0x2b, 0x2f, 0x76, 0x38, 0x2d }))
				{
					encoding = Encoding.UTF7;
				}
				else if (IsTextUnicode(stream, ref encoding))
				{
					if (encoding == null)
					{
						encoding = new UnicodeEncoding(false, false);
					}
				}
				else
				{
					encoding = GetDefaultEncoding();
				}
			}

			// Uses the Encoding property, which falls back to the default encoding if detection
			// left none.
			reader = new StreamReader(stream, Encoding);
			IsClosed = false;

			if (parseHeaders)
			{
				bool oldReturnAllRowsAndColumns = returnAllRowsAndColumns;
				// Headers are parsed in all-rows mode so Read stops on every header row, and the
				// caller's mode is restored afterwards.
				returnAllRowsAndColumns = true;
				ParseHeaders();
				returnAllRowsAndColumns = oldReturnAllRowsAndColumns;
			}
		}

		//Always use this method for getting DataType from a column. I.e. no direct calls to this.settings
		public DataType GetDataType(int indexConverted)
		{
			// The type is looked up by file column, so in normal mode ignored columns shift the
			// index; Undefined is reported as String.
			int indexInFile = GetIndexInFile(indexConverted);

			DataType dataType = this.settings.GetDataType(indexInFile);
			if (dataType == DataType.Undefined)
			{
				dataType = DataType.String;
			}
			return dataType;
		}

		/// <summary>
		/// Clears types, the types row and column names, re-measures fields with the stored
		/// separator and, when guessing culture, clears the culture name so all candidates are
		/// tried; the last reset parses headers again.
		/// </summary>
		private void RetryTypes(Stream stream, bool guessCulture, ref List<int> fields, ref object o)
		{
			//remove all types for settings except column names
			settings.TypesRow = -1;

			settings.ClearDataTypes(false);
			settings.ClearColumnNames(false);
			SetStoredSeparator(stream, ref fields, ref o);
			ResetStream(stream, false);

			if (guessCulture)
			{
				ResetReader();
				settings.CultureName = ""; //change culture when guessing types.
			}
			ResetStream(stream, true);
		}

		#region WINAPI
		/// <summary>
		/// Bit flags passed to and returned by the Windows IsTextUnicode function; the code reads
		/// the four forward and four reverse test bits.
		/// </summary>
		[Flags]
		private enum IsTextUnicodeFlags
		{
			Ascii16 = 0x0001,
			ReverseAscii16 = 0x0010,
			Statistics = 0x0002,
			ReverseStatistics = 0x0020,
			Controls = 0x0004,
			ReverseControls = 0x0040,
			Signature = 0x0008,
			ReverseSignature = 0x0080,
			IllegalChars = 0x0100,
			OddLength = 0x0200,
			DbcsLeadbyte = 0x0400,
			NullBytes = 0x0100,
			UnicodeMask = IsTextUnicodeFlags.Ascii16 | IsTextUnicodeFlags.Statistics | IsTextUnicodeFlags.Controls | IsTextUnicodeFlags.Signature,
			ReverseMask = IsTextUnicodeFlags.ReverseAscii16 | IsTextUnicodeFlags.ReverseStatistics | IsTextUnicodeFlags.ReverseControls | IsTextUnicodeFlags.ReverseSignature,
			NotUnicodeMask = 0x0F00,
			NotAsciiMask = 0xF000,
		}

		private static class NativeMethods
		{
			/// <summary>
			/// On return the flags hold the tests that passed, which IsTextUnicode below turns into
			/// scores.
			/// </summary>
			[DllImport("advapi32", EntryPoint = "IsTextUnicode", CharSet = CharSet.Auto)]
			public static extern int IsTextUnicode(byte[] lpBuffer, int cb, ref TextDataReader.IsTextUnicodeFlags lpi);
		}
		#endregion

		/// <summary>
		/// Rejects numbers whose group separators are not where the culture puts them: the integer
		/// part is parsed, formatted again with N or C, and compared as text. Example in en-US:
		/// "12,34.5" parses as 1234, formats as "1,234" and differs, so it is rejected; "1,234.5"
		/// matches. Returns false when there is no group separator or the integer part does not
		/// parse, leaving the final parse to decide.
		/// </summary>
		private static bool InvalidGroupSeparator(string value, NumberStyles style, CultureInfo culture, Type type)
		{
			string groupSeparator = null;
			string decimalSeparator = null;
			string numberFormatString = null;

			if (style == NumberStyles.Currency)
			{
				groupSeparator = culture.NumberFormat.CurrencyGroupSeparator;
				decimalSeparator = culture.NumberFormat.CurrencyDecimalSeparator;
				numberFormatString = "C";
			}
			else
			{
				groupSeparator = culture.NumberFormat.NumberGroupSeparator;
				decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
				numberFormatString = "N";
			}

			int groupSeparatorIndex = (groupSeparator.Length == 1) ? value.IndexOf(groupSeparator[0]) : value.IndexOf(groupSeparator);

			if (groupSeparatorIndex < 0)
			{
				return false;
			}

			bool isSingleCharString = decimalSeparator.Length == 1;
			char decSeparatorChar = decimalSeparator[0];

			int decimalSeparatorIndex = isSingleCharString ? value.IndexOf(decSeparatorChar) : value.IndexOf(decimalSeparator);
			string valueWithoutDecimals = (decimalSeparatorIndex >= 0) ? value.Substring(0, decimalSeparatorIndex) : value;

			string stringWithThousandGroups = String.Empty;

			if (type == typeof(double))
			{
				double d;
				if (double.TryParse(valueWithoutDecimals, style, culture, out d) == false)
				{
					return false;
				}

				stringWithThousandGroups = d.ToString(numberFormatString, culture.NumberFormat);
			}
			else if (type == typeof(int))
			{
				int d;
				if (int.TryParse(valueWithoutDecimals, style, culture, out d) == false)
				{
					return false;
				}

				stringWithThousandGroups = d.ToString(numberFormatString, culture.NumberFormat);
			}
			else if (type == typeof(decimal))
			{
				decimal d;
				if (decimal.TryParse(valueWithoutDecimals, style, culture, out d) == false)
				{
					return false;
				}

				stringWithThousandGroups = d.ToString(numberFormatString, culture.NumberFormat);
			}
			else if (type == typeof(long))
			{
				long d;
				if (long.TryParse(valueWithoutDecimals, style, culture, out d) == false)
				{
					return false;
				}

				stringWithThousandGroups = d.ToString(numberFormatString, culture.NumberFormat);
			}
			else if (type == typeof(float))
			{
				float d;
				if (float.TryParse(valueWithoutDecimals, style, culture, out d) == false)
				{
					return false;
				}

				stringWithThousandGroups = d.ToString(numberFormatString, culture.NumberFormat);
			}
			else
			{
				return false;
			}

			int resultDecimalSeparatorIndex = (isSingleCharString) ? stringWithThousandGroups.IndexOf(decSeparatorChar) : stringWithThousandGroups.IndexOf(decimalSeparator);
			stringWithThousandGroups = (resultDecimalSeparatorIndex >= 0) ? stringWithThousandGroups.Substring(0, resultDecimalSeparatorIndex) : stringWithThousandGroups;

			if (style == NumberStyles.Currency)
			{
				valueWithoutDecimals = valueWithoutDecimals.ReplaceOrdinal(culture.NumberFormat.CurrencySymbol, string.Empty);
				stringWithThousandGroups = stringWithThousandGroups.ReplaceOrdinal(culture.NumberFormat.CurrencySymbol, string.Empty);
			}

			if (valueWithoutDecimals.Equals(stringWithThousandGroups) == false)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Compares the first bytes with the preamble and always seeks back to the start, so checks
		/// can be chained.
		/// </summary>
		private static bool CheckByteOrderMark(Stream stream, byte[] preamble)
		{
			byte[] wantedBytes = new byte[preamble.Length];
			if (stream.Read(wantedBytes, 0, wantedBytes.Length) != wantedBytes.Length)
			{
				stream.Seek(0, SeekOrigin.Begin);
				return false;
			}
			for (int i = 0; i < wantedBytes.Length; i++)
			{
				if (wantedBytes[i] != preamble[i])
				{
					stream.Seek(0, SeekOrigin.Begin);
					return false;
				}
			}
			// All were equal, return true
			stream.Seek(0, SeekOrigin.Begin);
			return true;
		}

		/// <summary>
		/// Current culture compare ignoring case, kana type and width; 0 means equal.
		/// </summary>
		private static int CultureAwareCompare(string nameA, string nameB)
		{
			return (CultureInfo.CurrentCulture.CompareInfo.Compare(
			nameA,
			nameB,
			CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth));
		}

		/// <summary>
		/// Samples up to 8192 bytes and asks the Windows IsTextUnicode function which tests pass.
		/// Forward bits and reverse bits shifted down by four are compared as numbers. If the call
		/// fails and neither scored, the sample is checked for UTF-8. A higher forward score, or a
		/// tie with a nonzero first byte, gives little-endian UTF-16; a positive reverse score
		/// gives big-endian; otherwise the caller uses little-endian UTF-16 without a mark. Samples
		/// of four bytes or fewer are not tested.
		/// </summary>
		private static bool IsTextUnicode(Stream stream, ref System.Text.Encoding encoding)
		{
			byte[] buf = new byte[8192];
			IsTextUnicodeFlags type = IsTextUnicodeFlags.Ascii16 | IsTextUnicodeFlags.ReverseAscii16 | IsTextUnicodeFlags.Controls | IsTextUnicodeFlags.ReverseControls | IsTextUnicodeFlags.IllegalChars;
			int bufLen = stream.Read(buf, 0, buf.Length);

			if (bufLen <= 4)
			{
				stream.Seek(0, SeekOrigin.Begin);
				return false;
			}

			int result = NativeMethods.IsTextUnicode(buf, bufLen, ref type);

			// Calculate forwards
			int forwardsScore = (int)(type & IsTextUnicodeFlags.UnicodeMask);

			// Calculate backwards
			int backwardsscore = (int)(type & IsTextUnicodeFlags.ReverseMask) >> 4;

			// No info => Not unicode!
			if (result == 0 && forwardsScore == 0 && backwardsscore == 0)
			{
				stream.Seek(0, SeekOrigin.Begin);
				if (IsTextUtf8(buf, bufLen))
				{
					encoding = Encoding.UTF8;
					return true;
				}
				return false; // not unicode of any kind, let it be...
			}

			if (forwardsScore > backwardsscore || (forwardsScore == backwardsscore && buf[0] != 0))
			{
				encoding = System.Text.Encoding.Unicode;
			}
			else if (backwardsscore > 0)
			{
				encoding = System.Text.Encoding.BigEndianUnicode;
			}
			//else we take default unicode
			stream.Seek(0, SeekOrigin.Begin);
			return true;
		}

		/// <summary>
		/// Walks the bytes as UTF-8: the number of high one bits after the first in a lead byte
		/// gives its continuation bytes, 1 to 3, each continuation must have 10 as its top bits,
		/// and an ASCII byte may not come while continuations are pending. Example: 0xC3 0xA9
		/// passes, 0xC3 0x41 fails. A pure ASCII sample returns false.
		/// </summary>
		private static bool IsTextUtf8(byte[] buf, int bufLength)
		{
			bool hasUtf8 = false;
			int numBytesLeft = 0;
			for (int i = 0; i < bufLength; i++)
			{
				byte octet = buf[i];
				if (octet >= 0x80)
				{
					hasUtf8 = true;
					if (numBytesLeft == 0)
					{
						numBytesLeft = 0;
						while ((octet << 1 & 0x80) != 0)
						{
							numBytesLeft++;
							octet <<= 1;
						}
						if (numBytesLeft < 1)
						{
							return false;
						}
						if (numBytesLeft > 3)
						{
							return false;
						}
					}
					else if ((octet & (byte)0xc0) != 0x80)
					{
						return false;
					}
					else
					{
						numBytesLeft--;
					}
				}
				else
				{
					if (numBytesLeft > 0)
					{
						return false;
					}
				}
			}
			return hasUtf8;
		}
		#endregion
	}
}
#pragma warning restore 1591
