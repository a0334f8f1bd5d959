/*
 * Checks PostgreSqlAdapter.BuildConnectionString and PostgreSqlQueryFormatter. The connection
 * tests cover which keys come from the host, database, credentials and SSL mode. The formatter
 * test covers how identifiers, string literals and TOP are written.
 */
using System.Data.Odbc;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.PostgreSql.Tests
{
	public class PostgreSqlAdapterTests
	{
		[Fact]
		public void ConnectionStringNamesHostPortDatabaseAndSslModeForPsqlOdbc()
		{
			// The port after the colon in the host string goes to Port, and the rest goes to
			// Server.
			OdbcConnectionStringBuilder builder = PostgreSqlAdapter.BuildConnectionString("PostgreSQL Unicode", new AdapterCredentialsValue("ana", "secret"), "db.local:6543", "sales",
				SslMode.Require, null, PostgreSqlAuthenticationMethods.DatabaseAuthentication, false, true, false, 100, "pg_", true, 1000, null);

			Assert.Equal("PostgreSQL Unicode", builder["Driver"]);
			Assert.Equal("db.local", builder["Server"]);
			Assert.Equal("6543", builder["Port"].ToString());
			Assert.Equal("sales", builder["Database"]);
			Assert.Equal("ana", builder["Uid"]);
			Assert.Equal("require", builder["SslMode"]);
		}

		[Fact]
		public void PortDefaultsTo5432AndEachSslModeHasItsLibpqName()
		{
			OdbcConnectionStringBuilder builder = PostgreSqlAdapter.BuildConnectionString("PostgreSQL Unicode", null, "db.local", "sales",
				SslMode.Disable, null, PostgreSqlAuthenticationMethods.DatabaseAuthentication, false, true, false, 100, "pg_", true, 1000, null);
			Assert.Equal("5432", builder["Port"].ToString());
			Assert.Equal("disable", builder["SslMode"]);
			// With null credentials no Uid key is written, and a host without a port gets 5432.
			Assert.False(builder.ContainsKey("Uid"));

			Assert.Equal("allow", PostgreSqlBaseAdapter.GetSslModeName(SslMode.Allow));
			Assert.Equal("prefer", PostgreSqlBaseAdapter.GetSslModeName(SslMode.Prefer));
			Assert.Equal("verify-ca", PostgreSqlBaseAdapter.GetSslModeName(SslMode.VerifyCA));
			Assert.Equal("verify-full", PostgreSqlBaseAdapter.GetSslModeName(SslMode.VerifyFull));
		}

		[Fact]
		public void FormatterQuotesIdentifiersWritesEscapeStringsAndLimit()
		{
			// The C# literal yields SQL text with a doubled quote and one backslash.
			SqlQuery query = SqlQueryParserProxy.ParseQuery("SELECT TOP (5) t.name, 'it''s a\\b' AS s FROM t");
			var formatter = new PostgreSqlQueryFormatter(null, query.Parameters);

			string sql = formatter.FormatQuery(query);

			Assert.Contains("\"name\"", sql);
			// The formatter writes an E'' escape string, so the quote becomes \' and the backslash
			// is doubled.
			Assert.Contains("E'it\\'s a\\\\b'", sql);
			// TOP (5) is removed, and LIMIT 5 closes the statement.
			Assert.EndsWith("LIMIT 5", sql.Trim());
			Assert.DoesNotContain("TOP", sql);
		}
	}
}
