/*
 * Runs the MySQL adapter against a live server to check credential testing, table listing, schema
 * mapping and row reading. Each adapter is built, written to XML and read back through
 * MySqlAdapterFactory, so every test also depends on its settings surviving that round trip.
 * Tables are created and dropped over a plain ODBC connection, outside the adapter, and each gets
 * a random name. The test that makes a table drops it in a finally block. A small ExecutionContext
 * supplies the two services the adapter asks for.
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
using Elteno.Dxp.Data.Adapters.Tests;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.MySql.Tests
{
	/// <summary>
	/// The adapter against the MariaDB server that .ci/run starts on 127.0.0.1:3306 (user and
	/// database elteno, password elteno). The licence check refuses the connector here, so the
	/// tests begin just behind it: the adapter comes from its factory, read from the XML a saved
	/// connection holds.
	/// </summary>
	public class MySqlServerTests
	{
		private static readonly AdapterCredentialsValue Credentials = new AdapterCredentialsValue("elteno", "elteno");
		private static readonly IDataAdapterExecutionContext Context = new ExecutionContext();

		/// <summary>
		/// Returns the factory's adapter, not the one constructed here, so any constructor setting
		/// that WriteToXml does not write is lost on the way.
		/// </summary>
		private static DataAdapter CreateAdapter()
		{
			var built = new MySqlAdapter("elteno", "127.0.0.1:3306", false, "utf8mb4", 30, 60, MySqlSystem.MariaDB, SslModeEnum.Disabled, null, MySqlAuthenticationMethods.UsernamePassword);
			var xml = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(xml))
			{
				built.WriteToXml(writer);
			}

			var document = new XmlDocument();
			document.LoadXml(xml.ToString());
			// A saved connection is read with the context of the data source link: database credentials, no alias.
			var context = (DataAdapterDeserializationContext)Activator.CreateInstance(typeof(DataAdapterDeserializationContext), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { true, null }, null);
			return new MySqlAdapterFactory().Create(document.DocumentElement, context);
		}

		private static string CreateTable()
		{
			// Eight hex digits from a new GUID give each run its own table, so concurrent or
			// left-over runs on the shared database do not clash.
			string name = "orders_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			using (var connection = new OdbcConnection("Driver={MariaDB Unicode};Server=127.0.0.1;Port=3306;Database=elteno;Uid=elteno;Pwd=elteno"))
			using (OdbcCommand command = connection.CreateCommand())
			{
				connection.Open();
				command.CommandText = "CREATE TABLE " + name + " (id integer PRIMARY KEY, city varchar(20), amount numeric(10,2), placed datetime)";
				command.ExecuteNonQuery();
				// Row 2 has a NULL placed value, so the datetime column holds a null as well as a
				// value.
				command.CommandText = "INSERT INTO " + name + " VALUES (1, 'Oslo', 12.50, '2024-01-02 03:04:05'), (2, 'Lund', 7.25, NULL)";
				command.ExecuteNonQuery();
			}

			return name;
		}

		private static void DropTable(string name)
		{
			using (var connection = new OdbcConnection("Driver={MariaDB Unicode};Server=127.0.0.1;Port=3306;Database=elteno;Uid=elteno;Pwd=elteno"))
			using (OdbcCommand command = connection.CreateCommand())
			{
				connection.Open();
				// IF EXISTS keeps the cleanup from throwing when the table is already gone.
				command.CommandText = "DROP TABLE IF EXISTS " + name;
				command.ExecuteNonQuery();
			}
		}

		[Fact]
		public void CredentialsPassAndAWrongPasswordGivesTheLoginError()
		{
			DataAdapter adapter = CreateAdapter();

			// A null result means the login succeeded. The same adapter is then tried with a bad
			// password and must report a login error that carries the server's text.
			Ok(adapter.TestDatabaseCredentials(Credentials, Context));
			DataAdapterError error = adapter.TestDatabaseCredentials(new AdapterCredentialsValue("elteno", "wrong"), Context);
			Assert.IsType<DataAdapterConnectionLoginError>(error);
			Assert.Contains("Access denied", error.GetDetailedError());
		}

		[Fact]
		public void TablesListColumnsMapAndRowsReadBack()
		{
			string name = CreateTable();
			try
			{
				DataAdapter adapter = CreateAdapter();
				Ok(adapter.GetTables(Context, Credentials, CancellationToken.None, out IReadOnlyList<TableIdentifier> tables));
				TableIdentifier table = tables.Single(t => t.DisplayName == name);
				// The database name comes back as the table's display group.
				Assert.Equal("elteno", table.DisplayGroup);

				Ok(adapter.GetTableSchemas(Context, Credentials, CancellationToken.None, new[] { table }, out IReadOnlyList<DataTableSchema> schemas));
				DataTableSchema schema = schemas.Single();
				Assert.Equal(new[] { "id", "city", "amount", "placed" }, schema.Columns.Select(c => c.Name));
				// In column order, numeric(10,2) maps to Double and datetime maps to DateTime.
				Assert.Equal(new[] { DataValueType.Int, DataValueType.String, DataValueType.Double, DataValueType.DateTime }, schema.Columns.Select(c => c.ValueType));

				// Load returns one array per column in schema order, so columns[0] holds both ids.
				// The placed column is not checked.
				object[][] columns = ProgramDataTable.Load(adapter, Credentials, table.Name);
				Assert.Equal(new object[] { 1, 2 }, columns[0]);
				Assert.Equal(new object[] { "Oslo", "Lund" }, columns[1]);
				Assert.Equal(new object[] { 12.5, 7.25 }, columns[2]);
			}
			finally
			{
				DropTable(name);
			}
		}

		private static void Ok(DataAdapterError error)
		{
			// The adapter's detailed error becomes the assertion message, so a failure shows what
			// the server said.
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
			/// Looks the type up by its full name in the assembly that defines DataValueType and
			/// calls its non-public constructor. An unknown name throws.
			/// </summary>
			private static object Create(string typeName) => Activator.CreateInstance(typeof(DataValueType).Assembly.GetType(typeName, true), true);

			public T GetService<T>() where T : class => (T)GetService(typeof(T));

			/// <summary>
			/// Any service that is not registered answers null rather than throwing.
			/// </summary>
			public object GetService(Type serviceType) => this.services.TryGetValue(serviceType, out object service) ? service : null;
		}
	}
}
