using System.Collections.ObjectModel;

namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
	/// <summary>
	/// Holds information represent the hierarchical structure of the user selected filter values. 
	/// It uses the HierarchyFilterValueInfo and ItemFilterValueInfo to represent the information
	/// 
	/// The root level is represented by a collection of HierarchyFilterValueInfo
	/// </summary>
	internal class FilterValueCollection : Collection<ItemFilterValueInfo>
	{
		/// <summary>
		/// Counts the number of leaf-items that are represented in the hieararchy of the filter value collection.
		/// </summary>
		public int ValueCount
		{
			get
			{
				int count = 0;
				foreach (var item in this)
				{
					count += item.ValueCount;
				}
				return count;
			}
		}

		/// <summary>
		/// Stays true until the first insert and never goes back, even if every item is later
		/// removed or cleared.
		/// </summary>
		public bool IsUntouched
		{
			get { return isUntouched; }
		}

		public bool Contains(Collection<int> indexes)
		{
			foreach (var item in this)
			{
				if (item.Matches(indexes))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// InsertItem is also what Add calls, so any addition clears IsUntouched.
		/// </summary>
		protected override void InsertItem(int index, ItemFilterValueInfo item)
		{
			base.InsertItem(index, item);
			isUntouched = false;
		}

		private bool isUntouched = true;
	}
}
