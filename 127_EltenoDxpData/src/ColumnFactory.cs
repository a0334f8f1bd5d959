/*
 * Builds in-memory CXX tables and wraps them as view results or single columns. CreateColumns
 * turns a DataRowReader into a table. It pairs each reader column with the table column at the
 * same position and attaches properties assembled by ConstructProperties. Other entry points build
 * tables directly: zero-row columns, columns that repeat one constant (reached through a data-type
 * visitor that leads to the generic ColumnBuilder path), and columns filled chunk by chunk with
 * default or NaN values. Each view result built here gets a fresh GUID string as its result id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data;

internal static class ColumnFactory
{
	/// <summary>
	/// Bridges the non-generic CreateConstantColumn to the generic one. The data type's Accept
	/// selects Visit with the CLR type T that matches the data type, and the boxed value is cast to
	/// T there.
	/// </summary>
	private sealed class CreateConstantColumnAdapter : DataTypeVisitorAdapter<CxxDataColumn>
	{
		private readonly CxxSession session;

		private readonly GlobalMethodRegistry globalMethodRegistry;

		private readonly int rowCount;

		private readonly object value;

		public CreateConstantColumnAdapter(CxxSession session, GlobalMethodRegistry globalMethodRegistry, int rowCount, object value)
		{
			this.session = session;
			this.globalMethodRegistry = globalMethodRegistry;
			this.rowCount = rowCount;
			this.value = value;
		}

		protected override CxxDataColumn Visit<T>(DataType dataType)
		{
			return CreateConstantColumn(session, globalMethodRegistry, dataType, rowCount, (T)value);
		}
	}

	private static readonly ILog Log = LogManager.GetLogger(typeof(ColumnFactory));

	/// <summary>
	/// Copies the formatter of dataType onto a wrapper of the given properties, then feeds every
	/// return value plus the invalid-row set into a ColumnBuilder; the builder's scratch resources
	/// live only until Build returns.
	/// </summary>
	internal static CxxDataColumn CreateColumn<T>(CxxSession session, GlobalMethodRegistry globalMethodRegistry, IList<T> returnValues, IndexSet invalidRows, DataType dataType, IDataPropertiesAccessor properties, string columnName, ColumnOrigin columnOrigin)
	{
		WrappedPropertyContainer wrappedPropertyContainer = new WrappedPropertyContainer(properties);
		wrappedPropertyContainer.SetProperty("Formatter", dataType.Formatter);
		using (DisposableCollection resources = new DisposableCollection())
		{
			ColumnBuilder<T> columnBuilder = new ColumnBuilder<T>(session, globalMethodRegistry, wrappedPropertyContainer, columnName, dataType, columnOrigin, resources);
			columnBuilder.AddItems(returnValues, invalidRows);
			return columnBuilder.Build();
		}
	}

	internal static CxxViewResult CreateColumns(DataRowReader reader, string documentTitleForOrigin, IDataPropertyContainer defaultProperties, DataPropertyRegistry dataPropertyRegistry, GlobalMethodRegistry globalMethodRegistry, CxxSession session, bool addNewProperties, PartialDataLoadReport loadReport, ResultProperties resultProperties, PendingViewRequestsManager pendingViewRequestsManager = null, bool mangleColumnNames = false)
	{
		try
		{
			// Columns in the created table are indexed in the same order as reader.Columns. The
			// loop below relies on this to pair each reader column with cxxTable[columnIndex].
			CxxTable cxxTable = CxxDataTransfer.CreateTable(reader, session, loadReport, pendingViewRequestsManager);
			// Fresh identity for this view result, independent of the column names and the table
			// id.
			string resultId = Guid.NewGuid().ToString();
			List<string> columnNames = new List<string>();
			List<CxxColumnId> columnIds = new List<CxxColumnId>();
			ulong columnIndex = 0uL;
			List<ImmutableDataColumnProperties> columnProperties = new List<ImmutableDataColumnProperties>();
			ImmutableListBuilder<ColumnOrigin> columnOriginsBuilder = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
			foreach (DataRowReaderColumn column in reader.Columns)
			{
				// Surrounding whitespace is dropped and the name is Unicode-normalized, so " Sales
				// " becomes "Sales". When mangleColumnNames is set, the cleaned name is then
				// decoded.
				string columnName = column.Name.Trim().Normalize();
				if (mangleColumnNames)
				{
					columnName = NameEncoderDecoder.Decode(columnName);
				}
				columnNames.Add(columnName);
				// Name is set after the properties are assembled, so the cleaned name replaces
				// whatever Name the assembly produced.
				WrappedPropertyContainer wrappedPropertyContainer = ConstructProperties(column.Properties, defaultProperties, documentTitleForOrigin, dataPropertyRegistry, addNewProperties, loadReport);
				wrappedPropertyContainer.SetProperty("Name", columnName);
				// columnIndex is the running position of the column, so the Nth reader column maps to
				// table column N.
				CxxColumnId columnId = cxxTable[columnIndex];
				columnProperties.Add(new ImmutableDataColumnProperties(wrappedPropertyContainer));
				columnIds.Add(columnId);
				columnOriginsBuilder.Add(column.ColumnOrigin);
				columnIndex++;
			}
			CxxViewResult cxxViewResult = new CxxViewResult(new CxxCreateViewResult(resultId, cxxTable.Id, new ImmutableList<string>(columnNames), new ImmutableList<CxxColumnId>(columnIds), new ImmutableList<ImmutableDataColumnProperties>(columnProperties), columnOriginsBuilder.Build(), CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None), resultProperties, session, globalMethodRegistry);
			// Row count is read from the first column only, and only when debug logging is on and
			// at least one column exists, so an empty column list is never indexed.
			if (Log.IsDebugEnabled && cxxViewResult.Columns.Count > 0)
			{
				Log.Debug((object)("Imported " + cxxViewResult.Columns[0].RowValues.Count + " rows, " + cxxViewResult.Columns.Count + " columns."));
			}
			return cxxViewResult;
		}
		catch (CanceledException)
		{
			// Cancellation and DataException are rethrown untouched so they keep their type; only
			// other exceptions reach the wrapping handler below.
			throw;
		}
		catch (DataException)
		{
			throw;
		}
		catch (Exception innerException)
		{
			// Any other failure is logged with its original exception and rethrown as an
			// ImportException that carries a user message.
			Log.Error((object)"Failed to create DataTable", innerException);
			ImportException ex = new ImportException("Failed to create DataTable", innerException);
			ExceptionHelper.SetUserMessage(ex, "Failed to create DataTable");
			throw ex;
		}
	}

	/// <summary>
	/// Starts from the default properties, applies the reader column's properties through the
	/// registry, then fills only the gaps. A formatter that is missing or rejected by the column's
	/// data type is replaced by the type's own formatter. ExternalName falls back to the reader
	/// column name, IsValid to true and Expression to an empty string.
	/// </summary>
	internal static WrappedPropertyContainer ConstructProperties(IDataColumnPropertiesAccessor inputColumnProperties, IDataPropertyContainer defaultProperties, string documentTitleForOrigin, DataPropertyRegistry dataPropertyRegistry, bool addNewProperties, PartialDataLoadReport loadReport)
	{
		WrappedPropertyContainer wrappedPropertyContainer = new WrappedPropertyContainer(defaultProperties);
		if (documentTitleForOrigin != null)
		{
			// Origin is set only when a document title is given, and before the registry assigns
			// the reader column's properties.
			wrappedPropertyContainer.SetProperty("Origin", documentTitleForOrigin);
		}
		dataPropertyRegistry.AssignPropertiesFromDataRowReader(addNewProperties, inputColumnProperties, wrappedPropertyContainer, loadReport);
		if (!wrappedPropertyContainer.HasPropertyValue("Formatter") || !inputColumnProperties.DataType.ValidateFormatter((IDataFormatter)wrappedPropertyContainer.GetProperty("Formatter")))
		{
			wrappedPropertyContainer.SetProperty("Formatter", inputColumnProperties.DataType.Formatter);
		}
		if (!wrappedPropertyContainer.HasPropertyValue("ExternalName"))
		{
			wrappedPropertyContainer.SetProperty("ExternalName", inputColumnProperties.Name);
		}
		if (!wrappedPropertyContainer.HasPropertyValue("IsValid"))
		{
			wrappedPropertyContainer.SetProperty("IsValid", value: true);
		}
		if (!wrappedPropertyContainer.HasPropertyValue("Expression"))
		{
			wrappedPropertyContainer.SetProperty("Expression", string.Empty);
		}
		return wrappedPropertyContainer;
	}

	/// <summary>
	/// Dispatches on dataType to reach CreateConstantColumn&lt;T&gt;, so value has to be castable
	/// to the CLR type that the data type maps to.
	/// </summary>
	internal static CxxDataColumn CreateConstantColumn(CxxSession session, GlobalMethodRegistry globalMethodRegistry, DataType dataType, int rowCount, object value)
	{
		CreateConstantColumnAdapter createConstantColumnAdapter = new CreateConstantColumnAdapter(session, globalMethodRegistry, rowCount, value);
		return dataType.Accept(createConstantColumnAdapter);
	}

	internal static CxxDataColumn CreateConstantNullColumn(CxxSession session, GlobalMethodRegistry globalMethodRegistry, DataType dataType, int rowCount)
	{
		// Uses a random GUID as the column name and returns the single column of the one-column
		// result.
		string columnName = Guid.NewGuid().ToString();
		return CreateConstantNullColumn(session, globalMethodRegistry, dataType, rowCount, columnName).Columns[0];
	}

	internal static CxxViewResult CreateConstantNullColumn(CxxSession session, GlobalMethodRegistry globalMethodRegistry, DataType dataType, int rowCount, string columnName)
	{
		// The column origin defaults to InvalidColumn.
		return CreateConstantNullColumn(session, globalMethodRegistry, dataType, rowCount, columnName, ColumnOrigin.InvalidColumn);
	}

	internal static CxxViewResult CreateConstantNullColumn(CxxSession session, GlobalMethodRegistry globalMethodRegistry, DataType dataType, int rowCount, string columnName, ColumnOrigin columnOrigin)
	{
		// Starts from the data type's default properties and overrides only the name.
		DataColumnProperties columnProperties = new DataColumnProperties(new WrappedPropertyContainer(dataType.DefaultProperties))
		{
			Name = columnName
		};
		return CreateConstantNullColumns(session, globalMethodRegistry, rowCount, new DataColumnProperties[1] { columnProperties }, new ImmutableList<ColumnOrigin>(new ColumnOrigin[1] { columnOrigin }));
	}

	/// <summary>
	/// Each column gets a writer for its CXX type that is ended at once, so every column holds zero
	/// rows. Origins and result properties are passed through as given.
	/// </summary>
	internal static CxxViewResult CreateEmptyColumns(CxxSession session, GlobalMethodRegistry globalMethodRegistry, IEnumerable<DataColumnProperties> properties, ImmutableList<ColumnOrigin> columnOrigins, ResultProperties resultProperties)
	{
		using CxxTableBuilder cxxTableBuilder = new CxxTableBuilder(session);
		ImmutableListBuilder<string> columnNamesBuilder = new ImmutableListBuilder<string>(Array.Empty<string>());
		ImmutableListBuilder<ImmutableDataColumnProperties> columnPropertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>(Array.Empty<ImmutableDataColumnProperties>());
		foreach (DataColumnProperties property in properties)
		{
			columnNamesBuilder.Add(property.Name);
			columnPropertiesBuilder.Add(new ImmutableDataColumnProperties(property));
			cxxTableBuilder.GetRowValuesWriter(property.DataType.CxxDataType).SetEndOfStream();
		}
		CxxTableId cxxTableId = cxxTableBuilder.BuildTable();
		// Column ids are read back from the session's column manager for the built table, not
		// collected while the writers are set up.
		ImmutableList<CxxColumnId> columnIds = new ImmutableList<CxxColumnId>(session.ColumnManager.Tables.GetAllCurrentColumnIds(cxxTableId));
		string resultId = Guid.NewGuid().ToString();
		return new CxxViewResult(new CxxCreateViewResult(resultId, cxxTableId, columnNamesBuilder.Build(), columnIds, columnPropertiesBuilder.Build(), columnOrigins, CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None), resultProperties, session, globalMethodRegistry);
	}

	internal static CxxViewResult CreateConstantNullColumns(CxxSession session, GlobalMethodRegistry globalMethodRegistry, int rowCount, IEnumerable<IDataPropertiesAccessor> allColumnProperties)
	{
		// Materializes the sequence once, so its count sizes the origin list and the overload
		// below enumerates the same items. Every column is marked InvalidColumn.
		List<IDataPropertiesAccessor> list = new List<IDataPropertiesAccessor>(allColumnProperties);
		ImmutableListBuilder<ColumnOrigin> immutableListBuilder = new ImmutableListBuilder<ColumnOrigin>(list.Count);
		for (int i = 0; i < list.Count; i++)
		{
			immutableListBuilder.Add(ColumnOrigin.InvalidColumn);
		}
		return CreateConstantNullColumns(session, globalMethodRegistry, rowCount, list, immutableListBuilder.Build());
	}

	/// <summary>
	/// Writes rowCount rows for every column, in chunks no larger than the writer's Available
	/// capacity. Real and SingleReal rows are NaN and String rows are null entries. Most other
	/// listed types pass default-valued arrays along with the shared all-false flag buffer. A data
	/// type outside the chain writes nothing for a chunk, yet the writer is still advanced by that
	/// chunk.
	/// </summary>
	internal static CxxViewResult CreateConstantNullColumns(CxxSession session, GlobalMethodRegistry globalMethodRegistry, int rowCount, IEnumerable<IDataPropertiesAccessor> allColumnProperties, ImmutableList<ColumnOrigin> columnOrigins)
	{
		using CxxTableBuilder cxxTableBuilder = new CxxTableBuilder(session);
		ImmutableListBuilder<string> columnNamesBuilder = new ImmutableListBuilder<string>(Array.Empty<string>());
		ImmutableListBuilder<ImmutableDataColumnProperties> columnPropertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>(Array.Empty<ImmutableDataColumnProperties>());
		foreach (IDataPropertiesAccessor allColumnProperty in allColumnProperties)
		{
			// Reset for each column; a rowCount of 0 skips the loop, so no rows are written for
			// that column.
			ulong remainingRows = (ulong)rowCount;
			columnNamesBuilder.Add((string)allColumnProperty.GetProperty("Name"));
			columnPropertiesBuilder.Add(new ImmutableDataColumnProperties(allColumnProperty));
			DataType dataType = (DataType)allColumnProperty.GetProperty("DataType");
			CxxWriter cxxWriter = cxxTableBuilder.GetRowValuesWriter(dataType.CxxDataType);
			// Flag buffer sized to the first chunk and reused for the later chunks of this column.
			bool[] invalidFlags = new bool[Math.Min(cxxWriter.Available, remainingRows)];
			while (remainingRows > 0)
			{
				// Example: rowCount 10, with Available reporting 4 each time, gives chunks of 4, 4
				// and 2.
				ulong chunkSize = Math.Min(cxxWriter.Available, remainingRows);
				// The buffer doubles in size when a later chunk is larger than it.
				if (chunkSize > (ulong)invalidFlags.LongLength)
				{
					invalidFlags = new bool[invalidFlags.Length * 2];
				}
				if (dataType == DataType.Binary)
				{
					for (ulong i = 0uL; i < chunkSize; i++)
					{
						cxxWriter.WriteBinary(0uL, null, i);
					}
				}
				else if (dataType == DataType.Boolean)
				{
					cxxWriter.WriteBool(0uL, invalidFlags, invalidFlags, chunkSize);
				}
				else if (dataType == DataType.Currency)
				{
					cxxWriter.WriteDecimal(0uL, new decimal[chunkSize], invalidFlags, chunkSize);
				}
				else if (dataType == DataType.Date)
				{
					cxxWriter.WriteDate(0uL, new DateTime[chunkSize], invalidFlags, chunkSize);
				}
				else if (dataType == DataType.DateTime)
				{
					cxxWriter.WriteDateTime(0uL, new DateTime[chunkSize], invalidFlags, chunkSize);
				}
				else if (dataType == DataType.Integer)
				{
					cxxWriter.WriteInt(0uL, new int[chunkSize], invalidFlags, chunkSize);
				}
				else if (dataType == DataType.LongInteger)
				{
					cxxWriter.WriteLong(0uL, new long[chunkSize], invalidFlags, chunkSize);
				}
				else if (dataType == DataType.Real)
				{
					double[] nanValues = new double[chunkSize];
					for (ulong i = 0uL; i < chunkSize; i++)
					{
						nanValues[i] = double.NaN;
					}
					cxxWriter.WriteDouble(0uL, nanValues, chunkSize);
				}
				else if (dataType == DataType.SingleReal)
				{
					float[] nanValues = new float[chunkSize];
					for (ulong i = 0uL; i < chunkSize; i++)
					{
						nanValues[i] = float.NaN;
					}
					cxxWriter.WriteFloat(0uL, nanValues, chunkSize);
				}
				else if (dataType == DataType.String)
				{
					cxxWriter.WriteString(0uL, new string[chunkSize], chunkSize);
				}
				else if (dataType == DataType.Time)
				{
					cxxWriter.WriteTime(0uL, new DateTime[chunkSize], invalidFlags, chunkSize);
				}
				else if (dataType == DataType.TimeSpan)
				{
					cxxWriter.WriteTimeSpan(0uL, new TimeSpan[chunkSize], invalidFlags, chunkSize);
				}
				// Advancing after the write and subtracting the chunk keeps remainingRows equal to
				// the rows still to emit; the loop stops at zero.
				cxxWriter.Advance(chunkSize);
				remainingRows -= chunkSize;
			}
		}
		CxxTableId cxxTableId = cxxTableBuilder.BuildTable();
		ImmutableList<CxxColumnId> columnIds = new ImmutableList<CxxColumnId>(session.ColumnManager.Tables.GetAllCurrentColumnIds(cxxTableId));
		string resultId = Guid.NewGuid().ToString();
		// Unlike CreateEmptyColumns, this result carries fresh ResultProperties rather than
		// caller-supplied ones.
		return new CxxViewResult(new CxxCreateViewResult(resultId, cxxTableId, columnNamesBuilder.Build(), columnIds, columnPropertiesBuilder.Build(), columnOrigins, CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None), new ResultProperties(), session, globalMethodRegistry);
	}

	/// <summary>
	/// Adds resultRowCount rows of the same scalar, each added as an invalid item when the scalar
	/// is null. The column origin records a valid constant of dataType, and the column name is a
	/// random GUID.
	/// </summary>
	private static CxxDataColumn CreateConstantColumn<T>(CxxSession session, GlobalMethodRegistry globalMethodRegistry, DataType dataType, int resultRowCount, T scalarResult)
	{
		using DisposableCollection resources = new DisposableCollection();
		ColumnBuilder<T> columnBuilder = new ColumnBuilder<T>(session, globalMethodRegistry, DataPropertyRegistry.GetDefaultColumnProperties(), Guid.NewGuid().ToString(), dataType, ColumnOrigin.ValidConstant(dataType, scalarResult), resources);
		for (int i = 0; i < resultRowCount; i++)
		{
			if (scalarResult == null)
			{
				columnBuilder.AddInvalidItem();
			}
			else
			{
				columnBuilder.AddItem(scalarResult);
			}
		}
		return columnBuilder.Build();
	}
}
