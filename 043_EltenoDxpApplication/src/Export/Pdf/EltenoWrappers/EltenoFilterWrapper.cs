/*
 * Wraps a filter with its name, type id, modified flag, description for print and export, and
 * typed conversion to the two supported filter kinds.
 */
using System;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoFilterWrapper : IEltenoFilter
	{
		private readonly Filter filter;

		public EltenoFilterWrapper(Filter filter)
		{
			this.filter = filter;
		}

		public string Name
		{
			get { return filter.Name; }
		}

		public IEltenoTypeIdentifier TypeId
		{
			get { return new EltenoTypeIdentifierWrapper(filter.TypeId); }
			// The setter unwraps the incoming identifier and stores it on the filter as a
			// TypeIdentifier.
			set { filter.TypeId = value.TypeIdentifier as TypeIdentifier; }
		}

		public bool Modified
		{
			get { return filter.ModifiedSymbols; }
		}

		/// <summary>
		/// IEltenoSingleValueColumnFilter is served by the item filter wrapper and
		/// IEltenoCheckBoxHierarchyFilter by the hierarchy wrapper; any other T throws
		/// ArgumentException.
		/// </summary>
		public T As<T>() where T : class
		{
			if (typeof(T) == typeof(IEltenoSingleValueColumnFilter))
			{
				return new EltenoItemFilterWrapper(filter.As<ItemFilter>()) as T;
			}

			if (typeof(T) == typeof(IEltenoCheckBoxHierarchyFilter))
			{
				return new EltenoCheckBoxHierarchyFilter(filter.As<CheckBoxHierarchyFilter>()) as T;
			}

			throw new ArgumentException("Type is not supported!");
		}

		public override string ToString()
		{
			return filter.GetFilteringDescriptionForPrintAndExport();
		}
	}
}
