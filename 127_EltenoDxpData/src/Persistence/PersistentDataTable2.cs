using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Cxx.Internal;
using Elteno.Dxp.Data.Properties;
using log4net;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Computations;
using System.Linq;

namespace Elteno.Dxp.Data.Persistence {	/// <summary>
	/// A serializable wrapper for a CxxDataTable.
	/// </summary>
	[Serializable, DoNotUseOutsideAssemblyAttribute, PersistenceVersion(12, 0)]
	internal class PersistentDataTable2 : ISerializable {
		/// <summary>
		/// Column wrappers in table order; when a corrupt table is rebuilt, the rebuilt column ids
		/// are matched to this list by position.
		/// </summary>
		private readonly List<PersistentDataColumn2> persistentColumns;
		/// <summary>
		/// Only values with a known data type, or lists of one, are kept here, so every entry can
		/// be written by the serializer.
		/// </summary>
		private readonly Dictionary<string, object> persistentResultProperties;
		private readonly CxxTableId tableId;
		/// <summary>
		/// The fields below are runtime-only: the archive name and size are filled when reading,
		/// and producerResult is set once the table is built or loaded.
		/// </summary>
		[NonSerialized]
		private readonly string zipArchiveNameForReading;
		[NonSerialized]
		private readonly long tableSize;
		[NonSerialized]
		private ProducerResult producerResult;

		/// <summary>
		/// Builds the wrapper from a live result; the table itself is not written here but later,
		/// by a deferred zip operation.
		/// </summary>
		public PersistentDataTable2(ProducerResult producerResult, DataProperties.IDataPropertyRegistry propertyRegistry) {
			this.producerResult = producerResult;
			tableId = producerResult.TableId;
			persistentColumns = new List<PersistentDataColumn2>();
			foreach (CxxDataColumn column in producerResult.Columns) {
				persistentColumns.Add(new PersistentDataColumn2(column, propertyRegistry));
			}
			persistentResultProperties = new Dictionary<string, object>();
			if (producerResult.ResultProperties != null) {
				foreach (var property in producerResult.ResultProperties.PropertyNames) {
					var value = producerResult.ResultProperties.GetProperty(property);
					if (value != null) {
						var valueType = value.GetType();
						// A value whose type has no data type is kept only if it is assignable to
						// IList<T> for some available data type's representation type; anything
						// else is silently dropped.
						if (DataType.ToDataType(valueType) == DataType.Undefined) {
							// The value should be an IList, check if it is a list with some allowed internal type.
							var isAllowedList = false;
							foreach (var dataType in DataType.AvailableDataTypes) {
								if (typeof(IList<>).MakeGenericType(dataType.RepresentationType).IsAssignableFrom(valueType)) {
									isAllowedList = true;
									break;
								}
							}
							if (!isAllowedList) {
								continue; // Property is unsupported type, skip it.
							}
						}
						persistentResultProperties.Add(property, value);
					}
				}
			}
		}
		#region ISerializable Members
		/// <summary>
		/// Runs during load; the context must carry a DeserializationContext, and its zip reader
		/// supplies the archive name used later to read the table.
		/// </summary>
		private PersistentDataTable2(SerializationInfo info, StreamingContext context) {
			persistentColumns = (List<PersistentDataColumn2>)info.GetValue("Columns", typeof(List<PersistentDataColumn2>));
			persistentResultProperties = (Dictionary<string, object>)info.GetValue("ResultProperties", typeof(Dictionary<string, object>));
			tableId = new CxxTableId(info.GetString("TableId"));

			var deserializationContext = (DeserializationContext)context.Context;
			zipArchiveNameForReading = deserializationContext.ZipReader.FileName;

			string tableStreamName = "DataTables/" + tableId.LowLevelRepresentation;

			tableSize = deserializationContext.ZipReader.GetEntrySize(tableStreamName);

			// Entry size and compressed size must match, so only uncompressed (stored) table
			// entries are accepted; any other entry fails validation here.
			long compressedSize = deserializationContext.ZipReader.GetEntrySizeCompressed(tableStreamName);
			Robustness.Validate(tableSize == compressedSize, $"Unsupported compression method for {tableStreamName}. The file is not a valid .dxp file. An external tool may have been used to create the file in a non-standard way, or the file may have been corrupted during file transfer.");
		}

