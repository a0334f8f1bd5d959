/*
 * Runs the PostgreSQL adapter against a live server. Each test gets an adapter rebuilt from its
 * own XML. The table test creates a throwaway table over ODBC, reads it through both the adapter
 * and the application, and then drops it. The credentials and the execution context are shared
 * static fields. The context returns the program's query tracker and certificate file manager,
 * created by reflection, and null for any other service.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Tests;
using Elteno.Dxp.Framework.AddIn;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.PostgreSql.Tests
{
	/// <summary>
	/// The adapter against the PostgreSQL server that .ci/run starts on 127.0.0.1:5432 (role and
	/// database elteno, password elteno). The licence check refuses the connector here, so the
	/// tests begin just behind it: the adapter comes from its factory, read from the XML a saved
	/// connection holds.
	/// </summary>
	public class PostgreSqlServerTests
	{
		private static readonly AdapterCredentialsValue Credentials = new AdapterCredentialsValue("elteno", "elteno");
		private static readonly IDataAdapterExecutionContext Context = new ExecutionContext();

		/// <summary>
		/// Writes a directly built adapter to XML and reads it back through the factory, so the
		/// adapter under test is the one a saved connection would give.
		/// </summary>
		private static DataAdapter CreateAdapter()
		{
			var built = new PostgreSqlAdapter("elteno", "127.0.0.1:5432", PostgreSqlBase.SslMode.Disable, null, PostgreSqlBase.PostgreSqlAuthenticationMethods.DatabaseAuthentication,
				false, true, false, 100, "dd_", 30, 60);
			var xml = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(xml))
			{
				built.WriteToXml(writer);
			}

			var document = new XmlDocument();
			document.LoadXml(xml.ToString());
			// A saved connection is read with the context of the data source link: database credentials, no alias.
			var context = (DataAdapterDeserializationContext)Activator.CreateInstance(typeof(DataAdapterDeserializationContext), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { true, null }, null);
			// The factory reads the root element that WriteToXml produced, using the
			// deserialization context made through the non-public constructor above.
			return new PostgreSqlAdapterFactory().Create(document.DocumentElement, context);
		}

		private static string CreateTable()
		{
			// Eight hex digits of a fresh GUID give each run its own table name, for example
			// orders_3f9a1c2b, so leftovers of other runs are unlikely to clash.
			string name = "orders_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			using (var connection = new OdbcConnection("Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=elteno;Uid=elteno;Pwd=elteno"))
			using (OdbcCommand command = connection.CreateCommand())
			{
				connection.Open();
				// Both statements share one command text, joined by a semicolon; the second row
				// has a NULL timestamp.
				command.CommandText = "CREATE TABLE public." + name + " (id integer PRIMARY KEY, city varchar(20), amount numeric(10,2), placed timestamp);"
					+ "INSERT INTO public." + name + " VALUES (1, 'Oslo', 12.50, '2024-01-02 03:04:05'), (2, 'Lund', 7.25, NULL)";
				command.ExecuteNonQuery();
			}

			return name;
		}

		private static void DropTable(string name)
		{
			using (var connection = new OdbcConnection("Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=elteno;Uid=elteno;Pwd=elteno"))
			using (OdbcCommand command = connection.CreateCommand())
			{
				connection.Open();
				// IF EXISTS lets the drop pass without error when the table is already gone.
				command.CommandText = "DROP TABLE IF EXISTS public." + name;
				command.ExecuteNonQuery();
			}
		}

		[Fact]
		public void CredentialsPassAndAWrongPasswordGivesTheLoginError()
		{
			DataAdapter adapter = CreateAdapter();

			// The right password must pass first, so a server that is down fails here and not as a
			// misleading wrong-password result.
			Ok(adapter.TestDatabaseCredentials(Credentials, Context));
			DataAdapterError error = adapter.TestDatabaseCredentials(new AdapterCredentialsValue("elteno", "wrong"), Context);
			// psqlODBC reports a refused password as SQLSTATE 08001, not the server's 28P01, so the
			// adapter's connection error carries the server's login message.
			Assert.IsAssignableFrom<DataAdapterConnectionError>(error);
			Assert.Contains("password authentication failed", error.GetDetailedError());
		}

		[Fact]
		public void TablesListColumnsMapAndRowsReadBack()
		{
			string name = CreateTable();
			try
			{
				DataAdapter adapter = CreateAdapter();
				Ok(adapter.GetTables(Context, Credentials, CancellationToken.None, out IReadOnlyList<TableIdentifier> tables));
				// Single fails unless exactly one listed table carries the new name; other tables
				// in the database do not matter because the name is unique per run.
				TableIdentifier table = tables.Single(t => t.DisplayName == name);
				Assert.Equal("public", table.DisplayGroup);

				Ok(adapter.GetTableSchemas(Context, Credentials, CancellationToken.None, new[] { table }, out IReadOnlyList<DataTableSchema> schemas));
				DataTableSchema schema = schemas.Single();
				Assert.Equal(new[] { "id", "city", "amount", "placed" }, schema.Columns.Select(c => c.Name));
				// numeric(10,2) is expected as Double and timestamp as DateTime, with integer and
				// varchar as Int and String.
				Assert.Equal(new[] { DataValueType.Int, DataValueType.String, DataValueType.Double, DataValueType.DateTime }, schema.Columns.Select(c => c.ValueType));

				// The add-in the program loads from the adapter's module registers its preferences.
				// The table is added as a new analysis: no analysis is open.
				var addIn = (IAddIn)Activator.CreateInstance(typeof(PostgreSqlAdapter).Assembly.GetType("Elteno.Dxp.Data.Adapters.PostgreSql.PostgreSqlAdapterAddIn", true), true);
				// Passing false adds the table as a new analysis; the add-in is created with its
				// non-public constructor allowed.
				object[][] columns = ProgramDataTable.Load(false, adapter, Credentials, table.Name, addIn);
				Assert.Equal(new object[] { 1, 2 }, columns[0]);
				Assert.Equal(new object[] { "Oslo", "Lund" }, columns[1]);
				// The stored 12.50 reads back as 12.5 because the column is a Double; the
				// timestamp column is not checked.
				Assert.Equal(new object[] { 12.5, 7.25 }, columns[2]);
			}
			finally
			{
				// Runs even when an assertion fails, so the test table does not stay on the
				// server.
				DropTable(name);
			}
		}

		[Fact]
		public void CustomQueryWithARepeatedColumnNameKeepsTheFirstColumn()
		{
			DataAdapter adapter = CreateAdapter();
			// The parameter collection has no public constructor; the query binds no parameters.
			var parameters = (SqlParameterCollection)Activator.CreateInstance(typeof(SqlParameterCollection), true);

			// Both result columns are named id: the first is an integer, the second is text.
			Ok(adapter.TryValidateCustomQuery(Context, Credentials, CancellationToken.None, "q", "SELECT 1 AS id, 'Oslo' AS id", parameters, false, out DataTableSchema schema));

			Assert.Equal(new[] { "id" }, schema.Columns.Select(c => c.Name));
			// Int shows that the column kept is the first one and not the text one.
			Assert.Equal(DataValueType.Int, schema.Columns.Single().ValueType);
		}

		[Fact]
		public void CustomQueryMapsANetworkAddressColumnToText()
		{
			DataAdapter adapter = CreateAdapter();
			var parameters = (SqlParameterCollection)Activator.CreateInstance(typeof(SqlParameterCollection), true);

			// The ::inet cast makes the column PostgreSQL's network address type.
			Ok(adapter.TryValidateCustomQuery(Context, Credentials, CancellationToken.None, "q", "SELECT '10.0.0.1'::inet AS host", parameters, false, out DataTableSchema schema));

			Assert.Equal(new[] { "host" }, schema.Columns.Select(c => c.Name));
			Assert.Equal(DataValueType.String, schema.Columns.Single().ValueType);
		}

		private static void Ok(DataAdapterError error)
		{
			// A null error passes; otherwise its detailed text becomes the failure message.
			Assert.True(error == null, error?.GetDetailedError());
		}

		/// <summary>The services the data access services register for an adapter: the program's query tracker and certificate file manager.</summary>
		private sealed class ExecutionContext : IDataAdapterExecutionContext
		{
			private readonly Dictionary<Type, object> services = new Dictionary<Type, object>
			{
				[typeof(INativeQueryTrackerService)] = Create("Elteno.Dxp.Data.Access.QueryExecution.QueryTrackerService"),
				[typeof(ICertificateFileManager)] = Create("Elteno.Dxp.Data.Access.CertificateFileManager"),
			};

			/// <summary>
			/// GetType with true throws when the name is missing from the assembly that defines
			/// DataValueType; CreateInstance with true allows a non-public constructor.
			/// </summary>
			private static object Create(string typeName) => Activator.CreateInstance(typeof(DataValueType).Assembly.GetType(typeName, true), true);

			public T GetService<T>() where T : class => (T)GetService(typeof(T));

			/// <summary>
			/// Any type not in the dictionary gives null.
			/// </summary>
			public object GetService(Type serviceType) => this.services.TryGetValue(serviceType, out object service) ? service : null;
		}
	}
}
