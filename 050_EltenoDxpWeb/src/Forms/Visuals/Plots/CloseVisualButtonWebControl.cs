/*
 * Two user-interface entry points, a title-bar button and a drop-down menu item, close the same
 * visual by removing it from the Visuals collection of the Page that is its nearest ancestor. Each
 * keeps the visual it was built for and does the removal when clicked.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class CloseVisualButtonWebControl : ButtonWebControl
	{
		/// <summary>
		/// The visual that a click removes, fixed at construction.
		/// </summary>
		private readonly Visual visual;

		public CloseVisualButtonWebControl(Visual visual) : base("close-button")
		{
			this.visual = visual;
			// The handler is attached here, so every instance removes its visual when clicked.
			this.Click += CloseVisualWebControlClick;
			Tooltip = WebControlResources.CloseVisualizationTooltip;
		}

		protected override string GetSvgUrl()
		{
			return "Images/Buttons/Close.svg";
		}

		private void CloseVisualWebControlClick(object sender, EventArgs e)
		{
			// The page is found at click time through the visual's context, not stored, so the
			// removal acts on whatever page holds the visual at that moment.
			visual.Context.GetAncestor<Page>().Visuals.Remove(visual);
		}
	}

	[DoNotUseOutsideAssembly]
	internal class CloseVisualDropDownMenuItem : DropDownMenuItem
	{
		private readonly Visual visual;

		public CloseVisualDropDownMenuItem(Visual visual) : base("CloseVisualMenuItem", WebControlResources.CloseVisualMenuItemTitle, null)
		{
			this.visual = visual;
		}

		public override bool OnClicked()
		{
			// The same removal as the button's click handler; the method then reports true to its
			// caller.
			visual.Context.GetAncestor<Page>().Visuals.Remove(visual);
			return true;
		}
	}
}
