/*
 * Drop-down menu item labeled with the replace-value resource. Each click runs the action given at
 * construction and returns true to report the click as handled; the action is not checked for
 * null.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class ReplaceValueDropDownMenuItem : DropDownMenuItem
	{
		private readonly Action onClickAction;
		public ReplaceValueDropDownMenuItem(Action onClickAction) : base("ReplaceValue", WebControlResources.MenuItemReplaceValue, null)
		{
			this.onClickAction = onClickAction;
		}

		public override bool OnClicked()
		{
			onClickAction();
			return true;
		}
	}
}
