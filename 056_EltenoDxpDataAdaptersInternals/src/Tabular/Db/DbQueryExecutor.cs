/*
 * Runs a prepared query on a connection: the command factory builds the command, and
 * TabularDbDataReader executes it with the options given at construction.
 */
using System.Data.Common;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db
{
	internal sealed class DbQueryExecutor : IQueryExecutor<DbConnection>
	{
		private readonly TabularDbDataReaderOptions readerOptions;
		private readonly DbCommandFactory commandFactory;

		public DbQueryExecutor(TabularDbDataReaderOptions readerOptions, DbCommandFactory commandFactory)
		{
			this.readerOptions = readerOptions;
			this.commandFactory = commandFactory;
		}

		/// <summary>
		/// The returned reader owns the command; disposing it disposes the command and runs the
		/// after-execute callback.
		/// </summary>
		public ITabularDataReader ExecuteQueryReader(DbConnection connection, PreparedQuery query, CancellationToken cancellationToken)
		{
			return TabularDbDataReader.Create(commandFactory.CreateCommand(connection, query), cancellationToken, readerOptions);
		}
	}
}
