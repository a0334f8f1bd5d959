namespace Elteno.Dxp.Data.Visuals
{
	using System;
	using System.Globalization;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Data.Cursors;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// A thin wrapper around a node index held a four-way parallel cursor.
	/// See CreateFourWayParallelPathCursor.
	/// </summary>
	internal struct HierarchyNodeIndex
	{
		/// <summary>
		/// A cursor wrapper that surfaces four cursors as single index object.
		/// </summary>
		public class Cursor
		{
			/// <summary>
			/// Reads a leaf index, a row index and up to hierarchyDepth - 1 parent indices from the
			/// same rows.
			/// </summary>
			private readonly ExpressionCursor<int> leafCursor;
			private readonly ExpressionCursor<int> rowCursor;
			private readonly ExpressionCursor<int>[] parentCursors;

			public Cursor(DataRowCursorBuilder cursorBuilder, DataView2 view, string axisName, int hierarchyDepth, int parentLevelsCount)
			{
				string indexColumnName = PlotDataModelNames.GetAxisIndexColumnName(axisName);

				// A hierarchy of depth 0 yields constant 0 for both leaf and row. This matches the
				// EmptyHierarchy node index.
				if (hierarchyDepth > 0)
				{
					var leafColumn = view.GetColumn(indexColumnName);
					leafCursor = cursorBuilder.Create<int>(leafColumn);
					rowCursor = cursorBuilder.CreateRowIndex();
				}
				else
				{
					leafCursor = cursorBuilder.CreateValidConstant<int>(0, DataType.Integer);
					rowCursor = cursorBuilder.CreateValidConstant<int>(0, DataType.Integer);
				}

				// The parent count is clamped to 0..hierarchyDepth - 1. For example, a depth of 3
				// with 5 requested gives 2 cursors.
				parentLevelsCount = Math.Min(parentLevelsCount, hierarchyDepth - 1);
				parentLevelsCount = Math.Max(parentLevelsCount, 0);

				parentCursors = new ExpressionCursor<int>[parentLevelsCount];
				for (int i = 0; i < parentLevelsCount; i++)
				{
					// The suffix is the parent's level number. With depth 3, i = 0 reads suffix
					// "1" (the direct parent) and i = 1 reads suffix "0".
					string parentColumnName = indexColumnName + ((hierarchyDepth - (i + 2)).ToString());
					var parentColumn = view.GetColumn(parentColumnName);
					parentCursors[i] = cursorBuilder.Create<int>(parentColumn);
				}
			}

			public HierarchyNodeIndex CurrentLeaf
			{
				get
				{
					return new HierarchyNodeIndex(leafCursor.CurrentValue, rowCursor.CurrentValue);
				}
			}

			public HierarchyNodeIndex CurrentParent(int levelsFromLeaf)
			{
				// We keep the row index from the leaf node, since we do not want to do filtering based on parent nodes.
				return new HierarchyNodeIndex(parentCursors[levelsFromLeaf - 1].CurrentValue, rowCursor.CurrentValue);
			}
		}

		private int value;
		private int rowIndex;


		/// <summary>
		/// Initializes a new instance of the <see cref="HierarchyNodeIndex"/> struct.
		/// </summary>
		public HierarchyNodeIndex(int value)
			: this(value, -1)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HierarchyNodeIndex"/> struct.
		/// </summary>
		public HierarchyNodeIndex(int value, int rowIndex)
		{
			this.value = value;
			this.rowIndex = rowIndex;
		}

		/// <summary>
		/// Gets the site of the invalid hierarchy index.
		/// </summary>
		public static HierarchyNodeIndex Invalid
		{
			get { return new HierarchyNodeIndex() { value = -1, rowIndex = -1 }; }
		}

		/// <summary>
		/// Gets the invalid hierarchy index for the empty hierarchy tree.  The corresponding marker node
		/// has a node index of zero.
		/// </summary>
		public static HierarchyNodeIndex EmptyHierarchy
		{
			get { return new HierarchyNodeIndex() { value = 0, rowIndex = -1 }; }
		}

		/// <summary>
		/// Gets the value representing the index of the node and true if this index is valid.
		/// </summary>
		public int Value
		{
			get { return value; }
		}

		/// <summary>
		/// Gets the row index for which the hierarchy index is associated.
		/// </summary>
		public int RowIndex
		{
			get { return rowIndex; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is valid.
		/// </summary>
		public bool IsValid
		{
			// EmptyHierarchy (value 0) counts as valid; only negative values such as Invalid do
			// not.
			get { return value >= 0; }
		}

		/// <summary>
		/// Compares two hierarchy index instances for equality.
		/// </summary>
		public static bool operator ==(HierarchyNodeIndex a, HierarchyNodeIndex b)
		{
			// Equality compares only the node index. RowIndex is ignored here, in Equals and in
			// GetHashCode.
			return a.Value == b.Value;
		}

		/// <summary>
		/// Compares two hierarchy index instances for inequality.
		/// </summary>
		public static bool operator !=(HierarchyNodeIndex a, HierarchyNodeIndex b)
		{
			return a.Value != b.Value;
		}

		/// <summary>
		/// Convert a string version of the hierarchy index.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#", Justification = "Pre-existing")]
		public static bool TryParse(string s, out HierarchyNodeIndex index)
		{
			int value;
			// Parsed with invariant culture, so the result does not depend on locale. The row
			// index is -1 on success, and failure yields Invalid.
			if (Int32.TryParse(s, NumberStyles.Integer, Localization.InvariantCulture, out value))
			{
				index = new HierarchyNodeIndex(value);
				return true;
			}

			index = Invalid;
			return false;
		}

		[SuppressMessage("Microsoft.Design", "CC0031:CheckForNull", Justification = "Pre-existing")]
		[SuppressMessage("Microsoft.Design", "CC0091:UseStaticMethodWhenPossible", Justification = "Requires a huge refactoring effort to break virtual function overrides")]
		public override bool Equals(object obj)
		{
			if (obj is HierarchyNodeIndex)
			{
				HierarchyNodeIndex that = (HierarchyNodeIndex)obj;
				return this.Value == that.Value;
			}

			return false;
		}

		[SuppressMessage("Microsoft.Design", "CC0091:UseStaticMethodWhenPossible", Justification = "Requires a huge refactoring effort to break virtual function overrides")]
		public override int GetHashCode()
		{
			return this.Value.GetHashCode();
		}
	}
}
