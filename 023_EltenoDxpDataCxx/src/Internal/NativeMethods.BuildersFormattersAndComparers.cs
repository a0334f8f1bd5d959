/*
 * Managed entry points over the native library's exports for table building, column modifiers,
 * settings, files, array readers, formatters, comparers, performance counters, projections and
 * in-expressions. Each public method takes the raw pointer from its handle arguments, calls a
 * P/Invoke declared at the end of the class, and wraps any returned pointer in a new handle
 * object. Most calls run inside Helper.SafeExecute, while the array reader and comparer-compare
 * calls go straight to native code. Managed callbacks cross as function pointers made by
 * Marshal.GetFunctionPointerForDelegate. Each such delegate must stay reachable while native code
 * can call it: GC.KeepAlive covers calls that finish before returning, and the shared delegates
 * list covers formatters and pair comparers that outlive the call.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	sealed partial class NativeMethods
	{
		#region StdfExporter

		/// <summary>
		/// Imports from the native file behind fileHandle into a new table. A TableHandle is
		/// returned on both success and failure; on failure it wraps IntPtr.Zero and errorMessage
		/// carries the text.
		/// </summary>
		public TableHandle ImportStdf(CxxSession session, FileHandle fileHandle, PartialTableCallback partialTableCallback, out string errorMessage)
		{
			// With no callback, native code receives IntPtr.Zero in place of a function pointer.
			IntPtr callbackPtr = IntPtr.Zero;
			// Declared outside the if so GC.KeepAlive can reach it after the call. It stays null
			// without a callback, and keeping null alive has no effect.
			PartialTableCallbackImpl partialTableCallbackImpl = null;
			if (partialTableCallback != null)
			{
				// Builders passed to the callback are wrapped with ownership false, so disposing
				// the wrapper does not free a builder that native code still owns.
				partialTableCallbackImpl = (rowsRead, tableBuilder) => partialTableCallback(rowsRead, new CxxTableBuilder(session, new TableBuilderHandle(tableBuilder, false)));
				// This function pointer is valid only while partialTableCallbackImpl is reachable.
				callbackPtr = Marshal.GetFunctionPointerForDelegate(partialTableCallbackImpl);
			}
			// The buffer capacity passed in and the length written back share this variable
			// through ref.
			var errorMessageSize = 2000;
			// The StringBuilder's capacity is the room native code has for the message. With
			// CharSet.Unicode the buffer crosses as UTF-16 and is copied back up to the terminator
			// written.
			var sb = new StringBuilder(errorMessageSize);
			// The lambda captures errorMessageSize, so the value native code writes through the
			// ref is the one read after SafeExecute returns.
			var table = Helper.SafeExecute(() => ImportStdf_(session.Handle.Pointer, fileHandle.Pointer, sb, ref errorMessageSize, callbackPtr));
			// On failure the native side writes the message and updates errorMessageSize. The last
			// character is dropped, so the returned size counts a terminator; for example, a size
			// of 12 yields 11 characters. A non-null table means success, and errorMessage is then
			// null.
			errorMessage = table == IntPtr.Zero ? sb.ToString(0, errorMessageSize - 1) : null;
			// The delegate must stay reachable until the native import returns, because native
			// code calls it through callbackPtr during the import. Without this the GC may collect
			// it mid-import, since nothing else references it after the pointer is taken.
			GC.KeepAlive(partialTableCallbackImpl);
			// Callers tell success apart by errorMessage, not by whether a handle came back.
			return new TableHandle(table);
		}

		#endregion

		#region TableBuilder

		/// <summary>
		/// Column builders, row value writers, BuildTable and TableBuilderAddColumn all take the
		/// TableBuilderHandle made here, directly or through a column builder, so it comes first in
		/// any build sequence.
		/// </summary>
		public TableBuilderHandle CreateTableBuilder(SessionHandle sessionHandle)
		{
			// The builder is created with ownership true, the opposite of the callback wrappers in
			// ImportStdf.
			return Helper.SafeExecute(() => new TableBuilderHandle(CreateTableBuilder_(sessionHandle.Pointer), true));
		}
		
		/// <summary>
		/// ColumnBuilderHandle takes only a pointer, with no ownership flag, unlike
		/// TableBuilderHandle. The builder is tied to its table builder only through the pointer
		/// passed to native code.
		/// </summary>
		public ColumnBuilderHandle CreateColumnBuilder(TableBuilderHandle tableBuilderHandle, CxxDataType dataType)
		{
			return Helper.SafeExecute(() => new ColumnBuilderHandle(CreateColumnBuilder_(tableBuilderHandle.Pointer, dataType)));
		}

		/// <summary>
		/// Differs from CreateColumnBuilder only in the native export it calls. The arguments and
		/// the wrapping are identical.
		/// </summary>
		public ColumnBuilderHandle CreateColumnBuilderAllValid(TableBuilderHandle tableBuilderHandle, CxxDataType dataType)
		{
			return Helper.SafeExecute(() => new ColumnBuilderHandle(CreateColumnBuilderAllValid_(tableBuilderHandle.Pointer, dataType)));
		}
		
		/// <summary>
		/// Every call wraps the returned pointer in a new WriterHandle, so two calls on the same
		/// column builder give two separate handle objects.
		/// </summary>
		public WriterHandle GetRowValuesWriter(ColumnBuilderHandle columnBuilderHandle)
		{
			return Helper.SafeExecute(() => new WriterHandle(GetRowValuesWriter_(columnBuilderHandle.Pointer)));
		}
		
		/// <summary>
		/// continueWriting crosses as a single byte (U1), not as the default 4-byte BOOL.
		/// </summary>
		public TableHandle BuildTable(TableBuilderHandle tableBuilderHandle, bool continueWriting)
		{
			return Helper.SafeExecute(() => new TableHandle(BuildTable_(tableBuilderHandle.Pointer, continueWriting)));
		}
		
		/// <summary>
		/// Only the pointer is passed, and the TableBuilderHandle object is left unchanged here.
		/// </summary>
		public void FreeTableBuilder(TableBuilderHandle tableBuilderHandle)
		{
			Helper.SafeExecute(() => FreeTableBuilder_(tableBuilderHandle.Pointer));
		}

		/// <summary>
		/// The column id crosses as its LowLevelRepresentation string, as UTF-16 under
		/// CharSet.Unicode.
		/// </summary>
		public void TableBuilderAddColumn(TableBuilderHandle tableBuilderHandle, CxxColumnId columnId)
		{
			Helper.SafeExecute(() => TableBuilderAddColumn_(tableBuilderHandle.Pointer, columnId.LowLevelRepresentation));
		}
		
		#endregion
		
		#region FreeColumnModifier
		
		/// <summary>
		/// The returned handle's Dispose is the path that calls FreeFreeColumnModifier below.
		/// </summary>
		public FreeColumnModifierHandle CreateFreeColumnModifier(SessionHandle sessionHandle, TableHandle table)
		{
			return Helper.SafeExecute(() => new FreeColumnModifierHandle(CreateFreeColumnModifier_(sessionHandle.Pointer, table.Pointer)));
		}

		/// <summary>
		/// Column builders for a modifier come from the modifier's own export, not from a table
		/// builder, and are always created through the AllValid variant.
		/// </summary>
		public ColumnBuilderHandle FreeColumnModifierCreateColumnBuilderAllValid(FreeColumnModifierHandle freeColumnModifierHandle, CxxDataType dataType)
		{
			return Helper.SafeExecute(() => new ColumnBuilderHandle(FreeColumnModifierCreateColumnBuilderAllValid_(freeColumnModifierHandle.Pointer, dataType)));
		}

		public CxxColumnId FreeColumnModifierAddColumn(FreeColumnModifierHandle freeColumnModifierHandle, ColumnBuilderHandle columnBuilderHandle)
		{
			// The buffer is sized to a GUID string, so the native side is expected to write no
			// more than GuidStringLen characters.
			var sb = new StringBuilder(GuidStringLen);
			if (!Helper.SafeExecute(() => FreeColumnModifierAddColumn_(freeColumnModifierHandle.Pointer, columnBuilderHandle.Pointer, sb)))
			{
				// A false native result maps to CxxColumnId.None rather than throwing. On success
				// the buffer holds the new column's id as a GUID string.
				return CxxColumnId.None;
			}
			// The marshaller copies the buffer back up to the terminator native code wrote, so the
			// id's length follows what was written, not GuidStringLen.
			return new CxxColumnId(sb.ToString());
		}

		/// <summary>
		/// Called by FreeColumnModifierHandle.Dispose, whose disposed flag keeps it from running
		/// twice for the same handle.
		/// </summary>
		public void FreeFreeColumnModifier(FreeColumnModifierHandle freeColumnModifierHandle)
		{
			Helper.SafeExecute(() => FreeFreeColumnModifier_(freeColumnModifierHandle.Pointer));
		}

		#endregion
		
		#region SettingsService
		/// <summary>
		/// Every setting call passes session.Pointer and the setting name as UTF-16, and each value
		/// type has its own native export.
		/// </summary>
		public void SettingsServiceRemoveSetting(SessionHandle session, string setting)
		{
			Helper.SafeExecute(() => SettingsServiceRemoveSetting_(session.Pointer, setting));
		}
		
		public void SettingsServiceSetString(SessionHandle session, string setting, string value)
		{
			Helper.SafeExecute(() => SettingsServiceSetString_(session.Pointer, setting, value));
		}
		
		public void SettingsServiceSetInt(SessionHandle session, string setting, int value)
		{
			Helper.SafeExecute(() => SettingsServiceSetInt_(session.Pointer, setting, value));
		}
		
		/// <summary>
		/// The bool value crosses as one byte (U1), matching the other single bool parameters in
		/// this class.
		/// </summary>
		public void SettingsServiceSetBool(SessionHandle session, string setting, bool value)
		{
			Helper.SafeExecute(() => SettingsServiceSetBool_(session.Pointer, setting, value));
		}
		
		public void SettingsServiceSetDouble(SessionHandle session, string setting, double value)
		{
			Helper.SafeExecute(() => SettingsServiceSetDouble_(session.Pointer, setting, value));
		}
		
		public void SettingsServiceSetFloat(SessionHandle session, string setting, float value)
		{
			Helper.SafeExecute(() => SettingsServiceSetFloat_(session.Pointer, setting, value));
		}
		
		public void SettingsServiceSetLong(SessionHandle session, string setting, long value)
		{
			Helper.SafeExecute(() => SettingsServiceSetLong_(session.Pointer, setting, value));
		}
		
		/// <summary>
		/// Because the value is boxed into a new array, native changes to it are not copied back
		/// into the caller's value.
		/// </summary>
		public void SettingsServiceSetDecimal(SessionHandle session, string setting, DecimalStruct value)
		{
			// A single decimal is passed as a one-element array to match the native array
			// parameter.
			Helper.SafeExecute(() => SettingsServiceSetDecimal_(session.Pointer, setting, new[] { value }));
		}
		
		/// <summary>
		/// Date, time and date-time settings take ulong, while the array readers, comparers and
		/// custom order comparers use long for the same kinds. Callers convert between the two.
		/// </summary>
		public void SettingsServiceSetDate(SessionHandle session, string setting, ulong value)
		{
			Helper.SafeExecute(() => SettingsServiceSetDate_(session.Pointer, setting, value));
		}
		
		public void SettingsServiceSetTime(SessionHandle session, string setting, ulong value)
		{
			Helper.SafeExecute(() => SettingsServiceSetTime_(session.Pointer, setting, value));
		}
		
		public void SettingsServiceSetDateTime(SessionHandle session, string setting, ulong value)
		{
			Helper.SafeExecute(() => SettingsServiceSetDateTime_(session.Pointer, setting, value));
		}
		
		/// <summary>
		/// Time spans are signed here, unlike the ulong date and time setters above.
		/// </summary>
		public void SettingsServiceSetTimeSpan(SessionHandle session, string setting, long value)
		{
			Helper.SafeExecute(() => SettingsServiceSetTimeSpan_(session.Pointer, setting, value));
		}
		#endregion
		#region File
		
		/// <summary>
		/// The returned pointer is wrapped without any check for IntPtr.Zero, as in the other open
		/// calls.
		/// </summary>
		public FileHandle FileOpenRead(string filename)
		{
			return Helper.SafeExecute(() => new FileHandle(FileOpenRead_(filename)));
		}

		public FileHandle FileOpenWrite(string filename)
		{
			return Helper.SafeExecute(() => new FileHandle(FileOpenWrite_(filename)));
		}

		/// <summary>
		/// The runtime passes the SafeHandle's underlying OS handle and holds a reference on it for
		/// the length of the call.
		/// </summary>
		public FileHandle FileOpenAnonymousPipeReader(SafeHandle handle)
		{
			return Helper.SafeExecute(() => new FileHandle(FileOpenAnonymousPipeReader_(handle)));
		}

		public FileHandle FileOpenPipe(string filename)
		{
			return Helper.SafeExecute(() => new FileHandle(FileOpenPipe_(filename)));
		}
		
		/// <summary>
		/// FileClose and FileCancel pass only the pointer and leave the FileHandle object
		/// unchanged.
		/// </summary>
		public void FileClose(FileHandle handle)
		{
			Helper.SafeExecute(() => FileClose_(handle.Pointer));
		}
		
		public void FileCancel(FileHandle handle)
		{
			Helper.SafeExecute(() => FileCancel_(handle.Pointer));
		}
		
		/// <summary>
		/// The native result is read as one byte (U1).
		/// </summary>
		public bool FileIsError(FileHandle handle)
		{
			return Helper.SafeExecute(() => FileIsError_(handle.Pointer));
		}
		
		/// <summary>
		/// The code is passed through as an int, and its meaning is set by native code.
		/// </summary>
		public int FileGetError(FileHandle handle)
		{
			return Helper.SafeExecute(() => FileGetError_(handle.Pointer));
		}
		
		/// <summary>
		/// The position is a signed 64-bit value.
		/// </summary>
		public long FileGetPos(FileHandle handle)
		{
			return Helper.SafeExecute(() => FileGetPos_(handle.Pointer));
		}
		#endregion
		#region ArrayReader
		
		#region ArrayReaderWorkerSpecializations

		/// <summary>
		/// The array reader calls here bypass Helper.SafeExecute, so native failures are not
		/// wrapped the way other calls are. The caller sizes the arrays, and the native side fills
		/// them in place.
		/// </summary>
		public ulong ArrayReaderAvailable(ArrayReaderHandle handle)
		{
			// The count comes back as ulong, while managed arrays are sized with int, so callers
			// narrow it before allocating.
			return ArrayReaderAvailable_(handle.Pointer);
		}

		public void ArrayReaderReadInt(ArrayReaderHandle handle, [Out] int[] data)
		{
			// int[] is blittable, so the runtime pins it and native code writes straight into the
			// caller's array.
			ArrayReaderReadInt_(handle.Pointer, data);
		}

		public void ArrayReaderReadBool(ArrayReaderHandle handle, [Out] bool[] data)
		{
			// Per the declaration each element crosses as a 4-byte BOOL and is converted back, so
			// any nonzero BOOL becomes true.
			ArrayReaderReadBool_(handle.Pointer, data);
		}

		public void ArrayReaderReadDouble(ArrayReaderHandle handle, [Out] double[] data)
		{
			ArrayReaderReadDouble_(handle.Pointer, data);
		}

		public void ArrayReaderReadFloat(ArrayReaderHandle handle, [Out] float[] data)
		{
			ArrayReaderReadFloat_(handle.Pointer, data);
		}
		
		public void ArrayReaderReadLong(ArrayReaderHandle handle, [Out] long[] data)
		{
			ArrayReaderReadLong_(handle.Pointer, data);
		}

		public void ArrayReaderReadDecimal(ArrayReaderHandle handle, [Out] DecimalStruct[] decimalStructArray)
		{
			// The elements are filled in place, so DecimalStruct's layout has to match the native
			// element layout.
			ArrayReaderReadDecimal_(handle.Pointer, decimalStructArray);
		}

		/// <summary>
		/// Native code writes into existing string buffers, so each string is first allocated at
		/// its reported length. The placeholder characters only size the buffer and are
		/// overwritten. The lengths array must have at least as many entries as data has rows.
		/// </summary>
		public void ArrayReaderReadString(ArrayReaderHandle handle, uint[] lengths, [Out] string[] data)
		{
			// Without [Out], the blittable uint array is still pinned, so the lengths native code
			// writes reach the caller's array.
			ArrayReaderGetStringLength_(handle.Pointer, lengths);
			// The number of rows read is taken from data.Length, not from the reader.
			var rows = data.Length;
			// For example, lengths {3, 0} give data {"000", ""}, so a zero-length row gets an
			// empty string.
			for (uint row = 0; row < rows; row++)
			{
				data[row] = new string('0', (int) lengths[row]);
			}
			// The declaration marks data [In, Out], so the presized strings are sent as buffers
			// and replaced by new strings built from what native code wrote.
			ArrayReaderReadString_(handle.Pointer, data);
		}

		public void ArrayReaderReadBinaryData(ArrayReaderHandle handle, [Out] Byte[][] bytes)
		{
			// Binary values are fetched one row at a time, because each row needs its own array
			// sized to that row's length before native code can fill it. A zero length gives an
			// empty array.
			for (uint row = 0; row < bytes.Length; row++)
			{
				// Each row's length is fetched by row index just before its own read, so the array
				// size always matches the row being copied.
				var length = ArrayReaderGetBinaryDataLength_(handle.Pointer, row);
				bytes[row] = new Byte[length];
				// The row index tells native code which value to copy into the array just
				// allocated.
				ArrayReaderReadBinaryData_(handle.Pointer, bytes[row], row);
			}
		}

		public void ArrayReaderReadTimeSpan(ArrayReaderHandle handle, [Out] Int64[] longs)
		{
			// Time spans, times, dates and date-times all arrive as signed 64-bit values. How each
			// one is encoded is decided by native code.
			ArrayReaderReadTimeSpan_(handle.Pointer, longs);
		}

		public void ArrayReaderReadTime(ArrayReaderHandle handle, [Out] Int64[] longs)
		{
			ArrayReaderReadTime_(handle.Pointer, longs);
		}

		public void ArrayReaderReadDate(ArrayReaderHandle handle, [Out] Int64[] longs)
		{
			ArrayReaderReadDate_(handle.Pointer, longs);
		}

		public void ArrayReaderReadDateTime(ArrayReaderHandle handle, [Out] Int64[] longs)
		{
			ArrayReaderReadDateTime_(handle.Pointer, longs);
		}
		#endregion

		#endregion
		#region CursorBuilder

		public void CursorMetaDataBuilderSet(CursorMetaDataBuilderHandle builder, PropertiesWorker worker)
		{
			// Unlike the formatter and pair comparer paths, this delegate is not added to the
			// delegates list. The caller must keep the worker reachable for as long as native code
			// may invoke it.
			var ptr = Marshal.GetFunctionPointerForDelegate(worker);
			// The lambda captures only the raw pointer, not worker, so this call does nothing to
			// keep the delegate alive.
			Helper.SafeExecute(() => CursorMetaDataBuilderSetPropertiesCallback_(builder.Pointer, ptr));
		}

		/// <summary>
		/// The comparer and formatter overloads pass existing native objects by pointer, with no
		/// delegate involved. The overload is picked by the static type of the second argument.
		/// </summary>
		public void CursorMetaDataBuilderSet(CursorMetaDataBuilderHandle builder, ComparerHandle comparer)
		{
			Helper.SafeExecute(() => CursorMetaDataBuilderSetComparer_(builder.Pointer, comparer.Pointer));
		}

		public void CursorMetaDataBuilderSet(CursorMetaDataBuilderHandle builder, FormatterHandle formatter)
		{
			Helper.SafeExecute(() => CursorMetaDataBuilderSetFormatter_(builder.Pointer, formatter.Pointer));
		}

		#endregion
		#region SessionCreate*
		
		/// <summary>
		/// Creates a native formatter that calls worker back with a reader and a writer built
		/// around the two native pointers. invalidValue and dataType are passed unchanged.
		/// </summary>
		public FormatterHandle SessionCreateFormatter(BlockFormatterWorker worker, CxxDataType dataType, string invalidValue)
		{
			// The native reader and writer pointers are wrapped afresh on every call, so the
			// worker must not keep those wrappers beyond the call.
			BlockFormatterWorkerImpl blockFormatterWorkerImpl = (readerPtr, writerPtr) => worker(new CxxArrayReader(new ArrayReaderHandle(readerPtr)), new CxxArrayWriter(new ArrayWriterHandle(writerPtr)));
			// One delegates list is shared by every formatter and pair comparer on this instance,
			// and List<T> is not thread-safe, so the Add is serialized under its lock.
			lock (delegates)
			{
			    delegates.Add(blockFormatterWorkerImpl);
			}
			// The pointer is taken only after the delegate is in the list, so the delegate is
			// already held when native code receives the pointer.
			var ptr = Marshal.GetFunctionPointerForDelegate(blockFormatterWorkerImpl);
			return Helper.SafeExecute(() => new FormatterHandle(SessionCreateFormatter_(ptr, dataType, invalidValue)));
		}

		/// <summary>
		/// ignoreCase crosses as one byte, and the locale name as a UTF-16 string.
		/// </summary>
		public ComparerHandle SessionCreateComparer(string localeName, bool ignoreCase)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCultureAwareStringComparer_(localeName, ignoreCase)));
		}
		
		public ComparerHandle SessionCreateNaturalStringComparer(string localeName)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateNaturalStringComparer_(localeName)));
		}
		
		/// <summary>
		/// Only the data type is passed. No delegate or key arrays are involved, so nothing needs
		/// to be kept alive.
		/// </summary>
		public ComparerHandle SessionCreateInlineComparer(CxxDataType dataType)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateInlineComparer_(dataType)));
		}
		
		/// <summary>
		/// Native code calls workerImpl with a reader pointer, and whatever worker returns goes
		/// back to native code.
		/// </summary>
		public ComparerHandle SessionCreateComparer(PairComparerWorker worker, CxxDataType dataType)
		{
			PairComparerWorkerImpl workerImpl = reader => worker(new CxxArrayReader(new ArrayReaderHandle(reader)));
			// Uses the same list and lock as the formatter path, so this delegate also stays
			// reachable for the life of this instance.
			lock (delegates)
			{
				delegates.Add(workerImpl);
			}
			var ptr = Marshal.GetFunctionPointerForDelegate(workerImpl);
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreatePairComparerCallback_(ptr, dataType)));
		}
		
		#endregion

		#region ReleaseComparerRef
		/// <summary>
		/// These take a raw pointer, so they can release a reference without going through a handle
		/// wrapper.
		/// </summary>
		public void ReleaseComparerRef(IntPtr comparer)
		{
			Helper.SafeExecute(() => ReleaseComparerRef_(comparer));
		}
		#endregion
		#region ReleaseFormatterRef
		public void ReleaseFormatterRef(IntPtr formatter)
		{
			Helper.SafeExecute(() => ReleaseFormatterRef_(formatter));
		}
		#endregion
		#region Formatters

		/// <summary>
		/// truncate crosses as one byte, and invalidValue as a UTF-16 string.
		/// </summary>
		public FormatterHandle CreateStringFormatter(bool truncate, string invalidValue)
		{
			return Helper.SafeExecute(()=> new FormatterHandle(CreateStringFormatter_(truncate, invalidValue)));
		}
		

		/// <summary>
		/// groupSizes.Length is read inside the lambda, so a null array throws there. An empty
		/// array sends a length of 0.
		/// </summary>
		public FormatterHandle CreateNumericFormatter(CxxDataType dataType, string negativeSign, int negativePattern, int[] groupSizes, string groupSeparator, string decimalSeparator, int decimalDigits, string invalidValue)
		{
			return Helper.SafeExecute(() =>
			new FormatterHandle(CreateNumericFormatter_(
				dataType,
				negativeSign, negativePattern,
				groupSizes, groupSizes.Length,
				groupSeparator, decimalSeparator, decimalDigits, invalidValue)));
		}

		/// <summary>
		/// unsafe is needed because BytesAndLength exposes its bytes as a raw pointer, which this
		/// Encoding.GetString overload reads.
		/// </summary>
		public unsafe string FormatterFormatInt(FormatterHandle formatterHandle, int value)
		{
			return Helper.SafeExecute(() =>
			{
				// The native result is a UTF-8 byte span of length Length. It is decoded without a
				// BOM and copied into a managed string immediately.
				var s = FormatterFormatInt_(formatterHandle.Pointer, value);
				// A Length of 0 gives an empty string. The bytes stay owned by native code and are
				// not freed here.
				return utf8EncodingWithoutBom.GetString(s.Bytes, (int) s.Length);
			});
		}

		/// <summary>
		/// Decoded the same way as FormatterFormatInt, from a long value.
		/// </summary>
		public unsafe string FormatterFormatLong(FormatterHandle formatterHandle, long value)
		{
			return Helper.SafeExecute(() =>
			{
				var s = FormatterFormatLong_(formatterHandle.Pointer, value);
				return utf8EncodingWithoutBom.GetString(s.Bytes, (int) s.Length);
			});
		}

		/// <summary>
		/// Decoded the same way as FormatterFormatInt, from a double value.
		/// </summary>
		public unsafe string FormatterFormatDouble(FormatterHandle formatterHandle, double value)
		{
			return Helper.SafeExecute(() =>
			{
				var s = FormatterFormatDouble_(formatterHandle.Pointer, value);
				return utf8EncodingWithoutBom.GetString(s.Bytes, (int) s.Length);
			});
		}
		
		public unsafe string FormatterFormatFloat(FormatterHandle formatterHandle, float value)
		{
			return Helper.SafeExecute(()=>
			{
				var s = FormatterFormatFloat_(formatterHandle.Pointer, value);
				return utf8EncodingWithoutBom.GetString(s.Bytes, (int) s.Length);
			});
		}
		#endregion
		#region CustomOrderComparers
		/// <summary>
		/// keys and values are parallel arrays, and count is passed on without a check, so it must
		/// not exceed either length. For example, keys {5, 3} and values {0, 1} with count 2 reach
		/// native code as (values, keys, 2, flag).
		/// </summary>
		public ComparerHandle SessionCreateCustomOrderComparerInt(int[] keys, int[] values, ulong count, bool isOperatorDefined)
		{
			// The native entry point takes values before keys, the reverse of this method's
			// parameter order. The same swap applies to every custom order comparer below, so keep
			// it when adding another type.
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCustomOrderComparerInt_(values, keys, count, isOperatorDefined)));
		}

		/// <summary>
		/// Bool keys cross as 4-byte BOOLs per the declaration, while isOperatorDefined is one
		/// byte.
		/// </summary>
		public ComparerHandle SessionCreateCustomOrderComparerBool(bool[] keys, int[] values, ulong count, bool isOperatorDefined)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCustomOrderComparerBool_(values, keys, count, isOperatorDefined)));
		}

		public ComparerHandle SessionCreateCustomOrderComparerDouble(double[] keys, int[] values, ulong count, bool isOperatorDefined)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCustomOrderComparerDouble_(values, keys, count, isOperatorDefined)));
		}

		/// <summary>
		/// Decimal keys pass as a pointer to the first DecimalStruct, so their layout has to match
		/// the native struct.
		/// </summary>
		public ComparerHandle SessionCreateCustomOrderComparerDecimal(DecimalStruct[] keys, int[] values, ulong count, bool isOperatorDefined)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCustomOrderComparerDecimal_(values, keys, count, isOperatorDefined)));
		}

		public ComparerHandle SessionCreateCustomOrderComparerFloat(float[] keys, int[] values, ulong count, bool isOperatorDefined)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCustomOrderComparerFloat_(values, keys, count, isOperatorDefined)));
		}

		public ComparerHandle SessionCreateCustomOrderComparerLong(long[] keys, int[] values, ulong count, bool isOperatorDefined)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCustomOrderComparerLong_(values, keys, count, isOperatorDefined)));
		}
		
		public ComparerHandle SessionCreateCustomOrderComparerString(string[] keys, int[] values, uint[] lengths, ulong count, bool isOperatorDefined)
		{
			// String keys also carry a parallel lengths array, passed between keys and count.
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCustomOrderComparerString_(values, keys, lengths, count, isOperatorDefined)));
		}

		/// <summary>
		/// Keys go in one at a time, each with its own length. length is passed as given and not
		/// taken from key.Length.
		/// </summary>
		public void AddToBinaryCustomOrderComparer(ComparerHandle comparer, byte[] key, uint length)
		{
			Helper.SafeExecute(() => AddToBinaryCustomOrderComparer_(comparer.Pointer, key, length));
		}

		/// <summary>
		/// Takes no keys, values or count, unlike the typed custom order comparers.
		/// </summary>
		public ComparerHandle SessionCreateBinaryCustomOrderComparer()
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateBinaryCustomOrderComparer_()));
		}

		/// <summary>
		/// Time, date, date-time and time span keys all cross as long, the same as the array
		/// readers.
		/// </summary>
		public ComparerHandle SessionCreateCustomOrderComparerTime(long[] keys, int[] values, ulong count, bool isOperatorDefined)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCustomOrderComparerTime_(values, keys, count, isOperatorDefined)));
		}

		public ComparerHandle SessionCreateCustomOrderComparerDate(long[] keys, int[] values, ulong count, bool isOperatorDefined)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCustomOrderComparerDate_(values, keys, count, isOperatorDefined)));
		}

		public ComparerHandle SessionCreateCustomOrderComparerDateTime(long[] keys, int[] values, ulong count, bool isOperatorDefined)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCustomOrderComparerDateTime_(values, keys, count, isOperatorDefined)));
		}
		
		public ComparerHandle SessionCreateCustomOrderComparerTimeSpan(long[] keys, int[] values, ulong count, bool isOperatorDefined)
		{
			return Helper.SafeExecute(() => new ComparerHandle(SessionCreateCustomOrderComparerTimeSpan_(values, keys, count, isOperatorDefined)));
		}
		
		#endregion
		#region Session[GS]etDefaultMetaData
		/// <summary>
		/// defaultFormatter and defaultComparer must be non-null because .Pointer is read on them.
		/// defaultProperties becomes a function pointer but is not added to delegates, so the
		/// caller keeps it reachable while native code may call it.
		/// </summary>
		public void SessionSetDefaultMetaData(SessionHandle session, CxxDataType dataType, FormatterHandle defaultFormatter, ComparerHandle defaultComparer, PropertiesWorker defaultProperties)
		{
			Helper.SafeExecute(() => SessionSetDefaultMetaData_(
				session.Pointer,
				dataType,
				defaultFormatter.Pointer,
				defaultComparer.Pointer,
				Marshal.GetFunctionPointerForDelegate(defaultProperties)));
		}
		
		/// <summary>
		/// Goes straight to native code, like the comparer calls below, without Helper.SafeExecute.
		/// </summary>
		public ulong ComparerGetCustomOrderComparerItemsCount(ComparerHandle comparer)
		{
			return ComparerGetCustomOrderComparerItemsCount_(comparer.Pointer);
		}

		/// <summary>
		/// Native code calls impl with a values reader and an indexes reader, and each call gets
		/// new wrappers, so the exporter must not keep them beyond the call.
		/// </summary>
		public void ComparerGetCustomOrderComparerItems(ComparerHandle comparer, CustomOrderComparerExporter exporter)
		{
			CustomOrderComparerExporterImpl impl = (valuesReaderPtr, indexesReaderPtr) =>
				exporter(new CxxArrayReader(new ArrayReaderHandle(valuesReaderPtr)), new CxxArrayReader(new ArrayReaderHandle(indexesReaderPtr)));
			Helper.SafeExecute(() => ComparerGetCustomOrderComparerItems_(
				comparer.Pointer,
				Marshal.GetFunctionPointerForDelegate(impl)));
			// Keeps the exporter delegate alive until the native enumeration has finished invoking
			// it.
			GC.KeepAlive(impl);
		}

		#endregion
		#region GetComparerReference
		
		/// <summary>
		/// The comparison calls in this region bypass Helper.SafeExecute, and the int comes
		/// straight from the native comparer. Its sign convention is defined there.
		/// </summary>
		public int ComparerCompareBoolean(ComparerHandle comparer, bool x, bool y)
		{
			return ComparerCompareBoolean_(comparer.Pointer, x, y);
		}

		/// <summary>
		/// The lengths are passed explicitly and are not derived from the strings.
		/// </summary>
		public int ComparerCompareString(ComparerHandle comparer, string x, string y, int xLen, int yLen)
		{
			// Both strings cross as UTF-16 pointers, so xLen and yLen should not exceed the
			// strings' lengths.
			return ComparerCompareString_(comparer.Pointer, x, y, xLen, yLen);
		}

		public int ComparerCompareInteger(ComparerHandle comparer, int x, int y)
		{
			return ComparerCompareInteger_(comparer.Pointer, x, y);
		}

		public int ComparerCompareLongInteger(ComparerHandle comparer, long x, long y)
		{
			return ComparerCompareLongInteger_(comparer.Pointer, x, y);
		}

		public int ComparerCompareSingleReal(ComparerHandle comparer, float x, float y)
		{
			return ComparerCompareSingleReal_(comparer.Pointer, x, y);
		}

		public int ComparerCompareReal(ComparerHandle comparer, double x, double y)
		{
			return ComparerCompareReal_(comparer.Pointer, x, y);
		}
		
		/// <summary>
		/// Decimals are passed as arrays, matching how SettingsServiceSetDecimal wraps a single
		/// value.
		/// </summary>
		public int ComparerCompareCurrency(ComparerHandle comparer, DecimalStruct[] x, DecimalStruct[] y)
		{
			return ComparerCompareCurrency_(comparer.Pointer, x, y);
		}

		/// <summary>
		/// Date, time, date-time and time span comparisons all take long values, in line with the
		/// array readers.
		/// </summary>
		public int ComparerCompareDate(ComparerHandle comparer, long x, long y)
		{
			return ComparerCompareDate_(comparer.Pointer, x, y);
		}

		public int ComparerCompareTime(ComparerHandle comparer, long x, long y)
		{
			return ComparerCompareTime_(comparer.Pointer, x, y);
		}

		public int ComparerCompareDateTime(ComparerHandle comparer, long x, long y)
		{
			return ComparerCompareDateTime_(comparer.Pointer, x, y);
		}
		
		public int ComparerCompareTimeSpan(ComparerHandle comparer, long x, long y)
		{
			return ComparerCompareTimeSpan_(comparer.Pointer, x, y);
		}
		
		/// <summary>
		/// As with strings, the lengths are passed separately and not taken from the arrays.
		/// </summary>
		public int ComparerCompareBinary(ComparerHandle comparer, byte[] x, byte[] y, int xlen, int ylen)
		{
			return ComparerCompareBinary_(comparer.Pointer, x, y, xlen, ylen);
		}
		

		#endregion
		#region PerformanceCounters
		
		public int PerformanceCounterGetCount()
		{
			// The count returned here is the size to use for the array given to
			// PerformanceCounterGetValues.
			return Helper.SafeExecute(() => PerformanceCounterGetCount_());
		}
		
		public string PerformanceCounterGetKey(int index)
		{
			// The key is decoded as an ANSI null-terminated string. The returned pointer is not
			// freed here.
			return Helper.SafeExecute(() => Marshal.PtrToStringAnsi(PerformanceCounterGetKey_(index)));
		}
		
		public string PerformanceCounterGetDescription(int index)
		{
			// Decoded as ANSI, as the key is. A zero pointer from native code gives a null string.
			return Helper.SafeExecute(() => Marshal.PtrToStringAnsi(PerformanceCounterGetDescription_(index)));
		}
		
		/// <summary>
		/// values must already be sized to hold every counter, for example to
		/// PerformanceCounterGetCount() entries.
		/// </summary>
		public void PerformanceCounterGetValues([Out]long[] values)
		{
			// long[] is blittable, so native code writes into the pinned managed array.
			Helper.SafeExecute(() => PerformanceCounterGetValues_(values));
		}
		#endregion
		#region Projections

		/// <summary>
		/// definition crosses as a UTF-16 string, and the pointer is wrapped without a check for
		/// IntPtr.Zero.
		/// </summary>
		public ProjectionHandle ProjectionCreate(string definition)
		{
			return Helper.SafeExecute(() => new ProjectionHandle(ProjectionCreate_(definition)));
		}

		/// <summary>
		/// Only the pointer is passed, and the ProjectionHandle object is left unchanged.
		/// </summary>
		public void ProjectionFree(ProjectionHandle projection)
		{
			Helper.SafeExecute(() => ProjectionFree_(projection.Pointer));

		}
		/// <summary>
		/// x, y and z are transformed in place. count should not exceed the shortest of the three
		/// arrays.
		/// </summary>
		public bool ProjectionProject(ProjectionHandle fromProjection, ProjectionHandle toProjection, [In, Out] double[] x, [In, Out] double[] y, [In, Out] double[] z, ulong count)
		{
			// The double arrays are blittable and pinned, so native code works on the caller's
			// arrays. With count 2 and arrays of length 3, only the first two points change. The
			// result is the native success flag, read as one byte.
			return Helper.SafeExecute(() => ProjectionProject_(fromProjection.Pointer, toProjection.Pointer, x, y, z, count));
		}

		#endregion
		#region Conversion helpers
		/// <summary>
		/// Wraps each entry of a native pointer array in a new ReaderHandle, in array order.
		/// </summary>
		private static ReaderHandle[] ConvertReaderArray(IntPtr arrayPtr, int length)
		{
			var resultArray = new ReaderHandle[length];
			for (int i = 0; i < length; i++)
			{
				// Reads the i-th pointer from a native array of pointers. The stride is the
				// platform pointer size: 8 bytes in a 64-bit process and 4 in a 32-bit one.
				var ptrPtr = arrayPtr + i*Marshal.SizeOf(typeof(IntPtr));
				// In a 64-bit process with length 3, the pointers are read at byte offsets 0, 8
				// and 16 from arrayPtr.
				var ptr = Marshal.ReadIntPtr(ptrPtr);
				resultArray[i] = new ReaderHandle(ptr);
			}
			// A length of 0 gives an empty array, and a negative length throws when the array is
			// allocated.
			return resultArray;
		}

		/// <summary>
		/// Walks the pointer array the same way as ConvertReaderArray, but turns each entry into a
		/// PropertiesWorker delegate.
		/// </summary>
		private static PropertiesWorker[] ConvertPropertiesArray(IntPtr arrayPtr, int length)
		{
			var resultArray = new PropertiesWorker[length];
			for (int i = 0; i < length; i++)
			{
			    IntPtr ptrPtr = arrayPtr + i * Marshal.SizeOf(typeof(IntPtr));
			    IntPtr ptr = Marshal.ReadIntPtr(ptrPtr);
			    resultArray[i] = ConvertProperties(ptr);
			}
			return resultArray;
		}
		/// <summary>
		/// Wraps a native function pointer as a managed delegate. The native side owns the
		/// pointed-to code.
		/// </summary>
		private static PropertiesWorker ConvertProperties(IntPtr delegatePtr)
		{
			// GetDelegateForFunctionPointer throws for a zero pointer.
			return (PropertiesWorker)Marshal.GetDelegateForFunctionPointer(delegatePtr, typeof(PropertiesWorker));
		}
		#endregion

		#region Expressions
		/// <summary>
		/// rhs must be non-null because its Length is read. The result is returned as a raw IntPtr,
		/// not wrapped in a handle.
		/// </summary>
		public IntPtr CreateInExpression(bool isIn, IntPtr lhs, IntPtr[] rhs, CxxMetaDataId metaDataId)
		{
			// A null metaDataId is passed as a null id. The count is derived from rhs, so it
			// always matches the array length.
			return Helper.SafeExecute(() => CreateInExpression_(isIn, lhs, rhs, (ulong)rhs.Length, metaDataId == null ? null : metaDataId.LowLevelRepresentation));
		}
        
		/// <summary>
		/// The multidimensional array crosses as one contiguous block in C#'s row-major element
		/// order.
		/// </summary>
		public IntPtr CreateTupleInExpression(bool isIn, IntPtr[] lhs, int columnCount, IntPtr[,] rhs, int tupleCount, CxxMetaDataId metaDataId)
		{
			// rhs is a two-dimensional array passed with separate column and tuple counts.
			// Presumably it holds tupleCount rows of columnCount entries each, but that layout is
			// not enforced here.
			return Helper.SafeExecute(() => CreateTupleInExpression_(isIn, lhs, (ulong)columnCount, rhs, (ulong)tupleCount, metaDataId == null ? null : metaDataId.LowLevelRepresentation));
		}
		#endregion

		/// <summary>
		/// Callback delegates handed to native code as function pointers are kept here for the life
		/// of this instance. Without this reference the GC could collect a delegate while native
		/// code still calls through its pointer. Entries are only ever added, never removed, so
		/// each created formatter or pair comparer pins its delegate permanently.
		/// </summary>
		readonly List<Delegate> delegates = new List<Delegate>();

		#region Native declarations.

		// Arrays of bool cross as 4-byte BOOLs (ArraySubType Bool): Mono marshals bool[] so whatever
		// ArraySubType says, so this is the one layout both runtimes agree on.

		[DllImport(DllName, EntryPoint = "ImportStdf", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr ImportStdf_(IntPtr handle, IntPtr fileHandle, StringBuilder sb, ref int errorMessageSize, IntPtr callbackPtr);

		/// <summary>
		/// CharSet.Unicode on these declarations governs only string and StringBuilder parameters,
		/// and pointer-only exports are unaffected by it.
		/// </summary>
		[DllImport(DllName, EntryPoint = "CreateTableBuilder", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateTableBuilder_(IntPtr sessionHandle);

		[DllImport(DllName, EntryPoint = "CreateColumnBuilder", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateColumnBuilder_(IntPtr tableBuilderHandle, CxxDataType dataType);

		[DllImport(DllName, EntryPoint = "CreateColumnBuilderAllValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateColumnBuilderAllValid_(IntPtr tableBuilderHandle, CxxDataType dataType);

		[DllImport(DllName, EntryPoint = "GetRowValuesWriter", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr GetRowValuesWriter_(IntPtr columnBuilderHandle);

		/// <summary>
		/// U1 makes the flag a single byte rather than the default 4-byte BOOL.
		/// </summary>
		[DllImport(DllName, EntryPoint = "BuildTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr BuildTable_(IntPtr tableBuilderHandle, [MarshalAs(UnmanagedType.U1)] bool continueWriting);

		[DllImport(DllName, EntryPoint = "FreeTableBuilder", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void FreeTableBuilder_(IntPtr tableBuilderHandle);

		[DllImport(DllName, EntryPoint = "TableBuilderAddColumn", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void TableBuilderAddColumn_(IntPtr tableBuilderHandle, string columnId);

		[DllImport(DllName, EntryPoint = "CreateFreeColumnModifier", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateFreeColumnModifier_(IntPtr sessionHandle, IntPtr table);

		[DllImport(DllName, EntryPoint = "FreeColumnModifierCreateColumnBuilderAllValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr FreeColumnModifierCreateColumnBuilderAllValid_(IntPtr freeColumnModifierHandle, CxxDataType dataType);

		/// <summary>
		/// The return is read as one byte, and sb crosses as a UTF-16 buffer sized to the
		/// StringBuilder's capacity.
		/// </summary>
		[DllImport(DllName, EntryPoint = "FreeColumnModifierAddColumn", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool FreeColumnModifierAddColumn_(IntPtr freeColumnModifierHandle, IntPtr columnBuilderHandle, StringBuilder sb);

		[DllImport(DllName, EntryPoint = "FreeFreeColumnModifier", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void FreeFreeColumnModifier_(IntPtr freeColumnModifierHandle);

		[DllImport(DllName, EntryPoint = "SettingsServiceRemoveSetting", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceRemoveSetting_(IntPtr session, string setting);

		[DllImport(DllName, EntryPoint = "SettingsServiceSetString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceSetString_(IntPtr session, string setting, string value);

		[DllImport(DllName, EntryPoint = "SettingsServiceSetInt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceSetInt_(IntPtr session, string setting, int value);

		[DllImport(DllName, EntryPoint = "SettingsServiceSetBool", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceSetBool_(IntPtr session, string setting, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport(DllName, EntryPoint = "SettingsServiceSetDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceSetDouble_(IntPtr session, string setting, double value);

		[DllImport(DllName, EntryPoint = "SettingsServiceSetFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceSetFloat_(IntPtr session, string setting, float value);

		[DllImport(DllName, EntryPoint = "SettingsServiceSetLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceSetLong_(IntPtr session, string setting, long value);

		/// <summary>
		/// An array parameter crosses as a pointer to its first element, which is how the single
		/// decimal from SettingsServiceSetDecimal arrives.
		/// </summary>
		[DllImport(DllName, EntryPoint = "SettingsServiceSetDecimal", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceSetDecimal_(IntPtr session, string setting, DecimalStruct[] value);

		[DllImport(DllName, EntryPoint = "SettingsServiceSetDate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceSetDate_(IntPtr session, string setting, ulong value);

		[DllImport(DllName, EntryPoint = "SettingsServiceSetTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceSetTime_(IntPtr session, string setting, ulong value);

		[DllImport(DllName, EntryPoint = "SettingsServiceSetDateTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceSetDateTime_(IntPtr session, string setting, ulong value);

		[DllImport(DllName, EntryPoint = "SettingsServiceSetTimeSpan", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SettingsServiceSetTimeSpan_(IntPtr session, string setting, long value);

		[DllImport(DllName, EntryPoint = "FileOpenRead", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr FileOpenRead_(string filename);

		[DllImport(DllName, EntryPoint = "FileOpenWrite", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr FileOpenWrite_(string filename);

		/// <summary>
		/// SafeHandle crosses as its underlying OS handle value.
		/// </summary>
		[DllImport(DllName, EntryPoint = "FileOpenAnonymousPipeReader", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr FileOpenAnonymousPipeReader_(SafeHandle handle);

		[DllImport(DllName, EntryPoint = "FileOpenPipe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr FileOpenPipe_(string filename);

		[DllImport(DllName, EntryPoint = "FileClose", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void FileClose_(IntPtr handle);

		[DllImport(DllName, EntryPoint = "FileCancel", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void FileCancel_(IntPtr handle);

		[DllImport(DllName, EntryPoint = "FileIsError", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool FileIsError_(IntPtr handle);

		[DllImport(DllName, EntryPoint = "FileGetError", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int FileGetError_(IntPtr handle);

		[DllImport(DllName, EntryPoint = "FileGetPos", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern long FileGetPos_(IntPtr handle);

		[DllImport(DllName, EntryPoint = "ArrayReaderAvailable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern ulong ArrayReaderAvailable_(IntPtr handle);

		[DllImport(DllName, EntryPoint = "ArrayReaderReadInt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadInt_(IntPtr handle, [Out] int[] data);

		[DllImport(DllName, EntryPoint = "ArrayReaderReadBool", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadBool_(IntPtr handle, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] data);

		[DllImport(DllName, EntryPoint = "ArrayReaderReadDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadDouble_(IntPtr handle, [Out] double[] data);

		[DllImport(DllName, EntryPoint = "ArrayReaderReadFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadFloat_(IntPtr handle, [Out] float[] data);

		[DllImport(DllName, EntryPoint = "ArrayReaderReadLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadLong_(IntPtr handle, [Out] long[] data);

		[DllImport(DllName, EntryPoint = "ArrayReaderReadDecimal", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadDecimal_(IntPtr handle, [Out] DecimalStruct[] decimalStructArray);

		/// <summary>
		/// Without [Out], the blittable uint array is pinned, so native writes reach the caller.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ArrayReaderGetStringLength", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderGetStringLength_(IntPtr handle, uint[] lengths);

		/// <summary>
		/// [In, Out] sends each string's buffer in and builds new managed strings from the buffers
		/// on return.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ArrayReaderReadString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadString_(IntPtr handle, [In, Out] string[] data);

		[DllImport(DllName, EntryPoint = "ArrayReaderGetBinaryDataLength", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern uint ArrayReaderGetBinaryDataLength_(IntPtr handle, uint row);

		/// <summary>
		/// byte[] is blittable, so the pinned array receives the row's bytes in place.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ArrayReaderReadBinaryData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadBinaryData_(IntPtr handle, byte[] data, uint row);

		[DllImport(DllName, EntryPoint = "ArrayReaderReadTimeSpan", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadTimeSpan_(IntPtr handle, [Out] long[] longs);

		[DllImport(DllName, EntryPoint = "ArrayReaderReadTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadTime_(IntPtr handle, [Out] long[] longs);

		[DllImport(DllName, EntryPoint = "ArrayReaderReadDate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadDate_(IntPtr handle, [Out] long[] longs);

		[DllImport(DllName, EntryPoint = "ArrayReaderReadDateTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ArrayReaderReadDateTime_(IntPtr handle, [Out] long[] longs);

		[DllImport(DllName, EntryPoint = "CursorMetaDataBuilderSetPropertiesCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void CursorMetaDataBuilderSetPropertiesCallback_(IntPtr builder, IntPtr ptr);

		[DllImport(DllName, EntryPoint = "CursorMetaDataBuilderSetComparer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void CursorMetaDataBuilderSetComparer_(IntPtr builder, IntPtr comparer);

		[DllImport(DllName, EntryPoint = "CursorMetaDataBuilderSetFormatter", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void CursorMetaDataBuilderSetFormatter_(IntPtr builder, IntPtr formatter);

		/// <summary>
		/// ptr is the function pointer of the formatter delegate held in the delegates list.
		/// </summary>
		[DllImport(DllName, EntryPoint = "SessionCreateFormatter", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateFormatter_(IntPtr ptr, CxxDataType dataType, string invalidValue);

		[DllImport(DllName, EntryPoint = "SessionCreateCultureAwareStringComparer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCultureAwareStringComparer_(string localeName, [MarshalAs(UnmanagedType.U1)] bool ignoreCase);

		[DllImport(DllName, EntryPoint = "SessionCreateNaturalStringComparer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateNaturalStringComparer_(string localeName);

		[DllImport(DllName, EntryPoint = "SessionCreateInlineComparer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateInlineComparer_(CxxDataType dataType);

		/// <summary>
		/// ptr is the function pointer of the pair comparer delegate held in the delegates list.
		/// </summary>
		[DllImport(DllName, EntryPoint = "SessionCreatePairComparerCallback", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreatePairComparerCallback_(IntPtr ptr, CxxDataType dataType);

		[DllImport(DllName, EntryPoint = "ReleaseComparerRef", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReleaseComparerRef_(IntPtr comparer);

		[DllImport(DllName, EntryPoint = "ReleaseFormatterRef", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReleaseFormatterRef_(IntPtr formatter);

		[DllImport(DllName, EntryPoint = "CreateStringFormatter", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateStringFormatter_([MarshalAs(UnmanagedType.U1)] bool truncate, string invalidValue);

		[DllImport(DllName, EntryPoint = "CreateNumericFormatter", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateNumericFormatter_(CxxDataType dataType, string negativeSign, int negativePattern, int[] groupSizes, int groupSizesLength, string groupSeparator, string decimalSeparator, int decimalDigits, string invalidValue);

		/// <summary>
		/// BytesAndLength comes back by value, so its field layout has to match the native return
		/// struct.
		/// </summary>
		[DllImport(DllName, EntryPoint = "FormatterFormatInt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern BytesAndLength FormatterFormatInt_(IntPtr formatterHandle, int value);

		[DllImport(DllName, EntryPoint = "FormatterFormatLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern BytesAndLength FormatterFormatLong_(IntPtr formatterHandle, long value);

		[DllImport(DllName, EntryPoint = "FormatterFormatDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern BytesAndLength FormatterFormatDouble_(IntPtr formatterHandle, double value);

		[DllImport(DllName, EntryPoint = "FormatterFormatFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern BytesAndLength FormatterFormatFloat_(IntPtr formatterHandle, float value);

		[DllImport(DllName, EntryPoint = "SessionCreateCustomOrderComparerInt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCustomOrderComparerInt_(int[] values, int[] keys, ulong count, [MarshalAs(UnmanagedType.U1)] bool isOperatorDefined);

		[DllImport(DllName, EntryPoint = "SessionCreateCustomOrderComparerBool", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCustomOrderComparerBool_(int[] values, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] keys, ulong count, [MarshalAs(UnmanagedType.U1)] bool isOperatorDefined);

		[DllImport(DllName, EntryPoint = "SessionCreateCustomOrderComparerDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCustomOrderComparerDouble_(int[] values, double[] keys, ulong count, [MarshalAs(UnmanagedType.U1)] bool isOperatorDefined);

		[DllImport(DllName, EntryPoint = "SessionCreateCustomOrderComparerDecimal", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCustomOrderComparerDecimal_(int[] values, DecimalStruct[] keys, ulong count, [MarshalAs(UnmanagedType.U1)] bool isOperatorDefined);

		[DllImport(DllName, EntryPoint = "SessionCreateCustomOrderComparerFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCustomOrderComparerFloat_(int[] values, float[] keys, ulong count, [MarshalAs(UnmanagedType.U1)] bool isOperatorDefined);

		[DllImport(DllName, EntryPoint = "SessionCreateCustomOrderComparerLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCustomOrderComparerLong_(int[] values, long[] keys, ulong count, [MarshalAs(UnmanagedType.U1)] bool isOperatorDefined);

		/// <summary>
		/// string[] keys cross as an array of UTF-16 string pointers, with lengths as a parallel
		/// uint array.
		/// </summary>
		[DllImport(DllName, EntryPoint = "SessionCreateCustomOrderComparerString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCustomOrderComparerString_(int[] values, string[] keys, uint[] lengths, ulong count, [MarshalAs(UnmanagedType.U1)] bool isOperatorDefined);

		[DllImport(DllName, EntryPoint = "AddToBinaryCustomOrderComparer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void AddToBinaryCustomOrderComparer_(IntPtr comparer, byte[] key, uint length);

		[DllImport(DllName, EntryPoint = "SessionCreateBinaryCustomOrderComparer", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateBinaryCustomOrderComparer_();

		[DllImport(DllName, EntryPoint = "SessionCreateCustomOrderComparerTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCustomOrderComparerTime_(int[] values, long[] keys, ulong count, [MarshalAs(UnmanagedType.U1)] bool isOperatorDefined);

		[DllImport(DllName, EntryPoint = "SessionCreateCustomOrderComparerDate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCustomOrderComparerDate_(int[] values, long[] keys, ulong count, [MarshalAs(UnmanagedType.U1)] bool isOperatorDefined);

		[DllImport(DllName, EntryPoint = "SessionCreateCustomOrderComparerDateTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCustomOrderComparerDateTime_(int[] values, long[] keys, ulong count, [MarshalAs(UnmanagedType.U1)] bool isOperatorDefined);

		[DllImport(DllName, EntryPoint = "SessionCreateCustomOrderComparerTimeSpan", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr SessionCreateCustomOrderComparerTimeSpan_(int[] values, long[] keys, ulong count, [MarshalAs(UnmanagedType.U1)] bool isOperatorDefined);

		/// <summary>
		/// defaultProperties is a raw function pointer, built from the PropertiesWorker delegate.
		/// </summary>
		[DllImport(DllName, EntryPoint = "SessionSetDefaultMetaData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void SessionSetDefaultMetaData_(IntPtr session, CxxDataType dataType, IntPtr defaultFormatter, IntPtr defaultComparer, IntPtr defaultProperties);

		[DllImport(DllName, EntryPoint = "ComparerGetCustomOrderComparerItemsCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern ulong ComparerGetCustomOrderComparerItemsCount_(IntPtr comparer);

		/// <summary>
		/// exporter is the function pointer of the delegate the caller keeps alive with
		/// GC.KeepAlive.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ComparerGetCustomOrderComparerItems", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ComparerGetCustomOrderComparerItems_(IntPtr comparer, IntPtr exporter);

		[DllImport(DllName, EntryPoint = "ComparerCompareBoolean", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareBoolean_(IntPtr comparer, [MarshalAs(UnmanagedType.U1)] bool x, [MarshalAs(UnmanagedType.U1)] bool y);

		[DllImport(DllName, EntryPoint = "ComparerCompareString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareString_(IntPtr comparer, string x, string y, int xLen, int yLen);

		[DllImport(DllName, EntryPoint = "ComparerCompareInteger", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareInteger_(IntPtr comparer, int x, int y);

		[DllImport(DllName, EntryPoint = "ComparerCompareLongInteger", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareLongInteger_(IntPtr comparer, long x, long y);

		[DllImport(DllName, EntryPoint = "ComparerCompareSingleReal", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareSingleReal_(IntPtr comparer, float x, float y);

		[DllImport(DllName, EntryPoint = "ComparerCompareReal", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareReal_(IntPtr comparer, double x, double y);

		[DllImport(DllName, EntryPoint = "ComparerCompareCurrency", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareCurrency_(IntPtr comparer, DecimalStruct[] x, DecimalStruct[] y);

		[DllImport(DllName, EntryPoint = "ComparerCompareDate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareDate_(IntPtr comparer, long x, long y);

		[DllImport(DllName, EntryPoint = "ComparerCompareTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareTime_(IntPtr comparer, long x, long y);

		[DllImport(DllName, EntryPoint = "ComparerCompareDateTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareDateTime_(IntPtr comparer, long x, long y);

		[DllImport(DllName, EntryPoint = "ComparerCompareTimeSpan", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareTimeSpan_(IntPtr comparer, long x, long y);

		[DllImport(DllName, EntryPoint = "ComparerCompareBinary", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int ComparerCompareBinary_(IntPtr comparer, byte[] x, byte[] y, int xlen, int ylen);

		[DllImport(DllName, EntryPoint = "PerformanceCounterGetCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern int PerformanceCounterGetCount_();

		/// <summary>
		/// The return is a raw pointer that the wrapper decodes as ANSI, since CharSet does not
		/// apply to an IntPtr return.
		/// </summary>
		[DllImport(DllName, EntryPoint = "PerformanceCounterGetKey", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr PerformanceCounterGetKey_(int index);

		[DllImport(DllName, EntryPoint = "PerformanceCounterGetDescription", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr PerformanceCounterGetDescription_(int index);

		[DllImport(DllName, EntryPoint = "PerformanceCounterGetValues", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void PerformanceCounterGetValues_([Out] long[] values);

		[DllImport(DllName, EntryPoint = "ProjectionCreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr ProjectionCreate_(string definition);

		[DllImport(DllName, EntryPoint = "ProjectionFree", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ProjectionFree_(IntPtr projection);

		/// <summary>
		/// [Out] on blittable double arrays still passes the pinned arrays, so native code also
		/// sees the input coordinates.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ProjectionProject", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ProjectionProject_(IntPtr fromProjection, IntPtr toProjection, [Out] double[] x, [Out] double[] y, [Out] double[] z, ulong count);

		/// <summary>
		/// A null metaDataId string crosses as a null pointer, and rhsLength tells native code how
		/// many entries rhs holds.
		/// </summary>
		[DllImport(DllName, EntryPoint = "CreateInExpression", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateInExpression_([MarshalAs(UnmanagedType.U1)] bool isIn, IntPtr lhs, IntPtr[] rhs, ulong rhsLength, string metaDataId);

		/// <summary>
		/// IntPtr[,] crosses as a pointer to its contiguous elements, with the column and tuple
		/// counts sent beside it.
		/// </summary>
		[DllImport(DllName, EntryPoint = "CreateTupleInExpression", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateTupleInExpression_([MarshalAs(UnmanagedType.U1)] bool isIn, IntPtr[] lhs, ulong columnCount, IntPtr[,] rhs, ulong tupleCount, string metaDataId);

		#endregion Native declarations.
	}
}
