/*
 * Writes tables or row readers to a stream in the SBDF binary layout. Table metadata is written
 * first, then rows are gathered in slices, one value at a time per column, and each slice is
 * encoded and written, followed by an end-of-table marker. Each column gets a cursor writer that
 * buffers values, empty flags and running size estimates; when a slice is built, these estimates
 * decide between run-length and default encoding. If a slice is too large for a block, the
 * exception carries how many values fit. When the stream is seekable, writing restarts from
 * position 0 with a slice size of half that count.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Export
{
	internal class SbdfDataWriter : DataWriter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SbdfDataWriter"/> class.
		/// </summary>
		public SbdfDataWriter(bool useRunLengthEncoding = false)
		{
			// Run-length encoding is only tried when enabled here, and it is off by default.
			this.UseRunLengthEncoding = useRunLengthEncoding;
		}

		public static String FormatVersion
		{
			// Formatted with the invariant culture, so it yields "1.0" regardless of the locale.
			get { return Localization.FormatInvariant("{0}.{1}", 1, 0); }
		}

		private bool UseRunLengthEncoding { get; }

		
		/// <summary>
		/// Writes the data from a <see cref="DataTable"/> to a stream
		/// </summary>
		/// <param name="stream">
		/// The stream to write to.
		/// </param>
		/// <param name="dataTable">
		/// The data table from which to write data.
		/// </param>
		/// <param name="rowIndexes">
		/// The rows to write.
		/// </param>
		/// <param name="columnNames">
		/// The names of the columns to write.
		/// </param>
		protected override void WriteCore(Stream stream, DataTable dataTable, IEnumerable<int> rowIndexes, IEnumerable<string> columnNames)
		{
			Robustness.ValidateArgumentNotNull("stream", stream);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
			Robustness.ValidateArgumentNotNull("columnNames", columnNames);
			// Each column is looked up by the requested name, but the column's own `Name` property
			// is what gets stored in the file metadata.
			var dataColumns = new List<DataColumn>();
			var metaData = new List<IDataPropertyContainer>();
			var selectedColumnNames = new List<string>();
			foreach (var columnName in columnNames)
			{
				dataColumns.Add(dataTable.Columns[columnName]);
				selectedColumnNames.Add(dataTable.Columns[columnName].Name);
			}

			// Cursors are created once and reused across retries; only the row cursor over them is
			// rebuilt on each attempt.
			var cursors = new List<DataValueCursor>();
			foreach (var dataColumn in dataColumns)
			{
				cursors.Add(DataValueCursor.Create(dataColumn));
				metaData.Add(dataColumn);
			}

            // This stays null on the first attempt. After an overflow it holds the fit count that
            // `WriteData` uses to shrink slices.
            SbdfBlockOverFlowException previousException = null;

            while (true)
            {
                try
                {
                    // A new row cursor on each pass makes the rows start again from the first
                    // index after a rewind.
                    var cursorBuilder = new DataRowCursorBuilder(dataTable);
                    cursorBuilder.Add(cursors.ToArray());
                    cursorBuilder.WhereOrderedEnumerable(rowIndexes);                   
                    using (var cursor = cursorBuilder.Build())
                    {
                        DataWriter.RowEnumerator rowEnumerator = new DataRowCursorRowEnumerator(cursor);
                        WriteData(
                            dataTable,
                            selectedColumnNames,
                            metaData,
                            cursors,
                            rowEnumerator,
                            stream,
                            dataTable.Context.GetService<DataManager>().Properties,
                            this.IncludeMetadata,
                            previousException
                          );
                    }
                }
                catch (SbdfBlockOverFlowException toSmall)
                {
                    // lets backTrack
                    if (!stream.CanSeek)
                    {
                        // A stream that cannot seek cannot be rewritten, so the overflow is
                        // reported to the user instead of being retried.
                        throw ExceptionHelper.SetUserMessage(ExceptionHelper.Argument(toSmall.Message), Properties.Resources.NonRecoverableSbdfOverFlowException, true);
                    }

                    // Rewinds the stream and overwrites from the start; the header and metadata
                    // are written again by the next attempt.
                    stream.Seek(0, SeekOrigin.Begin);

                    previousException = toSmall;
                    continue;
                }
                break;
            }
		}

		[DoNotUseOutsideAssembly]
		internal void WriteData(
			IDataPropertyContainer tableMetadata,
			List<string> columnNames,
			List<IDataPropertyContainer> columnMetadata,
			List<DataValueCursor> cursors,
			DataWriter.RowEnumerator rowEnumerator,
			Stream stream,
            DataPropertyRegistry registry,
            bool includeAllProperties,
            SbdfBlockOverFlowException previousException
            )
		{
			// The `BinaryWriter` is only flushed, not disposed, so the caller's stream stays open.
			var writer = new BinaryWriter(stream);

			var cursorWriters = new List<CursorWriter>();
			var dataTypes = new List<DataType>();
			for (int colIndex = 0; colIndex < cursors.Count; colIndex++)
			{
				dataTypes.Add(cursors[colIndex].DataType);
				// Column data types are mapped to storage types, and unknown ones throw from
				// `MapValueType`. Binary columns are wrapped so that blobs are read as byte
				// arrays.
				StdfValueType valueType = MapValueType(cursors[colIndex].DataType);
				if (valueType == StdfValueType.Binary)
				{
					cursorWriters.Add(new BlobCursorWriter(new BlobCursor((DataValueCursor<BinaryLargeObject>)cursors[colIndex])));
				}
				else if (valueType == StdfValueType.String)
				{
					cursorWriters.Add(new StringCursorWriter(cursors[colIndex], this.UseRunLengthEncoding));
				}
				else if (valueType == StdfValueType.Int)
				{
					cursorWriters.Add(new StructCursorWriter<int>(cursors[colIndex], valueType, this.UseRunLengthEncoding));
				}
				else if (valueType == StdfValueType.Double)
				{
					cursorWriters.Add(new StructCursorWriter<double>(cursors[colIndex], valueType, this.UseRunLengthEncoding));
				}
				else if (valueType == StdfValueType.Time)
				{
					cursorWriters.Add(new StructCursorWriter<DateTime>(cursors[colIndex], valueType, this.UseRunLengthEncoding));
				}
				else if (valueType == StdfValueType.Date)
				{
					cursorWriters.Add(new StructCursorWriter<DateTime>(cursors[colIndex], valueType, this.UseRunLengthEncoding));
				}
				else if (valueType == StdfValueType.DateTime)
				{
					cursorWriters.Add(new StructCursorWriter<DateTime>(cursors[colIndex], valueType, this.UseRunLengthEncoding));
				}
				else if (valueType == StdfValueType.Decimal)
				{
					cursorWriters.Add(new StructCursorWriter<decimal>(cursors[colIndex], valueType, this.UseRunLengthEncoding));
				}
				else if (valueType == StdfValueType.Bool)
				{
					cursorWriters.Add(new StructCursorWriter<bool>(cursors[colIndex], valueType, this.UseRunLengthEncoding));
				}
				else if (valueType == StdfValueType.Long)
				{
					cursorWriters.Add(new StructCursorWriter<long>(cursors[colIndex], valueType, this.UseRunLengthEncoding));
				}
				else if (valueType == StdfValueType.Float)
				{
					cursorWriters.Add(new StructCursorWriter<float>(cursors[colIndex], valueType, this.UseRunLengthEncoding));
				}
				else if (valueType == StdfValueType.TimeSpan)
				{
					cursorWriters.Add(new StructCursorWriter<TimeSpan>(cursors[colIndex], valueType, this.UseRunLengthEncoding));
				}
				else
				{
					throw ExceptionHelper.InvalidOperation("Unknown type.");
				}
			}

			// Sets the rows per slice as 200000 / (1 + columns), kept between 100 and 10000. For
			// example, 9 columns gives 20000, which is capped to 10000; 99 columns gives 2000;
			// 4000 columns gives 49, which is raised to 100.
			var columnSliceLimit = Math.Max(100, Math.Min(10000, 200000 / (1 + cursors.Count))); // number of values in a row-block. max 10000, at least 100

            // On a retry, a fit count of zero means even one value is too large for a block, so
            // halving cannot help.
            if (previousException != null)
            {
                if (previousException.CountThatFit == 0)
                    throw new InvalidOperationException("Found a binary value that is too large to export");

                // Half the number that fit, but at least 1. For example, a fit count of 7 gives 3
                // rows per slice.
                columnSliceLimit = Math.Max(previousException.CountThatFit / 2, 1);
            }
			// The header and table metadata are written before any rows, and the returned metadata
			// is used to build every slice.
			var tmd = BuildAndWriteMetaData(writer, tableMetadata, columnNames, dataTypes, columnMetadata,  registry, includeAllProperties);

            ProgressService.CurrentProgress.ExecuteSubtask(
                Properties.Resources.ProgressTitle_SpreadSheetDataWriter,
                new SimpleIndeterminateProgressFormatterWithThousandsSeparator(Properties.Resources.Progress_SpreadSheetDataWriter),
                delegate
                    {
                        int colsInBatch = 0;

                        // With no rows, the loop is skipped and only the end marker follows the
                        // metadata.
                        if (rowEnumerator.MoveNext())
                        {
                            bool lastBatch = false;
                            while (!lastBatch)
                            {
                                // Each writer reads its cursor's current value for the current
                                // row.
                                for (int x = 0; x < cursorWriters.Count; x++)
                                    cursorWriters[x].WriteOne();

                                // The enumerator is advanced before the flush check, so the row
                                // just buffered is known to be the last one and goes into the
                                // final slice.
                                lastBatch = !rowEnumerator.MoveNext();

                                // A slice is emitted either on the last row or when the row count
                                // reaches the limit. On the last row the counter is not
                                // incremented, but it is reset anyway.
                                if (lastBatch || ++colsInBatch == columnSliceLimit)
                                {

                                    colsInBatch = 0;

                                    // Every writer's `BuildSlice` empties its buffers, so each
                                    // slice holds only rows collected since the previous slice.
                                    var sliceBuilder = new SbdfTableSliceBuilder(tmd);

                                    for (int x = 0; x < cursorWriters.Count; x++)
                                    {
                                        sliceBuilder.AddColumn(cursorWriters[x].BuildSlice());
                                    }
                                    SbdfTableSlice sltSlice = sliceBuilder.Build();
                                    try
                                    {
                                        sltSlice.Write(writer);
                                    }
                                    catch (ArgumentException e) when (e.Data.Contains(IOHelpers.BlockOverFlowKey))
                                    {
                                        // An `ArgumentException` flagged with the overflow key is
                                        // turned into the exception that the caller retry loops
                                        // catch, carrying the fit count.
                                        throw new SbdfBlockOverFlowException((int)e.Data[IOHelpers.BlockOverFlowKey]);
                                    }
                                }
                                ProgressService.CurrentProgress.CheckCancel();
                                ProgressService.CurrentProgress.TryReportProgress(); 
                            }
                        }
                        // Written even when there are no rows, so the table is always terminated.
                        SbdfTableSlice.WriteEndOfTableMarker(writer);
                    });
			// Pushes any buffered bytes out to the stream before returning.
			writer.Flush();
		}

		/// <summary>
		/// Copies the properties of one container into a metadata collection. A null source adds
		/// nothing, and when the same name appears twice the first property added is kept.
		/// </summary>
		private static void AddToMetadataCollection(IDataPropertyContainer src, StdfMetadataCollection dest, DataPropertyRegistry registry, UnboundPropertyContainer doNotExport, bool table)
		{
			if (src == null)
			{
				return;
			}

			foreach (var propertyName in src.PropertyNames)
			{
				StdfValueType valueType = null;
				var metaDataPropertyName = propertyName;
				DataProperty prop = null;
				// With a registry, only registered properties are exported, and under the
				// registry's name. Without one, names are used as they are and filtered by the
				// exclusion set.
				if (registry != null)
				{
					if (!registry.TryGetProperty(table ? DataPropertyClass.Table : DataPropertyClass.Column, propertyName, out prop))
					{
						continue;
					}
					// The value is read below using this registry name, not the name that was
					// enumerated.
					metaDataPropertyName = prop.Name;
					if (prop.DataType != null)
						valueType = MapValueType(prop.DataType);
				}
				else
				{
					// The exclusion set is checked only when there is no registry; with a
					// registry, `ShouldExportProperty` does the filtering.
					if (doNotExport.PropertyExists(metaDataPropertyName))
						continue;
				}

				if (null != prop && !DataPropertyRegistry.ShouldExportProperty(prop))
					continue;

				// Null values are skipped because they give no runtime type to check against.
				var value = src.GetProperty(metaDataPropertyName);
				if (value == null)
				{
					continue;
				}
				var valueRuntimeType = StdfValueType.FromRuntimeType(value.GetType());
				if (valueType == null)
				{
					valueType = valueRuntimeType;
				}
				// A value is added only if its type is known and matches the declared type, or its
				// own type when none is declared, and if the name is not already present.
				if (valueType.TypeId != StdfValueTypeId.UnknownType && valueType.Equals(valueRuntimeType) && !dest.TryGetProperty(metaDataPropertyName, out _))
				{
					dest.AddProperty(new StdfMetadataProperty(metaDataPropertyName, valueType, value));
				}
			}
		}

		private static StdfTableMetadata BuildAndWriteMetaData(
			BinaryWriter writer,
			IDataPropertyContainer tableMetadata,
			IList<string> columnNames,
			IList<DataType> dataTypes,
			IList<IDataPropertyContainer> columnMetadata,
			DataPropertyRegistry registry,
            bool includeAllProperties)
		{
			var builder = new StdfTableMetadataBuilder();

			// Only the names matter in these sets: each excluded property is stored with a null
			// value and tested later with `PropertyExists`.
			UnboundPropertyContainer columnPropertiesToNotExport = new UnboundPropertyContainer();
			foreach (var prop in DataPropertyRegistry.ListDefaultColumnProperties())
			{
				if (!DataPropertyRegistry.ShouldExportProperty(prop))
				{
					columnPropertiesToNotExport.SetProperty(prop.Name, null);
				}
			}


			UnboundPropertyContainer tablePropertiesToNotExport = new UnboundPropertyContainer();
			foreach (var prop in DataPropertyRegistry.ListDefaultTableProperties())
			{
				if (!DataPropertyRegistry.ShouldExportProperty(prop))
				{
					tablePropertiesToNotExport.SetProperty(prop.Name, null);
				}
			}

			// Column names, data types and column metadata are assumed to line up by index.
			for (int x = 0; x < columnNames.Count; x++)
			{
				var colmd = new StdfColumnMetadata(columnNames[x], MapValueType(dataTypes[x]));

				// The non-short-circuit `&` still produces the right boolean here, because
				// property export needs both a metadata list and `includeAllProperties`.
				if (columnMetadata != null & includeAllProperties)
				{
					AddToMetadataCollection(columnMetadata[x], colmd, registry, columnPropertiesToNotExport, false);
				}

				builder.AddColumn(colmd);
			}
            
			// Table properties follow the same rule: they are exported only when metadata is
			// present and all properties are requested.
			if (tableMetadata != null & includeAllProperties)
			{
				AddToMetadataCollection(tableMetadata, builder, registry, tablePropertiesToNotExport, true);
			}

			// The header must come before the table metadata, since slices are written straight
			// after it.
			SbdfFileHeader.WriteCurrentVersion(writer);
			var tmd = builder.Build();
			tmd.Write(writer);

			return tmd;
		}

		protected override void WriteCore(Stream stream, DataRowReader dataRowReader, DataRowReaderColumnCollection columns)
		{
            SbdfBlockOverFlowException previousException = null;

            while (true)
            {
                // The names come from the `columns` argument, while the cursors and metadata below
                // come from the reader's own column list.
                var columnNames = new List<string>();
                var metadata = new List<IDataPropertyContainer>();
                foreach (var drrColumn in columns)
                {
                    columnNames.Add(drrColumn.Name.ToString());
                }

                var cursors = new List<DataValueCursor>();
                foreach (var drrColumn in dataRowReader.Columns)
                {
                    cursors.Add(drrColumn.Cursor);
                    metadata.Add(drrColumn.Properties);
                }

                DataWriter.RowEnumerator rowEnumerator = new DataRowReaderRowEnumerator(dataRowReader);

                try
                {
                    // The registry is null, so property names are kept as they are and filtered
                    // through the default exclusion sets.
                    WriteData(
                        dataRowReader.ResultProperties,
                        columnNames,
                        metadata,
                        cursors,
                        rowEnumerator,
                        stream,
                        null, // no need to translate back
                        this.IncludeMetadata,
                        previousException
                      );
                }
                catch (SbdfBlockOverFlowException toSmall)
                {
                    // lets backTrack
                    if (!stream.CanSeek)
                    {
                        throw ExceptionHelper.SetUserMessage(ExceptionHelper.Argument(toSmall.Message), Properties.Resources.NonRecoverableSbdfOverFlowException, true);
                    }

                    stream.Seek(0, SeekOrigin.Begin);

                    // The reader has already been consumed by the failed attempt, so it must be
                    // reset before rows can be re-read.
                    dataRowReader.Reset();
                    previousException = toSmall;
                    continue;
                }
                break;
            }
        }

		protected override bool CanWriteFromReaderCore()
		{
			// Reports that row readers are supported, which is what `validateCanWriteFromReader`
			// checks through `CanWriteFromReader` when ordering formats.
			return true;
		}

		/// <summary>
		/// Maps each supported data type to its storage type; any other type throws. It is used for
		/// both column types and property types.
		/// </summary>
		public static StdfValueType MapValueType(DataType inp)
		{
			if (inp == DataType.String)
			{
				return StdfValueType.String;
			}
			if (inp == DataType.Integer)
			{
				return StdfValueType.Int;
			}
			if (inp == DataType.Real)
			{
				return StdfValueType.Double;
			}
			if (inp == DataType.Date)
			{
				return StdfValueType.Date;
			}
			if (inp == DataType.DateTime)
			{
				return StdfValueType.DateTime;
			}
			if (inp == DataType.Time)
			{
				return StdfValueType.Time;
			}
			if (inp == DataType.Currency)
			{
				return StdfValueType.Decimal;
			}
			if (inp == DataType.Binary)
			{
				return StdfValueType.Binary;
			}
			if (inp == DataType.Boolean)
			{
				return StdfValueType.Bool;
			}
			if (inp == DataType.LongInteger)
			{
				return StdfValueType.Long;
			}
			if (inp == DataType.SingleReal)
			{
				return StdfValueType.Float;
			}
			if (inp == DataType.TimeSpan)
			{
				return StdfValueType.TimeSpan;
			}
			throw ExceptionHelper.InvalidOperation("Unknown DataType '{0}'.", inp);
		}

		/// <summary>
		/// Holds one slice's values and its per-row flag arrays; a flag array is null when no row
		/// set that flag.
		/// </summary>
		private class ArrayTuple
		{
			private readonly Array values;

			private readonly bool[] empty;

			private readonly bool[] replaced;

			public ArrayTuple(Array values, bool[] empty, bool[] replaced)
			{
				this.values = values;
				this.empty = empty;
				this.replaced = replaced;
			}

			public Array Values => this.values;

			public bool[] Empty => this.empty;

			public bool[] Replaced => this.replaced;
		}

		/// <summary>
		/// Buffers one column's values for the current slice and tracks size estimates used to
		/// choose the encoding.
		/// </summary>
		private abstract class CursorWriter
		{
			protected abstract StdfValueType ValueType { get; }
			protected abstract int ApproximateDefaultSizeOnDisk { get; }
			protected abstract int ApproximateRleSizeOnDisk { get; }

			protected CursorWriter(bool useRunLengthEncoding)
			{
				this.UseRunLengthEncoding = useRunLengthEncoding;
			}

			protected bool UseRunLengthEncoding { get; }

			protected abstract void ResetRleStats();
			protected abstract ArrayTuple Flush();

			public SbdfColumnSlice BuildSlice()
			{
				var tuple = Flush();

				// Run-length encoding is chosen when its estimate × 3 is below the default × 2.
				// For example, a default of 300 and RLE of 190 gives 570 < 600, so RLE is used.
				SbdfValueArray encoding = null;

				// Only bother to use rle if its reasonable to expect a size decrease.
				// we use a guess of an value being rle encoded to 66.6% of its original size. 
				if (UseRunLengthEncoding && (ApproximateRleSizeOnDisk * 3) < ApproximateDefaultSizeOnDisk * 2)
				{
					encoding = SbdfValueArray.CreateRunLengthArrayEncoding(this.ValueType, tuple.Values);
				}
				var columnSliceBuilder = new SbdfColumnSliceBuilder(encoding ?? SbdfValueArray.CreateDefaultArrayEncoding(ValueType, tuple.Values));
				// Stats are reset per slice, so each slice chooses its encoding independently.
				ResetRleStats();
				// The empty array is attached only when at least one row in the slice was invalid.
				if (tuple.Empty != null)
				{
					columnSliceBuilder.InvalidValues = SbdfValueArray.CreateBoolArrayEncoding(tuple.Empty);
				}

				if (tuple.Replaced != null)
				{
					columnSliceBuilder.ReplacedValues = SbdfValueArray.CreateBoolArrayEncoding(tuple.Replaced);
				}
				return columnSliceBuilder.Build();
			}

			public abstract void WriteOne();
		}

		/// <summary>
		/// Casts the cursor to the typed form, which fails if the cursor's value type does not
		/// match `T`.
		/// </summary>
		private abstract class CursorWriter<T> : CursorWriter
		{
			private int emptyCount;

			private int replacedCount;

			private readonly List<T> data = new List<T>();

			private readonly List<bool> empty = new List<bool>();

			private readonly List<bool> replaced = new List<bool>();

			private readonly DataValueCursor<T> cursor;

			private readonly StdfValueType valueType;

			protected CursorWriter(DataValueCursor cursor, StdfValueType valueType, bool useRunLengthEncoding) : base(useRunLengthEncoding)
			{
				this.cursor = (DataValueCursor<T>)cursor;
				this.valueType = valueType;
			}

			protected override StdfValueType ValueType => this.valueType;

			public override void WriteOne()
			{
				T curr;
				// Every row adds exactly one entry to each list, so values and flags stay aligned
				// by row.
				if (this.cursor.IsCurrentValueValid)
				{
					curr = this.cursor.CurrentValue;
					data.Add(curr);
					this.empty.Add(false);
					this.replaced.Add(false);
				}
				else
				{
					// Invalid rows still occupy a slot, filled with the type's default value and
					// flagged as empty.
					curr = (T)ValueType.DefaultValue;

					this.empty.Add(true);
					this.emptyCount++;
					this.replaced.Add(false);
					this.data.Add(curr);
				}

				// Placeholder values count toward the estimates too, so a run of empty rows looks
				// like a run of equal values.
				if (UseRunLengthEncoding)
				{
					UpdateRleStats(curr);
				}
			}

			protected abstract void UpdateRleStats(T value);

			protected override ArrayTuple Flush()
			{
				// Copies the buffers and then clears them, so the writer can be reused for the
				// next slice.
				var arrays = new ArrayTuple(
					this.data.ToArray(),
					this.emptyCount > 0 ? this.empty.ToArray() : null,
					this.replacedCount > 0 ? this.replaced.ToArray() : null
				);
				Reset();
				return arrays;
			}

			protected virtual void Reset()
			{
				this.data.Clear();
				this.empty.Clear();
				this.emptyCount = 0;

				this.replaced.Clear();
				this.replacedCount = 0;
			}
		}

		/// <summary>
		/// Estimates size from the type size: every value adds it to the default estimate, and each
		/// new run adds 1 plus the type size to the RLE estimate.
		/// </summary>
		private sealed class StructCursorWriter<T> : CursorWriter<T> where T : struct
		{
			private T? currentValue = null;

			private int approximateDefaultSize;

			private int approximateRleSize;

			public StructCursorWriter(DataValueCursor cursor, StdfValueType valueType, bool useRunLengthEncoding)
				: base(cursor, valueType, useRunLengthEncoding)
			{
				ResetRleStats();
			}

			/// <summary>
			/// For booleans the default estimate is divided by 8.
			/// </summary>
			protected override int ApproximateDefaultSizeOnDisk => this.ValueType.Equals(StdfValueType.Bool) ? approximateDefaultSize / 8 : approximateDefaultSize;

			protected override int ApproximateRleSizeOnDisk => approximateRleSize;

			protected override void UpdateRleStats(T value)
			{
				approximateDefaultSize += IOHelpers.GetTypeSize(this.ValueType);
				// A new run starts on the first value or whenever the value changes. For example,
				// if `GetTypeSize` returned 4, 100 equal ints would give a default of 404 and RLE
				// of 13, so RLE is chosen; 100 distinct ones would give RLE 508, and 1524 is not
				// below 808.
				if (!this.currentValue.HasValue || !this.currentValue.Value.Equals(value))
				{
					this.approximateRleSize += 1 + IOHelpers.GetTypeSize(ValueType);
					this.currentValue = value;
				}
			}

			protected override void ResetRleStats()
			{
				// The baselines of 4 and 8 are restored at the start of each slice.
				this.approximateDefaultSize = 4;
				this.approximateRleSize = 8;
				this.currentValue = null;
			}
		}

		private sealed class StringCursorWriter : CursorWriter<string>
		{
			private string currentValue;

			private int approximateDefaultSize;

			private int approximateRleSize;

			public StringCursorWriter(DataValueCursor cursor, bool useRunLengthEncoding) 
				: base(cursor, StdfValueType.String, useRunLengthEncoding)
			{
				this.ResetRleStats();
			}

			protected override int ApproximateDefaultSizeOnDisk => approximateDefaultSize;

			protected override int ApproximateRleSizeOnDisk => approximateRleSize;

			protected override void UpdateRleStats(string value) 
			{
				// Each string adds its packed length plus its character count; repeats add to the
				// RLE estimate only when they start a new run.
				approximateDefaultSize += IOHelpers.GetPackedIntLen(value.Length) + value.Length;
				if (this.currentValue == null || this.currentValue != value)
				{
					this.approximateRleSize += IOHelpers.GetPackedIntLen(value.Length) + value.Length;
					this.currentValue = value;
				}
			}

			protected override void ResetRleStats() 
			{
				this.approximateDefaultSize = 4;
				this.approximateRleSize = 8;
				this.currentValue = null;
			}
		}

		/// <summary>
		/// Binary columns always use default encoding: run-length encoding is disabled in the
		/// constructor, and the estimates never favour it.
		/// </summary>
		private sealed class BlobCursorWriter : CursorWriter<byte[]>
		{
			public BlobCursorWriter(DataValueCursor cursor) 
				: base(cursor, StdfValueType.Binary, false)
			{
			}

			protected override int ApproximateDefaultSizeOnDisk => 0;

			protected override int ApproximateRleSizeOnDisk => int.MaxValue;

			protected override void UpdateRleStats(byte[] value) { }

			protected override void ResetRleStats() { }

		}

		/// <summary>
		/// Exposes a blob cursor as a byte-array cursor by reading each blob's whole stream.
		/// </summary>
		private class BlobCursor : DataValueCursor<byte[]>
		{
			private readonly DataValueCursor<BinaryLargeObject> cursor;

			public BlobCursor(DataValueCursor<BinaryLargeObject> cursor)
			{
				this.cursor = cursor;
			}

			public override byte[] CurrentValue
			{
				get
				{
					BinaryLargeObject blob = cursor.CurrentValue;
					// The array is sized to the blob's length. If the stream ends early, the
					// remaining bytes stay zero.
					byte[] bytes = new byte[blob.Length];
					using (Stream stream = blob.GetByteStream())
					{
						// Reads until the buffer is full or the stream ends.
						int offset = 0;
						while (offset < bytes.Length)
						{
							int read = stream.Read(bytes, offset, bytes.Length - offset);
							if (read <= 0)
							{
								break;
							}
							offset += read;
						}
					}
					return bytes;
				}
			}

			/// <summary>
			/// Each access reads the blob again and allocates a new array.
			/// </summary>
			public override DataValue CurrentDataValue => DataValue.Create<byte[]>(this.CurrentValue, this.IsCurrentValueValid);


			/// <summary>
			/// Validity is delegated, so `WriteOne` checks it before reading `CurrentValue`.
			/// </summary>
			public override bool IsCurrentValueValid
			{
				get { return cursor.IsCurrentValueValid; }
			}

			internal override DataType DataType => cursor.DataType;
		}
	}
}
