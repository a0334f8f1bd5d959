/*
 * Describes what this adapter can do: the functions it exposes, grouped into sections with their
 * overloads, plus fixed answers for SQL, typecast, marking and feature questions. The constructor
 * hands the base class a registry built once by CreateMethodRegistry. That method opens a section,
 * wraps it in a name-to-registrar delegate from CreateMethodSectionRegistrar or
 * CreateAliasMethodSectionRegistrar, and chains overload calls on each returned method registrar
 * before Build seals the result. The SupportedNumericTypes list, the generalTypes list and the
 * FunctionAliasNames map are shared by several sections, so changing them changes many
 * registrations at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	/// <summary>
	/// Capability description for the DraraNorLdm adapter; the function registry is fixed when the
	/// instance is constructed, and the Core overrides below return constants apart from the
	/// marking check, which defers to DraraNorLdmWhenClauseExtractor.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DraraNorLdmCapabilities : DataAdapterCapabilities
	{
		/// <summary>
		/// Name handed to the SQL capabilities as WhenBetweenMethodName in
		/// GetSqlQueryCapabilitiesCore; changing it changes the function name the query layer is
		/// told to use for when-between.
		/// </summary>
		public const string WhenFunction = "when_between";

		#region Registry
		/// <summary>
		/// The registry is built from an instance constructor, so every static field initializer in
		/// this class, including FunctionAliasNames declared at the bottom, has already run before
		/// CreateMethodRegistry indexes into it.
		/// </summary>
		public DraraNorLdmCapabilities()
			: base(CreateMethodRegistry())
		{
		}

		/// <summary>
		/// An iterator property, so each access starts a fresh enumeration of the same four types,
		/// in the order Double, Float, Int, Long; it can be passed to many registrations without
		/// being used up.
		/// </summary>
		private static IEnumerable<DataValueType> SupportedNumericTypes
		{
			get
			{
				yield return DataValueType.Double;
				yield return DataValueType.Float;
				yield return DataValueType.Int;
				yield return DataValueType.Long;
			}
		}

		/// <summary>
		/// Each section below sits in its own brace block so the locals section and
		/// sectionProcessor can be reused by name; sections are opened in a fixed order and all are
		/// registered before Build runs at the end.
		/// </summary>
		private static DataAdapterMethodRegistry CreateMethodRegistry()
		{
			var registry = new DataAdapterMethodRegistrar();

			// Every type except Binary, materialized with ToList so the many loops and
			// registrations below reuse one list instead of re-running Except each time; when
			// AllTypes contains Binary, this list has exactly one fewer member.
			var generalTypes = DataValueType.AllTypes.Except(new[] { DataValueType.Binary }).ToList();

			{
				// Only this section uses the Aggregation category; every other section in this
				// method is registered as Column.
				var section = registry.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation);
				var sectionProcessor = CreateMethodSectionRegistrar(section);

				// Sum and product get the plain UnaryFunctions form over the four numeric types,
				// while Avg, stdev and the variance family pass Double as the fixed leading type
				// with the numeric types as arguments.
				sectionProcessor("Sum").UnaryFunctions(SupportedNumericTypes);
				sectionProcessor("Avg").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("Min").UnaryFunctions(generalTypes);
				sectionProcessor("Max").UnaryFunctions(generalTypes);
				sectionProcessor("firstval").UnaryFunctions(generalTypes);
				// The nonnull variants accept AllTypes, so Binary is registered for them, while
				// firstval and lastval use generalTypes and exclude it.
				sectionProcessor("firstnonnullval").UnaryFunctions(DataValueType.AllTypes);
				sectionProcessor("lastval").UnaryFunctions(generalTypes);
				sectionProcessor("lastnonnullval").UnaryFunctions(DataValueType.AllTypes);
				// The trailing Overload with only the Int type adds a form with no argument types
				// next to the unary ones; countlong does the same with Long.
				sectionProcessor("Count").UnaryOverloads(DataValueType.Int, generalTypes)
										 .Overload(DataValueType.Int);
				sectionProcessor("count_distinct").UnaryOverloads(DataValueType.Int, generalTypes);
				sectionProcessor("countlong").UnaryOverloads(DataValueType.Long, generalTypes)
											 .Overload(DataValueType.Long);
				sectionProcessor("product").UnaryFunctions(SupportedNumericTypes);
				sectionProcessor("stdev").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("stdevp").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("variance").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("variancep").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);

				// avgif and countif pair their value types with a second list holding only Bool,
				// so the second argument is always Bool; countif accepts every general type, avgif
				// only numerics.
				sectionProcessor("avgif").BinaryOverloads(DataValueType.Double, SupportedNumericTypes, new[] { DataValueType.Bool });
				sectionProcessor("correlation_coefficient").BinaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("correlation_coefficientp").BinaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("intercept").BinaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("countif").BinaryOverloads(DataValueType.Int, generalTypes, new[] { DataValueType.Bool });
				sectionProcessor("covariance").BinaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("covariancep").BinaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("slope").BinaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("vwap").BinaryOverloads(DataValueType.Double, SupportedNumericTypes);
				// percentile gets one overload per general type, repeating that type and adding
				// Double last; for Int the registered list is (Int, Int, Double).
				var f = sectionProcessor("percentile");
				foreach (var type in generalTypes)
				{
					f.Overload(type, type, DataValueType.Double);
				}
				// sumif gets four overloads, one per numeric type, each with the type repeated and
				// Bool last, e.g. (Long, Long, Bool).
				var s = sectionProcessor("sumif");
				foreach (var type in SupportedNumericTypes)
				{
					s.Overload(type, type, DataValueType.Bool);
				}
				// The nested loops register every pairing of a sort type from generalTypes with a
				// value type from AllTypes on both withmax and withmin; with n types in AllTypes
				// and Binary among them, each function gets n times (n minus 1) overloads, so
				// adding a type grows this quadratically.
				var withMax = sectionProcessor("withmax");
				var withMin = sectionProcessor("withmin");
				foreach (var sortType in generalTypes)
				{
					foreach (var type in DataValueType.AllTypes)
					{
						withMax.Overload(type, sortType, type);
						withMin.Overload(type, sortType, type);
					}
				}
			}

			// BinByDateTime is registered in its own binning section without a block; the three
			// overloads differ only in their second type (Time, Date or DateTime), all with a
			// String and an Int after it.
			CreateMethodSectionRegistrar(registry.Section(DataAdapterMethodSections.BinningFunctions, DataAdapterMethodCategory.Column))("BinByDateTime")
					.Overload(DataValueType.String, DataValueType.Time, DataValueType.String, DataValueType.Int)
					.Overload(DataValueType.String, DataValueType.Date, DataValueType.String, DataValueType.Int)
					.Overload(DataValueType.String, DataValueType.DateTime, DataValueType.String, DataValueType.Int);

			{
				// Text functions; indexof, lastindexof and regexreplace have a second overload
				// that appends an Int to the shorter type list, and the trim family one that
				// appends an extra String.
				var section = registry.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column);
				var sectionProcessor = CreateMethodSectionRegistrar(section);
				sectionProcessor("contains").Overload(DataValueType.Bool, DataValueType.String, DataValueType.String);
				sectionProcessor("endswith").Overload(DataValueType.Bool, DataValueType.String, DataValueType.String);
				sectionProcessor("startswith").Overload(DataValueType.Bool, DataValueType.String, DataValueType.String);
				sectionProcessor("indexof").Overload(DataValueType.Int, DataValueType.String, DataValueType.String)
										   .Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int);
				sectionProcessor("lastindexof").Overload(DataValueType.Int, DataValueType.String, DataValueType.String)
											   .Overload(DataValueType.Int, DataValueType.String, DataValueType.String, DataValueType.Int);
				sectionProcessor("isempty").Overload(DataValueType.Bool, DataValueType.String);
				sectionProcessor("lower").Overload(DataValueType.String, DataValueType.String);
				sectionProcessor("upper").Overload(DataValueType.String, DataValueType.String);
				sectionProcessor("trim").Overload(DataValueType.String, DataValueType.String)
										.Overload(DataValueType.String, DataValueType.String, DataValueType.String);
				sectionProcessor("ltrim").Overload(DataValueType.String, DataValueType.String)
										 .Overload(DataValueType.String, DataValueType.String, DataValueType.String);
				sectionProcessor("rtrim").Overload(DataValueType.String, DataValueType.String)
										 .Overload(DataValueType.String, DataValueType.String, DataValueType.String);
				// randomstring takes only an Int and no String input, unlike the rest of this
				// section.
				sectionProcessor("randomstring").Overload(DataValueType.String, DataValueType.Int);
				sectionProcessor("regexmatch").Overload(DataValueType.Bool, DataValueType.String, DataValueType.String);
				sectionProcessor("regexmatch_ignorecase").Overload(DataValueType.Bool, DataValueType.String, DataValueType.String);
				sectionProcessor("regexreplace").Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String)
												.Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.Int);
				sectionProcessor("replace").Overload(DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);
				sectionProcessor("substr").Overload(DataValueType.String, DataValueType.String, DataValueType.Int, DataValueType.Int);
				sectionProcessor("strlen").Overload(DataValueType.Int, DataValueType.String);
				sectionProcessor("strresizetrunc").Overload(DataValueType.String, DataValueType.String, DataValueType.Int);
			}

			{
				var section = registry.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column);
				var sectionProcessor = CreateMethodSectionRegistrar(section);
				// abs mixes forms: an explicit (Long, Int) overload plus UnaryFunction for Double
				// and for Long, so Float gets no abs overload here.
				sectionProcessor("abs").Overload(DataValueType.Long, DataValueType.Int)
											.UnaryFunction(DataValueType.Double)
											.UnaryFunction(DataValueType.Long);
				sectionProcessor("sign").UnaryOverloads(DataValueType.Int, SupportedNumericTypes);
				// The six black_scholes overloads share a String followed by five Doubles and
				// differ only in the trailing time arguments: a single DateTime or TimeSpan, or a
				// pair of either.
				sectionProcessor("black_scholes").Overload(DataValueType.Double, DataValueType.String, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.DateTime)
												  .Overload(DataValueType.Double, DataValueType.String, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.DateTime, DataValueType.DateTime)
												  .Overload(DataValueType.Double, DataValueType.String, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.DateTime, DataValueType.TimeSpan)
												  .Overload(DataValueType.Double, DataValueType.String, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.TimeSpan)
												  .Overload(DataValueType.Double, DataValueType.String, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.TimeSpan, DataValueType.DateTime)
												  .Overload(DataValueType.Double, DataValueType.String, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.TimeSpan, DataValueType.TimeSpan);
				// compound_interest has a three-Double form and a four-Double form after the
				// leading Double.
				sectionProcessor("compound_interest").Overload(DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double)
												  .Overload(DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double);
				sectionProcessor("exp").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("expm1").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("ln").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("log10").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("log1p").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("pow").BinaryOverloads(DataValueType.Double, SupportedNumericTypes, SupportedNumericTypes);

				// The minus sign is registered both as binary and unary over the numeric types,
				// then for time arithmetic: (TimeSpan, TimeSpan, TimeSpan), (DateTime, DateTime,
				// TimeSpan) and (TimeSpan, DateTime, DateTime).
				sectionProcessor("-").BinaryFunctions(SupportedNumericTypes)
									 .UnaryFunctions(SupportedNumericTypes)
									 .Overload(DataValueType.TimeSpan, DataValueType.TimeSpan, DataValueType.TimeSpan)
									 .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.TimeSpan)
									 .Overload(DataValueType.TimeSpan, DataValueType.DateTime, DataValueType.DateTime);
				sectionProcessor("%").BinaryFunctions(SupportedNumericTypes);
				// Plus covers numeric addition, String joined with any general type on either
				// side, and TimeSpan and DateTime combinations; Binary is excluded from the string
				// forms because generalTypes omits it.
				sectionProcessor("+").BinaryFunctions(SupportedNumericTypes)
									 .BinaryOverloads(DataValueType.String, DataValueType.String, generalTypes)
									 .BinaryOverloads(DataValueType.String, generalTypes, new[] { DataValueType.String })
									 .Overload(DataValueType.TimeSpan, DataValueType.TimeSpan, DataValueType.TimeSpan)
									 .Overload(DataValueType.DateTime, DataValueType.TimeSpan, DataValueType.DateTime)
									 .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.TimeSpan);
				sectionProcessor("*").BinaryFunctions(SupportedNumericTypes);
				// Division always has Double as the leading type, unlike the other arithmetic
				// operators here that use BinaryFunctions.
				sectionProcessor("/").BinaryOverloads(DataValueType.Double, SupportedNumericTypes, SupportedNumericTypes);
				sectionProcessor("acos").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("asin").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("atan").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("atan2").BinaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("cos").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("cosh").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("sin").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("sinh").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("tan").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("tanh").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("to_degrees").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("to_radians").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				// The bitwise and shift functions are registered only for Int with Int and Long
				// with Long; mixed Int and Long pairs and Float or Double get no overload.
				sectionProcessor("bitand").Overload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
										  .Overload(DataValueType.Long, DataValueType.Long, DataValueType.Long);
				sectionProcessor("bitnot").Overload(DataValueType.Int, DataValueType.Int)
										  .Overload(DataValueType.Long, DataValueType.Long);
				sectionProcessor("bitor").Overload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
										 .Overload(DataValueType.Long, DataValueType.Long, DataValueType.Long);
				sectionProcessor("bitxor").Overload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
										  .Overload(DataValueType.Long, DataValueType.Long, DataValueType.Long);
				sectionProcessor("lshift").Overload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
										  .Overload(DataValueType.Long, DataValueType.Long, DataValueType.Long);
				sectionProcessor("rshift").Overload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
										  .Overload(DataValueType.Long, DataValueType.Long, DataValueType.Long);
				sectionProcessor("unsignedrshift").Overload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
												  .Overload(DataValueType.Long, DataValueType.Long, DataValueType.Long);
				sectionProcessor("cbrt").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("sqrt").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("ceil").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				sectionProcessor("floor").UnaryOverloads(DataValueType.Double, SupportedNumericTypes);
				// round has four overloads: a single Double with Long first, Double with an Int
				// digit count, and Int and Long each paired with an Int.
				sectionProcessor("round").Overload(DataValueType.Long, DataValueType.Double)
										 .Overload(DataValueType.Double, DataValueType.Double, DataValueType.Int)
										 .Overload(DataValueType.Int, DataValueType.Int, DataValueType.Int)
										 .Overload(DataValueType.Long, DataValueType.Long, DataValueType.Int);
				// choose, permute and factorial take Int arguments with Double as the leading
				// type.
				sectionProcessor("choose").Overload(DataValueType.Double, DataValueType.Int, DataValueType.Int);
				sectionProcessor("permute").Overload(DataValueType.Double, DataValueType.Int, DataValueType.Int);
				sectionProcessor("factorial").Overload(DataValueType.Double, DataValueType.Int);
				sectionProcessor("gaussianrandom").BinaryOverloads(DataValueType.Double, SupportedNumericTypes);
				// random takes no argument types at all, the same shape as now, today and uuid
				// further down.
				sectionProcessor("random").Overload(DataValueType.Double);
				sectionProcessor("isnan").UnaryOverloads(DataValueType.Bool, SupportedNumericTypes);
				sectionProcessor("notnan").UnaryOverloads(DataValueType.Bool, SupportedNumericTypes);
			}

			{
				var section = registry.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column);
				var sectionProcessor = CreateMethodSectionRegistrar(section);
				// Most getters have a DateTime-only form and a second form adding a String;
				// get_millisecond and get_day_of_month have only the first.
				sectionProcessor("get_millisecond").Overload(DataValueType.Double, DataValueType.DateTime);
				sectionProcessor("get_second").Overload(DataValueType.Double, DataValueType.DateTime)
											  .Overload(DataValueType.Double, DataValueType.DateTime, DataValueType.String);
				sectionProcessor("get_minute").Overload(DataValueType.Int, DataValueType.DateTime)
											  .Overload(DataValueType.Int, DataValueType.DateTime, DataValueType.String);
				sectionProcessor("get_hour").Overload(DataValueType.Int, DataValueType.DateTime)
											.Overload(DataValueType.Int, DataValueType.DateTime, DataValueType.String);
				// The second get_day_of_week and get_day_of_year overload takes three Ints instead
				// of a DateTime.
				sectionProcessor("get_day_of_week").Overload(DataValueType.Int, DataValueType.DateTime)
												   .Overload(DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int);
				sectionProcessor("get_day_of_month").Overload(DataValueType.Int, DataValueType.DateTime);
				sectionProcessor("get_day_of_year").Overload(DataValueType.Int, DataValueType.DateTime)
												   .Overload(DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int);
				sectionProcessor("get_month").Overload(DataValueType.Int, DataValueType.DateTime)
											 .Overload(DataValueType.Int, DataValueType.DateTime, DataValueType.String);
				sectionProcessor("get_year").Overload(DataValueType.Int, DataValueType.DateTime)
											.Overload(DataValueType.Int, DataValueType.DateTime, DataValueType.String);

				// date keeps its own name; the alias registrations follow because they need a
				// different delegate.
				sectionProcessor("date").Overload(DataValueType.DateTime, DataValueType.DateTime);

				// Alias registrar for the seven date-part names: the registered method name is the
				// Elteno name and the native name goes only into the description.
				var sectionProcessor2 = CreateAliasMethodSectionRegistrar(section);

				// Example: FunctionAliasNames["Second"] yields "get_second", so a method named
				// "Second" is registered and its description is formatted with "get_second" and
				// "Second"; a key missing from the map would throw KeyNotFoundException during
				// construction.
				sectionProcessor2(FunctionAliasNames["Second"], "Second").Overload(DataValueType.Int, DataValueType.DateTime);
				sectionProcessor2(FunctionAliasNames["Minute"], "Minute").Overload(DataValueType.Int, DataValueType.DateTime);
				sectionProcessor2(FunctionAliasNames["Hour"], "Hour").Overload(DataValueType.Int, DataValueType.DateTime);
				sectionProcessor2(FunctionAliasNames["DayOfWeek"], "DayOfWeek").Overload(DataValueType.Int, DataValueType.DateTime);
				sectionProcessor2(FunctionAliasNames["DayOfMonth"], "DayOfMonth").Overload(DataValueType.Int, DataValueType.DateTime);
				sectionProcessor2(FunctionAliasNames["Month"], "Month").Overload(DataValueType.Int, DataValueType.DateTime);
				sectionProcessor2(FunctionAliasNames["Year"], "Year").Overload(DataValueType.Int, DataValueType.DateTime);

				sectionProcessor("set_day_of_month").Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);
				sectionProcessor("set_day_of_week").Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);
				sectionProcessor("set_hour").Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);
				sectionProcessor("set_minute").Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);
				sectionProcessor("set_month").Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);
				// set_second alone accepts Long and Double as well as Int for the new value.
				sectionProcessor("set_second").Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int)
											  .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Long)
											  .Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Double);
				sectionProcessor("set_year").Overload(DataValueType.DateTime, DataValueType.DateTime, DataValueType.Int);
				// These six take no argument types and have DateTime as their only type.
				sectionProcessor("now").Overload(DataValueType.DateTime);
				sectionProcessor("today").Overload(DataValueType.DateTime);
				sectionProcessor("today_utc").Overload(DataValueType.DateTime);
				sectionProcessor("epoch").Overload(DataValueType.DateTime);
				sectionProcessor("yesterday").Overload(DataValueType.DateTime);
				sectionProcessor("this_month").Overload(DataValueType.DateTime);

				// from_gmtime and from_localtime take five Ints and a Double, the same type list.
				sectionProcessor("from_gmtime").Overload(DataValueType.DateTime, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Double);
				sectionProcessor("from_localtime").Overload(DataValueType.DateTime, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Int, DataValueType.Double);
				sectionProcessor("from_unixtime").Overload(DataValueType.DateTime, DataValueType.Double);

				// Each unit function accepts the four numeric types and has TimeSpan as its
				// leading type.
				sectionProcessor("milliseconds").UnaryOverloads(DataValueType.TimeSpan, SupportedNumericTypes);
				sectionProcessor("seconds").UnaryOverloads(DataValueType.TimeSpan, SupportedNumericTypes);
				sectionProcessor("minutes").UnaryOverloads(DataValueType.TimeSpan, SupportedNumericTypes);
				sectionProcessor("hours").UnaryOverloads(DataValueType.TimeSpan, SupportedNumericTypes);
				sectionProcessor("days").UnaryOverloads(DataValueType.TimeSpan, SupportedNumericTypes);
				sectionProcessor("weeks").UnaryOverloads(DataValueType.TimeSpan, SupportedNumericTypes);
				// parse_time has a two-String form and a five-String form, each with DateTime
				// first.
				sectionProcessor("parse_time").Overload(DataValueType.DateTime, DataValueType.String, DataValueType.String)
											  .Overload(DataValueType.DateTime, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String, DataValueType.String);
				sectionProcessor("format_time").Overload(DataValueType.String, DataValueType.DateTime, DataValueType.String);
				// strftime puts the String before the DateTime, the reverse of format_time, and
				// has an extra form adding a second String.
				sectionProcessor("strftime").Overload(DataValueType.String, DataValueType.String, DataValueType.DateTime)
											.Overload(DataValueType.String, DataValueType.String, DataValueType.DateTime, DataValueType.String);
				sectionProcessor("strpinterval").Overload(DataValueType.TimeSpan, DataValueType.String, DataValueType.String);
				sectionProcessor("strptime").Overload(DataValueType.DateTime, DataValueType.String, DataValueType.String);

				sectionProcessor("time").Overload(DataValueType.TimeSpan, DataValueType.DateTime);
				// timezoneoffset has a no-argument form and a DateTime form.
				sectionProcessor("timezoneoffset").Overload(DataValueType.TimeSpan)
												  .Overload(DataValueType.TimeSpan, DataValueType.DateTime);
				// to_milliseconds and to_seconds accept both DateTime and TimeSpan, with Long and
				// Double leading respectively.
				sectionProcessor("to_milliseconds").Overload(DataValueType.Long, DataValueType.DateTime)
												   .Overload(DataValueType.Long, DataValueType.TimeSpan);
				sectionProcessor("to_seconds").Overload(DataValueType.Double, DataValueType.DateTime)
											  .Overload(DataValueType.Double, DataValueType.TimeSpan);
			}

			{
				var section = registry.Section(DataAdapterMethodSections.ConversionFunctions, DataAdapterMethodCategory.Column);
				// This section passes its own description format, so its functions are described
				// with the type conversion text rather than the default function text.
				var sectionProcessor = CreateMethodSectionRegistrar(section, Resources.DraraNorLdmTypeConversionFunctionDescription);

				// Float, Date, Time, DateTime and TimeSpan are absent here, so Boolean, Integer,
				// LongInteger and Real cannot be applied to them.
				var conversionArguments = new[] { DataValueType.Binary, DataValueType.Bool, DataValueType.Double, DataValueType.Int, DataValueType.Long, DataValueType.String };
				// These go through CreateMethodSectionRegistrar, so the description receives the
				// Elteno name lowercased, such as "boolean", and not the value FunctionAliasNames
				// holds for it; in this file the map is indexed only for the date-part aliases.
				sectionProcessor("Boolean").UnaryOverloads(DataValueType.Bool, conversionArguments);
				sectionProcessor("Integer").UnaryOverloads(DataValueType.Int, conversionArguments);
				sectionProcessor("LongInteger").UnaryOverloads(DataValueType.Long, conversionArguments);
				sectionProcessor("Real").UnaryOverloads(DataValueType.Double, conversionArguments);
				// TimeSpan and DateTime convert only from String.
				sectionProcessor("TimeSpan").UnaryOverloads(DataValueType.TimeSpan, DataValueType.String);
				sectionProcessor("DateTime").UnaryOverloads(DataValueType.DateTime, DataValueType.String);

				// String conversion accepts DateTime and TimeSpan in addition to the other
				// conversion arguments; Float, Date and Time are still excluded.
				var stringConversionArguments = new[] { DataValueType.Binary, DataValueType.Bool, DataValueType.Double, DataValueType.Int, DataValueType.Long, DataValueType.String, DataValueType.DateTime, DataValueType.TimeSpan };
				sectionProcessor("String").UnaryOverloads(DataValueType.String, stringConversionArguments);
			}

			{
				// The section name comes from a resource string rather than
				// DataAdapterMethodSections, unlike every other section here.
				var section = registry.Section(Resources.SectionUtilityFunctions, DataAdapterMethodCategory.Column);
				var sectionProcessor = CreateMethodSectionRegistrar(section);
				// coalesce uses AllTypes, so Binary is included, unlike most general-purpose
				// registrations that use generalTypes.
				sectionProcessor("coalesce").BinaryFunctions(DataValueType.AllTypes);
				// length is registered only for Binary and String, one overload each with Int
				// leading.
				sectionProcessor("length").Overload(DataValueType.Int, DataValueType.Binary)
										  .Overload(DataValueType.Int, DataValueType.String);
				sectionProcessor("hash").UnaryOverloads(DataValueType.Int, DataValueType.AllTypes);
				sectionProcessor("isnull").UnaryOverloads(DataValueType.Bool, DataValueType.AllTypes);
				sectionProcessor("notnull").UnaryOverloads(DataValueType.Bool, DataValueType.AllTypes);
				sectionProcessor("md5").Overload(DataValueType.String, DataValueType.String);
				sectionProcessor("uuid").Overload(DataValueType.String);
				sectionProcessor("jsonpath").Overload(DataValueType.String, DataValueType.String, DataValueType.String);
				sectionProcessor("great_circle_distance").Overload(DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double, DataValueType.Double);
			}
			// Build seals everything registered above; the constructor passes the result straight
			// to the base class.
			return registry.Build();
		}

		/// <summary>
		/// Wraps the alias registrar so a single name serves as both native and Elteno name; "Sum"
		/// registers a method named "Sum" whose description is formatted with "sum" and "Sum".
		/// </summary>
		private static Func<string, DataAdapterMethodRegistrar.MethodOverloadsRegistrar> CreateMethodSectionRegistrar(DataAdapterMethodRegistrar.SectionRegistrar section, string localizedDescriptionFormat = null)
		{
			var registrar = CreateAliasMethodSectionRegistrar(section, localizedDescriptionFormat);
			return (string name) =>
			{
				return registrar(name, name);
			};
		}

		/// <summary>
		/// The description format is chosen once per section, falling back to the default resource
		/// when none is given; each call then registers the method under the Elteno name with null
		/// as the second argument and a description formatted with the invariant-culture lowercased
		/// native name and the Elteno name.
		/// </summary>
		private static Func<string, string, DataAdapterMethodRegistrar.MethodOverloadsRegistrar> CreateAliasMethodSectionRegistrar(DataAdapterMethodRegistrar.SectionRegistrar section, string localizedDescriptionFormat = null)
		{
			string description = localizedDescriptionFormat ?? Resources.DraraNorLdmFunctionDescription;
			return (string nativeName, string eltenoName) =>
			{
				return section.Method(eltenoName, null, Localization.Format(description, nativeName.ToLower(CultureInfo.InvariantCulture), eltenoName));
			};
		}
		#endregion

		/// <summary>
		/// Filled in mutable, then frozen with AsImmutable: tuples are supported, while ordered
		/// aggregation and SELECT DISTINCT are not.
		/// </summary>
		protected internal override SqlQueryCapabilities GetSqlQueryCapabilitiesCore()
		{
			return new MutableSqlQueryCapabilities
			{
				WhenBetweenMethodName = WhenFunction,
				SupportsOrderedAggregated = false,
				SupportsTuples = true,
				SupportsSelectDistinct = false,
			}.AsImmutable();
		}

		/// <summary>
		/// The only cast declared is from DateTime to TimeSpan.
		/// </summary>
		protected internal override TypecastCapabilities GetTypecastCapabilitiesCore()
		{
			return new TypecastCapabilitiesBuilder()
					.AddSupportedCasts(DataValueType.DateTime, new[] { DataValueType.TimeSpan })
					.Build();
		}

		/// <summary>
		/// This and every Core override below except SupportsMarkingExpressionCore return a
		/// constant, so the answers never depend on a connection or a query; none of them returns
		/// null.
		/// </summary>
		protected internal override bool? ComputeMarkingAsSeparateQueryCore()
		{
			return true;
		}

		protected internal override bool? GetSupportsContinuousQueriesCore()
		{
			return true;
		}

		/// <summary>
		/// Custom queries, their validation and custom relations are all reported as unsupported,
		/// although HasCustomQueryTrackerCore returns true.
		/// </summary>
		protected internal override bool? GetSupportsCustomQueriesCore()
		{
			return false;
		}

		protected internal override bool? GetSupportsCustomQueryValidationCore()
		{
			return false;
		}

		protected internal override bool? GetSupportsCustomRelationsCore()
		{
			return false;
		}

		/// <summary>
		/// Schema loading, import, in-database, on-demand and calculated columns are all reported
		/// as supported.
		/// </summary>
		protected internal override bool? GetSupportsIterativeSchemaLoadingCore()
		{
			return true;
		}

		protected internal override bool? GetSupportsImportCore()
		{
			return true;
		}

		protected internal override bool? GetSupportsInDbCore()
		{
			return true;
		}

		protected internal override bool? GetSupportsOnDemandCore()
		{
			return true;
		}

		protected internal override bool? GetSupportsCalculatedColumnsCore()
		{
			return true;
		}

		/// <summary>
		/// Calculated columns are supported, but aggregation functions inside them are not.
		/// </summary>
		protected internal override bool? GetSupportsAggregationsInCalculatedColumnsCore()
		{
			return false;
		}

		protected internal override bool? GetSupportsModelingCore()
		{
			return true;
		}

		protected internal override bool? GetSupportsPromptingCore()
		{
			return true;
		}

		protected internal override bool? HasCustomQueryTrackerCore()
		{
			return true;
		}

		/// <summary>
		/// Native relations are reported as unsupported, matching custom relations above.
		/// </summary>
		protected internal override bool? GetSupportsNativeRelationsCore()
		{
			return false;
		}

		/// <summary>
		/// Whether a marking expression is allowed is decided by DraraNorLdmWhenClauseExtractor.
		/// Any error text comes back through errorMessage.
		/// </summary>
		protected internal override bool? SupportsMarkingExpressionCore(SqlExpression expression, out string errorMessage)
		{
			return DraraNorLdmWhenClauseExtractor.IsValidExpression(expression, out errorMessage);
		}

		/// <summary>
		/// Compared with OrdinalIgnoreCase, so "second" and "SECOND" find the same entry; the keys
		/// are Elteno names and the values the matching native names, such as SN to coalesce and
		/// the conversion names to native type names like interval and timestamp.
		/// </summary>
		public static readonly IReadOnlyDictionary<string, string> FunctionAliasNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "SN", "coalesce" },

			{ "Second", "get_second" },
			{ "Minute", "get_minute" },
			{ "Hour", "get_hour" },
			{ "DayOfWeek", "get_day_of_week" },
			{ "DayOfMonth", "get_day_of_month" },
			{ "Month", "get_month" },
			{ "Year", "get_year" },

			{ "Boolean", "bool" },
			{ "DateTime", "timestamp" },
			{ "Integer", "int" },
			{ "LongInteger", "long" },
			{ "Real", "double" },
			{ "TimeSpan", "interval" },
			{ "String", "string" }
		};
	}
}
