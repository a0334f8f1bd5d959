/*
 * Represents a many-to-many relation between base rows and derived rows. It is built from one
 * IndexSet of base rows per derived row. Construction flattens the relation into parallel lists of
 * pairs, so pair position i links base index baseIndexBuilder[i] with derived row
 * derivedIndexBuilder[i]. Those lists become two IndexMaps, and every lookup goes in one map and
 * out the other through the shared pair position. The instance is immutable, so
 * CreateMutationForRowsUpdated builds a new map after rows are removed, added, joined or replaced.
 * Serialization stores the two maps inline, or as separate embedded binary streams when
 * persisting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Persistence;

using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// A row index map M→D from values x to n:m relations x(d) = [y...z]
	/// </summary>
	[Serializable]
	[Immutable]
	internal sealed class ManyToManyRowIndexMap : IRowIndexMap, IDataCacheValueType, ISerializable
	{
		/// <summary>
		/// Pair position to base row index; together with derivedToMap it forms the two halves of
		/// the pair list.
		/// </summary>
		readonly IndexMap baseToMap;
		/// <summary>
		/// Capacity shared by all input sets; 0 when there were no input sets.
		/// </summary>
		readonly int baseRowCount;
		readonly IndexMap derivedToMap;

		/// <summary>
		/// Example with capacity 4 and sets {0}, {}, {1,2}: base pairs are 0, -1, 1, 2, 3 and
		/// derived pairs are 0, 1, 2, 2, -1, giving 3 derived rows.
		/// </summary>
		internal ManyToManyRowIndexMap(IEnumerable<IndexSet> derivedRowMappings)
		{
			DataBufferBuilder<int> baseIndexBuilder = new DataBufferBuilder<int>(false);
			DataBufferBuilder<int> derivedIndexBuilder = new DataBufferBuilder<int>(false);

			int derivedRowIndex = 0;
			bool baseMaxIndexFound = false;

			this.baseRowCount = -1;
			foreach (IndexSet indices in derivedRowMappings)
			{
				// The first set fixes the capacity, and every later set must have the same
				// capacity.
				if (this.baseRowCount == -1)
					this.baseRowCount = indices.Capacity;
				else
					Robustness.Validate(this.baseRowCount.Equals(indices.Capacity), "Different index set capacity.");

				// An empty set still records a pair with base -1, so the derived row exists but
				// maps to no base row.
				if (indices.IsEmpty)
				{
					baseIndexBuilder.Add(-1);
					derivedIndexBuilder.Add(derivedRowIndex);
				}
				else
				{
					foreach (int baseIndex in indices)
					{
						baseIndexBuilder.Add(baseIndex);
						derivedIndexBuilder.Add(derivedRowIndex);

						baseMaxIndexFound = baseMaxIndexFound || baseIndex == this.baseRowCount - 1;
					}
				}
				derivedRowIndex++;
			}
			// If no derived row refers to the last base row, a pair (baseRowCount-1, -1) is added
			// so that row still appears in baseToMap.
			if (this.baseRowCount == -1)
				this.baseRowCount = 0;
			else if (!baseMaxIndexFound)
			{
				baseIndexBuilder.Add(this.baseRowCount - 1);
				derivedIndexBuilder.Add(-1);
			}

			this.baseToMap = new IndexMap(baseIndexBuilder.Build());
			this.derivedToMap = new IndexMap(derivedIndexBuilder.Build());

			IndexMap.ValidateIRowIndexMap(this);
		}

		/// <summary>
		/// Reads Current before the first MoveNext, so the caller must already have moved the
		/// enumerator onto its first element; otherwise the body is the same as the IEnumerable
		/// constructor.
		/// </summary>
		internal ManyToManyRowIndexMap(IEnumerator<IndexSet> derivedRowMappings)
		{
			DataBufferBuilder<int> baseIndexBuilder = new DataBufferBuilder<int>(false);
			DataBufferBuilder<int> derivedIndexBuilder = new DataBufferBuilder<int>(false);

			int derivedRowIndex = 0;
			bool baseMaxIndexFound = false;

			this.baseRowCount = -1;
			do
			{
				IndexSet indices = derivedRowMappings.Current;

				if (this.baseRowCount == -1)
					this.baseRowCount = indices.Capacity;
				else
					Robustness.Validate(this.baseRowCount.Equals(indices.Capacity), "Different index set capacity.");

				if (indices.IsEmpty)
				{
					baseIndexBuilder.Add(-1);
					derivedIndexBuilder.Add(derivedRowIndex);
				}
				else
				{
					foreach (int baseIndex in indices)
					{
						baseIndexBuilder.Add(baseIndex);
						derivedIndexBuilder.Add(derivedRowIndex);
						baseMaxIndexFound = baseMaxIndexFound || baseIndex == this.baseRowCount - 1;
					}
				}
				derivedRowIndex++;
			} while (derivedRowMappings.MoveNext());
			if (this.baseRowCount == -1)
				this.baseRowCount = 0;
			else if (!baseMaxIndexFound)
			{
				baseIndexBuilder.Add(this.baseRowCount - 1);
				derivedIndexBuilder.Add(-1);
			}

			this.baseToMap = new IndexMap(baseIndexBuilder.Build());
			this.derivedToMap = new IndexMap(derivedIndexBuilder.Build());

			IndexMap.ValidateIRowIndexMap(this);
		}

		#region IRowIndexMap Members

		/// <summary>
		/// Gets the base row count.
		/// </summary>
		/// <value>The base row count.</value>
		public int BaseRowCount
		{
			get { return this.baseRowCount; }
		}

		/// <summary>
		/// Gets the base row index for the specified derived index.
		/// </summary>
		/// <param name="derivedRowIndex">Index of the derived row.</param>
		/// <returns></returns>
		public int GetBaseRowIndex(int derivedRowIndex)
		{
			// Finds the pair position for the derived row and reads the base index stored there.
			int middleIndex = this.derivedToMap.GetBaseRowIndex(derivedRowIndex);
			return this.baseToMap.GetDerivedRowIndex(middleIndex);
		}

		/// <summary>
		/// Gets the base rows indices for the specified derived index.
		/// If the specified <paramref name="derivedRowIndex"/> is invalid (eg: query for a table just created 
		/// but not yet populated) the returned IndexSet will be empty.
		/// </summary>
		/// <param name="derivedRowIndex">Index of the derived row.</param>
		/// <returns></returns>
		public IndexSet GetBaseRowIndexes(int derivedRowIndex)
		{
			// Collects every pair position of the derived row and maps them all to base indexes,
			// so one derived row can yield several base rows.
			IndexSet indexSetMidEnd = this.derivedToMap.GetBaseRowIndexes(derivedRowIndex);
			return this.baseToMap.GetDerivedRowIndexes(indexSetMidEnd);
		}

		/// <summary>
		/// Gets the base row indices for the derived indices.
		/// </summary>
		/// <param name="derivedIndexSet">The derived index set.</param>
		/// <returns></returns>
		public IndexSet GetBaseRowIndexes(IndexSet derivedIndexSet)
		{
			IndexSet indexSetMidEnd = this.derivedToMap.GetBaseRowIndexes(derivedIndexSet);
			return this.baseToMap.GetDerivedRowIndexes(indexSetMidEnd);
		}

		/// <summary>
		/// Gets the derived row count.
		/// </summary>
		/// <value>The derived row count.</value>
		public int DerivedRowCount
		{
			// Taken from derivedToMap, so derived rows that exist only through a -1 pair still
			// count.
			get { return this.derivedToMap.DerivedRowCount; }
		}

		/// <summary>
		/// Gets the derived row index for the specified <paramref name="baseRowIndex"/>, if the base row is
		/// being removed from the derived row set -1 will be returned.
		/// </summary>
		/// <param name="baseRowIndex">Index of the base row.</param>
		/// <returns></returns>
		public int GetDerivedRowIndex(int baseRowIndex)
		{
			// The reverse path: base row to pair position, then to the derived row.
			int middleIndex = this.baseToMap.GetBaseRowIndex(baseRowIndex);
			return this.derivedToMap.GetDerivedRowIndex(middleIndex);
		}

		/// <summary>
		/// Gets the derived row indexes for the specified base index.
		/// If the specified <paramref name="baseRowIndex"/> is invalid (eg: occurs if base table is unloaded) the returned 
		/// IndexSet will be empty.
		/// </summary>
		/// <param name="baseRowIndex">Index of the base row.</param>
		/// <returns></returns>
		public IndexSet GetDerivedRowIndexes(int baseRowIndex)
		{
			IndexSet indexSetMidEnd = this.baseToMap.GetBaseRowIndexes(baseRowIndex);
			return this.derivedToMap.GetDerivedRowIndexes(indexSetMidEnd);
		}

		/// <summary>
		/// Gets the derived row indexes for the specified base indexes.
		/// </summary>
		/// <param name="baseIndexSet">The base index set.</param>
		/// <returns></returns>
		public IndexSet GetDerivedRowIndexes(IndexSet baseIndexSet)
		{
			IndexSet indexSetMidEnd = this.baseToMap.GetBaseRowIndexes(baseIndexSet);
			return this.derivedToMap.GetDerivedRowIndexes(indexSetMidEnd);
		}

		#endregion

		#region IDataCacheValueType Members

		int IDataCacheValueType.ByteSize
		{
			// Counts only the two ints of this object; SizeWithChildren adds the sizes of the two
			// maps.
			get { return sizeof(int) * 2; }
		}

		bool IDataCacheValueType.Immutable
		{
			get { return (this.baseToMap == null || ((IDataCacheValueType)this.baseToMap).Immutable) 
					  && (this.derivedToMap == null || ((IDataCacheValueType)this.derivedToMap).Immutable); }
		}

		int IDataCacheValueType.SizeWithChildren
		{
			get 
			{ 
				return ((IDataCacheValueType)this).ByteSize 
					+ (this.baseToMap == null ? 0 : ((IDataCacheValueType)this.baseToMap).SizeWithChildren)
					+ (this.derivedToMap == null ? 0 : ((IDataCacheValueType)this.derivedToMap).SizeWithChildren);
			}
		}

		#endregion

		#region ISerializable Members

		private ManyToManyRowIndexMap(SerializationInfo info, StreamingContext context)
		{
			// When persisting with a non-null context, the maps come from embedded resources, and
			// a version-agnostic binder resolves their types; in any other context they are read
			// inline.
			if (context.Context != null && context.State == StreamingContextStates.Persistence)
			{
				EmbeddedResource embeddedBaseToMap = (EmbeddedResource)info.GetValue("EmbeddedBaseToMap",
																				   typeof(EmbeddedResource));
				// A null resource leaves that map null, which the Immutable and SizeWithChildren
				// checks allow for.
				if (embeddedBaseToMap != null)
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Binder = new PersistentDataContainer.AssemblyVersionAgnosticSerializationBinder();
					using (Stream binaryStream = embeddedBaseToMap.OpenRead())
					{
						this.baseToMap = (IndexMap)formatter.Deserialize(binaryStream);
					}
				}

				EmbeddedResource embeddedDerivedToMap = (EmbeddedResource)info.GetValue("EmbeddedDerivedToMap",
																				   typeof(EmbeddedResource));
				if (embeddedDerivedToMap != null)
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Binder = new PersistentDataContainer.AssemblyVersionAgnosticSerializationBinder();
					using (Stream binaryStream = embeddedDerivedToMap.OpenRead())
					{
						this.derivedToMap = (IndexMap)formatter.Deserialize(binaryStream);
					}
				}
			}
			else
			{
				this.baseToMap = (IndexMap)info.GetValue("BaseToMap", typeof(IndexMap));
				this.derivedToMap = (IndexMap)info.GetValue("DerivedToMap", typeof(IndexMap));
			}

			
			// Read in every context, because GetObjectData always writes it.
			this.baseRowCount = info.GetInt32("BaseRowCount");
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Use separate stream for Index maps
			if (context.Context != null && context.State == StreamingContextStates.Persistence) 
			{
				info.AddValue("EmbeddedBaseToMap", new EmbeddedResource("embeddedBaseToMap", delegate(Stream binaryStream)
					{
						BinaryFormatter formatter = new BinaryFormatter();
						formatter.Serialize(binaryStream, this.baseToMap);
					}));

				info.AddValue("EmbeddedDerivedToMap", new EmbeddedResource("embeddedDerivedToMap", delegate(Stream binaryStream)
					{
						BinaryFormatter formatter = new BinaryFormatter();
						formatter.Serialize(binaryStream, this.derivedToMap);
					}));
			}
			else
			{
				info.AddValue("BaseToMap", this.baseToMap, typeof(IndexMap));
				info.AddValue("DerivedToMap", this.derivedToMap, typeof(IndexMap));
			}

			info.AddValue("BaseRowCount", this.baseRowCount);


			info.AddValue("PersistenceVersionMajor", 6);
			info.AddValue("PersistenceVersionMinor", 0);
		}

		#endregion

		/// <summary>
		/// Creates a new Mutation based on a row cursor update
		/// </summary>
		/// <param name="updateArgument">The rows updated selection update argument.</param>
		/// <returns></returns>
		internal ManyToManyRowIndexMap CreateMutationForRowsUpdated(SelectionUpdateArgument updateArgument)
		{
			// Picks the rebuild by argument type; each branch enumerates one IndexSet per existing
			// derived row and feeds it to the IEnumerable constructor. Any other argument type
			// throws NotImplementedException.
			if (updateArgument is RemoveRowsSelectionUpdateArgument)
			{
				IndexSet rowsToRemove = ((RemoveRowsSelectionUpdateArgument)updateArgument).RemovedRows;
				return new ManyToManyRowIndexMap(this.EnumerateRowToRootIndexesRowRemoved(rowsToRemove));
			}
			else if (updateArgument is AddRowsSelectionUpdateArgument)
			{
				int newRowCount = ((AddRowsSelectionUpdateArgument)updateArgument).RowCount;
				// The new capacity is the old base count plus the added rows, for example 10 plus
				// 5 gives 15, with all existing indexes unchanged.
				return new ManyToManyRowIndexMap(this.EnumerateRowToRootIndexesRowAdded(this.BaseRowCount + newRowCount));
			}
			else if (updateArgument is AddColumnsSelectionUpdateArgument)
			{
				AddColumnsSelectionUpdateArgument addColumnsArgument = (AddColumnsSelectionUpdateArgument)updateArgument;
				// A column join needs the join result column to rebuild the map, so a missing
				// result is rejected.
				if (addColumnsArgument.JoinResult == null)
				{
					throw ExceptionHelper.InvalidOperation("ColumnJoin reason given but no data is stored.");
				}
				return new ManyToManyRowIndexMap(this.EnumerateRowToRootIndexesColumnJoin(addColumnsArgument.JoinResult));
			}
			else if (updateArgument is ReplaceDataSelectionUpdateArgument)
			{
				return new ManyToManyRowIndexMap(this.EnumerateRowToRootIndexesReplaceData((ReplaceDataSelectionUpdateArgument)updateArgument));
			}
			throw new NotImplementedException();
		}

		private IEnumerable<IndexSet> EnumerateRowToRootIndexesReplaceData(ReplaceDataSelectionUpdateArgument rd)
		{
			// With a primary-key mapping, each derived row's base set is translated to the new
			// rows; without one, every derived row keeps existing but loses all its base rows.
			if (rd.PrimaryKeyMapping != null)
			{
				for (int i = 0; i < this.DerivedRowCount; ++i)
				{
					yield return rd.PrimaryKeyMapping.GetNewRowIndexes(this.GetBaseRowIndexes(i));
				}
			}
			else
			{
				// One shared empty set of the new capacity is yielded for each derived row; the
				// constructor only reads it.
				IndexSet emptyIndexes = new IndexSet(rd.NewRowCount, false);
				for (int i = 0; i < this.DerivedRowCount; ++i)
				{
					yield return emptyIndexes;
				}
			}
		}

		private IEnumerable<IndexSet> EnumerateRowToRootIndexesRowRemoved(IndexSet rowsToRemove)
		{
			DataBufferBuilder<int> baseIndexBuilder = new DataBufferBuilder<int>(false);

			// Builds old-to-new base positions: a removed row gets -1 and kept rows get
			// consecutive numbers. For example, removing row 1 of 4 gives 0, -1, 1, 2.
			using (IEnumerator<bool> iter = rowsToRemove.GetBooleanEnumerator())
			{

				int newRootIndex = 0;
				while (iter.MoveNext())
				{
					if (iter.Current == true)
					{
						baseIndexBuilder.Add(-1);
					}
					else
					{
						baseIndexBuilder.Add(newRootIndex);
						newRootIndex += 1;
					}
				}
			}

			IndexMap tempMap = new IndexMap(baseIndexBuilder.Build());

			for (int i = 0; i < this.DerivedRowCount; ++i)
			{
				IndexSet rootIndexes = this.GetBaseRowIndexes(i);
				// Removed base rows drop out of each set; a derived row that loses all of them
				// yields an empty set and survives as a -1 pair.
				IndexSet rawModelIndexes = tempMap.GetDerivedRowIndexes(rootIndexes);
				yield return rawModelIndexes;
			}
		}

		private IEnumerable<IndexSet> EnumerateRowToRootIndexesColumnJoin(CxxDataColumn<int> joinResult)
		{
			DataRowCursorBuilder builder = new DataRowCursorBuilder(joinResult.CursorContext);

			ExpressionCursor<int> joinCursor = builder.Create<int>(joinResult);
			DataBufferBuilder<int> baseIndexBuilder = new DataBufferBuilder<int>(false);

			// Records for each join result row the old base row it points at, or -1 when the value
			// is invalid.
			using(DataRowCursor2 enumerator = builder.Build())
			{
				while(enumerator.MoveNext())
				{
					if(joinCursor.IsCurrentValueValid)
					{
						baseIndexBuilder.Add(joinCursor.CurrentValue);						
					}
					else
					{
						baseIndexBuilder.Add(-1);
					}
				}
			}

			IndexMap tempMap = new IndexMap(baseIndexBuilder.Build());

			for (int i = 0; i < this.DerivedRowCount; ++i)
			{
				IndexSet rootIndexes = this.GetBaseRowIndexes(i);
				// Looks up in the opposite direction from the removal case: the new base rows are
				// the join result rows whose value names one of the derived row's old base rows.
				IndexSet rawModelIndexes = tempMap.GetBaseRowIndexes(rootIndexes);
				yield return rawModelIndexes;
			}
		}

		private IEnumerable<IndexSet> EnumerateRowToRootIndexesRowAdded(int rowCount)
		{
			// The capacity can only grow, so every existing index stays valid in the new set.
			Robustness.Validate(rowCount >= this.BaseRowCount, "new row count must be >= old row count.");

			for (int i = 0; i < this.DerivedRowCount; ++i)
			{
				IndexSet baseIndices = this.GetBaseRowIndexes(i);
				IndexSet updatedIndices = new IndexSet(rowCount, new List<int>(baseIndices));
				yield return updatedIndices;
			}
		}
	}
}
