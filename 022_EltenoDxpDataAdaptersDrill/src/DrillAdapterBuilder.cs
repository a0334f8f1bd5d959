/*
 * Builder whose only change is that building creates a DrillDataAdapter from the connection
 * string, credentials arguments, DBMS info and type identifier it holds.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Odbc;

namespace Elteno.Dxp.Data.Adapters.Drill
{
	internal class DrillAdapterBuilder : OdbcAdapterBuilder
	{
		public DrillAdapterBuilder(DataAdapterTypeIdentifier id) : base(id)
		{
		}

		protected override DataAdapter BuildCore()
		{
			return new DrillDataAdapter(ConnectionString, ConnectionStringCredentialsArguments, Dbms, TypeIdentifier);
		}
	}
}
