/*
 * Read-only event data for a drop-down menu: an argument string plus the clicked item, which stays
 * null when the caller passes none.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
	[DoNotUseOutsideAssembly]
	internal sealed class DropDownMenuEventArgs : EventArgs
	{
		private readonly string arguments;
		private readonly DropDownMenuItem clickedItem;

		public DropDownMenuEventArgs(string arguments, DropDownMenuItem clickedItem = null)
		{
			this.arguments = arguments;
			this.clickedItem = clickedItem;
		}

		public string Arguments => this.arguments;

		public DropDownMenuItem ClickedItem => this.clickedItem;
	}
}
