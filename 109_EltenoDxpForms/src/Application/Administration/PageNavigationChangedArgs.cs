/*
 * Event data carrying the page number that PaginationControl has just moved to, which is zero when
 * there are no items.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Administration
{
	[DoNotUseOutsideAssembly]
	internal class PageNavigationChangedArgs : EventArgs
	{
		private readonly int currentPageNumber;

		internal int CurrentPageNumber => currentPageNumber;

		public PageNavigationChangedArgs(int currentPageNumber)
		{
			this.currentPageNumber = currentPageNumber;
		}
	}
}
