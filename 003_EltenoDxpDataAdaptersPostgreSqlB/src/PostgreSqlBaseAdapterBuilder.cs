/*
 * Holds the editable settings of a PostgreSQL adapter (database, data source, SSL mode, root
 * certificate and sign-in method) and fills them from an existing adapter in LoadCore. The adapter
 * passed to LoadCore must be a PostgreSqlBaseAdapter, or the cast throws InvalidCastException.
 */
namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;

    internal abstract class PostgreSqlBaseAdapterBuilder : DatabaseAdapterBuilder
    {
        public string DataSource { get; set; }

        public SslMode SslMode { get; set; }

        public EmbeddedCertificateFile SslRootCert { get; set; }

        public DataAdapterAuthenticationMethod AuthenticationMethod { get; set; }

        protected override void LoadCore(DataAdapter adapter)
        {
            var databaseAdapter = (PostgreSqlBaseAdapter)adapter;
            this.Database = databaseAdapter.Database;
            this.DataSource = databaseAdapter.DataSource;
            this.SslMode = databaseAdapter.SslMode;
            this.SslRootCert = databaseAdapter.SslRootCert;
            this.AuthenticationMethod = adapter.AuthenticationMethod;
        }
    }
}
