/*
 * Turns a stream of query result values into a data engine table. GetWriter hands out one
 * DataEngineTableWriter. At construction, that writer creates two things for each column in the
 * metadata: a row-values writer on a CxxTableBuilder, and a typed appender chosen by the Factory
 * visitor. Values arrive one at a time in row order and are routed to the columns in turn. The
 * appenders batch them and push each batch to their column writer. Disposing the table writer
 * flushes every column, marks each stream ended and builds the table, which the Table property
 * then exposes.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Import;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal sealed partial class DataEngineQueryResultWriter : QueryResultWriter2, IDisposable
    {
        private readonly CxxSession session;
        /// <summary>
        /// The single live table writer. It is null until GetWriter is called and null again after
        /// Dispose, so a new writer can only be obtained once the previous one is disposed.
        /// </summary>
        private DataEngineTableWriter writer;
        /// <summary>
        /// Only the table writer's Dispose(bool) override sets this, so Table stays null until that
        /// has run.
        /// </summary>
        private CxxTable table;

        public DataEngineQueryResultWriter(CxxSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Holds the metadata from the last GetWriter call. It is set before the table writer is
        /// created because that writer's constructor reads its Columns.
        /// </summary>
        public StdfTableMetadata SbdfTableMetadata { get; private set; }

        public CxxTable Table => table;

        public override TableWriter GetWriter(StdfTableMetadata metadata)
        {
            if (writer is object)
            {
                throw new InvalidOperationException("Cannot create multiple writers");
            }

            SbdfTableMetadata = metadata;
            writer = new DataEngineTableWriter(this);
            return writer;
        }

        public void Dispose()
        {
            writer?.Dispose();
            writer = null;
        }

        private sealed class DataEngineTableWriter : TableWriter
        {
            private readonly DataEngineQueryResultWriter parent;
            private CxxTableBuilder builder;
            /// <summary>
            /// columnWriters and appenders are parallel lists indexed by column position: entry i
            /// of columnWriters receives the batches of appenders[i].
            /// </summary>
            private readonly List<CxxWriter> columnWriters;
            private readonly List<Appender> appenders;
            /// <summary>
            /// Index of the column that the next value belongs to; it wraps to zero after the last
            /// column.
            /// </summary>
            private int currentColumn;

            public DataEngineTableWriter(DataEngineQueryResultWriter parent)
            {
                this.parent = parent;
                builder = new CxxTableBuilder(parent.session);
                columnWriters = new List<CxxWriter>();
                appenders = new List<Appender>();

                Factory factory = new Factory();
                // Each column's metadata type is mapped back to a DataType, which picks both the
                // engine column type and the matching appender.
                foreach (StdfColumnMetadata metadata in parent.SbdfTableMetadata.Columns)
                {
                    DataType sourceType = SbdfDataRowReader.UnmapValueType(metadata.DataType);
                    columnWriters.Add(builder.GetRowValuesWriter(sourceType.CxxDataType));
                    appenders.Add(sourceType.Accept(factory));
                }
            }

            public override void AddValue(object value)
            {
                // Values are expected in row-major order. With three columns, values v0 to v5 go
                // to columns 0, 1, 2, 0, 1, 2, and currentColumn cycles 0, 1, 2, 0.
                appenders[currentColumn].AddValue(columnWriters[currentColumn], value);
                currentColumn++;
                if (currentColumn == appenders.Count)
                {
                    currentColumn = 0;
                }
            }

            protected override void Dispose(bool dispose)
            {
                // builder is null after the first run, so disposing again neither flushes nor
                // builds a second time.
                if (builder is object)
                {
                    for (int i = 0; i < appenders.Count; i++)
                    {
                        // The last partial batch of each column is only written here, so it comes
                        // before SetEndOfStream for that column.
                        appenders[i].Flush(columnWriters[i]);
                        columnWriters[i].SetEndOfStream();
                    }

                    parent.table = CxxTable.WithAllCurrentColumns(builder.BuildTable(), parent.session);
                    builder?.Dispose();
                    builder = null;
                }

                base.Dispose(dispose);
            }
        }

        /// <summary>
        /// Per-column buffering strategy: AddValue takes one value of its column, and Flush pushes
        /// whatever is buffered to the column's writer.
        /// </summary>
        private abstract class Appender
        {
            protected Appender()
            {
            }

            public abstract void AddValue(CxxWriter writer, object value);

            public abstract void Flush(CxxWriter writer);
        }

        private sealed partial class Appender<T> : Appender
        {
            /// <summary>
            /// For a given CxxWriter, returns the typed method that writes a batch of values
            /// together with their validity flags.
            /// </summary>
            private readonly WriterMethodGetter<T> writerMethodGetter;
            private T[] data;
            /// <summary>
            /// valid[i] false marks row i of the batch as missing; both arrays hold 128 slots.
            /// </summary>
            private bool[] valid;
            /// <summary>
            /// Number of buffered rows not yet handed to the writer, not a running total; it is
            /// also the next free slot index.
            /// </summary>
            private ulong rowsWritten;

            public Appender(WriterMethodGetter<T> writerMethodGetter)
            {
                this.writerMethodGetter = writerMethodGetter;
                data = new T[128];
                valid = new bool[128];
                rowsWritten = 0;
            }

            /// <summary>
            /// Buffers one value of the column; a value that is not of the column's type (null or
            /// an invalid value) is buffered as a missing value. A full buffer is flushed first.
            /// </summary>
            public override void AddValue(CxxWriter writer, object value)
            {
                // Flushing happens lazily when the next value arrives. The 129th value first
                // writes rows 0 to 127 and then lands at index 0. The final partial batch waits
                // for the Flush call from Dispose.
                if (rowsWritten == (ulong)data.Length)
                {
                    Flush(writer);
                }

                // The type test is exact: a boxed int given to a long column fails `is long` and
                // is stored as missing.
                if (value is T typedValue)
                {
                    data[rowsWritten] = typedValue;
                    valid[rowsWritten] = true;
                }
                else
                {
                    data[rowsWritten] = default(T);
                    valid[rowsWritten] = false;
                }

                rowsWritten++;
            }

            public override void Flush(CxxWriter writer)
            {
                if (rowsWritten > 0)
                {
                    // Writes the buffered rows starting at offset 0 of the buffers, then advances
                    // the writer past them so the next batch follows on.
                    writerMethodGetter(writer)(0, data, valid, rowsWritten);
                    writer.Advance(rowsWritten);
                    rowsWritten = 0;
                }
            }
        }

        /// <summary>
        /// Binary values are written straight to the writer rather than buffered. rowsWritten
        /// counts rows written but not yet advanced past.
        /// </summary>
        private sealed class BlobAppender : Appender
        {
            private ulong rowsWritten;

            public override void AddValue(CxxWriter writer, object value)
            {
                // The value is cast, not type-tested, so anything other than a byte array or null
                // throws InvalidCastException. rowsWritten is the row's position relative to the
                // writer's current point.
                writer.WriteBinary(0, (byte[])value, rowsWritten);
                rowsWritten++;

                // Unlike Appender<T>, this flushes right after the 128th row, so at most 127 rows
                // wait for the final Flush.
                if (rowsWritten == 128)
                {
                    Flush(writer);
                }
            }

            public override void Flush(CxxWriter writer)
            {
                if (rowsWritten > 0)
                {
                    writer.Advance(rowsWritten);
                    rowsWritten = 0;
                }
            }
        }

        /// <summary>
        /// Maps each column DataType to its appender. Date, DateTime and Time all buffer DateTime
        /// values but use different writer methods.
        /// </summary>
        private sealed class Factory : IDataTypeVisitor<Appender>
        {
            public Appender VisitUndefined()
            {
                // An undefined column type has no appender, so constructing the table writer fails
                // for metadata containing one.
                throw new InvalidOperationException();
            }

            public Appender VisitString()
            {
                return new Appender<string>(CxxWriter.StringMethodGetter);
            }

            public Appender VisitInteger()
            {
                return new Appender<int>(CxxWriter.IntMethodGetter);
            }

            public Appender VisitReal()
            {
                return new Appender<double>(CxxWriter.DoubleMethodGetter);
            }

            public Appender VisitDate()
            {
                return new Appender<DateTime>(CxxWriter.DateMethodGetter);
            }

            public Appender VisitDateTime()
            {
                return new Appender<DateTime>(CxxWriter.DateTimeMethodGetter);
            }

            public Appender VisitTime()
            {
                return new Appender<DateTime>(CxxWriter.TimeMethodGetter);
            }

            public Appender VisitCurrency()
            {
                return new Appender<decimal>(CxxWriter.DecimalMethodGetter);
            }

            public Appender VisitBinary()
            {
                return new BlobAppender();
            }

            public Appender VisitBoolean()
            {
                return new Appender<bool>(CxxWriter.BoolMethodGetter);
            }

            public Appender VisitLongInteger()
            {
                return new Appender<long>(CxxWriter.LongMethodGetter);
            }

            public Appender VisitTimeSpan()
            {
                return new Appender<TimeSpan>(CxxWriter.TimeSpanMethodGetter);
            }

            public Appender VisitSingleReal()
            {
                return new Appender<float>(CxxWriter.FloatMethodGetter);
            }
        }
    }
}
