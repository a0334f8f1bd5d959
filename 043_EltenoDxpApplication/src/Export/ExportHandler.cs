/*
 * Writes tabular content to disk or to a library: a data table under a selection, the rows of a
 * table plot, a visualization's details or text, and a data table saved as an SBDF library entry.
 * The two data-writer exports follow the same steps. They check the arguments and create a writer
 * from the factory. When the writer has limits, they report rows or columns over the limit to the
 * caller's validator before the file is opened. Then they write. A CanceledException raised during
 * writing deletes the partly written file and is rethrown. The library export finds or creates the
 * entry, copies document properties onto it, and streams rows from a data source connection into
 * the library save callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export
{
	internal static class ExportHandler
    {
		/// <summary>
		/// Invoked only when rows or columns exceed the writer's limits, with both flags and both
		/// maxima so either or both can be reported. If it returns normally the export continues;
		/// if it throws, no file is opened.
		/// </summary>
		public delegate void ExportDataLimitValidator(bool rowsOverLimit, int maxRowsCount, bool columnsOverLimit, int maxColumnCount);

		public static void ExportDataTableToDisk(DataWriterFactory dataWriterFactory, DataTable table, IList<string> columns, DataSelection selection, string filePath, ExportDataLimitValidator exportValidator)
		{
			Robustness.ValidateArgumentNotNull("dataWriterFactory", dataWriterFactory);
			Robustness.ValidateArgumentNotNull("table", table);
			Robustness.ValidateArgumentNotNull("columns", columns);
			Robustness.ValidateArgumentNotNull("selection", selection);
			Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);
			Robustness.ValidateArgumentNotNull("exportValidator", exportValidator);
			DataWriter dataWriter = dataWriterFactory.Create(table);
			// Table exports carry metadata, while the table plot export below turns it off.
			dataWriter.IncludeMetadata = true;
			if (dataWriter.HasLimitations)
			{
				bool columnsOverLimit = columns.Count > dataWriter.MaxColumns;
				Elteno.Dxp.Data.Selections.Selection rowSelection = selection.GetSelection2(table);
				// An invalid selection counts as zero rows, so it can never trip the row limit.
				int includedRowCount = (!rowSelection.IsValid) ? 0 : rowSelection.CalculateNumberOfIncludedRows(table);
				// The highest row count accepted is MaxRows - 1: with MaxRows 100, 99 rows pass
				// and 100 are reported.
				bool rowsOverLimit = includedRowCount > dataWriter.MaxRows - 1;
				if (columnsOverLimit || rowsOverLimit)
				{
					exportValidator(rowsOverLimit, dataWriter.MaxRows, columnsOverLimit, dataWriter.MaxColumns);
				}
			}
			try
			{
				// FileMode.Create truncates an existing file, and FileShare.None keeps others from
				// opening it while rows are written.
				using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					if (dataWriter.CanWriteFromReader)
					{
						DataTableDataSource dataSource = new DataTableDataSource(table, selection, true, DataTableDataSourceUpdateBehavior.Automatic);
						using (DataSourceConnection dataSourceConnection = dataSource.Connect(table, DataSourcePromptMode.None))
						{
							using (DataRowReader dataRowReader = dataSourceConnection.ExecuteQuery2())
							{
								// The set gives fast name lookup. Matching reader columns keep the
								// reader's order, not the caller's, and requested names the reader
								// lacks are dropped without error.
								Set<string> requestedColumns = new Set<string>(columns);
								List<DataRowReaderColumn> matchingColumns = new List<DataRowReaderColumn>();
								DataRowReaderColumnCollection readerColumns;
								foreach (DataRowReaderColumn dataRowReaderColumn in dataRowReader.Columns)
								{
									if (requestedColumns.Contains(dataRowReaderColumn.Name))
									{
										matchingColumns.Add(dataRowReaderColumn);
									}
								}
								readerColumns = new DataRowReaderColumnCollection(matchingColumns, null);
								dataWriter.Write(stream, dataRowReader, readerColumns);
							}
						}
					}
					else
					{
						// Writers that cannot consume a reader get the table, the resolved
						// selection and the column names directly.
						dataWriter.Write(stream, table, selection.GetSelection2(table), columns);
					}
				}
			}
			catch (CanceledException)
			{
				// Only cancellation removes the output file; any other exception propagates and
				// leaves the file on disk.
				InternalIOUtilities.TryDeleteFile(filePath);
				throw;
			}
		}

		public static void ExportTablePlotToDisk(DataWriterFactory dataWriterFactory, TablePlotBase plot, IList<string> columns, bool onlyMarked, string filePath, ExportDataLimitValidator exportValidator)
		{
			Robustness.ValidateArgumentNotNull("dataWriterFactory", dataWriterFactory);
			Robustness.ValidateArgumentNotNull("plot", plot);
			Robustness.ValidateArgumentNotNull("columns", columns);
			Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);
			Robustness.ValidateArgumentNotNull("exportValidator", exportValidator);
			DataWriter dataWriter = dataWriterFactory.Create(plot);
			dataWriter.IncludeMetadata = false;
			if (dataWriter.HasLimitations)
			{
				// The table is needed only for counting rows against the limits, so a plot without
				// one fails only when the writer has limits.
				DataTable dataTable = plot.Data.DataTableReference;
				if (dataTable == null)
				{
					throw ExceptionHelper.Argument("The visualization to export has no data table reference.");
				}
				// Starts from all rows. With onlyMarked, the count is replaced by the marked-row
				// count only when a marking exists; otherwise the full count is checked.
				int rowCount = dataTable.RowCount;
				if (onlyMarked)
				{
					DataMarkingSelection markingReference = plot.Data.MarkingReference;
					if (markingReference != null)
					{
						Elteno.Dxp.Data.Selections.Selection selection = markingReference.GetSelection2(dataTable);
						rowCount = ((!selection.IsValid) ? 0 : selection.CalculateNumberOfIncludedRows(dataTable));
					}
				}
				bool columnsOverLimit = columns.Count > dataWriter.MaxColumns;
				bool rowsOverLimit = rowCount > dataWriter.MaxRows - 1;
				if (columnsOverLimit || rowsOverLimit)
				{
					exportValidator(rowsOverLimit, dataWriter.MaxRows, columnsOverLimit, dataWriter.MaxColumns);
				}
			}
			try
			{
				using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					// Unlike the table export there is no fallback path, so this export needs a
					// writer that can read from a reader.
					if (!dataWriter.CanWriteFromReader)
					{
						throw ExceptionHelper.Argument("Could not write from reader.");
					}
					using (DataRowReader dataRowReader = plot.CreateRowReaderForExport(columns, onlyMarked))
					{
						dataWriter.Write(stream, dataRowReader);
					}
				}
			}
			catch (CanceledException)
			{
				InternalIOUtilities.TryDeleteFile(filePath);
				throw;
			}
		}

		/// <summary>
		/// Arguments are not checked here. With onlyMarked the visualization writes its details;
		/// otherwise only visualizations implementing IExportableTabularVisualization write text,
		/// encoded as UTF-16, and for others the created file stays empty.
		/// </summary>
		public static void ExportVisualizationDetailsToDisk(Visualization plot, string filePath, bool onlyMarked)
		{
			try
			{
				using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					if (onlyMarked)
					{
						plot.WriteDetails(stream);
					}
					else
					{
						IExportableTabularVisualization exportableTabularVisualization = plot as IExportableTabularVisualization;
						if (exportableTabularVisualization != null)
						{
							using (StreamWriter textWriter = new StreamWriter(stream, System.Text.Encoding.Unicode))
							{
								exportableTabularVisualization.ExportText(textWriter);
							}
						}
					}
				}
			}
			catch (CanceledException)
			{
				InternalIOUtilities.TryDeleteFile(filePath);
				throw;
			}
		}

		/// <summary>
		/// Saves the rows of the named selection of the table as an SBDF library item at
		/// libraryPath, updating an existing item there or creating a new one in the parent folder.
		/// </summary>
		public static void ExportDataTableAsSbdfToLibrary(DataTable table, string dataSelectionName, string libraryPath, string libraryDescription, string libraryKeywords, AnalysisApplication application)
		{
			Robustness.ValidateArgumentNotNull("table", table);
			Robustness.ValidateArgumentNotNull("dataSelectionName", dataSelectionName);
			Robustness.ValidateArgumentNotNull("libraryPath", libraryPath);
			Robustness.ValidateArgumentNotNull("application", application);
			InternalLibraryItemType itemType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.SbdfData);
			if (itemType == null)
			{
				throw new InvalidOperationException("Cannot export SBDF files. The SBDF type is not registered in the server.");
			}
			InternalLibraryManager internalLibraryManager = application.GetService<InternalLibraryManager>();
			LibraryEntry entry;
			Guid guid = internalLibraryManager.PathToId(libraryPath, itemType);
			// A non-empty id means something already exists at the path; it must be of the SBDF
			// type, and its description is overwritten with the given value.
			if (guid != Guid.Empty)
			{
				entry = internalLibraryManager.GetEntry(guid, LibraryEntry.Fields.Default);
				if (!itemType.Equals(entry.ItemType))
				{
					string text = Localization.FormatInvariant("Could not export data table '{0}' since destination library path '{1}' is of wrong type '{2}' and not '{3}'.", table.Name, libraryPath, entry.ItemType, itemType);
					throw new LibraryException(LibraryExceptionFaultCode.EntryWrongType, text);
				}
				entry.Description = libraryDescription;
			}
			else
			{
				// For a new item, the path is split into folder and name, and the folder must
				// already exist.
				LibraryEntry.SplitPath(libraryPath, out var folderPath, out var name);
				guid = internalLibraryManager.PathToId(folderPath, InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder));
				if (guid == Guid.Empty)
				{
					throw new LibraryException(LibraryExceptionFaultCode.InvalidParent, Localization.FormatInvariant("Could not export data table '{0}' since library folder '{1}' do not exist.", table.Name, folderPath));
				}
				entry = LibraryEntry.CreateUnsavedEntry(itemType, guid, name, libraryDescription);
			}
			// The entry's format version is taken from the same writer class that produces the
			// stream below.
			entry.FormatVersion = SbdfDataWriter.FormatVersion;
			entry.Properties.Keywords = LibraryPropertyCollection.MakeKeywordList(libraryKeywords);
			DataTableProperties properties = table.Properties;
			DataPropertyRegistry propertyRegistry = table.Context.GetService<DataManager>().Properties;
			foreach (DataProperty item in propertyRegistry.GetProperties(DataPropertyClass.Document))
			{
				// Copies persistent, string-typed document properties that have a value on the
				// table. Keywords and description are skipped, compared without regard to case,
				// because they come from the arguments.
				if (!item.Name.Equals("keywords", StringComparison.OrdinalIgnoreCase) && !item.Name.Equals("description", StringComparison.OrdinalIgnoreCase) && item.IsPersistent && (object)item.DataType == DataType.String && properties.HasPropertyValue(item.Name))
				{
					string propertyValue = properties.GetProperty(item.Name) as string;
					if (propertyValue != null)
					{
						entry.Properties.SetProperty(item.Name, propertyValue);
					}
				}
			}
			Visuals.MapComponents.Geocoder.GenerateLibraryItemGeocodingProperties(entry, table);
			DataSelection dataSelection = application.Document.Data.GetSelection(dataSelectionName);
			DataTableDataSource dataSource = new DataTableDataSource(table, dataSelection);
			// The setting is read once and captured by the save callback.
			bool useRunLengthEncoding = application.GetService<DataOptimizationSettings>().ExportRleSbdf;
			using (DataSourceConnection dataSourceConnection = dataSource.Connect(application, DataSourcePromptMode.None))
			{
				using (DataRowReader reader = dataSourceConnection.ExecuteQuery2())
				{
					// Save calls back with the destination stream, and the reader must stay open
					// until Save returns, which is why the call is nested inside both using
					// blocks.
					internalLibraryManager.Save(entry, delegate(Stream stream)
					{
						SbdfDataWriter writer = new SbdfDataWriter(useRunLengthEncoding);
						writer.Write(stream, reader);
					}, LibraryEntry.Fields.Default, false);
				}
			}
		}
	}
}