		/// <summary>
		/// Several wrappers can share one table, so a single deferred write per table id is reused
		/// and each wrapper adds its own columns to it.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			var serializationContext = (SerializationContext) context.Context;
			var session = serializationContext.GetService<CxxSession>();
			IZipDeferredOperation operation;
			DeferredWriteToTableOperation deferredOperation;
			if (!serializationContext.ZipWriter.TryGetDeferredOperation(tableId.LowLevelRepresentation, out operation)) {
				deferredOperation = new DeferredWriteToTableOperation(tableId,
					SubtaskWrapper, session.ColumnManager, UpdateProgress);
				serializationContext.ZipWriter.AddDeferredOperation(tableId.LowLevelRepresentation,
					deferredOperation);
			}
			else {
				// The cast holds only while nothing but this class registers deferred operations
				// under a table id key.
				deferredOperation = (DeferredWriteToTableOperation) operation;
			}

			foreach (var column in persistentColumns) {
				// when deferring the writing of the table, we need to mark the columns that are included in the table
				deferredOperation.IncludeColumn(column.ColumnId);
			}
			// Once any sharing wrapper sets the flag it stays set, since the operation never
			// clears it.
			if(producerResult.PersistFreeColumns) {
				// to avoid breaking any existing persistence, only update the flag if the table is allowed to persist free columns
				deferredOperation.SetPersistFreeColumns();
			}
			info.AddValue("Columns", persistentColumns);
			info.AddValue("ResultProperties", persistentResultProperties);
			info.AddValue("TableId", tableId.LowLevelRepresentation);
		}

		#endregion

		#region IPersistentData Members

		public IEnumerable<PersistentDataColumn2> PersistentColumns {
			get { return persistentColumns; }
		}
		#endregion

		/// <summary>
		/// Gets the table identifier.
		/// </summary>
		public CxxTableId TableId {
			get { return tableId; }
		}

		/// <summary>
		/// Gets the size of the stored table.
		/// </summary>
		public long TableSize {
			get { return tableSize; }
		}

