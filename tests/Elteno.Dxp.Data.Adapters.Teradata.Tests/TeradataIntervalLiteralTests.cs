using System;
using Elteno.Dxp.Data.Access.Query;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Teradata.Tests
{
	public class TeradataIntervalLiteralTests
	{
		private static string Format(TimeSpan value, string typeName)
		{
			return TeradataSqlQueryFormatter.Format(SqlQueryFactory.CreateTimeSpanValue(value, null, new ExternalTypeInfo(typeName, 0)));
		}

		[Fact]
		public void LeadingFieldCountsTheWholeSpan()
		{
			// One day two hours is 26 hours, and one hour thirty minutes is 90 minutes.
			Assert.Equal("INTERVAL '26' HOUR", Format(new TimeSpan(1, 2, 0, 0), "INTERVAL HOUR"));
			Assert.Equal("INTERVAL '90:15' MINUTE TO SECOND", Format(new TimeSpan(0, 1, 30, 15), "INTERVAL MINUTE TO SECOND"));
		}
	}
}
