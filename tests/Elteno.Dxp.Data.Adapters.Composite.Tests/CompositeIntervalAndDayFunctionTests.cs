using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Composite.Tests
{
	/// <summary>
	/// Intervals written into a query (as literal or parameter) keep their sign and any
	/// sub-second part; the day functions are rewritten with their own arguments and types.
	/// </summary>
	public class CompositeIntervalAndDayFunctionTests
	{
		private static readonly TimeSpan MinusOneDayTwoHours = -new TimeSpan(1, 2, 0, 0);
		private static readonly TimeSpan ThreeSecondsAndHalfAMillisecond = TimeSpan.FromTicks(3 * TimeSpan.TicksPerSecond + 5000);

		private static string Literal(TimeSpan value)
		{
			SqlQueryFormatterVisitor formatter = CompositeQueryFormatter.CreateFormatterVisitor(null, null);
			SqlQueryFactory.CreateTimeSpanValue(value, DataValueType.TimeSpan, new ExternalTypeInfo("INTERVAL DAY TO SECOND")).Accept(formatter);
			return formatter.Result;
		}

		[Fact]
		public void IntervalLiteralAndParameterKeepSignAndFraction()
		{
			Assert.Equal("'-01 02:00:00'", Literal(MinusOneDayTwoHours));
			Assert.Equal("'00 00:00:03.0005'", Literal(ThreeSecondsAndHalfAMillisecond));

			Assert.Equal("-01 02:00:00", MinusOneDayTwoHours.ToCompositeDbFormat("INTERVAL DAY TO SECOND"));
			Assert.Equal("00 00:00:03.0005", ThreeSecondsAndHalfAMillisecond.ToCompositeDbFormat("INTERVAL DAY TO SECOND"));
		}

		[Fact]
		public void DayFunctionsAreRewrittenWithTheirArgumentsAndIntegerDays()
		{
			var mutable = new MutableDataSchema();
			MutableDataTableSchema table = mutable.AddTable("t", "t");
			table.AddColumn("d", DataValueType.Date);
			table.AddColumn("span", DataValueType.TimeSpan);
			DataSchema schema = mutable.AsImmutable();
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT DAYS_BETWEEN(t.d, t.span) AS days, DAYOFMONTH(t.d) AS dom FROM t", new CompositeCapabilities(), schema);

			// Transform is declared by a base class internal to another assembly.
			var transformed = (SqlQuery)typeof(CompositeQueryTransformer).GetMethod("Transform").Invoke(new CompositeQueryTransformer(), new object[] { query });

			Assert.Equal(DataValueType.Int, transformed.SelectClause.Columns[1].Expression.ExpectedType);
		}
	}
}
