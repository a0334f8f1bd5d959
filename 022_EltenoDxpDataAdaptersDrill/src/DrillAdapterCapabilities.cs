/*
 * Builds the capability set for the Drill adapter: query features, plus extra SQL functions
 * registered with their result and argument types. Create picks a formatter from the connection's
 * DBMS name. Only a DBMS named Drill gets DrillFunctionFormatter and the extra date functions;
 * other connections use plain SQL-92 formatting. The EXTRACT_ functions use
 * CustomExtractFormatter, which turns a name such as EXTRACT_YEAR into EXTRACT(YEAR FROM ...).
 * DrillFunctionFormatter rewrites the date functions it handles into EXTRACT or TIMESTAMPDIFF
 * expressions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Odbc;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;

namespace Elteno.Dxp.Data.Adapters.Drill
{
	internal static class DrillAdapterCapabilities
	{
		/// <summary>
		/// Date parts that DrillFunctionFormatter computes itself. Each one maps to a TIMESTAMPDIFF
		/// unit and a DATE_TRUNC unit in FormatCustomDatePartFunction.
		/// </summary>
		enum CustomDatePart
		{
			DayOfWeek,
			DayOfYear,
			Quarter,
			Week
		}

		/// <summary>
		/// dbmsInfo may be null. IsDrill then returns false, and only the SQL-92 formatted
		/// functions are registered.
		/// </summary>
		public static OdbcDataAdapterCapabilities Create(DbmsInfo dbmsInfo)
		{
			bool isDrill = IsDrill(dbmsInfo);

			var builder = new CapabilitiesBuilder();

			// Optimization support
			builder.Capabilities.SqlQueryCapabilities.SupportsTopClause = true;
			builder.Capabilities.SqlQueryCapabilities.SupportsTuples = true;

			OdbcDataAdapterMethodRegistrar registrar = builder.Capabilities.OdbcMethodRegistrar;

			// The math, statistical and date sections share this formatter, except where a method
			// passes its own, as the EXTRACT_ methods do.
			var methodFormatter = isDrill ? (IFunctionCallFormatter)new DrillFunctionFormatter() : FunctionCallFormatter.Sql92;

			// support for all the math functions in Drill
			registrar
				.Section(DataAdapterMethodSections.MathFunctions, DataAdapterMethodCategory.Column, methodFormatter)
					.Method("CBRT", "CBRT", string.Format(CultureInfo.InvariantCulture, Resources.OdbcSqlFunctionDescription, "CBRT"))
						.Overload(DataValueType.Float,
							DataValueType.Float);

			var statisticalFunctionsSection =
				registrar.Section(DataAdapterMethodSections.StatisticalFunctions, DataAdapterMethodCategory.Aggregation, methodFormatter);

			// Each function gets five overloads, given as result type then argument type. A Float
			// argument yields Double; Int, Long, Double and Decimal arguments yield Decimal.
			string[] statisticalFunctions = {"stddev", "stddev_pop", "stddev_samp", "variance", "var_pop", "var_samp"};

			foreach (var func in statisticalFunctions)
			{
				statisticalFunctionsSection
					.Method(func, func, string.Format(CultureInfo.InvariantCulture, Resources.OdbcSqlFunctionDescription, func))
					.Overload(DataValueType.Double,
						DataValueType.Float)
					.Overload(DataValueType.Decimal,
						DataValueType.Int)
					.Overload(DataValueType.Decimal,
						DataValueType.Long)
					.Overload(DataValueType.Decimal,
						DataValueType.Double)
					.Overload(DataValueType.Decimal,
						DataValueType.Decimal);
			}

			var dateTimeFunctionsSection =
				registrar.Section(DataAdapterMethodSections.DateAndTimeFunctions, DataAdapterMethodCategory.Column, methodFormatter);
			
			// Each part becomes a function named EXTRACT_<part>. For example, EXTRACT_MONTH is
			// written as EXTRACT(MONTH FROM <arg>). CustomExtractFormatter splits the name on
			// underscores, so a part name must not contain one.
			string[] extractDateParts = {"YEAR", "MONTH", "DAY", "HOUR", "MINUTE", "SECOND"};

			foreach (var date in extractDateParts)
			{
				var name = "EXTRACT_" + date;

				dateTimeFunctionsSection
					.Method(name, name, string.Format(CultureInfo.InvariantCulture, Resources.OdbcSqlFunctionDescription, name), new CustomExtractFormatter())
					.Overload(DataValueType.Int,
						DataValueType.DateTime)
					.Overload(DataValueType.Int,
						DataValueType.TimeSpan);
			}

			// These functions are only rendered correctly by DrillFunctionFormatter, so they are
			// added only when that formatter is in use.
			if (isDrill)
			{
				RegisterDrillDateTimeFunctions(dateTimeFunctionsSection);
			}

			return builder.Build();
		}

		private static bool IsDrill(DbmsInfo dbmsInfo)
		{
			// The reported DBMS name must equal Drill, ignoring case. A null dbmsInfo counts as
			// not Drill.
			return dbmsInfo != null && dbmsInfo.Name.Equals("Drill", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Register new Drill functions available through the ODBC driver
		/// https://drill.apache.org/docs/date-time-and-timestamp/
		/// </summary>
		private static void RegisterDrillDateTimeFunctions(OdbcDataAdapterMethodRegistrar.FunctionSectionRegistrar dateTimeFunctionsSection)
		{
			dateTimeFunctionsSection
				.Method("QUARTER", "QUARTER", string.Format(CultureInfo.InvariantCulture, Properties.Resources.QuarterFunctionDescription, "QUARTER"))
				.Overload(DataValueType.Int, DataValueType.DateTime)
				.Overload(DataValueType.Int, DataValueType.Date);

			dateTimeFunctionsSection
				.Method("DAYOFYEAR", "DAYOFYEAR", string.Format(CultureInfo.InvariantCulture, Properties.Resources.DayOfYearFunctionDescription, "DAYOFYEAR"))
				.Overload(DataValueType.Int, DataValueType.Date)
				.Overload(DataValueType.Int, DataValueType.DateTime);

			// DAYOFMONTH is not in CustomDatePartFunctions. TryFormat writes it directly as
			// EXTRACT(DAY FROM ...).
			dateTimeFunctionsSection.Method("DAYOFMONTH", "DAYOFMONTH", string.Format(CultureInfo.InvariantCulture, Properties.Resources.DayOfMonthFunctionDescription, "DAYOFMONTH"))
				.Overload(DataValueType.Int, DataValueType.Date)
				.Overload(DataValueType.Int, DataValueType.DateTime);

			dateTimeFunctionsSection.Method("DAYOFWEEK", "DAYOFWEEK", string.Format(CultureInfo.InvariantCulture, Properties.Resources.DayOfWeekFunctionDescription, "DAYOFWEEK"))
				.Overload(DataValueType.Int, DataValueType.Date)
				.Overload(DataValueType.Int, DataValueType.DateTime);

			dateTimeFunctionsSection.Method("WEEK", "WEEK", string.Format(CultureInfo.InvariantCulture, Properties.Resources.WeekFunctionDescription, "WEEK"))
				.Overload(DataValueType.Int, DataValueType.Date)
				.Overload(DataValueType.Int, DataValueType.DateTime);
		}

		/// <summary>
		/// Rewrites DayOfMonth, DayOfWeek, DayOfYear, Quarter and Week calls into expressions built
		/// from EXTRACT, TIMESTAMPDIFF and DATE_TRUNC. All other calls are left to the SQL-92 base
		/// formatter.
		/// </summary>
		private class DrillFunctionFormatter : FunctionCallFormatter.Sql92FunctionCallFormatter
		{
			/// <summary>
			/// The lookup ignores case, so a call named Quarter or quarter maps to
			/// CustomDatePart.Quarter.
			/// </summary>
			private static readonly IReadOnlyDictionary<string, CustomDatePart> CustomDatePartFunctions = new Dictionary<string, CustomDatePart>(StringComparer.OrdinalIgnoreCase)
			{
				["DAYOFWEEK"] = CustomDatePart.DayOfWeek,
				["DAYOFYEAR"] = CustomDatePart.DayOfYear,
				["QUARTER"] = CustomDatePart.Quarter,
				["WEEK"] = CustomDatePart.Week
			};

			public override bool TryFormat(SqlFunctionCall value, IQueryFormatAppender appender)
			{
				// Example: DayOfMonth(d) becomes EXTRACT(DAY FROM d). Only the first parameter is
				// written.
				if (value.Name.Equals("DayOfMonth", StringComparison.OrdinalIgnoreCase))
				{
					appender.Append("EXTRACT(DAY FROM ");
					appender.Append(value.Parameters[0]);
					appender.Append(")");
					return true;
				}

				// Only the first parameter is used here as well; any further parameters are
				// ignored.
				if (CustomDatePartFunctions.ContainsKey(value.Name))
				{
					FormatCustomDatePartFunction(CustomDatePartFunctions[value.Name], value.Parameters[0], appender);
					return true;
				}

				return base.TryFormat(value, appender);
			}

			private static void FormatCustomDatePartFunction(CustomDatePart datePart, SqlTreeNode dateExpression, IQueryFormatAppender appender)
			{
				// Quarter, DayOfYear and DayOfWeek does not have ODBC or Drill equivalents. It can be calculated as follows:
				// Quarter(d)   => TIMESTAMPDIFF(QUARTER, DATE_TRUNC('YEAR', d), d) + 1
				// DayOfYear(d) => TIMESTAMPDIFF(DAY, DATE_TRUNC('YEAR', d), d) + 1
				// DayOfWeek(d) => TIMESTAMPDIFF(DAY, DATE_TRUNC('WEEK', d), d) + 1
				// https://en.wikibooks.org/wiki/SQL_Dialects_Reference/Functions_and_expressions/Date_and_time_functions

				// As the driver does not natively support user defined functions we have to do worksaround this by duplicating the expression
				// The expression below is included twice so make sure that anything you put in here is immutable!

				IReadOnlyDictionary<CustomDatePart, string> timeUnitMap = new Dictionary<CustomDatePart, string>
				{
					{CustomDatePart.DayOfYear, "DAY"},
					{CustomDatePart.DayOfWeek, "DAY"},
					{CustomDatePart.Quarter, "QUARTER"},
					{CustomDatePart.Week, "WEEK"},
				};

				// Week truncates to YEAR, like DayOfYear and Quarter, so it counts whole weeks
				// since the start of the year. DayOfWeek instead counts days since the start of
				// the current week.
				IReadOnlyDictionary<CustomDatePart, string> truncToUnitMap = new Dictionary<CustomDatePart, string>
				{
					{CustomDatePart.DayOfYear, "YEAR"},
					{CustomDatePart.DayOfWeek, "WEEK"},
					{CustomDatePart.Quarter, "YEAR"},
					{CustomDatePart.Week, "YEAR"},
				};

				// Worked example for Quarter with a date expression d:
				// TIMESTAMPDIFF(QUARTER,DATE_TRUNC(<YEAR as a string value>,d),d) + 1. A date in
				// the year's first quarter gives 0 + 1 = 1.
				appender.Append("TIMESTAMPDIFF(");
				appender.Append(timeUnitMap[datePart]);
				appender.Append(",");
				appender.Append("DATE_TRUNC(");
				// The truncation unit is appended as a string value node rather than raw text, so
				// the appender formats it as a value.
				appender.Append(SqlQueryFactory.CreateValue(truncToUnitMap[datePart], DataValueType.String));
				appender.Append(",");
				appender.Append(dateExpression);
				appender.Append(")");
				appender.Append(",");
				appender.Append(dateExpression);
				appender.Append(") + 1");
			}
		}

		/// <summary>
		/// Formats EXTRACT_&lt;part&gt;(x) as EXTRACT(&lt;part&gt; FROM x). FormatName writes the
		/// text before the first underscore. FormatSeparator writes the opening parenthesis
		/// together with the part and FROM.
		/// </summary>
		private class CustomExtractFormatter : FunctionCallFormatter.Sql92FunctionCallFormatter
		{
			protected override void FormatName(SqlFunctionCall value, IQueryFormatAppender appender)
			{
				var splittedName = value.Name.Split(new []{'_'});
				var mainName = splittedName[0];
				appender.Append(mainName);
			}

			protected override void FormatSeparator(SqlFunctionCall value, IQueryFormatAppender appender)
			{
				var splittedName = value.Name.Split(new []{'_'});
				// The name must contain an underscore. Only the text between the first and second
				// underscores becomes the date part.
				var secondName = splittedName[1];
				appender.Append("(");
				appender.Append(secondName);
				appender.Append(" FROM ");
			}
		}
	}
}
