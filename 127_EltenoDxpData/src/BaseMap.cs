using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// A <see cref="BaseMap"/> contains a mapping from the row indexes in two <see cref="DataView"/>s.
	/// The relation has to be many-to-one or one-to-one. Even if the relation in the corresponding
	/// <see cref="DataView"/>s is many-to-one one of the indexes in the other table, not all combinations
	/// necessarily have to occur. 
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class BaseMap : IDisposableRuntimePropertyValue
	{
		private readonly BaseMap2 map;
		private readonly int baseRowCount;
		private readonly int derivedRowCount;
		private readonly ImmutableIndexSet includedBaseRows;
		private readonly ImmutableDisposableCollection disposableCollection;

		/// <summary>
		/// Constructor is internal since creating a <see cref="BaseMap"/> from user code is not useful
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal BaseMap(int baseRowCount, int derivedRowCount, BaseMap2 map, ImmutableIndexSet includedBaseRows, ImmutableDisposableCollection disposableCollection)
		{
			// Only map is checked; includedBaseRows and disposableCollection are dereferenced
			// later without a check, so passing null for them fails at the first mapping or
			// Dispose call.
			Robustness.ValidateArgumentNotNull("map", map);

			this.baseRowCount = baseRowCount;
			this.derivedRowCount = derivedRowCount;
			this.map = map;
			this.includedBaseRows = includedBaseRows;
			this.disposableCollection = disposableCollection;
		}

		/// <summary>
		/// The <see cref="BaseRowCount"/> is the number of rows in the <see cref="DataView"/> from which <see cref="BaseMap"/> maps indexes.
		/// </summary>
		[ApiVersion("2.0")]
		public int BaseRowCount
		{
			[ApiVersion("2.0")]
			get { return baseRowCount; }
		}

		/// <summary>
		/// The <see cref="DerivedRowCount"/> is the number of rows in the <see cref="DataView"/> to which <see cref="BaseMap"/> maps indexes.
		/// </summary>
		[ApiVersion("2.0")]
		public int DerivedRowCount
		{
			[ApiVersion("2.0")]
			get { return derivedRowCount; }
		}

		/// <summary>
		/// This method finds the row index in this base <see cref="DataView"/> from the index in the derived <see cref="DataView"/>.
		/// </summary>
		/// <param name="derivedRowIndex">
		/// The index into this derived <see cref="DataView"/>. 
		/// </param>
		/// <returns>
		/// The index in this base <see cref="DataView"/> for the index in the derived <see cref="DataView"/>, or -1 if there is none.
		/// Note that wherever you have multiple one-to-many relationships, there may actually be multiple indexes that correspond to the same derived index.
		/// </returns>
		[ApiVersion("2.0")]
		public int GetBaseRowIndex(int derivedRowIndex)
		{
			// Returns the first index the set enumerates, or -1 when the filtered set is empty, so
			// an excluded base row reads as no match.
			foreach (int baseRowIndex in GetBaseRowIndexes(derivedRowIndex))
				return baseRowIndex;
			return -1;
		}

		/// <summary>
		/// The same as <see cref="GetBaseRowIndex"/>, but returns all base indexes for the index in the derived <see cref="DataView"/> 
		/// </summary>
		/// <seealso cref="GetBaseRowIndex"/>
		[ApiVersion("2.0")]
		public IndexSet GetBaseRowIndexes(int derivedRowIndex)
		{
			// The set is sized by derivedRowCount, so derivedRowIndex must lie in
			// 0..derivedRowCount-1 for the set to hold it.
			var indexSet = new IndexSet(derivedRowCount, new[] { derivedRowIndex });
			return GetBaseRowIndexes(indexSet);
		}

		/// <summary>
		/// The same as <see cref="GetBaseRowIndex"/>, but for a whole set of indexes in the derived <see cref="DataView"/> 
		/// </summary>
		/// <seealso cref="GetBaseRowIndex"/>
		[ApiVersion("2.0")]
		public IndexSet GetBaseRowIndexes(IndexSet derivedIndexSet)
		{
			// The inner map may return base rows that are not included; intersecting with
			// includedBaseRows drops them, so the result can be empty even when the inner map
			// found a match.
			return map.GetBaseRowIndexes(derivedIndexSet).And(includedBaseRows.IndexSet);
		}

		/// <summary>
		/// This is a reverse mapping in relation to <see cref="GetBaseRowIndex"/>. It will sometimes not give a valid answers, 
		/// just like <see cref="GetBaseRowIndex"/> does not always give an answer for any index in the derived <see cref="DataView"/> 
		/// </summary>
		/// <seealso cref="GetBaseRowIndex"/>
		[ApiVersion("2.0")]
		public int GetDerivedRowIndex(int baseRowIndex)
		{
			// Goes straight to the inner map without the includedBaseRows filter, unlike
			// GetDerivedRowIndexes.
			return map.GetDerivedRowIndex_POOR_PERFORMANCE(baseRowIndex);
		}

		/// <summary>
		/// This is a reverse mapping in relation to <see cref="GetBaseRowIndexes"/>. <see cref="GetDerivedRowIndexes"/>
		/// is guaranteed to work as long as the <see cref="IndexSet"/> being used as parameter 
		/// was collected using the <see cref="BaseMap"/>.<see cref="GetBaseRowIndexes(IndexSet)"/> method. 
		/// If you are using collection of rows obtained from other places, those may not be possible to map to neither 
		/// <see cref="GetDerivedRowIndex"/> nor <see cref="GetDerivedRowIndexes"/>. 
		/// </summary>
		[ApiVersion("2.0")]
		public IndexSet GetDerivedRowIndexes(int baseRowIndex)
		{
			// Sized by baseRowCount; baseRowIndex must lie in 0..baseRowCount-1.
			var indexSet = new IndexSet(baseRowCount, new[] { baseRowIndex });
			return GetDerivedRowIndexes(indexSet);
		}

		/// <summary>
		/// Implements a bulk version of <see cref="GetDerivedRowIndex(int)"/>. For more information, please refer to 
		/// <see cref="GetDerivedRowIndex"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public IndexSet GetDerivedRowIndexes(IndexSet baseIndexSet)
		{
			// The base set is narrowed to included rows before mapping, so a base row outside
			// includedBaseRows never yields a derived index here, while the single-row
			// GetDerivedRowIndex applies no such filter.
			return map.GetDerivedRowIndexes(IndexSet.And(baseIndexSet, includedBaseRows.IndexSet));
		}

		void IDisposableRuntimePropertyValue.Dispose()
		{
			// Dispose releases only the collection handed in at construction; the map and index
			// set are left as they are.
			disposableCollection.Dispose();
		}
	}

	/// <summary>
	/// Holds the mapping itself; BaseMap adds the row counts, the included-row filter and disposal
	/// on top.
	/// </summary>
	internal abstract class BaseMap2
	{
		protected static QualifiedTypeCheckContext CreateTypeCheckContextIncludingRelatedTables(DataManager dataManager, DataView2 dataView)
		{
			QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(dataManager, (IDataPropertyRegistry)null);
			typeCheckContext.Add(dataView);
			DataTable rootDataTable = dataView.GetRootTable();
			// The root table is added only when it is itself a DataView, so expressions can
			// resolve columns of both the view and the table it derives from.
			if (rootDataTable is DataView)
				typeCheckContext.Add(rootDataTable);

			return typeCheckContext;
		}

		public abstract IndexSet GetBaseRowIndexes(IndexSet derivedIndexSet);

		public abstract int GetDerivedRowIndex_POOR_PERFORMANCE(int baseRowIndex);

		public abstract IndexSet GetDerivedRowIndexes(IndexSet baseIndexSet);

		public abstract string GetQueryForKMeans(ColumnExpressionParsed expression);
	}
}
