namespace Elteno.Dxp.Data
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Internal database backed row reader.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class IDataReaderWrapper : DataRowReader
	{
		private readonly List<DataRowReaderColumn> columns;

		// These are the cursors used to move the read pointer in the current IDataReader
		private readonly List<CursorSetter> cursorSetters;

		private readonly List<BufferedDataValueCursor> buffers;
		private ResultProperties resultProperties;
		private int columnCount;
		private int bufferIndex;
		private int readerIndex;
		private IDataReader dataReader;
		private readonly PartialDataLoadReport errorReporter;

		/// <summary>
		/// Initializes a new instance of the <see cref="IDataReaderWrapper"/> class
		/// </summary>
		/// <param name="dataReader">Odbc data reader.</param>
		/// <param name="loadReport">Load report</param>
		/// <param name="origin">Information about the external data source that was read</param>
		public IDataReaderWrapper(IDataReader dataReader, PartialDataLoadReport loadReport, DataOrigin origin)
			: this(dataReader, null, new ResultProperties(), loadReport, origin)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IDataReaderWrapper"/> class
		/// </summary>
		/// <param name="dataReader">Odbc data reader.</param>
		/// <param name="resultProperties">
		/// Result properties read from the data source.
		/// </param>
		/// <param name="loadReport">Load report</param>
		/// <param name="origin">Information about the external data source that was read</param>
		public IDataReaderWrapper(IDataReader dataReader, ResultProperties resultProperties, PartialDataLoadReport loadReport, DataOrigin origin)
			: this(dataReader, null, resultProperties, loadReport, origin)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IDataReaderWrapper"/> class
		/// </summary>
		/// <param name="dataReader">Odbc data reader.</param>
		/// <param name="columnProperties">
		/// Column properties read from the data source.
		/// </param>
		/// <param name="loadReport">Load report</param>
		/// <param name="origin">Information about the external data source that was read</param>
		public IDataReaderWrapper(IDataReader dataReader, IList<DataColumnProperties> columnProperties, PartialDataLoadReport loadReport, DataOrigin origin)
			: this(dataReader, columnProperties, new ResultProperties(), loadReport, origin)
		{
		}

		/// <summary>
		/// Specifies whether data in the reader may be compacted by ignoring columns that are not requested.
		/// </summary>
		private bool enableBuffers = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="IDataReaderWrapper"/> class
		/// </summary>
		/// <param name="dataReader">Odbc data reader.</param>
		/// <param name="columnProperties">
		/// Column properties read from the data source.
		/// </param>
		/// <param name="resultProperties">
		/// Result properties read from the data source.
		/// </param>
		/// <param name="loadReport">Load report</param>
		/// <param name="origin">Information about the external data source that was read</param>
		public IDataReaderWrapper(IDataReader dataReader, IList<DataColumnProperties> columnProperties, ResultProperties resultProperties, PartialDataLoadReport loadReport, DataOrigin origin)
		{
			this.errorReporter = loadReport;
			this.dataReader = dataReader;
			this.resultProperties = resultProperties;
			columns = new List<DataRowReaderColumn>();
			cursorSetters = new List<CursorSetter>();
			this.buffers = new List<BufferedDataValueCursor>();

			// Properties are matched to reader fields by position, so the counts must agree before
			// any index is used.
			if (columnProperties != null && dataReader.FieldCount != columnProperties.Count)
			{
				throw new ArgumentException("The number of column properties does not match the number of columns");
			}

			DataType type = null;
			DataValueCursor cursor = null;
			DataColumnProperties columnProperty = null;
			BufferedDataValueCursor buffer = null;
			CursorSetter cursorSetter = null;

			for (int index = 0; index < dataReader.FieldCount; index++)
			{
				type = DataType.FromImportReaderColumn(dataReader, index);

				cursor = DataValueCursor.CreateMutableCursor(type);
				if (columnProperties != null)
				{
					columnProperty = columnProperties[index];
				}
				else
				{
					columnProperty = new DataColumnProperties();
				}

				buffer = BufferedDataValueCursor.Create(cursor);
				// Buffer and setter are both needed per column; a column missing either is left
				// out, and columnCount then counts only the kept columns.
				cursorSetter = this.CreateCursorSetter(cursor, index, dataReader.GetFieldType(index));

				// Kept columns are appended in order, so index i of columns, buffers and
				// cursorSetters always refers to the same field.
				if (buffer != null && cursorSetter != null)
				{
					this.columnCount++;
					buffers.Add(buffer);
					cursorSetters.Add(cursorSetter);
					string name = dataReader.GetName(index);
					columns.Add(new DataRowReaderColumn(name, type, columnProperty, cursor, ColumnOrigin.SourceColumn(name, ColumnOrigin.TryGetExternalId(columnProperty), origin)));
				}
			}
		}

		/// <summary>
		/// Gets an enumeration with columns in this reader.
		/// </summary>
		/// <returns></returns>
		protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
		{
			return this.columns;
		}

		/// <summary>
		/// Gets the properties gathered from the data source with the current reader.
		/// </summary>
		/// <returns>The result properties.</returns>
		protected override ResultProperties GetResultPropertiesCore()
		{
			return this.resultProperties;
		}

		/// <summary>
		/// Move to the next row.
		/// </summary>
		/// <returns>True if a new row was read</returns>
		protected override bool MoveNextCore()
		{
			// if enableBuffers == true compaction is allowed, meaning the reader might read off rows in the reader
			// so that some data can be ignored during load and ant reset can be supported
			if (this.enableBuffers)
			{
				// If bufferIndex < readerIndex we read from buffer
				if (bufferIndex >= readerIndex)
				{
					if (!dataReader.Read())
					{
						return false;
					}

					// Each value is written into its cursor first and then copied into the buffer,
					// so the buffer holds the row as converted.
					for (int index = 0; index < columnCount; index++)
					{
						this.cursorSetters[index].SetCursor();
						this.buffers[index].Write();
					}

					// All data is buffered now
					readerIndex++;
				}

				// Note we are reading values from buffer back into main buffer values
				// Alternatively we could just assign references however it seems to give better performance with this approach
				for (int index = 0; index < buffers.Count; index++)
				{
					if (!this.buffers[index].Read())
					{
						throw new InvalidOperationException("Could not read from buffer");
					}
				}

				bufferIndex++;
				return true;
			}

			// if enableBuffers == false compaction is disabled meaning no rows will be read ahead in the reader when iterating over the reader
			// Note that buffers are always created no matter of enableBuffers setting as we do not know this at construction time, however, not using them is much faster
			if (bufferIndex < readerIndex)
			{
				for (int index = 0; index < buffers.Count; index++)
				{
					if (!this.buffers[index].Read())
					{
						throw new InvalidOperationException("Could not read from buffer");
					}
				}

				bufferIndex++;
			}
			else
			{
				if (!this.dataReader.Read())
				{
					return false;
				}

				// Here cursors are filled straight from the reader and nothing is buffered, so the
				// row cannot be replayed later.
				for (int index = 0; index < this.cursorSetters.Count; index++)
				{
					this.cursorSetters[index].SetCursor();
				}
			}

			return true;
		}

		protected override void ResetCore()
		{
			// Without buffering, rows already read are gone, so a rewind could not replay them.
			if (!this.enableBuffers)
			{
				throw new InvalidOperationException("Buffers are not enabled");
			}

			// Only the replay position goes back to zero; readerIndex keeps its value so buffered
			// rows are replayed before the reader is read again.
			this.bufferIndex = 0;
			foreach (BufferedDataValueCursor buffer in this.buffers)
			{
				buffer.Reset();
			}
		}

		/// <summary>
		/// Clean up any resources held.
		/// </summary>
		/// <param name="disposing">Set if called from Dispose</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Close the reader
					this.dataReader.Dispose();
					foreach (BufferedDataValueCursor buffer in this.buffers)
					{
						buffer.Dispose();
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}

		}

		/// <summary>
		/// Disables read ahead compaction of reader.
		/// For internal use only. The ability to reset a reader may change in the future and is
		/// not part of the public API.
		/// </summary>
		internal override void DisableReset()
		{
			this.enableBuffers = false;
		}

		/// <summary>
		/// The setter is chosen by both the cursor type and the field's CLR type, so a provider
		/// type is read with its typed getter and then widened or converted; unknown field types
		/// fall back to the plain getter of the target type.
		/// </summary>
		private CursorSetter CreateCursorSetter(DataValueCursor cursor, int index, System.Type columnType)
		{
			if (cursor is MutableValueCursor<double>)
			{
				if (columnType == typeof(double))
				{
					return new DoubleCursorSetter(dataReader, cursor, index, errorReporter);
				}

				if (columnType == typeof(float))
				{
					return new DoubleFloatCursorSetter(dataReader, cursor, index, errorReporter);
				}

				if (columnType == typeof(long))
				{
					return new DoubleLongCursorSetter(dataReader, cursor, index, errorReporter);
				}

				return new DoubleCursorSetter(dataReader, cursor, index, errorReporter);
			}

			if (cursor is MutableValueCursor<string>)
			{
				if (columnType == typeof(string))
				{
					return new StringCursorSetter(this.dataReader, cursor, index, this.errorReporter);
				}
				
				if(columnType == typeof(bool))
				{
					// Booleans stored in a string column appear as "True" or "False" through
					// bool.ToString().
					return new StringBooleanCursorSetter(this.dataReader, cursor, index, this.errorReporter);
				}

				if (columnType == typeof(Guid))
				{
					return new StringGuidCursorSetter(this.dataReader, cursor, index, this.errorReporter);
				}

				return new StringCursorSetter(this.dataReader, cursor, index, this.errorReporter);
			}

			if (cursor is MutableValueCursor<int>)
			{
				if (columnType == typeof(int))
				{
					return new Int32CursorSetter(dataReader, cursor, index, errorReporter);
				}

				if (columnType == typeof(short))
				{
					return new Int16CursorSetter(dataReader, cursor, index, errorReporter);
				}

				if (columnType == typeof(byte))
				{
					return new IntByteCursorSetter(dataReader, cursor, index, errorReporter);
				}

				return new Int32CursorSetter(dataReader, cursor, index, errorReporter);
			}

			if (cursor is MutableValueCursor<DateTime>)
			{
				return new DateTimeCursorSetter(dataReader, cursor, index, errorReporter);
			}

			if (cursor is MutableValueCursor<decimal>)
			{
				return new DecimalCursorSetter(dataReader, cursor, index, errorReporter);
			}

			if (cursor is MutableValueCursor<BinaryLargeObject>)
			{
				return new BinaryLargeObjectCursorSetter(dataReader, cursor, index, errorReporter);
			}

			if (cursor is MutableValueCursor<long>)
			{
				return new Int64CursorSetter(dataReader, cursor, index, errorReporter);
			}

			if (cursor is MutableValueCursor<bool>)
			{
				return new BooleanCursorSetter(dataReader, cursor, index, errorReporter);
			}

			if (cursor is MutableValueCursor<TimeSpan>)
			{
				return new TimeSpanCursorSetter(dataReader, cursor, index, errorReporter);
			}

			if (cursor is MutableValueCursor<float>)
			{
				return new FloatCursorSetter(dataReader, cursor, index, errorReporter);
			}

			if (cursor is MutableValueCursor<object>)
			{
				return new CursorSetter<object>(dataReader, cursor, index, errorReporter);
			}

			// A cursor type with no setter stops construction, instead of the column being
			// dropped.
			throw new InvalidOperationException(Localization.FormatInvariant("Unknown cursor type : {0}", cursor.GetType().FullName));
		}

		// Setter for current DataValueCursor
		private abstract class CursorSetter
		{
			public abstract void SetCursor();
		}

		/// <summary>
		/// Converts one field of the current row into its cursor; conversion faults leave the value
		/// null and report each column only once.
		/// </summary>
		private class CursorSetter<T> : CursorSetter
		{
			private readonly MutableValueCursor<T> cursor;
			private readonly int index;
			private readonly IDataReader dataReader;
			private readonly string columnName;
			private readonly PartialDataLoadReport errorReporter;

			public CursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
			{
				this.dataReader = dataReader;
				this.cursor = cursor as MutableValueCursor<T>;
				this.index = index;
				this.errorReporter = errorReporter;
				// The name is taken once here because it is the key that limits error reports to
				// one per column.
				this.columnName = dataReader.GetName(index);
			}

			public override void SetCursor()
			{
				DataValue<T> val = this.cursor.MutableDataValue;
				try
				{
					// A null field can carry a provider error message, which is reported along
					// with the null.
					if (this.dataReader.IsDBNull(this.index))
					{
						val.SetNullValue();
						IErrorProviderDataReader dataReader = this.dataReader as IErrorProviderDataReader;
						if (dataReader != null)
						{
							this.errorReporter.AddErrorOncePerColumn(this.columnName, dataReader.GetError(this.index));
						}
					}
					else
					{
						val.ValidValue = this.GetValue();
					}
				}
				catch (OverflowException oe)
				{
					val.SetNullValue();
					errorReporter.AddErrorOncePerColumn(this.columnName, oe.Message);
				}
				catch (System.Data.Common.DbException dbe)
				{
					val.SetNullValue();
					errorReporter.AddErrorOncePerColumn(this.columnName, dbe.Message);
				}
				catch (InvalidCastException ice)
				{
					val.SetNullValue();
					errorReporter.AddErrorOncePerColumn(this.columnName, ice.Message);
				}
				catch (IndexOutOfRangeException ioore)
				{
					val.SetNullValue();
					errorReporter.AddErrorOncePerColumn(this.columnName, ioore.Message);
				}
				catch (System.FormatException fe)
				{
					val.SetNullValue();
					errorReporter.AddErrorOncePerColumn(this.columnName, fe.Message);
				}
			}

			public virtual T GetValue()
			{
				// Let boxing handle type casting, that way we are backwards compatible with weird types
				object val = this.dataReader.GetValue(this.index);
				// The unboxing cast requires the boxed type to be exactly T, otherwise it throws
				// InvalidCastException, which SetCursor turns into a null.
				return (T) val;
			}

			protected int Index
			{
				get
				{
					return this.index;
				}
			}

			protected IDataReader Reader
			{
				get
				{
					return this.dataReader;
				}
			}
		}

		private sealed class Int32CursorSetter : CursorSetter<int>
		{
			public Int32CursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override int GetValue()
			{
				return Reader.GetInt32(this.Index);
			}
		}

		private sealed class Int16CursorSetter : CursorSetter<int>
		{
			public Int16CursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override int GetValue()
			{
				return Reader.GetInt16(this.Index);
			}
		}

		private sealed class IntByteCursorSetter : CursorSetter<int>
		{
			public IntByteCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override int GetValue()
			{
				// The byte is widened to int with no loss, for example 200 stays 200.
				return Reader.GetByte(this.Index);
			}
		}

		private sealed class DoubleCursorSetter : CursorSetter<double>
		{
			public DoubleCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override double GetValue()
			{
				return Reader.GetDouble(this.Index);
			}
		}

		private sealed class DoubleFloatCursorSetter : CursorSetter<double>
		{
			public DoubleFloatCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override double GetValue()
			{
				return Reader.GetFloat(this.Index);
			}
		}

		private sealed class DoubleLongCursorSetter : CursorSetter<double>
		{
			public DoubleLongCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override double GetValue()
			{
				// Longs above 2^53 cannot all be held exactly as double, so neighbouring large
				// values may map to the same number.
				return Reader.GetInt64(this.Index);
			}
		}

		private sealed class DecimalCursorSetter : CursorSetter<decimal>
		{
			public DecimalCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override decimal GetValue()
			{
				return Reader.GetDecimal(this.Index);
			}
		}

		private sealed class StringCursorSetter : CursorSetter<string>
		{
			public StringCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override string GetValue()
			{
				return Reader.GetString(this.Index);
			}
		}

		private sealed class StringBooleanCursorSetter : CursorSetter<string>
		{
			public StringBooleanCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override string GetValue()
			{
				return Reader.GetBoolean(this.Index).ToString();
			}
		}

		private sealed class StringGuidCursorSetter : CursorSetter<string>
		{
			public StringGuidCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override string GetValue()
			{
				return Reader.GetGuid(this.Index).ToString();
			}
		}

		private sealed class DateTimeCursorSetter : CursorSetter<DateTime>
		{
			public DateTimeCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override DateTime GetValue()
			{
				return Reader.GetDateTime(this.Index);
			}
		}

		private sealed class BinaryLargeObjectCursorSetter : CursorSetter<BinaryLargeObject>
		{
			public BinaryLargeObjectCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override BinaryLargeObject GetValue()
			{
				BinaryLargeObjectBuilder builder = new BinaryLargeObjectBuilder();
				// The data is read in chunks, moving the field offset by the bytes received; a
				// return of 0 ends the loop. For example, 20000 bytes arrive as 8096, 8096 and
				// 3808.
				byte[] buffer = new byte[8096];
				long receivedBytes = 0;
				long index = 0;
				while ((receivedBytes = Reader.GetBytes(Index, index, buffer, 0, buffer.Length)) != 0)
				{
					index += receivedBytes;
					builder.Add(buffer, 0, (int) receivedBytes);
				}

				return builder.Build();
			}
		}

		private sealed class Int64CursorSetter : CursorSetter<long>
		{
			public Int64CursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override long GetValue()
			{
				return Reader.GetInt64(this.Index);
			}
		}

		private sealed class BooleanCursorSetter : CursorSetter<bool>
		{
			public BooleanCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override bool GetValue()
			{
				return Reader.GetBoolean(this.Index);
			}
		}

		private sealed class TimeSpanCursorSetter : CursorSetter<TimeSpan>
		{
			public TimeSpanCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override TimeSpan GetValue()
			{
				// Not quite sure what type of TimeSpan SQL_TIME_STRUCT is
				// TimeSpan is legal return type for ADO.NET 2.0, we use generic boxing to cast timespan
				return (TimeSpan) this.Reader.GetValue(this.Index);
			}
		}

		private sealed class FloatCursorSetter : CursorSetter<float>
		{
			public FloatCursorSetter(IDataReader dataReader, DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
				: base(dataReader, cursor, index, errorReporter)
			{
			}

			public override float GetValue()
			{
				return Reader.GetFloat(this.Index);
			}
		}

		internal int BufferCount
		{
			// for unit testing only
			[DoNotUseOutsideAssembly]
			get
			{
				// All buffers advance together, so the first buffer's count stands for all of
				// them; with no columns the result is 0.
				int retVal = 0;
				foreach (BufferedDataValueCursor buffer in this.buffers)
				{
					retVal = buffer.BufferCount;
					break;
				}
				return retVal;
			}
		}
	}
}
