/*
 * Decides whether a set of data columns can back a given filter type, and retypes existing filters
 * inside one transaction on the owning filter collection. ColumnsCanBeConvertedTo is static and
 * only queries the add-in. ConvertFiltersTo resolves the target class to a type identifier once,
 * then rewrites the TypeId of each filter.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
	internal sealed class FilterConversionHelper
	{
		public enum ConvertibleToMode
		{
			Nothing,
			NonHierarchy,
			MultipleHierarchy,
			SingleHierarchy
		}

		private FilterCollection filterCollection;

		public FilterConversionHelper(FilterCollection filterCollection)
		{
			this.filterCollection = filterCollection;
		}

		/// <summary>
		/// Returns Nothing when the add-in cannot model the columns. A checkbox-hierarchy model is
		/// split by column count: one column gives SingleHierarchy and three give
		/// MultipleHierarchy.
		/// </summary>
		public static ConvertibleToMode ColumnsCanBeConvertedTo(IList<DataColumn> columns, IFilterAddIn filterType)
		{
			if (filterType.CanBeModelFor(columns))
			{
				if (filterType.ModelType == typeof(CheckBoxHierarchyFilter))
				{
					if (columns.Count == 1)
					{
						return ConvertibleToMode.SingleHierarchy;
					}
					return ConvertibleToMode.MultipleHierarchy;
				}
				return ConvertibleToMode.NonHierarchy;
			}
			return ConvertibleToMode.Nothing;
		}

		public void ConvertFiltersTo(IEnumerable<Filter> convertThese, Type newFilterClass)
		{
			Robustness.ValidateArgumentNotNull("convertThese", convertThese);
			Robustness.ValidateArgumentNotNull("newFilterClass", newFilterClass);
			TypeIdentifier newFilterIdentifier = FilterTypeIdentifiers.TypeToIdentifier(newFilterClass);
			filterCollection.Transactions.ExecuteTransaction(delegate
			{
				Convert(convertThese, newFilterIdentifier);
			});
		}

		private static void Convert(IEnumerable<Filter> convertThese, TypeIdentifier newFilterIdentifier)
		{
			foreach (Filter item in convertThese)
			{
				// Filters that already have the target type are skipped, and no filter is ever
				// retyped to the checkbox-hierarchy identifier.
				if (!newFilterIdentifier.Equals(item.TypeId) && newFilterIdentifier != FilterTypeIdentifiers.CheckBoxHierarchyFilter)
				{
					item.TypeId = newFilterIdentifier;
				}
			}
		}
	}
}
