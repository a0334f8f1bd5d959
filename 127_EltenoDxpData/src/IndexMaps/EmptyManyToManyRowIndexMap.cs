using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.IndexMaps
{
	/// <summary>
	/// An immutable cache value that represents an empty IRowIndexMap
	/// </summary>
	[Immutable]
	[NotPersisted]
	internal class EmptyManyToManyRowIndexMap : IRowIndexMap
	{
		/// <summary>
		/// Only the two row counts are kept; every lookup answers "no match" sized to these counts.
		/// </summary>
		private readonly int baseRowCount;
		private readonly int derivedRowCount;

		/// <summary>
		/// Instantiates an EmptyManyToManyIndexMap cache object with the desired sizes.
		/// </summary>
		/// <param name="baseRowCount"> The base row count, i.e. the number of rows in the column that the index map maps into. </param>
		/// <param name="derivedRowCount"> The derived row count, i.e. the number of rows in the columns the indices in the index map maps to. </param>
		internal EmptyManyToManyRowIndexMap(int baseRowCount, int derivedRowCount)
		{
			this.baseRowCount = baseRowCount;
			this.derivedRowCount = derivedRowCount;
			// Validation runs after both fields are assigned because it reads them back through
			// the public properties.
			IndexMap.ValidateIRowIndexMap(this);
		}

		/// <see cref=" IRowIndexMap.BaseRowCount"/>
		public int BaseRowCount
		{
			get { return baseRowCount; }
		}

		/// <see cref=" IRowIndexMap.DerivedRowCount"/>
		public int DerivedRowCount
		{
			get { return derivedRowCount; }
		}

		int IDataCacheValueType.ByteSize
		{
			// No size is reported; any cache code that asks for the byte size of this value
			// throws.
			get { throw new NotSupportedException(); }
		}

		bool IDataCacheValueType.Immutable
		{
			get { return true; }
		}

		int IDataCacheValueType.SizeWithChildren
		{
			get { throw new NotSupportedException(); }
		}

		/// <see cref=" IRowIndexMap.GetBaseRowIndex"/>
		public int GetBaseRowIndex(int derivedRowIndex)
		{
			// -1 signals that the derived row maps to no base row, for any input including
			// out-of-range indexes.
			return -1;
		}

		/// <see cref=" IRowIndexMap.GetBaseRowIndexes(int)"/>
		public IndexSet GetBaseRowIndexes(int derivedRowIndex)
		{
			// An empty set sized to the base row count, so callers can combine it with other
			// base-side sets of the same size.
			return new IndexSet(BaseRowCount, false);
		}

		/// <see cref=" IRowIndexMap.GetBaseRowIndexes(IndexSet)"/>
		public IndexSet GetBaseRowIndexes(IndexSet derivedIndexSet)
		{
			return new IndexSet(BaseRowCount, false);
		}

		/// <see cref=" IRowIndexMap.GetDerivedRowIndex"/>
		public int GetDerivedRowIndex(int baseRowIndex)
		{
			return -1;
		}

		/// <see cref=" IRowIndexMap.GetDerivedRowIndexes(int)"/>
		public IndexSet GetDerivedRowIndexes(int baseRowIndex)
		{
			// Sized to the derived side, so a base row of any value yields an empty set over
			// derivedRowCount rows.
			return new IndexSet(derivedRowCount, false);
		}

		/// <see cref=" IRowIndexMap.GetDerivedRowIndexes(IndexSet)"/>
		public IndexSet GetDerivedRowIndexes(IndexSet baseIndexSet)
		{
			return new IndexSet(derivedRowCount, false);
		}

		/// <see cref="ISerializable.GetObjectData"/>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Marked NotPersisted; serializing this map always throws.
			throw new NotSupportedException();
		}
	}
}
