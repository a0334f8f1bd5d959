namespace Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext
{
	/// <summary>
	/// A class containing properties from the <see cref="DbmsInfo"/>- and <see cref="DriverInfo"/>
	/// classes.
	/// </summary>
	public sealed class Context
	{
		/// <summary>
		/// Initializes a new instance of the Context class.
		/// </summary>
		/// <param name="dbmsInfo">The database info.</param>
		/// <param name="driverInfo">The database driver info.</param>
		public Context(DbmsInfo dbmsInfo, DriverInfo driverInfo)
		{
			// Both parts are stored as given, without null checks.
			this.Dbms = dbmsInfo;
			this.Driver = driverInfo;
		}

		/// <summary>Gets the DBMS info.</summary>
		public DbmsInfo Dbms { get; }

		/// <summary>Gets the driver info.</summary>
		public DriverInfo Driver { get; }
	}
}
