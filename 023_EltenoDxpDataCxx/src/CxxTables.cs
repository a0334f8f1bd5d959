/*
 * Wraps native calls for building tables, looking tables up and writing column data in batches. A
 * table builder gets a native builder from a session, hands out writers for new columns, accepts
 * existing columns by id, and builds either a table id or a table that stays open for writing. The
 * writer turns managed arrays and validity flags into the shapes the native write calls take,
 * reusing scratch buffers between calls. The table collection maps table ids to native handles
 * through the session to read column ids and counts; table ids compare by their string form. Write
 * settings hold a native handle that names a table and its columns, released by Dispose.
 */
namespace Elteno.Dxp.Data.Cxx {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Data.Cxx.Internal;
    using System.Runtime.Serialization;
    using System.Text;

/// <summary>
/// Owns one native table builder handle for the session; Dispose sets that field to null, so every
/// other member must be called before Dispose.
/// </summary>
internal sealed class CxxTableBuilder : System.IDisposable {
        
        /// <summary>
        /// Its native handle is used both to create the builder and to check that a column exists
        /// before it is added.
        /// </summary>
        private readonly CxxSession sessionHandle;
        private TableBuilderHandle tableBuilderHandle;
        private bool disposed;

        /// <summary>
        /// Set only by the first constructor, and only if logging is on at that moment; its start
        /// time marks when the builder was created and is the base for total build time.
        /// </summary>
        private readonly CxxLogContext cxxLogContext;

        internal CxxTableBuilder(CxxSession sessionHandle) {
            this.sessionHandle = sessionHandle;
            tableBuilderHandle = NativeMethods.Instance.CreateTableBuilder(this.sessionHandle.Handle);
            if (CxxQueryLoggerService.Instance.IsLogging) {
                cxxLogContext =
                    new CxxLogContext(() => { return "CxxTableBuilder cstr to build"; });
            }

        }

        /// <summary>
        /// Adopts a builder handle made elsewhere and creates no log context, so BuildTable never
        /// logs for such a builder, while BuildTableAndContinueWriting still logs through its own
        /// fresh context.
        /// </summary>
        internal CxxTableBuilder(CxxSession session, TableBuilderHandle tableBuilderHandle) {
            this.sessionHandle = session;
            this.tableBuilderHandle = tableBuilderHandle;
        }

        /// <summary>
        /// The flag makes a second Dispose a no-op instead of disposing a null handle.
        /// </summary>
        public void Dispose() {
            if (!disposed) {
                tableBuilderHandle.Dispose();
                tableBuilderHandle = null;
                disposed = true;
            }
        }

        /// <summary>
        /// Each call creates a new native column builder of the given type inside this table
        /// builder and returns a writer over that column's row values; only the writer is kept by
        /// the caller, not the column handle.
        /// </summary>
        public CxxWriter GetRowValuesWriter(CxxDataType dataType) {
            ColumnBuilderHandle handle = NativeMethods.Instance.CreateColumnBuilder(tableBuilderHandle, dataType);
            return new CxxWriter(NativeMethods.Instance.GetRowValuesWriter(handle));
        }

        public void AddColumn(CxxColumnId columnId) {
            // The check runs first, so an unknown id raises InvalidOperationException here and
            // never reaches the native builder.
            if (!NativeMethods.Instance.ColumnManagerColumnExists(sessionHandle.Handle, columnId)) {
                throw new InvalidOperationException("Trying to add non-existing column.");
            }
            NativeMethods.Instance.TableBuilderAddColumn(tableBuilderHandle, columnId);
        }

