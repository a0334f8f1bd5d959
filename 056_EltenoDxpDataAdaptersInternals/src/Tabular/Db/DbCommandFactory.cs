/*
 * Turns a PreparedQuery into a DbCommand on the given connection and adds one parameter per
 * prepared value through DbParameterFactory.
 */
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using System.Data.Common;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db {
	internal sealed class DbCommandFactory {
		private readonly DbParameterFactory parameterFactory;

		public DbCommandFactory(DbParameterFactory parameterFactory) {
			this.parameterFactory = parameterFactory;
		}

		public DbCommand CreateCommand(DbConnection connection, PreparedQuery query) {
			var command = connection.CreateCommand();
			command.CommandText = query.FormattedQuery;

			foreach (PreparedParameter param in query.ParameterValues) {
				DbParameter parameter = parameterFactory.CreateParameter(command, param);
				command.Parameters.Add(parameter);
			}

			// Prepare is called only when parameters exist; a command without parameters is
			// returned unprepared. The caller owns the returned command.
			if (query.ParameterValues.Count > 0) {
				command.Prepare();
			}

			return command;
		}
	}
}
