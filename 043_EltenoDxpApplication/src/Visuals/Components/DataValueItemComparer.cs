using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components {
	/// <summary>
	/// Sorts a list of DataValueItem.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class DataValueItemComparer : IComparer<DataValueItem> {
		readonly SortOrder sortOrder;

		/// <summary>
		/// Constructs a new DataValueItemComparer.
		/// </summary>
		/// <param name="sortOrder">Sort order.</param>
		public DataValueItemComparer(SortOrder sortOrder) {
			this.sortOrder = sortOrder;
		}

		#region IComparer<DataValueItem> Members
		/// <summary>
		/// Sorts a DataValueItem list.
		/// </summary>
		/// <param name="x">A DataValueItem to compare.</param>
		/// <param name="y">A DataValueItem to compare.</param>
		/// <returns>Negative if x &lt; y, 0 if x = y, positive if x &gt; y</returns>
		public int Compare(DataValueItem x, DataValueItem y) {
			// Descending flips only the value order. Subtotals stay after values, and nulls stay
			// last.
			if (sortOrder == SortOrder.Ascending) {
				return x.CompareTo(y);
			}
			// Between two subtotals the level order is kept and only subtotals on the same level
			// are flipped.
			if (x.IsSubtotalValue && y.IsSubtotalValue) {
				if (x.SubTotalLevel != y.SubTotalLevel) {
					return x.CompareTo(y);
				}
				return y.CompareTo(x);
			}
			if (x.IsSubtotalValue || y.IsSubtotalValue) {
				return x.CompareTo(y);
			}
			if (y.Value == null || x.Value == null) {
				return x.CompareTo(y);
			}
			return y.CompareTo(x);
		}
		#endregion // IComparer<DataValueItem> Members
	}
}