        /// <summary>
        /// Builds the table and returns only its id; the timing is logged only if the builder was
        /// created while logging was on. Example: builder created at 0 ms, BuildTable entered at
        /// 200 ms, build done at 250 ms, so total time is 250 ms and overhead is 50 ms.
        /// </summary>
        public CxxTableId BuildTable() {

            CxxLogContext buildingContext = null;

            if (null != cxxLogContext) {
                buildingContext = new CxxLogContext(() => { return "CxxTableBuilder BuildAndContinueWriting"; });
            }

            // The false flag is the only difference in the native call from
            // BuildTableAndContinueWriting, which passes true.
            var rv = new CxxTableId(NativeMethods.Instance.BuildTable(tableBuilderHandle, false));

            if (null != cxxLogContext) {
                var stop = DateTime.Now;
                cxxLogContext.EndTime = stop;
                cxxLogContext.TotalExecutionTime = (stop - cxxLogContext.StartTime).TotalMilliseconds;
                cxxLogContext.OverheadTime = (stop - buildingContext.StartTime).TotalMilliseconds;
                // When the field settings ask for dot timing, it is reset to an empty string
                // rather than left unset.
                if (cxxLogContext.FieldSettings.DotTiming) {
                    cxxLogContext.DotTiming = "";
                }
                // Checked again because logging may have been turned off between construction and
                // this build.
                if (CxxQueryLoggerService.Instance.IsLogging) {
                    CxxQueryLoggerService.Instance.Log(cxxLogContext);
                }
            }

            return rv;
        }

        /// <summary>
        /// Builds a table whose columns stay writable and returns it with every current column.
        /// With a constructor context, the log context starts at the builder's creation and EndTime
        /// first marks entry to this method. Example: created at 0 ms, entered at 100 ms, build
        /// done at 130 ms gives total 130 ms and overhead 30 ms.
        /// </summary>
        public CxxTable BuildTableAndContinueWriting() {

            CxxLogContext buildingContext = null;

            if (CxxQueryLoggerService.Instance.IsLogging) {
                if (null != cxxLogContext) {
                    buildingContext = new CxxLogContext(() => { return "CxxTableBuilder ctr->BuildAndContinueWriting"; }, cxxLogContext.StartTime);
                    buildingContext.EndTime = DateTime.Now;
                } else {
                    buildingContext = new CxxLogContext(() => { return "CxxTableBuilder BuildAndContinueWriting"; });
                }
            }

            // The true flag asks the native build to keep writing open; the result covers all
            // columns the table has right now.
            var rv = CxxTable.WithAllCurrentColumns(NativeMethods.Instance.BuildTable(tableBuilderHandle, true));

            if (null != buildingContext) {
                var stop = DateTime.Now;
                buildingContext.TotalExecutionTime = (stop - buildingContext.StartTime).TotalMilliseconds;
                // Overhead must be worked out before EndTime is overwritten on the next line,
                // because it still holds the entry time here.
                buildingContext.OverheadTime = (stop - buildingContext.EndTime).TotalMilliseconds;
                buildingContext.EndTime = stop;
                if (buildingContext.FieldSettings.DotTiming) {
                    buildingContext.DotTiming = "";
                }
                CxxQueryLoggerService.Instance.Log(buildingContext);
            }

            return rv;
        }

        public override string ToString() {
            return string.Format(
                CultureInfo.InvariantCulture,
                "TableBuilder"
            );
        }
    }

/// <summary>
/// Holds no table state of its own; every member asks the session's native column manager afresh,
/// so results reflect tables added or removed since the last call.
/// </summary>
internal class CxxTableCollection {

        private readonly CxxSession session;

        internal CxxTableCollection(CxxSession session) {
            this.session = session;
        }

        public ulong Count => NativeMethods.Instance.ColumnManagerGetTableCount(session.Handle);

        /// <summary>
        /// A zero native pointer means the session knows no table with this id, which is turned
        /// into an ArgumentException naming the id.
        /// </summary>
        private TableHandle HandleOrThrow(CxxTableId tableId) {
            var table = NativeMethods.Instance.ColumnManagerGetTableFromId(session.Handle, tableId.LowLevelRepresentation);
            if (table.Pointer == IntPtr.Zero) {
                throw new ArgumentException(
                    string.Format(CultureInfo.InvariantCulture, "Identifier {0} not a valid identifier.", tableId.LowLevelRepresentation));
            } else {
                return table;
            }
        }

        /// <summary>
        /// Reads the column count once, then fetches ids by index 0 to count minus 1 in table
        /// order; the count is cast to int for the list capacity.
        /// </summary>
        public List<CxxColumnId> GetAllCurrentColumnIds(CxxTableId tableId) {
            var table = HandleOrThrow(tableId);
            ulong count = NativeMethods.Instance.DataTableGetColumnCount(table);
            var rv = new List<CxxColumnId>((int)count);
            for (ulong cursor = 0; cursor < count; cursor++) {
                rv.Add(NativeMethods.Instance.DataTableGetColumnFromIndex(table, cursor));
            }

            return rv;
        }

