/*
 * Holds the choices for a filter-based PDF export: which data table and filter to use, the filter
 * values picked, and a distinct-value limit that starts at 100. The filter name and index are
 * read-only from outside and change together through SetFilterNameAndIndex. Equals and GetHashCode
 * compare two settings objects by part of their content.
 */
using System.Linq;

namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
	/// <summary>
	/// Holds the settings for the Filter Based PDF export
	/// </summary>
	internal class FilterBasedExportSettings
	{
		private int dataTabelIndex;
		private string dataTableName;
		private int filterIndex;
		private string filterName;
		private EFilterType filterType;
		private readonly FilterValueCollection filterValues;
		private int distinctFilterValueLimit = 100;

		public FilterBasedExportSettings()
		{
			filterValues = new FilterValueCollection();
		}

		public int DataTableIndex
		{
			get
			{
				return dataTabelIndex;
			}
			set
			{
				dataTabelIndex = value;
			}
		}

		public string DataTableName
		{
			get
			{
				return dataTableName;
			}
			set
			{
				dataTableName = value;
			}
		}

		public int FilterIndex
		{
			get
			{
				return filterIndex;
			}
		}

		public string FilterName
		{
			get
			{
				return filterName;
			}
		}

		public EFilterType FilterType
		{
			get
			{
				return filterType;
			}
			set
			{
				filterType = value;
			}
		}

		public FilterValueCollection FilterValues
		{
			get
			{
				return filterValues;
			}
		}

		public int DistinctFilterValueLimit
		{
			get
			{
				return distinctFilterValueLimit;
			}
			set
			{
				distinctFilterValueLimit = value;
			}
		}

		public void SetFilterNameAndIndex(string name, int index)
		{
			filterIndex = index;
			filterName = name;
		}

		public override bool Equals(object obj)
		{
			if (obj is FilterBasedExportSettings)
			{
				FilterBasedExportSettings other = obj as FilterBasedExportSettings;
				// Settings are equal when their table and filter indexes match, their leaf totals
				// and top-level counts agree, and each top-level value equals its partner in the
				// same position. DataTableName, FilterType and the limit are not compared.
				if (other.DataTableIndex == DataTableIndex
					&& other.FilterIndex == FilterIndex
					&& other.FilterValues.ValueCount == FilterValues.ValueCount
					&& other.FilterValues.Count == FilterValues.Count)
				{
					for (int i = 0; i < other.FilterValues.Count; i++)
					{
						if (!other.FilterValues[i].Equals(FilterValues[i]))
						{
							return false;
						}
					}
					return true;
				}
				return false;
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;
				// The hash uses only values that Equals also compares, so equal settings hash
				// alike. For example, table 2, filter 3 and one value give ((17*31+2)*31+3)*31+1 =
				// 508463, and unchecked lets larger results wrap instead of throwing.
				hash = hash * 31 + DataTableIndex;
				hash = hash * 31 + FilterIndex;
				hash = hash * 31 + FilterValues.Count.GetHashCode();
				return hash;
			}
		}
	}
}
