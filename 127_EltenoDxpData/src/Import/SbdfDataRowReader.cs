using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Reads an SBDF table row by row through per-column cursors, or hands the whole stream to the
	/// native engine in one load when that setting is on.
	/// </summary>
	internal sealed class SbdfDataRowReader : DataRowReader
	{
		public delegate Stream StreamCreator();

		/// <summary>
		/// The <see cref="PartialDataLoadReport"/> object containing information about errors that occur during import.
		/// </summary>
		private readonly PartialDataLoadReport loadReport;

		private readonly bool leaveStreamOpen;

		private readonly DataOrigin dataOrigin;


		/// <summary>
		/// Read once per process, so changing the setting takes effect only after a restart.
		/// </summary>
		static readonly bool DirectCxxLoad = Settings.Default.DataImport_MultiThreadedSbdf;


		/// <summary>
		/// The metadata of the SBDF table.
		/// </summary>
		private StdfTableMetadata tm;

		/// <summary>
		/// The current position in the data stream.
		/// </summary>
		private BinaryReader br;

		/// <summary>
		/// All data row cursors managed by this reader.
		/// </summary>
		private DataRowReaderColumn[] cols;

		/// <summary>
		/// The reader with which the values of the current portion of the SBDF table is read.
		/// </summary>
		private SbdfTableReader tr;

		private readonly Func<ColumnOrigin, ColumnOrigin> columnOriginUpdater = c => c;

		/// <summary>
		/// The cursor controller - controls the cursors for the data row reader.
		/// </summary>
		private CursorController cc;

		private StreamCreator streamCreator;

		/// <summary>
		/// Value indicating if the end of the data stream has been reached.
		/// </summary>
		private bool endOfStream;

		private Stream stream;

		/// <summary>
		/// Stays -1 when the stream cannot seek, which stops the direct native load from running.
		/// </summary>
		private long initialPosition = -1;

		private bool resetDisabled;

		private CxxTable cxxTable;

		private CxxSession session;

		private bool useImprovedSbdf;

		private DisposeTracker disposeTracker;

		/// <summary>
		/// Constructs a new instance from a stream.
		/// </summary>
		/// <param name="stm">
		/// The first stream to read data from.
		/// </param>
		/// <param name="loadReport">the report of potential errors</param>
		/// <param name="dataOrigin">the dataOrigin of the new table</param>
		/// <param name="leaveStreamOpen">If set to true the stream is not closed when the reader is disposed of.</param>
		public SbdfDataRowReader(Stream stm, PartialDataLoadReport loadReport, DataOrigin dataOrigin, bool leaveStreamOpen = false)
			: base(null, false)
		{
			this.loadReport = loadReport;
			this.leaveStreamOpen = leaveStreamOpen;
			this.dataOrigin = dataOrigin;
			// The stream is only captured here; DelayedInit calls the creator and reads the
			// header.
			this.streamCreator = () => stm;
			this.DelayedInit();
			this.disposeTracker = DisposeTrackerLog<SbdfDataRowReader>.CreateDisposeTracker();
		}

		public SbdfDataRowReader(Stream stm, PartialDataLoadReport loadReport, DataOrigin dataOrigin, Func<ColumnOrigin, ColumnOrigin> columnOriginUpdater, bool leaveStreamOpen = false)
		{
			this.loadReport = loadReport;
			this.leaveStreamOpen = leaveStreamOpen;
			this.dataOrigin = dataOrigin;
			this.columnOriginUpdater = columnOriginUpdater;
			this.streamCreator = () => stm;
			this.DelayedInit();
			this.disposeTracker = DisposeTrackerLog<SbdfDataRowReader>.CreateDisposeTracker();
		}

		/// <summary>
		/// Defers all stream access until the first member that calls DelayedInit, so a delayed
		/// reader that is never used never opens its stream.
		/// </summary>
		private SbdfDataRowReader(StreamCreator streamCreator, PartialDataLoadReport loadReport, DataOrigin dataOrigin, Func<ColumnOrigin, ColumnOrigin> columnOriginUpdater)
		{
			this.streamCreator = streamCreator;
			this.loadReport = loadReport;
			this.leaveStreamOpen = false;
			this.dataOrigin = dataOrigin;
			this.columnOriginUpdater = columnOriginUpdater;
			this.disposeTracker = DisposeTrackerLog<SbdfDataRowReader>.CreateDisposeTracker();
		}


		public Stream UnderlyingStream
		{
			get
			{
				this.DelayedInit();
				return this.stream;
			}
		}

		public long InitialPosition { get { return this.initialPosition; } }

		internal override bool CanDisposeDataValues
		{
			get { return true; }
		}

		public bool UseImprovedSBDF
		{
			get { return this.useImprovedSbdf; }
			set { this.useImprovedSbdf = value; }
		}

		public static SbdfDataRowReader CreateDelayed(StreamCreator streamCreator, PartialDataLoadReport loadReport, DataOrigin dataOrigin, Func<ColumnOrigin, ColumnOrigin> columnOriginUpdater)
		{
			return new SbdfDataRowReader(streamCreator, loadReport, dataOrigin, columnOriginUpdater);
		}

		#region Proxy API

		/// <summary>
		/// Translates a ValueType to a <see cref="DataType"/>.
		/// </summary>
		/// <param name="inp"> The value type. </param>
		/// <returns>
		/// The corresponding <see cref="DataType"/>.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		/// If the <paramref name="inp"/> isn't a known <see cref="StdfValueType"/>.
		/// </exception>
		[DoNotUseOutsideAssembly]
		internal static DataType UnmapValueType(StdfValueType inp)
		{
			//Can't use switch since the Sbdf types aren't constants.
			if (inp == StdfValueType.String)
			{
				return DataType.String;
			}
			if (inp == StdfValueType.Int)
			{
				return DataType.Integer;
			}
			if (inp == StdfValueType.Double)
			{
				return DataType.Real;
			}
			if (inp == StdfValueType.Float)
			{
				return DataType.SingleReal;
			}
			if (inp == StdfValueType.Date)
			{
				return DataType.Date;
			}
			if (inp == StdfValueType.Time)
			{
				return DataType.Time;
			}
			if (inp == StdfValueType.DateTime)
			{
				return DataType.DateTime;
			}
			if (inp == StdfValueType.Decimal)
			{
				return DataType.Currency;
			}
			if (inp == StdfValueType.Binary)
			{
				return DataType.Binary;
			}
			if (inp == StdfValueType.Bool)
			{
				return DataType.Boolean;
			}
			if (inp == StdfValueType.Long)
			{
				return DataType.LongInteger;
			}
			if (inp == StdfValueType.TimeSpan)
			{
				return DataType.TimeSpan;
			}
			throw ExceptionHelper.InvalidOperation("Unknown ValueType '{0}'.", inp);
		}

		/// <summary>
		/// Clones the cached native table on repeat calls, so each caller owns its own table and
		/// the cached copy stays alive until Dispose.
		/// </summary>
		internal override bool TryCreateCxxRepresentation(CxxSession session, long exclusiveStartRowIndex, ulong maxRowsThatWillBeRead, PendingViewRequestsManager pendingViewRequestsManager, out CxxTable table)
		{
			if (this.cxxTable != null)
			{
				table = session.ColumnManager.CloneTable(this.cxxTable);
				return true;
			}
			table = null;
			if (!DirectCxxLoad)
			{
				return false;
			}

			if (pendingViewRequestsManager != null)
			{
				pendingViewRequestsManager.RunPotentialViewRequests(0, () => CreateWithZeroRows(session), this, this.loadReport);
			}

			// Only a full read from the start is supported; any row window falls back to
			// cursor-based reading.
			if (exclusiveStartRowIndex != -1 || maxRowsThatWillBeRead != ulong.MaxValue)
			{
				return false;
			}

			// The stream must be rewound to InitialPosition, since DelayedInit has already read
			// past the header.
			if (UnderlyingStream == null || !UnderlyingStream.CanSeek || InitialPosition < 0)
			{
				return false;
			}
			var us = UnderlyingStream;
			var p0 = us.Position;
			try
			{
				us.Seek(InitialPosition, SeekOrigin.Begin);
				long length = 0;
				try
				{
					// Remaining bytes from the table start give a determinate progress bar; 0
					// means indeterminate progress.
					length = us.Length - us.Position;
				}
				catch (NotSupportedException)
				{
					// It should be sufficient to just not set the length.
				}
				// Applied before the native load consumes the stream, so no seekable buffer is
				// kept for a later rewind.
				if (resetDisabled)
					DisableResetImpl();
				PartialTableCallback callback = null;
				if (pendingViewRequestsManager != null)
				{
					// Each partial builder is disposed once the pending view requests for that
					// many rows have run.
					callback = delegate(ulong rowsRead, CxxTableBuilder tableBuilder)
					{
						using (tableBuilder)
						{
							pendingViewRequestsManager.RunPotentialViewRequests(rowsRead, tableBuilder.BuildTableAndContinueWriting, this, this.loadReport);
						}
					};
				}

				var useImprovedSbdf = FeatureToggles.FasterSBDFImport || this.useImprovedSbdf;

				if (length > 0)
				{
					using (var span = Framework.ApplicationModel.ProgressService.CurrentProgress.BeginSubtask(Properties.Resources.ProgressTitle_ReadingSbdfData, length, new Framework.ApplicationModel.BytesPercentageProgressFormatter(Properties.Resources.ProgressTitle_ReadingSbdfDataProgress)))
					{
						table = CxxDataTransfer.LoadSBDF(session, new Framework.ApplicationModel.ProgressIncrementStream(us), callback, useImprovedSbdf);
					}
				}
				else
				{
					using (var span = Framework.ApplicationModel.ProgressService.CurrentProgress.BeginSubtask(Properties.Resources.ProgressTitle_ReadingSbdfData, new Framework.ApplicationModel.BytesIndeterminateProgressFormatter(Properties.Resources.ProgressTitle_ReadingSbdfDataProgressIndeterminate)))
					{
						table = CxxDataTransfer.LoadSBDF(session, new Framework.ApplicationModel.ProgressIncrementStream(us), callback, useImprovedSbdf);
					}
				}
				// A failed load may come from the user cancelling; CheckCancel throws that
				// cancellation first, and only otherwise is a generic failure reported.
				if (table.Id == CxxTableId.None)
				{
					Framework.ApplicationModel.ProgressService.CurrentProgress.CheckCancel();
					throw new InvalidOperationException("Failed to import SBDF data.");
				}
			}
			finally
			{
				// Once reset is disabled the stream cannot be rewound, so the position is restored
				// only when seeking is still allowed.
				if (!resetDisabled)
					us.Seek(p0, SeekOrigin.Begin);
			}
			this.session = session;
			// The reader keeps its own clone and removes it from the session in Dispose; the
			// returned table belongs to the caller.
			this.cxxTable = session.ColumnManager.CloneTable(table);
			return true;
		}

		internal override void DisableReset()
		{
			this.resetDisabled = true;
		}

		#endregion Proxy API

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing">
		/// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				if (this.tr != null)
				{
					this.tr.Dispose();
					this.tr = null;
				}

				if (this.br != null)
				{
					this.br.Close();
					this.br = null;
				}

				if (this.streamCreator != null)
				{
					// If DelayedInit never ran, this calls the creator only to dispose what it
					// returns; once init has run, the creator is null and the stream closes
					// through the BinaryReader.
					this.streamCreator().Dispose();
					this.streamCreator = null;
				}
				if (this.cxxTable != null)
				{
					this.session.ColumnManager.Tables.Remove(this.cxxTable.Id);
					this.cxxTable = null;
				}

				DisposeTracker.DisposeAndClear(ref this.disposeTracker);
			}
		}

		/// <summary>
		/// Returns the columns managed by this reader.
		/// </summary>
		/// <returns>
		/// The columns managed by this reader.
		/// </returns>
		protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
		{
			this.DelayedInit();
			return this.cols;
		}

		/// <summary>
		/// This method should return the result properties of this data source.
		/// </summary>
		/// <returns>
		/// the properties of this reader
		/// </returns>
		protected override ResultProperties GetResultPropertiesCore()
		{
			this.DelayedInit();
			ResultProperties rp = new ResultProperties();
			foreach (StdfMetadataProperty sbdfmp in this.tm)
			{
				rp.SetProperty(sbdfmp.Name, sbdfmp.Value);
			}
			return rp;
		}

		/// <summary>
		/// Moves the iterator to the next value in all columns.
		/// </summary>
		/// <returns><c>true</c> on success, <c>false</c> if there is no remaining data.</returns>
		protected override bool MoveNextCore()
		{
			this.DelayedInit();
			if (this.resetDisabled)
				DisableResetImpl();
			if (this.cc.Advance())
			{
				return true;
			}

			// Skips slices that have no columns or zero rows, so Rebind never receives an empty
			// slice and Advance can index values[0].
			do
			{
				if (this.endOfStream || !this.tr.ReadNextTableSlice())
				{
					this.endOfStream = true;
					return false;
				}
			}
			while (this.tr.ColumnCount == 0
				   || this.tr.ValueArrays[0].Length == 0);

			this.cc.Rebind(this.tr.ValueArrays, this.tr.ErrorCodeArrays, this.tr.IsInvalidArrays);
			return true;
		}

		/// <summary>
		/// Resets the cursors to an "uninitialized" state.
		/// <para/>
		/// Moves all cursors to their initial positions.
		/// </summary>
		protected override void ResetCore()
		{
			this.DelayedInit();

			this.endOfStream = false;

			// Seeks back to InitialPosition, where the table starts in the stream.
			this.br.BaseStream.Position = Math.Max(0, this.initialPosition);
			SbdfFileHeader.Read(this.br);
			// The metadata is re-read only to move past it; the cached tm is still used.
			StdfTableMetadata.Read(this.br);
			this.tr = new SbdfTableReader(this.br, this.tm);

			this.cc.Reset();
		}

		/// <summary>
		/// Runs once: clearing streamCreator marks it done, and Dispose relies on that to avoid
		/// opening a second stream.
		/// </summary>
		private void DelayedInit()
		{
			if (this.streamCreator != null)
			{
				this.stream = this.streamCreator();
				this.streamCreator = null;

				if (this.stream.CanSeek)
				{
					initialPosition = this.stream.Position;
				}

				this.br = new BinaryReader(this.stream, new UTF8Encoding(), this.leaveStreamOpen);

				SbdfFileHeader.Read(this.br);
				this.tm = StdfTableMetadata.Read(this.br);
				this.cc = new CursorController();
				this.BuildColumns();
			}
		}

		private void DisableResetImpl()
		{
			if (br != null)
				SeekableStream.DisableSeek(this.br.BaseStream);
		}

		/// <summary>
		/// Initializes the columns of this data row reader.
		/// </summary>
		private void BuildColumns()
		{
			var newCols = new List<DataRowReaderColumn>();
			var invalidColumns = new List<StdfValueType>();
			var colIndex = 0;
			foreach (var sbdfcm in this.tm.Columns)
			{
				invalidColumns.Add(sbdfcm.DataType);
				// Throws for an unknown value type, which fails the reader during initialization.
				var dotnettype = UnmapValueType(sbdfcm.DataType);
				DataValueCursor innerCursor = null;
				if (dotnettype == DataType.Binary)
				{
					// Each cursor registers itself with cc in its constructor, so the cursors are
					// updated in column order.
					innerCursor = new BlobCursor(cc, colIndex, loadReport, sbdfcm.Name);
				}
				else if (dotnettype == DataType.Boolean)
				{
					innerCursor = new Cursor<bool>(dotnettype, cc, colIndex, loadReport, sbdfcm.Name);
				}
				else if (dotnettype == DataType.Currency)
				{
					innerCursor = new Cursor<Decimal>(dotnettype, cc, colIndex, loadReport, sbdfcm.Name);
				}
				else if (dotnettype == DataType.Date)
				{
					innerCursor = new Cursor<DateTime>(dotnettype, cc, colIndex, loadReport, sbdfcm.Name);
				}
				else if (dotnettype == DataType.DateTime)
				{
					innerCursor = new Cursor<DateTime>(dotnettype, cc, colIndex, loadReport, sbdfcm.Name);
				}
				else if (dotnettype == DataType.Time)
				{
					innerCursor = new Cursor<DateTime>(dotnettype, cc, colIndex, loadReport, sbdfcm.Name);
				}
				else if (dotnettype == DataType.TimeSpan)
				{
					innerCursor = new Cursor<TimeSpan>(dotnettype, cc, colIndex, loadReport, sbdfcm.Name);
				}
				else if (dotnettype == DataType.Integer)
				{
					innerCursor = new Cursor<int>(dotnettype, cc, colIndex, loadReport, sbdfcm.Name);
				}
				else if (dotnettype == DataType.LongInteger)
				{
					innerCursor = new Cursor<long>(dotnettype, cc, colIndex, loadReport, sbdfcm.Name);
				}
				else if (dotnettype == DataType.Real)
				{
					innerCursor = new Cursor<double>(dotnettype, cc, colIndex, loadReport, sbdfcm.Name);
				}
				else if (dotnettype == DataType.SingleReal)
				{
					innerCursor = new Cursor<float>(dotnettype, cc, colIndex, loadReport, sbdfcm.Name);
				}
				else if (dotnettype == DataType.String)
				{
					innerCursor = new Cursor<string>(dotnettype, cc, colIndex, loadReport, sbdfcm.Name);
				}

				var sbdfColProps = new DataColumnProperties();
				foreach (StdfMetadataProperty colProp in sbdfcm.AssignedProperties)
				{
					sbdfColProps.SetProperty(colProp.Name, colProp.Value);
				}
				ColumnOrigin colOrigin = ColumnOrigin.SourceColumn(sbdfcm.Name,
					ColumnOrigin.TryGetExternalId(sbdfColProps), this.dataOrigin);
				colOrigin = this.columnOriginUpdater(colOrigin);
				newCols.Add(new DataRowReaderColumn(sbdfcm.Name, dotnettype, sbdfColProps, innerCursor, colOrigin));
				colIndex++;
			}

			this.cols = newCols.ToArray();

			this.tr = new SbdfTableReader(this.br, this.tm);
		}

		private interface ICursorUpdate { void Update(); }

		/// <summary>
		/// Controls the cursors returned by the data row reader.
		/// </summary>
		private class CursorController
		{
			internal CursorController() { }

			private readonly List<ICursorUpdate> cursors = new List<ICursorUpdate>();

			/// <summary>
			/// The array of data bound to a specific column of the current data slice.
			/// </summary>
			private Array[] values;

			private bool[][] empties;

			private string[][] errors;

			/// <summary>
			/// Gets the current cursor column values.
			/// </summary>
			public Array[] Values => this.values;

			public bool[][] IsEmpty => this.empties;

			public string[][] Errors => this.errors;

			/// <summary>
			/// The index within the current data slice.
			/// </summary>		
			private int partRowIndex;
			public int PartRowIndex => this.partRowIndex;

			/// <summary>
			/// Updates the controller with a new data slice and assigns specific sub cursors.
			/// Also resets the row index.
			/// </summary>
			/// <param name="values">
			/// The array of data for the sub cursors to retrieve.
			/// </param>
			/// <param name="errors">
			/// The errors in the current data slice.
			/// </param>
			public void Rebind(Array[] values, string[][] errors, bool[][] empties)
			{
				this.partRowIndex = 0;
				this.values = values;
				this.errors = errors;
				this.empties = empties;
				this.UpdateCursors();
			}

			/// <summary>
			/// Resets the cursors to the "uninitialized" state.
			/// </summary>
			public void Reset()
			{
				this.partRowIndex = 0;
				this.values = null;
				this.errors = null;
				this.empties = null;
			}

			public void AddCursor(ICursorUpdate cursor)
			{
				this.cursors.Add(cursor);
			}

			/// <summary>
			/// Moves all cursors to the next row.
			/// </summary>
			/// <returns>
			/// True if more rows remain, otherwise false.
			/// </returns>
			public bool Advance()
			{
				// Pre-increments, so a slice of 3 rows gives indexes 1 and 2 before returning
				// false; row 0 is served by Rebind.
				bool advanced = (this.values != null) && (++this.partRowIndex < this.values[0].Length);
				if (advanced)
				{
					this.UpdateCursors();
				}
				return advanced;
			}

			private void UpdateCursors()
			{
				foreach (ICursorUpdate cursor in this.cursors)
				{
					cursor.Update();
				}
			}
		}

		private class Cursor<T> : DataValueCursor<T>, ICursorUpdate
		{
			private readonly PartialDataLoadReport loadReport;
			private readonly string columnName;
			private readonly DataType dataType;
			private readonly int colIndex;
			private readonly CursorController controller;

			private T[] valueArray;
			private bool[] emptyArray;
			private string[] errorArray;
			private T value;
			private bool empty;
			private int rowPartIndex;

			public Cursor(DataType dataType, CursorController controller, int colIndex, PartialDataLoadReport loadReport, string columnName)
			{
				this.dataType = dataType;
				this.controller = controller;
				this.colIndex = colIndex;
				this.loadReport = loadReport;
				this.columnName = columnName;

				this.controller.AddCursor(this);

				this.currentDataValue = DataValue.Create<T>();
			}

			private readonly DataValue<T> currentDataValue;
			/// <summary>
			/// The current data value.
			/// </summary>
			public override DataValue CurrentDataValue
			{
				get
				{
					if (this.IsCurrentValueValid)
					{
						this.currentDataValue.ValidValue = this.value;
					}
					else
					{
						this.currentDataValue.SetNullValue();
					}
					return this.currentDataValue;
				}
			}

			/// <summary>
			/// The ancestor to callers of 'current value'
			/// methods.
			/// </summary>
			public override T CurrentValue
			{
				get
				{
					return this.value;
				}
			}

			public override bool IsCurrentValueValid
			{
				get
				{
					return !this.empty;
				}
			}

			/// <summary>
			/// Gets the data type.
			/// </summary>
			/// <value>
			/// The data type.
			/// </value>
			internal override DataType DataType
			{
				get
				{
					return this.dataType;
				}
			}

			/// <summary>
			/// Updates the sub cursor based on the outer cursor arrays.
			/// </summary>
			public void Update()
			{
				this.rowPartIndex = this.controller.PartRowIndex;
				// Index 0 means a new slice has just been bound, so the cached arrays are replaced
				// only then.
				if (this.rowPartIndex == 0)
				{
					this.SetValueArray(this.controller.Values[this.colIndex]);
					this.emptyArray = this.controller.IsEmpty[this.colIndex];
					this.errorArray = this.controller.Errors[this.colIndex];
					this.empty = false;
				}
				this.value = this.valueArray[this.rowPartIndex];
				if (this.errorArray!= null)
				{
					// Errors are passed for every row; the report is expected to record each
					// column only once.
					this.loadReport.AddErrorOncePerColumn(this.columnName, this.errorArray[this.rowPartIndex]);
				}
				// A row is null when it is flagged empty or carries a non-empty error text.
				this.empty = (this.emptyArray != null && this.emptyArray[this.rowPartIndex]) || (this.errorArray != null && !string.IsNullOrEmpty(this.errorArray[this.rowPartIndex]));
			}

			internal virtual void SetValueArray(Array valueArray)
			{
				this.valueArray = (T[])valueArray;
			}

			/// <summary>
			/// Setter from derived classes that allows them to get direct access to underlaying SBDF reader arrays.
			/// </summary>
			protected T[] ValueArray
			{
				set { this.valueArray = value; }
			}
		}

		private class BlobCursor : Cursor<BinaryLargeObject>
		{
			public BlobCursor(CursorController controller, int colIndex, PartialDataLoadReport loadReport, string columnName)
				: base(DataType.Binary, controller, colIndex, loadReport, columnName)
			{ }

			internal override void SetValueArray(Array valueArray)
			{
				// Every blob in the slice is converted as soon as the slice is bound, not one row
				// at a time.
				var bytearrays = (byte[][])valueArray;
				var lobs = new BinaryLargeObject[bytearrays.Length];
				for (var i = 0; i < bytearrays.Length; i++)
				{
					lobs[i] = BinaryLargeObjectBuilder.Create(new MemoryStream(bytearrays[i]));
				}
				this.ValueArray = lobs;
			}
		}
	}
}
