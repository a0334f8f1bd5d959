using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Container where calculation results are temporarily stored
	/// when the user has invoked the mode where a number of 
	/// calculations are accumulated and then executed concurrently. Multiple
	/// accumulators can be created but only the calculation results that 
	/// have been created by the current accumulator (the one in use) will
	/// be held in the instance of the last used <see cref="ResultAccumulator"/>.
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class ResultAccumulator : IDisposable
	{
		/// <summary>
		/// Tracks disposal of the accumulator; Dispose clears it and disposes the collection of
		/// owned resources.
		/// </summary>
		DisposeTracker disposeTracker;

		/// <summary>
		/// Keyed by identifier; all items under one identifier must belong to the same table.
		/// </summary>
		Dictionary<CalculationResultsIdentifier,ResultAccumulatorResult<Data.CxxDataColumn>> columns;

		Dictionary<CalculationResultsIdentifier, ResultAccumulatorResult<CalculationColumnBuilderContext>> calculationColumnBuilderContexts;
		DisposableCollection disposable;

		internal ResultAccumulator()
		{
			disposeTracker = DisposeTrackerLog<ResultAccumulator>.CreateDisposeTracker();
			disposable = new DisposableCollection();
			calculationColumnBuilderContexts = new Dictionary<CalculationResultsIdentifier, ResultAccumulatorResult<CalculationColumnBuilderContext>>();
			columns = new Dictionary<CalculationResultsIdentifier, ResultAccumulatorResult<CxxDataColumn>>();
		}

		internal Dictionary<CalculationResultsIdentifier,ResultAccumulatorResult<CalculationColumnBuilderContext>> CalculationColumnBuilderContexts { get { return calculationColumnBuilderContexts; } }
		internal Dictionary<CalculationResultsIdentifier, ResultAccumulatorResult<CxxDataColumn>> Columns { get { return columns; } }
		internal DisposableCollection DisposableCollection { get { return disposable; } }

		/// <summary>
		/// Adding under an existing identifier appends the column, but only when the table name
		/// matches; otherwise the call throws NotSupportedException.
		/// </summary>
		internal void AddColumns(CalculationResultsIdentifier id, DataTable table, CxxDataColumn newColumn)
		{
			if (columns.ContainsKey(id))
			{
				if (columns[id].TableName != table.Name)
				{
					throw new NotSupportedException("The columns referred to by a CalculationResultsId needs to belong to the same table");
				}
				columns[id].Items.Add(newColumn);
			}
			else
			{
				List<CxxDataColumn> list = new List<CxxDataColumn>();
				list.Add(newColumn);
				columns.Add(id, new ResultAccumulatorResult<CxxDataColumn>( id, table.Name,false, list));
			}
		}
		/// <summary>
		/// Add a column to the result accumulator with an identifier, a data table identifier and the ColumnBuilder.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="table"></param>
		/// <param name="builder"></param>
		[ApiVersion("2.0")]
		public void AddColumns(CalculationResultsIdentifier id, DataTable table, ColumnBuilder builder)
		{
			// Table name comparison is exact and ordinal; the first add fixes the table for the
			// identifier.
			if (calculationColumnBuilderContexts.ContainsKey(id))
			{
				if (calculationColumnBuilderContexts[id].TableName != table.Name)
				{
					throw new NotSupportedException("The columns referred to by a CalculationResultsId needs to belong to the same table");
				}
				calculationColumnBuilderContexts[id].Items.Add(new CalculationColumnBuilderContext(id,builder));
			}
			else
			{
				List<CalculationColumnBuilderContext> list = new List<CalculationColumnBuilderContext>();
				list.Add(new CalculationColumnBuilderContext(id,builder));
				// Entries created here are marked as not table-defining, unlike those created by
				// AddTable.
				calculationColumnBuilderContexts.Add(id, new ResultAccumulatorResult<CalculationColumnBuilderContext>(id, table.Name, false, list));
			}
		}
		/// <summary>
		/// Add a collection of columnbuilders with an identifier and a data table identifier.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="table"></param>
		/// <param name="columns"></param>
		[ApiVersion("2.0")]
		public void AddColumns(CalculationResultsIdentifier id, DataTable table, IEnumerable<ColumnBuilder> columns)
		{
			// Each builder is added separately, so a table mismatch partway through leaves the
			// earlier builders already added.
			foreach(ColumnBuilder builder in columns)
			{
				AddColumns(id, table, builder);
			}
		}
		/// <summary>
		/// Add table with a calculation result identifier, the table name and a column builder.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="tableName"></param>
		/// <param name="builder"></param>
		[ApiVersion("2.0")]
		public void AddTable(CalculationResultsIdentifier id, string tableName, ColumnBuilder builder)
		{
			// The table-defining flag is set only by the first add; a later AddColumns under the
			// same identifier with the same name appends to this entry.
			if (calculationColumnBuilderContexts.ContainsKey(id))
			{
				if (calculationColumnBuilderContexts[id].TableName != tableName)
				{
					throw new NotSupportedException("The columns referred to by a CalculationResultsId needs to belong to the same table");
				}
				calculationColumnBuilderContexts[id].Items.Add(new CalculationColumnBuilderContext(id, builder));
			}
			else
			{
				List<CalculationColumnBuilderContext> list = new List<CalculationColumnBuilderContext>();
				list.Add(new CalculationColumnBuilderContext(id, builder));
				calculationColumnBuilderContexts.Add(id, new ResultAccumulatorResult<CalculationColumnBuilderContext>(id,tableName,true, list));
			}
		}

		/// <summary>
		/// Add a table with a calculation results id, the table name and a collection of columnbuilders.
		/// </summary>
		/// <param name="id"></param>
		/// <param name="tableName"></param>
		/// <param name="newColumns"></param>
		[ApiVersion("2.0")]
		public void AddTable(CalculationResultsIdentifier id, string tableName, IEnumerable<ColumnBuilder> newColumns)
		{
			foreach (ColumnBuilder builder in newColumns)
			{
				AddTable(id, tableName, builder);
			}
		}

		/// <summary>
		/// Adds every given context under tableId without checking that each context's own Id
		/// matches it.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void AddTable(CalculationResultsIdentifier tableId, string tableName, IEnumerable<CalculationColumnBuilderContext> identifiableColumns)
		{
			if (calculationColumnBuilderContexts.ContainsKey(tableId))
			{
				if (calculationColumnBuilderContexts[tableId].TableName != tableName)
				{
					throw new NotSupportedException("The columns referred to by a CalculationResultsId needs to belong to the same table");
				}
				calculationColumnBuilderContexts[tableId].Items.AddRange(identifiableColumns);
			}
			else
			{
				calculationColumnBuilderContexts.Add(tableId, new ResultAccumulatorResult<CalculationColumnBuilderContext>(tableId, tableName, true, identifiableColumns));
			}
		}
		/// <summary>
		/// Free the internal data created when adding columns or tables.
		/// </summary>
		[ApiVersion("2.0")]
		public void Dispose()
		{
			// After Dispose the collection is set to null, so a second Dispose call throws
			// NullReferenceException.
			DisposeTracker.DisposeAndClear(ref disposeTracker);
			disposable.Dispose();
			disposable = null;
		}
	}
}
