using System.Security;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.PostgreSql
{
    /// <summary>
    /// A builder class for the immutable PostgreSQL adapter.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The data adapter builder provides a default implementation of the behavior. To allow for customization based on the data source or other criteria the builder provides methods called after the creation of the immutable instance. These may be overridden to change the behavior of these methods for this particular data source type as appropriate.
    /// <note>This class is not thread-safe so instances may not be used on different threads without further synchronization. It is safe to use from a background thread while a model view controller is not updated during a single operation. Please read the model view controller documentation for more details.</note>
    /// <note>The property setters will validate their values. An argument exception will be thrown if the value in question is not satisfactory. For such exceptions the associated exception message is highly descriptive and can be presented to the end user. For all other exceptions, the message needs to be localized and end user ready. This applies for all methods in this class.</note>
    /// Derived classes may also override <see cref="LoadCore"/> to copy additional information from a data adapter instance into a builder.
    /// </para>
    /// </remarks>
    /// <seealso cref="PostgreSqlAdapter"/>
    internal sealed class PostgreSqlAdapterBuilder : PostgreSqlBaseAdapterBuilder
    {
        /// <summary>
        /// Specifies whether forbidding or allowing the PostgreSQL driver to use a genetic optimizer to optimize queries.
        /// </summary>
        public bool DisableGeneticOptimizer
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies whether or not statements in the query are parsed.
        /// </summary>
        public bool ParseStatements
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies whether or not server side prepare is used. Queries prepared and server side prepares a query are executed with parameter data bindings.
        /// This is usually more efficient.
        /// </summary>
        public bool ServerSidePrepare
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies the number of bytes used when caching the results of binary results. 
        /// 32 bytes are used to get certain descriptive information from the query about data columns or when a binary column of an unknown size is returned.
        /// </summary>
        public int CacheSize
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies a filter for getting tables from the Postgres database.
        /// </summary>
        public string SysTablePrefixes
        {
            get;
            set;
        }

        /// <summary>
        /// The maximum amount of seconds to allow the connection operation to run.
        /// </summary>
        public int ConnectionTimeout { get; set; }

        /// <summary>
        /// The maximum amount of seconds to allow the SQL queries to run.
        /// </summary>
        public int CommandTimeout { get; set; }

        #region Builder Methods

        /// <summary>
        /// Values are passed through as set, with no validation here. An unset CacheSize or timeout
        /// reaches the adapter as 0, and an unset SysTablePrefixes reaches it as null.
        /// </summary>
        protected override DataAdapter BuildCore()
        {
            return new PostgreSqlAdapter(this.Database, this.DataSource, this.SslMode, this.SslRootCert, this.AuthenticationMethod, this.DisableGeneticOptimizer, this.ParseStatements, this.ServerSidePrepare, this.CacheSize, this.SysTablePrefixes, this.ConnectionTimeout, this.CommandTimeout);
        }

        protected override void LoadCore(DataAdapter adapter)
        {
            base.LoadCore(adapter);

            // Throws InvalidCastException if given any adapter other than a PostgreSQL one. The
            // base state is loaded first so that the typed settings below take effect last.
            var typedAdapter = (PostgreSqlAdapter)adapter;
            this.DisableGeneticOptimizer = typedAdapter.DisableGeneticOptimizer;
            this.ParseStatements = typedAdapter.ParseStatements;
            this.ServerSidePrepare = typedAdapter.ServerSidePrepare;
            this.CacheSize = typedAdapter.CacheSize;
            this.SysTablePrefixes = typedAdapter.SysTablePrefixes;
            this.ConnectionTimeout = typedAdapter.ConnectionTimeout;
            this.CommandTimeout = typedAdapter.CommandTimeout;
        }

        #endregion  // Builder Methods
    }
}
