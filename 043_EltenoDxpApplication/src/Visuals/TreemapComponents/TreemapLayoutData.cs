/*
 * Holds the per-node lists from one treemap layout pass as a single cacheable value: first child
 * indexes, row and hierarchy indexes, colors, rectangles, and marked and interactive flags. The
 * constructor passes six of the lists through CheckAndMakeListReadOnly, which freezes a
 * CacheableChunkedList and rejects any list that is not an immutable IDataCacheValueType. ByteSize
 * adds those six lists' reported sizes to a fixed shallow size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.TreemapComponents
{
	/// <summary>
	/// The immutable output from the Treemap's layout function, stored on a value cache.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TreemapLayoutData : IDataCacheValueType
	{
		private readonly IList<int> firstChildIndexes;
		private readonly IList<int> rowIndexes;
		private readonly IList<int> hierarchyIndexes;
		private readonly IList<RectangleF> rectangles;
		private readonly IList<int> colors;
		private readonly IList<bool> markedNodes;
		private readonly IList<bool> interactiveNodes;

		public TreemapLayoutData(IList<int> firstChildIndexes, IList<int> rowIndexes, IList<int> hierarchyIndexes, IList<int> colors, IList<RectangleF> rectangles, IList<bool> markedNodes, IList<bool> interactiveNodes)
		{
			this.firstChildIndexes = CheckAndMakeListReadOnly(firstChildIndexes);
			this.rowIndexes = CheckAndMakeListReadOnly(rowIndexes);
			this.hierarchyIndexes = CheckAndMakeListReadOnly(hierarchyIndexes);
			this.colors = CheckAndMakeListReadOnly(colors);
			this.rectangles = CheckAndMakeListReadOnly(rectangles);
			this.markedNodes = CheckAndMakeListReadOnly(markedNodes);
			this.interactiveNodes = interactiveNodes;
		}

		public IList<bool> MarkedNodes => markedNodes;

		public IList<bool> InteractiveNodes => interactiveNodes;

		public IList<int> FirstChildIndexes => firstChildIndexes;

		public IList<int> RowIndexes => rowIndexes;

		public IList<int> HierarchyIndexes => hierarchyIndexes;

		public IList<int> Colors => colors;

		public IList<RectangleF> Rectangles => rectangles;

		/// <summary>
		/// A CacheableChunkedList is made read-only first, so it then passes the immutability
		/// check. Any other list must already implement IDataCacheValueType and report Immutable,
		/// or ArgumentException is thrown. The same list instance is returned.
		/// </summary>
		private static IList<T> CheckAndMakeListReadOnly<T>(IList<T> list) where T : struct
		{
			if (list is CacheableChunkedList<T> cacheableList)
			{
				cacheableList.MakeReadOnly();
			}

			var testCastToIDataValueCache = list as IDataCacheValueType;
			if (!(list is IDataCacheValueType))
			{
				throw new ArgumentException("List must implement IDataValueCache inteface");
			}

			if (!testCastToIDataValueCache.Immutable)
			{
				throw new ArgumentException("List must be immutable.");
			}
			return list;
		}

		/// <summary>
		/// Returns the fixed 56 plus SizeWithChildren of each checked list. The casts rely on the
		/// constructor having verified that interface.
		/// </summary>
		public int ByteSize
		{
			get
			{
				//56: shallow size
				return 56 +
					   ((IDataCacheValueType) firstChildIndexes).SizeWithChildren +
					   ((IDataCacheValueType) rowIndexes).SizeWithChildren +
					   ((IDataCacheValueType) hierarchyIndexes).SizeWithChildren +
					   ((IDataCacheValueType) colors).SizeWithChildren +
					   ((IDataCacheValueType) rectangles).SizeWithChildren +
					   ((IDataCacheValueType) markedNodes).SizeWithChildren;
			}
		}

		public bool Immutable => true;

		public int SizeWithChildren => ByteSize;
	}
}
