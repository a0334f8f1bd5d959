/*
 * Moves managed data into native column storage. Index sets become boolean columns written bit
 * block by bit block. Row readers become tables through one typed buffer per column, filled row by
 * row and flushed to native writers in blocks. SBDF and STDF streams are copied into the write end
 * of an anonymous pipe whose read handle goes to the session's native loader. Optional pending
 * view consumers are offered partial tables as blocks are flushed, and the finished table at the
 * end.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using Microsoft.Win32.SafeHandles;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Cxx.Internal;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Properties;


namespace Elteno.Dxp.Data.Cxx
{
	static class CxxDataTransfer
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(CxxDataTransfer));

		/// <summary>
		/// Each IndexSet bit block except the last is written as exactly this many bits. The last
		/// block's bit count is derived from the set's capacity.
		/// </summary>
		private const int BitsPerBlock = 2048;

		/// <summary>
		/// Buffer size passed to Stream.CopyTo when pushing SBDF bytes into the pipe.
		/// </summary>
		private const int DefaultSBDFBufferSize = 81920;

		/// <summary>
		/// Buffer size passed to Stream.CopyTo when pushing STDF bytes into the pipe.
		/// </summary>
		private const int DefaultSTDFBufferSize = 81920;

		#region public

		/// <summary>
		/// Copies the specified IndexSet to a column on the native side.
		/// </summary>
		/// <param name="tableId">The table to create the column in.</param>
		/// <param name="indexSet">The IndexSet to copy.</param>
		/// <param name="session">The session.</param>
		/// <returns>A reference to the native column.</returns>
		public static CxxColumnId TransferIndexSet(CxxTableId tableId, IndexSet indexSet, CxxSession session)
		{
			Robustness.ValidateArgumentNotNull("tableId", tableId);
			Robustness.ValidateArgumentNotNull("indexSet", indexSet);
			Robustness.ValidateArgumentNotNull("session", session);

			using (Timing.BeginBlock("CxxDataTransfer.TransferIndexSet"))
			{
				using (CxxFreeColumnModifier modifier = new CxxFreeColumnModifier(session, tableId))
				{
					// The builder treats every row as valid, so only the bit values have to be
					// written before AddColumn finishes the column.
					ColumnBuilderHandle builderHandle = modifier.CreateColumnBuilderAllValid(CxxDataType.Boolean);

					CxxWriter cxxWriter = new CxxWriter(NativeMethods.Instance.GetRowValuesWriter(builderHandle));
					IndexSet.BitBlock[] blocks = indexSet.Blocks;
					int length = blocks.Length;
					// With no blocks nothing is written, and the column is added without any
					// written rows.
					if (length > 0)
					{
						// Stops one short of the last block because only the last block can be
						// partial.
						for (int i = 0; i < length - 1; i++)
						{
							IndexSet.BitBlock block = blocks[i];
							// A block without a Data array is written as one constant: all true
							// when its Count is positive, otherwise all false.
							if (block.Data == null)
							{
								cxxWriter.WriteConstantBoolAsBitVector(0, block.Count > 0, BitsPerBlock);
							}
							else
							{
								cxxWriter.WriteBitVector(0, block.Data, BitsPerBlock);
							}
							// Writes always use offset 0, so advancing by the full block is what
							// places the next block directly after this one.
							cxxWriter.Advance(BitsPerBlock);
						}
						// Example: capacity 5000 with 3 blocks gives 5000 - 2 * 2048 = 904 bits in
						// the last block.
						int lastBlockBitCount = indexSet.Capacity - ((length - 1) * BitsPerBlock);
						IndexSet.BitBlock lastBlock = blocks[length - 1];
						if (lastBlock.Data == null)
						{
							cxxWriter.WriteConstantBoolAsBitVector(0, lastBlock.Count > 0, (ulong) lastBlockBitCount);
						}
						else
						{
							cxxWriter.WriteBitVector(0, lastBlock.Data, (ulong) lastBlockBitCount);
						}
						cxxWriter.Advance((ulong) lastBlockBitCount);
					}

					CxxColumnId toReturn = modifier.AddColumn(builderHandle);
					return toReturn;
				}
			}
		}

		/// <summary>
		/// Same transfer, with the view's id as the target table.
		/// </summary>
		public static CxxColumnId TransferIndexSet(CxxCreateViewResult table, IndexSet indexSet, CxxSession session)
		{
			Robustness.ValidateArgumentNotNull("table", table);
			Robustness.ValidateArgumentNotNull("indexSet", indexSet);
			Robustness.ValidateArgumentNotNull("session", session);

			return TransferIndexSet(table.ViewId, indexSet, session);
		}

		public static CxxTable CreateTable(DataRowReader dataRowReader, CxxSession session, PartialDataLoadReport report, bool needsReset = true, ulong maxRowsToConsume = ulong.MaxValue)
		{
			Robustness.ValidateArgumentNotNull("dataRowReader", dataRowReader);
			// The reader's own MoveNext drives the rows, and -1 is passed as the exclusive start
			// index.
			return CreateTable(dataRowReader, session, report, new Advancer(dataRowReader.MoveNext), needsReset, -1, maxRowsToConsume, null);
		}

		public static CxxTable CreateTable(DataRowReader dataRowReader, CxxSession session, PartialDataLoadReport report, PendingViewRequestsManager pendingViewRequestsManager, bool needsReset = true, ulong maxRowsToConsume = ulong.MaxValue)
		{
			Robustness.ValidateArgumentNotNull("dataRowReader", dataRowReader);
			return CreateTable(dataRowReader, session, report, new Advancer(dataRowReader.MoveNext), needsReset, -1, maxRowsToConsume, pendingViewRequestsManager);
		}

		public static CxxTable CreateTableForPartOfReader(DataRowReader dataRowReader, CxxSession session, PartialDataLoadReport report, long exclusiveStartRowIndex, ulong maxRowsThatWillBeRead)
		{
			Robustness.ValidateArgumentNotNull("dataRowReader", dataRowReader);

			ulong seenRows = 0;
			// Caps the rows read. With a limit of 3, the first three calls forward to MoveNext and
			// the fourth returns false without touching the reader.
			Advancer rowAdvancer = () =>
			{
				if (seenRows >= maxRowsThatWillBeRead) return false;
				seenRows++;
				return dataRowReader.MoveNext();
			};
			return CreateTable(dataRowReader, session, report, rowAdvancer, true, exclusiveStartRowIndex, maxRowsThatWillBeRead, null);
		}

		/// <summary>
		/// Moves to the next row and returns false when reading must end.
		/// </summary>
		internal delegate bool Advancer();

		/// <summary>
		/// Tries the reader's own native representation first. Otherwise it copies the rows through
		/// per-column CursorBuffers into a CxxTableBuilder and builds the table from that.
		/// </summary>
		internal static CxxTable CreateTable(DataRowReader dataRowReader, CxxSession session, PartialDataLoadReport report, Advancer rowAdvancer, bool needsReset, long exclusiveStartRowIndex, ulong maxRowsThatWillBeRead, PendingViewRequestsManager partiallyLoadedConsumers)
		{
			using (Timing.BeginBlock("CxxDataTransfer.CreateTable"))
			{
				if (!needsReset)
				{
					// Readers whose callers pass needsReset as false are told that no reset will
					// be needed.
					dataRowReader.DisableReset();
				}

				if (dataRowReader.TryCreateCxxRepresentation(session, exclusiveStartRowIndex, maxRowsThatWillBeRead, partiallyLoadedConsumers, out CxxTable table))
				{
					// The reader produced a complete table itself. Pending consumers receive a
					// clone, with ulong.MaxValue as the row count meaning all data is loaded.
					partiallyLoadedConsumers?.RunPotentialViewRequests(ulong.MaxValue, () => session.ColumnManager.CloneTable(table), dataRowReader, report);
					return table;
				}

				using (CxxTableBuilder tableBuilder = new CxxTableBuilder(session))
				{
					bool dataValuesDisposable = dataRowReader.CanDisposeDataValues;

					if (dataRowReader.Columns.Count > 0)
					{
						CursorBuffer[] buffers = new CursorBuffer[dataRowReader.Columns.Count];
						// Block size is sized to use about a quarter of available memory at 32
						// bytes per cell. Example: 8 GiB and 10 columns give 8589934592 / 4 / 320
						// = 6710886 rows. The result is capped by maxRowsThatWillBeRead and kept
						// at least 1, even when available memory rounds it down to 0.
						ulong physicalMemory = (ulong) DataBlockStorage.AvailablePhysicalMemory;

						const uint bytesUsedPerDataRow = 32;
						ulong autoBlockSize = physicalMemory / 4 / (uint) (dataRowReader.Columns.Count * bytesUsedPerDataRow);
						ulong maxBlockSize = Math.Max(1, Math.Min(maxRowsThatWillBeRead, autoBlockSize));

						int originalColumns = 0;
						// Columns of undefined type are skipped with a notice. originalColumns
						// counts only kept columns, so buffers stays densely packed and is shrunk
						// afterwards.
						foreach (DataRowReaderColumn column in dataRowReader.Columns)
						{
							// Sanity check for datatypes
							if (column.DataType == DataType.Undefined)
							{
								report.AddNotice(Localization.Format(Resources.Import_DataTypeNotSupported, column.Name));
								if (log.IsDebugEnabled)
									log.Debug(Localization.FormatInvariant("The column '{0}' at column index {1} could not be imported. The data type is not supported by Elteno.", column.Name, originalColumns));
								continue;
							}

							buffers[originalColumns] = CreateCursorBuffer(tableBuilder, column.DataType, column.Cursor, dataValuesDisposable);
							originalColumns++;
						}

						if (originalColumns < buffers.Length)
						{
							Array.Resize(ref buffers, originalColumns);
						}

						// If every column was skipped, no rows are read and an empty table is
						// built.
						if (buffers.Length > 0)
						{
							ProgressService.CurrentProgress.ExecuteSubtask(
								Resources.ProgressTitle_ReadingData,
								new SimpleIndeterminateProgressFormatterWithThousandsSeparator(Resources.Progress_ReadingData, false),
								delegate
								{
									// A block may not exceed the first writer's remaining
									// capacity.
									ulong blockSize = Math.Min(buffers[0].AvailableToWrite(), maxBlockSize);

									foreach (CursorBuffer b in buffers)
									{
										b.InitBlocks(blockSize);
									}

									// Consumers can start on an empty table before any rows are
									// flushed.
									partiallyLoadedConsumers?.RunPotentialViewRequests(0, () => tableBuilder.BuildTableAndContinueWriting(), dataRowReader, report);

									ulong blockRowCount = 0;
									// Example: block 1000 and 4 columns give 100000 / 4 = 25000,
									// clamped to 1000. With 500 columns the result is 200. The
									// interval is always between 1 and the block size.
									ulong rowsPerProgress = (blockSize * 100) / (ulong) buffers.Length;
									rowsPerProgress = Math.Min(rowsPerProgress, blockSize);
									rowsPerProgress = Math.Max(1, rowsPerProgress);

									ulong totalRowsFlushed = 0;
									while (rowAdvancer())
									{
										// The first rowsPerProgress rows of each block are
										// reported one at a time. After that, progress is reported
										// and cancellation checked every rowsPerProgress rows.
										if (blockRowCount != 0)
										{
											if (blockRowCount <= rowsPerProgress)
												ProgressService.CurrentProgress.TryReportProgress(1);
											else if (blockRowCount % rowsPerProgress == 0)
											{
												ProgressService.CurrentProgress.CheckCancel();

												ProgressService.CurrentProgress.TryReportProgress((long) rowsPerProgress);
											}
										}

										// The full-block check runs before storing the row just
										// advanced to, so that row becomes index 0 of the next
										// block.
										if (blockRowCount == blockSize)
										{
											foreach (CursorBuffer b in buffers)
											{
												b.Flush(blockRowCount);
											}

											ProgressService.CurrentProgress.CheckCancel();

											if (partiallyLoadedConsumers != null)
											{
												// totalRowsFlushed is only tracked when consumers
												// exist, and tells them how many rows the partial
												// table holds.
												totalRowsFlushed += blockSize;

												partiallyLoadedConsumers.RunPotentialViewRequests(totalRowsFlushed, () => tableBuilder.BuildTableAndContinueWriting(), dataRowReader, report);
											}

											blockRowCount = 0;
											// The block size is recomputed after each flush, but
											// the buffer arrays are not reallocated here.
											blockSize = Math.Min(buffers[0].AvailableToWrite(), maxBlockSize);
										}

										foreach (CursorBuffer b in buffers)
										{
											b.AddCurrentDataValue(blockRowCount);
										}


										blockRowCount++;
									}

									// Flushes the last, possibly partial block. An empty reader
									// writes nothing.
									if (blockRowCount > 0)
									{
										foreach (CursorBuffer b in buffers)
										{
											b.Flush(blockRowCount);
										}
									}
								}
							);
						}
					}

					CxxTable cxxTable = CxxTable.WithAllCurrentColumns(tableBuilder.BuildTable(), session);
					// ulong.MaxValue tells consumers loading has finished, and each receives a
					// clone of the final table.
					partiallyLoadedConsumers?.RunPotentialViewRequests(ulong.MaxValue, () => session.ColumnManager.CloneTable(cxxTable), dataRowReader, report);
					return cxxTable;
				}
			}
		}
		
		public static CxxTable LoadSBDF(CxxSession session, Action<Stream> streamWriter, PartialTableCallback partialTableCallback)
		{
			// The faster SBDF path is chosen by the feature toggle.
			return LoadSBDF(session, streamWriter, partialTableCallback, FeatureToggles.FasterSBDFImport);
		}

		public static CxxTable LoadSBDF(CxxSession session, Action<Stream> streamWriter, PartialTableCallback partialTableCallback, bool useFasterSBDF)
		{
			// Set to 1 by the loader's abort callback. Interlocked keeps reads and writes
			// consistent across the writer and loader threads.
			long aborted = 0;
			using (AnonymousPipeServerStream shm = CreateAnonymousPipe())
			{
				// The native loader reads from the client handle while streamWriter fills the
				// server end.
				using (SafePipeHandle h = shm.ClientSafePipeHandle)
				{
					return session.ColumnManager.LoadSBDF(h, () =>
						{
							try
							{
								// Disposing the server end inside the writer closes the pipe, so
								// the reader sees end of stream when writing finishes.
								using (shm)
								{
									streamWriter(shm);
								}
							}
							catch (IOException) when (Interlocked.Read(ref aborted) == 1)
							{
								// Do not care about broken pipes if someone told us to abort.
							}
						}, () => Interlocked.Exchange(ref aborted, 1), partialTableCallback, useFasterSBDF);
				}
			}
		}

		public static CxxTable LoadSBDF(CxxSession session, Stream stream, PartialTableCallback partialTableCallback, bool useFasterSBDF)
		{
			// Copies the whole stream into the pipe in 81920-byte chunks.
			return LoadSBDF(session, shm => stream.CopyTo(shm, DefaultSBDFBufferSize), partialTableCallback, useFasterSBDF);
		}

		public static CxxTable LoadSTDF(CxxSession session, Stream stream, PartialTableCallback partialTableCallback, out string errorMessage)
		{
			// Guards localErrorMessage, which the loader's error callback sets and the writer's
			// exception filter reads, possibly on different threads.
			object lck = new object();
			string localErrorMessage = null;

			AnonymousPipeServerStream shm = CreateAnonymousPipe();
			try
			{
				using (SafePipeHandle h = shm.ClientSafePipeHandle)
				{
					CxxTable table = session.ColumnManager.LoadSTDF(h, () =>
					{
						try
						{
							using (shm)
							{
								stream.CopyTo(shm, DefaultSTDFBufferSize);
							}
						}
						catch (IOException) when (((Func<bool>)(() => { lock (lck) { return localErrorMessage != null; } }))())
						{
							// Do not care about broken pipes if someone told us to abort.
						}
					}, error => { lock (lck) { localErrorMessage = error; } }, partialTableCallback);

					lock (lck)
					{
						// The error recorded during loading, or null, is copied out under the lock
						// after the load returns.
						errorMessage = localErrorMessage;
					}

					return table;
				}
			}
			finally
			{
				if (shm != null)
				{
					// Also disposed here so the pipe is closed if the loader throws before the
					// writer callback runs. Disposing a stream twice is permitted.
					shm.Dispose();
				}
			}
		}
		#endregion

		#region private
		private static AnonymousPipeServerStream CreateAnonymousPipe()
		{
			const int bufferSize = 8192;
			// The pipe is out-only and not inheritable, with an 8192-byte buffer.
			AnonymousPipeServerStream shm = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.None, bufferSize);
			return shm;
		}

		/// <summary>
		/// Untyped base so the import loop can drive columns of different element types in one
		/// array.
		/// </summary>
		abstract class CursorBuffer
		{
			protected CursorBuffer()
			{
			}

			public abstract void Flush(ulong blockRowCount);

			public abstract void AddCurrentDataValue(ulong blockRowCount);

			public abstract ulong AvailableToWrite();

			public abstract void InitBlocks(ulong newSize);
		}

		sealed class CursorBuffer<T> : CursorBuffer
		{
			private readonly DataValueCursor<T> cursor;
			private readonly CxxWriter writer;
			private readonly WriterMethod<T> arrayWriter;
			private readonly IValidator<T> validator;
			private readonly bool disposeValues;

			/// <summary>
			/// Holds one block of values indexed by row within the block, and is sized by
			/// InitBlocks.
			/// </summary>
			private T[] data;

			/// <summary>
			/// Runs parallel to data; false marks a null or rejected row.
			/// </summary>
			private bool[] valid;

			public CursorBuffer(DataValueCursor cursor, CxxWriter writer, WriterMethod<T> arrayWriter, bool disposeValues)
			{
				this.cursor = (DataValueCursor<T>) cursor;
				this.writer = writer;
				this.arrayWriter = arrayWriter;
				// Disposal is only attempted when T implements IDisposable.
				this.disposeValues = disposeValues && typeof(IDisposable).IsAssignableFrom(typeof(T)); // the cast cost a load of CPU with large amounts of data, so let's do it once

				// With no validator, every valid current value is accepted.
				validator = cursor.DataType.GetNonDefaultValidator<T>();
			}

			public override ulong AvailableToWrite()
			{
				return writer.Available;
			}

			public override void InitBlocks(ulong newSize)
			{
				data = new T[newSize];
				valid = new bool[newSize];
			}

			/// <summary>
			/// Rows that are invalid or fail validation are only marked invalid, so their data slot
			/// keeps whatever it held before.
			/// </summary>
			public override void AddCurrentDataValue(ulong blockRowCount)
			{
				if (cursor.IsCurrentValueValid)
				{
					if (validator == null || validator.Validate(cursor.CurrentValue, out _)) // hate to ignore that error message, but there are no way to report it to the user anyhow...
					{
						data[blockRowCount] = cursor.CurrentValue;
						valid[blockRowCount] = true;
						return;
					}
				}

				valid[blockRowCount] = false;
			}

			public override void Flush(ulong blockRowCount)
			{
				// Writes rows 0 to blockRowCount - 1 at offset 0, then advances so the next flush
				// lands after them.
				arrayWriter(0, data, valid, blockRowCount);
				writer.Advance(blockRowCount);
				// Values are disposed only after the native writer has consumed them.
				if (disposeValues)
				{
					for (ulong i = 0; i < blockRowCount; i++)
					{
						IDisposable blo = (IDisposable) data[i];
						if (blo != null)
						{
							blo.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// Each DataType maps to a CLR element type and a CxxWriter method. Time, Date and DateTime
		/// all buffer DateTime but use different writers. Any other type throws.
		/// </summary>
		static CursorBuffer CreateCursorBuffer(CxxTableBuilder tableBuilder, DataType dataType, DataValueCursor cursor, bool disposeValues)
		{
			CxxWriter writer = tableBuilder.GetRowValuesWriter(dataType.CxxDataType);

			if (dataType == DataType.String)
			{
				return new CursorBuffer<string>(cursor, writer, writer.WriteString, disposeValues);
			}
			else if (dataType == DataType.Integer)
			{
				return new CursorBuffer<int>(cursor, writer, writer.WriteInt, disposeValues);
			}
			else if (dataType == DataType.Real)
			{
				return new CursorBuffer<double>(cursor, writer, writer.WriteDouble, disposeValues);
			}
			else if (dataType == DataType.Time)
			{
				return new CursorBuffer<DateTime>(cursor, writer, writer.WriteTime, disposeValues);
			}
			else if (dataType == DataType.Date)
			{
				return new CursorBuffer<DateTime>(cursor, writer, writer.WriteDate, disposeValues);
			}
			else if (dataType == DataType.DateTime)
			{
				return new CursorBuffer<DateTime>(cursor, writer, writer.WriteDateTime, disposeValues);
			}
			else if (dataType == DataType.Currency)
			{
				return new CursorBuffer<decimal>(cursor, writer, writer.WriteDecimal, disposeValues);
			}
			else if (dataType == DataType.Boolean)
			{
				return new CursorBuffer<bool>(cursor, writer, writer.WriteBool, disposeValues);
			}
			else if (dataType == DataType.LongInteger)
			{
				return new CursorBuffer<long>(cursor, writer, writer.WriteLong, disposeValues);
			}
			else if (dataType == DataType.SingleReal)
			{
				return new CursorBuffer<float>(cursor, writer, writer.WriteFloat, disposeValues);
			}
			else if (dataType == DataType.TimeSpan)
			{
				return new CursorBuffer<TimeSpan>(cursor, writer, writer.WriteTimeSpan, disposeValues);
			}
			else if (dataType == DataType.Binary)
			{
				// Binary values are written one row at a time: the object's bytes when valid and
				// non-null, otherwise null at that row index.
				return new CursorBuffer<BinaryLargeObject>(cursor, writer, (cursorIndex, array, valid, count) =>
				{
					for (ulong i = 0; i < count; i++)
					{
						BinaryLargeObject val = array[i];
						if (val != null && valid[i])
						{
							byte[] bytes = val.GetBytes();
							writer.WriteBinary(cursorIndex, bytes, i);
						}
						else
						{
							writer.WriteBinary(cursorIndex, null, i);
						}
					}
				}, disposeValues);
			}
			throw ExceptionHelper.InvalidOperation("Unknown type.");
		}
		#endregion
	}
}
