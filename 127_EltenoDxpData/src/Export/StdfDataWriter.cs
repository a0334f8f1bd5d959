/*
 * Writes a table or a row reader in the text data format through StdfTableWriter. Each WriteCore
 * gathers one property container and one cursor per column, in the same order, and turns the table
 * and column properties into StdfTableMetadata. It hands both to WriteTable, which writes one
 * value per column for each row. When the IncludeMetadata flag is false, only the column Name and
 * DataType properties are considered. The target version, "1.0" or "2.0", passes unchanged to
 * StdfTableWriter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Export
{
	internal class StdfDataWriter : DataWriter
	{
		private string targetVersion;

		public StdfDataWriter()
		{
			this.targetVersion = "2.0";
		}

		/// <summary>
		/// Only "1.0" and "2.0" are accepted; any other string, null included, throws the exception
		/// built by ExceptionHelper.Argument.
		/// </summary>
		public StdfDataWriter(string targetVersion)
		{
			if (targetVersion == "1.0" || targetVersion == "2.0")
				this.targetVersion = targetVersion;
			else
				throw ExceptionHelper.Argument("Unrecognized STDF format: '{0}'", targetVersion);
		}

		protected override void WriteCore(Stream outputStream, DataTable dataTable, IEnumerable<int> rowIndexes, IEnumerable<string> columnNames)
		{
			Robustness.ValidateArgumentNotNull("outputStream", outputStream);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
			Robustness.ValidateArgumentNotNull("columnNames", columnNames);

			List<IDataPropertyContainer> columnPropertiesList = new List<IDataPropertyContainer>();
			List<DataValueCursor> cursorList = new List<DataValueCursor>();
			foreach (string columnName in columnNames)
			{
				// The column object serves both as its own property container and as the source of
				// a raw, unformatted cursor.
				DataColumn column = dataTable.Columns[columnName];
				columnPropertiesList.Add(column);
				cursorList.Add(DataValueCursor.Create(column));
			}

			// The table path takes the property registry from the data manager, so property names
			// are looked up in that registry.
			DataPropertyRegistry registry = dataTable.Context.GetService<DataManager>().Properties;
			StdfTableMetadata tableMetadata = BuildTableMetaData(dataTable, columnPropertiesList, registry, IncludeMetadata);
			DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(dataTable);
			cursorBuilder.Add(cursorList.ToArray());
			cursorBuilder.WhereOrderedEnumerable(rowIndexes);
			using (DataRowCursor2 dataRowCursor = cursorBuilder.Build())
			{
				var rowEnumerator = new DataRowCursorRowEnumerator(dataRowCursor);
				WriteTable(outputStream, tableMetadata, cursorList, rowEnumerator, this.targetVersion);
			}
		}

		protected override void WriteCore(Stream outputStream, DataRowReader dataRowReader, DataRowReaderColumnCollection columns)
		{
			List<IDataPropertyContainer> columnPropertiesList = new List<IDataPropertyContainer>();
			List<DataValueCursor> cursorList = new List<DataValueCursor>();
			foreach (DataRowReaderColumn column in columns)
			{
				columnPropertiesList.Add(column.Properties);
				cursorList.Add(column.Cursor);
			}

			// A reader has no registry, so null is passed here and FindStandardProperty falls back
			// to the default property lists.
			StdfTableMetadata tableMetadata = BuildTableMetaData(dataRowReader.ResultProperties, columnPropertiesList, null, IncludeMetadata);
			var rowEnumerator = new DataRowReaderRowEnumerator(dataRowReader);
			WriteTable(outputStream, tableMetadata, cursorList, rowEnumerator, this.targetVersion);
		}

		protected override bool CanWriteFromReaderCore()
		{
			return true;
		}

		/// <summary>
		/// Resolves each source property in the registry, taking its name and mapped value type
		/// when it is found. Without includeAllProperties, it skips every table property and every
		/// column property except Name and DataType. An unregistered or exportable property is
		/// added only if its value is non-null and non-empty, its runtime type matches the expected
		/// known StdfValueType, and its name is not yet present, so the first entry wins. A
		/// registered DataType property holding DataType.Real is stored as the TypeName of
		/// StdfValueType.Double.
		/// </summary>
		private static void AddExportedPropertiesToMetadataCollection(IDataPropertyContainer source, StdfMetadataCollection target,
			DataPropertyRegistry registry, DataPropertyClass propertyClass, bool includeAllProperties)
		{
			foreach (string propertyName in source.PropertyNames)
			{
				DataProperty property = FindStandardProperty(propertyName, registry, propertyClass);
				StdfValueType valueType = null;

				string name = propertyName;
				if (property != null)
				{
					name = property.Name;
					if (property.DataType != null)
						valueType = MapDataTypeToValueType(property.DataType);
				}

				if (!includeAllProperties && (propertyClass == DataPropertyClass.Table || (name != "Name" && name != "DataType")))
					continue;

				object propertyValue = source.GetProperty(propertyName);

				if (property == null || (name != "DataType" && DataPropertyRegistry.ShouldExportProperty(property)))
				{
					if (propertyValue == null || ((propertyValue is string) && string.IsNullOrEmpty((string)propertyValue)))
						continue;

					StdfValueType propertyType = StdfValueType.FromRuntimeType(propertyValue.GetType());
					if (valueType == null)
						valueType = propertyType;

					if (valueType.TypeId != StdfValueTypeId.UnknownType && valueType.Equals(propertyType) && !target.TryGetProperty(name, out _))
						target.AddProperty(new StdfMetadataProperty(name, valueType, propertyValue));
				}
				else if (name == "DataType" && propertyValue is DataType)
				{
					valueType = MapDataTypeToValueType((DataType)propertyValue);

					if (valueType != null && !target.TryGetProperty("DataType", out _))
						target.AddProperty(new StdfMetadataProperty("DataType", valueType.TypeName));
				}
			}
		}

		/// <summary>
		/// With a registry, only its TryGetProperty result counts. Without one, the first default
		/// column or table property whose name matches ignoring case is returned, so the caller
		/// adopts that property's spelling; any other property class yields null.
		/// </summary>
		private static DataProperty FindStandardProperty(string name, DataPropertyRegistry registry, DataPropertyClass propertyClass)
		{
			DataProperty property;
			if (registry != null)
			{
				if (!registry.TryGetProperty(propertyClass, name, out property))
					return null;
			}
			else
			{
				// Fall back to the default registry, but check if there are any inplicit (same as name) 
				// attribute of a core property that we should use.
				property = null;
				if (propertyClass == DataPropertyClass.Column)
				{
					foreach (DataProperty curProperty in DataPropertyRegistry.ListDefaultColumnProperties())
						if (curProperty.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
						{
							property = curProperty;
							break;
						}
				}
				else if (propertyClass == DataPropertyClass.Table)
				{
					foreach (DataProperty curProperty in DataPropertyRegistry.ListDefaultTableProperties())
						if (curProperty.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
						{
							property = curProperty;
							break;
						}
				}
			}
			return property;
		}

		/// <summary>
		/// Table properties go into the builder first, then one StdfColumnMetadata per container in
		/// list order. That order must match the cursor list, because WriteTable pairs Columns[i]
		/// with cursors[i].
		/// </summary>
		private static StdfTableMetadata BuildTableMetaData(IDataPropertyContainer tableProperties, IList<IDataPropertyContainer> columnPropertiesList, DataPropertyRegistry registry, bool includeAllProperties)
		{
			StdfTableMetadataBuilder tableMetadata = new StdfTableMetadataBuilder();
			AddExportedPropertiesToMetadataCollection(tableProperties, tableMetadata, registry, DataPropertyClass.Table, includeAllProperties);

			foreach (IDataPropertyContainer columnProperties in columnPropertiesList)
			{
				StdfColumnMetadata columnMetadata = new StdfColumnMetadata();
				AddExportedPropertiesToMetadataCollection(columnProperties, columnMetadata, registry, DataPropertyClass.Column, includeAllProperties);
				tableMetadata.AddColumn(columnMetadata);
			}

			return tableMetadata.Build();
		}

		/// <summary>
		/// Returns null for any data type not listed here. The caller then uses the runtime type of
		/// the value, or skips the DataType entry.
		/// </summary>
		private static StdfValueType MapDataTypeToValueType(DataType dataType)
		{
			if (dataType == DataType.String)
				return StdfValueType.String;			
			if (dataType == DataType.Integer)
				return StdfValueType.Int;
			if (dataType == DataType.Real)
				return StdfValueType.Double;
			if (dataType == DataType.Date)
				return StdfValueType.Date;
			if (dataType == DataType.DateTime)
				return StdfValueType.DateTime;
			if (dataType == DataType.Time)
				return StdfValueType.Time;
			if (dataType == DataType.Currency)
				return StdfValueType.Decimal;
			if (dataType == DataType.Binary)
				return StdfValueType.Binary;
			if (dataType == DataType.Boolean)
				return StdfValueType.Bool;
			if (dataType == DataType.LongInteger)
				return StdfValueType.Long;
			if (dataType == DataType.SingleReal)
				return StdfValueType.Float;
			if (dataType == DataType.TimeSpan)
				return StdfValueType.TimeSpan;
			
			return null;
		}

		/// <summary>
		/// Runs inside a progress subtask and gives StdfTableWriter a UTF8Encoding created with
		/// true, whose preamble is the UTF-8 byte-order mark. For each row it writes one value per
		/// cursor, then calls WriteLine, checks for cancellation and reports progress. Flush runs
		/// after the last row.
		/// </summary>
		private static void WriteTable(Stream outputStream, StdfTableMetadata tableMetadata, IList<DataValueCursor> cursors, RowEnumerator rowEnumerator, string targetVersion)
		{
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_SpreadSheetDataWriter,
				new SimpleIndeterminateProgressFormatterWithThousandsSeparator(Resources.Progress_SpreadSheetDataWriter), delegate
				{
					var tableWriter = new StdfTableWriter(outputStream, tableMetadata, new UTF8Encoding(true), targetVersion);
					while (rowEnumerator.MoveNext())
					{
						for (int i = 0; i < cursors.Count; i++)
						{
							if (cursors[i].IsCurrentValueValid)
							{
								DataValue leftCursor = cursors[i].CurrentDataValue;
								object dataValueObject = leftCursor.ValidValue;
								// Binary large objects are written as their byte arrays; all other
								// valid values are passed as they are.
								if (dataValueObject is BinaryLargeObject)
									tableWriter.WriteValue(((BinaryLargeObject)dataValueObject).GetBytes());
								else
									tableWriter.WriteValue(leftCursor.ValidValue);
							}
							else
							{
								// An invalid cell writes its column's declared null value, so
								// every row keeps exactly one value per column.
								tableWriter.WriteValue(tableMetadata.Columns[i].DataType.NullValue);
							}
						}
						tableWriter.WriteLine();
						ProgressService.CurrentProgress.CheckCancel();
						ProgressService.CurrentProgress.TryReportProgress();
					}
					tableWriter.Flush();
				});
		}
	}
}