        /// <summary>
        /// Reads the first columnCount ids without comparing against the table's own column count,
        /// so callers must keep columnCount within it.
        /// </summary>
        public List<CxxColumnId> GetFirstCurrentColumnIds(CxxTableId tableId, ulong columnCount) {
            var table = HandleOrThrow(tableId);
            var rv = new List<CxxColumnId>((int)columnCount);
            for (ulong c = 0; c < columnCount; c++) {
                rv.Add(NativeMethods.Instance.DataTableGetColumnFromIndex(table, c));
            }

            return rv;
        }

        public CxxColumnId GetFirstColumnId(CxxTableId tableId) {
            var table = HandleOrThrow(tableId);
            return NativeMethods.Instance.DataTableGetColumnFromIndex(table, 0);
        }

        public ulong GetCurrentColumnCount(CxxTableId tableId) {
            var table = HandleOrThrow(tableId);
            return NativeMethods.Instance.DataTableGetColumnCount(table);
        }

        /// <summary>
        /// Same lookup as HandleOrThrow, but reports a missing table as false instead of throwing.
        /// </summary>
        public bool Contains(CxxTableId tableId) {
            var table = NativeMethods.Instance.ColumnManagerGetTableFromId(session.Handle, tableId.LowLevelRepresentation);
            return table.Pointer != IntPtr.Zero;
        }

        public bool Remove(CxxTableId tableId) {
            // A disposed session short-circuits to false without touching the native handle.
            return !session.IsDisposed && NativeMethods.Instance.ColumnManagerRemoveTable(session.Handle, tableId.LowLevelRepresentation);
        }

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "TableCollection [ count = {0} ]", Count);
        }
    }

