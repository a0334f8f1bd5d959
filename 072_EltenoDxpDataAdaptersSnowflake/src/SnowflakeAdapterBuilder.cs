/*
 * Builds Snowflake adapters: BuildCore passes the inherited ODBC connection string, credential
 * arguments, DBMS and type identifier into a new SnowflakeDataAdapter.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Odbc;

namespace Elteno.Dxp.Data.Adapters.Snowflake
{
    internal class SnowflakeAdapterBuilder : OdbcAdapterBuilder
    {
        public SnowflakeAdapterBuilder(DataAdapterTypeIdentifier id) : base(id)
        {
        }

        protected override DataAdapter BuildCore()
        {
            return new SnowflakeDataAdapter(ConnectionString, ConnectionStringCredentialsArguments, Dbms, TypeIdentifier);
        }
    }
}
