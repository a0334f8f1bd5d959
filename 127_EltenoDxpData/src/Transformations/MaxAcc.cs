/*
 * Per-group accumulators for max, min, first and none, created through data type visitors, plus
 * AccumulatorCache, which keeps one accumulator per column name and method name.
 * AddAggregationMethod creates or reuses an accumulator, sizes it with rowCount and binds it to
 * the column's cursor. Callers then call AddResult to open new result slots and Accumulate(slot)
 * for each row, then Terminate, which seals the buffers. GetResults yields one value per slot.
 * Because Max and Min keep slot 0 outside their buffers until Terminate, results should be read
 * only after Terminate.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// Keeps the largest value per result slot, ordered by the column's comparer. A slot that never
	/// receives a value is reported as null.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class MaxAcc<T> : LegacyGroupAccumulator
	{
		/// <summary>
		/// results and isNotNull are parallel buffers indexed by result slot, and size is the
		/// number of slots in use, which can be less than the buffer length after growth.
		/// </summary>
		IList<T> results;
		IList<bool> isNotNull;
		readonly IComparer<T> comparer;

		DataValueCursor<T> cursor;
		int size;

		/// <summary>
		/// Slot 0 is held in these two fields rather than in the buffers, and Terminate copies them
		/// into index 0.
		/// </summary>
		T firstValue;
		bool firstValueIsNotNull;

		public MaxAcc(IComparer<T> comparer)
		{
			this.comparer = comparer;
		}

		/// <summary>
		/// Every slot starts at default(T) with isNotNull false, and size starts at resultCount, so
		/// slots 0 to resultCount - 1 can be accumulated at once.
		/// </summary>
		public void Initialize(int resultCount)
		{
			DataBufferBuilder<T> valuesBuilder = new MinimalDataBufferBuilder<T>(true);
			valuesBuilder.AddMultipleDefault(resultCount);
			results = valuesBuilder;
			size = resultCount;

			DataBufferBuilder<bool> isNotValueBuilder = new MinimalDataBufferBuilder<bool>(true);
			isNotValueBuilder.AddMultipleDefault(resultCount);
			isNotNull = isNotValueBuilder;
		}

		/// <summary>
		/// Moves the separately held slot 0 into the buffers, then replaces both builders with
		/// built buffers. After this, AddResult, Accumulate and a second Terminate would fail their
		/// casts back to DataBufferBuilder.
		/// </summary>
		public void Terminate()
		{
			if (size > 0)
			{
				results[0] = firstValue;
				isNotNull[0] = firstValueIsNotNull;
			}

			results = ((DataBufferBuilder<T>)results).Build();
			isNotNull = ((DataBufferBuilder<bool>)isNotNull).Build();
		}

		/// <summary>
		/// Opens one more slot. When size passes the buffer length, both buffers grow to the same
		/// suggested size so they stay parallel. Slot 0 is not tracked here, so a fresh accumulator
		/// with resultCount 0 that gets one AddResult has size 1.
		/// </summary>
		public void AddResult()
		{
			size++;
			if (size > results.Count)
			{
				int newSize = AggregationMethod.GetSuggestedResizeSize(results.Count);
				((DataBufferBuilder<T>)results).AddMultipleDefault(newSize - results.Count);
				((DataBufferBuilder<bool>)isNotNull).AddMultipleDefault(newSize - isNotNull.Count);
			}
		}

		/// <summary>
		/// Returns one value per slot up to size, null where no value arrived. The same DataValue
		/// instance is overwritten on each step, so a consumer must read it before advancing.
		/// </summary>
		public IEnumerable<DataValue> GetResults()
		{
			DataValue<T> result = DataValue.Create<T>();
			IEnumerator<bool> isNotNullEnumerator = isNotNull.GetEnumerator();
			for (int i = 0; i < size; i++)
			{
				isNotNullEnumerator.MoveNext();
				if (!isNotNullEnumerator.Current)
				{
					result.SetNullValue();
					yield return result;
				}
				else
				{
					result.ValidValue = results[i];
					yield return result;
				}
			}
		}

		/// <summary>
		/// Takes no validity check of its own. It relies on the caller to invoke it only when the
		/// cursor holds a valid value, which ColumnAccumulatorCache does.
		/// </summary>
		public void Accumulate(int resultIndex)
		{
			T currentValue = cursor.CurrentValue;

			if (resultIndex == 0) //Faster, less memory, than adding to first cell
			{
				if (!firstValueIsNotNull)
				{
					firstValueIsNotNull = true;
					firstValue = currentValue;
				}
				else
				{
					// The value is replaced only on a strictly greater comparison, so ties keep
					// the first one seen. With 3, 7, 7, 5, the slot becomes 3, then 7, and stays
					// 7.
					if (comparer.Compare(firstValue, currentValue) < 0)
						firstValue = currentValue;
				}
			}
			else
			{
				if (!isNotNull[resultIndex])
				{
					isNotNull[resultIndex] = true;
					results[resultIndex] = currentValue;
				}
				else
				{
					if (comparer.Compare(results[resultIndex], currentValue) < 0)
						results[resultIndex] = currentValue;
				}
			}
		}

		/// <summary>
		/// Only the first cursor is used, and it must carry values of type T or the cast throws.
		/// </summary>
		public void SetCursor(IList<DataValueCursor> cursors)
		{
			cursor = (DataValueCursor<T>)cursors[0];
		}
	}


	/// <summary>
	/// Each creator is passed to DataType.Accept, so the visitor picks T from the column's data
	/// type and builds the matching generic accumulator.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FirstCreator : DataTypeVisitorAdapter<LegacyGroupAccumulator>
	{
		protected override LegacyGroupAccumulator Visit<T>(DataType dataType)
		{
			return new FirstAcc<T>();
		}
	}

	[DoNotUseOutsideAssembly]
	internal class NoneCreator : DataTypeVisitorAdapter<LegacyGroupAccumulator>
	{
		protected override LegacyGroupAccumulator Visit<T>(DataType dataType)
		{
			return new NoneAcc<T>();
		}
	}

	[DoNotUseOutsideAssembly]
	internal class MaxCreator : DataTypeVisitorAdapter<LegacyGroupAccumulator>
	{
		readonly DataRowReaderColumn col;

		public MaxCreator(DataRowReaderColumn col)
		{
			this.col = col;
		}

		/// <summary>
		/// The column's comparer is cast to IComparer&lt;T&gt;, and that cast fails if the comparer
		/// does not match the column's value type.
		/// </summary>
		protected override LegacyGroupAccumulator Visit<T>(DataType dataType)
		{
			return new MaxAcc<T>((IComparer<T>)col.Properties.Comparer);
		}
	}

	[DoNotUseOutsideAssembly]
	internal class MinCreator : DataTypeVisitorAdapter<LegacyGroupAccumulator>
	{
		readonly DataRowReaderColumn col;

		public MinCreator(DataRowReaderColumn col)
		{
			this.col = col;
		}

		protected override LegacyGroupAccumulator Visit<T>(DataType dataType)
		{
			return new MinAcc<T>((IComparer<T>)col.Properties.Comparer);
		}
	}

	/// <summary>
	/// Mirrors MaxAcc with the comparison reversed. A value replaces the slot only when it is
	/// strictly smaller, so with 4, 2, 2, 9 the slot becomes 4 and then stays 2.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class MinAcc<T> : LegacyGroupAccumulator
	{
		IList<T> results;
		IList<bool> isNotNull;
		readonly IComparer<T> comparer;

		DataValueCursor<T> cursor;
		int size;

		T firstValue;
		bool firstValueIsNotNull;

		public MinAcc(IComparer<T> comparer)
		{
			this.comparer = comparer;
		}

		public void Initialize(int resultCount)
		{
			DataBufferBuilder<T> valuesBuilder = new MinimalDataBufferBuilder<T>(true);
			valuesBuilder.AddMultipleDefault(resultCount);
			results = valuesBuilder;
			size = resultCount;

			DataBufferBuilder<bool> isNotValueBuilder = new MinimalDataBufferBuilder<bool>(true);
			isNotValueBuilder.AddMultipleDefault(resultCount);
			isNotNull = isNotValueBuilder;
		}

		public void Terminate()
		{
			if (size > 0)
			{
				results[0] = firstValue;
				isNotNull[0] = firstValueIsNotNull;
			}

			results = ((DataBufferBuilder<T>)results).Build();
			isNotNull = ((DataBufferBuilder<bool>)isNotNull).Build();
		}

		public void AddResult()
		{
			size++;
			if (size > results.Count)
			{
				int newSize = AggregationMethod.GetSuggestedResizeSize(results.Count);
				((DataBufferBuilder<T>)results).AddMultipleDefault(newSize - results.Count);
				((DataBufferBuilder<bool>)isNotNull).AddMultipleDefault(newSize - isNotNull.Count);
			}
		}

		public IEnumerable<DataValue> GetResults()
		{
			DataValue<T> result = DataValue.Create<T>();
			IEnumerator<bool> isNotNullEnumerator = isNotNull.GetEnumerator();
			for (int i = 0; i < size; i++)
			{
				isNotNullEnumerator.MoveNext();
				if (!isNotNullEnumerator.Current)
				{
					result.SetNullValue();
					yield return result;
				}
				else
				{
					result.ValidValue = results[i];
					yield return result;
				}
			}
		}

		public void Accumulate(int resultIndex)
		{
			T currentValue = cursor.CurrentValue;

			if (resultIndex == 0) //Faster, less memory, than adding to first cell
			{
				if (!firstValueIsNotNull)
				{
					firstValueIsNotNull = true;
					firstValue = currentValue;
				}
				else
				{
					if (comparer.Compare(firstValue, currentValue) > 0)
						firstValue = currentValue;
				}
			}
			else
			{
				if (!isNotNull[resultIndex])
				{
					isNotNull[resultIndex] = true;
					results[resultIndex] = currentValue;
				}
				else
				{
					if (comparer.Compare(results[resultIndex], currentValue) > 0)
						results[resultIndex] = currentValue;
				}
			}
		}

		public void SetCursor(IList<DataValueCursor> cursors)
		{
			cursor = (DataValueCursor<T>)cursors[0];
		}
	}

	/// <summary>
	/// Keeps the first valid value seen for each slot and ignores later ones, and it checks cursor
	/// validity itself. Unlike Max and Min, it stores slot 0 in the buffers directly.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class FirstAcc<T> : LegacyGroupAccumulator
	{
		private IList<T> values;
		private IList<bool> isValid;

		private int size;
		private DataValueCursor<T> cursor;

		public void Accumulate(int resultIndex)
		{
			if (!isValid[resultIndex] && cursor.IsCurrentValueValid)
			{
				values[resultIndex] = cursor.CurrentValue;
				isValid[resultIndex] = true;
			}
		}

		public void SetCursor(IList<DataValueCursor> cursors)
		{
			cursor = cursors[0] as DataValueCursor<T>;
		}

		public void Initialize(int resultCount)
		{
			size = resultCount;

			DataBufferBuilder<T> valuesBuilder = new MinimalDataBufferBuilder<T>(true);
			valuesBuilder.AddMultipleDefault(resultCount);
			values = valuesBuilder;

			DataBufferBuilder<bool> isValidBuilder = new MinimalDataBufferBuilder<bool>(true);
			isValidBuilder.AddMultipleDefault(resultCount);
			isValid = isValidBuilder;
		}

		public void Terminate()
		{
			values = ((DataBufferBuilder<T>)values).Build();
			isValid = ((DataBufferBuilder<bool>)isValid).Build();
		}

		public void AddResult()
		{
			size++;
			if (size > values.Count)
			{
				int newSize = AggregationMethod.GetSuggestedResizeSize(values.Count);
				((DataBufferBuilder<T>)values).AddMultipleDefault(newSize - values.Count);
				((DataBufferBuilder<bool>)isValid).AddMultipleDefault(newSize - isValid.Count);
			}
		}

		public IEnumerable<DataValue> GetResults()
		{
			DataValue<T> result = DataValue.Create<T>();
			IEnumerator<bool> isValidEnumerator = isValid.GetEnumerator();
			for (int i = 0; i < size; i++)
			{
				isValidEnumerator.MoveNext();
				if (isValidEnumerator.Current)
				{
					result.ValidValue = values[i];
					yield return result;
				}
				else
				{
					result.SetNullValue();
					yield return result;
				}
			}
		}
	}

	/// <summary>
	/// Yields a value only when exactly one valid value reached a slot. A second call to Accumulate
	/// for that slot clears isValid, even when the values are equal, and isSet keeps it from being
	/// filled again.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class NoneAcc<T> : LegacyGroupAccumulator
	{
		IList<T> values;
		IList<bool> isSet;
		IList<bool> isValid;

		int size;
		DataValueCursor<T> cursor;

		/// <summary>
		/// Through ColumnAccumulatorCache, invalid values never arrive, so values 5 then 5 give
		/// null, and a single 5 gives 5.
		/// </summary>
		public void Accumulate(int resultIndex)
		{
			if (!isSet[resultIndex])
			{
				if (cursor.IsCurrentValueValid)
				{
					values[resultIndex] = cursor.CurrentValue;
					isValid[resultIndex] = true;
					isSet[resultIndex] = true;
				}
			}
			else
			{
				isValid[resultIndex] = false;
			}
		}

		public void SetCursor(IList<DataValueCursor> cursors)
		{
			cursor = cursors[0] as DataValueCursor<T>;
		}

		public void Initialize(int resultCount)
		{
			size = resultCount;

			DataBufferBuilder<T> valuesBuilder = new MinimalDataBufferBuilder<T>(true);
			valuesBuilder.AddMultipleDefault(resultCount);
			values = valuesBuilder;

			DataBufferBuilder<bool> isValidBuilder = new MinimalDataBufferBuilder<bool>(true);
			isValidBuilder.AddMultipleDefault(resultCount);
			isValid = isValidBuilder;

			DataBufferBuilder<bool> isSetBuilder = new MinimalDataBufferBuilder<bool>(true);
			isSetBuilder.AddMultipleDefault(resultCount);
			isSet = isSetBuilder;
		}

		public void Terminate()
		{
			values = ((DataBufferBuilder<T>)values).Build();
			isValid = ((DataBufferBuilder<bool>)isValid).Build();
		}

		public void AddResult()
		{
			size++;
			if (size > values.Count)
			{
				int newSize = AggregationMethod.GetSuggestedResizeSize(values.Count);
				((DataBufferBuilder<T>)values).AddMultipleDefault(newSize - values.Count);
				((DataBufferBuilder<bool>)isValid).AddMultipleDefault(newSize - isValid.Count);
				((DataBufferBuilder<bool>)isSet).AddMultipleDefault(newSize - isSet.Count);
			}
		}

		public IEnumerable<DataValue> GetResults()
		{
			DataValue<T> result = DataValue.Create<T>();
			IEnumerator<bool> isValidEnumerator = isValid.GetEnumerator();
			for (int i = 0; i < size; i++)
			{
				isValidEnumerator.MoveNext();
				if (isValidEnumerator.Current)
				{
					result.ValidValue = values[i];
					yield return result;
				}
				else
				{
					result.SetNullValue();
					yield return result;
				}
			}
		}
	}

	/// <summary>
	/// Groups accumulators by column name with the default, case-sensitive string comparison. Its
	/// AddResult, Accumulate and Terminate fan out to every column cache.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AccumulatorCache
	{
		readonly Dictionary<string, ColumnAccumulatorCache> columnToCache = new Dictionary<string, ColumnAccumulatorCache>();

		#region Internal methods

		public void AddResult()
		{
			foreach (ColumnAccumulatorCache accCache in columnToCache.Values)
				accCache.AddResult();
		}

		public void Accumulate(int identityPosition)
		{
			foreach (ColumnAccumulatorCache accCache in columnToCache.Values)
				accCache.Accumulate(identityPosition);
		}

		public void Terminate()
		{
			foreach (ColumnAccumulatorCache accCache in columnToCache.Values)
				accCache.Terminate();
		}

		/// <summary>
		/// Returns the existing accumulator when this column and method pair was already added. In
		/// that case rowCount is ignored, and an earlier accumulator is not resized.
		/// </summary>
		public LegacyGroupAccumulator AddAggregationMethod(string methodName,
		DataRowReaderColumn column, int rowCount)
		{
			string columnName = column.Name;
			ColumnAccumulatorCache accumulatorCache;
			if (!columnToCache.TryGetValue(columnName, out accumulatorCache))
			{
				accumulatorCache = new ColumnAccumulatorCache(column);
				columnToCache.Add(columnName, accumulatorCache);
			}

			return accumulatorCache.AddGroupAccumulator(methodName, rowCount);
		}

		#endregion

		#region Internal Classes
		/// <summary>
		/// Method names are matched case-insensitively, so "MAX" and "max" share one accumulator.
		/// Any name other than max, min, first or none throws InvalidOperation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		class ColumnAccumulatorCache
		{
			readonly DataRowReaderColumn column;
			readonly Dictionary<string, LegacyGroupAccumulator> nameToAccumulator;

			public ColumnAccumulatorCache(DataRowReaderColumn column)
			{
				this.column = column;
				nameToAccumulator = new Dictionary<string, LegacyGroupAccumulator>(StringComparer.OrdinalIgnoreCase);
			}

			public LegacyGroupAccumulator AddGroupAccumulator(string aggregationMethod, int rowCount)
			{
				LegacyGroupAccumulator accumulator;
				if (!nameToAccumulator.TryGetValue(aggregationMethod, out accumulator))
				{
					if (aggregationMethod.Equals("max", StringComparison.OrdinalIgnoreCase))
					{
						MaxCreator creator = new MaxCreator(column);
						accumulator = column.DataType.Accept(creator);
					}
					else if (aggregationMethod.Equals("min", StringComparison.OrdinalIgnoreCase))
					{
						MinCreator creator = new MinCreator(column);
						accumulator = column.DataType.Accept(creator);
					}
					else if (aggregationMethod.Equals("first", StringComparison.OrdinalIgnoreCase))
					{
						FirstCreator creator = new FirstCreator();
						accumulator = column.DataType.Accept(creator);
					}
					else if (aggregationMethod.Equals("none", StringComparison.OrdinalIgnoreCase))
					{
						NoneCreator creator = new NoneCreator();
						accumulator = column.DataType.Accept(creator);
					}
					else
						throw ExceptionHelper.InvalidOperation("Unknown aggregation method.");


					//Initialize accumulator
					accumulator.Initialize(rowCount);

					//Add created accumulator to its cache
					nameToAccumulator.Add(aggregationMethod, accumulator);

					//Specify cursors. LegacyGroupAccumulator accumulates with only one cursor.
					accumulator.SetCursor(new DataValueCursor[] { column.Cursor });

				}
				return accumulator;
			}

			public void AddResult()
			{
				foreach (LegacyGroupAccumulator accumulator in nameToAccumulator.Values)
					accumulator.AddResult();
			}

			/// <summary>
			/// When the column's current value is not valid, the row is skipped for all of this
			/// column's accumulators. Max, Min and None therefore never see nulls, and a slot with
			/// no valid rows stays null.
			/// </summary>
			public void Accumulate(int identityPosition)
			{
				if (column.Cursor.CurrentDataValue.HasValidValue)
				{
					foreach (LegacyGroupAccumulator accumulator in nameToAccumulator.Values)
						accumulator.Accumulate(identityPosition);
				}
			}

			public void Terminate()
			{
				foreach (LegacyGroupAccumulator accumulator in nameToAccumulator.Values)
					accumulator.Terminate();
			}
		}
        #endregion
	}
}
