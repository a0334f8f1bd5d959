/*
 * For each group, keeps the value when the group has exactly one row, and yields null otherwise.
 * Initialize must run before Accumulate, and SetCursor must run before the first Accumulate,
 * because both supply state that Accumulate reads.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class NoneGroupAccumulator<T> : IIterativeGroupAccumulator
	{
		private ExpressionCursor<T> cursor;
		private bool[] isSet;
		private bool[] isValid;
		private int size;
		private T[] values;

		public IEnumerable<DataValue> GetResults()
		{
			// One DataValue is reused for every yield, so each result must be read before the
			// enumerator advances.
			DataValue<T> result = DataValue.Create<T>();
			for (int i = 0; i < this.size; i++)
			{
				if (this.isValid[i])
				{
					result.ValidValue = this.values[i];
				}
				else
				{
					result.SetNullValue();
				}

				yield return result;
			}
		}

		public void Initialize(int resultCount)
		{
			this.size = resultCount;
			this.values = new T[resultCount];
			this.isValid = new bool[resultCount];
			this.isSet = new bool[resultCount];
		}

		public void Terminate()
		{
		}

		public void Accumulate(int resultIndex)
		{
			// A second row in a group clears validity for good, and later rows land here too
			// because isSet stays true. Example: rows 7 then 8 give null, a lone 7 gives 7, and a
			// lone null row gives null.
			if (this.isSet[resultIndex])
			{
				this.isValid[resultIndex] = false;
			}
			else if (!this.isValid[resultIndex])
			{
				this.isSet[resultIndex] = true;

				if (this.cursor.IsCurrentValueValid)
				{
					this.values[resultIndex] = this.cursor.CurrentValue;
					this.isValid[resultIndex] = true;
				}
			}
		}

		public void SetCursor(IList<IDataRowCompatibleCursor> cursors)
		{
			this.cursor = cursors[0] as ExpressionCursor<T>;
		}
	}
}
