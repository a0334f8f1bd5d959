/*
 * Exposes the native data engine's column manager, table, write-settings, operator-registration,
 * reader, writer and SBDF import entry points as instance methods of NativeMethods. A public
 * wrapper turns handle objects into raw pointers, runs the private extern inside
 * Helper.SafeExecute, and wraps any returned pointer in a TableHandle or WriteTableSettingsHandle.
 * The registration methods build a managed adapter delegate, add it to the shared delegates list
 * under its lock, and pass its function pointer to the engine. Reading strings by row takes two
 * native calls, one for lengths and validity and one for contents, while writes pass caller arrays
 * with explicit counts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx.Internal {
	#pragma warning disable CA1401, CS1591 // P/Invoke method should not be visible and CS1591: Missing XML comment for publicly visible type or member
	#pragma warning disable UNT8001, UNT8002 // UNT8001 - Native method does not specify StringFormat, UNT8002 - Native method does not specify UnmanagedFunctionPointerAttribute

	[SuppressUnmanagedCodeSecurity]
	sealed partial class NativeMethods {

		/// <summary>
		/// Every call in this class runs through Helper.SafeExecute, which is the single place
		/// where native failures are handled for these wrappers.
		/// </summary>
		public bool LogManagerSetLogLevel(string key, CxxLogLevel logLevel) {
			// The lambda returns the extern's bool, so the generic SafeExecute overload passes it
			// back unchanged. Only SEHException, DllNotFoundException and
			// EntryPointNotFoundException are turned into QueryExecutionException; any other
			// exception leaves unwrapped.
			return Helper.SafeExecute(() => {
				return LogManagerSetLogLevel_(key, logLevel);
			});
		}

		/// <summary>
		/// Returns the engine's table count for this session as an unsigned 64-bit value. It is not
		/// narrowed, so a caller that needs an int must check the range itself.
		/// </summary>
		public UInt64 ColumnManagerGetTableCount(SessionHandle session) {
			return Helper.SafeExecute(() => {
				// Only session.Pointer crosses the boundary; the SessionHandle object itself never
				// reaches native code.
				return ColumnManagerGetTableCount_(session.Pointer);
			});
		}

		/// <summary>
		/// Looks up a table by its string id within the session and wraps the result in a new
		/// TableHandle.
		/// </summary>
		public TableHandle ColumnManagerGetTableFromId(SessionHandle session, string tableId) {
			return Helper.SafeExecute(() => {
				// The pointer is wrapped exactly as the engine returns it. A Zero result gives a
				// TableHandle holding Zero, not null, so a caller cannot tell a missing table
				// apart by a null check.
				return new TableHandle(ColumnManagerGetTableFromId_(session.Pointer, tableId));
			});
		}

		/// <summary>
		/// Copies an existing column into the given table and returns the id the engine assigns to
		/// the copy, which is a different id from columnId.
		/// </summary>
		public CxxColumnId ColumnManagerAddColumnCopyToTable(SessionHandle session, CxxColumnId columnId, TableHandle tableHandle) {
			// The native side writes the new column id into a buffer with GuidStringLen capacity.
			// The id only exists once the call returns, so sb is read after SafeExecute completes.
			var sb = new StringBuilder(GuidStringLen);
			// The void overload of SafeExecute wraps the Action in a Func that returns null, so
			// the same three exception mappings apply here.
			Helper.SafeExecute(() => {
				// columnId is passed through its LowLevelRepresentation, which the extern receives
				// as a UTF-16 string. The StringBuilder is marshaled as a writable buffer of its
				// capacity.
				ColumnManagerAddColumnCopyToTable_(session.Pointer, columnId.LowLevelRepresentation, tableHandle.Pointer, sb);
			});
			// ToString reads the characters up to the terminator the native side wrote. If the
			// native call throws, this line is never reached and no id is built.
			return new CxxColumnId(sb.ToString());
		}

		/// <summary>
		/// Unlike ColumnManagerColumnExists, this takes the column id as a plain string, not as a
		/// CxxColumnId. The bool result comes from the engine unchanged.
		/// </summary>
		public bool ColumnManagerRemoveColumn(SessionHandle session, string columnId) {
			return Helper.SafeExecute(() => {
				return ColumnManagerRemoveColumn_(session.Pointer, columnId);
			});
		}

		/// <summary>
		/// Loads a table from the named entry of an open zip file, leaving out the columns named in
		/// columnsToIgnore.
		/// </summary>
		public TableHandle ColumnManagerReadTableFromZip(SessionHandle session, FileHandle file, CxxReadTableSettings settings, string entry, string[] columnsToIgnore) {
			return Helper.SafeExecute(() => {
				// The length of columnsToIgnore is passed separately because the native side
				// cannot see the managed array's length. A null array throws here before the
				// native call is made.
				return new TableHandle(ColumnManagerReadTableFromZip_(session.Pointer, file.Pointer, settings, entry, columnsToIgnore, (UInt64)columnsToIgnore.Length));
			});
		}

		/// <summary>
		/// Removes a table by id and reports the engine's bool result. The TableHandle objects that
		/// callers already hold are not touched here.
		/// </summary>
		public bool ColumnManagerRemoveTable(SessionHandle session, string tableId) {
			return Helper.SafeExecute(() => {
				return ColumnManagerRemoveTable_(session.Pointer, tableId);
			});
		}

		/// <summary>
		/// The id is unwrapped to its LowLevelRepresentation, so the engine compares the same
		/// string form used elsewhere when it looks the column up.
		/// </summary>
		public bool ColumnManagerColumnExists(SessionHandle session, CxxColumnId columnId) {
			return Helper.SafeExecute(() => {
				return ColumnManagerColumnExists_(session.Pointer, columnId.LowLevelRepresentation);
			});
		}

		/// <summary>
		/// Passes the table's raw pointer, not its id, unlike the other weak and strong table
		/// calls, which take a string tableId.
		/// </summary>
		public void ColumnManagerMakeWeakTable(SessionHandle session, TableHandle handle) {
			Helper.SafeExecute(() => {
				ColumnManagerMakeWeakTable_(session.Pointer, handle.Pointer);
			});
		}

		/// <summary>
		/// The strong table is looked up by id, and its pointer is checked before a handle is
		/// built.
		/// </summary>
		public TableHandle? ColumnManagerMakeStrongTable(SessionHandle session, string tableId) {
			var table = Helper.SafeExecute(() => {
				// The lambda returns the raw IntPtr, so SafeExecute<IntPtr> hands it out unwrapped
				// for the Zero check that follows.
				return ColumnManagerMakeStrongTable_(session.Pointer, tableId);
			});
			// A Zero pointer from the native layer is mapped to null instead of a TableHandle, so
			// callers must handle the case where no table was returned for tableId.
			if (table == IntPtr.Zero) {
				return null;
			}
			// Only a non-Zero pointer reaches this line, so a TableHandle returned from here never
			// wraps Zero.
			return new TableHandle(table);
		}

		/// <summary>
		/// Removes the weak table entry for tableId and returns the engine's bool.
		/// </summary>
		public bool ColumnManagerRemoveWeakTable(SessionHandle session, string tableId) {
			return Helper.SafeExecute(() => {
				return ColumnManagerRemoveWeakTable_(session.Pointer, tableId);
			});
		}

		/// <summary>
		/// The clone gets a new TableHandle. The pointer is wrapped as returned, with no Zero
		/// check.
		/// </summary>
		public TableHandle ColumnManagerCloneTable(SessionHandle session, string tableId) {
			return Helper.SafeExecute(() => {
				return new TableHandle(ColumnManagerCloneTable_(session.Pointer, tableId));
			});
		}

		/// <summary>
		/// Clones the column named by columnId. No id is returned here, unlike
		/// ColumnManagerAddColumnCopyToTable.
		/// </summary>
		public void ColumnManagerCloneColumn(SessionHandle session, string columnId) {
			Helper.SafeExecute(() => {
				ColumnManagerCloneColumn_(session.Pointer, columnId);
			});
		}

		/// <summary>
		/// background is forwarded unchanged to the native sort. comparer and formatter are passed
		/// as raw pointers, so their handles must refer to live native objects for the duration of
		/// the call.
		/// </summary>
		public void ColumnManagerSortColumnValues(SessionHandle session, string columnId, ComparerHandle comparer, FormatterHandle formatter, bool background) {
			// comparer.Pointer and formatter.Pointer are read inside the lambda. Both handle
			// objects are parameters, so they stay reachable, and their finalizers cannot release
			// the native references before this call returns.
			Helper.SafeExecute(() => {
				// background is declared as a one-byte bool in the extern, so true crosses as 1
				// and false as 0.
				ColumnManagerSortColumnValues_(session.Pointer, columnId, comparer.Pointer, formatter.Pointer, background);
			});
		}

		/// <summary>
		/// Reindexes the named column. background crosses as a one-byte bool, the same as in the
		/// sort call.
		/// </summary>
		public void ColumnManagerReindexColumn(SessionHandle session, string columnId, bool background) {
			Helper.SafeExecute(() => {
				ColumnManagerReindexColumn_(session.Pointer, columnId, background);
			});
		}

		/// <summary>
		/// The handle returned here must be released with WriteTableSettingsDestroy. Include
		/// columns and write to the archive while the handle is live.
		/// </summary>
		public WriteTableSettingsHandle WriteTableSettingsCreate(string tableId, bool includeFreeColumns) {
			// Creates native write settings for tableId. includeFreeColumns is marshaled as a
			// one-byte bool.
			return Helper.SafeExecute(() => {
				return new WriteTableSettingsHandle(WriteTableSettingsCreate_(tableId, includeFreeColumns));
			});
		}

		/// <summary>
		/// Frees the native settings object. The managed WriteTableSettingsHandle still holds the
		/// old pointer afterwards, so it must not be passed to IncludeColumn or WriteToZip again.
		/// </summary>
		public void WriteTableSettingsDestroy(WriteTableSettingsHandle handle) {
			Helper.SafeExecute(() => {
				WriteTableSettingsDestroy_(handle.Pointer);
			});
		}

		/// <summary>
		/// Adds one column id to the settings. Columns are added one call at a time, before
		/// WriteTableSettingsWriteToZip.
		/// </summary>
		public void WriteTableSettingsIncludeColumn(WriteTableSettingsHandle handle, string columnId) {
			Helper.SafeExecute(() => {
				WriteTableSettingsIncludeColumn_(handle.Pointer, columnId);
			});
		}

		/// <summary>
		/// The writeTableSettingsHandle must still be live, that is, not yet passed to
		/// WriteTableSettingsDestroy, when this is called.
		/// </summary>
		public void WriteTableSettingsWriteToZip(SessionHandle sessionHandle, WriteTableSettingsHandle writeTableSettingsHandle, FileHandle file, string entry) {
			// Writes the table described by the settings into the named entry of the open file.
			// The session, the settings and the file are all passed as raw pointers.
			Helper.SafeExecute(() => {
				WriteTableSettingsWriteToZip_(sessionHandle.Pointer, writeTableSettingsHandle.Pointer, file.Pointer, entry);
			});
		}

		/// <summary>
		/// Returns the column's row count as UInt64, passed straight through from the engine.
		/// </summary>
		public UInt64 ColumnGetRowCount(SessionHandle session, string columnId) {
			return Helper.SafeExecute(() => {
				return ColumnGetRowCount_(session.Pointer, columnId);
			});
		}

		/// <summary>
		/// Returns the engine's memory estimate for the column, with no unit conversion on the
		/// managed side.
		/// </summary>
		public UInt64 ColumnGuessMemorySize(SessionHandle session, string columnId) {
			return Helper.SafeExecute(() => {
				return ColumnGuessMemorySize_(session.Pointer, columnId);
			});
		}

		/// <summary>
		/// The count returned here bounds the index that DataTableGetColumnFromIndex is called with
		/// when walking a table's columns.
		/// </summary>
		public UInt64 DataTableGetColumnCount(TableHandle table) {
			return Helper.SafeExecute(() => {
				return DataTableGetColumnCount_(table.Pointer);
			});
		}

		/// <summary>
		/// Returns the engine's memory estimate for a whole table, unchanged.
		/// </summary>
		public UInt64 DataTableGuessMemorySize(TableHandle table) {
			return Helper.SafeExecute(() => {
				return DataTableGuessMemorySize_(table.Pointer);
			});
		}

		/// <summary>
		/// Maps a column position in the table to its id. A fresh StringBuilder is made on each
		/// call, so separate calls never share a buffer.
		/// </summary>
		public CxxColumnId DataTableGetColumnFromIndex(TableHandle table, UInt64 index) {
			var sb = new StringBuilder(GuidStringLen);
			// The native call reports success through its bool result. When it fails, the buffer
			// contents are ignored and CxxColumnId.None is returned instead of an id built from
			// sb.
			return Helper.SafeExecute(() => {
				// The lambda captures sb, so the native write lands in the same builder that is
				// read once SafeExecute returns true.
				return DataTableGetColumnFromIndex_(table.Pointer, index, sb);
			}) ? new CxxColumnId(sb.ToString()) : CxxColumnId.None;
		}

		/// <summary>
		/// Asks the engine whether the table is corrupt. Both the session pointer and the table
		/// pointer are passed.
		/// </summary>
		public bool DataTableIsCorrupt(SessionHandle session, TableHandle table) {
			return Helper.SafeExecute(() => {
				return DataTableIsCorrupt_(session.Pointer, table.Pointer);
			});
		}

		/// <summary>
		/// Registers worker under operatorType for the session. The engine calls it later through a
		/// function pointer, on the native side's schedule rather than during this method.
		/// </summary>
		public void RegisterExternalRowOp(SessionHandle session, string operatorType, CxxDataType resultType, RowOpWorker worker) {
			// This adapter translates raw native pointers into managed handles before calling
			// worker. Its return value is passed back to the native caller unchanged.
			RowOpWorkerImpl impl = (readersPtr, readersLength, writer) => {
				// A new WriterHandle is built around the raw writer pointer on each invocation.
				// The readers are converted fresh each time from the pointer and length the engine
				// passes in.
				return worker(ConvertReaderArray(readersPtr, readersLength), new WriterHandle(writer));
			};
			// ensure the delegate will live forever, the native layer doesn't inform us when it is done using it
			lock (delegates) {
				// Every registration method adds to this same list, so the lock keeps concurrent
				// registrations from corrupting it. Holding the list reference is what stops the
				// adapter from being collected.
				delegates.Add(impl);
			}
			// The function pointer stays valid only while impl is reachable, which is why the
			// delegate is stored in delegates above before the pointer is taken.
			IntPtr functionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(impl);

			// functionPointer is a plain IntPtr captured by the lambda. Only the delegate stored
			// in delegates keeps the code it points to valid.
			Helper.SafeExecute(() => {
				RegisterExternalRowOp_(session.Pointer, operatorType, resultType, functionPointer);
			});
		}

		public void RegisterExternalColumnOp(SessionHandle session, string operatorType, CxxDataType resultType, ColumnOpWorker worker) {
			// The adapter wraps the temporary table pointer in a TableHandle and the writer
			// pointer in a WriterHandle before calling worker.
			ColumnOpWorkerImpl impl = (tempTablePtr, writerPtr, propertiesPtr, columnCount) => {
				// columnCount is narrowed to int for ConvertPropertiesArray, so counts above
				// int.MaxValue cannot be represented here.
				return worker(new TableHandle(tempTablePtr), new WriterHandle(writerPtr), ConvertPropertiesArray(propertiesPtr, (int)columnCount));
			};
			// ensure the delegate will live forever, the native layer doesn't inform us when it is done using it
			lock (delegates) {
				// As with row operators, the adapter stays referenced by delegates after this
				// method returns.
				delegates.Add(impl);
			}
			// The pointer is taken only after the delegate has been stored, so it is never handed
			// out while the adapter is reachable only through a local.
			IntPtr functionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(impl);

			// Registers the column operator with the result type. No dependency arrays are passed
			// for this kind of operator.
			Helper.SafeExecute(() => {
				RegisterExternalColumnOp_(session.Pointer, operatorType, resultType, functionPointer);
			});
		}

		public void RegisterExternalIterativeAggregationOp(SessionHandle session, string operatorType, CxxDataType resultType, System.Collections.Generic.IList<CxxAggregationDependency> dependencies, IterativeAggregationOpWorker worker) {
			// groupCount is passed through unchanged. Dependency readers come from
			// ConvertReaderArray and properties from ConvertPropertiesArray, with columnCount
			// narrowed to int.
			IterativeAggregationOpWorkerImpl impl = (groupCount, tempTablePtr, dependencyPtr, dependencyLength, writerPtr, propertiesPtr, columnCount) => {
				return worker(groupCount, new TableHandle(tempTablePtr), ConvertReaderArray(dependencyPtr, dependencyLength), new WriterHandle(writerPtr), ConvertPropertiesArray(propertiesPtr, (int)columnCount));
			};
			// ensure the delegate will live forever, the native layer doesn't inform us when it is done using it
			lock (delegates) {
				// Stored before the branch below, so the adapter stays alive whichever native
				// registration entry is chosen.
				delegates.Add(impl);
			}
			// The same function pointer is used by both the dependent and the plain registration
			// entries below.
			IntPtr functionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(impl);

			// When there are no dependencies, the plain registration entry is used, so the
			// dependent entry never receives empty arrays.
			if (dependencies.Count > 0) {
				// The three arrays are parallel: index i of each array describes dependency i.
				// Their shared length is passed as the final count argument.
				string[] dependencyMethods = new string[dependencies.Count];
				// For example, two dependencies ("A", type X, argument 0) and ("B", type Y,
				// argument 1) give the arrays {"A","B"}, {X,Y} and {0,1} with a count of 2.
				CxxDataType[] dependencyResultTypes = new CxxDataType[dependencies.Count];
				int[] dependencyArgIndices = new int[dependencies.Count];
				// dependencies is read by index, so an IList with fast indexing keeps this loop
				// linear in the dependency count.
				for (int i = 0; i < dependencies.Count; i++) {
					dependencyMethods[i] = dependencies[i].MethodName;
					dependencyResultTypes[i] = dependencies[i].ResultType;
					dependencyArgIndices[i] = dependencies[i].ArgumentIndex;
				}
				// dependencies.Count is read again here. The list must not change between building
				// the arrays and this call, or the count passed could differ from the array
				// lengths.
				Helper.SafeExecute(() => {
					RegisterExternalDependentIterativeAggregationOp_(session.Pointer, operatorType, resultType, functionPointer, dependencyMethods, dependencyResultTypes, dependencyArgIndices, dependencies.Count);
				});
			}
			else {
				// The plain entry takes no dependency arguments at all, not even a count of zero.
				Helper.SafeExecute(() => {
					RegisterExternalIterativeAggregationOp_(session.Pointer, operatorType, resultType, functionPointer);
				});
			}
		}

		public void RegisterExternalSortedAggregationOp(SessionHandle session, string operatorType, CxxDataType argumentType, CxxDataType resultType, System.Collections.Generic.IList<CxxAggregationDependency> dependencies, SortedAggregationOpWorker worker) {
			// readerPtr is wrapped in a single ReaderHandle. valueCount reaches worker unchanged,
			// alongside the converted dependency readers and the writer.
			SortedAggregationOpWorkerImpl impl = (readerPtr, valueCount, dependencyPtr, dependencyLength, writerPtr, propertiesPtr) => {
				// The sorted worker receives a single reader together with valueCount, rather than
				// a reader array. Its properties come from ConvertProperties as a single value,
				// not from an array conversion.
				return worker(new ReaderHandle(readerPtr), valueCount, ConvertReaderArray(dependencyPtr, dependencyLength), new WriterHandle(writerPtr), ConvertProperties(propertiesPtr));
			};
			// ensure the delegate will live forever, the native layer doesn't inform us when it is done using it
			lock (delegates) {
				// Same lifetime rule as in the other registrations: the list reference keeps the
				// sorted adapter and its function pointer alive.
				delegates.Add(impl);
			}
			// Taken after the delegate is stored, for the same reason as in the other registration
			// methods.
			IntPtr functionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(impl);

			// With no dependencies, the else branch registers through the plain sorted entry
			// instead.
			if (dependencies.Count > 0) {
				// The arrays are built the same way as in the iterative registration above. The
				// dependent sorted entry also receives argumentType before resultType.
				string[] dependencyMethods = new string[dependencies.Count];
				// Parallel to dependencyMethods: entry i holds the result type of dependency i.
				CxxDataType[] dependencyResultTypes = new CxxDataType[dependencies.Count];
				int[] dependencyArgIndices = new int[dependencies.Count];
				// Copies each dependency's name, result type and argument index into the three
				// arrays in list order.
				for (int i = 0; i < dependencies.Count; i++) {
					dependencyMethods[i] = dependencies[i].MethodName;
					dependencyResultTypes[i] = dependencies[i].ResultType;
					dependencyArgIndices[i] = dependencies[i].ArgumentIndex;
				}
				// argumentType comes before resultType here, matching the order in the extern
				// declaration for this entry.
				Helper.SafeExecute(() => {
					RegisterExternalDependentSortedAggregationOp_(session.Pointer, operatorType, argumentType, resultType, functionPointer, dependencyMethods, dependencyResultTypes, dependencyArgIndices, dependencies.Count);
				});
			}
			else {
				// The plain sorted entry still takes both argumentType and resultType, but no
				// dependency arrays.
				Helper.SafeExecute(() => {
					RegisterExternalSortedAggregationOp_(session.Pointer, operatorType, argumentType, resultType, functionPointer);
				});
			}
		}

		public void RegisterExternalDependentAggregationOp(SessionHandle session, string operatorType, CxxDataType resultType, System.Collections.Generic.IList<CxxAggregationDependency> dependencies, RowOpWorker worker) {
			// This adapter has the same shape as the one in RegisterExternalRowOp: converted
			// readers and a WriterHandle, with worker's result passed back to the engine.
			RowOpWorkerImpl impl = (readersPtr, readersLength, writer) => {
				return worker(ConvertReaderArray(readersPtr, readersLength), new WriterHandle(writer));
			};
			// ensure the delegate will live forever, the native layer doesn't inform us when it is done using it
			lock (delegates) {
				// Kept in the shared list for the same reason as in the other registrations.
				delegates.Add(impl);
			}
			// The function pointer is valid as long as the adapter stays in delegates.
			IntPtr functionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(impl);

			// Unlike the iterative and sorted variants, this method always uses the dependent
			// entry. An empty dependencies list reaches the native layer as zero-length arrays
			// with a count of 0.
			string[] dependencyMethods = new string[dependencies.Count];
			// Entry i of the result-type array matches entry i of dependencyMethods.
			CxxDataType[] dependencyResultTypes = new CxxDataType[dependencies.Count];
			int[] dependencyArgIndices = new int[dependencies.Count];
			// An empty list skips this loop, which leaves the three arrays at length 0.
			for (int i = 0; i < dependencies.Count; i++) {
				dependencyMethods[i] = dependencies[i].MethodName;
				dependencyResultTypes[i] = dependencies[i].ResultType;
				dependencyArgIndices[i] = dependencies[i].ArgumentIndex;
			}
			// The count passed is dependencies.Count, which matches the length of each array built
			// above.
			Helper.SafeExecute(() => {
				RegisterExternalDependentAggregationOp_(session.Pointer, operatorType, resultType, functionPointer, dependencyMethods, dependencyResultTypes, dependencyArgIndices, dependencies.Count);
			});
		}

		/// <summary>
		/// Returns the count the native reader reports as available, unchanged.
		/// </summary>
		public UInt64 ReaderAvailable(ReaderHandle reader) {
			return Helper.SafeExecute(() => {
				return ReaderAvailable_(reader.Pointer);
			});
		}

		/// <summary>
		/// Returns the reader's end-of-stream flag. It crosses as a one-byte bool.
		/// </summary>
		public bool ReaderIsEndOfStream(ReaderHandle reader) {
			return Helper.SafeExecute(() => {
				return ReaderIsEndOfStream_(reader.Pointer);
			});
		}


		/// <summary>
		/// data and validFlags are filled by the native side and must each hold at least count
		/// entries. index selects which reader column to read.
		/// </summary>
		public void ReaderReadInt(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] int[] data, [System.Runtime.InteropServices.Out] bool[] validFlags, UInt64 count) {
			// data is a blittable int array, so it is pinned and filled in place. validFlags is
			// converted through a temporary array of 4-byte BOOLs and copied back after the call
			// because of its Out marking.
			Helper.SafeExecute(() => {
				ReaderReadInt_(reader.Pointer, index, data, validFlags, count);
			});
		}

		public void ReaderReadBool(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] bool[] data, [System.Runtime.InteropServices.Out] bool[] validFlags, UInt64 count) {
			// data and validFlags are both bool arrays marshaled as 4-byte BOOLs, so each is
			// copied back element by element after the native call.
			Helper.SafeExecute(() => {
				ReaderReadBool_(reader.Pointer, index, data, validFlags, count);
			});
		}

		public void ReaderReadDouble(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] double[] data, [System.Runtime.InteropServices.Out] bool[] validFlags, UInt64 count) {
			// Same pattern as ReaderReadInt, with 8-byte doubles in data.
			Helper.SafeExecute(() => {
				ReaderReadDouble_(reader.Pointer, index, data, validFlags, count);
			});
		}

		public void ReaderReadDecimal(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] DecimalStruct[] data, [System.Runtime.InteropServices.Out] bool[] validFlags, UInt64 count) {
			// DecimalStruct elements are passed in their marshaled struct layout. data must hold
			// at least count of them.
			Helper.SafeExecute(() => {
				ReaderReadDecimal_(reader.Pointer, index, data, validFlags, count);
			});
		}

		public void ReaderReadFloat(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] float[] data, [System.Runtime.InteropServices.Out] bool[] validFlags, UInt64 count) {
			// Same pattern as ReaderReadInt, with 4-byte floats in data.
			Helper.SafeExecute(() => {
				ReaderReadFloat_(reader.Pointer, index, data, validFlags, count);
			});
		}

		public void ReaderReadLong(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] Int64[] data, [System.Runtime.InteropServices.Out] bool[] validFlags, UInt64 count) {
			// Same pattern as ReaderReadInt, with Int64 values in data.
			Helper.SafeExecute(() => {
				ReaderReadLong_(reader.Pointer, index, data, validFlags, count);
			});
		}

		/// <summary>
		/// lengths has no Out marking, but a uint array is blittable and is pinned during the call,
		/// so the lengths the native side writes are still visible afterwards.
		/// </summary>
		public void ReaderReadStringFrom(ReaderHandle reader, UInt64 index, UInt32[] lengths, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] bool[] validFlags,
				[System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] string?[] data, UInt64 startRow, UInt64 count) {
			// For example, startRow 2 and count 3 touch indices 2, 3 and 4, so lengths, validFlags
			// and data each need at least 5 entries. Indices 0 and 1 are left as they were.
			Helper.SafeExecute(() => {
				// This first pass only reports lengths and validity into lengths and validFlags.
				// Both arrays are indexed by absolute row, from startRow to startRow + count - 1,
				// so they must be at least startRow + count long.
				ReaderGetStringLengthFrom_(reader.Pointer, index, lengths, validFlags, startRow, count);
			});

			// The RowSequence.ReadStringFrom method expects string objects with matching lengths to have been allocated by the caller.
			// This seems to be the most optimal way of allocating strings to P/Invoke, since using an array of StringBuilder objects
			// for example would produce an array of individually pinned StringBuilders, creating quite a bit of overhead
			for (UInt64 i = startRow; i < (count + startRow); i++) {
				// Each slot gets a placeholder string of exactly the native length, so the native
				// side can fill the string buffers in place. Rows whose valid flag is false become
				// null and get no allocation. For example, lengths {3, 0} with flags {true, true}
				// give "000" and "", which are distinct from a null slot.
				data[i] = validFlags[i] ? new string('0', (int)lengths[i]) : null;
			}

			// This second call must come after the placeholders are allocated, because it fills
			// the strings that the loop above created at the same absolute indices.
			Helper.SafeExecute(() => {
				// data is marshaled In and Out, so the strings the native side produces come back
				// into the same slots. The null slots for invalid rows are sent as null pointers.
				ReaderReadStringFrom_(reader.Pointer, index, data, startRow, count);
			});
		}

		/// <summary>
		/// Writes count offsets for the column at index into offsets. A ulong array is blittable,
		/// so it is filled in place.
		/// </summary>
		public void ReaderReadStringOffsets(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] UInt64[] offsets, UInt64 count) {
			Helper.SafeExecute(() => {
				ReaderReadStringOffsets_(reader.Pointer, index, offsets, count);
			});
		}

		/// <summary>
		/// Same shape as ReaderReadStringOffsets, for blob columns.
		/// </summary>
		public void ReaderReadBlobOffsets(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] UInt64[] offsets, UInt64 count) {
			Helper.SafeExecute(() => {
				ReaderReadBlobOffsets_(reader.Pointer, index, offsets, count);
			});
		}

		/// <summary>
		/// Declared unsafe because the native result is read through a byte pointer.
		/// </summary>
		public unsafe string? ReaderReadStringFromOffset(ReaderHandle reader, UInt64 index, UInt64 offset) {
			return Helper.SafeExecute(() => {
				// BytesAndLength is returned by value. Its Bytes pointer refers to memory held by
				// the native side.
				var result = ReaderReadStringUtf8FromOffset_(reader.Pointer, index, offset);
				// The native result is decoded as UTF-8 without a BOM, using result.Length bytes.
				// The length is cast to int, so values above int.MaxValue cannot be decoded here.
				return utf8EncodingWithoutBom.GetString((byte*)result.Bytes, (int)result.Length);
			});
		}

		/// <summary>
		/// T is whatever factory builds from the blob bytes. Exceptions thrown by factory are not
		/// among the three types SafeExecute maps, so they pass through unchanged.
		/// </summary>
		public unsafe T? ReaderCreateFromBlobOffset<T>(ReaderHandle reader, UInt64 index, UInt64 offset, Func<Stream, T?> factory) {
			return Helper.SafeExecute(() => {
				// The blob is located by column index and byte offset, and comes back as a pointer
				// and length pair.
				var result = ReaderReadBlobFromOffset_(reader.Pointer, index, offset);
				// The stream wraps native memory directly and is disposed once factory returns.
				// factory must finish reading before it returns and must not keep the stream
				// afterwards.
				using (var stream = new UnmanagedMemoryStream((byte*)result.Bytes, (long)result.Length)) {
					// A stream built from a byte pointer and a length is read-only, so factory can
					// read the blob but cannot write through the stream.
					return factory(stream);
				}
			});
		}

		/// <summary>
		/// Values come back as raw Int64, and what they encode is set by the native side.
		/// validFlags follows the same 4-byte BOOL copy-back as in the other reads.
		/// </summary>
		public void ReaderReadTimeSpan(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] Int64[] data, [System.Runtime.InteropServices.Out] bool[] validFlags, UInt64 count) {
			Helper.SafeExecute(() => {
				ReaderReadTimeSpan_(reader.Pointer, index, data, validFlags, count);
			});
		}
		/// <summary>
		/// Same layout as ReaderReadTimeSpan: Int64 values with a validity array.
		/// </summary>
		public void ReaderReadTime(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] Int64[] data, [System.Runtime.InteropServices.Out] bool[] validFlags, UInt64 count) {
			Helper.SafeExecute(() => {
				ReaderReadTime_(reader.Pointer, index, data, validFlags, count);
			});
		}

		/// <summary>
		/// Same layout as ReaderReadTimeSpan, for date columns.
		/// </summary>
		public void ReaderReadDate(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] Int64[] data, [System.Runtime.InteropServices.Out] bool[] validFlags, UInt64 count) {
			Helper.SafeExecute(() => {
				ReaderReadDate_(reader.Pointer, index, data, validFlags, count);
			});
		}

		/// <summary>
		/// Same layout as ReaderReadTimeSpan, for date and time columns.
		/// </summary>
		public void ReaderReadDateTime(ReaderHandle reader, UInt64 index, [System.Runtime.InteropServices.Out] Int64[] data, [System.Runtime.InteropServices.Out] bool[] validFlags, UInt64 count) {
			Helper.SafeExecute(() => {
				ReaderReadDateTime_(reader.Pointer, index, data, validFlags, count);
			});
		}

		/// <summary>
		/// Returns the reader's cursor count exactly as the engine reports it.
		/// </summary>
		public UInt64 ReaderCursorCount(ReaderHandle reader) {
			return Helper.SafeExecute(() => {
				return ReaderCursorCount_(reader.Pointer);
			});
		}

		/// <summary>
		/// Moves the native reader forward by count, with no range check on the managed side.
		/// </summary>
		public void ReaderAdvance(ReaderHandle reader, UInt64 count) {
			Helper.SafeExecute(() => {
				ReaderAdvance_(reader.Pointer, count);
			});
		}

		/// <summary>
		/// Returns the data type of the column at index within this reader.
		/// </summary>
		public CxxDataType ReaderGetDataType(ReaderHandle reader, UInt64 index) {
			return Helper.SafeExecute(() => {
				return ReaderGetDataType_(reader.Pointer, index);
			});
		}

		/// <summary>
		/// Returns the count the native writer reports as available.
		/// </summary>
		public UInt64 WriterAvailable(WriterHandle writer) {
			return Helper.SafeExecute(() => {
				return WriterAvailable_(writer.Pointer);
			});
		}

		/// <summary>
		/// Returns the writer's end-of-stream flag, marshaled as a one-byte bool.
		/// </summary>
		public bool WriterIsEndOfStream(WriterHandle writer) {
			return Helper.SafeExecute(() => {
				return WriterIsEndOfStream_(writer.Pointer);
			});
		}

		/// <summary>
		/// Marks the writer's stream as ended. Once this returns, WriterIsEndOfStream is the call
		/// to read that state back.
		/// </summary>
		public void WriterSetEndOfStream(WriterHandle writer) {
			Helper.SafeExecute(() => {
				WriterSetEndOfStream_(writer.Pointer);
			});
		}

		/// <summary>
		/// The OnlyValid writers take no validity array, so every one of the count values is
		/// written as valid.
		/// </summary>
		public void WriterWriteIntOnlyValid(WriterHandle writer, UInt64 index, int[] data, UInt64 count) {
			// The int array is blittable, so it is pinned and read directly by the native side.
			Helper.SafeExecute(() => {
				WriterWriteIntOnlyValid_(writer.Pointer, index, data, count);
			});
		}

		/// <summary>
		/// valid is converted to 4-byte BOOLs on the way in. It has no Out marking, so the native
		/// side's view of it is never copied back.
		/// </summary>
		public void WriterWriteInt(WriterHandle writer, UInt64 index, int[] data, bool[] valid, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteInt_(writer.Pointer, index, data, valid, count);
			});
		}

		/// <summary>
		/// Both bool arrays are converted to 4-byte BOOL arrays before the call. data holds the
		/// values and valid holds their validity.
		/// </summary>
		public void WriterWriteBool(WriterHandle writer, UInt64 index, bool[] data, bool[] valid, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteBool_(writer.Pointer, index, data, valid, count);
			});
		}

		/// <summary>
		/// data is converted to 4-byte BOOLs, and there is no validity array for this variant.
		/// </summary>
		public void WriterWriteBoolOnlyValid(WriterHandle writer, UInt64 index, bool[] data, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteBoolOnlyValid_(writer.Pointer, index, data, count);
			});
		}

		/// <summary>
		/// data holds packed bits in UInt32 words. count is passed through unchanged, and the word
		/// length needed for it is set by the native side.
		/// </summary>
		public void WriterWriteBitVector(WriterHandle writer, UInt64 index, UInt32[] data, UInt64 count) {
			// The uint array is pinned and passed as is. No bool conversion happens, unlike
			// WriterWriteBool.
			Helper.SafeExecute(() => {
				WriterWriteBitVector_(writer.Pointer, index, data, count);
			});
		}

		/// <summary>
		/// A single value is repeated across count rows, so no managed array is needed.
		/// </summary>
		public void WriterWriteConstantBoolAsBitVector(WriterHandle writer, UInt64 index, bool value, UInt64 count) {
			// value crosses as a one-byte bool, and the native side repeats it for count rows.
			Helper.SafeExecute(() => {
				WriterWriteConstantBoolAsBitVector_(writer.Pointer, index, value, count);
			});
		}

		/// <summary>
		/// Takes no validity array. The double array is pinned and passed directly.
		/// </summary>
		public void WriterWriteDouble(WriterHandle writer, UInt64 index, double[] data, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteDouble_(writer.Pointer, index, data, count);
			});
		}

		/// <summary>
		/// DecimalStruct values travel with a 4-byte BOOL validity array, as in the other writes
		/// that take validity.
		/// </summary>
		public void WriterWriteDecimal(WriterHandle writer, UInt64 index, DecimalStruct[] data, bool[] valid, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteDecimal_(writer.Pointer, index, data, valid, count);
			});
		}

		/// <summary>
		/// Same as WriterWriteDecimal without the validity array.
		/// </summary>
		public void WriterWriteDecimalOnlyValid(WriterHandle writer, UInt64 index, DecimalStruct[] data, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteDecimalOnlyValid_(writer.Pointer, index, data, count);
			});
		}

		/// <summary>
		/// Takes no validity array. The float array is pinned and passed directly.
		/// </summary>
		public void WriterWriteFloat(WriterHandle writer, UInt64 index, float[] data, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteFloat_(writer.Pointer, index, data, count);
			});
		}

		/// <summary>
		/// Int64 values with a validity array converted to 4-byte BOOLs.
		/// </summary>
		public void WriterWriteLong(WriterHandle writer, UInt64 index, Int64[] data, bool[] valid, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteLong_(writer.Pointer, index, data, valid, count);
			});
		}

		/// <summary>
		/// Int64 values without a validity array.
		/// </summary>
		public void WriterWriteLongOnlyValid(WriterHandle writer, UInt64 index, Int64[] data, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteLongOnlyValid_(writer.Pointer, index, data, count);
			});
		}

		/// <summary>
		/// data and lengths are parallel arrays, with entry i of lengths giving the length for
		/// string i. Strings are marshaled as UTF-16 because the extern uses CharSet.Unicode.
		/// </summary>
		public void WriterWriteString(
				WriterHandle writer,
				UInt64 index,
				string[] data,
				UInt32[] lengths,
				UInt64 count) {
			// No validity array is passed to this entry, which takes only the strings and their
			// lengths.
			Helper.SafeExecute(() => {
				WriterWriteString_(writer.Pointer, index, data, lengths, count);
			});
		}

		/// <summary>
		/// Same argument shape as WriterWriteString, but it goes to the OnlyValid entry.
		/// </summary>
		public void WriterWriteStringOnlyValid(
				WriterHandle writer,
				UInt64 index,
				string[] data,
				UInt32[] lengths,
				UInt64 count) {
			// The strings and lengths are sent as they are, with no managed-side check that the
			// lengths match the strings.
			Helper.SafeExecute(() => {
				WriterWriteStringOnlyValid_(writer.Pointer, index, data, lengths, count);
			});
		}

		/// <summary>
		/// The computed offsets are written into dest, one per string, so dest must hold at least
		/// count entries.
		/// </summary>
		public void WriterGetStringOffsets(
				WriterHandle writer,
				UInt64 index,
				string[] data,
				UInt32[] lengths,
				[System.Runtime.InteropServices.Out] UInt64[] dest,
				UInt64 count) {
			// dest is a blittable ulong array marked Out, so the native side writes into the
			// pinned managed array.
			Helper.SafeExecute(() => {
				WriterGetStringOffsets_(writer.Pointer, index, data, lengths, dest, count);
			});
		}

		/// <summary>
		/// Writes count offsets for the column at index. The offsets array is pinned and read
		/// directly.
		/// </summary>
		public void WriterWriteStringOffsets(WriterHandle writer, UInt64 index, UInt64[] offsets, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteStringOffsets_(writer.Pointer, index, offsets, count);
			});
		}

		/// <summary>
		/// offset and length are forwarded to the native side unchanged. data must be large enough
		/// for whatever range the native side reads from them.
		/// </summary>
		public void WriterWriteBinary(WriterHandle writer, UInt64 index, byte[] data, UInt32 length, UInt64 offset) {
			// The byte array is pinned and passed with its length and offset, and no managed-side
			// bounds check is made.
			Helper.SafeExecute(() => {
				WriterWriteBinary_(writer.Pointer, index, data, length, offset);
			});
		}

		/// <summary>
		/// Int64 time values with a 4-byte BOOL validity array.
		/// </summary>
		public void WriterWriteTime(WriterHandle writer, UInt64 index, Int64[] data, bool[] valid, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteTime_(writer.Pointer, index, data, valid, count);
			});
		}
		/// <summary>
		/// Int64 time values without a validity array.
		/// </summary>
		public void WriterWriteTimeOnlyValid(WriterHandle writer, UInt64 index, Int64[] data, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteTimeOnlyValid_(writer.Pointer, index, data, count);
			});
		}

		/// <summary>
		/// Int64 date values with a 4-byte BOOL validity array.
		/// </summary>
		public void WriterWriteDate(WriterHandle writer, UInt64 index, Int64[] data, bool[] valid, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteDate_(writer.Pointer, index, data, valid, count);
			});
		}

		/// <summary>
		/// Int64 date and time values with a 4-byte BOOL validity array.
		/// </summary>
		public void WriterWriteDateTime(WriterHandle writer, UInt64 index, Int64[] data, bool[] valid, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteDateTime_(writer.Pointer, index, data, valid, count);
			});
		}

		/// <summary>
		/// Int64 time span values with a 4-byte BOOL validity array.
		/// </summary>
		public void WriterWriteTimeSpan(WriterHandle writer, UInt64 index, Int64[] data, bool[] valid, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteTimeSpan_(writer.Pointer, index, data, valid, count);
			});
		}

		/// <summary>
		/// Int64 date values without a validity array.
		/// </summary>
		public void WriterWriteDateOnlyValid(WriterHandle writer, UInt64 index, Int64[] data, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteDateOnlyValid_(writer.Pointer, index, data, count);
			});
		}

		/// <summary>
		/// Int64 date and time values without a validity array.
		/// </summary>
		public void WriterWriteDateTimeOnlyValid(WriterHandle writer, UInt64 index, Int64[] data, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteDateTimeOnlyValid_(writer.Pointer, index, data, count);
			});
		}

		/// <summary>
		/// Int64 time span values without a validity array.
		/// </summary>
		public void WriterWriteTimeSpanOnlyValid(WriterHandle writer, UInt64 index, Int64[] data, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterWriteTimeSpanOnlyValid_(writer.Pointer, index, data, count);
			});
		}

		/// <summary>
		/// Returns the writer's cursor count as reported by the engine.
		/// </summary>
		public UInt64 WriterCursorCount(WriterHandle writer) {
			return Helper.SafeExecute(() => {
				return WriterCursorCount_(writer.Pointer);
			});
		}

		/// <summary>
		/// Moves the native writer forward by count.
		/// </summary>
		public void WriterAdvance(WriterHandle writer, UInt64 count) {
			Helper.SafeExecute(() => {
				WriterAdvance_(writer.Pointer, count);
			});
		}

		/// <summary>
		/// Returns the data type of the column at index within this writer.
		/// </summary>
		public CxxDataType WriterGetDataType(WriterHandle writer, UInt64 index) {
			return Helper.SafeExecute(() => {
				return WriterGetDataType_(writer.Pointer, index);
			});
		}

		/// <summary>
		/// Takes a CxxSession rather than a SessionHandle, because the progress adapter needs the
		/// session to build each CxxTableBuilder.
		/// </summary>
		public TableHandle ImportSbdf(CxxSession session, FileHandle fileHandle, PartialTableCallback? partialTableCallback, bool useFasterWipImplementation) {
			// Stays Zero unless a callback is supplied, and Zero is what the native import
			// receives in that case.
			IntPtr callbackPtr = IntPtr.Zero;
			// This adapter is not added to delegates, unlike the operator adapters. Its lifetime
			// is bounded by the import call through GC.KeepAlive.
			PartialTableCallbackImpl? impl = null;
			if (partialTableCallback != null) {
				// The native builder pointer is wrapped with false as the second
				// TableBuilderHandle argument, and a new CxxTableBuilder is made on every progress
				// report. rowsRead is passed through unchanged.
				impl = (rowsRead, tableBuilder) => {
					// The callback runs during the native import, so any exception it throws
					// leaves through native frames.
					partialTableCallback(rowsRead, new CxxTableBuilder(session, new TableBuilderHandle(tableBuilder, false)));
				};
				// The pointer is taken while impl is a live local, and it is only used for the
				// duration of the import call below.
				callbackPtr = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(impl);
			}

			// The callback pointer is Zero when no partialTableCallback was given. Either import
			// path receives the same session, file and callback pointer, and
			// useFasterWipImplementation selects only which native entry is called.
			IntPtr table = Helper.SafeExecute(() => {
				// Both entries take the same three pointers, so switching
				// useFasterWipImplementation changes only which native import runs.
				return useFasterWipImplementation ? ImportSbdfImproved_(session.Handle.Pointer, fileHandle.Pointer, callbackPtr) : ImportSbdf_(session.Handle.Pointer, fileHandle.Pointer, callbackPtr);
			});
			// ensure the delegate will live until native code is done with it
			GC.KeepAlive(impl);

			// The native result is wrapped as it is, with no Zero check, unlike
			// ColumnManagerMakeStrongTable.
			return new TableHandle(table);
		}

		#region Native declarations.

		// Arrays of bool cross as 4-byte BOOLs (ArraySubType Bool): Mono marshals bool[] so whatever
		// ArraySubType says, so this is the one layout both runtimes agree on.

		[DllImport(DllName, EntryPoint = "LogManagerSetLogLevel", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool LogManagerSetLogLevel_(string key, CxxLogLevel logLevel);

		/// <summary>
		/// All the externs below use Cdecl and CharSet.Unicode, so string arguments cross as
		/// UTF-16, and each bool return is marked as a one-byte value.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ColumnManagerGetTableCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern UInt64 ColumnManagerGetTableCount_(IntPtr session);

		[DllImport(DllName, EntryPoint = "ColumnManagerGetTableFromId", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr ColumnManagerGetTableFromId_(IntPtr session, string tableId);

		/// <summary>
		/// The StringBuilder is passed as a writable wide-character buffer whose size is its
		/// capacity.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ColumnManagerAddColumnCopyToTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ColumnManagerAddColumnCopyToTable_(IntPtr session, string columnId, IntPtr tableHandle, StringBuilder sb);

		[DllImport(DllName, EntryPoint = "ColumnManagerRemoveColumn", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ColumnManagerRemoveColumn_(IntPtr session, string columnId);

		/// <summary>
		/// columnsToIgnore crosses as an array of wide-string pointers, and its element count is
		/// passed separately as columnsToIgnoreLength.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ColumnManagerReadTableFromZip", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr ColumnManagerReadTableFromZip_(IntPtr session, IntPtr file, CxxReadTableSettings settings, string entry, string[] columnsToIgnore, ulong columnsToIgnoreLength);

		[DllImport(DllName, EntryPoint = "ColumnManagerRemoveTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ColumnManagerRemoveTable_(IntPtr session, string tableId);

		[DllImport(DllName, EntryPoint = "ColumnManagerColumnExists", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ColumnManagerColumnExists_(IntPtr session, string columnId);

		[DllImport(DllName, EntryPoint = "ColumnManagerMakeWeakTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ColumnManagerMakeWeakTable_(IntPtr session, IntPtr handle);

		[DllImport(DllName, EntryPoint = "ColumnManagerMakeStrongTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr ColumnManagerMakeStrongTable_(IntPtr session, string tableId);

		[DllImport(DllName, EntryPoint = "ColumnManagerRemoveWeakTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ColumnManagerRemoveWeakTable_(IntPtr session, string tableId);

		[DllImport(DllName, EntryPoint = "ColumnManagerCloneTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr ColumnManagerCloneTable_(IntPtr session, string tableId);

		[DllImport(DllName, EntryPoint = "ColumnManagerCloneColumn", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ColumnManagerCloneColumn_(IntPtr session, string columnId);

		/// <summary>
		/// comparer and formatter are plain IntPtr values, so the marshaler does nothing to keep
		/// the native objects alive.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ColumnManagerSortColumnValues", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ColumnManagerSortColumnValues_(IntPtr session, string columnId, IntPtr comparer, IntPtr formatter, [MarshalAs(UnmanagedType.U1)] bool background);

		[DllImport(DllName, EntryPoint = "ColumnManagerReindexColumn", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ColumnManagerReindexColumn_(IntPtr session, string columnId, [MarshalAs(UnmanagedType.U1)] bool background);

		/// <summary>
		/// includeFreeColumns crosses as a one-byte bool.
		/// </summary>
		[DllImport(DllName, EntryPoint = "WriteTableSettingsCreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr WriteTableSettingsCreate_(string tableId, [MarshalAs(UnmanagedType.U1)] bool includeFreeColumns);

		[DllImport(DllName, EntryPoint = "WriteTableSettingsDestroy", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriteTableSettingsDestroy_(IntPtr handle);

		[DllImport(DllName, EntryPoint = "WriteTableSettingsIncludeColumn", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriteTableSettingsIncludeColumn_(IntPtr handle, string columnId);

		[DllImport(DllName, EntryPoint = "WriteTableSettingsWriteToZip", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriteTableSettingsWriteToZip_(IntPtr sessionHandle, IntPtr writeTableSettingsHandle, IntPtr file, string entry);

		[DllImport(DllName, EntryPoint = "ColumnGetRowCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern UInt64 ColumnGetRowCount_(IntPtr session, string columnId);

		[DllImport(DllName, EntryPoint = "ColumnGuessMemorySize", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern UInt64 ColumnGuessMemorySize_(IntPtr session, string columnId);

		[DllImport(DllName, EntryPoint = "DataTableGetColumnCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern UInt64 DataTableGetColumnCount_(IntPtr table);

		[DllImport(DllName, EntryPoint = "DataTableGuessMemorySize", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern UInt64 DataTableGuessMemorySize_(IntPtr table);

		/// <summary>
		/// index is a ulong, and sb must have room for the id the native side writes.
		/// </summary>
		[DllImport(DllName, EntryPoint = "DataTableGetColumnFromIndex", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool DataTableGetColumnFromIndex_(IntPtr table, ulong index, StringBuilder sb);

		[DllImport(DllName, EntryPoint = "DataTableIsCorrupt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool DataTableIsCorrupt_(IntPtr session, IntPtr table);

		[DllImport(DllName, EntryPoint = "RegisterExternalRowOp", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void RegisterExternalRowOp_(IntPtr session, string operatorType, CxxDataType resultType, IntPtr functionPointer);

		[DllImport(DllName, EntryPoint = "RegisterExternalColumnOp", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void RegisterExternalColumnOp_(IntPtr session, string operatorType, CxxDataType resultType, IntPtr functionPointer);

		/// <summary>
		/// The dependency count is a 32-bit int here, while most other counts in this class are
		/// 64-bit.
		/// </summary>
		[DllImport(DllName, EntryPoint = "RegisterExternalDependentIterativeAggregationOp", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void RegisterExternalDependentIterativeAggregationOp_(IntPtr session, string operatorType, CxxDataType resultType, IntPtr functionPointer, string[] dependencyMethods, CxxDataType[] dependencyResultTypes, int[] dependencyArgIndices, int dependencies);

		[DllImport(DllName, EntryPoint = "RegisterExternalIterativeAggregationOp", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void RegisterExternalIterativeAggregationOp_(IntPtr session, string operatorType, CxxDataType resultType, IntPtr functionPointer);

		/// <summary>
		/// argumentType precedes resultType, and the count is a 32-bit int, as in the other
		/// dependent entries.
		/// </summary>
		[DllImport(DllName, EntryPoint = "RegisterExternalDependentSortedAggregationOp", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void RegisterExternalDependentSortedAggregationOp_(IntPtr session, string operatorType, CxxDataType argumentType, CxxDataType resultType, IntPtr functionPointer, string[] dependencyMethods, CxxDataType[] dependencyResultTypes, int[] dependencyArgIndices, int dependencies);

		[DllImport(DllName, EntryPoint = "RegisterExternalSortedAggregationOp", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void RegisterExternalSortedAggregationOp_(IntPtr session, string operatorType, CxxDataType argumentType, CxxDataType resultType, IntPtr functionPointer);

		[DllImport(DllName, EntryPoint = "RegisterExternalDependentAggregationOp", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void RegisterExternalDependentAggregationOp_(IntPtr session, string operatorType, CxxDataType resultType, IntPtr functionPointer, string[] dependencyMethods, CxxDataType[] dependencyResultTypes, int[] dependencyArgIndices, int dependencies);

		[DllImport(DllName, EntryPoint = "ReaderAvailable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern UInt64 ReaderAvailable_(IntPtr reader);

		[DllImport(DllName, EntryPoint = "ReaderIsEndOfStream", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool ReaderIsEndOfStream_(IntPtr reader);

		[DllImport(DllName, EntryPoint = "ReaderReadInt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadInt_(IntPtr reader, ulong index, [Out] int[] data, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] validFlags, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderReadBool", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadBool_(IntPtr reader, ulong index, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] data, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] validFlags, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderReadDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadDouble_(IntPtr reader, ulong index, [Out] double[] data, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] validFlags, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderReadDecimal", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadDecimal_(IntPtr reader, ulong index, [Out] DecimalStruct[] data, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] validFlags, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderReadFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadFloat_(IntPtr reader, ulong index, [Out] float[] data, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] validFlags, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderReadLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadLong_(IntPtr reader, ulong index, [Out] long[] data, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] validFlags, ulong count);

		/// <summary>
		/// lengths is a blittable uint array with no Out marking, and it is filled through pinning.
		/// validFlags is marked Out and copied back as 4-byte BOOLs.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ReaderGetStringLengthFrom", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderGetStringLengthFrom_(IntPtr reader, ulong index, uint[] lengths, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] validFlags, ulong startRow, ulong count);

		/// <summary>
		/// The string array is marked In and Out, so the marshaler sends the placeholder strings
		/// and copies back the strings present after the call.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ReaderReadStringFrom", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadStringFrom_(IntPtr reader, ulong index, [In, Out] string[] data, ulong startRow, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderReadStringOffsets", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadStringOffsets_(IntPtr reader, ulong index, [Out] ulong[] offsets, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderReadBlobOffsets", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadBlobOffsets_(IntPtr reader, ulong index, [Out] ulong[] offsets, ulong count);

		/// <summary>
		/// Returns the BytesAndLength struct by value, which the wrapper decodes as UTF-8.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ReaderReadStringUtf8FromOffset", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern BytesAndLength ReaderReadStringUtf8FromOffset_(IntPtr reader, ulong index, ulong offset);

		/// <summary>
		/// Same return shape as the string read. The wrapper wraps the bytes in an
		/// UnmanagedMemoryStream.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ReaderReadBlobFromOffset", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern BytesAndLength ReaderReadBlobFromOffset_(IntPtr reader, ulong index, ulong offset);

		[DllImport(DllName, EntryPoint = "ReaderReadTimeSpan", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadTimeSpan_(IntPtr reader, ulong index, [Out] long[] data, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] validFlags, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderReadTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadTime_(IntPtr reader, ulong index, [Out] long[] data, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] validFlags, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderReadDate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadDate_(IntPtr reader, ulong index, [Out] long[] data, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] validFlags, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderReadDateTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderReadDateTime_(IntPtr reader, ulong index, [Out] long[] data, [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] validFlags, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderCursorCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern UInt64 ReaderCursorCount_(IntPtr reader);

		[DllImport(DllName, EntryPoint = "ReaderAdvance", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void ReaderAdvance_(IntPtr reader, ulong count);

		[DllImport(DllName, EntryPoint = "ReaderGetDataType", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern CxxDataType ReaderGetDataType_(IntPtr reader, ulong index);

		[DllImport(DllName, EntryPoint = "WriterAvailable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern UInt64 WriterAvailable_(IntPtr writer);

		[DllImport(DllName, EntryPoint = "WriterIsEndOfStream", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool WriterIsEndOfStream_(IntPtr writer);

		[DllImport(DllName, EntryPoint = "WriterSetEndOfStream", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterSetEndOfStream_(IntPtr writer);

		[DllImport(DllName, EntryPoint = "WriterWriteIntOnlyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteIntOnlyValid_(IntPtr writer, ulong index, int[] data, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteInt", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteInt_(IntPtr writer, ulong index, int[] data, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] valid, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteBool", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteBool_(IntPtr writer, ulong index, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] data, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] valid, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteBoolOnlyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteBoolOnlyValid_(IntPtr writer, ulong index, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] data, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteBitVector", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteBitVector_(IntPtr writer, ulong index, uint[] data, ulong count);

		/// <summary>
		/// value crosses as a one-byte bool, like the other single bool parameters.
		/// </summary>
		[DllImport(DllName, EntryPoint = "WriterWriteConstantBoolAsBitVector", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteConstantBoolAsBitVector_(IntPtr writer, ulong index, [MarshalAs(UnmanagedType.U1)] bool value, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteDouble_(IntPtr writer, ulong index, double[] data, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteDecimal", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteDecimal_(IntPtr writer, ulong index, DecimalStruct[] data, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] valid, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteDecimalOnlyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteDecimalOnlyValid_(IntPtr writer, ulong index, DecimalStruct[] data, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteFloat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteFloat_(IntPtr writer, ulong index, float[] data, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteLong", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteLong_(IntPtr writer, ulong index, long[] data, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] valid, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteLongOnlyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteLongOnlyValid_(IntPtr writer, ulong index, long[] data, ulong count);

		/// <summary>
		/// data crosses as an array of wide-string pointers, and lengths as a pinned uint array.
		/// </summary>
		[DllImport(DllName, EntryPoint = "WriterWriteString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteString_(IntPtr writer, ulong index, string[] data, uint[] lengths, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteStringOnlyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteStringOnlyValid_(IntPtr writer, ulong index, string[] data, uint[] lengths, ulong count);

		/// <summary>
		/// dest is marked Out and is the only array this entry writes to.
		/// </summary>
		[DllImport(DllName, EntryPoint = "WriterGetStringOffsets", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterGetStringOffsets_(IntPtr writer, ulong index, string[] data, uint[] lengths, [Out] ulong[] dest, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteStringOffsets", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteStringOffsets_(IntPtr writer, ulong index, ulong[] offsets, ulong count);

		/// <summary>
		/// The byte array is pinned, and length and offset are passed as plain integers.
		/// </summary>
		[DllImport(DllName, EntryPoint = "WriterWriteBinary", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteBinary_(IntPtr writer, ulong index, byte[] data, uint length, ulong offset);

		[DllImport(DllName, EntryPoint = "WriterWriteTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteTime_(IntPtr writer, ulong index, long[] data, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] valid, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteTimeOnlyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteTimeOnlyValid_(IntPtr writer, ulong index, long[] data, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteDate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteDate_(IntPtr writer, ulong index, long[] data, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] valid, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteDateTime", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteDateTime_(IntPtr writer, ulong index, long[] data, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] valid, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteTimeSpan", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteTimeSpan_(IntPtr writer, ulong index, long[] data, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool)] bool[] valid, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteDateOnlyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteDateOnlyValid_(IntPtr writer, ulong index, long[] data, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteDateTimeOnlyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteDateTimeOnlyValid_(IntPtr writer, ulong index, long[] data, ulong count);

		[DllImport(DllName, EntryPoint = "WriterWriteTimeSpanOnlyValid", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterWriteTimeSpanOnlyValid_(IntPtr writer, ulong index, long[] data, ulong count);

		[DllImport(DllName, EntryPoint = "WriterCursorCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern UInt64 WriterCursorCount_(IntPtr writer);

		[DllImport(DllName, EntryPoint = "WriterAdvance", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern void WriterAdvance_(IntPtr writer, ulong count);

		[DllImport(DllName, EntryPoint = "WriterGetDataType", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern CxxDataType WriterGetDataType_(IntPtr writer, ulong index);

		/// <summary>
		/// Takes the same parameters as ImportSbdf_, so either entry can receive the same callback
		/// pointer.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ImportSbdfImproved", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr ImportSbdfImproved_(IntPtr handle, IntPtr fileHandle, IntPtr callbackPtr);

		/// <summary>
		/// The callback pointer may be Zero when no partial-table callback was given.
		/// </summary>
		[DllImport(DllName, EntryPoint = "ImportSbdf", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		private static extern IntPtr ImportSbdf_(IntPtr handle, IntPtr fileHandle, IntPtr callbackPtr);

		#endregion Native declarations.
	}
}
