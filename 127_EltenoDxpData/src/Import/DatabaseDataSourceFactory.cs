using System.Data.OleDb;
using Elteno.Dxp.Data.Access;
using System.Data.Odbc;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Base data source factory.
	/// </summary>
	internal sealed class DatabaseDataSourceFactory : DataSourceFactory
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseDataSourceFactory"/> class.
		/// </summary>
		public DatabaseDataSourceFactory() : base(DataSourceTypeIdentifiers.DatabaseDataSource,
			typeof(DatabaseDataSource), LicensedFeatures.OpenDatabaseData)
		{
		}

		/// <summary>
		/// Creates the data source its identifier.
		/// </summary>
		internal override DataSource Create()
		{
			// A newly created source has no provider, connection string or statement until it is
			// configured.
			return new DatabaseDataSource();
		}
	}
}
