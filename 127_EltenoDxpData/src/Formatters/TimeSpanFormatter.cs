/*
 * Turns TimeSpan values into text and back, using a small pattern language of field letters d, h,
 * m, s and f with literal separators between them. ParseFormatString compiles a pattern into a
 * field list and a separator list with null markers. The instance stores both, and Format and the
 * static TryParse walk them in step, so the constructors and the FormatString setter compile the
 * pattern before either is used. Static lists of standard and fallback patterns are built once,
 * shared by every instance under locks, and grow when instances are deserialized. When enabled,
 * TryParse falls back to the shared fallback patterns through TryParseOther, caching the index of
 * the last one that matched.
 */
namespace Elteno.Dxp.Data.Formatters
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Runtime.Serialization;
	using System.Text;
	using Elteno.Dxp.Data.Collections;
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// A formatter that represents the difference between two dates
	/// </summary>
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	[Serializable]
	public sealed class TimeSpanFormatter : DataFormatterBase
	{
		/// <summary>
		/// Ordered from the smallest unit up to Days; code compares members with &gt; to track the
		/// highest unit, so reordering them changes both parsing and printing. Each two-digit form
		/// sits just below its one-letter form.
		/// </summary>
		internal enum TimeSpanFields { Undefined, Fractions, SecondsWithTwoDigits, Seconds, MinutesWithTwoDigits, Minutes, HoursWithTwoDigits, Hours, Days }

		private const long MaxDays = 10675199; // = 9223372036854775807 (max TimeSpan in ticks) / (24*60*60*10*1000*1000) (= a day in ticks)
		private const ulong MaxTicksExceptFraction = 9223372036850000000; // 9223372036854775807 (max TimeSpan in ticks)/(10*1000*1000) = 922337203685
		private const double MaxMsForExtremeValues = 477.4999; // Needed to avoid wrong rounding for extreme values
		/// <summary>
		/// The pattern in effect; every path that sets it also runs ParseFormatString into the
		/// fields below, which Format and TryParse read instead of the string.
		/// </summary>
		private string formatString;
		private bool currentFormatStringIsStandard;
		/// <summary>
		/// Compiled separators in pattern order, with a null entry at each field position; each
		/// null lines up with the next entry of fieldOrder, so the count of nulls equals
		/// fieldOrder.Length.
		/// </summary>
		private string[] detailedFormattingInformation;
		private TimeSpanFields[] fieldOrder;
		/// <summary>
		/// Largest unit in the pattern; it lets that unit exceed its usual range when parsing and,
		/// for the one-letter forms, be printed as a total rather than a component.
		/// </summary>
		private TimeSpanFields highestUnit;
		/// <summary>
		/// Digits printed for the fraction field, 1 to 3, with 3 for a bare 'f'. fractionDivFactor
		/// is 10^(7 - fractionDecimals), so f2 gives 100000 and turns 4567890 sub-second ticks into
		/// 45.
		/// </summary>
		private int fractionDecimals;
		private long fractionDivFactor;
		private string fractionFormatString;
		private bool tryParseAllPossibleFormatStrings;
		/// <summary>
		/// Index into parseStrings of the pattern that last parsed input in TryParseOther, tried
		/// first on the next call; -1 means none yet. The class only ever appends to parseStrings,
		/// so a stored index keeps naming the same pattern.
		/// </summary>
		private int latestSuccesfulParseStringIndex;

		private static readonly List<string> formatStrings; // Stores all formatstring that should be included in the Standardformattingcontrolpanel
		private static readonly List<string> parseStrings; // Stores all formatstrings that should be parsed (Note that formatstrings also should be parsed)
		/// <summary>
		/// Index of the last pattern added by the static constructor, "d.h:m:s.f3"; later additions
		/// are appended after it, so it keeps naming the default.
		/// </summary>
		private static readonly int defaultFormattingStringIndex;

		static TimeSpanFormatter()
		{
			// Each pattern with localized unit names is paired with a variant whose English unit
			// letters are escaped with backslashes; the variant is added only when the two differ
			// ordinally, so the pair is not listed twice. Only the millisecond patterns and two
			// compact ones also go to parseStrings, the fallbacks TryParseOther tries.
			formatStrings = new List<string>();
			parseStrings = new List<string>();

			string newFormatString = "d " + StripResourceString(Resources.TimeSpanFormatter_ShortDaysName);
			formatStrings.Add(newFormatString);
			string newFormatStringExactlyOneDayCase = "d \\d";
			if(!newFormatString.EqualsOrdinal(newFormatStringExactlyOneDayCase))
			{
				formatStrings.Add(newFormatStringExactlyOneDayCase);
			}

			newFormatString = "d " + StripResourceString(Resources.TimeSpanFormatter_ShortDaysName) + " hh " + StripResourceString(Resources.TimeSpanFormatter_ShortHoursName);
			formatStrings.Add(newFormatString);
			newFormatStringExactlyOneDayCase = "d \\d hh \\h";
			if(!newFormatString.EqualsOrdinal(newFormatStringExactlyOneDayCase))
			{
				formatStrings.Add(newFormatStringExactlyOneDayCase);
			}

			newFormatString = "d " + StripResourceString(Resources.TimeSpanFormatter_ShortDaysName) + " hh " + StripResourceString(Resources.TimeSpanFormatter_ShortHoursName) + " mm " + StripResourceString(Resources.TimeSpanFormatter_ShortMinutesName);
			formatStrings.Add(newFormatString);
			newFormatStringExactlyOneDayCase = "d \\d hh \\h mm \\m";
			if(!newFormatString.EqualsOrdinal(newFormatStringExactlyOneDayCase))
			{
				formatStrings.Add(newFormatStringExactlyOneDayCase);
			}

			newFormatString = "d " + StripResourceString(Resources.TimeSpanFormatter_ShortDaysName) + " hh " + StripResourceString(Resources.TimeSpanFormatter_ShortHoursName) + " mm " + StripResourceString(Resources.TimeSpanFormatter_ShortMinutesName) + " ss " + StripResourceString(Resources.TimeSpanFormatter_ShortSecondsName);
			formatStrings.Add(newFormatString);
			newFormatStringExactlyOneDayCase = "d \\d hh \\h mm \\m ss \\s";
			if(!newFormatString.EqualsOrdinal(newFormatStringExactlyOneDayCase))
			{
				formatStrings.Add(newFormatStringExactlyOneDayCase);
			}

			newFormatString = "d " + StripResourceString(Resources.TimeSpanFormatter_ShortDaysName) + " hh " + StripResourceString(Resources.TimeSpanFormatter_ShortHoursName) + " mm " + StripResourceString(Resources.TimeSpanFormatter_ShortMinutesName) + " ss " + StripResourceString(Resources.TimeSpanFormatter_ShortSecondsName) + " f3 " + StripResourceString(Resources.TimeSpanFormatter_ShortMillisecondsName);
			formatStrings.Add(newFormatString);
			parseStrings.Add(newFormatString); // Inclusion only for purpose of backwards compatibility
			newFormatStringExactlyOneDayCase = "d \\d hh \\h mm \\m ss \\s f3 \\m\\s";
			if(!newFormatString.EqualsOrdinal(newFormatStringExactlyOneDayCase))
			{
				formatStrings.Add(newFormatStringExactlyOneDayCase);
				parseStrings.Add(newFormatStringExactlyOneDayCase);  // Inclusion only for purpose of backwards compatibility
			}

            // -------- Formats with long text

			newFormatString = "d " + StripResourceString(Resources.TimeSpanFormatter_LongDaysName);
			formatStrings.Add(newFormatString);
			newFormatStringExactlyOneDayCase = "d \\day\\s";
			if(!newFormatString.EqualsOrdinal(newFormatStringExactlyOneDayCase))
			{
				formatStrings.Add(newFormatStringExactlyOneDayCase);
			}

			newFormatString = "d " + StripResourceString(Resources.TimeSpanFormatter_LongDaysName) + " hh " + StripResourceString(Resources.TimeSpanFormatter_LongHoursName);
			formatStrings.Add(newFormatString);
			newFormatStringExactlyOneDayCase = "d \\day\\s hh \\hour\\s";
			if(!newFormatString.EqualsOrdinal(newFormatStringExactlyOneDayCase))
			{
				formatStrings.Add(newFormatStringExactlyOneDayCase);
			}

			newFormatString = "d " + StripResourceString(Resources.TimeSpanFormatter_LongDaysName) + " hh " + StripResourceString(Resources.TimeSpanFormatter_LongHoursName) + " mm " + StripResourceString(Resources.TimeSpanFormatter_LongMinutesName);
			formatStrings.Add(newFormatString);
			newFormatStringExactlyOneDayCase = "d \\day\\s hh \\hour\\s mm \\minute\\s";
			if(!newFormatString.EqualsOrdinal(newFormatStringExactlyOneDayCase))
			{
				formatStrings.Add(newFormatStringExactlyOneDayCase);
			}

			newFormatString = "d " + StripResourceString(Resources.TimeSpanFormatter_LongDaysName) + " hh " + StripResourceString(Resources.TimeSpanFormatter_LongHoursName) + " mm " + StripResourceString(Resources.TimeSpanFormatter_LongMinutesName) + " ss " + StripResourceString(Resources.TimeSpanFormatter_LongSecondsName);
			formatStrings.Add(newFormatString);
			newFormatStringExactlyOneDayCase = "d \\day\\s hh \\hour\\s mm \\minute\\s ss \\secon\\d\\s";
			if(!newFormatString.EqualsOrdinal(newFormatStringExactlyOneDayCase))
			{
				formatStrings.Add(newFormatStringExactlyOneDayCase);
			}

			newFormatString = "d " + StripResourceString(Resources.TimeSpanFormatter_LongDaysName) + " hh " + StripResourceString(Resources.TimeSpanFormatter_LongHoursName) + " mm " + StripResourceString(Resources.TimeSpanFormatter_LongMinutesName) + " ss " + StripResourceString(Resources.TimeSpanFormatter_LongSecondsName) + " f3 " + StripResourceString(Resources.TimeSpanFormatter_LongMillisecondsName);
			formatStrings.Add(newFormatString);
			parseStrings.Add(newFormatString); // Inclusion only for purpose of backwards compatibility
			newFormatStringExactlyOneDayCase = "d \\day\\s hh \\hour\\s mm \\minute\\s ss \\secon\\d\\s f3 \\milli\\secon\\d\\s";
			if(!newFormatString.EqualsOrdinal(newFormatStringExactlyOneDayCase))
			{
				formatStrings.Add(newFormatStringExactlyOneDayCase);
				parseStrings.Add(newFormatStringExactlyOneDayCase); // Inclusion only for purpose of backwards compatibility
			}

            // ----------- Miscellaneous formats
			formatStrings.Add("hh:mm:ss");
			formatStrings.Add("hh:mm:ss.f3");
			parseStrings.Add("hh:mm:ss.f3"); // Inclusion only for purpose of backwards compatibility
			formatStrings.Add("d");
			formatStrings.Add("d.h");
			formatStrings.Add("d.h:m");
			formatStrings.Add("d.h:m:s");
			formatStrings.Add("d.h:m:s.f3");
			parseStrings.Add("d.h:m:s.f3"); // Inclusion only for purpose of backwards compatibility

			// Taken after the last Add so that it points at the final pattern built here.
			defaultFormattingStringIndex = formatStrings.Count-1;
		}

        #region Serialization

		// ----------- Serialization functionality -----------

		[DoNotUseOutsideAssembly]
		internal TimeSpanFormatter()
		{
			// Every access to the shared lists in this class locks the list itself, because
			// deserialization and AddNewFormatString_ExposedForUnitTests can append to them at any
			// time.
			lock (formatStrings)
			{
				formatString = formatStrings[defaultFormattingStringIndex];
			}

			currentFormatStringIsStandard = true;
			this.latestSuccesfulParseStringIndex = -1;
			// Compiles the default pattern into the instance fields that Format and TryParse
			// depend on.
			ParseFormatString(this.formatString, out this.fieldOrder, out this.detailedFormattingInformation, out this.fractionDecimals, out this.fractionDivFactor, out this.fractionFormatString, out this.highestUnit);
		}

		private TimeSpanFormatter(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Restores the three stored values and recompiles the pattern. A pattern that was
			// standard when saved is re-registered in formatStrings, and every restored pattern is
			// added to parseStrings, so it becomes a fallback candidate in TryParseOther for every
			// instance in the process.
			this.formatString = info.GetString("FormatString");
			this.currentFormatStringIsStandard = info.GetBoolean("StandardFormatString");
			this.tryParseAllPossibleFormatStrings = info.GetBoolean("TryParseAllPossibleFormatStrings");

			if (this.currentFormatStringIsStandard)
			{
				lock (formatStrings)
				{
					if (!formatStrings.Contains(this.formatString))
					{
						formatStrings.Add(this.formatString);
					}
				}
			}

			lock (parseStrings)
			{
				if (!parseStrings.Contains(this.formatString))
				{
					parseStrings.Add(this.formatString);
				}
			}

			// The cached fallback index is not serialized, so it starts empty again.
			this.latestSuccesfulParseStringIndex = -1;
			ParseFormatString(this.formatString, out this.fieldOrder, out this.detailedFormattingInformation, out this.fractionDecimals, out this.fractionDivFactor, out this.fractionFormatString, out this.highestUnit);
		}

        #endregion


        #region Public properties

		// ---------- Public properties ----------

		[DoNotUseOutsideAssembly]
		internal static IList<string> ParseStrings
		{
			get
			{
				lock(parseStrings)
				{
					// Returns a read-only copy taken under the lock, so callers can enumerate it
					// while other threads append.
					return Array.AsReadOnly(parseStrings.ToArray());
				}
			}
		}

		internal static String DefaultFormatString
		{
			get
			{
				lock(formatStrings)
				{
					return formatStrings[defaultFormattingStringIndex];
				}
			}
		}

		internal static IList<string> StandardFormatStrings
		{
			get
			{
				lock(formatStrings)
				{
					return Array.AsReadOnly(formatStrings.ToArray());
				}
			}
		}

		// ---------- Internal properties ----------

		internal string FormatString
		{
			get { return formatString; }
			set
			{
				// Null or empty input is rejected before the read-only check.
				if (string.IsNullOrEmpty(value))
				{
					throw new FormatException("Format string is null or empty");
				}

				CheckReadOnly();
                  // A standard pattern is stored and then compiled, while any other pattern is
                  // compiled first, so a FormatException from ParseFormatString leaves
                  // formatString and the standard flag unchanged.
                  if (IsStandardFormatString(value))
				  {
				    formatString = value;
				    currentFormatStringIsStandard = true;
				    ParseFormatString(formatString, out fieldOrder, out detailedFormattingInformation, out fractionDecimals, out fractionDivFactor, out fractionFormatString, out highestUnit);
				  }
				  else
				  {
				    ParseFormatString(value, out fieldOrder, out detailedFormattingInformation, out fractionDecimals, out fractionDivFactor, out fractionFormatString, out highestUnit);
                    formatString = value;
					  currentFormatStringIsStandard = false;
                  }
			}
		}
		
		internal int FractionDecimals { get { return fractionDecimals; } }

		[DoNotUseOutsideAssembly]
		internal bool TryParseAllPossibleFormatStrings
		{
			get { return tryParseAllPossibleFormatStrings; }
			set
			{
				// Turns on the fallback to the shared parse patterns inside TryParse.
				CheckReadOnly();
				tryParseAllPossibleFormatStrings = value;
			}
		}

        #endregion


        #region Public methods

		// ---------- Public methods ----------

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="obj"/> is null.
        /// </exception>
        [ApiVersion("3.1.0")]
        public override string Format(object obj)
        {
            // A null argument throws; any object that is not a TimeSpan yields null rather than an
            // exception.
            Robustness.ValidateArgumentNotNull("obj", obj);
            if (!(obj is TimeSpan))
            {
                return null;
            }
            return Format((TimeSpan)obj);
		}

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="str"/> is null.
        /// </exception>
        [ApiVersion("3.1.0")]
        public override object Parse(string str)
		{
            object result;
            // Returns null when TryParse fails.
            return TryParse(str, out result) ? result : null;
		}

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="str"/> is null.
        /// </exception>
        [ApiVersion("3.1.0")]
        public override bool TryParse(string str, out object result)
        {
            Robustness.ValidateArgumentNotNull("str", str);
            TimeSpan timeSpan;
            bool success = TryParse(str, out timeSpan);
            // result is set even on failure, then holding a zero TimeSpan from the parsing
            // methods.
            result = timeSpan;
            return success;
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        [ApiVersion("3.1.0")]
        public override bool Equals(object obj)
        {
            // Two formatters are equal when the base comparison agrees and their pattern strings
            // match ordinally; the fallback flag and the cached index are not compared.
            if (this == obj)
            {
                return true;
            }

            var other = obj as TimeSpanFormatter;

            if (other == null)
            {
                return false;
            }

            if (!base.Equals(obj))
            {
                return false;
            }

            if (!FormatString.EqualsOrdinal(other.FormatString))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        [ApiVersion("3.1.0")]
        public override int GetHashCode()
        {
            // Combines the same two inputs that Equals compares, so equal formatters hash equally.
            int result = 23;

            // Multiply by 37 to ensure associativiy
            result = (result * 37) + base.GetHashCode();
            result = (result * 37) + FormatString.GetHashCodeOrdinal();

            return result;
        }

        /// <seealso cref="ISerializable.GetObjectData"/>
        [ApiVersion("3.1.0")]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes the pattern, its standard flag and the fallback flag that the deserialization
            // constructor reads back; Major and Minor repeat the PersistenceVersion(6, 0) on the
            // class.
            base.GetObjectData(info, context);
            info.AddValue("FormatString", formatString);
            info.AddValue("StandardFormatString", currentFormatStringIsStandard);
            info.AddValue("TryParseAllPossibleFormatStrings", tryParseAllPossibleFormatStrings);
            info.AddValue("Major", 6);
			info.AddValue("Minor", 0);
        }

        #endregion


        #region Internal methods

		// ---------- Internal methods; Not to be used beynd this assembly nor for instances of the formatter externally ----------

		[DoNotUseOutsideAssembly]
		internal static void AddNewFormatString_ExposedForUnitTests(string str)
		{
			// Appends a pattern to the shared standard list unless an ordinal-equal one is already
			// there; it then counts for IsStandardFormatString and StandardFormatStrings, but is
			// not added to parseStrings.
			lock(formatStrings)
			{
				if (!formatStrings.Contains(str))
				{
					formatStrings.Add(str);
				}
			}
		}

		internal static bool IsStandardFormatString(string str)
		{
			lock (formatStrings)
			{
				foreach (string s in formatStrings)
				{
					// Unlike the ordinal Contains checks elsewhere, this match uses
					// String.Compare, case-sensitive, with the culture from
					// Localization.InvariantCulture.
					if (String.Compare(str, s, false, Localization.InvariantCulture) == 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		internal override void AddToHashValue(HashValueBuilder hashValueBuilder)
		{
			base.AddToHashValue(hashValueBuilder);
			// Beyond the base data only the pattern is hashed, in line with what Equals compares.
			hashValueBuilder.Add(this.FormatString);
		}

		[DoNotUseOutsideAssembly]
		internal bool TryParse(string str, out TimeSpan timeSpan)
		{
			// The instance's own compiled pattern is tried first; the shared fallback patterns are
			// used only when that fails and tryParseAllPossibleFormatStrings is set. TryParseOther
			// may update latestSuccesfulParseStringIndex through the ref.
			bool success = TryParse(str, out timeSpan, this.fieldOrder, this.highestUnit, this.detailedFormattingInformation);
			if (!success && this.tryParseAllPossibleFormatStrings && TryParseOther(str, out timeSpan, this.formatString, ref this.latestSuccesfulParseStringIndex))
			{
				success = true;
			}
			return success;
		}

        #endregion


        #region Private methods

		// ---------- Private methods ----------

		// If the resource string contains a backslash after its first character, this method returns the part starting at that backslash
		private static string StripResourceString(string resourceString)
		{
			// For "ab\c" the backslash is at index 2 and the result is "\c"; with no backslash, or
			// one at index 0, the whole string is kept.
			int backwardsSlashIndex = resourceString.IndexOfOrdinal('\\');
			if (backwardsSlashIndex > 0)
			{
				return resourceString.Substring(backwardsSlashIndex);
			}
			return resourceString;
		}

		private static bool TryParseOther(string str, out TimeSpan timeSpan, string excludeParseString, ref int latestSuccesfulStringIndex)
		{
			TimeSpanFields[] newFieldOrder;
			string[] newDetailedFormattingInformation;
			int newFractionDecimals;
			long newFractionDivFactor;
			string newFractionFormatString;
			TimeSpanFields newHighestUnit;
			List<string> parseStringClone;

			// Works on a snapshot of parseStrings taken under the lock, so the lock is not held
			// while parsing and patterns appended meanwhile are ignored. Each candidate is
			// compiled afresh, and its fraction outputs are discarded because parsing needs only
			// the field order, the highest unit and the separators.
			lock (parseStrings)
			{
				parseStringClone = new List<string>(parseStrings);
			}

			// The pattern that matched last time is tried first; the bounds check also covers the
			// -1 of an empty cache.
			if (latestSuccesfulStringIndex >= 0 && latestSuccesfulStringIndex < parseStringClone.Count)
			{
				ParseFormatString(parseStringClone[latestSuccesfulStringIndex], out newFieldOrder, out newDetailedFormattingInformation, out newFractionDecimals, out newFractionDivFactor, out newFractionFormatString, out newHighestUnit);
				if (TryParse(str, out timeSpan, newFieldOrder, newHighestUnit, newDetailedFormattingInformation))
				{
					return true;
				}
			}

			for (int i = 0; i < parseStringClone.Count; i++)
			{
				// Skips the pattern already tried above and the instance's own pattern, which the
				// caller has tried; != compares string contents here.
				if (i != latestSuccesfulStringIndex && parseStringClone[i] != excludeParseString)
				{
					ParseFormatString(parseStringClone[i], out newFieldOrder, out newDetailedFormattingInformation, out newFractionDecimals, out newFractionDivFactor, out newFractionFormatString, out newHighestUnit);
					if (TryParse(str, out timeSpan, newFieldOrder, newHighestUnit, newDetailedFormattingInformation))
					{
						// Only a match found in this loop updates the cache; a hit on the cached
						// pattern leaves it as it is.
						latestSuccesfulStringIndex = i;
						return true;
					}
				}
			}
			timeSpan = new TimeSpan();
			return false;
		}

		private static bool TryParse(string str, out TimeSpan timeSpan, TimeSpanFormatter.TimeSpanFields[] fieldOrder, TimeSpanFormatter.TimeSpanFields highestUnit, string[] detailedFormattingInformation)
		{
			// Scans the input once, alternating between matching a separator and collecting digits
			// for the current field. When a character ends a field, that field's ticks are added
			// and the next separator is loaded. For "d.h:m:s.f3", the input "1.02:03:04.5" gives 1
			// day, 2 hours, 3 minutes, 4 seconds and 5000000 ticks for the one-digit fraction.
			char[] c = str.ToCharArray();
			int currentValue = 0;
			// Starts at 1 because fieldOrder[0] becomes the current field right away.
			int currentFieldOrderListPosition = 1;
			int zeroDigit = Convert.ToInt32('0');
			TimeSpanFields currentField = fieldOrder[0];
			ulong totalTicks = 0;
			int noOfDigits = 0;
			// True once the current field has a digit and reset for each field, while
			// foundAnDigits records whether any field had one.
			bool foundDigitsInOriginalFormatstring = false;
			bool foundAnDigits = false;
			bool daysSignIsNegative = false;
			bool firstDetailedCharFound = false;
			// A non-null first entry is a preamble that must be matched before the first field.
			bool readDetailedFormatString = detailedFormattingInformation[0] != null;
			char[] currentDetailedFormatString = readDetailedFormatString ? detailedFormattingInformation[0].Trim().ToCharArray() : null;  // The ' ' works as a joker which can be replaced by any character.
			int currentDetailedFormatStringPosition = 0;
			int indexInDetailFormattingInformationArray = 0;

			timeSpan = new TimeSpan();

			// A preamble made only of blanks trims to nothing; it is skipped, and the index moves
			// on to the first field's null marker.
			if (readDetailedFormatString && currentDetailedFormatString.Length == 0)
			{
				readDetailedFormatString = false;
				currentDetailedFormatString = null;
				indexInDetailFormattingInformationArray++;
			}

			for (int i = 0; i < c.Length; i++)
			{
				if (c[i] == ' ' && !firstDetailedCharFound)
				{
					continue;  // Blanks before anything else than the preamble are ignored
				}
				firstDetailedCharFound = true;

				if (readDetailedFormatString)
				{
					// A joker separator consumes any one input character as its
					// match.
					if (currentDetailedFormatString.Length == 1 && currentDetailedFormatString[0] == ' ')
					{
						currentDetailedFormatStringPosition++;
					}
					else
					{
						// Input blanks are skipped without advancing through the separator, so
						// blanks are accepted anywhere inside or around a separator; any other
						// character must equal the next separator character.
						if (c[i] != ' ')
						{
							if (c[i] != currentDetailedFormatString[currentDetailedFormatStringPosition++])
							{
								return false;
							}
						}
					}

					// The separator is not complete yet, so the next input character continues it.
					if (currentDetailedFormatStringPosition < currentDetailedFormatString.Length)
					{
						continue;
					}

					// After a full separator comes a field's null marker. If the array ends here,
					// the pattern ended with a trailing separator and the break ignores any
					// remaining input.
					indexInDetailFormattingInformationArray++;
					if (indexInDetailFormattingInformationArray < detailedFormattingInformation.Length)
					{
						readDetailedFormatString = false;
						currentDetailedFormatString = null;
						currentDetailedFormatStringPosition = 0;
						continue;
					}

					currentField = TimeSpanFields.Undefined;
					noOfDigits = 0;
					currentValue = 0;
					break;
				}

				// A sign is accepted only before the first digit of a Days field; anywhere else it
				// fails the parse.
				if (c[i] == '+')
				{
					if (noOfDigits == 0 && currentField == TimeSpanFields.Days)
					{
						daysSignIsNegative = false;
						continue;
					}
					return false;
				}

				if (c[i] == '-')
				{
					if (noOfDigits == 0 && currentField == TimeSpanFields.Days)
					{
						daysSignIsNegative = true;
						continue;
					}
					return false;
				}

				if (c[i] >= '0' && c[i] <= '9')
				{
					// Digits accumulate as a decimal number, so "047" gives 47 with noOfDigits 3;
					// the digit count also scales fractions.
					currentValue = (10 * currentValue) + Convert.ToInt32(c[i]) - zeroDigit;
					noOfDigits++;
					foundAnDigits = foundDigitsInOriginalFormatstring = true;
					continue;
				}

				// A blank before a field's first digit is skipped; any other non-digit, or a blank
				// after digits, ends the current field.
				if(noOfDigits != 0 || c[i] != ' ')
				{
					// A non-blank character in a field's place before any digit fails the parse;
					// input may still stop early, which leaves later fields at zero.
					if (!foundDigitsInOriginalFormatstring)
					{
						return false;
					}
									
					ulong currentTicks = 0L;
					if (!CalculateTicks(currentValue, currentField, highestUnit, noOfDigits, totalTicks, ref currentTicks))
					{
						return false;
					}
					totalTicks += currentTicks;
					
					// The one sum allowed above long.MaxValue is exactly long.MaxValue + 1 with a
					// minus sign, the magnitude of TimeSpan.MinValue.
					if (totalTicks > long.MaxValue && !((totalTicks == ((ulong)long.MaxValue + 1) && daysSignIsNegative == true)))
					{
						return false;
					}

					// Moves on to the separator that follows this field; the i-- makes the loop
					// read the same character again as that separator's first character.
					indexInDetailFormattingInformationArray++;
					if (indexInDetailFormattingInformationArray < detailedFormattingInformation.Length)
					{
						readDetailedFormatString = true;
						currentDetailedFormatString = detailedFormattingInformation[indexInDetailFormattingInformationArray].Trim().ToCharArray();
						// A separator of only blanks becomes a single joker blank, which consumes
						// whichever one character follows the field.
						if (currentDetailedFormatString.Length == 0)
						{
							currentDetailedFormatString = new[] { ' ' };
						}
						// After the last field the current field becomes Undefined (0), so a
						// trailing separator can still be matched.
						currentField = currentFieldOrderListPosition < fieldOrder.Length ? fieldOrder[currentFieldOrderListPosition++] : 0;
						noOfDigits = 0;
						currentValue = 0;
						foundDigitsInOriginalFormatstring = false;
						i--;					  // Continue to parse the same character
						continue;
					}

					// No separator follows the last field, so parsing stops here and the rest of
					// the input is ignored.
					currentField = TimeSpanFields.Undefined;
					noOfDigits = 0;
					currentValue = 0;
					break;
				}
			}

			// Input with no digit at all fails, and that includes empty or blank input.
			if (!foundAnDigits)
			{
				return false;
			}

			// The last field has no terminating character, so its ticks are added here.
			if (noOfDigits > 0)
			{
				ulong currentTicks = 0L;
				if (!CalculateTicks(currentValue, currentField, highestUnit, noOfDigits, totalTicks, ref currentTicks))
				{
					return false;
				}
				totalTicks += currentTicks;

				// The magnitude of TimeSpan.MinValue does not fit a positive TimeSpan, so MinValue
				// is returned directly instead of being built and negated.
				if (totalTicks == ((ulong)long.MaxValue + 1) && daysSignIsNegative == true && currentField == TimeSpanFields.Fractions)
				{
					timeSpan = TimeSpan.MinValue;
					return true;
				}

				if (totalTicks > long.MaxValue)
				{
					return false;
				}
			}

			timeSpan = new TimeSpan((long)totalTicks);
			// Ticks that are already negative are left as they are, since negating
			// TimeSpan.MinValue overflows.
			if (daysSignIsNegative && timeSpan.Ticks >= 0L)
			{
				timeSpan = -timeSpan;
			}

			return true;
		}

        /// <summary>
        /// Takes a formatstring and divides it into elements where part of it is parsed into an array of enms (= "fieldOrder").
        /// The part of the string that remains is the delimiter String and is parsed into the array detailedFormattingInformation,
        /// where a null entry marks the position of a field.
        /// Thus, fieldOrder might look like this: enm.HourWithTwoDigits, enm.MinuteWithTwoDigits, enm.SecondsWithTwoDigits and
        /// detailedFormattingInformation might then in turn look like [null, ":", null, ":", null]
        /// </summary>
        /// <param name="formatString">The formatstring from which the other parameters are created</param>
        /// <param name="fieldOrder">An array representation of the formatstring</param>
        /// <param name="detailedFormattingInformation">The delimiters of the formatstring</param>
        /// <param name="fractionDecimals">Determines the precision of the fraction</param>
        /// <param name="fractionDivFactor">The divisor applied to the sub-second ticks to get the fraction</param>
        /// <param name="fractionFormatString">Determines the format of the fraction</param>
        /// <param name="highestUnit">Contains the highest unit of the formatstring. Thus if the formatstring = "d-hh", then highestUnit = TimeSpanFields.Days </param>
		private static void ParseFormatString(string formatString, out TimeSpanFields[] fieldOrder, out string[] detailedFormattingInformation, out int fractionDecimals, out long fractionDivFactor, out string fractionFormatString, out TimeSpanFields highestUnit)
		{
			fractionDecimals = 0;
			fractionDivFactor = 0;
			fractionFormatString = null; 
			char[] formatStringAsChars = formatString.ToCharArray();
			int i = 0;
			bool isEscapeChar = false;
			// Collects separator characters until the next field letter flushes them into the list
			// as one entry.
			StringBuilder delimiterBeforeValue = new StringBuilder();
			List<string> detailedFormattingInformationList = new List<string>();
			List<TimeSpanFields> fieldOrderList = new List<TimeSpanFields>();
			// The field most recently added with no separator after it, or Undefined once a
			// separator character has been seen; it pairs letters such as "hh" and rejects fields
			// placed side by side.
			TimeSpanFields lastAddedField = TimeSpanFields.Undefined;
			highestUnit = TimeSpanFields.Undefined;

			for (; i < formatStringAsChars.Length; i++)
			{
				char c = formatStringAsChars[i];
				bool characterHasBeenHandled = false;
				switch(c)
				{
					case 'd':
						if (!isEscapeChar)
						{
							// A 'd' directly after any field, including another 'd', is rejected,
							// so days take a single letter.
							if (delimiterBeforeValue.Length > 0)
							{
								detailedFormattingInformationList.Add(delimiterBeforeValue.ToString());
								delimiterBeforeValue = new StringBuilder();
							}
							else if (lastAddedField != TimeSpanFields.Undefined)
							{
								throw new FormatException(Localization.FormatInvariant("Two specifiers given without a separator in between"));
							}
							detailedFormattingInformationList.Add(null);
							fieldOrderList.Add(TimeSpanFields.Days);
							characterHasBeenHandled = true;
							lastAddedField = TimeSpanFields.Days;
							highestUnit = TimeSpanFields.Days;
						}
						break;
					case 'h':
						if (!isEscapeChar)
						{
							if (delimiterBeforeValue.Length > 0)
							{
								detailedFormattingInformationList.Add(delimiterBeforeValue.ToString());
								delimiterBeforeValue = new StringBuilder();
							}
							// A second 'h' upgrades the one-letter field to its two-digit form; a
							// third 'h', or an 'h' right after another field, throws.
							if (lastAddedField == TimeSpanFields.Hours)
							{
								fieldOrderList[fieldOrderList.Count - 1] = TimeSpanFields.HoursWithTwoDigits;
								lastAddedField = TimeSpanFields.HoursWithTwoDigits;
							}
							else if (lastAddedField == TimeSpanFields.Undefined)
							{
								detailedFormattingInformationList.Add(null);
								fieldOrderList.Add(TimeSpanFields.Hours);
								lastAddedField = TimeSpanFields.Hours;
							}
							else
							{
								throw new FormatException(Localization.FormatInvariant("Two specifiers given without a separator in between"));
							}
							// Because HoursWithTwoDigits sits below Hours, the second 'h' never
							// lowers highestUnit, and "hh:mm:ss" keeps Hours as its highest unit;
							// minutes and seconds behave the same way.
							if (lastAddedField > highestUnit)
							{
								highestUnit = lastAddedField;
							}
							characterHasBeenHandled = true;
						}
						break;
					case 'm':
						if (!isEscapeChar)
						{
							if (delimiterBeforeValue.Length > 0)
							{
								detailedFormattingInformationList.Add(delimiterBeforeValue.ToString());
								delimiterBeforeValue = new StringBuilder();
							}
							if (lastAddedField == TimeSpanFields.Minutes)
							{
								fieldOrderList[fieldOrderList.Count - 1] = TimeSpanFields.MinutesWithTwoDigits;
								lastAddedField = TimeSpanFields.MinutesWithTwoDigits;
							}
							else if (lastAddedField == TimeSpanFields.Undefined)
							{
								detailedFormattingInformationList.Add(null);
								fieldOrderList.Add(TimeSpanFields.Minutes);
								lastAddedField = TimeSpanFields.Minutes;
							}
							else
							{
								throw new FormatException(Localization.FormatInvariant("Two specifiers given without a separator in between"));
							}
							if (lastAddedField > highestUnit)
							{
								highestUnit = lastAddedField;
							}
							characterHasBeenHandled = true;
						}
						break;
					case 's':
						if (!isEscapeChar)
						{
							if (delimiterBeforeValue.Length > 0)
							{
								detailedFormattingInformationList.Add(delimiterBeforeValue.ToString());
								delimiterBeforeValue = new StringBuilder();
							}
							if (lastAddedField == TimeSpanFields.Seconds)
							{
								fieldOrderList[fieldOrderList.Count - 1] = TimeSpanFields.SecondsWithTwoDigits;
								lastAddedField = TimeSpanFields.SecondsWithTwoDigits;
							}
							else if (lastAddedField == TimeSpanFields.Undefined)
							{
								detailedFormattingInformationList.Add(null);
								fieldOrderList.Add(TimeSpanFields.Seconds);
								lastAddedField = TimeSpanFields.Seconds;
							}
							else
							{
								throw new FormatException(Localization.FormatInvariant("Two specifiers given without a separator in between"));
							}
							if (lastAddedField > highestUnit)
							{
								highestUnit = lastAddedField;
							}
							characterHasBeenHandled = true;
						}
						break;
					case 'f':
						if (!isEscapeChar)
						{
							if (delimiterBeforeValue.Length > 0)
							{
								detailedFormattingInformationList.Add(delimiterBeforeValue.ToString());
								delimiterBeforeValue = new StringBuilder();
							}
							else if (lastAddedField != TimeSpanFields.Undefined)
							{
								throw new FormatException(Localization.FormatInvariant("Two specifiers given without a separator in between"));
							}
							detailedFormattingInformationList.Add(null);
							fieldOrderList.Add(TimeSpanFields.Fractions);
							lastAddedField = TimeSpanFields.Fractions;
							// A bare 'f' means three digits; a following 1, 2 or 3 overrides the
							// count below.
							fractionDecimals = 3;
							fractionDivFactor = 10*1000;
							fractionFormatString = "{0:D3}";
							if (lastAddedField > highestUnit)
							{
								highestUnit = TimeSpanFields.Fractions;
							}
							characterHasBeenHandled = true;
						}
						break;
					// 'g' and 'e' have no meaning as fields and, like any other unhandled
					// character, become part of the separator.
					case 'g':
						break;
					case 'e':
						break;
				}

				if (!characterHasBeenHandled)
				{
					// A backslash is never stored; it makes the next letter literal, so "\d" adds
					// 'd' to the separator instead of a Days field.
					if (c == '\\')
					{
						isEscapeChar = true;
					}
					else if (lastAddedField == TimeSpanFields.Fractions && c>='1' && c<='3')
					{
						fractionDecimals = Convert.ToInt32(c) - Convert.ToInt32('0');
						fractionDivFactor = Convert.ToInt64(Math.Pow(10, 7-fractionDecimals));
						fractionFormatString = "{0:D" + c + "}";
					}
					else
					{
						// Digits other than a fraction width are rejected in separators, whether
						// escaped or not.
						if (c >= '0' && c <= '9')
						{
							throw new FormatException(Localization.FormatInvariant("{0} is not a valid character as part of a separator", c));															
						}
						// A sign may appear in a separator only after at least one field; TryParse
						// reads a sign before Days digits as the sign of the value.
						if (c == '+' || c == '-')
						{
							if (fieldOrderList.Count == 0)
							{
								throw new FormatException(Localization.FormatInvariant("{0} is not a valid character as part of a preamble separator", c));															
							}
						}

						// Any other character, escaped or not, joins the pending separator and
						// clears lastAddedField, so the next letter may start a new field.
						delimiterBeforeValue.Append(c);
						isEscapeChar = false;
						lastAddedField = TimeSpanFields.Undefined;
					}
				}
			}

			// A pattern with no field letters is rejected.
			if (fieldOrderList.Count == 0)
			{
				throw ExceptionHelper.Format("Format string {0} contains no time span formatting characters", formatString);
			}

			// Trailing separator characters become a final entry, which TryParse matches after the
			// last field.
			if (delimiterBeforeValue.Length > 0)
			{
				detailedFormattingInformationList.Add(delimiterBeforeValue.ToString());
			}
			detailedFormattingInformation = detailedFormattingInformationList.ToArray();
			fieldOrder = fieldOrderList.ToArray();
		}

        /// <summary>
        /// Converts the value of one field (days, hours, minutes, seconds or fraction) to a value in ticks.
        /// The method fails when the days exceed MaxDays, or when hours, minutes or seconds are out of range
        /// without being the highest unit of the format.
        /// </summary>
        /// <param name="currentValue">The converted number</param>
        /// <param name="currentField">Representation of the units: day, hour, minute, second, fraction</param>
        /// <param name="highestUnit">The highest unit of the format</param>
        /// <param name="noOfDigits">the number of digits in the number; a fraction with more than 3 digits is rounded to milliseconds</param>
        /// <param name="currentTicks">Sum of ticks of the previously evaluated fields</param>
        /// <param name="ticks">The ticks of the currently evaluated field</param>
		private static bool CalculateTicks(long currentValue, TimeSpanFields currentField, TimeSpanFields highestUnit, int noOfDigits, ulong currentTicks, ref ulong ticks)
		{
			switch (currentField)
			{
				case TimeSpanFields.Days:
					if (currentValue > MaxDays)
					{
						return false;
					}
					// Days are capped at MaxDays, so the product stays within long; one day is
					// 864000000000 ticks.
					ticks = unchecked((ulong)(currentValue * (24 * 60 * 60 * 1000 * 10000L)));
					break;
				case TimeSpanFields.HoursWithTwoDigits:
				case TimeSpanFields.Hours:
					// Hours above 23 pass only when Hours is the highest unit, as in "h:mm" or
					// "hh:mm"; with days in the pattern, 24 fails.
					if (currentValue > 23 && highestUnit != TimeSpanFields.Hours)
					{
						return false;
					}
					ticks = unchecked((ulong)(currentValue * (60 * 60 * 1000 * 10000L)));
					break;
				case TimeSpanFields.MinutesWithTwoDigits:
				case TimeSpanFields.Minutes:
					// The same rule applies to minutes: "mm:ss" accepts 90 minutes, while "h:mm"
					// does not.
					if (currentValue > 59 && highestUnit != TimeSpanFields.Minutes)
					{
						return false;
					}
					ticks = unchecked((ulong)(currentValue * (60 * 1000 * 10000L)));
					break;
				case TimeSpanFields.SecondsWithTwoDigits:
				case TimeSpanFields.Seconds:
					if (currentValue > 59 && highestUnit != TimeSpanFields.Seconds)
					{
						return false;
					}
					ticks = unchecked((ulong)(currentValue * (1000L * 10000L)));
					break;
				case TimeSpanFields.Fractions:
					// Note! We do not allow decimals > 3 currently, so the "MSecs" is the lower unit.
					if (noOfDigits > 3)
					{
						double temp = currentValue / Math.Pow(10, noOfDigits - 3);
						// MaxTicksExceptFraction is long.MaxValue cut to whole seconds, leaving
						// 4775807 ticks, or 477.5807 ms, of room. Rounding 477.5 up to 478 ms
						// would pass long.MaxValue, so at that total the value is truncated
						// instead.
						if ((currentTicks == MaxTicksExceptFraction) && (temp > MaxMsForExtremeValues))
						{
							currentValue = (int)temp;
						}
						else
						{
							currentValue = (int)Math.Round(temp, 0);
						}
						noOfDigits = 3;
					}
					// Shorter fractions scale up as decimal digits: "5" gives 10^6 × 5 = 5000000
					// ticks, half a second, and "05" gives 500000.
					ticks = unchecked((ulong)(Convert.ToInt64(Math.Pow(10, 7 - noOfDigits)) * currentValue));
					break;
			}
			return true;
		}

		/// <summary>
		/// Walks the separators in order, appending each one literally and replacing each null
		/// marker with the next field of fieldOrder. The sign is written once in front, and every
		/// field uses absolute values. With "d.h:m:s.f3", 1 day, 2 h, 3 min and 4.5678 s becomes
		/// "1.2:3:4.567".
		/// </summary>
		private string Format(TimeSpan value)
		{
			StringBuilder returnString = new StringBuilder();
			int currentFormatFieldPosition = 0;

			if (value.Ticks <0)
			{
				returnString.Append('-');
			}

			foreach (string s in detailedFormattingInformation)
			{
				if (s != null)
				{
					returnString.Append(s);
					continue;
				}

				switch (fieldOrder[currentFormatFieldPosition])
				{
					case TimeSpanFields.Days:
						returnString.Append(Math.Abs(value.Days));
						break;
					case TimeSpanFields.Hours:
						// A one-letter field that is the highest unit prints the whole truncated
						// total: 26 hours under "h:mm" prints 26. Otherwise only the component
						// within the next larger unit is printed.
						if (highestUnit == TimeSpanFields.Hours)
						{
							returnString.Append((int) (Math.Abs(value.TotalHours)));
						}
						else
						{
							returnString.Append(Math.Abs(value.Hours));
						}
						break;
					case TimeSpanFields.HoursWithTwoDigits:
						// Two-digit fields always print the component, padded to two digits.
						returnString.Append(string.Format(CultureInfo.InvariantCulture, "{0:D2}", Math.Abs(value.Hours)));
						break;
					case TimeSpanFields.Minutes:
						if (highestUnit == TimeSpanFields.Minutes)
						{
							returnString.Append((int) (Math.Abs(value.TotalMinutes)));
						}
						else
						{
							returnString.Append(Math.Abs(value.Minutes));
						}
						break;
					case TimeSpanFields.MinutesWithTwoDigits:
						returnString.Append(string.Format(CultureInfo.InvariantCulture, "{0:D2}", Math.Abs(value.Minutes)));
						break;
					case TimeSpanFields.Seconds:
						if (highestUnit == TimeSpanFields.Seconds)
						{
							returnString.Append((int) (Math.Abs(value.TotalSeconds)));
						}
						else
						{
							returnString.Append(Math.Abs(value.Seconds));
						}
						break;
					case TimeSpanFields.SecondsWithTwoDigits:
						returnString.Append(string.Format(CultureInfo.InvariantCulture, "{0:D2}", Math.Abs(value.Seconds)));
						break;
					case TimeSpanFields.Fractions:
						// Note! The value is truncated to the number of digits given in the formatstring
						long remainderTicks;
						// DivRem by 10^7 leaves the ticks below one second, carrying the sign of
						// the value, hence the negation; 1.2345678 s leaves 2345678, which f3
						// turns into 234.
						Math.DivRem(value.Ticks, 10*1000*1000, out remainderTicks);
						if (remainderTicks < 0)
						{
							remainderTicks = - remainderTicks;
						}

						if (fractionDecimals > 0)   // Fractions are fixed length
						{
							remainderTicks = remainderTicks/fractionDivFactor;
						}
						else  // Fractions vary in length. Condition: Max length = 7
						{
							long remainder = 0;
							while(remainder == 0 && remainderTicks != 0)
							{
								long newRemainderTicks = Math.DivRem(remainderTicks, 10, out remainder);
								if (remainder == 0)
								{
									remainderTicks = newRemainderTicks;
								}	
							}
							if(remainderTicks == 0)
							{
								break;
							}
						}
						returnString.Append(string.Format(CultureInfo.InvariantCulture, fractionFormatString, remainderTicks));
						break;
				}
				// Advanced only for null markers, because separators continue before reaching this
				// line.
				currentFormatFieldPosition++;
			}
			return returnString.ToString();
		}

		/// <summary>
		/// Exposes the compiled pattern in order, with separators as Left values and fields as
		/// Right values, pairing each null marker with the next field as Format does.
		/// </summary>
		internal IEnumerable<Either<string, TimeSpanFields>> GetParsedFormatString()
		{
			int indexInFieldOrderList = 0;
			foreach (var s in this.detailedFormattingInformation)
			{
				if (s != null)
				{
					yield return Either<string, TimeSpanFields>.CreateLeft(s);
				}
				else
				{
					yield return Either<string, TimeSpanFields>.CreateRight(this.fieldOrder[indexInFieldOrderList++]);
				}
			}
		}

        #endregion

		#region Factories for this formatterbase

		internal static TimeSpanFormatter CreateDefault()
		{
			// Builds a formatter on the default pattern and calls SetReadOnly before handing it
			// out; the FormatString and TryParseAllPossibleFormatStrings setters call
			// CheckReadOnly first.
			TimeSpanFormatter defaultFormatter = new TimeSpanFormatter();
			defaultFormatter.SetReadOnly();
			return defaultFormatter;
		}

		internal static TimeSpanFormatter CreateDefaultInvariant()
		{
			// Same as CreateDefault, except that CultureName is set through the object initializer
			// before SetReadOnly.
			TimeSpanFormatter defaultFormatter = new TimeSpanFormatter { CultureName = String.Empty };
			defaultFormatter.SetReadOnly();
			return defaultFormatter;
		}

        #endregion
	}
}
