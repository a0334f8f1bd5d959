/*
 * Supplies the ADO.NET provider entry point for the Composite client. The shared Instance hands
 * out a new, unconfigured command, connection, data adapter, parameter, command builder or
 * connection string builder on each call, so generic DbProviderFactory code can build every piece
 * without naming the concrete types. It also reports that it cannot create a data source
 * enumerator.
 */
using Composite.Data.Common;
using System.Security.Permissions;
using System.Data.Common;


namespace Composite.Data.CompositeClient
{
    public sealed class CompositeClientFactory : DbProviderFactory
    {
        public static readonly CompositeClientFactory Instance = new CompositeClientFactory();

        public override DbCommandBuilder CreateCommandBuilder()
        {
            return new CompositeCommandBuilder();
        }

        public override DbCommand CreateCommand()
        {
            return new CompositeCommand();
        }

        public override DbConnection CreateConnection()
        {
            return new CompositeConnection();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new CompositeDataAdapter();
        }

        public override DbParameter CreateParameter()
        {
            return new CompositeParameter();
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new CompositeConnectionStringBuilder();
        }

        public override bool CanCreateDataSourceEnumerator
        {
            get
            {
                return false;
            }
        }
    }
}