		/// <summary>
		/// Returns the data table that corresponds to this serialized table.
		/// If necessary, a new table is created from the serialized data.
		/// </summary>
		/// <param name="session">The current CxxSession</param>
		/// <param name="globalMethodRegistry">The global method registry</param>
		/// <param name="previouslyLoadedTableId"> if an ID is supplied, then this table has already been read in another table.</param>
		/// <param name="isCorrupt"> marks if the table originally was corrupt. It then requires special handling if all columns are unavailable. 
		/// Used in conjunction with FeatureToggles.ReplaceCorruptEmbeddedDataWithEmptyData which was introduce in 8.0.0.</param>
		/// <param name="settings"> the settings that provide defaults for column creation, i.e. how to handle missing columns in the embedded dxp file.</param>
		/// <returns>The associated data table.</returns>
		/// <seealso cref="FeatureToggles.ReplaceCorruptEmbeddedDataWithEmptyData"/>
		public ProducerResult GetProducerResult(CxxSession session, Computations.GlobalMethodRegistry globalMethodRegistry,
				                                ref CxxTableId previouslyLoadedTableId, ref bool isCorrupt, HashSet<CxxColumnId> ignoredColumns, CxxReadTableSettings settings) {
			CxxTableId tableId = null;
			bool originalTableCorrupt = false;

			if (producerResult == null) {
				var resultProperties = new ResultProperties();
				foreach (var entry in persistentResultProperties) {
					resultProperties.SetProperty(entry.Key, entry.Value);
				}

				if (previouslyLoadedTableId == null) {
					// new table
					ProgressService.CurrentProgress.ExecuteSubtask(Resources.Progress_LoadEmbeddedTable, 
						this.tableSize, new BytesPercentageProgressFormatter(Resources.Progress_LoadingEmbeddedDataDetail),
						delegate {
							try {
								// With the feature toggle on, an InvalidOperationException marks
								// the table corrupt and leaves tableId null; with it off, the
								// exception propagates.
								tableId = session.ColumnManager.ReadTableFromZip(zipArchiveNameForReading, settings, "DataTables/" + this.tableId.LowLevelRepresentation, UpdateProgress, ignoredColumns);
							} catch (InvalidOperationException) when (FeatureToggles.ReplaceCorruptEmbeddedDataWithEmptyData) {
								originalTableCorrupt = true;
							}
						});
					// return this tableId for next columns
					previouslyLoadedTableId = tableId;
					isCorrupt = originalTableCorrupt; // for next columns
				}
				else if (! isCorrupt && ! originalTableCorrupt) {
					// Each later wrapper gets its own clone, so removing or disposing one result
					// does not affect the others.
					tableId = new CxxTableId(NativeMethods.Instance.ColumnManagerCloneTable(session.Handle, this.tableId.LowLevelRepresentation));
				} else {
					// the original was corrupt, use the handling inside the table
					originalTableCorrupt = true;
				}

				var columns = new List<CxxDataColumn>();
				try {
					int numRowsBetweenNotifications = 0;
					// In the corrupt path, tableId is null for the first wrapper, so it builds the
					// empty table, and non-null for later wrappers, which add empty columns to
					// that shared table.
					if (originalTableCorrupt) {
						// if the original table is corrupt, don't attempt to clone it, but rather unpack it into a new table 
						if (tableId == null) {
							// since the columns are initially in the corrupt table, they can't be easily cloned
							// we need to create an empty table with all columns of the correct types. We use the stored information to create it.

							// make sure the table is created before calling complete
							using (var tableBuilder = new CxxTableBuilder(session)) {
								foreach (PersistentDataColumn2 column in persistentColumns) {
									if (!ignoredColumns.Contains(column.ColumnId)) {
										// row with 0 values = eos
										tableBuilder.GetRowValuesWriter(column.DataType.CxxDataType).SetEndOfStream();
									}
								}
								// Every column written gets an empty stream, so the built table
								// holds zero rows but has the right column types.
								tableId = tableBuilder.BuildTable();
								// return this tableId for next columns
								previouslyLoadedTableId = tableId;
							}

							// Column ids are assigned in builder order and skip ignored columns;
							// colCounter stays aligned only because both loops use the same
							// filter.
							var columnIds = session.ColumnManager.Tables.GetAllCurrentColumnIds(tableId);
							int colCounter = 0;
							foreach (PersistentDataColumn2 column in persistentColumns) {
								if (!ignoredColumns.Contains(column.ColumnId)) {
									columns.Add(column.AsCxxDataColumn(session, globalMethodRegistry, tableId, columnIds[colCounter++]));
								}
							}
						} else {
							// this is a new table, so it currently doesn't contain any columns, so just add them all
							var columnManager = session.ColumnManager;
							foreach (PersistentDataColumn2 column in persistentColumns) {
								if (!ignoredColumns.Contains(column.ColumnId)) {
									// for new tables we need to create empty columns of the given type, currently we can't add incomplete columns directly
									using (var tableBuilderHandle = NativeMethods.Instance.CreateTableBuilder(session.Handle)) {
										var columnBuilderHandle = NativeMethods.Instance.CreateColumnBuilder(tableBuilderHandle, column.DataType.CxxDataType);
										var tableHandle = NativeMethods.Instance.BuildTable(tableBuilderHandle, false);
										// AddColumnCopy moves a column taken from a throwaway
										// one-column table into the shared table; the throwaway
										// table is then removed.
										var columnId = columnManager.AddColumnCopy(tableId, NativeMethods.Instance.DataTableGetColumnFromIndex(tableHandle, 0));
										// the column is now owned by the table, so RemoveTable just removes the table but not the column
										NativeMethods.Instance.ColumnManagerRemoveTable(session.Handle, NativeMethods.Instance.DataTableGetId(tableHandle));
										columns.Add(column.AsCxxDataColumn(session, globalMethodRegistry, tableId, columnId));
									}
								}
							}
						}
					} else {
						foreach (PersistentDataColumn2 pc in persistentColumns) {
							if (!ignoredColumns.Contains(pc.ColumnId)) {
								columns.Add(pc.AsCxxDataColumn(session, globalMethodRegistry, tableId));
							}

							// Checking for cancellation more often, since otherwise a large fraction of its
							// time might be spent here if the PDC is from a fast data source.
							if (++numRowsBetweenNotifications % 100 == 0) {
								ProgressService.CurrentProgress.CheckCancel();
								ProgressService.CurrentProgress.TryReportProgress();
							}
						}
					}

					
				} 
				catch (CanceledException) when(tableId != null) {
					// If read was cancelled, check if this is a newly read table that is unused, dispose it in that case.
					session.ColumnManager.Tables.Remove(tableId);
					throw;
				}

				// With every column ignored, a table id is still handed over so the empty result
				// refers to the loaded table.
				if(columns.Count == 0) {
					// special case no columns, then we construct a new empty with the help of a tableId.
					producerResult = CxxViewResult.CreateExistingEmpty(session, globalMethodRegistry, tableId, 
																		resultProperties);
				}
				else {
					// if tableId is null, this will be considered a new table, otherwise (even if it has its columns removed) it will be considered as the same
					producerResult = CxxViewResult.CreateSingleTableFromUnownedColumns(
						session, globalMethodRegistry, columns, resultProperties);
				}
			}

			return producerResult;
		}

