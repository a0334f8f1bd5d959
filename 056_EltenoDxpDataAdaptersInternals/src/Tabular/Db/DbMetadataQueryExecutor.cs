/*
 * Runs a metadata SQL query on an open connection and streams each result row as a dictionary from
 * column name to value. It logs timing at debug level and, when tracing is on, copies every row
 * into a DataTable that is logged once reading ends.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db
{
	using DataTable = System.Data.DataTable;
	internal sealed class DbMetadataQueryExecutor
	{
		private readonly ILog logger;

		public DbMetadataQueryExecutor(ILog logger)
		{
			this.logger = logger;
		}

		/// <summary>
		/// An iterator: nothing runs, not even the first log line or the timer, until the caller
		/// starts enumerating. The command, reader and cancellation registration stay open until
		/// enumeration ends or is abandoned.
		/// </summary>
		public IEnumerable<IDictionary<string, object>> ExecuteQuery(string metadataType, DbConnection connection, string query, CancellationToken cancellationToken)
		{
			logger.DebugFormat("Executing {0} metadata query:\r\n{1}.", metadataType, query);

			var timer = Stopwatch.StartNew();

			var dataTable = new DataTable("Raw data: " + metadataType + " metadata");

			using (var command = connection.CreateCommand())
			using (cancellationToken.Register(command.Cancel))
			{
				command.CommandText = query;

				using (var reader = command.ExecuteReader())
				{
					logger.DebugFormat("Reading {0} metadata.", metadataType);

					if (logger.IsTraceEnabled())
					{
						for (var i = 0; i < reader.FieldCount; i++)
						{
							dataTable.Columns.Add(reader.GetName(i));
						}
					}

					while (reader.Read())
					{
						var row = new Dictionary<string, object>();

						for (var i = 0; i < reader.FieldCount; i++)
						{
							row[reader.GetName(i)] = reader[i];
						}

						if (logger.IsTraceEnabled())
						{
							var values = new object[reader.FieldCount];
							reader.GetValues(values);
							dataTable.Rows.Add(values);
						}

						yield return row;
					}

					logger.DebugFormat("Done reading {0} metadata. Finished in {1} ms.", metadataType, timer.ElapsedMilliseconds);

					logger.Trace(dataTable);
				}
			}
		}
	}
}
