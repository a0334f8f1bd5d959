/*
 * Exercises the ODBC layer over ScriptedDriverManager: setting up an environment, listing drivers
 * and data sources, typed SQLGetInfo reads on a connection, and turning failed return codes into
 * OdbcException. Each test scripts the manager's lists, info values and current diagnostic record,
 * then reads them back through the public types.
 */
using System;
using System.Linq;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Odbc.Tests
{
	/// <summary>
	/// The ODBC layer (Elteno.Dxp.Data.Access.Odbc) over a scripted driver manager.
	/// </summary>
	public class OdbcDriverManagerTests
	{
		[Fact]
		public void EnvironmentListsTheInstalledDriversAndDataSources()
		{
			var manager = new ScriptedDriverManager();
			manager.Drivers.Add(("PostgreSQL Unicode", "Driver=psqlodbcw.so\0ConnectFunctions=YYN\0\0"));
			manager.Drivers.Add(("SQLite3", "Driver=libsqlite3odbc.so\0ConnectFunctions=YNN\0\0"));
			manager.SystemDataSources.Add(("warehouse", "PostgreSQL Unicode"));
			manager.UserDataSources.Add(("scratch", "SQLite3"));
			// DefaultDriverManager is static and shared by every environment, so the old one is
			// kept and put back in finally, even when an assertion fails.
			var previous = OdbcEnvironment.DefaultDriverManager;
			OdbcEnvironment.DefaultDriverManager = manager;
			try
			{
				using (var environment = OdbcEnvironment.NewEnvironment())
				{
					// Creating the environment sets the ODBC version attribute, and the scripted
					// manager records the value.
					Assert.Equal((long)DriverManagerOdbcVersion.Version380, manager.OdbcVersionSet);

					var drivers = environment.ListOdbcDrivers();
					Assert.Equal(new[] { "PostgreSQL Unicode", "SQLite3" }, drivers.Select(d => d.Description));
					Assert.Equal("psqlodbcw.so", drivers[0].DriverDllPath);
					// The attribute strings are null-separated key=value pairs ending in two
					// nulls. ConnectFunctions YYN gives true and YNN gives false, so the second
					// letter decides driver-connect support.
					Assert.True(drivers[0].SupportsDriverConnect);
					Assert.False(drivers[1].SupportsDriverConnect);

					var sources = environment.DataSources();
					// System sources are listed before user sources, each in script order.
					Assert.Equal(new[] { "warehouse", "scratch" }, sources.Select(s => s.ServerName));
					Assert.Equal(DsnAccessLevel.System, sources[0].DsnType);
					Assert.Equal(DsnAccessLevel.User, sources[1].DsnType);
				}
			}
			finally
			{
				OdbcEnvironment.DefaultDriverManager = previous;
			}
		}

		[Fact]
		public void ConnectionReadsDriverInfoAndTreatsMissingItemsAsUndefined()
		{
			var manager = new ScriptedDriverManager();
			manager.IntInfo[InfoType.CatalogLocation] = (int)CatalogLocation.After;
			// The boolean item is scripted as the character 'Y' in the integer table, and
			// GetInfoBool reads it as true.
			manager.IntInfo[InfoType.OdbcOjCapabilities] = 'Y';
			manager.StringInfo[InfoType.DBMSName] = "PostgreSQL";
			using (var connection = new Connection(HandleType.Connection, new Handle(new IntPtr(2)), manager))
			{
				// The value is scripted under CatalogLocation and read under SQL_CATALOG_LOCATION,
				// so both must name the same item.
				Assert.Equal((int)CatalogLocation.After, connection.GetInfoInt(InfoType.SQL_CATALOG_LOCATION).Value);
				Assert.True(connection.GetInfoBool(InfoType.OdbcOjCapabilities).Value);
				Assert.Equal("PostgreSQL", connection.GetInfoString(InfoType.SQL_DBMS_NAME).Value);

				// A driver that lacks an item (HYC00, HY096) answers Undefined rather than an error.
				manager.Diagnostic = ("HYC00", "Optional feature not implemented");
				// Unscripted items make the manager return Error, so the diagnostic state alone
				// decides between Undefined and an exception.
				Assert.False(connection.GetInfoInt(InfoType.SQL_MAX_SCHEMA_NAME_LEN).IsDefined);
				Assert.False(connection.GetInfoString(InfoType.SQL_SCHEMA_TERM).IsDefined);

				// Any other state is an error carrying the SQLSTATE.
				manager.Diagnostic = ("08S01", "Communication link failure");
				var error = Assert.Throws<OdbcException>(() => connection.GetInfoInt(InfoType.SQL_MAX_SCHEMA_NAME_LEN));
				Assert.Equal("08S01", (string)error.State);
			}
		}

		[Fact]
		public void FailedCallsBecomeOdbcExceptionsWithTheDiagnosticRecord()
		{
			var manager = new ScriptedDriverManager { Diagnostic = ("42S02", "Table 'sales' not found") };
			var handle = new Handle(new IntPtr(3));

			Assert.Equal(ReturnCode.SuccessWithInfo, ReturnCode.SuccessWithInfo.ThrowIfError(manager, HandleType.Statement, handle));
			Assert.Equal(ReturnCode.NoData, ReturnCode.NoData.ThrowIfError(manager, HandleType.Statement, handle));

			var error = Assert.Throws<OdbcException>(() => ReturnCode.Error.ThrowIfError(manager, HandleType.Statement, handle));
			Assert.Equal("Table 'sales' not found", error.Message);
			Assert.True(error.State.StandardMessage(out var standard));
			Assert.Equal("Base table or view not found", standard);

			Assert.Equal("Invalid handle.", Assert.Throws<OdbcException>(() => ReturnCode.InvalidHandle.ThrowIfError(manager, HandleType.Statement, handle)).Message);
		}
	}
}
