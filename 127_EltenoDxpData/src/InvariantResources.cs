/*
 * Holds the fixed strings that the data layer uses as identifiers: expression function and
 * operator names, internal helper and variable names, SQL-style keywords, file extensions and data
 * type display names. All are literal constants rather than resource lookups, so they never vary
 * with culture. Being const, they are inlined wherever they are used, and changing one needs a
 * rebuild of every assembly that uses it. InternalGapFiller is the only name built at run time,
 * from a data type. Several entries share a value, so code that maps a string back to an entry
 * cannot tell those entries apart.
 */
using System;
using System.Linq;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Data
{
    internal static class InvariantResources
    {
        #region function names
        /// <summary>
        /// Field names and values do not always agree; for example, AverageAggregation_Name is
        /// "Avg" and VarianceAggregation_Name is "Var". To find where a name is used, search for
        /// its value as well as its field.
        /// </summary>
        public const string AbsMethod_Name = "Abs";
        public const string ACosMethod_Name = "ACos";
        public const string AllMethod_Name = "All";
        public const string AllNextMethod_Name = "AllNext";
        public const string AllPreviousMethod_Name = "AllPrevious";
        public const string AnalysisProperty_Name = "AnalysisProperty";
        public const string AndMethod_Name = "And";
        public const string ASinMethod_Name = "ASin";
        public const string ATanMethod_Name = "ATan";
        public const string ATan2Method_Name = "ATan2";
        public const string AverageAggregation_Name = "Avg";
        public const string Base64Decode_Name = "Base64Decode";
        public const string Base64Encode_Name = "Base64Encode";
        public const string BaseRowId_Name = "BaseRowId";
        public const string BinByDateTime_Name = "BinByDateTime";
        public const string BinByTimeSpanName = "BinByTimeSpan";
        /// <summary>
        /// These two begin with "_Internal", like every other internal name in this class. That
        /// prefix sets them apart from the plain names around them.
        /// </summary>
        public const string InternalBinByTimeSpanMinName = "_InternalBinByTimeSpanMin";
        public const string InternalBinByTimeSpanMaxName = "_InternalBinByTimeSpanMax";
        public const string BinByDateTimeConcatenate = "BinByDateTimeConcatenate";
        /// <summary>
        /// The three entries with a "$" prefix and a "_Dxp" suffix mirror the plain
        /// BinByDateTime_Hierarchy names. Only the lower and upper limits have a plain form; the
        /// bin name has none.
        /// </summary>
        public const string BinByDateTimeHierarchyBinNameDxp = "$BinByDateTime_Hierarchy_BinName_Dxp";
        public const string BinByDateTimeHierarchyBinLowerLimit = "BinByDateTime_Hierarchy_BinLowerLimit";
        public const string BinByDateTimeHierarchyBinUpperLimit = "BinByDateTime_Hierarchy_BinUpperLimit";
        public const string BinByDateTimeHierarchyBinLowerLimitDxp = "$BinByDateTime_Hierarchy_BinLowerLimit_Dxp";
        public const string BinByDateTimeHierarchyBinUpperLimitDxp = "$BinByDateTime_Hierarchy_BinUpperLimit_Dxp";
        public const string BinByEvenDistance = "BinByEvenDistance";
        public const string FromEpochSeconds = "FromEpochSeconds";
        public const string ToEpochSeconds = "ToEpochSeconds";
        public const string FromEpochMilliseconds = "FromEpochMilliseconds";
        public const string ToEpochMilliseconds = "ToEpochMilliseconds";
        public const string ParseReal = "ParseReal";
        public const string ParseDate = "ParseDate";
        public const string ParseDateTime = "ParseDateTime";
        public const string ParseTime = "ParseTime";
        public const string ParseTimeSpan = "ParseTimeSpan";
        public const string AutoBinNumeric = "AutoBinNumeric";
        public const string FirstValidAfter = "FirstValidAfter";
        public const string FirstValidBefore = "FirstValidBefore";
        public const string LastValidBefore = "LastValidBefore";
        public const string InternalAutoBinNumericLowerLimit = "_InternalAutoBinNumericLowerLimit";
        public const string InternalAutoBinNumericUpperLimit = "_InternalAutoBinNumericUpperLimit";
        public const string FiscalBinByDateTime_Name = "FiscalBinByDateTime";
        public const string BinByEvenDistribution_Name = "BinByEvenDistribution";
        public const string BinByEvenIntervalsMethod_Name = "BinByEvenIntervals";
        public const string BinBySpecificLimits_Name = "BinBySpecificLimits";
        /// <summary>
        /// The value is the BinBySpecificLimits method name followed by "_BinNameList", so renaming
        /// the method value leaves this one unchanged unless it is edited too.
        /// </summary>
        public const string BinBySpecificLimitsBinNameList = "BinBySpecificLimits_BinNameList";
        public const string BinByStdDevMethod_Name = "BinByStdDev";
        public const string BinBySubstringMethod_Name = "BinBySubstring";
        public const string BooleanMethod_Name = "Boolean";
        /// <summary>
        /// Lists the keywords of a case expression in order, separated by single spaces. Each word
        /// equals the matching Keywords constant (Case, When, Then, Else, End), so the two must
        /// change together.
        /// </summary>
        public const string CaseMethod_ExpressionString = "case when then else end";
        public const string CaseMethod_Name = "Case";
        public const string CastMethod_Name = "Cast";
        public const string CeilingMethod_Name = "Ceiling";
        public const string ChiDistMethod_Name = "ChiDist";
        public const string ChiInvMethod_Name = "ChiInv";
        public const string ColumnProperty_Name = "ColumnProperty";
        public const string ConcatenateMethod_Name = "Concatenate";
        /// <summary>
        /// Operator symbols sit among the function names: "&amp;", "/", "-", "+", "*", "%" and "^"
        /// each have their own entry, alongside comparison symbols such as "=" and "&lt;".
        /// </summary>
        public const string ConcatOperator_Name = "&";
        public const string CosMethod_Name = "Cos";
        public const string CountAggregation_Name = "Count";
        public const string CountBigAggregation_Name = "CountBig";
        public const string CovarianceAggregation_Name = "Covariance";
        /// <summary>
        /// This value shares the "$" prefix with EscMethod_Name, MapMethod_Name and the three _Dxp
        /// hierarchy names.
        /// </summary>
        public const string CSearch_Name = "$csearch";
        public const string CurrencylMethod_Name = "Currency";
        public const string DataTableProperty_Name = "DataTableProperty";
        public const string DateAddMethod_Name = "DateAdd";
        public const string DateDiffMethod_Name = "DateDiff";
        public const string DateMethod_Name = "Date";
        public const string DatePartMethod_Name = "DatePart";
        public const string DateTimeMethod_Name = "DateTime";
        public const string DateTimeNowMethod_Name = "DateTimeNow";
        public const string DayMethod_Name = "Day";
        public const string DayOfMonthMethod_Name = "DayOfMonth";
        public const string DayOfWeekMethod_Name = "DayOfWeek";
        public const string DayOfYearMethod_Name = "DayOfYear";
        public const string DaysMethod_Name = "Days";
        public const string DefaultScriptFunctionName = "Untitled";
        public const string DimensionAggregation_Name = "Dimension";
        public const string DivideOperator_Name = "/";
        public const string DocumentProperty_Name = "DocumentProperty";
        public const string EqualMethod_Name = "=";
        /// <summary>
        /// A composite format string with two slots: {0} takes the column count and {1} the row
        /// count. For example, formatting it with 5 and 1000 gives "...Columns: 5, Rows: 1000".
        /// </summary>
        public const string ErrorCode_MemoryExhausted = "Not enough free memory to perform this transformation. Columns: {0}, Rows: {1}";
        public const string ErrorCode_NA = "NA";
        public const string EscMethod_Name = "$esc";
        public const string ExpMethod_Name = "Exp";
        public const string FDistMethod_Name = "FDist";
        public const string FindMethod_Name = "Find";
        public const string FInvMethod_Name = "FInv";
        public const string FirstAggregation_Name = "First";
        public const string FirstNodeMethod_Name = "FirstNode";
        public const string FiscalMonthMethod_Name = "FiscalMonth";
        public const string FiscalQuarterMethod_Name = "FiscalQuarter";
        public const string FiscalYearMethod_Name = "FiscalYear";
        public const string FiscalYearOffsetProperty_Name = "FiscalYearOffset";
        /// <summary>
        /// The field says Float but the value is "SingleReal", which equals
        /// ColumnElementDataTypeSingleRealDisplayName.
        /// </summary>
        public const string FloatMethod_Name = "SingleReal";
        public const string FloorMethod_Name = "Floor";
        public const string GeometricMeanAggregation_Name = "GeometricMean";
        public const string GreatCircleDistanceMethod_Name = "GreatCircleDistance";
        public const string GreaterThanMethod_Name = ">";
        public const string GreaterThanOrEqualMethod_Name = ">=";
        public const string GroupBy_Name = "GroupBy";
        public const string GroupByAll_Name = "GroupByAll";
        /// <summary>
        /// ThenExpressionHierarchyMarker ends with this exact value, so a substring or suffix test
        /// for HierarchyMarker also matches the other marker. MultiAggregationMarker shares the
        /// same trailing characters after its own word.
        /// </summary>
        public const string HierarchyMarker = "Hierarchy550BC684";
        public const string ThenExpressionHierarchyMarker = "ThenExpressionHierarchy550BC684";
        public const string HourMethod_Name = "Hour";
        public const string HoursMethod_Name = "Hours";
        public const string IfMethod_Name = "If";
        public const string IntegerMethod_Name = "Integer";
        public const string IntersectMethod_Name = "Intersect";
        public const string InternalGapFillerTimestamps = "_InternalGapFillerTimestamps";
        public const string IsoWeekMethod_Name = "ISOWeek";
        public const string IsoYearMethod_Name = "ISOYear";
        /// <summary>
        /// These four values contain spaces. Each one is built from the Is, Not and Null keywords
        /// in title case (for example "Is Not Null"), or ends with "Error".
        /// </summary>
        public const string IsErrorMethod_Name = "Is Error";
        public const string IsNotErrorMethod_Name = "Is Not Error";
        public const string IsNotNullMethod_Name = "Is Not Null";
        public const string IsNullMethod_Name = "Is Null";
        public const string KeyOfMethod_Name = "KeyOf";
        public const string L95Aggregation_Name = "L95";
        public const string LastAggregation_Name = "Last";
        public const string LastNodeMethod_Name = "LastNode";
        public const string LastPeriodsMethod_Name = "LastPeriods";
        public const string LastValueForMax_Name = "LastValueForMax";
        public const string LastValueForMin_Name = "LastValueForMin";
        public const string LAVAggregation_Name = "LAV";
        public const string LeftMethod_Name = "Left";
        public const string LenMethod_Name = "Len";
        public const string LessThanMethod_Name = "<";
        public const string LessThanOrEqualMethod_Name = "<=";
        public const string LnMethod_Name = "Ln";
        public const string Log10Method_Name = "Log10";
        public const string LogMethod_Name = "Log";
        public const string LongIntegerMethod_Name = "LongInteger";
        public const string LowerMethod_Name = "Lower";
        public const string MapMethod_Name = "$map";
        /// <summary>
        /// This is the only function name here that is written in upper case with an underscore.
        /// </summary>
        public const string MatchTextMethod_Name = "MATCH_TEXT";
        public const string MaxAggregation_Name = "Max";
        /// <summary>
        /// "ValueForMax" and "ValueForMin" are suffixes of "LastValueForMax" and "LastValueForMin",
        /// so an ends-with check matches both forms.
        /// </summary>
        public const string MaxValue_Name = "ValueForMax";
        public const string MeanDeviation_Name = "MeanDeviation";
        public const string MedianAbsoluteDeviationAggregation_Name = "MedianAbsoluteDeviation";
        public const string MedianAggregation_Name = "Median";
        public const string MidMethod_Name = "Mid";
        public const string MillisecondMethod_Name = "Millisecond";
        public const string MillisecondsMethod_Name = "Milliseconds";
        public const string MinAggregation_Name = "Min";
        public const string MinusOperator_Name = "-";
        public const string MinuteMethod_Name = "Minute";
        public const string MinutesMethod_Name = "Minutes";
        public const string MinValue_Name = "ValueForMin";
        public const string ModMethod_Name = "Mod";
        public const string ModOperator_Name = "%";
        public const string MonthMethod_Name = "Month";
        public const string MostCommonAggregation_Name = "MostCommon";
        public const string MultiAggregationMarker = "Multi550BC684";
        public const string NextMethod_Name = "Next";
        public const string NextPeriodMethod_Name = "NextPeriod";
        /// <summary>
        /// The value is "NavigatePeriod", not "Navigate".
        /// </summary>
        public const string NavigateMethod_Name = "NavigatePeriod";
        public const string NodeId = "NodeId";
        public const string NoneAggregation_Name = "None";
        public const string DefaultAggregation_Name = "Default";
        public const string NormDistMethod_Name = "NormDist";
        public const string NormInvMethod_Name = "NormInv";
        /// <summary>
        /// The two spellings "!=" and "&lt;&gt;" are kept as separate entries with different
        /// values.
        /// </summary>
        public const string NotEqual2Method_Name = "!=";
        public const string NotEqualMethod_Name = "<>";
        public const string NotMethod_Name = "Not";
        public const string NthLargestAggregation_Name = "NthLargest";
        public const string NthSmallestAggregation_Name = "NthSmallest";
        /// <summary>
        /// "&lt;=&gt;" is a third equality operator, distinct from "=". The longer symbols
        /// "&lt;=&gt;", "&lt;=" and "&lt;&gt;" all start with "&lt;", so a scanner must try the
        /// longest symbol first.
        /// </summary>
        public const string NullEqualName = "<=>";
        public const string OrMethod_Name = "Or";
        public const string OutliersAggregation = "Outliers";
        public const string ParallelPeriodMethod_Name = "ParallelPeriod";
        public const string ParentMethod_Name = "Parent";
        public const string PercentAggregation_Name = "Percent";
        public const string PercentileAggregation_Name = "Percentile";
        public const string PIMethod_Name = "PI";
        public const string PlusOperator_Name = "+";
        public const string PowerMethod_Name = "Power";
        /// <summary>
        /// The display name and the operator name are both "^".
        /// </summary>
        public const string PowerOperator_DisplayName = "^";
        public const string PowerOperator_Name = "^";
        public const string PreviousMethod_Name = "Previous";
        public const string PreviousPeriodMethod_Name = "PreviousPeriod";
        public const string ProductMethod_Name = "Product";
        public const string PruneHierarchy_Name = "PruneHierarchy";
        public const string Q1Method_Name = "Q1";
        public const string Q3Method_Name = "Q3";
        public const string QuarterMethod_Name = "Quarter";
        public const string RandBetweenMethod_Name = "RandBetween";
        public const string RandMethod_Name = "Rand";
        public const string RealMethod_Name = "Real";
        public const string RepeatMethod_Name = "Repeat";
        public const string RightMethod_Name = "Right";
        public const string RoundMethod_Name = "Round";
        public const string RowIdentifierMethod_Name = "RowId";
        public const string RXReplace_Name = "RXReplace";
        public const string RXTestMethod_Name = "~=";
        public const string SecondMethod_Name = "Second";
        public const string SecondsMethod_Name = "Seconds";
        public const string SinMethod_Name = "Sin";
        public const string SqrtMethod_Name = "Sqrt";
        public const string StdDevAggregation_Name = "StdDev";
        public const string StdErrAggregation_Name = "StdErr";
        public const string StringMethod_Name = "String";
        /// <summary>
        /// SE and SN are short forms; their values do not spell out the field names.
        /// </summary>
        public const string SubstituteErrorMethod_Name = "SE";
        public const string SubstituteMethod_Name = "Substitute";
        public const string SubstituteNullMethod_Name = "SN";
        /// <summary>
        /// SumAggregation_Name and SumMethod_Name both hold "Sum", so the string alone does not
        /// show whether the aggregation or the method is meant.
        /// </summary>
        public const string SumAggregation_Name = "Sum";
        public const string SumMethod_Name = "Sum";
        public const string TanMethod_Name = "Tan";
        public const string TDistMethod_Name = "TDist";
        public const string TimeMethod_Name = "Time";
        public const string TimesOperator_Name = "*";
        /// <summary>
        /// In .NET custom format strings, a backslash makes the next character a literal. Here each
        /// d, h, m and s is preceded by one, so "\day\s" prints as the word "days" instead of being
        /// read as format specifiers. The C# "\\" is one backslash.
        /// </summary>
        public const string TimeSpanFormatter_LongDaysName = "\\day\\s";
        public const string TimeSpanFormatter_LongHoursName = "\\hour\\s";
        public const string TimeSpanFormatter_LongMillisecondsName = "\\milli\\secon\\d\\s";
        public const string TimeSpanFormatter_LongMinutesName = "\\minute\\s";
        public const string TimeSpanFormatter_LongSecondsName = "\\secon\\d\\s";
        public const string TimeSpanFormatter_ShortDaysName = "\\d";
        public const string TimeSpanFormatter_ShortHoursName = "\\h";
        /// <summary>
        /// The milliseconds text "\m\s" starts with the minutes text "\m", so any code that matches
        /// these unit texts must try the milliseconds text before the minutes text.
        /// </summary>
        public const string TimeSpanFormatter_ShortMillisecondsName = "\\m\\s";
        public const string TimeSpanFormatter_ShortMinutesName = "\\m";
        public const string TimeSpanFormatter_ShortSecondsName = "\\s";
        public const string TimeSpanMethod_Name = "TimeSpan";
        public const string TInvMethod_Name = "TInv";
        public const string TotalDaysMethod_Name = "TotalDays";
        public const string TotalHoursMethod_Name = "TotalHours";
        public const string TotalMillisecondsMethod_Name = "TotalMilliseconds";
        public const string TotalMinutesMethod_Name = "TotalMinutes";
        public const string TotalSecondsMethod_Name = "TotalSeconds";
        public const string TrimmedMeanAggregation_Name = "TrimmedMean";
        public const string TrimMethod_Name = "Trim";
        public const string U95Aggregation_Name = "U95";
        public const string UAVAggregation_Name = "UAV";
        /// <summary>
        /// The value is "UniqueConcatenate", longer than the field name suggests.
        /// </summary>
        public const string UniqueConcatAggregation_Name = "UniqueConcatenate";
        public const string UniqueCount_Name = "UniqueCount";
        public const string UpperMethod_Name = "Upper";
        public const string VarianceAggregation_Name = "Var";
        public const string WeekMethod_Name = "Week";
        public const string WeightedAverageAggregation_Name = "WeightedAverage";
        /// <summary>
        /// Six envelope entries: a minimum, maximum and centre for each of the X and Y axes.
        /// </summary>
        public const string WKBEnvelopeXCenterMethod_Name = "WKBEnvelopeXCenter";
        public const string WKBEnvelopeXMaxMethod_Name = "WKBEnvelopeXMax";
        public const string WKBEnvelopeXMinMethod_Name = "WKBEnvelopeXMin";
        public const string WKBEnvelopeYCenterMethod_Name = "WKBEnvelopeYCenter";
        public const string WKBEnvelopeYMaxMethod_Name = "WKBEnvelopeYMax";
        public const string WKBEnvelopeYMinMethod_Name = "WKBEnvelopeYMin";
        public const string XorMethod_Name = "Xor";
        public const string YearAndWeekMethod_Name = "YearAndWeek";
        public const string YearMethod_Name = "Year";
        #endregion

        #region var names
        /// <summary>
        /// Unlike most names in this region, this one is called a marker, but it uses the same
        /// "_Internal" prefix as the variable names below it.
        /// </summary>
        public const string OverridePropertiesMarker = "_InternalOverrideProperties";
        public const string InternalCacheAnnotationMethodName = "_InternalCacheAnnotationMethod";
        public const string InternalRowIndexName = "_InternalRowIndex";
        public const string InternalBigOrName = "_InternalBigOr";
        public const string InternalBigAndName = "_InternalBigAnd";
        public const string InternalCategoryIndex = "_InternalCategoryIndex";
        public const string InternalSortBy = "_InternalSortBy";
        public const string InternalBinByEvenDistanceLowerLimit = "_InternalBinByEvenDistanceLowerLimit";
        public const string InternalBinByEvenDistanceUpperLimit = "_InternalBinByEvenDistanceUpperLimit";
        public const string InternalBarSorting = "_InternalBarSorting";
        public const string InternalAllIn = "_InternalAllIn";
        public const string InternalIsParentLevelOf = "_InternalIsParentLevelOf";
        public const string InternalDistinctValueCount = "_InternalDistinctValueCount";
        /// <summary>
        /// NumericValue and the last three names carry no "_Internal" prefix. "Variable Importance"
        /// contains a space, so it can only be used where names may include one.
        /// </summary>
        public const string NumericValue = "NumericValue";
        public const string InternalFormatName = "_InternalFormat";
        public const string InternalIsBitmapName = "_InternalIsBitmap";
        public const string InternalIsPngName = "_InternalIsPng";
        public const string InternalIsGifName = "_InternalIsGif";
        public const string InternalIsJpegName = "_InternalIsJpeg";
        public const string InternalIsImageName = "_InternalIsImage";
        public const string InternalFormatValidOnlyName = "_InternalFormatValidOnly";
        public const string InternalRoundName = "_InternalRound";
        public const string VariableImportance = "Variable Importance";
        public const string DenseRankName = "DenseRank";
        public const string RankName = "Rank";


        /// <summary>
        /// This is a function used for internal purposes.
        /// _InternalGapFiller(DataType dataType).
        /// </summary>
        /// <param name="returnType">The data type of the result.</param>
        /// <returns>The name of the gap filler method for the given type.</returns>
        public static string InternalGapFiller(DataType returnType)
        {
            // The name is built by plain concatenation. A type whose Name is "Real" gives
            // "_InternalGapFiller_Real". A null returnType throws NullReferenceException when Name
            // is read.
            return "_InternalGapFiller_" + returnType.Name;
        }
        #endregion

        #region hidden methods

        /// <summary>
        /// These six names use a "Name" suffix with no underscore, unlike the "_Name" pattern of
        /// the function names region.
        /// </summary>
        public const string SplitMethodName = "Split";
        public const string SubstringMethodName = "Substring";
        public const string RXExtractMethodName = "RXExtract";
        public const string TodayMethodName = "Today";
        public const string LagMethodName = "Lag";
        public const string LeadMethodName = "Lead";
        #endregion

        internal static class Keywords
        {
            // These keywords will be written out to SQL queries directly. They are either uppercase to be more sql-like,
            // or lowercase to be more expression-like, but they are usually case insensitive as used in sql.
            
            public const string As = "as";
            /// <summary>
            /// "cast" differs from CastMethod_Name ("Cast") only in case, so the two are equal
            /// under a case-insensitive comparison.
            /// </summary>
            public const string Cast = "cast";
            public const string Distinct = "distinct";
            public const string Case = "case";
            public const string When = "when";
            public const string Then = "then";
            /// <summary>
            /// "THEN" differs from Then only in case. The two stay distinct only when compared
            /// ordinally with case; under a case-insensitive comparison they match.
            /// </summary>
            public const string ThenPostAggregate = "THEN";
            public const string Else = "else";
            public const string End = "end";
            public const string True = "true";
            public const string False = "false";
            public const string Is = "is";
            public const string Not = "not";
            public const string Null = "null";
            /// <summary>
            /// These differ from AndMethod_Name, OrMethod_Name and XorMethod_Name only in letter
            /// case.
            /// </summary>
            public const string And = "AND";
            public const string Or = "OR";
            public const string Xor = "XOR";
            public const string Over = "OVER";
            public const string Nest = "NEST";
            public const string Cross = "CROSS";
            public const string Dot = "DOT";
            public const string Create = "CREATE";
            public const string View = "VIEW";
            public const string From = "from";
            /// <summary>
            /// GroupBy is two words, "group by", while GroupBy_Name is the single word "GroupBy".
            /// OrderBy is also two words, but in upper case.
            /// </summary>
            public const string GroupBy = "group by";
            public const string OrderBy = "ORDER BY";
            public const string Select = "SELECT";
            public const string Cached = "CACHED";
            public const string NotAggregated = "NOTAGGREGATED";
            public const string Asc = "ASC";
            public const string Desc = "DESC";
            /// <summary>
            /// Unpivot, For, In and Where are lower case, like the expression-style keywords
            /// described above.
            /// </summary>
            public const string Unpivot = "unpivot";
            public const string For = "for";
            public const string In = "in";
            public const string Where = "where";
        }

        #region data function related
        /// <summary>
        /// Each extension appears twice, bare and with a leading dot. The dotted form equals "."
        /// plus the bare one, so the two must be edited together.
        /// </summary>
        public const string DataFunctionDefinitionFileExtension = "sfd";
        public const string DataFunctionDefinitionFileExtensionWithDot = ".sfd";
        
        public const string ModFileExtension = "mod";

        public const string ModFileExtensionWithDot = ".mod";
        #endregion

        #region string and resource mapping
        /// <summary>
        /// Ten of these twelve values equal a function name above, such as "Integer" and
        /// IntegerMethod_Name, or "SingleReal" and FloatMethod_Name. Blob and Clob have no matching
        /// function name.
        /// </summary>
        public const string ColumnElementDataTypeBlobDisplayName = "Blob";
        public const string ColumnElementDataTypeClobDisplayName = "Clob";
        public const string ColumnElementDataTypeDateDisplayName = "Date";
        public const string ColumnElementDataTypeDateTimeDisplayName = "DateTime";
        public const string ColumnElementDataTypeTimeDisplayName = "Time";
        public const string ColumnElementDataTypeIntegerDisplayName = "Integer";
        public const string ColumnElementDataTypeLongIntegerDisplayName = "LongInteger";
        public const string ColumnElementDataTypeRealDisplayName = "Real";
        public const string ColumnElementDataTypeSingleRealDisplayName = "SingleReal";
        public const string ColumnElementDataTypeStringDisplayName = "String";
        public const string ColumnElementDataTypeCurrencyDisplayName = "Currency";
        public const string ColumnElementDataTypeBooleanDisplayName = "Boolean";
        #endregion
    }
}
