using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// The builder for the OdbcDatabaseAdapter
    /// </summary>
    internal abstract class OdbcAdapterBuilder : DataAdapterBuilder
    {
        /// <summary>
        /// Overrides DataAdapterBuilder.BuildCore. Build the final adapter.
        /// </summary>
        protected abstract override DataAdapter BuildCore();

        /// <summary>
        /// Constructs OdbcAdapterBuilder.
        /// </summary>
        /// <param name="typeIdentifier">Identifier for the type of dataadapter</param>
        protected OdbcAdapterBuilder(DataAdapterTypeIdentifier typeIdentifier) :
            base()
        {
            // The type identifier is fixed at construction; the other properties can be set later
            // or filled by LoadCore.
            TypeIdentifier = typeIdentifier;
        }

        internal DbmsInfo Dbms { get; set; }
        /// <summary>
        /// Gets and sets the Credentials in the connection string.
        /// </summary>
        internal ConnectionStringCredentialsArguments ConnectionStringCredentialsArguments { get; set; }
        /// <summary>
        /// Gets and sets the connection string.
        /// </summary>
        internal SanitizedConnectionString ConnectionString { get; set; }
        internal DataAdapterTypeIdentifier TypeIdentifier { get; }
        /// <summary>
        /// Loads the specific OdbcDatabaseAdapter for this builder.
        /// </summary>
        protected override void LoadCore(DataAdapter adapter)
        {
            // The cast throws InvalidCastException when the adapter is not an OdbcDatabaseAdapter.
            var odbcAdapter = (OdbcDatabaseAdapter)adapter;
            // Copies the database info, connection string and credentials so that a builder loaded
            // from an adapter can rebuild it.
            this.Dbms = odbcAdapter.Dbms;
            this.ConnectionString = odbcAdapter.ConnectionString;
            this.ConnectionStringCredentialsArguments = odbcAdapter.ConnectionStringCredentials;
        }
    }
}
