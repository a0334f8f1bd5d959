/*
 * Describes one selected filter value by its index, key and display text. It acts as a leaf that
 * counts as one value and matches a one-element index path, and HierarchyFilterValueInfo extends
 * it with child nodes and its own counting and matching.
 */
using System;
using System.Collections.ObjectModel;

namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
	/// <summary>
	/// Holds information regarding a single filter value
	/// </summary>
	internal class ItemFilterValueInfo
	{
		private readonly string filterValue;
		private readonly int filterValueIndex;
		private readonly string filterKey;

		public ItemFilterValueInfo(int filterValueIndex, string filterKey, string filterValue)
		{
			this.filterValueIndex = filterValueIndex;
			this.filterKey = filterKey;
			this.filterValue = filterValue;
		}

		public int FilterValueIndex
		{
			get
			{
				return filterValueIndex;
			}
		}

		public string FilterKey
		{
			get { return filterKey; }
		}

		/// <summary>
		/// Counts the number of leaf-items that are represented in the hieararchy of the filter value collection.
		/// </summary>
		public virtual int ValueCount
		{
			get
			{
				return 1;
			}
		}

		public string FilterValue
		{
			get
			{
				return filterValue;
			}
		}

		public virtual bool Matches(Collection<int> indexes)
		{
			// A leaf accepts only a path of length one. An empty or longer path throws
			// ArgumentException rather than returning false.
			if (indexes.Count != 1)
			{
				throw new ArgumentException("Unexpected parameter");
			}
			return filterValueIndex.Equals(indexes[0]);
		}

		public override bool Equals(object obj)
		{
			if (obj is ItemFilterValueInfo)
			{
				ItemFilterValueInfo other = (ItemFilterValueInfo)obj;
				// Equality uses only index and key, so two items that differ only in FilterValue
				// count as equal.
				return other.FilterValueIndex == FilterValueIndex && other.FilterKey == FilterKey;
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