		private static void SubtaskWrapper(Action action) {
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.Progress_SaveEmbeddedTable, new BytesIndeterminateProgressFormatter(Resources.Progress_SaveEmbeddedTableDetail), delegate {
																																																				  action();
																																																			  });
		}

		/// <summary>
		/// Used during both reading and writing; CheckCancel can throw, which aborts the zip
		/// operation.
		/// </summary>
		private static void UpdateProgress(long pos) {
			ProgressService.CurrentProgress.TryReportProgress(pos);
			ProgressService.CurrentProgress.CheckCancel();
		}

		/// <summary>
		/// Writes the included columns of a table to the zip archive when the archive is written.
		/// </summary>
		private class DeferredWriteToTableOperation : IZipDeferredOperation {
			public DeferredWriteToTableOperation(CxxTableId tableId, Action<Action> wrapper, CxxColumnManager columnManager, CxxColumnManager.UpdateProgress updateProgress) {
				TableId = tableId;
				UpdateProgress = updateProgress;
				Wrapper = wrapper;
				ColumnManager = columnManager;
				PersistFreeColumns = false;
				ColumnsToPersist = new HashSet<CxxColumnId>();
			}

			private CxxTableId TableId { get; set; }

			private HashSet<CxxColumnId> ColumnsToPersist { get; set; }

			private Action<Action> Wrapper { get; set; }

			private CxxColumnManager.UpdateProgress UpdateProgress { get; set; }

			private CxxColumnManager ColumnManager { get; set; }

			private bool PersistFreeColumns { get; set; }

			public void SetPersistFreeColumns() {
				PersistFreeColumns = true;
			}

			public void IncludeColumn(CxxColumnId columnId) {
				ColumnsToPersist.Add(columnId);
			}

			/// <summary>
			/// All wrappers that share the table have already registered their columns by the time
			/// the archive write runs this.
			/// </summary>
			public void PerformOperation(string fileName) {
				Wrapper(delegate {
					using (var writeSettings = new CxxWriteTableSettings(TableId, PersistFreeColumns)) {
						foreach (var columnId in ColumnsToPersist) {
							writeSettings.IncludeColumn(columnId);
						}
						ColumnManager.WriteTableToZip(fileName, writeSettings, "DataTables/" + TableId.LowLevelRepresentation, UpdateProgress);
					}
				});
			}
		}
	}
}
