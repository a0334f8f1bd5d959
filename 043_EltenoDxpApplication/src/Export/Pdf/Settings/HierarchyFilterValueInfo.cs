using System.Collections.ObjectModel;

namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
	/// <summary>
	/// Holds information regarding the hierarchy value.
	/// </summary>
	internal class HierarchyFilterValueInfo : ItemFilterValueInfo
	{
		/// <summary>
		/// Children are checked in order by Equals and summed by ValueCount.
		/// </summary>
		private readonly Collection<HierarchyFilterValueInfo> childs = new Collection<HierarchyFilterValueInfo>();

		public HierarchyFilterValueInfo(int filterValueIndex, string filterKey, string filterValue) : base(filterValueIndex, filterKey, filterValue)
		{
		}

		public Collection<HierarchyFilterValueInfo> Childs
		{
			get { return childs; }
		}

		/// <summary>
		/// The number of leaf-values in a hieararchical structure that are represented by
		/// a certain node.
		/// </summary>
		public override int ValueCount
		{
			get
			{
				if (childs.Count == 0)
				{
					return 1;
				}
				int count = 0;
				foreach (var child in childs)
				{
					count += child.ValueCount;
				}
				return count;
			}
		}

		/// <summary>
		/// indexes is a path from this level down, and its first element must match this node. A
		/// node with no children matches when its own index does.
		/// </summary>
		public override bool Matches(Collection<int> indexes)
		{
			// Firstly, check if this is a match
			if (FilterValueIndex.Equals(indexes[0]))
			{
				if (childs.Count == 0)
				{
					return true;
				}
				// Check children
				foreach (var child in childs)
				{
					Collection<int> childIndexes = new Collection<int>();

					// Removing the first element because this is element is already checked
					for (int i = 1; i < indexes.Count; i++)
					{
						childIndexes.Add(indexes[i]);
					}

					// Check for child-match
					if (child.Matches(childIndexes))
					{
						return true;
					}
				}
				return false;
			}
			return false;
		}


		/// <summary>
		/// Children are compared in order, so the same children in a different order are not equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is HierarchyFilterValueInfo)
			{
				if (base.Equals(obj))
				{
					HierarchyFilterValueInfo other = obj as HierarchyFilterValueInfo;
					if (other.Childs.Count == Childs.Count)
					{
						for (int i = 0; i < Childs.Count; i++)
						{
							if (!(Childs[i].Equals(other.Childs[i])))
							{
								return false;
							}
						}
						return true;
					}
					return false;
				}
				return false;
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
