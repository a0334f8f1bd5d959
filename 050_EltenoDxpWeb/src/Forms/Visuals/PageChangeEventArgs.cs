using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// Event arguments carrying a page number.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PageChangeEventArgs : EventArgs
	{
		private readonly int pageNumber;
		public PageChangeEventArgs(int pageNumber) { this.pageNumber = pageNumber; }
		public int PageNumber { get { return pageNumber; } }
	}
}
