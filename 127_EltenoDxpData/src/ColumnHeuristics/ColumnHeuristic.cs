/*
 * Guesses how columns should be shown, grouped or aggregated, using each column's name and, in
 * several cases, an aggregate over its values. Each factory method builds three things. The first
 * is a parsed expression that refers to the column through the shared ColumnPlaceHolder name. The
 * second is a test over the column's properties. The third is a function that turns the
 * expression's result into new immutable column properties. The factory passes all three to
 * SingleResultExpressionMatcherHeuristic. The private name tests are plain string rules on the
 * column name that several factories share, and IsCamelCaseOrReasonableSubstring stops keywords
 * from matching inside unrelated words.
 */
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Data.ColumnHeuristics
{
	/// <summary>
	/// Base for the heuristics; each static factory below returns a
	/// SingleResultExpressionMatcherHeuristic. An instance carries a name and the data type a
	/// column must have for the heuristic to have any chance of matching, and subclasses supply the
	/// expression, result reading, visiting and disposal through the abstract members.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class ColumnHeuristic : IDisposable
	{
		private readonly string name;
		private readonly DataType matchDataType;
		
		/// <summary>
		/// Column reference used inside the expressions the factories build. It is made from two
		/// new GUIDs when the type initialises, so its text differs on every run and code that
		/// looks for it must compare against this field rather than a fixed name.
		/// </summary>
		public static readonly QualifiedName ColumnPlaceHolder = new QualifiedName(Guid.NewGuid().ToString(),Guid.NewGuid().ToString());

		/// <summary>
		/// Only subclasses construct instances; name and matchDataType are stored as given and
		/// exposed through Name and MatchDataType without any null check.
		/// </summary>
		protected ColumnHeuristic(string name, DataType matchDataType)
		{
			this.name = name;
			this.matchDataType = matchDataType;
		}

		/// <summary>
		/// The data type the heuristic needs to be able to match, to have any chance to return a match.
		/// </summary>
		public DataType MatchDataType => matchDataType;

		public string Name => name;

		/// <summary>
		/// True when the column has no ContentType property at all, or has one without a value; it
		/// is the properties test of the image heuristic.
		/// </summary>
		private static readonly Predicate<ImmutableDataColumnProperties> HasNoContentType = p =>
		                                                                                   {
			                                                                                   return !p.PropertyExists("ContentType") || !p.HasPropertyValue("ContentType");
		                                                                                   };

		/// <summary>
		/// Builds a heuristic for String columns that yields a Boolean. When the result is true,
		/// the heuristic sets LinkTemplate to {$}. Its properties test passes when LinkTemplate is
		/// absent or has no value.
		/// </summary>
		public static ColumnHeuristic CreateLinkTemplateHeuristic()
		{
			// Most factories use this same shape of proxy. A false result returns the input
			// properties object unchanged. Only a true result copies them into a builder, sets one
			// property and builds a new object.
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy = (p, r) =>
			                                                                                         {
				                                                                                         if (!r)
				                                                                                         {
					                                                                                         return p;
				                                                                                         }
				                                                                                         var builder = new ImmutableDataColumnPropertiesBuilder(p);
				                                                                                         builder.SetProperty("LinkTemplate", "{$}");
				                                                                                         return builder.Build();
			                                                                                         };

			Predicate<ImmutableDataColumnProperties> hasLinkTemplate = p => !p.PropertyExists("LinkTemplate") || !p.HasPropertyValue("LinkTemplate");

			var column = ParsedSelectItem.Column(ColumnPlaceHolder);
			var agg = ParsedSelectItem.FirstAgg(column);
			// The FirstAgg value is screened with RxTestCI against ^http. If it passes, the result
			// is the MinAgg of the ^https?:// test over each value; otherwise the result is False.
			// With false ordering below true, one failing value makes the minimum false.
			var expr = ParsedSelectItem.If(ParsedSelectItem.RxTestCI(agg, "^http"),
			                               ParsedSelectItem.MinAgg(ParsedSelectItem.RxTestCI(column, "^https?://")),
			                               ParsedSelectItem.False);
			return new SingleResultExpressionMatcherHeuristic<bool>("LinkTemplate", DataType.String, DataType.Boolean, expr, propertyProxy, hasLinkTemplate);
		}

		/// <summary>
		/// Builds a TimeSpan heuristic whose result is a format string chosen from the largest and
		/// smallest values. One Lazy formatter is registered per candidate format.
		/// ExecutionAndPublication builds each formatter at most once, even when several threads
		/// ask for it first at the same time, and no formatter is built until the proxy needs it.
		/// </summary>
		public static ColumnHeuristic CreateTimespanFormatterHeuristic()
		{
			var formatters = new Dictionary<string, Lazy<DataFormatterBase>>();
			foreach (var format in new[] { @"h:mm:ss.f3", @"m:ss.f3", @"s.f3" })
			{
				// The Lazy factory captures this local, so each formatter gets the format of its
				// own loop pass.
				var x = format;
				var df = new Lazy<DataFormatterBase>(() =>
				                                     {
				                                         // Takes AsWriteable of the default TimeSpan
				                                         // formatter, sets FormatString and returns
				                                         // AsReadOnly of it. The cast to TimeSpanFormatter
				                                         // throws InvalidCastException if AsWriteable returns
				                                         // any other type.
				                                         var newFormatter = (TimeSpanFormatter)((DataFormatterBase)DataType.TimeSpan.Formatter).AsWriteable();
				                                         newFormatter.FormatString = x;
				                                         return newFormatter.AsReadOnly();
				                                     }, LazyThreadSafetyMode.ExecutionAndPublication);
				formatters.Add(format, df);
			}

			// This proxy has no pass-through branch. The result string r is used directly as a
			// dictionary key, so it has to be one of the three formats; any other string makes the
			// indexer throw KeyNotFoundException. The column's formatter is replaced by the shared
			// lazily built one.
			Func<ImmutableDataColumnProperties, string, ImmutableDataColumnProperties> propertyProxy = (p, r) =>
			                                                                                           {
				                                                                                           var builder = new ImmutableDataColumnPropertiesBuilder(p);
				                                                                                           builder.Formatter = formatters[r].Value;
				                                                                                           return builder.Build();
			                                                                                           };

			var column = ParsedSelectItem.Column(ColumnPlaceHolder);
			var max = ParsedSelectItem.MaxAgg(column);
			var min = ParsedSelectItem.MinAgg(column);
			var zero = ParsedSelectItem.Zero;
			// TimeSpan-typed zero used only to detect negative minimums; the integer Zero above is
			// compared with the Days, Hours and Minutes parts.
			var tsZero = ParsedSelectItem.Constant(TimeSpan.Zero, DataType.TimeSpan);
			var days = ParsedSelectItem.GreaterThan(ParsedSelectItem.Days(max), zero);
			var hours = ParsedSelectItem.GreaterThan(ParsedSelectItem.Hours(max), zero);
			var minutes = ParsedSelectItem.GreaterThan(ParsedSelectItem.Minutes(max), zero);
			var ns = ParsedSelectItem.LessThan(min, tsZero);
			// The searched CASE is read top to bottom. A maximum with a nonzero Days part, or any
			// negative minimum, gives null. Otherwise a nonzero Hours part picks h:mm:ss.f3, a
			// nonzero Minutes part picks m:ss.f3, and anything else gets s.f3. Example: values
			// 0:00:12 and 1:05:00 have maximum 1:05:00, whose hours part is 1, so the result is
			// h:mm:ss.f3. Values up to 0:00:45 give s.f3.
			var f1 = new ParsedWhenClause(ParsedSelectItem.Or(days, ns), new ParsedNullConstant(null, null), (ASTLayoutInformation)null, null);
			var f2 = new ParsedWhenClause(hours, ParsedSelectItem.Constant(@"h:mm:ss.f3", DataType.String), (ASTLayoutInformation)null, null);
			var f3 = new ParsedWhenClause(minutes, ParsedSelectItem.Constant(@"m:ss.f3", DataType.String), (ASTLayoutInformation)null, null);
			var f4 = ParsedSelectItem.Constant(@"s.f3", DataType.String);
			// The clause list keeps f1, f2 and f3 in order, which gives the days-or-negative case
			// precedence; f4 is the ELSE value.
			var expr = new ParsedSearchedCase(new ImmutableList<ParsedWhenClause>(f1, f2, f3), f4, false, null, null, null, null);
			// Passes only while the column's formatter still equals the default TimeSpan
			// formatter.
			var propertiesMatch = new Predicate<ImmutableDataColumnProperties>(p => p.Formatter.Equals(DataType.TimeSpan.Formatter));

			// The result type is String, matching the keys the proxy looks up.
			return new SingleResultExpressionMatcherHeuristic<string>("TimespanFormatterAdjuster", DataType.TimeSpan, DataType.String, expr, propertyProxy,
			                                                          propertiesMatch);
		}

		/// <summary>
		/// Sets EltenoDefaultCategory to Location. Both variants use AlwaysTrue, so the column's
		/// values cannot make the result false; the data type and the name test separate the
		/// columns.
		/// </summary>
		public static ColumnHeuristic CreateLocation(DataType type)
		{
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy = (p, r) =>
			                                                                                         {
				                                                                                         if (!r)
				                                                                                         {
					                                                                                         return p;
				                                                                                         }
				                                                                                         var builder = new ImmutableDataColumnPropertiesBuilder(p);
				                                                                                         builder.SetProperty("EltenoDefaultCategory", ColumnCategory.Location.ToString());
				                                                                                         return builder.Build();
			                                                                                         };
			// A numeric type that is not integer, such as a real type, accepts float-location
			// names like Latitude as well as general location names. Integer and non-numeric types
			// take the second branch and accept only the general location names.
			if (type.IsNumeric && !type.IsInteger)
			{
				return new SingleResultExpressionMatcherHeuristic<bool>("IsFloatLocation", type, DataType.Boolean, AlwaysTrue, propertyProxy, p =>
				                                                                                                                              IsFloatLocationLikeName(
				                                                                                                                                                      p.Name)
				                                                                                                                              || IsLocationLikeName(
				                                                                                                                                                    p.Name));
			}
			return new SingleResultExpressionMatcherHeuristic<bool>("IsLocation", type, DataType.Boolean, AlwaysTrue, propertyProxy,
			                                                        p => IsLocationLikeName(p.Name));
		}

		/// <summary>
		/// Sets the Time category, decided by IsTimeLikeName; the expression is AlwaysTrue, so the
		/// values are not inspected.
		/// </summary>
		public static ColumnHeuristic CreateTime(DataType type)
		{
			ColumnCategory time = ColumnCategory.Time;
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy = (p, r) =>
			                                                                                         {
				                                                                                         if (!r)
				                                                                                         {
					                                                                                         return p;
				                                                                                         }
				                                                                                         var builder = new ImmutableDataColumnPropertiesBuilder(p);
				                                                                                         builder.SetProperty("EltenoDefaultCategory", time.ToString());
				                                                                                         return builder.Build();
			                                                                                         };
			return new SingleResultExpressionMatcherHeuristic<bool>("IsTime", type, DataType.Boolean, AlwaysTrue, propertyProxy,
			                                                        p => IsTimeLikeName(p.Name));
		}

		/// <summary>
		/// Year test on the values. The smallest value must exceed 1900, the largest must be below
		/// 2100, and Count must reach 1. Example: 1995 to 2023 passes, while a column holding 1900
		/// or 2100 fails because both bounds are strict.
		/// </summary>
		public static ColumnHeuristic CreateYearHeuristic(DataType type)
		{
			ColumnCategory time = ColumnCategory.Time;
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy = (p, r) =>
			                                                                                         {
				                                                                                         if (!r)
				                                                                                         {
					                                                                                         return p;
				                                                                                         }
				                                                                                         var builder = new ImmutableDataColumnPropertiesBuilder(p);
				                                                                                         builder.SetProperty("EltenoDefaultCategory", time.ToString());
				                                                                                         return builder.Build();
			                                                                                         };
			var expression = ParsedSelectItem.Column(ColumnPlaceHolder);
			var max = ParsedSelectItem.MaxAgg(expression);
			var min = ParsedSelectItem.MinAgg(expression);
			var count = ParsedSelectItem.Count(expression);
			var fullYear1900 = ParsedSelectItem.Constant(1900, DataType.Integer);
			var fullYear2100 = ParsedSelectItem.Constant(2100, DataType.Integer);
			var countLimit = ParsedSelectItem.Constant(1, DataType.Integer);
			var gt = new ParsedBinaryOperator(">", min, fullYear1900);
			var lt = new ParsedBinaryOperator("<", max, fullYear2100);
			var gt2 = new ParsedBinaryOperator(">=", count, countLimit);
			var expr = new ParsedBinaryOperator("And", gt, lt);
			// The final expression is (min > 1900 And max < 2100) And count >= 1.
			expr = new ParsedBinaryOperator("And", expr, gt2);

			// The name must contain YEAR but not YEARS, so FiscalYear qualifies and YearsOfService
			// does not.
			return new SingleResultExpressionMatcherHeuristic<bool>("IsYear", type, DataType.Boolean, expr, propertyProxy,
			                                                        p => p.Name.ToUpperInvariant().ContainsOrdinal("YEAR") && !p.Name.ToUpperInvariant().ContainsOrdinal("YEARS"));
		}

		/// <summary>
		/// Month test with the same shape as the year test but inclusive bounds of 1 and 12; count
		/// &gt;= 1 reuses the constant 1.
		/// </summary>
		public static ColumnHeuristic CreateMonthHeuristic(DataType type)
		{
			ColumnCategory time = ColumnCategory.Time;
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy = (p, r) =>
			                                                                                         {
				                                                                                         if (!r)
				                                                                                         {
					                                                                                         return p;
				                                                                                         }
				                                                                                         var builder = new ImmutableDataColumnPropertiesBuilder(p);
				                                                                                         builder.SetProperty("EltenoDefaultCategory", time.ToString());
				                                                                                         return builder.Build();
			                                                                                         };
			var expression = ParsedSelectItem.Column(ColumnPlaceHolder);
			var max = ParsedSelectItem.MaxAgg(expression);
			var min = ParsedSelectItem.MinAgg(expression);
			var count = ParsedSelectItem.Count(expression);
			var month1 = ParsedSelectItem.Constant(1, DataType.Integer);
			var month12 = ParsedSelectItem.Constant(12, DataType.Integer);
			var gt = new ParsedBinaryOperator(">=", min, month1);
			var lt = new ParsedBinaryOperator("<=", max, month12);
			var gt2 = new ParsedBinaryOperator(">=", count, month1);
			var expr = new ParsedBinaryOperator("And", gt, lt);
			expr = new ParsedBinaryOperator("And", expr, gt2);

			// The name must end with MONTH and contain no slash and no PER anywhere once
			// upper-cased. BirthMonth qualifies; SalesPerMonth, Sales/Month and SuperMonth are
			// rejected.
			return new SingleResultExpressionMatcherHeuristic<bool>("IsMonth", type, DataType.Boolean, expr, propertyProxy, p =>
			                                                                                                                !p.Name.ContainsOrdinal("/")
			                                                                                                                && !p.Name.ToUpperInvariant().ContainsOrdinal("PER")
			                                                                                                                && p.Name.ToUpperInvariant()
			                                                                                                                    .EndsWith("MONTH",
			                                                                                                                              StringComparison.OrdinalIgnoreCase));
		}
		
		/// <summary>
		/// Day test with inclusive bounds of 1 and 31, and at least one counted value.
		/// </summary>
		public static ColumnHeuristic CreateDayHeuristic(DataType type)
		{
			ColumnCategory time = ColumnCategory.Time;
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy = (p, r) =>
			                                                                                         {
				                                                                                         if (!r)
				                                                                                         {
					                                                                                         return p;
				                                                                                         }
				                                                                                         var builder = new ImmutableDataColumnPropertiesBuilder(p);
				                                                                                         builder.SetProperty("EltenoDefaultCategory", time.ToString());
				                                                                                         return builder.Build();
			                                                                                         };
			var expression = ParsedSelectItem.Column(ColumnPlaceHolder);
			var max = ParsedSelectItem.MaxAgg(expression);
			var min = ParsedSelectItem.MinAgg(expression);
			var count = ParsedSelectItem.Count(expression);
			var day1 = ParsedSelectItem.Constant(1, DataType.Integer);
			var day31 = ParsedSelectItem.Constant(31, DataType.Integer);
			var gt = new ParsedBinaryOperator(">=", min, day1);
			var lt = new ParsedBinaryOperator("<=", max, day31);
			var gt2 = new ParsedBinaryOperator(">=", count, day1);
			var expr = new ParsedBinaryOperator("And", gt, lt);
			expr = new ParsedBinaryOperator("And", expr, gt2);
			// Besides rejecting slashes and PER, the name must be exactly DAY or end with DAY
			// after a non-letter. Index Length - 4 is the character just before the final DAY, and
			// the Length >= 4 guard keeps that index in range. Order_Day and Ship Day pass;
			// Birthday and Monday fail because h and n are letters.
			return new SingleResultExpressionMatcherHeuristic<bool>("IsDay", type, DataType.Boolean, expr, propertyProxy, p =>
			                                                                                                              !p.Name.ContainsOrdinal("/")
			                                                                                                              && !p.Name.ToUpperInvariant().ContainsOrdinal("PER")
			                                                                                                              && (p.Name.ToUpperInvariant() == "DAY" || (p.Name.Length >= 4
			                                                                                                                                                         && p.Name.ToUpperInvariant()
			                                                                                                                                                             .EndsWith("DAY",
			                                                                                                                                                                       StringComparison
			                                                                                                                                                                           .OrdinalIgnoreCase)
			                                                                                                                                                         && !char.IsLetter(
			                                                                                                                                                                           p
			                                                                                                                                                                               .Name
			                                                                                                                                                                               .ToUpperInvariant()
			                                                                                                                                                                           [
			                                                                                                                                                                               p
			                                                                                                                                                                                   .Name
			                                                                                                                                                                                   .Length
			                                                                                                                                                                               -
			                                                                                                                                                                               4]))));
		}

		/// <summary>
		/// Sets the Text category on String columns whose name is one of the whole words in
		/// IsTextLikeName; the expression is AlwaysTrue.
		/// </summary>
		public static ColumnHeuristic CreateText()
		{
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy = (p, r) =>
			                                                                                         {
				                                                                                         if (!r)
				                                                                                         {
					                                                                                         return p;
				                                                                                         }
				                                                                                         var builder = new ImmutableDataColumnPropertiesBuilder(p);
				                                                                                         builder.SetProperty("EltenoDefaultCategory", ColumnCategory.Text.ToString());
				                                                                                         return builder.Build();
			                                                                                         };

			return new SingleResultExpressionMatcherHeuristic<bool>("IsText", DataType.String, DataType.Boolean, AlwaysTrue, propertyProxy,
			                                                        p => IsTextLikeName(p.Name));
		}

		/// <summary>
		/// On a true result, sets a NaturalStringComparer as the comparer and leaves the category
		/// alone. The culture comes from the current thread when the proxy runs, not when the
		/// heuristic is created. The name test is a lowercase substring check, so ProductVersion
		/// and Versions both match.
		/// </summary>
		public static ColumnHeuristic CreateVersion()
		{
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy =
				(p, r) =>
				{
					if (!r)
					{
						return p;
					}
					var builder = new ImmutableDataColumnPropertiesBuilder(p);
					builder.Comparer = new NaturalStringComparer(Thread.CurrentThread.CurrentCulture);
					return builder.Build();
				};

			return new SingleResultExpressionMatcherHeuristic<bool>("IsVersion", DataType.String, DataType.Boolean, AlwaysTrue, propertyProxy,
			                                                        p => p.Name.ToLowerInvariant().ContainsOrdinal("version"));
		}

		/// <summary>
		/// Sets the Categories category for any given type, decided by IsCategoryLikeName on the
		/// name; the expression is AlwaysTrue.
		/// </summary>
		public static ColumnHeuristic CreateCategoryHeuristic(DataType type)
		{
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy = (p, r) =>
			                                                                                         {
				                                                                                         if (!r)
				                                                                                         {
					                                                                                         return p;
				                                                                                         }
				                                                                                         var builder = new ImmutableDataColumnPropertiesBuilder(p);
				                                                                                         builder.SetProperty("EltenoDefaultCategory", ColumnCategory.Categories.ToString());
				                                                                                         return builder.Build();
			                                                                                         };

			return new SingleResultExpressionMatcherHeuristic<bool>("IsCategory", type, DataType.Boolean, AlwaysTrue, propertyProxy,
			                                                        p => IsCategoryLikeName(p.Name));
		}

		/// <summary>
		/// Sets PreferredDefaultAggregationMethod on columns that IsNonAdditiveLikeName accepts.
		/// The method starts as Avg. A leading MAX or MIN word picks Max or Min. A leading FIRST or
		/// LAST word, or MOSTCOMMON anywhere, picks First.
		/// </summary>
		public static ColumnHeuristic CreateNonAdditiveHeuristic(DataType type)
		{
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy = (p, r) =>
			                                                                                         {
				                                                                                         if (!r)
				                                                                                         {
					                                                                                         return p;
				                                                                                         }
				                                                                                         var method = "Avg";
				                                                                                         var upper = p.Name.ToUpperInvariant();
				                                                                                         // A word counts as leading when it is the whole name
				                                                                                         // or is followed by a space, an opening parenthesis
				                                                                                         // or an underscore. MAX(Temp) and Max_Speed give
				                                                                                         // Max. MaxTemp and Minimum have no separator, so,
				                                                                                         // like Temperature (C), they keep Avg.
				                                                                                         Predicate<string> nameContainsStringAtStart =
					                                                                                         s =>
						                                                                                         upper.EqualsOrdinal(s)
						                                                                                         || upper.StartsWith(s + " ", StringComparison.OrdinalIgnoreCase)
						                                                                                         || upper.StartsWith(s + "(", StringComparison.OrdinalIgnoreCase)
						                                                                                         || upper.StartsWith(s + "_", StringComparison.OrdinalIgnoreCase);
				                                                                                         // The checks run in order, so a name such as MAX_MIN
				                                                                                         // gets Max.
				                                                                                         if (nameContainsStringAtStart("MAX"))
				                                                                                         {
					                                                                                         method = "Max";
				                                                                                         }
				                                                                                         else if (nameContainsStringAtStart("MIN"))
				                                                                                         {
					                                                                                         method = "Min";
				                                                                                         }
				                                                                                         else if (nameContainsStringAtStart("FIRST")
				                                                                                                  || nameContainsStringAtStart("LAST")
				                                                                                                  || upper.ContainsOrdinal("MOSTCOMMON"))
				                                                                                         {
					                                                                                         method = "First";
				                                                                                         }

				                                                                                         var builder = new ImmutableDataColumnPropertiesBuilder(p);
				                                                                                         builder.SetProperty("PreferredDefaultAggregationMethod", method);
				                                                                                         return builder.Build();
			                                                                                         };

			return new SingleResultExpressionMatcherHeuristic<bool>("IsNonAdditive", type, DataType.Boolean, AlwaysTrue, propertyProxy,
			                                                        p => IsNonAdditiveLikeName(p.Name));
		}

		/// <summary>
		/// A category keyword matches as a suffix or as a leading keyword followed by OF, ignoring
		/// case. ProductType and Customer Class end with a keyword, and Type of Sale starts with
		/// TYPE OF. No word boundary is checked, so any name ending in CODE or STATE qualifies.
		/// </summary>
		private static bool IsCategoryLikeName(string name)
		{
			return new[]
			       {
				       @"BRAND", @"TYPE", @"CATEGORY", @"CLASS", @"PRIORITY", @"OWNER", @"STATE", @"VERSION", @"VERSIONNUMBER", @"VERSION NUMBER", @"CODE",
				       @"MODE", @"POSITION", @"GROUP", @"LABEL"
			       }.Any(s =>
			             {
				             return name.EndsWith(s, StringComparison.OrdinalIgnoreCase) || name.StartsWith(s + " OF", StringComparison.OrdinalIgnoreCase);
			             });
		}

		/// <summary>
		/// Accepts subString only at a word boundary, judged at the first case-insensitive
		/// occurrence only. A letter before the match is allowed only when it is not uppercase and
		/// the match starts uppercase. A letter after the match is allowed only when it is not
		/// lowercase and the match ends lowercase. Non-letters such as digits, spaces and
		/// punctuation always count as boundaries. Callers pass the original name, since these case
		/// tests say nothing on an uppercased name.
		/// </summary>
		private static bool IsCamelCaseOrReasonableSubstring(string longString, string subString)
		{
			// Examples with CITY: HomeCity passes (e then C), CityName passes (y then N) and
			// CITY_ID passes. Velocity fails because lowercase c follows o, and CITYNAME fails
			// because N follows an uppercase Y. VelocityCity also fails, since only the first
			// occurrence is examined.
			var index = longString.IndexOf(subString, StringComparison.OrdinalIgnoreCase);
			if (index < 0)
			{
				return false;
			}
			if (index > 0)
			{
				if (char.IsLetter(longString[index - 1]))
				{
					if (char.IsUpper(longString[index - 1]) || !char.IsUpper(longString[index]))
					{
						return false;
					}
				}
			}
			var indexEnd = index + subString.Length;
			if (indexEnd < longString.Length)
			{
				if (char.IsLetter(longString[indexEnd]))
				{
					if (char.IsLower(longString[indexEnd]) || !char.IsLower(longString[indexEnd - 1]))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Decides whether a name looks like a measure that should not be summed, such as a
		/// temperature, a percentage, a ratio or a speed. The unit checks run first on the
		/// uppercased name and return early. The remaining tests are joined with ||, so the first
		/// one that holds decides.
		/// </summary>
		private static bool IsNonAdditiveLikeName(string name)
		{
			var upper = name.ToUpperInvariant();
			Predicate<string> nameContainsStringAtStart = s =>
				                                              upper.EqualsOrdinal(s) || upper.StartsWith(s + " ", StringComparison.OrdinalIgnoreCase)
				                                              || upper.StartsWith(s + "(", StringComparison.OrdinalIgnoreCase)
				                                              || upper.StartsWith(s + "_", StringComparison.OrdinalIgnoreCase);
			Predicate<string> nameIsExpressionWithMethod = s => upper.StartsWith(s + "(", StringComparison.OrdinalIgnoreCase) && upper.EndsWith(")", StringComparison.OrdinalIgnoreCase);
			Predicate<string> nameContainsStringAsUnit = s => upper.EqualsOrdinal(s) || upper.ContainsOrdinal("(" + s + ")") || upper.ContainsOrdinal("[" + s + "]");
			// A TEMP name counts only with a trailing (C), (F) or (K), e.g. Air Temp (C).
			if (upper.ContainsOrdinal("TEMP"))
			{
				if (upper.EndsWith("(C)", StringComparison.Ordinal) || upper.EndsWith("(F)", StringComparison.Ordinal) || upper.EndsWith("(K)", StringComparison.Ordinal))
				{
					return true;
				}
			}
			// The name is already upper-cased, so °c and °f match here as well.
			if (new[] { @"°C", @"°F" }.Any(s => upper.ContainsOrdinal(s)))
			{
				return true;
			}
			// Catches forms such as Temp (deg C) or Heading (DEG F).
			if (upper.ContainsOrdinal("DEG"))
			{
				if (upper.EndsWith(" C)", StringComparison.Ordinal) || upper.EndsWith(" F)", StringComparison.Ordinal))
				{
					return true;
				}
			}
			// Any percent sign makes the column non-additive, e.g. Margin % or %Complete.
			if (upper.ContainsOrdinal("%"))
			{
				return true;
			}
			// The pH rule is case-sensitive on the original name, so pH and pH value match but PH
			// does not. FIRST, LAST and MOSTCOMMON count only as whole calls like First(Price),
			// and MIN, MAX, MEDIAN, AVG and AVERAGE only as leading words. The measurement words
			// use the boundary rule, so AverageSpeed matches through SPEED and Storage does not
			// match AGE. The unit words must be the whole name or sit in parentheses or brackets,
			// e.g. Wind (km/h).
			return name == @"pH" || name.StartsWith(@"pH ", StringComparison.Ordinal) || new[] { @"FIRST", @"LAST", @"MOSTCOMMON" }.Any(s => nameIsExpressionWithMethod(s))
			       || new[] { @"MIN", @"MAX", @"MEDIAN", @"AVG", @"AVERAGE" }.Any(s => nameContainsStringAtStart(s))
			       || new[]
			          {
				          @"TEMPERATURE", @"CELSIUS", @"FAHRENHEIT", @"KELVIN", @"ALTITUDE", @"AGE", @"GRADE", @"RANK", @"RATIO", @"PERCENT", @"PERCENTAGE",
				          @"MEAN", @"HUMIDITY", @"PRESSURE", @"SPEED", @"VELOCITY", @"HEADING", @"DIRECTION", @"LEVEL"
			          }.Any(s => IsCamelCaseOrReasonableSubstring(name, s)) || new[] { @"KPA", @"KM/H", @"M/S", @"MPH" }.Any(s => nameContainsStringAsUnit(s));
		}

		/// <summary>
		/// Name rules for identifier columns, tried in order; the first hit returns true. The
		/// dataType argument matters only for the KEY suffix, which counts only on numeric types.
		/// Some rules are case-sensitive on the original name, and the others use the uppercased
		/// copy.
		/// </summary>
		private static bool IsIdLikeName(string name, DataType dataType)
		{
			var upper = name.ToUpperInvariant();
			if (upper.EqualsOrdinal("ID"))
			{
				return true;
			}

			if (upper.EqualsOrdinal("IDENTIFIER"))
			{
				return true;
			}
			if (upper.EqualsOrdinal("PID"))
			{
				return true;
			}
			if (upper.StartsWith("ID_", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if (upper.EndsWith(" ID", StringComparison.OrdinalIgnoreCase) || upper.EndsWith("_ID", StringComparison.OrdinalIgnoreCase)
			                                                               || upper.EndsWith(" IDENTIFIER", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			if (upper.EndsWith("GUID", StringComparison.OrdinalIgnoreCase) || upper.EndsWith(" PID", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			// The ID or Id suffix is case-sensitive and applies only to names without spaces, and
			// only when the character three from the end is not uppercase. CustomerId and orderID
			// pass. PAID and UUID fail because A and U are uppercase, and Paid fails because its
			// suffix is id.
			if (name.EndsWith(@"ID", StringComparison.Ordinal) || name.EndsWith(@"Id", StringComparison.Ordinal))
			{
				if (!name.ContainsOrdinal(@" "))
				{
					if (name.Length >= 3)
					{
						if (!char.IsUpper(name[name.Length - 3]))
						{
							return true;
						}
					}
				}
			}
			
			// OrderKey counts only on numeric types; on a string column the name falls through to
			// the later rules.
			if (upper.EndsWith("KEY", StringComparison.OrdinalIgnoreCase) && dataType.IsNumeric)
			{
				return true;
			}

			// Invoice No, INV_NO and RecordNo qualify. A bare NO does not, because each suffix
			// needs a space, an underscore or RECORD in front.
			if (upper.EndsWith(" NO", StringComparison.OrdinalIgnoreCase) || upper.EndsWith("_NO", StringComparison.OrdinalIgnoreCase)
			                                                               || upper.EndsWith("RECORDNO", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			// Row-number style names, including the ROWID() and BASEROWID() call forms as whole
			// names.
			if (upper.EndsWith("ROWID", StringComparison.OrdinalIgnoreCase) 
			    || upper.EndsWith("ROWNR", StringComparison.OrdinalIgnoreCase) 
			    || upper.EndsWith("BASEROWID", StringComparison.OrdinalIgnoreCase)
			    || upper.EqualsOrdinal("ROWID()") 
			    || upper.EqualsOrdinal("BASEROWID()"))
			{
				return true;
			}
			if (upper.ContainsOrdinal("MOLREGNO") || upper.EqualsOrdinal("SERIALNO"))
			{
				return true;
			}
			if (upper.EqualsOrdinal("SEQNR") || upper.EqualsOrdinal("STEP") || upper.EqualsOrdinal("STEP NUMBER"))
			{
				return true;
			}
			// Any trailing hash counts, e.g. Order #.
			if (upper.EndsWith("#", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}

			// A NUMBER suffix counts except for the bare word NUMBER, names that contain DAY,
			// WEEK, MONTH, QUARTER or YEAR, and version numbers; OrderNumber counts. Because the
			// earlier rules return first, a name such as VersionId is still an identifier.
			if (upper.EndsWith("NUMBER", StringComparison.OrdinalIgnoreCase))
			{
				if (upper.Length == 6)
				{
					return false;
				}
				else
				{
					if (upper.ContainsOrdinal("DAY")
					    || upper.ContainsOrdinal("WEEK")
					    || upper.ContainsOrdinal("MONTH")
					    || upper.ContainsOrdinal("QUARTER")
					    || upper.ContainsOrdinal("YEAR"))
					{
						// Column is not category if it follows any pattern above (i.e. 'NumberOfYears' is a numeric column)
						return false;
					}
					// Check if the column is a version number and ignore these
					else if (upper.ContainsOrdinal("VERSION"))
					{
						return false;
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Time-like names are any name longer than NUMBER that ends with NUMBER and contains DAY,
		/// WEEK, MONTH, QUARTER or YEAR, such as WeekNumber, or exactly DATE, TIME, QUARTER or
		/// TIMESTAMP. The NUMBER branch of IsIdLikeName returns false for exactly the names that
		/// the first rule here accepts.
		/// </summary>
		private static bool IsTimeLikeName(string name)
		{
			var upper = name.ToUpperInvariant();

			if (upper.EndsWith("NUMBER", StringComparison.OrdinalIgnoreCase))
			{
				if (upper.Length > 6)
				{
					if (upper.ContainsOrdinal("DAY")
					    || upper.ContainsOrdinal("WEEK")
					    || upper.ContainsOrdinal("MONTH")
					    || upper.ContainsOrdinal("QUARTER")
					    || upper.ContainsOrdinal("YEAR"))
					{
						return true;
					}
				}
			}

			if (upper.EqualsOrdinal("DATE"))
			{
				return true;
			}

			if (upper.EqualsOrdinal("TIME"))
			{
				return true;
			}

			if (upper.EqualsOrdinal("QUARTER"))
			{
				return true;
			}

			if (upper.EqualsOrdinal("TIMESTAMP"))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Names containing any word from the exclusion list return false first, so EmailAddress,
		/// MedianAltitude and AvgCity never count even though they contain a location word. Most
		/// location words then use the boundary rule on the original name. ZIP, NORTHING and
		/// EASTING must be the whole name, and ZIP3 or ZIP5 a prefix, as in Zip5Code.
		/// </summary>
		private static bool IsLocationLikeName(string name)
		{
			var upper = name.ToUpperInvariant();

			// Should not be confused with an address column...
			if (new[] { @"EMAIL", @"E-MAIL", @"ENCODING", @"LANGUAGE", @"MEDIAN", @"MEAN", @"AVG", @"AVERAGE" }.Any(s => upper.ContainsOrdinal(s)))
			{
				return false;
			}

			if (IsCamelCaseOrReasonableSubstring(name, @"COUNTRY")
			    || IsCamelCaseOrReasonableSubstring(name, @"ADDRESS")
			    || IsCamelCaseOrReasonableSubstring(name, @"CITY")
			    || upper.EqualsOrdinal(@"ZIP")
			    ||
			    upper.StartsWith(@"ZIP3", StringComparison.OrdinalIgnoreCase)
			    || upper.StartsWith(@"ZIP5", StringComparison.OrdinalIgnoreCase)
			    || IsCamelCaseOrReasonableSubstring(name, @"ZIPCODE")
			    || IsCamelCaseOrReasonableSubstring(name, @"ZIP CODE")
			    || IsCamelCaseOrReasonableSubstring(name, @"ZCTA")
			    || IsCamelCaseOrReasonableSubstring(name, @"TERRITORY")
			    || IsCamelCaseOrReasonableSubstring(name, @"LOCATION")
			    || IsCamelCaseOrReasonableSubstring(name, @"ALTITUDE")
			    ||
			    upper.EqualsOrdinal(@"NORTHING")
			    || upper.EqualsOrdinal(@"EASTING"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only for the single-letter names X, Y and Z in either case; the sequential
		/// identifier heuristic uses it to keep axis columns out.
		/// </summary>
		private static bool IsXYZLocationLikeName(string name)
		{
			var upper = name.ToUpperInvariant();

			if (upper.EqualsOrdinal("X") || upper.EqualsOrdinal("Y") || upper.EqualsOrdinal("Z"))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Extra location names, used only for numeric types that are not integer. They are any
		/// name containing XCENTER, YCENTER, COORD, LONGITUDE or LATITUDE, or exactly LONG, LON or
		/// LAT. These are plain substring checks, so Coordinates and StartLatitude match without a
		/// boundary test.
		/// </summary>
		private static bool IsFloatLocationLikeName(string name)
		{
			var upper = name.ToUpperInvariant();

			if (upper.ContainsOrdinal("XCENTER"))
			{
				return true;
			}

			if (upper.ContainsOrdinal("YCENTER"))
			{
				return true;
			}

			if (upper.ContainsOrdinal("COORD") || upper.EqualsOrdinal("LONG") ||
			    upper.EqualsOrdinal("LON") || upper.EqualsOrdinal("LAT") ||
			    upper.ContainsOrdinal("LONGITUDE") || upper.ContainsOrdinal("LATITUDE"))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only these six whole names count, after upper-casing; Description matches but
		/// ProductDescription does not.
		/// </summary>
		private static bool IsTextLikeName(string name)
		{
			var upper = name.ToUpperInvariant();
			if (upper.EqualsOrdinal("DESCRIPTION")
			    || upper.EqualsOrdinal("SUMMARY")
			    || upper.EqualsOrdinal("COMMENT")
			    || upper.EqualsOrdinal("MESSAGE")
			    || upper.EqualsOrdinal("NOTES")
			    || upper.EqualsOrdinal("TEXT"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tries to get a transformed expression for the given expression.
		/// </summary>
		/// <param name="tableName">The name of the processed column's table</param>
		/// <param name="inputProperties">The immutable properties of the processed column</param>
		/// <param name="tcc">The type checking environment</param>
		/// <param name="tablesInScope">The tables in scope for the column being processed</param>
		/// <param name="matchingExpression">The resulting expression</param>
		/// <returns>True if successful, otherwise false</returns>
		public abstract bool TryGetExpression(string tableName, ImmutableDataColumnProperties inputProperties, Expressions.QualifiedTypeCheckContext tcc,
		                                      IDictionary<string, Hub.TableMetadata> tablesInScope, [NotNullWhen(true)] out ParsedSelectItem? matchingExpression);

		/// <summary>
		/// Each subclass defines how the CxxReader and index are used to produce the column's
		/// properties from inputProperties.
		/// </summary>
		public abstract ImmutableDataColumnProperties GetResult(CxxReader reader, ulong index, ImmutableDataColumnProperties inputProperties);

		public abstract TResult Accept<TResult>(HeuristicsVisitor<TResult> visitor);

		public abstract void Dispose();

		/// <summary>
		/// Yields true for any column. The MaxAgg of the constant True is true, and SubstituteNull
		/// replaces a null aggregate with True, so a heuristic built on it never gets false from
		/// the data. As a static field, it is set up with the type before any factory reads it.
		/// </summary>
		private static readonly ParsedSelectItem AlwaysTrue = ParsedSelectItem.SubstituteNull(ParsedSelectItem.MaxAgg(ParsedSelectItem.True), ParsedSelectItem.True);

		/// <summary>
		/// Sets the Identifiers category from the name alone. The type is captured so that the KEY
		/// rule in IsIdLikeName can require a numeric type. Unlike CreateIdentifierColumnHeuristic,
		/// it does not look at the values.
		/// </summary>
		public static ColumnHeuristic CreateIdentifierHeuristic(DataType type)
		{
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy =
				(p, r) =>
				{
					if (!r)
					{
						return p;
					}
					var builder = new ImmutableDataColumnPropertiesBuilder(p);
					builder.SetProperty("EltenoDefaultCategory", ColumnCategory.Identifiers.ToString());
					return builder.Build();
				};
			return new SingleResultExpressionMatcherHeuristic<bool>("IsIdentifier", type, DataType.Boolean, AlwaysTrue, propertyProxy, p => IsIdLikeName(p.Name, type));
		}

		public static ColumnHeuristic CreateImageHeuristic()
		{
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy =
				(p, r) =>
				{
					if (!r)
					{
						return p;
					}
					var b = new ImmutableDataColumnPropertiesBuilder(p);
					b.SetProperty("ContentType", "image/*");
					return b.Build();
				};
			var testColumn = ParsedSelectItem.IsImage(ParsedSelectItem.Column(ColumnPlaceHolder));
			testColumn = ParsedSelectItem.MinAgg(testColumn);
			return new SingleResultExpressionMatcherHeuristic<bool>("IsImageContent", DataType.Binary, DataType.Boolean, testColumn, propertyProxy, HasNoContentType);
		}

		/// <summary>
		/// Sets the Identifiers category from the values. The column needs more than 1000 and at
		/// most 50,000,000 rows, a span from minimum to maximum of exactly count - 1, and a unique
		/// count equal to the count, so the values form one consecutive run with no repeats. 5000
		/// rows holding 1 to 5000 pass. Rows holding 1 to 4998, a second 4998 and then 5000 have
		/// the right span but only 4999 unique values, so they fail.
		/// </summary>
		public static ColumnHeuristic CreateIdentifierColumnHeuristic(DataType dataType)
		{
			Func<ImmutableDataColumnProperties, bool, ImmutableDataColumnProperties> propertyProxy =
				(p, r) =>
				{
					if (!r)
					{
						return p;
					}
					var b = new ImmutableDataColumnPropertiesBuilder(p);
					b.SetProperty("EltenoDefaultCategory", ColumnCategory.Identifiers.ToString());
					return b.Build();
				};

			var column = ParsedSelectItem.Column(ColumnPlaceHolder);
			var max = ParsedSelectItem.MaxAgg(column);
			var min = ParsedSelectItem.MinAgg(column);
			var unique = ParsedSelectItem.UniqueCount(column);
			var low = ParsedSelectItem.Constant(1000, DataType.Integer);
			var high = ParsedSelectItem.Constant(50000000, DataType.Integer);
			var one = ParsedSelectItem.Constant(1, DataType.Integer);

			// Count is called with no argument here, unlike Count(column) in the year, month and
			// day tests.
			var count = ParsedSelectItem.FunctionCall("Count");

			// Must have enough rows
			var cond1 = new ParsedBinaryOperator(">", count, low);

			// Max row limit
			var cond2 = new ParsedBinaryOperator("<=", count, high);

			// Difference between max and min identical to count minus one tells whether the rows are consequtive in number
			var max3 = new ParsedBinaryOperator("-", max, min);
			var cnt3 = new ParsedBinaryOperator("-", count, one);

			// Is count equal to unique
			var uniq = new ParsedBinaryOperator("=", count, unique);
			// Is the difference between max and min equal to count minus one?
			var diff = new ParsedBinaryOperator("=", max3, cnt3);

			// The expression is (count > 1000 And span test) And count <= 50,000,000. The If
			// returns the uniqueness test only when this holds; otherwise it returns False.
			var expression = new ParsedBinaryOperator("And", new ParsedBinaryOperator("And", cond1, diff), cond2);
			var expr = ParsedSelectItem.If(expression, uniq, ParsedSelectItem.False);

			// The name test rejects X, Y, Z and location-like names, so axis and location columns
			// do not get the identifier category even when their values form a consecutive run.
			return new SingleResultExpressionMatcherHeuristic<bool>("IsSequentialIdentifier", dataType, DataType.Boolean, expr, propertyProxy,
			                                                        p => !IsXYZLocationLikeName(p.Name) &&  !IsLocationLikeName(p.Name));
		}
	}
}
