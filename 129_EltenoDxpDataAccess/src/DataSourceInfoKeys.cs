using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Provides string serialization constants for the DataSourceInfo type.
	/// </summary>
	[DataAccessApi]
	public static class DataSourceInfoKeys {

		/// <summary>
		/// Database
		/// </summary>
		public const string Database = "Database";

		/// <summary>
		/// Server
		/// </summary>
		public const string Server = "Server";

		/// <summary>
		/// Database user
		/// </summary>
		public const string DatabaseUser = "DatabaseUser";
	}
}
