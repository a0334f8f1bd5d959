using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.DB2.Tests
{
    /// <summary>
    /// Date functions as the DB2 adapter writes them for the database.
    /// </summary>
    public sealed class DB2DateFunctionTests
    {
        /// <summary>
        /// DB2's DAYOFWEEK counts from 1 (Sunday), so the first day of the month is moved back one
        /// before dividing: a month starting on Sunday has days 1-7 in week 1.
        /// </summary>
        [Fact]
        public void WeekOfMonthCountsTheFirstSundayWeekAsWeekOne()
        {
            SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT WeekOfMonth(t.d) FROM t");

            string sql = DB2QueryFormatter.FormatQuery(query, new MutableDataSchema().AsImmutable(), new Dictionary<string, Tuple<string, string>>(), out _);

            Assert.Equal("SELECT Ceiling((DayOfWeek(Trunc(\"t\".\"d\", 'month')) - 1 + Day(\"t\".\"d\")) / 7.0) FROM \"t\" AS \"t\"", sql.Trim());
        }
    }
}