/// <summary>
/// Identity is the string form alone: two ids are equal when their strings are equal, whatever way
/// each was made.
/// </summary>
[Serializable]
    internal sealed class CxxTableId : IEquatable<CxxTableId> {

        private static readonly CxxTableId none;
        private readonly string lowlevelRepresentation;

        /// <summary>
        /// Each parameterless id gets a new random GUID string, so such ids differ from one
        /// another.
        /// </summary>
        public CxxTableId()
            : this(Guid.NewGuid().ToString()) {
        }

        public CxxTableId(string lowlevelRepresentation) {
            this.lowlevelRepresentation = lowlevelRepresentation;
        }

        /// <summary>
        /// Reads the id string of an existing native table.
        /// </summary>
        internal CxxTableId(TableHandle handle) {
            lowlevelRepresentation = NativeMethods.Instance.DataTableGetId(handle);
        }

        /// <summary>
        /// Built once in the static constructor from Guid.Empty, so every use returns the same
        /// instance.
        /// </summary>
        public static CxxTableId None => none;

        public string LowLevelRepresentation => lowlevelRepresentation;

        /// <summary>
        /// The static object.Equals handles null on either side and two nulls compare equal, before
        /// reaching the typed Equals.
        /// </summary>
        public static bool operator ==(CxxTableId left, CxxTableId right) {
            return Equals(left, right);
        }

        public static bool operator !=(CxxTableId left, CxxTableId right) {
            return !Equals(left, right);
        }

        public bool Equals(CxxTableId other) {
            if (other is null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // String equality is by value, so two separately made ids with the same text are
            // equal.
            return Equals(other.lowlevelRepresentation, lowlevelRepresentation);
        }

        public override bool Equals(object obj) {
            return Equals(obj as CxxTableId);
        }

        public override int GetHashCode() {
            // Hashes the same string that equality compares, so equal ids hash alike.
            return lowlevelRepresentation.GetHashCodeOrdinal();
        }

        static CxxTableId() {
            Guid empty = Guid.Empty;
            none = new CxxTableId(empty.ToString());
        }
    }

/// <summary>
/// The index argument picks a cursor, one per column, as ToString lists them; each batch method
/// writes count values from the start of the given arrays. Overloads with a valid array mark
/// entries as invalid, while the OnlyValid ones treat every entry as present.
/// </summary>
internal sealed class CxxWriter {

        /// <summary>
        /// These map each value type to the write method for that type, so generic callers can
        /// choose a method by type; the three DateTime getters differ only in how much of each
        /// value they keep.
        /// </summary>
        internal static readonly WriterMethodGetter<string> StringMethodGetter = (CxxWriter writer) => writer.WriteString;
        internal static readonly WriterMethodGetter<int> IntMethodGetter = (CxxWriter writer) => writer.WriteInt;
        internal static readonly WriterMethodGetter<float> FloatMethodGetter = (CxxWriter writer) => writer.WriteFloat;
        internal static readonly WriterMethodGetter<long> LongMethodGetter = (CxxWriter writer) => writer.WriteLong;
        internal static readonly WriterMethodGetter<double> DoubleMethodGetter = (CxxWriter writer) => writer.WriteDouble;
        internal static readonly WriterMethodGetter<decimal> DecimalMethodGetter = (CxxWriter writer) => writer.WriteDecimal;
        internal static readonly WriterMethodGetter<DateTime> DateMethodGetter = (CxxWriter writer) => writer.WriteDate;
        internal static readonly WriterMethodGetter<DateTime> DateTimeMethodGetter = (CxxWriter writer) => writer.WriteDateTime;
        internal static readonly WriterMethodGetter<DateTime> TimeMethodGetter = (CxxWriter writer) => writer.WriteTime;
        internal static readonly WriterMethodGetter<TimeSpan> TimeSpanMethodGetter = (CxxWriter writer) => writer.WriteTimeSpan;
        internal static readonly WriterMethodGetter<bool> BoolMethodGetter = (CxxWriter writer) => writer.WriteBool;
        internal static readonly WriterMethodGetter<byte> BinaryMethodGetter = (CxxWriter writer) => writer.WriteBinary;

        private readonly WriterHandle handle;
        /// <summary>
        /// Scratch buffers reused across calls and grown only when a call needs more entries than
        /// they hold; entries past count keep values from earlier calls.
        /// </summary>
        private DecimalStruct[] decimalStructArray;
        private uint[] varLengthArray;

        internal CxxWriter(WriterHandle handle) {
            this.handle = handle;
        }

        /// <summary>
        /// Each of these properties asks the native writer again on every read.
        /// </summary>
        public ulong Available => NativeMethods.Instance.WriterAvailable(handle);

        public bool IsEndOfStream => NativeMethods.Instance.WriterIsEndOfStream(handle);

        public ulong CursorCount => NativeMethods.Instance.WriterCursorCount(handle);

        public void SetEndOfStream() {
            NativeMethods.Instance.WriterSetEndOfStream(handle);
        }

        public void Advance(ulong count) {

            NativeMethods.Instance.WriterAdvance(handle, count);
        }

        public CxxDataType GetDataType(ulong index) {
            return NativeMethods.Instance.WriterGetDataType(handle, index);
        }

        public void WriteIntOnlyValid(ulong index, int[] data, ulong count) {
            NativeMethods.Instance.WriterWriteIntOnlyValid(handle, index, data, count);
        }

        public void WriteInt(ulong index, int[] data, bool[] valid, ulong count) {
            NativeMethods.Instance.WriterWriteInt(handle, index, data, valid, count);
        }

        public void WriteBool(ulong index, bool[] data, bool[] valid, ulong count) {
            NativeMethods.Instance.WriterWriteBool(handle, index, data, valid, count);
        }

        public void WriteBoolOnlyValid(ulong index, bool[] data, ulong count)
        {
            NativeMethods.Instance.WriterWriteBoolOnlyValid(handle, index, data, count);
        }

        public void WriteBitVector(ulong index, uint[] data, ulong count) {
            NativeMethods.Instance.WriterWriteBitVector(handle, index, data, count);
        }

        public void WriteConstantBoolAsBitVector(ulong index, bool value, ulong count) {
            NativeMethods.Instance.WriterWriteConstantBoolAsBitVector(handle, index, value, count);
        }

        public void WriteDouble(ulong index, double[] data, ulong count) {
            NativeMethods.Instance.WriterWriteDouble(handle, index, data, count);
        }

        /// <summary>
        /// Marks invalid entries by writing NaN into the caller's own array, then uses the same
        /// native call as the overload without flags. Example: data {1.5, 2.0} with valid {true,
        /// false} is sent as {1.5, NaN}; a NaN already present in valid data cannot be told apart.
        /// </summary>
        public void WriteDouble(ulong index, double[] data, bool[] valid, ulong count) {
            //Indicates invalid data.
            for (ulong i = 0; i < count; i++) {
                if (!valid[i]) {
                    data[i] = double.NaN;
                }
            }

            NativeMethods.Instance.WriterWriteDouble(handle, index, data, count);
        }

        public void WriteFloat(ulong index, float[] data, ulong count) {
            NativeMethods.Instance.WriterWriteFloat(handle, index, data, count);
        }

        /// <summary>
        /// Same NaN marking as the double overload, also changing the caller's array.
        /// </summary>
        public void WriteFloat(ulong index, float[] data, bool[] valid, ulong count) {
            //Indicates invalid data.
            for (ulong i = 0; i < count; i++) {
                if (!valid[i]) {
                    data[i] = Single.NaN;
                }
            }
            NativeMethods.Instance.WriterWriteFloat(handle, index, data, count);
        }

        public void WriteLong(ulong index, long[] data, bool[] valid, ulong count) {
            NativeMethods.Instance.WriterWriteLong(handle, index, data, valid, count);
        }

        public void WriteLongOnlyValid(ulong index, long[] data, ulong count) {
            NativeMethods.Instance.WriterWriteLongOnlyValid(handle, index, data, count);
        }

        public void WriteDecimal(ulong index, decimal[] data, bool[] valid, ulong count) {
            // Grows the buffer only when too short. Example: a buffer of 8 with count 10 is
            // replaced by one of 10, while a later count of 4 reuses it.
            if (decimalStructArray == null || (uint)decimalStructArray.Length < count) {
                decimalStructArray = new DecimalStruct[count];
            }

            for (ulong i = 0; i < count; i++) {
                // Each decimal is copied into a struct so the native call receives it in that
                // layout.
                decimalStructArray[i].Value = data[i];
            }

            NativeMethods.Instance.WriterWriteDecimal(handle, index, decimalStructArray, valid, count);
        }

        public void WriteDecimalOnlyValid(ulong index, decimal[] data, ulong count)
        {
            if (decimalStructArray == null || (uint)decimalStructArray.Length < count) {
                decimalStructArray = new DecimalStruct[count];
            }

            for (ulong i = 0; i < count; i++) {
                decimalStructArray[i].Value = data[i];
            }

            NativeMethods.Instance.WriterWriteDecimalOnlyValid(handle, index, decimalStructArray, count);
        }

        /// <summary>
        /// Lengths are in UTF-16 characters as string.Length counts them, passed beside the
        /// strings.
        /// </summary>
        public void WriteString(ulong index, string[] data, ulong count) {
            if (varLengthArray == null || (uint)varLengthArray.Length < count) {
                varLengthArray = new uint[count];
            }
            for (uint i = 0; i < count; i++) {
                // A null input counts as length 0.
                varLengthArray[i] = (uint)(data[i] != null ? data[i].Length : 0);
            }

            NativeMethods.Instance.WriterWriteString(handle, index, data, varLengthArray, count);
        }

        public void WriteString(ulong index, string[] data, bool[] valid, ulong count) {
            if (varLengthArray == null || (uint)varLengthArray.Length < count) {
                varLengthArray = new uint[count];
            }
            //Indicates invalid data.
            for (uint i = 0; i < count; i++) {
                // Invalid entries get length 0 and are set to null in the caller's array. Example:
                // {"ab", "xyz"} with valid {true, false} sends lengths {2, 0} and strings {"ab",
                // null}.
                varLengthArray[i] = (uint)(valid[i] && data[i] != null ? data[i].Length : 0);
                if (!valid[i]) {
                    data[i] = null;
                }
            }

            NativeMethods.Instance.WriterWriteString(handle, index, data, varLengthArray, count);
        }

        public void WriteStringOnlyValid(ulong index, string[] data, ulong count) {
            if (varLengthArray == null || (uint)varLengthArray.Length < count) {
                varLengthArray = new uint[count];
            }
            for (uint i = 0; i < count; i++) {
                varLengthArray[i] = (uint)(data[i] != null ? data[i].Length : 0);
            }

            NativeMethods.Instance.WriterWriteStringOnlyValid(handle, index, data, varLengthArray, count);
        }

        /// <summary>
        /// Passes strings and their lengths to the native writer, which fills dest with the offsets
        /// for them.
        /// </summary>
        public void GetStringOffsets(ulong index, IList<string> data, ulong[] dest, ulong count) {
            if (varLengthArray == null || (uint)varLengthArray.Length < count) {
                varLengthArray = new uint[count];
            }

            string[] strArr;

            // A string array is passed as it is; any other list is first copied into a new array
            // of count entries.
            if (data is string[] a) {
                strArr = a;
            } else {
                strArr = new string[count];
                data.CopyTo(strArr, 0);
            }

            for (var i = 0; (ulong)(long)i < count; i++) {
                varLengthArray[i] = (uint)(data[i] != null ? data[i].Length : 0);
            }

            NativeMethods.Instance.WriterGetStringOffsets(handle, index, strArr, varLengthArray, dest, count);
        }

        public void WriteStringOffsets(ulong index, ulong[] offsets, ulong count) {
            NativeMethods.Instance.WriterWriteStringOffsets(handle, index, offsets, count);
        }

        /// <summary>
        /// Writes one binary value per call at the given offset; a null array is sent as no data
        /// with length 0.
        /// </summary>
        public void WriteBinary(ulong index, byte[] data, ulong offset) {
            if (data == null) {
                NativeMethods.Instance.WriterWriteBinary(handle, index, null, 0, offset);
            } else {
                NativeMethods.Instance.WriterWriteBinary(handle, index, data, (uint)data.Length, offset);
            }
        }

        public void WriteBinary(ulong index, byte[] data, bool[] valid, ulong offset)
        {
            // Only the first validity flag is read; an invalid flag and a null array both send no
            // data with length 0, so the two cannot be told apart.
            if (!valid[0] || data == null)
            {
                NativeMethods.Instance.WriterWriteBinary(handle, index, null, 0, offset);
            }
            else
            {
                NativeMethods.Instance.WriterWriteBinary(handle, index, data, (uint)data.Length, offset);
            }
        }

        /// <summary>
        /// TimeSpans are sent as ticks in a new array for each call; unlike decimals and strings,
        /// nothing is reused.
        /// </summary>
        public void WriteTimeSpanOnlyValid(ulong index, TimeSpan[] data, ulong count) {
            long[] ticks = new long[count];
            for (uint i = 0; i < count; i++) {
                ticks[i] = data[i].Ticks;
            }

            NativeMethods.Instance.WriterWriteTimeSpanOnlyValid(handle, index, ticks, count);
        }

        public void WriteTimeSpan(ulong index, TimeSpan[] data, bool[] valid, ulong count) {
            long[] ticks = new long[count];
            for (uint i = 0; i < count; i++) {
                ticks[i] = data[i].Ticks;
            }

            NativeMethods.Instance.WriterWriteTimeSpan(handle, index, ticks, valid, count);
        }

        public void WriteTime(ulong index, DateTime[] data, bool[] valid, ulong count) {
            long[] ticks = new long[count];
            for (uint i = 0; i < count; i++) {
                DateTime timeStamp = data[i];
                // Keeps only the time of day, truncated to milliseconds, on day one. Example:
                // 13:45:10.250 plus some sub-millisecond ticks becomes 495,102,500,000 ticks.
                DateTime time = new DateTime(1, 1, 1, timeStamp.Hour, timeStamp.Minute, timeStamp.Second, timeStamp.Millisecond);
                ticks[i] = time.Ticks;
            }
            NativeMethods.Instance.WriterWriteTime(handle, index, ticks, valid, count);
        }

        public void WriteTimeOnlyValid(ulong index, DateTime[] data, ulong count) {
            long[] ticks = new long[count];
            for (uint i = 0; i < count; i++) {
                DateTime timeStamp = data[i];
                DateTime time = new DateTime(1, 1, 1, timeStamp.Hour, timeStamp.Minute, timeStamp.Second, timeStamp.Millisecond);
                ticks[i] = time.Ticks;
            }
            NativeMethods.Instance.WriterWriteTimeOnlyValid(handle, index, ticks, count);
        }

        public void WriteDate(ulong index, DateTime[] data, bool[] valid, ulong count) {
            long[] ticks = new long[count];
            for (uint i = 0; i < count; i++) {
                DateTime timeStamp = data[i];
                // Keeps only the date, at midnight, so the time of day does not reach the column;
                // the new value's Kind is Unspecified.
                DateTime time = new DateTime(timeStamp.Year, timeStamp.Month, timeStamp.Day);
                ticks[i] = time.Ticks;
            }
            NativeMethods.Instance.WriterWriteDate(handle, index, ticks, valid, count);
        }

        public void WriteDateOnlyValid(ulong index, DateTime[] data, ulong count) {
            long[] ticks = new long[count];
            for (uint i = 0; i < count; i++) {
                DateTime timeStamp = data[i];
                DateTime time = new DateTime(timeStamp.Year, timeStamp.Month, timeStamp.Day);
                ticks[i] = time.Ticks;
            }
            NativeMethods.Instance.WriterWriteDateOnlyValid(handle, index, ticks, count);
        }

        public void WriteDateTime(ulong index, DateTime[] data, bool[] valid, ulong count) {
            long[] ticks = new long[count];
            for (uint i = 0; i < count; i++) {
                DateTime timeStamp = data[i];
                // Ticks are taken as they are with no time zone change, so local and UTC values
                // that show the same clock time write the same number.
                ticks[i] = timeStamp.Ticks;
            }
            NativeMethods.Instance.WriterWriteDateTime(handle, index, ticks, valid, count);
        }

        public void WriteDateTimeOnlyValid(ulong index, DateTime[] data, ulong count) {
            long[] ticks = new long[count];
            for (uint i = 0; i < count; i++) {
                DateTime timeStamp = data[i];
                ticks[i] = timeStamp.Ticks;
            }
            NativeMethods.Instance.WriterWriteDateTimeOnlyValid(handle, index, ticks, count);
        }

        /// <summary>
        /// Lists the available count, the cursor count and each cursor's data type; CursorCount is
        /// queried again on each loop pass.
        /// </summary>
        public override string ToString() {
            var sb = new StringBuilder();

            sb.Append("Writer [available = ");
            sb.Append(Available);
            sb.Append(", cursor count = ");
            sb.Append(CursorCount);
            sb.Append(Environment.NewLine);
            for (uint i = 0; i < CursorCount; i++) {
                sb.Append("\t[cursor = ").Append(i);
                sb.Append(", type = ");
                sb.Append(GetDataType(i));
                sb.Append(']');
                sb.Append(Environment.NewLine);
            }

            sb.Append(']');
            return sb.ToString();
        }
    }

/// <summary>
/// Creates a native settings handle for one table, given by its string id, and a flag for free
/// columns; IncludeColumn adds columns by their string form. Dispose destroys the handle only once.
/// </summary>
internal sealed class CxxWriteTableSettings : System.IDisposable {

        private readonly WriteTableSettingsHandle settingsHandle;
        private readonly string tableId;
        private bool disposed;

        internal CxxWriteTableSettings(CxxTableId tableId, bool includeFreeColumns) {
            this.tableId = tableId.LowLevelRepresentation;
            settingsHandle = NativeMethods.Instance.WriteTableSettingsCreate(this.tableId, includeFreeColumns);
        }

        public string TableId => tableId;

        internal WriteTableSettingsHandle Handle => settingsHandle;

        public void Dispose() {
            if (!disposed) {
                NativeMethods.Instance.WriteTableSettingsDestroy(settingsHandle);
                disposed = true;
            }
        }

        public void IncludeColumn(CxxColumnId column) {
            NativeMethods.Instance.WriteTableSettingsIncludeColumn(settingsHandle, column.LowLevelRepresentation);
        }
    }

[Serializable]
    internal sealed class QueryExecutionException : Exception {

        public QueryExecutionException() {
        }

        public QueryExecutionException(string message) : base(message) {
        }

        public QueryExecutionException(string message, Exception innerException) : base(message, innerException) {
        }

        /// <summary>
        /// Deserialization constructor required by the Serializable attribute, so the exception can
        /// be restored with its base state.
        /// </summary>
        private QueryExecutionException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
        }
    }
}
