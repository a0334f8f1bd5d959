using log4net;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;

using System;
using System.Data.Odbc;

using OdbcException = Elteno.Dxp.Data.Access.Odbc.OdbcException;

namespace Elteno.Dxp.Data.Adapters.Odbc
{    
    /// <summary>
    /// This class gets connections.
    /// </summary>
    internal sealed class ConnectionProvider : IConnectionProvider, IConnectionStringProvider
    {
        /// <summary>
        /// Logged errors keep the exception detail, while callers receive only a generic
        /// could-not-connect message.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ConnectionProvider));

        /// <summary>
        /// The ODBC environment.
        /// </summary>
        private readonly OdbcEnvironment odbcEnvironment;

        /// <summary>
        /// The connection string.
        /// </summary>
        private readonly SanitizedConnectionString connectionString;

        /// <summary>
        /// The adapter credentials.
        /// </summary>
        private readonly AdapterCredentialsValue adapterCredentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionProvider"/> class.
        /// </summary>
        /// <param name="odbcEnvironment">
        /// The multiple use ODBC environment.
        /// </param>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        /// <param name="connectionStringCredentialsArguments">
        /// Arguments to add to the connection string.
        /// The Credentials will be applied, based on these arguments.
        /// </param>
        /// <param name="credentials">
        /// The credentials.
        /// </param>
        internal ConnectionProvider(
            OdbcEnvironment odbcEnvironment, 
            SanitizedConnectionString connectionString,
            ConnectionStringCredentialsArguments connectionStringCredentialsArguments,
            AdapterCredentialsValue credentials)
        {
            this.odbcEnvironment = odbcEnvironment;
            this.adapterCredentials = credentials;
            this.connectionString = connectionString;
            this.ConnectionStringCredentialsArguments = connectionStringCredentialsArguments;
        }

        /// <summary>
        /// Gets the connection string credentials arguments.
        /// </summary>
        /// <value>
        /// The connection string credentials arguments.
        /// </value>
        internal ConnectionStringCredentialsArguments ConnectionStringCredentialsArguments { get; }

        /// <summary>
        /// Tries to open a connection with the connection string.
        /// </summary>
        /// <typeparam name="TConnection">
        /// The type of connection.
        /// </typeparam>
        /// <param name="connection">
        /// The connection.
        /// </param>
        /// <returns>
        /// A DataAdapterMethodError
        /// </returns>
        public DataAdapterMethodError OpenConnection<TConnection>(out TConnection connection) where TConnection : ConnectionBase
        {
            // Set before the call, so the out value is default when opening fails.
            connection = default(TConnection);
            try
            {
                // The environment returns its own connection type; the double cast throws
                // InvalidCastException, which is not caught here, when TConnection is not that
                // type.
                connection = (TConnection)(object)odbcEnvironment.OpenConnection(this.GetConnectionString());
                return null;
            }
            catch (ArgumentException argumentException)
            {
                Logger.Error("Failed to open an ODBC connection.", argumentException);
                // Argument errors, such as a malformed connection string, are reported as unknown
                // connection errors, while driver errors are reported as refused connections.
                return DataAdapterMethodError.CreateConnectionUnknownError(Resources.Could_not_connect);
            }
            catch (OdbcException odbcException)
            {
                Logger.Error("Failed to open an ODBC connection. (SQL State: '" + odbcException.State + "')", odbcException);
                return DataAdapterMethodError.CreateConnectionRefusedError(Resources.Could_not_connect);
            }
        }

        /// <summary>
        /// Gets the connection string from the SanitizedConnectionString.
        /// </summary>
        /// <returns>
        /// The connection string.
        /// </returns>
        public string GetConnectionString()
        {
            // Credentials are merged in each time the string is built and are never stored in the
            // sanitized string. Without credentials the string is returned as given, apart from
            // the builder normalizing it.
            var connectionStringBuilder = new OdbcConnectionStringBuilder((string)this.connectionString);
            if (this.adapterCredentials != null)
            {
                // Only the keys named by the flags are written; a flag that is set overrides any
                // PWD or UID already in the string.
                if (this.ConnectionStringCredentialsArguments.HasFlag(ConnectionStringCredentialsArguments.Password))
                {
                    connectionStringBuilder["PWD"] = this.adapterCredentials.Password;
                }

                if (this.ConnectionStringCredentialsArguments.HasFlag(ConnectionStringCredentialsArguments.UserId))
                {
                    connectionStringBuilder["UID"] = this.adapterCredentials.Username;
                }
            }

            return connectionStringBuilder.ConnectionString;
        }

        /// <summary>
        /// The context of the ODBC-connection
        /// </summary>
        /// <returns>
        /// the context.
        /// </returns>
        public Context Context()
        {
            // Opening errors are ignored here; a null connection is the only failure signal, and
            // it leads to the exception below.
            Connection100 connection;
            this.OpenConnection(out connection);
            using (connection)
            {
                if (connection != null)
                {
                    return InfoProviderOverloads.GetContext(connection.InfoProvider);
                }
            }

            throw new OdbcException(Resources.Could_not_connect);
        }        
    }
}
