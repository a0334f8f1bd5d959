/*
 * Wraps a DbCommand and its open DbDataReader as an ITabularDataReader. Create runs the
 * before-execute callback, executes the command and records column types. On success the reader
 * owns the command, and Dispose closes the reader and the command, then runs the after-execute
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db
{
	internal sealed class TabularDbDataReader : ITabularDataReader
	{
		private readonly DbCommand command;
		private readonly DbDataReader reader;
		private readonly Action afterExecute;

		private TabularDbDataReader(DbCommand command, DbDataReader reader, IReadOnlyList<Type> columnTypes, Action afterExecute)
		{
			Robustness.ValidateArgumentNotNull("reader", reader);
			Robustness.ValidateArgumentNotNull("columnTypes", columnTypes);

			this.command = command;
			this.reader = reader;
			this.afterExecute = afterExecute;
			ColumnTypes = columnTypes;
		}

		public IReadOnlyList<Type> ColumnTypes { get; }

		public static ITabularDataReader Create(DbCommand command, CancellationToken cancellationToken, TabularDbDataReaderOptions options = null)
		{
			Robustness.ValidateArgumentNotNull("command", command);

			if (options == null)
			{
				options = new TabularDbDataReaderOptions();
			}

			options.BeforeExecute?.Invoke();

			// This registration covers only execution and is removed when Create returns; ReadRows
			// registers again for reading.
			using (cancellationToken.Register(command.Cancel))
			{
				try
				{
					var reader = command.ExecuteReader();
					var columnTypes = Enumerable.Range(0, reader.FieldCount).Select(reader.GetFieldType).ToList();

					return new TabularDbDataReader(command, reader, columnTypes, options.AfterExecute);
				}
				catch
				{
					// On failure the after-execute callback still runs and the command is disposed
					// here, since no reader exists to do it.
					options.AfterExecute?.Invoke();
					command.Dispose();

					throw;
				}
			}
		}

		public IEnumerable<object[]> ReadRows(CancellationToken cancellationToken)
		{
			var values = new object[reader.FieldCount];

			using (cancellationToken.Register(command.Cancel))
			{
				while (reader.Read())
				{
					// The same array is refilled for every row, so a caller keeping a row must
					// copy it before moving on.
					reader.GetValues(values);

					yield return values;
				}
			}
		}

		public void Dispose()
		{
			reader.Dispose();
			command.Dispose();

			afterExecute?.Invoke();
		}
	}
}
