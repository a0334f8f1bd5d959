/*
 * Exposes a filter handle's referenced filter, wrapped anew on each read.
 */
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoFilterHandleWrapper : IEltenoFilterHandle
	{
		private readonly FilterHandle filterHandle;

		public EltenoFilterHandleWrapper(FilterHandle filterHandle)
		{
			this.filterHandle = filterHandle;
		}

		public IEltenoFilter FilterReference
		{
			get { return new EltenoFilterWrapper(filterHandle.FilterReference); }
		}
	}
}
