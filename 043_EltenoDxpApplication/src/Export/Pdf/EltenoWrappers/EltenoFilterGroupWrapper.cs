/*
 * Lists a filter group's filter handles for export, adding after each handle any additional
 * filters on the same data column.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoFilterGroupWrapper : IEltenoFilterGroup
	{
		private readonly FilterGroup filterGroup;

		public EltenoFilterGroupWrapper(FilterGroup filterGroup)
		{
			this.filterGroup = filterGroup;
		}

		/// <summary>
		/// For example, handles A and B with one additional filter X on A's column give A, X, B. If
		/// two handles share a column, a matching additional filter appears after each of them.
		/// </summary>
		public IEnumerable<IEltenoFilterHandle> FilterHandles
		{
			get
			{
				List<IEltenoFilterHandle> filterHandles = new List<IEltenoFilterHandle>();

 				foreach (var filterHandle in filterGroup.FilterHandles)
				{
					filterHandles.Add(new EltenoFilterHandleWrapper(filterHandle));

					// Add additional filters with the same Data column reference
					foreach (var additionalFilter in filterGroup.TableGroup.FilterCollectionReference.AdditionalFilters.Where(f => Equals(f.DataColumnReference, filterHandle.DataColumnReference)))
					{
						filterHandles.Add(new EltenoFilterHandleWrapper(new FilterHandle(additionalFilter)));
					}
				}

				return filterHandles;
			}
		}
	}
}
