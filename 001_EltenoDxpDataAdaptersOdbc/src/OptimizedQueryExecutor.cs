/*
 * Runs an ODBC query and streams its rows straight into an SBDF table writer, reading string
 * columns from bound native buffers. ExecuteQueryCore builds execution info from the incoming
 * query, then hands a delegate to the native query tracker service, which decides when it runs.
 * The delegate transforms and formats the query, opens a connection, executes it directly and
 * feeds the results to a SbdfResultConsumer. That consumer builds one cell consumer per bound
 * column in Init; on each ConsumeBuffers call, each cell consumer writes its value in column
 * order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal class OptimizedQueryExecutor : IQueryExecutor
	{
		private readonly IQueryFormatter queryFormatter;
		private readonly IQueryTransformer queryTransformer;
		private readonly IConnectionProvider connectionProvider;
		private readonly IDataBaseInfoProvider dbInfoProvider;
		private readonly IDataAdapterExecutionContext executionContext;

		public OptimizedQueryExecutor(IDataAdapterExecutionContext executionContext, IConnectionProvider connectionStringProvider, IQueryFormatter queryFormatter, IQueryTransformer queryTransformer, IDataBaseInfoProvider dataBaseInfoProvider)
		{
			this.executionContext = executionContext;
			this.connectionProvider = connectionStringProvider;
			this.queryFormatter = queryFormatter;
			this.queryTransformer = queryTransformer;
			this.dbInfoProvider = dataBaseInfoProvider;
		}

		public DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema,
			QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken)
		{
			// QueryString records the query as received, before the transformation applied inside
			// the delegate.
			var execInfo = new MutableQueryExecutionInfo
			{
				QueryString = query.ToString(),
				QueryParameters = null,
				DataSourceType = dbInfoProvider.GetSourceType(),
				DataSourceInfo = dbInfoProvider.GetSourceInfo(),
				KnownKeyLookup = dbInfoProvider.GetKnownKeyLookup(),
				LogContext = new ReadOnlyAttributes(logContext)
			}.AsImmutable();

			var nativeQuery = executionContext.GetService<INativeQueryTrackerService>();

			Access.QueryExecutor executor = executionDiagnostics =>
			{
				List<Type> valueTypes = new List<Type>();
				// Metadata is derived from the untransformed query, so this call must stay ahead
				// of the transformation on the next line, which reassigns the captured query.
				StdfTableMetadata metadata = TypeInformation.GetSbdfTableMetadata(query, valueTypes);

				query = queryTransformer.Transform(query);
				string queryString = queryFormatter.FormatQuery(query, schema);

				Connection100 connection;

				// The using block disposes the connection on the error path too; the language
				// skips disposal when the variable is null.
				var error = connectionProvider.OpenConnection<Connection100>(out connection);
				using (connection)
				{
					if (error != null)
					{
						return error;
					}

					// The writer is acquired only after the connection opened, so an open failure
					// returns before any table writer exists.
					SbdfTableWriter tableWriter = resultWriter.AcquireSbdfTableWriter(metadata);

					var consumer = new SbdfResultConsumer(tableWriter);
					connection.ExecuteDirect(queryString, consumer);

					tableWriter.Dispose();

				}

				// Null signals success; a non-null DataAdapterMethodError is the failure result.
				return null;
			};

			return nativeQuery.ExecuteQuery(execInfo, executor, cancellationToken);
		}

		private class SbdfResultConsumer : BufferBindingResultConsumer
		{
			private readonly SbdfTableWriter writer;

			/// <summary>
			/// Sums marshalling time across all cell consumers; each stopwatch accumulates over
			/// every cell it read, so the total covers the whole result set.
			/// </summary>
			internal TimeSpan MarshalTimeSpan()
			{
				return consumers.Select(x => x.MarshalTime).Aggregate(TimeSpan.Zero, (span, stopwatch) => stopwatch.Elapsed + span);
			}

			internal TimeSpan SbdTimeSpan()
			{
				return consumers.Select(x => x.SbdTime).Aggregate(TimeSpan.Zero, (span, stopwatch) => stopwatch.Elapsed + span);
			}

			public SbdfResultConsumer(SbdfTableWriter writer)
			{
				this.writer = writer;
			}

			/// <summary>
			/// One consumer per bound column in column order, filled by Init. Each ConsumeBuffers
			/// call walks it in order, adding one value per column to the writer.
			/// </summary>
			private CellConsumer[] consumers;

			abstract class CellConsumer
			{
				public abstract void ConsumeBuffer();

				protected CellConsumer(IntPtr buffer, IntPtr lenBuffer, SbdfTableWriter writer)
				{
					this.Buffer = buffer;
					this.LenBuffer = lenBuffer;
					this.Writer = writer;
				}

				protected IntPtr Buffer { get; }
				protected IntPtr LenBuffer { get; }
				protected SbdfTableWriter Writer { get; }

				internal Stopwatch MarshalTime { get; } = new Stopwatch();

				internal Stopwatch SbdTime { get; } = new Stopwatch();
			}

			sealed class NullTerminatedUnicodeStringWriter : CellConsumer
			{
				public NullTerminatedUnicodeStringWriter(IntPtr buffer, IntPtr lenBuffer, SbdfTableWriter writer) : base(buffer, lenBuffer, writer)
				{
				}

				public override void ConsumeBuffer()
				{
					string val = null;

					MarshalTime.Start();
					// The length indicator holds a byte count, or -3 for a null-terminated buffer,
					// or -1, which leaves val null so the writer receives a null cell.
					var lenInd = Marshal.ReadIntPtr(this.LenBuffer).ToInt64();

					switch (lenInd)
					{
						case -3L: //NullTerminated
							{
								val = Marshal.PtrToStringUni(Buffer);
								break;
							}
						case -1L:
							{
								break;
							}
						default:
							{
								// The byte count is halved because each UTF-16 character takes two
								// bytes, so an indicator of 10 yields 5 characters.
								val = Marshal.PtrToStringUni(Buffer, (int)(lenInd / 2));
								break;
							}
					}
					MarshalTime.Stop();

					SbdTime.Start();
					this.Writer.AddValue(val);
					SbdTime.Stop();
				}
			}

			sealed class NullTerminatedAnsiStringWriter : CellConsumer
			{
				public NullTerminatedAnsiStringWriter(IntPtr buffer, IntPtr lenBuffer, SbdfTableWriter writer) : base(buffer, lenBuffer, writer)
				{
				}

				public override void ConsumeBuffer()
				{
					string val = null;

					MarshalTime.Start();
					var lenInd = Marshal.ReadIntPtr(this.LenBuffer).ToInt64();

					switch (lenInd)
					{
						case -3L: //NullTerminated
							{
								val = Marshal.PtrToStringAnsi(Buffer);
								break;
							}
						case -1L:
							{
								break;
							}
						default:
							{
								// Ansi data uses one byte per character, so the indicator is
								// passed through unchanged as the length.
								val = Marshal.PtrToStringAnsi(Buffer, (int) lenInd);
								break;
							}
					}
					MarshalTime.Stop();

					SbdTime.Start();
					this.Writer.AddValue(val);
					SbdTime.Stop();
				}
			}

			protected override void Init()
			{
				int maxIndex = this.BufferTypes.Length;
				consumers = new CellConsumer[maxIndex];
				// Slot 0 is never filled and stays null; the filter below drops it, leaving
				// consumers for indexes 1 onward in order. Any buffer type other than Char or
				// WChar throws from CreateCellConsumer during Init.
				for (int i = 1; i < maxIndex; i++)
				{
					consumers[i] = this.CreateCellConsumer(this.Buffers[i], this.ResultLengths[i], this.BufferTypes[i]);
				}
				consumers = consumers.Where(x => x != null).ToArray();
			}

			protected override void ConsumeBuffers()
			{
				foreach (var item in consumers)
				{
					item.ConsumeBuffer();
				}
			}

			private CellConsumer CreateCellConsumer(IntPtr buffer, IntPtr lenBuffer, SqlCType bufferType)
			{
				switch (bufferType)
				{
					case SqlCType.Char: //Ansi
						return new NullTerminatedAnsiStringWriter(buffer, lenBuffer, writer);
					case SqlCType.WChar: //Unicode
						return new NullTerminatedUnicodeStringWriter(buffer, lenBuffer, writer);
				}
				throw new NotImplementedException("Not implemented yet!");
			}
		}
	}
}
