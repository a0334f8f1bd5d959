/*
 * Maps every row index to itself over a fixed row count, serving both as an IRowIndexMap and as a
 * ValueMap. Single indexes outside 0 to rowCount-1 map to -1 or to an empty set. Index-set lookups
 * require a set whose capacity equals the row count. They return the set itself when it is
 * read-only and a copy otherwise. The only state is the row count, which is also all that gets
 * serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Identity map performs a zero cost Map that maps index in to index out properly.
	/// </summary>
	[Serializable]
	class IdentityIndexMap : ValueMap, IRowIndexMap
	{
		/// <summary>
		/// Base, derived and value row counts all equal this number.
		/// </summary>
		private int rowCount;

		internal IdentityIndexMap(int rowCount)
		{
			this.rowCount = rowCount;

			// Runs the shared map validation on the finished instance, so the count must be set
			// first.
			IndexMap.ValidateIRowIndexMap(this);
		}

		#region Serialization Info

		protected IdentityIndexMap(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
			this.rowCount = info.GetInt32("RowCount");
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
            base.GetObjectData(info, context);
			info.AddValue("RowCount", this.rowCount);
		}

		#endregion

		#region IRowIndexMap Members

		public int BaseRowCount
		{
			get { return this.rowCount; }
		}

		public int DerivedRowCount
		{
			get { return this.rowCount; }
		}

		public int GetBaseRowIndex(int derivedRowIndex)
		{
			if(!ValidIndex(derivedRowIndex))
			{
				return -1;
			}
			return derivedRowIndex;
		}

        /// <summary>
        /// An out-of-range index gives an empty set of capacity rowCount instead of -1.
        /// </summary>
        public IndexSet GetBaseRowIndexes(int derivedRowIndex)
        {
            IndexSet result = new IndexSet(this.rowCount, false);
            if (!ValidIndex(derivedRowIndex))
            {
                return result;
            }
            result.AddIndex(derivedRowIndex);
            return result;
        }
		/// <summary>
		/// A read-only set can be handed back as is; a writable one is copied so the caller never
		/// gets an alias of its own input.
		/// </summary>
		public IndexSet GetBaseRowIndexes(IndexSet derivedIndexSet)
		{
			ValidateIndexSet(derivedIndexSet);
			if(derivedIndexSet.IsReadOnly)
			{
				return derivedIndexSet;
			}
			else
			{
				return new IndexSet(derivedIndexSet);
			}
		}

		public int GetDerivedRowIndex(int baseRowIndex)
		{
			if(!ValidIndex(baseRowIndex))
			{
				return  -1;
			}
			return baseRowIndex;
		}

		/// <summary>
		/// The map is symmetric, so each derived, value and row lookup delegates to the matching
		/// base lookup.
		/// </summary>
		public IndexSet GetDerivedRowIndexes(int baseRowIndex)
		{
			return this.GetBaseRowIndexes(baseRowIndex);
		}

		public IndexSet GetDerivedRowIndexes(IndexSet baseIndexSet)
		{
			return GetBaseRowIndexes(baseIndexSet);
		}

		#endregion

		#region ValueMap Members

		public override int RowCount
		{
			get { return this.rowCount; }
		}

		public override int GetValueIndex(int rowIndex)
		{
			if(!ValidIndex(rowIndex))
			{
				return -1;
			}
			return rowIndex;
		}

		public override IndexSet GetValueIndexes(IndexSet rowIndexSet)
		{
			return this.GetBaseRowIndexes(rowIndexSet);
		}

		/// <summary>
		/// Fills valueIndexes from position 0 with start through end inclusive; for example start 3
		/// and end 5 write 3, 4, 5 into slots 0 to 2.
		/// </summary>
		internal override void GetValueIndexes(int start, int end, int[] valueIndexes)
		{
			IndexMap.ValidateGetValuesArguments(start, end, valueIndexes, this.RowCount);

			int index = 0;
			for(int j = start ; j <= end ; ++j)
			{
				valueIndexes[index] = j;
				++index;
			}
		}

		public override IndexSet GetRowIndexes(int valueIndex)
		{
			return GetBaseRowIndexes(valueIndex);
		}

		public override IndexSet GetRowIndexes(IndexSet valueIndexSet)
		{
			return this.GetBaseRowIndexes(valueIndexSet);
		}

		/// <summary>
		/// Only the row count is stored, hence the size of one int.
		/// </summary>
		protected override int ByteSizeCore
		{
			get { return sizeof(int); }
		}

		protected override bool ImmutableCore
		{
			get { return true; }
		}


		protected override int SizeWithChildrenCore
		{
			get { return ByteSizeCore; }
		}

		#endregion

		#region Private Helpers

		private bool ValidIndex(int valueIndex)
		{
			if(valueIndex < 0 || valueIndex >= this.rowCount)
			{
				return false;
			}
			return true;
		}

		private void ValidateIndexSet(IndexSet indexSet)
		{
			// Capacity must match exactly, so a set from a map with another row count is rejected.
			if(indexSet.Capacity != this.rowCount)
			{
				throw new ArgumentException("IndexSet capacity differs");
			}
		}
		#endregion
	}
}
