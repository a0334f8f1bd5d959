/*
 * Wraps a filter collection: indexed and by-name filter lookup, the data table it filters, and
 * assembly-internal access to its additional filters, which the filter group wrapper uses.
 */
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoFilterCollectionWrapper : IEltenoFilterCollection
	{
		private readonly FilterCollection filterCollection;

		public EltenoFilterCollectionWrapper(FilterCollection filterCollection)
		{
			this.filterCollection = filterCollection;
		}

		public IEltenoDataTable DataTableReference
		{
			get { return new EltenoDataTableWrapper(filterCollection.DataTableReference); }
		}

		/// <summary>
		/// Returns the raw collection, not a wrapper, so only code in this assembly can use it.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal AdditionalFilterCollection AdditionalFilters
		{
			get { return filterCollection.AdditionalFilters; }
		}

		public IEltenoFilter this[int index]
		{
			get { return new EltenoFilterWrapper(filterCollection[index]); }
		}

		/// <summary>
		/// Returns true only when the lookup succeeds; otherwise filter is left null rather than
		/// holding an empty wrapper.
		/// </summary>
		public bool TryGetFilter(string name, out IEltenoFilter filter)
		{
			filter = null;
			Filter filterInstance;
			if (filterCollection.TryGetFilter(name, out filterInstance))
			{
				filter = new EltenoFilterWrapper(filterInstance);
			}

			return filter != null;
		}
	}
}
