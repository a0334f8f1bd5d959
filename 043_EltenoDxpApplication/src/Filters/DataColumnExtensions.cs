/*
 * Picks a default filter type from a column's shape. Hierarchy columns get a hierarchy checkbox
 * filter, and non-simple data types and text-category columns get a list box. External columns are
 * chosen by data type alone, while in-memory columns are chosen from their data type and distinct
 * value count.
 */
using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
	[DoNotUseOutsideAssembly]
	internal static class DataColumnExtensions
	{
		public static FilterType GetSuggestedFilterType(this DataColumn dataColumn)
		{
			if (dataColumn.IsHierarchyColumn)
			{
				return FilterType.CheckBoxHierarchyFilter;
			}
			else
			{
				var implementationColumn = dataColumn.ImplementationColumn;

				// Special handling of label column.
				if (!implementationColumn.Properties.DataType.IsSimple)
				{
					return FilterType.ListBoxFilter;
				}
				else if (Visuals.ColumnCategories.GetCategory(dataColumn) == ColumnCategory.Text)
				{
					return FilterType.ListBoxFilter;
				}
				else if (dataColumn.Values.IsExternal)
				{
					// Distinct values of external columns are not counted. Strings get a text
					// filter, booleans get checkboxes, and any other type gets a range.
					if (implementationColumn.Properties.DataType == DataType.String)
					{
						return FilterType.TextFilter;
					}
					else if (implementationColumn.Properties.DataType == DataType.Boolean)
					{
						return FilterType.CheckBoxFilter;
					}
					else
					{
						return FilterType.RangeFilter;
					}
				}
				else
				{
					// If all values are equally apart - semantically suited for a DiscreteValueSlider 
					if (implementationColumn.DistinctValues.HasCountBetween(1, 10)
						&& implementationColumn.Properties.DataType.Accept(new DataColumn.EqualDistanceBetweenValuesVisitor(implementationColumn)))
					{
						// One to ten evenly spaced values, e.g. 1,2,3,4, become checkboxes even
						// when numeric, because this test runs before the numeric check.
						return FilterType.CheckBoxFilter;
					}

					if (implementationColumn.Properties.DataType.IsNumeric) // Quantitative
					{
						return FilterType.RangeFilter;
					}

					if (implementationColumn.Properties.DataType.IsTime) // Quantitative
					{
						return FilterType.RangeFilter;
					}

					// Reached only by types that are neither numeric nor time. One to ten distinct
					// values give checkboxes and 11 to 1000 give a text filter, with TimeSpan
					// checked between the two counts. Anything else falls through to a list box.
					if (implementationColumn.DistinctValues.HasCountBetween(1, 10)) // Fair number of categories.
					{
						return FilterType.CheckBoxFilter;
					}

					if (implementationColumn.Properties.DataType == DataType.TimeSpan)
					{
						return FilterType.RangeFilter;
					}

					if (implementationColumn.DistinctValues.HasCountBetween(11, 1000)) // Qualitative; plenty of unique values.
					{
						return FilterType.TextFilter;
					}

					// Ok...The rest...
					return FilterType.ListBoxFilter;
				}
			}
		}
	}
}
